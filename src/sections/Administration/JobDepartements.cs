/*
 * Shows the Setting.Departments table in a read-only grid and edits it through two text boxes that
 * are passed to the Setting.sp_Departments_upd stored procedure. BuildForm, called after parent is
 * set, builds the input panel, stacks the result panel below it and loads the grid through Show.
 * Right-clicking a cell opens a one-item menu whose handler copies that row's Code and Name into
 * the boxes and locks the code box. The update button sends both boxes to the procedure, clears
 * and unlocks them, and calls Show again to reload the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;


namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobDepartements
    {
        /// <summary>
        /// Host control that both panels are added to. Its size drives their layout, so it must be
        /// assigned before BuildForm.
        /// </summary>
        public Control parent;

        private TextBox textBoxCode;
        private TextBox textBoxName;
        private DataGridView dataGridResult;
        private Button buttonShow;
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;

        private int dec = 2;
        /// <summary>
        /// A single menu is reused for every right-click, so dataGridView_CellMouseDown clears it
        /// before adding its item; otherwise entries would pile up.
        /// </summary>
        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            Panel panel_filtre = panelFiltre();

            parent.Controls.Add(panel_filtre);
            parent.Controls.Add(panelResult(panel_filtre));

            Show();
        }

        public Panel panelFiltre()
        {
            // Placed as in JobBackup: 261 pixels from the left and 266 narrower than the host,
            // which leaves a 5-pixel right margin.
            int panelWidth = parent.Width - 266;

            Panel panel = new Panel();
            panel.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            panel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            panel.Location = new System.Drawing.Point(240 + 6 + 6 + 6 + 3, 3);
            panel.Size = new System.Drawing.Size(panelWidth, 105);
            panel.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            int top = 10;
            int left = 10;
            int spaceTextbox = 10;

            Label label = new Label();
            label.Location = new System.Drawing.Point(left, top + 2);
            label.Font = new System.Drawing.Font(label.Font, FontStyle.Bold);
            label.Text = "Paramétrage des Départements";
            label.AutoSize = true;
            label.Width = 200;
            panel.Controls.Add(label);

            top += label.Height + spaceTextbox;

            left = 10;

            textBoxCode = new TextBox();
            // Each call lays out one row and returns the top for the next one. The code box
            // accepts at most 10 characters and the name box at most 100.
            top = this.M_TextBox(panel, textBoxCode, "Code Départment (XXXX) :", 10, top, left);

            textBoxName = new TextBox();
            top = this.M_TextBox(panel, textBoxName, "Département :", 100, top, left);

            buttonShow = new Button();
            buttonShow.Location = new System.Drawing.Point(left, top - 1);
            buttonShow.Size = new System.Drawing.Size(120, 27);
            buttonShow.Text = "Mettre à jour";
            buttonShow.UseVisualStyleBackColor = true;
            buttonShow.TabIndex = 6;
            buttonShow.Click += new EventHandler(buttonShow_Click);

            left = left + buttonShow.Width + spaceTextbox;

            panel.Controls.Add(buttonShow);

            // The height fits the content: the two text-box rows, the 27-pixel button and a
            // 10-pixel bottom margin.
            panel.Height = top + buttonShow.Height + 10;
            top = panel.Top + panel.Height + spaceTextbox;

            return panel;
        }

        /// <summary>
        /// Adds a caption and a text box side by side to the given control; this parent parameter
        /// hides the field of the same name. The caption's Width is set to 200 before it is read,
        /// so the box always starts 210 pixels right of left: at left 10, the box sits at x 220 and
        /// is 400 pixels wide.
        /// </summary>
        private int M_TextBox(System.Windows.Forms.Control parent, TextBox textBox, string label, int maxlen, int top, int left)
        {
            int spaceTextbox = 10;

            // label with : /////////////////////////////////////////////////////////////
            Label labelCaption = new Label();
            labelCaption.Location = new System.Drawing.Point(left, top + 2);
            labelCaption.Text = label;
            labelCaption.AutoSize = true;
            labelCaption.Width = 200;
            left = left + labelCaption.Width + spaceTextbox;
            // textbox ///////////////////////////////////////////////////////////////////
            textBox.Location = new System.Drawing.Point(left, top);
            textBox.AutoSize = true;
            textBox.Width = 400;
            textBox.MaxLength = maxlen;
            parent.Controls.Add(labelCaption);
            parent.Controls.Add(textBox);

            return top = textBox.Top + textBox.Height + spaceTextbox;
        }

        public Panel panelResult(Control predecesseur)
        {
            int left = predecesseur.Left;

            // Matches the input panel's left edge and width, starts 10 pixels below it and fills
            // the host to 10 pixels above its bottom.
            int top = predecesseur.Top + predecesseur.Height + 10;
            int panelWidth = predecesseur.Width;
            int panelHeight = parent.Height - top - 10;
            int spaceTextbox = 30;


            Panel panelResult = new Panel();
            panelResult.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right;
            panelResult.BackColor = System.Drawing.SystemColors.ActiveCaption;
            panelResult.Location = new System.Drawing.Point(left, top);
            panelResult.Size = new System.Drawing.Size(panelWidth, panelHeight);
            panelResult.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);

            top = 5;
            left = 5;

            dataGridResult = new DataGridView();
            dataGridResult.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right;
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridResult.BackgroundColor = SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridResult.ReadOnly = true;
            dataGridResult.AllowUserToAddRows = false;

            dataGridResult.Location = new System.Drawing.Point(left, top);
            // Same 5-pixel inset and 45-pixel bottom strip as in JobBackup (2 × 5 + 5 + 30).
            dataGridResult.Size = new System.Drawing.Size(panelResult.Width - left * 2, panelResult.Height - top * 2 - 5 - spaceTextbox);
            dataGridResult.CellMouseDown += new DataGridViewCellMouseEventHandler(dataGridView_CellMouseDown);
            panelResult.Controls.Add(dataGridResult);


            PictureBox buttonExport = new PictureBox();
            ClassFormStandard EGFormClass = new ClassFormStandard();
            EGFormClass.AddExportTool(buttonExport, panelResult, dataGridResult);

            buttonExport.Click += new EventHandler(this.buttonExport_Click);

            return panelResult;
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            // select * returns every column, and ClicDroit_Click later looks up the Code and Name
            // columns by name, so the table must keep those names.
            string sql = "select * from Setting.Departments";

            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            dataSet = mssqlLoader.sql_to_dataset("departements", sql, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables["departements"];

            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            ClassDatagridviewTools classDatagridviewTools = new ClassDatagridviewTools();
            classDatagridviewTools.bindingsource_to_advanceddatagridview(this.dataGridResult, bindingSource, this.dec);

            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;

            Cursor.Current = Cursors.Default;
        }

        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport classExport = new ClassExport();
            classExport.datatable_to_xlsx(dataTable);
        }

        private void ClicDroit_Click(object sender, EventArgs e)
        {
            // CurrentCell was set by dataGridView_CellMouseDown just before the menu opened, so
            // this reads the row that was right-clicked.
            if (dataGridResult.CurrentCell.RowIndex >= 0)
            {
                // Clic droit sur les lignes 
                var CellCode = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["Code"];
                var CellName = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["Name"];

                string code = CellCode.Value.ToString();
                string name = CellName.Value.ToString();

                textBoxCode.Text = code;
                textBoxName.Text = name;
                // Locking the box keeps @Code equal to the chosen row's code, so only the name can
                // be changed before submitting; buttonShow_Click unlocks it again.
                textBoxCode.Enabled = false;
            }
        }

        private void dataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only right-clicks on data cells open the menu: a RowIndex of -1 is the column header
            // row and a ColumnIndex of -1 is the row header.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {

                try
                {
                    RightClicMenu.Items.Clear();

                    RightClicMenu.Items.Add("Modifier cette ligne", null, new EventHandler(ClicDroit_Click));

                    (sender as DataGridView).CurrentCell = (sender as DataGridView).Rows[e.RowIndex].Cells[e.ColumnIndex];
                    // The clicked cell is made current before the menu opens, because the menu
                    // handler reads CurrentCell rather than the event's row. Any exception here is
                    // discarded and the menu is then not shown.
                    RightClicMenu.Show(Cursor.Position);
                }
                catch (Exception) { }

            }
        }

        private void buttonShow_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // Both boxes are sent as they stand, so an empty box reaches the procedure as an empty
            // string. The names @Code and @Name must match the procedure's parameters.
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Create all params for this request///////////////////////////////////////////////////////////
            parameters.Add(new SqlParameter("@Code", this.textBoxCode.Text));
            parameters.Add(new SqlParameter("@Name", this.textBoxName.Text));

            string SQLReq = "Setting.sp_Departments_upd";

            ClassSqlHelper sqlHelper = new ClassSqlHelper();

            // The procedure runs through a reader that is disposed straight away; any rows it
            // returns are not read, and only its effect on the table matters.
            using (var reader = sqlHelper.ExecuteReader(StaticVar.sqlConnectionString, SQLReq, System.Data.CommandType.StoredProcedure, parameters.ToArray()))
            {
            }

            // Clearing and unlocking the boxes returns the form to its empty state, and Show then
            // reloads the table so the grid reflects the procedure's change.
            this.textBoxCode.Clear();
            this.textBoxCode.Enabled = true;
            this.textBoxName.Clear();

            Show();
            Cursor.Current = Cursors.Default;
        }
    }
}
