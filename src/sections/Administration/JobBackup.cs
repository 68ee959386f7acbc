/*
 * Lists the definitions of the connected database's stored procedures, functions and views in a
 * read-only grid, along with the sync scripts from Setting.vw_SyncScripts, and can save each one
 * to its own .sql file. BuildForm must run after parent is set. It builds the header panel with
 * the save button, stacks the result panel below it, then calls Show to run the query and bind the
 * grid. The save button reads the grid rows, while the export icon sends the loaded DataTable to a
 * spreadsheet.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.IO;


namespace LanneVia.Sync.WinForms.Sections.Administration
{
    class JobBackup
    {
        /// <summary>
        /// Host control that both panels are added to. Its Width and Height size them, so it must
        /// be assigned and laid out before BuildForm.
        /// </summary>
        public Control parent;

        private CheckBox checkBoxActive;
        private Button buttonCancel;
        private Button buttonSubmit;
        private DataGridView dataGridResult;
        /// <summary>
        /// Filled by Show. The export button writes this table, while the save button reads the
        /// grid rows instead.
        /// </summary>
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;

        private int dec = 2;
        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            this.eGControls = new ClassEGControls();
            this.mssqlLoader = new ClassMssqlLoader();
            this.EGFormClass = new ClassFormStandard();

            Panel panel_filtre = panelFiltre();

            parent.Controls.Add(panel_filtre);
            parent.Controls.Add(panelResult(panel_filtre));

            Show();
        }

        public Panel panelFiltre()
        {
            // The panel starts 261 pixels in (240 + 6 + 6 + 6 + 3) and is 266 narrower than the
            // host, which leaves a 5-pixel right margin; a 1000-pixel host gives a 734-pixel
            // panel.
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
            label.Text = "Sauvegarde des scripts";
            label.AutoSize = true;
            label.Width = 200;
            panel.Controls.Add(label);

            top += label.Height + spaceTextbox;

            left = 10;

            buttonSubmit = new Button();
            buttonSubmit.Location = new System.Drawing.Point(left, top - 1);
            buttonSubmit.Size = new System.Drawing.Size(120, 27);
            buttonSubmit.Text = "Sauvegarder";
            buttonSubmit.UseVisualStyleBackColor = true;
            buttonSubmit.TabIndex = 6;
            buttonSubmit.Click += new EventHandler(buttonSubmit_Click);

            panel.Controls.Add(buttonSubmit);

            // The starting height of 105 is replaced by one fitted to the content: a 10-pixel top
            // margin, the label, a 10-pixel gap, the 27-pixel button and a 10-pixel bottom margin.
            panel.Height = top + buttonSubmit.Height + 10;
            top = panel.Top + panel.Height + spaceTextbox;

            return panel;
        }

        public Panel panelResult(Control predecesseur)
        {
            // The result panel takes the header's left edge and width, starts 10 pixels below it
            // and fills the host to 10 pixels above its bottom. It is anchored on all four sides,
            // so it resizes with the host, while the header only follows the top-left corner.
            int left = predecesseur.Left;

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

            this.dataGridResult = new DataGridView();
            dataGridResult.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Right;
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridResult.BackgroundColor = SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridResult.ReadOnly = true;
            // With no new-row placeholder, every grid row is a loaded object, and
            // buttonSubmit_Click relies on that when it reads each row's three cells.
            dataGridResult.AllowUserToAddRows = false;

            dataGridResult.Location = new System.Drawing.Point(left, top);
            // The grid keeps a 5-pixel inset and stops 45 pixels above the panel bottom (2 × 5 + 5
            // + 30); a 400-pixel-high panel gives a 355-pixel-high grid.
            dataGridResult.Size = new System.Drawing.Size(panelResult.Width - left * 2, panelResult.Height - top * 2 - 5 - spaceTextbox);
            panelResult.Controls.Add(dataGridResult);


            PictureBox buttonExport = new PictureBox();
            this.EGFormClass.AddExportTool(buttonExport, panelResult, dataGridResult);

            buttonExport.Click += new EventHandler(this.buttonExport_Click);

            return panelResult;
        }

        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            // The three sources share the column names obj_type, obj_name and obj_script, which
            // buttonSubmit_Click reads back by name. Renaming an alias here breaks the file
            // export. The definitions come from OBJECT_DEFINITION: the INFORMATION_SCHEMA columns
            // stop at 4000 characters.
            string sql = "select obj_type = ROUTINE_TYPE,obj_name = ROUTINE_NAME,obj_script = OBJECT_DEFINITION(OBJECT_ID(QUOTENAME(ROUTINE_SCHEMA) + '.' + QUOTENAME(ROUTINE_NAME))) from INFORMATION_SCHEMA.ROUTINES" +
                            "\r\nunion all" +
                            "\r\nselect obj_type = 'VIEW',obj_name = TABLE_NAME, obj_script = OBJECT_DEFINITION(OBJECT_ID(QUOTENAME(TABLE_SCHEMA) + '.' + QUOTENAME(TABLE_NAME)))  from INFORMATION_SCHEMA.VIEWS" +
                            "\r\nunion all" +
                            "\r\nselect obj_type = 'SYNC/'+s.EntitySoftwares,obj_name = s.[Table], obj_script = s.Script from Setting.vw_SyncScripts s";

            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            // The result table is named "Tables" and read back by that name. This one DataTable
            // backs both the binding source and the spreadsheet export.
            dataSet = mssqlLoader.sql_to_dataset("Tables", sql, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables["Tables"];

            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            ClassDatagridviewTools classDatagridviewTools = new ClassDatagridviewTools();
            classDatagridviewTools.bindingsource_to_advanceddatagridview(this.dataGridResult, bindingSource, this.dec);

            // Set after binding, so columns size to their full cell contents, including the long
            // script text.
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;
            dataGridResult.ReadOnly = true;

            Cursor.Current = Cursors.Default;
        }

        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // Nothing is written if the folder dialog is cancelled.
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                string path = fbd.SelectedPath;
                Cursor.Current = Cursors.WaitCursor;

                foreach (DataGridViewRow row in dataGridResult.Rows)
                {
                    string objType = dataGridResult.Rows[row.Index].Cells["obj_type"].Value.ToString();
                    string objName = dataGridResult.Rows[row.Index].Cells["obj_name"].Value.ToString();
                    string objScript = dataGridResult.Rows[row.Index].Cells["obj_script"].Value.ToString();
                    // Each object type becomes a subfolder. A sync row of type "SYNC/A" for table
                    // "T" lands in <folder>/SYNC/A/T.sql, and CreateDirectory builds both nested
                    // folders in one call. INFORMATION_SCHEMA routine types are PROCEDURE or
                    // FUNCTION, so those scripts sit in their own folders beside VIEW.
                    string bkPath = path + "/" + objType;
                    string bkFile = objName + ".sql";
                    if (!System.IO.Directory.Exists(bkPath))
                    {
                        System.IO.Directory.CreateDirectory(bkPath);
                    }

                    ClassExport classExport = new ClassExport { FileName = bkFile };
                    classExport.TextToSQLFile(objScript, bkPath);
                }

                Cursor.Current = Cursors.Default;
            }
        }
        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport classExport = new ClassExport();
            classExport.datatable_to_xlsx(dataTable);
        }

    }

}
