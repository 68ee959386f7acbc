using Microsoft.Data.SqlClient;
using System.Data;
using LanneVia.Sync.WinForms.Sections;

namespace LanneVia.Sync.WinForms.Shared
{
    /// <summary>
    /// A screen made of a filter panel over a result grid with its Excel export: the grid shows
    /// one query, a right-click on a row offers one menu item, and a save runs a stored procedure
    /// then rebuilds the screen.
    /// </summary>
    public abstract class GridScreen
    {
        public Control parent;
        protected FormBuilder formBuilder;
        protected PanelResult panelResult;
        /// <summary>
        /// Id of the row picked for editing; DBNull.Value after each build, for a new row.
        /// </summary>
        protected object id;
        private string tableName;
        private string query;
        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();

        public abstract void BuildForm();

        /// <summary>
        /// Builds the filter panel ("Mettre à jour" button when save is given), the grid under it
        /// and, when menuText is given, the right-click menu that passes the row to rowAction; then
        /// loads the query.
        /// </summary>
        protected void Build(string title, List<FormFieldDefinition> fields, string tableName, string query, string menuText = null, Action<DataGridViewRow> rowAction = null, EventHandler save = null)
        {
            id = DBNull.Value;
            this.tableName = tableName;
            this.query = query;
            formBuilder = new FormBuilder();
            List<ButtonDefinition> buttons = null;
            if (save != null)
            {
                buttons = new List<ButtonDefinition>
                {
                    new ButtonDefinition { Name = "Update", Text = "Mettre à jour", Width = 120, ClickHandler = save },
                };
            }
            var panelFiltre = formBuilder.BuildFilterPanel(parent, title, fields, buttons);
            CompleteFilterPanel(panelFiltre);
            parent.Controls.Add(panelFiltre);
            panelResult = new PanelResult();
            parent.Controls.Add(panelResult.PanelStandard(parent, panelFiltre));
            if (menuText != null)
            {
                panelResult.dataGrid.CellMouseDown += (sender, e) => ShowRowMenu(sender as DataGridView, e, menuText, rowAction);
            }

            Show();
        }

        /// <summary>
        /// Called once the filter panel is built, before it is added to the parent.
        /// </summary>
        protected virtual void CompleteFilterPanel(Panel panelFiltre)
        {
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            DataSet dataSet = mssqlLoader.sql_to_dataset(tableName, query, StaticVar.sqlConnectionString);
            panelResult.dataTable = dataSet.Tables[tableName];

            BindingSource bindingSource = new BindingSource();
            bindingSource.DataSource = panelResult.dataTable;

            ClassDatagridviewTools classDatagridviewTools = new ClassDatagridviewTools();
            classDatagridviewTools.bindingsource_to_advanceddatagridview(panelResult.dataGrid, bindingSource, 2);
            panelResult.dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            panelResult.dataGrid.AllowUserToOrderColumns = true;
            panelResult.dataGrid.AllowUserToResizeColumns = true;

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Runs the procedure, then clears the parent and builds the screen again.
        /// </summary>
        protected void Save(string procedure, params SqlParameter[] parameters)
        {
            Cursor.Current = Cursors.WaitCursor;

            ClassSqlHelper sqlHelper = new ClassSqlHelper();
            using (var reader = sqlHelper.ExecuteReader(StaticVar.sqlConnectionString, procedure, CommandType.StoredProcedure, parameters))
            {
            }

            new ClassFormStandard().ClearParent(parent);
            BuildForm();
            Cursor.Current = Cursors.Default;
        }

        private void ShowRowMenu(DataGridView grid, DataGridViewCellMouseEventArgs e, string menuText, Action<DataGridViewRow> rowAction)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                try
                {
                    RightClicMenu.Items.Clear();
                    RightClicMenu.Items.Add(menuText, null, (s, a) => rowAction(panelResult.dataGrid.Rows[panelResult.dataGrid.CurrentCell.RowIndex]));
                    grid.CurrentCell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    RightClicMenu.Show(Cursor.Position);
                }
                catch (Exception) { }
            }
        }
    }
}
