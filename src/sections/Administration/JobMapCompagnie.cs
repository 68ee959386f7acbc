/*
 * Builds an administration screen that lists external insurer records from Core.vw_InsurerMapState
 * and lets the user map each one to an internal insurer through a drop-down column. BuildForm must
 * run after parent is set: it creates the helpers, lays out a title panel with a result panel
 * under it, then calls Show to load and bind the data. Show adds the editable combo column and an
 * Ajouter button column, and refreshComboGrid fills the combo and preselects each row's saved code
 * while the change handler is detached. A combo change saves the mapping on a background thread.
 * The Ajouter button creates a new insurer, maps the row to it and reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Sections.Compagnies;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    /// <summary>
    /// Keeps the grid, its data and the two column names as instance state that Show,
    /// refreshComboGrid and both grid handlers share.
    /// </summary>
    class JobMapCompagnie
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
        /// Name of the grid column holding the saved internal code; set in Show, read by
        /// refreshComboGrid and the change handler, which also writes the new code back into it.
        /// </summary>
        string old_column_name;
        /// <summary>
        /// Name given to the combo column, used to reach its cells by name.
        /// </summary>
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
            title.Location = new Point(left, top + 2); //Ajout de 2 pour que la police soit centrée verticalement
            title.Font = new System.Drawing.Font(title.Font, FontStyle.Bold);
            title.Text = "Paramétrage du mappage des compagnies";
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
            // parent 700 high the panel is then 700 − 56 − 10 = 634 high.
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
            // the export icon: a 634-high panel gives a grid 634 − 10 − 5 − 30 = 589 high.
            dataGridResult.Size = new Size(panelResult.Width - left * 2, panelResult.Height - top * 2 - 5 - exportSpace);
            panelResult.Controls.Add(dataGridResult);

            //Export Excel
            PictureBox excelExporter = new PictureBox();
            // The click handler exports dataTable, the rows loaded by Show, rather than the grid
            // itself.
            EGFormClass.AddExportTool(excelExporter, panelResult, dataGridResult);
            excelExporter.Click += new EventHandler(this.buttonExport_Click);

            return panelResult;
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;
            // The view must supply CodeInterne, NomExterne, CodeExterne and SourceId, which later
            // code reads by column name.
            string sql = @"select * from Core.vw_InsurerMapState order by [NomExterne]";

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
            old_column_name = "CodeInterne";
            new_column_name = "compagnie_code_combo";
            comboBoxColumn = new DataGridViewComboBoxColumn();
            // The column is added before refreshComboGrid names it, so the loop there finds a
            // combo cell in every row.
            dataGridResult.Columns.Add(comboBoxColumn);
            refreshComboGrid(comboBoxColumn, StaticVar.queryComboCompagnies);

            //Colonne bouton Ajouter
            DataGridViewButtonColumn button = new DataGridViewButtonColumn();
            button.HeaderText = "";
            button.Name = "AddItemCompagnie";
            button.Text = "Ajouter";
            button.UseColumnTextForButtonValue = true;
            dataGridResult.Columns.Add(button);
            // Removing the handler first keeps a single subscription when Show runs again after
            // the Ajouter flow, so one click opens one dialog.
            dataGridResult.CellClick -= dataGridView1_CellClick;
            dataGridResult.CellClick += dataGridView1_CellClick;

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Loads the combo list from query, then selects in each row the entry whose key equals the
        /// saved code. Rows with an empty code or a code not in the list stay blank, and a failure
        /// on one row is swallowed so the other rows are still set.
        /// </summary>
        private void refreshComboGrid(DataGridViewComboBoxColumn combocolumn, string query)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The column named by old_column_name must exist in the loaded view, because the
            // null-forgiving operator hides a missing column here.
            mssqlLoader.eg_datagridcombo_load_sql(combocolumn, query, StaticVar.sqlConnectionString, dataGridResult.Columns[old_column_name]!);
            combocolumn.HeaderText = "Compagnie mappée";
            combocolumn.Name = new_column_name;
            combocolumn.Width = 300;
            combocolumn.DropDownWidth = 260;
            combocolumn.MaxDropDownItems = 10;

            try
            {
                // Detached while the preselection runs, so setting values here is not taken for a
                // user change and sent to the database.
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
                                // The key is stored as the cell value; the change handler later
                                // sends that key as the new code.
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

                // The update runs on its own thread, so the grid stays responsive; the handler
                // neither waits for the procedure nor checks its result before recording the new
                // code.
                if (old_value != new_code)
                {
                    //Créer un thread
                    Thread thread = new Thread(
                    new EGESQLTHREAD
                    {
                        commandText = "[Core].[sp_InsurerExternalMapsWithCode]",
                        parameters =
                        {
                            new SqlParameter("@insurerCode", new_code),
                            new SqlParameter("@externalSourceId", dataGridResult.Rows[e.RowIndex].Cells["SourceId"].Value?.ToString() ?? ""),
                            new SqlParameter("@externalId", dataGridResult.Rows[e.RowIndex].Cells["CodeExterne"].Value?.ToString() ?? "")
                        },
                        commandType = CommandType.StoredProcedure
                    }.RunBackgroundQuery);
                    //Donner un nom au thread
                    thread.Name = "Mise a jour mapage de la compagnie " ;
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
        /// Acts only on the Ajouter column of a data row, since header clicks have RowIndex −1. The
        /// dialog is prefilled with the row's NomExterne. On OK the insurer is inserted, its
        /// identity is read back, the row's SourceId and CodeExterne are mapped to that id, and the
        /// whole grid is reloaded. Cancelling changes nothing.
        /// </summary>
        private void dataGridView1_CellClick(object? sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == dataGridResult.Columns["AddItemCompagnie"]!.Index)
            {
                Apporteurs.FormAppNew newcie = new Apporteurs.FormAppNew(dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["NomExterne"].Value?.ToString() ?? "");
                if (newcie.ShowDialog() == DialogResult.OK)
                {
                    string code = newcie.Code;
                    string nom = newcie.Nom;
                    string adr = newcie.Adresse;
                    string cp = newcie.CodePostal;
                    string pays = newcie.Pays;
                    string desc = newcie.Description;
                    string aux = newcie.Auxiliarisation;

                    const string sql = @"insert into Core.Insurers([Code],[Name],[Address],[ZipCode],[CountryCode],[Description],[AuxiliaryCode])
values(@code,@nom,@adresse,@codepostal,@pays,@description,@auxiliarisation)";
                    SqlParameter[] parameters =
                    {
                        new SqlParameter("@code", code),
                        new SqlParameter("@nom", nom),
                        new SqlParameter("@adresse", adr),
                        new SqlParameter("@codepostal", cp),
                        new SqlParameter("@pays", pays),
                        new SqlParameter("@description", desc),
                        new SqlParameter("@auxiliarisation", aux)
                    };
                    ClassSqlHelper SqlHelper = new ClassSqlHelper { debug = true };
                    int newId = SqlHelper.ExecuteInsertWithIdentity(StaticVar.sqlConnectionString, sql, CommandType.Text, parameters);
                    // A non-positive id means the insert returned no usable identity, so the
                    // mapping step is skipped.
                    if (newId <= 0)
                    {
                        MessageBox.Show("Erreur lors de la création de la compagnie.");
                        return;
                    }

                    string ext_code = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["CodeExterne"].Value?.ToString() ?? "";
                    int ext_source_id = Convert.ToInt32(dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["SourceId"].Value);

                    // Unlike the combo path, this procedure takes the numeric insurer id rather
                    // than a code.
                    const string sql2 = "Core.sp_InsurerExternalMaps";
                    SqlParameter[] parameters2 =
                    {
                        new SqlParameter("@insurerId", newId),
                        new SqlParameter("@externalSourceId", ext_source_id),
                        new SqlParameter("@externalId", ext_code)
                    };
                    SqlHelper.ExecuteScript(StaticVar.sqlConnectionString, sql2, CommandType.StoredProcedure, parameters2);

                    // Reloading makes the new insurer appear in the combo list and shows this row
                    // with its new mapping.
                    Show();
                }
            }
        }
        /// <summary>
        /// Exports the DataTable loaded by the last Show; the combo and button columns exist only
        /// in the grid, so they are not part of it.
        /// </summary>
        private void buttonExport_Click(object? sender, EventArgs e)
        {
            ClassExport EGExport = new ClassExport();
            EGExport.datatable_to_xlsx(dataTable);
        }
    }
}
