/*
 * Installs the patch held in WorkObject.PatchInfo on a background thread while a marquee bar runs.
 * It then moves the main form to the success or failure screen. The worker's boolean result
 * decides which screen comes next.
 */
using System;
using System.ComponentModel;
using System.IO;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.Engine;
using Evritra.EvritraPatchUtility.Gui.MessageBoxes;
using Evritra.EvritraPatchUtility.LpuEnvironment;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens {
    /// <summary>
    /// Installs the downloaded patch
    /// </summary>
    public partial class InstallPatchForm : ChildFormBase {
        public InstallPatchForm() {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            backgroundWorker1.RunWorkerAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e) {
            // The package lies where DownloadPatchForm saved it.
            string localPath = Path.Combine(Path.Combine(ConfigManager.ExecuteFolder, Constants.TEMPFOLDERNAME),
                Path.GetFileName(WorkObject.PatchInfo.CabFilePath));
            e.Result = new PatchInstaller(WorkObject.PatchInfo, localPath).Install();
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // An exception thrown in DoWork arrives as e.Error. Testing it first keeps e.Result
            // from being read, since reading it would rethrow the exception. On failure, the
            // install-failed dialog is shown modally before the fail screen.
            if (e.Error == null && (bool)e.Result) {
                MainForm.Instance.ShowSuccessResult();
            }
            else {
                InstallFailMessageBox box = new InstallFailMessageBox();
                box.ShowDialog(this);
                MainForm.Instance.ShowFailResult();
            }
        }
    }
}
