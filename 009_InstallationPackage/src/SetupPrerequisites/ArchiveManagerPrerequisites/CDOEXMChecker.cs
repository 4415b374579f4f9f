/*
 * Checks for Exchange management tools on the machine and reports the outcome in one prerequisite
 * row. CheckPrerequisiteThread runs two probes in order. The first is a directory lookup that
 * reads a mailbox property through CDOEXM. The second is a round trip through
 * exchangePAMInstall2k7.ShellSerializer that asks a wrapper whether the Exchange Management Shell
 * is present. The shell result decides the row's Status and is also written to
 * InstallationWizard._cdoexmMissing, and the collected message is set last, which raises the row's
 * Changed event.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Windows.Forms;
using InstallationPackage;
using SetupPrerequisites;
using SYBEMEX.Installer;




namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
    public class CDOEXMChecker : PrerequisiteItem, IPrerequisiteItem
    {
        public CDOEXMChecker()
        {	
            Title = "Exchange Server Tools";
            // With no link URL, CheckPrerequisite hides the Details link for this row.
            linkURL = string.Empty;
        }

        private delegate bool BoolDelegate();

        /// <summary>
        /// Returns true only if the first directory object of class user gives a native object that
        /// casts to CDOEXM.IMailboxStore and whose HomeMDB can be read; any exception gives false,
        /// including the one when FindOne finds no user and returns null.
        /// </summary>
        bool CheckESMPresence()
        {
            try
            {
                using var searcher = new System.DirectoryServices.DirectorySearcher();
                searcher.Filter = ("(objectClass=user)");
                var user = searcher.FindOne();
                using var entry = user.GetDirectoryEntry();
                CDOEXM.IMailboxStore mbMailboxStore = (CDOEXM.IMailboxStore)(entry.NativeObject); 
                // Reading the property is the probe itself; the value is not used.
                var s = mbMailboxStore.HomeMDB;
                return true;
            }
            catch(Exception ex)
            {
                Trace.WriteLine("InstallationPackage >> CDOEXMChecker >> CheckESMPresence >> " + ex.ToString());
                return false;
            }
            
        }

        /// <summary>
        /// The serializer calls must run in this order: write the command, start the wrapper, then
        /// read its results. A negative return from StartWrapper or any exception gives false;
        /// otherwise the wrapper's Result is cast to bool.
        /// </summary>
        internal static bool CheckPowerShellPresence()
        {
            try
            {
                exchangePAMInstall2k7.ShellSerializer results = new exchangePAMInstall2k7.ShellSerializer();
                results.Command = new exchangePAMInstall2k7.EMSCommand() { CommandType = exchangePAMInstall2k7.EMSCommandType.CheckEMS };
                results.Command.Parameters = new object[] { };
                exchangePAMInstall2k7.ShellSerializer.WriteParameters(results);
                if (exchangePAMInstall2k7.ShellSerializer.StartWrapper() < 0)
                {
                    return false;
                }
                results = exchangePAMInstall2k7.ShellSerializer.ReadResults();
                return (bool)results.Command.Result;

            }
            catch (Exception ex)
            {
                Trace.WriteLine("InstallationPackage >> CDOEXMChecker >> CheckPowerShellPresence >> " + ex.ToString());
                return false;
            }
        }

        protected override void CheckPrerequisiteThread()
		{
			string info = string.Empty;
			
            try
            {
                // Repaints now, so the loading image set by CheckPrerequisite is drawn before the
                // blocking probes below.
                Refresh();

                var myDelegateCheck = new BoolDelegate(CheckESMPresence);
                // Invoke returns the delegate's result boxed as object, hence the cast.
                bool result = (bool)Invoke(myDelegateCheck);

                if (result) //detete ESM 
                {
                    info += "Warning: Exchange System Manager was found. This might conflict with your Outlook installation.";
                    info += Environment.NewLine;
                    // Finding the tools only adds a warning line; the status set here is always
                    // replaced by the shell check below.
                    Status = CheckStatus.Success;
                }

                var myDelegate = new BoolDelegate(CheckPowerShellPresence);
                // Stores true when the shell is missing, as the field's name says.
                InstallationWizard._cdoexmMissing = !(bool)Invoke(myDelegate);

                if (!InstallationWizard._cdoexmMissing)
                {
                    info += "Exchange Management Shell is installed.";
                    info += Environment.NewLine;
                    Status = CheckStatus.Success;
                }
                else
                {
                    var sb = new System.Text.StringBuilder();
                    sb.Append("There is no Exchange Management Shell installed on this server. ");
                    sb.AppendLine("The installer will not be able to create the necessary accounts, mailboxes and configure the permissions. Please create the superuser account (and mailbox) manually.");
                    info += sb.ToString();
                    // A missing shell is a Warning, not Failed, so ArePrerequisiteFullFilled turns
                    // false for this row while the list's critical failures are untouched.
                    Status = CheckStatus.Warning;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CheckCDOEXM >> " + ex.ToString());
				info += "An error occured while trying to check the prerequisites.";
				Status = CheckStatus.Failed;
            }

            // The text is set after Status so that the Changed event it raises sees the final
            // status.
            SetTextCallback stc = new SetTextCallback(SetText);
            Invoke(stc, new object[] { info });

		}
    }
}
