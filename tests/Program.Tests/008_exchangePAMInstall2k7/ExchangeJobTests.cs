/*
 * Runs ExchangeJob with each EMSCommandType against organisation descriptions built by
 * ExchangeJob.Organisation, then checks the return value and the entries recorded for each kind
 * through Entries. The tests pair the "E2010" and "Admin" organisations with the local commands,
 * and null with the 2013 variants that take a server name. The rights tests also run each job
 * twice and compare StateFile text to show the second run changes nothing. Every job is disposed
 * by a using block.
 */
using System.Collections;
using System.IO;
using exchangePAMInstall2k7;
using Xunit;

namespace Program.Tests.ExchangeCommandRunner
{
    public class FormsLibraryJobTests
    {
        [Fact]
        public void CreateOFL_GetOFL_GrantOFL_LocalShell()
        {
            // Creating the same library twice returns false the second time. The listing shows the
            // existing Old library ahead of the new one.
            using (ExchangeJob job = new ExchangeJob(ExchangeJob.Organisation("E2010")))
            {
                Assert.Equal(true, job.Run(EMSCommandType.CreateOFL, "Forms"));
                Assert.Equal(false, job.Run(EMSCommandType.CreateOFL, "Forms"));
                Assert.Equal(new[] { "Old", "Forms" }, ((ArrayList)job.Run(EMSCommandType.GetOFL)).ToArray());
                // GrantOFL takes the library, the user and "CORP". The single recorded permission
                // gives that user Owner rights.
                Assert.Equal(true, job.Run(EMSCommandType.GrantOFL, "Old", "jdoe", "CORP"));
                Assert.Equal(new[] { "User=jdoe AccessRights=Owner" }, job.Entries("Permission"));
            }
        }

        [Fact]
        public void CreateOFL2013_GetOFL2013_GrantOFL2013_RemoteEndpoint()
        {
            using (ExchangeJob job = new ExchangeJob(ExchangeJob.Organisation(null)))
            {
                // The 2013 variants take the server name as their last argument. An unknown server
                // gives an empty list, not an exception.
                Assert.Equal(true, job.Run(EMSCommandType.CreateOFL2013, "Forms", "EX1"));
                Assert.Equal(new[] { "Old", "Forms" }, ((ArrayList)job.Run(EMSCommandType.GetOFL2013, "EX1")).ToArray());
                Assert.Empty((ArrayList)job.Run(EMSCommandType.GetOFL2013, "NOSUCHSERVER"));
                Assert.Equal(true, job.Run(EMSCommandType.GrantOFL2013, "Old", "jdoe", "CORP", "EX1"));
                Assert.Equal(new[] { "User=jdoe AccessRights=Owner" }, job.Entries("Permission"));
            }
        }
    }

    public class MailboxJobTests
    {
        [Fact]
        public void CreateMailbox_EnablesOnStore_SecondTimeFalse()
        {
            using (ExchangeJob job = new ExchangeJob(ExchangeJob.Organisation("E2010")))
            {
                // CreateMailbox takes the user's GUID and a database distinguished name, and the
                // user entry shows the database by its CN. The 2013 variant for the same user then
                // returns false.
                Assert.Equal(true, job.Run(EMSCommandType.CreateMailbox, "0b7d5c1e-8a4f-4e3b-b2c1-9f8e7d6c5b4a", "CN=DB1,CN=Databases"));
                Assert.Contains("Name=John Doe SamAccountName=jdoe Guid=0b7d5c1e-8a4f-4e3b-b2c1-9f8e7d6c5b4a Database=DB1", job.Entries("User"));
                Assert.Equal(false, job.Run(EMSCommandType.CreateMailbox2013, "0b7d5c1e-8a4f-4e3b-b2c1-9f8e7d6c5b4a", "DB1", "EX1"));
            }
        }
    }

    public class SuperUserRightsJobTests
    {
        /// <summary>Runs the job twice: the second run finds everything there and changes nothing.</summary>
        private static ExchangeJob RunTwice(string organisation, EMSCommandType type, params object[] parameters)
        {
            // Both runs must return true, and identical StateFile text proves the second run added
            // nothing. The caller owns and disposes the returned job.
            ExchangeJob job = new ExchangeJob(organisation);
            Assert.Equal(true, job.Run(type, parameters));
            string first = File.ReadAllText(job.StateFile);
            Assert.Equal(true, job.Run(type, parameters));
            Assert.Equal(first, File.ReadAllText(job.StateFile));
            return job;
        }

