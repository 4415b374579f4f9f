/*
 * Plain holder classes for Exchange servers, mailbox stores and public folder stores as found in
 * Active Directory. Server runs a fresh LDAP search on each read of its publicFolder and
 * mailboxStores properties, matching stores whose legacyExchangeDN begins with the server's own DN
 * followed by a slash. Version turns the server's SerialNumber or VersionNumber text into an
 * eExchServerVersion code, which GetPublicFolder uses to choose the object class it searches for.
 * Servers is an untyped ArrayList collection.
 */
using System;
using System.Collections;
using System.DirectoryServices;

namespace InstallationPackage
{
    // Mailbox store is a Exchange server object
    public class MailboxStore
    {

        /// <summary>
        /// Filled by Server.GetMailboxStores from cn, legacyExchangeDN and distinguishedName.
        /// </summary>
        public string name = string.Empty;
        public string exchangeDN = string.Empty;
        public string DN = string.Empty;

        public MailboxStore()
        {
        }

        /// <summary>
        /// Binds to the store by its DN and scans the homeMDBBL values for an exact, case-sensitive
        /// match with userDN.
        /// </summary>
        public bool IsUser(string userDN)
        {
            bool retVal = false;

            // The using block disposes the entry even when the loop exits early.
            using (DirectoryEntry dsStore = new DirectoryEntry("LDAP://" + this.DN))
            {
                InstallationPackage.Logger.WriteLine("IsUser >> Store path: " + dsStore.Path);
                foreach (string userInStore in dsStore.Properties["homeMDBBL"])
                {
                    if (userInStore == userDN)
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }
    }


    // public folder store, a Exchange server object
    public class PublicFolderStore
    {
        public string name = string.Empty;
        public string exchangeDN = string.Empty;
        public string DN = string.Empty;

        public PublicFolderStore()
        {
        }

    }

    // Exchange server object
    public class Server
    {
        public string name = string.Empty;
        public string exchangeDN = string.Empty;
        public string DN = string.Empty;
        public string ADPath = string.Empty;
        /// <summary>
        /// SerialNumber and VersionNumber are the only inputs Version reads.
        /// </summary>
        public string SerialNumber = string.Empty;
        public string VersionNumber = string.Empty;

        public Server()
        {
        }
        // property of the Server object: public folder store
        private PublicFolderStore GetPublicFolder()
        {
            DirectorySearcher ds = new DirectorySearcher();
            // Searches from whatever LDAP path Tools.GetLdapConfiguration returns.
            ds.SearchRoot = new DirectoryEntry(Tools.GetLdapConfiguration());
            if (Version == (int)eExchServerVersion.exch2013)
                ds.Filter = String.Format("(&(objectClass=msExchPrivateMDB)(legacyExchangeDN={0}/*))", exchangeDN);
            else
                ds.Filter = String.Format("(&(objectClass=msExchPublicMDB)(legacyExchangeDN={0}/*))", exchangeDN);

            PublicFolderStore pfs = new PublicFolderStore();

            // Only the first match is used, and having none throws.
            SearchResult result = ds.FindOne();

            if (result == null)
                throw new Exception(string.Format("Could not locate public folder store on server '{0}'", name));

            // Value.ToString throws if the result lacks the property.
            pfs.name = result.GetDirectoryEntry().Properties["cn"].Value.ToString();
            pfs.exchangeDN = result.GetDirectoryEntry().Properties["legacyExchangeDN"].Value.ToString();
            pfs.DN = result.GetDirectoryEntry().Properties["distinguishedName"].Value.ToString();

            return pfs;
        }

        // property of the Server object: private mailbox store
        private ArrayList GetMailboxStores()
        {
            ArrayList mbss = new ArrayList();

            DirectorySearcher ds = new DirectorySearcher();
            ds.SearchRoot = new DirectoryEntry(Tools.GetLdapConfiguration());
            ds.Filter = String.Format("(&(objectClass=msExchPrivateMDB)(legacyExchangeDN={0}/*))", exchangeDN);

            using (SearchResultCollection resultCol = ds.FindAll())
            {
                // An empty search gives an empty list, which is logged with a count of 0.
                if (resultCol == null)
                {
                    InstallationPackage.Logger.WriteLine(String.Format("GetMailboxStores >> Could not locate mailbox store(s) on server '{0}'", name));
                    return null;
                }

                foreach (SearchResult result in resultCol)
                {
                    MailboxStore mbs = new MailboxStore();
                    mbs.name = result.GetDirectoryEntry().Properties["cn"].Value.ToString();
                    mbs.exchangeDN = result.GetDirectoryEntry().Properties["legacyExchangeDN"].Value.ToString();
                    mbs.DN = result.GetDirectoryEntry().Properties["distinguishedName"].Value.ToString();

                    mbss.Add(mbs);
                    InstallationPackage.Logger.WriteLine(String.Format("GetMailboxStores >> Mailbox store: {0}", mbs.name));
                }
            }

            InstallationPackage.Logger.WriteLine(String.Format("GetMailboxStores >> Mailbox stores count: " + mbss.Count));

            return mbss;

        }
        // property of the server object: version of Exchange server (5, 6 or 2k7)
        public int Version
        {
            get
            {
                try
                {
                    // "Version 14.2 (Build ...)" becomes "version 14.2 ...", the eight-character
                    // prefix is removed, "14." matches, and the result is exch2010.
                    string temp = this.SerialNumber.ToLower();

                    if (temp.StartsWith("version "))
                    {
                        temp = temp.Substring(8);
                        return (temp.StartsWith("5.5") ? (int)eExchServerVersion.exch55 :
                                temp.StartsWith("6.0") ? (int)eExchServerVersion.exch2000
                               : temp.StartsWith("6.5") ? (int)eExchServerVersion.exch2003
                               : temp.StartsWith("8.") ? (int)eExchServerVersion.exch2007
                               : temp.StartsWith("14.") ? (int)eExchServerVersion.exch2010
                               : temp.StartsWith("15.") ? (int)eExchServerVersion.exch2013
                               : (int)eExchServerVersion.exch55);
                    }
                    else if (!string.IsNullOrEmpty(this.VersionNumber))
                    {
                        int versionNo;
                        versionNo = System.Int32.Parse(this.VersionNumber);
                        // Integer division by 100: "6944" gives 69, which passes the first two
                        // tests and returns exch2003.
                        versionNo = versionNo / 100;
                        if (versionNo < 62) return (int)eExchServerVersion.exch55;
                        if (versionNo < 69) return (int)eExchServerVersion.exch2000;
                        if (versionNo < 80) return (int)eExchServerVersion.exch2003;
                        // The Version number gets too big for an integer so we need to do an integer division to make the next comparison.
                        versionNo = System.Int32.Parse(this.VersionNumber) / 10000000;
                        if (versionNo < 192) return (int)eExchServerVersion.exch2007;
                        return (int)eExchServerVersion.exch2010;
                    }

                    // A serial without the prefix and an empty VersionNumber also yield exch55.
                    return (int)eExchServerVersion.exch55;
                }
                catch (System.Exception)
                {
                    // Parse failures, overflow above Int32.MaxValue and a null SerialNumber all
                    // land here.
                    return (int)eExchServerVersion.exchUnsupported;
                }
            }
        }


        public PublicFolderStore publicFolder
        {
            // Each read runs a new LDAP query and can throw.
            get { return this.GetPublicFolder(); }
        }

        public ArrayList mailboxStores
        {
            // Each read runs a new query and returns a new list of MailboxStore objects.
            get { return this.GetMailboxStores(); }
        }
    }

    // collection of Exchange servers and domains
    public class Servers : System.Collections.ArrayList
    {

        public Servers()
        {
        }

    }
}
