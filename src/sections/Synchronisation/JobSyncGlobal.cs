/*
 * Shows the synchronisable scripts read from the [Setting].[vw_SyncableScipts] view in a read-only
 * grid and starts a global synchronisation from it. BuildForm, called after parent is set, lays
 * out the header panel, places the result panel beneath it and loads the grid. The submit button
 * hands the work to ClassSyncTheads on a background thread, and the export tool writes the loaded
 * table to a spreadsheet.
 */
using System;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections.Synchronisation
{
    internal class JobSyncGlobal
    {
        /// <summary>
        /// Must be set before BuildForm; both panels derive their size and position from it.
        /// </summary>
        public Control parent;
        // Controls
        private ComboBox ComboBoxOfficeSoftware;
        private TextBox textBoxReport;
        private Button buttonCancel;
        private Button buttonSubmit;
        private DataGridView dataGridResult;
        // Data
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        // Utils
        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;
        private string sqlconnsource;
        private Panel PanelReport;
        private int syncjob_id;
        private int dec = 2;
        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            eGControls = new ClassEGControls();
            mssqlLoader = new ClassMssqlLoader();
            EGFormClass = new ClassFormStandard();

            // Created first because panelResult takes its position, width and height from this
            // panel.
            Panel filtre = panelFiltre();
            parent.Controls.Add(filtre);
            parent.Controls.Add(panelResult(filtre));
            Show();
        }

        public Panel panelFiltre()
        {
            // 266 pixels are kept free on the left; starting at x = 263, the panel ends 3 pixels
            // short of the host's right edge.
            int widthfiltre = parent.Width - 266;

            Panel panel = new Panel();
            PanelReport = panel;
            panel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            panel.BackColor = SystemColors.ActiveCaption;
            panel.Location = new Point(263, 3);
            panel.Size = new Size(widthfiltre, 105);
            panel.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            int topfiltre = 10;
            int leftfiltre = 10;
            int vpadding = 10;

            Label titre = new Label();
            titre.Location = new Point(leftfiltre, topfiltre + 2);
            titre.Font = new Font(titre.Font, FontStyle.Bold);
            titre.Text = "Synchronisation de donnée";
            titre.AutoSize = true;
            titre.Width = 200;
            panel.Controls.Add(titre);

            topfiltre += titre.Height + vpadding;
            leftfiltre = 10;

            buttonCancel = new Button();
            buttonCancel.Image = LanneVia.Sync.WinForms.Properties.Resources.close_button;
            buttonCancel.TextImageRelation = TextImageRelation.ImageAboveText;
            buttonCancel.ImageAlign = ContentAlignment.MiddleCenter;
            buttonCancel.Location = new Point(leftfiltre, topfiltre - 1);
            buttonCancel.Size = new Size(27, 27);
            buttonCancel.UseVisualStyleBackColor = true;
            panel.Controls.Add(buttonCancel);

            buttonSubmit = new Button();
            // Valider sits at x = 10 + 27 + 27 = 64, past the 27-pixel cancel button.
            buttonSubmit.Location = new Point(leftfiltre + buttonCancel.Width + 27, topfiltre - 1);
            buttonSubmit.Size = new Size(120, 27);
            buttonSubmit.Text = "Valider";
            buttonSubmit.UseVisualStyleBackColor = true;
            buttonSubmit.Click += new EventHandler(this.buttonSubmit_Click);
            panel.Controls.Add(buttonSubmit);

            leftfiltre += buttonSubmit.Width + vpadding;

            // The height follows the button row plus a 10-pixel margin, replacing the initial 105.
            panel.Height = topfiltre + buttonSubmit.Height + 10;
            topfiltre = panel.Top + panel.Height + vpadding;
            return panel;
        }

        public Panel panelResult(Control predecesseur)
        {
            int leftresult = predecesseur.Left;
            int topresult = predecesseur.Top + predecesseur.Height + 10;
            int widthresult = predecesseur.Width;
            // The panel fills from 10 pixels below the header to 10 pixels above the host bottom;
            // a host 600 high with a header ending at 70 gives a top of 80 and a height of 510.
            int heightresult = parent.Height - topresult - 10;
            int BottomToolsheight = 30;

            Panel panel = new Panel();
            panel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
            panel.BackColor = SystemColors.ActiveCaption;
            panel.Location = new Point(leftresult, topresult);
            panel.Size = new Size(widthresult, heightresult);
            panel.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            topresult = 5;
            leftresult = 5;

            dataGridResult = new DataGridView();
            dataGridResult.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.BackgroundColor = SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridResult.ReadOnly = true;
            dataGridResult.AllowUserToAddRows = false;
            dataGridResult.Location = new Point(leftresult, topresult);
            // Leaves 35 pixels at the bottom for the export tool row.
            dataGridResult.Size = new Size(panel.Width - leftresult * 2, panel.Height - topresult * 2 - 5 - BottomToolsheight);
            panel.Controls.Add(dataGridResult);

            PictureBox buttonExport = new PictureBox();
            // Uses the EGFormClass created in BuildForm, so panelResult must run after BuildForm
            // has set it.
            EGFormClass.AddExportTool(buttonExport, panel, dataGridResult);
            buttonExport.Click += new EventHandler(this.buttonExport_Click);

            return panel;
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            // Rows arrive sorted by EntitySoftwares then TableOrder, and that order stays on
            // screen because column sorting is disabled below.
            string sqlselect = "select * from [Setting].[vw_SyncableScipts]  order by EntitySoftwares,TableOrder";
            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            dataSet = mssqlLoader.sql_to_dataset("Synchronisation", sqlselect, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables["Synchronisation"];
            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            ClassDatagridviewTools datagridviewtool = new ClassDatagridviewTools();
            datagridviewtool.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;

            // Runs after binding, since the columns only exist once the data is bound.
            foreach (DataGridViewColumn col in dataGridResult.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The button stays disabled while the synchronisation window is open, so one
        /// synchronisation runs at a time. The grid is not reloaded afterwards.
        /// </summary>
        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            ClassSyncTheads sync = new ClassSyncTheads
            {
                type = 3,
                id = null
            };
            // sender is the submit button, the only control wired to this handler.
            Button button = (Button)sender;
            button.Enabled = false;
            // A background thread, so a running synchronisation does not keep the process alive
            // after the main window closes.
            Thread thread = new Thread(() =>
            {
                sync.OpenFormSync();
                // BeginInvoke moves the re-enable back onto the UI thread that owns the button,
                // and the IsDisposed check skips it when the button has already been destroyed.
                if (!button.IsDisposed) button.BeginInvoke(new Action(() => button.Enabled = true));
            }) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Exports the table from the latest Show.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport export = new ClassExport();
            export.datatable_to_xlsx(dataTable);
        }
    }
}
