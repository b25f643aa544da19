/*
 * Runs PatchSearcher for WorkObject.CrashInformation on a background thread and picks the next
 * screen from the outcome. A true result leads to the notification screen. A false result or any
 * exception ends at the fail screen. A crash event ID the searcher cannot match is also shown to
 * the user as no patch found.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.Engine;
using Evritra.EvritraPatchUtility.Exceptions;
using Evritra.EvritraPatchUtility.Gui.MessageBoxes;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens {
    /// <summary>
    /// Determines applicability: searches the manifest for a patch of the crash
    /// </summary>
    public partial class SearchingPatchForm : ChildFormBase {
        public SearchingPatchForm() {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            backgroundWorker1.RunWorkerAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e) {
            e.Result = new PatchSearcher(WorkObject.CrashInformation).Search();
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // This check must come before the general e.Error branch, or the no-patch dialog would
            // never be shown for this exception type.
            if (e.Error is WEREventIDNotFoundException) {
                EventLogger.WriteWarning(e.Error.Message);
                NoPatchFoundMessageBox box = new NoPatchFoundMessageBox();
                box.ShowDialog(this);
                MainForm.Instance.ShowFailResult();
            }
            else if (e.Error != null) {
                EventLogger.WriteException(string.Format("Exception occurred when searching the patch. Error message: {0}", e.Error.Message));
                MainForm.Instance.ShowFailResult();
            }
            else if ((bool)e.Result) {
                MainForm.Instance.ShowNotificationChildForm();
            }
            else {
                // A false search result reaches the fail screen with no dialog and no log entry
                // here.
                MainForm.Instance.ShowFailResult();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            Environment.ExitCode = (int)RetCode.UserCancel;
            Application.Exit();
        }
    }
}
