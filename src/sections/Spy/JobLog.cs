/*
 * Log viewer: a combo of Spy log tables over an initially empty result grid. Choosing a table
 * loads all its rows into the grid. It derives from SectionTab but registers no jobs, and parent
 * must be set before BuildForm.
 */
using LanneVia.Sync.WinForms.Shared;

namespace LanneVia.Sync.WinForms.Sections.Spy
{
    /// <summary>
    /// The logs page: a combo of the Spy tables and the chosen table's rows.
    /// </summary>
    public class JobLog : SectionTab
    {
        public Control parent;

        private ComboBox comboBoxTable;
        private PanelResult panelResult;

        public JobLog() : base("Logs")
        {
        }

        public void BuildForm()
        {
            Panel panel = new Panel();
            panel.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            panel.BackColor = SystemColors.ActiveCaption;
            panel.Location = new Point(3, 28);
            panel.Size = new Size(parent.Width - 6, 50);
            panel.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);

            comboBoxTable = new ComboBox();
            comboBoxTable.DropDownStyle = ComboBoxStyle.DropDownList;
            new ClassMssqlLoader().eg_combo_load_sql(comboBoxTable, StaticVar.queryComboLogtable, StaticVar.sqlConnectionString);
            // The panel height becomes the value returned for the next row: 10 + combo height +
            // 10.
            panel.Height = new ClassFormStandard().EGSetControlPlace(panel, comboBoxTable, "Table de log :", 100, 10, 10);
            // Attached after loading so that filling the combo runs no query.
            comboBoxTable.SelectedIndexChanged += comboBoxTable_SelectedIndexChanged;
            parent.Controls.Add(panel);

            panelResult = new PanelResult();
            parent.Controls.Add(panelResult.PanelStandard(parent, panel));
        }

        private void comboBoxTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The item's Key is the table name that goes into the query.
            string table = (comboBoxTable.SelectedItem as ClassComboItems).Key;
            // Closing brackets are doubled so that a name cannot end the bracketed identifier
            // early; "a]b" becomes [Spy].[a]]b].
            string sql = "select * from [Spy].[" + table.Replace("]", "]]") + "]";

            // The DataSet table is named "log", and the same name reads it back.
            panelResult.dataTable = new ClassMssqlLoader().sql_to_dataset("log", sql, StaticVar.sqlConnectionString).Tables["log"];
            new ClassDatagridviewTools().bindingsource_to_advanceddatagridview(panelResult.dataGrid, new BindingSource { DataSource = panelResult.dataTable }, 2);
        }
    }
}
