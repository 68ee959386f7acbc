/*
 * Builds an administration screen that shows each front product name with its mapped product code
 * and title, plus a drop-down column for picking or changing the mapped product. BuildForm creates
 * the helper objects, stacks a title panel and a result panel inside parent, then calls Show. Show
 * loads the joined query into dataTable, binds it to the grid and appends the combo and "Ajouter"
 * button columns. refreshComboGrid fills the combo and preselects each row from produit_code while
 * the change handler is detached. DataGridResult_CellValueChanged then starts a background
 * stored-procedure call for each real change and writes the new code back into produit_code.
 * parent must be set before BuildForm.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobMapProduits
    {
        private CheckBox checkBoxActive;
        /// <summary>
        /// Passed unchanged to bindingsource_to_advanceddatagridview in Show.
        /// </summary>
        private int dec = 2;
        public Control parent;

        private Button buttonCancel;
        private Button buttonSubmit;

        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();
        private DataGridView dataGridResult;
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        /// <summary>
        /// old_column_name names the bound produit_code column holding the saved mapping, and
        /// new_column_name is given to the combo column in refreshComboGrid; both handlers look
        /// cells up by these names, so they are set before the combo is loaded.
        /// </summary>
        private string old_column_name;
        private string new_column_name;
        /// <summary>
        /// Kept as a field so the click handler can reload the same column after the product dialog
        /// closes.
        /// </summary>
        private DataGridViewComboBoxColumn comboBoxColumn;
        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;


        /// <summary>
        /// The helpers come first because panelResult uses EGFormClass and refreshComboGrid uses
        /// mssqlLoader. panelFiltre must run before panelResult, which positions itself from the
        /// filter panel's bounds, and Show runs last because it fills the dataGridResult that
        /// panelResult creates.
        /// </summary>
        public void BuildForm()
        {
            eGControls		= new ClassEGControls();
            mssqlLoader		= new ClassMssqlLoader();
            EGFormClass     = new ClassFormStandard();

            Panel panelFiltre                        = this.panelFiltre();
            parent.Controls.Add(panelFiltre);
            parent.Controls.Add(this.panelResult(panelFiltre));

            Show();
        }

        public Panel panelFiltre()
        {
            //Locations
            var width = parent.Width - 266;

            //Apply
            var panel               = new Panel();
            panel.Anchor            = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel.BackColor         = SystemColors.ActiveCaption;
            // The panel starts at x = 263 and is parent.Width - 266 wide, so its right edge sits 3
            // pixels inside the parent; a 1000-pixel parent gives a panel spanning 263 to 997.
            panel.Location          = new Point(263, 3);
            panel.Size              = new Size(width, 105);
            panel.Font              = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            //for placement
            var labelTop = 10;
            var labelLeft = 10;
            var ecart = 10;

            var labelTitle = new Label();
            labelTitle.Location = new Point(labelLeft, labelTop + 2);
            labelTitle.Font = new Font(labelTitle.Font, FontStyle.Bold);
            labelTitle.Text = "Paramétrage du mappage des produits";
            labelTitle.AutoSize = true;
            labelTitle.Width = 200;
            panel.Controls.Add(labelTitle);
            labelTop = labelTop + labelTitle.Height + ecart;


            labelLeft = 10;
            // The panel shrinks to the title row, replacing the 105 set above: 10 pixels of
            // margin, the label height and 10 more, so a 23-pixel label gives 43.
            panel.Height = labelTop;
            labelTop = panel.Top + panel.Height + ecart;
            return panel;
        }

        public Panel panelResult(Control predecesseur)
        {
            // top takes the predecessor's Left and is used as X, while left takes its bottom plus
            // 10 and is used as Y. With the filter panel at y = 3 and 43 high, the result panel
            // starts at y = 56 and its height is parent.Height - 66.
            var top         = predecesseur.Left;
            var left        = predecesseur.Top + predecesseur.Height + 10;
            var width       = predecesseur.Width;
            var height      = parent.Height - left - 10;
            var hauteurBtn  = 30;

            //Apply
            var panel               = new Panel();
            panel.Anchor            = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel.BackColor         = SystemColors.ActiveCaption;
            panel.Location          = new Point(top, left);
            panel.Size              = new Size(width, height);
            panel.Font              = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);


            left                                    = 5;
            top                                     = 5;
            dataGridResult                          = new DataGridView();
            dataGridResult.Anchor                   = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            dataGridResult.AutoSizeColumnsMode      = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridResult.BackgroundColor          = System.Drawing.SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridResult.ReadOnly                 = true;
            dataGridResult.AllowUserToAddRows       = false;
            dataGridResult.Location                 = new System.Drawing.Point(left, top);
            // The grid is inset 5 pixels on each side and stops a further 5 plus hauteurBtn (30)
            // pixels above the panel bottom, so a 500-pixel panel gives a grid 455 pixels high.
            dataGridResult.Size                     = new System.Drawing.Size(panel.Width - left * 2, panel.Height - top * 2 - 5 - hauteurBtn);
            panel.Controls.Add(dataGridResult);

            var exportBtn = new PictureBox();
            // The export click writes out dataTable, so the combo and button columns, which exist
            // only in the grid, are not part of the export.
            EGFormClass.AddExportTool(exportBtn, panel, dataGridResult);
            exportBtn.Click += buttonExport_Click;

            return panel;
        }

		public void Show()
		{
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // The left joins keep front products with no mapping; for them produit_code and
            // produit_intitule come back as DBNull, which refreshComboGrid reads as an empty
            // string and leaves the combo blank.
            string SQL = @"
select distinct
	/*front_produit_id
	,*/prd_nom
	,produit_code
	,produit_intitule
