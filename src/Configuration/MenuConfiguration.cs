/*
 * Builds, once, a shared list of six menu entries, each pairing a label, icon, colour, tooltip and
 * two placement flags with a click handler. GetMenuItems fills the static list on its first call
 * and returns that same list object on every later call. Each handler creates a new section
 * object, asks it for a TabPage, adds that page to MainForm.tabControl and selects it. The logs
 * handler then also calls ClearParent on StaticVar.tabpageActive and builds the job log form with
 * that value as its parent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Configuration
{
    public static class MenuConfiguration
    {
        /// <summary>
        /// Null until the first GetMenuItems call; after that it holds the one list that every
        /// caller receives.
        /// </summary>
        private static List<MenuItem> _menuItems;

        /// <summary>
        /// Plain data for one entry; ShowInToolbar and ShowInHomeTab are independent flags, and of
        /// the six entries here all set ShowInHomeTab while three set ShowInToolbar.
        /// </summary>
        public class MenuItem
        {
            public string Name { get; set; }
            public string Text { get; set; }
            public Image Icon { get; set; }
            public Color BackColor { get; set; }
            public EventHandler ClickAction { get; set; }
            public bool ShowInToolbar { get; set; }
            public bool ShowInHomeTab { get; set; }
            public string Tooltip { get; set; }
            /// <summary>
            /// No entry below sets this, so each keeps the default Keys.None.
            /// </summary>
            public Keys ShortcutKeys { get; set; }
        }

        /// <summary>
        /// Entries come back in the order of the initializer below, and the same list instance is
        /// returned on every call.
        /// </summary>
        public static List<MenuItem> GetMenuItems()
        {
            if (_menuItems == null)
            {
                InitializeMenuItems();
            }

            return _menuItems;
        }

        private static void InitializeMenuItems()
        {
            // Synchronisation is the only entry whose Icon is null, and Compagnies, Apporteurs and
            // Administration share the parametre image.
            _menuItems = new List<MenuItem>
            {
                new MenuItem
                {
                    // Name is the plain key and Text the label shown; they differ only for
                    // Comptabilite, whose Text carries the accent.
                    Name = "Compagnies",
                    Text = "Compagnies",
                    Icon = Properties.Resources.parametre,
                    BackColor = Color.DarkSlateBlue,
                    ClickAction = (sender, e) => OpenCompagnies(),
                    ShowInToolbar = false,
                    ShowInHomeTab = true,
                    Tooltip = "Annuaire des compagnies d'assurance"
                },
                new MenuItem
                {
                    Name = "Apporteurs",
                    Text = "Apporteurs",
                    Icon = Properties.Resources.parametre,
                    BackColor = Color.DarkSlateBlue,
                    ClickAction = (sender, e) => OpenApporteurs(),
                    ShowInToolbar = false,
                    ShowInHomeTab = true,
                    Tooltip = "Annuaire des apporteurs d'affaire"
                },
                new MenuItem
                {
                    Name = "Comptabilite",
                    Text = "Comptabilité",
                    Icon = Properties.Resources.comptabilite,
                    BackColor = Color.DarkGoldenrod,
                    ClickAction = (sender, e) => OpenComptabilite(),
                    ShowInToolbar = true,
                    ShowInHomeTab = true,
                    Tooltip = "Accéder au module de comptabilité"
                },
                new MenuItem
                {
                    Name = "Synchronisation",
                    Text = "Synchronisation",
                    Icon = null,
                    BackColor = Color.DarkSeaGreen,
                    ClickAction = (sender, e) => OpenSynchronisation(),
                    ShowInToolbar = false,
                    ShowInHomeTab = true,
                    Tooltip = "Gérer les services de synchronisation"
                },
                new MenuItem
                {
                    Name = "Logs",
                    Text = "Logs",
                    Icon = Properties.Resources.logs,
                    BackColor = Color.DarkSalmon,
                    ClickAction = (sender, e) => OpenLogs(),
                    ShowInToolbar = true,
                    ShowInHomeTab = true,
                    Tooltip = "Consulter les journaux d'activité"
                },
                new MenuItem
                {
                    Name = "Administration",
                    Text = "Administration",
                    Icon = Properties.Resources.parametre,
                    BackColor = Color.SlateGray,
                    ClickAction = (sender, e) => OpenAdministration(),
                    ShowInToolbar = true,
                    ShowInHomeTab = true,
                    Tooltip = "Paramétrage, mapping, employés et sauvegarde des scripts"
                }
            };
        }

        // Méthodes pour ouvrir les différents modules
        private static void OpenApporteurs()
        {
            // A new section object and page are made on each call, so clicking the entry twice
            // adds two separate pages.
            var sectionTab = new Sections.Apporteurs.Tab();
            TabPage tab = sectionTab.tabPage();

            // The page is added to the collection first and then made the selected tab.
            MainForm.tabControl.TabPages.Add(tab);
            MainForm.tabControl.SelectedTab = tab;
        }

        private static void OpenCompagnies()
        {
            // Same pattern as OpenApporteurs, for the Compagnies section.
            var sectionTab = new Sections.Compagnies.Tab();
            TabPage tab = sectionTab.tabPage();

            MainForm.tabControl.TabPages.Add(tab);
            MainForm.tabControl.SelectedTab = tab;
        }

        private static void OpenAdministration()
        {
            // Same pattern, for the Administration section, whose page carries its own tree and
            // close button.
            var sectionTab = new Sections.Administration.Tab();
            TabPage tab = sectionTab.tabPage();

            MainForm.tabControl.TabPages.Add(tab);
            MainForm.tabControl.SelectedTab = tab;
        }

        private static void OpenComptabilite()
        {
            // The Comptabilite entry opens the section named Compta.
            var sectionTab = new Sections.Compta.Tab();
            TabPage tab = sectionTab.tabPage();

            MainForm.tabControl.TabPages.Add(tab);
            MainForm.tabControl.SelectedTab = tab;
        }

        private static void OpenSynchronisation()
        {
            // Same pattern, for the Synchronisation section.
            var sectionTab = new Sections.Synchronisation.Tab();
            TabPage tab = sectionTab.tabPage();

            MainForm.tabControl.TabPages.Add(tab);
            MainForm.tabControl.SelectedTab = tab;
        }

        private static void OpenLogs()
        {
            // Unlike the other handlers, this page is filled with its form only after it has been
            // added and selected.
            var jobLog = new Sections.Spy.JobLog();
            TabPage tab = jobLog.tabPage();

            MainForm.tabControl.TabPages.Add(tab);
            MainForm.tabControl.SelectedTab = tab;

            // ClearParent and the parent assignment both read StaticVar.tabpageActive after the
            // selection above, so whatever that value holds at this point is what jobLog receives
            // as its parent before BuildForm runs.
            Sections.ClassFormStandard CFS = new Sections.ClassFormStandard();
            CFS.ClearParent(StaticVar.tabpageActive);
            jobLog.parent = StaticVar.tabpageActive;
            jobLog.BuildForm();

        }
    }
}
