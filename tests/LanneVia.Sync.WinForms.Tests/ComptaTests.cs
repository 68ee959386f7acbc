using System.Data;
using Xunit;

namespace LanneVia.Sync.WinForms.Tests
{
    /// <summary>
    /// Comptabilité: the new export, the export history with its transmission, the balance per
    /// insurer with its detail, and the export's period and office filter.
    /// </summary>
    public class ComptaTests
    {
        /// <summary>
        /// An office with one software; returns the EntitySoftwares Id, the SourceId of its entries.
        /// </summary>
        static int Office(string code)
        {
            Ui.Query($"exec Setting.sp_Entities_upd @code = '{code}', @name = 'Bureau {code}'");
            Ui.Query($"exec Setting.sp_Softwares_upd @Code = 'SW{code}', @Name = 'Logiciel {code}'");
            Ui.Query($"insert into Setting.EntitySoftwares (EntityCode, SoftwareCode, IsActive) values ('{code}', 'SW{code}', 1)");
            return Convert.ToInt32(Ui.Query($"select Id from Setting.EntitySoftwares where EntityCode = '{code}'").Rows[0][0]);
        }

        /// <summary>
        /// One entry as the synchronisation brings it, on journal VT.
        /// </summary>
        static void Entry(int sourceId, string externalId, string date, string tiers = "CIE", decimal debit = 10, decimal credit = 0)
        {
            Ui.Query($"insert into [External].Entries (SourceId, Journal, ExternalId, [Date], Account, TiersCode, Label, Debit, Credit) values ({sourceId}, 'VT', '{externalId}', '{date}', '411', '{tiers}', 'Ligne {externalId}', {debit}, {credit})");
        }

        static void Pick(TabPage page, string combo, string key)
        {
            var box = Ui.All(page).OfType<ComboBox>().First(c => c.Name == combo);
            box.SelectedItem = box.Items.Cast<ClassComboItems>().First(i => i.Key == key);
        }

        static List<string> Press(TabPage page, string button) =>
            Ui.Answering(() => Ui.All(page).OfType<Button>().First(b => b.Text == button).PerformClick(), f => Ui.Choose(f, null));

        static List<string> Column(DataGridView grid, string column) =>
            grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[column].Value.ToString()).ToList();

        static DataGridView Grid(TabPage page) => Ui.All(page).OfType<DataGridView>().Single();

        /// <summary>
        /// Previews office and month in "Nouvel export"; returns the page and the ExternalIds shown.
        /// </summary>
        static (TabPage, List<string>) Preview(string office, string periode)
        {
            TabPage page = Ui.OpenScreen("Comptabilité", "Nouvel export");
            Pick(page, "OfficeCode", office);
            Pick(page, "Periode", periode);
            Press(page, "Afficher");
            return (page, Column(Grid(page), "ExternalId"));
        }

