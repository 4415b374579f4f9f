/*
 * Runs PowerShell commands on a remote Exchange endpoint over WS-Management. A single shared
 * instance holds connection settings made by SetConnection from a server name, optional
 * credentials and Kerberos authentication. SetConnection must run before either PipelineInvoke
 * overload, since both build a fresh runspace from those settings on each call. Each call opens
 * the runspace, adds the commands as one pipeline, invokes it, drains the error stream into a list
 * and disposes the runspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace RemotePowerShell
{
    public sealed class RemotePowerShellWrapper :  IDisposable
    {
        #region singleton instance

            /// <summary>
            /// Created eagerly at type initialization; the private constructor keeps it the only
            /// instance.
            /// </summary>
            private static readonly RemotePowerShellWrapper _instance = new RemotePowerShellWrapper();

            // To disable other instance initialize other creator methods
            private RemotePowerShellWrapper()
            {
            }

            public static RemotePowerShellWrapper Instance
            {
                get { return _instance; }
            }

        #endregion

        #region IDisposable Members

            public void Dispose()
            {

            }

        #endregion


            public void SetConnection(string serverName, string userName, string password)
            {
                // A credential is built when the user name or the password is given; with both
                // null, null is passed and no explicit credential is used.
                PSCredential credential = (userName != null || password != null) ? new PSCredential(userName, GetSecurePassword(password)) : null;

                _connectionInfo = new WSManConnectionInfo(GetLiveConnectionUri(serverName), GetSchemaUri(), credential);

                _connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
            }

            /// <summary>
            /// Static, so the last SetConnection call applies to every later invocation; before any
            /// call it is null.
            /// </summary>
            private static WSManConnectionInfo _connectionInfo;

            private Uri GetLiveConnectionUri(string serverName)
            {
                return new Uri("http://" + serverName + "/PowerShell");
            }

            private SecureString GetSecurePassword(string password)
            {
                var securePassword = new SecureString();
                // Copies the password one character at a time, as SecureString has no constructor
                // taking a string.
                foreach (var c in password)
                {
                    securePassword.AppendChar(c);
                }
                return securePassword;
            }

            private string GetSchemaUri()
            {
                return "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
            }

            private IList<Object> ConvertErrorsToObjects(PipelineReader<Object> errors)
            {
                IList<Object> errorList = new List<Object>();
                // Invoke has finished before this runs, so the error stream is complete and the
                // loop ends.
                while ( !errors.EndOfPipeline )
                {
                    errorList.Add(errors.Read());
                }
                return errorList;
            }

            public Collection<PSObject> PipelineInvoke(Command command, out IList<Object> errors)
            {
                Collection<PSObject> results;
                try
                {
                    // A new runspace per call means no session state carries over between calls;
                    // the using block disposes it even when Invoke throws.
                    using (Runspace runSpace = RunspaceFactory.CreateRunspace(_connectionInfo))
                    {
                        runSpace.Open();
                        Pipeline runSpacePipeline = runSpace.CreatePipeline();

                        runSpacePipeline.Commands.Add(command);
                        results = runSpacePipeline.Invoke();
                        // Errors are read after Invoke returns but before the runspace is
                        // disposed.
                        errors = ConvertErrorsToObjects(runSpacePipeline.Error);
                    }
                }
                catch (Exception exception)
                {
                    throw exception;
                }
                return results;
            }

            public Collection<PSObject> PipelineInvoke(Collection<Command> CommandsList, out IList<Object> errors)
            {
                Collection<PSObject> results;
                try
                {
                    using (Runspace runSpace = RunspaceFactory.CreateRunspace(_connectionInfo))
                    {
                        runSpace.Open();
                        Pipeline runSpacePipeline = runSpace.CreatePipeline();
                        // Commands are added in list order, so each receives the output of the one
                        // before it and the results come from the last.
                        foreach (Command command in CommandsList)
                        {
                            runSpacePipeline.Commands.Add(command);
                        }
                        
                        results = runSpacePipeline.Invoke();
                        errors = ConvertErrorsToObjects(runSpacePipeline.Error);
                    }
                }
                catch (Exception exception)
                {
                    throw exception;
                }
                return results;
            }

    }
}
