/*
 * Static helpers for the installer wizard. They find install folders, such as a config tool under
 * the 32-bit Common Files and the full-text search service's index and cache folders. They also
 * check target paths and drives, inspect the current Windows identity and domain, compare
 * versions, check user and domain names against a regular expression, and map between database
 * type names and connection type strings. GetFTIndexFolder and GetFTSearchCacheFolder both start
 * from GetFTServiceExecutablePath and then read the .config file beside that executable. Most
 * lookups catch their own exceptions and return null, false or an empty string, while
 * CheckPathValidity reports a rejected path by throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration;
using System.Net;

namespace InstallationPackage.Common
{
    public class SpecialTools
    {
        /// <summary>
        /// Matches a non-empty string that contains none of the listed characters. In this verbatim
        /// literal the doubled quote stands for one double quote and \\ is an escaped backslash, so
        /// quotes, backslashes and spaces are rejected as well. For example "jsmith" matches, but
        /// "domain\jsmith" and "" do not, because the + needs at least one character.
        /// </summary>
        private const string ValidUserDomainNameRegularExpression = @"^[^<>!@#%/?*;,+=|}{/\\""`&() ]+$";

        #region PAM Config Execution File

        /// <summary>
        /// The Wow6432Node key under HKLM only exists on 64-bit Windows. If it is missing, the tool
        /// is looked for under the plain Common Files folder. Otherwise the path is built under the
        /// 32-bit Common Files folder.
        /// </summary>
        public static string PAMConfigPath
        {
            get
            {
                using (RegistryKey view = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node"))
                {
                    if (view == null)
                    {
                        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"PAM\PAMConfig\PamConfig.exe");
                    }
                    else
                    {
                        Trace.WriteLine("ExPanelTools >> 64bit System");
                        string PF64 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        if (PF64.EndsWith("\\"))
                        {
                            PF64.Remove(PF64.Length - 1);
                        }
                        string PF32 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                        string ComFile64 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

                        // Derives the 32-bit Common Files folder by swapping the Program Files
                        // prefix. For example, "C:\Program Files\Common Files" becomes "C:\Program
                        // Files (x86)\Common Files". In a 32-bit process under WOW64, both folder
                        // lookups already return the x86 paths, so the replace leaves the string
                        // as it is.
                        string ComFile32 = ComFile64.Replace(PF64, PF32);


                        return Path.Combine(ComFile32, @"PAM\PAMConfig\PamConfig.exe");
                    }
                }
            }
        }

        #endregion

        #region Local Drive
        /// <summary>
        /// Resolves both the given host and this machine's own name through DNS. It returns true as
        /// soon as any address of the host is a loopback address or equals one of the local
        /// addresses. Any resolution failure, such as an unknown host name, ends in the empty catch
        /// and gives false.
        /// </summary>
        public static bool IsLocalIpAddress(string host)
        {
            try
            {
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP)) return true;

                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        if (hostIP.Equals(localIP))
                            return true;
                    }

                }
            }
            catch
            {

            }
            return false;
        }

        #endregion

        #region Fast Text Searching

        /// <summary>
        /// Returns null when the service executable or its .config file cannot be found, or when
        /// anything throws. It returns an empty string when neither index key holds a value.
        /// Otherwise it returns the configured index folder with a trailing \mail or \file segment
        /// removed.
        /// </summary>
        public static string GetFTIndexFolder
        {
            get
            {
                try
                {
                    string FTServicePath        = GetFTServiceExecutablePath;
                    string FTIndexFolder        = string.Empty;
                    System.Diagnostics.Trace.WriteLine("GetFTIndexFolder >> Service path: " + FTServicePath);
                    if (String.IsNullOrEmpty(FTServicePath))  //If service Path is Empty
                        return null;

                    // OpenExeConfiguration below is given the executable path and reads the file
                    // next to it with ".config" appended. That is why existence is checked on this
                    // exact name first.
                    string pathConfigFile       = String.Format("{0}.config", FTServicePath);
                    Configuration docConfig     = null;
                    AppSettingsSection appSettings = null;

                    if (File.Exists(pathConfigFile))
                    {
                        docConfig               = ConfigurationManager.OpenExeConfiguration(FTServicePath);

                        appSettings             = (AppSettingsSection)docConfig.GetSection("appSettings");

                        System.Diagnostics.Trace.WriteLine("GetFTIndexFolder >> Configuration file path: " + pathConfigFile);
                    }
                    else
                        return null;

                    string srcExchangePath      = string.Empty;

                    // Uses indexdir for the mail index and fileindexdir for the file index; a key
                    // that is absent leaves its variable empty.
                    if (appSettings.Settings["indexdir"] != null)
                    {
                        srcExchangePath         = ((appSettings.Settings)["indexdir"]).Value;
                        System.Diagnostics.Trace.WriteLine("GetFTIndexFolder >> Exchange index folder: " + srcExchangePath);
                    }

                    string srcFilePath          = string.Empty;
                    
                    if (appSettings.Settings["fileindexdir"] != null)
                    {
                        srcFilePath             = ((appSettings.Settings)["fileindexdir"]).Value;
                        System.Diagnostics.Trace.WriteLine("GetFTIndexFolder >> Exchange index folder: " + srcFilePath);
                    }

                    // indexdir wins whenever it is non-empty; fileindexdir is only used when
                    // indexdir is missing or empty.
                    if (!string.IsNullOrEmpty(srcExchangePath))
                    {
                        //Remove mail and folder: because it's going to be a separated folder
                        if (srcExchangePath.ToLower().EndsWith(@"\mail"))
                            FTIndexFolder = srcExchangePath.Remove(srcExchangePath.ToLower().LastIndexOf(@"\mail"));
                        else
                            FTIndexFolder = srcExchangePath;
                    }
                    else if (!string.IsNullOrEmpty(srcFilePath))
                    {
                        //Remove file and folder: because it's going to be a separated folder
                        if (srcFilePath.ToLower().EndsWith(@"\file"))
                            FTIndexFolder = srcFilePath.Remove(srcFilePath.ToLower().LastIndexOf(@"\file"));
                        else
                            FTIndexFolder = srcFilePath;
                    }

                    return FTIndexFolder;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("GetFTIndexFolder >> Exception: " + ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses the same service and config lookup as GetFTIndexFolder but returns the
        /// searchcachedb value unchanged. It returns null when there is no service path, no config
        /// file or an exception. It returns an empty string when the key is absent.
        /// </summary>
        public static string GetFTSearchCacheFolder
        {
            get
            {
                try
                {
                    string FTServicePath        = GetFTServiceExecutablePath;
                    string FTSearchCacheFolder  = string.Empty;
                    System.Diagnostics.Trace.WriteLine("GetFTIndexFolder >> Service path: " + FTServicePath);
                    if (String.IsNullOrEmpty(FTServicePath))  //If service Path is Empty
                        return null;

                    string pathConfigFile       = String.Format("{0}.config", FTServicePath);
                    Configuration docConfig     = null;
                    AppSettingsSection appSettings = null;

                    if (File.Exists(pathConfigFile))
                    {
                        docConfig               = ConfigurationManager.OpenExeConfiguration(FTServicePath);

                        appSettings             = (AppSettingsSection)docConfig.GetSection("appSettings");

                        System.Diagnostics.Trace.WriteLine("GetFTSearchCacheFolder >> Configuration file path: " + pathConfigFile);
                    }
                    else
                        return null;

                    if (appSettings.Settings["searchcachedb"] != null)
                    {
                        FTSearchCacheFolder = ((appSettings.Settings)["searchcachedb"]).Value;
                        System.Diagnostics.Trace.WriteLine("GetFTSearchCacheFolder >> Search cache folder: " + FTSearchCacheFolder);
                    }

                    return FTSearchCacheFolder;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("GetFTSearchCacheFolder >> Exception: " + ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks for the PAMSearch service key first and only falls back to PamLuceneFT when it is
        /// absent. It returns null when neither key exists and an empty string when ImagePath is
        /// missing or empty. Otherwise it returns the ImagePath with surrounding quote characters
        /// trimmed and environment variables expanded.
        /// </summary>
        private static string GetFTServiceExecutablePath
        {
            get
            {
                string registryKey1 = @"SYSTEM\CurrentControlSet\Services\PAMSearch";
                string registryKey2 = @"SYSTEM\CurrentControlSet\Services\PamLuceneFT";

                RegistryKey rkLocalMachine = Registry.LocalMachine;
                string fileName = String.Empty;
                RegistryKey SubKey = null;
                try
                {
                    SubKey = rkLocalMachine.OpenSubKey(registryKey1);

                    if (SubKey == null) //It means [PAMSearch] doesn't exist, so we check [PamLuceneFT]
                    {
                        SubKey = rkLocalMachine.OpenSubKey(registryKey2);

                        if (SubKey == null)
                            return null;
                    }

                    // The "" default turns a missing ImagePath value into an empty string instead
                    // of a null that ToString would fail on.
                    fileName = SubKey.GetValue("ImagePath", "").ToString().Trim(new char[] { '"' });
                }
                finally { if (SubKey != null)SubKey.Close(); }

                if (String.IsNullOrEmpty(fileName))
                    return fileName;

                // Registry image paths can contain variables such as %SystemRoot%, so they are
                // expanded here into a usable file path.
                return Environment.ExpandEnvironmentVariables(fileName);
            }
        }
        
        #endregion

        /// <summary>
        /// Either returns true or throws an Exception whose message is meant for the user. It never
        /// returns false. The rejected cases are: a CD-ROM, RAM or removable drive; a path of three
        /// characters or fewer; an exact match with a protected system folder; and anything inside
        /// the Windows folder.
        /// </summary>
        public static bool CheckPathValidity(string path)
        {
            string CommonFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string ProgramFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string System32Folder = Environment.GetFolderPath(Environment.SpecialFolder.System);

            string WindowsFolder = @"C:\WINDOWS\"; 
            // The Windows folder is taken as the parent of System32, for example "C:\Windows" from
            // "C:\Windows\System32". The hard-coded value is kept only when there is no parent.
            DirectoryInfo sysInfo = Directory.GetParent(System32Folder);
            if (sysInfo != null)
                WindowsFolder = sysInfo.FullName;

            // A UNC path has a root like "\\server\share", which never equals a drive name, so the
            // drive-type check is skipped for network paths.
            string rootPath = Path.GetPathRoot(path);
            if (!string.IsNullOrEmpty(rootPath))
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (string.Compare(rootPath, drive.Name, true) == 0)
                    {
                        if (drive.DriveType == DriveType.CDRom ||
                            drive.DriveType == DriveType.Ram ||
                             drive.DriveType == DriveType.Removable)
                        {
                            throw new System.Exception("Please select a different path. The drive you are trying to use is not supported.");
                        }
                    }
                }
            }

            // Three characters or fewer covers bare roots such as "C:\". The folder comparisons
            // are case-insensitive whole-string matches, so "C:\Program Files\App" passes while
            // "c:\program files" is rejected.
            if (path.Length <= 3 ||
                string.Compare(path, ProgramFilesFolder, true) == 0 ||
                string.Compare(path, CommonFilesFolder, true) == 0 ||
                string.Compare(path, System32Folder, true) == 0 ||
                string.Compare(path, WindowsFolder, true) == 0)
            {
                throw new Exception("The path is invalid or you are not allowed to use this path.");
            }

            // Blocks every subfolder of the Windows folder as well, for example "C:\Windows\Temp".
            if (path.StartsWith(WindowsFolder, true, System.Globalization.CultureInfo.InvariantCulture))
            {
                throw new Exception("The path points to the WINDOWS folder. You are not allowed to use this path.");
            }

            return true;
        }

        /// <summary>
        /// Determines whether the path lies on a local fixed drive
        /// </summary>
        /// <param name="path">full path to a file, a directory or a share</param>
        /// <returns>true if path is on a local fixed drive, otherwise false</returns>

        public static bool IsLocalDrive(string path)
        {
            // A relative path has an empty root, and a UNC path has a root that matches no drive
            // name; both give false.
            string rootPath = Path.GetPathRoot(path);
            if (!string.IsNullOrEmpty(rootPath))
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (string.Compare(rootPath, drive.Name, true) == 0 && drive.DriveType == DriveType.Fixed)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the wizard is running on a 64bit System
        /// </summary>
        public static bool Is64BitSystem
        {
            get
            {

                // An IntPtr size of 8 means the process itself is 64-bit. PROCESSOR_ARCHITEW6432
                // is set only for 32-bit processes running under WOW64. Together the two tests
                // detect 64-bit Windows from either kind of process.
                if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the domain name of the user currently logged on.
        /// </summary>
        public static string CurrentUserDomainName
        {
            get
            {
                string userName = string.Empty;
                System.Security.Principal.WindowsIdentity CurrentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (CurrentIdentity != null)
                {
                    userName = CurrentIdentity.Name;
                }
                return userName;
            }
        }

        /// <summary>
        /// Gets the SID for the user currently logged on.
        /// </summary>
        public static string CurrentUserSID
        {
            get
            {
                string userSID = string.Empty;
                System.Security.Principal.WindowsIdentity CurrentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (CurrentIdentity != null)
                {
                    // Returns the SID in its string form, for example "S-1-5-21-...".
                    userSID = CurrentIdentity.User.ToString();
                }
                return userSID;
            }
        }

        /// <summary>
        /// Checks if the current user has AD rights
        /// </summary>
        public static bool IsCurrentUserDomainAdmin
        {
            get
            {
                // Walks the group SIDs of the current process token and returns true on the first
                // Domain Admins or Enterprise Admins group found. Membership in any other group,
                // including local Administrators, gives false.
                foreach (System.Security.Principal.IdentityReference group in System.Security.Principal.WindowsIdentity.GetCurrent().Groups)
                {
                    System.Security.Principal.SecurityIdentifier sid = (System.Security.Principal.SecurityIdentifier)group.Translate(typeof(System.Security.Principal.SecurityIdentifier));
                    if ((sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountDomainAdminsSid)) ||
                        (sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountEnterpriseAdminsSid)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool IsDomainNameValid(string domainName)
        {
            try
            {
                try
                {
                    using (System.DirectoryServices.DirectoryEntry domainEntry = new System.DirectoryServices.DirectoryEntry(String.Format("WinNT://{0}", domainName)))
                    {
                        if (string.Compare(domainEntry.SchemaClassName, "Domain", true) == 0)
                            return true;
                    }
                }
                catch { }

                using (System.DirectoryServices.DirectoryEntry AD = new System.DirectoryServices.DirectoryEntry("WinNT:"))
                {
                    System.DirectoryServices.DirectoryEntries Entries = AD.Children;
                    foreach (System.DirectoryServices.DirectoryEntry entry in Entries)
                    {
                        // Each enumerated child is disposed as soon as its name has been compared,
                        // including the one that matched.
                        using (entry)
                        {
                            if (string.Compare(entry.Name, domainName, true) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The current process is included in the count, so more than one process with the same
        /// process name means another instance is running. Matching is by name only, so any
        /// executable with that name counts. Errors give false.
        /// </summary>
        public static bool IsApplicationAlreadyRunning
        {
            get
            {
                try
                {
                    string appName = (System.Diagnostics.Process.GetCurrentProcess()).ProcessName;
                    System.Diagnostics.Process[] runningInstances = System.Diagnostics.Process.GetProcessesByName(appName);
                    if (runningInstances.Length > 1)
                        return true;
                    else
                        return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        public enum InstallationType
        {
            New = 0,
            Upgrade = 1,
            NoAction = 2
        }

        /// <summary>
        /// Version leaves unset components at -1; for example, new Version("1.2") has Build and
        /// Revision of -1. Version.CompareTo treats -1 as lower than 0, so 1.2 would compare below
        /// 1.2.0.0. Normalising unset parts to 0 makes them equal. The result is negative, zero or
        /// positive, as from CompareTo.
        /// </summary>
        public static int Compare(Version ver1, Version ver2)
        {
            ver1 = new Version( ver1.Major  == -1 ? 0 : ver1.Major, ver1.Minor  == -1 ? 0 : ver1.Minor, ver1.Build  == -1 ? 0 : ver1.Build, ver1.Revision  == -1 ? 0 : ver1.Revision);
            ver2 = new Version( ver2.Major  == -1 ? 0 : ver2.Major, ver2.Minor  == -1 ? 0 : ver2.Minor, ver2.Build  == -1 ? 0 : ver2.Build, ver2.Revision  == -1 ? 0 : ver2.Revision);
            return ver1.CompareTo(ver2);
        }

        public static bool IsValidUserDomainName(string userDomainName)
        {
            // A new Regex is built on every call. A null argument makes IsMatch throw
            // ArgumentNullException.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(ValidUserDomainNameRegularExpression, System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);
            return r.IsMatch(userDomainName);
        }

        public static bool IsUsernameValid(string userName)
        {
            // User names are checked with exactly the same character rule as user/domain names.
            return IsValidUserDomainName(userName);
        }

        /// <summary>
        /// Reads the SP value under the v2.0.50727 setup key and gives true only when it is exactly
        /// 2; any other number gives false. A missing key leaves rkHKLM null, and a missing value
        /// makes GetValue null. The resulting exception is caught, logged and turned into false.
        /// </summary>
        public static bool IsFrameworkOK
        {
            get
            {
                bool isOk = false;
                try
                {
                    using (RegistryKey rkHKLM = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727", false))
                    {
                        int servicePackInstalled = Convert.ToInt32(rkHKLM.GetValue("SP").ToString());
                        if (servicePackInstalled == 2)
                        {
                            isOk = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("IsFrameworkOK error: " + ex.ToString());
                }
                return isOk;
            }
        }

        /// <summary>
        /// Returns the Common Files folder that holds a PAM subfolder, trying the process's own
        /// Common Files, then the path with " (x86)" removed. If neither has PAM, it falls back to
        /// Program Files (x86)\Common Files without checking it; on 32-bit Windows, which has no
        /// such folder, the Common Files path is kept.
        /// </summary>
        public static String CommonFiles
        {
            get
            {
                //special treat for the Common Files - apparently the automatic replacement of the "(x86)" is found just if the Target Platform is "AMD64" and not "x86" (which counts for PAM Installer)

                // normal (x64) Path
                var directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
                // The trailing "\PAM\" is appended directly as a string. For example, "C:\Program
                // Files\Common Files" gives "C:\Program Files\Common Files\PAM\".
                var directoryString = string.Format("{0}{1}", directoryPath, @"\PAM\");
                //Check that PAM Folder exists in Common Files (x64)
                if (Directory.Exists(directoryString))
                {
                    return directoryPath;
                }
                //Check that PAM Folder exists in Common Files (x86)
                if (directoryPath.Contains("(x86)"))
                    directoryPath = directoryPath.Replace(" (x86)", ""); 
                // After " (x86)" is stripped, a 32-bit process on 64-bit Windows tests the 64-bit
                // folder, for example "C:\Program Files\Common Files\PAM\".
                directoryString = string.Format("{0}{1}", directoryPath, @"\PAM\");
                // ProgramFiles(x86) is unset on 32-bit Windows, where the process's own Common
                // Files folder is kept.
               if (!System.IO.Directory.Exists(directoryString) && Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null)
                {
                    directoryPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "Common Files");
                }
                
                return directoryPath;
            }
        }

        /// <summary>
        /// Follows the same three steps as CommonFiles, but tests for the PAM\Web\MultiTenantWS
        /// subfolder. Like CommonFiles, it returns the Common Files root that contains it, not the
        /// MultiTenantWS folder itself.
        /// </summary>
        public static String MultiTenantFolderPath
        {
            get
            {
                //special treat for the Common Files - apparently the automatic replacement of the "(x86)" is found just if the Target Platform is "AMD64" and not "x86" (which counts for PAM Installer)

                // normal (x64) Path
                var directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
                var directoryString = string.Format("{0}{1}", directoryPath, @"\PAM\Web\MultiTenantWS\");
                //Check that PAM Folder exists in Common Files (x64)
                if (Directory.Exists(directoryString))
                {
                    return directoryPath;
                }
                //Check that PAM Folder exists in Common Files (x86)
                if (directoryPath.Contains("(x86)"))
                    directoryPath = directoryPath.Replace(" (x86)", "");
                directoryString = string.Format("{0}{1}", directoryPath, @"\PAM\Web\MultiTenantWS\");
                // On 32-bit Windows ProgramFiles(x86) is unset, so the process's own Common Files
                // path is kept.
                if (!System.IO.Directory.Exists(directoryString) && Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null)
                {
                    directoryPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "Common Files");
                }
                
                return directoryPath;
            }
        }

        //Current database (Default value = MSSQL)
        protected static string _DatabaseType = "MSSQL";
        //get database type based on the current provider
        public static string GetDatabaseType(string DatabaseProvider)
        {
            // Only an empty or null provider falls back to the settable DatabaseType default.
            // Provider names are matched case-insensitively. For example, "OraOLEDB.Oracle"
            // lowercases to "oraoledb.oracle" and gives "ORACLE". Any unrecognised provider gives
            // "MSSQL", whatever DatabaseType currently holds.
            if (String.IsNullOrEmpty(DatabaseProvider)) // Return default type when current provider cannot be determined
                return DatabaseType;

            switch (DatabaseProvider.ToLower())
            {
                case "oraoledb.oracle": //Oracle OLEDB Provider
                case "msdaora": //Oracle OLEDB Provider
                    return "ORACLE";
                case "sqlncli11": //SQL Server Native Client Client - this is the provider for Azure
                    return "AZURE";
                default:
                    return "MSSQL";
            }
        }

        /// <summary>
        /// Shared static state for the whole process: it starts as "MSSQL", and GetDatabaseType
        /// reads it only when no provider is given.
        /// </summary>
        public static string DatabaseType { get { return _DatabaseType; } set { _DatabaseType = value; } }

        /// <summary>
        /// Method to check if the selected component was already installed and returns installation Path if it was.
        /// </summary>
        public static bool InstallationLocationForInstalledComponent(SYBEMEX.Installer.wizardProducts product, ref string InstallLocation)
        {
            // Looks up the product's registry key in the identifier map and opens it under HKLM.
            // It returns true only when an InstallLocation value exists, and writes that value
            // into the ref argument. On every false path InstallLocation is left as the caller
            // passed it. Exceptions are traced and give false.
            var installerKeys = Tools.MSIInstallerIdentifier;

            if (installerKeys.ContainsKey(product))
            {

                try
                {
                    using (var registryProduct = Wizard.RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, installerKeys[product]))
                    {
                        if (registryProduct != null)
                        {
                            var location = registryProduct.GetValue("InstallLocation");
                            if (location != null)
                            {
                                InstallLocation = location.ToString();
                                return true;
                            }

                        }
                    }
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Trace.WriteLine(exc);
                }
            }


            return false;
        }

        /// <summary>
        /// Matches case-sensitively and only on "MSSQL" or "ORACLE". It returns the
        /// assembly-qualified name of the matching connection type. Any other input, including
        /// lower-case spellings and "AZURE", gives null.
        /// </summary>
        public static string GetProvider(string databaseType)
        {
            if (databaseType == "MSSQL")
            {
                return "System.Data.SqlClient.SqlConnection, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            }
            else if (databaseType == "ORACLE")
            {
                return "System.Data.OracleClient.OracleConnection, System.Data.OracleClient, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            }
            else
                return null;
        }

        /// <summary>
        /// Does the reverse of GetProvider. The whole assembly-qualified string must match exactly,
        /// or null is returned.
        /// </summary>
        public static string GetDatabaseTypeByProvider(string databaseProvider)
        {
            if (databaseProvider == "System.Data.SqlClient.SqlConnection, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")
            {
                return "MSSQL";
            }

            if (databaseProvider == "System.Data.OracleClient.OracleConnection, System.Data.OracleClient, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")
            {
                return "ORACLE";
            }

            return null;
        }
    }
}
