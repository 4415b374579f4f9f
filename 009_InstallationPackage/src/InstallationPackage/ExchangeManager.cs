using System;
using System.DirectoryServices;
using CDOEXM;
using System.Collections;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using exchangePAMInstall2k7;

namespace InstallationPackage
{
	/// <summary>
	/// Configures Exchange servers for the installation.
	/// </summary>
	public class ExchangeManager
	{
		string _host;
		string _domain;

		/// <summary>
		/// Default SMTP domain from first recipient policy
		/// </summary>
		private string defaultSmtpDomain = null;

		private Server _server = new Server();
		Servers allServers = null;

		public ExchangeManager()
		{
		}

		public Server CurrentServer
		{
			get
			{
				return _server;
			}
		}

		public Servers AllServers
		{
			get
			{
				// The server list is loaded on first use and cached. If the lookup failed it stays
				// null and is tried again on the next read.
				if (allServers == null)
					allServers = GetServers();
				return allServers;
			}
		}

		/// <summary>
		/// Name of the server being configured
		/// </summary>
		public string HostName
		{
			get
			{
				return _host;
			}
			set
			{
				_host = value;
				// Setting the host looks the server up again in the directory on every call. The
				// result is null when no server has that cn.
				_server = GetServer(value);
			}
		}

		// current domain name
		public string DomainName
		{
			get
			{
				// The getter always asks the directory for the domain. The value stored by the
				// setter is used only in FullHostName.
				return Tools.ChangeDomainNameFormat(Tools.GetDC(),false);
			}
			set
			{
				_domain = value;
			}
		}

		/// <summary>
		/// Fully-qilified Name of the server being configured
		/// </summary>
		public string FullHostName
		{
			get
			{
				return _host + "." + _domain;
			}
			set
			{
				// Splits at the first dot only. For example, "mail.corp.local" gives the host
				// "mail" and the domain "corp.local", and a name with no dot gets an empty domain.
				string[] hostParts = value.Split(".".ToCharArray(),2);
				if (hostParts.Length < 2)
				{
					_domain = string.Empty;
				}
				else
				{
					_domain = hostParts[1];
				}
				// The domain is assigned before HostName, because the HostName setter also
				// triggers the server lookup.
				HostName = hostParts[0];
			}
		}


