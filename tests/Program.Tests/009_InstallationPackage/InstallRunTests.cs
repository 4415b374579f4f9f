using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using global::InstallationPackage;
using SYBEMEX.Installer;
using static Program.Tests.Installer.InstallationPackageTests;

namespace Program.Tests.Installer
{
    /// <summary>
    /// The pages after the Superuser page (HSM, search, firewall, summary) and the install run, on
    /// the real wizard in a child process (InstallationPackageTests' runner). The prerequisites page
    /// refuses Next here (no licence: that check stays in force) and the Superuser page cannot
    /// validate on Mono, so both are passed over the way the wizard moves, with what the Superuser
    /// page's Validate sets on success set in its place. The database connection page takes Next
    /// with SQL authentication on the SQL Server stand-in (002's fixture, as DatabaseInstallTests).
    /// </summary>
    [Collection("DB009_SERVER")]
    public class InstallRunTests : IClassFixture<Program.Tests.Part002.ArchiveDatabase>, IDisposable
    {
        readonly InstallationPackageTests host = new InstallationPackageTests();

        public InstallRunTests(Program.Tests.Part002.ArchiveDatabase db)
        {
            Environment.SetEnvironmentVariable("DB009_SERVER", "127.0.0.1," + db.Port);
        }

        public void Dispose() { host.Dispose(); }

        void Run(string scenario) { host.InChild(scenario, typeof(InstallRunTests)); }

