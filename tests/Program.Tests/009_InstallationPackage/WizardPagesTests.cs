/*
 * Drives the installation wizard's early pages through their real controls, one xUnit fact per
 * job, and each fact hands its scenario to a child process through the shared
 * InstallationPackageTests host. A scenario first creates setup executables with MakeExe where the
 * wizard looks for products. It then opens the wizard from the main page with WithMainPage and
 * Navigate, moves with Press and reads controls with Find. It checks the page that Press reports
 * and the messages collected in dialogs. Private helpers stand in for user input: Call fires
 * protected handlers, Tick edits grid cells, and Rows pumps messages before it reads the
 * prerequisite rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using global::InstallationPackage;
using SetupPrerequisites;
using SetupPrerequisites.ArchiveManagerPrerequisites;
using SYBEMEX.Installer;
using static Program.Tests.Installer.InstallationPackageTests;

namespace Program.Tests.Installer
{
    /// <summary>
    /// The wizard pages a user reaches before the database connection: the tab strip, Start,
    /// Installation type, Components, Database engine, Prerequisites and Superuser. Each job runs
    /// in a child process beside its own setups (InstallationPackageTests.InChild).
    /// </summary>
    public class WizardPagesTests : IDisposable
    {
        /// <summary>
        /// Each fact runs on its own instance of this class in xUnit, so every fact gets a fresh
        /// host, and Dispose passes cleanup on to that host.
        /// </summary>
        readonly InstallationPackageTests host = new InstallationPackageTests();

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// The scenario is passed by method name together with this class, and the host's InChild
        /// runs that static method in a child process.
        /// </summary>
        void InChild(string scenario)
        {
            host.InChild(scenario, typeof(WizardPagesTests));
        }

        static void Call(Control control, string method, EventArgs e)
        {
            // The lookup asks for a non-public instance method whose single parameter is exactly
            // the runtime type of e, so OnMouseDown(MouseEventArgs) is found and the handler runs
            // as if real input had arrived. If no such method exists, GetMethod returns null and
            // Invoke throws, which fails the test.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
            // Pumping the queue lets messages posted by the handler run before the caller asserts
            // on the page.
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks each tab of the strip where it is drawn (the control under the point takes the
        /// click, as on screen) and presses the keys that switch tabs: the page must stay.
        /// </summary>
        static void TryTabStrip(InstallationWizard wizard)
        {
            var tabs = (TabControl)Find(wizard, "tabControlBase");
            // Every click and key below is compared against this page, which is read before any
            // input.
            wizardPages page = Current(wizard);
            for (int i = 0; i < tabs.TabCount; i++)
            {
                // Only the part of a tab inside the control can be clicked.
                Rectangle tab = Rectangle.Intersect(tabs.GetTabRect(i), tabs.ClientRectangle);
                // A tab that lies wholly outside the client area has an empty intersection and
                // cannot be clicked, so it is skipped.
                if (tab.IsEmpty) continue;
                // The click lands at the centre of the visible part: a visible tab at (2,2) of
                // size 80×20 is clicked at (42,12).
                Point point = new Point(tab.X + tab.Width / 2, tab.Y + tab.Height / 2);
                // If a child control covers that point, the child gets the event, as it would on
                // screen; otherwise the TabControl itself does.
                Control target = tabs.GetChildAtPoint(point) ?? tabs;
                // Mouse coordinates must be relative to the target, so a child's Left and Top are
                // subtracted: with a child at Left 0 and Top 10, point (42,12) becomes (0-based)
                // (42,2).
                var click = new MouseEventArgs(MouseButtons.Left, 1, point.X - (target == tabs ? 0 : target.Left), point.Y - (target == tabs ? 0 : target.Top), 0);
                Call(target, "OnMouseDown", click);
                Call(target, "OnMouseUp", click);
                Assert.Equal(page, Current(wizard));
            }
            // These are the keys that usually move between tabs: Ctrl+Tab forward and back,
            // Ctrl+PageDown and PageUp, Home, End and the arrows.
            foreach (Keys key in new[] { Keys.Control | Keys.Tab, Keys.Control | Keys.Shift | Keys.Tab, Keys.Control | Keys.PageDown, Keys.Control | Keys.PageUp, Keys.Home, Keys.End, Keys.Left, Keys.Right })
            {
                // The key, modifiers included, goes straight to the TabControl's OnKeyDown, so
                // focus plays no part.
                Call(tabs, "OnKeyDown", new KeyEventArgs(key));
                Assert.Equal(page, Current(wizard));
            }
        }

        /// <summary>The wizard on its Prerequisites page, express with the given editions.</summary>
        internal static InstallationWizard ToPrerequisitesPage(MainPage page, bool files, bool exchange)
        {
            // Navigate activates the installation link on the main page and returns the wizard
            // form that opens.
            var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
            ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
            // With the agreement accepted, this leaves Start; the resulting page is not checked
            // here, because the next Press proves the path.
            Press(wizard, "buttonNext");
            // The installation type is left at its default, which the assertion shows leads to the
            // express Components page.
            Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
            ((CheckBox)Find(wizard, "checkBoxFiles")).Checked = files;
            ((CheckBox)Find(wizard, "checkBoxExchange")).Checked = exchange;
            // This keeps the preselected database engine.
            Press(wizard, "buttonNext");
            Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
            return wizard;
        }

        /// <summary>Ticks or clears a component row's checkbox as a user's click does: an edit of the cell.</summary>
        static void Tick(InstallationWizard wizard, wizardProducts product, bool value)
        {
            // Component rows are found by the value in their Product cell, so the row order in the
            // grid does not matter.
            var grid = (DataGridView)Find(wizard, "dataGridViewComponents");
            // Single throws when no row, or more than one row, holds the product; column 0 is the
            // checkbox cell.
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (wizardProducts)r.Cells["Product"].Value == product).Cells[0];
            // BeginEdit returns false when the cell cannot be edited, for example when it is
            // read-only, and the message then says so.
            Assert.True(grid.BeginEdit(false), "the checkbox cell takes no edit");
            ((IDataGridViewEditingCell)grid.CurrentCell).EditingCellFormattedValue = value;
            // EndEdit commits the edit, and only then do the page's cell-change handlers see the
            // new tick.
            grid.EndEdit();
        }

        static List<PrerequisiteItem> Rows(InstallationWizard wizard)
        {
            var rows = new List<PrerequisiteItem>();
            // The rows are read from the prerequisites control that is hosted on the wizard.
            var control = (PrerequisitesControl)Find(wizard, "prerequisitesControl");
            // Twenty passes give queued checks and row updates a chance to run and report before
            // the rows are read.
            for (int i = 0; i < 20; i++) Application.DoEvents();
            // The control is enumerated by hand and each element is cast, so anything other than a
            // PrerequisiteItem throws InvalidCastException.
            for (var e = control.GetEnumerator(); e.MoveNext();) rows.Add((PrerequisiteItem)e.Current);
            return rows;
        }

        /// <summary>
        /// This puts a setup.exe in both the Files and HSM folders under the startup path, so both
        /// products are on offer in the wizard.
        /// </summary>
        static void SetupFilesAndHsm()
        {
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            MakeExe(Path.Combine(Application.StartupPath, "HSM", "setup.exe"), "Brabefen", "Storage Manager HSM", "Storage Manager");
        }

        // Job 1: no click or key on the tab strip changes the page, on any page up to
        // Prerequisites; there the licence row stays failed and Next is refused as before.
        [Fact]
        public void TabStripChangesNoPage() { InChild(nameof(TabStripChangesNoPageScenario)); }

        public static void TabStripChangesNoPageScenario()
        {
            // Only the Files setup is present, which is the only product this job selects.
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            WithMainPage(page =>
            {
                var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
                // The tab strip is tried on Start while the agreement is still unaccepted, and
                // again after each Next below.
                TryTabStrip(wizard);
                ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
                Assert.Equal(wizardPages.InstallationType, Press(wizard, "buttonNext"));
                TryTabStrip(wizard);
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
                TryTabStrip(wizard);
                ((CheckBox)Find(wizard, "checkBoxFiles")).Checked = true;
                ((CheckBox)Find(wizard, "checkBoxExchange")).Checked = false;
                Assert.Equal(wizardPages.DatabaseEngine, Press(wizard, "buttonNext"));
                TryTabStrip(wizard);
                Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
                TryTabStrip(wizard);
                // Exactly one licence row must exist, since Single throws on none or several.
                LicenseChecker licence = Rows(wizard).OfType<LicenseChecker>().Single();
                // No licence has been entered, so the row must report failure with the invalid-key
                // message.
                Assert.Equal(CheckStatus.Failed, licence.Status);
                Assert.StartsWith("Invalid license key detected", licence.Text);
                // A failed critical row keeps Next on Prerequisites, and the refusal shows up as a
                // dialog message.
                Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
                Assert.Contains(dialogs, d => d.Contains("A required prerequisite is missing"));
            });
        }

        // Job 2: Start refuses Next until the agreement is accepted; the installation type page
        // sets the components page out for express (two edition checkboxes) or advanced (a grid).
        [Fact]
        public void StartAndInstallationType() { InChild(nameof(StartAndInstallationTypeScenario)); }

        public static void StartAndInstallationTypeScenario()
        {
            SetupFilesAndHsm();
            WithMainPage(page =>
            {
                var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
                // Next without accepting the agreement must leave the wizard on Start and show the
                // agreement message.
                Assert.Equal(wizardPages.Start, Press(wizard, "buttonNext"));
                Assert.Contains(dialogs, d => d.Contains("(EULA) has to be accepted"));
                ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
                Assert.Equal(wizardPages.InstallationType, Press(wizard, "buttonNext"));
                ((RadioButton)Find(wizard, "radioButtonAdvance")).Checked = true;
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
                // Choosing advanced clears BasicInstallation, and the Components page then shows
                // the grid instead of the edition checkboxes.
                Assert.False(wizard.InstallationInfo.BasicInstallation);
                Assert.True(Find(wizard, "dataGridViewComponents").Visible);
                Assert.False(Find(wizard, "checkBoxFiles").Visible);
                // Back returns to the type page, so the express layout can be checked on the same
                // wizard.
                Assert.Equal(wizardPages.InstallationType, Press(wizard, "buttonBack"));
                ((RadioButton)Find(wizard, "radioButtonBasic")).Checked = true;
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
                Assert.True(wizard.InstallationInfo.BasicInstallation);
                Assert.False(Find(wizard, "dataGridViewComponents").Visible);
                Assert.True(Find(wizard, "checkBoxFiles").Visible && Find(wizard, "checkBoxExchange").Visible);
            });
        }

        // Job 3: on a new system the advanced grid takes a tick and Next requires that component;
        // express mode requires the one edition ticked, and each edition checkbox change reaches
        // the page (the licence checkbox is enabled only while something is selected).
        [Fact]
        public void ComponentsAdvancedAndExpress() { InChild(nameof(ComponentsAdvancedAndExpressScenario)); }

        public static void ComponentsAdvancedAndExpressScenario()
        {
            SetupFilesAndHsm();
            WithMainPage(page =>
            {
                var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
                ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
                Press(wizard, "buttonNext");
                ((RadioButton)Find(wizard, "radioButtonAdvance")).Checked = true;
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
                // Only HSM is ticked, and RequiredComponents, which is keyed by product, must hold
                // HSM and leave out FilesEdition.
                Tick(wizard, wizardProducts.HSM, true);
                Assert.Equal(wizardPages.DatabaseEngine, Press(wizard, "buttonNext"));
                Assert.Contains(wizardProducts.HSM, wizard.RequiredComponents.Keys);
                Assert.DoesNotContain(wizardProducts.FilesEdition, wizard.RequiredComponents.Keys);

                // The first Back returns to Components and the second to InstallationType.
                Press(wizard, "buttonBack");
                Assert.Equal(wizardPages.InstallationType, Press(wizard, "buttonBack"));
                ((RadioButton)Find(wizard, "radioButtonBasic")).Checked = true;
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
                var accept = (CheckBox)Find(wizard, "checkBoxAcceptLicense");
                ((CheckBox)Find(wizard, "checkBoxExchange")).Checked = false;
                Assert.False(accept.Enabled);
                ((CheckBox)Find(wizard, "checkBoxFiles")).Checked = true;
                // Ticking Files selects an edition again, and the page enables the accept checkbox
                // at once.
                Assert.True(accept.Enabled);
                Assert.Equal(wizardPages.DatabaseEngine, Press(wizard, "buttonNext"));
                // The keys are compared in order: express Files requires FilesEdition first, then
                // Auditing, then Users.
                Assert.Equal(new[] { wizardProducts.FilesEdition, wizardProducts.Auditing, wizardProducts.Users }, wizard.RequiredComponents.Keys.ToArray());
            });
        }

        // Job 4: Database engine; Prerequisites rows follow the components, a failed critical row
        // refuses Next, "Validate your license" opens 001's wizard and its proxy dialog, a failure
        // left by rows of an earlier selection does not hold the next one, and the VC++ Install
        // updates its row; Superuser's input checks, and on Mono a valid DOMAIN\user ends in the
        // page's own question and failure message.
        [Fact]
        public void EnginePrerequisitesAndSuperuser() { InChild(nameof(EnginePrerequisitesAndSuperuserScenario)); }

        public static void EnginePrerequisitesAndSuperuserScenario()
        {
            SetupFilesAndHsm();
            // Three runtime setups are created under Install, with backslashes turned into the
            // platform separator so the same paths work on every system.
            foreach (string redist in new[] { @"VC 2005 MFC Update\x86\vcredist_x86.exe", @"VC 2010 Redist\x64\vcredist_x64.exe", @"VC 2010 Redist\x86\vcredist_x86.exe" })
                MakeExe(Path.Combine(Application.StartupPath, "Install", redist.Replace('\\', Path.DirectorySeparatorChar)), "Microsoft", "VC++", "VC++");
            WithMainPage(page =>
            {
                var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
                ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
                Press(wizard, "buttonNext");
                ((RadioButton)Find(wizard, "radioButtonAdvance")).Checked = true;
                Press(wizard, "buttonNext");
                Tick(wizard, wizardProducts.FilesEdition, true);
                Assert.Equal(wizardPages.DatabaseEngine, Press(wizard, "buttonNext"));
                // MSSQL is preselected and is recorded as the DatabaseType once the page is left.
                Assert.True(((RadioButton)Find(wizard, "radioButtonMSSQL")).Checked);
                Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
                Assert.Equal("MSSQL", wizard.InstallationInfo.DatabaseType);
                List<PrerequisiteItem> rows = Rows(wizard);
                // The row types are checked in order; the Files edition adds the IIS and licence
                // rows to the base checks.
                Assert.Equal(new[] { typeof(NETChecker), typeof(IISChecker), typeof(MDACChecker), typeof(RedistributableChecker), typeof(LicenseChecker) }, rows.Select(r => r.GetType()).ToArray());
                Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
                Assert.Contains(dialogs, d => d.Contains("A required prerequisite is missing"));

                // The licence wizard stays open until its proxy button has been pressed.
                bool proxyPressed = false;
                // While the proxy button has not been pressed, any form whose title ends in
                // License wizard stays open, so the timer below can reach it.
                keepOpen = f => !proxyPressed && f.Text.EndsWith("License wizard");
                // A Windows Forms timer ticks on the UI thread inside the modal loop of the
                // licence wizard, so it can press the proxy button while PerformClick below has
                // not returned.
                using (var timer = new Timer { Interval = 10 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form licenceWizard = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text.EndsWith("License wizard"));
                        // proxyPressed makes the timer press the proxy button only once and then
                        // lets the wizard close.
                        if (licenceWizard == null || proxyPressed) return;
                        proxyPressed = true;
                        ((Button)Find(licenceWizard, "proxyButton")).PerformClick();
                    };
                    timer.Start();
                    var licence = rows.OfType<LicenseChecker>().Single();
                    ((Button)Find(licence, "buttonValidate")).PerformClick();
                    // Both the licence wizard and its proxy dialog must have appeared, yet the
                    // licence row stays failed, because no key was entered.
                    Assert.Contains(dialogs, d => d.Contains("License wizard"));
                    Assert.Contains(dialogs, d => d.Contains("Proxy settings"));
                    Assert.Equal(CheckStatus.Failed, licence.Status);
                }

                // Back leaves Prerequisites for DatabaseEngine, and the second Back reaches
                // Components.
                Press(wizard, "buttonBack");
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonBack"));
                Tick(wizard, wizardProducts.FilesEdition, false);
                Tick(wizard, wizardProducts.HSM, true);
                Press(wizard, "buttonNext");
                Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
                rows = Rows(wizard);
                // With only HSM selected, the IIS and licence rows are gone, and Next at the end
                // shows that the earlier failed licence row no longer blocks the wizard.
                Assert.Equal(new[] { typeof(NETChecker), typeof(MDACChecker), typeof(RedistributableChecker) }, rows.Select(r => r.GetType()).ToArray());
                // Index 2 is the redistributable row, per the order asserted just above.
                var redistributable = (RedistributableChecker)rows[2];
                Assert.Equal(CheckStatus.Failed, redistributable.Status);
                ((Button)Find(redistributable, "buttonInstall")).PerformClick();
                Assert.Equal(CheckStatus.Success, redistributable.Status);
                Assert.Equal("Visual C++ Redistributable Package was detected.", redistributable.Text);

                Assert.Equal(wizardPages.Superuser, Press(wizard, "buttonNext"));
                // Each entry holds the user name, the password, the confirmation and a fragment of
                // the expected message. Empty names, names without a domain, mismatched passwords
                // and forbidden characters are refused, while the last entry passes the checks and
                // reaches account creation.
                var checks = new[]
                {
                    new[] { "", "a", "a", "Please enter the superuser name" },
                    new[] { "root", "a", "a", "Invalid format of superuser name." },
                    new[] { @"DOMAIN\user", "a", "b", "Please check the superuser password" },
                    new[] { @"DOM(AIN\user", "a", "a", "cannot contain any of the following characters" },
                    new[] { @"DOMAIN\user", "a", "a", "Failed to create user account." },
                };
                foreach (string[] check in checks)
                {
                    Find(wizard, "textBoxUser").Text = check[0];
                    Find(wizard, "textBoxPassword").Text = check[1];
                    Find(wizard, "textBoxPassword2").Text = check[2];
                    // Every entry, the valid one included, must leave the wizard on Superuser.
                    Assert.Equal(wizardPages.Superuser, Press(wizard, "buttonNext"));
                    Assert.Contains(dialogs, d => d.Contains(check[3]));
                }
                // For the valid name, the page first asks whether to create the missing account
                // and then reports that creating it failed.
                Assert.Contains(dialogs, d => d.Contains("does not exist. Would you like to create it"));
            });
        }

        // Rule: a prerequisite row's Details link opens its link.
        [Fact]
        public void PrerequisiteDetailsLinkOpensItsLink() { InChild(nameof(PrerequisiteDetailsLinkOpensItsLinkScenario)); }

        public static void PrerequisiteDetailsLinkOpensItsLinkScenario()
        {
            string tool = Path.Combine(Scratch, "details", "details.exe");
            // The extra source makes the tool write ran.txt next to itself, so the test can tell
            // that the tool was started.
            MakeExe(tool, "Brabefen", "Details", "Details", "System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"ran.txt\"), \"ran\");");
            // LinkURL points at the tool, and the row is disposed after the click.
            using (var item = new PrerequisiteItem { LinkURL = tool })
            {
                var link = (LinkLabel)Find(item, "linkLabel1");
                // The click is raised on the label's first link, as a user's click would raise it.
                Call(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
            }
            string ran = Path.Combine(Path.GetDirectoryName(tool), "ran.txt");
            // The tool runs as a separate process, so the file is polled up to 100 times at 100
            // ms, about ten seconds, before the test fails.
            for (int i = 0; i < 100 && !File.Exists(ran); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(ran), "the Details link started nothing");
        }

        // Rule: a check run again sees what was installed since. The VC++ row fails while its
        // runtimes are missing; once they are installed, the next check of the same row passes.
        [Fact]
        public void PrerequisiteRecheckFindsInstalledRuntimes() { InChild(nameof(PrerequisiteRecheckFindsInstalledRuntimesScenario)); }

        public static void PrerequisiteRecheckFindsInstalledRuntimesScenario()
        {
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            WithMainPage(page =>
            {
                var wizard = ToPrerequisitesPage(page, true, false);
                // Without the runtimes' registry entries, the row starts out failed.
                var redistributable = Rows(wizard).OfType<RedistributableChecker>().Single();
                Assert.Equal(CheckStatus.Failed, redistributable.Status);

                // The Files edition's runtimes, as their setups register them.
                var runtimes = new Dictionary<string, string>
                {
                    { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5FCE6D76-F5DC-37AB-B2B8-22AB8CEDB1D4}", null },
                    { @"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64", "v10.0.40219.01" },
                    { @"SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86", "v10.0.40219.01" },
                    { @"SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x64", "v12.0.21005.01" },
                };
                // CreateSubKey opens or creates each key under HKEY_LOCAL_MACHINE; the uninstall
                // entry needs only to exist, while the others also get a Version value.
                foreach (var runtime in runtimes)
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(runtime.Key))
                        if (runtime.Value != null) key.SetValue("Version", runtime.Value);
                ((PrerequisitesControl)Find(wizard, "prerequisitesControl")).ForceCheck();
                // The same row object must come back, so the recheck updates the row in place.
                Assert.Same(redistributable, Rows(wizard).OfType<RedistributableChecker>().Single());
                Assert.Equal("Visual C++ Redistributable Package was detected.", redistributable.Text);
                Assert.Equal(CheckStatus.Success, redistributable.Status);
            });
        }

        // Rule: the prerequisites control, given another product list, reports its validation
        // once every row of the new list has reported, the licence row included.
        [Fact]
        public void PrerequisitesReloadValidatesAfterEveryRow() { InChild(nameof(PrerequisitesReloadValidatesAfterEveryRowScenario)); }

        public static void PrerequisitesReloadValidatesAfterEveryRowScenario()
        {
            using (var form = new Form())
            {
                // The control is hosted on a shown form, so its handle exists and its
                // message-based work can run.
                var control = new PrerequisitesControl { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                form.Show();
                // A first HSM list is loaded, checked and pumped, so that its reports are finished
                // before the handler is attached.
                control.InitializePlugins(new List<wizardProducts> { wizardProducts.HSM }, "MSSQL");
                control.ForceCheck();
                for (int i = 0; i < 20; i++) Application.DoEvents();

                var rows = new List<PrerequisiteItem>();
                var allReported = new List<bool>();
                // On each validation report, the handler records whether every row of the new list
                // has set its Text.
                control.PrerequisitesValidated += (s, e) => allReported.Add(rows.All(r => r.Text != ""));
                control.InitializePlugins(new List<wizardProducts> { wizardProducts.FilesEdition }, "MSSQL");
                // The new rows are collected right after the reload and before pumping, so that
                // the handler sees them once reports arrive.
                for (var r = control.GetEnumerator(); r.MoveNext();) rows.Add((PrerequisiteItem)r.Current);
                for (int i = 0; i < 20; i++) Application.DoEvents();
                Assert.Contains(rows, r => r is LicenseChecker);
                // Exactly one report must arrive, and by then every row, the licence row included,
                // must have reported.
                Assert.Equal(new[] { true }, allReported);
            }
        }

        // Rule: opened with no password in memory, the Superuser page fills both password boxes
        // with the password an earlier validation stored (ServicePass), not with its stored form.
        [Fact]
        public void SuperuserPageTakesTheStoredPassword() { InChild(nameof(SuperuserPageTakesTheStoredPasswordScenario)); }

        public static void SuperuserPageTakesTheStoredPasswordScenario()
        {
            SetupFilesAndHsm();
            // What an earlier validation saved, without the password bytes.
            var saved = new InstallationInfo();
            // The plain password goes into Password, and its Base64 form is saved as the
            // ServicePass setting.
            saved.SetPlainPassword("Secret-1");
            saved.UserName = @"CORP\archiver";
            saved.ChangeProductSetting("ServiceUser", @"CORP\archiver");
            saved.ChangeProductSetting("ServicePass", Convert.ToBase64String(saved.Password));
            // Clearing Password leaves ServicePass as the only source from which the page can
            // recover the password.
            saved.Password = new byte[0];
            // The info is written to Resources/installinfo.xml under the startup path, where the
            // wizard loads it when it starts.
            InstallationInfo.SerializeClass(Path.Combine(Application.StartupPath, "Resources", "installinfo.xml"), saved);
            WithMainPage(page =>
            {
                var wizard = ToPrerequisitesPage(page, true, false);
                // Advance moves the wizard from Prerequisites on to the Superuser page.
                Assert.Equal(wizardPages.Superuser, DatabaseInstallTests.Advance(wizard));
                // Both password boxes must hold the plain password, not the Base64 setting.
                Assert.Equal(new[] { @"CORP\archiver", "Secret-1", "Secret-1" },
                    new[] { Find(wizard, "textBoxUser").Text, Find(wizard, "textBoxPassword").Text, Find(wizard, "textBoxPassword2").Text });
            });
        }
    }
}
