/*
 * Base dialog form with no controls of its own: fixed border, window background colour, no
 * minimize or maximize box, and hidden from the taskbar. Its remaining layout and text come from
 * its resources. The Obsolete attribute carries a message pointing error reporting to an error
 * result form instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evritra.EvritraPatchUtility.Gui
{
     [Obsolete("Due to design change, an error result form should be used in case of error, error messages are no longer used.")]
    public class LPUMessageBoxBase : Form
    {
        private System.ComponentModel.IContainer components = null;

        public LPUMessageBoxBase()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, before the base form
            // cleans up.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LPUMessageBoxBase));
            this.SuspendLayout();
            // 
            // LPUMessageBoxBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LPUMessageBoxBase";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        #endregion
    }
}
