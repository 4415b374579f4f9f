using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Brabefen.BPOS.PShell.Providers;

namespace Brabefen.BPOS.PShell
{
    /// <summary>
    /// Wrapper class for the .NET Powershell host.
    /// </summary>
    public class ShellWrapper : IDisposable
    {
        #region Runspace Variables
        /// <summary>
        /// The runspace is created lazily on the first call that needs it and is then shared by all
        /// later calls.
        /// </summary>
        private RunspaceConfiguration rc;
        private Runspace r;
        private RunspaceInvoke ri;
        private PSSnapInTypes[] _snapIns;
        private IShellProvider _shellProvider;
        #endregion

        /// <summary>
        /// Initializes a new <see cref="ShellWrapper"/> instance.
        /// </summary>
        public ShellWrapper() { }

        /// <summary>
        /// Initializes a new <see cref="ShellWrapper"/> with a set of snapins to use.
        /// </summary>
        /// <param name="snapIns">The list of snapins to load in the powershell session</param>
        public ShellWrapper(PSSnapInTypes[] snapIns)
        {
            _snapIns = snapIns;
        }


        #region Private Wrapper Methods
        /// <summary>
        /// Maps a snap-in type to the name PowerShell registers it under; any other value throws.
        /// </summary>
        private string GetSnapInName(PSSnapInTypes snapIn)
        {
            switch (snapIn)
            {
                case PSSnapInTypes.Exchange2007:
                    return "Microsoft.Exchange.Management.PowerShell.Admin";                    
                case PSSnapInTypes.Exchange2010:
                    return "Microsoft.Exchange.Management.PowerShell.E2010";
                case PSSnapInTypes.Transporter:
                    return "Microsoft.Exchange.Transporter";
                default:
                    throw new Exception("Unknown SnapIn type.");
            }
        }

        #region Initializers
        /// <summary>
        /// Initializes the Powershell Runspace with the default snapins.
        /// </summary>
        private void InitializeRunspace()
        {
            // Each snap-in is added only when the factory reports it as registered; unregistered
            // ones are skipped silently.
            rc = RunspaceConfiguration.Create();
            if (_snapIns != null)
            {
                PSSnapInException psse;
                foreach (PSSnapInTypes snapIn in _snapIns)
                {
                    if (ShellWrapperFactory.Instance.IsRegistered(snapIn))
                    {
                        rc.AddPSSnapIn(GetSnapInName(snapIn), out psse);
                        // A load warning is only traced: the snap-in is added all the same, so the
                        // runspace is still created.
                        if (psse != null)
                        {
                            Trace.WriteLine(psse.Message);
                        }
                    }
                }
            }
            r = RunspaceFactory.CreateRunspace(rc);

            // Opens the runspace only if it is not already open.
            if (r.RunspaceStateInfo.State != RunspaceState.Opened)
            {
                r.Open();
            }

            // The provider is chosen from the runspace's PowerShell version, so it needs the
            // runspace created first.
            _shellProvider = ShellProviderFactory.GetShellProvider(r.Version);
        }


        /// <summary>
        /// Initializes the Powershell Runspace's RunspaceInvoker with the default snapins.
        /// </summary>
        private void InitializeRunspaceInvoke()
        {
            // Reuses the runspace already created by a pipeline or variable call, so both paths
            // share one session.
            if (r == null)
            {
                InitializeRunspace();
            }
            ri = new RunspaceInvoke(r);
        }
        #endregion


        #region Runspace Invoker
        /// <summary>
        /// Executes the provided command in Powershell.
        /// </summary>
        /// <param name="EMSCommand">The script to execute in Powershell.</param>
        /// <returns>The results of the execution of the command in Powershell.</returns>
        public ICollection<PSObject> RunspaceInvoke(string EMSCommand)
        {
            if (ri == null)
            {
                InitializeRunspaceInvoke();
            }
            // Runs the script text in the shared runspace; variables set earlier are visible to
            // it.
            return ri.Invoke(EMSCommand);
        }
        /// <summary>
        /// Executes the provided command in Powershell.
        /// </summary>
        /// <param name="EMSCommand">The script to execute in Powershell.</param>
        /// <param name="input">An enumerable of any input objects required for the command</param>
        /// <returns>The results of the execution of the command in Powershell</returns>
        public ICollection<PSObject> RunspaceInvoke(string EMSCommand, IEnumerable input)
        {
            if (ri == null)
            {
                InitializeRunspaceInvoke();
            }
            return ri.Invoke(EMSCommand, input);
        }

