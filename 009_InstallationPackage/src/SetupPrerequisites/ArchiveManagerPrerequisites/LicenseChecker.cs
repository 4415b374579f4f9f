/*
 * Checks the product license for the Files or Exchange edition and shows the result as this row's
 * status and text. InitializeLicenseManager must run before any check. It first copies older
 * license registry values into the current key layout when the current key is missing, then builds
 * the SetupLicenseManager once. Later checks and the Validate button both go through
 * ValidateLicense, and the status reaches the UI thread through SetStatus. Registry migration
 * failures are only traced, so license checking still goes ahead.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using SYBEMEX.Installer;
using InstallationPackage.Common.Wizard;
using Brabefen.Licensing.Archive;
using Brabefen.Licensing.Archive.GUI;

namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
    public class LicenseChecker : PrerequisiteItem, IPrerequisiteItem
    {
        #region Nested Enums

        /// <summary>
        /// Records which older registry location supplied the license values. OK is the starting
        /// value, kept only when neither location is found.
        /// </summary>
        private enum RegistryTarget
        {
            OK,
            x32,
            x64HS
        }

        #endregion

        #region Licensing Controls

        private System.Windows.Forms.Button buttonValidate;

        #endregion

        /// <summary>
        /// Created once by InitializeLicenseManager and used by every validation. Until then it is
        /// null, and validation throws into ValidateLicense's catch.
        /// </summary>
        private SetupLicenseManager licMan;

        #region Constructor

        public LicenseChecker()
        {
            this.InitializeComponent();
                       
            this.Title = "Product license";
        }

        #endregion

        /// <summary>
        /// Validates without the wizard, so no parent window handle is needed from the checking
        /// thread.
        /// </summary>
        protected override void CheckPrerequisiteThread()
        {
            this.Refresh();

            ValidateLicense(false);
        }

        /// <summary>
        /// Copies license values from an older key layout into the current one, only when the
        /// current License key does not open. For "fsaPAM" the target host is SOFTWARE. For any
        /// other name it is SOFTWARE\Wow6432Node. Each value is copied with its original registry
        /// value kind.
        /// </summary>
        private void ExchangeFilesEditionRegistryKeyRebranding(String EditionHiveName)
        {
            try
            {
                String HostName = (EditionHiveName == "fsaPAM") ? "SOFTWARE" : "SOFTWARE\\Wow6432Node";
                RegistryKey k = RegistryReflection.ReadRegistryKeyValue(
                    Microsoft.Win32.RegistryHive.LocalMachine, 
                    String.Format(@"{0}\Brabefen\{1}\License", HostName, EditionHiveName));
                // A current License key that already exists means there is nothing to migrate, and
                // the method does nothing else.
                if (k == null)
                {
                    RegistryTarget source = RegistryTarget.OK;
                    RegistryKey regLicenseInfo;

                    // The Wow6432Node location is tried first, so when both older locations exist,
                    // the 32-bit one is the source.
                    if ((regLicenseInfo = RegistryReflection.ReadRegistryKeyValue(
                            Microsoft.Win32.RegistryHive.LocalMachine, 
                            String.Format(@"SOFTWARE\Wow6432Node\Galmetor & Zenvano\{0}\License", EditionHiveName))) != null)
                    { source = RegistryTarget.x32; }
                    else if ((regLicenseInfo = RegistryReflection.ReadRegistryKeyValue(
                            Microsoft.Win32.RegistryHive.LocalMachine, 
                            String.Format(@"SOFTWARE\Galmetor & Zenvano\{0}\License", EditionHiveName))) != null)
                    { source = RegistryTarget.x64HS; }
                   
                    if (regLicenseInfo != null)
                    {
                        // The Files edition also checks the license key named by
                        // StorageSettings.File64Bit (with its HKEY_LOCAL_MACHINE prefix removed).
                        // It migrates only when that key is absent as well.
                        if (EditionHiveName == "fsaPAM")
                        {
                            StorageSettings settings = StorageSettings.File64Bit;
                            using (RegistryKey check64 = 
                                RegistryReflection.ReadRegistryKeyValue(
                                    Microsoft.Win32.RegistryHive.LocalMachine, 
                                    settings.LicenseRegKeyName.Replace("HKEY_LOCAL_MACHINE\\","")))
                            {
                                if (check64 == null)
                                {
                                    // The target is created under SOFTWARE in the 64-bit registry
                                    // view, opened writable.
                                    RegistryKey k64 = RegistryKey.OpenBaseKey(
                                        Microsoft.Win32.RegistryHive.LocalMachine, 
                                        RegistryView.Registry64).OpenSubKey("SOFTWARE", true);
                                    RegistryReflection._createSubKey(k64, String.Format(@"Brabefen\{0}\License", EditionHiveName));
                                    k = RegistryReflection.ReadRegistryKeyValue(
                                        Microsoft.Win32.RegistryHive.LocalMachine, 
                                        String.Format(@"{0}\Brabefen\{1}\License", HostName, EditionHiveName));
                                    if (k != null)
                                    {
                                        foreach (String valueName in regLicenseInfo.GetValueNames())
                                            k.SetValue(valueName, regLicenseInfo.GetValue(valueName), regLicenseInfo.GetValueKind(valueName));
                                    }
                                    // k is reopened at the edition key, one level above License,
                                    // so the older edition key's own values can be copied there
                                    // next.
                                    k = RegistryReflection.ReadRegistryKeyValue(
                                        Microsoft.Win32.RegistryHive.LocalMachine, 
                                        String.Format(@"{0}\Brabefen\{1}", HostName, EditionHiveName));
                                    // The parent source follows the License source: Wow6432Node
                                    // when the source was the 32-bit one, plain SOFTWARE
                                    // otherwise.
                                    using (RegistryKey pamLicenseInfo =
                                        RegistryReflection.ReadRegistryKeyValue(
                                            Microsoft.Win32.RegistryHive.LocalMachine, 
                                            source == RegistryTarget.x32 ?
                                            String.Format(@"SOFTWARE\Wow6432Node\Galmetor & Zenvano\{0}", EditionHiveName) : String.Format(@"SOFTWARE\Galmetor & Zenvano\{0}", EditionHiveName)))
                                    {
                                        if (k != null)
                                        {
                                            if (pamLicenseInfo != null)
                                            {
                                                foreach (String valueName in pamLicenseInfo.GetValueNames())
                                                    k.SetValue(valueName, pamLicenseInfo.GetValue(valueName), pamLicenseInfo.GetValueKind(valueName));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The non-Files branch copies only the License values, not the edition
                            // key's own values.
                            RegistryKey NewLicenseKeyHostRoot = null;
                            // Only a source key whose name contains "Galmetor" is migrated. The
                            // target root opens writable in the 32-bit view.
                            if (regLicenseInfo.Name.Contains("Galmetor"))
                            {
                                NewLicenseKeyHostRoot = RegistryKey.OpenBaseKey(
                                    Microsoft.Win32.RegistryHive.LocalMachine, 
                                    RegistryView.Registry32).OpenSubKey(HostName, true);
                                RegistryReflection._createSubKey(NewLicenseKeyHostRoot, String.Format(@"Brabefen\{0}\License", EditionHiveName));
                                k = RegistryReflection.ReadRegistryKeyValue(
                                    Microsoft.Win32.RegistryHive.LocalMachine, 
                                    String.Format(@"{0}\Brabefen\{1}\License", HostName, EditionHiveName));
                                if (k != null)
                                {
                                    foreach (String valueName in regLicenseInfo.GetValueNames())
                                        k.SetValue(valueName, regLicenseInfo.GetValue(valueName), regLicenseInfo.GetValueKind(valueName));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception z)
            {
                // Any registry error ends the migration quietly. The license manager is still
                // created afterwards.
                Trace.WriteLine(z);
            }
        }

        /// <summary>
        /// Runs its setup only the first time. A later call, even for another product, keeps the
        /// first manager and title. Migration runs before the manager is built, so the manager can
        /// find the license under the current key layout.
        /// </summary>
        public void InitializeLicenseManager(wizardProducts product)
        {
            if (licMan == null)
            {
                // Supplies the licensing user name, password, activation URL and offline
                // activation URL used below.
                PAM.Customization.CustomSettings CustomSettings = new PAM.Customization.CustomSettings();
                CustomSettings.LoadValues();

                this.Title = product == wizardProducts.FilesEdition ? "Archive Manager Files Edition product license"
                                                                    : "Archive Manager Exchange Edition product license";
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                Version licVersion = new Version(currentVersion.Major, currentVersion.Minor, currentVersion.Build, currentVersion.Revision);
                if (product == wizardProducts.FilesEdition)
                {
                    ExchangeFilesEditionRegistryKeyRebranding("fsaPAM");
                }
                else if (product == wizardProducts.ExchangeEdition)
                {
                    ExchangeFilesEditionRegistryKeyRebranding("exchangePAM");
                }
                // Files edition uses 466, File64Bit storage and the unit "GB". Every other product
                // uses 465, Exchange storage and "mailboxes".
                licMan = new SetupLicenseManager(product == wizardProducts.FilesEdition ? 466 : 465, CustomSettings.LicenseUserName, CustomSettings.LicenseUserPass, CustomSettings.LicenseURL, true, licVersion.ToString(), CustomSettings.LicenseOfflineActivationURL, DialogStyle.OfflineActivation,
                                                 product == wizardProducts.FilesEdition ? StorageSettings.File64Bit : StorageSettings.Exchange, product == wizardProducts.FilesEdition ? "GB" : "mailboxes");
            }
        }

        private void ValidateLicense(bool showWizard)
        {
            try
            {
                DateTime expire;
                string statusText;
                // With showWizard false, IntPtr.Zero is passed and ParentForm is not touched. With
                // true, the parent form's handle is used, and the license manager receives the
                // expiry and status text through its out parameters.
                bool isValid = licMan.CheckLicenseForSetup(showWizard, showWizard ? this.ParentForm.Handle : IntPtr.Zero, out expire, out statusText);

                SetStatus(isValid ? CheckStatus.Success : CheckStatus.Failed, statusText);
            }
            catch (Exception ex)
            {
                // On an exception, only a trace is written, and the row's status and text stay as
                // they were.
                Trace.WriteLine("Failed to initialize prerequisites." + ex);
            }
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it calls itself again through Invoke,
        /// so the status and text are always set on the UI thread.
        /// </summary>
        private void SetStatus(CheckStatus checkStatus, string statusText)
        {
            if (this.InvokeRequired == true)
            {
                MethodInvoker mi = delegate
                {
                    this.SetStatus(checkStatus, statusText);
                };

                this.Invoke(mi);
                return;
            }

            this.Status = checkStatus;

            string txt;
            if (checkStatus == CheckStatus.Success)
            {
                txt = "License key is valid for product " ;
            }
            else
            {
                // The manager's status text is appended, so the user sees why the license was
                // rejected.
                txt = "Invalid license key detected: " + statusText;
            }

            SetText(txt);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonValidate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelText
            // 
            this.labelText.Size = new System.Drawing.Size(383, 61);
            this.labelText.Text = "License validation";
            // 
            // buttonValidate
            // 
            this.buttonValidate.BackColor = System.Drawing.Color.Transparent;
            this.buttonValidate.Location = new System.Drawing.Point(54, 63);
            this.buttonValidate.Name = "buttonValidate";
            this.buttonValidate.Size = new System.Drawing.Size(123, 20);
            this.buttonValidate.TabIndex = 90;
            this.buttonValidate.Text = "Validate your license";
            this.buttonValidate.UseVisualStyleBackColor = false;
            this.buttonValidate.Click += new System.EventHandler(this.buttonValidate_Click);
            // 
            // LicenseChecker
            // 
            this.Controls.Add(this.buttonValidate);
            this.Name = "LicenseChecker";
            this.Size = new System.Drawing.Size(545, 84);
            this.Controls.SetChildIndex(this.buttonValidate, 0);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Opens the license wizard, owned by the grandparent control's window, and then validates
        /// again to refresh the row. Any failure, including a missing Parent chain, is traced and
        /// shown in a message box.
        /// </summary>
        private void buttonValidate_Click(object sender, EventArgs e)
        {
           
            try
            {
                licMan.LicenseWizardProvider(this.Parent.Parent.Handle);
                this.ValidateLicense(false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LicenseCheck >> linkLabelValidateLicense_LinkClicked: " + ex);
                MessageBox.Show(this, "Failed to validate your license key.", "Installation wizard", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

    }
}
