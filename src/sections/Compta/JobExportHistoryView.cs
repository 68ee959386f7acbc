/*
 * Shows one accounting export chosen by id: it reads the export's header row, builds a title bar
 * from its period and status, and loads the export's lines into a grid through a stored procedure.
 * BuildForm drives the whole sequence, and `parent` must be set before it is called. The status is
 * not stored but derived in SQL: a NULL SentAt gives "Préparé", anything else gives "Transmis".
 * Only a "Préparé" export gets the validation button, which stamps SentAt and then replaces the
 * active tab with the export history list. The right-click menu on a data cell also returns to
 * that list.
 */
using ClosedXML.Excel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LanneVia.Sync.WinForms.Shared;
using LanneVia.Sync.WinForms.Sections.Compta;

namespace LanneVia.Sync.WinForms.Sections.Compta
{
    internal class JobExportHistoryView
    {
        /// <summary>
        /// Must be set before BuildForm, which adds both the filter panel and the result panel to
        /// its Controls.
        /// </summary>
        public Control parent;
        private FormBuilder formBuilder;
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        PanelResult panelResult;
        /// <summary>
        /// Holds "Préparé" or "Transmis" as returned by the header query. On a fresh instance it
        /// stays null when no header row matches exportId.
        /// </summary>
        private string exportStatus;
        private DateTime createdAt;
        /// <summary>
        /// Null while the export has not been transmitted; the header query turns that NULL into
        /// the "Préparé" status.
        /// </summary>
        private DateTime? sentAt;
        private string entitie;
        private string periode;
        /// <summary>
        /// Set by BuildForm and used as the single key for the header query, the grid procedure and
        /// the SentAt update.
        /// </summary>
        private int exportId;
        public void BuildForm(int id)
        {
            exportId = id;
            // Must run before the title and button are built, because both read periode and
            // exportStatus, which only this call fills.
            LoadExportHeader();
            formBuilder = new FormBuilder();
            // For example, id 42 with periode "03/2024" and no SentAt gives "Historique export #42
            // - 03/2024 - Statut: Préparé".
            string title = $"Historique export #{exportId} - {periode} - Statut: {exportStatus}";
            // The filter panel gets no input fields; it only carries the title and the optional
            // validation button.
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
            };
            List<ButtonDefinition> buttons = new List<ButtonDefinition>();
            // This is an exact string match against the CASE result, so a transmitted export, or
            // one whose header was not found, gets no button.
            if (exportStatus == "Préparé")
            {
                buttons.Add(new ButtonDefinition
                {
                    Name = "Submit",
                    Text = "Valider la transmission",
                    Width = 200,
                    Type = ButtonType.Custom,
                    ClickHandler = buttonSubmit_Click
                });
            }
            var panelFiltre = formBuilder.BuildFilterPanel(parent, title, fields, buttons);
            parent.Controls.Add(panelFiltre);
            panelResult = new PanelResult();
            // The result panel is placed relative to panelFiltre, so the filter panel must exist
            // before it.
            parent.Controls.Add(panelResult.PanelStandard(parent, panelFiltre));
            showData();
        }

        private void LoadExportHeader()
        {
            string sql = @"
            SELECT 
                Id,
                CreatedAt,
                SentAt,
                Entitie,
                Periode,
                CASE 
                    WHEN SentAt IS NULL THEN N'Préparé' 
                    ELSE N'Transmis' 
                END AS Statut
            FROM [Book].[ExportHeaders] WITH(NOLOCK)
            WHERE Id = @ExportId";

            using (var connection = new SqlConnection(StaticVar.sqlConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // The id is sent as a parameter rather than concatenated into the SQL text.
                command.Parameters.AddWithValue("@ExportId", exportId);
                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    // At most one row is read. If no row matches, every field keeps its default,
                    // so the title shows an empty period and status.
                    if (reader.Read())
                    {
                        createdAt = reader.GetDateTime(reader.GetOrdinal("CreatedAt"));
                        // SentAt is tested with IsDBNull first, because GetDateTime throws on a
                        // NULL column.
                        sentAt = reader.IsDBNull(reader.GetOrdinal("SentAt")) ? null : reader.GetDateTime(reader.GetOrdinal("SentAt"));
                        entitie = reader.GetString(reader.GetOrdinal("Entitie"));
                        periode = reader.GetString(reader.GetOrdinal("Periode"));
                        exportStatus = reader.GetString(reader.GetOrdinal("Statut"));
                    }
                }
            }
        }

