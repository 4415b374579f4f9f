using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Microsoft.Win32;
using Xunit;
using global::InstallationPackage;
using global::InstallationPackage.Common;
using global::InstallationPackage.Common.Wizard;
using Program.Tests.Part002;
using SYBEMEX.Installer;
using static Program.Tests.Installer.InstallationPackageTests;

namespace Program.Tests.Installer
{
    /// <summary>
    /// The installer's database jobs on the SQL Server stand-in (started as 002's fixture starts it;
    /// its address reaches the child process in DB009_SERVER). Each job runs in a child process as in
    /// InstallationPackageTests. On Mono no user passes the Superuser page (no domain look-up) and
    /// without a licence key the licence prerequisite fails, so the wizard is moved over those two
    /// pages as its Next does after a successful check, with what the Superuser check sets.
    /// </summary>
    [Collection("DB009_SERVER")]
    public class DatabaseInstallTests
    {
        /// <summary>Runs the scenario in a child process with a SQL Server stand-in of its own.</summary>
        static void InChild(string scenario)
        {
            using (var db = new ArchiveDatabase())
            using (var installer = new InstallationPackageTests())
            {
                Environment.SetEnvironmentVariable("DB009_SERVER", "127.0.0.1," + db.Port);
                installer.InChild(scenario, typeof(DatabaseInstallTests));
            }
        }

        static string Server { get { return Environment.GetEnvironmentVariable("DB009_SERVER"); } }

