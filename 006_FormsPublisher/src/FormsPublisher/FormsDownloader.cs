/*
 * Downloads a fixed set of eight Outlook form templates from a web page, one HTTP request per
 * form, and saves each one under a local folder. The page URL is either given whole or built from
 * a protocol and a host. DoAction appends each form's query string to that URL and saves the
 * response under the form's file name. Download sets the shared _formName before each request, so
 * OnEvent can tell subscribers which form finished; the message text travels as the event sender,
 * not in the event arguments.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace FormsPublisher
{
	#region FormsDownloader

	/// <summary>
	/// Perform forms downloading from server depending on server name, forms path and protocol.
	/// Implements IProceeder.
	/// </summary>
	public class FormsDownloader : IProceeder
	{
		private string			_serverName;
		private string			_formsPath;
		private string			_protocol;
		private string			_url;

		/// <summary>
		/// Each entry holds the query string appended to _url at index 0 and the file name the
		/// response is saved as at index 1, so that order must stay fixed.
		/// </summary>
		private List<string[]>	_formsList = new List<string[]>();

		/// <summary>
		/// File name of the form currently being downloaded; OnEvent reads it, so it only means
		/// something after Download has set it.
		/// </summary>
		private string			_formName = String.Empty;

		/// <summary>
		/// Raised once per form, after success or failure; the sender is a string such as
		/// "PamMessage.oft downloaded successfully\n" and the arguments are always empty.
		/// </summary>
		public EventHandler		DownloadedFinished;

		/// <summary>
		/// Get the name of the downloader
		/// </summary>
		public string Name
		{
			get
			{
				return "Downloading forms from " + this._url;
			}
		}

		/// <summary>
		/// Initialize a new instance of FormsDownloader
		/// class using web service url and path to save
		/// downloaded forms.
		/// </summary>
		/// <param name="ServiceUrl">the url of forms of pam server</param>
		/// <param name="FormsPath">location where to save downloaded forms</param>
		public FormsDownloader(string ServiceUrl, string FormsPath)
		{
			// Used as given, so the URL must already end at the page that takes the FORM query,
			// because DoAction appends "?FORM=..." straight onto it.
			this._url = ServiceUrl;
			this._formsPath = FormsPath;

			this.InitializeFormsList();
		}


		/// <summary>
		/// Initialize a new instance of FormsDownloader
		/// class using server name, forms path and a protocol type.
		/// </summary>
		/// <param name="ServerName">the name of the server where downloading from</param>
		/// <param name="FormsPath">location where to save downloaded forms</param>
		/// <param name="Protocol">HTTP or HTTPS protocol</param>
		public FormsDownloader(string ServerName,string FormsPath, string Protocol)
		{
			this._serverName = ServerName;
			this._formsPath = FormsPath;
			this._protocol = Protocol;
			this._url = Protocol + "://" + ServerName + "/exchangePAMWS/GetForm.aspx";

			this.InitializeFormsList();
		}

		private void InitializeFormsList()
		{

			string[] form_01 = { "?FORM=PamMessage",			"PamMessage.oft" };
			string[] form_02 = { "?FORM=PamMessage.Replied",	"PamMessage.Replied.oft" };
			string[] form_03 = { "?FORM=PamMessage.Forwarded",  "PamMessage.Forwarded.oft" };
			string[] form_04 = { "?FORM=PamMessage.Document",   "PamMessage.Document.oft" };
			string[] form_05 = { "?FORM=PamMessage.Post",		"PamMessage.Post.oft" };
			string[] form_06 = { "?FORM=IPM.Appointment",		"IPM.Appointment.oft" };
			string[] form_07 = { "?FORM=IPM.Contact",			"IPM.Contact.oft" };
			string[] form_08 = { "?FORM=IPM.Task",				"IPM.Task.oft" };

			this._formsList.Add(form_01);
			this._formsList.Add(form_02);
			this._formsList.Add(form_03);
			this._formsList.Add(form_04);
			this._formsList.Add(form_05);
			this._formsList.Add(form_06);
			this._formsList.Add(form_07);
			this._formsList.Add(form_08);
		}

		/// <summary>
		/// Do forms downloading and save them in the properly location
		/// </summary>
		public void DoAction()
		{
			System.Diagnostics.Trace.WriteLine("Downloading forms from: " + this._url);

            // Forms are fetched in list order; the first entry requests "<_url>?FORM=PamMessage"
            // and writes "<_formsPath>\PamMessage.oft". Download catches its own exceptions, so
            // one failed form does not stop the rest.
            foreach (String[] form in _formsList)
				this.Download(_url + form[0], _formsPath + "\\" + form[1]);
		}

		/// <summary>
		/// Download a file located in url into a location.
		/// </summary>
		/// <param name="url">download url</param>
		/// <param name="location">location to save downloaded file</param>
		private void Download(string url, string location)
		{
			this._formName = Path.GetFileName(location);
			WebResponse response = null;
			FileStream outFile = null;
			try
			{
				// Any earlier copy is removed before the request, so if the download then fails,
				// no older file of that name remains.
				if (File.Exists(location))
				{
					File.Delete(location);
				}

				CookieContainer cookies = new CookieContainer();
				System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)WebRequest.Create(url);

                string url_cache = GetUrlCache(url);

                CredentialCache credCache = new CredentialCache();
                if (credCache != null)
                {
                    if (credCache.GetCredential(new Uri(url_cache), "NTLM") == null)
                        try { credCache.Add(new Uri(url_cache), "NTLM", CredentialCache.DefaultCredentials as NetworkCredential); }
                        catch (ArgumentException) { } // Mono refuses default credentials for NTLM: the request then goes without credentials
                }
                else
                {
                    credCache = new CredentialCache();
                    credCache.Add(new Uri(url_cache), "NTLM", CredentialCache.DefaultCredentials as NetworkCredential);
                }

                // The NTLM entry stored for that prefix is sent with the request, and
                // pre-authentication is turned on.
                request.Credentials = credCache.GetCredential(new Uri(url_cache), "NTLM");
				request.PreAuthenticate = true;
				request.CookieContainer = cookies;
				response = request.GetResponse();
				Stream responseStream = response.GetResponseStream();

				this.CheckDirectory(location);

				outFile = System.IO.File.Open(location, FileMode.Create, FileAccess.Write, FileShare.None);
				BinaryReader reader = new BinaryReader(responseStream);
				BinaryWriter writer = new BinaryWriter(outFile);
				long length = 0;
				byte[] response_buffer;
				// BinaryReader.ReadBytes returns fewer than 32768 bytes only at the end of the
				// stream, so a short chunk ends the loop. A 70,000-byte form is read as 32768,
				// 32768 and 4464 bytes. A form of exactly 65,536 bytes takes a third read that
				// returns 0 bytes and writes nothing.
				do
				{
					response_buffer = reader.ReadBytes(32768); // 32 KB buffer size
					writer.Write(response_buffer);
					length += response_buffer.Length;
				} while (response_buffer.Length == 32768);
				if (reader != null)
				{
					reader.Close(); reader = null;
				}
				if (writer != null)
				{
					writer.Close(); writer = null;
				}
				// Setting outFile and response to null here keeps the finally block from closing
				// them a second time after a successful download.
				if (outFile != null)
				{
					outFile.Close(); outFile = null;
				}
				if (responseStream != null)
				{ 
					responseStream.Close(); responseStream.Dispose();
				}
				if (response != null)
				{
					response.Close(); response = null;
				}
				this.OnEvent(" downloaded successfully\n");
				System.Diagnostics.Trace.WriteLine("FormsDownloader >> " + this._formName + " has been downloaded successfully");
			}
			catch(Exception ex)
			{
				this.OnEvent(" download failed\n");
				System.Diagnostics.Trace.WriteLine("FormDownloader >> " + this._formName + " has not been correctly downloaded: " + ex.Message);
			}
			finally
			{
				// Does work only when an exception left the file or the response open.
				if (outFile != null)
					outFile.Close();
				if (response != null)
					response.Close();
			}
		}

		/// <summary>
		/// Check whether exists the folder in the path location. If not, create
		/// a new one.
		/// </summary>
		/// <param name="path">a folder located in path</param>
		private void CheckDirectory(string path)
		{
			// Creates the folder part of the target path when it is missing, so File.Open does not
			// fail on a folder that does not exist.
			string dir = System.IO.Path.GetDirectoryName(path);
			if (!System.IO.Directory.Exists(dir))
			{
				System.IO.Directory.CreateDirectory(dir);
			}
		}

		/// <summary>
		/// Event called after downloading each file.
		/// </summary>
		/// <param name="text">text to be sent in the event</param>
		private void OnEvent(String text)
		{
			if (this.DownloadedFinished != null)
			{
				this.DownloadedFinished((_formName + text), EventArgs.Empty);
			}
		}

        /// <summary>
        /// Returns everything before the last '/' in url, or an empty string for null or empty
        /// input.
        /// </summary>
        private static string GetUrlCache(string url){
            if (string.IsNullOrEmpty(url))
                return "";

            return url.Substring(0, url.LastIndexOf('/'));
        }
	}

	#endregion FormsDownloader
}
