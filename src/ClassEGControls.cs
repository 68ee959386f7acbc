/*
 * Selects the combo item whose Key matches the value. Every item must be a ClassComboItems, the
 * last match wins, and no match changes nothing.
 */
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    #region EG_CONTROLS**************************************************************************
    internal class ClassEGControls
    {
        public void ComboSetValue(ComboBox comboBox, string value)
        {
            foreach (ClassComboItems item in comboBox.Items)
            {
                if (item.Key == value)
                {
                    comboBox.SelectedItem = item;
                }
            }
        }
    }
        #endregion
}
