/*
 * Pairs a key with a display value; ToString returns the value, so list controls show it while
 * code reads Key.
 */
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms
{
    public class ClassComboItems
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public ClassComboItems(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
