namespace InstallationPackage
{
    partial class InstallationWizardControl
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
            this.labelSetupsHeader = new System.Windows.Forms.Label();
            this.linkLabelHelpSetups = new System.Windows.Forms.LinkLabel();
            this.panelSmallSetups = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // labelSetupsHeader
            // 
            this.labelSetupsHeader.AutoSize = true;
            this.labelSetupsHeader.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelSetupsHeader.Location = new System.Drawing.Point(23, 19);
            this.labelSetupsHeader.Name = "labelSetupsHeader";
            this.labelSetupsHeader.Size = new System.Drawing.Size(64, 19);
            this.labelSetupsHeader.TabIndex = 26;
            this.labelSetupsHeader.Text = "Setups";
            // 
            // linkLabelHelpSetups
            // 
            this.linkLabelHelpSetups.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelHelpSetups.AutoSize = true;
            this.linkLabelHelpSetups.Location = new System.Drawing.Point(515, 24);
            this.linkLabelHelpSetups.Name = "linkLabelHelpSetups";
            this.linkLabelHelpSetups.Size = new System.Drawing.Size(29, 13);
            this.linkLabelHelpSetups.TabIndex = 33;
            this.linkLabelHelpSetups.TabStop = true;
            this.linkLabelHelpSetups.Text = "Help";
            this.linkLabelHelpSetups.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelHelpSetups_LinkClicked);
            // 
            // panelSmallSetups
            // 
            this.panelSmallSetups.AutoScroll = true;
            this.panelSmallSetups.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSmallSetups.Location = new System.Drawing.Point(0, 56);
            this.panelSmallSetups.Name = "panelSmallSetups";
            this.panelSmallSetups.Size = new System.Drawing.Size(570, 499);
            this.panelSmallSetups.TabIndex = 34;
            // 
            // InstallationWizardControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.panelSmallSetups);
            this.Controls.Add(this.linkLabelHelpSetups);
            this.Controls.Add(this.labelSetupsHeader);
            this.Name = "InstallationWizardControl";
            this.Size = new System.Drawing.Size(570, 555);
            this.Load += new System.EventHandler(this.InstallationWizardControl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelSetupsHeader;
        private System.Windows.Forms.LinkLabel linkLabelHelpSetups;
        private System.Windows.Forms.Panel panelSmallSetups;
    }
}
