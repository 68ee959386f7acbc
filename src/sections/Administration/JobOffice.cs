/*
 * Builds an office settings screen: a form panel with code, name and currency inputs and an update
 * button, above a grid listing every row of [Setting].[Entities]. BuildForm creates the helpers,
 * lays out both panels inside parent and calls Show to load the grid. Right-clicking a row offers
 * "Modifier cette ligne", which copies that row's Code, Name and CurrencyCode into the inputs and
 * disables the code box. The button then sends the inputs to Setting.sp_Entities_upd, resets them
 * and reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Net.Mail;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobOffice
    {
        private TextBox textBoxCode;
        private TextBox textBoxName;
        private ComboBox comboBoxCurrency;
        /// <summary>
        /// Passed unchanged to bindingsource_to_advanceddatagridview in Show.
        /// </summary>
        private int dec = 2;
        public Control parent;

        private Button buttonShow;

        /// <summary>
        /// Emptied and refilled with one item on each right-click on a cell.
        /// </summary>
        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();
        private DataGridView dataGridResult;
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;


        /// <summary>
        /// mssqlLoader and EGFormClass must exist before panelFiltre, which fills the currency
        /// combo and places it through them. panelResult is positioned from the filter panel, and
        /// Show fills the grid that panelResult creates.
        /// </summary>
        public void BuildForm()
        {
            eGControls		= new ClassEGControls();
            mssqlLoader		= new ClassMssqlLoader();
            EGFormClass     = new ClassFormStandard();

            Panel panelFiltre                        = this.panelFiltre();
            parent.Controls.Add(panelFiltre);
            parent.Controls.Add(this.panelResult(panelFiltre));

            Show();
        }

        public Panel panelFiltre()
        {
            //Locations
            var width = parent.Width - 266;

            //Apply
            var panel               = new Panel();
            panel.Anchor            = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel.BackColor         = SystemColors.ActiveCaption;
            // Starting at x = 263 with a width of parent.Width - 266 leaves the panel's right edge
            // 3 pixels inside the parent.
            panel.Location          = new Point(263, 3);
            panel.Size              = new Size(width, 105);
            panel.Font              = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            //for placement
            var labelTop = 10;
            var labelLeft = 10;
            var ecart = 10;

            var labelTitle = new Label();
            labelTitle.Location = new Point(labelLeft, labelTop + 2);
            labelTitle.Font = new Font(labelTitle.Font, FontStyle.Bold);
            labelTitle.Text = "Paramétrage des Bureaux";
            labelTitle.AutoSize = true;
            labelTitle.Width = 200;
            panel.Controls.Add(labelTitle);
            labelTop = labelTop + labelTitle.Height + ecart;


            labelLeft = 10;
            this.textBoxCode = new TextBox();
            // Code is capped at 10 characters and the name at 100; each placement call returns the
            // top of the next row, which carries the vertical layout from field to field.
            labelTop = this.M_TextBox(panel, this.textBoxCode, "Code Bureau (XXXX) :", 10, labelTop, labelLeft);

            this.textBoxName = new TextBox();
            labelTop = this.M_TextBox(panel, this.textBoxName, "Bureau :", 100, labelTop, labelLeft);

            this.comboBoxCurrency = new ComboBox();

            // The combo is filled from StaticVar.queryComboCurrency before being placed, and
            // EGSetControlPlace's return becomes the next row's top, as M_TextBox's does.
            mssqlLoader.eg_combo_load_sql(this.comboBoxCurrency, StaticVar.queryComboCurrency, StaticVar.sqlConnectionString);
            labelTop = EGFormClass.EGSetControlPlace(panel, this.comboBoxCurrency, "Devise :", 100, labelTop, labelLeft);

            this.buttonShow = new Button();
            // The button goes at the running top, and the panel height then becomes that top plus
            // the button's 27 pixels and a 10-pixel margin; a top of 120 gives 157, replacing the
            // 105 set above.
            this.buttonShow.Location = new Point(labelLeft, labelTop-1);
            this.buttonShow.Size = new Size(120, 27);
            this.buttonShow.Text = "Mettre à jour";
            this.buttonShow.UseVisualStyleBackColor = true;
            this.buttonShow.TabIndex = 6;
            this.buttonShow.Click += new EventHandler(this.buttonShow_Click);
            labelLeft = labelLeft + buttonShow.Width + ecart;
            panel.Controls.Add(this.buttonShow);

            //added space for validate button
            panel.Height = labelTop + buttonShow.Height + 10;
            labelTop = panel.Top + panel.Height + ecart;
            return panel;
        }

        /// <summary>
        /// Puts the caption at left and the text box 10 pixels past the caption's width, then
        /// returns the text box bottom plus 10 as the next row's top; a 23-pixel box at top 40
        /// returns 73.
        /// </summary>
        private int M_TextBox(Control parent, TextBox textBox, string label, int maxlen, int top, int left)
        {
            var espaceX = 10;

            var labelCaption            = new Label();
            labelCaption.Location       = new Point(left, top + 2);
            labelCaption.Text           = label;
            labelCaption.AutoSize       = true;
            labelCaption.Width          = 200;
            left                        = left + labelCaption.Width + espaceX;

            textBox.Location            = new Point(left, top);
            textBox.AutoSize            = true;
            textBox.Width               = 400;
            textBox.MaxLength           = maxlen;

            parent.Controls.Add(labelCaption);
            parent.Controls.Add(textBox);

            return top = textBox.Top + textBox.Height + espaceX;
        }

        public Panel panelResult(Control predecesseur)
        {
            // top takes the predecessor's Left and is used as X, while left takes its bottom plus
            // 10 and is used as Y, so the result panel sits 10 pixels below the form panel and
            // reaches 10 pixels above the parent's bottom.
            var top         = predecesseur.Left;
            var left        = predecesseur.Top + predecesseur.Height + 10;
            var width       = predecesseur.Width;
            var height      = parent.Height - left - 10;
            var hauteurBtn  = 30;

            //Apply
            var panel               = new Panel();
            panel.Anchor            = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel.BackColor         = SystemColors.ActiveCaption;
            panel.Location          = new Point(top, left);
            panel.Size              = new Size(width, height);
            panel.Font              = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);


            left                                    = 5;
            top                                     = 5;
            dataGridResult                          = new DataGridView();
            dataGridResult.Anchor                   = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            dataGridResult.AutoSizeColumnsMode      = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridResult.BackgroundColor          = System.Drawing.SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridResult.ReadOnly                 = true;
            dataGridResult.AllowUserToAddRows       = false;
            dataGridResult.Location                 = new System.Drawing.Point(left, top);
            // The grid is inset 5 pixels on each side and stops a further 5 plus hauteurBtn (30)
            // pixels above the panel bottom.
            dataGridResult.Size                     = new System.Drawing.Size(panel.Width - left * 2, panel.Height - top * 2 - 5 - hauteurBtn);
            // Right-click selection is bound to CellMouseDown, so the current cell moves before the
            // menu opens.
            dataGridResult.CellMouseDown            += new DataGridViewCellMouseEventHandler(dataGridView_CellMouseDown);
            panel.Controls.Add(dataGridResult);

            var exportBtn = new PictureBox();
            var EGFormClass = new ClassFormStandard();
            EGFormClass.AddExportTool(exportBtn, panel, dataGridResult);
            exportBtn.Click += buttonExport_Click;

            return panel;
        }

		public void Show()
		{
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // The grid shows whatever columns the table has; ClicDroit_Click relies on Code, Name
            // and CurrencyCode being among them.
            string SQL          = "select * from [Setting].[Entities]";
            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            dataSet             = mssqlLoader.sql_to_dataset("Bureaux", SQL, StaticVar.sqlConnectionString);
            dataTable           = dataSet.Tables["Bureaux"];

            bindingSource       = new BindingSource();
            bindingSource.DataSource = dataTable;

            //Append to grid
            ClassDatagridviewTools DGVTools = new ClassDatagridviewTools();
            DGVTools.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);
            //size columns to their content
            dataGridResult.AutoSizeColumnsMode      = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns  = true;
            dataGridResult.AllowUserToResizeColumns = true;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }


        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport exp = new ClassExport();
            exp.datatable_to_xlsx(dataTable);
        }

        /// <summary>
        /// Reads the row through CurrentCell, which the mouse-down handler moved to the clicked
        /// cell. The code box is disabled afterwards so the edited row's code stays as loaded until
        /// buttonShow_Click re-enables it; a DBNull currency reaches ComboSetValue as an empty
        /// string.
        /// </summary>
        private void ClicDroit_Click(object sender, EventArgs e)
        {
            var line = dataGridResult.CurrentCell.RowIndex;
            if (line >= 0)
            {
                var code                = dataGridResult.Rows[line].Cells["Code"].Value.ToString();
                var name                = dataGridResult.Rows[line].Cells["Name"].Value.ToString();
                var currency            = dataGridResult.Rows[line].Cells["CurrencyCode"].Value.ToString();

                this.textBoxCode.Text   = code;
                this.textBoxName.Text   = name;
                this.eGControls.ComboSetValue(this.comboBoxCurrency, currency);

                this.textBoxCode.Enabled= false;
            }
        }

        /// <summary>
        /// Clearing the items before adding the single entry keeps one menu item and one Click
        /// handler however many times the user right-clicks. Header cells (index -1) are ignored,
        /// and any error while showing the menu is swallowed.
        /// </summary>
        private void dataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right &&
                e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                try
                {
                    RightClicMenu.Items.Clear();
                    RightClicMenu.Items.Add("Modifier cette ligne", null, new EventHandler(ClicDroit_Click));

                    (sender as DataGridView).CurrentCell = (sender as DataGridView).Rows[e.RowIndex].Cells[e.ColumnIndex];
                    RightClicMenu.Show(Cursor.Position);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sends the fields to the stored procedure, then clears and re-enables them and reloads
        /// the grid. With no currency selected, the office is sent without a currency.
        /// </summary>
        private void buttonShow_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@code", this.textBoxCode.Text));
            parameters.Add(new SqlParameter("@name", this.textBoxName.Text));
            parameters.Add(new SqlParameter("@currencyCode", (this.comboBoxCurrency.SelectedItem as ClassComboItems)?.Key));
            string storedprocedure = "Setting.sp_Entities_upd";

            ClassSqlHelper sqlHelper = new ClassSqlHelper();
            // ExecuteReader runs the procedure, and the empty using block disposes the reader at
            // once since no rows are read. If the call throws, the lines below do not run and the
            // inputs keep their values.
            using (sqlHelper.ExecuteReader(StaticVar.sqlConnectionString, storedprocedure, System.Data.CommandType.StoredProcedure, parameters.ToArray()))
            { }
            // Re-enabling the code box ends an edit started from the context menu; the currency
            // combo is then set to "%" through ComboSetValue.
            this.textBoxCode.Clear();
            this.textBoxCode.Enabled = true;
            this.textBoxName.Clear();
            this.eGControls.ComboSetValue(this.comboBoxCurrency, "%");


            // Show reloads the whole table and rebinds the grid, so the update appears.
            Show();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

    }
}
