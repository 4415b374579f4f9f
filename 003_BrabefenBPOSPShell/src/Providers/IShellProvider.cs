/*
 * Defines how to run one command, or a chain of commands as a single pipeline, on a
 * caller-supplied runspace and get back its output objects. Overloads differ only in whether
 * errors come back as raw objects or as strings, and whether warnings are returned too. Both
 * implementations wrap a single command in a one-item collection and reuse the collection forms. A
 * null stateHandler gives a blocking run; a non-null one lets the caller stop the run early.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;

namespace Brabefen.BPOS.PShell.Providers
{
    public interface IShellProvider
    {
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, CommandStateHandler stateHandler);
        /// <summary>
        /// ShellProvider returns an empty Warnings list here; ShellProvider2 fills it from the
        /// warning stream.
        /// </summary>
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<object> Errors, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<string> Errors, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);
    }
}
