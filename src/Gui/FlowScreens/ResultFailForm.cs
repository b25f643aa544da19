/*
 * Final screen for a failed run. Its two buttons end the whole application, each with a different
 * exit code, so the caller can tell whether the crash should go on to be reported. On load it
 * strips an entry from the main window's system menu so that the flow cannot simply be closed.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Util.Logging;
using Evritra.EvritraPatchUtility.Util.LocalMachine;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens {
    public partial class ResultFailForm : ChildFormBase {
        /// <summary>
        /// Tells RemoveMenu to read nPosition as a zero-based item index rather than a command ID.
        /// </summary>
        private const int MF_BYPOSITION = 0x400;
        public ResultFailForm() {
            InitializeComponent();
            Icon answerIcon = new Icon(SystemIcons.Information, 32, 32);
            this.pbInfo.Image = answerIcon.ToBitmap();
        }

        [DllImport("User32")]
        private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

        [DllImport("User32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("User32")]
        private static extern int GetMenuItemCount(IntPtr hWnd);

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            DisableCloseButton();

        }
        private void DisableCloseButton() {
            // Acts on MainForm.Instance's system menu, not this child form's. It removes the item
            // at index count - 1, the last entry.
            IntPtr hMenu = GetSystemMenu(MainForm.Instance.Handle, false);
            int menuItemCount = GetMenuItemCount(hMenu);
            RemoveMenu(hMenu, menuItemCount - 1, MF_BYPOSITION);
        }

        private void btnNext_Click(object sender, EventArgs e) {
            // ExitCode is set before Application.Exit, so the process ends with this code.
            System.Environment.ExitCode = (int)RetCode.FailAndReportWER;
            Application.Exit();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            System.Environment.ExitCode = (int)RetCode.FailAndSuppressWER;
            Application.Exit();
        }
    }
}
