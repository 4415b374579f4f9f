using System;
using System.Diagnostics;

namespace Brabefen.Licensing.Logging
{
    /// <summary>
    /// Kinds of log lines; a TraceLog writes its kind as the Trace category.
    /// </summary>
    public enum LogTypes
    {
        Error,
        Communication,
        Message
    }

    /// <summary>
    /// One log channel.
    /// </summary>
    public interface ILogMethods
    {
        void Write(string message);
        void Write(string message, Exception ex);
        void WriteFormat(string format, params object[] args);
    }

    /// <summary>
    /// Writes to System.Diagnostics.Trace, with the log type as category.
    /// </summary>
    public class TraceLog : ILogMethods
    {
        private readonly LogTypes _type;

        public TraceLog(LogTypes type)
        {
            _type = type;
        }

        public void Write(string message)
        {
            Trace.WriteLine(message, _type.ToString());
        }

        public void Write(string message, Exception ex)
        {
            Trace.WriteLine(ex == null ? message : message + " " + ex, _type.ToString());
        }

        public void WriteFormat(string format, params object[] args)
        {
            Write(string.Format(format, args));
        }
    }

    /// <summary>
    /// Drops everything.
    /// </summary>
    public class EmptyLog : ILogMethods
    {
        public void Write(string message) { }
        public void Write(string message, Exception ex) { }
        public void WriteFormat(string format, params object[] args) { }
    }

    /// <summary>
    /// The library's log channels. Errors and warnings go to Trace until SetStrategy is called,
    /// debug lines are dropped.
    /// </summary>
    public static class Logger
    {
        private static ILogMethods _error = new TraceLog(LogTypes.Error);
        private static ILogMethods _debug = new EmptyLog();
        private static ILogMethods _warning = new TraceLog(LogTypes.Message);

        public static ILogMethods Error { get { return _error; } }
        public static ILogMethods Debug { get { return _debug; } }
        public static ILogMethods Warning { get { return _warning; } }

        /// <summary>
        /// Sets the channels; a null argument selects EmptyLog.
        /// </summary>
        public static void SetStrategy(ILogMethods error, ILogMethods debug, ILogMethods warning)
        {
            _error = error ?? new EmptyLog();
            _debug = debug ?? new EmptyLog();
            _warning = warning ?? new EmptyLog();
        }
    }
}
