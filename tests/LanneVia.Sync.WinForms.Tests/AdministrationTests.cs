/*
 * Drives the administration, insurer and log screens of the WinForms client end to end. Each test
 * seeds or reads the database with SQL, opens the main form, works a screen's controls found by
 * name, caption or type, and then checks both the grid shown and the rows stored. The private
 * helpers at the top look up controls on a page and pick combo items by key. Each test uses its
 * own codes, prefixed T1 to T4, so its rows can be found among the others.
 */
using System.Data;
using System.Reflection;
using ClosedXML.Excel;
using Xunit;

namespace LanneVia.Sync.WinForms.Tests
{
    public class AdministrationTests
    {
        /// <summary>
        /// First throws when no text box has that name, so a renamed control fails the test at
        /// lookup.
        /// </summary>
        static TextBox Field(Control page, string name) => Ui.All(page).OfType<TextBox>().First(t => t.Name == name);
        static DataGridView Grid(Control page) => Ui.All(page).OfType<DataGridView>().First();
        /// <summary>
        /// The button is found by its exact caption, so a changed caption breaks every save in
        /// these tests.
        /// </summary>
        static void Update(Control page) => Ui.All(page).OfType<Button>().First(b => b.Text == "Mettre à jour").PerformClick();
        /// <summary>
        /// The second test counts the entries in the returned list: one on the first save, none on
        /// the save that follows.
        /// </summary>
        static List<string> Answer(Action action) => Ui.Answering(action, f => Ui.Choose(f, null));

        static void Select(ComboBox combo, string key)
        {
            // Items must all be ClassComboItems or Cast throws, and a missing key makes First
            // throw. The choice is made through SelectedItem, not by typing.
            combo.SelectedItem = combo.Items.Cast<ClassComboItems>().First(i => i.Key == key);
        }

        static int Row(DataGridView grid, string column, string value)
        {
            // Cell values are compared by their text form, so a numeric cell such as 75 matches
            // the string "75".
            return grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[column].Value.ToString() == value).Index;
        }

        [Fact]
        public void CurrencyAndOfficeAreAddedThenChangedFromTheirRow()
        {
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Administration", "Devises");
            // A right-click on a node and a click on a group node keep the open screen.
            TreeView tree = page.Controls.OfType<TreeView>().First();
            Ui.ClickNode(tree, Ui.Nodes(tree.Nodes).First(n => n.Text == "Bureaux"), MouseButtons.Right);
            Ui.ClickNode(tree, Ui.Nodes(tree.Nodes).First(n => n.Nodes.Count > 0), MouseButtons.Left);
            Field(page, "Code").Text = "T1C";
            Field(page, "Name").Text = "Devise T1";
            Field(page, "Symbol").Text = "t1";
            Update(page);
            // The row is loaded into the same fields, so the next save changes the T1C currency
            // instead of adding one; the Single call further down checks this.
            Ui.RightClick(Grid(page), Row(Grid(page), "Code", "T1C"), "Modifier cette ligne");
            Field(page, "Name").Text = "Devise changée";
            Update(page);

            page = Ui.OpenScreen("Administration", "Bureaux");
            // The boxes are taken once and addressed by position: 0 is the code and 1 the name.
            // The assertion after the edit shows the loaded row lands in these same boxes.
            List<TextBox> boxes = Ui.All(page).OfType<TextBox>().ToList();
            boxes[0].Text = "T1B";
            boxes[1].Text = "Bureau T1";
            // T1C is the currency created just above on the other screen.
            Select(Ui.All(page).OfType<ComboBox>().First(), "T1C");
            Update(page);
            Ui.RightClick(Grid(page), Row(Grid(page), "Code", "T1B"), "Modifier cette ligne");
            Assert.Equal("Bureau T1", boxes[1].Text);
            boxes[1].Text = "Bureau changé";
            Update(page);
            // A currency typed that the list does not hold: the office is kept without one.
            boxes[0].Text = "T1N";
            boxes[1].Text = "Bureau sans devise";
            ComboBox currencies = Ui.All(page).OfType<ComboBox>().First();
            // Focus is given first so the typed text goes into the combo's edit part.
            currencies.Focus();
            Ui.Type(currencies, "ZZ");
            Update(page);

            // Single fails if the edit had inserted a second row with code T1C.
            DataRow currency = Ui.Query("select * from Setting.Currencies where Code = 'T1C'").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Devise changée", "t1" }, new[] { currency["Name"], currency["Symbol"] });
            DataRow office = Ui.Query("select * from Setting.Entities where Code = 'T1B'").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Bureau changé", "T1C" }, new[] { office["Name"], office["CurrencyCode"] });
            // The grid must show the new name after the save without reopening the screen.
            Assert.Equal("Bureau changé", Grid(page).Rows[Row(Grid(page), "Code", "T1B")].Cells["Name"].Value);
            Assert.Equal(DBNull.Value, Ui.Query("select CurrencyCode from Setting.Entities where Code = 'T1N'").Rows[0][0]);
        }

