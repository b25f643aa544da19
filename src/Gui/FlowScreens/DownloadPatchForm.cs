/*
 * Wizard screen that downloads the patch on a BackgroundWorker, while progress events move the bar
 * and a 400 ms timer refreshes a statistics label. Loading the form fills the labels, works out
 * the remote and local paths, then starts the timer and the worker. The worker passes the paths,
 * and several fields by reference, to a PatchDownloader; the timer reads those same fields to
 * compute size and speed. On completion, success moves to the install screen, failure offers a
 * limited number of retries, and cancellation leaves navigation to the cancel handler.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;
using System.IO;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Engine;
using Evritra.EvritraPatchUtility.Gui.MessageBoxes;
using Evritra.EvritraPatchUtility.Util.Logging;
using Evritra.EvritraPatchUtility.Core;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens
{
    /// <summary>
    /// Downloads the patch
    /// </summary>
    public class DownloadPatchForm : ChildFormBase
    {
        #region Private Fields
        /// <summary>
        /// Bytes that each counter step is taken to represent when the timer turns counter changes
        /// into a speed.
        /// </summary>
        private const int BUFSIZE = 4096;
        /// <summary>
        /// Reused on each tick to rebuild the statistics text from the template.
        /// </summary>
        private StringBuilder sbStatisticMessage = new StringBuilder();
        /// <summary>
        /// Label template captured at load, with placeholders {0} for downloaded MB, {1} for total
        /// MB and {2} for speed.
        /// </summary>
        private string statisticMessage;
        /// <summary>
        /// Updated by the download through a ref argument; counterAtLastTick keeps its value from
        /// the previous refresh, so the difference gives the steps received per timer interval.
        /// </summary>
        private int counter = 0;
        private int counterAtLastTick = 0;
        private long downloadedBytes = 0;
        private long totalSize = 0;
        /// <summary>
        /// Retry prompts left; starting at 3, up to four download attempts are made before failure
        /// is shown without asking.
        /// </summary>
        private int m_iRetryLimit = 3;
        private string m_serverPath;
        private string m_localPath;
        /// <summary>
        /// Reset before each run and passed by reference to the download; the timer shows
        /// statistics only while it is true.
        /// </summary>
        private bool m_bDownloading = false;
        #endregion
        #region Controls

        /// <summary>
        /// modal GUI extended to accomendate <see cref="DownloadPatchForm"/>
        /// </summary>
        private System.Windows.Forms.Label labelDownloading;
        /// <summary>
        /// modal GUI extended to accomendate <see cref="DownloadPatchForm"/>
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// modal GUI extended to accomendate <see cref="DownloadPatchForm"/>
        /// </summary>
        private System.Windows.Forms.Label labelStatistics;
        /// <summary>
        /// modal GUI extended to accomendate <see cref="DownloadPatchForm"/>
        /// </summary>
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// modal GUI extended to accomendate <see cref="DownloadPatchForm"/>
        /// </summary>
        private System.Windows.Forms.Button btn_CancelDownload;
        private System.Windows.Forms.Timer timerToReportDownloadSpeed;
        #endregion
        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        public DownloadPatchForm()
        {
            InitializeComponent();
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Initializes the labels and paths and starts the download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadPatchForm_Load(object sender, EventArgs e)
        {
            // Order matters: InitializeLabels captures the template and totalSize before the
            // worker passes totalSize on, and the paths must be set before DoWork reads them.
            InitializeLabels();
            SetServerPathAndLocalPath();
            timerToReportDownloadSpeed.Start();
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// A CabFilePath that starts with http (any case, ignoring surrounding spaces) is used
        /// untrimmed as the full URL. Anything else is appended to ConfigManager.ServerPath after a
        /// slash, so sub/fix.cab becomes ServerPath/sub/fix.cab.
        /// </summary>
        private void SetServerPathAndLocalPath()
        {
            string executeFolder = ConfigManager.ExecuteFolder;
            string localExtractFolder = Path.Combine(executeFolder, Constants.TEMPFOLDERNAME);
            // The local file keeps the cab's own file name inside the temp folder under
            // ExecuteFolder; for example, sub/fix.cab is saved as fix.cab there.
            m_localPath = Path.Combine(localExtractFolder, Path.GetFileName(WorkObject.PatchInfo.CabFilePath));

            // if internetLink has "http" in the begining, we will download from the internetLink,
            // otherwise it will download from dollers.
            if (WorkObject.PatchInfo.CabFilePath.Trim().StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                //If Cabfile path in the tag provided in XML contains network path(PatchDownloadMode=Internetlink)
                m_serverPath = WorkObject.PatchInfo.CabFilePath;
            }
            else
            {
                //If Cabfile path in the tag provided in XML contains system file path(PatchDownloadMode=SDA)
                m_serverPath = ConfigManager.ServerPath + "/" + WorkObject.PatchInfo.CabFilePath;
            }
        }

        private void InitializeLabels()
        {
            labelDownloading.Text = labelDownloading.Text.Replace("{0}", WorkObject.PatchInfo.CabFilePath);
            statisticMessage = labelStatistics.Text;
            totalSize = WorkObject.PatchInfo.Size;
            // Shows zeros for downloaded and speed, and the total from the patch metadata; for
            // example, a Size of 5242880 bytes shows 5.00.
            labelStatistics.Text = statisticMessage.Replace("{0}", "0.00").Replace("{1}", string.Format("{0:0.00}", totalSize / 1024.0f / 1024.0f)).Replace("{2}", "0.00");
        }

        private void btn_CancelDownload_Click(object sender, EventArgs e)
        {
            // CancelAsync only requests cancellation, which the worker sees through
            // CancellationPending; the fail screen is shown at once, without waiting for the
            // worker to stop.
            backgroundWorker1.CancelAsync();
            EventLogger.WriteWarning("User cancels downloading the patch.");
            MainForm.Instance.ShowFailResult();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reset on every run because a retry reuses these fields; otherwise the timer would
            // compare against counts from the failed attempt.
            downloadedBytes = 0;
            counter = counterAtLastTick = 0;
            m_bDownloading = false;

            PatchDownloader patchDownloader = new PatchDownloader(
                m_serverPath,
                m_localPath,
                backgroundWorker1);
            try
            {
                // If this throws, e.Result stays null, which the completion handler treats as
                // failure.
                e.Result = patchDownloader.Download(ref totalSize, ref downloadedBytes, ref counter, ref m_bDownloading, e);
            }
            catch (Exception ex)
            {
                EventLogger.WriteException(string.Format("Unknown exception occurred when downloading patch. Error massage: {0}", ex.Message));
            }

            // Marking the run as cancelled makes the completion handler skip all navigation, since
            // the cancel handler has already shown the fail screen.
            if (backgroundWorker1.CancellationPending)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Determines if  <see cref="MainForm.ShowInstallPatchChildForm()"/>
        /// should be invoked or retry the download or return failure box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">event arguments</param>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (timerToReportDownloadSpeed != null)
            {
                timerToReportDownloadSpeed.Stop();
            }
            //cancel upon user request
            if (!e.Cancelled)
            {
                // Result is read only when the run was not cancelled, because reading it from a
                // cancelled run throws; a null or false result counts as failure.
                if (e.Result != null && (bool)e.Result)
                {
                    MainForm.Instance.ShowInstallPatchChildForm();
                }
                else
                {
                    if (m_iRetryLimit > 0)
                    {
                        // Decremented before the prompt, so the count drops even when the user
                        // declines.
                        m_iRetryLimit--;
                        DownloadFailMessageBox box = new DownloadFailMessageBox();
                        if (box.ShowDialog(this) == DialogResult.Retry)
                        {
                            // The timer was stopped above, so it must restart along with the
                            // worker for the retry to show statistics.
                            timerToReportDownloadSpeed.Start();
                            backgroundWorker1.RunWorkerAsync();
                        }
                        else
                        {
                            MainForm.Instance.ShowFailResult();
                        }
                    }
                    else
                    {
                        MainForm.Instance.ShowFailResult();
                    }
                }
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage must lie between the bar's Minimum and Maximum, or setting Value
            // throws.
            this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Refreshes only while downloading and when the counter has moved since the last tick, so
        /// a stalled transfer keeps showing the last speed. Speed is counter steps times BUFSIZE
        /// bytes per Interval ms, shown in KB/s: 50 steps in 400 ms are 50 × 4096 = 204800 bytes, ×
        /// 1000 / 1024 / 400 = 500.00.
        /// </summary>
        private void timerToReportDownloadSpeed_Tick(object sender, EventArgs e)
        {
            //display only after connected  to the server and the file is opened
            if (m_bDownloading && counter != counterAtLastTick)
            {
                sbStatisticMessage.Remove(0,sbStatisticMessage.Length);
                sbStatisticMessage.Append(statisticMessage);
                sbStatisticMessage.Replace("{0}", string.Format("{0:0.00}", downloadedBytes / 1024.0f / 1024.0f));
                sbStatisticMessage.Replace("{1}", string.Format("{0:0.00}", totalSize / 1024.0f / 1024.0f));
                sbStatisticMessage.Replace("{2}", string.Format("{0:0.00}", ((counter - counterAtLastTick) * BUFSIZE * 1000.0f / 1024.0f / timerToReportDownloadSpeed.Interval)));
                    //converting from B/ms per timer isnterval
                counterAtLastTick = counter;
                this.labelStatistics.Text = sbStatisticMessage.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the speed timer, so disposing it also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadPatchForm));
            this.labelDownloading = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelStatistics = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.btn_CancelDownload = new System.Windows.Forms.Button();
            this.timerToReportDownloadSpeed = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // labelDownloading
            // 
            this.labelDownloading.AutoEllipsis = true;
            resources.ApplyResources(this.labelDownloading, "labelDownloading");
            this.labelDownloading.Name = "labelDownloading";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // labelStatistics
            // 
            resources.ApplyResources(this.labelStatistics, "labelStatistics");
            this.labelStatistics.Name = "labelStatistics";
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // btn_CancelDownload
            // 
            resources.ApplyResources(this.btn_CancelDownload, "btn_CancelDownload");
            this.btn_CancelDownload.Name = "btn_CancelDownload";
            this.btn_CancelDownload.UseVisualStyleBackColor = true;
            this.btn_CancelDownload.Click += new System.EventHandler(this.btn_CancelDownload_Click);
            // 
            // timerToReportDownloadSpeed
            // 
            this.timerToReportDownloadSpeed.Interval = 400;
            this.timerToReportDownloadSpeed.Tick += new System.EventHandler(this.timerToReportDownloadSpeed_Tick);
            // 
            // DownloadPatchForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btn_CancelDownload);
            this.Controls.Add(this.labelStatistics);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.labelDownloading);
            this.Name = "DownloadPatchForm";
            this.Load += new System.EventHandler(this.DownloadPatchForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
