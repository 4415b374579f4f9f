/*
 * Thrown by ShellProvider2 when a handler-driven run ends stopped.
 */
using System;

namespace Brabefen.BPOS.PShell
{
    public class CommandAbortedException : Exception
    {
        public CommandAbortedException():base("The command was stopped immediately") { }
    }
}