        [Fact]
        public void OfficeSoftwareConnectionStringIsStoredEncryptedOnce()
        {
            const string plain = "Server=127.0.0.1;Database=Source;User Id=sa;Password=x";
            // The office and software are inserted directly so both combos list them when the
            // screen opens.
            Ui.Query("insert into Setting.Entities (Code, Name) values ('T2B', 'Bureau T2'); insert into Setting.Softwares (Code, Name) values ('T2L', 'Logiciel T2')");
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Administration", "Logiciels par bureau");
            Select(Ui.All(page).OfType<ComboBox>().First(c => c.Name == "EntityCode"), "T2B");
            Select(Ui.All(page).OfType<ComboBox>().First(c => c.Name == "SoftwareCode"), "T2L");
            Field(page, "ConnectionString").Text = plain;
            Ui.All(page).OfType<CheckBox>().First(c => c.Name == "IsActive").Checked = true;
            List<string> seen = Answer(() => Update(page));

            string stored = (string)Ui.Query("select ConnectionString from Setting.EntitySoftwares where EntityCode = 'T2B'").Rows.Cast<DataRow>().Single()[0];
            Assert.Single(seen);
            Assert.NotEqual(plain, stored);
            // The stored value differs from the plain string yet decrypts back to it exactly.
            Assert.Equal(plain, new ClassEdGeEncrypt().Decrypt(stored));

            // Saving the row again as it was loaded keeps the one encryption and the one row.
            Ui.RightClick(Grid(page), Row(Grid(page), "EntityCode", "T2B"), "Modifier cette ligne");
            // The edit field holds the ciphertext as stored, not the plain string.
            Assert.Equal(stored, Field(page, "ConnectionString").Text);
            Ui.All(page).OfType<CheckBox>().First(c => c.Name == "IsActive").Checked = false;
            Assert.Empty(Answer(() => Update(page)));
            DataRow row = Ui.Query("select * from Setting.EntitySoftwares where EntityCode = 'T2B'").Rows.Cast<DataRow>().Single();
            // Only IsActive changes; the connection string stays byte for byte as first stored.
            Assert.Equal(new object[] { stored, false }, new[] { row["ConnectionString"], row["IsActive"] });
        }

