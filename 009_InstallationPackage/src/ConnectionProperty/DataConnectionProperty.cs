/*
 * Holds database connection settings that are edited in a property grid and turns them into OLE DB
 * connection strings. ConnectionBase carries the shared login and password, the password
 * encryption helpers, and a reflection routine that changes a property's ReadOnly attribute at run
 * time. ConnectionMSSQL and ConnectionOracle add server, provider and authentication fields and
 * override the string builders. Assigning Authentication decides whether UserLogin and Password
 * are editable, and RefreshProperties.All makes the grid pick up that change. Each subclass's
 * Validate checks the fields its connection strings need before they are built.
 */
using System.ComponentModel;
using System.Reflection;

namespace ConnectionProperty
{
    /// <summary>
    /// Base for the connection types: its string builders return empty and its provider is
    /// sqloledb, so only the subclasses produce usable strings.
    /// </summary>
    [DefaultProperty("ServerName")]
    public class ConnectionBase
    {
        #region Properties

        /// <summary>
        /// Declared read-only; the subclasses' Authentication setters make it editable for any
        /// value other than the exact text "Integrated Windows Authentication".
        /// </summary>
        [InstallationPackage.Wizard.BasicInstall]
        [ReadOnly(true)]
        [CategoryAttribute("Authentication"),Description("Administrator login account allowed create/edit database and tables")]
        public string UserLogin { get; set; }