        private void showData()
        {
            Cursor.Current = Cursors.WaitCursor;
            // The DataTable name depends on the id; for example, id 42 gives "Export_42", and the
            // next line reads the table back under that same name.
            string table = "Export_" + exportId.ToString();
            string queryOrProc = "[Book].[sp_ExportView]";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@HeaderId", exportId)
            };

            var load = new ClassMssqlLoader(); load.debug = true;
            dataSet = load.sql_to_dataset_with_params(table, queryOrProc, StaticVar.sqlConnectionString, parameters.ToArray(), CommandType.StoredProcedure);
            dataTable = dataSet.Tables[table];
            // PanelResult receives the same DataTable that the BindingSource wraps, so both see
            // the same rows.
            panelResult.dataTable = dataTable;
            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            var datagridTools = new ClassDatagridviewTools();
            datagridTools.bindingsource_to_advanceddatagridview(panelResult.dataGrid, bindingSource, dec);
            panelResult.dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            panelResult.dataGrid.AllowUserToOrderColumns = true;
            panelResult.dataGrid.AllowUserToResizeColumns = true;
            // The handler is attached here, and showData is only called from BuildForm.
            panelResult.dataGrid.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(ShowRightClicMenu);
            Cursor.Current = Cursors.Default;
        }

        private int dec = 2;

        /// <summary>
        /// One menu is reused for every right click; its items are rebuilt each time it opens.
        /// </summary>
        ContextMenuStrip RightClicMenu = new ContextMenuStrip();
        /// <summary>
        /// The menu opens on a right click, and only on a data cell, not on a header.
        /// </summary>
        private void ShowRightClicMenu(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                try
                {
                    // Clearing first keeps the single entry from being added again on each right
                    // click.
                    RightClicMenu.Items.Clear();
                    RightClicMenu.Items.Add("Valider la transmission de l'export", null, RightClic_ShowExport);
                    ((DataGridView)sender).CurrentCell = ((DataGridView)sender).Rows[e.RowIndex].Cells[e.ColumnIndex];
                    // The clicked cell was made current just above, so the menu action reads this
                    // row through CurrentCell.
                    RightClicMenu.Show(Cursor.Position);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Replaces the active tab's content with a fresh JobExportHistory list.
        /// </summary>
        private void RightClic_ShowExport(object sender, EventArgs e)
        {
            if (panelResult.dataGrid.CurrentCell.RowIndex >= 0)
            {
                int extId = Convert.ToInt32(panelResult.dataGrid.Rows[panelResult.dataGrid.CurrentCell.RowIndex].Cells["Id"].Value);
                ClassFormStandard formClass = new ClassFormStandard();
                formClass.ClearParent(StaticVar.tabpageActive);
                JobExportHistory job = new JobExportHistory { parent = StaticVar.tabpageActive };
                job.BuildForm();
            }
        }
        void buttonSubmit_Click(object sender, EventArgs e)
        {
            // Nothing can be validated until the grid holds at least one export line.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                MessageBox.Show("Aucune donnée à exporter. Veuillez d'abord afficher les données.");
                return;
            }
            // The update cannot be undone from this screen, so the user must confirm first.
            DialogResult result = MessageBox.Show("Êtes-vous certain de valider la transmission cet export ? (Cette action est définitive)", "Confirmation de transmission", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                // CurrentCell is null when the grid has no current cell; the update itself depends
                // only on exportId.
                if (panelResult.dataGrid.CurrentCell == null || panelResult.dataGrid.CurrentCell.RowIndex >= 0)
                {
                    // SentAt takes the database server's time, so on the next load the header
                    // query reports this export as "Transmis".
                    string script = $@"update [Book].[ExportHeaders] set [SentAt] = getdate() where id = @HeaderId";
                    ClassSqlHelper sqlHelper = new ClassSqlHelper();
                    if (!sqlHelper.ExecuteScript(
                        StaticVar.sqlConnectionString,
                        script,
                        System.Data.CommandType.Text,
                        new SqlParameter[]
                        {
                            new SqlParameter("@HeaderId", exportId)
                        }
                    ))
                    {
                        // On failure, the helper's error text is shown and the view stays as it
                        // is.
                        MessageBox.Show("Erreur lors de la validation de l'export : " + sqlHelper.error);
                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    // reset
                    ClassFormStandard formClass = new ClassFormStandard();
                    // After success, the tab is cleared and rebuilt as the history list, and this
                    // instance is no longer shown.
                    formClass.ClearParent(StaticVar.tabpageActive);
                    JobExportHistory job = new JobExportHistory { parent = StaticVar.tabpageActive };
                    job.BuildForm();
                }
            }
        }
    }
}
