/*
 * Builds the Administration tab page, holding a tree of admin screens and a close picture button
 * in the top right corner. A left click on a leaf node calls ClearParent on
 * StaticVar.tabpageActive, then matches the node's Name to create one Job object, set its parent
 * to that same value and call BuildForm. activeTabpage keeps the page made by the latest tabPage
 * call so the close handler can remove and dispose it. The close handler's cast needs the page to
 * sit directly inside a TabControl.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LanneVia.Sync.WinForms.Sections.Administration
{
    internal class Tab
    {
        /// <summary>
        /// Set by tabPage; every close button made by this object removes and disposes whichever
        /// page this field holds when it is clicked, so a second tabPage call would point the first
        /// page's button at the newer page.
        /// </summary>
        private TabPage activeTabpage = null;

        public TabPage tabPage()
        {
            TabPage tabpage = new TabPage();
            // Stored before the page is built so CloseButton_Click can find it later.
            this.activeTabpage = tabpage;

            TreeView tv = this.treeView();

            // 
            // tabPagePlusAdmin
            // 
            tabpage.BackColor = SystemColors.Control;
            tabpage.Controls.Add(tv);
            // A TabControl lays out its pages itself, so this location and size matter only until
            // the page is added.
            tabpage.Location = new Point(4, 29);
            tabpage.Name = "tabPagePlusAdmin";
            tabpage.Padding = new Padding(3);
            tabpage.Size = new Size(768, 318);
            tabpage.TabIndex = 0;
            tabpage.Text = "Administration";

            PictureBox closeButton = new PictureBox();
            // Anchored top-right; at x 746 with width 16 it ends at 762, leaving 6 px to the right
            // edge of the 768 px page.
            closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            closeButton.BackgroundImage = global::LanneVia.Sync.WinForms.Properties.Resources.close_button;
            closeButton.Cursor = System.Windows.Forms.Cursors.Hand;
            closeButton.Location = new System.Drawing.Point(746, 6);
            closeButton.Name = "CloseButton";
            closeButton.Size = new System.Drawing.Size(16, 16);
            closeButton.TabIndex = 1;
            closeButton.TabStop = false;
            closeButton.Click += new System.EventHandler(this.CloseButton_Click);
            tabpage.Controls.Add(closeButton);

            // -----------------------------------------------------
            try { tv.NodeMouseClick -= new TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick); } catch { }
            // On a freshly built tree the removal above has nothing to remove, since removing a
            // delegate that was never attached has no effect; this add is what wires node clicks.
            tv.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
            // -----------------------------------------------------

            return tabpage;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
           // sender is the close PictureBox; its Parent is the tab page and that page's Parent the
           // TabControl, so the cast throws InvalidCastException if the page is placed anywhere
           // else.
           TabControl tab = (TabControl)((PictureBox)sender).Parent.Parent;

            // The page leaves the control before Dispose, and disposing it also disposes its tree
            // and close button.
            tab.TabPages.Remove(this.activeTabpage);
            this.activeTabpage.Dispose();
        }

        public TreeView treeView()
        {
            TreeView treeViewAdmin = new TreeView();
            // Not anchored on the right, so the tree follows the page's height while keeping its
            // 246 px width.
            treeViewAdmin.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            treeViewAdmin.BorderStyle = BorderStyle.None;
            treeViewAdmin.Location = new Point(0, 0);
            // Same 246 by 318 as the Size set at the end, matching the page's starting height of
            // 318.
            treeViewAdmin.MinimumSize = new Size(246, 318);

            // Top-level nodes in display order: the backup leaf first, then the Paramétrage,
            // Mapping and Employés groups.
            List<TreeNode> nodes = new List<TreeNode>();

            // ------------------------------------------------------
            TreeNode backupNode = new TreeNode();
            // Each Name is the key that treeView_NodeMouseClick compares against. A rename here must
            // be matched there, or the node will open nothing.
            backupNode.Name = "backup";
            backupNode.Text = "Sauvegarde des scripts";
            backupNode.ForeColor = Color.DarkGreen;
            nodes.Add(backupNode);
            // ------------------------------------------------------
            
            // ------------------------------------------------------
            TreeNode nodesParam = new TreeNode();
            // Group nodes get no Name; the click handler skips them anyway because they have
            // children.
            nodesParam.Text = "Paramétrage";
            nodesParam.ForeColor = Color.Black;
            // ------------------------------------------------------
            TreeNode deviseNode = new TreeNode();
            deviseNode.Name = "devise";
            deviseNode.Text = "Devises";
            deviseNode.ForeColor = Color.HotPink;
            // ------------------------------------------------------
            TreeNode officeNode = new TreeNode();
            officeNode.Name = "office";
            officeNode.Text = "Bureaux";
            officeNode.ForeColor = Color.Blue;
            // ------------------------------------------------------
            TreeNode softwareNode = new TreeNode();
            softwareNode.Name = "software";
            softwareNode.Text = "Logiciels";
            softwareNode.ForeColor = Color.DarkGreen;
            // ------------------------------------------------------
            TreeNode officesoftwareNode = new TreeNode();
            officesoftwareNode.Name = "officesoftware";
            officesoftwareNode.Text = "Logiciels par bureau";
            officesoftwareNode.ForeColor = Color.Red;
            // ------------------------------------------------------
            TreeNode tablesNode = new TreeNode();
            tablesNode.Name = "tables";
            tablesNode.Text = "Tables";
            tablesNode.ForeColor = Color.Navy;
            // ------------------------------------------------------
            TreeNode scriptNode = new TreeNode();
            // scriptNew, not script, is the string the click handler compares against.
            scriptNode.Name = "scriptNew";
            scriptNode.Text = "Script";
            scriptNode.ForeColor = Color.Purple;
            // ------------------------------------------------------
            TreeNode departementNode = new TreeNode();
            // Declared last in this group but inserted third, between Bureaux and Logiciels, by
            // the AddRange below.
            departementNode.Name = "departement";
            departementNode.Text = "Départements";
            departementNode.ForeColor = Color.Blue;
            // ------------------------------------------------------
            nodesParam.Nodes.AddRange(new TreeNode[] {
                deviseNode,
                officeNode,
                departementNode,
                softwareNode,
                officesoftwareNode,
                tablesNode,
                scriptNode
            });
            nodes.Add(nodesParam);
            // ------------------------------------------------------

            // ------------------------------------------------------
            TreeNode nodesMappingCSV = new TreeNode();
            nodesMappingCSV.Text = "Mapping";
            nodesMappingCSV.ForeColor = Color.Black;
            // ------------------------------------------------------
            TreeNode mapCompagnieNode = new TreeNode();
            mapCompagnieNode.Name = "map_cie";
            mapCompagnieNode.Text = "Compagnies";
            mapCompagnieNode.ForeColor = Color.HotPink;
            // ------------------------------------------------------
            TreeNode mapProduitsNode = new TreeNode();
            mapProduitsNode.Name = "map_prd";
            mapProduitsNode.Text = "Produits";
            mapProduitsNode.ForeColor = Color.HotPink;
            // ------------------------------------------------------
            TreeNode mapGarantiesNode = new TreeNode();
            mapGarantiesNode.Name = "map_gar";
            mapGarantiesNode.Text = "garanties";
            mapGarantiesNode.ForeColor = Color.HotPink;
            // ------------------------------------------------------
            nodesMappingCSV.Nodes.AddRange(new TreeNode[] {
                mapCompagnieNode,
                mapProduitsNode,
                mapGarantiesNode
            });
            nodes.Add(nodesMappingCSV);
            // ------------------------------------------------------

            // ------------------------------------------------------
            TreeNode nodesEmployee = new TreeNode();
            nodesEmployee.Text = "Employés";
            nodesEmployee.ForeColor = Color.Black;
            // ------------------------------------------------------
            TreeNode mapEmployeeNode = new TreeNode();
            // This leaf opens Synchronisation.JobImportEmployee, a class from another section,
            // unlike every other leaf here.
            mapEmployeeNode.Name = "map_employee";
            mapEmployeeNode.Text = "Employés";
            mapEmployeeNode.ForeColor = Color.DarkGreen;
            // ------------------------------------------------------
            TreeNode mapEmployeeOfficeNode = new TreeNode();
            // Its handler branch creates JobMapAgentsOffices.
            mapEmployeeOfficeNode.Name = "map_employee_office";
            mapEmployeeOfficeNode.Text = "Employés bureaux";
            mapEmployeeOfficeNode.ForeColor = Color.DarkGreen;
            // ------------------------------------------------------
            nodesEmployee.Nodes.AddRange(new TreeNode[] {
                mapEmployeeNode,
                mapEmployeeOfficeNode
            });
            nodes.Add(nodesEmployee);
            // ------------------------------------------------------

            foreach (TreeNode node in nodes)
            {
                treeViewAdmin.Nodes.Add(node);
            }

            // Final size equals the minimum set earlier, so the tree starts at its smallest
            // allowed size.
            treeViewAdmin.Size = new Size(246, 318);
            treeViewAdmin.TabIndex = 1;

            return treeViewAdmin;
        }

        /// <summary>
        /// Each Name check is a separate if, so names must stay distinct; a leaf whose Name matches
        /// none still has ClearParent run and builds nothing.
        /// </summary>
        public void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A right-click, or a click on a group node or its expand glyph, opens nothing and
            // keeps the open screen.
            if (e.Button != MouseButtons.Left || e.Node.Nodes.Count > 0) return;

            // The wait cursor shows while the form is built and is set back at the end of the
            // method.
            Cursor.Current = Cursors.WaitCursor;

            ClassFormStandard formStandard = new ClassFormStandard();
            // The panel is cleared before any name is checked.
            formStandard.ClearParent(StaticVar.tabpageActive);

            // Example: clicking Bureaux gives Name office, so only the JobOffice branch runs; in
            // every branch parent is set before BuildForm.
            if (e.Node.Name == "backup")
            {
                JobBackup jb = new JobBackup();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "devise")
            {
                JobDevise jb = new JobDevise();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "office")
            {
                JobOffice jb = new JobOffice();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "departement")
            {
                JobDepartements jb = new JobDepartements();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "software")
            {
                JobSoftware jb = new JobSoftware();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "officesoftware")
            {
                JobOfficeSoftware jb = new JobOfficeSoftware();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "tables")
            {
                JobTable jb = new JobTable();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "scriptNew")
            {
                JobScript jb = new JobScript();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "map_cie")
            {
                JobMapCompagnie jb = new JobMapCompagnie();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "map_prd")
            {
                JobMapProduits jb = new JobMapProduits();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "map_gar")
            {
                JobMapGaranties jb = new JobMapGaranties();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            if (e.Node.Name == "map_employee_office")
            {
                JobMapAgentsOffices jb = new JobMapAgentsOffices();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            // Matched last although its node is listed first in the Employés group; the order of
            // these checks does not matter because the names differ.
            if (e.Node.Name == "map_employee")
            {
                Synchronisation.JobImportEmployee jb = new Synchronisation.JobImportEmployee();
                jb.parent = StaticVar.tabpageActive;
                jb.BuildForm();
            }
            // Reached after the matching branch or when no name matched, restoring the normal
            // cursor.
            Cursor.Current = Cursors.Default;
        }
    }
}
