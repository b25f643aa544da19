/*
 * Shows a retry/cancel error dialog whose buttons close it with DialogResult.Retry or Cancel. It
 * shows the system error icon at 32 by 32, and on load it takes its title and icon from
 * ConfigManager.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.LpuEnvironment;

namespace Evritra.EvritraPatchUtility.Gui.MessageBoxes {
    public partial class DownloadFailMessageBox : Form{
        public DownloadFailMessageBox() {
            InitializeComponent();
            Icon errorIcon = new Icon(SystemIcons.Error, 32, 32);
            this.pbError.Image = errorIcon.ToBitmap();
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            this.Text = ConfigManager.Title;
            this.Icon = ConfigManager.Icon;
        }
    }
}
