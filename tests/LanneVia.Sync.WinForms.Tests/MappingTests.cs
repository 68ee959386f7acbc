/*
 * Tests the mapping screens by seeding Core, Setting and [External] rows directly, then driving
 * the grid combos and the Ajouter button columns and reading the map tables back. Mappings are
 * saved off the UI thread, so reads go through WaitFor, or loops that poll every 100 ms for about
 * five seconds. Pop-up forms are handled by handlers passed to Ui.Answering. AnswerAppNew and the
 * inline handlers fill FormAppNew or FormList through Fill or typed keys, and pass every other
 * window to Ui.Choose. Grid and Row locate the grid, and a row by the text of one of its cells.
 */
using System.Data;
using System.Reflection;
using LanneVia.Sync.WinForms.Sections.Apporteurs;
using Xunit;

namespace LanneVia.Sync.WinForms.Tests
{
    /// <summary>
    /// The mapping screens: insurers, products, covers, introducers and the external introducers
    /// still to map. External rows are inserted as the synchronisation would (SourceId 90).
    /// </summary>
    public class MappingTests
    {
        [Theory]
        [InlineData("Administration", "Compagnies", "Insurer", "compagnie_code_combo", "AddItemCompagnie")]
        [InlineData("Apporteurs", "Mapping", "Introducer", "Apporteur_code_combo", "AddItemApporteur")]
        public void ComboSavesTheMappingAndAjouterCreatesAndMapsAPartner(string module, string node, string kind, string combo, string button)
        {
            // The first three letters of the kind, upper-cased, keep the rows of each case apart.
            // Insurer gives INS, so the rows are MINS1, XINS1 and XINS2; Introducer gives INT.
            string code = kind.Substring(0, 3).ToUpper();
            // Returns code|name|country of the mapped partner, with '' when the country is NULL.
            // The caller appends the quoted ExternalId.
            string mapped = $"select i.Code + '|' + i.Name + '|' + isnull(i.CountryCode, '') from Core.{kind}ExternalMaps m join Core.{kind}s i on i.Id = m.{kind}Id where m.ExternalSourceId = 90 and m.ExternalId = ";
            Ui.Query($"insert into Core.{kind}s (Code, Name) values ('M{code}1', 'Interne');" +
                     $"insert into [External].{kind}s (SourceId, Code, Name) values (90, 'X{code}1', 'Ext 1'), (90, 'X{code}2', 'Ext 2')");
            using var form = Ui.OpenMainForm();
            DataGridView grid = Grid(Ui.OpenScreen(module, node));

            // Maps X…1 to the existing partner M…1. That partner was inserted without a country,
            // so the expected string ends with an empty field.
            Ui.Pick(grid, Row(grid, "CodeExterne", $"X{code}1"), combo, "Interne");
            Assert.Equal($"M{code}1|Interne|", WaitFor(mapped + $"'X{code}1'"));

            // Ajouter on X…2 opens FormAppNew. AnswerAppNew types N…2 and FRA and keeps the
            // offered name, so the new partner is saved as Ext 2 with country FRA.
            var seen = Ui.Answering(() => Ui.ClickCell(grid, grid.Columns[button].Index, Row(grid, "CodeExterne", $"X{code}2").Index), AnswerAppNew($"N{code}2", "FRA"));

            Assert.Contains(seen, s => s.StartsWith("Nouvelle Apporteur"));
            Assert.Equal($"N{code}2|Ext 2|FRA", WaitFor(mapped + $"'X{code}2'"));
            // Value holds the partner code. The FormattedValue check just below shows its name.
            Assert.Equal($"N{code}2", Row(grid, "CodeExterne", $"X{code}2").Cells[combo].Value);
            // The reloaded screen shows each saved choice by its name.
            Assert.Equal("Interne", Row(grid, "CodeExterne", $"X{code}1").Cells[combo].FormattedValue);
            // Entering a mapped cell and leaving it keeps its choice.
            grid.CurrentCell = Row(grid, "CodeExterne", $"X{code}1").Cells[combo];
            // Moving the current cell off the combo ends its edit. The combo's Value must still be
            // the code M…1.
            grid.CurrentCell = Row(grid, "CodeExterne", $"X{code}1").Cells["CodeExterne"];
            Assert.Equal($"M{code}1", Row(grid, "CodeExterne", $"X{code}1").Cells[combo].Value);
            // The empty item takes the mapping away.
            Ui.Pick(grid, Row(grid, "CodeExterne", $"X{code}1"), combo, "");
            // Waits up to 50 × 100 ms for the mapping row to disappear.
            for (int i = 0; i < 50 && Ui.Query(mapped + $"'X{code}1'").Rows.Count > 0; i++) Thread.Sleep(100);
            Assert.Empty(Ui.Query(mapped + $"'X{code}1'").Rows);
            // Back to the choice the screen was loaded with: saved again.
            Ui.Pick(grid, Row(grid, "CodeExterne", $"X{code}1"), combo, "Interne");
            Assert.Equal($"M{code}1|Interne|", WaitFor(mapped + $"'X{code}1'"));
            // The screen reloaded: the next "Ajouter" still opens the form once.
            Assert.Single(Ui.Answering(() => Ui.ClickCell(grid, grid.Columns[button].Index, Row(grid, "CodeExterne", $"X{code}1").Index), f => f.Close()));
        }

