/*
 * Settings screen for the synced tables in Setting.SyncTables: a table name picked from a combo, a
 * numeric Order and an active flag. A picked row's Id is kept in id and sent as @Id to
 * Setting.sp_SyncTables_upd; it is DBNull.Value after each rebuild.
 */
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobTable : GridScreen
    {
        public override void BuildForm()
        {
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "Name", Label = "Table :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboTablesSyncAll },
                new FormFieldDefinition { Name = "Order", Label = "Ordre :", Type = FieldType.NumericUpDown },
                new FormFieldDefinition { Name = "IsActive", Label = "Actif :", Type = FieldType.CheckBox },
            };
            Build("Paramétrage des Tables", fields, "tables", "select * from Setting.SyncTables", "Modifier cette ligne", EditRow, buttonShow_Click);
        }

        protected override void CompleteFilterPanel(Panel panelFiltre)
        {
            // A NumericUpDown defaults to a maximum of 100, and setting Value above Maximum
            // throws. Without this, EditRow would fail on any row whose Order exceeds 100.
            formBuilder.GetControl<NumericUpDown>("Order").Maximum = int.MaxValue;
        }

        private void EditRow(DataGridViewRow row)
        {
            id = row.Cells["Id"].Value;
            // The row's name is upper-cased before it is looked up among the combo's values.
            new ClassEGControls().ComboSetValue(formBuilder.GetControl<ComboBox>("Name"), row.Cells["Name"].Value.ToString().ToUpper());
            formBuilder.GetControl<NumericUpDown>("Order").Value = Convert.ToDecimal(row.Cells["Order"].Value);
            formBuilder.GetControl<CheckBox>("IsActive").Checked = row.Cells["IsActive"].Value.ToString() == "True";
        }

        private void buttonShow_Click(object sender, EventArgs e)
        {
            var values = formBuilder.GetValues();
            Save("Setting.sp_SyncTables_upd",
                new SqlParameter("@Id", id),
                new SqlParameter("@Name", (formBuilder.GetControl<ComboBox>("Name").SelectedItem as ClassComboItems).Value),
                new SqlParameter("@Order", Convert.ToInt32(values["Order"])),
                new SqlParameter("@IsActive", values["IsActive"]));
        }
    }
}
