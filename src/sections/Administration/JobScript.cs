using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobScript
    {
        public Control parent;
        private FormBuilder formBuilder;
        private PanelResult panelResult;
        private TextBox textBoxScript;
        private object id;
        private ContextMenuStrip LeftClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            id = DBNull.Value;
            formBuilder = new FormBuilder();
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "EntitySoftwareId", Label = "Logiciel par bureau :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboOfficeSoftware },
                new FormFieldDefinition { Name = "TableId", Label = "Table :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboTablesSync },
                new FormFieldDefinition { Name = "IsTemporel", Label = "Temporel :", Type = FieldType.CheckBox },
                new FormFieldDefinition { Name = "IsNotToUpdate", Label = "Pas de mise à jour :", Type = FieldType.CheckBox },
                new FormFieldDefinition { Name = "IsActive", Label = "Actif :", Type = FieldType.CheckBox },
            };
            var panelFiltre = formBuilder.BuildFilterPanel(parent, "Paramétrage des Scripts", fields);

            textBoxScript = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Height = 150 };
            int top = new ClassFormStandard().EGSetControlPlace(panelFiltre, textBoxScript, "Script :", 0, panelFiltre.Height - 10, 10);

            Button buttonShow = new Button();
            buttonShow.Location = new Point(10, top - 1);
            buttonShow.Size = new Size(120, 27);
            buttonShow.Text = "Mettre à jour";
            buttonShow.UseVisualStyleBackColor = true;
            buttonShow.Click += new EventHandler(buttonShow_Click);
            panelFiltre.Controls.Add(buttonShow);
            panelFiltre.Height = top + buttonShow.Height + 10;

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
            DataSet dataSet = mssqlLoader.sql_to_dataset("scripts", "select * from Setting.SyncScripts", StaticVar.sqlConnectionString);
            panelResult.dataTable = dataSet.Tables["scripts"];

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
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("EntitySoftwareId"), row.Cells["EntitySoftwareId"].Value.ToString());
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("TableId"), row.Cells["TableId"].Value.ToString());
            textBoxScript.Text = row.Cells["Script"].Value.ToString();
            formBuilder.GetControl<CheckBox>("IsTemporel").Checked = row.Cells["IsTemporel"].Value.ToString() == "True";
            formBuilder.GetControl<CheckBox>("IsNotToUpdate").Checked = row.Cells["IsNotToUpdate"].Value.ToString() == "True";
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
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Id", id));
            parameters.Add(new SqlParameter("@EntitySoftwareId", values["EntitySoftwareId"]));
            parameters.Add(new SqlParameter("@TableId", values["TableId"]));
            parameters.Add(new SqlParameter("@Script", textBoxScript.Text));
            parameters.Add(new SqlParameter("@IsActive", values["IsActive"]));
            parameters.Add(new SqlParameter("@IsTemporel", values["IsTemporel"]));
            parameters.Add(new SqlParameter("@IsNotToUpdate", values["IsNotToUpdate"]));

            ClassSqlHelper SqlHelper1 = new ClassSqlHelper();
            using (var reader = SqlHelper1.ExecuteReader(StaticVar.sqlConnectionString, "Setting.sp_SyncScripts_upd", CommandType.StoredProcedure, parameters.ToArray()))
            {
            }

            new ClassFormStandard().ClearParent(parent);
            BuildForm();
            Cursor.Current = Cursors.Default;
        }
    }
}
