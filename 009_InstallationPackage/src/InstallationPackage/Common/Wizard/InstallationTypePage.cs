/*
 * Sets up the wizard page that picks the installation type, defaulting it to basic. Initialize
 * sets the shared InstallationInfo flag and checks the matching radio button before base
 * initialization runs. Validate accepts every state of the page.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace InstallationPackage.Common.Wizard
{
    class InstallationTypePage : WizardTabPageClass
    {
        public InstallationTypePage(WizardTabPage ParentControlContainer) : base (ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        public override void Initialize()
        {
            ParentControl.InstallationInfo.BasicInstallation = true;
            RadioButton radioButtonControl = GetControlByName("radioButtonBasic") as RadioButton;
            radioButtonControl.Checked = true;
            base.Initialize();
        }

        public override bool Validate(bool displayError)
        {
            return true;
        }
    }
}
