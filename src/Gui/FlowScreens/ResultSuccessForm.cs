/*
 * Final screen after a successful install; it ends the application with an exit code that tells
 * the caller whether to reboot now or later. When the patch needs no reboot, the load handler
 * hides the reboot choice and shows a single OK button in the cancel button's place.
 */
using System;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.LpuEnvironment;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens
{
    /// <summary>
    /// Display success results after the patch is successfully installed
    /// </summary>
    public class ResultSuccessForm : ChildFormBase
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnReboot;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.PictureBox pbComplete;
        private System.Windows.Forms.Button btnOK;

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
        System.ComponentModel.IContainer components = null;
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResultSuccessForm));
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnReboot = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pbComplete = new System.Windows.Forms.PictureBox();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbComplete)).BeginInit();
            this.SuspendLayout();
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            //
            // btnReboot
            //
            resources.ApplyResources(this.btnReboot, "btnReboot");
            this.btnReboot.Name = "btnReboot";
            this.btnReboot.UseVisualStyleBackColor = true;
            this.btnReboot.Click += new System.EventHandler(this.btnReboot_Click);
            //
            // btnCancel
            //
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // pbComplete
            //
            this.pbComplete.ErrorImage = null;
            this.pbComplete.Image = global::Evritra.EvritraPatchUtility.Properties.Resources.Complete;
            resources.ApplyResources(this.pbComplete, "pbComplete");
            this.pbComplete.InitialImage = null;
            this.pbComplete.Name = "pbComplete";
            this.pbComplete.TabStop = false;
            //
            // btnOK
            //
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // ResultSuccessForm
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pbComplete);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnReboot);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Name = "ResultSuccessForm";
            this.Load += new System.EventHandler(ResultSuccessForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbComplete)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ResultSuccessForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Display information on UI
        /// </summary>
        private void ResultSuccessForm_Load(object sender, EventArgs e)
        {
            // Determine if reboot is needed
            if (null != WorkObject.PatchInfo)
            {
                // When no reboot is needed, the reboot text and both reboot buttons are removed;
                // otherwise, or when PatchInfo is null, the layout from resources stays as it is.
                if (!WorkObject.PatchInfo.NeedReboot)
                {
                    label3.Text = "";
                    btnReboot.Visible = false;
                    btnCancel.Visible = false;
                    btnOK.Visible = true;
                    // OK takes the position of the now hidden cancel button.
                    btnOK.Location = btnCancel.Location;
                }
            }
        }

        private void btnReboot_Click(object sender, EventArgs e)
        {
            // RebootNow tells the caller to restart at once; the other two buttons report
            // RebootLater.
            Environment.ExitCode = (int)LpuEnvironment.ConfigManager.ReturnCode.Success_RebootNow;
            Application.Exit();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Environment.ExitCode = (int)LpuEnvironment.ConfigManager.ReturnCode.Success_RebootLater;
            Application.Exit();
         }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // OK reports the same RebootLater code as Cancel, because OK only appears when no
            // reboot is needed.
            Environment.ExitCode = (int)LpuEnvironment.ConfigManager.ReturnCode.Success_RebootLater;
            Application.Exit();
         }
    }
}
