namespace LanneVia.Sync.WinForms;

partial class MainForm
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;
	private TabControl tabControlHome;
	private MenuStrip menuStripMain;
	private ToolStripMenuItem toolStripMenuItemFichier;
	private ToolStripMenuItem toolStripMenuItemFichierQuitter;
	private ToolStrip toolStripMain;
	private ToolStripButton toolStripButtonCompta;
	private ToolStripButton toolStripButtonAdmin;
	private ToolStripSeparator toolStripSeparator1;

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
		tabControlHome = new TabControl();
		menuStripMain = new MenuStrip();
		toolStripMenuItemFichier = new ToolStripMenuItem();
		toolStripMenuItemFichierQuitter = new ToolStripMenuItem();
		toolStripMain = new ToolStrip();
		toolStripButtonAdmin = new ToolStripButton();
		toolStripSeparator1 = new ToolStripSeparator();
		toolStripButtonCompta = new ToolStripButton();
		menuStripMain.SuspendLayout();
		toolStripMain.SuspendLayout();
		SuspendLayout();

		tabControlHome.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		tabControlHome.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		tabControlHome.Location = new System.Drawing.Point(14, 85);
		tabControlHome.Margin = new Padding(4, 3, 4, 3);
		tabControlHome.Name = "tabControlHome";
		tabControlHome.SelectedIndex = 0;
		tabControlHome.Size = new System.Drawing.Size(1827, 885);
		tabControlHome.TabIndex = 3;

		menuStripMain.Items.AddRange(new ToolStripItem[] { toolStripMenuItemFichier });
		menuStripMain.Location = new System.Drawing.Point(0, 0);
		menuStripMain.Name = "menuStripMain";
		menuStripMain.Size = new System.Drawing.Size(1855, 24);
		menuStripMain.TabIndex = 4;
		menuStripMain.Text = "menuStrip1";

		toolStripMenuItemFichier.DropDownItems.AddRange(new ToolStripItem[] { toolStripMenuItemFichierQuitter });
		toolStripMenuItemFichier.Name = "toolStripMenuItemFichier";
		toolStripMenuItemFichier.Size = new System.Drawing.Size(54, 20);
		toolStripMenuItemFichier.Text = "Fichier";
		toolStripMenuItemFichierQuitter.Name = "toolStripMenuItemFichierQuitter";
		toolStripMenuItemFichierQuitter.Size = new System.Drawing.Size(111, 22);
		toolStripMenuItemFichierQuitter.Text = "Quitter";
		toolStripMenuItemFichierQuitter.Click += toolStripMenuItemFichierQuitter_Click;

		toolStripMain.GripMargin = new Padding(10);
		toolStripMain.ImageScalingSize = new System.Drawing.Size(40, 40);
		toolStripMain.Items.AddRange(new ToolStripItem[] { toolStripButtonAdmin, toolStripSeparator1, toolStripButtonCompta });
		toolStripMain.Location = new System.Drawing.Point(0, 24);
		toolStripMain.Name = "toolStripMain";
		toolStripMain.Size = new System.Drawing.Size(1855, 47);
		toolStripMain.TabIndex = 5;
		toolStripMain.Text = "toolStripMain";

		AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(1855, 999);
		Controls.Add(toolStripMain);
		Controls.Add(tabControlHome);
		Controls.Add(menuStripMain);
		Icon = LanneVia.Sync.WinForms.Properties.Resources.quaritixWinForm;
		MainMenuStrip = menuStripMain;
		Margin = new Padding(4, 3, 4, 3);
		MinimumSize = new System.Drawing.Size(949, 558);
		Name = "MainForm";
		Text = "Module de comptabilité Quaritix insurances";
		menuStripMain.ResumeLayout(false);
		menuStripMain.PerformLayout();
		toolStripMain.ResumeLayout(false);
		toolStripMain.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
