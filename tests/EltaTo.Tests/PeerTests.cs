using System.Collections.Generic;
using System.Threading;
using EltaTo.IWS.LicenseAgent;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using Xunit;

namespace EltaTo.Tests
{
    public class PeerTests
    {
        [Fact]
        public void PowerOffAndRebootSendTheirEventsToThePeerOnly()
        {
            SNEBSClient.DefaultInterface = "127.0.0.1";
            SNEBSClient.DefaultPort = 25353;
            SNEBSClient agent = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_LICENSING, SNEBSConstants.SNEBS_SERVICE_ID_LICENSEAGENT, 0);
            agent.SwSerialNo = "SW-AGENT";
            SNEBSClient target = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_LICENSING, SNEBSConstants.SNEBS_SERVICE_ID_LICENSEAGENT, 0);
            target.SwSerialNo = "SW-TARGET";
            SNEBSClient other = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_LICENSING, SNEBSConstants.SNEBS_SERVICE_ID_LICENSEAGENT, 0);
            other.SwSerialNo = "SW-OTHER";

            List<string> received = new List<string>();
            List<string> receivedByOther = new List<string>();
            CountdownEvent two = new CountdownEvent(2);
            ManualResetEvent joined = new ManualResetEvent(false);
            target.OnMessage += delegate(SNEBSMessage m) { lock (received) received.Add(m.URI); two.Signal(); };
            other.OnMessage += delegate(SNEBSMessage m) { lock (receivedByOther) receivedByOther.Add(m.URI); };
            agent.OnJoin += delegate(SNEBSPeer record) { if (agent.ListAllPeers().Count == 2) joined.Set(); };
            try
            {
                target.Start();
                other.Start();
                agent.Start();
                Assert.True(joined.WaitOne(5000));

                // Power on would wake the MAC addresses by a broadcast: never sent here.
                Peer peer = new Peer("SW-TARGET", target.IPAddress, "HW-TARGET", "Den", new[] { "00-11-22-33-44-55" });
                peer.PowerOff(agent);
                peer.Reboot(agent);

                Assert.True(two.Wait(5000));
                Assert.Equal(new[] { SNEBSURI.SYSTEM_SHUTDOWN_NOW, SNEBSURI.SYSTEM_REBOOT_NOW }, received.ToArray());
                Thread.Sleep(200);
                Assert.Empty(receivedByOther);
            }
            finally
            {
                agent.Stop();
                target.Stop();
                other.Stop();
            }
        }
    }
}
