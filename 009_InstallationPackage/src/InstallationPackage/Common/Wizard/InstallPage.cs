/*
 * Runs the install step of a setup wizard on a WinForms page. When the page initializes, it stops
 * a fixed set of Windows services, grants DCOM rights, and then, for each required product, runs
 * its setup executable, reads the install folder back from the registry and configures that
 * product's database. Database configuration loads the product's .sql files, replaces machine and
 * install tokens, runs them through a modal script dialog, and then writes connection data into
 * registry keys, .config files and search scopes. Before the ExchangeEdition setup runs, the
 * superuser gets a mailbox, rights and forms-library ownership. Shared state lives on
 * ParentControl: InstallationInfo, the Required, Setup and Installed component dictionaries, and
 * the cached SuperUser.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using Pam.Data;
using Microsoft.Win32;
using SYBEMEX.Installer;
using System.Text;
using System.Text.RegularExpressions;
using Cryptography;
using System.Xml;
using System.Collections.Generic;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Derives from WizardTabPageClass, which supplies ParentControl and GetControlByName. Every
    /// status line is written through the control named statusReport. Initialize,
    /// EnsureThatTheUserHasMailbox and SetDCOMRights do nothing when that control is not found, and
    /// ConfigureDatabase receives the one Initialize found. Work that reaches ParentControl from
    /// another thread goes through Invoke or BeginInvoke.
    /// </summary>
    public class InstallPage : WizardTabPageClass
    {
        #region Additional Types

        /// <summary>
        /// Signature that InteractException uses to post itself back to the UI thread with
        /// BeginInvoke when it is called from another thread.
        /// </summary>
        internal delegate void DelegateException(String Source, Exception ex);

        /// <summary>
        /// Signature that SafeGetFormLibs uses to call itself again on the UI thread through Invoke
        /// and to get the ArrayList of library names back from that call.
        /// </summary>
        public delegate ArrayList DelegateGetFormsLib(ExchangeManager exchange, bool is2007, string user);

        #endregion

        #region Construction

        /// <summary>
        /// Only traces which installation page the container holds; all of the work starts later in
        /// Initialize.
        /// </summary>
        public InstallPage(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Looks up the control named progressBar and resets it to value 1, block style, with the
        /// given maximum. When the page has no such control it returns null and changes nothing;
        /// IncrementProgressBar and StopProgressBar both accept that null.
        /// </summary>
        private ProgressBar InitProgressBar(int max)
        {
            ProgressBar pb = GetControlByName("progressBar") as ProgressBar;
            if (pb != null)
            {
                pb.Value = 1;
                pb.Maximum = max;
                pb.Style = ProgressBarStyle.Blocks;
            }

            return pb;
        }

        /// <summary>
        /// Advances the bar by one but never up to Maximum. With Maximum 10 the value stops at 9
        /// however often this runs, so only StopProgressBar fills the bar and a full bar means the
        /// work has ended. The ref parameter is never reassigned.
        /// </summary>
        private void IncrementProgressBar(ref ProgressBar progressBar)
        {
            if (progressBar != null && progressBar.Value + 1 < progressBar.Maximum)
            {
                progressBar.Value++;
            }
        }

        /// <summary>
        /// Fills the bar to its maximum whatever its current value is; null is ignored.
        /// </summary>
        private void StopProgressBar(ref ProgressBar progressBar)
        {
            if (progressBar != null)
            {
                progressBar.Value = progressBar.Maximum;
            }
        }


        /// <summary>
        /// Stops each listed service one at a time, in array order, and returns only after all of
        /// them have been handled. The state parameter is ignored; the object signature matches
        /// WaitCallback. Each service has its own try block, so a service that is missing or
        /// refuses to stop is traced and the loop goes on to the next name.
        /// </summary>
        private void StopServices(object state)
        {
            string[] NorneniaServices = new string[] { 
                "PAMSearch", 
                "PAMPostProcessingSv", 
                "PAM Auditing Service", 
                "SYBEMEXMonitoringSv",
                "PAMfsaGuardSv", 
                "PAMfsaArchiverSv", 
                "PAMfsaRemoteServerSv", 
                "fsaPAMAutoRetrieverSv", 
                "mamfltsvc", 
                "fsaPAMHandlerSv",
                "PamExGuardSv", 
                "PAMPSTImporterSv", 
                "ExchangePamDirectArchiveSv", 
                "PamMAPIServices",
                "PamExSchedulerSv", 
                "PAMExExchangeSv", 
                "PamExHandler", 
                "exchangePAMManagerSv",
                "SYBEMEXExCoreSv",
                "PamLogSv", 
                "WcfDirectArchiveWinServ", 
                "SYBEMEXExNotificationSv",
                "PamHSMTSv", 
                "PamHsmAs",
                "HsmKomplianceStoreSv" };

            Tools.TraceOutput("Installation", "Trying to stop services", "");

            foreach (string service in NorneniaServices)
            {
                try
                {
                    Tools.TraceOutput("StopServices", string.Format("Stopping {0} services ", service), "");
                    // Creating the controller does not contact the service manager. A name that is
                    // not installed fails only when Refresh or Status reads it, and that exception
                    // lands in the catch below.
                    ServiceController norneniaService = new ServiceController(service);
                    if (norneniaService != null)
                    {
                        norneniaService.Refresh();
                        // Stop() is sent to any state other than Stopped, including a service that
                        // is already StopPending. That case throws and is caught below. A stopping
                        // service is waited for (at most 60 seconds), so its files are free before
                        // the setups run; a timeout is traced like any other failure.
                        if (norneniaService.Status != ServiceControllerStatus.Stopped)
                        {
                            norneniaService.Stop();
                            norneniaService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tools.TraceOutput("StopServices", string.Format("Error: Stopping {0} services ", service), ex.Message);
                }
            }
        }

        /// <summary>
        /// Requests a start for each listed service that is currently Stopped and does not wait for
        /// any of them, so the method can return while services are still starting. The list is
        /// shorter than the one in StopServices: names such as SYBEMEXMonitoringSv, PamHsmAs or
        /// WcfDirectArchiveWinServ are stopped there but not started here. Each failure is traced,
        /// and the loop continues with the next name.
        /// </summary>
        private void StartServices(object state)
        {
            string[] NorneniaServices = new string[] { 
                "PAMSearch", 
                "PAMPostProcessingSv", 
                "PAM Auditing Service", 
                "PAMfsaArchiverSv", 
                "PAMfsaRemoteServerSv", 
                 "mamfltsvc", 
                "fsaPAMHandlerSv",
                "PamExGuardSv", 
                "PAMPSTImporterSv", 
                "ExchangePamDirectArchiveSv", 
                "exchangePAMManagerSv",
                "SYBEMEXExCoreSv",
                "PamMAPIServices",
                "PamExHandler", 
                "PamExSchedulerSv", 
                "PAMExExchangeSv",
                "PamLogSv"
            };
            Tools.TraceOutput("Installation", "Trying to start services", "");

            foreach (string service in NorneniaServices)
            {
                try
                {
                    Tools.TraceOutput("StartServices", string.Format("Starting {0} services ", service), "");
                    ServiceController norneniaService = new ServiceController(service);
                    if (norneniaService != null)
                    {
                        norneniaService.Refresh();
                        // A service in any other state, including StartPending or Running, is left
                        // alone, so running this twice does not send a second start request.
                        if (norneniaService.Status == ServiceControllerStatus.Stopped)
                        {
                            norneniaService.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tools.TraceOutput("StartServices", string.Format("Error: Starting {0} services ", service), ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps the InstallationInfo.DatabaseType text to the DatabaseType enum by exact,
        /// case-sensitive match. "ORACLE" and "OLEDB" map to their members. Anything else,
        /// including lower-case "oracle", an empty string or null, falls through to MsSql.
        /// </summary>
        private DatabaseType NorneniaDataDatabaseType()
        {
            switch (ParentControl.InstallationInfo.DatabaseType)
            {
                case "ORACLE":
                    return DatabaseType.Oracle;

                case "OLEDB":
                    return DatabaseType.OleDb;

                default:
                    return DatabaseType.MsSql;
            }
        }

        /// <summary>
        /// Turns each given .sql file into a ScriptSectionList of preprocessed sections, one list
        /// per file, at the same index as its path. A null array throws ArgumentNullException, and
        /// an empty array gives an empty result. InstallPath must not be null, or TrimEnd throws.
        /// Reader and preprocessor exceptions are not caught here; RunSQLScriptsForProduct catches
        /// them and reports them.
        /// </summary>
        public ScriptSectionList[] GetScriptText(ComponentInformation component, string[] scripts, string InstallPath)
        {
            if (scripts == null)
            {
                throw new ArgumentNullException("scripts");
            }

            // On 64-bit Windows this variable holds the 64-bit Program Files folder; on 32-bit
            // Windows it is absent and comes back null.
            string ProgramW6432 = Environment.GetEnvironmentVariable("ProgramW6432");
            //szamolja, adja vissza az atalakitott eredmenyeket
            ScriptSectionList[] array = new ScriptSectionList[scripts.Length];
            ScriptSection section = null;

            // When the variable is absent, or names the same folder that ProgramFiles already
            // gives, the _PROGRAM_FILES_W6432_ token gets NONE. A script therefore sees a separate
            // 64-bit folder only when one exists apart from ProgramFiles, for example when a
            // 32-bit process runs on 64-bit Windows.
            if (ProgramW6432 == null || ProgramW6432 == Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))
            {
                ProgramW6432 = "NONE";
            }

            // Tokens and values are paired by index, and both arrays have twelve entries.
            // _TABLEOWNER_ and _HSM_SCHEME_ both get the component schema, _HSMSCHEMAID_ gets -1,
            // and the two table-space tokens get an empty string. A new token needs its value
            // inserted at the same position, or every later pair shifts.
            string[] searches = new string[] { "_TABLEOWNER_", "_HSM_SCHEME_", "_MACHINENAME_", "_HSMSCHEMAID_", "_SYSTEMDISK_", "_INSTALLPATH_", "_PROGRAM_FILES_DIR_", "_PROGRAM_FILES_W6432_", "_WINDIR_", "_CURRENT_USER_" , "_TABLE_SPACE_TABLE_", "_TABLE_SPACE_INDEX_"};
            // InstallPath loses any trailing separators, so C:\X\ becomes C:\X and a script line
            // using _INSTALLPATH_\bin gives C:\X\bin. The current Windows identity DOMAIN\name is
            // passed as DOMAIN/name.
            IScriptPreprocessor preprocessor = new DefaultScriptPreprocessor(searches, new string[]
                    {component.DatabaseSchema, 
                        component.DatabaseSchema, 
                        Environment.MachineName, 
                        "-1", 
                        Environment.GetEnvironmentVariable("SystemDrive"), 
                        InstallPath.TrimEnd(new char[] { Path.DirectorySeparatorChar }), 
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), 
                        ProgramW6432,
                        Environment.GetEnvironmentVariable("SystemRoot"),
                        System.Security.Principal.WindowsIdentity.GetCurrent().Name.Replace('\\', '/'),
                        "", ""
                    });
            

            // There is one ScriptSectionList per file, in the order given (by name).
            // Each file is split into the sections that ScriptReader yields until it returns null.
            for (int i = 0; i < scripts.Length; i++)
            {
                array[i] = new ScriptSectionList(scripts[i]);
                // The reader is disposed at the end of each file by the using block, so each file
                // is read separately.
                using (ScriptReader reader = ScriptReader.Default)
                {
                    reader.LoadFile(scripts[i], preprocessor);

                    // GetNextSection returns null at the end of the file. Sections are added in
                    // the order the reader yields them.
                    while ((section = reader.GetNextSection()) != null)
                    {
                        array[i].AddSection(section);
                    }
                }
            }

            return array;
        }

        /// <summary>
        /// Records an exception from a configuration step without stopping the install. When called
        /// from another thread, it posts itself to ParentControl with BeginInvoke, which does not
        /// wait, so the trace may be written after the caller has moved on. On the UI thread it
        /// traces the source, the message and the exception.
        /// </summary>
        private void InteractException(String Source, Exception ex)
        {
            if (ParentControl.InvokeRequired)
            {
                ParentControl.BeginInvoke(new DelegateException(InteractException), Source, ex);
            }
            else
            {
                Tools.TraceOutput(Source, ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds a version string from key=value lines in the one file in ScriptPath that matches
        /// the DefaultScriptFileName pattern. It returns "" when ScriptPath is null or empty, when
        /// no file or several files match, when the key count ends other than three or four, or
        /// when reading or a number conversion throws (that case is traced).
        /// </summary>
        public string GetScriptDefaultValuesVersion(string ScriptPath, string DefaultScriptFileName)
        {
            if (ScriptPath == null || ScriptPath.Length == 0)
            {
                return "";
            }

            try
            {
                //find script file
                string[] files =Directory.GetFiles(ScriptPath, DefaultScriptFileName);
                // Exactly one match is needed. Two matching files give "", just as no match does.
                if (files != null && files.Length == 1)
                {
                    int[] ver = new int[4];
                    int found = 0;
                    Tools.TraceOutput("GetScriptDefaultValuesVersion", "StreamReader", files[0]);
                    using(StreamReader reader = new StreamReader(files[0]))
                    {
                        string line = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            int pos = line.IndexOf("=");
                            if (pos >= 0)
                            {
                                int intver = -1;
                                // Lower-casing makes the key match case-insensitive, so MajorVer,
                                // MAJORVER and majorver all count. A key is found anywhere in the
                                // line, even in a trailing comment. When a line holds several
                                // keys, the first in the order major, minor, build, revision
                                // decides the slot.
                                line = line.ToLower();
                                if (line.IndexOf("majorver") >= 0)
                                {
                                    intver = 0;
                                }
                                else
                                    if (line.IndexOf("minorver") >= 0)
                                    {
                                        intver = 1;
                                    }
                                    else
                                        if (line.IndexOf("buildver") >= 0)
                                        {
                                            intver = 2;
                                        }
                                        else
                                            if (line.IndexOf("revisionver") >= 0)
                                            {
                                                intver = 3;
                                            }
                                if (intver >= 0)
                                {
                                    // The text after the first '=' is trimmed of spaces and
                                    // semicolons and then parsed. For example, "majorver = 5;"
                                    // gives " 5;", then "5", so ver[0] becomes 5. A non-numeric
                                    // value throws FormatException, and the method returns "". A
                                    // repeated key overwrites its slot and still counts toward
                                    // found.
                                    ver[intver] = Convert.ToInt32(line.Substring(pos + 1).Trim(new char[] { ' ', ';' }));
                                    found++;
                                }
                            }
                            // Reading stops once four keys have been counted, so later lines are
                            // never parsed.
                            if (found == 4)
                                break;
                        }
                    }
                    Tools.TraceOutput("GetScriptDefaultValuesVersion", "Create version from file", ver);
                    // Three hits give a .0 revision: major 5, minor 1 and build 2 give 5.1.2.0.
                    // found counts hits, not distinct keys. If the three hits are major, minor and
                    // revision, ver[2] stays 0 and the revision is not printed, so the result is
                    // 5.1.0.0.
                    if (found == 3)
                    {
                        return string.Format("{0}.{1}.{2}.0", ver[0], ver[1], ver[2]);
                    }
                    else
                        if (found == 4)
                        {
                            // With four hits, a negative revision value in the file is printed as
                            // 0.
                            return string.Format("{0}.{1}.{2}.{3}", ver[0], ver[1], ver[2], (ver[3] < 0 ? 0 : ver[3]));
                        }
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("GetScriptDefaultValuesVersion", ScriptPath, ex.Message);
            }

            return "";
        }

        /// <summary>
        /// Reads a script file's header. Each leading line that starts with "--" loses its two
        /// dashes and is appended with no separator, and the joined text goes to ScriptInfo.Parse.
        /// The result is Major.Minor.Build.Revision, with a negative revision shown as 0. It
        /// returns "" for a null or empty path, and when opening, reading or parsing throws, after
        /// tracing the file and the message.
        /// </summary>
        private string GetScriptVersion(string scriptFile)
        {
            if (scriptFile == null || scriptFile.Length == 0)
            {
                Tools.TraceOutput("GetScriptVersion", "ScriptPath is empty", "Unable to read database script version from file");
                return "";
            }

            //read script version from test file
            try
            {
                StringBuilder scriptinfo = new StringBuilder(256);
                string line;
                using (StreamReader reader = new StreamReader(scriptFile))
                {
                    // The loop ends at the first line that does not start with "--". In a file
                    // made only of comment lines, ReadLine eventually returns null, StartsWith
                    // then throws, and the catch below returns "".
                    while ((line = reader.ReadLine()).StartsWith("--"))
                    {
                        scriptinfo.Append(line.Substring(2));
                    }
                }

                ScriptInfo info = ScriptInfo.Parse(scriptinfo.ToString());
                return string.Format("{0}.{1}.{2}.{3}", info.Version.Major, info.Version.Minor, info.Version.Build, (info.Version.Revision < 0 ? 0 : info.Version.Revision));
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("GetScriptVersion", scriptFile, ex.Message);
            }

            return "";
        }

        /// <summary>
        /// Runs every .sql file for one component's database type and reports whether the run
        /// succeeded. state is the object[] that ConfigureDatabase builds: [0] status line name,
        /// [1] script root folder, [2] database name, [3] install folder. ScriptVersion is in-out
        /// and is filled from the files only when it arrives empty. It returns false when there are
        /// no scripts, when the run fails, or on any exception, with the error written to the
        /// status report.
        /// </summary>
        private bool RunSQLScriptsForProduct(ComponentInformation component, object state, ref string ScriptVersion)
        {
            object[] parameters = state as object[];
            string ControlName = Convert.ToString(parameters[0]);
            string ScriptPath = Convert.ToString(parameters[1]);
            string InstallPath = Convert.ToString(parameters[3]);
            bool result = true;
            PamDBConnection NorneniaData = null;

            try
            {
                // Scripts sit in a subfolder named after the type that GetDatabaseType returns.
                // For example, root C:\X/Sql/ with MSSQL gives C:\X/Sql/MSSQL. A missing folder
                // makes GetFiles throw, and the catch reports it as an error.
                string path = Path.Combine(ScriptPath, SpecialTools.GetDatabaseType(component.DatabaseProvider));
                string[] ScriptsInFolder = Directory.GetFiles(path, "*.sql");
                // Run in name order, as Windows lists them (Linux lists them unsorted).
                Array.Sort(ScriptsInFolder, StringComparer.OrdinalIgnoreCase);

                // With no scripts there is nothing to run. False is returned with only a trace and
                // no status line.
                if (ScriptsInFolder == null || ScriptsInFolder.Length == 0)
                {
                    Tools.TraceOutput("RunSQLScriptsForProduct", "ScriptsInFolder is empty", "");
                    return false;
                }

                //convert all script.. SQLStatement1. SQLStatement2... SQLStatement3
                ScriptSectionList[] scriptArray = GetScriptText(component, ScriptsInFolder, InstallPath);

                #region Read ScriptVersion
                if (string.IsNullOrEmpty(ScriptVersion))
                {
                    if (component.wizardProduct == wizardProducts.FilesEdition)
                    {
                        ScriptVersion = GetScriptDefaultValuesVersion(path, "*fileNORNENIADefaultValues.sql");
                        if (string.IsNullOrEmpty(ScriptVersion) ||
                            ScriptVersion == "" ||
                            ScriptVersion == "0.0.0.0")
                        {
                            ScriptVersion = GetScriptVersion(ScriptsInFolder[0]);
                        }
                    }
                    else
                        if (component.wizardProduct == wizardProducts.ExchangeEdition)
                        {
                             ScriptVersion = GetScriptDefaultValuesVersion(path, "*StandardValues.sql");
                        }
                        else
                        {
                            ScriptVersion = GetScriptVersion(ScriptsInFolder[0]);
                        }
                }
                #endregion

                //create connection
                NorneniaData = new PamDBConnection(SpecialTools.GetDatabaseType(component.DatabaseProvider) == "MSSQL" ? DatabaseType.MsSql : DatabaseType.Oracle);
                // The connection created just above is MsSql only when the provider maps to MSSQL;
                // ORACLE and OLEDB providers both get the Oracle type. Its connection string is
                // the one without the provider part.
                NorneniaData.ConnectionString = component.DatabaseConnectionStringWithoutProvider;
                ExecScriptsWizard exec = new ExecScriptsWizard(NorneniaData, component, scriptArray, true);
                // ShowDialog blocks until the script dialog closes. The run is therefore over
                // before IsScriptExecuted is read.
                exec.ShowDialog();
                result = exec.IsScriptExecuted;

                if (result == false)
                {
                    // The message points to the dialog's log for details. For example: "Scripts
                    // finished with error - detailed log is here: <log data> ".
                    string errorinformation = string.Format("{0} - detailed log is here: {1} ", "Scripts finished with error", exec.ScriptLogData);
                    StatusReport report = GetControlByName("statusReport") as StatusReport;
                    if (report != null)
                    {
                        report.UpdateReport(StatusReportItem.ResultStatus.Error, ControlName, errorinformation);
                    }

                    Tools.TraceOutput(ControlName, component.wizardProduct, errorinformation);
                    ParentControl.Refresh();
                }
            }
            catch (Exception ex)
            {
                StatusReport report = GetControlByName("statusReport") as StatusReport;
                if (report != null)
                {
                    report.UpdateReport(StatusReportItem.ResultStatus.Error, ControlName, ex.Message);
                }
                result = false;
            }
            finally
            {
                // Closes only a connection that is still open. When an earlier step threw before
                // the connection existed, NorneniaData is null and nothing is closed.
                if (NorneniaData != null && NorneniaData.State != System.Data.ConnectionState.Closed)
                {
                    NorneniaData.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the mailbox on the UI thread through Invoke, which waits, so the lambda has set
        /// result before it is returned. Servers below exch2007 get the user's directory path and
        /// the store object. exch2007 and above get the user Guid, the store DN and the host name.
        /// An exception from either call comes back out of Invoke to the caller.
        /// </summary>
        private Boolean CreateMailbox(ExchangeManager exchange, User user, MailboxStore store, String domainUser, String password)
        {
            Boolean result = true;
            string path = user.Path;

            ParentControl.Invoke(new MethodInvoker(() =>
             {
                 if (exchange.CurrentServer.Version < (int)eExchServerVersion.exch2007)
                 {
                     if (!exchange.CreateMailbox(path, store))
                     {
                         result = false;
                     }
                 }
                 else if (exchange.CurrentServer.Version >= (int)eExchServerVersion.exch2007)
                 {
                     if (!exchange.CreateMailbox2007(user.Guid, store.DN, exchange.HostName))
                     {
                         result = false;
                     }
                 }
             }));

            return result;
        }

        /// <summary>
        /// Runs on the UI thread. For exch2007, exch2010 or exch2013 it first writes
        /// Resources\SetPermissions.ps1, so the file is on disk when a failure report sends the
        /// user to it. For exch2007 and above it then asks ExchangeManager to grant the rights.
        /// Below exch2007 nothing runs and true is returned. At or above exch2007 with any other
        /// version value, rights are granted but no script is written.
        /// </summary>
        private Boolean SetSuperUserRights(ExchangeManager exchange, User user)
        {
            Boolean result = true;

            ParentControl.Invoke(new MethodInvoker(() =>
                {
                    if (exchange.CurrentServer.Version == (int)eExchServerVersion.exch2007)
                    {
                        CreatePS2007();
                    }

                    if (exchange.CurrentServer.Version == (int)eExchServerVersion.exch2010)
                    {
                        CreatePS2010();
                    }

                    if (exchange.CurrentServer.Version == (int)eExchServerVersion.exch2013)
                    {
                        CreatePS2013();
                    }                   

                    if (exchange.CurrentServer.Version >= (int)eExchServerVersion.exch2007)
                    {
                        if (!exchange.SetSuperUserRights(user, exchange.HostName))
                        {
                            result = false;
                        }
                    }
                }));

            return result;
        }

        /// <summary>
        /// Builds a PowerShell script for Exchange 2007 that grants the superuser its permissions,
        /// and writes it over Resources\SetPermissions.ps1 under the application folder. Initialize
        /// creates that folder before any call here. Any write error is traced and swallowed, which
        /// can leave no file behind.
        /// </summary>
        private void CreatePS2007()
        {
            try
            {
                StringBuilder script = new StringBuilder();
                script.AppendLine("##############################\t\tNorneniaInstallation generated script\t\t###################################");
                script.AppendLine("#");
                script.AppendLine("# This script should be executed in Exchange Management Shell for Exchange server 2007");
                script.AppendLine("#");
                script.AppendLine("# If execution of this script is restricted by PowerShell execution policy, run following cmdlet:");
                script.AppendLine("# Set-ExecutionPolicy -ExecutionPolicy 'Unrestricted'");
                script.AppendLine("#");
                script.AppendLine("###############################################################################################################");
                script.AppendLine("cls");

                script.AppendLine("# this command gets the superuser mailbox object and saves to $su variable");
                script.AppendLine("$su = Get-Mailbox -Identity '<SuperUserName>'");
                script.AppendLine("");

                script.AppendLine("# sets necessary permissions for superuser on all accessible mailbox databases");
                script.AppendLine("Get-MailboxDatabase | Add-ADPermission -User $su.Identity -ExtendedRights 'Receive-As', 'ms-Exch-Store-Admin', 'ms-Exch-EPI-May-Impersonate' -InheritanceType 'All'");
                script.AppendLine("");

                script.AppendLine("# impersonation rights for superuser on CAS server(s)");
                script.AppendLine("Get-ExchangeServer | where { $_.IsClientAccessServer -eq $true } | Add-ADPermission -User $su.Identity -ExtendedRights 'ms-Exch-EPI-Impersonation'");
                script.AppendLine("");

                script.AppendLine("# superuser will be View-Only Organization manager");
                script.AppendLine("Add-ExchangeAdministrator -Identity $su.Identity -Role 'ViewOnlyAdmin'");
                script.AppendLine("");

                script.AppendLine("# superuser will be Public Folder manager");
                script.AppendLine("Add-ExchangeAdministrator -Identity $su.Identity -Role 'PublicFolderAdmin'");
                script.AppendLine("");

                script.AppendLine("#############################################################################");
                script.AppendLine("#");
                script.AppendLine("# How to verify if necessary permissions are set? Simply run cmdlets below.");
                script.AppendLine("Write-Host \"`nMailbox database permissions for '$($su.Identity)':\"");
                script.AppendLine("Get-MailboxDatabase | Get-ADPermission -User $su.Identity | where { $_.ExtendedRights -match 'Receive-As' }");
                script.AppendLine("Write-Host \"`nExchange Server permissions for '$($su.Identity)':\"");
                script.AppendLine("Get-ExchangeServer | where { $_.IsClientAccessServer -eq $true } | Get-ADPermission -User $su.Identity");
                script.AppendLine("Write-Host \"`nExchange server administrators:\"");
                script.AppendLine("Get-ExchangeAdministrator -Identity $su.Identity");

                // The name is placed inside a single-quoted PowerShell string, where a quote is
                // written twice, so the name a'b becomes 'a''b' in the script. A null UserName
                // gives an empty identity.
                script = script.Replace("<SuperUserName>", (ParentControl.InstallationInfo.UserName ?? string.Empty).Replace("'", "''"));

                string file = Path.Combine(Application.StartupPath, @"Resources\SetPermissions.ps1");
                // The old file is deleted first (CreateText would truncate it anyway), so the file
                // holds only the script for the latest server version handled.
                if (File.Exists(file))
                    File.Delete(file);

                using (StreamWriter writer = File.CreateText(file))
                {
                    writer.Write(script);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("CreatePS2007", "Failed to create powershell file", ex.Message);
            }
        }

        /// <summary>
        /// Uses the same file, name quoting and error handling as CreatePS2007. The script instead
        /// uses role-group membership, an ApplicationImpersonation role assignment, and a
        /// throttling policy named SYBEMEX4Exchange.
        /// </summary>
        private void CreatePS2010()
        {
            try
            {
                StringBuilder script = new StringBuilder();
                script.AppendLine("##############################\t\tNorneniaInstallation generated script\t\t###################################");
                script.AppendLine("#");
                script.AppendLine("# This script should be executed in Exchange Management Shell for Exchange server 2010");
                script.AppendLine("#");
                script.AppendLine("# If execution of this script is restricted by PowerShell execution policy, run following cmdlet:");
                script.AppendLine("# Set-ExecutionPolicy -ExecutionPolicy 'Unrestricted'");
                script.AppendLine("#");
                script.AppendLine("###############################################################################################################");
                script.AppendLine("cls");

                script.AppendLine("# this command gets the superuser mailbox object and saves to $su variable");
                script.AppendLine("$su = Get-Mailbox -Identity '<SuperUserName>'");
                script.AppendLine("");

                script.AppendLine("# sets necessary permissions for superuser on all accessible mailbox databases");
                script.AppendLine("Get-MailboxDatabase | Add-ADPermission -User $su -AccessRights 'ExtendedRight' -ExtendedRights 'Receive-As','ms-Exch-Store-Admin' -InheritanceType 'All'");
                script.AppendLine("");

                script.AppendLine("# new impersonation management role for superuser");
                script.AppendLine("New-ManagementRoleAssignment -Name \"Impersonation-SYBEMEX4Exchange\" -Role \"ApplicationImpersonation\" -User $su");
                script.AppendLine("");

                script.AppendLine("# superuser will be View-Only Organization manager");
                script.AppendLine("Add-RoleGroupMember -Member $su -Identity 'View-Only Organization Management'");
                script.AppendLine("");

                script.AppendLine("# superuser will be Public Folder manager");
                script.AppendLine("Add-RoleGroupMember -Member $su -Identity 'Public Folder Management'");
                script.AppendLine("");

                script.AppendLine("# make sure that throttling policy is created and the superuser is added to it");
                script.AppendLine("$policy = Get-ThrottlingPolicy | where { $_.Name -eq 'SYBEMEX4Exchange' }");
                // When a policy with that name already exists, this script neither creates it
                // again nor assigns it to the superuser.
                script.AppendLine("if ($policy -eq $null) { ");
                script.AppendLine("\t$policy = New-ThrottlingPolicy -Name 'SYBEMEX4Exchange' -RCAPercentTimeInCAS $null -RCAPercentTimeInMailboxRPC $null -RCAMaxConcurrency $null -RCAPercentTimeInAD $null;");
                script.AppendLine("\tSet-Mailbox -Identity $su -ThrottlingPolicy $policy;");
                script.AppendLine("}");

                script.AppendLine("");
                script.AppendLine("#############################################################################");
                script.AppendLine("#");
                script.AppendLine("# How to verify if necessary permissions are set? Simply run cmdlets below.");
                script.AppendLine("Write-Host \"`nMailbox database permissions for '$($su.Identity)':\"");
                script.AppendLine("Get-MailboxDatabase | Get-ADPermission -User $su | foreach { Write-Host \"Identity`t$($_.Identity)`nUser`t`t$($_.User)`nDeny`t`t$($_.Deny)`nAccessRights`t$($_.AccessRights)`nExtendedRights`t$($_.ExtendedRights)`n\" }");
                script.AppendLine("Get-RoleGroupMember -Identity 'View-Only Organization Management' | where { $_.Name -match $su.Name } | foreach { Write-Host \"View-Only Organization Manager >> $($_.Name)`n\" }");
                script.AppendLine("Get-RoleGroupMember -Identity 'Public Folder Management' | where { $_.Name -match $su.Name } | foreach { Write-Host \"Public Folder Manager >> $($_.Name)`n\" }");

                script = script.Replace("<SuperUserName>", (ParentControl.InstallationInfo.UserName ?? string.Empty).Replace("'", "''"));

                string file = Path.Combine(Application.StartupPath, @"Resources\SetPermissions.ps1");
                if (File.Exists(file))
                    File.Delete(file);

                using (StreamWriter writer = File.CreateText(file))
                {
                    writer.Write(script);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("CreatePS2010", "Failed to create powershell file", ex.Message);
            }
        }

        /// <summary>
        /// Same as CreatePS2010, plus FullAccess for the superuser on every mailbox returned by
        /// Get-Mailbox -ResultSize Unlimited. The new throttling policy here sets only
        /// RCAMaxConcurrency.
        /// </summary>
        private void CreatePS2013()
        {
            try
            {
                StringBuilder script = new StringBuilder();
                script.AppendLine("##############################\t\tNorneniaInstallation generated script\t\t###################################");
                script.AppendLine("#");
                script.AppendLine("# This script should be executed in Exchange Management Shell for Exchange server 2013");
                script.AppendLine("#");
                script.AppendLine("# If execution of this script is restricted by PowerShell execution policy, run following cmdlet:");
                script.AppendLine("# Set-ExecutionPolicy -ExecutionPolicy 'Unrestricted'");
                script.AppendLine("#");
                script.AppendLine("###############################################################################################################");
                script.AppendLine("cls");

                script.AppendLine("# this command gets the superuser mailbox object and saves to $su variable");
                script.AppendLine("$su = Get-Mailbox -Identity '<SuperUserName>'");
                script.AppendLine("");

                script.AppendLine("# sets necessary permissions for superuser on all accessible mailbox databases");
                script.AppendLine("Get-MailboxDatabase | Add-ADPermission -User $su -AccessRights 'ExtendedRight' -ExtendedRights 'Receive-As','ms-Exch-Store-Admin' -InheritanceType 'All'");
                script.AppendLine("# without this permission the superuser has no access to all mailboxes (specially only for Exchange 2013)");
                script.AppendLine("Get-Mailbox -ResultSize Unlimited | Add-MailboxPermission -User $su -AccessRights 'FullAccess' -InheritanceType 'All'");
                script.AppendLine("");

                script.AppendLine("# new impersonation management role for superuser");
                script.AppendLine("New-ManagementRoleAssignment -Name \"Impersonation-SYBEMEX4Exchange\" -Role \"ApplicationImpersonation\" -User $su");
                script.AppendLine("");

                script.AppendLine("# superuser will be View-Only Organization manager");
                script.AppendLine("Add-RoleGroupMember -Member $su -Identity 'View-Only Organization Management'");
                script.AppendLine("");

                script.AppendLine("# superuser will be Public Folder manager");
                script.AppendLine("Add-RoleGroupMember -Member $su -Identity 'Public Folder Management'");
                script.AppendLine("");

                script.AppendLine("# make sure that throttling policy is created and the superuser is added to it");
                script.AppendLine("$policy = Get-ThrottlingPolicy | where { $_.Name -eq 'SYBEMEX4Exchange' }");
                script.AppendLine("if ($policy -eq $null) { ");               
                script.AppendLine("\t$policy = New-ThrottlingPolicy -Name 'SYBEMEX4Exchange' -RCAMaxConcurrency $null;");
                script.AppendLine("\tSet-Mailbox -Identity $su -ThrottlingPolicy $policy;");
                script.AppendLine("}");

                script.AppendLine("");
                script.AppendLine("#############################################################################");
                script.AppendLine("#");
                script.AppendLine("# How to verify if necessary permissions are set? Simply run cmdlets below.");
                script.AppendLine("Write-Host \"`nMailbox database permissions for '$($su.Identity)':\"");
                script.AppendLine("Get-MailboxDatabase | Get-ADPermission -User $su | foreach { Write-Host \"Identity`t$($_.Identity)`nUser`t`t$($_.User)`nDeny`t`t$($_.Deny)`nAccessRights`t$($_.AccessRights)`nExtendedRights`t$($_.ExtendedRights)`n\" }");
                script.AppendLine("Get-RoleGroupMember -Identity 'View-Only Organization Management' | where { $_.Name -match $su.Name } | foreach { Write-Host \"View-Only Organization Manager >> $($_.Name)`n\" }");
                script.AppendLine("Get-RoleGroupMember -Identity 'Public Folder Management' | where { $_.Name -match $su.Name } | foreach { Write-Host \"Public Folder Manager >> $($_.Name)`n\" }");

                script = script.Replace("<SuperUserName>", (ParentControl.InstallationInfo.UserName ?? string.Empty).Replace("'", "''"));

                string file = Path.Combine(Application.StartupPath, @"Resources\SetPermissions.ps1");
                if (File.Exists(file))
                    File.Delete(file);

                using (StreamWriter writer = File.CreateText(file))
                {
                    writer.Write(script);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("CreatePS2013", "Failed to create powershell file", ex.Message);
            }
        }

        /// <summary>
        /// Lists the organizational forms libraries. When called from another thread, it runs
        /// itself again on the UI thread through Invoke and returns that call's list. When is2007
        /// is true it queries by host name; otherwise it queries by the user name.
        /// </summary>
        private ArrayList SafeGetFormLibs(ExchangeManager exchange, bool is2007, string user)
        {
            if (ParentControl.InvokeRequired)
                return (ArrayList)ParentControl.Invoke(new DelegateGetFormsLib(SafeGetFormLibs), exchange, is2007, user);

            if (is2007)
                return exchange.GetFormsLib2007(exchange.HostName);

            return exchange.GetFormsLib(user);
        }

        /// <summary>
        /// Runs codeBlock on a thread-pool task and waits at most timeSpan. It returns true when
        /// the block finished without throwing within the limit. A block that throws has its
        /// exception rethrown by Wait as AggregateException, which is traced, and false is
        /// returned. On timeout the task is not stopped: it keeps running and can still change
        /// captured variables after this method returns false.
        /// </summary>
        public static bool ExecuteWithTimeLimit(TimeSpan timeSpan, Action codeBlock)
        {
            try
            {
                Task task = Task.Factory.StartNew(() => codeBlock());
                task.Wait(timeSpan);
                return task.IsCompleted;
            }
            catch (AggregateException ae)
            {
                Tools.TraceOutput("ExecuteWithTimeLimit", codeBlock.Method.Name, ae);
            }
            return false;
        }

        /// <summary>
        /// Prepares the Exchange superuser step by step, with a status line for each step. It
        /// returns 0 when there is no statusReport, when the user is not in Active Directory, or
        /// when an exception ends the run. It returns 1 when no server, store or mailbox host is
        /// found, and later steps are skipped. It returns 2 when every step ran, whatever each
        /// step's result. Initialize discards the value.
        /// </summary>
        private int EnsureThatTheUserHasMailbox()
        {
            StringBuilder statusText = new StringBuilder();
            StatusReport report = GetControlByName("statusReport") as StatusReport;
            if (report == null)
                return 0;

            try
            {
                /*
                 * Super user configuration settings
                 */
                report.UpdateReport(StatusReportItem.ResultStatus.Running, "Get user from Active Directory", "Started");

                // The user lookup is cached on ParentControl, so later calls reuse the Active
                // Directory user found the first time.
                if (ParentControl.SuperUser == null)
                {
                    Domain domain = new Domain();
                    ParentControl.SuperUser = domain.GetUser(ParentControl.InstallationInfo.UserNameWithoutDomain);
                    if (ParentControl.SuperUser == null)
                    {
                        report.UpdateReport(StatusReportItem.ResultStatus.Error, "Get user from Active Directory", "Failed to find the superuser in Active Directory.");
                        return 0;
                    }
                }
                report.UpdateReport(StatusReportItem.ResultStatus.Success, "Get user from Active Directory", "User was found.");

                // The account running the installer, without its domain part. It is later passed
                // as the creating user for the forms library.
                String DomainCurrentUser = Tools.GetUserWithoutDomain(System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                ExchangeManager exchange = new ExchangeManager();

                #region GenuineProcessMailbox

                // When the Domain user doesn't have mailbox.
                if (String.IsNullOrEmpty(ParentControl.SuperUser.PropMail))
                {
                    // The user has no mail address and needs a new mailbox. Finding no Exchange
                    // server at all ends the run with 1, since the edition can be installed
                    // without one.
                    if (exchange.AllServers == null ||
                        exchange.AllServers.Count <= 0)
                    {
                        Tools.TraceOutput("EnsureThatTheUserHasMailbox", "Pre-installation tasks initialization", "Failed to find an Exchange Server in the domain. Exchange edition can be installed without exchange server in the domain.");
                        return 1;
                    }

                    // The first server in AllServers order that has at least one mailbox store
                    // becomes the target host. If no server has a store, HostName is never set and
                    // the check below returns 1.
                    for (Int32 i = 0; i < exchange.AllServers.Count; ++i)
                    {
                        Server exchangeServer = (Server)exchange.AllServers[i];
                        if (exchangeServer.mailboxStores != null && exchangeServer.mailboxStores.Count > 0)
                        {
                            exchange.HostName = exchangeServer.name;
                            break;
                        }
                    }

                    if (exchange.CurrentServer == null || (String.IsNullOrEmpty(exchange.HostName)))
                    {
                        Tools.TraceOutput("EnsureThatTheUserHasMailbox", "Pre-installation tasks initialization", "Failed to find a mailbox store.");
                        return 1;
                    }
                    else
                    {
                        // The mailbox goes into the first store of the current server. A failure
                        // is only added to statusText, and the run continues with the rights
                        // steps.
                        MailboxStore store = (MailboxStore)exchange.CurrentServer.mailboxStores[0];

                        if (!CreateMailbox(exchange, ParentControl.SuperUser, store, DomainCurrentUser, ParentControl.InstallationInfo.GetPlainPassword()))
                        {
                            statusText.Append("Failed to create superuser mailbox.");
                        }
                    }
                }
                else
                {
                    // A user who already has a mail address is located by DN, which gives the host
                    // that holds the mailbox.
                    exchange.HostName = exchange.LocateUser(ParentControl.SuperUser.PropDN);

                    if (exchange.CurrentServer == null || (String.IsNullOrEmpty(exchange.HostName)))
                    {
                        Tools.TraceOutput("EnsureThatTheUserHasMailbox", "Pre-installation tasks initialization", "Failed to find an Exchange Server in the domain. Exchange edition can be installed without exchange server in the domain.");
                        return 1;
                    }
                }

                report.UpdateReport(StatusReportItem.ResultStatus.Running, "Configuration super user rights", "");
                // A failure only warns. The message points to the script that SetSuperUserRights
                // wrote before it tried the grant.
                if (!SetSuperUserRights(exchange, ParentControl.SuperUser))
                {
                    report.UpdateReport(StatusReportItem.ResultStatus.Warning, "Configuration super user rights", "Failed to set superuser rights. Please, run the Powershell script in the file 'Resources\\SetPermissions.ps1' to set the permissions manually.");
                }
                else
                {
                    report.UpdateReport(StatusReportItem.ResultStatus.Success, "Configuration super user rights", "Configured successfully.");
                }

                Trace.WriteLine("Pre-installation tasks - Granting Configuration container permissions");
                report.UpdateReport(StatusReportItem.ResultStatus.Running, "Configuration container permissions", "");
                StatusReportItem.ResultStatus status = StatusReportItem.ResultStatus.Success;
                // SetPermissionsConfiguration returns an error text that is empty on success.
                // statusText still holds any mailbox-creation failure from above, so that text
                // also shows on this line.
                String perm_err = exchange.SetPermissionsConfiguration(ParentControl.InstallationInfo.UserName);
                if (!String.IsNullOrEmpty(perm_err))
                {
                    status = StatusReportItem.ResultStatus.Error;
                    statusText.AppendLine("Failed to grant permissions for the superuser over the Configuration container in Active Directory.");
                    statusText.AppendLine("You must be a domain or enterprise administrator to perform this task.");
                    statusText.AppendLine(perm_err);
                }
                else
                {
                    statusText.AppendLine("Active Directory Configuration container permissions were set.");
                }

                report.UpdateReport(status, "Configuration container permissions", statusText.ToString());

                #endregion

                #region GenuineProcessAD
                report.UpdateReport(StatusReportItem.ResultStatus.Running, "Exchange Server Active Directory permissions", "");
                // The buffer is emptied so that the per-server lines below start clean.
                statusText.Clear();

                status = StatusReportItem.ResultStatus.Success;
                Int32 failedServers = 0;
                Servers allExchangeServers = exchange.AllServers;
                // Every server is tried, even after one fails, and each gets its own line, such as
                // "    A - Failed." followed by a success line for B. Any failure turns the whole
                // step into a warning, not an error.
                foreach (Server server in allExchangeServers)
                {
                    statusText.Append(String.Concat("    " + server.name, " - "));
                    if (!exchange.SetPermissions(ParentControl.InstallationInfo.UserName, server.DN))
                    {
                        failedServers++;
                        statusText.AppendLine("Failed.");
                    }
                    else
                    {
                        statusText.AppendLine("User was granted special access permissions on the Exchage Server Active Directory object.");
                    }
                }

                // change status
                if (failedServers > 0)
                {
                    status = StatusReportItem.ResultStatus.Warning;
                }

                report.UpdateReport(status, "Exchange Server Active Directory permissions", statusText.ToString());
                #endregion

                #region GenuineProcessFormsLibrary
                report.UpdateReport(StatusReportItem.ResultStatus.Running, "Managing Organizational Forms Library", "");
                String selectedOFL = "FormsLibrary";
                ArrayList libs = new ArrayList();

                // 2003
                if (exchange.CurrentServer.Version < (int)eExchServerVersion.exch2007)
                {
                    // Below exch2007 no lookup is made and libs stays null, so the create branch
                    // below always runs.
                    libs = null;
                }
                else
                {
                    // For exch2007 and above, the existing libraries are listed on the UI thread
                    // by host name.
                    libs = SafeGetFormLibs(exchange, true, ParentControl.InstallationInfo.UserNameWithoutDomain);
                }

                /*
                    * if we retrieved null, there are no libraries
                    * create new library
                    */
                if (libs == null || libs.Count <= 0)
                {
                    // No library was found, so one is created. This line of text is cleared again
                    // at the next step and does not reach the report.
                    statusText.AppendLine(String.Format("Unable to find Organization Forms for Exchange: {0}", exchange.FullHostName));
                    Trace.WriteLine(@"No form libraries was found");

                    report.UpdateReport(StatusReportItem.ResultStatus.Running, "Managing Organizational Forms Library", "");

                    statusText.Clear();

                    // status starts at Warning, and only the end of the timed block sets Success.
                    // A timeout, an exception or an early return inside the block leaves Warning.
                    status = StatusReportItem.ResultStatus.Warning;
                    string errorText;
                    string existingLibrary = null;

                    // Creation is limited to 60 seconds. The outcome is read from status and
                    // statusText as they stand when the wait ends, because the return value is not
                    // checked.
                    ExecuteWithTimeLimit(TimeSpan.FromMilliseconds(60000), () =>
                    {
                        if (exchange.CurrentServer.Version < (int)eExchServerVersion.exch2007)
                        {
                            // Below exch2007 only CreateFormsLib is tried, and its errorText is
                            // added to the report when it fails.
                            if (!exchange.CreateFormsLib(selectedOFL, DomainCurrentUser, exchange.HostName, LanguageCode.EN_US, System.IO.Path.Combine(Application.StartupPath, @"Components"), out errorText, out existingLibrary))
                            {
                                statusText.AppendLine("Unable to create Organizational Forms Library.");
                                statusText.Append(errorText);
                                return;
                            }
                        }
                        else if (exchange.CurrentServer.Version >= (int)eExchServerVersion.exch2007 && exchange.CurrentServer.Version < (int)eExchServerVersion.exch2013)
                        {
                            // From exch2007 up to, but not including, exch2013, CreateFormsLib2007
                            // is the fallback when CreateFormsLib fails. If both fail, the
                            // errorText from the first attempt is reported.
                            if (!exchange.CreateFormsLib(selectedOFL, DomainCurrentUser, exchange.HostName, LanguageCode.EN_US, System.IO.Path.Combine(Application.StartupPath, @"Components"), out errorText, out existingLibrary))
                            {
                                if (!exchange.CreateFormsLib2007(selectedOFL, exchange.HostName))
                                {
                                    statusText.AppendLine("Unable to create Organizational Forms Library.");
                                    statusText.Append(errorText);
                                    return;
                                }
                            }
                        }
                        else if (exchange.CurrentServer.Version >= (int)eExchServerVersion.exch2013)
                        {
                            // exch2013 and above use only CreateFormsLib2007, and no error text is
                            // available from it.
                            if (!exchange.CreateFormsLib2007(selectedOFL, exchange.HostName))
                            {
                                statusText.AppendLine("Unable to create Organizational Forms Library.");
                                return;
                            }
                        }

                        if (exchange.CurrentServer.Version >= (int)eExchServerVersion.exch2007)
                        {
                            // For exch2007 and above, CreateFormsLib runs once more after a
                            // library exists. Its result is not checked; only existingLibrary is
                            // used below.
                            exchange.CreateFormsLib(selectedOFL, DomainCurrentUser, exchange.HostName, LanguageCode.EN_US, System.IO.Path.Combine(Application.StartupPath, @"Components"), out errorText, out existingLibrary);
                        }

                        if (existingLibrary != null)
                        {
                            // A library name that a create call reports as already present
                            // replaces the default name FormsLibrary in the grant step.
                            selectedOFL = existingLibrary;
                        }

                        status = StatusReportItem.ResultStatus.Success;
                        statusText.Append("Organizational Forms Library was created.");
                    });

                    report.UpdateReport(status, "Managing Organizational Forms Library", statusText.ToString());
                }
                /*
                    * display libraries
                    */
                else
                {
                    Trace.WriteLine("Number of form libraries: " + libs.Count);
                    statusText = new StringBuilder();

                    if (libs.Count == 1)
                    {
                        statusText.AppendLine("One Organizational Forms Library has already been detected:");
                    }
                    else
                    {
                        statusText.AppendLine("The following Organizational Forms Libraries have been already detected:");
                    }

                    foreach (String caption in libs)
                    {
                        statusText.AppendLine(String.Format("    {0}", caption));
                    }

                    // When libraries were found, the first one listed is the one granted below.
                    selectedOFL = (String)libs[0];
                }

                /*
                 * Granting owner permission on Organizational Forms Library
                 */
                report.UpdateReport(StatusReportItem.ResultStatus.Running, "Managing Organizational Forms Library", "");

                status = StatusReportItem.ResultStatus.Warning;
                statusText.Clear();

                // Without a current server or host name the grant is not attempted, and the step
                // ends as a warning.
                if (exchange.CurrentServer == null || String.IsNullOrEmpty(exchange.HostName))
                {
                    statusText.AppendLine("Failed to find the superuser mailbox on any of Exchange Servers.");
                    statusText.Append("Probably you don't have the necessary permisions to perform this task.");
                }
                else
                {
                    Boolean success = false;

                    // Below exch2007 the grant takes the library, the user and the domain.
                    // exch2007 and above also pass the host name.
                    if (exchange.CurrentServer.Version < (int)eExchServerVersion.exch2007)
                    {
                        success = exchange.GrantFormsLib(selectedOFL, ParentControl.InstallationInfo.UserNameWithoutDomain, exchange.DomainName);
                    }
                    else
                    {
                        success = exchange.GrantFormsLib2007(selectedOFL, ParentControl.InstallationInfo.UserNameWithoutDomain, exchange.DomainName, exchange.HostName);
                    }

                    if (!success)
                    {
                        // Both branches leave the status at Warning; _cdoexmMissing only chooses
                        // the explanation shown.
                        if (!InstallationWizard._cdoexmMissing)
                        {
                            statusText.AppendLine("Unable to grant permissions to superuser on the Organizational Forms Library.");
                            statusText.Append("You can continue the deployment but you will need to use a different account to publish Outlook forms.");
                        }
                        else
                        {
                            status = StatusReportItem.ResultStatus.Warning;
                            statusText.AppendLine("Unable to grant permissions to superuser on the Organizational Forms Library.");
                            statusText.Append("Exchange Management Shell is not installed therefore you will need to use a different account to publish Outlook forms.");
                        }
                    }
                    else
                    {
                        status = StatusReportItem.ResultStatus.Success;
                        statusText.Append("Superuser was granted owner permission on Organizational Forms Library.");
                    }
                }

                report.UpdateReport(status, "Managing Organizational Forms Library", statusText.ToString());
                #endregion

                #region GenuineProcessSchemaFolder
                Boolean IIS_installation_succeeded = false;
                statusText.Clear();
                Boolean executed = false;

                // With no current server, this step is reported as a warning without any attempt.
                if (exchange.CurrentServer == null)
                {
                    report.UpdateReport(StatusReportItem.ResultStatus.Running, "Public Folders schema folder permissions", "");
                    statusText.AppendLine("Install Wizard cannot find the superuser's mailbox on any of exchange servers.");
                    statusText.Append("Probably you don't have necessary permisions to perform this task.");
                    report.UpdateReport(StatusReportItem.ResultStatus.Warning, "Public Folders schema folder permissions", statusText.ToString());
                }
                else if (exchange.CurrentServer.Version < (int)eExchServerVersion.exch2007)
                {
                    report.UpdateReport(StatusReportItem.ResultStatus.Running, "Public Folders schema folder permissions", "");
                    // Below exch2007 the grant is tried first on the mailbox host. If that fails,
                    // each server is tried in turn and the first success stops the loop. For
                    // example, with A failing and B working the lines read "    A - Failed" and
                    // then "    B - OK".
                    executed = exchange.GrantOWA(ParentControl.InstallationInfo.UserNameWithoutDomain, exchange.DomainName, exchange.HostName);

                    if (executed)
                    {
                        statusText.AppendLine("OK");
                        IIS_installation_succeeded = true;
                    }
                    else
                    {
                        foreach (Server server in exchange.AllServers)
                        {
                            statusText.Append("    " + server.name + " - ");
                            executed = exchange.GrantOWA(ParentControl.InstallationInfo.UserNameWithoutDomain, exchange.DomainName, server.name);
                            if (executed)
                            {
                                statusText.AppendLine("OK");
                                IIS_installation_succeeded = true;
                                break;
                            }

                            statusText.AppendLine("Failed");
                        }
                    }

                    // The line ends with Failed and an error status only when no attempt
                    // succeeded.
                    if (!IIS_installation_succeeded)
                    {
                        statusText.AppendLine("Failed");
                        status = StatusReportItem.ResultStatus.Error;
                    }
                    else
                    {
                        status = StatusReportItem.ResultStatus.Success;
                    }

                    report.UpdateReport(status, "Public Folders schema folder permissions", statusText.ToString());
                }
                else if (exchange.CurrentServer.Version >= (int)eExchServerVersion.exch2007)
                {
                    /*
                     * Warning: Outlook Web Access
                     */
                    report.UpdateReport(StatusReportItem.ResultStatus.Warning, "Outlook Web Access 2007/2010/2013/2016", "If you plan to access and retrieve archived emails over the web, the 64bit Extensions setup must be installed on the MS Exchange Client Access Server with SP1 or later.");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception ends the remaining steps. Earlier lines keep what they last showed,
                // and the error appears under its own line.
                report.UpdateReport(StatusReportItem.ResultStatus.Error, "Pre-installation tasks initialization", ex.Message);
                Tools.TraceOutput("EnsureThatTheUserHasMailbox", "Pre installation tasks for Exchange Edition", ex.Message);
                return 0;
            }

            return 2;
        }

        /// <summary>
        /// Gives the superuser DCOM access and launch permissions. Both are attempted even when the
        /// first fails, and each failure adds its own text, so one line shows everything. Without
        /// statusReport nothing runs. An exception becomes an error line and a trace. Initialize
        /// calls this on the UI thread.
        /// </summary>
        private void SetDCOMRights()
        {
            StringBuilder sb = new StringBuilder();
            StatusReport report = GetControlByName("statusReport") as StatusReport;
            if(report == null)
                return;

            try
            {
                StatusReportItem.ResultStatus status = StatusReportItem.ResultStatus.Running;
                report.UpdateReport(status, "DCOM access and launch permissions", "");
                sb.Clear();

                bool res = true;
                if (!SysInternals.SetDCOMAccess(ParentControl.InstallationInfo.UserNameWithoutDomain))
                {
                    res = false;
                    sb.AppendLine("Failed to change DCOM access permissions.");
                }

                if (!SysInternals.SetDCOMLaunch(ParentControl.InstallationInfo.UserNameWithoutDomain))
                {
                    res = false;
                    sb.AppendLine("Failed to change DCOM launch permissions.");
                }

                if (res == true)
                {
                    status = StatusReportItem.ResultStatus.Success;
                    sb.AppendLine("DCOM permissions - OK.");
                }
                else
                {
                    status = StatusReportItem.ResultStatus.Error;
                }
                report.UpdateReport(status, "DCOM access and launch permissions", sb.ToString());
            }
            catch (Exception ex)
            {
                report.UpdateReport(StatusReportItem.ResultStatus.Error, "DCOM access and launch permissions", ex.Message);
                Tools.TraceOutput("SetDCOMRights", "DCOM access and launch permissions", ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Runs the whole install when the page is initialized, in this order: clear the report,
        /// save the settings, stop services, set DCOM rights, run each product's setup and
        /// configure its database, then restart services and open the configuration tool. The last
        /// two run only when no error was left standing. Nothing happens when the page has no
        /// statusReport control.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            StatusReport statusReport = GetControlByName("statusReport") as StatusReport;
            if (statusReport != null)
            {
                statusReport.Items.Clear();

                // Resources under the application folder must exist before installinfo.xml is
                // written here, and before any SetPermissions.ps1 is written later.
                DirectoryInfo directory = new DirectoryInfo(Application.StartupPath + "\\Resources");
                if (!directory.Exists)
                {
                    directory.Create();
                }

                // The current settings are serialized as installinfo.xml in the Resources folder.
                // Each setup also gets its own copy next to its executable below.
                InstallationInfo.SerializeClass(string.Format("{0}/installinfo.xml", directory.FullName), ParentControl.InstallationInfo);

                /*
                 * Stopping NORNENIA services
                 */
                statusReport.UpdateReport(StatusReportItem.ResultStatus.Running, "Stopping running services", "Started");
                try
                {
                    ParentControl.Cursor = Cursors.WaitCursor;

                    // StopServices runs here, so every service has stopped (or its stop failed and
                    // was traced) before the status line just below reports "Finished" and the
                    // setups that follow start.
                    StopServices(null);

                }
                catch (Exception ex)
                {
                    Tools.TraceOutput("Initialize", "StopServices", ex.Message);
                }
                finally
                {
                    ParentControl.Cursor = Cursors.Default;
                }
                statusReport.UpdateReport(StatusReportItem.ResultStatus.Success, "Stopping running services", "Finished");
                // Reading Handle creates the parent's window handle if it does not exist yet,
                // which Invoke needs; the value itself is not used.
                var handle = ParentControl.Handle;
                // Invoke waits, so DCOM rights are in place before the first setup starts.
                ParentControl.Invoke(new MethodInvoker(() =>
                {
                    SetDCOMRights();
                }));

                StringBuilder error = new StringBuilder();
                // Finish set means a setup failed and the user chose to stop. It ends the loop and
                // skips restarting services and opening the configuration tool.
                bool Finish = false;
                // settingsName is never changed, so every setup is started with an empty argument
                // string.
                string settingsName = string.Empty;
                string componentName = string.Empty;
                /*
                 * initializing wizard-products
                 */
                foreach (wizardProducts product in ParentControl.RequiredComponents.Keys)
                {
                    // Auditing and Users have no setup of their own and only get database
                    // configuration. This check comes before the Finish check, so they are still
                    // configured after a stop.
                    if (product == wizardProducts.Auditing || product == wizardProducts.Users)
                    {//hogya muszaj legyen a configuracionak
                        ConfigureDatabase(ref statusReport, product);//mivel mar letezik es ez a lényeg
                        continue;
                    }
                    if (Finish)
                        break;//itt akkor ha valamelyik updatenél akkor rogton abbahagyja

                    // A collection is forced before each component, and pending finalizers are
                    // waited for at the end of the iteration.
                    GC.Collect();
                    error.Clear();
                    // The setup path comes from SetupComponents, while the install folder and the
                    // database settings come from RequiredComponents. Each product handled here
                    // must be present in both dictionaries.
                    ComponentInformation component = ParentControl.SetupComponents[product];
                    componentName = string.Format("{0} installation", component.ProductName);
                    FileInfo setupFile = new FileInfo(ParentControl.SetupComponents[product].SetupPath);

                    // A copy of the settings is written next to each setup executable before that
                    // setup runs.
                    InstallationInfo.SerializeClass(string.Format("{0}/installinfo.xml", setupFile.DirectoryName), ParentControl.InstallationInfo);

                    /*
                     * getting super user id and setting necessary exchange rights
                     */
                    if (component.wizardProduct == wizardProducts.ExchangeEdition)
                    {

                        // For ExchangeEdition, the superuser is prepared on the UI thread before
                        // its setup starts. The outcome only shows in the status report.
                        ParentControl.Invoke(new MethodInvoker(() =>
                        {
                            EnsureThatTheUserHasMailbox();
                        }));
                    }
                    /*
                     * Running setup
                     */
                    statusReport.UpdateReport(StatusReportItem.ResultStatus.Running, componentName, "Started");
                    // StartProcess returns the setup's exit code, which the switch below reads.
                    int exitCode = Tools.StartProcess(setupFile.FullName, settingsName);

                    statusReport.UpdateReport(StatusReportItem.ResultStatus.Running, string.Format("{0} installation", component.ProductName), "");
                    /* 
                     * reading guid
                     */
                    if (UpdateComponentInstallInformation(ParentControl.RequiredComponents[product]))
                    {
                        // The database is configured whenever the product's install folder is
                        // found in the registry. This check runs before the exit code is read, so
                        // a setup that ended with an error still gets its database configured if
                        // it wrote that key. The product is added to InstalledComponents only
                        // once.
                        ParentControl.Invoke(new MethodInvoker(() =>
                        {
                            ConfigureDatabase(ref statusReport, product);
                        }));
                        if (!ParentControl.InstalledComponents.ContainsKey(product))
                        {
                            ParentControl.InstalledComponents.Add(product, ParentControl.RequiredComponents[product]);
                        }
                    }

                    // Exit codes 0 and 3010 count as success, -2146233079 as a warning, and
                    // -2147213312 as a cancellation, which is reported as a warning and lets the
                    // install go on. Any other code is an error and sets Finish.
                    switch (exitCode)
                    {
                        /*
                         * Installation finished OK
                         */
                        case 0:
                        case 3010:
                            statusReport.UpdateReport(StatusReportItem.ResultStatus.Success, string.Format("{0} installation", component.ProductName), String.Format("Setup version {0} was succesfully installed", component.Version));
                            break;

                        /*
                         * DCOM installed with warning - but OK
                        */
                        case -2146233079:            //DCOM
                            statusReport.UpdateReport(StatusReportItem.ResultStatus.Warning, string.Format("{0} installation", component.ProductName), String.Format("Setup version {0} was installed with warning. Please repair the setup if the component doesn't work properly.", component.Version));
                            break;

                        default:
                            if (exitCode == -2147213312)    // cancelled / aborted
                            {
                                error.Append("Setup was cancelled or aborted.");
                                statusReport.UpdateReport(StatusReportItem.ResultStatus.Warning, componentName, error.ToString());
                            }
                            else
                            {
                                error.Append(String.Format(component.ProductName + " installation has finished with an error ({0}).", exitCode));
                                error.Append(Environment.NewLine);
                                error.Append("Setup will be aborted.");

                                statusReport.UpdateReport(StatusReportItem.ResultStatus.Error, componentName, error.ToString());
                                Finish = true;
                            }
                            break;
                    }

                    // The user can override an error. Yes clears Finish, and the next component is
                    // installed. No keeps Finish set, and the loop stops at the next iteration.
                    if (Finish && MessageBox.Show("Because of some problems during current installation process you can now cancel the installation or you can continue. In that case, please check configuration data in Archive Manager. Do you want to continue with installation process now?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {
                        Finish = false;
                    }
                    GC.WaitForPendingFinalizers();
                }

                // Services are restarted and the configuration tool is opened only when no error
                // was left standing.
                if (!Finish)
                {
                    statusReport.UpdateReport(StatusReportItem.ResultStatus.Running, "Starting services", "Started");
                    try
                    {
                        ParentControl.Cursor = Cursors.WaitCursor;

                        // StartServices runs in the background. The configuration tool may
                        // open before the services have started.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(StartServices));

                    }
                    catch (Exception ex)
                    {
                        Tools.TraceOutput("Initialize", "StartServices", ex.Message);
                    }
                    finally
                    {
                        ParentControl.Cursor = Cursors.Default;
                    }
                    // "Finished" is reported as soon as the work item is queued, not when the
                    // services are running.
                    statusReport.UpdateReport(StatusReportItem.ResultStatus.Success, "Starting services", "Finished");

                    /*
                     * Starting NORNENIA CONFIG
                     */
                    string pamconfigpath = "";
                    // The configuration tool starts only when its path is found and
                    // C:\TestSilent.txt does not exist. With IMAP among the required products it
                    // gets the argument Type:UniversalAccess.
                    if (Tools.NorneniaConfigPath(ref pamconfigpath) && !File.Exists("C:\\TestSilent.txt"))
                    {
                        if (ParentControl.RequiredComponents.ContainsKey(wizardProducts.IMAP))
                            Tools.StartProcess(pamconfigpath, "Type:UniversalAccess");
                        else
                            Tools.StartProcess(pamconfigpath, "");
                    }
                }
            }
        }

        /// <summary>
        /// Reads InstallLocation from the registry key that Tools.MSIInstallerIdentifier maps to
        /// this product, and stores it in componentInfo.InstallPath. It returns false when the
        /// product has no mapping, when the key or the value is missing, or when reading throws
        /// (that case is traced). In all of these cases InstallPath is left unchanged.
        /// </summary>
        private bool UpdateComponentInstallInformation(ComponentInformation componentInfo)
        {
            if (Tools.MSIInstallerIdentifier.ContainsKey(componentInfo.wizardProduct))
            {
                try
                {
                    using (RegistryKey key = RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, Tools.MSIInstallerIdentifier[componentInfo.wizardProduct]))
                    {
                        if (key != null)
                        {
                            object installLocation = key.GetValue("InstallLocation");
                            if (installLocation != null)
                            {
                                componentInfo.InstallPath = installLocation.ToString();
                                return true;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Tools.TraceOutput("UpdateComponentInstallInformation", componentInfo.wizardProduct, ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Configures one product's database and the settings that point to it, under a status line
        /// named after the product and database. It returns true when the scripts ran, and for
        /// products with nothing to run. It returns false when the database name is empty, when the
        /// install folder is unknown, when the scripts failed, or on an exception, which is
        /// reported as a warning while the install continues.
        /// </summary>
        protected bool ConfigureDatabase(ref StatusReport statusReport, wizardProducts product)
        {
            string componentName = "";
            ComponentInformation component = ParentControl.RequiredComponents[product];
            switch (product)
            {
                // These products run no scripts and always count as configured. Search only
                // registers search scopes for the archive products.
                case wizardProducts.Search:
                case wizardProducts.ArchiveWeb:
                case wizardProducts.ExchangeExtensionEdition:
                case wizardProducts.SMTP:
                    {
                        if (product == wizardProducts.Search)
                        {
                            UpdateDatabaseInformationForSearch(component);
                        }
                        return true;
                    }
            }

            // For example, ExchangeEdition with database ARCH gives "ExchangeEdition database
            // configuration 'ARCH'". The same text travels in state[0] and names the line
            // RunSQLScriptsForProduct writes its errors to.
            componentName = string.Format("{0} database configuration '{1}'", product.ToString(), component.DatabaseName);
            if (string.IsNullOrEmpty(component.DatabaseName))
            {
                statusReport.UpdateReport(StatusReportItem.ResultStatus.Error, componentName, "Unable to read database name properly for component.");
                return false;
            }

            try
            {
                statusReport.UpdateReport(StatusReportItem.ResultStatus.Running, componentName, "Started");
                
                #region ProcessSearchAndProductScripts
                string InstallationLocation = String.Empty;

                if (product == wizardProducts.Users)
                {
                    // Users takes its folder from the multi-tenant location, not from the
                    // registry.
                    InstallationLocation = SpecialTools.MultiTenantFolderPath;
                }
                else if (product == wizardProducts.Auditing)
                {
                    // The install folder is taken from the service executable path. For example,
                    // C:\X\PAMAuditingSv.exe gives C:\X.
                    InstallationLocation = SvcUtility.GetServiceExePath("PAM Auditing Service");
                    if (!string.IsNullOrEmpty(InstallationLocation))
                        InstallationLocation = InstallationLocation.Replace(@"\PAMAuditingSv.exe","");
                }
                else
                {
                    // Other products get their folder from SpecialTools. An empty result leads to
                    // the warning at the end of this method.
                    SpecialTools.InstallationLocationForInstalledComponent(product, ref InstallationLocation);
                }
                if (!string.IsNullOrEmpty(InstallationLocation))
                {
                    #region Scripts

                    // install database tables
                    ParentControl.Cursor = Cursors.WaitCursor;
                    // The layout must match the indexes RunSQLScriptsForProduct reads. The script
                    // root is joined with '/', so C:\X and a scripts folder named Sql give
                    // C:\X/Sql/.
                    object[] state = new object[]{componentName,
                                                                    string.Format(@"{0}/{1}/",InstallationLocation,Tools.MSIInstallerIdentifierScripts[product]),
                                                                    component.DatabaseName,
                                                                    InstallationLocation
                                                                    };
                    ParentControl.Cursor = Cursors.WaitCursor;

                    String ScriptVersion = "";
                    bool scriptresult = RunSQLScriptsForProduct(component, state, ref ScriptVersion);
                    // The version found from the scripts is stored on the component, even when it
                    // is empty, before the registry and config writers below read it.
                    component.DatabaseVersion = ScriptVersion;
                    if (string.IsNullOrEmpty(ScriptVersion))
                    {
                        Tools.TraceOutput("ConfigureDatabase", "ScriptVersion", "Script version is empty");
                    }
                    
                    StringBuilder sb = new StringBuilder();
                    StatusReportItem item = statusReport.GetItem(componentName);
                    if (item != null)
                    {
                        sb.Append(item.Comment);
                    }

                    #endregion
                    #region UpdateDatabaseInformations by component
                    switch (product)
                    {
                        case wizardProducts.FilesEdition:
                            UpdateDatabaseInformationForFilesEdition(component);
                            break;
                        case wizardProducts.ExchangeEdition:
                            UpdateDatabaseInformationForExchangeEdition(component);

                            if (scriptresult)
                            {
                                // The version is written to the database only after the scripts
                                // succeed; on Oracle the call goes through the EXCHANGEPAM
                                // package.
                                SetDatabaseVersion(component, "EXCHANGEPAM", ".EXCHANGEPAM");
                                // The installing account gets access with every allow bit except
                                // the sign bit set (Int64.MaxValue) and no deny bits.
                                // ExecuteProcedure adds the schema in front of the name, so schema
                                // S gives S.EXCHANGEPAM.ADDACCESSPERM on Oracle and
                                // S.SP_EXPAM_ADDACCESSPERM otherwise.
                                ProcedureParameter[] accessParameters = new ProcedureParameter[] 
                                    {
                                        new ProcedureParameter("SID", ParameterType.VARCHAR, 184, System.Data.ParameterDirection.Input, SpecialTools.CurrentUserSID),
                                        new ProcedureParameter("USERNAME", ParameterType.NVARCHAR, 256, System.Data.ParameterDirection.Input, SpecialTools.CurrentUserDomainName),
                                        new ProcedureParameter("ISGROUP", ParameterType.BOOLEAN,0, System.Data.ParameterDirection.Input, false),
                                        new ProcedureParameter("ALLOW_MASK", ParameterType.LONGINT, 0, System.Data.ParameterDirection.Input, Int64.MaxValue),
                                        new ProcedureParameter("DENY_MASK", ParameterType.LONGINT, 0, System.Data.ParameterDirection.Input, 0)
                                    };
                                if (SpecialTools.GetDatabaseType(component.DatabaseProvider) == "ORACLE")
                                    ExecuteProcedure(component, "EXCHANGEPAM.ADDACCESSPERM", accessParameters);
                                else
                                    ExecuteProcedure(component, "SP_EXPAM_ADDACCESSPERM", accessParameters);
                            }
                            else
                            {
                                sb.AppendLine("Unable to set permissions, the scripts didn't run correctly. Please run Configuration Manager");
                            }
                            break;
                        case wizardProducts.Users:
                            // Users writes its settings to the Web.config under
                            // PAM\Web\MultiTenantWS in the multi-tenant folder.
                            UpdateDatabaseInformationForMultiTenant(component, Path.Combine(InstallationLocation, @"PAM\Web\MultiTenantWS\"));
                            if (scriptresult)
                            {
                                SetDatabaseVersion(component, "Users", ".MULTITENANT");
                            }
                            else
                            {
                                sb.AppendLine("Unable to set Database Version for component, the scripts didn't run correctly. Please run Configuration Manager");
                            }
                            break;
                        case wizardProducts.Auditing:
                            UpdateDatabaseInformationForAuditing(component, InstallationLocation);
                            if (scriptresult)
                            {
                                SetDatabaseVersion(component, "Auditing", ".AUDITING");
                            }
                            else
                            {
                                sb.AppendLine("Unable to set Database Version for component, the scripts didn't run correctly. Please run Configuration Manager");
                            }
                            break;
                        case wizardProducts.HSM:
                            // HSM always rewrites its registry data; scriptresult only decides
                            // whether DBVer is updated.
                            UpdateDatabaseInformationForHSM(component, scriptresult);
                            break;
                        case wizardProducts.IMAP:
                            UpdateDatabaseInformationForIMAP(component, InstallationLocation);
                            if (scriptresult)
                            {
                                SetDatabaseVersion(component, "Universal Access", ".PACKAGE_IMAP_FUNCTIONS");
                            }
                            else
                            {
                                sb.AppendLine("Unable to set Database Version for component, the scripts didn't run correctly. Please run Configuration Manager");
                            }
                            break;
                    }
                    #endregion

                    ParentControl.Cursor = Cursors.Default;


                    #region HSMConfigurationWithFile or Exchange edition
                    // On success the Started line is replaced with a success message.
                    if (scriptresult)
                    {
                        statusReport.UpdateReport(StatusReportItem.ResultStatus.Success, componentName, "Database configuration scripts finished successfully.");
                    }

                    //in case of result == false, the status has already set to error

                    if (component.wizardProduct == wizardProducts.FilesEdition &&
                        ParentControl.InstalledComponents.ContainsKey(wizardProducts.HSM) == false)
                    {
                        // Files Edition sets up an HSM store and schema itself only when HSM is
                        // not recorded as installed. This runs only after the scripts succeed;
                        // otherwise a warning is reported and nothing is attempted.
                        componentName = "HSM Schema and Store Configuration";
                        if (scriptresult)
                        {
                            statusReport.UpdateReport(StatusReportItem.ResultStatus.Running, componentName, "Configuration process started");
                            if (!ConfigureHSMSchemaAndStore())
                            {
                                statusReport.UpdateReport(StatusReportItem.ResultStatus.Warning, componentName, "Unable to configure HSM schema and stores properly. Please, run Configuration manager after installation and check HSM configuration manually.");
                            }
                            else
                            {
                                statusReport.UpdateReport(StatusReportItem.ResultStatus.Success, componentName, "Finished");
                            }
                        }
                        else
                        {
                            statusReport.UpdateReport(StatusReportItem.ResultStatus.Warning, componentName, "Unable to configure HSM schema and stores properly. Please, run Configuration manager after installation and check HSM configuration manually.");
                        }
                    }
                    else
                    {
                        Tools.TraceOutput("ConfigureDatabase", component.wizardProduct, "HSM Schema and Store Configuration is excluded.");
                    }
                    #endregion

                    // When Search was installed earlier but is not part of this run, its scopes
                    // are updated for the archive products configured now.
                    if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.Search)
                        && ParentControl.RequiredComponents.ContainsKey(wizardProducts.Search) == false)
                    {
                        UpdateDatabaseInformationForSearch(ParentControl.InstalledComponents[wizardProducts.Search]);
                    }
                    return scriptresult;
                }
                else
                {
                    statusReport.UpdateReport(StatusReportItem.ResultStatus.Warning, componentName, "Unable to identify the installation destination for the component. Please run the SQL scripts from Configuration Manager.");
                    return false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // A message ending in " '.'." loses its last 17 characters and gets a single
                // period. For example, a 40-character message keeps its first 23 characters plus
                // ".".
                string message = (ex.Message.EndsWith(" '.'.") ? ex.Message.Substring(0, (ex.Message.Length - 17)) + "." : ex.Message);

                statusReport.UpdateReport(StatusReportItem.ResultStatus.Warning, componentName, "Database scripts finished with problems, setup will continue. Please run the SQL scripts from Configuration console when installation package finish. " + message);
                Tools.TraceOutput("ConfigurationDatabase", componentName, message);
            }

            return false;
        }

        /// <summary>
        /// Creates the HSM database objects, then a store, then a schema that refers to the store
        /// by name, using the names in InstallationInfo and restarting the HSM service after each
        /// stage. A negative store id, or a negative schema id other than -2, makes the result
        /// false. Restart failures are only traced.
        /// </summary>
        private bool ConfigureHSMSchemaAndStore()
        {
            bool retVal = true;

            try
            {
                HSMTools hsmTools = new HSMTools();

                hsmTools.EnsureDatabaseObjects();
                if (hsmTools.RestartHSM() == false)
                {
                    Tools.TraceOutput("CreateNewStore", "RestartHSM", "It was not possible to restart the HSM service.");
                }

                int store = hsmTools.CreateNewStore(ParentControl.InstallationInfo.HsmStoreName, ParentControl.InstallationInfo.HsmStorePath);
                if (store < 0)
                {
                    Tools.TraceOutput("CreateNewStore", "HSM installation", "It was not possible to create the HSM store.");
                    retVal = false;
                }

                if (hsmTools.RestartHSM() == false)
                {
                    Tools.TraceOutput("CreateNewStore", "HSM installation", "It was not possible to restart the HSM service.");
                }

                int schema = hsmTools.CreateNewSchema(ParentControl.InstallationInfo.HsmStoreName, ParentControl.InstallationInfo.HsmSchemaName);

                if (schema < 0 && schema != -2)
                {
                    Tools.TraceOutput("CreateNewSchema", "HSM installation", "It was not possible to create the HSM schema.");
                    retVal = false;
                }

                if (hsmTools.RestartHSM() == false)
                {
                    Tools.TraceOutput("CreateNewSchema", "HSM installation", "It was not possible to restart the HSM service.");
                }

            }
            catch (Exception ex)
            {
                Tools.TraceOutput("ConfigureHSMSchemaAndStore", ex.Message, "");
            }


            return retVal;
        }

        /// <summary>
        /// Runs a stored procedure in the component's schema and copies output values back into the
        /// given parameter array. Errors are traced and not rethrown, and the method returns
        /// normally either way. The connection is closed in finally and disposed by using.
        /// </summary>
        public void ExecuteProcedure(ComponentInformation component, string procedureName, ProcedureParameter[] parameters)
        {
            try
            {
                using (PamDBConnection NorneniaData = new PamDBConnection(SpecialTools.GetDatabaseType(component.DatabaseProvider) == "MSSQL" ? DatabaseType.MsSql : DatabaseType.Oracle))
                {
                    try
                    {
                        using (PamDBCommand scriptCommand = new PamDBCommand())
                        {
                            scriptCommand.Connection = NorneniaData;
                            scriptCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            // The schema is put in front of the name, so schema S with SP_X gives
                            // S.SP_X.
                            scriptCommand.CommandText = component.DatabaseSchema + "." + procedureName;
                            ArrayList OutputParameterIndex = null;
                            ProcedureParameter param = null;

                            for (int i = 0; i < parameters.Length; i++)
                            {
                                param = parameters[i];

                                scriptCommand.AddParameter(param.Name, param.Type.ToFieldType(), param.Size);
                                scriptCommand.SetParameterDirection(i, param.Direction);
                                // ADO.NET parameters take DBNull.Value, not null, for a missing
                                // value, so a null Value is converted.
                                scriptCommand.SetParameter(i, param.Value == null ? DBNull.Value : param.Value);

                                // Indexes of output and return parameters are kept so that their
                                // values can be copied back after execution.
                                if (param.Direction != System.Data.ParameterDirection.Input)
                                {
                                    if (OutputParameterIndex == null)
                                    {
                                        OutputParameterIndex = new ArrayList();
                                    }

                                    OutputParameterIndex.Add(i);
                                }
                            }

                            // The connection string is set and the connection opened only after
                            // every parameter is in place.
                            NorneniaData.ConnectionString = component.DatabaseConnectionStringWithoutProvider;
                            NorneniaData.Open();
                            scriptCommand.ExecuteNonQuery();

                            if (OutputParameterIndex != null)
                            {
                                Object output = null;
                                for (int i = 0; i < OutputParameterIndex.Count; i++)
                                {
                                    output = scriptCommand.Parameters[(int)OutputParameterIndex[i]].Value;
                                    // Output values are written back into the caller's array, with
                                    // DBNull turned into null, so the caller reads results from
                                    // the same ProcedureParameter objects it passed in.
                                    parameters[(int)OutputParameterIndex[i]].Value = (output == DBNull.Value ? null : output);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed command or connection is traced here and does not reach the
                        // caller.
                        Tools.TraceOutput("ExecuteProcedre [Command]", procedureName, ex);
                    }
                    finally
                    {
                        if (NorneniaData != null)
                            NorneniaData.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("ExecuteProcedre", procedureName, ex);
            }
        }

        /// <summary>
        /// Calls the schema's SET_DBVERSION procedure with the application name and the four parts
        /// of component.DatabaseVersion. Every failure is traced and swallowed.
        /// </summary>
        protected void SetDatabaseVersion(ComponentInformation component, string Name, string OraclePackageName)
        {
            try
            {
                String dbType = SpecialTools.GetDatabaseType(component.DatabaseProvider);

                // The connection class is created by reflection from the type name that
                // SpecialTools.GetProvider gives for the database type. If that type cannot be
                // loaded, the outer catch traces the error.
                using (System.Data.IDbConnection NorneniaData = (System.Data.IDbConnection)Activator.CreateInstance(Type.GetType(SpecialTools.GetProvider(dbType))))
                {
                    try
                    {
                        NorneniaData.ConnectionString = component.DatabaseConnectionStringWithoutProvider;
                        using (System.Data.IDbCommand scriptCommand = NorneniaData.CreateCommand())
                        {
                            scriptCommand.Connection = NorneniaData;
                            scriptCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            StringBuilder commandText = new StringBuilder();
                            commandText.Append(component.DatabaseSchema);

                            // Oracle procedures live in a package. Schema S with package .AUDITING
                            // gives S.AUDITING.SET_DBVERSION; other databases give
                            // S.SET_DBVERSION.
                            if (SpecialTools.GetDatabaseType(component.DatabaseProvider) == "ORACLE")
                            {
                                commandText.Append(OraclePackageName);
                            }
                            commandText.Append(".SET_DBVERSION");
                            scriptCommand.CommandText = commandText.ToString();

                            Version version = new Version(component.DatabaseVersion);

                            System.Data.IDbDataParameter parameter = scriptCommand.CreateParameter();
                            parameter.DbType = System.Data.DbType.AnsiString;
                            parameter.ParameterName = "APPNAME";
                            parameter.Size = 50; parameter.Value = Name; scriptCommand.Parameters.Add(parameter);

                            parameter = scriptCommand.CreateParameter();
                            parameter.DbType = System.Data.DbType.Int32;
                            parameter.ParameterName = "MAJOR"; parameter.Value = version.Major; scriptCommand.Parameters.Add(parameter);

                            parameter = scriptCommand.CreateParameter();
                            parameter.DbType = System.Data.DbType.Int32;
                            parameter.ParameterName = "MINOR"; parameter.Value = version.Minor; scriptCommand.Parameters.Add(parameter);

                            parameter = scriptCommand.CreateParameter();
                            parameter.DbType = System.Data.DbType.Int32;
                            parameter.ParameterName = "BUILD"; parameter.Value = version.Build; scriptCommand.Parameters.Add(parameter);

                            parameter = scriptCommand.CreateParameter();
                            parameter.DbType = System.Data.DbType.Int32;
                            parameter.ParameterName = "REVISION"; parameter.Value = version.Revision; scriptCommand.Parameters.Add(parameter);

                            NorneniaData.Open();
                            scriptCommand.ExecuteNonQuery();
                            Tools.TraceOutput("SetDatabaseVersion", "DB version was set correctly", component.DatabaseVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tools.TraceOutput("SetDatabaseVersion", ex.Message, component.DatabaseVersion);
                    }
                    finally
                    {
                        // The connection is closed if still open and then disposed here; the using
                        // block disposes it again on exit.
                        if (NorneniaData != null)
                        {
                            if (NorneniaData.State != System.Data.ConnectionState.Closed)
                                NorneniaData.Close();
                            NorneniaData.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("SetDatabaseVersion", ex.Message, ex);
            }
        }

        #region UpdateDateBaseInformrmationForFileEdition
        /// <summary>
        /// Writes HSM database settings into the first registry key found, trying the Brabefen key
        /// before the PAM one, and returns without writing when neither exists. Exceptions go to
        /// InteractException.
        /// </summary>
        protected void UpdateDatabaseInformationForHSM(ComponentInformation component, bool SQLScriptState)
        {
            try
            {
                // The Brabefen key is preferred and the NORNENIA key is the fallback. If neither
                // exists, nothing is written.
                RegistryKey regkey = RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, RegistryReflection.BrabefenHSMRegistryBase);
                if (regkey == null)
                {
                    regkey = RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, RegistryReflection.PAMHSMRegistryBase);
                    if (regkey == null)
                    {
                        return;
                    }
                }

                // DBCompany gets the database type name, for example MSSQL or ORACLE.
                regkey.SetValue("DBCompany", SpecialTools.GetDatabaseType(component.DatabaseProvider));
                // DBVer is replaced only after the scripts succeed, so a failed run keeps the
                // version the key already held.
                if (SQLScriptState)
                {
                    regkey.SetValue("DBVer", component.DatabaseVersion);
                }
                regkey.SetValue("DBConnectionString", component.DatabaseConnectionStringSimple);
                regkey.SetValue("DBSchema", component.DatabaseSchema);
                regkey.SetValue("DBUser", (string.IsNullOrEmpty(component.DatabaseAccount) ? string.Empty : component.DatabaseAccount));
                // An empty password is stored as an empty binary value. Any other password is
                // stored as the bytes from SetPasswordByServerUtilByteArray.
                if (string.IsNullOrEmpty(component.DatabasePassword))
                {
                    regkey.SetValue("DBUserPass", System.Text.Encoding.ASCII.GetBytes(string.Empty), RegistryValueKind.Binary);
                }
                else
                {
                    regkey.SetValue("DBUserPass", ComponentInformation.SetPasswordByServerUtilByteArray(component.DatabasePassword), RegistryValueKind.Binary);
                }

                // set missing data
                if (regkey.GetValue("BUSY_Max") == null)
                {
                    // From here on, each value is written only when it is absent, so an existing
                    // installation keeps its own settings.
                    regkey.SetValue("BUSY_Max", 501, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("BUSY_Wait") == null)
                {
                    regkey.SetValue("BUSY_Wait", 1000, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("DBCommandTimeOut") == null)
                {
                    regkey.SetValue("DBCommandTimeOut", 30, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("DBConnectionObjectCacheSize") == null)
                {
                    regkey.SetValue("DBConnectionObjectCacheSize", 100, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("DBConnectionObjectCacheTimeSec") == null)
                {
                    regkey.SetValue("DBConnectionObjectCacheTimeSec", 60, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("DefaultCachingType") == null)
                {
                    regkey.SetValue("DefaultCachingType", "OFF", RegistryValueKind.String);
                }

                if (regkey.GetValue("EnableDuplDetection") == null)
                {
                    regkey.SetValue("EnableDuplDetection", 1, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("FullTextServer") == null)
                {
                    regkey.SetValue("FullTextServer", "", RegistryValueKind.String);
                }

                if (regkey.GetValue("FullTextServerNotify") == null)
                {
                    regkey.SetValue("FullTextServerNotify", 0, RegistryValueKind.DWord);
                }

                regkey.Close();
            }
            catch (Exception ex)
            {
                // Exceptions are passed to InteractException.
                InteractException("UpdateDatabaseInformationForHSM", ex);
            }
        }

        /* register database infromation for Files Edition
        */
        protected void UpdateDatabaseInformationForFilesEdition(ComponentInformation component)
        {
            try
            {
                // Files Edition settings are written through the 64-bit registry view. A missing
                // key means nothing is written, and the post-processing config below is not
                // touched either.
                RegistryKey regkey = RegistryReflection.ReadRegistryKeyValue64(RegistryHive.LocalMachine, RegistryReflection.SYBEMEX4filesRegistryBase);
                if (regkey == null)
                    return;

                //SQLSERVER or ORACLE
                regkey.SetValue("dbtype", (SpecialTools.GetDatabaseType(component.DatabaseProvider).ToUpper() == "MSSQL" ? "sqlserver" : "oracle"));
                // dbtype, set on the line above, is sqlserver for MSSQL and oracle for any other
                // type. Both connection strings are stored, with and without the provider. The
                // password is encrypted with Crypter, and an empty one stays empty.
                regkey.SetValue("dbversion", component.DatabaseVersion);
                regkey.SetValue("dbconnectionstringADO", component.DatabaseConnectionStringSimple);
                regkey.SetValue("dbconnectionstring", component.DatabaseConnectionStringSimpleWithoutProvider);
                regkey.SetValue("dbschema", component.DatabaseSchema);
                regkey.SetValue("dbuser", (string.IsNullOrEmpty(component.DatabaseAccount) ? string.Empty : component.DatabaseAccount));
                regkey.SetValue("dbpassword", (string.IsNullOrEmpty(component.DatabasePassword) ? string.Empty : Crypter.encrypt(component.DatabasePassword)));

                /*
                 * Destroying registry key-handler
                 */
                regkey.Close();


                /*
                 * Updating config files
                 */
                UpdatePostprocessingPluginDatabaseConnectionString(component);
            }
            catch (Exception ex)
            {
                // Failures from the registry writes or the config update are passed to
                // InteractException.
                InteractException("UpdateDatabaseInformationForFilesEdition", ex);
            }
        }
        #endregion

        #region UpdateDateBaseInformrmationForExchangeEdition
        /*
        * register database infromation for Exchange Edition
        */
        protected void UpdateDatabaseInformationForExchangeEdition(ComponentInformation component)
        {
            // The password is encrypted once and shared by the registry and config sections. If
            // encryption throws, the registry part is skipped and the config files get an empty
            // password.
            string password = string.Empty;
            #region Registry==
            try
            {
                password = string.IsNullOrEmpty(component.DatabasePassword) ? string.Empty : Crypter.encrypt(component.DatabasePassword);

                // The Brabefen database key is preferred and the PAM4exchange key is the fallback.
                // With neither, the method returns before touching any config file.
                RegistryKey regkey = RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, RegistryReflection.BrabefenExchangeRegistryDatabase);
                if (regkey == null)
                {
                    regkey = RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, RegistryReflection.PAM4exchangeRegistryDatabase);
                    if (regkey == null)
                    {
                        return;
                    }
                }

                // Connection data, schema, password and version are overwritten on every run.
                regkey.SetValue("PamDBConnectionString", component.DatabaseConnectionStringSimple);
                regkey.SetValue("PamDBSchema", component.DatabaseSchema);
                regkey.SetValue("PamDBPassword", password);
                regkey.SetValue("PamDBVersion", component.DatabaseVersion);


                /*
                    * fresh install
                    */
                if (regkey.GetValue("EnableOutlookItemsArchivation") == null)
                {
                    // The defaults here are written only when a value is absent, so a reinstall
                    // keeps existing settings.
                    regkey.SetValue("EnableOutlookItemsArchivation", 1, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("CompressMSG") == null)
                {
                    regkey.SetValue("CompressMSG", 1, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("CompressAttachments") == null)
                {
                    regkey.SetValue("CompressAttachments", 1, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("NotCompressibleExtensions") == null)
                {
                    regkey.SetValue("NotCompressibleExtensions", "zip;arj;rar;pdf", RegistryValueKind.String);
                }

                if (regkey.GetValue("GlobalDisableUnreadArchivation") == null)
                {
                    regkey.SetValue("GlobalDisableUnreadArchivation", 0, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("DISABLENOTFINISHEDAPPOINTMENTS") == null)
                {
                    regkey.SetValue("DISABLENOTFINISHEDAPPOINTMENTS", 1, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("MultiServerID") == null)
                {
                    regkey.SetValue("MultiServerID", 1, RegistryValueKind.DWord);
                }

                if (regkey.GetValue("TYPEOFSERVER") == null)
                {
                    regkey.SetValue("TYPEOFSERVER", 0, RegistryValueKind.DWord);
                }

                /*
                 * Release registry key
                 */
                regkey.Close();
            }
            catch (Exception ex)
            {
                InteractException("UpdateDatabaseInformationForExchangeEdition", ex);
            }
            #endregion
            #region Config
            try
            {
                //web config dbschema user dbpass dbconnectionstringIIS
                String[] configNames = new String[] { "dbtype", "connectionstring", "dbuser", "dbschema", "dbpassword" };
                // Values line up with configNames by index; UpdateConfigFile pairs them the same
                // way.
                String[] configValues = new String[] {   SpecialTools.GetDatabaseType(component.DatabaseProvider).ToUpper(),
                                                                    component.DatabaseConnectionStringWithoutProvider,
                                                                    component.DatabaseAccount,
                                                                    component.DatabaseSchema,
                                                                    password
                                                               };

                //Error Gatherer
                UpdateConfigFile(Path.Combine(component.InstallPath, @"Web\ErrorGatherer\web.config"), configNames, configValues, "");
                
                //DirectArchive Web
                UpdateConfigFile(Path.Combine(component.InstallPath, @"Web\exchangeNORNENIADirectArchiveWS\web.config"), configNames, configValues, "");

                //NORNENIAManagerSv config file
                string norneniaManagerServiceConfigPath = Path.Combine(component.InstallPath, @"Services\exchangeNORNENIAManagerSv\exchangeNORNENIAManagerSv.exe.config");
                String[] norneniaManagerServiceConfigNames = new String[] { "DBCompany", "DBServer", "DBTable", "DBUser", "DBSchema", "DBPassword" };
                // DBTable carries the database name only for MSSQL; other types get an empty
                // value. DBServer gets the database server name.
                String[] norneniaManagerServiceConfigValues = new String[] { SpecialTools.GetDatabaseType(component.DatabaseProvider).ToUpper(),
                                                                                      component.DatabaseServer,
                                                                                      (SpecialTools.GetDatabaseType(component.DatabaseProvider).ToUpper() == "MSSQL")?component.DatabaseName:"",
                                                                                      component.DatabaseAccount,
                                                                                      component.DatabaseSchema,
                                                                                      password
                                                                                    };
                UpdateConfigFile(norneniaManagerServiceConfigPath, norneniaManagerServiceConfigNames, norneniaManagerServiceConfigValues, "");

                // The post-processing config is updated last, in its exchange section.
                UpdatePostprocessingPluginDatabaseConnectionString(component);
            }
            catch (Exception ex)
            {
                InteractException("UpdateDatabaseInformationForExchangeEdition", ex);
            }
            #endregion 
        }

        /// <summary>
        /// Writes the database settings into the post-processing service config under Common Files.
        /// They go into a custom section named exchange for ExchangeEdition and file for any other
        /// product. UpdateConfigFile creates that section when needed and does nothing when the
        /// file is absent.
        /// </summary>
        protected void UpdatePostprocessingPluginDatabaseConnectionString(ComponentInformation component)
        {
            string password = string.Empty;
            #region Update post processing
            try
            {
                password = string.IsNullOrEmpty(component.DatabasePassword) ? string.Empty : Crypter.encrypt(component.DatabasePassword);

                //post processing plugin
                String[] configNames = new String[] { "dbtype", "connectionstring", "dbuser", "dbschema", "dbpassword" };
                String[] configValues = new String[] {   SpecialTools.GetDatabaseType(component.DatabaseProvider).ToUpper(),
                                                                    component.DatabaseConnectionStringSimpleWithoutProvider,
                                                                    component.DatabaseAccount,
                                                                    component.DatabaseSchema,
                                                                    password
                                                               };

                UpdateConfigFile(Path.Combine(SpecialTools.CommonFiles, @"PAM\Services\PamPostProcessingSv\PAMPostProcessingSv.exe.config"), configNames, configValues, (component.wizardProduct == wizardProducts.ExchangeEdition ? "exchange" : "file"));
            }
            catch (Exception ex)
            {
                InteractException("UpdatePostprocessingPluginDatabaseConnectionString", ex);
            }
            #endregion 
        }

        /* data for Universal Access Exchange Edition
         * NORNENIA UNIVERSAL ACCESS Product's configurations files
         * //web config dbschema user dbpass dbconnectionstringIIS
         */
        protected void UpdateDatabaseInformationForIMAP(ComponentInformation component, string InstallPath)
        {
            string password = string.Empty;
            #region Update Config

            try
            {
                // The config file is looked up under the component's InstallPath. When it is
                // absent, the method returns without changes.
                string configFile = Path.Combine(component.InstallPath, @"IMAPServerArchiveManager.exe.config");
                if (!File.Exists(configFile))
                {
                    return;
                }

                password = string.IsNullOrEmpty(component.DatabasePassword) ? string.Empty : Crypter.encrypt(component.DatabasePassword);

                //IMAP_Config dbschema user dbpass dbconnectionstringIIS dbcompany
                String[] configNames = new String[] { "DataBaseType", 
                    (SpecialTools.GetDatabaseType(component.DatabaseProvider) != "MSSQL") 
                        ?"OracleConnectionString":"SqlServerConnectionString", 
                        "User","Schema", "Password" };
                // The connection-string key depends on the database: OracleConnectionString for
                // non-MSSQL and SqlServerConnectionString for MSSQL. DataBaseType gets Oracle or
                // SqlServer to match.
                String[] configValues = new String[] {   
                    (SpecialTools.GetDatabaseType(component.DatabaseProvider) == "MSSQL")?"SqlServer":"Oracle",
                    component.DatabaseConnectionStringSimple,
                    component.DatabaseAccount,
                    component.DatabaseSchema,
                    password
                };

                UpdateConfigFile(configFile, configNames, configValues, "");
            }
            catch (Exception ex)
            {
                InteractException("UpdateDatabaseInformationForExchangeEdition", ex);
            }

            #endregion
        }
        #endregion

        #region SearchComponent
        #region Private metods

        /// <summary>
        /// Prefers the component required in this run over one recorded as already installed, and
        /// returns null when the product is in neither.
        /// </summary>
        private ComponentInformation GetComponentForProduct(wizardProducts product)
        {
            if (ParentControl.RequiredComponents.ContainsKey(product))
            {
                return ParentControl.RequiredComponents[product];
            }
            else if (ParentControl.InstalledComponents.ContainsKey(product))
            {
                return ParentControl.InstalledComponents[product];
            }
            else
                return null;
        }

        /// <summary>
        /// Builds a connection string with no password; the password travels separately on the
        /// Scope. ORACLE and OLEDB give Data Source and User Id. MSSQL with integrated
        /// authentication gives SSPI. Any other case, or an exception, falls to the login form:
        /// server S, database D and account A give "Data Source=S;Initial Catalog=D;User Id=A; ".
        /// </summary>
        private String CreateConnectionStringForSearch(ComponentInformation component)
        {
            try
            {
                switch (SpecialTools.GetDatabaseType(component.DatabaseProvider))
                {
                    case "ORACLE":
                    case "OLEDB":
                        return String.Format("Data Source={0};User Id={1};", component.DatabaseServer, component.DatabaseAccount);

                    default:
                        if (component.IsIntegratedWindowsAuthentication())
                        {
                            return String.Format("Data Source={0};Initial Catalog={1};Integrated Security={2};",
                                component.DatabaseServer, component.DatabaseName, "SSPI");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CreateBasicConnectionStringSimpleWithoutProvider - {0}",ex));
            }

            return String.Format("Data Source={0};Initial Catalog={1};User Id={2}; ",  component.DatabaseServer, component.DatabaseName, component.DatabaseAccount);
        }

        protected void AddScopeForProductIntoTheSearch(ComponentInformation component)
        {
            string password = string.Empty;
            try
            {
                // An encryption failure is traced, and the scope is still added with an empty
                // password.
                password = string.IsNullOrEmpty(component.DatabasePassword) ? string.Empty : Crypter.encrypt(component.DatabasePassword);
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("AddScopeForProductIntoTheSearch", ex.Message, component.wizardProduct);
            }

            try
            {
                // The new scope names this machine as its server, with a timeout of 60.
                Scope scope = new Scope();
                scope.ConnectionString = CreateConnectionStringForSearch(component);
                scope.DatabaseSchema = component.DatabaseSchema;
                scope.DatabaseType = (SpecialTools.GetDatabaseType(component.DatabaseProvider) == "MSSQL")
                                            ? DatabaseServerType.Mssql
                                            : DatabaseServerType.Oracle;
                //if mssql add application name to recognize to database connection from search
                if (scope.DatabaseType == DatabaseServerType.Mssql)
                {
                    // For example, Data Source=S;... becomes Application Name=NorneniaSearch;Data
                    // Source=S;...
                    scope.ConnectionString = "Application Name=NorneniaSearch;" + scope.ConnectionString;
                }

                // Integrated authentication stores no password on the scope.
                scope.Password = component.IsIntegratedWindowsAuthentication()
                                          ? null
                                          : password;
                scope.Product = (component.wizardProduct == wizardProducts.ExchangeEdition)
                                         ? ProductType.Pam4Exchange
                                         : ProductType.Pam4Files;
                scope.Server = Environment.MachineName;
                scope.Timeout = 60;
                Tools.TraceOutput("AddScopeForProductIntoTheSearch", scope.Server, component.wizardProduct);
                ConfigReaderWriter.WriteScope(scope);
                ConfigReaderWriter.SaveChanges();
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("AddScopeForProductIntoTheSearch", component.wizardProduct, ex);
            }
        }
        #endregion
        /// <summary>
        /// Adds a search scope for the Exchange and Files editions when the product is known and no
        /// matching scope exists. A scope matches when the product is the same and its Server
        /// equals the component's database server or localhost, ignoring case. Scopes are read
        /// once. If reading throws, scopes stays null and neither product is added.
        /// </summary>
        protected void UpdateDatabaseInformationForSearch(ComponentInformation component)
        {
            ComponentInformation componentExchangeEdition = GetComponentForProduct(wizardProducts.ExchangeEdition);
            ComponentInformation componentFilesEdition = GetComponentForProduct(wizardProducts.FilesEdition);
            List<Scope> scopes = null;
            try
            {
                scopes = ConfigReaderWriter.ReadScopes();
                if (componentExchangeEdition != null && scopes != null)
                {
                    // For example, with database server SQL1, an existing Pam4Exchange scope whose
                    // Server is sql1 or LOCALHOST means no new scope is added.
                    Scope scope = scopes.Where(p => (p.Server.ToLower() == componentExchangeEdition.DatabaseServer.ToLower() || p.Server.ToLower() == "localhost") && p.Product == ProductType.Pam4Exchange).FirstOrDefault();
                    if (scope == null)
                    {
                        AddScopeForProductIntoTheSearch(componentExchangeEdition);
                    }
                }
            }
            catch (Exception ex)
            {
                InteractException("UpdateDatabaseInformationForExchangeEdition (Exchange edition)", ex);
            }

            try
            {
                if (componentFilesEdition != null && scopes != null)
                {
                    Scope scope = scopes.Where(p => (p.Server.ToLower() == componentFilesEdition.DatabaseServer.ToLower() || p.Server.ToLower() == "localhost") && p.Product == ProductType.Pam4Files).FirstOrDefault();
                    if (scope == null)
                    {
                        AddScopeForProductIntoTheSearch(componentFilesEdition);
                    }
                }
            }
            catch (Exception ex)
            {
                InteractException("UpdateDatabaseInformationForExchangeEdition  (Files edition)", ex);
            }
        }
        #endregion

        #region MultiTenant & Auditing
        /// <summary>
        /// Returns the node at XPath in configXml. When the node is missing, it creates the missing
        /// element steps and saves the file. The path is split on '/' and walked up to the first
        /// step starting with @. Attributes are added to the last node, and the file is saved
        /// again, only when XPath still does not resolve after creation. Any exception is traced,
        /// and null is returned.
        /// </summary>
        private XmlNode CheckIfExistsConfigNodeOrCreate(string ConfigFilePath, XmlDocument configXml, string XPath, Dictionary<string, string> Attributes)
        {
            XmlNode xNode = null;
            try
            {
                xNode = configXml.SelectSingleNode(XPath);
                if (xNode == null)
                {
                    string[] xpathSeparated = XPath.Split('/');
                    if (xpathSeparated != null)
                    {
                        XmlNode prevnode = null;
                        XmlNode xchild = null;
                        string actualxPath = "";
                        foreach (string section in xpathSeparated)
                        {//@ atributum, csak singlenode
                            if (section.StartsWith("@"))
                                break;

                            actualxPath = section;
                            xchild = configXml.SelectSingleNode(actualxPath);
                            if (xchild != null)
                            {
                                prevnode = xchild;
                            }
                            else
                            {
                                // The pattern takes the name before the first bracket, so
                                // add[@key='x'] is created as a plain add element with its
                                // predicate dropped.
                                Regex regex = new Regex(@"(.*?)\[(.*?)\]");
                                Match match = regex.Match(actualxPath);
                                if (match != null && match.Groups.Count > 1)
                                {
                                    actualxPath = match.Groups[1].Value;
                                }
                                if (prevnode == null)
                                    xchild = (configXml.CreateElement(actualxPath));
                                else
                                    xchild = (prevnode.SelectSingleNode(actualxPath));
                                prevnode = (xchild != null) ? xchild : prevnode.AppendChild(configXml.CreateNode(XmlNodeType.Element, actualxPath, ""));
                            }
                        }

                        xNode = prevnode;
                        configXml.Save(ConfigFilePath);
                    }
                    else
                        return null;
                }
                XmlNode xChNode = configXml.SelectSingleNode(XPath);
                {
                    if (xChNode != null)
                        return xChNode;
                }
                if (xNode != null && Attributes != null && Attributes.Count > 0)
                {
                    foreach (string attr in Attributes.Keys)
                    {
                        XmlAttribute xAttr = xNode.Attributes.Append(configXml.CreateAttribute(attr));
                        xAttr.Value = Attributes[attr];
                    }
                    configXml.Save(ConfigFilePath);
                }
                return configXml.SelectSingleNode(XPath);
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("CheckIfExistsConfigNodeOrCreate", ex.Message, ConfigFilePath);
                return null;
            }
        }

        /// <summary>
        /// Writes the database settings into the appSettings of Web.config in InstallPath, with the
        /// same keys as the post-processing plugin. A missing file is skipped by UpdateConfigFile.
        /// </summary>
        protected void UpdateDatabaseInformationForMultiTenant(ComponentInformation component, string InstallPath)
        {
            string password = string.Empty;
            try
            {
                password = string.IsNullOrEmpty(component.DatabasePassword) ? string.Empty : Crypter.encrypt(component.DatabasePassword);

                //multitenant plugin database connection string
                String[] configNames = new String[] { "dbtype", "connectionstring", "dbuser", "dbschema", "dbpassword" };
                String[] configValues = new String[] {   SpecialTools.GetDatabaseType(component.DatabaseProvider).ToUpper(),
                                                                    component.DatabaseConnectionStringSimpleWithoutProvider,
                                                                    component.DatabaseAccount,
                                                                    component.DatabaseSchema,
                                                                    password
                                                               };

                UpdateConfigFile(Path.Combine(InstallPath, @"Web.config"), configNames, configValues, "");
            }
            catch (Exception ex)
            {
                InteractException("UpdateDatabaseInformationForExchangeEdition", ex);
            }
        }


        /// <summary>
        /// Updates PAMAuditingSv.exe.config in the given folder through LogConfiguration, and does
        /// nothing when the file is absent. Oracle uses the AUDITING package name and other
        /// databases use none. The connection type is the provider type name for the database.
        /// </summary>
        protected void UpdateDatabaseInformationForAuditing(ComponentInformation component, string InstallPath)
        {
            #region Update Config
            try
            {
                string configFile = Path.Combine(InstallPath, @"PAMAuditingSv.exe.config");
                if (!File.Exists(configFile))
                {
                    return;
                }

                LogConfiguration config = new LogConfiguration(configFile);
                config.ConnectionString = component.DatabaseConnectionStringWithoutProvider;
                config.TableOwner = component.DatabaseSchema;
                switch (SpecialTools.GetDatabaseType(component.DatabaseProvider).ToUpper())
                {
                    case "ORACLE":
                        config.PackageName = "AUDITING";
                        break;
                    default:
                        config.PackageName = null;
                        break;
                }
                config.ConnectionTypeString = SpecialTools.GetProvider(SpecialTools.GetDatabaseType(component.DatabaseProvider));
                config.Save();
            }
            catch (Exception ex)
            {
                InteractException("UpdateDatabaseInformationForExchangeEdition", ex);
            }
            #endregion
        }

        /// <summary>
        /// Sets key/value add entries in a .config file and saves it; a missing file is silently
        /// skipped. names and values pair by index, so values must be at least as long as names. An
        /// empty nodeName targets configuration/appSettings, which must already exist. Any other
        /// name gets a NameValueSectionHandler section declared and a matching element created when
        /// missing.
        /// </summary>
        private void UpdateConfigFile(string path, string[] names, string[] values, string nodeName)
        {
            if (!File.Exists(path))
            {
                return;
            }

            XmlDocument document = new XmlDocument();
            // A null XmlResolver stops the loader from fetching external resources, such as a DTD
            // the file refers to.
            document.XmlResolver = null;
            document.Load(path);

            XmlNode node;

            if (nodeName != "")
            {
                if (document.SelectSingleNode("configuration/configSections") == null)
                {
                    XmlElement element = document.CreateElement("configSections");
                    // configSections is prepended because .NET requires it to be the first child
                    // of configuration.
                    document.DocumentElement.PrependChild(element);
                }
                node = document.SelectSingleNode("configuration/configSections");
                bool exists = false;
                if (node.SelectSingleNode("section") != null)
                {
                    XmlNodeList nodes = node.SelectNodes("section");
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        if (nodes.Item(i).Attributes["name"].Value == nodeName)
                        {
                            exists = true;
                            break;
                        }
                    }
                }
                if (!exists)
                {
                    XmlElement xElement = document.CreateElement("section");
                    xElement.Attributes.Append(document.CreateAttribute("name"));
                    xElement.Attributes.Append(document.CreateAttribute("type"));

                    xElement.Attributes["name"].Value = nodeName;
                    xElement.Attributes["type"].Value = "System.Configuration.NameValueSectionHandler";

                    node.AppendChild(xElement);
                }

                if (document.SelectSingleNode("configuration/" + nodeName) == null)
                {
                    XmlElement xElement = document.CreateElement(nodeName);
                    document.DocumentElement.AppendChild(xElement);
                }
                node = document.SelectSingleNode("configuration/" + nodeName);
            }
            else
            {
                node = document.SelectSingleNode("configuration/appSettings");
            }

            for (int i = 0; i < names.Length; i++)
            {
                XmlNode element = node.SelectSingleNode("add[@key='" + names[i] + "']");

                if (element == null)
                {
                    element = document.CreateElement("add");
                    element.Attributes.Append(document.CreateAttribute("key"));
                    element.Attributes.Append(document.CreateAttribute("value"));

                    node.AppendChild(element);
                }

                element.Attributes["key"].Value = names[i];
                element.Attributes["value"].Value = values[i];
            }
            document.Save(path);
        }//UpdateConfigFile
        #endregion
    }//InstPage
}//namespace
