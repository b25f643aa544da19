/*
 * Presents the patch stored in WorkObject.PatchInfo and lets the user go on to the download screen
 * or quit with the user-cancel exit code.
 */
using System;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.Core;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens {
    /// <summary>
    /// Shows the patch found and asks whether to download and install it
    /// </summary>
    public partial class NotificationForm : ChildFormBase {
        public NotificationForm() {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            PatchInfo patch = WorkObject.PatchInfo;
            // WorkObject.PatchInfo must be non-null when this form loads, or this line throws.
            descriptionPanel1.SetText(patch.Description, patch.Size, patch.ReleaseDate);
        }

        private void btnYes_Click(object sender, EventArgs e) {
            MainForm.Instance.ShowDownloadPatchChildForm();
        }

        private void btnNo_Click(object sender, EventArgs e) {
            Environment.ExitCode = (int)RetCode.UserCancel;
            Application.Exit();
        }
    }
}
