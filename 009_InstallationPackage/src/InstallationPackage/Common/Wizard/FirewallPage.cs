/*
 * Copies the installation's firewall-exceptions flag, as a string, into both the product settings
 * and the HSM settings each time the page is initialized.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using SYBEMEX.Installer;

namespace InstallationPackage.Common.Wizard
{
    class FirewallPage : WizardTabPageClass
    {
        public FirewallPage(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(String.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        public override void Initialize()
        {
            // Base setup runs first, then both settings are overwritten from InstallationInfo, so
            // both stay in step with the same flag value.
            base.Initialize();
            ParentControl.InstallationInfo.ChangeProductSetting("FirewallExceptionsEnabled", ParentControl.InstallationInfo.FirewallExceptionsEnabled.ToString());
            ParentControl.InstallationInfo.ChangeHSMSetting("FirewallExceptionsEnabled", ParentControl.InstallationInfo.FirewallExceptionsEnabled.ToString());
        }
    }
}
