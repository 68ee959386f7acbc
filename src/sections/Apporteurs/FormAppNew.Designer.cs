namespace LanneVia.Sync.WinForms.Sections.Apporteurs
{
    partial class FormAppNew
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAppNew));
            SuspendLayout();
            // 
            // FormAppNew
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(674, 441);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MinimumSize = new Size(690, 480);
            Name = "FormAppNew";
            Text = "Nouvelle Apporteur";
            ResumeLayout(false);
        }
    }
}
