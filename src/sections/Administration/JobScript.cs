/*
 * Sync-script settings screen over Setting.SyncScripts. The script text lives in its own
 * multi-line box, outside the FormBuilder fields, so it is read from textBoxScript and not from
 * GetValues. Build gets no save handler, so it makes no standard button. CompleteFilterPanel,
 * which Build calls before adding the panel to the parent, appends the script box and its own
 * "Mettre à jour" button. A picked row's Id goes into id and is sent as @Id; it is DBNull.Value
 * after each rebuild.
 */
using Microsoft.Data.SqlClient;
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobScript : GridScreen
    {
        /// <summary>
        /// Created in CompleteFilterPanel during Build, so EditRow and buttonShow_Click can only
        /// run after BuildForm.
        /// </summary>
        private TextBox textBoxScript;

        public override void BuildForm()
        {
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "EntitySoftwareId", Label = "Logiciel par bureau :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboOfficeSoftware },
                new FormFieldDefinition { Name = "TableId", Label = "Table :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboTablesSync },
                new FormFieldDefinition { Name = "IsTemporel", Label = "Temporel :", Type = FieldType.CheckBox },
                new FormFieldDefinition { Name = "IsNotToUpdate", Label = "Pas de mise à jour :", Type = FieldType.CheckBox },
                new FormFieldDefinition { Name = "IsActive", Label = "Actif :", Type = FieldType.CheckBox },
            };
            Build("Paramétrage des Scripts", fields, "scripts", "select * from Setting.SyncScripts", "Modifier cette ligne", EditRow);
        }

        /// <summary>
        /// The multi-line script box under the fields, then the "Mettre à jour" button under it.
        /// </summary>
        protected override void CompleteFilterPanel(Panel panelFiltre)
        {
            // Height is set before placing the box, because EGSetControlPlace uses it to compute
            // the next row's top.
            textBoxScript = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Height = 150 };
            // The box starts 10 px above the panel's current bottom, just under the generated
            // fields. Maxlen 0 gives a TextBox no practical length limit. Example: a 200 px panel
            // puts the box at 190, and 190 + 150 + 10 returns 350.
            int top = new ClassFormStandard().EGSetControlPlace(panelFiltre, textBoxScript, "Script :", 0, panelFiltre.Height - 10, 10);

            Button buttonShow = new Button();
            // One pixel above the returned top; with the example above, the button sits at 349.
            buttonShow.Location = new Point(10, top - 1);
            buttonShow.Size = new Size(120, 27);
            buttonShow.Text = "Mettre à jour";
            buttonShow.UseVisualStyleBackColor = true;
            buttonShow.Click += new EventHandler(buttonShow_Click);
            panelFiltre.Controls.Add(buttonShow);
            // The panel grows to hold the button: 350 + 27 + 10 gives a height of 387.
            panelFiltre.Height = top + buttonShow.Height + 10;
        }

        private void EditRow(DataGridViewRow row)
        {
            ClassEGControls eGControls = new ClassEGControls();
            id = row.Cells["Id"].Value;
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("EntitySoftwareId"), row.Cells["EntitySoftwareId"].Value.ToString());
            eGControls.ComboSetValue(formBuilder.GetControl<ComboBox>("TableId"), row.Cells["TableId"].Value.ToString());
            // The script goes straight into its own box, since no FormBuilder field exists for it.
            textBoxScript.Text = row.Cells["Script"].Value.ToString();
            formBuilder.GetControl<CheckBox>("IsTemporel").Checked = row.Cells["IsTemporel"].Value.ToString() == "True";
            formBuilder.GetControl<CheckBox>("IsNotToUpdate").Checked = row.Cells["IsNotToUpdate"].Value.ToString() == "True";
            formBuilder.GetControl<CheckBox>("IsActive").Checked = row.Cells["IsActive"].Value.ToString() == "True";
        }

        private void buttonShow_Click(object sender, EventArgs e)
        {
            var values = formBuilder.GetValues();
            // @Script is the raw box text. The other values come from the FormBuilder fields.
            Save("Setting.sp_SyncScripts_upd",
                new SqlParameter("@Id", id),
                new SqlParameter("@EntitySoftwareId", values["EntitySoftwareId"]),
                new SqlParameter("@TableId", values["TableId"]),
                new SqlParameter("@Script", textBoxScript.Text),
                new SqlParameter("@IsActive", values["IsActive"]),
                new SqlParameter("@IsTemporel", values["IsTemporel"]),
                new SqlParameter("@IsNotToUpdate", values["IsNotToUpdate"]));
        }
    }
}
