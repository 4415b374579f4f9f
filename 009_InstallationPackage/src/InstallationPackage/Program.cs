/*
 * Starts the installer's Windows Forms interface. It refuses a second running instance, warns
 * about missing local or domain administrator rights, deletes leftover setup folders next to the
 * executable and then runs MainPage. A first argument of "isafterrestart" suppresses both rights
 * warnings. Any exception during startup is traced and shown in a message box instead of ending
 * the process with an unhandled error.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using InstallationPackage.Common;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Linq;

namespace InstallationPackage
{
    static class Program
    {
        /// <summary>
        /// Function checks whether instalation is running in dezign mode
        /// </summary>
        /// <returns></returns> bool
        static public bool IsInDesignMode()
        {
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>

        [STAThread]
        static void Main(string[] args)
        {            
            // These two calls must come before any window is created, or they have no effect on
            // it.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Flushes each trace line at once, so the log is complete even when startup fails
            // partway.
            Trace.AutoFlush = true;
            
            try
            {
                if(SpecialTools.IsApplicationAlreadyRunning)
                {
                    MessageBox.Show("The installation package is already running.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Application.Exit();
                    // Returning from Main is what ends the program here, since no message loop has
                    // started yet.
                    return;
                }

                bool isAfterRestart = false;
                // Only the first argument is checked, case-insensitively; any further arguments
                // are ignored.
                if (args.Length >= 1 && string.Compare(args[0], "isafterrestart", true) == 0)
                {
                    isAfterRestart = true;                    
                }

                try
                {
                    // check whether is running under admin account
                    if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator) && !isAfterRestart)
                    {
                        MessageBox.Show("Local administrator privileges are required to install the software.", "Admin rights required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Main >> IsAdmin >> Exception: " + ex.ToString());
                }

                // Also informational; the user is told later which tasks need domain administrator
                // rights.
                if(!isAfterRestart && !SpecialTools.IsCurrentUserDomainAdmin)
                {
                    MessageBox.Show("Domain administrator privileges are required to perform some tasks." + 
                        System.Environment.NewLine + "You will be informed about these tasks during the installation process.", 
                        "Admin rights required", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Each listed folder under the startup path is deleted recursively. A delete that
                // throws lands in the outer catch, so MainPage is then never shown.
                string[] oldFolderNames = { "SMTP", "Extension", "IMAP" };
                foreach (string folderName in oldFolderNames)
                {
                    if (Directory.Exists(Application.StartupPath + "\\" + folderName))
                    {
                        Directory.Delete(Application.StartupPath + "\\" + folderName, true);
                        Trace.WriteLine("InstallationPackage: Old setup folder was deleted - " + Application.StartupPath + "\\" + folderName);
                    }
                }

                // Blocks until the main form closes.
                Application.Run(new MainPage());
            }
            catch(Exception ex)
            {
                Trace.WriteLine("InstallationPackage: Startup error, " + ex);
                // The exception's Source is used as the caption and its Message as the text.
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