        [Theory]
        [InlineData("Produits", "Products", "produit_code_combo", "AddItemProduit", "select mprd_code from produit_map where mprd_source_id = {0}", "select Name from Setting.InsuranceProducts where Code = '{0}'")]
        [InlineData("garanties", "Coverages", "garantie_code_combo", "AddItemGarantie", "select mgar_code from garantie_map where mgar_source_id = {0}", "select Name from Setting.InsuranceCoverages where Code = '{0}'")]
        public void AjouterSavesANewListRowThatTheComboThenMaps(string node, string external, string combo, string button, string mapSql, string listSql)
        {
            // Products gives NPRO1, so the external code is XNPRO1 and the list codes are ANPRO1
            // and BNPRO1. Coverages gives NCOV1.
            string code = "N" + external.ToUpper().Substring(0, 3) + "1";
            string name = "Ext " + external + " 1";
            Ui.Query($"insert into [External].{external} (SourceId, Code, Name) values (90, 'X{code}', '{name}');" +
                     $"insert into Setting.Insurance{external} (Code, Name) values ('A{code}', 'Liste 1'), ('B{code}', 'Liste 2')");
            // The external row's Id is the mprd_source_id or mgar_source_id that mapSql filters
            // on.
            object id = Ui.Query($"select Id from [External].{external} where Code = 'X{code}'").Rows[0][0];
            using var form = Ui.OpenMainForm();
            DataGridView grid = Grid(Ui.OpenScreen("Administration", node));
            // Column index 0 matches the row whose first cell holds the external name.
            Ui.Pick(grid, Row(grid, 0, name), combo, "Liste 1");
            Assert.Equal("A" + code, WaitFor(string.Format(mapSql, id)));

            bool filled = false;
            var messages = new List<string>();
            var seen = Ui.Answering(() => Ui.ClickCell(grid, grid.Columns[button].Index, Row(grid, 0, name).Index), f =>
            {
                // Any window other than FormList is treated as a message. Its text is kept and it
                // is answered, which is how the single confirmation ends up in messages.
                if (!(f is FormList list)) { messages.Add(Ui.Message(f)); Ui.Choose(f, null); return; }
                // The handler can be called again while the list is still open. filled makes the
                // new row be typed only once.
                if (filled) return;
                filled = true;
                // Outside the timer's tick, so that the tick answers the confirmation meanwhile.
                list.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        // Clicking the new-row cell starts a row. Tab moves from the code to the
                        // name, and Enter commits it.
                        DataGridView rows = Grid(list);
                        Ui.ClickCell(rows, 0, rows.NewRowIndex);
                        Ui.Type(rows, code + "\tNouveau " + external + "\r");
                    }
                    finally { list.Close(); } // even when a key fails, so that the test ends
                }));
            });

            Assert.Contains(seen, s => s.StartsWith("Liste des "));
            Assert.Equal(new[] { "Voullez vous confirmer la validation ?" }, messages);
            Assert.Equal("Nouveau " + external, WaitFor(string.Format(listSql, code)));
            // The combos reloaded after the list show the mapping saved before it.
            Assert.Equal("A" + code, Row(grid, 0, name).Cells[combo].Value);
            // Picking the new item must save its code, NPRO1 or NCOV1. WaitFor is given that value
            // because the earlier mapping A… is still stored until this save lands.
            Ui.Pick(grid, Row(grid, 0, name), combo, "Nouveau " + external);
            Assert.Equal(code, WaitFor(string.Format(mapSql, id), code));
            // Back to the empty choice the screen was loaded with: the mapping goes.
            Ui.Pick(grid, Row(grid, 0, name), combo, "");
            for (int i = 0; i < 50 && Ui.Query(string.Format(mapSql, id)).Rows.Count > 0; i++) Thread.Sleep(100);
            Assert.Empty(Ui.Query(string.Format(mapSql, id)).Rows);
        }

        [Fact]
        public void RightClickOnAnIntroducerToMapCreatesAndMapsIt()
        {
            // Only the external introducer is seeded. The Core partner and its mapping are created
            // through the menu.
            Ui.Query("insert into [External].Introducers (SourceId, Code, Name) values (90, 'XAPP3', 'App ext 3')");
            using var form = Ui.OpenMainForm();
            Ui.OpenScreen("Apporteurs", "Apporteurs à mapper");
            using FormExternalAppToMap toMap = Application.OpenForms.OfType<FormExternalAppToMap>().Last();
            DataGridView grid = Grid(toMap);
            DataGridViewRow row = Row(grid, "CodeApporteur", "XAPP3");

            // Invokes the grid's protected OnCellMouseDown through reflection with the right
            // button on column 0 of the row. This lets the screen's handler prepare its menu
            // without a real mouse event.
            typeof(DataGridView).GetMethod("OnCellMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid,
                new object[] { new DataGridViewCellMouseEventArgs(0, row.Index, 0, 0, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)) });
            // Reads the non-public RightClicMenu field to reach that menu. Its first item creates
            // and maps the introducer.
            var menu = (ContextMenuStrip)typeof(FormExternalAppToMap).GetField("RightClicMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(toMap);
            var messages = new List<string>();
            Ui.Answering(() => menu.Items[0].PerformClick(), AnswerAppNew("NAPP3", "CHE", messages));
            menu.Close();

            Assert.Equal(new[] { "Mapping créé pour la Apporteur externe : XAPP3 (SourceId : 90)" }, messages);
            Assert.Equal("NAPP3|App ext 3", WaitFor("select i.Code + '|' + i.Name from Core.IntroducerExternalMaps m join Core.Introducers i on i.Id = m.IntroducerId where m.ExternalSourceId = 90 and m.ExternalId = 'XAPP3'"));
            // Once mapped, XAPP3 no longer appears in the to-map view.
            Assert.Empty(Ui.Query("select * from Core.vw_IntroducerExternalToMap where CodeApporteur = 'XAPP3'").Rows);
        }

        [Fact]
        public void NewInsurerFormRefusesAnEmptyCodeOrNoCountryAndSavesNothing()
        {
            Ui.Query("insert into [External].Insurers (SourceId, Code, Name) values (90, 'XCIE3', 'Cie ext 3')");
            using var form = Ui.OpenMainForm();
            DataGridView grid = Grid(Ui.OpenScreen("Compagnies", "Mapping"));
            // tries counts the calls made on the form. busy stops a repeated handler call from
            // queuing a second attempt while one is still pending.
            int tries = 0;
            bool busy = false;
            var messages = new List<string>();

            var seen = Ui.Answering(() => Ui.ClickCell(grid, grid.Columns["AddItemCompagnie"].Index, Row(grid, "CodeExterne", "XCIE3").Index), f =>
            {
                if (!(f is FormAppNew app)) { messages.Add(Ui.Message(f)); Ui.Choose(f, null); return; }
                if (busy) return;
                busy = true;
                // BeginInvoke runs the attempt on the form's thread after the handler returns.
                // This leaves the handler free to answer, through its other branch, the refusal
                // that Valider raises.
                app.BeginInvoke((Action)(() =>
                {
                    tries++;
                    // Three refused attempts: an empty code, the % item meaning no country, and
                    // typed text that is not in the list. The fourth call closes the form.
                    if (tries == 1) Fill(app, "", "FRA");
                    else if (tries == 2) Fill(app, "NCIE3", "%");
                    else if (tries == 3) Fill(app, "NCIE3", null);
                    else app.Close();
                    busy = false;
                }));
            });

            Assert.Contains(seen, s => s.StartsWith("Nouvelle Apporteur"));
            // Each refusal shows one message containing sont obligatoires, so there are three in
            // all.
            Assert.Equal(3, messages.Count(m => m.Contains("sont obligatoires")));
            // Nothing is saved under the empty code, under NCIE3, or under the offered name.
            Assert.Empty(Ui.Query("select * from Core.Insurers where Code in ('', 'NCIE3') or Name = 'Cie ext 3'").Rows);
            Assert.Empty(Ui.Query("select * from Core.InsurerExternalMaps where ExternalSourceId = 90 and ExternalId = 'XCIE3'").Rows);
        }

        /// <summary>
        /// Answers FormAppNew once with that code and country (the name stays the one it offers),
        /// and every other window with OK / Yes.
        /// </summary>
        static Action<Form> AnswerAppNew(string code, string country, List<string> messages = null)
        {
            // done limits filling to the first FormAppNew the handler sees. Later calls for that
            // form do nothing.
            bool done = false;
            return f =>
            {
                if (!(f is FormAppNew app)) { messages?.Add(Ui.Message(f)); Ui.Choose(f, null); }
                else if (!done) { done = true; Fill(app, code, country); }
            };
        }

        /// <summary>
        /// Types the code, picks the country (by its code, "%" for none, null types a country the
        /// list does not hold), types an auxiliary code and clicks "Valider".
        /// </summary>
        static void Fill(FormAppNew app, string code, string country)
        {
            // The first text box takes the code and the last one the auxiliary code. Any boxes in
            // between keep what the form put there, such as the offered name.
            var boxes = Ui.All(app).OfType<TextBox>().ToList();
            boxes[0].Text = code;
            // For example, code NINS2 gives 411NINS2.
            boxes[boxes.Count - 1].Text = "411" + code;
            ComboBox countries = Ui.All(app).OfType<ComboBox>().First();
            if (country == null)
            {
                // Focus first, so the typed keys go to the combo. The text matches no item.
                countries.Focus();
                Ui.Type(countries, "Nulle part");
            }
            else countries.SelectedItem = countries.Items.Cast<ClassComboItems>().First(i => i.Key == country);
            Ui.Click(app, "Valider");
        }

        static DataGridView Grid(Control parent) => Ui.All(parent).OfType<DataGridView>().First();

        /// <summary>
        /// column is either an int index or a column name. A null cell value never equals value,
        /// and First throws when no row matches.
        /// </summary>
        static DataGridViewRow Row(DataGridView grid, object column, string value) =>
            grid.Rows.Cast<DataGridViewRow>().First(r => (column is int i ? r.Cells[i] : r.Cells[(string)column]).Value?.ToString() == value);

        /// <summary>
        /// The first value of a query, waited for (the mappings are saved on a background thread),
        /// until it is the expected one when one is given.
        /// </summary>
        static string WaitFor(string sql, string expected = null)
        {
            // 50 tries 100 ms apart, about five seconds. DoEvents lets the UI thread process its
            // queue between reads.
            for (int i = 0; i < 50; i++)
            {
                DataTable table = Ui.Query(sql);
                // When expected is given, any other first value is retried. The 50th try returns
                // whatever is there, so the caller's assertion shows the value reached. Null comes
                // back only when no row ever appears.
                if (table.Rows.Count > 0 && (expected == null || table.Rows[0][0].ToString() == expected || i == 49)) return table.Rows[0][0].ToString();
                Thread.Sleep(100);
                Application.DoEvents();
            }
            return null;
        }
    }
}
