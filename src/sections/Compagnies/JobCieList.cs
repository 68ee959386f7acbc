/*
 * Read-only list of the insurers in Core.Insurers, sorted by name: no fields, no row menu and no
 * save button.
 */
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Compagnies
{
    class JobCieList : GridScreen
    {
        public override void BuildForm()
        {
            Build("Liste des compagnies", new List<FormFieldDefinition>(), "compagnies", "select * from Core.Insurers order by Name");
        }
    }
}
