/*
 * Read-only history of the accounting exports, newest Id first. The row menu replaces the screen
 * with the detail of the chosen export.
 */
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Compta
{
    internal class JobExportHistory : GridScreen
    {
        public override void BuildForm()
        {
            Build("Historique des exports comptables", new List<FormFieldDefinition>(), "exports", "select * from [Book].[ExportHeaders] order by Id desc", "Afficher cet export", ShowExport);
        }

        private void ShowExport(DataGridViewRow row)
        {
            int exportId = Convert.ToInt32(row.Cells["Id"].Value);
            // The detail view builds into the same parent, so the history controls are removed
            // first.
            new ClassFormStandard().ClearParent(parent);
            new JobExportHistoryView { parent = parent }.BuildForm(exportId);
        }
    }
}
