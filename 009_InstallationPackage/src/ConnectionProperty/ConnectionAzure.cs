namespace ConnectionProperty
{
    /// <summary>
    /// Azure SQL Database settings: SQL Server authentication through the SQL Server Native
    /// Client 11 provider, which identifies the Azure database type.
    /// </summary>
    public class ConnectionAzure : ConnectionBase, IValidateProperties
    {
        string tableOwner = "dbo";

        public ConnectionAzure() : base()
        {
        }

        [InstallationPackage.Wizard.BasicInstall]
        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("Database instance server name")]
        public string ServerName { get; set; }

        [System.ComponentModel.Category("Server instance")]
        [System.ComponentModel.Description("Database name")]
        public string DatabaseName { get; set; }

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

        public bool Validate()
        {
            return (!string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(TableOwner) && ValidateBase());
        }

        public override string ToConnectionString()
        {
            return string.Format("Provider={4};Data Source={0};Initial Catalog={1};User Id={2}; Password={3};", ServerName, DatabaseName, UserLogin, Password, GetProvider());
        }

        public override string GetProvider()
        {
            return "SQLNCLI11";
        }
    }
}
