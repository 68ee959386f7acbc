/*
 * Runs a query once, in the constructor, and shows the result in a grid with an export-to-Excel
 * button. A non-null parameter list, even an empty one, takes the parameterised path with the
 * given CommandType and loader debug on. A null list runs the plain query text. The result table
 * is looked up in the DataSet by the form title and bound through a BindingSource.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Sections;


namespace LanneVia.Sync.WinForms.Shared
{
    public partial class FormGrid : Form
    {
        /// <summary>
        /// Alias of the designer's dataGridViewMain, used for binding.
        /// </summary>
        private DataGridView dataGridResult;
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        private int dec = 2;
        public FormGrid(string titre, string query, List<SqlParameter> parameters, CommandType commandType = CommandType.Text)
        {
            InitializeComponent();
            this.Text = titre;

            dataGridResult = dataGridViewMain;

            // Exécuter la requête et récupérer les résultats
            if (parameters != null)
            {
                ClassMssqlLoader loader = new ClassMssqlLoader();
                loader.debug = true;
                dataSet = loader.sql_to_dataset_with_params(titre, query, StaticVar.sqlConnectionString, parameters.ToArray(), commandType);
            }
            else
            {
                ClassMssqlLoader loader = new ClassMssqlLoader();
                dataSet = loader.sql_to_dataset(titre, query, StaticVar.sqlConnectionString);
            }
            // On a null DataSet the form still opens, but with an empty grid and no bound table.
            if (dataSet == null)
            {
                MessageBox.Show("Aucun résultat.");
                return;
            }
            // DataSet.Tables returns null when no table bears this name, so the loader's table has
            // to be named after titre.
            dataTable = dataSet.Tables[titre];

            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            ClassDatagridviewTools datagridTools = new ClassDatagridviewTools();
            datagridTools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);
            // Set once shown: Mono binds the columns when the grid's handle is created and, in
            // AllCells, measures each column before its cells exist. AllCells measures every row,
            // so very large results slow down.
            Shown += (s, e) => dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;


        }

        /// <summary>
        /// Writes the table the grid was bound to, not the grid's current view.
        /// </summary>
        private void ExportExcelButton_Click(object sender, EventArgs e)
        {
            ClassExport exp = new ClassExport();
            exp.datatable_to_xlsx(dataTable);
        }
    }
}
