using System;
using System.IO;
using System.Net.Sockets;
using EltaTo.Landarex;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using Xunit;

namespace EltaTo.Tests
{
    public class PlayerStatusManagerTests
    {
        private static SNEBSMessage FromPlayer(string svcClass, string svcId, string uri, string body)
        {
            SNEBSPeer peer = new SNEBSPeer { SwSerialNo = "sw-player", HwSerialNo = "HW-1", SvcClass = svcClass, SvcID = svcId };
            return new SNEBSMessage(uri, peer, body, "");
        }

        [Fact]
        public void PlayerMessagesBecomeStatusAndArePushedToTcpClients()
        {
            using (PlayerStatusManager manager = new PlayerStatusManager())
            {
                manager.Start(25352, "127.0.0.1");
                using (TcpClient client = new TcpClient("127.0.0.1", 25352))
                {
                    client.ReceiveTimeout = 5000;
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    // Asking for an unknown player is answered once the connection is registered.
                    writer.Write("SW-PLAYER\r\n");
                    Assert.StartsWith("Error:", reader.ReadLine());

                    // A server's messages are not player status.
                    manager.ProcessMessage(FromPlayer(SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER, SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER, SNEBSURI.PLAYER_MODE_CHANGED, "Video"));
                    Assert.Null(manager.Find("SW-PLAYER"));

                    manager.ProcessMessage(FromPlayer(SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, SNEBSURI.PLAYER_MODE_CHANGED, "Video"));
                    Guid medium = Guid.NewGuid();
                    manager.ProcessMessage(FromPlayer(SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, medium + "|Heat"));

                    PlayerStatus status = manager.Find(" SW-PLAYER ");
                    Assert.Equal("Video", status.Mode);
                    Assert.Equal(medium, status.VideoPlayingMedium);
                    Assert.Equal("Heat", status.VideoPlayingMediumTitle);

                    Assert.Equal("sw-player/mode=Video", reader.ReadLine());
                    Assert.Equal("sw-player/playing/medium=" + medium, reader.ReadLine());
                    Assert.Equal("sw-player/playing/medium/title=Heat", reader.ReadLine());
                }
            }
        }
    }
}