        [Fact]
        public void BackupWritesEachProcedureViewAndSyncScriptIntoItsTypeFolder()
        {
            // The inserts build the chain a sync script needs: office, software, table, their
            // link, and a script joined to the link and table by code.
            Ui.Query("insert into Setting.Entities (Code, Name) values ('T3B', 'Bureau T3'); insert into Setting.Softwares (Code, Name) values ('T3L', 'Logiciel T3');"
                + " insert into Setting.SyncTables (Name) values ('T3Table');"
                + " insert into Setting.EntitySoftwares (EntityCode, SoftwareCode) values ('T3B', 'T3L');"
                + " insert into Setting.SyncScripts (EntitySoftwareId, TableId, Script) select es.Id, st.Id, 'select 3 as T3' from Setting.EntitySoftwares es, Setting.SyncTables st where es.EntityCode = 'T3B' and st.Name = 'T3Table'");
            // 5000 repeated characters push the procedure text well past 4000 characters.
            string longProcedure = $"create procedure dbo.sp_T3Long as select '{new string('x', 5000)}' as T3";
            Ui.Query(longProcedure);
            // The "N" format gives 32 hex digits without hyphens, so each run writes to a fresh
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Administration", "Sauvegarde des scripts");
            Ui.Answering(() => Ui.All(page).OfType<Button>().First(b => b.Text == "Sauvegarder").PerformClick(), f => Ui.Choose(f, folder));

            // Files are laid out as folder, then object type, then name with ".sql"; sync scripts
            // go under SYNC, in a folder named office-software, one file per table.
            Assert.Contains("Setting.Currencies", File.ReadAllText(Path.Combine(folder, "PROCEDURE", "sp_Currencies_upd.sql")));
            Assert.Contains("Setting.SyncScripts", File.ReadAllText(Path.Combine(folder, "VIEW", "vw_SyncScripts.sql")));
            Assert.Equal("select 3 as T3", File.ReadAllText(Path.Combine(folder, "SYNC", "T3B-T3L", "T3Table.sql")).Trim());
            // Past 4000 characters too.
            Assert.Equal(longProcedure, File.ReadAllText(Path.Combine(folder, "PROCEDURE", "sp_T3Long.sql")).Trim());
            // The folder is only deleted when every assertion above has passed.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void InsurerListShowsTheInsurerAndItsExportIconWritesTheGridRows()
        {
            Ui.Query("insert into Core.Insurers (Code, Name) values ('T4C', 'Compagnie T4')");
            string file = Path.Combine(Path.GetTempPath(), "insurers-" + Guid.NewGuid().ToString("N") + ".xlsx");
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Compagnies", "Liste des compagnies");
            DataGridView grid = Grid(page);
            Assert.Equal("Compagnie T4", grid.Rows[Row(grid, "Code", "T4C")].Cells["Name"].Value);

            // The export icon is taken to be the first picture box that is not the close button.
            PictureBox export = Ui.All(page).OfType<PictureBox>().First(p => p.Name != "CloseButton");
            // PictureBox has no PerformClick, so the protected Control.OnClick is invoked by
            // reflection to raise Click.
            Ui.Answering(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, new object[] { EventArgs.Empty }), f => Ui.Choose(f, file));

            using (var workbook = new XLWorkbook(file))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                // One header row plus one row per grid row: with 3 grid rows the last used sheet
                // row is 4.
                Assert.Equal(grid.Rows.Count + 1, sheet.LastRowUsed().RowNumber());
                Assert.Contains(sheet.RowsUsed(), r => r.Cells().Any(c => c.GetString() == "T4C") && r.Cells().Any(c => c.GetString() == "Compagnie T4"));
            }
            File.Delete(file);
        }

        [Fact]
        public void LogsShowTheRowsOfTheChosenSpyTable()
        {
            // The value 75 only marks this test's row in the log.
            Ui.Query("insert into Spy.SyncHeader ([Type]) values (75)");
            using var form = Ui.OpenMainForm();
            Ui.All(MainForm.tabControl.TabPages[0]).OfType<Button>().First(b => b.Text == "Logs").PerformClick();
            // The Logs button opens its page as the active tab, read here from StaticVar.
            TabPage page = StaticVar.tabpageActive;
            Select(Ui.All(page).OfType<ComboBox>().First(), "SyncHeader");

            // The test only checks that the inserted row is listed, not how many rows the grid
            // shows.
            Assert.Contains(Grid(page).Rows.Cast<DataGridViewRow>(), r => r.Cells["Type"].Value.ToString() == "75");
        }
    }
}
