/*
 * Checks the installed data access components by creating an ADO Connection COM object and reading
 * its Version string. Versions whose text starts with "2.8", "6." or "10." pass and all others
 * fail. Creation runs through Invoke, and the result text is posted through SetText the same way.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using Microsoft.Win32;

namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
	public class MDACChecker : PrerequisiteItem, IPrerequisiteItem
	{
		public MDACChecker()
		{
			Title = "Microsoft Data Access Components";
		}
        /// <summary>
        /// Uses ActiveX's AdoDB.Connection COM object to determine version and get version.
        /// </summary>
        /// <returns></returns>
        private string CheckMDAC()
        {
            try
            {
                ADODB.Connection connection = new ADODB.Connection();
                return connection.Version;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CheckMDAC >> " + ex.ToString());
                return null;
            }
        }
        protected override void CheckPrerequisiteThread()
        {
            if (Status == CheckStatus.NotStarted)
            {
                Refresh();
                return;
            }
            Trace.WriteLine("CheckMDAC >> MDAC checking CheckPrerequisiteThread ");

            string messageText = string.Empty;

            try
            {
                //to use an instance function, delegates can be used to swich calling threads
                StringDelegate checkMdacDelegate = CheckMDAC;
                string mdacVersion = (string)Invoke(checkMdacDelegate);

                Trace.WriteLine("MDAC version = " + mdacVersion);
                // An empty result is thrown on purpose, so that it ends in the catch below and
                // gets the same "not installed" message as a creation error.
                if (string.IsNullOrEmpty(mdacVersion))
                {
                    throw new ApplicationException("MDAC is not installed.");
                }

                // A plain text-prefix test. For example, "6.3" and "10.0" pass, while "2.7" fails
                // and gets the version shown in the message.
                if (!mdacVersion.StartsWith("2.8") && !mdacVersion.StartsWith("6.") && !mdacVersion.StartsWith("10."))
                {
                    messageText = string.Format("The installed MDAC version ({0}) is lower than 2.8."
                         + Environment.NewLine + "We recommend installing MDAC 2.8.", mdacVersion);
                    Status = CheckStatus.Failed;

                }
                else
                {
                    messageText = string.Format("Version {0} of MDAC was detected.", mdacVersion);
                    Status = CheckStatus.Success;

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CheckMDAC >> CheckPrerequisiteThread error >> " + ex.ToString());
                messageText = "MDAC is not installed."
                   + Environment.NewLine + "We recommend installing MDAC 2.8.";
                Status = CheckStatus.Failed;
            }
            SetTextCallback setTextCallback = new SetTextCallback(SetText);
            Invoke(setTextCallback, messageText);
        }

        private delegate string StringDelegate();
    }
}
