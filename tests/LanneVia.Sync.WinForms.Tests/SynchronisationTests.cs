/*
 * Exercises the synchronisation against a second catalog named Source on the same server.
 * RegisterScript, or the settings screens, set up an office, a software, an office-software
 * holding the encrypted Source connection string, a sync table and a script. Start or the Valider
 * button launches the run. RunSync waits for a new finished Spy.SyncHeader row, then reads that
 * script's counts from the FormSync grid. Results are checked in the [External] tables, in
 * Spy.SyncTables and Spy.SyncErrors, and in the messages shown. Valider runs every active script
 * in the shared database, so RunSync also answers windows raised by other tests' sources.
 */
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
        /// <summary>
        /// Same server and credentials as the test connection, with the catalog switched to Source.
        /// </summary>
        static string SourceConnectionString => new SqlConnectionStringBuilder(Ui.ConnectionString) { InitialCatalog = "Source" }.ConnectionString;

        [Fact]
        public void ValiderSynchronisesTheScriptOfAnOfficeSoftwareSetUpThroughTheScreens()
        {
            using var form = Ui.OpenMainForm();
            // The currency is saved first because the office combo below selects it by key SYC.
            Save(Ui.OpenScreen("Administration", "Devises"), ("Code", "SYC"), ("Name", "Sync"), ("Symbol", "S"));
            TabPage office = Ui.OpenScreen("Administration", "Bureaux");
            var boxes = Ui.All(office).OfType<TextBox>().ToList();
            boxes[0].Text = "SYN";
            boxes[1].Text = "Bureau sync";
            Select(Ui.All(office).OfType<ComboBox>().First(), "SYC");
            Save(office);
            Save(Ui.OpenScreen("Administration", "Logiciels"), ("Code", "SYNSOFT"), ("Name", "Logiciel sync"));
            // Saving the office-software raises one window. It is answered here, and Assert.Single
            // checks the count later.
            var answered = Ui.Answering(() => Save(Ui.OpenScreen("Administration", "Logiciels par bureau"), ("EntityCode", "SYN"), ("SoftwareCode", "SYNSOFT"), ("ConnectionString", SourceConnectionString), ("IsActive", true)), f => Ui.Choose(f, null));
            Save(Ui.OpenScreen("Administration", "Tables"), ("Name", "INSURERS"), ("Order", 1m), ("IsActive", true));
            int sourceId = Scalar("select Id from Setting.EntitySoftwares where EntityCode = 'SYN'");
            TabPage script = Ui.OpenScreen("Administration", "Script");
            Ui.All(script).OfType<TextBox>().Single(t => t.Multiline).Text = "select Code = code, Name = nom from Assureurs";
            Save(script, ("EntitySoftwareId", sourceId.ToString()), ("TableId", Scalar("select Id from Setting.SyncTables where Name = 'Insurers'").ToString()), ("IsActive", true));
            int scriptId = Scalar($"select Id from Setting.SyncScripts where EntitySoftwareId = {sourceId}");

            TabPage sync = Ui.OpenScreen("Synchronisation", "Synchronisation globale");
            Button valider = Ui.All(sync).OfType<Button>().First(b => b.Text == "Valider");
            // Valider waits, disabled, for the end of the synchronisation it started.
            var counts = RunSync(() => { valider.PerformClick(); Assert.False(valider.Enabled); }, scriptId);
            // Then waits up to 10 s for the button to be enabled again.
            for (var wait = System.Diagnostics.Stopwatch.StartNew(); !valider.Enabled && wait.Elapsed.TotalSeconds < 10;) Application.DoEvents();
            Assert.True(valider.Enabled);

            Assert.Single(answered);
            // The stored connection string differs from the typed one, so the screen saves it
            // transformed.
            Assert.NotEqual(SourceConnectionString, Ui.Query($"select ConnectionString from Setting.EntitySoftwares where Id = {sourceId}").Rows[0][0]);
            Assert.Equal(new[] { "ALZ Allianz", "AXA Axa France" }, Rows($"select Code + ' ' + Name from [External].Insurers where SourceId = {sourceId} order by Code"));
            // Grid counts: 0 rows in destination, 2 in source, 2 added, 0 edited, 0 deleted,
            // status Terminé.
            Assert.Equal("0 2 2 0 0 Terminé", counts);
            Assert.Equal(new[] { "0 2 2 0 0 0 0 True" }, Rows($"select concat(NbDestination, ' ', NbSource, ' ', NbAdd, ' ', NbEdit, ' ', NbDelete, ' ', NbErrorFk, ' ', NbError, ' ', case when t.EndDate is null then 'False' else 'True' end) from Spy.SyncTables t join Spy.SyncHeader h on h.Id = t.HeaderId where t.SyncScriptId = {scriptId} and h.[Type] = 3 and h.EndDate is not null"));
        }

        [Fact]
        public void ASecondRunMatchesOnTheUniqueKeyAndUpdatesDeletesAddsOrIgnoresEachRow()
        {
            // After the first run, Source's Apporteurs gives three rows, A1 to A3, all added.
            var (sourceId, scriptId) = RegisterScript("SYR1", "Introducers", "select Code = code, Name = nom from Apporteurs");
            Ui.Query($"insert into [External].Introducers (SourceId, Code, Name) values ({sourceId + 1000}, 'A1', 'Autre source')");
            RunSync(() => Start(scriptId), scriptId);
            // Ids after the first run. They prove the second run updates rows in place rather than
            // deleting and re-inserting them.
            var ids = Ui.Query($"select Code, Id from [External].Introducers where SourceId = {sourceId}").Rows.Cast<DataRow>().ToDictionary(r => (string)r[0], r => (int)r[1]);
            // Changes in Source between the runs: A2 renamed, A3 deleted, A4 added, A1 left as it
            // is.
            Ui.Query("update Apporteurs set nom = 'Cabinet 2' where code = 'A2'; delete from Apporteurs where code = 'A3'; insert into Apporteurs (code, nom) values ('A4', 'Cabinet Quatre')", "Source");

            string counts = RunSync(() => Start(scriptId), scriptId);

            // 3 rows in destination and 3 in source, then one add (A4), one edit (A2) and one
            // delete (A3). A1 is unchanged and counted nowhere.
            Assert.Equal("3 3 1 1 1 Terminé", counts);
            // A1 and A2 keep their ids. A4's id is new, so it is left out of its string.
            Assert.Equal(new[] { $"A1 Cabinet Un {ids["A1"]}", $"A2 Cabinet 2 {ids["A2"]}", "A4 Cabinet Quatre" }, Rows($"select concat(Code, ' ', Name, case when Code = 'A4' then '' else concat(' ', Id) end) from [External].Introducers where SourceId = {sourceId} order by Code"));
            Assert.Equal(new[] { "Autre source" }, Rows($"select Name from [External].Introducers where SourceId = {sourceId + 1000}"));
            // One Spy.SyncTables row per run, in run order: the first run, then the second.
            Assert.Equal(new[] { "0 3 3 0 0 0 0 True", "3 3 1 1 1 0 0 True" }, Rows($"select concat(NbDestination, ' ', NbSource, ' ', NbAdd, ' ', NbEdit, ' ', NbDelete, ' ', NbErrorFk, ' ', NbError, ' ', case when EndDate is null then 'False' else 'True' end) from Spy.SyncTables where SyncScriptId = {scriptId} order by Id"));
        }

        [Fact]
        public void ASourceRowThatFailsIsLoggedInSyncErrorsAndTheOthersGoIn()
        {
            // The union adds a row with a NULL code after the two insurers. Only that row should
            // fail.
            var (sourceId, scriptId) = RegisterScript("SYR2", "Products", "select Code = code, Name = nom from Assureurs union all select null, 'Sans code'");

            RunSync(() => Start(scriptId), scriptId);

            Assert.Equal(new[] { "ALZ", "AXA" }, Rows($"select Code from [External].Products where SourceId = {sourceId} order by Code"));
            var log = Ui.Query($"select t.NbError, e.ErrorMessage from Spy.SyncTables t join Spy.SyncErrors e on e.SyncTableId = t.Id where t.SyncScriptId = {scriptId}");
            // NbError counts that one row, and Single below proves that exactly one error row was
            // logged.
            Assert.Equal(1, log.Rows[0]["NbError"]);
            Assert.Contains("NULL", log.Rows.Cast<DataRow>().Single()["ErrorMessage"].ToString());
        }

        [Fact]
        public void AnUnreachableSourceIsNamedWithoutItsCredentials()
        {
            // Port 1 makes the source unreachable. The password is a marker that must not appear
            // in any message, and ConnectTimeout of 5 keeps the run short.
            string unreachable = new SqlConnectionStringBuilder(SourceConnectionString) { DataSource = "127.0.0.1,1", Password = "Secret-SYR4", ConnectTimeout = 5 }.ConnectionString;
            var (sourceId, scriptId) = RegisterScript("SYR4", "Coverages", "select Code = code, Name = nom from Assureurs", source: unreachable);
            var shown = new List<string>();

            RunSync(() => Start(scriptId), scriptId, shown);

            // The expected message names only the server and the catalog.
            Assert.Contains("Erreur de connexion: 127.0.0.1,1 / Source", shown);
            Assert.DoesNotContain(shown, s => s.Contains("Secret-SYR4"));
        }

        [Fact]
        public void ATemporalScriptRunsOncePerCalendarYearFrom2016ToToday()
        {
            // The script reads @datefrom and @dateto. ExternalId is the year, Date is the end of
            // the period, and Label is the start of the period in dd/mm/yyyy (style 103).
            string script = "select Journal = 'AN', ExternalId = year(@datefrom), [Date] = @dateto, Label = 'du ' + convert(varchar(10), @datefrom, 103)";
            var (sourceId, scriptId) = RegisterScript("SYR3", "Entries", script, true);

            RunSync(() => Start(scriptId), scriptId);

            // Runs from 2016 to the current year inclusive, which is Today.Year − 2015 years. For
            // example, a current year of 2020 gives five years, 2016 to 2020.
            var years = Enumerable.Range(2016, DateTime.Today.Year - 2015);
            // Each year runs from 1 January to 31 December, except the current year, which ends
            // today.
            var expected = years.Select(y => $"{y} du 01/01/{y} {(y == DateTime.Today.Year ? DateTime.Today : new DateTime(y, 12, 31)):yyyy-MM-dd}").ToArray();
            string entries = $"select concat(ExternalId, ' ', Label, ' ', convert(varchar(10), [Date], 120)) from [External].Entries where SourceId = {sourceId} order by ExternalId";
            Assert.Equal(expected, Rows(entries));
            // The load of 2017 fails: no row is deleted, 2017's included.
            string failing = script + " where convert(int, case when year(@datefrom) = 2017 then 'x' else '1' end) = 1";
            // Quotes are doubled so the script fits inside the SQL string literal.
            Ui.Query($"update Setting.SyncScripts set Script = '{failing.Replace("'", "''")}' where Id = {scriptId}");
            RunSync(() => Start(scriptId), scriptId);
            // After the failed run, every row of the first run is still there, 2017 included.
            Assert.Equal(expected, Rows(entries));
        }

        /// <summary>
        /// An office, a software, the office-software on the Source database and an active script
        /// into that External table, through the Setting procedures the screens call; returns the
        /// office-software (SourceId) and script ids.
        /// </summary>
        static (int, int) RegisterScript(string code, string table, string script, bool temporel = false, string source = null)
        {
            // Creates the SYC currency first, so the office can be given it.
            Ui.Query($"exec Setting.sp_Currencies_upd @Code = 'SYC', @Name = 'Sync', @Symbol = 'S'; exec Setting.sp_Entities_upd @code = '{code}', @name = '{code}', @currencyCode = 'SYC'; exec Setting.sp_Softwares_upd @Code = '{code}', @Name = '{code}'");
            // The connection string is stored after passing through ClassEdGeEncrypt.Encrypt.
            // source, when given, replaces the Source catalog string.
            Ui.Query($"exec Setting.sp_EntitySoftwares_upd @EntityCode = '{code}', @SoftwareCode = '{code}', @ConnectionString = '{new ClassEdGeEncrypt().Encrypt(source ?? SourceConnectionString)}', @IsActive = 1");
            Ui.Query($"exec Setting.sp_SyncTables_upd @Name = '{table}', @IsActive = 1");
            int sourceId = Scalar($"select Id from Setting.EntitySoftwares where EntityCode = '{code}'");
            Ui.Query($"exec Setting.sp_SyncScripts_upd @EntitySoftwareId = {sourceId}, @TableId = {Scalar($"select Id from Setting.SyncTables where Name = '{table}'")}, @Script = '{script.Replace("'", "''")}', @IsActive = 1, @IsTemporel = {(temporel ? 1 : 0)}");
            // Each call uses its own code, so the select finds only the script just saved for this
            // office-software.
            return (sourceId, Scalar($"select Id from Setting.SyncScripts where EntitySoftwareId = {sourceId}"));
        }

        /// <summary>
        /// The thread Valider starts, for that one script (FormSync type 1).
        /// </summary>
        static void Start(int scriptId) => new ClassSyncTheads { type = 1, id = scriptId.ToString() }.run_office();

        /// <summary>
        /// Types the values into the named fields of a settings screen (text, combo key, check,
        /// number) and clicks its "Mettre à jour".
        /// </summary>
        static void Save(TabPage page, params (string name, object value)[] values)
        {
            foreach (var (name, value) in values)
            {
                // The first control with that Name anywhere under the page.
                Control control = Ui.All(page).First(c => c.Name == name);
                // Each value's runtime type must fit its control: string for combos and text, bool
                // for checks, decimal for numbers. A mismatch throws InvalidCastException.
                if (control is ComboBox combo) Select(combo, (string)value);
                else if (control is CheckBox check) check.Checked = (bool)value;
                else if (control is NumericUpDown number) number.Value = (decimal)value;
                else control.Text = (string)value;
            }
            Ui.All(page).OfType<Button>().First(b => b.Text == "Mettre à jour").PerformClick();
            // Pumps pending messages once after the click, before the next step.
            Application.DoEvents();
        }

        /// <summary>
        /// First throws when no item has that key.
        /// </summary>
        static void Select(ComboBox combo, string key) => combo.SelectedItem = combo.Items.Cast<ClassComboItems>().First(i => i.Key == key);

        /// <summary>
        /// Starts a synchronisation, waits (pumping this thread's messages, answering the message
        /// boxes of the sync thread, whose texts go to shown) for the end of the Spy.SyncHeader it writes, closes the FormSync window on its own thread and returns the
        /// grid's counts of that script: destination, source, add, edit, delete, status.
        /// </summary>
        static string RunSync(Action start, int scriptId, List<string> shown = null)
        {
            // The highest header id before the start, or 0 when the table is empty. Only headers
            // above it count as this run's.
            int last = Scalar("select isnull(max(Id), 0) from Spy.SyncHeader");
            // One 60-second deadline for the whole wait.
            var until = DateTime.Now.AddSeconds(60);
            // Valider runs every active script of the shared database: a message about another
            // test's source is answered.
            Ui.Answering(() =>
            {
                start();
                // Loops until some header newer than last has an EndDate, checking the deadline on
                // every pass.
                while (Scalar($"select count(*) from Spy.SyncHeader where Id > {last} and EndDate is not null") == 0)
                {
                    Assert.True(DateTime.Now < until, "the synchronisation did not end");
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            }, f =>
            {
                // Records the window title and its message. When Ui.Message gives null, the joined
                // texts of the window's text boxes are used instead.
                shown?.Add(f.Text + ": " + (Ui.Message(f) ?? string.Join(" ", Ui.All(f).OfType<TextBox>().Select(t => t.Text))));
                Ui.Choose(f, null);
            });
            // Single requires exactly one FormSync to be open.
            FormSync formSync = Application.OpenForms.OfType<FormSync>().Single();
            DataGridViewRow row = Ui.All(formSync).OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Single(r => r.Cells["SyncScriptId"].Value.ToString() == scriptId.ToString());
            // Six cells joined by spaces, for example 0 2 2 0 0 Terminé.
            string counts = string.Join(" ", new[] { "nb_destination", "nb_source", "nb_add", "nb_edit", "nb_delete", "status" }.Select(c => row.Cells[c].Value));
            formSync.Invoke(new Action(formSync.Close));
            return counts;
        }

        static int Scalar(string sql) => Convert.ToInt32(Ui.Query(sql).Rows[0][0]);

        /// <summary>
        /// Returns the first column of every row as text, in query order.
        /// </summary>
        static string[] Rows(string sql, string database = null) => Ui.Query(sql, database).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
    }
}
