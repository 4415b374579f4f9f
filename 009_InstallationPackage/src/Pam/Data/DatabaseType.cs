namespace Pam.Data
{
    /// <summary>
    /// Database servers the data library connects to. MsSql and Oracle carry the values of
    /// DatabaseServerType, which is cast to this enum.
    /// </summary>
    public enum DatabaseType
    {
        MsSql = 1,
        Oracle = 2,
        OleDb = 3
    }
}
