/*
 * Drives the setup-time licence paths of SetupLicenseManager end to end, against the machine
 * registry and the real WinForms dialogs: the setup check with no key and with an old-style key,
 * the new-key wizard through syntax check, online refusal, offline request and an unsigned
 * response, and the proxy dialog keeping stored settings. Every test expects the licence server to
 * refuse the connection, and asserts that nothing gets stored. Each test instance removes the
 * licence registry key (and empty parents) before and after it runs, and Dispose restores the
 * static logger strategy that the tests replace. The dialog tests run a script on an STA thread
 * where a WinForms timer ticks inside the dialog's message loop, finds controls by name, clicks
 * them and finally closes the dialog, which lets the thread end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Brabefen.Licensing.Archive;
using Brabefen.Licensing.Archive.GUI;
using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.LicenseServer.Service;
using Brabefen.Licensing.Logging;
using Brabefen.Licensing.Storage;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests.Part001
{
    /// <summary>
    /// Collects the lines written to a log channel.
    /// </summary>
    sealed class ListLog : ILogMethods
    {
        /// <summary>
        /// Every write locks Lines, so lines added from more than one thread cannot corrupt the
        /// list; readers in the tests only look after the work is done.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public void Write(string message) { lock (Lines) Lines.Add(message); }
        public void Write(string message, Exception ex) { lock (Lines) Lines.Add(message + " " + ex); }
        /// <summary>
        /// Formats first and then goes through Write, so it takes the same lock.
        /// </summary>
        public void WriteFormat(string format, params object[] args) { Write(string.Format(format, args)); }
    }

    /// <summary>
    /// The three jobs, started as the installer's LicenseChecker starts them (product 466, File64Bit storage).
    /// The windows run in the shared window collection: open windows are process-wide and the 002 tests close others.
    /// </summary>
    [Collection("Windows in this process")]
    public class LicensingJobTests : IDisposable
    {
        /// <summary>
        /// The HKLM key where File64Bit storage keeps the licence; LicenseStored reads LicenseKey2
        /// under it, and the old-style test writes LicenseKey here.
        /// </summary>
        const string LicenseKeyPath = @"SOFTWARE\Brabefen\fsaPAM\License";
        // Syntax only: no licence stands behind it.
        const string SyntaxKey = "00466-TESTA-TESTB-TESTC-TESTD";

        /// <summary>
        /// Cleaning before the test, not only after, keeps a key left by an earlier aborted run
        /// from deciding the stored-licence assertions.
        /// </summary>
        public LicensingJobTests() { Cleanup(); }

        public void Dispose()
        {
            Cleanup();
            // Logger is static, so without this reset later tests would keep writing into this
            // test's ListLog; errors and messages go back to trace output and the second channel
            // stays empty.
            Logger.SetStrategy(new TraceLog(LogTypes.Error), new EmptyLog(), new TraceLog(LogTypes.Message));
        }

        static void Cleanup()
        {
            // With false as the second argument, a missing key is no error.
            Registry.LocalMachine.DeleteSubKeyTree(LicenseKeyPath, false);
            // the parents too, when nothing else is left in them
            foreach (string parent in new[] { @"SOFTWARE\Brabefen\fsaPAM", @"SOFTWARE\Brabefen" })
            {
                // Walks from the inner parent outward and stops at the first one that is missing
                // or still holds a subkey or a value; if fsaPAM still has another subkey, neither
                // it nor the outer key is deleted.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(parent))
                    if (key == null || key.SubKeyCount > 0 || key.ValueCount > 0) return;
                Registry.LocalMachine.DeleteSubKey(parent, false);
            }
        }

        static SetupLicenseManager NewManager()
        {
            return new SetupLicenseManager(466, "pamuser", "pw", "https://license.vendor.example/license/licenseservice.asmx", false, "8.1.0.5",
                                           "http://www.vendor.example/OfflineActivation", DialogStyle.OfflineActivation, StorageSettings.File64Bit, "GB");
        }

        static bool LicenseStored()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicenseKeyPath))
                return key != null && key.GetValue("LicenseKey2") != null;
        }

        /// <summary>
        /// Runs script on an STA thread with a WinForms timer ticking in the dialog's loop; the dialog must close within a minute.
        /// </summary>
        static void OnUiThread(Action<System.Windows.Forms.Timer> script)
        {
            // Carries an exception from the UI thread back to this one; it is rethrown, wrapped,
            // only after a successful join.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // The timer is made on the STA thread, so its Tick is raised by that thread's
                    // message loop, the one the dialog runs; disposing it once the script returns
                    // stops it.
                    using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                        script(timer);
                }
                catch (Exception ex) { error = ex; }
            });
            // As a background thread, a dialog that never closes does not keep the test process
            // alive after the join has timed out.
            thread.IsBackground = true;
            // WinForms dialogs need a single-threaded apartment, and the state must be set before
            // Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the window did not close");
            if (error != null) throw new Exception("window thread failed", error);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; Single throws unless exactly one control has the name,
            // so a renamed or duplicated control fails the test at once.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void SetupCheck_RefusesWithoutKeyAndWithOldKeyAfterTheServerRefuses()
        {
            DateTime maintenance;
            string message;
            var log = new ListLog();

            SetupLicenseManager empty = NewManager();
            // Set after the manager is built, so log collects what the check writes rather than
            // what the constructor writes.
            Logger.SetStrategy(log, new EmptyLog(), new EmptyLog());
            Assert.False(empty.CheckLicenseForSetup(false, IntPtr.Zero, out maintenance, out message));
            Assert.Equal("License key not set.", message);
            Assert.Equal(DateTime.MinValue, maintenance);
            // With no key the check refuses before any server call, which is why no WebException
            // is logged.
            Assert.DoesNotContain(log.Lines, l => l.Contains("WebException"));

            // An old-style key alone makes the check try to convert it through the server; the
            // refused connection turns into the revalidation message, and nothing is written to
            // LicenseKey2.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LicenseKeyPath))
                key.SetValue("LicenseKey", SyntaxKey);
            SetupLicenseManager old = NewManager();
            Logger.SetStrategy(log, new EmptyLog(), new EmptyLog());
            Assert.False(old.CheckLicenseForSetup(false, IntPtr.Zero, out maintenance, out message));
            Assert.Equal("Failed to convert old style license key, revalidation needed.", message);
            // The list already holds the first check's lines; that is harmless here because the
            // earlier assertion proved none of them contains WebException.
            Assert.Contains(log.Lines, l => l.StartsWith("LicenseManager error >> SynchronizeLicense") && l.Contains("WebException") && l.Contains("refused"));
            Assert.False(LicenseStored());
        }

        [Fact]
        public void Wizard_ChecksKeySyntaxShowsRefusalAndOfflineRequestAndRefusesUnsignedResponse()
        {
            SetupLicenseManager manager = NewManager();
            var seen = new List<string>();
            string request = null;
            bool offlinePageShown = false;
            OnUiThread(timer =>
            {
                // Counts only the ticks on which the wizard was visible; ticks before it appears
                // return early without advancing.
                int step = 0;
                timer.Tick += (s, e) =>
                {
                    var wizard = Application.OpenForms.OfType<LicenseNewKeyWizard>().FirstOrDefault(f => f.Visible);
                    if (wizard == null) return;
                    Label status = Find<Label>(wizard, "statusLabel");
                    try
                    {
                        switch (step++)
                        {
                            case 0:
                                // A well-formed key for product 465 is stopped by the product
                                // check, so the status shows that message and the wizard stays on
                                // the key page.
                                Find<TextBox>(wizard, "keyBox").Text = "00465-TESTA-TESTB-TESTC-TESTD";
                                Find<Button>(wizard, "nextButton").PerformClick();
                                seen.Add(status.Text);
                                // The key for 466 passes the syntax check, and the online
                                // activation that follows is refused by the server.
                                Find<TextBox>(wizard, "keyBox").Text = SyntaxKey;
                                Find<Button>(wizard, "nextButton").PerformClick();
                                seen.Add(status.Text);
                                Find<RadioButton>(wizard, "offlineRadio").Checked = true;
                                Find<Button>(wizard, "nextButton").PerformClick();
                                break;
                            case 1:
                                // Runs on a later tick, so the offline page shown by the last Next
                                // click has been laid out before it is read.
                                offlinePageShown = Find<Panel>(wizard, "offlinePage").Visible;
                                request = Find<TextBox>(wizard, "requestBox").Text;
                                Find<TextBox>(wizard, "responseBox").Text = UnsignedResponse(SyntaxKey);
                                Find<Button>(wizard, "activateButton").PerformClick();
                                seen.Add(status.Text);
                                break;
                        }
                    }
                    finally
                    {
                        // After case 1 step is 2, so the timer stops and the wizard closes, ending
                        // the loop in which LicenseWizardProvider keeps this thread.
                        if (step > 1) { timer.Stop(); wizard.Close(); }
                    }
                };
                timer.Start();
                // This call holds the thread in the wizard's message loop until the wizard closes;
                // the ticks run inside that loop.
                manager.LicenseWizardProvider(IntPtr.Zero);
            });

            Assert.Equal("The license key is not valid for this product.", seen[0]);
            Assert.Contains("refused", seen[1]);
            Assert.True(offlinePageShown);
            // The request box holds base64 of the serialized LicenseInfoRequest; the key in it has
            // its dashes removed, so 00466-TESTA-… compares as 00466TESTA….
            LicenseInfoRequest sent = (LicenseInfoRequest)new XmlSerializer(typeof(LicenseInfoRequest))
                .Deserialize(new MemoryStream(Convert.FromBase64String(request)));
            Assert.Equal(SyntaxKey.Replace("-", ""), sent.Key);
            Assert.Equal(466, sent.ProductCode);
            Assert.Equal("8.1.0.5", sent.ProductVersion);
            Assert.Equal("The offline activation response is not signed by the license service.", seen[2]);
            Assert.False(LicenseStored());
            // Besides nothing being stored, the manager itself must report no valid licence after
            // the refused activation.
            Assert.False(manager.GetLicenseInformation().IsValid);
        }

        [Fact]
        public void ProxyDialog_ShowsStoredSettingsAndKeepsThemWhenTheServerRefusesTheNewOnes()
        {
            // Stores old settings as secure data in the licence key's ProxySettings value before
            // the manager is built, so both the manager and the dialog start from them.
            var storage = new RegistryDataStorage(StorageSettings.File64Bit.LicenseRegKeyName, "ProxySettings", true);
            new ServerProxySettings(storage, true, "old.proxy.example", 8080, "olduser", "oldpass").Save();
            SetupLicenseManager manager = NewManager();
            string shown = null, status = null;
            DialogResult result = DialogResult.None;
            OnUiThread(timer =>
            {
                using (Form dlg = DialogProvider.CreateProxySetupDialog(manager))
                {
                    timer.Tick += (s, e) =>
                    {
                        // Stopped first, so the script runs exactly once even though ShowDialog
                        // keeps the loop going until Close.
                        timer.Stop();
                        shown = Find<TextBox>(dlg, "serverBox").Text + ":" + Find<TextBox>(dlg, "portBox").Text;
                        Find<TextBox>(dlg, "serverBox").Text = "new.proxy.example";
                        Find<TextBox>(dlg, "portBox").Text = "3128";
                        // Saving sends the new settings to the server, which refuses; the dialog
                        // must then keep the previous ones and say so.
                        Find<Button>(dlg, "saveButton").PerformClick();
                        status = Find<Label>(dlg, "statusLabel").Text;
                        dlg.Close();
                    };
                    timer.Start();
                    result = dlg.ShowDialog();
                }
            });

            Assert.Equal("old.proxy.example:8080", shown);
            Assert.Contains("previous settings are kept", status);
            Assert.NotEqual(DialogResult.OK, result);
            // Both the manager's view and a fresh read of the registry must still show the old
            // server and port.
            Assert.Equal("old.proxy.example", manager.GetLicenseProxy().Server);
            var stored = new ServerProxySettings(new RegistryDataStorage(StorageSettings.File64Bit.LicenseRegKeyName, "ProxySettings", true));
            Assert.Equal("old.proxy.example", stored.Server);
            Assert.Equal(8080, stored.Port);
        }

        /// <summary>
        /// An offline activation response for the key, without the licence service's signature.
        /// </summary>
        internal static string UnsignedResponse(string key)
        {
            // Everything except the signature is a valid-looking perpetual licence for product
            // 466; the signature field is filled with zero bytes, not with one made by the licence
            // service, so only the signature check can refuse it.
            var response = new LicenseInfoResponse
            {
                License = new LicenseData { Key = key, ProductCode = 466, Type = Brabefen.Licensing.LicenseServer.Service.LicenseType.Perpetual, Status = Brabefen.Licensing.LicenseServer.Service.LicenseStatus.Registered, LicensedData = -1, MaxAllowedSetupVersion = "99.0.0.0" },
                Updated = DateTime.UtcNow,
                Signature = Convert.ToBase64String(new byte[128])
            };
            var sb = new StringWriter();
            new XmlSerializer(typeof(LicenseInfoResponse)).Serialize(sb, response);
            // Wrapped like the request the wizard produces: serialized XML, as UTF-8 bytes, in
            // base64.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
        }
    }
}
