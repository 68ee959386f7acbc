/*
 * Builds an administration screen that lists distinct guarantee labels from front_garanties with
 * the internal guarantee each one is mapped to, and lets the user change that mapping through a
 * drop-down column. BuildForm must run after parent is set: it creates the helpers, lays out a
 * title panel with a result panel under it, then calls Show to load and bind the query.
 * refreshComboGrid fills the combo from StaticVar.queryComboGaranties and preselects each row's
 * saved garantie_code while the change handler is detached. A combo change runs
 * sp_garantie_map_simple on a background thread. The Ajouter button opens a list editor for the
 * garanties table and reloads the combo afterwards.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobMapGaranties
    {
        /// <summary>
        /// Host control; it must be assigned before BuildForm, since both panels size themselves
        /// from its Width and Height.
        /// </summary>
        public Control parent;
        CheckBox checkBoxActive;
        Button buttonCancel;
        Button buttonSubmit;
        DataGridView dataGridResult;
        DataTable dataTable;
        DataSet dataSet;
        BindingSource bindingSource;
        /// <summary>
        /// Name of the grid column holding the saved guarantee code; set in Show, and overwritten
        /// by the change handler after each save.
        /// </summary>
        string old_column_name;
        string new_column_name;
        DataGridViewComboBoxColumn comboBoxColumn;
        ClassEGControls eGControls;
        ClassMssqlLoader mssqlLoader;
        ClassFormStandard EGFormClass;
        private int dec = 2;
        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();


        /// <summary>
        /// Order matters: panelResult uses EGFormClass and refreshComboGrid uses mssqlLoader, so
        /// the helpers come first, and the grid must exist before Show binds data to it.
        /// </summary>
        public void BuildForm()
        {
            eGControls = new ClassEGControls();
            mssqlLoader = new ClassMssqlLoader();
            EGFormClass = new ClassFormStandard();

            Panel panelFiltre = this.panelFiltre();
            parent.Controls.Add(panelFiltre);
            parent.Controls.Add(panelResult(panelFiltre));
            Show();
        }

        public Panel panelFiltre()
        {
            // The panel starts at x=263 and stops 3 pixels short of the right edge: a parent 1200
            // wide gives a panel 934 wide.
            int width = parent.Width - 266;
            Panel filtre = new Panel();
            filtre.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            filtre.BackColor = SystemColors.ActiveCaption;
            filtre.Location = new Point(263, 3);
            filtre.Size = new Size(width, 105);
            filtre.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            
            int top = 10;
            int left = 10;
            int spacing = 10;

            Label title = new Label();
            title.Location = new Point(left, top + 2);
            title.Font = new System.Drawing.Font(title.Font, FontStyle.Bold);
            title.Text = "Paramétrage du mappage des garanties";
            title.AutoSize = true;
            title.Width = 200;
            filtre.Controls.Add(title);
            // With a title 23 high, top becomes 10 + 23 + 10 = 43, and the next line shrinks the
            // panel from 105 to that height.
            top += title.Height + spacing;
            left = 10;

            filtre.Height = top;
            top = filtre.Top + filtre.Height + spacing;
            return filtre;
        }

        public Panel panelResult(Control predecesseur)
        {
            int left = predecesseur.Left;
            // Places the panel 10 pixels under the title panel, e.g. 3 + 43 + 10 = 56; with a
            // parent 700 high the panel is then 634 high.
            int top = predecesseur.Top + predecesseur.Height + 10;
            int width = predecesseur.Width;
            int height = parent.Height - top - 10;
            int exportSpace = 30;

            Panel panelResult = new Panel();

            panelResult.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            panelResult.BackColor = SystemColors.ActiveCaption;
            panelResult.Location = new Point(left, top);
            panelResult.Size = new Size(width, height);
            panelResult.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            //Grille de résultat
            top = 5;
            left = 5;

            dataGridResult = new DataGridView();
            dataGridResult.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridResult.BackgroundColor = SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridResult.ReadOnly = true;
            dataGridResult.AllowUserToAddRows = false;
            dataGridResult.Location = new Point(left, top);
            // Leaves a 5-pixel margin on each side and exportSpace plus 5 more at the bottom for
            // the export icon: a 634-high panel gives a grid 589 high.
            dataGridResult.Size = new Size(panelResult.Width - left * 2, panelResult.Height - top * 2 - 5 - exportSpace);
            panelResult.Controls.Add(dataGridResult);

            //Export Excel
            PictureBox excelExporter = new PictureBox();
            EGFormClass.AddExportTool(excelExporter, panelResult, dataGridResult);
            excelExporter.Click += new EventHandler(this.buttonExport_Click);

            return panelResult;
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;
            // The left joins keep labels that have no mapping; their garantie_code is null, so
            // their combo stays blank. Distinct merges repeated labels that carry the same mapping
            // into one row.
            string sql = "\r\nselect distinct\r\n\t/*front_gar_id\r\n\t,*/gar_intitule\r\n\t,garantie_code\r\n\t,garantie_intitule\r\nfrom\r\n\tfront_garanties\r\n\tleft join [dbo].[garantie_map] on [mgar_source_id] = front_gar_id\r\n\tleft join garanties on garantie_code = mgar_code\r\norder by\r\n\tgarantie_intitule asc\r\n\t,gar_intitule\r\n";

            ClassMssqlLoader LoadMssql = new ClassMssqlLoader();
            dataSet = LoadMssql.sql_to_dataset("Tables", sql, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables["Tables"];
            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;
            ClassDatagridviewTools DatagridTools = new ClassDatagridviewTools();
            DatagridTools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);

            //Activation des outils de tri et de redimensionnement
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;
            // EditOnEnter opens the combo cell as soon as it gets focus, so one click reaches the
            // drop-down.
            dataGridResult.EditMode = DataGridViewEditMode.EditOnEnter;

            //Définition des colonnes en readonly
            dataGridResult.ReadOnly = false;
            foreach (DataGridViewColumn col in dataGridResult.Columns)
            {
                col.ReadOnly = true;
            }

            //Mise en place de la colonne combo
            old_column_name = "garantie_code";
            new_column_name = "garantie_code_combo";
            comboBoxColumn = new DataGridViewComboBoxColumn();
            // The column is added before refreshComboGrid names it, so the loop there finds a
            // combo cell in every row.
            dataGridResult.Columns.Add(comboBoxColumn);
            refreshComboGrid(comboBoxColumn, StaticVar.queryComboGaranties);

            //Colonne bouton Ajouter
            DataGridViewButtonColumn button = new DataGridViewButtonColumn();
            button.HeaderText = "";
            button.Name = "AddItemGarantie";
            button.Text = "Ajouter";
            button.UseColumnTextForButtonValue = true;
            dataGridResult.Columns.Add(button);
            dataGridResult.CellClick += dataGridView1_CellClick;

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Also called after the Ajouter dialog closes. Loads the list from query and selects in
        /// each row the entry whose key equals the saved code. Rows with an empty or unknown code
        /// stay blank, and a failure on one row is swallowed.
        /// </summary>
        private void refreshComboGrid(DataGridViewComboBoxColumn combocolumn, string query)
        {
            Cursor.Current = Cursors.WaitCursor;
            mssqlLoader.eg_datagridcombo_load_sql(combocolumn, query, StaticVar.sqlConnectionString, dataGridResult.Columns[old_column_name]!);
            combocolumn.HeaderText = "Garantie mappée";
            combocolumn.Name = new_column_name;
            combocolumn.Width = 300;
            combocolumn.DropDownWidth = 260;
            combocolumn.MaxDropDownItems = 10;

            try
            {
                // Detached while the preselection runs, so setting values here is not taken for a
                // user change and saved.
                dataGridResult.CellValueChanged -= new DataGridViewCellEventHandler(DataGridResult_CellValueChanged);
            }
            catch (Exception)
            {

            }
            foreach (DataGridViewRow row in dataGridResult.Rows)
            {
                string value = row.Cells[old_column_name].Value?.ToString() ?? "";

                if (value != "")
                {
                    try
                    {
                        DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)dataGridResult.Rows[row.Index].Cells[new_column_name];
                        // The loader fills the column's DataSource; its Items collection stays empty.
                        foreach (KeyValuePair<string, string> item in (List<KeyValuePair<string, string>>)comboBoxColumn.DataSource)
                        {
                            if (item.Key.ToString() == value)
                            {
                                cell.Value = item.Key;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            try
            {
                // Reattached once every row is set, so from now on user edits trigger saves.
                dataGridResult.CellValueChanged += new DataGridViewCellEventHandler(DataGridResult_CellValueChanged);
            }
            catch (Exception)
            {

            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Saves only when the combo key differs from the saved garantie_code. Trace: saved "X",
        /// user picks "Y", the procedure runs, then the saved cell becomes "Y"; that write fires
        /// this handler again, but both sides are now "Y" and nothing is sent. Any exception is
        /// swallowed.
        /// </summary>
        private void DataGridResult_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                string old_value = dataGridResult.Rows[e.RowIndex].Cells[old_column_name].Value?.ToString() ?? "";
                string new_code = "";

                try
                {
                    DataGridViewComboBoxColumn combo = (DataGridViewComboBoxColumn)dataGridResult.Columns[new_column_name]!;
                    new_code = dataGridResult.Rows[e.RowIndex].Cells[combo.Index].Value?.ToString() ?? "";
                }
                catch (Exception) { }

                // The mapping is keyed by the row's label text (@gar_intitule), not by a source
                // id. The call runs on its own thread and its result is not checked.
                if (old_value != new_code)
                {
                    //Créer un thread
                    Thread thread = new Thread(
                    new EGESQLTHREAD
                    {
                        commandText = "sp_garantie_map_simple",
                        parameters =
                        {
                            new SqlParameter("@gar_intitule", dataGridResult.Rows[e.RowIndex].Cells["gar_intitule"].Value?.ToString() ?? ""),
                            new SqlParameter("@mgar_code", new_code)
                        },
                        commandType = CommandType.StoredProcedure
                    }.RunBackgroundQuery);
                    //Donner un nom au thread
                    thread.Name = "Mise a jour mapage de la garantie " ;
                    //Créer un élément ThreadCollection
                    ThreadCollection threadCollection = new ThreadCollection();
                    //Assigner le thread 
                    threadCollection.thread = thread;
                    //Ajouter l'élément à la liste
                    StaticVar.threadCollections.Add(threadCollection);
                    //Démarrer le thread
                    thread.Start();
                    // The chosen code is now the saved one, for the next change and the next refresh.
                    dataGridResult.Rows[e.RowIndex].Cells[old_column_name].Value = new_code;
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// FormList edits the garanties table through sp_garanties. After it closes, the combo list
        /// is reloaded and each row's selection is set again, so new guarantees can be picked
        /// without reloading the grid rows.
        /// </summary>
        private void dataGridView1_CellClick(object? sender, DataGridViewCellEventArgs e)
        {
            // Gestion du clic sur le bouton "Ajouter"
            if (e.RowIndex >= 0 && e.ColumnIndex == dataGridResult.Columns["AddItemGarantie"]!.Index)
            {
                FormList formList = new FormList("Liste des garanties", "", "select * from garanties", StaticVar.sqlConnectionString, "garanties", "sp_garanties");
                formList.ShowDialog();
                // A form shown with ShowDialog is not disposed when it closes, so it is released
                // here.
                formList.Dispose();

                // Rafraîchir la colonne combo après la fermeture du FormList
                refreshComboGrid(comboBoxColumn, StaticVar.queryComboGaranties);
            }
        }

        /// <summary>
        /// Exports the DataTable loaded by Show; the combo and button columns exist only in the
        /// grid, so they are not part of it.
        /// </summary>
        private void buttonExport_Click(object? sender, EventArgs e)
        {
            ClassExport EGExport = new ClassExport();
            EGExport.datatable_to_xlsx(dataTable);
        }
    }
}
