using System.Collections.Generic;
using System.Linq;
using EltaTo.AMS.ClientTools.LicenseAgentSvc;
using EltaTo.SNEBS;
using Xunit;

namespace EltaTo.IWS.LicenseAgent.Core.Tests
{
    [Collection("agent")]
    public class PeerTests
    {
        private readonly AgentFixture _agent;

        public PeerTests(AgentFixture agent)
        {
            _agent = agent;
        }

        [Fact]
        public void PeerListFillsFromSnebs_PowerOffAndRebootSendTheirEvents()
        {
            List<string> received = new List<string>();
            SNEBSClient player = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_LICENSING, "TestPlayer", 0);
            player.SwSerialNo = "PLAYER-SW-7";
            player.HwSerialNo = "PLAYER-HW-7";
            player.NiceName = "Test player";
            player.OnMessage += m =>
            {
                lock (received) received.Add(m.URI);
                // Answers the agent's MAC request as a licence agent on the player would.
                if (m.URI == SNEBSURI.LICENSEAGENT_MACADDRESS_REQUEST)
                    player.SendEventMsg(SNEBSURI.LICENSEAGENT_MACADDRESS_RESPONSE, "0A1B2C3D4E5F", "");
            };
            player.Start();
            try
            {
                AgentFixture.WaitFor(() => _agent.Core.PeerManager.Find("PLAYER-SW-7") != null &&
                                           _agent.Core.PeerManager.Find("PLAYER-SW-7").MacAddresses.Contains("0A1B2C3D4E5F"));

                LicenseAgentContractClient client = _agent.Client();
                EltaTo.AMS.ClientTools.LicenseAgentSvc.Peer peer = client.GetPeers().Single(p => p.HwSerialNo == "PLAYER-HW-7");
                Assert.Equal("Test player", peer.NiceName);
                client.Close();
                Assert.Contains("PLAYER-SW-7=Test player", _agent.Get("/api/peer/list"));

                Assert.Equal("OK", _agent.Get("/api/peer/poweroff?peer=PLAYER-HW-7"));
                Assert.Equal("OK", _agent.Get("/api/peer/reboot?peer=PLAYER-HW-7"));
                AgentFixture.WaitFor(() => { lock (received) return received.Contains(SNEBSURI.SYSTEM_SHUTDOWN_NOW) && received.Contains(SNEBSURI.SYSTEM_REBOOT_NOW); });
            }
            finally
            {
                player.Stop();
            }
        }
    }
}
