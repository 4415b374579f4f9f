using System;

namespace InstallationPackage.Common
{
    /// <summary>
    /// Supported types of optional fields in the connection string.
    /// </summary>
    [Flags]
    public enum OptionalConnectionStringFields
    {
        None = 0x00,
        Provider = 0x01,
        UserId = 0x02,
        Password = 0x4,
        Catalog = 0x8,
        Database = 0x10, 
        /// <summary>
        /// All combines the five flags, giving 0x1F.
        /// </summary>
        All = Provider | UserId | Password | Catalog | Database
    }
}
