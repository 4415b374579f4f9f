/*
 * Wraps Active Directory and local machine administration for an installer: checking credentials,
 * creating and looking up domain users, adding a user to the local Administrators group, granting
 * DCOM launch and access rights, and pinging a host. Domain is the entry point, and its lookups
 * construct User objects. A User searches the directory by sAMAccountName and copies selected
 * attributes into its fields. When that search fails, the User keeps empty strings, so Domain
 * treats an empty SAMAccountName as "not found" and returns null. Most methods log exceptions and
 * report failure through false, null, an empty string or a negative code instead of throwing.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace InstallationPackage
{
	/// <summary>
	/// This class is a skeleton only with some methods that are in use
	/// Anything that is not in use and has no meaning in this context is NOT yet implemented
	/// </summary>
	public sealed class Domain
    {
        /// <summary>
        /// Validates credentials by binding to the LDAP root with them. The DirectoryEntry
        /// constructor does not contact the server, but reading NativeObject forces the bind. A
        /// wrong password or an unreachable server therefore surfaces as an exception here and
        /// yields false.
        /// </summary>
        public static bool CheckUser(string user, string password)
        {
            try
            {
                System.DirectoryServices.DirectoryEntry de = new System.DirectoryServices.DirectoryEntry(Tools.GetLdapRoot(), user, password);
                object obj = de.NativeObject;
            }
            catch (Exception ex)
            {
                Logger.WriteLine("CheckUser >> " + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a binary SID into its text form: "S-", the revision, the authority, then each
        /// sub-authority, joined by dashes. Example: bytes 01 02 00 00 00 00 00 05 20 00 00 00 20
        /// 02 00 00 give revision 1, two sub-authorities, authority 5 and sub-authorities 0x20 and
        /// 0x220, which yields "S-1-5-32-544".
        /// </summary>
        private string ConvertByteToStringSid(Byte[] sidBytes)
        {
            //  http://devcity.net/Articles/154/1/article.aspx
            //  prefix
            StringBuilder sidString = new StringBuilder();
            sidString.Append("S-");

            short iSubAuthorityCount = 0;
            try
            {
                // byte 0 = Revision Level
                // byte 1 = Count of sub authorities
                // byte 2-7 = 48 bit authority (big-endian)
                // all remaining = array of unsigned 32 bit integers

                sidString.Append(sidBytes[0].ToString()); // Revision Level

                // This count alone drives the loop below. If it claims more sub-authorities than
                // the array holds, ToUInt32 throws and the method returns an empty string.
                iSubAuthorityCount = Convert.ToInt16(sidBytes[1]);    //  Sub authority byte count

                // If either high authority byte is nonzero, the 48-bit authority cannot fit in 32
                // bits. It is then written in hex over all six bytes; otherwise bytes 4 to 7 are
                // read big-endian as a decimal number.
                if ((sidBytes[2] != 0) || (sidBytes[3] != 0))
                {
                    string construct = string.Format("0x{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}",
                        (short)sidBytes[2],
                        (short)sidBytes[3],
                        (short)sidBytes[4],
                        (short)sidBytes[5],
                        (short)sidBytes[6],
                        (short)sidBytes[7]);
                    sidString.Append("-");
                    sidString.Append(construct);
                }
                else
                {
                    // Example: bytes 4 to 7 of 00 00 00 05 give 5.
                    long construct = sidBytes[7] + (sidBytes[6] << 8) + (sidBytes[5] << 16) + (sidBytes[4] << 24);
                    sidString.Append("-");
                    sidString.Append(construct.ToString());
                }

                int iCursor = 0;
                for (int i = 0; i < iSubAuthorityCount; i++)
                {
                    // Each sub-authority is 4 bytes, starting at offset 8, so the second one
                    // starts at 12. BitConverter reads in machine byte order, which is
                    // little-endian on usual Windows hardware and matches how SIDs store
                    // sub-authorities.
                    iCursor = 8 + i * 4;
                    uint subAuthority = BitConverter.ToUInt32(sidBytes, iCursor);
                    sidString.Append("-");
                    sidString.Append(subAuthority.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an index past the end of a truncated array, discards the
                // partly built text. Callers receive an empty string, never a partial SID.
                Logger.WriteLine("ConvertByteToStringSid >> " + ex.ToString());
                return string.Empty;
            }
            return sidString.ToString();
        }

        /// <summary>
        /// Returns the SID of the given user in its string form
        /// </summary>
        /// <returns>
        /// The SID string, or an empty string if the user or its SID cannot be found
        /// </returns>
        public static string GetUserSid(string userName)
        {
            // Starting from an empty string makes every failure path, including the catch, return
            // an empty string.
            string sSid = string.Empty;
            try
            {
                // ConvertByteToStringSid is an instance method, so a throwaway Domain is created;
                // its constructor only logs.
                Domain d = new Domain();
                User user = d.GetUser(userName);
                if (user != null)
                {
                    object objSid = user.PropSID;
                    if (objSid != null)
                    {   
                        // User stores objectSid as the raw property value. If that value is not a
                        // byte array, the cast throws, and the catch below returns an empty
                        // string.
                        Byte[] bytes = (Byte[])objSid;
                        Logger.WriteLine(string.Format("GetUserSid >> SID byte array length: {0}", bytes.Length));
                        sSid = d.ConvertByteToStringSid(bytes);
                        Logger.WriteLine("GetUserSid >> SID = " + sSid);
                    }
                    else
                    {
                        sSid = string.Empty;
                    }
                }
                else
                {
                    sSid = string.Empty;
                }
            }
            catch(Exception ex)
            {
                Logger.WriteLine("GetUserSid >> " + ex.ToString());
                return sSid;                    
            }
            return sSid;                
        }

		/// <summary>
		/// Domain holds no state, so any instance behaves the same as any other.
		/// </summary>
		public Domain()
		{
			Logger.WriteLine("Domain >> Loaded");
		}

        /// <summary>
        /// Asks Tools on every read; nothing is cached here.
        /// </summary>
        public string LdapRoot
        {
            get
            {
                return Tools.GetLdapRoot();
            }
        }

		/// <summary>
		/// This method creates Super User in Active Directory. By default, user will not have to chage the password on the next login and no password expiration policy will be in place
		/// </summary>
		/// <param name="name">User's CN</param>
		/// <param name="password">User's password</param>
		/// <returns>returns the created user if successful, and null otherwise</returns>
		public User CreateUser(string name, string password)
		{
			// Uses three separate try blocks so each stage fails on its own. Only the last stage,
			// which runs after the account exists in the directory, deletes the account again.
			System.DirectoryServices.DirectoryEntry dir = null;
			try
			{
                // Constructing the entry does not contact the server, so directory errors usually
                // appear at Add or CommitChanges rather than here.
                dir = new System.DirectoryServices.DirectoryEntry(Tools.GetLdapUsers());
            }
			catch(Exception ex)
			{
				Logger.WriteLine("CreateUser >> " + ex.ToString());
				return null;
			}

			System.DirectoryServices.DirectoryEntry diruser = null;
			try
			{
				// CN and sAMAccountName are both set to name. The object is committed before the
				// password is set, because SetPassword acts on an existing directory object.
				diruser = dir.Children.Add("CN="+name,"user");
				diruser.Properties["sAMAccountName"].Add(name);
				diruser.CommitChanges();
			}
			catch(Exception ex)
			{
				Logger.WriteLine("CreateUser >> " + ex.ToString());
				return null;
			}

			try
			{
				// Sets the password through the ADSI SetPassword method, then writes
				// userAccountControl, and commits both.
				diruser.Invoke("SetPassword",new object[]{password});
				diruser.Properties["userAccountControl"].Value = 66048;
				diruser.CommitChanges();

				// Reloads the account through a fresh sAMAccountName search, so the returned User
				// reflects what the directory holds. An empty name means that search found
				// nothing.
				User user = new User(name);
				Logger.WriteLine("CreateUser >> User created >> User name: " + user.PropCN + "; DN: " + user.PropDN);
                if(string.IsNullOrEmpty(user.SAMAccountName))
                {
                    return null;
                }
                else
                {
				    return user;
                }
			}
			catch(Exception ex)
			{
				// Children.Remove deletes the just-created account from the directory, so a failed
				// password or flag step does not leave a half-configured user behind.
				if(diruser!=null)
				{
					dir.Children.Remove(diruser);
				}
				Logger.WriteLine("CreateUser >> " + ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// This method returns a User object representing a Windows user defined by 'name' (if exists).
		/// </summary>
		/// <param name="name">Account CN (just a name) of the user</param>
		/// <returns></returns>
		public User GetUser(string name)
		{
			// The User constructor catches its own errors, so a missing user does not throw. The
			// empty SAMAccountName check is what turns "not found" into null.
			try
			{
				Logger.WriteLine("GetUser >> Trying to find user >> " + name);
				User u = new User(name);
				Logger.WriteLine("GetUser >> User found >> Name: " + u.PropCN + "; DN: " + u.PropDN);
                if(string.IsNullOrEmpty(u.SAMAccountName))
                {
                    return null;
                }
                else
                {
                    return u;
                }
			}
			catch(Exception ex)
			{
                Logger.WriteLine("GetUser >> Failed to locate user '" + name + "' in Active Directory. Searched container = '" + Tools.GetLdapRoot() + "'. " + ex.ToString());

				return null;
			}
		}

        /// <summary>
        /// Behaves like GetUser(name), but the search is rooted at the given domain rather than the
        /// configured LDAP root.
        /// </summary>
        public User GetUser(string domain, string name)
        {
            try
            {
                Logger.WriteLine("GetUser >> Trying to find user >> " + name);
                User u = new User(domain, name);
                Logger.WriteLine("GetUser >> User found >> Name: " + u.PropCN + "; DN: " + u.PropDN);
                if (string.IsNullOrEmpty(u.SAMAccountName))
                {
                    return null;
                }
                else
                {
                    return u;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("GetUser >> Failed to locate user '" + name + "' in Active Directory. Searched container = '" + Tools.GetLdapRoot() + "'. " + ex.ToString());

                return null;
            }
        }

		/// <summary>
		/// The method returns the current user name without the domain, or an empty string if it cannot be determined
		/// </summary>
		public string CurrentUser
		{
			get
			{
				try
				{
                    Logger.WriteLine("CurrentUser >> Start");

                    string strUserName = Tools.GetUserWithoutDomain(WindowsIdentity.GetCurrent().Name);

                    Logger.WriteLine("CurrentUser >> Name: " + strUserName);
					return strUserName;
				}
				catch(Exception ex)
				{
                    Logger.WriteLine("CurrentUser >> Failed to return current user name. " + ex.ToString());
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// This method starts a hidden command process under the given credentials, loading the user's profile.
		/// The method does not check if the provided credentials are valid - this should be done before calling this routine
		/// </summary>
		/// <param name="name"></param>
		/// <param name="password"></param>
		public void InteractiveLogon(string name, string password )
		{
			// ProcessStartInfo.Password takes a SecureString, so the plain password is copied into
			// one character by character. A null password throws at ToCharArray, and nothing here
			// catches that exception.
			char[] passwordChars = password.ToCharArray(); 
			System.Security.SecureString passwordToUse = new System.Security.SecureString();
        
			for(int i = 0; i < passwordChars.Length; i++)
			{
				passwordToUse.AppendChar(passwordChars[i]);
			}

			// With nothing after "/C", cmd.exe exits at once. The effect that matters is the logon
			// under the given account and the loading of its profile.
			System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/C");
			si.CreateNoWindow = true;
			si.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
			si.ErrorDialog = false;
			si.LoadUserProfile = true;
			// Process.Start only accepts UserName and Password when UseShellExecute is false.
			si.UseShellExecute = false;
			si.UserName = name;
			si.Password = passwordToUse;
			// No try block surrounds this call, so a logon failure thrown by Process.Start reaches
			// the caller.
			System.Diagnostics.Process.Start(si);
		}
	} //End of Domain  class

	/// <summary>
	/// The User class represents a Windows user defined by 'name' (if exists)
	/// </summary>
	public class User
	{
        /// <summary>
        /// Holds the raw objectSid value as the directory returned it, which GetUserSid reads as a
        /// byte array. It stays null when the account has no SID or was not found.
        /// </summary>
        private object _propSID;
		/// <summary>
		/// The string fields default to empty rather than null, so a failed lookup leaves empty
		/// strings that callers can test safely.
		/// </summary>
		private string _guid = string.Empty;
		private string _propMail = string.Empty;
        private string _propDN = string.Empty;
		private string _propCN = string.Empty;
		private string _sAMAccountName = string.Empty;

		/// <summary>
		/// Holds the ADsPath of the entry the search found.
		/// </summary>
		private string _path = string.Empty;

		/// <summary>
		/// Creates an empty user: every string is empty and the SID is null, and the properties can
		/// fill it in afterwards.
		/// </summary>
		public User()
		{
		}

        /// <summary>
        /// Searches the whole configured LDAP root for the first user object whose sAMAccountName
        /// equals name. FindOne returns null when nothing matches, and the fields then keep their
        /// defaults.
        /// </summary>
        public User(string name)
        {
            try
            {
                Logger.WriteLine("User >> Trying to find user >> " + name);

                System.DirectoryServices.DirectorySearcher srch = new System.DirectoryServices.DirectorySearcher();
                srch.SearchRoot = new System.DirectoryServices.DirectoryEntry(Tools.GetLdapRoot());
                // Example: the name j(doe becomes (&(sAMAccountName=j\28doe)(objectClass=user)),
                // so characters in the name cannot change the filter's structure.
                srch.Filter = "(&(sAMAccountName=" + EscapeLdapFilter(name) + ")(objectClass=user))";
                System.DirectoryServices.SearchResult res = srch.FindOne();

                if (res != null)
                {
                    System.DirectoryServices.DirectoryEntry de = res.GetDirectoryEntry();

                    _path = de.Path;

                    // Each attribute is copied only if present, so an account without a mail value
                    // keeps an empty PropMail. The casts expect single-valued strings.
                    if (de.Properties.Contains("CN"))
                    {
                        _propCN = (string)de.Properties["CN"].Value;
                    }
                    if (de.Properties.Contains("distinguishedName"))
                    {
                        _propDN = (string)de.Properties["distinguishedName"].Value;
                    }
                    if (de.Properties.Contains("sAMAccountName"))
                    {
                        _sAMAccountName = (string)de.Properties["sAMAccountName"].Value;
                    }
                    if (de.Properties.Contains("objectSid"))
                    {
                        _propSID = de.Properties["objectSid"].Value;
                    }
                    if (de.Properties.Contains("mail"))
                    {
                        _propMail = (string)de.Properties["mail"].Value;
                    }
                    // The "N" format gives 32 hex digits without hyphens or braces.
                    _guid = de.Guid.ToString("N");

                    Logger.WriteLine("User >> User found >> Name: " + _propCN + "; DN: " + _propDN);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Any fields set before the failure keep their
                // values, and the rest stay at their defaults.
                Logger.WriteLine("User >> Failed to locate user '" + name + "' in Active Directory. Searched container = '" + Tools.GetLdapRoot() + "'. " + ex.ToString());
            }
        }

        public User(string domain, string name)
        {
            // The search is rooted at the given domain's naming context instead of the
            // configured LDAP root.
            string ldapRoot = string.Format("LDAP://{0}", domain);

            try
            {
                // Creates a domain context before the search. Any exception it raises jumps to the
                // catch and leaves every field at its default.
                PrincipalContext pcon = new PrincipalContext(ContextType.Domain, domain, name, "<password>");

                Logger.WriteLine("User >> Trying to find user >> " + name);

                System.DirectoryServices.DirectorySearcher srch = new System.DirectoryServices.DirectorySearcher();
                // Roots the search at the given domain, so the same sAMAccountName filter runs
                // there instead of under the configured root.
                srch.SearchRoot = new System.DirectoryServices.DirectoryEntry(ldapRoot);
                srch.Filter = "(&(sAMAccountName=" + EscapeLdapFilter(name) + ")(objectClass=user))";
                System.DirectoryServices.SearchResult res = srch.FindOne();

                if (res != null)
                {
                    System.DirectoryServices.DirectoryEntry de = res.GetDirectoryEntry();

                    _path = de.Path;

                    if (de.Properties.Contains("CN"))
                    {
                        _propCN = (string)de.Properties["CN"].Value;
                    }
                    if (de.Properties.Contains("distinguishedName"))
                    {
                        _propDN = (string)de.Properties["distinguishedName"].Value;
                    }
                    if (de.Properties.Contains("sAMAccountName"))
                    {
                        _sAMAccountName = (string)de.Properties["sAMAccountName"].Value;
                    }
                    if (de.Properties.Contains("objectSid"))
                    {
                        _propSID = de.Properties["objectSid"].Value;
                    }
                    if (de.Properties.Contains("mail"))
                    {
                        _propMail = (string)de.Properties["mail"].Value;
                    }
                    _guid = de.Guid.ToString("N");

                    Logger.WriteLine("User >> User found >> Name: " + _propCN + "; DN: " + _propDN);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("User >> Failed to locate user '" + name + "' in Active Directory. Searched container = '" + ldapRoot + "'. " + ex.ToString());
            }
        }

        /// <summary>
        /// Escapes the characters that have a special meaning in an LDAP search filter
        /// </summary>
        private static string EscapeLdapFilter(string value)
        {
            // Returns null unchanged. Concatenated into the filter, null contributes nothing,
            // leaving "sAMAccountName=" with an empty value.
            if (value == null)
            {
                return value;
            }

            // Replaces each of the five filter metacharacters with a backslash and two hex digits
            // of its code; for example, a*b becomes a\2ab. A single pass over the input means the
            // inserted backslashes are never escaped again.
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(ch);
                        break;
                }
            }
            return escaped.ToString();
        }

		/// <summary>
		/// Holds the entry's GUID as 32 hex digits when the constructor found the user, and an
		/// empty string otherwise.
		/// </summary>
		public string Guid
		{
			get
			{
				return _guid;
			}
			set
			{
				_guid = value;
			}
		}

		public string PropMail
		{
			get
			{
				return _propMail;
			}
			set
			{
				_propMail = value;
			}
		}

		public string PropDN
		{
			get
			{
				return _propDN;
			}
			set
			{
				_propDN = value;
			}
		}

		public string PropCN
		{
			get
			{
				return _propCN;
			}
			set
			{
				_propCN = value;
			}
		}

		public string SAMAccountName
		{
			get
			{
				return _sAMAccountName;
			}
			set
			{
				_sAMAccountName = value;
			}
		}

        /// <summary>
        /// Typed as object because it holds the directory value as-is; GetUserSid casts it to a
        /// byte array.
        /// </summary>
        public object PropSID
        {
            get
            {
                return _propSID;
            }
            set
            {
                _propSID = value;
            }
        }        
		
		/// <summary>
		/// Original 'path' of the user in Active Directory in a form of: LDAP://DC=???,DC=???,DC=???
		/// </summary>
		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		/// <summary>
		/// This method makes the user an administrator
		/// </summary>
		/// <returns>1 - successful, -1 genral error; -2 user is already a member of the group</returns>
		public int MakeAdmin()
		{			
			// Works through the WinNT provider on the local machine. The local Administrators
			// group gets the domain account, which is addressed by its domain and sAMAccountName.
			try
			{
				System.DirectoryServices.DirectoryEntry computer = new System.DirectoryServices.DirectoryEntry("WinNT://" + System.Environment.MachineName + ",computer");
				System.DirectoryServices.DirectoryEntries entries = computer.Children;

				// The domain part of the WinNT path comes from Tools, which supplies both its
				// value and its format.
				string strDomain = Tools.ChangeDomainNameFormat(Tools.GetDC(), false);

                System.DirectoryServices.DirectoryEntry group = computer.Children.Find("Administrators", "group");
				if (group == null)
				{
					throw new Exception("The built-in Administrators group was not found or cannot be opened");
				}

				/* Use SAMAccountName Since It's unique attribute, while CN is not!*/
				System.DirectoryServices.DirectoryEntry user = new System.DirectoryServices.DirectoryEntry(
					string.Format("WinNT://{0}/{1},user", strDomain, this._sAMAccountName));

				if (user == null)
				{
					throw new Exception("The user does not exist or it can't be accessed");
				}

				if (group != null)
				{
					// Invoking the group's Add method with the user's WinNT ADsPath adds the
					// domain account to the local group.
					group.Invoke("Add", new object[]{user.Path});
				}
				Logger.WriteLine("MakeAdmin >> Super-user was successfully added to the administrators group");
			}
			catch(System.Runtime.InteropServices.COMException ex)
			{
				Logger.WriteLine("MakeAdmin >> " + ex.ToString());
                // This error code is the only one mapped to -2; every other COM failure returns
                // -1.
                if (ex.ErrorCode == -2147023518)
				{
					return -2;
				}
				return -1;
			}
			catch(Exception ex)
			{
				Logger.WriteLine("MakeAdmin >> " + ex.ToString());
				// DirectoryEntry.Invoke wraps errors from the called method in a
				// TargetInvocationException, so the same error code is checked on the inner
				// exception.
				if(ex.InnerException!=null && ex.InnerException is System.Runtime.InteropServices.COMException && ((System.Runtime.InteropServices.COMException)ex.InnerException).ErrorCode == -2147023518)
				{
					return -2;
				}
				else
				{
					return -1;
				}
			}			
			// Reached only when Add returned without an exception.
			return 1;
		}
    }

    /// <summary>
    ///  Helpers for DCOM default permissions and network checks.
    /// </summary>
    public class SysInternals
    {
        /// <summary>
        /// The machine's DCOM defaults, which a process of either bitness reaches under this path.
        /// </summary>
        public static readonly string OleRegistryBase = @"SOFTWARE\Microsoft\Ole";
        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        public static extern int LoadLibrary(string libraryName);
    
        /// <summary>
        /// Every iteration overwrites the flag, so only the last ACE decides the result: true when
        /// its AccessType is exactly Grant. Example: ACE types [other, Grant] give true, and
        /// [Grant, other] give false. An empty DACL also gives true.
        /// </summary>
        private static bool IsOldFormat(Microsoft.Win32.Security.Dacl dacl)
        {
            bool isOldFormat = true;
            foreach (Microsoft.Win32.Security.Ace ace in dacl)
            {
                if (ace.AccessType == Microsoft.Win32.Security.AccessType.Grant)
                {
                    isOldFormat = true;
                }
                else
                {
                    isOldFormat = false;
                }
            }
            return isOldFormat;
        }

        /// <summary>
        /// Reads the machine-wide DefaultLaunchPermission descriptor, gives the named account and
        /// one built-in SID launch rights, and writes the result back. Any exception returns false,
        /// including a missing Ole key: OpenSubKey then returns null and the next call throws. The
        /// finally block always closes the key.
        /// </summary>
        public static bool SetDCOMLaunch(string user)
        {
            Microsoft.Win32.RegistryKey key = null;
            byte[] bytes;
            Microsoft.Win32.Security.SecurityDescriptor securityDescriptor;
            Microsoft.Win32.Security.Dacl dacl;
            Microsoft.Win32.Security.AccessType accessType;
            Microsoft.Win32.Security.Sid adminSid;
            Microsoft.Win32.Security.Sid NETSid;

            try
            {                
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(OleRegistryBase, true);
                // GetValue returns null when the value does not exist, and that selects the branch
                // that builds a new descriptor.
                bytes = (byte[])key.GetValue("DefaultLaunchPermission");
                
                // These combined rights are used for new-format ACEs; the old-format check below
                // may replace them with plain Grant.
                accessType = Microsoft.Win32.Security.AccessType.GrantLocalExecute | Microsoft.Win32.Security.AccessType.GrantLocalLaunch | Microsoft.Win32.Security.AccessType.GrantRemoteExecute | Microsoft.Win32.Security.AccessType.GrantRemoteLaunch | Microsoft.Win32.Security.AccessType.GrantLocalActivate;

                // Resolves the account name to a SID. A name that cannot be resolved throws, and
                // the method returns false.
                adminSid = new Microsoft.Win32.Security.Sid(user);
                Logger.WriteLine("SetDCOMLaunch >> Found superuser: " + adminSid.AccountName);

                // Builds a SID from the NT authority with 0x14 as its only sub-authority; the log
                // below labels it NETWORK SERVICE.
                NETSid = Microsoft.Win32.Security.Sid.Create(Microsoft.Win32.Security.Win32Consts.SecurityNTAuthority, 0x14);
                Logger.WriteLine("SetDCOMLaunch >> Found 'NETWORK SERVICE': " + NETSid.AccountName);

                // With no stored value, a new descriptor owned by Administrators is built, and
                // SELF and SYSTEM get the rights before the two target SIDs are added.
                if (bytes == null)
                {
                    Microsoft.Win32.Security.Sid selfSid = Microsoft.Win32.Security.Sids.Self;
                    Microsoft.Win32.Security.Sid systemSid = Microsoft.Win32.Security.Sids.System;

                    securityDescriptor = new Microsoft.Win32.Security.SecurityDescriptor();
                    securityDescriptor.Owner = Microsoft.Win32.Security.Sids.Admins;
                    securityDescriptor.Group = Microsoft.Win32.Security.Sids.Admins;
                    dacl = new Microsoft.Win32.Security.Dacl();

                    dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(selfSid, accessType, 0));
                    dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(systemSid, accessType, 0));                                                
                    Logger.WriteLine("SetDCOMLaunch >> SELF and SYSTEM added to DACL");                                        
                }
                else
                {
                    // The stored bytes are copied into unmanaged memory because the
                    // SecurityDescriptor wrapper is constructed from a pointer.
                    IntPtr pbDefaultLaunchPermission = Marshal.AllocCoTaskMem(bytes.Length);
                    Marshal.Copy(bytes, 0, pbDefaultLaunchPermission, bytes.Length);

                    int daclDefaulted = 0;
                    IntPtr DACL = IntPtr.Zero;
                    int daclPresent = 0;

                    Microsoft.Win32.Security.Win32.GetSecurityDescriptorDacl(pbDefaultLaunchPermission, ref daclPresent, ref DACL, ref daclDefaulted);
                    securityDescriptor = new Microsoft.Win32.Security.SecurityDescriptor(pbDefaultLaunchPermission);
                    dacl = securityDescriptor.Dacl;

                    // If the existing DACL is judged old format, the new ACEs use plain Grant so
                    // they match the entries already there.
                    if (IsOldFormat(dacl))
                    {
                        accessType = Microsoft.Win32.Security.AccessType.Grant;
                        Logger.WriteLine("SetDCOMLaunch >> DACL is in old format.");                    
                    }
                }
                Logger.WriteLine("SetDCOMLaunch >> Removing users. {");
                // Removing any existing ACEs for both SIDs before adding them means repeated runs
                // leave one ACE per SID instead of piling up duplicates.
                dacl.RemoveAces(adminSid);
                dacl.RemoveAces(NETSid);                    
                Logger.WriteLine("SetDCOMLaunch >> }");

                Logger.WriteLine("SetDCOMLaunch >> Adding users. {");
                dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(adminSid, accessType, 0));
                dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(NETSid, accessType, 0));
                Logger.WriteLine("SetDCOMLaunch >> }");

                securityDescriptor.Dacl = dacl;

                IntPtr pb = IntPtr.Zero;
                // The self-relative form is one contiguous block, which is what a registry binary
                // value can hold. Size bytes of it are then copied out.
                securityDescriptor.MakeSeflRelative();
                Microsoft.Win32.Security.SecurityDescriptorMarshaler marshaler = new Microsoft.Win32.Security.SecurityDescriptorMarshaler();
                pb = marshaler.MarshalManagedToNative(securityDescriptor);
                byte[] securityDescriptorBytes = new byte[securityDescriptor.Size];
                Marshal.Copy(pb, securityDescriptorBytes, 0, securityDescriptor.Size);

                // Writing works because the key was opened with the writable flag set to true.
                key.SetValue("DefaultLaunchPermission", securityDescriptorBytes);                
            }
            catch(Exception ex)
            {
                Logger.WriteLine("SetDCOMLaunch >> " + ex.ToString());
                return false;
            }
            finally
            {
                if (key != null)
                    key.Close();
            }

            return true;
        }

        /// <summary>
        /// Follows the same flow as SetDCOMLaunch, but for DefaultAccessPermission. In a newly
        /// built descriptor, SYSTEM gets access rights here instead of the combined launch rights.
        /// </summary>
        public static bool SetDCOMAccess(string user)
        {
            Microsoft.Win32.RegistryKey key = null;
            byte[] bytes;
            Microsoft.Win32.Security.SecurityDescriptor securityDescriptor;
            Microsoft.Win32.Security.Dacl dacl;
            Microsoft.Win32.Security.AccessType accessType;
            Microsoft.Win32.Security.Sid adminSid;
            Microsoft.Win32.Security.Sid NETSid;

            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(OleRegistryBase, true);
                bytes = (byte[])key.GetValue("DefaultAccessPermission");
                
                accessType = Microsoft.Win32.Security.AccessType.GrantLocalExecute | Microsoft.Win32.Security.AccessType.GrantLocalLaunch | Microsoft.Win32.Security.AccessType.GrantRemoteExecute | Microsoft.Win32.Security.AccessType.GrantRemoteLaunch | Microsoft.Win32.Security.AccessType.GrantLocalActivate;

                adminSid = new Microsoft.Win32.Security.Sid(user);
                Logger.WriteLine("SetDCOMAccess >> Found superuser: " + adminSid.AccountName);

                NETSid = Microsoft.Win32.Security.Sid.Create(Microsoft.Win32.Security.Win32Consts.SecurityNTAuthority, 0x14);
                Logger.WriteLine("SetDCOMAccess >> Found 'NETWORK SERVICE': " + NETSid.AccountName);

                if (bytes == null)
                {
                    Microsoft.Win32.Security.Sid selfSid = Microsoft.Win32.Security.Sids.Self;
                    Microsoft.Win32.Security.Sid systemSid = Microsoft.Win32.Security.Sids.System;

                    securityDescriptor = new Microsoft.Win32.Security.SecurityDescriptor();
                    securityDescriptor.Owner = Microsoft.Win32.Security.Sids.Admins;
                    securityDescriptor.Group = Microsoft.Win32.Security.Sids.Admins;
                    dacl = new Microsoft.Win32.Security.Dacl();

                    dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(selfSid, accessType, 0));
                    // SYSTEM receives only local and remote access rights, not the accessType used
                    // for SELF and the target SIDs.
                    dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(systemSid, Microsoft.Win32.Security.AccessType.GrantLocalAccess | Microsoft.Win32.Security.AccessType.GrantRemoteAccess, 0));                    
                    Logger.WriteLine("SetDCOMAccess >> SELF and SYSTEM added to DACL");
                }
                else
                {
                    IntPtr pbDefaultAccessPermission = Marshal.AllocCoTaskMem(bytes.Length);
                    Marshal.Copy(bytes, 0, pbDefaultAccessPermission, bytes.Length);

                    int daclDefaulted = 0;
                    IntPtr DACL = IntPtr.Zero;
                    int daclPresent = 0;

                    Microsoft.Win32.Security.Win32.GetSecurityDescriptorDacl(pbDefaultAccessPermission, ref daclPresent, ref DACL, ref daclDefaulted);
                    securityDescriptor = new Microsoft.Win32.Security.SecurityDescriptor(pbDefaultAccessPermission);
                    dacl = securityDescriptor.Dacl;
                    // The same last-ACE rule applies here: if the existing DACL is judged old
                    // format, the added ACEs use plain Grant.
                    if (IsOldFormat(dacl))
                    {
                        accessType = Microsoft.Win32.Security.AccessType.Grant;
                        Logger.WriteLine("SetDCOMAccess >> DACL is in old format.");                        
                    }
                }
                Logger.WriteLine("SetDCOMAccess >> Removing users. {");
                // Clearing earlier ACEs for the two SIDs first keeps repeated runs from adding
                // duplicates.
                dacl.RemoveAces(adminSid);
                dacl.RemoveAces(NETSid);                    
                Logger.WriteLine("SetDCOMAccess >> }");

                Logger.WriteLine("SetDCOMAccess >> Adding users. {");
                dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(adminSid, accessType, 0));
                dacl.AddAce(new Microsoft.Win32.Security.AceAccessAllowed(NETSid, accessType, 0));
                Logger.WriteLine("SetDCOMAccess >> }");

                securityDescriptor.Dacl = dacl;

                IntPtr pb = IntPtr.Zero;
                // The descriptor is made self-relative and copied into a byte array of its Size,
                // then stored as the registry value.
                securityDescriptor.MakeSeflRelative();
                Microsoft.Win32.Security.SecurityDescriptorMarshaler marshaler = new Microsoft.Win32.Security.SecurityDescriptorMarshaler();
                pb = marshaler.MarshalManagedToNative(securityDescriptor);
                byte[] securityDescriptorBytes = new byte[securityDescriptor.Size];
                Marshal.Copy(pb, securityDescriptorBytes, 0, securityDescriptor.Size);

                key.SetValue("DefaultAccessPermission", securityDescriptorBytes);                
            }
            catch(Exception ex)
            {
                Logger.WriteLine("SetDCOMAccess >> " + ex.ToString());
                return false;
            }
            finally
            {
                if (key != null)
                    key.Close();
            }

            return true;
        }

        /// <summary>
        /// Sends one ICMP echo and returns true only for an echo reply. Timeouts and unreachable
        /// hosts return false, and exceptions, such as an unresolvable name, are caught and also
        /// return false.
        /// </summary>
        public static bool Ping(string nameOrIp)
        {
            try
            {
                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingOptions po = new System.Net.NetworkInformation.PingOptions();
                // The 32-byte payload is far below any normal MTU, so the DontFragment flag does
                // not affect delivery of this probe.
                po.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);

                // Wait 5 seconds for a reply.
                int timeout = 5000;

                // Blocks the caller for up to the 5000 ms timeout while waiting for the reply.
                System.Net.NetworkInformation.PingReply pr = ping.Send(nameOrIp, timeout, buffer, po);

                if (pr.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
