// Stand-in for the Windows PowerShell engine (System.Management.Automation): the public types and
// members the local and remote PowerShell wrappers and the Exchange command runner call. Commands are
// run by ExchangeShell.cs against the Exchange organisation kept in the state file.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    public class PSPropertyInfo
    {
        internal PSPropertyInfo(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; set; }
        public override string ToString() { return Name + " = " + Value; }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
    {
        private readonly List<T> _members = new List<T>();
        internal void Add(T member) { _members.Add(member); }
        /// <summary>Null when the object has no member of that name (names are case-insensitive).</summary>
        public T this[string name]
        {
            get { return _members.Find(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
        public IEnumerator<T> GetEnumerator() { return _members.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PSObject
    {
        private readonly PSMemberInfoCollection<PSPropertyInfo> _properties = new PSMemberInfoCollection<PSPropertyInfo>();
        private readonly string _text;

        internal PSObject(string text, IEnumerable<KeyValuePair<string, object>> properties)
        {
            _text = text;
            foreach (KeyValuePair<string, object> p in properties)
                _properties.Add(new PSPropertyInfo(p.Key, p.Value));
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get { return _properties; } }

        /// <summary>The object's identity, as an Exchange object prints itself.</summary>
        public override string ToString() { return _text; }
    }

    public enum ErrorCategory { NotSpecified = 0, InvalidArgument = 5, InvalidOperation = 8, ObjectNotFound = 13, ResourceExists = 23 }

    public class ErrorRecord
    {
        /// <summary>
        /// A null exception is accepted here, unlike PowerShell, whose ErrorRecord constructor
        /// throws ArgumentNullException for it.
        /// </summary>
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception;
            FullyQualifiedErrorId = errorId;
            Category = errorCategory;
            TargetObject = targetObject;
        }
        public Exception Exception { get; private set; }
        public string FullyQualifiedErrorId { get; private set; }
        public ErrorCategory Category { get; private set; }
        public object TargetObject { get; private set; }
        public override string ToString() { return Exception.Message; }
    }

    public class WarningRecord
    {
        public WarningRecord(string message) { Message = message; }
        public string Message { get; private set; }
        public override string ToString() { return Message; }
    }

    public class ProgressRecord
    {
        public ProgressRecord(int activityId, string activity, string statusDescription)
        {
            ActivityId = activityId; Activity = activity; StatusDescription = statusDescription;
        }
        public int ActivityId { get; private set; }
        public string Activity { get; private set; }
        public string StatusDescription { get; private set; }
    }

    public class RuntimeException : SystemException
    {
        public RuntimeException(string message) : base(message) { }
    }
    public class CommandNotFoundException : RuntimeException
    {
        public CommandNotFoundException(string message) : base(message) { }
    }
    public class ParameterBindingException : RuntimeException
    {
        public ParameterBindingException(string message) : base(message) { }
    }
    public class PipelineStoppedException : RuntimeException
    {
        public PipelineStoppedException() : base("The pipeline has been stopped.") { }
    }

    public sealed class DataAddedEventArgs : EventArgs
    {
        internal DataAddedEventArgs(int index) { Index = index; }
        public int Index { get; private set; }
    }

    public class PSDataCollection<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        public event EventHandler<DataAddedEventArgs> DataAdded;

        public T this[int index] { get { lock (_items) return _items[index]; } }
        public int Count { get { lock (_items) return _items.Count; } }

        public void Add(T item)
        {
            int index;
            lock (_items)
            {
                _items.Add(item);
                index = _items.Count - 1;
            }
            EventHandler<DataAddedEventArgs> handler = DataAdded;
            if (handler != null)
                handler(this, new DataAddedEventArgs(index));
        }

        /// <summary>Returns everything held and empties the collection.</summary>
        public Collection<T> ReadAll()
        {
            lock (_items)
            {
                Collection<T> all = new Collection<T>(new List<T>(_items));
                _items.Clear();
                return all;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items) return new List<T>(_items).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class PSDataStreams
    {
        internal PSDataStreams() { }
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
        public PSDataCollection<ProgressRecord> Progress { get; } = new PSDataCollection<ProgressRecord>();
    }

    public enum PSInvocationState { NotStarted, Running, Stopping, Stopped, Completed, Failed }

    public sealed class PSInvocationStateInfo
    {
        internal PSInvocationStateInfo(PSInvocationState state, Exception reason) { State = state; Reason = reason; }
        public PSInvocationState State { get; private set; }
        public Exception Reason { get; private set; }
    }

    public sealed class PSCommand
    {
        internal readonly CommandCollection Commands = new CommandCollection();
        public PSCommand AddCommand(Command command)
        {
            Commands.Add(command);
            return this;
        }
    }

    public sealed class PowerShell : IDisposable
    {
        private PSInvocationStateInfo _state = new PSInvocationStateInfo(PSInvocationState.NotStarted, null);
        private volatile bool _stopping;

        private PowerShell() { }
        public static PowerShell Create() { return new PowerShell(); }

        public Runspace Runspace { get; set; }
        public PSCommand Commands { get; } = new PSCommand();
        public PSDataStreams Streams { get; } = new PSDataStreams();
        public PSInvocationStateInfo InvocationStateInfo { get { return _state; } }

        /// <summary>Runs the commands as one pipeline; a terminating error throws.</summary>
        public Collection<PSObject> Invoke()
        {
            // With no runspace assigned this throws, unlike PowerShell, which creates a runspace
            // of its own for the invocation.
            if (Runspace == null)
                throw new InvalidOperationException("A runspace must be assigned before the PowerShell object is invoked.");
            _stopping = false;
            _state = new PSInvocationStateInfo(PSInvocationState.Running, null);
            try
            {
                Collection<PSObject> output = Runspace.Invoke(Commands.Commands, null, e => Streams.Error.Add((ErrorRecord)e), () => _stopping);
                _state = new PSInvocationStateInfo(PSInvocationState.Completed, null);
                return output;
            }
            catch (PipelineStoppedException ex)
            {
                _state = new PSInvocationStateInfo(PSInvocationState.Stopped, ex);
                throw;
            }
            catch (Exception ex)
            {
                _state = new PSInvocationStateInfo(PSInvocationState.Failed, ex);
                throw;
            }
        }

        public IAsyncResult BeginInvoke()
        {
            return Task.Run(() =>
            {
                try { return Invoke(); }
                catch { return new Collection<PSObject>(); }
            });
        }

        public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
        {
            Collection<PSObject> output = ((Task<Collection<PSObject>>)asyncResult).Result;
            if (_state.State == PSInvocationState.Failed || _state.State == PSInvocationState.Stopped)
                throw _state.Reason;
            PSDataCollection<PSObject> result = new PSDataCollection<PSObject>();
            foreach (PSObject o in output)
                result.Add(o);
            return result;
        }

        /// <summary>
        /// Only sets a flag that the pipeline checks before each input item, and returns at once,
        /// whereas PowerShell's Stop blocks until the pipeline has stopped; a flag set while
        /// nothing runs is cleared by the next Invoke.
        /// </summary>
        public void Stop() { _stopping = true; }

        /// <summary>
        /// Disposing does nothing here, so the object can still be invoked afterwards, whereas
        /// PowerShell throws ObjectDisposedException for a disposed instance.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("The user name must not be empty.", "userName");
            UserName = userName;
            // A null password is accepted here; PowerShell's PSCredential constructor throws
            // ArgumentNullException for it.
            Password = password;
        }
        public string UserName { get; private set; }
        public SecureString Password { get; private set; }
    }

    /// <summary>Runs script text: commands joined by |, each "Name -Param value -Switch".</summary>
    public class RunspaceInvoke : IDisposable
    {
        private readonly Runspace _runspace;
        public RunspaceInvoke(Runspace runspace) { _runspace = runspace; }

        public Collection<PSObject> Invoke(string script) { return Invoke(script, null); }

        public Collection<PSObject> Invoke(string script, IEnumerable input)
        {
            IList errors;
            return Invoke(script, input, out errors);
        }

        public Collection<PSObject> Invoke(string script, IEnumerable input, out IList errors)
        {
            List<object> list = new List<object>();
            Collection<PSObject> output = _runspace.Invoke(ScriptParser.Parse(script), input, list.Add, () => false);
            errors = list;
            return output;
        }

        public void Dispose() { }
    }
}

namespace System.Management.Automation.Remoting
{
    public class PSRemotingTransportException : RuntimeException
    {
        public PSRemotingTransportException(string message) : base(message) { }
    }
}