		/// <summary>
		/// Creates a collection of Exchange Servers
		/// </summary>
		/// <returns>Exchange servers or null if exception</returns>
		private Servers GetServers()
		{
			Servers result = new Servers();

			try
			{
				using (DirectorySearcher dirSearcher = new DirectorySearcher())
				{
					dirSearcher.SearchRoot = new DirectoryEntry(Tools.GetLdapConfiguration());
					dirSearcher.Filter = "(objectClass=msExchExchangeServer)";
					using (SearchResultCollection searchResults = dirSearcher.FindAll())
					{
						if (searchResults == null)
						{
							throw new Exception("Failed to find an Exchange Server");
						}
						foreach(SearchResult searchResult in searchResults)
						{
							DirectoryEntry serverEntry = searchResult.GetDirectoryEntry();
							// Entries missing any of these three attributes are logged and skipped instead
							// of failing the whole search.
							if (serverEntry.Properties.Contains("cn") && 
								serverEntry.Properties.Contains("legacyExchangeDN") &&
								serverEntry.Properties.Contains("distinguishedName"))
							{
								Server server = new Server();
								server.ADPath = serverEntry.Path;
								server.name = serverEntry.Properties["cn"].Value.ToString();
								server.exchangeDN = serverEntry.Properties["legacyExchangeDN"].Value.ToString();
								server.DN = serverEntry.Properties["distinguishedName"].Value.ToString();
								if (serverEntry.Properties.Contains("serialNumber"))
								{
									server.SerialNumber = serverEntry.Properties["serialNumber"].Value.ToString();	
								}
								else
								{
									server.SerialNumber = string.Empty;
								}
								if (serverEntry.Properties.Contains("versionNumber"))
								{
									server.VersionNumber = serverEntry.Properties["versionNumber"].Value.ToString();	
								}
								else
								{
									server.VersionNumber = string.Empty;
								}
								Logger.WriteLine("GetServers >> Server: " + server.name + "; Exchange DN: " + server.exchangeDN + "; DN: " + server.DN);
								result.Add(server);
							}
							else
							{
								Logger.WriteLine(string.Format("GetServers >> Directory entry '{0}' doesn't include one of the following property: cn, legacyExchangeDN or distinguishedName",serverEntry.Path));
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				Logger.WriteLine("GetServers Exception >> " + e.ToString());
				// Any directory error makes the whole result null, not an empty collection.
				// Callers check for null.
				return null;
			}
			return result;
		}

		/// <summary>
		/// Gets server by name from available servers collection
		/// </summary>
		/// <param name="name">name of the server</param>
		/// <returns>the server or null if not found</returns>
		private Server GetServer(string name)
		{
			Servers servers = GetServers();
			if (servers == null)
				return null;
			foreach(Server server in servers)
			{
				// The name comparison is ordinal and case-sensitive against cn.
				if (server.name == name)
					return server;
			}
			return null;
		}

		/// <summary>
		/// Returns the name of the Exchange server in the org. where user with 
		/// given dn is homed.
		/// </summary>
		/// <param name="userDN">user DN</param>
		/// <returns>server name or an empty string if not found</returns>
		public string LocateUser(string userDN)
		{
			// Returns an empty string both when the directory lookup failed and when the user is
			// not found.
			if (AllServers == null)
			{
				return string.Empty;
			}
			foreach(Server server in AllServers)
			{
				ArrayList stores = server.mailboxStores;
				if (stores != null)
				{
					foreach(MailboxStore store in stores)
					{
						if (store.IsUser(userDN))
							return server.name;
					}
				}
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Creates External Organizational Forms Library by calling an external util
		/// </summary>
		/// <param name="libName">Library name</param>
		/// <param name="userName">Account name</param>
		/// <param name="server">target server</param>
		/// <param name="code">Primary language</param>
		/// <param name="path">path to the external utility</param>
		/// <param name="existingLibrary">name of the existing library of the functions returns an error code that indicates the library already exists</param>
		/// <returns>true if the call is successful</returns>
		public bool CreateFormsLib(string libName, string userName, string server, LanguageCode code,string path,
			out string existingLibrary)
		{	
			string errorText;
			return CreateFormsLib(libName,userName,server,code,path,out errorText, out existingLibrary);
		}

		/// <summary>
		/// Creates External Organizational Forms Library by calling an external util
		/// </summary>
		/// <param name="libName">library name</param>
		/// <param name="userName">primary login user to Exchange</param>
		/// <param name="server">primary Exchange target server for Forms Library creation (not used in an 2k7 environment)</param>
		/// <param name="code">primary language</param>
		/// <param name="path">path to available OrgForms.exe on the local machine</param>
		/// <param name="errorText">error message (text)</param>
		/// <param name="existingFormName">name of the existing library if it already exists</param>
		/// <returns>true, if the procedure completes successfully</returns>
		public bool CreateFormsLib(string libName, string userName, string server, LanguageCode code, string path,
			out string errorText , out string existingFormName)
		{
			existingFormName = null;
			errorText = string.Empty;
			//create a unique profile name
			string profile = "orgforms_" + Guid.NewGuid().ToString("N");
			
			Process inst = new Process();
			try
			{
				// The mailbox address is built from the current directory domain and not from the
				// _domain field.
				string mailbox = userName + "@" + DomainName;
				Domain objDomain = new Domain();
				Logger.WriteLine("CreateFormsLib >> Profile name: " + profile);
				Logger.WriteLine("CreateFormsLib >> Profile mail: " + mailbox);
				Logger.WriteLine("CreateFormsLib >> Server name: " + server);
				Logger.WriteLine("CreateFormsLib >> Library name: " + libName);
				// _server is set only by the HostName or FullHostName setters and can be null when
				// the host is not found. In that case this line throws, and the catch turns it
				// into a false return.
				Logger.WriteLine("CreateFormsLib >> Public folder exchangeDN: " + _server.publicFolder.exchangeDN);

				inst.StartInfo.FileName = path + "\\OrgForms.exe";
				inst.StartInfo.UseShellExecute = false;
				inst.StartInfo.RedirectStandardOutput = true;
				// Every value is quoted separately, so names containing spaces or quotes stay as
				// single arguments. The utility relies on the order: public folder DN, profile,
				// mailbox, server, library name.
				inst.StartInfo.Arguments = QuoteArgument(_server.publicFolder.exchangeDN) + " " + QuoteArgument(profile) + " " + QuoteArgument(mailbox) + " " + QuoteArgument(server) + " " + QuoteArgument(libName);
				inst.Start();
				// Standard output is read to the end before WaitForExit. If the process filled the
				// redirected pipe while this method waited for it to exit, both sides would block.
				string outText = inst.StandardOutput.ReadToEnd();
				//outText contains the name of existing library
				inst.WaitForExit();
				//the call is successful if the return value is 0 or 1 (1 means the library already exists)
				int exitCode = inst.ExitCode;
				// Only exit codes 0 and 1 count as success. Any other code is thrown here and
				// becomes a false return with errorText set.
				if ((exitCode != 0) && (exitCode != 1))

				{
					string description;
					switch (exitCode)
					{
						case -3:
							description = "Failed to open Exchange Mailbox Store/Database";
							break;
						case -7:
							description = "Failed to open Exchange Public Folder Store/Database";
							break;
						default:
							description = string.Empty;
							break;
					}
					if (string.IsNullOrEmpty(description))
					{
						throw new Exception(string.Format("External organizational forms creator returned exit value = {0}",exitCode));
					}
					else
					{
						// Codes -3 and -7 are the only ones with a description, so only they get
						// the hint about mounted stores.
						throw new Exception(string.Format("External organizational forms creator returned exit value = {0} ({1})." + Environment.NewLine + "Please make sure that the Mailbox and Public Folder Stores are mounted.",exitCode,description));
					}

				}
				
				if (exitCode == 1)
				{
					// With exit code 1 the utility prints the name of the library that already
					// exists. The name is trimmed to remove the line break from the output.
					existingFormName = outText.Trim();
					Logger.WriteLine("CreateFormsLib >> Forms library already exists.");
				}
				else
				{
					Logger.WriteLine("CreateFormsLib >> New forms library created successfully.");
				}
			}
			catch(Exception e)
			{
				errorText = e.Message;
				Logger.WriteLine("CreateFormsLib >> Name: " + libName);
				Logger.WriteLine("CreateFormsLib >> " + e.ToString());
				return false;
			}
			finally
			{
				inst.Dispose();
			}
			return true;
		}

		/// <summary>
		/// Quotes a value as a single command line argument
		/// </summary>
		private static string QuoteArgument(string value)
		{
			if (value == null)
				return "\"\"";
			// Doubles any backslashes that come just before a double quote and then escapes the
			// quote. In the usual Windows command line parsing a run of backslashes only counts as
			// escaping when a quote follows it, so a\"b is written as a\\\"b and comes back as
			// a\"b.
			string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			// Trailing backslashes are doubled because the closing quote is appended next. Without
			// this, a value ending in a backslash, such as C:\dir\, would escape that closing
			// quote and run into the following argument.
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}

		/// <summary>
		/// Creates an Organisation Forms Library in Exchange 2007 environment
		/// </summary>
		/// <param name="name">Name of the Forms Library</param>
		/// <param name="serverName">The Server Name.</param>
		/// <returns>true by successful execution</returns>
		public bool CreateFormsLib2007(string name,string serverName)
		{
			ShellSerializer shellSerialize = new ShellSerializer();
			EMSCommand _command = new EMSCommand();
			// Version 5 selects the 2013 command type and passes the server name as an extra
			// parameter. All other versions pass only the name. The same split is used by the
			// other EMS wrappers here.
			if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				_command.CommandType = EMSCommandType.CreateOFL2013;
			}
			else
			{
				_command.CommandType = EMSCommandType.CreateOFL;
			}
			shellSerialize.Command = _command;
			if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				shellSerialize.Command.Parameters = new object[] { name, serverName };
			}
			else
			{
				shellSerialize.Command.Parameters = new object[] { name };
			}
			// write parameters
			ShellSerializer.WriteParameters(shellSerialize);
			// A negative result from the wrapper means it did not run, and no results are read.
			// Exceptions from reading results or casting them are not caught here.
			if (ShellSerializer.StartWrapper()<0)
				return false;
			// get results
			shellSerialize = ShellSerializer.ReadResults();
			return (bool)shellSerialize.Command.Result;
		}

		/// <summary>
		/// Gets the default SMTP Domain for recipients from the Recipient Policy
		/// </summary>
		public string DefaultSmtpDomain
		{
			get
			{
				if (defaultSmtpDomain == null)
				{
					DirectoryEntry root = new DirectoryEntry(Tools.GetLdapConfiguration());
					SearchResult orgRes = new DirectorySearcher(root,"(objectClass=msExchOrganizationContainer)",new string[]{"distinguishedName"}).FindOne();
					DirectoryEntry orgContainer = orgRes.GetDirectoryEntry();
					Logger.WriteLine("DefaultSmtpDomain >> Organization container path: " + orgContainer.Path);
					// The recipient policy with msExchPolicyOrder 2147483647 (int.MaxValue) is the
					// one this search treats as the default policy.
					DirectorySearcher searcher = new DirectorySearcher(orgContainer,"(&(objectClass=msExchRecipientPolicy)(msExchPolicyOrder=2147483647))",
						new string[]{"gatewayProxy"});
					// FindOne returns null when no policy matches, and the loop below then throws.
					// Nothing in this getter catches that, so the exception reaches the caller.
					SearchResult res = searcher.FindOne();
					foreach(string proxy in res.Properties["gatewayProxy"])
					{
						Logger.WriteLine("DefaultSmtpDomain >> Gateway proxy = " + proxy);
						// Only the proxy with the uppercase "SMTP:" prefix is taken. If there are
						// several, the last one wins. If there is none, the value stays null and
						// the search runs again on the next read.
						if (proxy.StartsWith(@"SMTP:"))
						{
							// encode char value to 'default' charset
							Encoding encoding = Encoding.Default;
							// Takes the text after the first '@' and upper-cases it. For example,
							// "SMTP:@example.com" becomes "EXAMPLE.COM".
							defaultSmtpDomain = proxy.Substring(proxy.IndexOf('@')+1).ToUpper();
							Logger.WriteLine("DefaultSmtpDomain >> " + defaultSmtpDomain);
							// Each byte of the Encoding.Default form is widened to one char.
							// Characters outside ASCII therefore end up as their code page byte
							// values rather than the original characters.
							byte[] ba = encoding.GetBytes(defaultSmtpDomain);
							char[] bc = new char[ba.Length];

							ba.CopyTo(bc, 0);

							System.Text.StringBuilder sb = new System.Text.StringBuilder();
							sb.Append(bc);
							//convert to normal string var
							defaultSmtpDomain = sb.ToString();

						}
					}
				}
				Logger.WriteLine("DefaultSmtpDomain >> " + defaultSmtpDomain);
				return defaultSmtpDomain;
			}
		}

		/// <summary>
		/// Grants user owner permissions over the External Organisational Forms Library
		/// </summary>
		/// <param name="libName">library name</param>
		/// <param name="user">username</param>
		/// <param name="domain">user domain (replaced by the default SMTP domain)</param>
		/// <returns>true if successful</returns>
		public bool GrantFormsLib(string libName, string user, string domain)
		{
			// The domain argument is always overwritten with the default SMTP domain.
			domain = DefaultSmtpDomain;
			try
			{
				NetworkCredential curCreds = (NetworkCredential)CredentialCache.DefaultCredentials;
				Logger.WriteLine("GrantFormsLib >> Domain: " + domain + "; Server: " + _server.name);
				DirectoryEntry gcRoot = new DirectoryEntry("GC://" + Tools.GetDCName());
				Logger.WriteLine("GrantOWA >> GC root path = " + gcRoot.Path);
				// Only spaces are percent-encoded. Other characters in the library name are placed
				// into the URL unchanged.
				string readyLibName = libName.Replace(" ", "%20");
				// Four folder URLs are tried in order: ExAdmin over http, ExAdmin over https, then
				// /public over http and https. The method stops at the first one that succeeds and
				// returns false only if all four fail.
				if (!GrantUserOwner(@"http://" + _server.name + "/ExAdmin/Admin/" + domain + "/Public%20Folders/non_ipm_subtree/EFORMS%20REGISTRY/" + readyLibName, curCreds, gcRoot, user))
				{
					if (!GrantUserOwner("https://" + _server.name + "/ExAdmin/Admin/" + domain + "/public%20folders/non_ipm_subtree/EFORMS%20REGISTRY/" + readyLibName, curCreds, gcRoot, user))
					{
						if (!GrantUserOwner("http://" + _server.name + "/public/non_ipm_subtree/EFORMS%20REGISTRY/" + readyLibName, curCreds, gcRoot, user))
						{
							if (!GrantUserOwner("https://" + _server.name + "/public/non_ipm_subtree/EFORMS%20REGISTRY/" + readyLibName, curCreds, gcRoot, user))
							{
								Logger.WriteLine("GrantOWA >> Failed to locate or open public folder schema folder");
								return false;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				Logger.WriteLine("GrantFormsLib >> The attempt to grant user the Organization forms library permissions failed. >> "+e.ToString());
				return false;
			}	
			return true;
		}

		/// <summary>
		/// Grants user permissions over External Organizational Forms Library on an Exchange 2007
		/// server by calling an external utility.
		/// </summary>
		/// <param name="libName">library name</param>
		/// <param name="userName">username</param>
		/// <param name="domainName">domain name</param>
		/// <param name="serverName">Exchange server name (only required due to azman limitations)</param>
		/// <returns>true if successful</returns>
		public bool GrantFormsLib2007(string libName,string userName,string domainName, string serverName)
		{
			ShellSerializer shellSerialize = new ShellSerializer();
			EMSCommand _command = new EMSCommand();
			if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				_command.CommandType = EMSCommandType.GrantOFL2013;								
			}
			else
			{
				_command.CommandType = EMSCommandType.GrantOFL;
			}
			shellSerialize.Command = _command;
			if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				shellSerialize.Command.Parameters = new object[] { libName, userName, domainName,serverName };
			}
			else
			{
				shellSerialize.Command.Parameters = new object[] { libName, userName, domainName };
			}
			// write parameters
			ShellSerializer.WriteParameters(shellSerialize);
			if (ShellSerializer.StartWrapper()<0)
				return false;
			// get results
			shellSerialize = ShellSerializer.ReadResults();
			return (bool)shellSerialize.Command.Result;
		}

		/// <summary>
		/// Grants user access to OWA pages
		/// </summary>
		/// <param name="user">user SamAccountName</param>
		/// <param name="domain">domain name (not used)</param>
		/// <param name="serverName">Exchange server name</param>
		public bool GrantOWA(string user,string domain, string serverName)
		{
			// The domain argument is ignored and replaced by the default SMTP domain.
			domain = DefaultSmtpDomain;
			try
			{
				NetworkCredential curCreds = (NetworkCredential)CredentialCache.DefaultCredentials;
				Logger.WriteLine("GrantOWA >> User: " + user + "; Domain: " + domain + "; Server: " + serverName);
				DirectoryEntry gcRoot = new DirectoryEntry("GC://" + Tools.GetDCName());
				Logger.WriteLine("GrantOWA >> GC root path = " + gcRoot.Path);
				// This uses the same four-step fallback as GrantFormsLib, here for the schema
				// folder. %23%23 is an encoded "##".
				if (!GrantUserOwner(@"http://" + serverName + "/ExAdmin/Admin/" + domain + "/public%20folders/%23%23SchemaURI%23%23/microsoft/exchangeV1/", curCreds, gcRoot, user))
				{
					if(!GrantUserOwner("https://" + serverName + "/ExAdmin/Admin/" + domain + "/public%20folders/%23%23SchemaURI%23%23/microsoft/exchangeV1/", curCreds, gcRoot, user))
					{
						if (!GrantUserOwner("http://" + serverName + "/public/%23%23SchemaURI%23%23/microsoft/exchangeV1/", curCreds, gcRoot, user))
						{
							if (!GrantUserOwner("https://" + serverName + "/public/%23%23SchemaURI%23%23/microsoft/exchangeV1/", curCreds, gcRoot, user))
							{
								Logger.WriteLine("GrantOWA >> Failed to locate or open public folder schema folder");
								return false;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				Logger.WriteLine("GrantFormsLib >> The attempt to grant user the OWA permissions failed. >> "+e.ToString());
				return false;
			}	
			return true;
		}

		/// <summary>
		/// Modifies the ACL of a folder to grant the specified user the Owner privilege as an EXADMIN based owc page.
		/// </summary>
		/// <param name="url">folder URL</param>
		/// <param name="cred">credentials used to access the folder</param>
		/// <param name="gcRoot">global catalog root</param>
		/// <param name="user">user name</param>
		public bool GrantUserOwner(string url, NetworkCredential cred, DirectoryEntry gcRoot, string user)
		{
			try
			{
				pfdavadmin.e2kfdacl.Entity.Roles roleUserOwner = pfdavadmin.e2kfdacl.Entity.Roles.aclOwner;

				Logger.WriteLine("GrantUserOwner >> Attempt to repair permissions on URL = " + url);
				// Without a SID the method throws, and the catch below returns false. The callers
				// then move on to the next URL.
				string sid = Domain.GetUserSid(user);
				if (string.IsNullOrEmpty(sid))
				{
					throw new Exception("GrantUserOwner >> Failed to get user SID.");
				}
				//read exchange dacl
				pfdavadmin.e2kfdacl.ExchFolderDACL aclObject = new pfdavadmin.e2kfdacl.ExchFolderDACL(url, cred, gcRoot);
				pfdavadmin.e2kfdacl.EntityCollection eCollection = aclObject.EntityList;
				pfdavadmin.e2kfdacl.Entity entityToModify = null;
				// The list is checked for the SID before the search. When it is already there, the
				// loop finds the existing entry so that its role is changed instead of a duplicate
				// being added.
				if (eCollection.Contains(sid))
				{
					Logger.WriteLine("GrantUserOwner >> User already exists in DACL");
					// now enumerate the collection manually to get this user
					for (int idx = 0; idx < eCollection.Count; idx++)
					{
						string testSid = eCollection[idx].Sid;
						Logger.WriteLine("GrantUserOwner >> Enumerating: " + testSid);
						if (eCollection[idx].Sid.CompareTo(sid) == 0)
						{
							entityToModify = eCollection[idx];//change entity's role
							break;
						}
					}
				}
				else
				{
					//Create new user item
					entityToModify = eCollection.AddNewEntity(sid);
				}
				//grant the owner role
				entityToModify.Role = roleUserOwner;
	
				//make sure the DACL is valid
				aclObject.ForceValidDACL();
				//Commit all these changes to the web store
				aclObject.CommitChanges(false);
				
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLine("GrantUserOwner >> " + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Not supported, always returns null
		/// </summary>
		public ArrayList GetFormsLib(string admin)
		{
			return null;
		}

		/// <summary>
		/// Gets external organizational forms library that those are exist for specified server.
		/// This procedure works for an Exchange 2007 Environment
		/// </summary>
		/// <param name="serverName">Name of the Exchange Server</param>
		/// <returns>An ArrayList of existing Form Libs</returns>
		public ArrayList GetFormsLib2007(string serverName)
		{
			try
			{
				ShellSerializer shellSerialize = new ShellSerializer();
				EMSCommand _command = new EMSCommand();
				if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
				{
					_command.CommandType = EMSCommandType.GetOFL2013;
				}
				else
					_command.CommandType = EMSCommandType.GetOFL;
				shellSerialize.Command = _command;
				if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
				{
					shellSerialize.Command.Parameters = new object[] { serverName };
				}
				else
					shellSerialize.Command.Parameters = new object[] { };
				// write parameters
				ShellSerializer.WriteParameters(shellSerialize);
				// On failure, and on any exception, this returns an empty list instead of null.
				if (ShellSerializer.StartWrapper()<0)
					return new ArrayList();
				// get results
				shellSerialize = ShellSerializer.ReadResults();
				return (ArrayList)shellSerialize.Command.Result;
			
			}
			catch(Exception ex)
			{
				Logger.WriteLine("GetFormsLib2007 >> " + ex.ToString());
				return new ArrayList();
			}
		}

		/// <summary>
		/// Checks if EXOLEDB is available
		/// </summary>
		/// <returns>true is successful</returns>
		public bool CheckCdoExM()
		{
			try
			{
				// Nothing in the try block can fail, so this always returns true.
				Logger.WriteLine("CheckCdoExM >> OK");
			}
			catch(Exception e)
			{
				Logger.WriteLine("CheckCdoExM >> " + e.ToString());
				return false;
			}
			return true;
		}

		public bool CreateMailbox(User user, MailboxStore store)
		{
			return CreateMailbox(user.Path,store);
		}

		/// <summary>
		/// Creates a mailbox for the user in the given store
		/// </summary>
		/// <param name="userPath">user DirectoryEntry path string</param>
		/// <param name="store">Exchange store details</param>
		/// <returns>true if successful</returns>
		public bool CreateMailbox(string userPath, MailboxStore store)
		{
			try
			{
				string storeDN = store.DN;
				Logger.WriteLine("CreateMailbox >> Store DN: " + storeDN);

				DirectoryEntry userObj = new DirectoryEntry(userPath);
				// The cast goes through the ADSI native object to reach the CDOEXM mailbox
				// interface. CommitChanges afterwards writes the mailbox attributes to the
				// directory.
				CDOEXM.IMailboxStore objStore = (IMailboxStore)userObj.NativeObject;

				objStore.CreateMailbox(storeDN);
				userObj.CommitChanges();
				Logger.WriteLine("CreateMailbox >> User mailbox was created successfully");
			}
			catch (Exception e)
			{
				Logger.WriteLine("CreateMailbox >> " + e.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates a mailbox for the user in an Exchange 2007 environment
		/// </summary>
		/// <param name="userGuid">The guid of the user object (attribute objectGUID)</param>
		/// <param name="storeDN">The DN of the store where the mailbox should be created</param>
		/// <param name="serverName">The name of the Exchange Server</param>
		/// <returns>True by successful creation otherwise false</returns>
		public bool CreateMailbox2007(string userGuid,string storeDN,string serverName)
		{
			ShellSerializer shellSerialize = new ShellSerializer();
			EMSCommand _command = new EMSCommand();
			if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				_command.CommandType = EMSCommandType.CreateMailbox2013;
			}
			else
			{
				_command.CommandType = EMSCommandType.CreateMailbox;
			}
			shellSerialize.Command = _command;
			if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				shellSerialize.Command.Parameters = new object[] { userGuid, storeDN, serverName };
			}
			else
			{
				shellSerialize.Command.Parameters = new object[] { userGuid, storeDN };
			}
			// write parameters
			ShellSerializer.WriteParameters(shellSerialize);
			if (ShellSerializer.StartWrapper()<0)
				return false;
			// get results
			shellSerialize = ShellSerializer.ReadResults();
			return (bool)shellSerialize.Command.Result;
		}

		/// <summary>
		/// Sets user SuperUser Rights
		/// </summary>
		/// <param name="user">the user to grant the rights to</param>
		/// <param name="serverName">Exchange server name</param>
		/// <returns>true if successful</returns>
		public bool SetSuperUserRights(User user,string serverName)
		{
			Logger.WriteLine("SetSuperUserRights >> User SAMAccountName: " + user.SAMAccountName);

			ShellSerializer shellSerialize = new ShellSerializer();
			EMSCommand _command = new EMSCommand();
			// Versions other than 3, 4 and 5 leave the command type at its default value.
			if(CurrentServer.Version == (int)eExchServerVersion.exch2007)
			{
				_command.CommandType = EMSCommandType.SetSuperUserRights2007;
			}
			else if(CurrentServer.Version == (int)eExchServerVersion.exch2010)
			{
				_command.CommandType = EMSCommandType.SetSuperUserRights2010;
			}
			else if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				_command.CommandType = EMSCommandType.SetSuperUserRights2013; 
			}
			shellSerialize.Command = _command;
			if(CurrentServer.Version == (int)eExchServerVersion.exch2013)
			{
				shellSerialize.Command.Parameters = new object[] { user.SAMAccountName, user.Guid, serverName };
			}
			else
			{
				shellSerialize.Command.Parameters = new object[] { user.SAMAccountName, user.Guid};
			}
			// write parameters
			ShellSerializer.WriteParameters(shellSerialize);
			if (ShellSerializer.StartWrapper()<0)
				return false;
			// get results
			shellSerialize = ShellSerializer.ReadResults();
			return (bool)shellSerialize.Command.Result;
		}

		public string SetPermissionsConfiguration(string user)
		{
			try
			{
  				// This opens the configuration naming context root with the current credentials
  				// and Secure authentication. Failures come back as the exception message, and
  				// success returns an empty string.
  				DirectoryEntry nativeImpl = new DirectoryEntry(Tools.GetLdapConfiguration(), null, null, AuthenticationTypes.Secure);

				ActiveDs.IADsSecurityDescriptor sd = (ActiveDs.IADsSecurityDescriptor)nativeImpl.Properties["nTSecurityDescriptor"].Value;
				ActiveDs.IADsAccessControlList acl = (ActiveDs.IADsAccessControlList)sd.DiscretionaryAcl;
				bool needAdd = true;

				foreach (ActiveDs.IADsAccessControlEntry ace in acl)
				{
					// The trustee is compared without regard to case. Only access-allowed ACEs are
					// considered, so a deny ACE never prevents the add.
					if (string.Compare(ace.Trustee, user, true) == 0 && ace.AceType == (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED)
					{
						// int.MinValue has only the top bit set (0x80000000). A matching ACE
						// counts as present when it has that bit, whatever its other bits are.
						int EMRight = int.MinValue;
						
						
						int accessmask = ace.AccessMask;
						// Any overlap with the mask is enough. A partial grant from an earlier ACE
						// therefore also stops a new ACE from being added.
						if ((accessmask & EMRight) != 0)
						{
							needAdd = false;
							break;
						}
					}
				}

				if (needAdd)
				{
					ActiveDs.AccessControlEntry newAce = new ActiveDs.AccessControlEntryClass();
					newAce.Trustee = user;

					newAce.AceType = (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED;
					newAce.AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;
					newAce.Flags = (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAGTYPE_INHERITED_OBJECT_TYPE_PRESENT;
					newAce.ObjectType = string.Empty;
					//use the minimum int value which gives the hex as 80000000
					newAce.AccessMask = int.MinValue;

					acl.AddAce(newAce);
					// The modified ACL has to be assigned back to the descriptor, and the
					// descriptor to the property, before CommitChanges. Otherwise the change is
					// not written.
					sd.DiscretionaryAcl = acl;
					nativeImpl.Properties["nTSecurityDescriptor"].Value = sd;
					nativeImpl.CommitChanges();
				}
			}
			catch(Exception e)
			{
				Logger.WriteLine("SetPermissions >> " + e.ToString()); 
				return e.Message;
			}
			return string.Empty;
		}

		/// <summary>
        /// Sets Permissions over Exchange Org Container
        /// </summary>
        /// <param name="user">trustee name</param>
        /// <param name="serverDN">DN of the directory object</param>
        /// <returns>true if successful</returns>
		public bool SetPermissions(string user, string serverDN)
		{
            try
            {
                DirectoryEntry nativeImpl = new DirectoryEntry("LDAP://" + serverDN, null, null, AuthenticationTypes.Secure);
                ActiveDs.IADsSecurityDescriptor sd = (ActiveDs.IADsSecurityDescriptor)nativeImpl.Properties["nTSecurityDescriptor"].Value;

				// The security descriptor is read as null when the caller lacks rights on the
				// object, so that case is reported with its own message.
				if (null == sd)
				{
					throw new Exception("The current user has not enough permissions over the Active Directory object.");
				}
                ActiveDs.IADsAccessControlList acl = (ActiveDs.IADsAccessControlList)sd.DiscretionaryAcl;
                bool needAdd = true;

                foreach (ActiveDs.IADsAccessControlEntry ace in acl)
                {
					if (string.Compare(ace.Trustee, user, true) == 0 && ace.AceType == (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED)
                    {
						//0x000F01FF contains all rights for Exchange Servers
						int EMRightFullControl = 983551;

						int accessmask = ace.AccessMask;
						// This is a test for any overlap, not for the full mask. An existing
						// allowed ACE with even one of these bits makes the method skip the add.
						if ((accessmask & EMRightFullControl) != 0)
                        {
                            needAdd = false;
                            break;
                        }
                    }
                }
                if (needAdd)
                {
                    ActiveDs.AccessControlEntry newAce = new ActiveDs.AccessControlEntryClass();
                    newAce.Trustee = user;
					newAce.AceType = (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED;
					newAce.AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;
					newAce.Flags = (int)ActiveDs.ADS_FLAGTYPE_ENUM.ADS_FLAGTYPE_INHERITED_OBJECT_TYPE_PRESENT;
                    newAce.ObjectType = string.Empty;

					newAce.AccessMask = 983551;

                    acl.AddAce(newAce);
                    sd.DiscretionaryAcl = acl;
                    nativeImpl.Properties["nTSecurityDescriptor"].Value = sd;
                    nativeImpl.CommitChanges();
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("SetPermissions >> " + e.ToString()); 
                return false;
            }
            return true;
		}


    }
}
