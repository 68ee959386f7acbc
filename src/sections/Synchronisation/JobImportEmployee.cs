/*
 * Builds a panel that imports an employee list from an Excel workbook into SQL Server and shows
 * the current employees table in a read-only grid. BuildForm must run after the caller has set
 * parent, since both panels size themselves from it. It lays out the filter panel, places the
 * result panel beneath it, then loads the grid through Show. The submit button asks for a .xlsx
 * file, disables the host and runs ProcessExcelFile on a worker thread, which maps header names to
 * column numbers and calls the sp_employees stored procedure once per data row. The grid is
 * reloaded afterwards whatever the outcome, and the export tool writes the dataTable field, the
 * table the grid shows, to a spreadsheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using ClosedXML.Excel;
using Microsoft.Data.SqlClient;

namespace LanneVia.Sync.WinForms.Sections.Synchronisation
{
    internal class JobImportEmployee
    {
        /// <summary>
        /// Host control set by the caller before BuildForm; its width and height drive the layout
        /// of both panels, and it is disabled while an import runs.
        /// </summary>
        public Control parent;
        // Controls
        private CheckBox checkBoxDebug;
        private Button buttonCancel;
        private Button buttonSubmit;
        private DataGridView dataGridResult;
        // Data
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        // Utils
        private ClassEGControls eGControls;
        private ClassMssqlLoader mssqlLoader;
        private ClassFormStandard EGFormClass;
        private string sqlconnsource;
        private Panel PanelReport;
        private int syncjob_id;
        /// <summary>
        /// Passed unchanged to bindingsource_to_advanceddatagridview on every load.
        /// </summary>
        private int dec = 2;
        /// <summary>
        /// One shared menu, rebuilt with a single item on every mouse press in the grid.
        /// </summary>
        private ContextMenuStrip RightClicMenu = new ContextMenuStrip();

        public void BuildForm()
        {
            eGControls = new ClassEGControls();
            mssqlLoader = new ClassMssqlLoader();
            EGFormClass = new ClassFormStandard();

            // The filter panel is created first because panelResult takes its position, width and
            // height from it.
            Panel filtre = panelFiltre();
            parent.Controls.Add(filtre);
            parent.Controls.Add(panelResult(filtre));
            Show();
        }

        public Panel panelFiltre()
        {
            // Leaves 266 pixels on the left of the host; with the panel starting at x = 263, a
            // host 1000 wide gives a panel spanning 263 to 997, 3 pixels short of the right edge.
            int widthfiltre = parent.Width - 266;

            Panel panel = new Panel();
            PanelReport = panel;
            panel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            panel.BackColor = SystemColors.ActiveCaption;
            panel.Location = new Point(263, 3);
            panel.Size = new Size(widthfiltre, 105);
            panel.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            int topfiltre = 10;
            int leftfiltre = 10;
            int vpadding = 10;

            Label titre = new Label();
            titre.Location = new Point(leftfiltre, topfiltre + 2);
            titre.Font = new Font(titre.Font, FontStyle.Bold);
            titre.Text = "Import de la liste des employés";
            titre.AutoSize = true;
            titre.Width = 200;
            panel.Controls.Add(titre);

            // Moves below the title. topfiltre is then replaced by the value EGSetControlPlace
            // returns, and both buttons are placed one pixel above that value.
            topfiltre += titre.Height + vpadding;
            leftfiltre = 10;

            checkBoxDebug = new CheckBox();
            topfiltre = EGFormClass.EGSetControlPlace(panel, checkBoxDebug, "Debug ?", 100, topfiltre, leftfiltre);

            buttonCancel = new Button();
            buttonCancel.Image = LanneVia.Sync.WinForms.Properties.Resources.close_button;
            buttonCancel.TextImageRelation = TextImageRelation.ImageAboveText;
            buttonCancel.ImageAlign = ContentAlignment.MiddleCenter;
            buttonCancel.Location = new Point(leftfiltre, topfiltre - 1);
            buttonCancel.Size = new Size(27, 27);
            buttonCancel.UseVisualStyleBackColor = true;
            panel.Controls.Add(buttonCancel);
            buttonCancel.Click += new EventHandler(this.buttonCancel_Click);

            buttonSubmit = new Button();
            // The submit button sits 27 pixels to the right of the 27-pixel cancel button, at x =
            // 10 + 27 + 27 = 64.
            buttonSubmit.Location = new Point(leftfiltre + buttonCancel.Width + 27, topfiltre - 1);
            buttonSubmit.Size = new Size(120, 27);
            buttonSubmit.Text = "Importer";
            buttonSubmit.UseVisualStyleBackColor = true;
            buttonSubmit.Click += new EventHandler(this.buttonSubmit_Click_Async);
            panel.Controls.Add(buttonSubmit);

            leftfiltre += buttonSubmit.Width + vpadding;

            // Shrinks the panel from its initial 105 pixels so it ends 10 pixels below the button
            // row.
            panel.Height = topfiltre + buttonSubmit.Height + 10;
            topfiltre = panel.Top + panel.Height + vpadding;
            return panel;
        }

        /// <summary>
        /// Places a panel 10 pixels below predecesseur with the same left edge and width, and
        /// stretches it to 10 pixels above the bottom of parent; a filter panel at top 3 and height
        /// 67 in a host 600 high gives top 80 and height 600 - 80 - 10 = 510.
        /// </summary>
        public Panel panelResult(Control predecesseur)
        {
            int leftresult = predecesseur.Left;
            int topresult = predecesseur.Top + predecesseur.Height + 10;
            int widthresult = predecesseur.Width;
            int heightresult = parent.Height - topresult - 10;
            int BottomToolsheight = 30;

            Panel panel = new Panel();
            panel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
            panel.BackColor = SystemColors.ActiveCaption;
            panel.Location = new Point(leftresult, topresult);
            panel.Size = new Size(widthresult, heightresult);
            panel.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            topresult = 5;
            leftresult = 5;

            dataGridResult = new DataGridView();
            dataGridResult.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridResult.BackgroundColor = SystemColors.Control;
            dataGridResult.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridResult.ReadOnly = true;
            dataGridResult.AllowUserToAddRows = false;
            dataGridResult.Location = new Point(leftresult, topresult);
            // The grid keeps a 5-pixel margin on each side and leaves 30 pixels plus 5 more at the
            // bottom for the export tool row; in a 510-high panel it is 510 - 10 - 5 - 30 = 465
            // high.
            dataGridResult.Size = new Size(panel.Width - leftresult * 2, panel.Height - topresult * 2 - 5 - BottomToolsheight);
            dataGridResult.CellMouseDown += new DataGridViewCellMouseEventHandler(dataGridView_CellMouseDown);
            panel.Controls.Add(dataGridResult);

            PictureBox buttonExport = new PictureBox();
            ClassFormStandard formStandard = new ClassFormStandard();
            formStandard.AddExportTool(buttonExport, panel, dataGridResult);
            // The handler exports dataTable, not the grid's contents.
            buttonExport.Click += new EventHandler(this.buttonExport_Click);

            return panel;
        }

        /// <summary>
        /// Reloads the whole employees table on each call, replacing dataSet, dataTable and
        /// bindingSource, so the grid and the export both reflect the latest load. It runs at build
        /// time and again after every import attempt.
        /// </summary>
        public void Show()
        {
            Cursor.Current = Cursors.WaitCursor;

            // Simple query to retrieve current list of employees
            string sqlselect = "select * from employees";
            ClassMssqlLoader mssqlLoader = new ClassMssqlLoader();
            dataSet = mssqlLoader.sql_to_dataset("Employes", sqlselect, StaticVar.sqlConnectionString);
            dataTable = dataSet.Tables["Employes"];
            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            ClassDatagridviewTools datagridviewtool = new ClassDatagridviewTools();
            datagridviewtool.bindingsource_to_advanceddatagridview(dataGridResult, bindingSource, dec);
            // Switching from AllCells to None after binding keeps the widths computed from the
            // loaded data while letting the user resize columns without them snapping back.
            dataGridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dataGridResult.AllowUserToOrderColumns = true;
            dataGridResult.AllowUserToResizeColumns = true;

            Cursor.Current = Cursors.Default;
        }

        // Context Menu
        private void ClicDroit_Click(Object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The row comes from CurrentCell, which dataGridView_CellMouseDown moves to the
            // clicked cell before showing the menu; the cells are looked up by column name, so
            // those names must exist in the bound table.
            if (dataGridResult.CurrentCell.RowIndex >= 0)
            {
                string sincps_softwareid = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["sincps_officesoftware_id"].Value.ToString();
                string sincps_table = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["sincps_table"].Value.ToString();
                string sincps_script = dataGridResult.Rows[dataGridResult.CurrentCell.RowIndex].Cells["sincps_scripts"].Value.ToString();
            }
            Cursor.Current = Cursors.Default;
        }

        private void dataGridView_CellMouseDown(Object sender, DataGridViewCellMouseEventArgs e)
        {
            // Clearing before adding means repeated clicks never stack duplicate menu entries.
            RightClicMenu.Items.Clear();
            RightClicMenu.Items.Add("Modifier cette ligne", null, new EventHandler(ClicDroit_Click));
            if (e.Button == MouseButtons.Right)
            {
                try
                {
                    // A right-click on a column header has row index -1 and one on a row header
                    // has column index -1; either throws when indexing, and the empty catch then
                    // drops the click without showing the menu.
                    DataGridViewCell c = (sender as DataGridView).Rows[e.RowIndex].Cells[e.ColumnIndex];
                    // Making the clicked cell current is what lets ClicDroit_Click find the row
                    // later.
                    dataGridResult.CurrentCell = c;
                    // The cursor position is converted to grid coordinates because the menu is
                    // shown relative to the grid.
                    System.Drawing.Point p = dataGridResult.PointToClient(System.Windows.Forms.Cursor.Position);
                    RightClicMenu.Show(dataGridResult, p);
                }
                catch { }
            }
            RightClicMenu.Items.Clear();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            reset_form();
            Cursor.Current = Cursors.Default;
        }

        private void reset_form()
        {
            ClassEGControls egControls = new ClassEGControls();
        }

        /// <summary>
        /// Exceptions from the import are caught inside this handler, so they surface as a message
        /// box instead of escaping the async void method.
        /// </summary>
        private async void buttonSubmit_Click_Async(object sender, EventArgs e)
        {
            // 1. Sélection du fichier en local
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Fichiers Excel|*.xlsx";
                ofd.Multiselect = false;

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // Disabling the host blocks a second import and other clicks while the worker
                    // runs; the finally block re-enables it on every outcome.
                    parent.Enabled = false;
                    Cursor.Current = Cursors.WaitCursor;

                    try
                    {
                        // 2. Exécution de l'import Excel (opération potentiellement longue)
                        await Task.Run(() => ProcessExcelFile(ofd.FileName));

                        // 3. Message de fin
                        MessageBox.Show("Importation terminée avec succès !", "Succès", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Une erreur est survenue lors de l'importation : " + ex.Message, "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                        parent.Enabled = true;
                        // Reloading in finally also shows the table after a failure part-way
                        // through, when rows before the failing one have already been sent, since
                        // each row is a separate call.
                        Show();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It reads only the first worksheet, treats row 1 as the
        /// header row, and sends each later used row to the stored procedure as it goes, one call
        /// per row with no batching.
        /// </summary>
        private void ProcessExcelFile(string filePath)
        {
            using (var workbook = new XLWorkbook(filePath))
            {
                var worksheet = workbook.Worksheet(1);
                var lastCell = worksheet.LastCellUsed();

                // A sheet with no used cell returns here without any database call.
                if (lastCell == null) return;

                // Mapper les noms de colonnes vers leur index dynamique
                var headerRow = worksheet.Row(1);
                var columnMap = new Dictionary<string, int>();

                foreach (var cell in headerRow.CellsUsed())
                {
                    // Header text is matched exactly and case-sensitively; if two headers share
                    // the same text, the later column wins.
                    columnMap[cell.GetString()] = cell.Address.ColumnNumber;
                }

                // Helper local pour récupérer une valeur de manière sûre
                string GetVal(string colName, IXLRow row)
                {
                    // A missing header yields an empty string for that field in every row instead
                    // of an error, so a renamed column sends blanks.
                    if (columnMap.TryGetValue(colName, out int colIdx))
                    {
                        // Every value, dates included, is read as text and passed on as a string
                        // parameter.
                        return row.Cell(colIdx).GetValue<string>();
                    }
                    return string.Empty;
                }

                // RowsUsed omits blank rows and Skip(1) drops the first used row as the header; if
                // row 1 is blank, that row is the first data row and is skipped instead.
                foreach (var row in worksheet.RowsUsed().Skip(1))
                {
                    string MatriculeEmploye = GetVal("EmployeeID", row);
                    string nomEmploye = GetVal("Last Name", row);
                    string prenomEmploye = GetVal("First Name", row);
                    string emailEmploye = GetVal("Email ID", row);
                    string fonctionEmploye = GetVal("Job Description", row);
                    string dateNaissance = GetVal("Birth Date", row);
                    string dateEntree = GetVal("Date of joining", row);
                    string dateSortie = GetVal("Date de sortie", row);
                    string Actif = GetVal("Statut de l'employé", row);
                    bool mainOfficeEmploye = GetVal("Department", row)=="Actif";

                    // The parameter names must match those declared by sp_employees.
                    List<SqlParameter> sql_parameters = new List<SqlParameter>
                    {
                        new SqlParameter("@code", MatriculeEmploye),
                        new SqlParameter("@nom", nomEmploye),
                        new SqlParameter("@email", emailEmploye),
                        new SqlParameter("@fonction", fonctionEmploye),
                        new SqlParameter("@date_naissance", dateNaissance),
                        new SqlParameter("@date_entree", dateEntree),
                        new SqlParameter("@date_sortie", dateSortie),
                        new SqlParameter("@actif", Actif),
                        new SqlParameter("@mainoffice", mainOfficeEmploye),
                    };

                    ClassSqlHelper sql = new ClassSqlHelper();
                    sql.debug = checkBoxDebug.Checked;
                    // The call is made only for its effect, so any returned reader is disposed at
                    // once; ?. covers a null return.
                    sql.ExecuteReader(StaticVar.sqlConnectionString, "sp_employees", CommandType.StoredProcedure, sql_parameters.ToArray())?.Dispose();
                }
            }
        }

        /// <summary>
        /// Exports the table from the latest Show, so it reflects that load rather than the grid's
        /// column order.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            ClassExport export = new ClassExport();
            export.datatable_to_xlsx(dataTable);
        }
    }
}
