namespace SYBEMEX.Installer
{
    /// <summary>
    /// products index list
    /// </summary>
    public enum wizardProducts
    {
        /// <summary>
        /// The numeric value of each product is its index in the products list, so inserting a
        /// member shifts every later index.
        /// </summary>
        HSM = 0,
        Search,
        FilesEdition,
        ExchangeEdition,
        ArchiveWeb,
        IMAP,
        Auditing,
        Users,
        ExchangeExtensionEdition,
        SMTP,
        DataBase,
        FullEdition

    }

    /// <summary>
    /// all wizard pages' index lists
    /// </summary>
    public enum wizardPages
    {
        /// <summary>
        /// Page indexes follow declaration order; new pages appended at the end keep existing
        /// indexes stable.
        /// </summary>
        Start = 0,
        Prerequisites,  // check the system configuration.
        Components,     // components to install.
        Superuser,      // details for the PAM super user.
        DB,             // database details.
        HSM,            // HSM component details.
        Fulltext,       // settings for the Full Text Search component.
        Exchange,       // exchange server connection details.
        Firewall,       // firewall ports 
        Summary,        // summary of installation...
        Installation,   // show installation progress...
        InstallationType,
        ArchiveWeb,
        IMAP,
        DatabaseEngine,
        DatabaseConnection,
        SMTP
    }

    public enum FullTextUsage
    {
        /// <summary>
        /// Values are powers of two so several usages can be combined into one number, e.g.
        /// FullText and Lucene give 9.
        /// </summary>
        FullText = 1,
        ExaleadProxy = 2,
        MSSearch = 4,
        Lucene = 8
    }

    public enum FullTextMSSearch
    {
        PAM4files = 1,
        PAM4Exchange = 2,
        /// <summary>
        /// All is 0xffff, so it includes both product bits above and any added later below that
        /// range.
        /// </summary>
        All = 0xffff
    }

    public enum SearchEngine
    {
        /// <summary>
        /// NOTSET is zero, so a search engine field that was never assigned reads as NOTSET.
        /// </summary>
        NOTSET = 0,
        PAMSEARCH,
        MOSS,
        EXALEAD,
        PAMFULLTEXT,
        OEM
    }
}
