using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobDevise
    {
        public Control parent;
        private FormBuilder formBuilder;
        private PanelResult panelResult;
        private ContextMenuStrip LeftClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            formBuilder = new FormBuilder();
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "Code", Label = "Code Devise (XXX) :", Type = FieldType.TextBox, MaxLength = 10 },
                new FormFieldDefinition { Name = "Name", Label = "Devise :", Type = FieldType.TextBox },
                new FormFieldDefinition { Name = "Symbol", Label = "Symbole :", Type = FieldType.TextBox, MaxLength = 10 },
            };
            List<ButtonDefinition> buttons = new List<ButtonDefinition>
            {
                new ButtonDefinition { Name = "Update", Text = "Mettre à jour", Width = 120, ClickHandler = buttonShow_Click },
            };
            var panelFiltre = formBuilder.BuildFilterPanel(parent, "Paramétrage des Devises", fields, buttons);
            parent.Controls.Add(panelFiltre);
            panelResult = new PanelResult();
            parent.Controls.Add(panelResult.PanelStandard(parent, panelFiltre));
            panelResult.dataGrid.CellMouseDown += new DataGridViewCellMouseEventHandler(dataGridView_MouseUp);

            Show();
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            DataSet dataSet = mssqlLoader.sql_to_dataset("devises", "select * from Setting.Currencies", StaticVar.sqlConnectionString);
            panelResult.dataTable = dataSet.Tables["devises"];

            BindingSource bindingSource = new BindingSource();
            bindingSource.DataSource = panelResult.dataTable;

            ClassDatagridviewTools classDatagridviewTools = new ClassDatagridviewTools();
            classDatagridviewTools.bindingsource_to_advanceddatagridview(panelResult.dataGrid, bindingSource, 2);
            panelResult.dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            panelResult.dataGrid.AllowUserToOrderColumns = true;
            panelResult.dataGrid.AllowUserToResizeColumns = true;

            Cursor.Current = Cursors.Default;
        }

        private void ClicDroit_Click(object sender, EventArgs e)
        {
            DataGridViewRow row = panelResult.dataGrid.Rows[panelResult.dataGrid.CurrentCell.RowIndex];
            formBuilder.GetControl<TextBox>("Code").Text = row.Cells["Code"].Value.ToString();
            formBuilder.GetControl<TextBox>("Name").Text = row.Cells["Name"].Value.ToString();
            formBuilder.GetControl<TextBox>("Symbol").Text = row.Cells["Symbol"].Value.ToString();
            formBuilder.GetControl<TextBox>("Code").Enabled = false;
        }

        private void dataGridView_MouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                try
                {
                    LeftClicMenu.Items.Clear();
                    LeftClicMenu.Items.Add("Modifier cette ligne", null, new EventHandler(ClicDroit_Click));
                    (sender as DataGridView).CurrentCell = (sender as DataGridView).Rows[e.RowIndex].Cells[e.ColumnIndex];
                    LeftClicMenu.Show(Cursor.Position);
                }
                catch (Exception) { }
            }
        }

        private void buttonShow_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            var values = formBuilder.GetValues();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Code", values["Code"]));
            parameters.Add(new SqlParameter("@Name", values["Name"]));
            parameters.Add(new SqlParameter("@Symbol", values["Symbol"]));

            ClassSqlHelper SqlHelper1 = new ClassSqlHelper();
            using (var reader = SqlHelper1.ExecuteReader(StaticVar.sqlConnectionString, "Setting.sp_Currencies_upd", CommandType.StoredProcedure, parameters.ToArray()))
            {
            }

            new ClassFormStandard().ClearParent(parent);
            BuildForm();
            Cursor.Current = Cursors.Default;
        }
    }
}
