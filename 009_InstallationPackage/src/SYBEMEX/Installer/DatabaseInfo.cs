/*
 * Serializable settings holder for a database server connection and for which named databases to
 * create, each with a default name. The password is kept only as bytes produced by
 * InstallationInfo.EncryptString and turned back into text by InstallationInfo.DecryptString.
 */
namespace SYBEMEX.Installer
{
    /// <summary>
    /// Summary description for DatabaseInfo.
    /// </summary>
    [System.Serializable]
    public class DatabaseInfo
    {
        /// <summary>
        /// Defaults to true, unlike the per-database create flags, which default to false.
        /// </summary>
        protected bool createServer = true;

        protected string serverName = string.Empty;
        protected string userName = string.Empty;
        /// <summary>
        /// Holds encrypted bytes, never plain text; it starts as an empty array rather than null.
        /// </summary>
        protected byte[] password = new byte[0];
        /// <summary>
        /// Defaults to true while the user name and password start empty.
        /// </summary>
        protected bool isIWA = true;

        /// <summary>
        /// Each database has a create flag and a name with a default.
        /// </summary>
        protected bool createHSM;
        protected string hsmDb = "MAMHSM";

        protected bool createPAM4files;
        protected string pam4filesDb = "MAMFILE";
        protected bool createPAM4Exchange;
        protected string pam4ExchangeDb = "MAMEXCH";

        protected bool createAudit;
        protected string auditDb = "MAMAUDIT";

        protected string imapDB = "MAMIMAP";
        protected bool createIMAP;

        protected bool createMtRoles;
        protected string mtRolesDB = "MAMUSER";

        public DatabaseInfo()
        {
        }

        public bool CreateServer
        {
            get { return this.createServer; }
            set { this.createServer = value; }
        }
        public string ServerName
        {
            get { return this.serverName; }
            set { this.serverName = value; }
        }
        public string UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }
        /// <summary>
        /// Decrypts on every call; nothing plain is cached.
        /// </summary>
        public string GetPlainPassword()
        {
            return InstallationInfo.DecryptString(this.password);
        }
        /// <summary>
        /// Replaces the stored bytes with a fresh encryption of the given text.
        /// </summary>
        public void SetPlainPassword(string password)
        {
            this.password = InstallationInfo.EncryptString(password);
        }
        /// <summary>
        /// Exposes the stored array itself, not a copy, and the setter skips encryption, so
        /// assigned bytes must already be in the form DecryptString expects.
        /// </summary>
        public byte[] Password
        {
            get { return password; }
            set { password = value; }
        }
        public bool IsIWA
        {
            get { return this.isIWA; }
            set { this.isIWA = value; }
        }

        public bool CreateHSM
        {
            get { return createHSM; }
            set { createHSM = value; }
        }
        public string HSMDb
        {
            get { return hsmDb; }
            set { hsmDb = value; }
        }

        public bool CreatePAM4files
        {
            get { return createPAM4files; }
            set { createPAM4files = value; }
        }
        public string PAM4filesDb
        {
            get { return pam4filesDb; }
            set { pam4filesDb = value; }
        }

        public bool CreatePAM4Exchange
        {
            get { return createPAM4Exchange; }
            set { createPAM4Exchange = value; }
        }

        public string PAM4ExchangeDb
        {
            get { return pam4ExchangeDb; }
            set { pam4ExchangeDb = value; }
        }

        public bool CreateAudit
        {
            get { return createAudit; }
            set { createAudit = value; }
        }

        public string AuditDb
        {
            get { return auditDb; }
            set { auditDb = value; }
        }

        public string ImapDB
        {
            get { return this.imapDB; }
            set { this.imapDB = value; }
        }

        public bool CreateIMAP
        {
            get { return this.createIMAP; }
            set { this.createIMAP = value; }
        }

        public bool CreateMtRoles
        {
            get { return this.createMtRoles; }
            set { this.createMtRoles = value; }
        }

        public string MtRolesDB
        {
            get { return this.mtRolesDB; }
            set { this.mtRolesDB = value; }
        }
    }
}