        [Fact]
        public void SetSuperUserRights2007_AdministratorRolesAndImpersonationOnClientAccessServers()
        {
            // Expect three extended rights on the database, inherited to all, one impersonation
            // right on the server, and two administrator roles for the user.
            using (ExchangeJob job = RunTwice(ExchangeJob.Organisation("Admin", "1.0"), EMSCommandType.SetSuperUserRights2007, "archadmin", "6f1c7a52-3b1e-4c2a-9d7e-1a2b3c4d5e6f"))
            {
                Assert.Equal(new[] {
                    "Identity=CN=DB1,CN=Databases User=archadmin ExtendedRights=Receive-As InheritanceType=All",
                    "Identity=CN=DB1,CN=Databases User=archadmin ExtendedRights=ms-Exch-EPI-May-Impersonate InheritanceType=All",
                    "Identity=CN=DB1,CN=Databases User=archadmin ExtendedRights=ms-Exch-Store-Admin InheritanceType=All",
                    "Identity=CN=EX1,CN=Servers User=archadmin ExtendedRights=ms-Exch-EPI-Impersonation" }, job.Entries("ADPermission"));
                Assert.Equal(new[] { "User=archadmin Role=ViewOnlyAdmin", "User=archadmin Role=PublicFolderAdmin" }, job.Entries("ExchangeAdministrator"));
            }
        }

        [Fact]
        public void SetSuperUserRights2010_RoleGroupsImpersonationThrottling()
        {
            // The 2010 path records two AD permissions, one impersonation role assignment, two
            // group memberships and a throttling policy on the user.
            using (ExchangeJob job = RunTwice(ExchangeJob.Organisation("E2010"), EMSCommandType.SetSuperUserRights2010, "archadmin", "6f1c7a52-3b1e-4c2a-9d7e-1a2b3c4d5e6f"))
            {
                Assert.Equal(2, job.Entries("ADPermission").Length);
                Assert.Equal(new[] { "Name=Impersonation-SYBEMEX4Exchange Role=ApplicationImpersonation User=archadmin" }, job.Entries("ManagementRoleAssignment"));
                Assert.Equal(new[] { "User=archadmin", "User=archadmin" }, job.Entries("Member"));
                Assert.Contains("ThrottlingPolicy=SYBEMEX4Exchange", job.Entries("User")[0]);
            }
        }

        [Fact]
        public void SetSuperUserRights2013_RemoteAlsoFullAccessOnEveryMailbox()
        {
            string organisation = ExchangeJob.Organisation(null).Replace("Guid='0b7d5c1e-8a4f-4e3b-b2c1-9f8e7d6c5b4a'", "Guid='0b7d5c1e-8a4f-4e3b-b2c1-9f8e7d6c5b4a' Database='DB1'");
            using (ExchangeJob job = RunTwice(organisation, EMSCommandType.SetSuperUserRights2013, "archadmin", "", "EX1"))
            {
                Assert.Equal(new[] {
                    "Identity=Archive Admin User=archadmin AccessRights=FullAccess InheritanceType=All",
                    "Identity=John Doe User=archadmin AccessRights=FullAccess InheritanceType=All" }, job.Entries("MailboxPermission"));
                Assert.Single(job.Entries("ManagementRoleAssignment"));
                Assert.Equal(2, job.Entries("Member").Length);
            }
        }

        [Fact]
        public void MissingMailbox_FalseRemotely_ExitMinus2Locally()
        {
            using (ExchangeJob job = new ExchangeJob(ExchangeJob.Organisation("E2010")))
            {
                // Over the remote path, a user without a mailbox makes the 2013 rights run return
                // false.
                Assert.Equal(false, job.Run(EMSCommandType.SetSuperUserRights2013, "jdoe", "", "EX1"));
                object result;
                // Get-Mailbox gives no object, and the local path reads the first one unchecked.
                Assert.Equal(-2, (sbyte)job.Run(EMSCommandType.SetSuperUserRights2010, out result, "jdoe", ""));
                // The overload with an out parameter still hands back the exit code, and result
                // stays null when the run ends with -2.
                Assert.Null(result);
            }
        }
    }

    public class CheckEmsAndTestJobTests
    {
        [Fact]
        public void CheckEMS_TrueOnlyWithAnExchangeSnapInRegistered()
        {
            using (ExchangeJob with = new ExchangeJob(ExchangeJob.Organisation("Admin")))
            using (ExchangeJob without = new ExchangeJob(ExchangeJob.Organisation(null)))
            {
                // The Admin organisation has a snap-in registered and the null one has none, which
                // the name of the test pairs with true and false.
                Assert.Equal(true, with.Run(EMSCommandType.CheckEMS));
                Assert.Equal(false, without.Run(EMSCommandType.CheckEMS));
            }
        }

        [Fact]
        public void Test_ListsTheUsers()
        {
            using (ExchangeJob job = new ExchangeJob(ExchangeJob.Organisation("Admin")))
                Assert.Equal(new[] { "Archive Admin", "John Doe" }, ((ArrayList)job.Run(EMSCommandType.Test)).ToArray());
        }

        [Fact]
        public void Test_SnapInLoadedWithWarning_ListsTheUsers()
        {
            // The 2007 snap-in's format file is missing: it loads with a warning.
            using (ExchangeJob job = new ExchangeJob(ExchangeJob.Organisation("Admin").Replace("ModuleName=", "Formats='Exchange.format.ps1xml' ModuleName=")))
                Assert.Equal(new[] { "Archive Admin", "John Doe" }, ((ArrayList)job.Run(EMSCommandType.Test)).ToArray());
        }
    }
}