        /// <summary>
        /// Executes the provided command in Powershell.
        /// </summary>
        /// <param name="EMSCommand">The script to execute in Powershell.</param>
        /// <param name="errors">Any errors that are encountered during execution</param>
        /// <returns>The results of the execution of the command in Powershell.</returns>
        public ICollection<PSObject> RunspaceInvoke(string EMSCommand, out IList errors)
        {
            // Passes null input, so the script runs without pipeline input.
            return RunspaceInvoke(EMSCommand, null, out errors);
        }
        /// <summary>
        /// Executes the provided command in Powershell.
        /// </summary>
        /// <param name="EMSCommand">The script to execute in Powershell.</param>
        /// <param name="input">An enumerable of any input objects required for the command</param>
        /// <param name="errors">Any errors that are encountered during execution</param>
        /// <returns>The results of the execution of the command in Powershell</returns>
        public ICollection<PSObject> RunspaceInvoke(string EMSCommand, IEnumerable input, out IList errors)
        {
            if (ri == null)
            {
                InitializeRunspaceInvoke();
            }
            return ri.Invoke(EMSCommand, input, out errors);
        }

        /// <summary>
        /// The variable lives in the shared runspace and is visible to every later script or
        /// command.
        /// </summary>
        public void SetVariable(string varName, object varValue)
        {
            if (r == null)
            {
                InitializeRunspace();
            }


            r.SessionStateProxy.SetVariable(varName, varValue);
        }
        #endregion

        #region Pipeline Invoke

        /// <summary>
        /// All pipeline overloads create the runspace on first use and hand it to the
        /// version-specific provider.
        /// </summary>
        public ICollection<PSObject> PipelineInvoke(Collection<Command> EMSCommands, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }

            return _shellProvider.PipelineInvoke(r, EMSCommands, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Collection<Command> EMSCommands, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }
            return _shellProvider.PipelineInvoke(r, EMSCommands, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Collection<Command> EMSCommands, out IList<object> Errors, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }

            return _shellProvider.PipelineInvoke(r, EMSCommands, out Errors, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Collection<Command> EMSCommands, out IList<string> Errors, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }
            return _shellProvider.PipelineInvoke(r, EMSCommands, out Errors, stateHandler);
        }

        public ICollection<PSObject> PipelineInvoke(Collection<Command> EMSCommands, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }
            return _shellProvider.PipelineInvoke(r, EMSCommands, stateHandler);
        }

        public ICollection<PSObject> PipelineInvoke(Command EMSCommand, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }

            return _shellProvider.PipelineInvoke(r, EMSCommand, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Command EMSCommand, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }
            return _shellProvider.PipelineInvoke(r, EMSCommand, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Command EMSCommand, out IList<object> Errors, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }

            return _shellProvider.PipelineInvoke(r, EMSCommand, out Errors, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Command EMSCommand, out IList<string> Errors, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }
            return _shellProvider.PipelineInvoke(r, EMSCommand, out Errors, stateHandler);
        }

        public ICollection<PSObject> PipelineInvoke(Command EMSCommand, CommandStateHandler stateHandler)
        {
            if (r == null)
            {
                InitializeRunspace();
            }
            return _shellProvider.PipelineInvoke(r, EMSCommand, stateHandler);
        }

        #endregion

        /// <summary>
        /// Disposes the Powershell wrapper class.
        /// </summary>
        public void Dispose()
        {
            // Closing the runspace ends the session; a later call creates a new runspace, losing
            // variables set before.
            if (ri != null)
            {
                ri.Dispose();
                ri = null;
            }
            if (r != null)
            {
                r.Close();
                r.Dispose();
                r = null;
            }
        }
        #endregion
    }
}
