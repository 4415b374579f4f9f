/*
 * Finds the installed IIS version and reports it as this prerequisite row's status and text. It
 * looks for inetinfo.exe, then inetmgr.exe, under the system directory; if neither exists, it
 * reads the MajorVersion and MinorVersion values under the InetStp registry key. A file that
 * exists supplies the version from its product-version resource. A row already marked Success is
 * not checked again, and the text is set on the UI thread through Invoke.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
    public class IISChecker : PrerequisiteItem, IPrerequisiteItem
    {
        #region Constructor

        public IISChecker()
        {
            this.Title = "Internet Information Services";
        }

        #endregion
        protected override void CheckPrerequisiteThread()
        {
            // Status is set to Success before detection. The case where neither file nor registry
            // key is found sets it back to Failed, and so does an exception while reading them.
            if (this.Status == CheckStatus.Success) { Parent.Refresh(); return; }

            this.Status = CheckStatus.Success;
            string txt = "";

            try
            {
                // First of two file probes. This path is kept when the file exists, and it is what
                // the version is read from below.
                string filePath = Environment.SystemDirectory + "\\inetsrv\\inetinfo.exe";

                bool existRegKey = false;
                int majorVersion = 0;
                int minorVersion = 0;

                if (!File.Exists(filePath))
                {
                    filePath = Environment.SystemDirectory + "\\inetsrv\\inetmgr.exe";

                    if (!File.Exists(filePath))
                    {
                        // Reached only when neither executable exists. A missing key leaves
                        // existRegKey false, which fails the check just below.
                        using (Microsoft.Win32.RegistryKey inetStpKey = InstallationPackage.Common.Wizard.RegistryReflection.ReadRegistryKeyValue(
                            Microsoft.Win32.RegistryHive.LocalMachine,
                            @"SOFTWARE\Microsoft\InetStp"))
                        {
                            if (inetStpKey != null)
                            {
                                object majorPart = inetStpKey.GetValue("MajorVersion");
                                object minorPart = inetStpKey.GetValue("MinorVersion");

                                // A missing value stays 0. With only MajorVersion = 7 present, the
                                // text reads "Version 7.0". A value that Convert.ToInt32 cannot
                                // parse throws into the catch.
                                if (majorPart != null)
                                {
                                    majorVersion = Convert.ToInt32(majorPart);
                                }

                                if (minorPart != null)
                                {
                                    minorVersion = Convert.ToInt32(minorPart);
                                }

                                existRegKey = true;
                            }
                        }

                        if (!existRegKey)
                        {
                            Status = CheckStatus.Failed;
                            Trace.WriteLine("IIS not found: " + filePath);
                            SetTextCallback failedCallback = new SetTextCallback(SetText);
                            // This path sets its own text and returns, so the shared Invoke at the
                            // end does not run a second time.
                            this.Invoke(failedCallback, new object[] { "Failed to detect IIS version." });
                            return;
                        }
                    }
                }

                // True here only when one of the two files exists, so filePath names a file that
                // is present.
                if (!existRegKey)
                {
                    FileVersionInfo infoOfFile = FileVersionInfo.GetVersionInfo(filePath);

                    majorVersion = infoOfFile.ProductMajorPart;
                    minorVersion = infoOfFile.ProductMinorPart;
                }

                txt = string.Format("Version {0}.{1} of IIS was detected.", majorVersion, minorVersion);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed to initialize prerequisites." + ex);
                Status = CheckStatus.Failed;
                txt = "Failed to detect IIS version.";
            }

            // Invoke runs SetText on the control's UI thread, with either the detected version or
            // the failure text from the catch.
            SetTextCallback d = new SetTextCallback(SetText);
            this.Invoke(d, new object[] { txt });
        }
    }
}