        static List<object[]> Query(string database, string sql, string user = "sa", string password = "x")
        {
            var rows = new List<object[]>();
            using (var c = new SqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Pooling=false", Server, database, user, password)))
            using (var cmd = new SqlCommand(sql, c))
            {
                c.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>The wizard's own move to the next page, as Next makes it once the page is valid.</summary>
        internal static wizardPages Advance(InstallationWizard wizard)
        {
            MethodInfo index = typeof(InstallationWizard).GetMethod("GetPageIndex", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo set = typeof(InstallationWizard).GetMethod("SetCurrentTabPage", BindingFlags.Instance | BindingFlags.NonPublic);
            set.Invoke(wizard, new object[] { (int)index.Invoke(wizard, new object[] { Current(wizard) }) + 1, true });
            Application.DoEvents();
            return Current(wizard);
        }

        /// <summary>From the start page to the database connection page of a new system with the given editions.</summary>
        static InstallationWizard ToDatabasePage(MainPage page, bool files, bool exchange)
        {
            var wizard = WizardPagesTests.ToPrerequisitesPage(page, files, exchange);
            Assert.Equal(wizardPages.Superuser, Advance(wizard));
            // What SuperUserPage.Validate sets when the account is found.
            wizard.InstallationInfo.SetPlainPassword("Secret1");
            wizard.InstallationInfo.UserName = @"TESTDOM\archadmin";
            wizard.InstallationInfo.ChangeProductSetting("SuperUserFull", @"TESTDOM\archadmin");
            wizard.SuperUser = new User();
            Assert.Equal(wizardPages.DatabaseConnection, Advance(wizard));
            return wizard;
        }

        /// <summary>The grid row of an edited property, as PropertyValueChanged reports it.</summary>
        sealed class Edit : GridItem
        {
            readonly string label;
            readonly object value;
            readonly PropertyDescriptor descriptor;

            public Edit(string label, object value, PropertyDescriptor descriptor) { this.label = label; this.value = value; this.descriptor = descriptor; }
            public override GridItemCollection GridItems { get { return null; } }
            public override GridItemType GridItemType { get { return GridItemType.Property; } }
            public override string Label { get { return label; } }
            public override GridItem Parent { get { return null; } }
            public override PropertyDescriptor PropertyDescriptor { get { return descriptor; } }
            public override object Value { get { return value; } }
            public override bool Select() { return false; }
        }

        /// <summary>Enters a value in the database property grid as the grid does: sets the shown object's property and raises PropertyValueChanged.</summary>
        static void Type(InstallationWizard wizard, string label, string value)
        {
            var grid = (PropertyGrid)Find(wizard, "propertyGridDB");
            PropertyDescriptor property = TypeDescriptor.GetProperties(grid.SelectedObject)[label];
            object old = property.GetValue(grid.SelectedObject);
            property.SetValue(grid.SelectedObject, value);
            typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new PropertyValueChangedEventArgs(new Edit(label, value, property), old) });
            Application.DoEvents();
        }

        internal static void SignIn(InstallationWizard wizard, string password)
        {
            Type(wizard, "Authentication", "SQL Server Authentication");
            Type(wizard, "ServerName", Server);
            Type(wizard, "UserLogin", "archadmin");
            Type(wizard, "Password", password);
        }

        // Job 1: on a new system the page lists the required components with their default
        // database names; Next creates the databases, the login and its user, and goes on.
        [Fact]
        public void DatabasePageCreatesMissingDatabases() { InChild(nameof(DatabasePageCreatesMissingDatabasesScenario)); }

        public static void DatabasePageCreatesMissingDatabasesScenario()
        {
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            WithMainPage(page =>
            {
                InstallationWizard wizard = ToDatabasePage(page, true, false);
                var grid = (DataGridView)Find(wizard, "dataGridViewDB");
                Assert.Equal(new[] { "FilesEdition MAMFILE", "Auditing MAMAUDIT", "Users MAMUSER" },
                    grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[3].Value + " " + wizard.RequiredComponents[(wizardProducts)r.Cells[3].Value].DatabaseName));

                SignIn(wizard, "Secret1");
                wizardPages next = Press(wizard, "buttonNext");
                lock (dialogs) Assert.True(next == wizardPages.HSM, next + ": " + string.Join("\n", dialogs));
            });
            Assert.Equal(new[] { "MAMAUDIT", "MAMFILE", "MAMUSER" }, Query("master", "SELECT name FROM sys.databases WHERE name LIKE 'MAM%' ORDER BY name").Select(r => (string)r[0]));
            Assert.Single(Query("master", "SELECT name FROM sys.server_principals WHERE name = 'archadmin'"));
            // The login that made the databases owns them: its user there is dbo.
            Assert.Equal("dbo", Query("MAMFILE", "SELECT dp.name FROM sys.database_principals dp JOIN sys.server_principals sp ON sp.sid = dp.sid WHERE sp.name = 'archadmin'").Single()[0]);
        }
    
        // Job 1: a mistake the page checks (a wrong password) gets its message and Next is refused;
        // an existing database below compatibility level 100 is listed, Yes raises it, and the page
        // goes on, with the installer's login made a user of that database.
        [Fact]
        public void DatabasePageChecksPasswordAndCompatibilityLevel() { InChild(nameof(DatabasePageChecksPasswordAndCompatibilityLevelScenario)); }

        public static void DatabasePageChecksPasswordAndCompatibilityLevelScenario()
        {
            Query("master", "CREATE LOGIN archadmin WITH PASSWORD = 'Secret1'");
            Query("master", "CREATE DATABASE MAMFILE; ALTER DATABASE MAMFILE SET COMPATIBILITY_LEVEL = 90");
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            WithMainPage(page =>
            {
                InstallationWizard wizard = ToDatabasePage(page, true, false);
                SignIn(wizard, "Wrong1");
                Assert.Equal(wizardPages.DatabaseConnection, Press(wizard, "buttonNext"));
                lock (dialogs) Assert.Contains(dialogs, d => d.Contains("Test connection failed for specified components. Login failed for user 'archadmin'."));

                Type(wizard, "Password", "Secret1");
                wizardPages next = Press(wizard, "buttonNext");
                lock (dialogs) Assert.True(next == wizardPages.HSM, next + ": " + string.Join("\n", dialogs));
                lock (dialogs) Assert.Contains("Database compatibility level", dialogs.Last());
            });
            // Only the database below 100 was listed and changed; the new ones keep their level.
            Assert.Equal(new[] { "MAMAUDIT 160", "MAMFILE 100", "MAMUSER 160" },
                Query("master", "SELECT name, compatibility_level FROM sys.databases WHERE name LIKE 'MAM%' ORDER BY name").Select(r => r[0] + " " + r[1]));
            Assert.Equal(new object[] { "archadmin", "dbo" }, Query("MAMFILE", "SELECT name, default_schema_name FROM sys.database_principals WHERE name = 'archadmin'").Single());
        }

        // Job 2: a failing script section stops the run, and its error report marks the failing
        // statement's line in the file.
        [Fact]
        public void FailingScriptReportsItsLine() { InChild(nameof(FailingScriptReportsItsLineScenario)); }

        public static void FailingScriptReportsItsLineScenario()
        {
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            bool result = true;
            WithMainPage(page =>
            {
                InstallationWizard wizard = ToDatabasePage(page, true, false);
                SignIn(wizard, "Secret1");
                Press(wizard, "buttonNext");
                SetupRan(wizardProducts.FilesEdition, "Archive Manager Files Edition", Scripts("Files", "20_Broken.sql",
                    "-- broken\nINSERT INTO _TABLEOWNER_.STEPS (NAME) VALUES ('20')\nGO\n-- second\nINSERT INTO _TABLEOWNER_.STEPS (NAME) VALUES ('21')\nINSERT INTO _TABLEOWNER_.NOTHERE (NAME) VALUES ('x')\nGO\n"),
                    @"SOFTWARE\Brabefen\fsaPAM");
                result = ConfigureDatabase(wizard, wizardProducts.FilesEdition);
            });
            Assert.False(result);
            Assert.Equal(new[] { "01", "02", "10", "20", "21" }, Query("MAMFILE", "SELECT NAME FROM dbo.STEPS ORDER BY ID").Select(r => (string)r[0]));
            string report = File.ReadAllText(Directory.GetFiles(Application.StartupPath, "20_Broken_*.html").Single());
            Assert.Contains("<font color=\"#ee0000\"><b>INSERT INTO dbo.NOTHERE (NAME) VALUES (&#39;x&#39;)</b></font>", report);
            Assert.Contains("20_Broken.sql\"</a> at line 6", report);
        }

        static void Write(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), text.Replace("\n", "\r\n"));
        }