        /// <summary>
        /// Right-clicks a grid row and clicks the item of that text in the menu the screen opens
        /// (the menu is found in a field of the screen that handles the grid's CellMouseDown).
        /// </summary>
        [Fact]
        public void NewExportPreviewsTheMonthThenValiderRecordsIt()
        {
            int source = Office("CPNEW");
            Entry(source, "N1", "2030-03-05");
            Entry(source, "N2", "2030-03-28");
            using var form = Ui.OpenMainForm();

            var (page, shown) = Preview("CPNEW", "03/2030");
            Assert.Equal(new[] { "N1", "N2" }, shown);
            var seen = Press(page, "Valider");

            Assert.Contains(seen, s => s.Contains("succès"));
            var header = Ui.Query("select Id, Periode from Book.ExportHeaders where Entitie = 'CPNEW'");
            Assert.Equal(1, header.Rows.Count);
            Assert.Equal("03/2030", header.Rows[0]["Periode"]);
            Assert.Equal(new[] { "N1", "N2" }, Ui.Query($"select ExternalId from Book.ExportLines where HeaderId = {header.Rows[0]["Id"]} order by ExternalId").Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Contains(header.Rows[0]["Id"].ToString(), Column(Grid(StaticVar.tabpageActive), "Id"));
            // The month is exported: the period combo no longer offers it, nothing is left to preview.
            var (again, left) = Preview("CPNEW", "%");
            Assert.Empty(left);
            Assert.DoesNotContain("03/2030", Ui.All(again).OfType<ComboBox>().First(c => c.Name == "Periode").Items.Cast<ClassComboItems>().Select(i => i.Key));
        }

        [Fact]
        public void HistoryShowsTheExportLinesAndValiderLaTransmissionSetsSentAt()
        {
            int source = Office("CPHIS");
            Entry(source, "H1", "2030-04-10");
            Ui.Query("exec Book.sp_ExportAdd @office_code = 'CPHIS', @periode = '04/2030'");
            int id = Convert.ToInt32(Ui.Query("select Id from Book.ExportHeaders where Entitie = 'CPHIS'").Rows[0][0]);
            using var form = Ui.OpenMainForm();

            TabPage page = OpenExport(id);
            Assert.Equal(new[] { "H1" }, Column(Grid(page), "ExternalId"));
            Assert.Contains(Ui.All(page).OfType<Label>(), l => l.Text.Contains("Statut: Préparé"));
            Press(page, "Valider la transmission");

            Assert.NotEqual(DBNull.Value, Ui.Query($"select SentAt from Book.ExportHeaders where Id = {id}").Rows[0][0]);
            page = OpenExport(id);
            Assert.Contains(Ui.All(page).OfType<Label>(), l => l.Text.Contains("Statut: Transmis"));
            Assert.DoesNotContain(Ui.All(page).OfType<Button>(), b => b.Text == "Valider la transmission");
        }

        static TabPage OpenExport(int id)
        {
            TabPage page = Ui.OpenScreen("Comptabilité", "Historique des exports");
            DataGridView grid = Grid(page);
            Ui.RightClick(grid, Column(grid, "Id").IndexOf(id.ToString()), "Afficher cet export");
            return page;
        }

        [Fact]
        public void BalanceRowOpensItsDetailInFormGrid()
        {
            int source = Office("CPBAL");
            Entry(source, "B1", "2030-06-02", "CIEBAL", 30, 10);
            Entry(source, "B2", "2030-06-28", "CIEBAL", 5);
            Entry(source, "B3", "2030-07-31", "CIEBAL", 7);
            using var form = Ui.OpenMainForm();
            TabPage page = Ui.OpenScreen("Comptabilité", "Balance par compagnie");

            Pick(page, "", "Book.vw_ExternalBalanceCie");
            DataGridView grid = Grid(page);
            // One row for the insurer's month, dated its first day.
            DataGridViewRow june = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["SourceId"].Value.Equals(source) && ((DateTime)r.Cells["Date"].Value).Month == 6);
            Assert.Equal(new DateTime(2030, 6, 1), june.Cells["Date"].Value);
            Assert.Equal(new[] { 35m, 10m, 25m }, new[] { "Debit", "Credit", "Balance" }.Select(c => Convert.ToDecimal(june.Cells[c].Value)));
            int row = june.Index;
            var detail = new List<string>();
            var seen = Ui.Answering(() => Ui.RightClick(grid, row, "Voir le détail"), f =>
            {
                detail.AddRange(Column(Ui.All(f).OfType<DataGridView>().Single(), "ExternalId"));
                f.Close();
            });

            Assert.Equal(new[] { "Balance_Cie_Detail: " }, seen);
            Assert.Equal(new[] { "B1", "B2" }, detail);
        }

        [Fact]
        public void ExportTakesOnlyItsOfficeAndMonthAndValiderNeedsAPreview()
        {
            int a = Office("CPRA");
            int b = Office("CPRB");
            Entry(a, "RA1", "2030-09-01");
            Entry(a, "RA2", "2030-10-01");
            Entry(b, "RB1", "2030-09-30");
            using var form = Ui.OpenMainForm();

            // Valider before Afficher: the message, and nothing recorded.
            TabPage page = Ui.OpenScreen("Comptabilité", "Nouvel export");
            Pick(page, "OfficeCode", "CPRA");
            Pick(page, "Periode", "09/2030");
            Assert.Contains(Press(page, "Valider"), s => s.Contains("Veuillez d'abord afficher"));
            Assert.Equal(0, Ui.Query("select * from Book.ExportHeaders where Entitie = 'CPRA'").Rows.Count);

            // One office, one month: neither the other month nor the other office.
            (page, var shown) = Preview("CPRA", "09/2030");
            Assert.Equal(new[] { "RA1" }, shown);
            // Valider records what was previewed, even when a combo changed since.
            Pick(page, "Periode", "10/2030");
            Press(page, "Valider");
            Assert.Equal(new[] { "RA1" }, Ui.Query("select l.ExternalId from Book.ExportLines l join Book.ExportHeaders h on h.Id = l.HeaderId where h.Entitie = 'CPRA'").Rows.Cast<DataRow>().Select(r => r[0].ToString()));

            // "%": every office of that month still to export, shown by F5 in a field.
            page = Ui.OpenScreen("Comptabilité", "Nouvel export");
            Pick(page, "OfficeCode", "%");
            Pick(page, "Periode", "09/2030");
            ComboBox periode = Ui.All(page).OfType<ComboBox>().First(c => c.Name == "Periode");
            periode.Focus();
            Ui.Press(periode, Keys.F5);
            Assert.Equal(new[] { "RB1" }, Column(Grid(page), "ExternalId"));
        }
    }
}
