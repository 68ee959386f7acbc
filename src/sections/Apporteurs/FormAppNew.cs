/*
 * Builds, in code, a dialog that collects one new introducer record: code, name, address, zip
 * code, country, description and auxiliary code. The constructor stacks label and input rows from
 * top to bottom, passing a running vertical position through M_TextBox and EGSetControlPlace, and
 * fills the country combo from a SQL query before placing it. On submit, the handler checks the
 * required fields, copies the inputs into the public properties and closes with DialogResult.OK.
 * The properties are set only on that path, so callers read them after ShowDialog returns OK.
 */
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms.Sections.Apporteurs
{
    public partial class FormAppNew : Form
    {
        private readonly ClassEGControls eGControls;
        /// <summary>
        /// Used once, to load the country combo's items from the database.
        /// </summary>
        private readonly ClassMssqlLoader mssqlLoader;
        /// <summary>
        /// Places the country combo, because M_TextBox only accepts a TextBox.
        /// </summary>
        private readonly ClassFormStandard EGFormClass;

        /// <summary>
        /// The inputs are created and placed in the constructor, not in InitializeComponent, so the
        /// designer view shows an empty form.
        /// </summary>
        private TextBox textBoxCode;
        private TextBox textBoxName;
        private TextBox textBoxAddress;
        private TextBox textBoxZipCode;
        private ComboBox comboBoxCountryCode;
        private TextBox textBoxDescription;
        private TextBox textBoxAuxiliaryCode;
        private Button buttonSubmit;


        // Properties to retrieve values
        public string Code { get; private set; }
        /// <summary>
        /// Like Code, each property is set only in buttonSubmit_Click after validation passes, so
        /// all of them stay null if the dialog is closed without a valid submit.
        /// </summary>
        public string Nom { get; private set; }
        public string Adresse { get; private set; }
        public string CodePostal { get; private set; }
        public string Pays { get; private set; }
        public string Description { get; private set; }
        public string Auxiliarisation { get; private set; }
        /// <summary>
        /// NomDefauts pre-fills the name box; FormExternalAppToMap passes the clicked row's
        /// Apporteur value here.
        /// </summary>
        public FormAppNew(string NomDefauts = "Apporteur Sans Nom")
        {
            InitializeComponent();
            eGControls = new ClassEGControls();
            mssqlLoader = new ClassMssqlLoader();
            EGFormClass = new ClassFormStandard();

            // Each row's returned top is the previous box's bottom plus 10 px, so a 23 px box
            // placed at top 10 puts the next row at 10 + 23 + 10 = 43.
            int eGLocationTop = 10;
            // eGLocationLeft is the shared left edge for labels and the button. eGLocationTop is
            // the running top, which each placement call advances and returns.
            int eGLocationLeft = 10;

            textBoxCode = new TextBox();
            // The maxlen argument sets the box's MaxLength: 10 for the code, 100 for most text
            // fields, 50 for the auxiliary code.
            eGLocationTop = M_TextBox(this, textBoxCode, "Code (XXXX) :", 10, eGLocationTop, eGLocationLeft);

            textBoxName = new TextBox();
            eGLocationTop = M_TextBox(this, textBoxName, "Nom :", 100, eGLocationTop, eGLocationLeft);
            textBoxName.Text = NomDefauts;

            textBoxAddress = new TextBox();
            eGLocationTop = M_TextBox(this, textBoxAddress, "Adresse :", 100, eGLocationTop, eGLocationLeft);
            textBoxZipCode = new TextBox();
            eGLocationTop = M_TextBox(this, textBoxZipCode, "Code postal :", 100, eGLocationTop, eGLocationLeft);

            comboBoxCountryCode = new System.Windows.Forms.ComboBox();
            // The combo is filled before it is placed; its items are read back as ClassComboItems,
            // and the submit handler treats the key "%" or no selection as no country chosen.
            mssqlLoader.eg_combo_load_sql(comboBoxCountryCode, StaticVar.queryComboCountries, StaticVar.sqlConnectionString);
            eGLocationTop = EGFormClass.EGSetControlPlace(this, comboBoxCountryCode, "Pays :", 100, eGLocationTop, eGLocationLeft);

            textBoxDescription = new TextBox();
            eGLocationTop = M_TextBox(this, textBoxDescription, "Descritpion :", 100, eGLocationTop, eGLocationLeft);

            textBoxAuxiliaryCode = new TextBox();
            eGLocationTop = M_TextBox(this, textBoxAuxiliaryCode, "Code auxiliarisation :", 50, eGLocationTop, eGLocationLeft);

            // Submit button
            buttonSubmit = new Button();
            // The button takes the top returned by the last row, raised by 1 px, so it sits
            // directly under the auxiliary code box.
            buttonSubmit.Location = new Point(eGLocationLeft, eGLocationTop - 1);
            buttonSubmit.Size = new Size(120, 27);
            buttonSubmit.Text = "Valider";
            buttonSubmit.UseVisualStyleBackColor = true;
            buttonSubmit.TabIndex = 6;
            buttonSubmit.Click += new EventHandler(buttonSubmit_Click);
            Controls.Add(buttonSubmit);
        }

        // Button Click Event Handler
        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            // Validate required fields
            if (string.IsNullOrWhiteSpace(textBoxCode.Text) ||
                string.IsNullOrWhiteSpace(textBoxName.Text) ||
                ((comboBoxCountryCode.SelectedItem as ClassComboItems)?.Key ?? "%") == "%" ||
                string.IsNullOrWhiteSpace(textBoxAuxiliaryCode.Text))
            {
                // Code, name and auxiliary code must be non-blank, and the country must be a
                // ClassComboItems whose Key is not "%"; an empty selection or any other item type
                // falls back to "%" and fails, while address, zip code and description may stay
                // empty.
                MessageBox.Show("Le code le nom de la Apporteur le Pays et l'Auxiliarisation sont obligatoires.",
                                "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning without setting DialogResult keeps the dialog open, so the user can
                // correct the fields.
                return;
            }

            // Assign values to properties
            Code = textBoxCode.Text;
            Nom = textBoxName.Text;
            Adresse = textBoxAddress.Text;
            CodePostal = textBoxZipCode.Text;
            // The cast cannot give null here, because the check above already rejected that case.
            Pays = (comboBoxCountryCode.SelectedItem as ClassComboItems).Key;
            Description = textBoxDescription.Text;
            Auxiliarisation = textBoxAuxiliaryCode.Text;

            // Close the form with OK result
            DialogResult = DialogResult.OK;
            // DialogResult is set before Close so that ShowDialog returns OK to the caller.
            Close();
        }
        /// <summary>
        /// Adds a label and a text box on one row and returns the top for the next row. The box
        /// starts to the right of left, offset by the label's Width plus the 10 px margin.
        /// </summary>
        private int M_TextBox(Control parent, TextBox textBox, string label, int maxlen, int top, int left)
        {
            int margin = 10;
            Label labelControl = new Label();
            // The label is placed 2 px lower than the box top.
            labelControl.Location = new System.Drawing.Point(left, top + 2);
            labelControl.Text = label;
            labelControl.AutoSize = true;
            labelControl.Width = 200;

            // The left value received as a parameter is reused as the box's left edge, so the
            // caller's shared left edge is not changed.
            left = left + labelControl.Width + margin;
            textBox.Location = new System.Drawing.Point(left, top);
            textBox.AutoSize = true;
            textBox.Width = 400;
            textBox.MaxLength = maxlen;

            parent.Controls.Add(labelControl);
            parent.Controls.Add(textBox);

            // The next row's top depends on the Height the TextBox reports, not on a fixed row
            // size.
            return textBox.Top + textBox.Height + margin;
        }
    }
}
