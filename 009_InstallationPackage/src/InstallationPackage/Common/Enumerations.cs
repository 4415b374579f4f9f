using System.ComponentModel;

namespace InstallationPackage.Common
{
    /// <summary>
    /// Supported database server types.
    /// </summary>
    public enum DbServer
    {
        /// <summary>
        /// Starts at zero, unlike DatabaseServerType, so the same server has different numbers in
        /// the two enums.
        /// </summary>
        Mssql,
        Oracle
    }

    /// <summary>
    /// Various types of log fields
    /// </summary>
    public enum LogField : short
    {
        None = 0,
        Category,
        Level,
        Date,
        UserName,
        Computer,
        Method
    }

    /// <summary>
    /// Supported types of log levels
    /// </summary>
    public enum LogLevel : short
    {
        Debug = 0,
        Info,
        Warn,
        Error,
        Fatal
    }

    /// <summary>
    /// Provides the types of search engines that are available
    /// </summary>
    public enum SearchEngineType 
    {
        /// <summary>
        /// Explicit values keep stored numbers stable; SP2010 took 6, after the existing members.
        /// </summary>
        SP2010 = 6,
        PamSearchOem = 5,
        Exalead = 4,
        PamFullText = 3,
        OEM = 2,
        MOSS = 1,
        PamSearch = 0
    }

    /// <summary>
    /// Supported database server types.
    /// </summary>
    public enum DatabaseServerType
    {
        /// <summary>
        /// None is zero, so an unset DatabaseServerType reads as Unspecified.
        /// </summary>
        [Description("Unspecified")]
        None = 0,

        [Description("Microsoft SQL Server")]
        Mssql = 1,

        [Description("Oracle")]
        Oracle = 2
    }

    /// <summary>
    /// Various product types
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// None is zero, so a default ProductType selects no product.
        /// </summary>
        None = 0,
        Pam4Exchange,
        Pam4Files
    }

    public enum SortOrder : short
    {
        None,
        Ascending,
        Descending
    };
}
