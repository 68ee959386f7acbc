/*
 * Builds a screen that maps front product names from front_produits to product codes in produits.
 * BuildForm adds a title panel and a grid panel to parent, then Show loads the current mapping.
 * Show locks the query columns and adds a combo column and an "Ajouter" button column;
 * refreshComboGrid fills the combo and preselects each row's saved code while the change handler
 * is detached. Picking another code starts a background thread that runs sp_produit_map_simple for
 * that row. The button opens a product list dialog and then reloads the combo.
 */
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Sections.Apporteurs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    /// <summary>
    /// Keeps the grid, its loaded table and the combo column between Show, refreshComboGrid and the
    /// grid handlers, so all of them work on the grid that panelResult created.
    /// </summary>
    class JobMapAgentsOffices
    {
        /// <summary>
        /// Set this before BuildForm, because panelFiltre and panelResult read its Width and
        /// Height, and both panels are added to its Controls.
        /// </summary>
        public Control parent;

        private CheckBox checkBoxActive;
        private Button buttonCancel;
        private Button buttonSubmit;
        private DataGridView dataGridResult;
        /// <summary>
        /// Table from the latest Show; the export writes this table, so it holds the query columns
        /// but not the combo or button columns added to the grid.
        /// </summary>
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        private int dec = 2;

        ContextMenuStrip RightClicMenu = new ContextMenuStrip();

        /// <summary>
        /// Set in Show and read by refreshComboGrid and the change handler, so Show must run before
        /// either of them; the first names the bound column with the saved code, the second the
        /// combo column.
        /// </summary>
        private string old_column_name;
        private string new_column_name;
        /// <summary>
        /// Created in Show. refreshComboGrid configures this field whatever column it is passed,
        /// and both of its callers pass this same column.
        /// </summary>
        DataGridViewComboBoxColumn comboBoxColumn;

        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;

        /// <summary>
        /// The helpers are created first because panelResult uses EGFormClass and refreshComboGrid
        /// uses mssqlLoader. Show runs last because it needs the grid that panelResult creates.
        /// </summary>
        public void BuildForm()
        {
            eGControls = new ClassEGControls();
            mssqlLoader = new ClassMssqlLoader();
            EGFormClass = new ClassFormStandard();

            // Panel result en bas
            Panel panelF = panelFiltre();

            parent.Controls.Add(panelF);
            parent.Controls.Add(panelResult(panelF));

            Show();
        }
        public Panel panelFiltre()
        {
            // The panel starts at x = 263 and is 266 narrower than the parent, leaving 3 pixels on
            // the right; with a parent 1000 wide it spans 263 to 997.
            int width = parent.Width - 266;

            // Panel de filtres - top - entierre
            Panel panel_filtres = new Panel();
            panel_filtres.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            panel_filtres.BackColor = SystemColors.ActiveCaption;
            panel_filtres.Location = new Point(263, 3);
            panel_filtres.Size = new Size(width, 105);
            panel_filtres.Font = new Font("Segoe UI", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);

            int pos_next_top = 10;
            int pos_next_left = 10;
            int ecartement = 10;

            Label label_filtres_titre = new Label();
            label_filtres_titre.Location = new Point(pos_next_left, pos_next_top + 2);
            label_filtres_titre.Font = new Font(label_filtres_titre.Font, FontStyle.Bold);
            label_filtres_titre.Text = "Paramétrage du mappage des agents sur les bureaux";
            label_filtres_titre.AutoSize = true;
            label_filtres_titre.Width = 200;
            panel_filtres.Controls.Add(label_filtres_titre);

            pos_next_top += label_filtres_titre.Height + ecartement;
            pos_next_left = 10;

            // Shrinks the panel from 105 to fit its content: 10 above, the label, then 10 below. A
            // label reported as 23 high gives a height of 43.
            panel_filtres.Height = pos_next_top;

            // Besoin du prochain pos top
            pos_next_top = panel_filtres.Top + panel_filtres.Height + ecartement;

            return panel_filtres;
        }
        public Panel panelResult(Control predecesseur)
        {
            // On récupère la position de la précedente zone
            int pos_next_left = predecesseur.Left;
            // The result panel goes 10 pixels below the title panel and takes the rest of the
            // parent, less a 10 pixel bottom margin. A title panel at top 3 and 43 high puts it at
            // 56, and a parent 600 high gives it 600 - 56 - 10 = 534.
            int pos_next_top = (predecesseur.Top + predecesseur.Height + 10);
            int largeur = predecesseur.Width;
            int hauteur = parent.Height - pos_next_top - 10;
            int placeBouton = 30;

            // Panel de résultat
            Panel panel_result = new Panel();
            panel_result.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
            panel_result.BackColor = SystemColors.ActiveCaption;
            panel_result.Location = new Point(pos_next_left, pos_next_top);
            panel_result.Size = new Size(largeur, hauteur);
            panel_result.Font = new Font("Segoe UI", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);

            // On remet les position a 0
            pos_next_top = 5;
            pos_next_left = 5;

            // DataGrid
            dataGridResult = new DataGridView();
            dataGridResult.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridResult.BackgroundColor = System.Drawing.SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridResult.ReadOnly = true;
            dataGridResult.AllowUserToAddRows = false;
            dataGridResult.Location = new System.Drawing.Point(pos_next_left, pos_next_top);
            // The grid keeps a 5 pixel margin on each side and leaves placeBouton plus 5 pixels
            // free at the bottom. A panel 534 high gives a grid 534 - 10 - 5 - 30 = 489 high.
            dataGridResult.Size = new Size(panel_result.Width - (pos_next_left * 2), (panel_result.Height - pos_next_top * 2 - 5 - placeBouton));
            panel_result.Controls.Add(dataGridResult);

            PictureBox buttonExport = new PictureBox();
            // The export tool goes into the same panel as the grid, and its click is routed to
            // buttonExport_Click.
            EGFormClass.AddExportTool(buttonExport, panel_result, dataGridResult);

            buttonExport.Click += buttonExport_Click;

            return panel_result;
        }

        /// <summary>
        /// Must run after panelResult, which creates dataGridResult. The query lists each distinct
        /// front product name with the code and label of its mapped product; the left joins keep
        /// names that have no mapping, and those rows carry no code.
        /// </summary>
        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            string query = @"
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


            // On charge la base de données
            ClassMssqlLoader mLoader = new ClassMssqlLoader();
            dataSet = mLoader.sql_to_dataset("Tables", query, StaticVar.sqlConnectionString);

            // On prend la bonne table
            dataTable = dataSet.Tables["Tables"];

            // on creer le lien de données
            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            // On parametre le dataGridview
            ClassDatagridviewTools datagridviewtools = new ClassDatagridviewTools();
            datagridviewtools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, this.dec);
            // Set after the helper call, so these values replace whatever the helper set for the
            // same properties.
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;
            dataGridResult.EditMode = DataGridViewEditMode.EditOnEnter;
            // The grid is made editable but every column present now is locked, so only the
            // columns added below accept edits. With EditOnEnter, editing starts as soon as a
            // combo cell is entered.
            dataGridResult.ReadOnly = false;

            foreach (DataGridViewColumn column in dataGridResult.Columns)
            {
                column.ReadOnly = true;
            }

            // Column produit mappée

            old_column_name = "produit_code";
            new_column_name = "produit_code_combo";
            comboBoxColumn = new DataGridViewComboBoxColumn();
            dataGridResult.Columns.Add(comboBoxColumn);

            // This needs old_column_name, new_column_name and the combo column already added to
            // the grid, so it runs after all three are set.
            refreshComboGrid(comboBoxColumn, StaticVar.queryComboProduits);

            // Creation d'un nouveau produit
            DataGridViewButtonColumn buttonColumnProduit = new DataGridViewButtonColumn();
            buttonColumnProduit.HeaderText = "";
            buttonColumnProduit.Name = "AddItemProduit";
            buttonColumnProduit.Text = "Ajouter";
            buttonColumnProduit.UseColumnTextForButtonValue = true;
            dataGridResult.Columns.Add(buttonColumnProduit);

            // The handler tells the button column apart by its name, AddItemProduit.
            dataGridResult.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);

            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Fills the combo column from the query and selects, in each row, the entry whose key
        /// equals the row's saved code. It runs from Show and again after the product dialog, so a
        /// product created there can appear in the list.
        /// </summary>
        private void refreshComboGrid(DataGridViewComboBoxColumn combocolumn, string query)
        {
            Cursor.Current = Cursors.WaitCursor;

            mssqlLoader.eg_datagridcombo_load_sql(combocolumn, query, StaticVar.sqlConnectionString, dataGridResult.Columns[old_column_name]);
            comboBoxColumn.HeaderText = "Produit mappée";
            comboBoxColumn.Name = new_column_name;
            comboBoxColumn.Width = 300;
            comboBoxColumn.DropDownWidth = 260;
            comboBoxColumn.MaxDropDownItems = 10;

            // Enleve cet évenement pendant le chargement
            try
            {
                // Detached while the loop sets cells, so the preselections are not taken for user
                // choices and saved. Removing a handler that is not attached has no effect, and
                // the handler is attached again after the loop, so there is one subscription on
                // every call.
                dataGridResult.CellValueChanged -= DataGridResult_CellValueChanged;
            }
            catch
            {

            }

            foreach (DataGridViewRow row in dataGridResult.Rows)
            {
                // A saved code held as a database null turns into an empty string here, so
                // unmapped rows are skipped and keep an empty combo.
                string product_code = row.Cells[old_column_name].Value.ToString();
                if (product_code != "")
                {
                    try
                    {
                        // Any failure in this block, such as a DataSource that is not a list of
                        // string pairs, is swallowed and leaves this row's combo unselected.
                        DataGridViewComboBoxCell cell_combo = (DataGridViewComboBoxCell)dataGridResult.Rows[row.Index].Cells[new_column_name];
                        // The loader fills the column's DataSource; its Items collection stays empty.
                        foreach (KeyValuePair<string, string> cle in (List<KeyValuePair<string, string>>)comboBoxColumn.DataSource)
                        {
                            // On la Selectione
                            if (cle.Key.ToString() == product_code)
                            {
                                // With a saved code of "P01", only the pair keyed "P01" is
                                // selected; a code that is not in the list leaves the cell empty.
                                cell_combo.Value = cle.Key;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // On va risquer de lancer des mises à jour
            try
            {
                dataGridResult.CellValueChanged += DataGridResult_CellValueChanged;
            }
            catch
            {

            }

            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Once attached, this runs for every cell change. Any exception in it is swallowed, so a
        /// failed read or a missing prd_nom column saves nothing and shows nothing.
        /// </summary>
        private void DataGridResult_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // The saved code is compared with the chosen one, so an edit that leaves the same
                // code saves nothing. Each save makes the chosen code the saved one.
                string old_code = dataGridResult.Rows[e.RowIndex].Cells[old_column_name].Value.ToString();
                string code_combo = "";
                try
                {
                    DataGridViewComboBoxColumn combo_column = (DataGridViewComboBoxColumn)dataGridResult.Columns[new_column_name];
                    // The combo cell is found by the column's index. A null value throws here and
                    // is caught, so code_combo stays empty, and a row whose saved code is not
                    // empty then sends an empty code.
                    code_combo = dataGridResult.Rows[e.RowIndex].Cells[combo_column.Index].Value.ToString();
                }
                catch
                {

                }

                // Writing the saved code at the end raises this event again for that cell, but the
                // two codes then match, so that second pass saves nothing.
                if (old_code != code_combo)
                {
                    // Initialisation du thread
                    Thread thread = new Thread(new EGESQLTHREAD
                    {
                        commandText = "sp_produit_map_simple",
                        parameters = {
                            new SqlParameter("@prd_intitule", dataGridResult.Rows[e.RowIndex].Cells["prd_nom"].Value.ToString()),
                            new SqlParameter("@mprd_code", code_combo)
                        },
                        commandType = CommandType.StoredProcedure,
                    }.RunBackgroundQuery);
                    thread.Name = "Mise a jour mapage du produit ";

                    // Creation de la collection
                    ThreadCollection threadcoll = new ThreadCollection();
                    threadcoll.thread = thread;
                    // The thread is registered in the shared StaticVar.threadCollections before it
                    // starts. The procedure runs off the UI thread, so the grid update that
                    // follows does not wait for it.
                    StaticVar.threadCollections.Add(threadcoll);

                    // Start
                    thread.Start();
                    // The chosen code is now the saved one, for the next change and the next refresh.
                    dataGridResult.Rows[e.RowIndex].Cells[old_column_name].Value = code_combo;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Row index -1 is the header row, so header clicks are ignored. Whatever result the
        /// product dialog returns, the combo is reloaded and each row is selected again.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == dataGridResult.Columns["AddItemProduit"].Index)
                {
                    // Appel du form de liste
                    FormList formList = new FormList("Liste des produits", "", "select * from produits", StaticVar.sqlConnectionString, "produits", "sp_produits");
                    formList.ShowDialog();
                    formList.Dispose();
                    // On quitte
                    refreshComboGrid(comboBoxColumn, StaticVar.queryComboProduits);
                }
            }
        }
        /// <summary>
        /// Exports dataTable from the last Show, not the grid's visible cells.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport class_export = new ClassExport();
            class_export.datatable_to_xlsx(dataTable);
        }
    }
}
