using System;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Diagnostics;
using SYBEMEX.Installer;

namespace InstallationPackage.Common.Wizard
{
    public class SuperUserPage : WizardTabPageClass
    {
        #region Constructor
        public SuperUserPage(System.Windows.Forms.WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }
        #endregion

        #region Methods
        ///<summary>
        /// Initialize
        ///</summary>
        public override void Initialize()
        {
            // Values already held in InstallationInfo win, and the fallbacks below apply only
            // while the user name is empty.
            string UserFull = ParentControl.InstallationInfo.UserName;
            string Pass = ParentControl.InstallationInfo.GetPlainPassword();
            if (string.IsNullOrEmpty(UserFull))
            {
                // The fallbacks run in this order. First the stored ServiceUser setting, then the
                // account of an installed service, with ExchangeEdition checked before
                // FilesEdition. Last comes the current user's domain name, used only if that user
                // is a domain admin. If all of them fail, the box stays empty and Validate rejects
                // it.
                UserFull = ParentControl.InstallationInfo.GetProductSetting("ServiceUser");
                if (string.IsNullOrEmpty(UserFull))
                {
                    if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.ExchangeEdition))
                    {
                        UserFull = GetServiceUserFromInstalledComponents(@"SYSTEM\CurrentControlSet\Services\exchangePAMManagerSv");
                    }
                    else if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.FilesEdition))
                    {
                        UserFull = GetServiceUserFromInstalledComponents(@"SYSTEM\CurrentControlSet\Services\fsaPAMHandlerSv");
                    }
                }

                if (string.IsNullOrEmpty(UserFull))
                {
                    if (SpecialTools.IsCurrentUserDomainAdmin)
                    {
                        UserFull = SpecialTools.CurrentUserDomainName;
                    }
                }
            }
            // The password falls back to the stored ServicePass setting, the Base64 form of the
            // encrypted password bytes that Validate stores; both password boxes get the same
            // value so that the match check in Validate passes.
            if (string.IsNullOrEmpty(Pass))
            {
                Pass = InstallationInfo.DecryptString(Convert.FromBase64String(ParentControl.InstallationInfo.GetProductSetting("ServicePass")));
            }
            GetControlByName("textBoxUser").Text = UserFull;
            GetControlByName("textBoxPassword").Text = Pass;
            GetControlByName("textBoxPassword2").Text = Pass;
        }

        /// <summary>
        /// Reads the account of an installed service from its registry key
        /// </summary>
        private string GetServiceUserFromInstalledComponents(string ServiceHivePath)
        {
            try
            {
                // The key is opened read-only. A missing key gives null and falls through to the
                // empty result.
                using (Microsoft.Win32.RegistryKey serviceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ServiceHivePath, false))
                {
                    if (serviceKey != null)
                    {
                        // ObjectName holds the account the service runs as. If the value is
                        // absent, GetValue returns null and ToString throws; the catch traces the
                        // error and the method returns an empty string.
                        string sValue = serviceKey.GetValue("ObjectName").ToString();
                        if (!string.IsNullOrEmpty(sValue))
                        {
                            return sValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SetDefaultsAtUpdate error >> " + ex.ToString());
            }
            return string.Empty;
        }

        public override bool Validate(bool displayError)
        {
            string UserFull = GetControlByName("textBoxUser").Text;
            string Pass = GetControlByName("textBoxPassword").Text;
            string Pass1 = GetControlByName("textBoxPassword2").Text;

            if (string.IsNullOrEmpty(UserFull))
            {
                MessageBox.Show("Please enter the superuser name in correct format!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else if (UserFull.IndexOf(@"\") < 1)
            {
                MessageBox.Show("Invalid format of superuser name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The password must not be empty and both boxes must match under a case-sensitive
            // comparison.
            if (string.IsNullOrEmpty(Pass) || string.Compare(Pass, Pass1) != 0)
            {
                MessageBox.Show("Please check the superuser password!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            //Validation of data 
            string[] userParts = UserFull.Split('\\');
            // Exactly two parts are required, so "CORP\sub\bob" (three parts) is rejected here
            // even though it passed the backslash check. Each part is then checked against the
            // character rules.
            if (userParts.Length != 2)
            {
                MessageBox.Show("Invalid format of superuser name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else if (!SpecialTools.IsUsernameValid(userParts[1]) || !SpecialTools.IsUsernameValid(userParts[0]))
            {
                MessageBox.Show("Invalid format of superuser name. The superuser name cannot contain any of the following characters:\n.   '   `   !   @   %   ^   &   *   (   )   -   +   =   [   ]   {   }   |   ,   ;   :   \"   <   >   /   ?", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // SetPlainPassword must run first, because the stored Base64 string is built from
            // InstallationInfo.Password, which Initialize later turns back into plain text with
            // DecryptString.
            ParentControl.InstallationInfo.SetPlainPassword(Pass);
            string Password = Convert.ToBase64String(ParentControl.InstallationInfo.Password);

            // The same user and the same Base64 password are stored under both the service keys
            // and the superuser keys.
            ParentControl.InstallationInfo.ChangeProductSetting("ServiceUser", UserFull);
            ParentControl.InstallationInfo.ChangeProductSetting("ServicePass", Password);

            // superuser
            ParentControl.InstallationInfo.ChangeProductSetting("SuperUserFull", UserFull);
            ParentControl.InstallationInfo.ChangeProductSetting("SuperUserPass", Password);

            //HSM
            if (ParentControl.RequiredComponents.ContainsKey(wizardProducts.HSM))
            {
                // The HSM settings get the same four values, but only when HSM is among the
                // required components.
                ParentControl.InstallationInfo.ChangeHSMSetting("ServiceUser", UserFull);
                ParentControl.InstallationInfo.ChangeHSMSetting("ServicePass", Password);

                // superuser
                ParentControl.InstallationInfo.ChangeHSMSetting("SuperUserFull", UserFull);
                ParentControl.InstallationInfo.ChangeHSMSetting("SuperUserPass", Password);
            }

            ParentControl.InstallationInfo.UserName = UserFull;

            // The domain lookup runs only after all the settings are written, so a false result
            // here leaves them already changed.
            if (!IsSuperuserValid())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Binds to the domain with the given credentials and searches for a user object whose cn,
        /// sAMAccountName, userPrincipalName or displayName equals domainUserName. It copies the
        /// first match's path, its available attributes and its GUID into user. The method returns
        /// false when nothing matches and also when anything throws, such as a failed bind or an
        /// unreachable domain; in that case the error is traced.
        /// </summary>
        public bool FindUser(string domainName, string domainUserName, string domainPassword, User user)
        {
            try
            {
                System.DirectoryServices.ActiveDirectory.DirectoryContext dirContext = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domainName, domainName + "\\" + domainUserName, domainPassword);
                // The escaped name is used four times in the filter. Without escaping, a name
                // holding (, ), * or \ would change what the filter means.
                string filterName = EscapeLdapFilterValue(domainUserName);
                using (DirectoryEntry rootEntry = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(dirContext).GetDirectoryEntry())
                {
                    using (DirectorySearcher dirSearcher = new DirectorySearcher(rootEntry, "(&(objectCategory=user)(|(cn=" + filterName + ")(sAMAccountName=" + filterName + ")(userPrincipalName=" + filterName + ")(displayName=" + filterName + ")))"))
                    {
                        dirSearcher.FindAll().Dispose();
                        SearchResult result = dirSearcher.FindOne();
                        if (result != null)
                        {
                            using (DirectoryEntry objDE = result.GetDirectoryEntry())
                            {
                                user.Path = objDE.Path;

                                // Each attribute is copied only when present, so user keeps its
                                // earlier value for any attribute that is missing.
                                if (objDE.Properties.Contains("CN"))
                                {
                                    user.PropCN = (string)objDE.Properties["CN"].Value;
                                }
                                if (objDE.Properties.Contains("distinguishedName"))
                                {
                                    user.PropDN = (string)objDE.Properties["distinguishedName"].Value;
                                }
                                if (objDE.Properties.Contains("sAMAccountName"))
                                {
                                    user.SAMAccountName = (string)objDE.Properties["sAMAccountName"].Value;
                                }
                                if (objDE.Properties.Contains("objectSid"))
                                {
                                    user.PropSID = objDE.Properties["objectSid"].Value;
                                }
                                if (objDE.Properties.Contains("mail"))
                                {
                                    user.PropMail = (string)objDE.Properties["mail"].Value;
                                }

                                // The "N" format gives 32 hex digits with no hyphens or braces.
                                user.Guid = objDE.Guid.ToString("N");
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("FindUser", string.Format("domainName:{0} domainUserName:{1}", domainName, domainUserName), ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces each character that has meaning in an LDAP filter with a backslash and two hex
        /// digits, and copies all others unchanged. For example, "a*b(c)" becomes "a\2ab\28c\29".
        /// Null or empty input is returned as it is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        private bool IsSuperuserValid()
        {
            try
            {
                // A fresh User is assigned before the lookup, so fields from an earlier attempt do
                // not carry over.
                ParentControl.SuperUser = new User();
                // FindUser returns false both when no account matches and when the bind fails, so
                // either case leads to the prompt to create the account.
                if (!FindUser(ParentControl.InstallationInfo.UserDomain, ParentControl.InstallationInfo.UserNameWithoutDomain, ParentControl.InstallationInfo.GetPlainPassword(), ParentControl.SuperUser))
                {
                    if (MessageBox.Show(String.Format("The entered user account does not exist. Would you like to create it and continue?"), "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        Domain d = new Domain();
                        // When creation succeeds, the new account replaces SuperUser. A null
                        // result stops the validation.
                        ParentControl.SuperUser = d.CreateUser(ParentControl.InstallationInfo.UserNameWithoutDomain, ParentControl.InstallationInfo.GetPlainPassword());
                        if (ParentControl.SuperUser == null)
                        {
                            MessageBox.Show("Failed to create user account." + Environment.NewLine + "Maybe you don't have the required permissions to perform this task or the user password does not comply with password policy.");
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                //make user admin
                int error = ParentControl.SuperUser.MakeAdmin();
                // Any negative result fails except -2, which is let through the same way as
                // success.
                if ((error < 0) && (error != -2))
                {
                    MessageBox.Show("Unable to add user to the local Administrators group. Please add it manually. ", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Installation >> IsSuperuserValid error: " + ex.ToString());
            }

            return true;
        }
        #endregion
    }
}
