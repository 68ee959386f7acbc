/*
 * Settings screen that links an office (EntityCode) to a software with a connection string and an
 * active flag, over Setting.EntitySoftwares. Picking a row stores its Id in the shared id field
 * and fills the combos, text box and check box. "Mettre à jour" sends everything with that id to
 * Setting.sp_EntitySoftwares_upd. Build resets id to DBNull.Value on every rebuild, so a save
 * without a pick sends a null @Id.
 */
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobOfficeSoftware : GridScreen
    {
        public override void BuildForm()
        {
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "EntityCode", Label = "Bureau :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboOffice },
                new FormFieldDefinition { Name = "SoftwareCode", Label = "Logiciel :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboSoftware },
                new FormFieldDefinition { Name = "ConnectionString", Label = "Chaîne de connexion :", Type = FieldType.TextBox, MaxLength = 1000 },
                new FormFieldDefinition { Name = "IsActive", Label = "Actif :", Type = FieldType.CheckBox },
            };
            Build("Paramétrage des Logiciels par bureau", fields, "logicielsbureaux", "select * from Setting.EntitySoftwares", "Modifier cette ligne", EditRow, buttonShow_Click);
        }

        private void EditRow(DataGridViewRow row)
        {
            ClassEGControls eGControls = new ClassEGControls();
            // Kept until the next Build, so a later save targets this row.
            id = row.Cells["Id"].Value;
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("EntityCode"), row.Cells["EntityCode"].Value.ToString());
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("SoftwareCode"), row.Cells["SoftwareCode"].Value.ToString());
            formBuilder.GetControl<TextBox>("ConnectionString").Text = row.Cells["ConnectionString"].Value.ToString();
            // A bit cell's ToString gives "True" or "False", and a DBNull cell gives an empty
            // string, which leaves the box unchecked.
            formBuilder.GetControl<CheckBox>("IsActive").Checked = row.Cells["IsActive"].Value.ToString() == "True";
        }

        private void buttonShow_Click(object sender, EventArgs e)
        {
            var values = formBuilder.GetValues();
            ClassEdGeEncrypt encrypt = new ClassEdGeEncrypt();
            // The box text goes through AutoEncrypt before it is saved. The value sent is that
            // result, not what the user typed.
            Save("Setting.sp_EntitySoftwares_upd",
                new SqlParameter("@Id", id),
                new SqlParameter("@EntityCode", values["EntityCode"]),
                new SqlParameter("@SoftwareCode", values["SoftwareCode"]),
                new SqlParameter("@ConnectionString", encrypt.AutoEncrypt(values["ConnectionString"].ToString())),
                new SqlParameter("@IsActive", values["IsActive"]));
        }
    }
}
