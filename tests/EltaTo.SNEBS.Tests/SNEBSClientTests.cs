using System;
using System.Threading;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using Xunit;

namespace EltaTo.SNEBS.Tests
{
    public class SNEBSClientTests
    {
        [Fact]
        public void TwoClientsOnLoopbackFindEachOtherAndExchangeEvents()
        {
            // Loopback interface only (the default setting), a port of this test's own.
            SNEBSClient.DefaultInterface = "127.0.0.1";
            SNEBSClient.DefaultPort = 25351;

            SNEBSClient server = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER, SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER);
            server.SwSerialNo = "SW-SERVER";
            SNEBSClient player = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, 0);
            player.SwSerialNo = "SW-PLAYER";
            player.NiceName = "Living room";

            ManualResetEvent joined = new ManualResetEvent(false);
            ManualResetEvent received = new ManualResetEvent(false);
            SNEBSPeer joinedPeer = null;
            SNEBSMessage message = null;
            server.OnJoin += delegate(SNEBSPeer record) { if (record.SwSerialNo == "SW-PLAYER") { joinedPeer = record; joined.Set(); } };
            server.OnMessage += delegate(SNEBSMessage m) { message = m; received.Set(); };

            server.Start();
            try
            {
                player.Start();
                Assert.True(joined.WaitOne(5000), "server saw no join");
                Assert.Equal("Living room", joinedPeer.NiceName);
                Assert.Equal("Living room", server.FindNiceName("SW-PLAYER", SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER));
                Assert.Single(server.FindPeers(SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER));

                // The server answered the player's query, so the player knows the server too.
                for (int i = 0; i < 50 && player.FindPeer("SW-SERVER") == null; i++) Thread.Sleep(100);
                Assert.Equal(SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER, player.FindPeer("SW-SERVER").SvcID);

                // An event for another installation is not delivered; one for everybody is.
                player.SendEventMsg(SNEBSURI.SYSTEM_REBOOT_NOW, "", "SW-ELSEWHERE");
                player.SendEventMsg(SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, "7d2c|Amélie", "");
                Assert.True(received.WaitOne(5000), "server received no event");
                Assert.Equal(SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, message.URI);
                Assert.Equal("7d2c|Amélie", message.BodyAsString);
                Assert.Equal("SW-PLAYER", message.From.SwSerialNo);

                // Leaving the bus removes the peer.
                player.Stop();
                for (int i = 0; i < 50 && server.FindPeer("SW-PLAYER") != null; i++) Thread.Sleep(100);
                Assert.Null(server.FindPeer("SW-PLAYER"));
            }
            finally
            {
                player.Stop();
                server.Stop();
            }
        }
    }
}
