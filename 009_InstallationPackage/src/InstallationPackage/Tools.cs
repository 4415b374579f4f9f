using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using InstallationPackage.Common;
using SYBEMEX.Installer;

namespace InstallationPackage
{
    /// <summary>
    /// Shared helpers of the installer: trace output, the uninstall keys of the products, process
    /// start, the configuration tool path and the directory (LDAP) paths of the current domain.
    /// </summary>
    public static class Tools
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// Uninstall subkey (under HKLM) of each product's setup. Auditing has an entry but no
        /// setup of its own, so its key is never found and it is derived from the editions.
        /// </summary>
        public static readonly Dictionary<wizardProducts, string> MSIInstallerIdentifier = new Dictionary<wizardProducts, string>
        {
            { wizardProducts.HSM, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A01}" },
            { wizardProducts.Search, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A02}" },
            { wizardProducts.FilesEdition, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A03}" },
            { wizardProducts.ExchangeEdition, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A04}" },
            { wizardProducts.ArchiveWeb, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A05}" },
            { wizardProducts.IMAP, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A06}" },
            { wizardProducts.Auditing, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A07}" },
            { wizardProducts.ExchangeExtensionEdition, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A08}" },
            { wizardProducts.SMTP, UninstallKey + "{5C0B3B6E-2F4A-4E0C-9D1B-7A6E1F3C2A09}" }
        };

        /// <summary>
        /// Folder, under a product's install location, that holds its database scripts (one
        /// subfolder per database type).
        /// </summary>
        public static readonly Dictionary<wizardProducts, string> MSIInstallerIdentifierScripts = new Dictionary<wizardProducts, string>
        {
            { wizardProducts.HSM, "Scripts" },
            { wizardProducts.FilesEdition, "Scripts" },
            { wizardProducts.ExchangeEdition, "Scripts" },
            { wizardProducts.IMAP, "Scripts" },
            { wizardProducts.Auditing, "Scripts" },
            { wizardProducts.Users, "Scripts" }
        };

        public static void TraceOutput(string method, object message, object detail)
        {
            Trace.WriteLine(string.Format("InstallationPackage >> {0} >> {1} {2}", method, message, detail));
        }

        /// <summary>
        /// Starts a program, waits for it and returns its exit code; -1 when it cannot be started.
        /// </summary>
        public static int StartProcess(string fileName, string arguments)
        {
            try
            {
                // The paths are joined with '\'; where that is no separator, the file is named with the system's own.
                fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
                ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
                info.UseShellExecute = false;
                info.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    TraceOutput("StartProcess", fileName, process.ExitCode);
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                TraceOutput("StartProcess", fileName, ex);
                return -1;
            }
        }

        /// <summary>
        /// Full path of the configuration tool; true when it exists.
        /// </summary>
        public static bool PamConfigPath(ref string path)
        {
            path = Path.GetFullPath(SpecialTools.PAMConfigPath);
            return File.Exists(path);
        }

        public static bool NorneniaConfigPath(ref string path)
        {
            return PamConfigPath(ref path);
        }

        /// <summary>
        /// Opens the help of the setups: the first file of the Help folder beside the installer.
        /// </summary>
        public static void RunHelpSetup()
        {
            string helpFolder = Path.Combine(Application.StartupPath, "Help");
            if (!Directory.Exists(helpFolder) || Directory.GetFiles(helpFolder).Length == 0)
            {
                TraceOutput("RunHelpSetup", "No help found in", helpFolder);
                return;
            }
            try
            {
                Process.Start(Directory.GetFiles(helpFolder)[0]);
            }
            catch (Exception ex)
            {
                TraceOutput("RunHelpSetup", ex.Message, ex);
            }
        }

        /// <summary>
        /// An installinfo.xml that the current layout cannot read is moved aside (.old), so the
        /// installer starts from a new one instead of failing.
        /// </summary>
        public static void ConvertOldInstallationInfo(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            try
            {
                InstallationInfo.DeserializeClass(filePath);
            }
            catch (Exception ex)
            {
                TraceOutput("ConvertOldInstallationInfo", "old layout, moved aside", ex.Message);
                File.Copy(filePath, filePath + ".old", true);
                File.Delete(filePath);
            }
        }

        public static bool IsDBNameValid(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z0-9_@#][A-Za-z0-9_@$#]{0,29}$");
        }

        public static string GetUserWithoutDomain(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            int index = name.LastIndexOf('\\');
            return index >= 0 ? name.Substring(index + 1) : name;
        }

        private static string RootDsePath(string property)
        {
            using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
            {
                return rootDse.Properties[property].Value.ToString();
            }
        }

        public static string GetLdapRoot()
        {
            return "LDAP://" + RootDsePath("defaultNamingContext");
        }

        public static string GetLdapConfiguration()
        {
            return "LDAP://" + RootDsePath("configurationNamingContext");
        }

        public static string GetLdapUsers()
        {
            return "LDAP://CN=Users," + RootDsePath("defaultNamingContext");
        }

        /// <summary>The domain in LDAP form, e.g. DC=corp,DC=local.</summary>
        public static string GetDC()
        {
            return RootDsePath("defaultNamingContext");
        }

        /// <summary>The host name of the domain controller that answers.</summary>
        public static string GetDCName()
        {
            return RootDsePath("dnsHostName");
        }

        /// <summary>
        /// toLdap: corp.local gives DC=corp,DC=local; otherwise DC=corp,DC=local gives corp.local.
        /// </summary>
        public static string ChangeDomainNameFormat(string domain, bool toLdap)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return domain;
            }
            if (toLdap)
            {
                return "DC=" + string.Join(",DC=", domain.Split('.'));
            }
            List<string> parts = new List<string>();
            foreach (string part in domain.Split(','))
            {
                string trimmed = part.Trim();
                if (trimmed.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                {
                    parts.Add(trimmed.Substring(3));
                }
            }
            return string.Join(".", parts.ToArray());
        }
    }
}
