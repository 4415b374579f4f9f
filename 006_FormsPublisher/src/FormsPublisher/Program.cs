/*
 * Chooses between a silent run and the interactive window. When the DownloadFormsService registry
 * value holds a URL, the forms are downloaded from it and published without any UI; otherwise the
 * FormsPublisher window opens.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FormsPublisher
{
	static class Program
	{
        /// <summary>
        /// Set by SilentInstallation and read by PublishSilently, so SilentInstallation must run
        /// first.
        /// </summary>
        private static String url = String.Empty;
		private static String tempFormsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Roaming\\Brabefen Software\\Archive Manager\\ADDINCACHE\\FormCache";

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            // Install silently if there is url in the registry variable
            if (SilentInstallation())
                PublishSilently();
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormsPublisher());
            }
		}

		private static void PublishSilently()
		{
            ProceederList sList = new ProceederList();
			// The registry value is used as the whole page URL, so it must end at the page that
			// takes the FORM query.
			sList.Add(new FormsDownloader(url, tempFormsPath));
			sList.Add(new Publisher(tempFormsPath));
            sList.Publish();

			System.Diagnostics.Trace.WriteLine("FormsPublisher >> Forms publishing has been finished.");
		}

        private static bool SilentInstallation(){
            url = (String)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Brabefen", "DownloadFormsService", null);
            if (String.IsNullOrEmpty(url))
                return false;
            return true;
        }
	}
}
