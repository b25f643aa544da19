using System.Drawing;
using System.Windows.Forms;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens
{
	public partial class DescriptionPanel : UserControl
	{
		private Label labelDescription;
		private Label labelReleaseDate;
		private Label labelSize;
		private Label labelUpdateDescription;
		private Label labelUpdateReleaseDate;
		private Label labelUpdateSize;
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DescriptionPanel));
			this.labelDescription = new System.Windows.Forms.Label();
			this.labelReleaseDate = new System.Windows.Forms.Label();
			this.labelSize = new System.Windows.Forms.Label();
			this.labelUpdateDescription = new System.Windows.Forms.Label();
			this.labelUpdateReleaseDate = new System.Windows.Forms.Label();
			this.labelUpdateSize = new System.Windows.Forms.Label();
			this.SuspendLayout();
			resources.ApplyResources(this.labelDescription, "labelDescription");
			this.labelDescription.MaximumSize = new System.Drawing.Size(129, 43);
			this.labelDescription.Name = "labelDescription";
			resources.ApplyResources(this.labelReleaseDate, "labelReleaseDate");
			this.labelReleaseDate.MaximumSize = new System.Drawing.Size(129, 29);
			this.labelReleaseDate.Name = "labelReleaseDate";
			resources.ApplyResources(this.labelSize, "labelSize");
			this.labelSize.MaximumSize = new System.Drawing.Size(129, 29);
			this.labelSize.Name = "labelSize";
			resources.ApplyResources(this.labelUpdateDescription, "labelUpdateDescription");
			this.labelUpdateDescription.Name = "labelUpdateDescription";
			resources.ApplyResources(this.labelUpdateReleaseDate, "labelUpdateReleaseDate");
			this.labelUpdateReleaseDate.Name = "labelUpdateReleaseDate";
			resources.ApplyResources(this.labelUpdateSize, "labelUpdateSize");
			this.labelUpdateSize.Name = "labelUpdateSize";
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.labelUpdateSize);
			this.Controls.Add(this.labelUpdateReleaseDate);
			this.Controls.Add(this.labelUpdateDescription);
			this.Controls.Add(this.labelSize);
			this.Controls.Add(this.labelReleaseDate);
			this.Controls.Add(this.labelDescription);
			resources.ApplyResources(this, "$this");
			this.Name = "DescriptionPanel";
			this.ResumeLayout(false);
		}
	}
}
