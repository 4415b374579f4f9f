namespace Pam.Data
{
    /// <summary>
    /// Parameter types of PamDBCommand. The values match ParameterType, which is cast to this enum.
    /// </summary>
    public enum FieldType : int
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