from
	front_produits
	left join produit_map on [mprd_source_id] = front_produit_id
	left join produits on produit_code = mprd_code
order by
	produit_intitule asc
	,prd_nom
";

            ClassMssqlLoader mssqlLoader        = new ClassMssqlLoader();
            dataSet                             = mssqlLoader.sql_to_dataset("Tables", SQL, StaticVar.sqlConnectionString);
            dataTable                           = dataSet.Tables["Tables"];

            bindingSource                       = new BindingSource();
            bindingSource.DataSource            = dataTable;

            //Append to grid
            ClassDatagridviewTools DGVTools     = new ClassDatagridviewTools();
            DGVTools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);
            //size columns to their content
            dataGridResult.AutoSizeColumnsMode      = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns  = true;
            dataGridResult.AllowUserToResizeColumns = true;
            // Allow editing
            dataGridResult.EditMode                 = DataGridViewEditMode.EditOnEnter;
            dataGridResult.ReadOnly                 = false;


            // Turning grid ReadOnly off and then locking every column present at this point leaves
            // only the combo and button columns added below editable; the loop must run before
            // those columns are added.
            foreach (DataGridViewColumn column in dataGridResult.Columns)
            {
                column.ReadOnly = true;
            }

            old_column_name  = "produit_code";
            new_column_name  = "produit_code_combo";

            comboBoxColumn  = new DataGridViewComboBoxColumn();
            dataGridResult.Columns.Add(comboBoxColumn);
            // The combo column is added to the grid before refreshComboGrid, which names it and
            // sets its cells row by row.
            refreshComboGrid(comboBoxColumn, StaticVar.queryComboProduits);

            var addProduitBtn = new DataGridViewButtonColumn();
            addProduitBtn.HeaderText            = "";
            addProduitBtn.Name                  = "AddItemProduit";
            addProduitBtn.Text                  = "Ajouter";
            addProduitBtn.UseColumnTextForButtonValue = true;
            dataGridResult.Columns.Add(addProduitBtn);

            dataGridResult.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Loads the combo choices from query, then sets each row's combo cell to the key equal to
        /// that row's produit_code. Called from Show and again after the product dialog closes;
        /// since produit_code is updated on every change, a reload restores the user's current
        /// selections.
        /// </summary>
        private void refreshComboGrid(DataGridViewComboBoxColumn combocolumn, string query)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            mssqlLoader.eg_datagridcombo_load_sql(combocolumn, query, StaticVar.sqlConnectionString, dataGridResult.Columns[old_column_name], null);
            combocolumn.HeaderText       = "Produit mappée";
            combocolumn.Name             = new_column_name;
            combocolumn.Width            = 300;
            combocolumn.DropDownWidth    = 260;
            combocolumn.MaxDropDownItems = 10;

            // The change handler is removed while cells are preselected, so these programmatic
            // writes start no mapping calls; removing a handler that was never attached, as on the
            // first call from Show, has no effect.
            try { dataGridResult.CellValueChanged -= new DataGridViewCellEventHandler(this.DataGridResult_CellValueChanged); } catch { }


            foreach (DataGridViewRow row in dataGridResult.Rows)
            {
                // An unmapped row's DBNull converts to an empty string and is skipped, leaving its
                // combo empty.
                var oldvalue = row.Cells[old_column_name].Value.ToString();
                if (oldvalue != "")
                {
                    try
                    {
                        var cell = (DataGridViewComboBoxCell)dataGridResult.Rows[row.Index].Cells[new_column_name];
                        // The loader fills the column's DataSource (its Items stay empty); a cell is
                        // selected only when its key equals the existing produit_code.
                        foreach (KeyValuePair<string, string> element in (List<KeyValuePair<string, string>>)combocolumn.DataSource)
                        {
                            if (element.Key.ToString() == oldvalue)
                            {
                                cell.Value = element.Key;
                            }
                        }
                    }
                    catch { }
                }
            }


            // Re-attached only after every row is set, so from here on only user choices (and the
            // produit_code write in the handler) reach it.
            try { dataGridResult.CellValueChanged += new DataGridViewCellEventHandler(this.DataGridResult_CellValueChanged); } catch { }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Runs for any cell change, including the write to produit_code it makes itself. On that
        /// second pass the saved code and the combo value already match, so nothing more is sent.
        /// </summary>
        private void DataGridResult_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // A header row index (-1) or a missing cell makes the whole handler end silently.
            try
            {
                var oldvalue    = dataGridResult.Rows[e.RowIndex].Cells[old_column_name].Value.ToString();
                var newvalue    = "";
                try
                {
                    // If the combo cell has no value, ToString throws, the error is swallowed and
                    // newvalue stays empty, so clearing the choice on a mapped row sends an empty
                    // code.
                    var combo   = (DataGridViewComboBoxColumn)dataGridResult.Columns[new_column_name];
                    newvalue    = dataGridResult.Rows[e.RowIndex].Cells[combo.Index].Value.ToString();
                }
                catch { }

                if (oldvalue != newvalue)
                {
                    // The call is described by commandText, parameters and commandType and handed
                    // to a new thread through RunBackgroundQuery, so the grid does not wait for
                    // it; the mapping is identified by the front name prd_nom, not by an id.
                    Thread thread           = new Thread(new EGESQLTHREAD
                    {
                        commandText     = "sp_produit_map_simple"
                        ,parameters     =
                        {
                             new SqlParameter("@prd_intitule",dataGridResult.Rows[e.RowIndex].Cells["prd_nom"].Value.ToString())
                            ,new SqlParameter("@mprd_code"   ,newvalue)
                        }
                        ,commandType    = CommandType.StoredProcedure
                    }.RunBackgroundQuery);

                    thread.Name             = "Mise a jour mapage du produit ";
                    ThreadCollection tc     = new ThreadCollection();
                    tc.thread               = thread;
                    // The thread is added to StaticVar.threadCollections before it starts.
                    StaticVar.threadCollections.Add(tc);
                    thread.Start();
                    // The chosen code is now the saved one, for the next change and the next refresh.
                    dataGridResult.Rows[e.RowIndex].Cells[old_column_name].Value = newvalue;
                }
            }
            catch
            {

            }
        }

        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks on a data row of the AddItemProduit column react; header clicks carry
            // RowIndex -1.
            if (e.RowIndex >= 0 && e.ColumnIndex == dataGridResult.Columns["AddItemProduit"].Index)
            {
                // The product list opens modally. The combo is reloaded from
                // StaticVar.queryComboProduits only after the list is closed and disposed, so its
                // choices reflect the table at that moment while rows keep their saved selection.
                var popup = new FormList("Liste des produits", "", "select * from produits", StaticVar.sqlConnectionString, "produits", "sp_produits");
                popup.ShowDialog();
                popup.Dispose();
                refreshComboGrid(comboBoxColumn, StaticVar.queryComboProduits);
            }
        }


        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport exp = new ClassExport();
            exp.datatable_to_xlsx(dataTable);
        }
    }
}
