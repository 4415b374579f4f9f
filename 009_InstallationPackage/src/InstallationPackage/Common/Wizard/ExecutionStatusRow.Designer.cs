namespace InstallationPackage.Common.Wizard
{
	partial class ExecutionStatusRow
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecutionStatusRow));
			this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
			this.linkLabelError = new System.Windows.Forms.LinkLabel();
			this.pamLabelScriptName = new InstallationPackage.Common.Wizard.PamLabel();
			this.stopWatch = new InstallationPackage.Common.Wizard.StopWatch();
			this.imageSet = new InstallationPackage.Common.Wizard.ImageSet(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxStatus
			// 
			this.pictureBoxStatus.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBoxStatus.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxStatus.Name = "pictureBoxStatus";
			this.pictureBoxStatus.Size = new System.Drawing.Size(30, 24);
			this.pictureBoxStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxStatus.TabIndex = 0;
			this.pictureBoxStatus.TabStop = false;
			// 
			// linkLabelError
			// 
			this.linkLabelError.Dock = System.Windows.Forms.DockStyle.Right;
			this.linkLabelError.Location = new System.Drawing.Point(472, 0);
			this.linkLabelError.Name = "linkLabelError";
			this.linkLabelError.Size = new System.Drawing.Size(120, 24);
			this.linkLabelError.TabIndex = 1;
			this.linkLabelError.TabStop = true;
			this.linkLabelError.Text = "Show error details...";
			this.linkLabelError.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.linkLabelError.Visible = false;
			this.linkLabelError.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkClicked);
			// 
			// pamLabelScriptName
			// 
			this.pamLabelScriptName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pamLabelScriptName.Location = new System.Drawing.Point(30, 0);
			this.pamLabelScriptName.Name = "pamLabelScriptName";
			this.pamLabelScriptName.Size = new System.Drawing.Size(382, 24);
			this.pamLabelScriptName.TabIndex = 3;
			this.pamLabelScriptName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// stopWatch
			// 
			this.stopWatch.Dock = System.Windows.Forms.DockStyle.Right;
			this.stopWatch.Elapsed = System.TimeSpan.Parse("00:00:00");
			this.stopWatch.Location = new System.Drawing.Point(412, 0);
			this.stopWatch.Name = "stopWatch";
			this.stopWatch.Size = new System.Drawing.Size(60, 24);
			this.stopWatch.TabIndex = 2;
			this.stopWatch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.stopWatch.Visible = false;
			// 
			// imageSet
			// 
			this.imageSet.Images.AddRange(new System.Drawing.Image[] {
            ((System.Drawing.Image)(resources.GetObject("imageSet.Images"))),
            ((System.Drawing.Image)(resources.GetObject("imageSet.Images1"))),
            ((System.Drawing.Image)(resources.GetObject("imageSet.Images2"))),
            ((System.Drawing.Image)(resources.GetObject("imageSet.Images3")))});
			this.imageSet.ImageSize = new System.Drawing.Size(22, 22);
			// 
			// ExecutionStatusRow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pamLabelScriptName);
			this.Controls.Add(this.stopWatch);
			this.Controls.Add(this.linkLabelError);
			this.Controls.Add(this.pictureBoxStatus);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "ExecutionStatusRow";
			this.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
			this.Size = new System.Drawing.Size(596, 24);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
			this.ResumeLayout(false);

		}

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxStatus;
        private System.Windows.Forms.LinkLabel linkLabelError;
        private InstallationPackage.Common.Wizard.StopWatch stopWatch;
        private PamLabel pamLabelScriptName;
        private ImageSet imageSet;
	}
}
