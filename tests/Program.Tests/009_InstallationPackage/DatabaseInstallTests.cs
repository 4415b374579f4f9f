using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using global::InstallationPackage;
using global::InstallationPackage.Common.Wizard;
using Program.Tests.Part002;
using SYBEMEX.Installer;
using static Program.Tests.Installer.InstallationPackageTests;

namespace Program.Tests.Installer
{
    /// <summary>
    /// The installer's database jobs on the SQL Server stand-in (started by 002's fixture; its
    /// address reaches the child process in DB009_SERVER). Each job runs in a child process as in
    /// InstallationPackageTests. On Mono no user passes the Superuser page (no domain look-up) and
    /// without a licence key the licence prerequisite fails, so the wizard is moved over those two
    /// pages as its Next does after a successful check, with what the Superuser check sets.
    /// </summary>
    public class DatabaseInstallTests : IClassFixture<ArchiveDatabase>, IDisposable
    {
        readonly InstallationPackageTests installer = new InstallationPackageTests();

        public DatabaseInstallTests(ArchiveDatabase db)
        {
            Environment.SetEnvironmentVariable("DB009_SERVER", "127.0.0.1," + db.Port);
        }

        public void Dispose()
        {
            installer.Dispose();
        }

        void InChild(string scenario)
        {
            installer.InChild(scenario, typeof(DatabaseInstallTests));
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
        static wizardPages Advance(InstallationWizard wizard)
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
            var wizard = (InstallationWizard)Navigate(page, "labelInstallation");
            ((CheckBox)Find(wizard, "checkBoxAcceptLicense")).Checked = true;
            Press(wizard, "buttonNext");
            Assert.Equal(wizardPages.Components, Press(wizard, "buttonNext"));
            ((CheckBox)Find(wizard, "checkBoxFiles")).Checked = files;
            ((CheckBox)Find(wizard, "checkBoxExchange")).Checked = exchange;
            Press(wizard, "buttonNext");
            Assert.Equal(wizardPages.Prerequisites, Press(wizard, "buttonNext"));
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
    }
}
