/*
 * Detects a database client by starting tnsping.exe with redirected output and no window. If the
 * tool exits within the wait, its output, minus the banner text, is kept for the success message.
 * CheckPrerequisiteThread runs that check through Invoke, sets Status from the bool it returns and
 * posts the text through SetText.
 */
using System;
using System.Diagnostics;

namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
    public class OracleClientChecker : PrerequisiteItem, IPrerequisiteItem
    {
        /// <summary>
        /// Written only when CheckOracleClient succeeds, and read afterwards by
        /// CheckPrerequisiteThread once Invoke has returned.
        /// </summary>
        private string TNSPingResult;

        public OracleClientChecker()
        {
            Title = "Oracle Client ";
        }

        /// <summary>
        /// just check tnsping.exe presents
        /// </summary>
        /// <returns></returns>
        private bool CheckOracleClient()
        {
            try
            {
                // A bare file name with UseShellExecute false is looked up in the usual executable
                // search locations. If it is not found, Process.Start throws, and the catch turns
                // that into false.
                ProcessStartInfo psi = new ProcessStartInfo("tnsping.exe");
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                using Process proc = Process.Start(psi);

                var stream = proc.StandardOutput;                
                // Waits up to 200000 ms, which is 200 seconds.
                proc.WaitForExit(200000);

                if (proc.HasExited)
                {
                    var output = stream.ReadToEnd();
                    // Removes the banner phrase and keeps the rest of the output, including any
                    // version text, for the message.
                    TNSPingResult = output.Replace("TNS Ping Utility", "");
                    return true;
                }
                // Still running after the wait: it is stopped, not left behind.
                proc.Kill();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CheckOracleClient - {ex}");
            }

            return false;
        }

        protected override void CheckPrerequisiteThread()
        {
            if (Status == CheckStatus.NotStarted)
            {
                Refresh();
                return;
            }
            string messageText = string.Empty;

            try
            {
                BoolDelegate checkOracleClientDelegate = CheckOracleClient;
                bool oracleClientExists = (bool)Invoke(checkOracleClientDelegate);

                // A false result covers both a missing tool and a tool that did not exit in time.
                if (oracleClientExists)
                {
                    messageText = string.Format("Oracle Client was found - {0}.", TNSPingResult);
                    Status = CheckStatus.Success;
                }
                else
                {
                    messageText = "It is not possible to find the ORACLE Client installation.";
                    Status = CheckStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ORACLE Client error >> " + ex.ToString());
                messageText = "An error occured while trying to ORACLE Client the prerequisite.";
                Status = CheckStatus.Failed;
            }

            SetTextCallback setTextCallback = new SetTextCallback(SetText);
            Invoke(setTextCallback, messageText);
        }

        private delegate bool BoolDelegate();
        private delegate int IntDelegate();
    }
}
