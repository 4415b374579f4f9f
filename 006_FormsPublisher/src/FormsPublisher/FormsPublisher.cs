/*
 * Window that collects a download folder, a host name and an HTTP/HTTPS choice, then runs a
 * FormsDownloader followed by a Publisher on a background thread. The worker raises its events
 * from that thread. So every handler that touches a control first re-invokes itself on the UI
 * thread, and it does nothing once the window has been disposed. Progress text from both steps is
 * appended to the rich text box, and the final list event turns the Cancel button into Close.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace FormsPublisher
{
	/// <summary>
	/// That class is the main class called in FormsPublisher program. It has a gui which
	/// works together with user, allowing configurations settings and publish forms.
	/// </summary>
	public partial class FormsPublisher : Form
	{
		/// <summary>
		/// Initialize a new instance of FormsPublisher.
		/// </summary>
		public FormsPublisher()
		{
			this.InitializeComponent();

			Console.WriteLine(Environment.UserName);

			// Prefills the default folder under the user's profile; Program uses the same path for
			// silent runs.
			this.w_tb_path.Text = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Roaming\\Brabefen Software\\Archive Manager\\ADDINCACHE\\FormCache";
			this.Protocol = "http";
			this.SetUrl();
			// Shrinks the window so only the settings panel on the left is visible;
			// panelInstallation lies beyond this width until the install click moves it.
			this.Size = new System.Drawing.Size(375, 300);
		}

		/// <summary>
		/// Check whether the download folder has been selected. If it is not selected show a dialog informing the proble.
		/// Check whether the server name has been written. If it is not written show a dialog informing the problem.
		/// Check whether the download folder does not exists. if this occours, then create a new folder.
		/// After this checkings, create a new Thread to begin the publishing process.
		/// </summary>
		private void w_bt_install_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrEmpty(w_tb_path.Text))
			{
				MessageBox.Show("You have to provide download folder for forms", "Download folder for forms is missing", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			if (String.IsNullOrEmpty(this.w_tb_serverName.Text))
			{
				MessageBox.Show("You have to provide Archive Manager hostname or its alias", "Archive Manager hostname is missing", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			if (!Directory.Exists(this.w_tb_path.Text))
				this.CreateFolder();

			this.panelSettings.Visible = false;
			// Moves the progress panel into the visible area in place of the hidden settings
			// panel; the Install button is then disabled so the work cannot be started twice.
			this.panelInstallation.Location = new System.Drawing.Point(12, 12);

			this.w_bt_install.Enabled = false;

			StartPublishing();
		}

		private void CreateFolder()
		{
			Directory.CreateDirectory(this.w_tb_path.Text);
		}

		#region PublishingThread

		private void StartPublishing()
		{
			this.progressBar.Style = ProgressBarStyle.Marquee;

			// The downloader is added before the publisher because Publisher reads the .oft files
			// that FormsDownloader writes into the same folder.
			ProceederList ps = new ProceederList();
			ps.HasBeenPublishingDone += new EventHandler(this.PublishingFinished);

			// Takes the host from the text box directly, not from the ServerName property shown in
			// the URL label.
			FormsDownloader fd = new FormsDownloader(this.w_tb_serverName.Text, this.w_tb_path.Text, this.Protocol);
			fd.DownloadedFinished += new EventHandler(this.SetRichTextBoxLine);

			Publisher p = new Publisher(this.w_tb_path.Text);
			p.PublishingFinished += new EventHandler(this.SetPublishingFinished);

			ps.Add(fd);
			ps.Add(p);

			// A background thread keeps the window responsive and does not keep the process alive
			// once the window closes.
			new Thread(() =>
				{
					ps.Publish();
				}
			) { IsBackground = true }.Start();
		}

		private void PublishingFinished(object sender, EventArgs e)
		{
			if (this.IsDisposed)
				return;

			// Called on the worker thread when the list finishes; it re-enters itself through
			// Invoke so the controls are changed on the UI thread.
			if (this.w_bt_cancel.InvokeRequired)
			{
				this.Invoke(new EventHandler(this.PublishingFinished), new object[] { sender, e });
				return;
			}

			this.SetRichBoxPublisher("\nAll forms done");
			this.HideProgressBar();
			this.w_bt_cancel.Text = "Close";
		}

		private void HideProgressBar()
		{
			if (this.progressBar.InvokeRequired)
			{
				VoidCallback d = new VoidCallback(this.HideProgressBar);
				this.Invoke(d);
			}
			else
			{
				this.progressBar.Hide();
			}
		}

		private void SetPublishingFinished(object sender, EventArgs e)
		{
			this.SetRichBoxPublisher(sender.ToString());
		}

		private void SetRichBoxPublisher(String text)
		{
			if (this.IsDisposed)
				return;

			// Once on the UI thread, the text is appended and the caret is moved to the end, so
			// the box scrolls to the newest line.
			if (this.richTextBox.InvokeRequired)
			{
				SetTextCallback d = new SetTextCallback(this.SetRichBoxPublisher);
				this.Invoke(d, new object[] { text });
			}
			else
			{
				this.richTextBox.Text += text;
				this.richTextBox.SelectionStart = this.richTextBox.Text.Length;
				this.richTextBox.ScrollToCaret();
			}
		}

		/// <summary>
		/// The downloader passes its message as the sender, so ToString yields the text to append.
		/// </summary>
		private void SetRichTextBoxLine(object sender, EventArgs e)
		{
			this.SetRichBox(sender.ToString());
		}

		private void SetRichBox(String text)
		{
			if (this.IsDisposed)
				return;

			if (this.richTextBox.InvokeRequired)
			{
				SetTextCallback d = new SetTextCallback(this.SetRichBox);
				this.Invoke(d, new object[] { text });
			}
			else
			{
				this.richTextBox.Text += text;
				this.richTextBox.SelectionStart = this.richTextBox.Text.Length;
				this.richTextBox.ScrollToCaret();
			}
		}

		#endregion PublishingThread

		#region Getter/Setter

		private string Protocol
		{
			get;
			set;
		}

		private string ServerName
		{
			get;
			set;
		}

		/// <summary>
		/// Must match the path FormsDownloader builds into its URL; otherwise the label shows a
		/// different address from the one requested.
		/// </summary>
		private string ExchangePamWs
		{
			get
			{
				return "/exchangePAMWS/GetForm.aspx";
			}
		}

		#endregion Getter/Setter

		#region GUI events

		/// <summary>
		/// Allow users to select the forms downoaload folder.
		/// </summary>
		private void w_bt_browser_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				this.w_tb_path.Text = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Set the server from textbox.
		/// </summary>
		private void w_tb_serverName_Leave(object sender, EventArgs e)
		{
			// An empty box leaves the last non-empty ServerName in place, so the label keeps
			// showing the previous host.
			if (!String.IsNullOrEmpty(this.w_tb_serverName.Text))
			{
				this.ServerName = this.w_tb_serverName.Text;
				this.SetUrl();
			}
		}

		private void w_cb_https_CheckedChanged(object sender, EventArgs e)
		{
			this.Protocol = this.w_cb_https.Checked ? "https" : "http";
			this.SetUrl();
		}

		private void SetUrl()
		{
			this.w_lb_url.Text = this.Protocol + "://" + this.ServerName + this.ExchangePamWs;
		}

		private void w_bt_cancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void w_tb_serverName_TextChanged(object sender, EventArgs e)
		{
			if (!String.IsNullOrEmpty(this.w_tb_serverName.Text))
			{
				this.ServerName = this.w_tb_serverName.Text;
				this.SetUrl();
			}
		}

		#endregion GUI events

	}
}
