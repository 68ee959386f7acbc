namespace LanneVia.Sync.WinForms.Sections.Compta
{
    /// <summary>
    /// The accounting tab: new export, export history and balance per insurer.
    /// </summary>
    public class Tab : SectionTab
    {
        public Tab() : base("Comptabilité")
        {
            AddJob("Nouvel export", parent => new JobExportNew { parent = parent }.BuildForm());
            AddJob("Historique des exports", parent => new JobExportHistory { parent = parent }.BuildForm());
            AddJob("Balance par compagnie", parent => new JobExternalBalance_Cie { parent = parent }.BuildForm());
        }
    }
}
