/*
 * A blank 800 by 450 window set up by InitializeComponent.
 */
namespace LanneVia.Sync.WinForms
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
