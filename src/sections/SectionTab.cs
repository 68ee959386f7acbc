/*
 * Base of the section tabs: a subclass registers its screens with AddJob in its constructor, then
 * tabPage() builds the page with one tree node per screen and a close icon. A node's Name is its
 * job text, and a click uses it to find the action. The action then builds into
 * StaticVar.tabpageActive, not into the page this class made.
 */
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections
{
    /// <summary>
    /// A section's tab page: the tree of its screens on the left and a close icon at the top
    /// right. Clicking a node clears StaticVar.tabpageActive and opens that node's screen in it.
    /// </summary>
    public class SectionTab
    {
        /// <summary>
        /// The last page built by tabPage(). The close icon removes this page, so if tabPage() runs
        /// twice, both icons remove the newer page.
        /// </summary>
        private TabPage activeTabpage;
        private readonly string title;
        /// <summary>
        /// Keyed by node text, so two jobs with the same text make Add throw.
        /// </summary>
        private readonly Dictionary<string, Action<Control>> jobs = new Dictionary<string, Action<Control>>();

        public SectionTab(string title)
        {
            this.title = title;
        }

        /// <summary>
        /// Adds a node whose click runs open with the page to build in.
        /// </summary>
        protected void AddJob(string text, Action<Control> open)
        {
            jobs.Add(text, open);
        }

        public TabPage tabPage()
        {
            TabPage tabPage = new TabPage();
            activeTabpage = tabPage;
            tabPage.BackColor = SystemColors.Control;
            tabPage.Location = new Point(4, 29);
            tabPage.Padding = new Padding(3);
            tabPage.Size = new Size(768, 318);
            tabPage.Text = title;

            // A section with no jobs gets neither a tree nor a root node, only the close icon.
            if (jobs.Count > 0)
            {
                TreeView treeView = new TreeView();
                treeView.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
                treeView.BorderStyle = BorderStyle.None;
                treeView.Location = new Point(0, 0);
                treeView.MinimumSize = new Size(246, 318);
                treeView.Size = new Size(246, 318);
                // The root gets Text but no Name, so clicking it matches no job. ClearParent still
                // runs first, which empties the page.
                TreeNode root = treeView.Nodes.Add(title);
                root.ForeColor = Color.DarkRed;
                foreach (string text in jobs.Keys)
                {
                    // The key also becomes the node Name, which is what the click handler looks
                    // up.
                    root.Nodes.Add(text, text).ForeColor = Color.DarkTurquoise;
                }
                root.Expand();
                treeView.NodeMouseClick += treeView_NodeMouseClick;
                tabPage.Controls.Add(treeView);
            }

            PictureBox CloseButton = new PictureBox();
            CloseButton.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            CloseButton.BackgroundImage = Properties.Resources.close_button;
            CloseButton.Cursor = Cursors.Hand;
            CloseButton.Location = new Point(746, 6);
            // ClearParent skips controls with this Name, so the icon survives every screen change.
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new Size(16, 16);
            CloseButton.TabStop = false;
            CloseButton.Click += CloseButton_Click;
            tabPage.Controls.Add(CloseButton);

            return tabPage;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            (activeTabpage.Parent as TabControl)?.TabPages.Remove(activeTabpage);
        }

        private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // Clearing comes before opening, because each job adds its controls to the page
            // without removing the previous screen's controls.
            new ClassFormStandard().ClearParent(StaticVar.tabpageActive);
            if (jobs.TryGetValue(e.Node.Name, out Action<Control> open))
            {
                open(StaticVar.tabpageActive);
            }

            Cursor.Current = Cursors.Default;
        }
    }
}
