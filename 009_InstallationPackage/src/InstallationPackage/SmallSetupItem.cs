/*
 * A row control for one extra setup. Name and version, set through their properties, are joined
 * into one bold label, while description and icon go straight to their controls. Clicking Install
 * hands SetupFilePath to Tools.StartProcess with empty arguments.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InstallationPackage
{
    /// <summary>
    /// One additional setup on the SETUPS panel: its icon, name, version and description; the
    /// Install link starts the setup file.
    /// </summary>
    public class SmallSetupItem : UserControl
    {
        private PictureBox pictureBoxSetupIcon;
        private Label labelSetupName;
        private Label labelSetupDescription;
        private LinkLabel linkLabelInstall;
        private string _setupProductName;
        private string _setupProductVersion;

        public SmallSetupItem()
        {
            InitializeComponent();
        }

        public string SetupProductName
        {
            get { return _setupProductName; }
            set { _setupProductName = value; UpdateName(); }
        }

        public string SetupProductVersion
        {
            get { return _setupProductVersion; }
            set { _setupProductVersion = value; UpdateName(); }
        }

        public string SetupProductDescription
        {
            get { return labelSetupDescription.Text; }
            set { labelSetupDescription.Text = value; }
        }

        public string SetupFilePath { get; set; }

        public Image SetupIcon
        {
            get { return pictureBoxSetupIcon.Image; }
            set { pictureBoxSetupIcon.Image = value; }
        }

        private void UpdateName()
        {
            // Trim drops the separating space when one part is missing: name "Tools" with a null
            // version gives "Tools". Both setters call this, so the order in which they are set
            // does not matter.
            labelSetupName.Text = string.Format("{0} {1}", _setupProductName, _setupProductVersion).Trim();
        }

        private void linkLabelInstall_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Tools.StartProcess(SetupFilePath, "");
        }

        private void InitializeComponent()
        {
            this.pictureBoxSetupIcon = new PictureBox();
            this.labelSetupName = new Label();
            this.labelSetupDescription = new Label();
            this.linkLabelInstall = new LinkLabel();
            this.SuspendLayout();
            this.pictureBoxSetupIcon.Location = new Point(10, 10);
            this.pictureBoxSetupIcon.Name = "pictureBoxSetupIcon";
            this.pictureBoxSetupIcon.Size = new Size(32, 32);
            this.pictureBoxSetupIcon.SizeMode = PictureBoxSizeMode.StretchImage;
            this.labelSetupName.AutoSize = true;
            this.labelSetupName.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.labelSetupName.Location = new Point(52, 10);
            this.labelSetupName.Name = "labelSetupName";
            this.labelSetupDescription.Location = new Point(52, 28);
            this.labelSetupDescription.Name = "labelSetupDescription";
            this.labelSetupDescription.Size = new Size(420, 30);
            this.linkLabelInstall.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.linkLabelInstall.AutoSize = true;
            this.linkLabelInstall.Location = new Point(490, 10);
            this.linkLabelInstall.Name = "linkLabelInstall";
            this.linkLabelInstall.Text = "Install";
            this.linkLabelInstall.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelInstall_LinkClicked);
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.linkLabelInstall);
            this.Controls.Add(this.labelSetupDescription);
            this.Controls.Add(this.labelSetupName);
            this.Controls.Add(this.pictureBoxSetupIcon);
            this.Name = "SmallSetupItem";
            this.Size = new Size(550, 64);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
