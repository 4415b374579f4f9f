/*
 * Checks ShellWrapperFactory and ShellWrapper against an in-process organisation whose state lives
 * in the file named by EXCHANGE_STATE_FILE. ExchangeStandIn is a collection fixture that writes
 * the default organisation to a temp file and sets that variable for the whole process. Every test
 * class instance resets the file, and single tests overwrite it with a changed organisation before
 * asking the factory for a wrapper. The wrapper then runs commands through PipelineInvoke,
 * returning output objects and collecting error records in its out list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using Brabefen.BPOS.PShell;
using Program.Tests.ExchangeCommandRunner;
using Xunit;

namespace Program.Tests.PowerShellWrappers
{
    /// <summary>
    /// The wrappers used in this process read the organisation named by EXCHANGE_STATE_FILE; the
    /// local factory reads the registered snap-ins once, on first use (here: only the 2010 one).
    /// </summary>
    public sealed class ExchangeStandIn : IDisposable
    {
        /// <summary>
        /// One collection for every test that reads the state file, since the variable is shared by
        /// the whole process.
        /// </summary>
        public const string Collection = "Exchange stand-in in this process";
        /// <summary>
        /// Unique name, so separate runs never share a state file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "exchange-inprocess-" + Guid.NewGuid().ToString("N") + ".xml");

        public ExchangeStandIn()
        {
            // The file is written before the variable that names it is set.
            Reset();
            Environment.SetEnvironmentVariable("EXCHANGE_STATE_FILE", _file);
        }

        /// <summary>
        /// null means the default organisation from ExchangeJob.Organisation("E2010").
        /// </summary>
        public void Reset(string organisation = null) { File.WriteAllText(_file, organisation ?? ExchangeJob.Organisation("E2010")); }

        public void Dispose()
        {
            // Clears the variable before its file is deleted.
            Environment.SetEnvironmentVariable("EXCHANGE_STATE_FILE", null);
            File.Delete(_file);
        }
    }

    [CollectionDefinition(ExchangeStandIn.Collection)]
    public class ExchangeStandInCollection : ICollectionFixture<ExchangeStandIn> { }

    [Collection(ExchangeStandIn.Collection)]
    public class ShellWrapperTests
    {
        private readonly ExchangeStandIn _organisation;

        /// <summary>
        /// Resets the state file before each test, undoing what an earlier test wrote.
        /// </summary>
        public ShellWrapperTests(ExchangeStandIn organisation) { _organisation = organisation; organisation.Reset(); }

        [Fact]
        public void IsRegistered_OnlyForSnapInsInstalled()
        {
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
            // Only the 2010 snap-in is registered, so only it is reported.
            Assert.True(factory.IsRegistered(PSSnapInTypes.Exchange2010));
            Assert.False(factory.IsRegistered(PSSnapInTypes.Exchange2007));
            Assert.False(factory.IsRegistered(PSSnapInTypes.Transporter));
        }

        [Fact]
        public void PipelineInvoke_PipesCommandsAndReturnsErrorRecords()
        {
            using (ShellWrapper wrapper = ShellWrapperFactory.Instance.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                IList<object> errors;
                Command grant = new Command("Add-ADPermission");
                grant.Parameters.Add("User", "jdoe");
                grant.Parameters.Add("ExtendedRights", "Receive-As");
                // The first command's output is piped into the second, and the second command's
                // output is returned.
                ICollection<System.Management.Automation.PSObject> granted = wrapper.PipelineInvoke(new Collection<Command> { new Command("Get-MailboxDatabase"), grant }, out errors, null);
                Assert.Equal(new object[] { "CN=DB1,CN=Databases" }, granted.Select(o => o.Properties["Identity"].Value));
                Assert.Empty(errors);

                Command missing = new Command("Get-Mailbox");
                missing.Parameters.Add("Identity", "jdoe");
                // An unknown identity returns no objects and one error record.
                Assert.Empty(wrapper.PipelineInvoke(missing, out errors, null));
                Assert.Contains("'jdoe' couldn't be found", errors.Single().ToString());
            }
        }

        [Fact]
        public void PipelineInvoke_SnapInLoadedWithWarning_RunsItsCommands()
        {
            // The 2010 snap-in's format file is missing: it loads with a warning.
            _organisation.Reset(ExchangeJob.Organisation("E2010").Replace("ModuleName=", "Formats='Exchange.format.ps1xml' ModuleName="));
            using (ShellWrapper wrapper = ShellWrapperFactory.Instance.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                IList<object> errors;
                Command get = new Command("Get-Mailbox");
                get.Parameters.Add("Identity", "archadmin");
                Assert.Equal(new object[] { "Archive Admin" }, wrapper.PipelineInvoke(get, out errors, null).Select(o => o.Properties["Name"].Value));
                Assert.Empty(errors);
            }
        }

        [Fact]
        public void PipelineInvoke_PowerShell1WithStateHandler_TerminatingErrorThrows()
        {
            _organisation.Reset(ExchangeJob.Organisation("E2010", "1.0"));
            using (ShellWrapper wrapper = ShellWrapperFactory.Instance.GetShellWrapper(PSSnapInTypes.Exchange2007, PSSnapInTypes.Exchange2010))
            {
                // A 2007 cmdlet the 2010 shell does not have.
                Command get = new Command("Get-ExchangeAdministrator");
                get.Parameters.Add("Identity", "archadmin");
                IList<object> errors;
                // With a CommandStateHandler the unknown cmdlet throws instead of being returned
                // as an error record.
                Assert.Throws<System.Management.Automation.CommandNotFoundException>(() => wrapper.PipelineInvoke(get, out errors, new CommandStateHandler()));
            }
        }
    }
}
