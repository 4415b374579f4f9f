namespace InstallationPackage
{
    /// <summary>
    /// Exchange server versions, oldest first: callers compare them (e.g. 2007 and later).
    /// </summary>
    public enum eExchServerVersion
    {
        exch55 = 0,
        exch2000 = 1,
        exch2003 = 2,
        exch2007 = 3,
        exch2010 = 4,
        exch2013 = 5,
        exchUnsupported
    }
}
