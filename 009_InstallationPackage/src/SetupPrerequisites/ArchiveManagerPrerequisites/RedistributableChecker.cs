/*
 * Checks that the Visual C++ runtimes required by the selected products are present, and can
 * install the missing ones. Initialize stores the product list. Each check then probes fixed
 * registry keys, by presence alone or by comparing a Version value, and fills a shared list of
 * missing package names. That list sets the row status, the text and the Install button. The
 * Install button later walks the same list: it runs each bundled installer silently, one at a
 * time, and sorts the exit codes into success, reboot, newer version or error. It then shows
 * either a success label or a collected error message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SYBEMEX.Installer;
using InstallationPackage.Common.Wizard;

namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
    public class RedistributableChecker : PrerequisiteItem, IPrerequisiteItem
    {
        #region Installation controls

        private System.Windows.Forms.Button buttonInstall;

        private System.Windows.Forms.Label labelInstallationSuccess;
        /// <summary>
        /// Names of required packages found absent or too old. It is cleared at the start of each
        /// check and read by the installer. A name appears at most once, even when several products
        /// require it.
        /// </summary>
        List<string> _missingCppPackageList = new List<string>();
        /// <summary>
        /// Names of required packages found present and current. Entries are only added, and only
        /// once each.
        /// </summary>
        List<string> _installedCppPackageList = new List<string>();

        #endregion

        private System.Windows.Forms.ProgressBar progressBarInstall;
        /// <summary>
        /// Set by Initialize. It must be set before the first check, because the check reads it
        /// inside its try block.
        /// </summary>
        List<wizardProducts> _products;
        #region Constructor

        public RedistributableChecker()
        {
            this.InitializeComponent();

            this.Title = "Visual C++ Redistributable Packages";
        }

        #endregion
        /// <summary>
        /// Refreshes the control before the check, then delegates to
        /// ValidateRedistributablePackages.
        /// </summary>
        protected override void CheckPrerequisiteThread()
        {
            this.Refresh();

            ValidateRedistributablePackages();
        }
        /// <summary>
        /// Rebuilds the missing-package list for every selected product, then sets status, button
        /// state and text. Probe errors, such as a Version value that System.Version cannot parse,
        /// land in the catch and show an error box.
        /// </summary>
        private void ValidateRedistributablePackages()
        {
            string txt = "";

            try
            {
                // This return skips the text update at the end, so a row already marked Success
                // keeps its current text.
                if (this.Status == CheckStatus.Success) { Parent.Refresh(); return; }

                // The missing list is built afresh on each check, so a runtime installed since the
                // last check no longer counts as missing. The blocks below only add to the lists.
                this._missingCppPackageList.Clear();
                // Each product block probes its own runtimes. Shared ones, such as 2010 x86, are
                // probed once per block but recorded only once.
                if (_products.Contains(wizardProducts.HSM))
                {
                    //VC++ 2005 SP1 x86
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{710f4c1c-cc18-4c49-8cbf-51240c89a1a2}\",
                        "2005 SP1 x86", RegistryView.Registry32);
                    //VC++ 2010 x64
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64\",
                        "2010 x64", "10.0.30319.01", RegistryView.Registry32);
                    //VC++ 2010 x86
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86\",
                        "2010 x86", "10.0.30319.01", RegistryView.Registry32);
                }

                // 2010 entries are compared by version in the 32-bit view, while 2012 x64 is a
                // presence test in the 64-bit view.
                if (_products.Contains(wizardProducts.IMAP))
                {
                    //VC++ 2010 x64, VC++ 2010 x86, VC++ 2012 x64
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64\",
                        "2010 x64", "10.0.30319.01", RegistryView.Registry32);
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86\",
                        "2010 x86", "10.0.30319.01", RegistryView.Registry32);
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{A2CB1ACB-94A2-32BA-A15E-7D80319F7589}\",
                        "2012 x64", RegistryView.Registry64);
                }

                if (_products.Contains(wizardProducts.SMTP))
                {
                    ////VC++ 2012 32bit
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{2F73A7B2-E50E-39A6-9ABC-EF89E4C62E36}\",
                        "2012 x86", RegistryView.Registry32);
                    ////VC++ 2012 64bit 
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{A2CB1ACB-94A2-32BA-A15E-7D80319F7589}\",
                        "2012 x64", RegistryView.Registry64);
                }

                if (_products.Contains(wizardProducts.Search))
                {
                    //VC++ 2010 x86
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86\",
                        "2010 x86", "10.0.30319.01", RegistryView.Registry32);
                    //VC++ 2010 SP1 x64
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}\",
                        "2010 SP1 x64", RegistryView.Registry64);
                }

                if (_products.Contains(wizardProducts.FilesEdition))
                {
                    ////VC++ 2008 SP1 x64
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5FCE6D76-F5DC-37AB-B2B8-22AB8CEDB1D4}\",
                        "2008 SP1 x64", RegistryView.Registry64);
                    //VC++ 2010 x64
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64\",
                        "2010 x64", "10.0.30319.01", RegistryView.Registry32);
                    //VC++ 2010 x86
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86\",
                        "2010 x86", "10.0.30319.01", RegistryView.Registry32);
                    //VC++ 2013 x64
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x64\",
                        "2013 x64", "12.0.21005.01", RegistryView.Registry32);
                }

                if (_products.Contains(wizardProducts.ExchangeEdition))
                {
                    ////VC++ x86 2008 SP1
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{FF66E9F6-83E7-3A3E-AF14-8DE9A809A6A4}\",
                        "2008 SP1 x86", RegistryView.Registry32);
                    //VC++ 2010 x64
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64\",
                        "2010 x64", "10.0.30319.01", RegistryView.Registry32);
                    //VC++ 2010 x86
                    checkWithVersionCompareRP(@"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86\",
                        "2010 x86", "10.0.30319.01", RegistryView.Registry32);
                    //VC++ 2012 x86
                    checkEasyRP(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{2F73A7B2-E50E-39A6-9ABC-EF89E4C62E36}\",
                        "2012 x86", RegistryView.Registry32);

                }

                // No missing entries means Success, and Install is disabled because there is
                // nothing to install.
                if (_missingCppPackageList.Count == 0)
                {
                    this.Status = CheckStatus.Success;
                    buttonInstall.Enabled = false;
                    txt = "Visual C++ Redistributable Package was detected.";
                }
                else
                {
                    this.Status = CheckStatus.Failed;
                    buttonInstall.Enabled = true;
                    txt = "Some required packages are missing from the computer. Please install the required version of Redistributable Packages: ";
                    if (_missingCppPackageList.Count > 0)
                    {
                        // Joins the names with ", " and no trailing separator. With the list
                        // ["2010 x86", "2012 x64"], the text ends "...Packages: 2010 x86, 2012
                        // x64".
                        for (int i = 0; i < _missingCppPackageList.Count - 1; i++)
                        {
                            txt += _missingCppPackageList[i] + ", ";
                        }
                        txt += _missingCppPackageList[_missingCppPackageList.Count - 1];
                    }
                }               
            }
            catch (Exception ex)
            {
                // The error is traced and shown. The label update below still runs afterwards.
                System.Diagnostics.Trace.WriteLine("Failed to initialize prerequisites." + ex);
                MessageBox.Show(ex.Message, "Visual C++ Redistributable Pacakage Checking Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Invoke runs SetText on the control's UI thread.
            SetTextCallback d = new SetTextCallback(SetText);
            this.Invoke(d, new object[] { txt });
        }

        /// <summary>
        /// Presence test only: the package counts as installed when the key opens in the given
        /// registry view, whatever its contents. Both the key and the base key are closed before
        /// returning.
        /// </summary>
        private void checkEasyRP(string regKeyPath, string packageName, RegistryView regBitness)
        {
            // The view decides which registry branch the key path is read from, so a 64-bit
            // package is looked up in the 64-bit view.
            RegistryKey regBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regBitness);
            RegistryKey packageKey = regBase.OpenSubKey(regKeyPath);

            if (packageKey == null)
            {
                if (!this._missingCppPackageList.Contains(packageName))
                {
                    this._missingCppPackageList.Add(packageName);
                }
            }
            else
            {
                if (!this._installedCppPackageList.Contains(packageName))
                {
                    this._installedCppPackageList.Add(packageName);
                }
                packageKey.Close();
            }
            regBase.Close();
        }

        /// <summary>
        /// Treats the package as missing when the key is absent, when it has no Version value, or
        /// when that version is lower than packageVersion. Otherwise it counts as installed.
        /// </summary>
        private void checkWithVersionCompareRP(string regKeyPath, string packageName, string packageVersion, RegistryView regBitness)
        {
            RegistryKey regBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, regBitness);
            RegistryKey packageKey = regBase.OpenSubKey(regKeyPath);

            if (packageKey == null)
            {
                if (!this._missingCppPackageList.Contains(packageName))
                {
                    this._missingCppPackageList.Add(packageName);
                }
            }
            else
            {
                if (packageKey.GetValue("Version") == null)
                {
                    if (!this._missingCppPackageList.Contains(packageName))
                    {
                        this._missingCppPackageList.Add(packageName);
                    }
                }
                else
                {
                    // A leading 'v' is removed before parsing. "v10.0.40219.325" becomes
                    // 10.0.40219.325, which is not lower than 10.0.30319.01 (parsed as
                    // 10.0.30319.1), so the package counts as installed.
                    System.Version installedVersion = new System.Version(packageKey.GetValue("Version").ToString().TrimStart('v'));

                    // CompareTo goes part by part, major first. 10.0.30000.0 against 10.0.30319.1
                    // is lower at the build part, so that package is added to the missing list.
                    if (installedVersion.CompareTo(new System.Version(packageVersion)) < 0)
                    {
                        if (!this._missingCppPackageList.Contains(packageName))
                        {
                            this._missingCppPackageList.Add(packageName);
                        }
                    }
                    else
                    {
                        if (!this._installedCppPackageList.Contains(packageName))
                        {
                            this._installedCppPackageList.Add(packageName);
                        }
                    }
                }
                packageKey.Close();
            }
            regBase.Close();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonInstall = new System.Windows.Forms.Button();
            this.progressBarInstall = new System.Windows.Forms.ProgressBar();
            this.labelInstallationSuccess = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Size = new System.Drawing.Size(513, 23);
            // 
            // labelText
            // 
            this.labelText.Size = new System.Drawing.Size(513, 67);
            this.labelText.Text = "Visual C++ Redistributable Package validation";
            // 
            // buttonInstall
            // 
            this.buttonInstall.BackColor = System.Drawing.Color.Transparent;
            this.buttonInstall.Location = new System.Drawing.Point(54, 67);
            this.buttonInstall.Name = "buttonInstall";
            this.buttonInstall.Size = new System.Drawing.Size(123, 20);
            this.buttonInstall.TabIndex = 90;
            this.buttonInstall.Text = "Install";
            this.buttonInstall.UseVisualStyleBackColor = false;
            this.buttonInstall.Click += new System.EventHandler(this.buttonInstall_Click);
            // 
            // progressBarInstall
            // 
            this.progressBarInstall.Location = new System.Drawing.Point(190, 66);
            this.progressBarInstall.Name = "progressBarInstall";
            this.progressBarInstall.Size = new System.Drawing.Size(230, 23);
            this.progressBarInstall.TabIndex = 6;
            this.progressBarInstall.TabStop = false;
            this.progressBarInstall.Text = "Installation in progress";
            this.progressBarInstall.Visible = false;
            // 
            // labelInstallationSuccess
            // 
            this.labelInstallationSuccess.AutoSize = true;
            this.labelInstallationSuccess.BackColor = System.Drawing.Color.Transparent;
            this.labelInstallationSuccess.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelInstallationSuccess.Location = new System.Drawing.Point(239, 71);
            this.labelInstallationSuccess.Name = "labelInstallationSuccess";
            this.labelInstallationSuccess.Size = new System.Drawing.Size(133, 13);
            this.labelInstallationSuccess.TabIndex = 98;
            this.labelInstallationSuccess.Text = "Installation successful";
            this.labelInstallationSuccess.Visible = false;
            // 
            // RedistributableChecker
            // 
            this.Controls.Add(this.labelInstallationSuccess);
            this.Controls.Add(this.buttonInstall);
            this.Controls.Add(this.progressBarInstall);
            this.Name = "RedistributableChecker";
            this.Size = new System.Drawing.Size(545, 90);
            this.Controls.SetChildIndex(this.progressBarInstall, 0);
            this.Controls.SetChildIndex(this.buttonInstall, 0);
            this.Controls.SetChildIndex(this.labelInstallationSuccess, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Installs every package in the missing list from the most recent check, in list order,
        /// waiting for each one to finish. The rebootNeeded flag is read in finally, so the restart
        /// warning appears even if a later step throws.
        /// </summary>
        private void buttonInstall_Click(object sender, EventArgs e)
        {
            bool rebootNeeded = false; 
            try
            {
                buttonInstall.Enabled = false;
                progressBarInstall.Visible = true;
                progressBarInstall.Minimum = 1;
                // One step is taken at start and one per package whose installer ends. The maximum
                // is count + 2, so the bar stops one step short of full. With 3 packages, Maximum
                // is 5 and the final Value is 5.
                progressBarInstall.Maximum = this._missingCppPackageList.Count + 2;
                progressBarInstall.Value = 1;
                progressBarInstall.Step = 1;
                progressBarInstall.PerformStep();

                // One Process object is reused. Each pass overwrites its StartInfo before starting
                // it again.
                Process _installer = new Process();
                List<string> errorList = new List<string>();
                // Each list starts with a heading line, so a Count above 1 means at least one real
                // entry was added.
                errorList.Add("Visual C++ Redistributable Pacakage(s) installation failed, try to restart the computer and run the package again: \n");

                List<string> newerPackageInstalled = new List<string>();
                newerPackageInstalled.Add("Installation failed because your computer has newer version of the following Visual C++ Redistributable package(s) installed: \n");

                for (int i = 0; i < this._missingCppPackageList.Count; i++)
                {
                    // Maps each package name to its bundled installer under the application's
                    // startup folder, with silent-install arguments. The 2005 package passes an
                    // msiexec command for its inner vcredist.msi.
                    switch (this._missingCppPackageList[i])
                    {
                        case "2005 SP1 x86":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2005 MFC Update\x86\vcredist_x86.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", "/q:a /c:\"msiexec /i vcredist.msi /qn\"");
                            break;

                        case "2008 SP1 x86":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2008 SP1 Redist\90210228\vcredist_x86.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");
                            break;

                        case "2008 SP1 x64":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2008 MFC Update\x64\vcredist_x64.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");
                            break;

                        case "2010 x86":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2010 Redist\x86\vcredist_x86.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");
                            break;

                        case "2010 x64":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2010 Redist\x64\vcredist_x64.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");   
                            break;

                        case "2010 SP1 x64":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2010 SP1 Redist\x64\vcredist_x64.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");
                            break;

                        case "2012 x86":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2012 Redist\x86\vcredist_x86.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");
                            break;

                        case "2012 x64":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2012 Redist\x64\vcredist_x64.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");
                            break;

                        case "2013 x64":
                            _installer.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\Install\VC 2013 Redist\vcredist_x64.exe";
                            _installer.StartInfo.Arguments = string.Format(@"{0}", @"/q");
                            break;
                    }

                    // A missing setup file is reported and counted as failed, and the next
                    // package is installed.
                    if (!File.Exists(_installer.StartInfo.FileName))
                    {
                        System.Windows.Forms.MessageBox.Show("Redistributable Package " + _installer.StartInfo.FileName + " setup file is missing from package.", "Redistributable Pacakage Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        errorList.Add(this._missingCppPackageList[i] + ", setup file missing\n");
                        continue;
                    }

                    // Starts the installer chosen for this package. WaitForExit below keeps the
                    // installs one at a time.
                    _installer.Start();

                    // Waits up to 30 minutes (1,800,000 ms). An installer still running then is
                    // counted as failed (its exit code cannot be read), and the next package is
                    // installed.
                    if (!_installer.WaitForExit(1800000))
                    {
                        errorList.Add(this._missingCppPackageList[i] + ", still running after 30 minutes\n");
                        continue;
                    }
                    // The bar advances only for an installer that finished in time. Skipped or
                    // timed-out packages leave it short.
                    progressBarInstall.PerformStep();

                    // Exit code 5100 is listed under the newer-version heading rather than as a
                    // failure.
                    if (_installer.ExitCode == 5100)
                    {
                        newerPackageInstalled.Add(this._missingCppPackageList[i] + "\n");
                    }
                    else if (_installer.ExitCode == 1641 || //ERROR_SUCCESS_REBOOT_INITIATED
                            _installer.ExitCode == 3010 || //ERROR_SUCCESS_REBOOT_REQUIRED
                            _installer.ExitCode == 8192 ||
                            _installer.ExitCode == 1046) //ERROR_NO_PROMPTING_NO_CANCEL
                    {
                        // Any of these four codes counts the package as installed but requests the
                        // restart warning at the end. Exit code 0 needs no action.
                        rebootNeeded = true;
                    }
                    else if (_installer.ExitCode == 0)
                    {
                    }
                    else
                    {
                        errorList.Add(this._missingCppPackageList[i] + ", Error code:" + _installer.ExitCode + "\n");
                    }
                }

                // Both heading lines make the base total 2, so below 3 means no entries were added
                // to either list. One failed package makes the total 3, which takes the failure
                // branch.
                if (newerPackageInstalled.Count + errorList.Count < 3)
                {
                    this.Status = CheckStatus.Success;
                    // The text goes with the status, so the row sends Changed as after a check.
                    SetText("Visual C++ Redistributable Package was detected.");
                    labelInstallationSuccess.ForeColor = System.Drawing.Color.Green;
                    labelInstallationSuccess.Text = "Installation Successful";
                    labelInstallationSuccess.Visible = true;
                }
                else
                {
                    string endMsg = "";
                    // A list is appended to the message only when it holds entries beyond its
                    // heading, so an empty list adds no stray heading.
                    if (newerPackageInstalled.Count > 1)
                    {
                        for (int i = 0; i < newerPackageInstalled.Count; i++)
                        {
                            endMsg += newerPackageInstalled[i];
                        }
                    }
                    if (errorList.Count > 1)
                    {
                        for (int i = 0; i < errorList.Count; i++)
                        {
                            endMsg += errorList[i];
                        }
                    }
                    labelInstallationSuccess.ForeColor = System.Drawing.Color.Red;
                    labelInstallationSuccess.Text = "Installation Failed";
                    labelInstallationSuccess.Visible = true;
                    // The message box and the red label report the failure. Status and the row
                    // text are left as the last check set them.
                    System.Windows.Forms.MessageBox.Show(endMsg, "Redistributable Pacakage Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The failures are traced as listed above: a missing or still running
                    // installer has no exit code to read.
                    System.Diagnostics.Trace.WriteLine("Failed to install Redistributable Pacakage. " + endMsg);
                }

            }
            catch (Exception ex)
            {
                // An unexpected exception is traced and shown. The success or failure label is not
                // updated for this run.
                System.Diagnostics.Trace.WriteLine("Failed to install Redistributable Pacakage. " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Redistributable Pacakage Install Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Hides the progress bar on every exit path, including after an exception.
                progressBarInstall.Visible = false;
                if (rebootNeeded)
                {
                    System.Windows.Forms.MessageBox.Show("Please restart you computer because Visual C++ Redistributable package installation needs to take effect.", "Reboot Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        /// <summary>
        /// Stores the caller's product list as is. The next check reads it to decide which runtimes
        /// are required.
        /// </summary>
        internal void Initialize(List<wizardProducts> products)
        {
            this._products = products;
        }
    }
}
