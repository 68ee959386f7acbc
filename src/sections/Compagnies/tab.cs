/*
 * Builds, in code, the tab page for insurance companies and wholesalers: a tree with an Annuaire
 * root and two child nodes, plus a small close image at the top right. Clicking a node clears
 * StaticVar.tabpageActive and builds the matching job form into it: JobCieList for the list node
 * and JobMapCompagnie for the mapping node, chosen by the node's Name. The instance keeps the last
 * page it created in activeTabpage, and the close handler removes that page from the TabControl
 * holding the clicked image.
 */
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections.Compagnies
{
    public class Tab
    {
        /// <summary>
        /// tabPage() sets this field each time it runs, so a Tab instance tracks only the latest
        /// page it built, and the close handler removes that page.
        /// </summary>
        private TabPage? activeTabpage;

        public TabPage tabPage()
        {
            TabPage tabPage = new TabPage();
            activeTabpage = tabPage;
            // The tree is built first and becomes the page's first child control.
            System.Windows.Forms.TreeView treeView = this.treeView();
            tabPage.BackColor = SystemColors.Control;
            tabPage.Controls.Add(treeView);
            tabPage.Location = new System.Drawing.Point(4, 29);
            tabPage.Name = "tabPagePlusAdmin";
            tabPage.Padding = new Padding(3);
            tabPage.Size = new System.Drawing.Size(768, 318);
            tabPage.TabIndex = 0;
            tabPage.Text = "Compagnies d'assurance & Grossistes";

            System.Windows.Forms.PictureBox CloseButton = new System.Windows.Forms.PictureBox();
            // Anchored to the right and top edges, the close image stays in the top right corner
            // when the page is resized.
            CloseButton.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            CloseButton.BackgroundImage = global::LanneVia.Sync.WinForms.Properties.Resources.close_button;
            CloseButton.Cursor = Cursors.Hand;
            CloseButton.Location = new System.Drawing.Point(746, 6);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new System.Drawing.Size(16, 16);
            CloseButton.TabIndex = 1;
            CloseButton.TabStop = false;
            CloseButton.Click += new System.EventHandler(CloseButton_Click);

            tabPage.Controls.Add(CloseButton);

            // Supprimer puis ajouter l'événement NodeMouseClick
            try { treeView.NodeMouseClick -= treeView_NodeMouseClick; } catch { }
            // The click handler is attached here, not in treeView(), so a tree obtained from
            // treeView() alone does not react to clicks.
            treeView.NodeMouseClick += treeView_NodeMouseClick;

            return tabPage;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // The image's parent must be a TabPage inside a TabControl; the TabControl is found
            // through those parents.
            TabPage page = ((sender as PictureBox).Parent as TabPage);
            var tabControl = (page.Parent as TabControl);
            // The page removed is activeTabpage, the last page this instance built, not the page
            // found from the sender.
            tabControl.TabPages.Remove(activeTabpage);
        }

        public System.Windows.Forms.TreeView treeView()
        {
            System.Windows.Forms.TreeView treeView = new System.Windows.Forms.TreeView();
            treeView.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
            treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            treeView.Location = new System.Drawing.Point(0, 0);
            treeView.MinimumSize = new System.Drawing.Size(246, 318);

            // Only root nodes go into this list; child nodes are attached to their root through
            // AddRange.
            System.Collections.Generic.List<System.Windows.Forms.TreeNode> nodes = new System.Collections.Generic.List<System.Windows.Forms.TreeNode>();

            System.Windows.Forms.TreeNode tnAnnuaire = new System.Windows.Forms.TreeNode();
            // Node Names are the keys treeView_NodeMouseClick compares, while Text is only the
            // label shown; renaming a Name stops its click from doing anything.
            tnAnnuaire.Name = "treeNode_Ref";
            tnAnnuaire.Text = "Annuaire";
            tnAnnuaire.ForeColor = System.Drawing.Color.DarkRed;
            nodes.Add(tnAnnuaire);

            System.Windows.Forms.TreeNode tnListe = new System.Windows.Forms.TreeNode();
            tnListe.Name = "treeNode_RefList";
            tnListe.Text = "Liste des compagnies";
            tnListe.ForeColor = System.Drawing.Color.DarkTurquoise;

            System.Windows.Forms.TreeNode tnMapping = new System.Windows.Forms.TreeNode();
            tnMapping.Name = "treeNode_RefMap";
            tnMapping.Text = "Mapping";
            tnMapping.ForeColor = System.Drawing.Color.DarkTurquoise;

            tnAnnuaire.Nodes.AddRange(new System.Windows.Forms.TreeNode[] { tnListe, tnMapping });

            // Add the nodes to the root.
            foreach (var t in nodes)
            {
                treeView.Nodes.Add(t);
            }

            treeView.Size = new System.Drawing.Size(246, 318);
            treeView.TabIndex = 1;

            return treeView;
        }

        public void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The wait cursor stays while the job form is built and is reset at the end.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            ClassFormStandard formClass = new ClassFormStandard();
            // The area is cleared before the node is checked, so clicking the Annuaire root only
            // empties it.
            formClass.ClearParent(StaticVar.tabpageActive);

            // The two checks are separate, and each node has a different Name, so at most one job
            // is built per click.
            if (e.Node.Name == "treeNode_RefList")
            {
                JobCieList job = new JobCieList { parent = StaticVar.tabpageActive };
                job.BuildForm();
            }
            if (e.Node.Name == "treeNode_RefMap")
            {
                // The job gets the shared active tab page as its parent and builds its controls
                // into it.
                LanneVia.Sync.WinForms.Sections.Administration.JobMapCompagnie job = new LanneVia.Sync.WinForms.Sections.Administration.JobMapCompagnie { parent = StaticVar.tabpageActive };
                job.BuildForm();
            }

            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }
    }
}
