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
        public const string Collection = "Exchange stand-in in this process";
        private readonly string _file = Path.Combine(Path.GetTempPath(), "exchange-inprocess-" + Guid.NewGuid().ToString("N") + ".xml");

        public ExchangeStandIn()
        {
            Reset();
            Environment.SetEnvironmentVariable("EXCHANGE_STATE_FILE", _file);
        }

        public void Reset() { File.WriteAllText(_file, ExchangeJob.Organisation("E2010")); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EXCHANGE_STATE_FILE", null);
            File.Delete(_file);
        }
    }

    [CollectionDefinition(ExchangeStandIn.Collection)]
    public class ExchangeStandInCollection : ICollectionFixture<ExchangeStandIn> { }

    [Collection(ExchangeStandIn.Collection)]
    public class ShellWrapperTests
    {
        public ShellWrapperTests(ExchangeStandIn organisation) { organisation.Reset(); }

        [Fact]
        public void IsRegistered_OnlyForSnapInsInstalled()
        {
            ShellWrapperFactory factory = ShellWrapperFactory.Instance;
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
                ICollection<System.Management.Automation.PSObject> granted = wrapper.PipelineInvoke(new Collection<Command> { new Command("Get-MailboxDatabase"), grant }, out errors, null);
                Assert.Equal(new object[] { "CN=DB1,CN=Databases" }, granted.Select(o => o.Properties["Identity"].Value));
                Assert.Empty(errors);

                Command missing = new Command("Get-Mailbox");
                missing.Parameters.Add("Identity", "jdoe");
                Assert.Empty(wrapper.PipelineInvoke(missing, out errors, null));
                Assert.Contains("'jdoe' couldn't be found", errors.Single().ToString());
            }
        }
    }
}
