/*
 * Builds a screen that maps external introducers from Core.vw_IntroducerMapState to introducer
 * codes. It lays out a title panel and a grid, loads the view and adds a combo column over
 * CodeInterne plus an "Ajouter" button column. Changing a combo starts a background thread that
 * runs [Core].[sp_IntroducerExternalMapsWithCode] with the chosen code and the row's SourceId and
 * CodeExterne. The button opens FormAppNew; on OK it inserts into Core.Introducers, links the new
 * row with Core.sp_IntroducerExternalMaps, and reloads everything with Show.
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
    /// Keeps the grid, the loaded table and the combo column shared by Show, refreshComboGrid and
    /// the grid handlers. Each Show replaces the table and the combo column.
    /// </summary>
    class JobMapApporteur
    {
        /// <summary>
        /// Set this before BuildForm, because both panels take their sizes from it and are added to
        /// its Controls.
        /// </summary>
        public Control parent;

        private CheckBox checkBoxActive;
        private Button buttonCancel;
        private Button buttonSubmit;
        private DataGridView dataGridResult;
        /// <summary>
        /// Replaced on each Show, including the one after an introducer is created, so an export
        /// writes the latest load.
        /// </summary>
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        private int dec = 2;

        ContextMenuStrip RightClicMenu = new ContextMenuStrip();

        /// <summary>
        /// Set in Show before refreshComboGrid runs, and read by the change handler. The first
        /// names the view column holding the saved code, the second the combo column.
        /// </summary>
        private string old_column_name;
        private string new_column_name;
        /// <summary>
        /// A new column is assigned on each Show. refreshComboGrid configures this field rather
        /// than its parameter, so it must be the column just added.
        /// </summary>
        DataGridViewComboBoxColumn comboBoxColumn;

        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;

        /// <summary>
        /// The helpers are created before the panels because panelResult uses EGFormClass and
        /// refreshComboGrid uses mssqlLoader. Show comes last because it needs the grid built in
        /// panelResult.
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
            // The panel starts at x = 263 and is 266 narrower than the parent; a parent 1200 wide
            // gives a panel 934 wide ending at 1197.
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
            label_filtres_titre.Text = "Paramétrage du mappage des Apporteurs";
            label_filtres_titre.AutoSize = true;
            label_filtres_titre.Width = 200;
            panel_filtres.Controls.Add(label_filtres_titre);

            pos_next_top += label_filtres_titre.Height + ecartement;
            pos_next_left = 10;

            // The panel shrinks to 10 + label height + 10, so a label 23 high gives a height of 43
            // instead of 105.
            panel_filtres.Height = pos_next_top;

            // Besoin du prochain pos top
            pos_next_top = panel_filtres.Top + panel_filtres.Height + ecartement;

            return panel_filtres;
        }
        public Panel panelResult(Control predecesseur)
        {
            // On récupère la position de la précedente zone
            int pos_next_left = predecesseur.Left;
            // The result panel is placed 10 pixels under the title panel and fills the parent down
            // to a 10 pixel margin; a title panel at 3 and 43 high puts it at 56.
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
            // This leaves 5 pixels around the grid plus 30 more below it; a panel 534 high gives a
            // grid 489 high.
            dataGridResult.Size = new Size(panel_result.Width - (pos_next_left * 2), (panel_result.Height - pos_next_top * 2 - 5 - placeBouton));
            panel_result.Controls.Add(dataGridResult);

            PictureBox buttonExport = new PictureBox();
            EGFormClass.AddExportTool(buttonExport, panel_result, dataGridResult);

            buttonExport.Click += buttonExport_Click;

            return panel_result;
        }

        /// <summary>
        /// Also called again after an introducer is created; each call rebuilds the columns, then
        /// adds the combo and button columns again.
        /// </summary>
        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            // The combo, the save and the creation path read NomExterne, CodeInterne, SourceId and
            // CodeExterne by name, so the view must supply these columns.
            string query = @"select * from Core.vw_IntroducerMapState order by [NomExterne]";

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
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;
            dataGridResult.EditMode = DataGridViewEditMode.EditOnEnter;
            // Only columns added after this loop stay editable, which in practice means the combo
            // column; EditOnEnter starts editing as soon as a combo cell is entered.
            dataGridResult.ReadOnly = false;

            foreach (DataGridViewColumn column in dataGridResult.Columns)
            {
                column.ReadOnly = true;
            }

            // Column apporteur mappée


            old_column_name = "CodeInterne";
            new_column_name = "Apporteur_code_combo";
            comboBoxColumn = new DataGridViewComboBoxColumn();
            dataGridResult.Columns.Add(comboBoxColumn);

            // Runs after the names and the combo column are set, because it looks up both columns
            // by name.
            refreshComboGrid(comboBoxColumn, StaticVar.queryComboApporteurs);

            // Creation d'un nouvel apporteur
            DataGridViewButtonColumn buttonColumnApporteur = new DataGridViewButtonColumn();
            buttonColumnApporteur.HeaderText = "";
            buttonColumnApporteur.Name = "AddItemApporteur";
            buttonColumnApporteur.Text = "Ajouter";
            buttonColumnApporteur.UseColumnTextForButtonValue = true;
            dataGridResult.Columns.Add(buttonColumnApporteur);

            // Removed first, so that a repeat call to Show does not open the form twice per click.
            dataGridResult.CellClick -= dataGridView1_CellClick;
            dataGridResult.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);

            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Loads the combo entries from the query, then selects in each row the entry whose key
        /// equals that row's CodeInterne.
        /// </summary>
        private void refreshComboGrid(DataGridViewComboBoxColumn combocolumn, string query)
        {
            Cursor.Current = Cursors.WaitCursor;

            mssqlLoader.eg_datagridcombo_load_sql(combocolumn, query, StaticVar.sqlConnectionString, dataGridResult.Columns[old_column_name]);
            comboBoxColumn.HeaderText = "Apporteur mappée";
            comboBoxColumn.Name = new_column_name;
            comboBoxColumn.Width = 300;
            comboBoxColumn.DropDownWidth = 260;
            comboBoxColumn.MaxDropDownItems = 10;

            // Enleve cet évenement pendant le chargement
            try
            {
                // Detached so the preselection below does not reach the change handler and start
                // saves. Removing it first also keeps a single subscription when Show runs again.
                dataGridResult.CellValueChanged -= DataGridResult_CellValueChanged;
            }
            catch
            {

            }

            foreach (DataGridViewRow row in dataGridResult.Rows)
            {
                // A CodeInterne held as a database null becomes an empty string, so rows with no
                // mapping are skipped.
                string value = row.Cells[old_column_name].Value.ToString();
                if (value != "")
                {
                    try
                    {
                        // A cast failure or any other error here is swallowed, and only this row
                        // is left unselected.
                        DataGridViewComboBoxCell cell_combo = (DataGridViewComboBoxCell)dataGridResult.Rows[row.Index].Cells[new_column_name];
                        // The loader fills the column's DataSource; its Items collection stays empty.
                        foreach (KeyValuePair<string, string> cle in (List<KeyValuePair<string, string>>)comboBoxColumn.DataSource)
                        {
                            // On la Selectione
                            if (cle.Key.ToString() == value)
                            {
                                // A row whose CodeInterne is "A12" gets the entry keyed "A12"; a
                                // code missing from the list leaves the cell empty.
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
        /// Any exception here is swallowed, including a missing SourceId or CodeExterne value, and
        /// then no save runs.
        /// </summary>
        private void DataGridResult_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                string old_code = dataGridResult.Rows[e.RowIndex].Cells[old_column_name].Value.ToString();
                string code_combo = "";
                try
                {
                    DataGridViewComboBoxColumn combo_column = (DataGridViewComboBoxColumn)dataGridResult.Columns[new_column_name];
                    // When the combo value is null, this throws and code_combo stays empty, so a
                    // mapped row would send an empty IntroducerCode.
                    code_combo = dataGridResult.Rows[e.RowIndex].Cells[combo_column.Index].Value.ToString();
                }
                catch
                {

                }

                // Setting CodeInterne after the save raises this event once more for that cell.
                // Both codes are then equal, so nothing more is sent.
                if (old_code != code_combo)
                {
                    // Initialisation du thread
                    Thread thread = new Thread(new EGESQLTHREAD
                    {
                        commandText = "[Core].[sp_IntroducerExternalMapsWithCode]",
                        parameters = {
                            new SqlParameter("@IntroducerCode", code_combo),
                            new SqlParameter("@externalSourceId", dataGridResult.Rows[e.RowIndex].Cells["SourceId"].Value.ToString()),
                            new SqlParameter("@externalId", dataGridResult.Rows[e.RowIndex].Cells["CodeExterne"].Value.ToString())
                        },
                        commandType = CommandType.StoredProcedure,
                    }.RunBackgroundQuery);
                    thread.Name = "Mise a jour mapage de la Apporteur ";

                    // Creation de la collection
                    ThreadCollection threadcoll = new ThreadCollection();
                    threadcoll.thread = thread;
                    // Every save thread is recorded in the shared StaticVar.threadCollections
                    // before it starts. The grid is updated right away without waiting for the
                    // procedure.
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
        /// Header clicks (row -1) are ignored. The dialog is prefilled with the NomExterne of the
        /// grid's current row, and nothing is written unless it returns OK.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == dataGridResult.Columns["AddItemApporteur"].Index)
                {
                    // Appel du nouveau form de création apporteur
                    FormAppNew nouvelapporteur = new FormAppNew(dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["NomExterne"].Value.ToString());
                    if (nouvelapporteur.ShowDialog() == DialogResult.OK)
                    {
                        // On recupere les datas pour la création 
                        string code = nouvelapporteur.Code;
                        string nom = nouvelapporteur.Nom;
                        string adresse = nouvelapporteur.Adresse;
                        string codepostal = nouvelapporteur.CodePostal;
                        string pays = nouvelapporteur.Pays;
                        string description = nouvelapporteur.Description;
                        string auxiliarisation = nouvelapporteur.Auxiliarisation;

                        // Script 
                        string sqlInsert = @"insert into Core.Introducers([Code],[Name],[Address],[ZipCode],[CountryCode],[Description],[AuxiliaryCode])
                                               values(@code,@nom,@adresse,@codepostal,@pays,@description,@auxiliarisation)";
                        // Each dialog value becomes one parameter, in the same order as the
                        // insert's column list.
                        SqlParameter[] parameters = new SqlParameter[]
                        {
                            new SqlParameter("@code", code),
                            new SqlParameter("@nom", nom),
                            new SqlParameter("@adresse", adresse),
                            new SqlParameter("@codepostal", codepostal),
                            new SqlParameter("@pays", pays),
                            new SqlParameter("@description",description ),
                            new SqlParameter("@auxiliarisation",auxiliarisation )
                        };

                        // Execution du script d'insertion 
                        ClassSqlHelper sqlh = new ClassSqlHelper();

                        sqlh.debug = true; 

                        // The result is taken as the new Core.Introducers id. A value of 0 or
                        // below shows a message and returns, so no link is made and the grid is
                        // not reloaded.
                        int newIntroducerId = sqlh.ExecuteInsertWithIdentity(StaticVar.sqlConnectionString, sqlInsert, System.Data.CommandType.Text, parameters);
                        if (newIntroducerId <= 0)
                        {
                            MessageBox.Show("Erreur lors de la création de la Apporteur.");
                            return;
                        }

                        // On recupere le code externe ET sourceId  
                        string codeExterne = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["CodeExterne"].Value.ToString();
                        // CodeExterne and SourceId come from the same current row whose NomExterne
                        // filled the dialog. After Core.sp_IntroducerExternalMaps links the new id
                        // to them, Show reloads the view and rebuilds the combo list.
                        int sourceId = Convert.ToInt32(dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["SourceId"].Value);

                        // Appel de la procédure sp_IntroducerExternalMaps avec liaison des interlocuteurs 
                        // avec chaque apporteur
                        sqlh.ExecuteScript(StaticVar.sqlConnectionString, "Core.sp_IntroducerExternalMaps"
                                    , CommandType.StoredProcedure, new SqlParameter("@IntroducerId", newIntroducerId)
                                                                                                   , new SqlParameter("@externalSourceId", sourceId)
                                                                                                   , new SqlParameter("@externalId", codeExterne));

                        // On charge de nouveau pour recharger les libelles dans la datagrid 
                        Show();
                    }
                }
            }
        }
        /// <summary>
        /// Exports dataTable from the most recent Show, not the grid's visible cells, so the combo
        /// and button columns are not included.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport class_export = new ClassExport();
            class_export.datatable_to_xlsx(dataTable);
        }
    }
}
