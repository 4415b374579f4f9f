/*
 * Tests the forms publishing tool against a FormServer in four ways: the whole exe run silently
 * under mono with a file-backed registry, the downloader alone, the publisher alone, and the
 * window driven on its own UI thread. Each test gets a fresh scratch folder, created in the
 * constructor and deleted in Dispose. Results are checked by comparing sorted file names with
 * FormFiles and by reading the status lines each stage reports. The publish target comes from a
 * process-wide environment variable, which the in-process tests restore in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Program.Tests.FormsPublisher
{
    // Open windows are process-wide (Application.OpenForms) and the 002 tests close every other window
    // they see, so the window test runs in the shared window collection, never beside them.
    [Collection("Windows in this process")]
    public class FormsPublisherTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, and the GUID keeps each test's folder apart
        /// from other runs, so no files carry over.
        /// </summary>
        private readonly string scratch = Path.Combine(Path.GetTempPath(), "formspublisher-" + Guid.NewGuid().ToString("N"));

        public FormsPublisherTests()
        {
            Directory.CreateDirectory(this.scratch);
        }

        public void Dispose()
        {
            Directory.Delete(this.scratch, true);
        }

        /// <summary>
        /// Sorting makes the result independent of directory order so it compares element by
        /// element with FormFiles. A missing folder gives an empty array instead of throwing, so
        /// the assert reports a readable difference.
        /// </summary>
        private static string[] Files(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        /// <summary>
        /// The expected file set: every name in FormServer.Forms with .oft appended, sorted the
        /// same way as Files.
        /// </summary>
        private static string[] FormFiles
        {
            get { return FormServer.Forms.Select(f => f + ".oft").OrderBy(n => n).ToArray(); }
        }

        [Fact]
        public void SilentJob_DownloadsToTheCacheFolderAndPublishesAllForms()
        {
            using (var server = new FormServer())
            {
                // Mono reads the registry from MONO_REGISTRY_PATH as folders holding values.xml,
                // so this fake key hands the exe the server's URL as DownloadFormsService.
                string registry = Path.Combine(this.scratch, "registry");
                string key = Path.Combine(registry, "LocalMachine", "software", "wow6432node", "brabefen");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"),
                    "<values><value name=\"DownloadFormsService\" type=\"string\">" + server.Url + "</value></values>");
                // HOME decides where the per-user cache lands: under AppData/Roaming, as checked
                // after the run. The library folder receives the published forms.
                string home = Path.Combine(this.scratch, "home");
                string library = Path.Combine(this.scratch, "library");

                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FormsPublisher.exe");
                var psi = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false };
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
                // MONO_IOMAP=all lets Mono ignore case and separator differences, so Windows-style
                // paths used by the exe still resolve.
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                psi.EnvironmentVariables["HOME"] = home;
                psi.EnvironmentVariables["OUTLOOK_PERSONAL_FORMS"] = library;
                psi.EnvironmentVariables.Remove("DISPLAY"); // no window may open
                using (var p = Process.Start(psi))
                {
                    // A hung run is killed after 60 seconds, so the test fails with a timeout
                    // instead of blocking the suite. Exit code 0 is the only accepted result.
                    if (!p.WaitForExit(60000))
                    {
                        p.Kill();
                        throw new TimeoutException("FormsPublisher.exe did not end");
                    }
                    Assert.Equal(0, p.ExitCode);
                }

                Assert.Equal(FormFiles, Files(Path.Combine(home, "AppData", "Roaming", "Brabefen Software", "Archive Manager", "ADDINCACHE", "FormCache")));
                Assert.Equal(FormFiles, Files(library));
            }
        }

        [Fact]
        public void Downloader_AsksForEachFormAndSavesItAsNameOft_AMissingOneFails()
        {
            // The server offers every form except IPM.Task, so exactly one download fails and the
            // other seven succeed, as counted below.
            using (var server = new FormServer(FormServer.Forms.Where(f => f != "IPM.Task").ToArray()))
            {
                var lines = new List<string>();
                var downloader = new global::FormsPublisher.FormsDownloader(server.Url, this.scratch);
                // Each finished download raises DownloadedFinished with the status line as sender,
                // and its ToString text is collected here.
                downloader.DownloadedFinished += (sender, e) => lines.Add(sender.ToString());
                downloader.DoAction();

                Assert.Equal(FormFiles.Where(f => f != "IPM.Task.oft"), Files(this.scratch));
                // Checking Last ties the test to the download order: IPM.Task must be tried after
                // all the others.
                Assert.Equal("IPM.Task.oft download failed\n", lines.Last());
                Assert.Equal(7, lines.Count(l => l.EndsWith(".oft downloaded successfully\n")));
            }
        }

        [Fact]
        public void Publisher_PicksTheItemByFileName()
        {
            // Mail forms go through MailItem; an appointment template under a mail form's name is not a MailItem.
            File.Copy(Path.Combine(FormServer.Shipped, "IPM.Appointment.oft"), Path.Combine(this.scratch, "PamMessage.oft"));
            // The folder holds only these two files, so PamMessage.Post and IPM.Task have nothing
            // to publish and fail. The real appointment under its own name is the one success.
            File.Copy(Path.Combine(FormServer.Shipped, "IPM.Appointment.oft"), Path.Combine(this.scratch, "IPM.Appointment.oft"));
            string library = Path.Combine(this.scratch, "library");
            var lines = new List<string>();
            string before = Environment.GetEnvironmentVariable("OUTLOOK_PERSONAL_FORMS");
            // The library path is passed through this process-wide variable. The old value is
            // saved and restored in finally, so later tests see it unchanged.
            Environment.SetEnvironmentVariable("OUTLOOK_PERSONAL_FORMS", library);
            try
            {
                var publisher = new global::FormsPublisher.Publisher(this.scratch);
                publisher.PublishingFinished += (sender, e) => lines.Add(sender.ToString());
                publisher.DoAction();
            }
            finally
            {
                Environment.SetEnvironmentVariable("OUTLOOK_PERSONAL_FORMS", before);
            }

            // Only the appointment reaches the library. The mismatched PamMessage file fails and
            // writes nothing there.
            Assert.Equal(new[] { "IPM.Appointment.oft" }, Files(library));
            Assert.Contains("PamMessage.oft publishing failed\n", lines);
            Assert.Contains("PamMessage.Post.oft publishing failed\n", lines);
            Assert.Contains("IPM.Task.oft publishing failed\n", lines);
            Assert.Contains("IPM.Appointment.oft published succesfully\n", lines);
        }

        [Fact]
        public void WindowJob_InstallDownloadsAndPublishesThenCancelBecomesClose()
        {
            string folder = Path.Combine(this.scratch, "forms");
            string library = Path.Combine(this.scratch, "library");
            string log = null, cancelText = null;
            int windowThread = 0, changedOn = 0;
            string before = Environment.GetEnvironmentVariable("OUTLOOK_PERSONAL_FORMS");
            Environment.SetEnvironmentVariable("OUTLOOK_PERSONAL_FORMS", library);
            try
            {
                using (var server = new FormServer())
                {
                    // The window needs an STA thread with its own message loop (Application.Run).
                    // The test thread only waits on Join and reads the captured values afterwards.
                    var ui = new Thread(() =>
                    {
                        windowThread = Thread.CurrentThread.ManagedThreadId;
                        var form = new global::FormsPublisher.FormsPublisher();
                        Control Find(string name) => form.Controls.Find(name, true).Single();
                        // Records the thread on which the Cancel button's text changes, so the
                        // check after the run can show the change came through the window thread.
                        Find("w_bt_cancel").TextChanged += (s, e) => changedOn = Thread.CurrentThread.ManagedThreadId;
                        var deadline = DateTime.Now.AddSeconds(60);
                        // A WinForms timer ticks on the window thread. Every 200 ms it checks
                        // whether Cancel reads Close; once it does, or after 60 seconds, it stops,
                        // snapshots the log and button text, and closes the window.
                        var timer = new System.Windows.Forms.Timer { Interval = 200 };
                        timer.Tick += (s, e) =>
                        {
                            if (Find("w_bt_cancel").Text != "Close" && DateTime.Now < deadline)
                                return;
                            timer.Stop();
                            log = Find("richTextBox").Text;
                            cancelText = Find("w_bt_cancel").Text;
                            ((Button)Find("w_bt_cancel")).PerformClick();
                            form.Close(); // if Cancel did not close it, the test still ends
                        };
                        // Shown fires once the window is visible inside the running message loop.
                        // Filling the fields and clicking Install here starts the job from within
                        // that loop.
                        form.Shown += (s, e) =>
                        {
                            Find("w_tb_path").Text = folder;
                            Find("w_tb_serverName").Text = server.Host;
                            ((Button)Find("w_bt_install")).PerformClick();
                            timer.Start();
                        };
                        Application.Run(form);
                    });
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.Start();
                    // 90 seconds leaves room for the 60-second polling deadline plus shutdown. If
                    // the window never closes, the assert fails and the thread is left behind.
                    Assert.True(ui.Join(90000), "the window did not close");
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("OUTLOOK_PERSONAL_FORMS", before);
            }

            Assert.Equal("Close", cancelText);
            // The worker thread that publishes must not touch the window's controls itself.
            Assert.Equal(windowThread, changedOn);
            Assert.EndsWith("All forms done", log);
            // Every form must be logged as both downloaded and published. Both the chosen folder
            // and the library must then hold the full set.
            foreach (string form in FormServer.Forms)
            {
                Assert.Contains(form + ".oft downloaded successfully\n", log);
                Assert.Contains(form + ".oft published succesfully\n", log);
            }
            Assert.Equal(FormFiles, Files(folder));
            Assert.Equal(FormFiles, Files(library));
        }
    }
}