        /// <summary>
        /// The product's database scripts as a setup leaves them: &lt;install folder&gt;\Scripts\MSSQL, run by
        /// name; each script logs its name in STEPS, which the first one makes.
        /// </summary>
        static string Scripts(string product, params string[] more)
        {
            string location = Path.Combine(Scratch, product);
            string folder = Path.Combine(location, "Scripts", "MSSQL");
            Write(folder, "01_Tables.sql", "-- Test schema Version: 7.2.15\n-- tables\nCREATE TABLE _TABLEOWNER_.STEPS (ID INT IDENTITY(1,1) PRIMARY KEY, NAME VARCHAR(50))\nGO\n" +
                "CREATE TABLE _TABLEOWNER_.DBVERSION (APPNAME VARCHAR(50), MAJOR INT, MINOR INT, BUILD INT, REVISION INT)\nGO\n" +
                "CREATE TABLE _TABLEOWNER_.PAM_FS_MACHINES (ID INT IDENTITY(1,1) PRIMARY KEY, NAME NVARCHAR(256))\nGO\n" +
                "INSERT INTO _TABLEOWNER_.STEPS (NAME) VALUES ('01')\nGO\n");
            Write(folder, "02_Procedures.sql", "-- procedures\nCREATE PROCEDURE _TABLEOWNER_.SET_DBVERSION @APPNAME VARCHAR(50), @MAJOR INT, @MINOR INT, @BUILD INT, @REVISION INT\nAS\nBEGIN\n" +
                "  INSERT INTO _TABLEOWNER_.DBVERSION VALUES (@APPNAME, @MAJOR, @MINOR, @BUILD, @REVISION)\nEND\nGO\n" +
                "CREATE PROCEDURE _TABLEOWNER_.SP_EXPAM_ADDACCESSPERM @SID VARCHAR(184), @USERNAME NVARCHAR(256), @ISGROUP BIT, @ALLOW_MASK BIGINT, @DENY_MASK BIGINT\nAS\nBEGIN\n" +
                "  INSERT INTO _TABLEOWNER_.STEPS (NAME) VALUES (@USERNAME)\nEND\nGO\n" +
                "INSERT INTO _TABLEOWNER_.STEPS (NAME) VALUES ('02')\nGO\n");
            Write(folder, "10_StandardValues.sql", "DECLARE @MajorVer INT, @MinorVer INT, @BuildVer INT, @RevisionVer INT\nSET @MajorVer = 7;\nSET @MinorVer = 3;\nSET @BuildVer = 1;\nSET @RevisionVer = 4;\n" +
                "INSERT INTO _TABLEOWNER_.PAM_FS_MACHINES (NAME) VALUES ('_MACHINENAME_')\nINSERT INTO _TABLEOWNER_.STEPS (NAME) VALUES ('10')\nGO\n");
            for (int i = 0; i < more.Length; i += 2) Write(folder, more[i], more[i + 1]);
            return location;
        }

