using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobOfficeSoftware
    {
        public Control parent;
        private FormBuilder formBuilder;
        private PanelResult panelResult;
        private object id;
        private ContextMenuStrip LeftClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            id = DBNull.Value;
            formBuilder = new FormBuilder();
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "EntityCode", Label = "Bureau :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboOffice },
                new FormFieldDefinition { Name = "SoftwareCode", Label = "Logiciel :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboSoftware },
                new FormFieldDefinition { Name = "ConnectionString", Label = "Chaîne de connexion :", Type = FieldType.TextBox, MaxLength = 1000 },
                new FormFieldDefinition { Name = "IsActive", Label = "Actif :", Type = FieldType.CheckBox },
            };
            List<ButtonDefinition> buttons = new List<ButtonDefinition>
            {
                new ButtonDefinition { Name = "Update", Text = "Mettre à jour", Width = 120, ClickHandler = buttonShow_Click },
            };
            var panelFiltre = formBuilder.BuildFilterPanel(parent, "Paramétrage des Logiciels par bureau", fields, buttons);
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
            DataSet dataSet = mssqlLoader.sql_to_dataset("logicielsbureaux", "select * from Setting.EntitySoftwares", StaticVar.sqlConnectionString);
            panelResult.dataTable = dataSet.Tables["logicielsbureaux"];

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
            ClassEGControls eGControls = new ClassEGControls();
            DataGridViewRow row = panelResult.dataGrid.Rows[panelResult.dataGrid.CurrentCell.RowIndex];
            id = row.Cells["Id"].Value;
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("EntityCode"), row.Cells["EntityCode"].Value.ToString());
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("SoftwareCode"), row.Cells["SoftwareCode"].Value.ToString());
            formBuilder.GetControl<TextBox>("ConnectionString").Text = row.Cells["ConnectionString"].Value.ToString();
            formBuilder.GetControl<CheckBox>("IsActive").Checked = row.Cells["IsActive"].Value.ToString() == "True";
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
            ClassEdGeEncrypt encrypt = new ClassEdGeEncrypt();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Id", id));
            parameters.Add(new SqlParameter("@EntityCode", values["EntityCode"]));
            parameters.Add(new SqlParameter("@SoftwareCode", values["SoftwareCode"]));
            parameters.Add(new SqlParameter("@ConnectionString", encrypt.AutoEncrypt(values["ConnectionString"].ToString())));
            parameters.Add(new SqlParameter("@IsActive", values["IsActive"]));

            ClassSqlHelper SqlHelper1 = new ClassSqlHelper();
            using (var reader = SqlHelper1.ExecuteReader(StaticVar.sqlConnectionString, "Setting.sp_EntitySoftwares_upd", CommandType.StoredProcedure, parameters.ToArray()))
            {
            }

            new ClassFormStandard().ClearParent(parent);
            BuildForm();
            Cursor.Current = Cursors.Default;
        }
    }
}
