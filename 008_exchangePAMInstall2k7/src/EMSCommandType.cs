/*
 * Lists the operations a request can ask the helper to run; each value selects one dispatch case,
 * and its parameter count, in ShellSerializer.InvokeMethod.
 */
using System;

namespace exchangePAMInstall2k7
{
    [Serializable()]
    public enum EMSCommandType
    {
        CreateOFL,
        CreateOFL2013,
        GrantOFL,
        GrantOFL2013,
        GetOFL,
        GetOFL2013,
        CreateMailbox,
        CreateMailbox2013,
        CheckEMS,
        SetSuperUserRights2007,
        SetSuperUserRights2010,
        SetSuperUserRights2013,
        Test
    }
}