        /// <summary>What the product's setup leaves: its uninstall entry and its registry key.</summary>
        static void SetupRan(wizardProducts product, string name, string location, string key)
        {
            SeedInstalled(product, name, "6.2.0", location);
            Registry.LocalMachine.CreateSubKey(key).Close();
        }

        static InstallPage InstallPage(InstallationWizard wizard)
        {
            return new InstallPage(((TabControl)Find(wizard, "tabControlBase")).TabPages.Cast<WizardTabPage>().Single(p => p.PamInstallationPage == wizardPages.Installation));
        }

        static bool ConfigureDatabase(InstallationWizard wizard, wizardProducts product)
        {
            object[] args = { Find(wizard, "statusReport"), product };
            // A failed run leaves the script dialog open for its report link: closed here once it ends.
            using (var close = new Timer { Interval = 100 })
            {
                close.Tick += (s, e) =>
                {
                    foreach (ExecScriptsWizard d in Application.OpenForms.OfType<ExecScriptsWizard>().ToList())
                        if (Field<Label>(d, "labelExecStatus").Text.StartsWith("There were some errors")) d.Close();
                };
                close.Start();
                return (bool)typeof(InstallPage).GetMethod("ConfigureDatabase", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(InstallPage(wizard), args);
            }
        }

        // Job 2: ConfigureDatabase runs each edition's scripts in name order, sets the version and the
        // installing user's access, and writes where the database is; 002 opens the Files database
        // from that, and the installer reads the Exchange values back as installed on its next start.
        [Fact]
        public void InstallConfiguresFilesAndExchangeDatabases() { InChild(nameof(InstallConfiguresFilesAndExchangeDatabasesScenario)); }

        public static void InstallConfiguresFilesAndExchangeDatabasesScenario()
        {
            MakeExe(Path.Combine(Application.StartupPath, "Files", "setup.exe"), "Brabefen", "Files Edition", "Archive Manager Files Edition");
            MakeExe(Path.Combine(Application.StartupPath, "Exchange", "setup.exe"), "Brabefen", "Exchange Edition", "Archive Manager Exchange Edition");
            WithMainPage(page =>
            {
                InstallationWizard wizard = ToDatabasePage(page, true, true);
                SignIn(wizard, "Secret1");
                Assert.NotEqual(wizardPages.DatabaseConnection, Press(wizard, "buttonNext"));
                SetupRan(wizardProducts.FilesEdition, "Archive Manager Files Edition", Scripts("Files"), @"SOFTWARE\Brabefen\fsaPAM");
                SetupRan(wizardProducts.ExchangeEdition, "Archive Manager Exchange Edition", Scripts("Exchange"), @"SOFTWARE\Brabefen\exchangePAM\Database");
                using (RegistryKey hsm = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Brabefen\PAM-HSM"))
                    hsm.SetValue("DBConnectionString", "Data Source=" + Server + ";Initial Catalog=MAMFILE");
                wizard.InstallationInfo.HsmStorePath = Path.Combine(Scratch, "store");
                wizard.InstallationInfo.HsmStoreName = "ArchStore";
                wizard.InstallationInfo.HsmSchemaName = "ArchSchema";
                Assert.True(ConfigureDatabase(wizard, wizardProducts.FilesEdition), string.Join("\n", dialogs));
                // A new Files edition without HSM installed gets the HSM store and schema chosen on the HSM page.
                Assert.Equal(Path.Combine(Scratch, "store"), new HSMTools().GetStorePath("ArchStore"));
                Assert.NotNull(new HSMTools().GetSchemes("ArchStore", "ArchSchema"));
                // On Mono the installing user's SID (WindowsIdentity.User) is not implemented, so the
                // Exchange run stops before SP_EXPAM_ADDACCESSPERM; that call is made below with a SID of the test's.
                ConfigureDatabase(wizard, wizardProducts.ExchangeEdition);
                InstallPage(wizard).ExecuteProcedure(wizard.RequiredComponents[wizardProducts.ExchangeEdition], "SP_EXPAM_ADDACCESSPERM", new[]
                {
                    new ProcedureParameter("SID", ParameterType.VARCHAR, 184, System.Data.ParameterDirection.Input, "S-1-5-21-1-2-3-1000"),
                    new ProcedureParameter("USERNAME", ParameterType.NVARCHAR, 256, System.Data.ParameterDirection.Input, @"TESTDOM\archadmin"),
                    new ProcedureParameter("ISGROUP", ParameterType.BOOLEAN, 0, System.Data.ParameterDirection.Input, false),
                    new ProcedureParameter("ALLOW_MASK", ParameterType.LONGINT, 0, System.Data.ParameterDirection.Input, long.MaxValue),
                    new ProcedureParameter("DENY_MASK", ParameterType.LONGINT, 0, System.Data.ParameterDirection.Input, 0)
                });
            });
            Assert.Equal(new[] { "01", "02", "10" }, Query("MAMFILE", "SELECT NAME FROM dbo.STEPS ORDER BY ID").Select(r => (string)r[0]));
            Assert.Equal(new object[] { "EXCHANGEPAM", 7, 3, 1, 4 }, Query("MAMEXCH", "SELECT * FROM dbo.DBVERSION").Single());
            Assert.Equal(@"TESTDOM\archadmin", Query("MAMEXCH", "SELECT NAME FROM dbo.STEPS ORDER BY ID").Last()[0]);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brabefen\fsaPAM"))
                Assert.Equal(new object[] { "sqlserver", "7.2.15.0", "dbo", "archadmin" }, new[] { "dbtype", "dbversion", "dbschema", "dbuser" }.Select(n => key.GetValue(n)));
            var files = new PermissionsUpdate.PUDataAccess();
            Assert.True(files.TestConnection());
            Assert.Equal(1, files._machineID);

            WithMainPage(page =>
            {
                ComponentInformation exchange = Field<Dictionary<wizardProducts, ComponentInformation>>(page, "installedComponents")[wizardProducts.ExchangeEdition];
                Assert.Equal(new[] { Server, "MAMEXCH", "dbo", "7.3.1.4", "archadmin", "Secret1" },
                    new[] { exchange.DatabaseServer, exchange.DatabaseName, exchange.DatabaseSchema, exchange.DatabaseVersion, exchange.DatabaseAccount, exchange.DatabasePassword });
            });
        }

        // Job 3: a stored connection string (as the installer writes it into the product's config)
        // is read back on the next start with each value whole, even one holding '='.
        [Fact]
        public void StoredConnectionStringKeepsEqualsSignInValues()
        {
            var auditing = new ComponentInformation(wizardProducts.Auditing);
            auditing.GetInformationFromDatabaseConnectionStringCleanPassword("Data Source=dbhost;Initial Catalog=MAMAUDIT;User Id=archadmin; Password=Sec=ret1;");
            Assert.Equal(new[] { "dbhost", "MAMAUDIT", "archadmin", "Sec=ret1" },
                new[] { auditing.DatabaseServer, auditing.DatabaseName, auditing.DatabaseAccount, auditing.DatabasePassword });
            Assert.Equal("Data Source=dbhost;Initial Catalog=MAMAUDIT;User Id=archadmin;Password=Sec=ret1;", auditing.DatabaseConnectionStringWithoutProvider);
        }

        // The text form of a password encrypted by the native helper holds the encrypted bytes
        // whole (as UTF-16 units), so they decrypt back to the password as the byte form does.
        // In a child process, which loads the helper from beside the installer.
        [Fact]
        public void ServerUtilPasswordTextDecryptsBack()
        {
            using (var installer = new InstallationPackageTests())
                installer.InChild(nameof(ServerUtilPasswordTextDecryptsBackScenario), typeof(DatabaseInstallTests));
        }

        public static void ServerUtilPasswordTextDecryptsBackScenario()
        {
            string text = new ConnectionProperty.ConnectionMSSQL { Password = "ab\u20AC123" }.EncryptPasswordByServerUtil();
            byte[] stored = text.SelectMany(c => new[] { (byte)c, (byte)(c >> 8) }).ToArray();
            Assert.Equal(ComponentInformation.SetPasswordByServerUtilByteArray("ab\u20AC123"), stored);
            Assert.Equal("ab\u20AC123", ComponentInformation.GetPasswordByServerUtil(stored));
        }
    }
}
