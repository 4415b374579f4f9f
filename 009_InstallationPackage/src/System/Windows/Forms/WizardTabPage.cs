/*
 * Tab page that records which wizard page it shows and the WizardTabPageClass object handling it.
 */
using System.Windows.Forms;
using SYBEMEX.Installer;

namespace System.Windows.Forms
{
    public class WizardTabPage : TabPage
    {
        #region Properties
        public wizardPages PamInstallationPage { get; set; }
        public InstallationPackage.Common.Wizard.WizardTabPageClass TabPageClass { get; set; }
        #endregion
    }
}
