using System.Drawing;
using System.Drawing.Drawing2D;
using System.ServiceProcess;
using System.Windows.Forms;

namespace InstallationPackage.Common.Wizard
{
	public partial class ExecutionStatusRow : UserControl
	{
		/// <summary>
		/// Values index imageSet: Initial uses image 0, Running 1, Succeeded 2 and Failed 3, so
		/// adding or reordering members needs the image list changed to match.
		/// </summary>
		public enum ScriptStatus
		{
			Initial,			
			Running,
			Succeeded,
			Failed,
		}

		ScriptStatus _status;
		public event LinkLabelLinkClickedEventHandler LinkClicked;

		public ExecutionStatusRow()
		{
            InitializeComponent();
			_status = ScriptStatus.Initial;
            pictureBoxStatus.Image = imageSet[0];
		}

		void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if(LinkClicked != null) 
				LinkClicked(sender, e);
		}
		public void SetStatus(ScriptStatus status, string data)
		{
			// Repeating the current status does nothing, so a second Failed call never adds a
			// second link for the same error text.
			if(_status != status)
			{
				SuspendLayout();
				try
				{
					switch(status)
					{
						case ScriptStatus.Initial:
							linkLabelError.Visible = false;
							// Clearing links here drops the link of an earlier failure.
							linkLabelError.Links.Clear();
							stopWatch.Stop();
							stopWatch.Visible = false;
							pictureBoxStatus.Image = imageSet[0];
							break;

						case ScriptStatus.Running:
							pictureBoxStatus.Image = imageSet[1];
							stopWatch.Visible = true;
							stopWatch.Start();
							break;

						case ScriptStatus.Succeeded:
							pictureBoxStatus.Image = imageSet[2];
							stopWatch.Stop();
							break;

						case ScriptStatus.Failed:
							pictureBoxStatus.Image = imageSet[3];
							stopWatch.Stop();
							stopWatch.Visible = false;
							linkLabelError.Visible = true;
							// The link spans all of the label text and carries data as its
							// LinkData, which the LinkClicked handler receives. The link of an
							// earlier failure is cleared first (a row may fail again after
							// Running without passing Initial), as two links may not overlap.
							linkLabelError.Links.Clear();
							linkLabelError.Links.Add(0, linkLabelError.Text.Length, data);
							break;
					}
				}
				finally
				{
					ResumeLayout();
				}
				// Set only after the switch completes, so an exception in the layout changes
				// leaves the old status in place.
				_status = status;
			}
		}
		public string ScriptName
		{
			get { return pamLabelScriptName.Text; }
			set { pamLabelScriptName.Text = value; }
		}
	}
}
