/*
 * Checks the main window in three ways. Every home-tab button matches a menu entry marked
 * ShowInHomeTab, and each one except Logs opens a tab holding one TreeView. The database check
 * accepts the configured connection string and refuses an unreachable one. Fichier > Quitter
 * closes the window only after Yes. The assembly attribute turns off parallel test runs for the
 * whole test assembly.
 */
using LanneVia.Sync.WinForms.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanneVia.Sync.WinForms.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainFormShowsOneHomeButtonPerEntryAndEachOpensItsTab()
        {
            using var form = Ui.OpenMainForm();
            TabPage home = MainForm.tabControl.TabPages[0];
            var buttons = home.Controls[0].Controls.OfType<Button>().ToList();

            Assert.Equal("Accueil", home.Text);
            Assert.Equal(MenuConfiguration.GetMenuItems().Where(m => m.ShowInHomeTab).Select(m => m.Text), buttons.Select(b => b.Text));
            Assert.Contains("Administration", buttons.Select(b => b.Text));
            // Logs is left out of the loop. Every other button must select the tab that becomes
            // StaticVar.tabpageActive.
            foreach (Button button in buttons.Where(b => b.Text != "Logs"))
            {
                button.PerformClick();
                Assert.Same(MainForm.tabControl.SelectedTab, StaticVar.tabpageActive);
                Assert.Single(StaticVar.tabpageActive.Controls.OfType<TreeView>());
            }
        }

        [Fact]
        public void UnreachableDatabaseFailsTheStartCheck()
        {
            // The same settings, with the server moved to port 1 on 127.0.0.1. The 5-second
            // timeout keeps the failing check short.
            var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(Ui.ConnectionString) { DataSource = "127.0.0.1,1" };

            Assert.True(new ClassDatabaseTester().CanConnectToSql(Ui.ConnectionString, 5));
            Assert.False(new ClassDatabaseTester().CanConnectToSql(builder.ConnectionString, 5));
        }

        [Fact]
        public void FichierQuitterAsksAndClosesOnlyOnYes()
        {
            // No using here: answering Yes disposes the form, and the last assertion checks
            // exactly that.
            var form = Ui.OpenMainForm();
            ToolStripMenuItem fichier = Ui.All(form).OfType<MenuStrip>().First().Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Fichier");
            ToolStripItem quitter = fichier.DropDownItems.OfType<ToolStripItem>().First(i => i.Text == "Quitter");
            var asked = new List<string>();

            // Answering No must leave the form visible, with exactly one question asked.
            Ui.Answering(quitter.PerformClick, f => { asked.Add(Ui.Message(f)); Ui.Click(f, "No"); });
            Assert.Equal(new[] { "Êtes vous sur de vouloir quitter ?" }, asked);
            Assert.True(form.Visible);

            Ui.Answering(quitter.PerformClick, f => { asked.Add(Ui.Message(f)); Ui.Click(f, "Yes"); });
            Assert.Equal(2, asked.Count);
            Assert.True(form.IsDisposed);
        }
    }
}
