/*
 * Currency settings screen over Setting.Currencies, built on GridScreen. Picking "Modifier cette
 * ligne" on a grid row copies Code, Name and Symbol into the fields. "Mettre à jour" sends the
 * three field values to Setting.sp_Currencies_upd, and Save then rebuilds the whole screen. No Id
 * is sent here, unlike the screens that edit by Id.
 */
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobDevise : GridScreen
    {
        public override void BuildForm()
        {
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "Code", Label = "Code Devise (XXX) :", Type = FieldType.TextBox, MaxLength = 10 },
                new FormFieldDefinition { Name = "Name", Label = "Devise :", Type = FieldType.TextBox },
                new FormFieldDefinition { Name = "Symbol", Label = "Symbole :", Type = FieldType.TextBox, MaxLength = 10 },
            };
            Build("Paramétrage des Devises", fields, "devises", "select * from Setting.Currencies", "Modifier cette ligne", EditRow, buttonShow_Click);
        }

        private void EditRow(DataGridViewRow row)
        {
            formBuilder.GetControl<TextBox>("Code").Text = row.Cells["Code"].Value.ToString();
            formBuilder.GetControl<TextBox>("Name").Text = row.Cells["Name"].Value.ToString();
            formBuilder.GetControl<TextBox>("Symbol").Text = row.Cells["Symbol"].Value.ToString();
            // Code is locked only after a row is picked, so an edit keeps that row's code. The
            // rebuild after Save creates a new, enabled box, so a new currency can then be typed.
            formBuilder.GetControl<TextBox>("Code").Enabled = false;
        }

        private void buttonShow_Click(object sender, EventArgs e)
        {
            var values = formBuilder.GetValues();
            Save("Setting.sp_Currencies_upd",
                new SqlParameter("@Code", values["Code"]),
                new SqlParameter("@Name", values["Name"]),
                new SqlParameter("@Symbol", values["Symbol"]));
        }
    }
}
