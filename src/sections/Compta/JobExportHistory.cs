using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Compta
{
    internal class JobExportHistory
    {
        public Control parent;
        private PanelResult panelResult;
        private ContextMenuStrip LeftClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            var panelFiltre = new FormBuilder().BuildFilterPanel(parent, "Historique des exports comptables", new List<FormFieldDefinition>());
            parent.Controls.Add(panelFiltre);
            panelResult = new PanelResult();
            parent.Controls.Add(panelResult.PanelStandard(parent, panelFiltre));
            panelResult.dataGrid.CellMouseDown += new DataGridViewCellMouseEventHandler(ShowLeftClicMenu);

            Show();
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            DataSet dataSet = mssqlLoader.sql_to_dataset("exports", "select * from [Book].[ExportHeaders] order by Id desc", StaticVar.sqlConnectionString);
            panelResult.dataTable = dataSet.Tables["exports"];

            BindingSource bindingSource = new BindingSource();
            bindingSource.DataSource = panelResult.dataTable;

            ClassDatagridviewTools classDatagridviewTools = new ClassDatagridviewTools();
            classDatagridviewTools.bindingsource_to_advanceddatagridview(panelResult.dataGrid, bindingSource, 2);
            panelResult.dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            panelResult.dataGrid.AllowUserToOrderColumns = true;
            panelResult.dataGrid.AllowUserToResizeColumns = true;

            Cursor.Current = Cursors.Default;
        }

        private void ShowLeftClicMenu(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                try
                {
                    LeftClicMenu.Items.Clear();
                    LeftClicMenu.Items.Add("Afficher cet export", null, LeftClic_ShowExport);
                    ((DataGridView)sender).CurrentCell = ((DataGridView)sender).Rows[e.RowIndex].Cells[e.ColumnIndex];
                    LeftClicMenu.Show(Cursor.Position);
                }
                catch (Exception) { }
            }
        }

        private void LeftClic_ShowExport(object sender, EventArgs e)
        {
            int id = Convert.ToInt32(panelResult.dataGrid.Rows[panelResult.dataGrid.CurrentCell.RowIndex].Cells["Id"].Value);
            new ClassFormStandard().ClearParent(parent);
            new JobExportHistoryView { parent = parent }.BuildForm(id);
        }
    }
}
