namespace Evritra.EvritraPatchUtility.Gui.MessageBoxes {
    partial class InstallFailMessageBox {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallFailMessageBox));
            this.labelFailToInstall = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.pbError = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).BeginInit();
            this.SuspendLayout();
            // 
            // labelFailToInstall
            // 
            resources.ApplyResources(this.labelFailToInstall, "labelFailToInstall");
            this.labelFailToInstall.Name = "labelFailToInstall";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // pbError
            // 
            resources.ApplyResources(this.pbError, "pbError");
            this.pbError.Name = "pbError";
            this.pbError.TabStop = false;
            // 
            // InstallFailMessageBox
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.pbError);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.labelFailToInstall);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallFailMessageBox";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labelFailToInstall;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.PictureBox pbError;
    }
}
