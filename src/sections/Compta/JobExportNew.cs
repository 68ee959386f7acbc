/*
 * Prepares a new accounting export: the user picks an office and a month, Afficher runs a preview
 * procedure into the grid, and Valider runs the add procedure. The add procedure receives the same
 * office and month, after which the tab switches to the export history list. The month combo lists
 * only months that still have source lines with no matching row in ExportLines. The preview leaves
 * two pieces of state that Valider depends on: dataTable and previewValues. Effacer discards
 * everything by rebuilding a fresh instance in the active tab.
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
    internal class JobExportNew
    {
        /// <summary>
        /// Must be set before BuildForm; both panels are added to its Controls.
        /// </summary>
        public Control parent;
        private FormBuilder formBuilder;
        private DataTable dataTable;
        private DataSet dataSet;
        private BindingSource bindingSource;
        PanelResult panelResult;
        public void BuildForm()
        {
            formBuilder = new FormBuilder();
            // Style 103 gives dd/mm/yyyy, and RIGHT(...,7) keeps mm/yyyy; for example 15/03/2024
            // becomes 03/2024. Only months that still hold unexported lines are listed, in date
            // order (style 112 gives yyyymmdd, cut to yyyymm).
            string sqlQuery = @"select distinct
	[CODE] = RIGHT(CONVERT(VARCHAR(10), s.Date, 103), 7)
    ,[VALUE] = RIGHT(CONVERT(VARCHAR(10), s.Date, 103), 7)
    ,[MONTH] = CONVERT(VARCHAR(6), s.Date, 112)
from
	[Book].vw_ComptaExternalGlobal s
where
	not exists (select 1 from [Book].ExportLines e where e.Journal = s.Journal and e.ExternalId = s.ExternalId and e.SourceId = s.SourceId)
order by
	[MONTH]";
            // The Name values are the keys that the click handlers read back from GetValues, so
            // renaming a field means changing those lookups too.
            List<FormFieldDefinition> fields = new List<FormFieldDefinition>
            {
                new FormFieldDefinition { Name = "OfficeCode", Label = "Bureau :", Type = FieldType.ComboBox, DataSource = StaticVar.queryComboOffice},
                new FormFieldDefinition { Name = "Periode", Label = "Période :", Type = FieldType.ComboBox, DataSource = sqlQuery },
            };
            // Afficher can also be triggered with F5.
            List<ButtonDefinition> buttons = new List<ButtonDefinition>
            {
                new ButtonDefinition { Name = "Show", Text = "Afficher", Type = ButtonType.Search, Icon = LanneVia.Sync.WinForms.Properties.Resources.logs, ClickHandler = buttonShow_Click, ShortcutKey = Keys.F5 },
                new ButtonDefinition { Name = "Clear", Text = "Effacer", Type = ButtonType.Cancel, ClickHandler = buttonCancel_Click },
                new ButtonDefinition { Name = "Submit", Text = "Valider", Type = ButtonType.Submit, ClickHandler = buttonSubmit_Click },
            };
            var panelFiltre = formBuilder.BuildFilterPanel(parent, "Prévisualisation d'export comptable", fields, buttons);
            parent.Controls.Add(panelFiltre);
            panelResult = new PanelResult();
            // The result panel is positioned from panelFiltre, so it is built second.
            parent.Controls.Add(panelResult.PanelStandard(parent, panelFiltre));
        }

        private int dec = 2;
        // The filter values of the last preview, which Valider exports.
        private Dictionary<string, object>? previewValues;
        private void buttonShow_Click(object? sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The values are stored in previewValues at the same moment they are used, so Valider
            // later sends exactly what this preview used.
            var values = previewValues = formBuilder.GetValues();
            string? office_code = values["OfficeCode"]?.ToString();
            // Holds the mm/yyyy text from the combo query, for example "03/2024". The ?. keeps a
            // null combo value as null instead of throwing.
            string? periode = values["Periode"]?.ToString();
            string queryOrProc = "[Book].sp_ExportPreview";
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@office_code", office_code),
                new SqlParameter("@periode", periode)
            };

            var load = new ClassMssqlLoader(); load.debug = true;
            // The result table is named "Export" and read back under that name on the next line.
            dataSet = load.sql_to_dataset_with_params("Export", queryOrProc, StaticVar.sqlConnectionString, parameters.ToArray(), CommandType.StoredProcedure);
            dataTable = dataSet.Tables["Export"];
            // PanelResult and the BindingSource share the same DataTable.
            panelResult.dataTable = dataTable;
            bindingSource = new BindingSource();
            bindingSource.DataSource = dataTable;

            var datagridTools = new ClassDatagridviewTools();
            datagridTools.bindingsource_to_advanceddatagridview(panelResult.dataGrid, bindingSource, dec);
            panelResult.dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            panelResult.dataGrid.AllowUserToOrderColumns = true;
            panelResult.dataGrid.AllowUserToResizeColumns = true;
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Clears the active tab and builds a new JobExportNew, which drops the preview, the stored
        /// values and the selections.
        /// </summary>
        void buttonCancel_Click(object sender, EventArgs e)
        {
            ClassFormStandard formClass = new ClassFormStandard();
            formClass.ClearParent(StaticVar.tabpageActive);
            JobExportNew job = new JobExportNew { parent = StaticVar.tabpageActive };
            job.BuildForm();
        }
        /// <summary>
        /// Submit exports with the filter values of the preview, so changing a combo after
        /// Afficher does not change the set exported.
        /// </summary>
        void buttonSubmit_Click(object sender, EventArgs e)
        {
            // dataTable is only assigned by buttonShow_Click, so passing this check means a
            // preview has run and returned at least one row.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                MessageBox.Show("Aucune donnée à exporter. Veuillez d'abord afficher les données.");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            // The ! is safe here because buttonShow_Click assigns previewValues before dataTable,
            // and the check above ensures dataTable exists.
            var values = previewValues!;
            string? office_code = values["OfficeCode"]?.ToString();
            string? periode = values["Periode"]?.ToString();
            // This is a procedure name, run with CommandType.StoredProcedure rather than as text.
            string script = $@"[Book].sp_ExportAdd";
            ClassSqlHelper sqlHelper = new ClassSqlHelper();
            if (!sqlHelper.ExecuteScript(
                StaticVar.sqlConnectionString,
                script,
                System.Data.CommandType.StoredProcedure,
                new SqlParameter[]
                {
                    new SqlParameter("@office_code", office_code),
                    new SqlParameter("@periode", periode)
                }
            ))
            {
                // On failure, the helper's error is shown and the form stays on the preview, so
                // the user can retry.
                MessageBox.Show("Erreur lors de l'exportation des données : " + sqlHelper.error);
                Cursor.Current = Cursors.Default;
                return;
            }
            else
            {
                MessageBox.Show("Exportation des données terminée avec succès.");
                Cursor.Current = Cursors.Default;
            }
            // reset
            ClassFormStandard formClass = new ClassFormStandard();
            // After success, the active tab is cleared and replaced by the export history list.
            formClass.ClearParent(StaticVar.tabpageActive);
            JobExportHistory job = new JobExportHistory { parent = StaticVar.tabpageActive };
            job.BuildForm();
        }
    }
}
