/*
 * Software settings screen over Setting.Softwares. Picking a row copies Code and Name into the
 * fields and locks Code. "Mettre à jour" sends both values to Setting.sp_Softwares_upd, after
 * which Save rebuilds the screen. No Id is involved.
 */
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobSoftware : GridScreen
    {
        public override void BuildForm()
        {
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "Code", Label = "Code Logiciel (XXXX) :", Type = FieldType.TextBox, MaxLength = 10 },
                new FormFieldDefinition { Name = "Name", Label = "Logiciel :", Type = FieldType.TextBox },
            };
            Build("Paramétrage des Logiciels", fields, "logiciels", "select * from Setting.Softwares", "Modifier cette ligne", EditRow, buttonShow_Click);
        }

        private void EditRow(DataGridViewRow row)
        {
            formBuilder.GetControl<TextBox>("Code").Text = row.Cells["Code"].Value.ToString();
            formBuilder.GetControl<TextBox>("Name").Text = row.Cells["Name"].Value.ToString();
            // Code stays locked only until the rebuild after Save, which brings back an enabled
            // box for a new entry.
            formBuilder.GetControl<TextBox>("Code").Enabled = false;
        }

        private void buttonShow_Click(object sender, EventArgs e)
        {
            var values = formBuilder.GetValues();
            Save("Setting.sp_Softwares_upd",
                new SqlParameter("@Code", values["Code"]),
                new SqlParameter("@Name", values["Name"]));
        }
    }
}
