namespace InstallationPackage
{
    partial class ToolsWizardControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolsWizardControl));
            this.label5 = new System.Windows.Forms.Label();
            this.labelPAMConfigDesc = new System.Windows.Forms.Label();
            this.labelPAMConfig = new System.Windows.Forms.Label();
            this.linkLabelHelp = new System.Windows.Forms.LinkLabel();
            this.labelLaunchToolsDesc = new System.Windows.Forms.Label();
            this.labelLaunchTools = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBoxPAMConfig = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPAMConfig)).BeginInit();
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(182)))));
            this.label5.Location = new System.Drawing.Point(17, 19);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(53, 19);
            this.label5.TabIndex = 25;
            this.label5.Text = "Tools";
            // 
            // labelPAMConfigDesc
            // 
            this.labelPAMConfigDesc.BackColor = System.Drawing.Color.Transparent;
            this.labelPAMConfigDesc.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelPAMConfigDesc.Location = new System.Drawing.Point(69, 78);
            this.labelPAMConfigDesc.Name = "labelPAMConfigDesc";
            this.labelPAMConfigDesc.Size = new System.Drawing.Size(319, 35);
            this.labelPAMConfigDesc.TabIndex = 23;
            this.labelPAMConfigDesc.Text = "Start the Configuration Tool in order to set all basic configuration parameters for our products.";
            // 
            // labelPAMConfig
            // 
            this.labelPAMConfig.AutoSize = true;
            this.labelPAMConfig.BackColor = System.Drawing.Color.Transparent;
            this.labelPAMConfig.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelPAMConfig.ForeColor = System.Drawing.Color.Blue;
            this.labelPAMConfig.Location = new System.Drawing.Point(69, 58);
            this.labelPAMConfig.Name = "labelPAMConfig";
            this.labelPAMConfig.Size = new System.Drawing.Size(93, 13);
            this.labelPAMConfig.TabIndex = 22;
            this.labelPAMConfig.Text = "Configuration Tool";
            this.labelPAMConfig.Click += new System.EventHandler(this.labelPAMConfig_Click);
            // 
            // linkLabelHelp
            // 
            this.linkLabelHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelHelp.AutoSize = true;
            this.linkLabelHelp.Location = new System.Drawing.Point(516, 24);
            this.linkLabelHelp.Name = "linkLabelHelp";
            this.linkLabelHelp.Size = new System.Drawing.Size(29, 13);
            this.linkLabelHelp.TabIndex = 29;
            this.linkLabelHelp.TabStop = true;
            this.linkLabelHelp.Text = "Help";
            this.linkLabelHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelHelp_LinkClicked);
            // 
            // labelLaunchToolsDesc
            // 
            this.labelLaunchToolsDesc.BackColor = System.Drawing.Color.Transparent;
            this.labelLaunchToolsDesc.Cursor = System.Windows.Forms.Cursors.Default;
            this.labelLaunchToolsDesc.Location = new System.Drawing.Point(69, 151);
            this.labelLaunchToolsDesc.Name = "labelLaunchToolsDesc";
            this.labelLaunchToolsDesc.Size = new System.Drawing.Size(303, 31);
            this.labelLaunchToolsDesc.TabIndex = 31;
            this.labelLaunchToolsDesc.Text = "Start the post installation tasks, which includes publishing Outlook forms and starting the services";
            // 
            // labelLaunchTools
            // 
            this.labelLaunchTools.AutoSize = true;
            this.labelLaunchTools.BackColor = System.Drawing.Color.Transparent;
            this.labelLaunchTools.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelLaunchTools.Enabled = false;
            this.labelLaunchTools.ForeColor = System.Drawing.Color.Blue;
            this.labelLaunchTools.Location = new System.Drawing.Point(69, 131);
            this.labelLaunchTools.Name = "labelLaunchTools";
            this.labelLaunchTools.Size = new System.Drawing.Size(298, 13);
            this.labelLaunchTools.TabIndex = 30;
            this.labelLaunchTools.Text = "Post Installation Tasks for Archive Manager Exchange Edition";
            this.labelLaunchTools.Click += new System.EventHandler(this.labelLaunchTools_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(21, 131);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 32;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBoxPAMConfig
            // 
            this.pictureBoxPAMConfig.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxPAMConfig.Image")));
            this.pictureBoxPAMConfig.Location = new System.Drawing.Point(21, 58);
            this.pictureBoxPAMConfig.Name = "pictureBoxPAMConfig";
            this.pictureBoxPAMConfig.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxPAMConfig.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxPAMConfig.TabIndex = 24;
            this.pictureBoxPAMConfig.TabStop = false;
            // 
            // ToolsWizardControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.labelLaunchToolsDesc);
            this.Controls.Add(this.labelLaunchTools);
            this.Controls.Add(this.linkLabelHelp);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.pictureBoxPAMConfig);
            this.Controls.Add(this.labelPAMConfigDesc);
            this.Controls.Add(this.labelPAMConfig);
            this.Name = "ToolsWizardControl";
            this.Size = new System.Drawing.Size(571, 382);
            this.Load += new System.EventHandler(this.ToolsWizardControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPAMConfig)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.PictureBox pictureBoxPAMConfig;
        private System.Windows.Forms.Label labelPAMConfigDesc;
        private System.Windows.Forms.Label labelPAMConfig;
        protected System.Windows.Forms.LinkLabel linkLabelHelp;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelLaunchToolsDesc;
        private System.Windows.Forms.Label labelLaunchTools;
    }
}
