using System.Collections.Specialized;
using Xunit;

namespace EltaTo.IWS.LicenseAgent.Core.Tests
{
    [Collection("agent")]
    public class PeerListClearTests
    {
        private readonly AgentFixture _agent;

        public PeerListClearTests(AgentFixture agent)
        {
            _agent = agent;
        }

        [Fact]
        public void PeerListSeparatesItsPairs_ClearListEmptiesIt()
        {
            _agent.Core.PeerManager.AddUpdate("SW-A", "127.0.0.1", "HW-A", "First", new string[0]);
            _agent.Core.PeerManager.AddUpdate("SW-B", "127.0.0.1", "HW-B", "Second", new string[0]);
            string list = _agent.Get("/api/peer/list");
            Assert.Contains("SW-A=First\r\n", list);
            Assert.Contains("SW-B=Second\r\n", list);

            string page = _agent.Get("/power");
            Assert.True(page.IndexOf("frmPeers") < page.IndexOf("btnClearPeers"), "Clear List outside the peer form");
            NameValueCollection form = new NameValueCollection();
            form["btnClearPeers"] = "Clear List";
            _agent.Post("/power", form);
            Assert.Equal(0, _agent.Core.PeerManager.Count());
            Assert.StartsWith("Error", _agent.Get("/api/peer/list"));
        }
    }
}
