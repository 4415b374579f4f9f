using System.Diagnostics;
using System.Windows.Forms;
using SetupPrerequisites;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Wizard page that checks the prerequisites of the products to install; Next is refused
    /// while a critical prerequisite is missing.
    /// </summary>
    public class Prerequisites : WizardTabPageClass
    {
        public Prerequisites(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        private PrerequisitesControl Control
        {
            get { return GetControlByName("prerequisitesControl") as PrerequisitesControl; }
        }

        public override void Initialize()
        {
            base.Initialize();
            Control.InitializePlugins(ParentControl.MainSetupProducts, ParentControl.InstallationInfo.DatabaseType);
            // The page is already shown: lay out the rows and run the checks now.
            Control.ForceCheck();
        }

        public override bool Validate(bool displayError)
        {
            bool missing = Control.IsCriticalPrerequisiteMissing();
            if (missing && displayError)
            {
                MessageBox.Show("A required prerequisite is missing. Please install it before you continue.", "Prerequisites", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return !missing;
        }
    }
}
