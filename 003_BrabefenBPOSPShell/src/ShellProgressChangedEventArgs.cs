/*
 * Carries the latest progress record ShellProvider2 forwards through CommandStateHandler.
 */
using System;
using System.Management.Automation;

namespace Brabefen.BPOS.PShell
{
    public class ShellProgressChangedEventArgs : EventArgs
    {
        public ProgressRecord LastRecord;
    }
}
