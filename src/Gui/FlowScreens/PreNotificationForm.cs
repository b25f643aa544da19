/*
 * Asks the first question of the flow, naming the application in its prompt. On yes it can switch
 * off future asking, then opens the patch search screen. On no it exits with the user-cancel code.
 */
using System;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.LpuEnvironment;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens {
    /// <summary>
    /// Asks the user whether to search a patch for the crash
    /// </summary>
    public partial class PreNotificationForm : ChildFormBase {
        public PreNotificationForm() {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Any {0} in the label text is replaced with ConfigManager.TVTAppName; text without it
            // is left as it is.
            labelQuestion.Text = labelQuestion.Text.Replace("{0}", ConfigManager.TVTAppName);
        }

        private void btnYes_Click(object sender, EventArgs e) {
            if (checkBoxNotAsk.Checked) {
                ConfigManager.AskBeforeSearch = false;
            }
            MainForm.Instance.ShowSearchingPatchChildForm();
        }

        private void btnNo_Click(object sender, EventArgs e) {
            Environment.ExitCode = (int)RetCode.UserCancel;
            Application.Exit();
        }
    }
}
