/*
 * Drives the Tools page of the wizard. On Load it locates the configuration tool and the
 * post-installation launcher, and enables each link only when its path was found. Clicking a link
 * starts that program, and the help link runs the help setup.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using InstallationPackage.Common;
using SYBEMEX.Installer;


namespace InstallationPackage
{
    public partial class ToolsWizardControl : UserControl
    {
        #region Properties
        private string PAMConfig { get; set; }

        private string LaunchTool { get; set; }

        #endregion


        public ToolsWizardControl()
        {
            InitializeComponent();
        }

        #region Methods
        private void ToolsWizardControl_Load(object sender, EventArgs e)
        {
            string configPath = string.Empty;
            // The label's enabled state is the result of the path lookup, so a missing
            // configuration tool leaves the link disabled.
            labelPAMConfig.Enabled = Tools.PamConfigPath(ref configPath);
            PAMConfig = configPath;

            string installationPath = string.Empty;
            // The launcher path is built under the ExchangeEdition install folder. The designer
            // disables this link, and it is enabled only when that folder is known.
            SpecialTools.InstallationLocationForInstalledComponent(wizardProducts.ExchangeEdition, ref installationPath);
            if (!string.IsNullOrEmpty(installationPath))
            {
                LaunchTool = string.Format(@"{0}{1}", installationPath, @"\Tools\LaunchTools\LaunchTools.exe");
                labelLaunchTools.Enabled = true;
            }
            label5.ForeColor = ColorTranslator.FromHtml("#006AA8");

            // Set in the Tools page a correct description
            labelLaunchTools.Text = "Post Installation Tasks for Archive Manager Exchange Edition";
            
        }
        
        private void labelPAMConfig_Click(object sender, EventArgs e)
        {
            Tools.StartProcess(PAMConfig, "");
        }

        private void labelLaunchTools_Click(object sender, EventArgs e)
        {
            Tools.StartProcess(LaunchTool, "");
        }

        private void linkLabelHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Tools.RunHelpSetup();
        }
        #endregion
    }
}
