/*
 * Defines language codes as numeric locale identifiers and a fixed numbering of parameter data
 * types.
 */
namespace InstallationPackage
{
    /// <summary>
    /// Values are Windows locale identifiers; EN_US is 1033.
    /// </summary>
    public enum LanguageCode : int
    {
        AR_SA = 1025,
        BG = 1026,
        CA = 1027,
        EN_US = 1033
    }

    public enum ParameterType : int
    {

        INTEGER = 0,
        LONGINT = 1,
        FLOAT = 2,
        BOOLEAN = 3,
        VARCHAR = 4,
        NVARCHAR = 5,
        CHAR = 6,
        NCHAR = 7,
        DATE = 8,
        SMALLDATE = 9,
        TEXT = 10,
        SMALLINT = 11,
        CURSOR = 12
    }
}
