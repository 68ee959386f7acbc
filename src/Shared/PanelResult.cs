/*
 * Creates a result panel placed directly below a given control, holding a read-only grid and an
 * export button. The panel takes the predecessor's left and width and stretches to 10 pixels above
 * the parent's bottom. The grid fills it inside a 5-pixel margin, leaving a 30-pixel row at the
 * bottom for the export tool that ClassFormStandard.AddExportTool places.
 */
using System.Data;
using LanneVia.Sync.WinForms.Properties;
using LanneVia.Sync.WinForms.Sections;

namespace LanneVia.Sync.WinForms.Shared
{
    public class PanelResult
    {
        /// <summary>
        /// Set by the caller; export writes this table, which this class never binds to dataGrid.
        /// </summary>
        public DataTable dataTable;
        public DataGridView dataGrid;

        public Panel PanelStandard(Control parent, Control predecesseur)
        {
            ClassFormStandard clFormStandard = new ClassFormStandard();

            dataGrid = new DataGridView();
          
            int proLeft = predecesseur.Left;
            int proTop = predecesseur.Top + predecesseur.Height + 10;
            int proWidth = predecesseur.Width;
            // A predecessor at top 3 with height 105 gives proTop 118, and a 700-pixel parent then
            // gives a height of 572.
            int proHeight = parent.Height - proTop - 10;

            int padding = 5;
            int buttonRowHeight = 30;

            Panel panel = new Panel
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom,
                BackColor = SystemColors.ActiveCaption,
                Location = new Point(proLeft, proTop),
                Size = new Size(proWidth, proHeight),
                Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0),
            };

            proTop = padding;
            proLeft = padding;

            // In that example the grid sits at (5, 5) and is 572 - 10 - 5 - 30 = 527 pixels high,
            // and 10 pixels narrower than the panel.
            dataGrid = new DataGridView
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = SystemColors.Control,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                ReadOnly = true,
                AllowUserToAddRows = false,
                Location = new Point(proLeft, proTop),
                Size = new Size(panel.Width - proLeft * 2, panel.Height - proTop * 2 - padding - buttonRowHeight)
            };
            
            panel.Controls.Add(dataGrid);

            PictureBox btnExport = new PictureBox();
            clFormStandard.AddExportTool(btnExport, panel, dataGrid);
            btnExport.Click += buttonExport_Click;

            return panel;
        }

        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport exp = new ClassExport();
            exp.datatable_to_xlsx(dataTable);
        }
    }
}
