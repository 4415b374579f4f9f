using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using Program.Tests.PowerShellWrappers;
using RemotePowerShell;
using Xunit;

namespace Program.Tests.RemotePowerShellWrapperTests
{
    [Collection(ExchangeStandIn.Collection)]
    public class RemotePowerShellWrapperTests
    {
        public RemotePowerShellWrapperTests(ExchangeStandIn organisation) { organisation.Reset(); }

        [Fact]
        public void SetConnection_PipelineInvoke_OnTheServersExchangeEndpoint()
        {
            // Instance is one shared object, so SetConnection changes the target for every later
            // caller in the process, and this test leaves it pointing at NOSUCHSERVER.
            RemotePowerShellWrapper wrapper = RemotePowerShellWrapper.Instance;
            IList<object> errors;
            wrapper.SetConnection("EX1", null, null);
            Assert.Equal(new object[] { "EX1", "HUB1" }, wrapper.PipelineInvoke(new Command("Get-ExchangeServer"), out errors).Select(o => o.Properties["Name"].Value));
            Assert.Empty(errors);

            Command missing = new Command("Get-Mailbox");
            missing.Parameters.Add("Identity", "nobody");
            Assert.Empty(wrapper.PipelineInvoke(new Collection<Command> { missing }, out errors));
            Assert.Single(errors);

            wrapper.SetConnection("NOSUCHSERVER", null, null);
            Assert.Throws<PSRemotingTransportException>(() => wrapper.PipelineInvoke(new Command("Get-User"), out errors));
        }
    }
}
