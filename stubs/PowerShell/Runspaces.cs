// Stand-in for System.Management.Automation.Runspaces of the Windows PowerShell engine: local
// runspaces with registered snap-ins, the WSMan connection to the remote Exchange endpoint,
// pipelines and their readers. Registered snap-ins and Exchange servers come from the organisation
// in the state file (ExchangeShell.cs).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Threading.Tasks;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// Imitates the PowerShell runspace API for an Exchange shell. A local runspace is built over
    /// snap-ins registered with the loaded organisation; a remote one uses a WSMan connection,
    /// which Open checks against the organisation's servers and the Exchange endpoint. A pipeline
    /// collects commands and parameters and hands them through Runspace.Invoke to
    /// ExchangeShell.Run, recording Completed, Stopped or Failed. PipelineReader then walks the
    /// output and error lists with its own cursor.
    /// </summary>
    public enum RunspaceState { BeforeOpen, Opening, Opened, Closed, Closing, Broken }
    public enum PipelineState { NotStarted, Running, Stopping, Stopped, Completed, Failed }
    public enum AuthenticationMechanism { Default, Basic, Negotiate, NegotiateWithImplicitCredential, Credssp, Digest, Kerberos }

    public sealed class RunspaceStateInfo
    {
        internal RunspaceStateInfo(RunspaceState state, Exception reason) { State = state; Reason = reason; }
        public RunspaceState State { get; private set; }
        public Exception Reason { get; private set; }
    }

    public sealed class PipelineStateInfo
    {
        internal PipelineStateInfo(PipelineState state, Exception reason) { State = state; Reason = reason; }
        public PipelineState State { get; private set; }
        public Exception Reason { get; private set; }
    }

    public class PSSnapInException : RuntimeException
    {
        internal PSSnapInException(string message) : base(message) { }
    }

    public sealed class PSSnapInInfo
    {
        internal PSSnapInInfo(string name, string moduleName, string formats = null)
        {
            Name = name; ModuleName = moduleName;
            Formats = new Collection<string>((formats ?? "").Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToList());
        }
        public string Name { get; private set; }
        public string ModuleName { get; private set; }
        /// <summary>The format data files registered with the snap-in, beside its module.</summary>
        internal Collection<string> Formats { get; private set; }
    }

    public sealed class RunspaceConfiguration
    {
        internal readonly List<PSSnapInInfo> SnapIns = new List<PSSnapInInfo>();
        private RunspaceConfiguration() { }
        public static RunspaceConfiguration Create() { return new RunspaceConfiguration(); }

        /// <summary>
        /// Adds a snap-in registered on this computer; otherwise the out exception says why. A format
        /// file of the snap-in that cannot be found is a warning: the snap-in is added all the same.
        /// </summary>
        public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            PSSnapInInfo info = ExchangeOrganisation.Load().RegisteredSnapIns()
                .FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (info == null)
            {
                warning = new PSSnapInException("The Windows PowerShell snap-in '" + name + "' is not installed on this computer.");
                return null;
            }
            if (!SnapIns.Any(s => string.Equals(s.Name, info.Name, StringComparison.OrdinalIgnoreCase)))
                SnapIns.Add(info);
            string missing = info.Formats.Select(f => Path.Combine(Path.GetDirectoryName(info.ModuleName) ?? "", f)).FirstOrDefault(f => !File.Exists(f));
            if (missing != null)
                warning = new PSSnapInException("The Windows PowerShell snap-in '" + info.Name + "' loaded with the following warnings: There were errors in loading the format data file: " + missing + ": File not found.");
            return info;
        }
    }

    public abstract class RunspaceConnectionInfo { }

    public sealed class WSManConnectionInfo : RunspaceConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
            ShellUri = shellUri;
            Credential = credential;
        }
        public Uri ConnectionUri { get; private set; }
        public string ShellUri { get; private set; }
        public PSCredential Credential { get; private set; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
        {
            if (runspaceConfiguration == null)
                throw new ArgumentNullException("runspaceConfiguration");
            return new Runspace(runspaceConfiguration, null);
        }

        public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo)
        {
            WSManConnectionInfo wsman = connectionInfo as WSManConnectionInfo;
            if (wsman == null)
                throw new ArgumentNullException("connectionInfo");
            return new Runspace(null, wsman);
        }
    }

    public sealed class SessionStateProxy
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal SessionStateProxy() { }
        /// <summary>
        /// Variables set here stay in this private dictionary, and nothing in this stub reads them,
        /// so commands never see them; PowerShell makes them session variables that later commands
        /// can use.
        /// </summary>
        public void SetVariable(string name, object value) { _variables[name] = value; }
    }

    public class Runspace : IDisposable
    {
        private readonly RunspaceConfiguration _configuration;
        private readonly WSManConnectionInfo _connection;
        private RunspaceStateInfo _state = new RunspaceStateInfo(RunspaceState.BeforeOpen, null);
        private Version _version = new Version(2, 0);

        internal Runspace(RunspaceConfiguration configuration, WSManConnectionInfo connection)
        {
            _configuration = configuration;
            _connection = connection;
            SessionStateProxy = new SessionStateProxy();
        }

        public RunspaceStateInfo RunspaceStateInfo { get { return _state; } }
        public SessionStateProxy SessionStateProxy { get; private set; }
        /// <summary>The PowerShell version of the engine (local) or of the remote endpoint.</summary>
        public Version Version { get { return _version; } }

        internal bool IsRemote { get { return _connection != null; } }
        internal IEnumerable<PSSnapInInfo> LoadedSnapIns
        {
            get { return _configuration == null ? Enumerable.Empty<PSSnapInInfo>() : _configuration.SnapIns; }
        }

        /// <summary>
        /// A local runspace takes the engine version from the organisation; a remote one connects to
        /// http://server/PowerShell with the Exchange shell URI, where server is one of the
        /// organisation's Exchange servers.
        /// </summary>
        public void Open()
        {
            if (_state.State != RunspaceState.BeforeOpen)
                throw new InvalidRunspaceStateException("The runspace cannot be opened again.");
            ExchangeOrganisation org = ExchangeOrganisation.Load();
            if (_connection != null)
            {
                Uri uri = _connection.ConnectionUri;
                string reason = null;
                if (org.FindServer(uri.Host) == null)
                    reason = "The WinRM client cannot process the request because the server name cannot be resolved.";
                else if (!string.Equals(uri.AbsolutePath.TrimEnd('/'), "/PowerShell", StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(_connection.ShellUri, "http://schemas.microsoft.com/powershell/Microsoft.Exchange", StringComparison.OrdinalIgnoreCase))
                    reason = "The WS-Management service cannot process the request. The resource URI was not found.";
                if (reason != null)
                {
                    PSRemotingTransportException ex = new PSRemotingTransportException("Connecting to remote server " + uri.Host + " failed with the following error message : " + reason);
                    _state = new RunspaceStateInfo(RunspaceState.Broken, ex);
                    throw ex;
                }
            }
            else
            {
                _version = org.PowerShellVersion;
            }
            _state = new RunspaceStateInfo(RunspaceState.Opened, null);
        }

        public void Close()
        {
            if (_state.State == RunspaceState.Opened)
                _state = new RunspaceStateInfo(RunspaceState.Closed, null);
        }

        public void Dispose() { Close(); }

        public Pipeline CreatePipeline() { return new Pipeline(this); }

        internal Collection<PSObject> Invoke(IList<Command> commands, IEnumerable input, Action<object> writeError, Func<bool> stopping)
        {
            if (_state.State != RunspaceState.Opened)
                throw new InvalidRunspaceStateException("The runspace is not opened; its state is " + _state.State + ".");
            return ExchangeShell.Run(this, commands, input, writeError, stopping);
        }
    }

    public class InvalidRunspaceStateException : SystemException
    {
        public InvalidRunspaceStateException(string message) : base(message) { }
    }

    public class Pipeline
    {
        private readonly Runspace _runspace;
        private readonly List<object> _errors = new List<object>();
        private readonly List<PSObject> _output = new List<PSObject>();
        private volatile PipelineStateInfo _state = new PipelineStateInfo(PipelineState.NotStarted, null);
        private volatile bool _stopping;

        internal Pipeline(Runspace runspace)
        {
            _runspace = runspace;
            Commands = new CommandCollection();
            Output = new PipelineReader<PSObject>(_output);
            Error = new PipelineReader<object>(_errors);
        }

        public CommandCollection Commands { get; private set; }
        public PipelineStateInfo PipelineStateInfo { get { return _state; } }
        public PipelineReader<PSObject> Output { get; private set; }
        /// <summary>The error records the commands wrote; filled when the run ends.</summary>
        public PipelineReader<object> Error { get; private set; }

        public Collection<PSObject> Invoke()
        {
            if (_state.State != PipelineState.NotStarted)
                throw new InvalidOperationException("A pipeline can be invoked only once.");
            _state = new PipelineStateInfo(PipelineState.Running, null);
            try
            {
                Collection<PSObject> result = _runspace.Invoke(Commands, null, _errors.Add, () => _stopping);
                _state = new PipelineStateInfo(PipelineState.Completed, null);
                return result;
            }
            catch (PipelineStoppedException ex)
            {
                _state = new PipelineStateInfo(PipelineState.Stopped, ex);
                throw;
            }
            catch (Exception ex)
            {
                _state = new PipelineStateInfo(PipelineState.Failed, ex);
                throw;
            }
        }

        /// <summary>Runs in the background; the output lands in Output.</summary>
        public void InvokeAsync()
        {
            if (_state.State != PipelineState.NotStarted)
                throw new InvalidOperationException("A pipeline can be invoked only once.");
            _state = new PipelineStateInfo(PipelineState.Running, null);
            Task.Run(() =>
            {
                try
                {
                    // The output is added only once the whole run has returned, so Output stays
                    // empty while the commands run; PowerShell streams each object to the reader
                    // as it is written.
                    _output.AddRange(_runspace.Invoke(Commands, null, _errors.Add, () => _stopping));
                    _state = new PipelineStateInfo(PipelineState.Completed, null);
                }
                catch (PipelineStoppedException ex) { _state = new PipelineStateInfo(PipelineState.Stopped, ex); }
                catch (Exception ex) { _state = new PipelineStateInfo(PipelineState.Failed, ex); }
            });
        }

        /// <summary>
        /// In this stub, Stop only raises a flag that the running commands poll, and it returns at
        /// once; PowerShell's Pipeline.Stop blocks until the pipeline has actually stopped.
        /// </summary>
        public void Stop() { _stopping = true; }
    }

    public sealed class PipelineReader<T>
    {
        private readonly List<T> _items;
        private int _next;
        internal PipelineReader(List<T> items) { _items = items; }

        public int Count { get { return _items.Count - _next; } }
        /// <summary>
        /// This is true whenever nothing is queued, even while an asynchronous run is still going;
        /// in PowerShell it becomes true only once the pipeline has closed and been drained.
        /// </summary>
        public bool EndOfPipeline { get { return Count == 0; } }

        /// <summary>The next object, or the default value when none is left.</summary>
        public T Read()
        {
            // This never waits: an empty reader gives default(T) at once, whereas PowerShell's
            // Read blocks until an object arrives or the pipeline ends.
            return _next < _items.Count ? _items[_next++] : default(T);
        }

        public Collection<T> ReadToEnd()
        {
            Collection<T> rest = new Collection<T>();
            // This returns only what is queued now and does not wait for a running pipeline to
            // finish, as PowerShell's ReadToEnd does.
            while (_next < _items.Count)
                rest.Add(_items[_next++]);
            return rest;
        }
    }

    public sealed class CommandParameter
    {
        internal CommandParameter(string name, object value, bool isSwitch) { Name = name; Value = value; IsSwitch = isSwitch; }
        public string Name { get; private set; }
        public object Value { get; private set; }
        internal bool IsSwitch { get; private set; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        /// <summary>A switch parameter.</summary>
        public void Add(string name) { Add(new CommandParameter(name, true, true)); }
        public void Add(string name, object value) { Add(new CommandParameter(name, value, false)); }
    }

    public sealed class CommandCollection : Collection<Command> { }

    public sealed class Command
    {
        public Command(string command)
        {
            CommandText = command;
            Parameters = new CommandParameterCollection();
        }
        public string CommandText { get; private set; }
        public CommandParameterCollection Parameters { get; private set; }
        public override string ToString() { return CommandText; }
    }
}
