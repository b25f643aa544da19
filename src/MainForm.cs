/*
 * Hosts the patch utility's screens as MDI children of one form, showing one screen at a time from
 * a keyed collection built when the form loads. Each Show method closes the current child before
 * showing the next. Closing is refused during install, and a user or Task Manager close before the
 * success screen records a cancel exit code.
 */
using System;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.LpuEnvironment;

namespace Evritra.EvritraPatchUtility
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Created on first read of Instance; the private constructor makes that property the only
        /// way to get a form.
        /// </summary>
        private static MainForm instance;
        private MainForm() { InitializeComponent(); }

        public static MainForm Instance
        {
            get
            {
                if (instance == null) instance = new MainForm();
                return instance;
            }
        }

        /// <summary>
        /// Closing the active child first keeps a single screen visible; the key must be one known
        /// to ChildFormCollection.
        /// </summary>
        internal void ShowPreNotificationChildForm()
        {
            if (this.ActiveMdiChild != null) this.ActiveMdiChild.Close();
            childFormCollection["PRENOTIFICATION"].Show();
        }

        internal void ShowSearchingPatchChildForm()
        {
            if (this.ActiveMdiChild != null) this.ActiveMdiChild.Close();
            childFormCollection["SEARCH"].Show();
        }

        internal void ShowNotificationChildForm()
        {
            if (this.ActiveMdiChild != null) this.ActiveMdiChild.Close();
            childFormCollection["NOTIFICATION"].Show();
        }

        internal void ShowDownloadPatchChildForm()
        {
            if (this.ActiveMdiChild != null) this.ActiveMdiChild.Close();
            childFormCollection["DOWNLOAD"].Show();
        }

        internal void ShowInstallPatchChildForm()
        {
            if (this.ActiveMdiChild != null) this.ActiveMdiChild.Close();
            childFormCollection["INSTALL"].Show();
        }

        internal void ShowSuccessResult()
        {
            if (this.ActiveMdiChild != null) this.ActiveMdiChild.Close();
            childFormCollection["RESULTSUCCESS"].Show();
        }

        internal void ShowFailResult()
        {
            if (this.ActiveMdiChild != null) this.ActiveMdiChild.Close();
            childFormCollection["RESULTFAIL"].Show();
        }

        /// <summary>
        /// Null until mainForm_Load runs, so the Show methods and close handlers rely on the form
        /// having loaded.
        /// </summary>
        private ChildFormCollection childFormCollection;

        private void mainForm_Load(object sender, EventArgs e)
        {
            this.Text = ConfigManager.Title;
            this.Icon = ConfigManager.Icon;
            // Built before any Show call below, since each of them indexes this collection.
            childFormCollection = new ChildFormCollection();
            // With no prompt before searching, go straight to the search screen; after a
            // self-update, skip the pre-notice.
            if (!ConfigManager.AskBeforeSearch)
            {
                ShowSearchingPatchChildForm();
            }
            else
            {
                if (ConfigManager.ContinueAfterSelfUpdate)
                {
                    ShowSearchingPatchChildForm();
                }
                else
                {
                    ShowPreNotificationChildForm();
                }
            }
            
        }

        /// <summary>
        /// Setting Cancel keeps the window open while the install screen is active; on any other
        /// screen the close proceeds.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.ActiveMdiChild == childFormCollection["INSTALL"])
            {
                e.Cancel = true;
            }

        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // On any screen but the success result, a user or Task Manager close sets the exit
            // code to UserCancel; other close reasons leave it unchanged.
            if (this.ActiveMdiChild != childFormCollection["RESULTSUCCESS"])
            {
                if (e.CloseReason == CloseReason.UserClosing||e.CloseReason==CloseReason.TaskManagerClosing)
                {
                    Environment.ExitCode = (int)RetCode.UserCancel;
                }
            }
            
        }
    }
}
