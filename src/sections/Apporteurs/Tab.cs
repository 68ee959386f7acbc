namespace LanneVia.Sync.WinForms.Sections.Apporteurs
{
    /// <summary>
    /// The introducers tab: their mapping, and the external introducers still to map (a window).
    /// </summary>
    public class Tab : SectionTab
    {
        public Tab() : base("Apporteurs")
        {
            AddJob("Mapping", parent => new Administration.JobMapApporteur { parent = parent }.BuildForm());
            AddJob("Apporteurs à mapper", parent => new FormExternalAppToMap().Show());
        }
    }
}
