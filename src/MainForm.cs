using static LanneVia.Sync.WinForms.StaticVar;
using System.Diagnostics;
using LanneVia.Sync.WinForms.Configuration;

namespace LanneVia.Sync.WinForms;

public partial class MainForm : Form
{
	public static TabControl tabControl;

	#region Shutdown management
	CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
	#endregion

	public MainForm()
	{

		// Test de connectivité à la base de données avant l'initialisation
		ClassDatabaseTester dbTester = new ClassDatabaseTester();
		// The check runs before InitializeComponent, so no controls or toolbar exist if the
		// database is unreachable; the 5 is passed to CanConnectToSql unchanged.
		if (!dbTester.CanConnectToSql(sqlConnectionString, 5))
		{
			System.Windows.Forms.MessageBox.Show("Impossible de se connecter à la base de données. Pensez a vous connecter au VPN. L'application va se fermer.",
				"Erreur de connexion",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
			// Environment.Exit ends the process here, so the constructor never returns and
			// Application.Run never receives a form.
			Environment.Exit(1);
		}

		// Initialisation normale
		InitializeComponent();

		// Génération de la toolbar
		InitializeToolbarFromConfiguration();

		// Gérer les raccourcis claviers
		InitializeShortcuts();

		initform();
	}

	public void initform()
	{

		// Section buttons and shortcuts add pages through this static field, so it must be set
		// before the form is shown.
		tabControl = tabControlHome;

		//HOME
		Sections.Tab tabHome = new Sections.Tab();
		TabPage tabHomePage = tabHome.tabPage();
		tabControlHome.TabPages.Add(tabHomePage);
		StaticVar.tabcontrolHome = tabControlHome;
		tabControlHome.Selected += new TabControlEventHandler(tabControlHome_Selected);
	}

	private void tabControlHome_Selected(object sender, TabControlEventArgs e)
	{

		// Reacts only when the selected page actually changed; tabpageActive remembers the last
		// selected page.
		if (StaticVar.tabpageActive != (sender as TabControl).SelectedTab)
		{
			StaticVar.tabpageActive = (sender as TabControl).SelectedTab;
		}
	}

	protected override void OnFormClosing(FormClosingEventArgs e)
	{
		if (System.Windows.Forms.MessageBox.Show("Êtes vous sur de vouloir quitter ?",
			"Synchro Quaritix",
			MessageBoxButtons.YesNo,
			MessageBoxIcon.Warning) == DialogResult.No)
		{
			// Cancelling keeps the form open and skips the whole thread shutdown below.
			e.Cancel = true;
		}
		else
		{
			try
			{
				// Signal cancellation to all threads
				_cancellationTokenSource.Cancel();

				// On définit un temps limite pour arrêter les threads
				TimeSpan timeoutShutdown = TimeSpan.FromSeconds(10);
				Stopwatch stopwatchShutdown = Stopwatch.StartNew();

				// Give threads 10 seconds to complete gracefully, then interrupt
				foreach (var thread in StaticVar.threadCollections.ToList())
				{
					if (thread.thread.IsAlive)
					{
						// On donne 3 secondes à chaque thread pour s'arrêter proprement
						if (!thread.thread.Join(3000))
						{
							try
							{
								// Interrupt only acts when the thread blocks in a wait, sleep or
								// join; a thread busy computing keeps running.
								thread.thread.Interrupt();
							}
							catch (Exception ex)
							{
								Console.WriteLine($"Erreur arrêt thread: {ex.Message}");
							}
						}
					}

					// Sortir de la boucle si on a dépassé le temps limite
					if (stopwatchShutdown.Elapsed > timeoutShutdown)
					{
						break;
					}
				}

				// This loop shares the stopwatch with the loop above; even past 10 s, its first
				// thread still gets one 3 s join before the break.
				foreach (var thread in StaticVar.threadSync.ToList())
				{
					if (thread.thread.IsAlive)
					{
						// On donne 3 secondes à chaque thread pour s'arrêter proprement
						if (!thread.thread.Join(3000))
						{
							try
							{
								thread.thread.Interrupt();
							}
							catch (Exception ex)
							{
								Console.WriteLine($"Erreur arrêt thread sync: {ex.Message}");
							}
						}
					}

					// Sortir de la boucle si on a dépassé le temps limite
					if (stopwatchShutdown.Elapsed > timeoutShutdown)
					{
						break;
					}
				}

				// Clear collections after shutdown
				StaticVar.threadCollections.Clear();
				// Both lists are emptied even for threads still alive or skipped by a break.
				StaticVar.threadSync.Clear();
			}
			catch (Exception ex)
			{
				// Errors are only logged; the close is not cancelled, so the form still closes.
				Console.WriteLine($"Erreur lors de la fermeture: {ex.Message}");
			}
		}
		base.OnFormClosing(e);
	}

	#region Gestion des sections

	#region Gestion du menu Fichier

	private void toolStripMenuItemFichierQuitter_Click(object sender, EventArgs e)
	{
		// Fermer l'application
		this.Close();
	}

	public void toolStripButtonAdmin_Click(object sender, EventArgs e)
	{
		Sections.Administration.Tab administrationTab = new();

		TabPage administrationPage = administrationTab.tabPage();
		tabControl.TabPages.Add(administrationPage);
		tabControl.SelectedTab = administrationPage;
	}

	private void toolStripButtonCompta_Click(object sender, EventArgs e)
	{
		Sections.Compta.Tab comptaTab = new();

		TabPage comptaPage = comptaTab.tabPage();
		tabControl.TabPages.Add(comptaPage);
		tabControl.SelectedTab = comptaPage;
	}

	#endregion

	#endregion

	#region Gestion du menu ToolStrip

	/// <summary>
	/// Méthode pour ajouter dynamiquement les boutons de la toolbar
	/// </summary>
	private void InitializeToolbarFromConfiguration()
	{
		// Effacer les éléments existants
		toolStripMain.Items.Clear();

		// Récupérer tous les éléments de menu
		var menuItems = MenuConfiguration.GetMenuItems();

		// Flag pour contrôler quand insérer un séparateur
		bool isFirst = true;

		// Pour chaque élément de menu qui doit être dans la toolbar
		foreach (var item in menuItems)
		{
			if (item.ShowInToolbar)
			{
				// Ajouter un séparateur si besoin
				if (!isFirst)
				{
					// A separator goes before every toolbar button except the first, so 3 buttons
					// give 2 separators.
					toolStripMain.Items.Add(new ToolStripSeparator());
				}
				isFirst = false;

				// Créer le bouton de toolbar
				var button = new ToolStripButton
				{
					Name = "toolStripButton" + item.Name,
					Text = item.Text,
					Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0),
					ImageTransparentColor = System.Drawing.Color.Magenta,
					Size = new System.Drawing.Size(154, 44),
					ToolTipText = item.Tooltip
				};

				// Ajouter l'icône si disponible
				if (item.Icon != null)
				{
					button.Image = item.Icon;
				}

				// Ajouter le gestionnaire d'événement
				button.Click += item.ClickAction;

				// Ajouter à la toolbar
				toolStripMain.Items.Add(button);
			}
		}
	}

