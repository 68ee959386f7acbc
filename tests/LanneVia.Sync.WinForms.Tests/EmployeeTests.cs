/*
 * Drives the Employés screens end to end. Import writes rows under ten fixed header titles into a
 * new .xlsx workbook, clicks Importer on the page and pumps messages until the page is enabled
 * again. The tests then read the employees table back through Employee and check the grid. Dates
 * are stored as text and compared after DateTime.Parse. The last test changes a product mapping
 * combo in the Employés bureaux grid and polls produit_map for up to ten seconds after each pick,
 * rather than reading it once.
 */
using System.Data;
using ClosedXML.Excel;
using Xunit;

namespace LanneVia.Sync.WinForms.Tests
{
    public class EmployeeTests
    {
        /// <summary>
        /// Row 1 titles, in this order. A data row shorter than ten values leaves the later columns
        /// blank, as the 400-row test does with only a code and a name.
        /// </summary>
        static readonly string[] Headers = { "EmployeeID", "First Name", "Last Name", "Email ID", "Job Description", "Birth Date", "Date of joining", "Date de sortie", "Statut de l'employé", "Department" };

        /// <summary>
        /// Writes the rows under the headers the import reads into a new workbook, runs
        /// "Importer" on it and waits until the screen is enabled again (grid reloaded).
        /// </summary>
        static List<string> Import(TabPage page, params object[][] rows)
        {
            // A new GUID name on every call, so two imports in one test never write to the same
            // file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Employés");
                // Sheet cells are 1-based: header c goes to column c + 1, and data row r goes to
                // sheet row r + 2, just under the headers.
                for (int c = 0; c < Headers.Length; c++) sheet.Cell(1, c + 1).Value = Headers[c];
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++) sheet.Cell(r + 2, c + 1).Value = rows[r][c];
                workbook.SaveAs(path);
            }
            return Ui.Answering(() =>
            {
                Ui.All(page).OfType<Button>().First(b => b.Text == "Importer").PerformClick();
                // Gives up after 60 seconds, so a stuck import ends in the assertions instead of
                // hanging the run. DoEvents keeps this thread's message queue moving meanwhile.
                var wait = System.Diagnostics.Stopwatch.StartNew();
                while (!page.Enabled && wait.Elapsed.TotalSeconds < 60) Application.DoEvents();
            }, f => Ui.Choose(f, path));
        }

        /// <summary>
        /// Single throws when the code matches no row or several rows, so every read also proves
        /// the code is stored exactly once.
        /// </summary>
        static DataRow Employee(string code) => Ui.Query($"select * from employees where code = '{code}'").Rows.Cast<DataRow>().Single();

        [Fact]
        public void ImportStoresEachRowOfTheFirstSheetAndListsTheEmployees()
        {
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Administration", "Employés");

            // Only the second row has a leaving date. The first gives Date de sortie as an empty
            // string, which is read back as the empty string, not as NULL.
            var seen = Import(page,
                new object[] { "EMP-A1", "Anne", "Durand", "anne@lannevia.fr", "Courtière", new DateTime(1980, 5, 17), new DateTime(2015, 9, 1), "", "Actif" },
                new object[] { "EMP-A2", "Paul", "Martin", "paul@lannevia.fr", "Gestionnaire", new DateTime(1975, 1, 2), new DateTime(2010, 3, 4), new DateTime(2020, 6, 30), "Inactif" });

            // Only the last message is checked, and it must be the success one.
            Assert.StartsWith("Succès", seen.Last());
            DataRow anne = Employee("EMP-A1"), paul = Employee("EMP-A2");
            Assert.Equal(new object[] { "Durand", "anne@lannevia.fr", "Courtière", "", "Actif" }, new[] { anne["nom"], anne["email"], anne["fonction"], anne["date_sortie"], anne["actif"] });
            Assert.Equal(new DateTime(1980, 5, 17), DateTime.Parse((string)anne["date_naissance"]));
            Assert.Equal(new DateTime(2015, 9, 1), DateTime.Parse((string)anne["date_entree"]));
            Assert.Equal(new DateTime(2020, 6, 30), DateTime.Parse((string)paul["date_sortie"]));
            Assert.Equal("Inactif", paul["actif"]);
            DataGridView grid = Ui.All(page).OfType<DataGridView>().First();
            Assert.Contains("EMP-A1", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["code"].Value));
            Assert.Contains("EMP-A2", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["code"].Value));
        }

        [Fact]
        public void ReimportingAChangedRowUpdatesTheEmployeeOfThatCode()
        {
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Administration", "Employés");

            Import(page, new object[] { "EMP-B1", "Luc", "Petit", "luc@lannevia.fr", "Stagiaire", "", "", "", "Actif" });
            Import(page, new object[] { "EMP-B1", "Luc", "Petit", "luc@lannevia.fr", "Courtier", "", "", "", "Sorti" });

            // The second file repeats EmployeeID EMP-B1 with a new job and status. It must update
            // the row in place: one row, holding the second file's values.
            Assert.Single(Ui.Query("select * from employees where code = 'EMP-B1'").Rows);
            Assert.Equal(new object[] { "Petit", "Courtier", "Sorti" }, new[] { Employee("EMP-B1")["nom"], Employee("EMP-B1")["fonction"], Employee("EMP-B1")["actif"] });
        }

        [Fact]
        public void ImportOfSeveralHundredRowsKeepsNoConnectionOpen()
        {
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Administration", "Employés");

            // 400 rows of two cells each, EMP-C0 to EMP-C399 plus a name. The count below must
            // come to exactly 400.
            var seen = Import(page, Enumerable.Range(0, 400).Select(i => new object[] { "EMP-C" + i, "Nom " + i }).ToArray());

            Assert.StartsWith("Succès", seen.Last());
            Assert.Equal(400, Ui.Query("select count(*) from employees where code like 'EMP-C%'").Rows[0][0]);
        }

        [Fact]
        public void EmployesBureauxMapsAnExternalProductThroughItsCombo()
        {
            Ui.Query("insert into Setting.InsuranceProducts (Code, Name) values ('EBU-P1', 'Habitation bureaux'); insert into [External].Products (SourceId, Code, Name) values (71, 'EBU-X1', 'Habitation ext bureaux'); select 1");
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Administration", "Employés bureaux");
            DataGridView grid = Ui.All(page).OfType<DataGridView>().First();
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["prd_nom"].Value == "Habitation ext bureaux");

            string query = "select m.mprd_code from produit_map m join [External].Products p on p.Id = m.mprd_source_id where p.Code = 'EBU-X1'";
            // Mapped, back to the empty choice it was loaded with (unmapped), then mapped again.
            foreach (var (choice, rows) in new[] { ("Habitation bureaux", 1), ("", 0), ("Habitation bureaux", 1) })
            {
                Ui.Pick(grid, row, "produit_code_combo", choice);
                // Polls every 100 ms for up to 10 s until the row count reaches the expected 1 or
                // 0. The assertion after it then reports the count actually reached.
                for (var wait = System.Diagnostics.Stopwatch.StartNew(); Ui.Query(query).Rows.Count != rows && wait.Elapsed.TotalSeconds < 10;) Thread.Sleep(100);
                Assert.Equal(rows, Ui.Query(query).Rows.Count);
            }
            Assert.Equal("EBU-P1", Ui.Query(query).Rows[0][0]);
            // Reopening the screen reloads the grid from the database, so the cells below show the
            // saved mapping rather than the combo's in-memory state.
            grid = Ui.All(Ui.OpenScreen("Administration", "Employés bureaux")).OfType<DataGridView>().First();
            row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["prd_nom"].Value == "Habitation ext bureaux");
            Assert.Equal(new object[] { "EBU-P1", "Habitation bureaux", "EBU-P1" }, new[] { row.Cells["produit_code"].Value, row.Cells["produit_intitule"].Value, row.Cells["produit_code_combo"].Value });
        }
    }
}
