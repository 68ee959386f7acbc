using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections
{
    /// <summary>
    /// Shared layout helpers of the screens: clearing a tab page, placing a labelled control,
    /// placing a result grid and its Excel export icon.
    /// </summary>
    public class ClassFormStandard
    {
        /// <summary>
        /// Empties a tab page before a screen is built in it; the page's tree and its close
        /// button stay.
        /// </summary>
        public void ClearParent(Control parent)
        {
            if (parent == null) return;

            foreach (Control control in parent.Controls.Cast<Control>().ToList())
            {
                if (control is TreeView || control.Name == "CloseButton") continue;

                parent.Controls.Remove(control);
                control.Dispose();
            }
        }

        /// <summary>
        /// A label at (left, top + 2) and the control 210 px to its right; returns the top of the
        /// next row.
        /// </summary>
        public int EGSetControlPlace(Control parent, Control control, string label, int maxlen, int top, int left)
        {
            int spaceTextbox = 10;

            Label labelControl = new Label();
            labelControl.Location = new System.Drawing.Point(left, top + 2);
            labelControl.Text = label;
            labelControl.AutoSize = true;
            labelControl.Width = 200;
            left = left + labelControl.Width + spaceTextbox;

            control.Location = new System.Drawing.Point(left, top);
            control.Width = 400;
            if (control is TextBox textBox)
            {
                textBox.MaxLength = maxlen;
            }
            parent.Controls.Add(labelControl);
            parent.Controls.Add(control);

            return control.Top + control.Height + spaceTextbox;
        }

        /// <summary>
        /// The Excel icon in the free strip under the grid, bottom-right. Callers attach the click.
        /// </summary>
        public void AddExportTool(PictureBox box, Panel panel, DataGridView grid)
        {
            box.Image = Properties.Resources.excel;
            box.SizeMode = PictureBoxSizeMode.StretchImage;
            box.Size = new System.Drawing.Size(24, 24);
            box.Location = new System.Drawing.Point(panel.Width - box.Width - 5, grid.Top + grid.Height + 3);
            box.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            box.Cursor = Cursors.Hand;
            panel.Controls.Add(box);
        }

        /// <summary>
        /// Places the grid in the panel from top, leaving bottom px free under it for the export
        /// tool.
        /// </summary>
        public void AddDatagridView(int top, Panel panel, DataGridView grid, string name, int bottom)
        {
            int left = 10;

            grid.Name = name;
            grid.Location = new System.Drawing.Point(left, top);
            grid.Size = new System.Drawing.Size(panel.Width - left * 2, panel.Height - top - bottom);
            grid.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
            grid.BackgroundColor = System.Drawing.SystemColors.Control;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            panel.Controls.Add(grid);
        }
    }
}
