/*
 * Synchronisation tab with a single node, "Synchronisation globale", which opens JobSyncGlobal in
 * the page.
 */
namespace LanneVia.Sync.WinForms.Sections.Synchronisation
{
    /// <summary>
    /// The synchronisation tab.
    /// </summary>
    public class Tab : SectionTab
    {
        public Tab() : base("Synchronisation")
        {
            AddJob("Synchronisation globale", parent => new JobSyncGlobal { parent = parent }.BuildForm());
        }
    }
}
