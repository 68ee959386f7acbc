namespace LanneVia.Sync.WinForms;

/// <summary>
/// Application start-up settings (on net48 nothing generates this class).
/// </summary>
internal static class ApplicationConfiguration
{
	public static void Initialize()
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
	}
}
