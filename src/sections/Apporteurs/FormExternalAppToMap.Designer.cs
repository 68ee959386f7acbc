namespace LanneVia.Sync.WinForms.Sections.Apporteurs
{
    partial class FormExternalAppToMap
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormExternalAppToMap));
            dataGridViewMain = new DataGridView();
            ExportExcelButton = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)dataGridViewMain).BeginInit();
            ((System.ComponentModel.ISupportInitialize)ExportExcelButton).BeginInit();
            SuspendLayout();
            // 
            // dataGridViewMain
            // 
            dataGridViewMain.AllowUserToAddRows = false;
            dataGridViewMain.AllowUserToDeleteRows = false;
            dataGridViewMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridViewMain.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewMain.Location = new Point(12, 12);
            dataGridViewMain.Name = "dataGridViewMain";
            dataGridViewMain.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridViewMain.Size = new Size(1212, 621);
            dataGridViewMain.TabIndex = 0;
            // 
            // ExportExcelButton
            // 
            ExportExcelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ExportExcelButton.BackgroundImage = Properties.Resources.excel;
            ExportExcelButton.BackgroundImageLayout = ImageLayout.Zoom;
            ExportExcelButton.Location = new Point(1141, 646);
            ExportExcelButton.Name = "ExportExcelButton";
            ExportExcelButton.Size = new Size(83, 83);
            ExportExcelButton.TabIndex = 1;
            ExportExcelButton.TabStop = false;
            ExportExcelButton.Click += ExportExcelButton_Click;
            // 
            // FormExternalAppToMap
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1236, 741);
            Controls.Add(ExportExcelButton);
            Controls.Add(dataGridViewMain);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MinimumSize = new Size(949, 558);
            Name = "FormExternalCieToMap";
            Text = "Mapping des compagnies Externes";
            ((System.ComponentModel.ISupportInitialize)dataGridViewMain).EndInit();
            ((System.ComponentModel.ISupportInitialize)ExportExcelButton).EndInit();
            ResumeLayout(false);
        }

        private DataGridView dataGridViewMain;
        private PictureBox ExportExcelButton;
    }
}
