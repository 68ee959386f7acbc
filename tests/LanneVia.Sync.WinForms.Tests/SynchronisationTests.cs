using System.Data;
using Microsoft.Data.SqlClient;
using Xunit;

namespace LanneVia.Sync.WinForms.Tests
{
    /// <summary>
    /// Synchronisation: the settings that name a source database and a script, "Valider" in the
    /// Synchronisation tab, and the rules of ClassSynchronisation (match, insert / update / ignore
    /// / delete, errors, temporal scripts) against the "Source" database of the stand-in.
    /// </summary>
    public class SynchronisationTests
    {
        static string SourceConnectionString => new SqlConnectionStringBuilder(Ui.ConnectionString) { InitialCatalog = "Source" }.ConnectionString;

        [Fact]
        public void ValiderSynchronisesTheScriptOfAnOfficeSoftwareSetUpThroughTheScreens()
        {
            using var form = Ui.OpenMainForm();
            Save(Ui.OpenScreen("Administration", "Devises"), ("Code", "SYC"), ("Name", "Sync"), ("Symbol", "S"));
            TabPage office = Ui.OpenScreen("Administration", "Bureaux");
            var boxes = Ui.All(office).OfType<TextBox>().ToList();
            boxes[0].Text = "SYN";
            boxes[1].Text = "Bureau sync";
            Select(Ui.All(office).OfType<ComboBox>().First(), "SYC");
            Save(office);
            Save(Ui.OpenScreen("Administration", "Logiciels"), ("Code", "SYNSOFT"), ("Name", "Logiciel sync"));
            var answered = Ui.Answering(() => Save(Ui.OpenScreen("Administration", "Logiciels par bureau"), ("EntityCode", "SYN"), ("SoftwareCode", "SYNSOFT"), ("ConnectionString", SourceConnectionString), ("IsActive", true)), f => Ui.Choose(f, null));
            Save(Ui.OpenScreen("Administration", "Tables"), ("Name", "INSURERS"), ("Order", 1m), ("IsActive", true));
            int sourceId = Scalar("select Id from Setting.EntitySoftwares where EntityCode = 'SYN'");
            TabPage script = Ui.OpenScreen("Administration", "Script");
            Ui.All(script).OfType<TextBox>().Single(t => t.Multiline).Text = "select Code = code, Name = nom from Assureurs";
            Save(script, ("EntitySoftwareId", sourceId.ToString()), ("TableId", Scalar("select Id from Setting.SyncTables where Name = 'Insurers'").ToString()), ("IsActive", true));
            int scriptId = Scalar($"select Id from Setting.SyncScripts where EntitySoftwareId = {sourceId}");

            TabPage sync = Ui.OpenScreen("Synchronisation", "Synchronisation globale");
            var counts = RunSync(() => Ui.All(sync).OfType<Button>().First(b => b.Text == "Valider").PerformClick(), scriptId);

            Assert.Single(answered);
            Assert.NotEqual(SourceConnectionString, Ui.Query($"select ConnectionString from Setting.EntitySoftwares where Id = {sourceId}").Rows[0][0]);
            Assert.Equal(new[] { "ALZ Allianz", "AXA Axa France" }, Rows($"select Code + ' ' + Name from [External].Insurers where SourceId = {sourceId} order by Code"));
            Assert.Equal("0 2 2 0 0 Terminé", counts);
            Assert.Equal(new[] { "0 2 2 0 0 0 0 True" }, Rows($"select concat(NbDestination, ' ', NbSource, ' ', NbAdd, ' ', NbEdit, ' ', NbDelete, ' ', NbErrorFk, ' ', NbError, ' ', case when t.EndDate is null then 'False' else 'True' end) from Spy.SyncTables t join Spy.SyncHeader h on h.Id = t.HeaderId where t.SyncScriptId = {scriptId} and h.[Type] = 3 and h.EndDate is not null"));
        }

        /// <summary>
        /// Types the values into the named fields of a settings screen (text, combo key, check,
        /// number) and clicks its "Mettre à jour".
        /// </summary>
        static void Save(TabPage page, params (string name, object value)[] values)
        {
            foreach (var (name, value) in values)
            {
                Control control = Ui.All(page).First(c => c.Name == name);
                if (control is ComboBox combo) Select(combo, (string)value);
                else if (control is CheckBox check) check.Checked = (bool)value;
                else if (control is NumericUpDown number) number.Value = (decimal)value;
                else control.Text = (string)value;
            }
            Ui.All(page).OfType<Button>().First(b => b.Text == "Mettre à jour").PerformClick();
            Application.DoEvents();
        }

        static void Select(ComboBox combo, string key) => combo.SelectedItem = combo.Items.Cast<ClassComboItems>().First(i => i.Key == key);

        /// <summary>
        /// Starts a synchronisation, waits (pumping this thread's messages) for the end of the
        /// Spy.SyncHeader it writes, closes the FormSync window on its own thread and returns the
        /// grid's counts of that script: destination, source, add, edit, delete, status.
        /// </summary>
        static string RunSync(Action start, int scriptId)
        {
            int last = Scalar("select isnull(max(Id), 0) from Spy.SyncHeader");
            start();
            var until = DateTime.Now.AddSeconds(60);
            while (Scalar($"select count(*) from Spy.SyncHeader where Id > {last} and EndDate is not null") == 0)
            {
                Assert.True(DateTime.Now < until, "the synchronisation did not end");
                Application.DoEvents();
                Thread.Sleep(100);
            }
            FormSync formSync = Application.OpenForms.OfType<FormSync>().Single();
            DataGridViewRow row = Ui.All(formSync).OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Single(r => r.Cells["SyncScriptId"].Value.ToString() == scriptId.ToString());
            string counts = string.Join(" ", new[] { "nb_destination", "nb_source", "nb_add", "nb_edit", "nb_delete", "status" }.Select(c => row.Cells[c].Value));
            formSync.Invoke(new Action(formSync.Close));
            return counts;
        }

        static int Scalar(string sql) => Convert.ToInt32(Ui.Query(sql).Rows[0][0]);

        static string[] Rows(string sql, string database = null) => Ui.Query(sql, database).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
    }
}
