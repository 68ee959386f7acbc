/*
 * Declares two enums naming the kinds of input field and of button a form can be built from, with
 * no behaviour of their own.
 */
using Microsoft.Data.SqlClient;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Shared
{
    public enum FieldType
    {
        TextBox,
        ComboBox,
        CheckBox,
        DatePicker,
        NumericUpDown,
        MultilineText,
        ListBox,
        CheckedListBox
    }

    public enum ButtonType
    {
        Submit,
        Cancel,
        Search,
        Export,
        Save,
        Refresh,
        Test,
        Custom
    }
}
