using System.Windows.Forms;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens
{
    /// <summary>
    /// A step screen of LPU, shown inside the main form
    /// </summary>
    public class ChildFormBase : Form
    {
        public ChildFormBase()
        {
            this.MdiParent = MainForm.Instance;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ControlBox = false;
            this.Dock = DockStyle.Fill;
        }
    }
}