        /// <summary>
        /// Masked in the grid but held here in plain text; it is encrypted only when
        /// ToCryptedConnectionString or one of the Encrypt methods is called.
        /// </summary>
        [PasswordPropertyText(true)]
        [InstallationPackage.Wizard.BasicInstall]
        [ReadOnly(true)]
        [CategoryAttribute("Authentication"), Description("Password for the Administrator login account")]
        public string Password { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Precondition: the named property must exist and carry a ReadOnlyAttribute, and one of
        /// the two private fields must be found, otherwise a null dereference throws. The attribute
        /// instance comes from TypeDescriptor's per-type cache, so the change affects every
        /// instance of the type shown in a grid, not just this object.
        /// </summary>
        protected void SetReadOnlyAttribute(string AttributeName, bool ReadOnly)
        {
            // GetType() is the runtime type, so properties inherited from ConnectionBase, such as
            // UserLogin, are found as well as subclass ones.
            PropertyDescriptor DescriptorInfo = TypeDescriptor.GetProperties(this.GetType())[AttributeName];

            ReadOnlyAttribute RO = (ReadOnlyAttribute)DescriptorInfo.Attributes[typeof(ReadOnlyAttribute)];

            // Mono keeps the value in the auto-property's backing field.
            FieldInfo FieldToChange = RO.GetType().GetField("isReadOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic )
                ?? RO.GetType().GetField("<IsReadOnly>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            FieldToChange.SetValue(RO, ReadOnly);

        }

        /// <summary>
        /// Null or empty Password yields an empty result, so crypted strings end up with an empty
        /// Password= value instead of failing. ComponentInformation.GetPassword later passes stored
        /// values to Crypter.decrypt.
        /// </summary>
        public string EncryptPassword()
        {
            if (string.IsNullOrEmpty(Password))
            {
                return string.Empty;
            }

            return Cryptography.Crypter.encrypt(Password);
        }

        /// <summary>
        /// Delegates to ComponentInformation.SetPasswordByServerUtil, which returns the native
        /// ciphertext bytes packed into a string; any exception is traced and rethrown with its
        /// stack intact by the bare throw.
        /// </summary>
        private string EncryptPasswordByPamUtil()
        {
            try
            {
                return InstallationPackage.Common.Wizard.ComponentInformation.SetPasswordByServerUtil(Password);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("GetPasswordByServerUtil - {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// The empty check comes first, so the native library is only called with a non-empty
        /// password.
        /// </summary>
        public string EncryptPasswordByServerUtil()
        {
            if (string.IsNullOrEmpty(Password))
            {
                return string.Empty;
            }

            return EncryptPasswordByPamUtil();
        }

        /// <summary>
        /// True only when both login and password are non-empty; subclasses add it for logins that
        /// are not integrated.
        /// </summary>
        public bool ValidateBase()
        {
            return (!string.IsNullOrEmpty(UserLogin) && !string.IsNullOrEmpty(Password));
        }

        /// <summary>
        /// ConnectionMSSQL and ConnectionOracle override this and the two other string builders, as
        /// well as GetProvider.
        /// </summary>
        public virtual string ToCryptedConnectionString()
        {
            return string.Empty;
        }

        public virtual string ToConnectionString()
        {
            return string.Empty;
        }

        public virtual string ToConnectionStringWithoutProvider()
        {
            return string.Empty;
        }

        public virtual string GetProvider()
        {
            return "sqloledb";
        }
        #endregion

        #region Constructors

        public ConnectionBase()
        {
            
        }
        #endregion

    }

    /// <summary>
    /// The exact, case-sensitive text "Integrated Windows Authentication" in Authentication selects
    /// SSPI strings; any other value selects User Id and Password strings.
    /// </summary>
    public class ConnectionMSSQL: ConnectionBase,IValidateProperties,System.ICloneable
    {

        #region Fields

        string authType = "Integrated Windows Authentication";
        string providerType = "sqloledb";
        string tableOwner = "dbo";
        System.Collections.ArrayList providersList = new System.Collections.ArrayList() {   "sqloledb", 
                                                                                             "SQLNCLI",
                                                                                             "SQLNCLI10",
                                                                                             "SQLNCLI11"
                                                                                         };
        #endregion

        #region Constructors

        public ConnectionMSSQL() : base()
        {
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies fields shallowly: strings are immutable, so changing a copy's
        /// properties leaves the original alone, but the providersList instance is shared by both.
        /// </summary>
        protected virtual ConnectionMSSQL CloneClass()
        {
            // Use MemberwiseClone to create the new object
            ConnectionMSSQL MyClone = (ConnectionMSSQL)this.MemberwiseClone();
            
            return MyClone;
        }

        object System.ICloneable.Clone()
        {
            return this.CloneClass();
        }

        /// <summary>
        /// Typed counterpart of ICloneable.Clone; both go through the virtual CloneClass, so an
        /// override there covers both.
        /// </summary>
        public ConnectionMSSQL Clone()
        {
            return this.CloneClass();
        }



        #endregion


        #region Properties

        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("Table owner")]
        [System.ComponentModel.DefaultValue("dbo")]
        public string TableOwner
        {
            get
            {
                return tableOwner;
            }
            set
            {
                tableOwner = value;
            }
        }

        [InstallationPackage.Wizard.BasicInstall]
        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("Database instance server name")]
        public string ServerName { get; set; }

        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("Database name")]
        public string DatabaseName { get; set; }

        /// <summary>
        /// RefreshProperties.All makes the grid re-read every property after a change, so the
        /// ReadOnly flags switched in the setter show at once.
        /// </summary>
        [InstallationPackage.Wizard.BasicInstall]
        [System.ComponentModel.RefreshProperties(RefreshProperties.All)]
        [System.ComponentModel.Category("Authentication")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.TypeConverter(typeof(AuthenticationType))]
        [System.ComponentModel.DefaultValue("Integrated Windows Authentication")]
        [System.ComponentModel.Description("Authentication type")]
        public string Authentication
        {
            get
            {
                return this.authType;
            }
            // Re-evaluated on every assignment: the integrated text locks login and password, any
            // other value unlocks them.
            set
            {
                this.authType = value;
                SetReadOnlyAttribute("UserLogin", value == "Integrated Windows Authentication");
                SetReadOnlyAttribute("Password", value == "Integrated Windows Authentication");
            }
        }

        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("SQL provider")]
        [System.ComponentModel.DefaultValue("sqloledb")]
        [System.ComponentModel.TypeConverter(typeof(SQLProviders))]
        public string Provider
        {
            get
            {
                return this.providerType;
            }
            // Any string is stored as given and goes straight into the Provider= part of
            // ToConnectionString and ToCryptedConnectionString.
            set
            {
                    this.providerType = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Integrated login needs only ServerName and TableOwner; any other Authentication also
        /// needs ValidateBase. DatabaseName is not checked, so it may still be empty in the built
        /// string.
        /// </summary>
        public virtual bool Validate()
        {
            if (Authentication == "Integrated Windows Authentication")
            {
                return (!string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(TableOwner));
            }
            return (!string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(TableOwner) && ValidateBase());
        }

        /// <summary>
        /// With ServerName "srv", DatabaseName "db" and integrated login this yields "Data
        /// Source=srv;Initial Catalog=db;Integrated Security=SSPI;".
        /// </summary>
        public override string ToConnectionStringWithoutProvider()
        {
            if (Authentication == "Integrated Windows Authentication")
            {
                return string.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI;", ServerName, DatabaseName);
            }
            return string.Format("Data Source={0};Initial Catalog={1};User Id={2}; Password={3};", ServerName, DatabaseName, UserLogin, Password);
        }


        /// <summary>
        /// Same shape as ToConnectionString, but the password slot holds EncryptPassword();
        /// integrated strings carry no password, so both methods give identical text then.
        /// </summary>
        public override string ToCryptedConnectionString()
        {
            if (Authentication == "Integrated Windows Authentication")
            {
                return string.Format("Provider={2};Data Source={0};Initial Catalog={1};Integrated Security=SSPI;", ServerName, DatabaseName, Provider);
            }
            // Format slot {4} is Provider, placed first in the output, e.g.
            // "Provider=SQLNCLI11;Data Source=srv;Initial Catalog=db;User Id=u; Password="
            // followed by the encrypted text.
            return string.Format("Provider={4};Data Source={0};Initial Catalog={1};User Id={2}; Password={3};", ServerName, DatabaseName, UserLogin, this.EncryptPassword(),Provider);
        }

        public override string ToConnectionString()
        {
            if (Authentication == "Integrated Windows Authentication")
            {
                return string.Format("Provider={2};Data Source={0};Initial Catalog={1};Integrated Security=SSPI;", ServerName, DatabaseName, Provider);
            }
            return string.Format("Provider={4};Data Source={0};Initial Catalog={1};User Id={2}; Password={3};", ServerName, DatabaseName, UserLogin, Password, Provider);
        }

        public override string GetProvider()
        {
            return providerType;
        }

        #endregion







    }

    /// <summary>
    /// Addressed by OracleNetName instead of server and database; every string built here includes
    /// User Id and Password, and integrated authentication only appends Integrated Security=yes.
    /// </summary>
    public class ConnectionOracle : ConnectionBase, IValidateProperties
    {
        #region Fields

        /// <summary>
        /// Starts empty, so Validate fails until TableOwner is assigned.
        /// </summary>
        string tableOwner = "";
        /// <summary>
        /// Upper-case names checked by the Provider setter; the default "OraOLEDB.Oracle" passes
        /// because the setter upper-cases the value before the lookup.
        /// </summary>
        System.Collections.ArrayList providersList = new System.Collections.ArrayList() { "ORAOLEDB.ORACLE", "MSDAORA" };
        string providerType = "OraOLEDB.Oracle";
        string authType = "Oracle client";

        #endregion

        #region Constructors

        public ConnectionOracle() : base()
        {
        }

        #endregion

        #region Properties

        [InstallationPackage.Wizard.BasicInstall]
        [System.ComponentModel.DefaultValue("dbo")]
        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("Table owner")]
        public string TableOwner
        {
            get
            {
                return tableOwner;
            }
            set
            {
                tableOwner = value;
            }
        }

        [System.ComponentModel.Description("Authentication type")]
        [System.ComponentModel.RefreshProperties(RefreshProperties.All)]
        [InstallationPackage.Wizard.BasicInstall]
        [System.ComponentModel.Category("Authentication")]
        [System.ComponentModel.DefaultValue("Oracle client")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.TypeConverter(typeof(OracleAuthenticationType))]
        public string Authentication
        {
            get
            {
                return this.authType;
            }
            // The field initializer does not run this setter, so UserLogin and Password keep their
            // declared ReadOnly(true) until Authentication is first assigned.
            set
            {
                this.authType = value;
                SetReadOnlyAttribute("UserLogin", value == "Integrated Windows Authentication");
                SetReadOnlyAttribute("Password", value == "Integrated Windows Authentication");
            }
        }

        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("Oracle provider")]
        [System.ComponentModel.DefaultValue("OraOLEDB.Oracle")]
        [System.ComponentModel.TypeConverter(typeof(OracleProviders))]
        public string Provider
        {
            get
            {
                return this.providerType;
            }
            // A value outside providersList after ToUpper is ignored and the previous provider
            // stays; an accepted value keeps its own casing, e.g. "msdaora" is stored as
            // "msdaora". A null value throws on ToUpper.
            set
            {
                    if (providersList.Contains(value.ToUpper()))
                    {
                        this.providerType = value;
                    }
            }
        }

        [InstallationPackage.Wizard.BasicInstall]
        [System.ComponentModel.Description("Database instance name")]
        [System.ComponentModel.Category("OracleNetName")]
        public string OracleNetName { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Needs OracleNetName, TableOwner and both credentials whatever Authentication says, since
        /// every string includes User Id and Password.
        /// </summary>
        public bool Validate()
        {
            return (!string.IsNullOrEmpty(OracleNetName) && !string.IsNullOrEmpty(TableOwner) && ValidateBase());
        }

        /// <summary>
        /// E.g. "Provider=OraOLEDB.Oracle;Data Source=net;User Id=u; Password=p;", with "Integrated
        /// Security=yes;" appended for the integrated text.
        /// </summary>
        public override string ToConnectionString()
        {
            if (Authentication == "Integrated Windows Authentication")
            {
                return string.Format("Provider={0};Data Source={1};User Id={2}; Password={3};Integrated Security=yes;", Provider, OracleNetName,  UserLogin, Password, TableOwner);
            }
            return string.Format("Provider={0};Data Source={1};User Id={2}; Password={3};", Provider, OracleNetName, UserLogin, Password, TableOwner);
        }

        /// <summary>
        /// Same as ToConnectionString with EncryptPassword() in the password slot.
        /// </summary>
        public override string ToCryptedConnectionString()
        {
            if (Authentication == "Integrated Windows Authentication")
            {
                return string.Format("Provider={0};Data Source={1};User Id={2}; Password={3};Integrated Security=yes;", Provider, OracleNetName, UserLogin, EncryptPassword(), TableOwner);
            }
            return string.Format("Provider={0};Data Source={1};User Id={2}; Password={3};", Provider, OracleNetName, UserLogin, EncryptPassword(), TableOwner);
        }

        public override string ToConnectionStringWithoutProvider()
        {
            if (Authentication == "Integrated Windows Authentication")
            {
                return string.Format("Data Source={0};User Id={1}; Password={2};Integrated Security=yes;", OracleNetName, UserLogin, Password, TableOwner);
            }
            return string.Format("Data Source={0};User Id={1}; Password={2};", OracleNetName, UserLogin, Password, TableOwner);
        }

        public override string GetProvider()
        {
            return providerType;
        }

        #endregion


    }

    
}
