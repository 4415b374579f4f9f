namespace FormsPublisher
{
	partial class FormsPublisher
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormsPublisher));
			this.w_bt_install = new System.Windows.Forms.Button();
			this.w_bt_cancel = new System.Windows.Forms.Button();
			this.panelSettings = new System.Windows.Forms.Panel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.w_lb_downloadPath = new System.Windows.Forms.Label();
			this.w_tb_path = new System.Windows.Forms.TextBox();
			this.w_bt_browser = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.w_lb_url = new System.Windows.Forms.Label();
			this.w_cb_https = new System.Windows.Forms.CheckBox();
			this.w_lb_serverName = new System.Windows.Forms.Label();
			this.w_tb_serverName = new System.Windows.Forms.TextBox();
			this.panelInstallation = new System.Windows.Forms.Panel();
			this.richTextBox = new System.Windows.Forms.RichTextBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.panelSettings.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panelInstallation.SuspendLayout();
			this.SuspendLayout();
			// 
			// w_bt_install
			// 
			this.w_bt_install.Location = new System.Drawing.Point(281, 241);
			this.w_bt_install.Name = "w_bt_install";
			this.w_bt_install.Size = new System.Drawing.Size(75, 23);
			this.w_bt_install.TabIndex = 5;
			this.w_bt_install.Text = "Install";
			this.w_bt_install.UseVisualStyleBackColor = true;
			this.w_bt_install.Click += new System.EventHandler(this.w_bt_install_Click);
			// 
			// w_bt_cancel
			// 
			this.w_bt_cancel.Location = new System.Drawing.Point(200, 241);
			this.w_bt_cancel.Name = "w_bt_cancel";
			this.w_bt_cancel.Size = new System.Drawing.Size(75, 23);
			this.w_bt_cancel.TabIndex = 6;
			this.w_bt_cancel.Text = "Cancel";
			this.w_bt_cancel.UseVisualStyleBackColor = true;
			this.w_bt_cancel.Click += new System.EventHandler(this.w_bt_cancel_Click);
			// 
			// panelSettings
			// 
			this.panelSettings.Controls.Add(this.groupBox2);
			this.panelSettings.Controls.Add(this.groupBox1);
			this.panelSettings.Location = new System.Drawing.Point(5, 5);
			this.panelSettings.Name = "panelSettings";
			this.panelSettings.Size = new System.Drawing.Size(360, 225);
			this.panelSettings.TabIndex = 5;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.w_lb_downloadPath);
			this.groupBox2.Controls.Add(this.w_tb_path);
			this.groupBox2.Controls.Add(this.w_bt_browser);
			this.groupBox2.Location = new System.Drawing.Point(6, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(348, 96);
			this.groupBox2.TabIndex = 8;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Download folder for forms";
			// 
			// w_lb_downloadPath
			// 
			this.w_lb_downloadPath.AutoSize = true;
			this.w_lb_downloadPath.Location = new System.Drawing.Point(9, 28);
			this.w_lb_downloadPath.Name = "w_lb_downloadPath";
			this.w_lb_downloadPath.Size = new System.Drawing.Size(39, 13);
			this.w_lb_downloadPath.TabIndex = 6;
			this.w_lb_downloadPath.Text = "Folder:";
			// 
			// w_tb_path
			// 
			this.w_tb_path.BackColor = System.Drawing.SystemColors.Window;
			this.w_tb_path.Location = new System.Drawing.Point(70, 25);
			this.w_tb_path.Name = "w_tb_path";
			this.w_tb_path.ReadOnly = true;
			this.w_tb_path.Size = new System.Drawing.Size(259, 20);
			this.w_tb_path.TabIndex = 4;
			// 
			// w_bt_browser
			// 
			this.w_bt_browser.Location = new System.Drawing.Point(254, 55);
			this.w_bt_browser.Name = "w_bt_browser";
			this.w_bt_browser.Size = new System.Drawing.Size(75, 23);
			this.w_bt_browser.TabIndex = 3;
			this.w_bt_browser.Text = "Browse";
			this.w_bt_browser.UseVisualStyleBackColor = true;
			this.w_bt_browser.Click += new System.EventHandler(this.w_bt_browser_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.w_lb_url);
			this.groupBox1.Controls.Add(this.w_cb_https);
			this.groupBox1.Controls.Add(this.w_lb_serverName);
			this.groupBox1.Controls.Add(this.w_tb_serverName);
			this.groupBox1.Location = new System.Drawing.Point(6, 109);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(348, 111);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Archive Manager web service settings";
			// 
			// w_lb_url
			// 
			this.w_lb_url.AutoEllipsis = true;
			this.w_lb_url.Location = new System.Drawing.Point(9, 82);
			this.w_lb_url.Name = "w_lb_url";
			this.w_lb_url.Size = new System.Drawing.Size(320, 15);
			this.w_lb_url.TabIndex = 7;
			// 
			// w_cb_https
			// 
			this.w_cb_https.AutoSize = true;
			this.w_cb_https.Location = new System.Drawing.Point(9, 54);
			this.w_cb_https.Name = "w_cb_https";
			this.w_cb_https.Size = new System.Drawing.Size(289, 17);
			this.w_cb_https.TabIndex = 2;
			this.w_cb_https.Text = "Connect to Archive Manager web service using HTTPS";
			this.w_cb_https.UseVisualStyleBackColor = true;
			this.w_cb_https.CheckedChanged += new System.EventHandler(this.w_cb_https_CheckedChanged);
			// 
			// w_lb_serverName
			// 
			this.w_lb_serverName.AutoSize = true;
			this.w_lb_serverName.Location = new System.Drawing.Point(9, 25);
			this.w_lb_serverName.Name = "w_lb_serverName";
			this.w_lb_serverName.Size = new System.Drawing.Size(58, 13);
			this.w_lb_serverName.TabIndex = 6;
			this.w_lb_serverName.Text = "Hostname:";
			// 
			// w_tb_serverName
			// 
			this.w_tb_serverName.Location = new System.Drawing.Point(70, 22);
			this.w_tb_serverName.Name = "w_tb_serverName";
			this.w_tb_serverName.Size = new System.Drawing.Size(259, 20);
			this.w_tb_serverName.TabIndex = 1;
			this.w_tb_serverName.TextChanged += new System.EventHandler(this.w_tb_serverName_TextChanged);
			this.w_tb_serverName.Leave += new System.EventHandler(this.w_tb_serverName_Leave);
			// 
			// panelInstallation
			// 
			this.panelInstallation.Controls.Add(this.richTextBox);
			this.panelInstallation.Controls.Add(this.progressBar);
			this.panelInstallation.Location = new System.Drawing.Point(392, 5);
			this.panelInstallation.Name = "panelInstallation";
			this.panelInstallation.Size = new System.Drawing.Size(358, 225);
			this.panelInstallation.TabIndex = 5;
			// 
			// richTextBox
			// 
			this.richTextBox.Location = new System.Drawing.Point(3, 38);
			this.richTextBox.Name = "richTextBox";
			this.richTextBox.Size = new System.Drawing.Size(348, 187);
			this.richTextBox.TabIndex = 7;
			this.richTextBox.Text = "";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(3, 12);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(348, 20);
			this.progressBar.TabIndex = 8;
			// 
			// FormsPublisher
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(762, 277);
			this.Controls.Add(this.panelInstallation);
			this.Controls.Add(this.panelSettings);
			this.Controls.Add(this.w_bt_cancel);
			this.Controls.Add(this.w_bt_install);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "FormsPublisher";
			this.Text = "Forms Publisher";
			this.panelSettings.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panelInstallation.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button w_bt_install;
		private System.Windows.Forms.Button w_bt_cancel;
		private System.Windows.Forms.Panel panelSettings;
		private System.Windows.Forms.Panel panelInstallation;
		private System.Windows.Forms.RichTextBox richTextBox;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label w_lb_downloadPath;
		private System.Windows.Forms.TextBox w_tb_path;
		private System.Windows.Forms.Button w_bt_browser;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox w_cb_https;
		private System.Windows.Forms.Label w_lb_serverName;
		private System.Windows.Forms.TextBox w_tb_serverName;
		private System.Windows.Forms.Label w_lb_url;
	}
}
