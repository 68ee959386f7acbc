/*
 * Lists the active synchronisation scripts selected by a type and an id, then runs each one and
 * shows its counts in extra grid columns. Type 1 selects a single script, type 2 selects the
 * scripts of one EntitySoftwares row, and type 3 selects all active scripts. The constructor picks
 * the matching query, loads it, and binds it read-only. It then adds ten display-only result
 * columns, shows the form, and calls run_sync straight away. run_sync opens a batch row in
 * Spy.SyncHeader, marks every row TO DO, and hands each row's script id and result cells to a
 * ClassSynchronisation. Finally it stamps the batch end date. The grid cells are the only channel
 * through which each synchronisation reports its counts and status.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms
{
    public class FormSync : Form
    {
        /// <summary>
        /// Replaced by the loader's result in the constructor.
        /// </summary>
        private DataSet dataSet = new DataSet();
        private DataTable dataTable = null;
        private BindingSource bindingSource = null;
        private DataGridView dataGridResult = null;
        /// <summary>
        /// The result columns are created in the constructor. run_sync looks them up by their Name
        /// strings rather than through these fields, so those names and the lookups must stay
        /// identical.
        /// </summary>
        private DataGridViewTextBoxColumn column_nb_destination;
        private DataGridViewTextBoxColumn column_nb_source;
        private DataGridViewTextBoxColumn column_nb_add;
        private DataGridViewTextBoxColumn column_nb_edit;
        private DataGridViewTextBoxColumn column_nb_errorfk;
        private DataGridViewTextBoxColumn column_nb_error;
        private DataGridViewTextBoxColumn column_state;
        private DataGridViewTextBoxColumn column_nb_wait;
        private DataGridViewTextBoxColumn column_nb_delete;
        private DataGridViewTextBoxColumn column_nb_destination_wait;
        bool debug = false;
        private string Mystoredprocedure = null;
        /// <summary>
        /// The type number as a string. run_sync writes it into SyncHeader.Type for each batch it
        /// opens.
        /// </summary>
        private string type_synchro;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// id is read as an integer. With a type outside 1 to 3, the constructor stops after
        /// InitializeComponent, leaving an empty window with no grid, no data and no
        /// synchronisation.
        /// </summary>
        public FormSync(string id, int type, bool debugfromform)
        {
            debug = debugfromform;

            //Prépare l'ui
            InitializeComponent();

            //Définition des variables pour les fonctions
            type_synchro = type.ToString();

            // Only the name under which the loader stores the result table and the key used to
            // read it back.
            string mytable = "test";
            string sqlqueryscript = "";

            // Together these three tests reject every type except 1, 2 and 3.
            if(type == 0 || type < 0 || type > 3){
                return;
            }

            //Identifiant numérique uniquement
            int idValue;
            // A failed parse leaves idValue at 0. Because an int is concatenated, only digits
            // reach the SQL. For example, id "12" gives "and ss.Id = 12", while "abc" gives "and
            // ss.Id = 0".
            int.TryParse(id, out idValue);

            // Type 1 matches on the script id and sorts by table name. Type 2 matches on the
            // entity software id and sorts by table order. The order matters because run_sync
            // processes rows in grid order.
            if (type == 1)
            {
                //un script
                sqlqueryscript =  @"
select 
	SyncScriptId = ss.Id
	,SyncTable = st.Name
	,EntitySoftwares = es.EntityCode+'-'+es.SoftwareCode
	,TableOrder = st.[Order]
	--,sincps_scripts 
from 
	Setting.SyncScripts ss 
	inner join Setting.EntitySoftwares es on es.Id = ss.EntitySoftwareId
	inner join Setting.SyncTables st on st.Id = ss.TableId
where 
	ss.IsActive = 1
	and es.IsActive = 1
	and st.IsActive = 1
	and ss.Id = " + idValue + @"
order by
	st.Name
";
            }
            else if (type == 2)
            {
                //un logiciel //un profil //un ensembre de logiciel
                sqlqueryscript = @"
select 
	SyncScriptId = ss.Id
	,SyncTable = st.Name
	,EntitySoftwares = es.EntityCode+'-'+es.SoftwareCode
	,TableOrder = st.[Order]
	--,sincps_scripts 
from 
	Setting.SyncScripts ss 
	inner join Setting.EntitySoftwares es on es.Id = ss.EntitySoftwareId
	inner join Setting.SyncTables st on st.Id = ss.TableId
where 
	ss.IsActive = 1
	and es.IsActive = 1
	and st.IsActive = 1
	and es.Id = " + idValue + @"
order by
	st.[Order]
";
            }
            else if (type == 3)
            {
                // Type 3 has no id filter, so idValue is unused. Rows come grouped by entity
                // software and in table order within each group.
                sqlqueryscript = @"
select 
	SyncScriptId = ss.Id
	,SyncTable = st.Name
	,EntitySoftwares = es.EntityCode+'-'+es.SoftwareCode
	,TableOrder = st.[Order]
	--,sincps_scripts 
from 
	Setting.SyncScripts ss 
	inner join Setting.EntitySoftwares es on es.Id = ss.EntitySoftwareId
	inner join Setting.SyncTables st on st.Id = ss.TableId
where 
	ss.IsActive = 1
	and es.IsActive = 1
	and st.IsActive = 1
order by
	es.Id	
	,st.[Order]
";
            }

            // Running position inside the header panel. After the header, top is reset to where
            // the result panel starts.
            int top = 10;
            int left = 10;

            //Affichage de l'entête
            Panel p_header = new Panel();
            p_header.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            p_header.Location = new System.Drawing.Point(10, 10);
            p_header.Size = new System.Drawing.Size(this.Width - 40, 100);
            p_header.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(p_header);

            //Button Valider
            Button buttonSubmit = new Button();
            buttonSubmit.Location = new System.Drawing.Point(left, top - 1);
            buttonSubmit.Size = new System.Drawing.Size(120, 27);
            buttonSubmit.Text = "Valider";
            buttonSubmit.UseVisualStyleBackColor = true;
            buttonSubmit.Click += new EventHandler(buttonSubmit_Click);
            p_header.Controls.Add(buttonSubmit);

            // With the button hidden, the only synchronisation run is the one the constructor
            // starts.
            buttonSubmit.Visible = false;//bug avec le width change
            // With top at 10 and the button 27 high, the header is 47 high. top then becomes 10 +
            // 47 = 57, and 77 once the 20 gap is added for the result panel.
            p_header.Height = top + buttonSubmit.Height + 10;
            top = p_header.Top + p_header.Height;

            //Affichage du résultat
            top += 20;
            Panel p_result = new Panel();
            p_result.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            p_result.Location = new System.Drawing.Point(10, top);
            p_result.Size = new System.Drawing.Size(this.Width - 40, this.Height - top - 50);
            p_result.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(p_result);

            //Création de la table de résultat
            //Création du datasource source d'appel des données
            Sections.ClassFormStandard cfs = new Sections.ClassFormStandard();
            dataGridResult = new DataGridView();
            cfs.AddDatagridView(10, p_result, dataGridResult, "detail", 40);
            dataGridResult.ReadOnly = true;

            //Recupère les data
            Cursor.Current = Cursors.WaitCursor;
            // Loads through the application-wide connection string and stores the result under the
            // name "test".
            dataSet = new ClassMssqlLoader().sql_to_dataset(mytable, sqlqueryscript, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables[mytable];

            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;
            new ClassDatagridviewTools().bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, 2);
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

            //Cellules de renseignement
            dataGridResult.ReadOnly = true;
            // With no new-row line, every grid row is a data row. run_sync parses SyncScriptId
            // from every row, and an empty new-row line would have no value there.
            dataGridResult.AllowUserToAddRows = false;

            //Supprime le tri des colonnes //permet de ne pas le tri
            foreach (DataGridViewColumn column in dataGridResult.Columns)
            {
                // Turning sorting off keeps the displayed order equal to the query order, which is
                // the order run_sync processes scripts in.
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }


            //Affichage des resultats
            column_nb_destination = new DataGridViewTextBoxColumn();
            // These columns are added after binding, so they exist only in the grid and not in
            // dataTable. ClassSynchronisation fills them through the cells run_sync hands it.
            column_nb_destination.HeaderText = "Nombre destination";
            column_nb_destination.Name = "nb_destination";
            column_nb_destination.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_destination);

            column_nb_destination_wait = new DataGridViewTextBoxColumn();
            column_nb_destination_wait.HeaderText = "Nombre non traité";
            column_nb_destination_wait.Name = "nb_destination_wait";
            column_nb_destination_wait.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_destination_wait);


            column_nb_source = new DataGridViewTextBoxColumn();
            column_nb_source.HeaderText = "Nombre source";
            column_nb_source.Name = "nb_source";
            column_nb_source.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_source);

            column_nb_wait = new DataGridViewTextBoxColumn();
            column_nb_wait.HeaderText = "Nombre restant";
            column_nb_wait.Name = "nb_wait";
            column_nb_wait.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_wait);

            column_nb_add = new DataGridViewTextBoxColumn();
            column_nb_add.HeaderText = "Nombre Add";
            column_nb_add.Name = "nb_add";
            column_nb_add.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_add);

            column_nb_edit = new DataGridViewTextBoxColumn();
            column_nb_edit.HeaderText = "Nombre Edit";
            column_nb_edit.Name = "nb_edit";
            column_nb_edit.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_edit);

            column_nb_delete = new DataGridViewTextBoxColumn();
            column_nb_delete.HeaderText = "Nombre Delete";
            column_nb_delete.Name = "nb_delete";
            column_nb_delete.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_delete);

            column_nb_errorfk = new DataGridViewTextBoxColumn();
            column_nb_errorfk.HeaderText = "FK";
            column_nb_errorfk.Name = "nb_fk";
            column_nb_errorfk.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_errorfk);

            column_nb_error = new DataGridViewTextBoxColumn();
            column_nb_error.HeaderText = "Error";
            column_nb_error.Name = "nb_error";
            column_nb_error.ReadOnly = true;
            dataGridResult.Columns.Add(column_nb_error);

            column_state = new DataGridViewTextBoxColumn();
            column_state.HeaderText = "Status";
            column_state.Name = "status";
            column_state.ReadOnly = true;
            // Wider than the count columns, presumably to fit status text.
            column_state.Width = 250;
            dataGridResult.Columns.Add(column_state);


            Cursor.Current = Cursors.Default;


            //Ajout du bouton de sortie excel
            PictureBox B_excel = new PictureBox();
            cfs.AddExportTool(B_excel, p_result, dataGridResult);
            B_excel.Click += new EventHandler(B_excel_Click);



            //Initialisation des requettes
            this.Visible = true;
            // The form is shown and painted before the constructor starts run_sync on the same
            // thread. This way the list is visible while the synchronisation runs.
            this.Refresh();

            //Lancement des requettes
            run_sync();

            // Repaints once every script has run, so the final counts and statuses are displayed.
            this.Refresh();
        }

        /// <summary>
        /// Each click starts a new batch with its own SyncHeader row.
        /// </summary>
        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            run_sync();
        }

        /// <summary>
        /// Does nothing when the query returned no rows. Otherwise every step runs on the UI
        /// thread, one script after another.
        /// </summary>
        private void run_sync()
        {
            if (dataTable.Rows.Count > 0)
            {
                string idheader = "0";
                {
                    ClassSqlHelper ClassSqlHelper = new ClassSqlHelper();
                    // The insert and the identity read run as one command batch, so scope_identity
                    // returns the id of the row just inserted.
                    string myquery = "insert into [Spy].[SyncHeader] ([Type]) values (@type); select scope_identity() as id;";

                    ClassSqlHelper.debug = false;

                    var param = new List<SqlParameter>();
                    param.Add(new SqlParameter("@type", type_synchro));

                    using (SqlDataReader reader = ClassSqlHelper.ExecuteReader(StaticVar.sqlConnectionString, myquery, CommandType.Text, param.ToArray()))
                    {
                        while (reader.Read())
                        {
                            // The column is aliased "id" but read as "Id". SqlDataReader's name
                            // lookup falls back to a case-insensitive match, so the lookup
                            // succeeds. If no row comes back, idheader stays "0".
                            idheader = reader["Id"].ToString();
                        }
                    }
                }

                //Met tous à To do
                foreach (DataGridViewRow row in dataGridResult.Rows)
                {
                    // Every row is marked before the batch id is checked, so after a failed insert
                    // the rows still show TO DO.
                    dataGridResult.Rows[row.Index].Cells["status"].Value = "TO DO";
                }

                // Stops before any script runs when no batch id came back. No end date is written
                // in that case.
                if (idheader == "0" || idheader == "")
                {
                    MessageBox.Show("Erreur lors de la création du lot de synchronisation. Annulation.");
                    return;
                }

                foreach (DataGridViewRow row in dataGridResult.Rows)
                {
                    // Int32.Parse throws if the SyncScriptId cell is empty or not numeric.
                    int syncScriptId = Int32.Parse(dataGridResult.Rows[row.Index].Cells["SyncScriptId"].Value.ToString());
                    string mytable = dataGridResult.Rows[row.Index].Cells["SyncTable"].Value.ToString();

                    // A fresh ClassSynchronisation is created for each row. It gets the batch id,
                    // that row's own result cells, the grid and the form, then syncdata runs that
                    // script before the loop moves on.
                    Sections.Synchronisation.ClassSynchronisation cs = new Sections.Synchronisation.ClassSynchronisation();
                    cs.id_log_lot = idheader;
                    cs.cell_nb_destination = dataGridResult.Rows[row.Index].Cells["nb_destination"];
                    cs.cell_nb_destination_wait = dataGridResult.Rows[row.Index].Cells["nb_destination_wait"];
                    cs.cell_nb_source = dataGridResult.Rows[row.Index].Cells["nb_source"];
                    cs.cell_nb_wait = dataGridResult.Rows[row.Index].Cells["nb_wait"];
                    cs.cell_nb_add = dataGridResult.Rows[row.Index].Cells["nb_add"];
                    cs.cell_nb_edit = dataGridResult.Rows[row.Index].Cells["nb_edit"];
                    cs.cell_nb_delete = dataGridResult.Rows[row.Index].Cells["nb_delete"];
                    cs.cell_nb_fk = dataGridResult.Rows[row.Index].Cells["nb_fk"];
                    cs.cell_nb_error = dataGridResult.Rows[row.Index].Cells["nb_error"];
                    cs.cell_status = dataGridResult.Rows[row.Index].Cells["status"];
                    cs.AllowDelete = true;
                    cs.formulaire = dataGridResult;
                    cs.form = this;
                    cs.debug = false;
                    cs.syncdata(syncScriptId);

                }

                {
                    ClassSqlHelper ClassSqlHelper = new ClassSqlHelper();
                    // Runs only after every row's syncdata call has returned, and closes the batch
                    // identified by idheader.
                    string myquery = @"update [Spy].[SyncHeader] set [EndDate] = getdate() where id = @logid";

                    ClassSqlHelper.debug = false;

                    var param = new List<SqlParameter>();
                    param.Add(new SqlParameter("@logid", idheader));

                    // The reader is used only to execute the update and is disposed without being
                    // read.
                    using (SqlDataReader reader = ClassSqlHelper.ExecuteReader(StaticVar.sqlConnectionString, myquery, CommandType.Text, param.ToArray()))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The export uses this window's dataTable, so the result columns added only to the grid are
        /// not in the file.
        /// </summary>
        private void B_excel_Click(object sender, EventArgs e)
        {
            //https://github.com/ClosedXML/ClosedXML/tree/main
            //https://github.com/ClosedXML/ClosedXML/wiki/Using-The-ClosedXML-API
            ClassExport ExportXLSX = new ClassExport();
            // Exports dataTable only, so the file holds the script list from the query without the
            // counts and statuses shown in the grid.
            ExportXLSX.datatable_to_xlsx(dataTable);

            return;
        }

        private void FormSync_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The empty override never calls base.OnFormClosing, so the FormClosing event is not
        /// raised for this form. The close itself still proceeds, since Cancel is never set.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Must run before the constructor lays out its panels, because their sizes come from the
        /// 1956×985 client size set here. The window icon is loaded from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSync));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1956, 985);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4, 3, 4, 3);
            this.MinimumSize = new System.Drawing.Size(872, 456);
            this.Name = "FormSync";
            this.Text = "Synchronisation";
            this.Load += new EventHandler(this.FormSync_Load);
            this.ResumeLayout(false);
        }

    }
}
