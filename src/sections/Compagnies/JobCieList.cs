using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Compagnies
{
    class JobCieList
    {
        public Control parent;
        private PanelResult panelResult;

        public void BuildForm()
        {
            var panelFiltre = new FormBuilder().BuildFilterPanel(parent, "Liste des compagnies", new List<FormFieldDefinition>());
            parent.Controls.Add(panelFiltre);
            panelResult = new PanelResult();
            parent.Controls.Add(panelResult.PanelStandard(parent, panelFiltre));

            Show();
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            DataSet dataSet = mssqlLoader.sql_to_dataset("compagnies", "select * from Core.Insurers order by Name", StaticVar.sqlConnectionString);
            panelResult.dataTable = dataSet.Tables["compagnies"];

            BindingSource bindingSource = new BindingSource();
            bindingSource.DataSource = panelResult.dataTable;

            ClassDatagridviewTools classDatagridviewTools = new ClassDatagridviewTools();
            classDatagridviewTools.bindingsource_to_advanceddatagridview(panelResult.dataGrid, bindingSource, 2);
            panelResult.dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            panelResult.dataGrid.AllowUserToOrderColumns = true;
            panelResult.dataGrid.AllowUserToResizeColumns = true;

            Cursor.Current = Cursors.Default;
        }
    }
}
