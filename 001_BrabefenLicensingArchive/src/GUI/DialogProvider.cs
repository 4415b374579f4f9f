/*
 * Static factories return the new-key wizard and proxy setup dialogs typed as plain Form, passing
 * the caller's service provider, and the wizard's key, straight through.
 */
namespace Brabefen.Licensing.Archive.GUI {
    using System.Windows.Forms;

    using Brabefen.Licensing.Core;

    public static class DialogProvider {
        public static Form CreateLicenseWizardDialog(ILicensingDialogServiceProvider serviceProvider, string licenseKey) {

            return new LicenseNewKeyWizard(serviceProvider, licenseKey);
        }

        public static Form CreateProxySetupDialog(ILicensingDialogServiceProvider serviceProvider) {
            return new LicenseProxyDlg(serviceProvider);
        }
    }
}
