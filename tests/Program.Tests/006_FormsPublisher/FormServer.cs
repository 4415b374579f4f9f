using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Program.Tests.FormsPublisher
{
    /// <summary>
    /// The forms web service stand-in (stubs/FormsService) on a free port of 127.0.0.1, serving the eight shipped
    /// forms, or only the named ones (copied to a folder of their own). Ends with Dispose, or after 10 minutes.
    /// </summary>
    internal sealed class FormServer : IDisposable
    {
        /// <summary>
        /// Each name matches a file &lt;name&gt;.oft in Shipped.
        /// </summary>
        public static readonly string[] Forms =
        {
            "PamMessage", "PamMessage.Replied", "PamMessage.Forwarded", "PamMessage.Document", "PamMessage.Post",
            "IPM.Appointment", "IPM.Contact", "IPM.Task",
        };

        public static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forms");

        private readonly Process process;
        private readonly Timer limit;
        private readonly string folder;
        public readonly string Host;

        public FormServer(params string[] served)
        {
            string forms = Shipped;
            if (served.Length > 0)
            {
                // folder stays null when all shipped forms are served, so Dispose then deletes
                // nothing; a name without a shipped file makes File.Copy throw.
                forms = this.folder = Path.Combine(Path.GetTempPath(), "forms-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(forms);
                foreach (string form in served)
                    File.Copy(Path.Combine(Shipped, form + ".oft"), Path.Combine(forms, form + ".oft"));
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FormsService.exe");
            // Port 0 makes the service take a free port and print it.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" 0 \"" + forms + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            this.process = Process.Start(psi);
            // One-shot timer: Dispose can run both from here and from the caller.
            this.limit = new Timer(_ => this.Dispose(), null, TimeSpan.FromMinutes(10), Timeout.InfiniteTimeSpan);
            // First line: "FormsService listening on 127.0.0.1:<port>, forms folder <folder>"
            this.Host = Regex.Match(this.process.StandardOutput.ReadLine() ?? "", @"127\.0\.0\.1:\d+").Value;
        }

        /// <summary>
        /// If the first output line held no address, Host is empty and the URL has no host.
        /// </summary>
        public string Url { get { return "http://" + this.Host + "/exchangePAMWS/GetForm.aspx"; } }

        public void Dispose()
        {
            this.limit.Dispose();
            // Kill throws InvalidOperationException once the process has ended, for example on a
            // second Dispose.
            try { this.process.Kill(); } catch (InvalidOperationException) { }
            this.process.WaitForExit(10000);
            if (this.folder != null && Directory.Exists(this.folder))
                Directory.Delete(this.folder, true);
        }
    }
}
