namespace LanneVia.Sync.WinForms.Shared
{
    partial class FormGrid
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormGrid));
            dataGridViewMain = new System.Windows.Forms.DataGridView();
            ExportExcelButton = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)dataGridViewMain).BeginInit();
            ((System.ComponentModel.ISupportInitialize)ExportExcelButton).BeginInit();
            SuspendLayout();
            // 
            // dataGridViewMain
            // 
            dataGridViewMain.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
            dataGridViewMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewMain.Location = new System.Drawing.Point(12, 12);
            dataGridViewMain.Name = "dataGridViewMain";
            dataGridViewMain.Size = new System.Drawing.Size(1212, 621);
            dataGridViewMain.TabIndex = 0;
            // 
            // ExportExcelButton
            // 
            ExportExcelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            ExportExcelButton.BackgroundImage = Properties.Resources.excel;
            ExportExcelButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            ExportExcelButton.Location = new System.Drawing.Point(1141, 646);
            ExportExcelButton.Name = "ExportExcelButton";
            ExportExcelButton.Size = new System.Drawing.Size(83, 83);
            ExportExcelButton.TabIndex = 1;
            ExportExcelButton.TabStop = false;
            ExportExcelButton.Click += ExportExcelButton_Click;
            // 
            // FormGrid
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1236, 741);
            Controls.Add(ExportExcelButton);
            Controls.Add(dataGridViewMain);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MinimumSize = new System.Drawing.Size(949, 558);
            Name = "FormGrid";
            Text = "FormGrid";
            ((System.ComponentModel.ISupportInitialize)dataGridViewMain).EndInit();
            ((System.ComponentModel.ISupportInitialize)ExportExcelButton).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridViewMain;
        private System.Windows.Forms.PictureBox ExportExcelButton;
    }
}
