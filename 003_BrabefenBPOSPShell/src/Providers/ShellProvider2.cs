/*
 * Runs commands through the PowerShell class bound to a caller-supplied runspace;
 * ShellProviderFactory picks it for engine version 2.0 and later. Each public call creates a
 * PowerShell object, adds the commands as one pipeline and runs it via InvokeShell. It then copies
 * the error stream, and where asked the warning stream, into lists before the using block disposes
 * the object. With a state handler, the handler's OnStop event stops the shell and each progress
 * record is forwarded to the handler. A stopped run throws CommandAbortedException and a failed
 * one rethrows its reason.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;

namespace Brabefen.BPOS.PShell.Providers
{
    public class ShellProvider2 : IShellProvider
    {
        #region Private Methods
        /// <summary>
        /// Keeps each ErrorRecord as an object, for callers that want the full record.
        /// </summary>
        private IList<object> ConvertErrorsToObjects(PSDataCollection<ErrorRecord> errors)
        {
            IList<object> errorObjects = new List<object>();
            foreach (object oError in errors)
            {
                errorObjects.Add(oError);
            }
            return errorObjects;
        }
        /// <summary>
        /// Turns each ErrorRecord into its ToString text.
        /// </summary>
        private IList<string> ConvertErrors(PSDataCollection<ErrorRecord> errors)
        {
            IList<string> strErrors = new List<string>();
            foreach (ErrorRecord oError in errors)
            {
                strErrors.Add(oError.ToString());
            }
            return strErrors;
        }

        /// <summary>
        /// Warning records become their ToString text. An empty stream gives an empty list.
        /// </summary>
        private IList<string> ConvertWarnings(PSDataCollection<WarningRecord> warnings)
        {
            IList<string> strWarnings = new List<string>();
            foreach (WarningRecord oWarning in warnings)
            {
                strWarnings.Add(oWarning.ToString());
            }
            return strWarnings;
        }

        /// <summary>
        /// Without a handler, Invoke blocks the caller. With one, the calling thread still blocks
        /// on the wait handle; the handler is what lets another thread end the run early.
        /// </summary>
        private Collection<PSObject> InvokeShell(PowerShell shell, CommandStateHandler stateHandler)
        {
            if (stateHandler == null)
            {
                return shell.Invoke();
            }
            else
            {
                // BeginInvoke starts the run and returns at once. The wait below is what makes
                // this method synchronous.
                IAsyncResult async = shell.BeginInvoke();
                // Attached to the handler's OnStop event for this run only; removed when it ends.
                EventHandler stop = delegate(object sender, EventArgs e)
                {
                    shell.Stop();
                };
                stateHandler.OnStop += stop;
                // The progress subscription is not removed. It lasts as long as this PowerShell
                // object, which each public method disposes after the run.
                shell.Streams.Progress.DataAdded += delegate(object sender, DataAddedEventArgs e)
                {
                    // The sender is the progress collection that raised the event, and e.Index is
                    // the position of the new record in it.
                    ProgressRecord record = ((PSDataCollection<ProgressRecord>)sender)[e.Index];
                    stateHandler.ProgressChanged(record);
                };

                // Blocks until the run ends, whether it completed, failed or was stopped.
                async.AsyncWaitHandle.WaitOne();
                // Removing the stop delegate keeps a later Stop on a shared handler from calling
                // Stop on this finished shell.
                stateHandler.OnStop -= stop;
                // The state is checked before EndInvoke so that a stopped run is reported as
                // CommandAbortedException.
                if (shell.InvocationStateInfo.State == PSInvocationState.Stopped)
                {
                    throw new CommandAbortedException();
                }
                else if (shell.InvocationStateInfo.State == PSInvocationState.Failed)
                {
                    throw shell.InvocationStateInfo.Reason;
                }

                // EndInvoke returns the output collection, and ReadAll copies its items into a
                // Collection<PSObject>.
                return shell.EndInvoke(async).ReadAll();
            }
        }
        /// <summary>
        /// The new PowerShell object runs on the caller's runspace instead of creating its own, so
        /// variables set on that runspace are visible to the commands.
        /// </summary>
        private PowerShell GetShellObject(Runspace r)
        {
            PowerShell shell = PowerShell.Create();
            shell.Runspace = r;
            return shell;
        }
        #endregion

        #region ShellProvider Members
        #region PipelineInvoke
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, CommandStateHandler stateHandler)
        {
            // The using block disposes the PowerShell object on return or exception. The runspace
            // belongs to the caller.
            using (PowerShell shell = GetShellObject(r))
            {
                foreach (Command c in EMSCommands)
                {
                    // AddCommand appends each command to the same pipeline, so output flows from
                    // one command to the next in collection order.
                    shell.Commands.AddCommand(c);
                }

                return InvokeShell(shell, stateHandler);
            }
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<object> Errors, CommandStateHandler stateHandler)
        {
            using (PowerShell shell = GetShellObject(r))
            {
                foreach (Command c in EMSCommands)
                {
                    shell.Commands.AddCommand(c);
                }

                ICollection<PSObject> psoCollection = InvokeShell(shell, stateHandler);
                // Streams are read after InvokeShell returns and before disposal. A stopped or
                // failed run throws first, so no errors are returned then.
                Errors = ConvertErrorsToObjects(shell.Streams.Error);
                return psoCollection;
            }
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<string> Errors, CommandStateHandler stateHandler)
        {
            using (PowerShell shell = GetShellObject(r))
            {
                foreach (Command c in EMSCommands)
                {
                    shell.Commands.AddCommand(c);
                }

                ICollection<PSObject> psoCollection = InvokeShell(shell, stateHandler);
                Errors = ConvertErrors(shell.Streams.Error);
                return psoCollection;
            }
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            using (PowerShell shell = GetShellObject(r))
            {
                foreach (Command c in EMSCommands)
                {
                    shell.Commands.AddCommand(c);
                }

                ICollection<PSObject> psoCollection = InvokeShell(shell, stateHandler);
                Errors = ConvertErrorsToObjects(shell.Streams.Error);
                // Unlike ShellProvider, these overloads fill Warnings from the shell's warning
                // stream.
                Warnings = ConvertWarnings(shell.Streams.Warning);
                return psoCollection;
            }
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            using (PowerShell shell = GetShellObject(r))
            {
                foreach (Command c in EMSCommands)
                {
                    shell.Commands.AddCommand(c);
                }

                ICollection<PSObject> psoCollection = InvokeShell(shell, stateHandler);
                Errors = ConvertErrors(shell.Streams.Error);
                Warnings = ConvertWarnings(shell.Streams.Warning);
                return psoCollection;
            }
        }
        #endregion
        #endregion
    }
}
