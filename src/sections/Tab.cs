/*
 * Home page: one large coloured button for each MenuConfiguration item flagged ShowInHomeTab, laid
 * out by a FlowLayoutPanel that fills the page and wraps. Each button runs its item's ClickAction
 * and shows its tooltip. This page has neither the section tree nor a close icon.
 */
using LanneVia.Sync.WinForms.Configuration;

namespace LanneVia.Sync.WinForms.Sections
{
    /// <summary>
    /// The home page: one button per home entry of MenuConfiguration, and no close button.
    /// </summary>
    public class Tab
    {
        public TabPage tabPage()
        {
            TabPage tabPage = new TabPage();
            tabPage.BackColor = SystemColors.Control;
            // The page carries a fixed Name, unlike the section pages, which have none.
            tabPage.Name = "tabPageHome";
            tabPage.Padding = new Padding(3);
            tabPage.Text = "Accueil";

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Fill;
            buttons.Padding = new Padding(20);
            // One ToolTip serves every button on the page.
            ToolTip toolTip = new ToolTip();

            // The items are read again on each call, and the buttons follow the order in which
            // they are returned.
            foreach (var item in MenuConfiguration.GetMenuItems().Where(m => m.ShowInHomeTab))
            {
                Button button = new Button();
                // The button Name is built from the item Name, for example "buttonHome" + "Sync".
                button.Name = "buttonHome" + item.Name;
                button.Text = item.Text;
                button.Image = item.Icon;
                button.TextImageRelation = TextImageRelation.ImageAboveText;
                button.BackColor = item.BackColor;
                button.ForeColor = Color.White;
                button.FlatStyle = FlatStyle.Flat;
                button.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
                button.Size = new Size(200, 120);
                button.Margin = new Padding(10);
                button.Click += item.ClickAction;
                toolTip.SetToolTip(button, item.Tooltip);
                buttons.Controls.Add(button);
            }

            tabPage.Controls.Add(buttons);
            return tabPage;
        }
    }
}
