/*
 * Writes timestamped trace lines to a text file: callers set the static path and file, call
 * AssignListener once to create the directory and attach a file listener, then call WriteLine for
 * each line.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace InstallationPackage
{
    public class Logger
    {
        public static string file = String.Empty;
        public static string path = String.Empty;

        public Logger()
        {

        }

        /// <summary>
        /// Assigns the listener.
        /// </summary>
        public static void AssignListener()
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                dir.Create();
            }
            var listener = new TextWriterTraceListener(file);
            Trace.Listeners.Add(listener);
        }

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="line">The line.</param>
        public static void WriteLine(string line)
        {
            // Flushing after each line keeps the file current even if the process stops abruptly.
            Trace.WriteLine(DateTime.Now + " >> " + line);
            Trace.Flush();
        }
    }
}
