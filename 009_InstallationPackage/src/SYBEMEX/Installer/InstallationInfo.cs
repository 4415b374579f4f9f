/*
 * Holds the installer's choices and settings and writes them to and reads them from an XML file
 * with XmlSerializer. The public properties and three key/value lists make up the serialized
 * content. Defaults come from the field initializers, and a missing file yields a fresh instance
 * flagged NewCreated. The password is kept only as encrypted bytes, which DecryptString and
 * EncryptString convert with a fixed static key and IV, so the XML carries the ciphertext rather
 * than the text. The constructors only fill in the current Windows user name.
 */
namespace SYBEMEX.Installer
{
    using InstallationPackage;
    using InstallationPackage.Common;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;

    public class InstallationInfo
    {
        /// <summary>
        /// Excluded from XML, so deserialized instances keep the false left by the parameterless
        /// constructor. Only the missing-file path sets it to true.
        /// </summary>
        [XmlIgnore]
        public bool NewCreated;
        protected string userName;
        protected bool installPAM4files;
        protected bool installPAM4exchange;
        protected bool basicInstallation = true;
        /// <summary>
        /// The default install root sits under the 32-bit program files folder chosen by
        /// ProgramFilesx86.
        /// </summary>
        protected string basePath = Path.Combine(ProgramFilesx86(), "Brabefen");
        protected string hsmStorePath = @"C:\HSM";
        protected string hsmStoreName = "StoreName";
        private string hsmSchemaName = "SchemaName";
        protected bool firewallExceptionsEnabled = true;
        /// <summary>
        /// Holds the encrypted password bytes. An empty array means no password, and DecryptString
        /// maps it to an empty string.
        /// </summary>
        protected byte[] password = new byte[0];
        protected int state = 0xffff;
        protected bool installArchiveWeb = true;
        protected bool install64BitExtention = true;
        protected bool installHSM = true;
        protected bool installIMAP = true;
        protected bool installSMTP = true;
        protected bool installFulltext = true;
        protected FullTextUsage useFullTextAs = FullTextUsage.Lucene;
        protected FullTextMSSearch fullTextMSSupport = FullTextMSSearch.All;
        protected string fullTextIndexPath = "default";
        protected string fullTextSearchCache = "default";
        protected DatabaseInfo database = new DatabaseInfo();
        protected string databaseType = "UNKNOWN";
        /// <summary>
        /// Three ordered key/value lists, each serialized under its own element. Lookups in them
        /// are linear scans.
        /// </summary>
        protected System.Collections.Generic.List<SetupInfo> setupSettings = new System.Collections.Generic.List<SetupInfo>();
        protected System.Collections.Generic.List<SetupInfo> fullTextSettings = new System.Collections.Generic.List<SetupInfo>();
        private System.Collections.Generic.List<SetupInfo> hsmSettings = new System.Collections.Generic.List<SetupInfo>();
        /// <summary>
        /// Static key and IV shared by EncryptString and DecryptString. Changing either makes
        /// previously stored Password bytes impossible to decode.
        /// </summary>
        private static byte[] secretKey = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        private static byte[] initVector = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        public InstallationInfo(bool newCreated)
        {
            this.NewCreated = newCreated;
            this.Initialize();
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to deserialize. It leaves NewCreated
        /// false.
        /// </summary>
        public InstallationInfo()
        {
            this.Initialize();
        }

        /// <summary>
        /// Records the current Windows account name, which UserDomain and UserNameWithoutDomain
        /// split at the first backslash. A SecurityException leaves the name empty instead of
        /// failing construction. During deserialization, a UserName present in the XML replaces
        /// this value, because the setter runs after construction.
        /// </summary>
        private void Initialize()
        {
            try
            {
                this.userName = WindowsIdentity.GetCurrent().Name;
            }
            catch (System.Security.SecurityException)
            {
                this.userName = string.Empty;
            }
        }

        public bool BasicInstallation
        {
            get
            {
                return this.basicInstallation;
            }
            set
            {
                this.basicInstallation = value;
            }
        }

        /// <summary>
        /// Returns the 32-bit program files folder. A 64-bit process (8-byte IntPtr), or a 32-bit
        /// process under WOW64 where PROCESSOR_ARCHITEW6432 is set, reads ProgramFiles(x86). A
        /// 32-bit process on 32-bit Windows reads ProgramFiles.
        /// </summary>
        public static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public string BasePath
        {
            get
            {
                return this.basePath;
            }
            set
            {
                this.basePath = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        public string HsmStorePath
        {
            get
            {
                return this.hsmStorePath;
            }
            set
            {
                this.hsmStorePath = value;
            }
        }

        public string HsmStoreName
        {
            get
            {
                return this.hsmStoreName;
            }
            set
            {
                this.hsmStoreName = value;
            }
        }

        public string HsmSchemaName
        {
            get
            {
                return this.hsmSchemaName;
            }
            set
            {
                this.hsmSchemaName = value;
            }
        }

        public bool FirewallExceptionsEnabled
        {
            get
            {
                return this.firewallExceptionsEnabled;
            }
            set
            {
                this.firewallExceptionsEnabled = value;
            }
        }

        public string UserNameWithoutDomain
        {
            get
            {
                int index = this.userName.IndexOf('\\');
                if ((index >= 0) && (userName.Length > (index + 1)))
                {
                    return userName.Substring(userName.IndexOf('\\') + 1);
                }
                return userName.Trim(new char[] { '\\' });
            }
        }

        public string UserDomain
        {
            get
            {
                int index = this.userName.IndexOf('\\');
                if ((index >= 0) && (userName.Length > index + 1))
                {
                    return userName.Substring(0, userName.IndexOf('\\'));
                }
                return "";
            }
        }

        public byte[] Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// Decrypts the stored bytes; a decryption failure comes back as an empty string.
        /// </summary>
        public string GetPlainPassword()
        {
            return DecryptString(this.password);
        }

        /// <summary>
        /// Stores the encrypted form; if encryption fails, the field becomes null.
        /// </summary>
        public void SetPlainPassword(string password)
        {
            this.password = EncryptString(password);
        }

        public int State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.state = value;
            }
        }

        public bool InstallArchiveWeb
        {
            get
            {
                return this.installArchiveWeb;
            }
            set
            {
                this.installArchiveWeb = value;
            }
        }

        public bool Install64BitExtention
        {
            get
            {
                return this.install64BitExtention;
            }
            set
            {
                this.install64BitExtention = value;
            }
        }

        public bool InstallHSM
        {
            get
            {
                return this.installHSM;
            }
            set
            {
                this.installHSM = value;
            }
        }

        public bool InstallIMAP
        {
            get
            {
                return this.installIMAP;
            }
            set
            {
                this.installIMAP = value;
            }
        }

        public bool InstallSMTP
        {
            get
            {
                return this.installSMTP;
            }
            set
            {
                this.installSMTP = value;
            }
        }

        public bool InstallFulltext
        {
            get
            {
                return this.installFulltext;
            }
            set
            {
                this.installFulltext = value;
            }
        }

        public FullTextUsage UseFullTextAs
        {
            get
            {
                return this.useFullTextAs;
            }
            set
            {
                this.useFullTextAs = value;
            }
        }

        public FullTextMSSearch FullTextMSSupport
        {
            get
            {
                return this.fullTextMSSupport;
            }
            set
            {
                this.fullTextMSSupport = value;
            }
        }

        public string FullTextIndexPath
        {
            get
            {
                return this.fullTextIndexPath;
            }
            set
            {
                this.fullTextIndexPath = value;
            }
        }

        public string FullTextSearchCache
        {
            get
            {
                return this.fullTextSearchCache;
            }
            set
            {
                this.fullTextSearchCache = value;
            }
        }

        public bool InstallPAM4files
        {
            get
            {
                return this.installPAM4files;
            }
            set
            {
                this.installPAM4files = value;
            }
        }

        public bool InstallPAM4exchange
        {
            get
            {
                return this.installPAM4exchange;
            }
            set
            {
                this.installPAM4exchange = value;
            }
        }

        public DatabaseInfo Database
        {
            get
            {
                return this.database;
            }
            set
            {
                this.database = value;
            }
        }

        public string DatabaseType
        {
            get
            {
                return this.databaseType;
            }
            set
            {
                this.databaseType = value;
            }
        }

        /// <summary>
        /// Serialized as a SetupSettings element with one add child per entry; the FullText and HSM
        /// lists below use the same shape.
        /// </summary>
        [XmlArrayItem("add"), XmlArray("SetupSettings")]
        public System.Collections.Generic.List<SetupInfo> SetupSettings
        {
            get
            {
                return this.setupSettings;
            }
            set
            {
                this.setupSettings = value;
            }
        }

        /// <summary>
        /// Updates or inserts in the product list. The first entry whose key matches exactly,
        /// case-sensitively, gets the new value; otherwise a new entry is appended. Keys stay
        /// unique as long as entries are added only through this method.
        /// </summary>
        public void ChangeProductSetting(string key, string value)
        {
            for (int i = 0; i < this.setupSettings.Count; i++)
            {
                if (string.Compare(this.setupSettings[i].Key, key) == 0)
                {
                    this.setupSettings[i].Value = value;
                    return;
                }
            }
            this.setupSettings.Add(new SetupInfo(key, value));
        }

        /// <summary>
        /// Returns the value of the first exact key match. A missing key and an empty stored value
        /// both give an empty string.
        /// </summary>
        public string GetProductSetting(string key)
        {
            for (int i = 0; i < this.setupSettings.Count; i++)
            {
                if (string.Compare(this.setupSettings[i].Key, key) == 0)
                {
                    return this.setupSettings[i].Value;
                }
            }
            return string.Empty;
        }

        [XmlArray("FullText"), XmlArrayItem("add")]
        public System.Collections.Generic.List<SetupInfo> FullTextSettings
        {
            get
            {
                return this.fullTextSettings;
            }
            set
            {
                this.fullTextSettings = value;
            }
        }

        /// <summary>
        /// Applies the same update-or-append rule as ChangeProductSetting to the full-text list.
        /// </summary>
        public void ChangeFulltextSetting(string key, string value)
        {
            for (int i = 0; i < this.fullTextSettings.Count; i++)
            {
                if (string.Compare(this.fullTextSettings[i].Key, key) == 0)
                {
                    this.fullTextSettings[i].Value = value;
                    return;
                }
            }
            this.fullTextSettings.Add(new SetupInfo(key, value));
        }

        /// <summary>
        /// Applies the same case-sensitive first-match lookup to the full-text list, returning an
        /// empty string when the key is missing.
        /// </summary>
        public string GetFulltextSetting(string key)
        {
            for (int i = 0; i < this.fullTextSettings.Count; i++)
            {
                if (string.Compare(this.fullTextSettings[i].Key, key) == 0)
                {
                    return this.fullTextSettings[i].Value;
                }
            }
            return string.Empty;
        }

        [XmlArray("HSM"), XmlArrayItem("add")]
        public System.Collections.Generic.List<SetupInfo> HSMSettings
        {
            get
            {
                return this.hsmSettings;
            }
            set
            {
                this.hsmSettings = value;
            }
        }

        /// <summary>
        /// Applies the same update-or-append rule to the HSM list.
        /// </summary>
        public void ChangeHSMSetting(string key, string value)
        {
            for (int i = 0; i < this.hsmSettings.Count; i++)
            {
                if (string.Compare(this.hsmSettings[i].Key, key) == 0)
                {
                    this.hsmSettings[i].Value = value;
                    return;
                }
            }
            this.hsmSettings.Add(new SetupInfo(key, value));
        }

        /// <summary>
        /// Applies the same case-sensitive first-match lookup to the HSM list, returning an empty
        /// string when the key is missing.
        /// </summary>
        public string GetHSMSetting(string key)
        {
            for (int i = 0; i < this.hsmSettings.Count; i++)
            {
                if (string.Compare(this.hsmSettings[i].Key, key) == 0)
                {
                    return this.hsmSettings[i].Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the instance as UTF-8 XML, creating the folder first and overwriting any existing
        /// file. Errors are only traced, including the ArgumentException from a file name with no
        /// directory part, so callers cannot tell whether the file was written.
        /// </summary>
        public static void SerializeClass(string xmlFile, InstallationInfo taskInfo)
        {
            try
            {
                string path = Path.GetDirectoryName(xmlFile);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                using (StreamWriter writer = new StreamWriter(xmlFile, false, Encoding.UTF8))
                {
                    XmlSerializer xSer = new XmlSerializer(typeof(InstallationInfo));
                    xSer.Serialize(writer, taskInfo);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Failed to serialize installation information. - {0}", e));
            }
        }

        /// <summary>
        /// Reads the default settings file from the Resources folder next to the application
        /// executable.
        /// </summary>
        public static InstallationInfo DeserializeClass()
        {
            string xmlFile = Application.StartupPath + "\\Resources\\installinfo.xml";
            return DeserializeClass(xmlFile);
        }

        /// <summary>
        /// A missing file gives a new default instance with NewCreated set to true. Otherwise the
        /// file is read as UTF-8, with a byte order mark taking precedence, and deserialized. Parse
        /// errors are not caught here and reach the caller.
        /// </summary>
        public static InstallationInfo DeserializeClass(string xmlFile)
        {
            if (!File.Exists(xmlFile))
                return new InstallationInfo(true);

            XmlSerializer xSer = new XmlSerializer(typeof(InstallationInfo));
            using (TextReader reader = new StreamReader(xmlFile, System.Text.Encoding.UTF8, true))
            {
                XmlTextReader xmlReader = new XmlTextReader(reader);
                // With a null resolver, the reader does not fetch external entities or DTDs that
                // the file references.
                xmlReader.XmlResolver = null;

                return (InstallationInfo)xSer.Deserialize(xmlReader);
            }
        }

        /// <summary>
        /// Decrypts with DES under the static key and IV and decodes the result as UTF-16. Empty
        /// input gives an empty string. Any exception is handed to Tools.TraceOutput and also gives
        /// an empty string.
        /// </summary>
        internal static string DecryptString(byte[] encryptedText)
        {
            try
            {
                if (encryptedText.Length == 0)
                    return string.Empty;

                SymmetricAlgorithm provider = DES.Create();
                MemoryStream stream = new MemoryStream(encryptedText);
                CryptoStream cryptoStream = new CryptoStream(stream, provider.CreateDecryptor(secretKey, initVector), CryptoStreamMode.Read);
                // The buffer is as long as the ciphertext, which is never shorter than the plain
                // bytes, so its tail stays zero. Example: "ab" is 4 UTF-16 bytes, padded and
                // encrypted to one 8-byte block. Decrypting fills 4 bytes, decoding gives "ab"
                // followed by two NUL characters, and the trim removes them.
                byte[] buffer = new byte[encryptedText.Length];
                cryptoStream.Read(buffer, 0, encryptedText.Length);
                cryptoStream.Close();
                stream.Close();
                // new char[1] holds a single NUL character, so only trailing NULs are trimmed; a
                // password that itself ends in NUL loses it.
                return new UnicodeEncoding().GetString(buffer).TrimEnd(new char[1]);
            }
            catch (Exception exc)
            {
                Tools.TraceOutput("DecryptString", encryptedText, exc.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Encodes the text as UTF-16 and encrypts it with DES under the static key and IV. Returns
        /// null if anything throws, including when the argument is null.
        /// </summary>
        internal static byte[] EncryptString(string decryptedText)
        {
            try
            {
                byte[] bytes = new UnicodeEncoding().GetBytes(decryptedText);
                SymmetricAlgorithm provider = DES.Create();
                byte[] buffer = null;
                using (MemoryStream stream = new MemoryStream())
                {
                    CryptoStream cryptoStream = new CryptoStream(stream, provider.CreateEncryptor(secretKey, initVector), CryptoStreamMode.Write);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                    // Closing the CryptoStream flushes the final padded block into the memory
                    // stream. ToArray must therefore come after Close, or the last block would be
                    // missing.
                    cryptoStream.Close();
                    buffer = stream.ToArray();
                    stream.Close();
                }
                return buffer;
            }
            catch (Exception exc)
            {
                Tools.TraceOutput("EncryptString", "-s", exc.Message);
            }
            return null;
        }
    }
}
