/*
 * Exercises the installer's main page and wizard. Most facts call InChild, which compiles a small
 * driver exe into a scratch app folder and starts it under mono; the driver loads this test
 * assembly and invokes one public static scenario by name. Inside the child, WithMainPage shows
 * MainPage on an STA thread. A timer there records the text of every other visible form in the
 * static dialogs list and answers it, while the script reaches private controls through Field,
 * Find, Click and Navigate. The script-splitting fact runs in the test process itself.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using global::InstallationPackage;
using global::InstallationPackage.Common.Wizard;
using SYBEMEX.Installer;

namespace Program.Tests.Installer
{
    /// <summary>
    /// The installer looks for its setups beside its own exe (Application.StartupPath), so each
    /// window job runs in a child process whose exe lies in a scratch folder: a small driver that
    /// calls one of the public static scenarios below. The child has its own registry and the
    /// scratch folder as working folder, and two minutes.
    /// </summary>
    public class InstallationPackageTests : IDisposable
    {
        /// <summary>
        /// Created per test instance in the constructor. Inside the child this folder is the
        /// working directory, which is how the static scenarios find it through Scratch.
        /// </summary>
        readonly string scratch = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static, so each child process starts with it empty. The window thread's timer adds to
        /// it, and scenarios search it with Contains after a message box should have appeared.
        /// </summary>
        internal static readonly List<string> dialogs = new List<string>();
        /// <summary>A dialog the answerer leaves open for the script to work in.</summary>
        internal static Predicate<Form> keepOpen = f => false;

        public InstallationPackageTests()
        {
            Directory.CreateDirectory(scratch);
        }

        public void Dispose()
        {
            Directory.Delete(scratch, true);
        }

        /// <summary>
        /// Only meaningful inside the child: InChild sets the working directory to the scratch
        /// folder, and static scenarios have no instance field to read it from.
        /// </summary>
        internal static string Scratch { get { return Environment.CurrentDirectory; } }

        internal void InChild(string scenario, Type scenarios = null)
        {
            // The driver gets its own folder because the child's Application.StartupPath is that
            // folder, and scenarios place their fake setups beside it.
            string app = Path.Combine(scratch, "app");
            string driver = Path.Combine(app, "driver.exe");
            Directory.CreateDirectory(app);
            // The driver's arguments are the test assembly path, the type name and the method
            // name. Its AssemblyResolve hook loads dependencies from the test assembly's folder,
            // trying .dll before .exe. Any exception, including the invocation wrapper around a
            // failed assert, is printed and gives exit code 1.
            string source = "using System; using System.IO; using System.Reflection;" +
                "class D { [STAThread] static int Main(string[] a) {" +
                " string bin = Path.GetDirectoryName(a[0]);" +
                " AppDomain.CurrentDomain.AssemblyResolve += (s, e) => { string f = Path.Combine(bin, new AssemblyName(e.Name).Name);" +
                "  return File.Exists(f + \".dll\") ? Assembly.LoadFrom(f + \".dll\") : File.Exists(f + \".exe\") ? Assembly.LoadFrom(f + \".exe\") : null; };" +
                " try { Assembly.LoadFrom(a[0]).GetType(a[1]).GetMethod(a[2]).Invoke(null, null); return 0; }" +
                " catch (Exception ex) { Console.WriteLine(ex); return 1; } } }";
            // The compiler writes the driver to disk; any compile error fails the test with the
            // joined error texts as the message.
            CompilerResults result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = driver }, source);
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));

            // CodeBase is a file URI, and LocalPath turns it into a path. The type defaults to
            // this class, and the scenario name is passed unquoted, so it must contain no spaces.
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2} {3}", driver, new Uri(typeof(InstallationPackageTests).Assembly.CodeBase).LocalPath, (scenarios ?? typeof(InstallationPackageTests)).FullName, scenario))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = scratch
            };
            // Every child gets a fresh registry under its own scratch folder, so keys seeded by
            // one scenario never reach another.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(scratch, "registry");
            using (Process child = Process.Start(info))
            {
                // Output is read asynchronously from the start, so a full pipe cannot stall the
                // child and the text is still available after a kill.
                Task<string> output = child.StandardOutput.ReadToEndAsync();
                if (!child.WaitForExit(120000))
                {
                    // Mono writes the child's thread stacks to its output on SIGQUIT.
                    Process.Start("kill", "-QUIT " + child.Id).WaitForExit();
                    // The pause gives mono time to write the thread stacks before the kill, so the
                    // timeout message that follows contains them.
                    System.Threading.Thread.Sleep(3000);
                    child.Kill();
                    Assert.True(false, scenario + " timed out\n" + output.Result);
                }
                // Only exit code 0 passes; otherwise the driver's printed exception becomes the
                // assert message.
                Assert.True(child.ExitCode == 0, output.Result);
            }
        }

        /// <summary>A tiny .NET exe whose version resource carries the given company, title and product.</summary>
        internal static void MakeExe(string path, string company, string title, string product, string body = "")
        {
            // The file and informational versions are fixed, so every generated exe reports 6.2.0.
            // The setup discovery and components grid checks rely on that value.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string source = "using System.Reflection;" +
                $"[assembly: AssemblyCompany(\"{company}\")][assembly: AssemblyTitle(\"{title}\")][assembly: AssemblyProduct(\"{product}\")]" +
                "[assembly: AssemblyFileVersion(\"6.2.0.0\")][assembly: AssemblyInformationalVersion(\"6.2.0\")]" +
                "class P { static void Main(string[] a) { " + body + " } }";
            CompilerResults result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = path }, source);
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
        }

        /// <summary>An exe that writes its arguments to ran.txt beside itself.</summary>
        static void MakeMarkerExe(string path)
        {
            // The body joins the exe's arguments after "ran ", so a start with no arguments leaves
            // exactly "ran " in ran.txt.
            MakeExe(path, "Brabefen", "Tool", "Tool",
                "System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"ran.txt\"), \"ran \" + string.Join(\" \", a));");
        }

        internal static void SeedInstalled(wizardProducts product, string name, string version, string location)
        {
            // Writes DisplayName, DisplayVersion and InstallLocation under the product's key from
            // Tools.MSIInstallerIdentifier, in the child's scratch registry, so the main page sees
            // the product as installed.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Tools.MSIInstallerIdentifier[product]))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("DisplayVersion", version);
                key.SetValue("InstallLocation", location);
            }
        }

        internal static T Field<T>(object owner, string name)
        {
            // Reads an instance field by name, public or not. A wrong name makes GetField return
            // null and this line throw NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        static void Click(Control control)
        {
            // Calls the protected OnClick directly because Labels have no PerformClick. DoEvents
            // then runs anything the click posted to the message queue.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        internal static Control Find(Control root, string name)
        {
            // Searches all descendants. Single throws unless exactly one control has that name.
            return root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Opens the main page on its own UI thread, runs script, then closes it. Message boxes are
        /// recorded by text and answered (Yes when offered); the script dialog is left to the script.
        /// Two minutes at most.
        /// </summary>
        internal static void WithMainPage(Action<MainPage> script)
        {
            Exception error = null;
            // An exception on the window thread, such as a failed assert in script, is caught
            // there and rethrown on the calling thread after Join, wrapped.
            var thread = new Thread(() =>
            {
                try
                {
                    var page = new MainPage();
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        timer.Tick += (s, e) =>
                        {
                            // ToList copies OpenForms first, because answering a form closes it
                            // and would change the collection during the loop.
                            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                            {
                                // The script dialog closes itself when its run succeeds.
                                if (f == page || !f.Visible || f is ExecScriptsWizard || keepOpen(f)) continue;
                                // Mono's message box draws its text itself and keeps it in a private field.
                                string text = f.Text + " " + string.Join(" ", f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                                    .Where(fi => fi.FieldType == typeof(string)).Select(fi => fi.GetValue(f)));
                                lock (dialogs) dialogs.Add(text);
                                // The ampersand mnemonic is stripped before comparing, so "&Yes"
                                // matches. A form without a Yes button is simply closed.
                                Button yes = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                                if (yes != null) yes.PerformClick(); else f.Close();
                            }
                        };
                        timer.Start();
                        page.Show();
                        Application.DoEvents();
                        // The script runs on the window thread between timer ticks. Message boxes
                        // it opens block inside their own loop, where the timer still ticks and
                        // answers them.
                        script(page);
                        page._closeConfirmation = false;
                        // The script may already have closed the page, as Cancel does in the
                        // wizard scenario, hence the IsDisposed check.
                        if (!page.IsDisposed) page.Close();
                        page.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // A background thread cannot keep the child alive after a Join timeout, so the process
            // still exits and reports the failure.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "window thread timed out");
            if (error != null) throw new Exception("window thread failed", error);
        }

        static Control Panel(MainPage page)
        {
            // The container holds exactly one control, the panel on display. Single throws if
            // navigation leaves none or more than one.
            return Field<Panel>(page, "panelContainer").Controls.Cast<Control>().Single();
        }

        internal static Control Navigate(MainPage page, string label)
        {
            // label names a private MainPage menu field; clicking it replaces the panel in the
            // container, which is then returned.
            Click(Field<Control>(page, label));
            return Panel(page);
        }

        // Job 1: the main page opens, and each menu entry opens its panel.
        [Fact]
        public void MainPageMenuOpensEachPanel() { InChild(nameof(MainPageMenuOpensEachPanelScenario)); }

        public static void MainPageMenuOpensEachPanelScenario()
        {
            // Placing an additional setup in Others is what the test pairs with labelSetup being
            // visible and opening the setup panel.
            MakeExe(Path.Combine(Application.StartupPath, "Others", "pst.exe"), "Brabefen", "PST Gatherer", "PST Gatherer");
            WithMainPage(page =>
            {
                Assert.IsType<WelcomeWizardControl>(Panel(page));
                Assert.IsType<PlanningWizardControl>(Navigate(page, "labelPlanning"));
                Assert.IsType<InstallationWizard>(Navigate(page, "labelInstallation"));
                Assert.IsType<ToolsWizardControl>(Navigate(page, "labelTools"));
                Assert.True(Field<Control>(page, "labelSetup").Visible);
                Assert.IsType<InstallationWizardControl>(Navigate(page, "labelSetup"));
                Assert.IsType<WelcomeWizardControl>(Navigate(page, "labelWelcome"));
            });
        }

        // Job 2: setups beside the exe are matched by company and keyword; additional setups are
        // listed under SETUPS with their icons.
        [Fact]
        public void SetupDiscovery() { InChild(nameof(SetupDiscoveryScenario)); }

        public static void SetupDiscoveryScenario()
        {
            // The Files setup and the HSM setup match by company and keyword, while search.exe
            // comes from another company and is ignored. That leaves the keys HSM and
            // FilesEdition, sorted by enum value.
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Archive Manager Files Edition Setup", "Archive Manager Files Edition");
            MakeExe(Path.Combine(Application.StartupPath, "HSM", "hsm setup.exe"), "Brabefen Software", "Storage Manager", "Storage Manager");
            MakeExe(Path.Combine(Application.StartupPath, "HSM", "search.exe"), "Other Corp", "Search", "Search");
            MakeExe(Path.Combine(Application.StartupPath, "Others", "pst.exe"), "Brabefen", "PST Gatherer", "PST Gatherer");
            WithMainPage(page =>
            {
                var setups = Field<Dictionary<wizardProducts, ComponentInformation>>(page, "setupComponents");
                Assert.Equal(new[] { wizardProducts.HSM, wizardProducts.FilesEdition }, setups.Keys.OrderBy(p => p).ToArray());
                Assert.Equal("Archive Manager Files Edition", setups[wizardProducts.FilesEdition].ProductName);
                Assert.Equal("6.2.0", setups[wizardProducts.FilesEdition].Version);
                Assert.EndsWith("hsm setup.exe", setups[wizardProducts.HSM].SetupPath);

                // The setup panel lists the Others exe as a single SmallSetupItem, carrying its
                // product name and an icon taken from the file.
                var item = Navigate(page, "labelSetup").Controls.Find("panelSmallSetups", true).Single().Controls.OfType<SmallSetupItem>().Single();
                Assert.Equal("PST Gatherer", item.SetupProductName);
                Assert.NotNull(item.SetupIcon);
            });
        }

        // Job 3: installed components come from the uninstall keys, the product's registry values
        // and its config file, and the wizard's components grid shows them.
        [Fact]
        public void InstalledComponentsAreReadAndShown() { InChild(nameof(InstalledComponentsAreReadAndShownScenario)); }

        public static void InstalledComponentsAreReadAndShownScenario()
        {
            // Both folders lie under Scratch, the child's working folder, so the scratch folder is
            // deleted with everything else afterwards.
            string exchangeDir = Path.Combine(Scratch, "Exchange");
            string imapDir = Path.Combine(Scratch, "IMAP");
            Directory.CreateDirectory(imapDir);
            SeedInstalled(wizardProducts.ExchangeEdition, "Archive Manager Exchange Edition", "6.1.0", exchangeDir);
            SeedInstalled(wizardProducts.IMAP, "Universal Access", "6.0.5", imapDir);
            // The ExchangeEdition database values come from this registry key; the connection
            // string is split into server and catalog, as checked below.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryReflection.PAM4exchangeRegistryDatabase))
            {
                key.SetValue("PamDBConnectionString", "Provider=sqloledb;Data Source=dbhost;Initial Catalog=EXPAM;Integrated Security=SSPI");
                key.SetValue("PamDBSchema", "dbo");
                key.SetValue("PamDBVersion", "6.1.0.12");
            }
            // The IMAP values come from the product's exe config file in its install folder. The
            // expected values show the schema taken from User and the provider sqloledb, though
            // neither is set here.
            File.WriteAllText(Path.Combine(imapDir, "IMAPServerArchiveManager.exe.config"),
                "<configuration><appSettings><add key='DataBaseType' value='SqlServer'/>" +
                "<add key='SqlServerConnectionString' value='Data Source=imaphost;Initial Catalog=IMAPDB;Integrated Security=SSPI'/>" +
                "<add key='User' value='imapuser'/></appSettings></configuration>");
            // A setup beside the installer gives the grid row its new version, 6.2.0, next to the
            // installed 6.1.0.
            MakeExe(Path.Combine(Application.StartupPath, "Exchange", "setup.exe"), "Brabefen", "Exchange Edition", "Archive Manager Exchange Edition");

            WithMainPage(page =>
            {
                var installed = Field<Dictionary<wizardProducts, ComponentInformation>>(page, "installedComponents");
                ComponentInformation exchange = installed[wizardProducts.ExchangeEdition];
                Assert.Equal(new[] { "6.1.0", exchangeDir, "dbhost", "EXPAM", "dbo", "6.1.0.12" },
                    new[] { exchange.Version, exchange.InstallPath, exchange.DatabaseServer, exchange.DatabaseName, exchange.DatabaseSchema, exchange.DatabaseVersion });
                ComponentInformation imap = installed[wizardProducts.IMAP];
                Assert.Equal(new[] { "imaphost", "IMAPDB", "imapuser", "imapuser", "sqloledb" },
                    new[] { imap.DatabaseServer, imap.DatabaseName, imap.DatabaseAccount, imap.DatabaseSchema, imap.DatabaseProvider });
                // The Users (multi-tenant) database follows the edition.
                Assert.Equal("EXPAM", installed[wizardProducts.Users].DatabaseName);

                // With the licence accepted, Next leads to the components grid while a product is
                // installed. The single row is checked in its first, second, fourth and fifth
                // cells.
                var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
                ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
                ((Button)Find(wizard, "buttonNext")).PerformClick();
                Application.DoEvents();
                var grid = (DataGridView)Find(wizard, "dataGridViewComponents");
                Assert.True(grid.Visible);
                DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single();
                Assert.Equal(new object[] { true, wizardProducts.ExchangeEdition, "6.2.0", "6.1.0" },
                    new[] { row.Cells[0].Value, row.Cells[1].Value, row.Cells[3].Value, row.Cells[4].Value });
            });
        }

        // Job 4: the configuration tool link is enabled when the tool is found and starts it; Post
        // Installation Tasks starts LaunchTools.exe from the Exchange edition's install folder.
        [Fact]
        public void ToolsStartConfigurationAndLaunchTools() { InChild(nameof(ToolsStartConfigurationAndLaunchToolsScenario)); }

        public static void ToolsStartConfigurationAndLaunchToolsScenario()
        {
            string exchangeDir = Path.Combine(Scratch, "Exchange");
            // LaunchTools must lie under the ExchangeEdition install location seeded next, in
            // Tools/LaunchTools.
            string launchTools = Path.Combine(exchangeDir, "Tools", "LaunchTools", "LaunchTools.exe");
            MakeMarkerExe(launchTools);
            SeedInstalled(wizardProducts.ExchangeEdition, "Archive Manager Exchange Edition", "6.1.0", exchangeDir);
            // Mono has no Common Files folder, so the tool's path is relative to the working folder (Scratch).
            string config = Path.Combine(Scratch, "PAM", "PAMConfig", "PamConfig.exe");
            MakeMarkerExe(config);
            WithMainPage(page =>
            {
                Control tools = Navigate(page, "labelTools");
                Assert.True(Find(tools, "labelPAMConfig").Enabled, "configuration tool link");
                Assert.True(Find(tools, "labelLaunchTools").Enabled, "launch tools link");
                // Each click starts one marker exe with no arguments; the ran.txt checks after the
                // window closes prove both actually started.
                Click(Find(tools, "labelPAMConfig"));
                Click(Find(tools, "labelLaunchTools"));
                File.Delete(config);
                // Going to another panel and back rebuilds the tools panel, so the link's Enabled
                // state is worked out again after the exe is deleted.
                Navigate(page, "labelWelcome");
                Assert.False(Find(Navigate(page, "labelTools"), "labelPAMConfig").Enabled);
            });
            Assert.Equal("ran ", File.ReadAllText(Path.Combine(Path.GetDirectoryName(config), "ran.txt")));
            Assert.Equal("ran ", File.ReadAllText(Path.Combine(Path.GetDirectoryName(launchTools), "ran.txt")));
        }

        internal static wizardPages Current(InstallationWizard wizard)
        {
            // The selected tab is a WizardTabPage that carries the wizardPages value of its page.
            return ((WizardTabPage)((TabControl)Find(wizard, "tabControlBase")).SelectedTab).PamInstallationPage;
        }

        internal static wizardPages Press(InstallationWizard wizard, string button)
        {
            ((Button)Find(wizard, button)).PerformClick();
            // DoEvents runs the page change the click started before the selected tab is read.
            Application.DoEvents();
            return Current(wizard);
        }

        // Job 5: Next, Back and Cancel move through the pages in the main page's order; Next is
        // refused while a page does not validate.
        [Fact]
        public void WizardNextBackCancel() { InChild(nameof(WizardNextBackCancelScenario)); }

        public static void WizardNextBackCancelScenario()
        {
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            bool closed = false;
            WithMainPage(page =>
            {
                var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
                Assert.Equal(wizardPages.Start, Current(wizard));
                // Without the licence accepted, Next stays on Start, and the timer records the
                // EULA message box that appears.
                Assert.Equal(wizardPages.Start, Press(wizard, "buttonNext"));
                Assert.Contains(dialogs, d => d.Contains("EULA"));
                ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
                Assert.Equal(wizardPages.InstallationType, Press(wizard, "buttonNext"));
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
                ((CheckBox)Find(wizard, "checkBoxFiles")).Checked = true;
                ((CheckBox)Find(wizard, "checkBoxExchange")).Checked = false;
                // Nothing installed yet: the database engine page follows.
                Assert.Equal(wizardPages.DatabaseEngine, Press(wizard, "buttonNext"));
                // Choosing only the Files edition makes Auditing and Users required as well, in
                // this order.
                Assert.Equal(new[] { wizardProducts.FilesEdition, wizardProducts.Auditing, wizardProducts.Users }, wizard.RequiredComponents.Keys.ToArray());
                Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
                // Once past the engine page, FilesEdition is the only main setup product; Back
                // then walks every page in reverse.
                Assert.Equal(new[] { wizardProducts.FilesEdition }, wizard.MainSetupProducts.ToArray());
                Assert.Equal(wizardPages.DatabaseEngine, Press(wizard, "buttonBack"));
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonBack"));
                Assert.Equal(wizardPages.InstallationType, Press(wizard, "buttonBack"));
                Assert.Equal(wizardPages.Start, Press(wizard, "buttonBack"));
                // Cancel asks for confirmation in a message box. The timer answers Yes, the main
                // page closes, and the handler sets closed.
                page.FormClosed += (s, e) => closed = true;
                ((Button)Find(wizard, "buttonCancel")).PerformClick();
                Application.DoEvents();
            });
            Assert.True(closed);
            Assert.Contains(dialogs, d => d.Contains("Are you sure you want to cancel"));
        }

        // Rule: once a component is installed, the installation type and database engine pages are
        // left out, and the component page follows the start page.
        [Fact]
        public void InstalledSystemSkipsTypeAndEnginePages() { InChild(nameof(InstalledSystemSkipsTypeAndEnginePagesScenario)); }

        public static void InstalledSystemSkipsTypeAndEnginePagesScenario()
        {
            // A seeded HSM install makes this a non-base installation: Next from Start jumps
            // straight to Components, and the engine page is removed from the tabs.
            SeedInstalled(wizardProducts.HSM, "Storage Manager", "6.0.0", Path.Combine(Scratch, "HSM"));
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            WithMainPage(page =>
            {
                var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
                ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
                Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
                Assert.False(wizard.isBaseInstallation);
                Assert.DoesNotContain(((TabControl)Find(wizard, "tabControlBase")).TabPages.Cast<WizardTabPage>(), p => p.PamInstallationPage == wizardPages.DatabaseEngine);
                Assert.Equal(wizardPages.Start, Press(wizard, "buttonBack"));
            });
        }

        // Rule: script files are split at GO lines, with the install tokens replaced.
        [Fact]
        public void ScriptSectionsAreSplitAndTokensReplaced()
        {
            string script = Path.Combine(scratch, "1.sql");
            // Two GO lines of either case, with a blank line between, give two sections; the empty
            // stretch between them is dropped. The leading comment gives the first section its
            // Action, _TABLEOWNER_ becomes the schema, and _HSMSCHEMAID_ becomes -1.
            File.WriteAllText(script, "-- create table\r\nCREATE TABLE _TABLEOWNER_.T (ID INT)\r\nGO\r\n\r\ngo\r\nINSERT INTO _TABLEOWNER_.T VALUES (_HSMSCHEMAID_)\r\n");
            var page = new InstallPage(new WizardTabPage());
            ScriptSectionList[] lists = page.GetScriptText(new ComponentInformation(wizardProducts.FilesEdition) { DatabaseSchema = "arch" }, new[] { script }, scratch);
            ScriptSectionList list = lists.Single();
            Assert.Equal(2, list.Count);
            Assert.Equal("create table", list[0].Action);
            Assert.Equal("-- create table\r\nCREATE TABLE arch.T (ID INT)", list[0].Text);
            Assert.Equal("INSERT INTO arch.T VALUES (-1)", list[1].Text.Trim());
        }

        // Rule: on a 32-bit Windows (no ProgramFiles(x86) variable) where the product's folders
        // are not installed yet, the Common Files folder is the system's own.
        [Fact]
        public void CommonFilesWithoutProgramFilesX86() { InChild(nameof(CommonFilesWithoutProgramFilesX86Scenario)); }

        public static void CommonFilesWithoutProgramFilesX86Scenario()
        {
            // Clearing the variable inside the child affects only that process, and CommonFiles
            // and MultiTenantFolderPath must then both equal the system folder.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            Assert.Equal(common, global::InstallationPackage.Common.SpecialTools.CommonFiles);
            Assert.Equal(common, global::InstallationPackage.Common.SpecialTools.MultiTenantFolderPath);
        }

        // Rule: the install run's DCOM step grants the superuser and NETWORK SERVICE launch and
        // access rights in the machine's DCOM defaults (HKLM SOFTWARE\Microsoft\Ole).
        [Fact]
        public void DcomRightsAreWrittenToTheOleKey() { InChild(nameof(DcomRightsAreWrittenToTheOleKeyScenario)); }

        public static void DcomRightsAreWrittenToTheOleKeyScenario()
        {
            // The Ole key is created first in the child's scratch registry, so the two SetDCOM
            // calls have a key to write into.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Ole").Dispose();
            Assert.True(SysInternals.SetDCOMAccess("LOCAL SERVICE"));
            Assert.True(SysInternals.SetDCOMLaunch("LOCAL SERVICE"));
            using (RegistryKey ole = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Ole"))
            {
                foreach (string value in new[] { "DefaultAccessPermission", "DefaultLaunchPermission" })
                {
                    // Each value holds a binary security descriptor. Its DACL must list exactly
                    // these four SIDs, in this order.
                    var descriptor = new System.Security.AccessControl.RawSecurityDescriptor((byte[])ole.GetValue(value), 0);
                    Assert.Equal(new[] { "S-1-5-10", "S-1-5-18", "S-1-5-19", "S-1-5-20" },
                        descriptor.DiscretionaryAcl.Cast<System.Security.AccessControl.CommonAce>().Select(a => a.SecurityIdentifier.Value).ToArray());
                }
            }
        }
    }
}
