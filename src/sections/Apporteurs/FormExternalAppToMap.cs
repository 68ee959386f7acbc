/*
 * Lists the external introducers that still need a mapping, loaded once from
 * Core.vw_IntroducerExternalToMap into a grid, and can export the loaded table to Excel.
 * Right-clicking a data cell makes it current and opens a context menu with one item, which opens
 * FormAppNew pre-filled with that row's Apporteur value. When that dialog returns OK, the handler
 * inserts a row into Core.Introducers and, if it gets a positive id, calls
 * Core.sp_IntroducerExternalMaps for each selected grid row, linking its CodeApporteur and
 * SourceId to the new id. The grid keeps the rows loaded at construction.
 */
using Microsoft.Data.SqlClient;
using System.Data;

namespace LanneVia.Sync.WinForms.Sections.Apporteurs
{
    /// <summary>
    /// Formulaire de mapping des apporteurs externes.
    /// </summary>
    public partial class FormExternalAppToMap : Form
    {

        /// <summary>
        /// Points to the designer's dataGridViewMain; the handlers work through this field.
        /// </summary>
        private DataGridView dataGridResult;
        /// <summary>
        /// The same table is the binding source's data and what the Excel export writes.
        /// </summary>
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;

        int dec = 2; // Number of decimals
        /// <summary>
        /// One menu instance is reused for every right click; its items are rebuilt each time.
        /// </summary>
        ContextMenuStrip RightClicMenu = new System.Windows.Forms.ContextMenuStrip();

        /// <summary>
        /// Lists the external introducers not yet mapped, from Core.vw_IntroducerExternalToMap. The
        /// grid must expose the columns Apporteur, CodeApporteur and SourceId, which
        /// ClicCreateApp_Click reads.
        /// </summary>
        public FormExternalAppToMap()
        {
            InitializeComponent();

            dataGridResult = dataGridViewMain;

            // The table name must match between the load call and the Tables lookup below; with
            // different names, Tables[name] returns null.
            string name = "MappingApporteur";
            string query = "SELECT * FROM Core.vw_IntroducerExternalToMap";

            ClassMssqlLoader classMssqlLoader = new ClassMssqlLoader();
            dataSet = classMssqlLoader.sql_to_dataset(name, query, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables[name];

            bindingSource = new BindingSource();

            bindingSource.DataSource = dataTable;

            ClassDatagridviewTools datagridTools = new ClassDatagridviewTools();
            datagridTools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);

            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

            // The right-click handler is attached here rather than in the designer code.
            dataGridResult.CellMouseDown += dataGridView_CellMouseDown;

        }

        private void ExportExcelButton_Click(object sender, EventArgs e)
        {
            ClassExport classExport = new ClassExport();
            // Exports dataTable, the table bound to the grid.
            classExport.datatable_to_xlsx(dataTable);
        }

        #region RightClick

        private void dataGridView_CellMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
        {
           
            // Header cells report a row or column index of -1, so right-clicks on headers open no
            // menu.
            if (e.Button == MouseButtons.Right  && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                try
                {
                    // Clearing first keeps the menu to the single create item, instead of adding
                    // one more item on every right click.
                    RightClicMenu.Items.Clear();
                    RightClicMenu.Items.Add("Créer une Apporteurs avec ces items ?", null, ClicCreateApp_Click);
                    if (sender is DataGridView dgv)
                    {
                        DataGridViewCell clickedCell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
                        // Making the clicked cell current is what lets ClicCreateApp_Click read
                        // that row through CurrentCell.
                        dgv.CurrentCell = clickedCell;
                    }
                    // The menu opens at the screen position of the mouse cursor.
                    RightClicMenu.Show(System.Windows.Forms.Cursor.Position);
                }
                catch (Exception)
                {

                }
            }
        }
        private void ClicCreateApp_Click(object sender, EventArgs e)
        {
            // CurrentCell is the cell made current by the right-click handler.
            if (dataGridResult.CurrentCell.RowIndex >= 0)
            {
                // The view's Apporteur value becomes the default name in the new-introducer
                // dialog.
                string apporteur = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["Apporteur"].Value.ToString();
                FormAppNew formAppNew = new FormAppNew(apporteur);

                if (formAppNew.ShowDialog() == DialogResult.OK)
                {
                    // Récupération des valeurs depuis le formulaire
                    string code = formAppNew.Code;
                    string nom = formAppNew.Nom;
                    string adresse = formAppNew.Adresse;
                    string codePostal = formAppNew.CodePostal;
                    string pays = formAppNew.Pays;
                    string description = formAppNew.Description;
                    string Auxiliarisation = formAppNew.Auxiliarisation;
                        


                    // Requête SQL d'insertion et récupération de l'ID
                    string query = @"insert into Core.Introducers([Code],[Name],[Address],[ZipCode],[CountryCode],[Description],[AuxiliaryCode])
values(@code,@nom,@adresse,@codepostal,@pays,@description,@auxiliarisation)";

                    // The dialog's values are passed as SQL parameters rather than joined into the
                    // query text.
                    SqlParameter[] parameters = new SqlParameter[]
                    {
                        new SqlParameter("@code", code),
                        new SqlParameter("@nom", nom),
                        new SqlParameter("@adresse", adresse),
                        new SqlParameter("@codepostal", codePostal),
                        new SqlParameter("@pays", pays),
                        new SqlParameter("@description", description),
                        new SqlParameter("@auxiliarisation", Auxiliarisation)
                    };

                    
                    ClassSqlHelper eGSqlHelper = new ClassSqlHelper();
                    eGSqlHelper.debug = true;
                    // The returned value is used as the new introducer's id, and a value above
                    // zero counts as success.
                    int newAppId = eGSqlHelper.ExecuteInsertWithIdentity(
                        StaticVar.sqlConnectionString,
                        query,
                        CommandType.Text,
                        parameters
                    );

                    if (newAppId > 0)
                    {
                        // Lors du mapping
                        foreach (DataGridViewRow item in dataGridResult.SelectedRows)
                        {
                            // The loop goes over every selected row, not only the right-clicked
                            // one, so with several rows selected each external code is mapped to
                            // the same new introducer.
                            string codeApporteur = item.Cells["CodeApporteur"].Value.ToString();
                            int sourceId = Convert.ToInt32(item.Cells["SourceId"].Value);

                            // Each row's external code and source id are linked to the new id
                            // through the stored procedure.
                            eGSqlHelper.ExecuteScript(StaticVar.sqlConnectionString,
                                "Core.sp_IntroducerExternalMaps", 
                                CommandType.StoredProcedure,
                                new SqlParameter[]
                                {
                                new SqlParameter("@IntroducerId", newAppId),
                                new SqlParameter("@externalSourceId", sourceId),
                                new SqlParameter("@externalId", codeApporteur),
                                });
                            // One message box appears per mapped row.
                            MessageBox.Show("Mapping créé pour la Apporteur externe : " + codeApporteur + " (SourceId : " + sourceId + ")");
                        }
                    }
                    else
                    {
                        // No mapping is attempted when no positive id comes back.
                        MessageBox.Show("Erreur lors de la création de la Apporteur.");
                    }

                }
                // A form shown with ShowDialog is not disposed when it closes, so it is disposed
                // here, whether or not the user confirmed.
                formAppNew.Dispose();
            }
        }
        #endregion RightClik

    }
}