	/// <summary>
	/// Méthode pour initialiser les raccourcis clavier
	/// </summary>
	private void InitializeShortcuts()
	{
		// Récupérer tous les éléments de menu
		var menuItems = MenuConfiguration.GetMenuItems();

		// Ajouter les gestionnaires d'événements pour les raccourcis clavier
		foreach (var item in menuItems)
		{
			if (item.ShortcutKeys != Keys.None)
			{
				// Ajouter l'élément de menu au menu principal pour les raccourcis clavier
				var menuShortcut = new ToolStripMenuItem
				{
					ShortcutKeys = item.ShortcutKeys,
					Visible = false
				};

				// Toolbar buttons and shortcut entries attach the same ClickAction, so both run
				// the same handler.
				menuShortcut.Click += item.ClickAction;
				// If the menu strip has no first ToolStripMenuItem, the shortcut is dropped
				// without notice.
				if (menuStripMain.Items.Count > 0 &&
					menuStripMain.Items[0] is ToolStripMenuItem toolStripMenu)
				{
					toolStripMenu?.DropDownItems.Add(menuShortcut);
				}
			}
		}
	}
	#endregion

	#region Gestion du Dispose

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The source is disposed here, after OnFormClosing has already cancelled it.
			_cancellationTokenSource?.Dispose();
			if (components != null)
				components.Dispose();
		}
		base.Dispose(disposing);
	}

	#endregion
}
