/*
 * A fixed panel: a header built from "Welcome to " and the installer name resource, coloured after
 * InitializeComponent creates it, above a label describing the four menu entries.
 */
using System.Drawing;
using System.Windows.Forms;
using InstallationPackage.Properties;

namespace InstallationPackage
{
    /// <summary>
    /// The WELCOME panel of the main page: the product name and what the menu entries do.
    /// </summary>
    public class WelcomeWizardControl : UserControl
    {
        private Label labelWelcomeHeader;
        private Label labelWelcomeText;

        public WelcomeWizardControl()
        {
            InitializeComponent();
            labelWelcomeHeader.Text = "Welcome to " + Resources.InstallerNameBrabefen;
            labelWelcomeHeader.ForeColor = ColorTranslator.FromHtml("#006AA8");
        }

        private void InitializeComponent()
        {
            this.labelWelcomeHeader = new Label();
            this.labelWelcomeText = new Label();
            this.SuspendLayout();
            this.labelWelcomeHeader.AutoSize = true;
            this.labelWelcomeHeader.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            this.labelWelcomeHeader.Location = new Point(23, 19);
            this.labelWelcomeHeader.Name = "labelWelcomeHeader";
            this.labelWelcomeText.Location = new Point(26, 56);
            this.labelWelcomeText.Name = "labelWelcomeText";
            this.labelWelcomeText.Size = new Size(520, 200);
            this.labelWelcomeText.Text = "PLANNING lists what the installation needs.\r\n\r\n" +
                "INSTALLATION installs, upgrades or repairs the components found on this medium.\r\n\r\n" +
                "TOOLS starts the configuration tool and the post installation tasks.\r\n\r\n" +
                "SETUPS lists the additional setups on this medium.";
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.labelWelcomeText);
            this.Controls.Add(this.labelWelcomeHeader);
            this.Name = "WelcomeWizardControl";
            this.Size = new Size(570, 555);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
