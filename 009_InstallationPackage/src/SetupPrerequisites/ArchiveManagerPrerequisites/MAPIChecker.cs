/*
 * Checks whether a 32-bit mail client of version 2007 or later is present, which this item treats
 * as evidence of the MAPI subsystem. The version comes from probing versioned COM ProgIDs, and the
 * bitness from the client's Office registry key. CheckPrerequisiteThread runs the ProgID probe
 * through Invoke, sets Status, and then posts the result text through SetText, again through
 * Invoke.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SetupPrerequisites.ArchiveManagerPrerequisites
{
	public class MAPIChecker : PrerequisiteItem, IPrerequisiteItem
	{
		public MAPIChecker()
		{
			Title = "MAPI";
		}		
        /// <summary>
        /// Probes ProgIDs from oldest to newest and returns the year of the first one registered,
        /// so the oldest wins when several are present. For example, with both ".12" and ".16"
        /// registered it returns 2007. Returns -1 when none is found or a lookup throws.
        /// </summary>
        private Int32 OutlookVersion()
        {
            try
            {
                Type outlookType = Type.GetTypeFromProgID("Outlook.Application.8");              // 97
                if (outlookType != null)
                    return 97;

                outlookType = Type.GetTypeFromProgID("Outlook.Application.9");                   // 2000
                if (outlookType != null)
                    return 2000;

                outlookType = Type.GetTypeFromProgID("Outlook.Application.10");                  // 2002
                if (outlookType != null)
                    return 2002;

                outlookType = Type.GetTypeFromProgID("Outlook.Application.11");                  // 2003
                if (outlookType != null)
                    return 2003;

                outlookType = Type.GetTypeFromProgID("Outlook.Application.12");                  // 2007
                if (outlookType != null)
                    return 2007;

                outlookType = Type.GetTypeFromProgID("Outlook.Application.14");                  // 2010
                if (outlookType != null)
                    return 2010;

                outlookType = Type.GetTypeFromProgID("Outlook.Application.15");                  // 2013
                if (outlookType != null)
                    return 2013;

                outlookType = Type.GetTypeFromProgID("Outlook.Application.16");                  // 2016
                if (outlookType != null)
                    return 2016;

                return -1;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OutlookVersion error: " + ex.Message);
                return -1;
            }
        }
        /// <summary>
        /// Version 2007 counts as 32-bit without any lookup. For 2010, 2013 and 2016 it reads
        /// "Bitness" under Office 14.0, 15.0 or 16.0 and compares it, trimmed and lower-cased, with
        /// "x86". A missing key or value throws inside the try and gives false, as does any other
        /// version, including -1.
        /// </summary>
        private bool IsOutlook32bit(int outlookVersion)
        {
            RegistryKey outlookRegTree = null;

            try
            {
                switch (outlookVersion)
                {
                    case 2007:                                               // Microsoft Outlook 2007 always 32bit
                        return true;
                    case 2010:
                        outlookRegTree = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\14.0\\Outlook");
                        break;
                    case 2013:
                        outlookRegTree = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\15.0\\Outlook");
                        break;
                    case 2016:
                        outlookRegTree = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\16.0\\Outlook");
                        break;
                    default:
                        return false;
                }
                return outlookRegTree.GetValue("Bitness").ToString().ToLower().Trim() == "x86";
            }
            catch (Exception ex)
            {
                Trace.WriteLine("IsOutlook32bit error: " + ex.Message);
                return false;
            }
            finally
            {
                // The key opened by the switch is closed on every path, including the early
                // returns and the catch.
                if (outlookRegTree != null)
                    outlookRegTree.Close();
            }
        }
        protected override void CheckPrerequisiteThread()
        {
            // A check that has not started only refreshes the control and reports nothing.
            if (Status == CheckStatus.NotStarted)
            {
                Refresh();
                return;
            }
            string messageText = string.Empty;

            try
            {
                IntDelegate outlookVersionDelegate = OutlookVersion;
                int outlookVersion = (int)Invoke(outlookVersionDelegate);

                // For example, 2013 with Bitness "x64" fails here, and -1 fails both tests.
                if (IsOutlook32bit(outlookVersion) && outlookVersion >= 2007)           // from 2007
                {
                    messageText = "MAPI subsystem found.";

                    if (outlookVersion != -1)
                        messageText += string.Format(" Microsoft Outlook {0} is installed.", outlookVersion);

                    // Version 2016 still passes but gets an extra line about which servers it can
                    // connect to.
                    if (outlookVersion == 2016)
                    {
                        messageText += string.Format(Environment.NewLine + "Outlook 2016 is supported only for connections to O365. Outlook 2013 is required to connect to Exchange 2013 or Exchange 2016.");
                    }                        

                    Status = CheckStatus.Success;
                }
                else
                {
                    messageText = "It is not possible to find the required 32bit version of Microsoft Outlook.";
                    Status = CheckStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("MAPIChecker error >> " + ex.ToString());
                messageText = "An error occured while trying to check the prerequisite.";
                Status = CheckStatus.Failed;
            }

            // The text is posted only after Status is set, so the item shows the final status with
            // its message.
            SetTextCallback setTextCallback = new SetTextCallback(SetText);
            Invoke(setTextCallback, messageText);
        }        

        private delegate bool BoolDelegate();
        private delegate int IntDelegate();
	}
}