        /// <summary>A setup that writes ran.txt beside itself and exits with the given code.</summary>
        static string Setup(string folder, string title, int exitCode)
        {
            string path = Path.Combine(Application.StartupPath, folder, "setup.exe");
            MakeExe(path, "Brabefen", title, "Archive " + title,
                "System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"ran.txt\"), \"ran\"); System.Environment.Exit(" + exitCode + ");");
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Start past the database connection page: express with the Files edition,
        /// or advanced with the given rows ticked.
        /// </summary>
        static InstallationWizard PastDatabasePage(MainPage page, params wizardProducts[] advanced)
        {
            var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
            ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
            Assert.Equal(wizardPages.InstallationType, Press(wizard, "buttonNext"));
            ((RadioButton)Find(wizard, advanced.Length > 0 ? "radioButtonAdvance" : "radioButtonBasic")).Checked = true;
            Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
            if (advanced.Length == 0)
                ((CheckBox)Find(wizard, "checkBoxFiles")).Checked = true;
            foreach (DataGridViewRow row in ((DataGridView)Find(wizard, "dataGridViewComponents")).Rows)
                row.Cells[0].Value = advanced.Contains((wizardProducts)row.Cells[1].Value);
            Assert.Equal(wizardPages.DatabaseEngine, Press(wizard, "buttonNext"));
            Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
            Assert.Equal(wizardPages.Superuser, DatabaseInstallTests.Advance(wizard));

            // What SuperUserPage.Validate sets on success.
            InstallationInfo info = wizard.InstallationInfo;
            info.SetPlainPassword("Secret-1");
            string password = Convert.ToBase64String(info.Password);
            var settings = new Dictionary<string, string> { { "ServiceUser", @"CORP\archiver" }, { "ServicePass", password }, { "SuperUserFull", @"CORP\archiver" }, { "SuperUserPass", password } };
            foreach (var setting in settings)
            {
                info.ChangeProductSetting(setting.Key, setting.Value);
                if (wizard.RequiredComponents.ContainsKey(wizardProducts.HSM))
                    info.ChangeHSMSetting(setting.Key, setting.Value);
            }
            info.UserName = @"CORP\archiver";
            wizard.SuperUser = new User();

            DatabaseInstallTests.Advance(wizard);
            DatabaseInstallTests.SignIn(wizard, "Secret-1");
            wizardPages next = Press(wizard, "buttonNext");
            lock (dialogs) Assert.True(next != wizardPages.DatabaseConnection, next + ": " + string.Join("\n", dialogs));
            return wizard;
        }

        static string[] Rows(InstallationWizard wizard)
        {
            return ((System.Windows.Forms.StatusReport)Find(wizard, "statusReport")).Items.Cast<System.Windows.Forms.StatusReportItem>()
                .Select(i => i.Result + " " + i.Title + ": " + i.Comment).ToArray();
        }

        static InstallationInfo Written(string folder)
        {
            return InstallationInfo.DeserializeClass(Path.Combine(folder, "installinfo.xml"));
        }

        // Job 1a: advanced, HSM and the Files edition: the page takes the store, the schema and the
        // edition's HSM server (Next refused while the server is empty); installinfo.xml carries them.
        [Fact]
        public void HsmPageAdvancedTakesStoreSchemaAndServer() { Run(nameof(HsmPageAdvancedScenario)); }

        public static void HsmPageAdvancedScenario()
        {
            string hsm = Setup("HSM", "HSM", 0);
            Setup("Files", "Files Edition", 0);
            string store = Path.Combine(Scratch, "store");
            WithMainPage(page =>
            {
                InstallationWizard wizard = PastDatabasePage(page, wizardProducts.HSM, wizardProducts.FilesEdition);
                Assert.Equal(wizardPages.HSM, Current(wizard));
                Assert.True(Find(wizard, "panelNewHSMRequiredInformation").Visible);
                var grid = (DataGridView)Find(wizard, "dataGridViewHSM");
                Assert.Equal(new object[] { wizardProducts.FilesEdition, "" }, new[] { grid[0, 0].Value, grid[1, 0].Value });
                Find(wizard, "textBoxHSMStorePath").Text = store;
                Find(wizard, "textBoxHSMStoreName").Text = "ArchStore";
                Find(wizard, "textBoxHSMSchemaName").Text = "ArchSchema";
                Assert.Equal(wizardPages.HSM, Press(wizard, "buttonNext"));
                Assert.Contains(dialogs, d => d.Contains("HSM server name"));
                grid[1, 0].Value = "hsmhost";
                Assert.Equal(wizardPages.Firewall, Press(wizard, "buttonNext"));
                Assert.Equal(wizardPages.Summary, Press(wizard, "buttonNext"));
                Assert.Equal(wizardPages.Installation, Press(wizard, "buttonNext"));
            });
            InstallationInfo info = Written(hsm);
            Assert.Equal(new[] { store, "ArchStore", "ArchSchema", "hsmhost", "HSM" },
                new[] { info.HsmStorePath, info.HsmStoreName, info.HsmSchemaName, info.GetProductSetting("HSMServer"), info.GetProductSetting("StoreType") });
        }

        // Job 1b: express with the Files edition: the server grid is hidden, and the page passes
        // with this machine as the edition's HSM server.
        [Fact]
        public void HsmPageExpressPasses() { Run(nameof(HsmPageExpressScenario)); }

        public static void HsmPageExpressScenario()
        {
            Setup("Files", "Files Edition", 0);
            WithMainPage(page =>
            {
                InstallationWizard wizard = PastDatabasePage(page);
                Assert.Equal(wizardPages.HSM, Current(wizard));
                Assert.False(Find(wizard, "dataGridViewHSM").Visible);
                Assert.Equal(wizardPages.Firewall, Press(wizard, "buttonNext"));
                Assert.Equal(Environment.MachineName, wizard.InstallationInfo.GetProductSetting("HSMServer"));
            });
        }

        // Job 2: the search, firewall and summary choices are on the summary page and in the
        // installinfo.xml beside each setup.
        [Fact]
        public void SearchFirewallSummaryReachTheSetups() { Run(nameof(SearchFirewallSummaryScenario)); }

        public static void SearchFirewallSummaryScenario()
        {
            string files = Setup("Files", "Files Edition", 0);
            string search = Setup("Fulltext", "Search", 0);
            string index = Path.Combine(Scratch, "index"), fileIndex = Path.Combine(Scratch, "fileindex"), cache = Path.Combine(Scratch, "cache");
            string summary = null;
            WithMainPage(page =>
            {
                InstallationWizard wizard = PastDatabasePage(page, wizardProducts.FilesEdition, wizardProducts.Search);
                Find(wizard, "textBoxHSMStorePath").Text = Scratch;
                ((DataGridView)Find(wizard, "dataGridViewHSM"))[1, 0].Value = "hsmhost";
                Assert.Equal(wizardPages.Fulltext, Press(wizard, "buttonNext"));
                Find(wizard, "txtSearchServer").Text = "searchhost";
                Find(wizard, "textBoxFTIndex").Text = index;
                Find(wizard, "textBoxFTIndexFiles").Text = fileIndex;
                Find(wizard, "textBoxSearchCache").Text = cache;
                Assert.Equal(wizardPages.Firewall, Press(wizard, "buttonNext"));
                ((CheckBox)Find(wizard, "checkBoxAllowFirewallExceptions")).Checked = false;
                Assert.Equal(wizardPages.Summary, Press(wizard, "buttonNext"));
                summary = Find(wizard, "textBoxSummary").Text;
                Assert.Equal(wizardPages.Installation, Press(wizard, "buttonNext"));
            });
            Assert.Contains("Search provider: PAMSEARCH", summary);
            Assert.Contains("Search cache folder: " + cache + " ", summary);
            Assert.Contains("Search index folder (Exchange Edition): " + index + " ", summary);
            Assert.Contains("Search index folder (Files Edition): " + fileIndex + " ", summary);
            foreach (string folder in new[] { files, search })
            {
                InstallationInfo info = Written(folder);
                Assert.Equal(new[] { index, cache, "Lucene", "False", "False" },
                    new[] { info.FullTextIndexPath, info.FullTextSearchCache, info.UseFullTextAs.ToString(), info.GetProductSetting("FirewallExceptionsEnabled"), info.GetHSMSetting("FirewallExceptionsEnabled") });
                Assert.Equal(new[] { "PAMSEARCH", index, fileIndex, cache },
                    new[] { "searchenginetype", "indexdir", "fileindexdir", "SearchCacheDB" }.Select(info.GetFulltextSetting).ToArray());
            }
        }

        // Job 3: the install run starts each required component's setup, shows its result on its
        // row (0 OK, another code an error, after which the run may go on; 3010, also OK, cannot be
        // an exit code on Linux), writes installinfo.xml to Resources and beside each setup, and
        // ends with Finish.
        [Fact]
        public void InstallRunStartsEachSetup() { Run(nameof(InstallRunScenario)); }

        public static void InstallRunScenario()
        {
            string files = Setup("Files", "Files Edition", 0);
            string search = Setup("Fulltext", "Search", 0);
            string web = Setup("ArchiveWeb", "ArchiveWeb", 5);
            string[] rows = null;
            WithMainPage(page =>
            {
                InstallationWizard wizard = PastDatabasePage(page);
                Assert.Equal(wizardPages.Firewall, Press(wizard, "buttonNext"));
                Assert.Equal(wizardPages.Summary, Press(wizard, "buttonNext"));
                Assert.Equal(wizardPages.Installation, Press(wizard, "buttonNext"));
                rows = Rows(wizard);
                Assert.Equal("Finish", Find(wizard, "buttonCancel").Text);
            });
            Assert.Contains("Success Archive Files Edition installation: Setup version 6.2.0 was succesfully installed", rows);
            Assert.Contains("Success Archive Search installation: Setup version 6.2.0 was succesfully installed", rows);
            Assert.Contains(rows, r => r.StartsWith("Error Archive ArchiveWeb installation: Archive ArchiveWeb installation has finished with an error (5)."));
            Assert.Contains(dialogs, d => d.Contains("Do you want to continue with installation process now?"));
            foreach (string folder in new[] { files, search, web })
            {
                Assert.True(File.Exists(Path.Combine(folder, "ran.txt")), folder);
                Assert.Equal(@"CORP\archiver", Written(folder).UserName);
            }
            Assert.Equal(@"CORP\archiver", Written(Path.Combine(Application.StartupPath, "Resources")).UserName);
        }

        // Rule: a script row of the install's script dialog that fails again after running shows
        // one error link, carrying the new report.
        [Fact]
        public void ScriptRowFailsAgainAfterRunning() { Run(nameof(ScriptRowFailsAgainAfterRunningScenario)); }

        public static void ScriptRowFailsAgainAfterRunningScenario()
        {
            using (var row = new global::InstallationPackage.Common.Wizard.ExecutionStatusRow())
            {
                foreach (string report in new[] { "first.html", "second.html" })
                {
                    row.SetStatus(global::InstallationPackage.Common.Wizard.ExecutionStatusRow.ScriptStatus.Running, null);
                    row.SetStatus(global::InstallationPackage.Common.Wizard.ExecutionStatusRow.ScriptStatus.Failed, report);
                }
                var link = (LinkLabel)Find(row, "linkLabelError");
                Assert.Equal("second.html", link.Links.Cast<LinkLabel.Link>().Single().LinkData);
            }
        }
    }
}
