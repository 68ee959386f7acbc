/*
 * Lets the user browse company balance views. A combo lists the Book-schema views whose names
 * match vw_ExternalBalanceCie%, and choosing one loads all of that view's rows into a read-only
 * grid. An icon under the grid exports the last loaded table to xlsx. A right click on a data cell
 * offers "Voir le détail", which opens a modal grid running the detail procedure for that row's
 * SourceId, TiersCode and Date. Nothing is queried until a view is chosen.
 */
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections.Compta
{
    class JobExternalBalance_Cie
    {
        /// <summary>
        /// Must be set before BuildForm; the panel sizes are computed from its Width and Height.
        /// </summary>
        public Control parent;
        /// <summary>
        /// Filled with ClassComboItems whose Key is "schema.view" and whose displayed value is the
        /// view name without "vw_".
        /// </summary>
        private ComboBox ComboBoxQuery;
        private DataGridView dataGridResult;
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;

        /// <summary>
        /// The helpers must be created before panelFiltre, which uses mssqlLoader and EGFormClass,
        /// and the result panel is placed from the filter panel.
        /// </summary>
        public void BuildForm()
        {
            eGControls = new ClassEGControls();
            mssqlLoader = new ClassMssqlLoader();
            EGFormClass = new ClassFormStandard();
            var filterPanel = panelFiltre();
            parent.Controls.Add(filterPanel);
            parent.Controls.Add(panelResult(filterPanel));
        }
        public Panel panelFiltre()
        {
            // The panel starts at x 263 and leaves 3 px on the right; for example, a parent 1200
            // wide gives a width of 934.
            int maxWidth = parent.Width - 266;

            Panel panel = new Panel();
            panel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            panel.BackColor = SystemColors.ActiveCaption;
            panel.Location = new Point(263, 3);
            panel.Size = new Size(maxWidth, 105);
            panel.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            int top = 10;
            int left = 10;
            int spacing = 10;


            var titleLabel = new Label();
            titleLabel.Location = new Point(left, top + 2);
            titleLabel.Font = new Font(titleLabel.Font, FontStyle.Bold);
            titleLabel.Text = "Visualisation des balances compagnies par mois";
            titleLabel.AutoSize = true;
            titleLabel.Width = 200;
            panel.Controls.Add(titleLabel);

            // The height first fits the title only; the next line adds the panel's own Top of 3,
            // so the combo's y includes that offset.
            panel.Height = top + titleLabel.Height + 10;
            top = panel.Top + panel.Height + spacing;


            ComboBoxQuery = new ComboBox();
            // Each matching view becomes one item; for example, Book.vw_ExternalBalanceCieX is
            // shown as "ExternalBalanceCieX" with the code "Book.vw_ExternalBalanceCieX".
            string sqlRequest = $@"select CODE = concat(TABLE_SCHEMA,'.',TABLE_NAME),[VALUE] = replace(TABLE_NAME,'vw_','')  from INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'VIEW' and TABLE_NAME like 'vw_ExternalBalanceCie%' and TABLE_SCHEMA = 'Book'";
            mssqlLoader.eg_combo_load_sql(ComboBoxQuery, sqlRequest, StaticVar.sqlConnectionString);
            // The returned value becomes the new top.
            top = EGFormClass.EGSetControlPlace(panel, ComboBoxQuery, "Modèle de requête :", 100, top, left);
            // Each change of selection runs a full query on the chosen view.
            ComboBoxQuery.SelectedIndexChanged += ComboBoxQuery_SelectedIndexChanged;

            // The panel grows to include the combo plus a 10 px margin.
            panel.Height = top + ComboBoxQuery.Height + 10;
            top = panel.Top + panel.Height + spacing;


            return panel;
        }

        private void ComboBoxQuery_SelectedIndexChanged(object? sender, EventArgs e)
        {
            string viewTable = (ComboBoxQuery.SelectedItem as ClassComboItems).Key;
            // Each part of the key is bracketed, with any ] doubled; for example, Book.vw_X
            // becomes [Book].[vw_X].
            string[] nameParts = Array.ConvertAll(viewTable.Split('.'), part => "[" + part.Replace("]", "]]") + "]");
            // This reads every row and column of the selected view.
            string sqlQuery = "select * from " + string.Join(".", nameParts);
            Show(sqlQuery);
        }

        public Panel panelResult(Control predecesseur)
        {
            // The panel sits 10 px below the predecessor, with the same left edge and width, and
            // fills the remaining parent height minus a 10 px margin.
            int left = predecesseur.Left;
            int top = predecesseur.Top + predecesseur.Height + 10;
            int maxWidth = predecesseur.Width;
            int maxHeight = parent.Height - top - 10;
            // This height is reserved under the grid for the export icon row.
            int hauteurBoutons = 30;

            Panel panel = new Panel();
            panel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            panel.BackColor = SystemColors.ActiveCaption;
            panel.Location = new Point(left, top);
            panel.Size = new Size(maxWidth, maxHeight);
            panel.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            //conteneur grid
            top = 5;
            left = 5;

            dataGridResult = new DataGridView();
            dataGridResult.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridResult.BackgroundColor = SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            // The grid is display-only: its cells cannot be edited and it has no new-row line.
            dataGridResult.ReadOnly = true;
            dataGridResult.AllowUserToAddRows = false;
            dataGridResult.Location = new Point(left, top);
            // For example, a 900×600 panel gives a grid of 890 × (600 − 10 − 5 − 30) = 555.
            dataGridResult.Size = new Size(((panel.Width) - (left * 2)), ((panel.Height) - (top * 2) - 5 - hauteurBoutons));
            // This handler is wired to CellMouseDown, so the menu opens on the press.
            dataGridResult.CellMouseDown += dataGridView_CellMouseDown;
            panel.Controls.Add(dataGridResult);

            var buttonExcelExport = new PictureBox();
            ClassFormStandard formClass = new ClassFormStandard();
            formClass.AddExportTool(buttonExcelExport, panel, dataGridResult);
            // The click handler exports dataTable, not the grid itself.
            buttonExcelExport.Click += buttonExport_Click;
            return panel;
        }

        private int dec = 2;
        /// <summary>
        /// Each call replaces dataSet, dataTable and bindingSource, so the export and detail
        /// actions work on the last view loaded.
        /// </summary>
        public void Show(string sqlqueryscript)
        {
            Cursor.Current = Cursors.WaitCursor;
            var load = new ClassMssqlLoader();
            dataSet = load.sql_to_dataset("BalanceCie", sqlqueryscript, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables["BalanceCie"];
            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            var datagridTools = new ClassDatagridviewTools();
            datagridTools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);

            // The Fill mode set when the grid was built is replaced by AllCells once data is
            // bound.
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;
            Cursor.Current = Cursors.Default;
        }
        private void buttonExport_Click(object? sender, EventArgs e)
        {
            ClassExport svcExport = new ClassExport();
            // Exports the table from the last Show; before any view is chosen, dataTable has not
            // been assigned.
            svcExport.datatable_to_xlsx(dataTable);
        }

        /// <summary>
        /// One menu is shared by every right click and rebuilt each time it opens.
        /// </summary>
        ContextMenuStrip RightClicMenu = new ContextMenuStrip();


        private void ClicDroit_Click(object? sender, EventArgs e)
        {
            // The casts below need the view to supply an int SourceId, a TiersCode and a DateTime
            // Date; any other type throws.
            if (dataGridResult.CurrentCell.RowIndex >= 0)
            {
                int sourceId = (int)dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["SourceId"].Value;
                string tiersCode = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["TiersCode"].Value.ToString();
                DateTime dDate = (DateTime)dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["Date"].Value;

                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@date", dDate));
                // The row's TiersCode is passed as the procedure's @cie_id.
                parameters.Add(new SqlParameter("@cie_id", tiersCode));
                parameters.Add(new SqlParameter("@source_id", sourceId));

                var form = new FormGrid("Balance_Cie_Detail", "Book.sp_ExternalBalanceCieDetails", parameters, CommandType.StoredProcedure);
                // The detail grid opens as a modal dialog and blocks this view until it is closed.
                form.ShowDialog();

            }
        }
        private void dataGridView_CellMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
        {
            // Header clicks carry an index of -1, so only a right press on a data cell opens the
            // menu.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                try
                {
                    // Clearing first keeps "Voir le détail" from being added again on each right
                    // click.
                    RightClicMenu.Items.Clear();
                    RightClicMenu.Items.Add("Voir le détail", null, ClicDroit_Click);
                    (sender as DataGridView).CurrentCell = (sender as DataGridView).Rows[e.RowIndex].Cells[e.ColumnIndex];
                    // The clicked cell was made current just above, so ClicDroit_Click reads this
                    // row through CurrentCell.
                    RightClicMenu.Show(Cursor.Position);
                }
                catch (Exception) { }
            }
        }
    }
}
