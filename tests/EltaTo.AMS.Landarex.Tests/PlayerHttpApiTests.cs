using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Input;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core.Http;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    /// <summary>
    /// The player's HTTP API as the core runs it: the player's HTTP server on a loopback port,
    /// answered by the API processor, whose action requests the core performs.
    /// </summary>
    public class PlayerHttpApiTests : IDisposable
    {
        private readonly PlayerHttpServer _server;
        private readonly List<ActionRequestMessage> _requests = new List<ActionRequestMessage>();

        public PlayerHttpApiTests()
        {
            var processor = new HtmlApiProcessor();
            processor.OnActionRequest += (sender, arm) => { lock (_requests) _requests.Add(arm); };

            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();

            _server = new PlayerHttpServer(processor, port);
            _server.LocalEP = new IPEndPoint(IPAddress.Loopback, port);
            _server.Listen();
        }

        public void Dispose()
        {
            _server.Stop();
        }

        /// <summary>
        /// One HTTP/1.0 GET on its own connection; returns the body.
        /// </summary>
        private string Get(string path)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, _server.Port);
                client.ReceiveTimeout = 10000;
                var stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(request, 0, request.Length);
                string response = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                Assert.StartsWith("HTTP/1.0 200 ", response);
                return response.Substring(response.IndexOf("\r\n\r\n") + 4);
            }
        }

        [Fact]
        public void ControlRequests_BecomeActionsFromHttp()
        {
            Assert.Equal("OK", Get("/ams/landarex/api/control/cursor/set/enter"));
            Assert.Equal("OK", Get("/ams/landarex/api/control/mode/set/video"));
            Assert.Equal("OK", Get("/ams/landarex/api/control/transport/set/fastforward"));

            Assert.Equal(3, _requests.Count);
            Assert.Equal(PlayerAction.Enter, _requests[0].Action);
            Assert.Equal(PlayerAction.Mode_Video, _requests[1].Action);
            Assert.Equal(PlayerAction.Transport_FastForward, _requests[2].Action);
            Assert.All(_requests, r => Assert.Equal(PlayerActionSource.HTTP, r.Source));
        }

        [Fact]
        public void KeypressAndPlayByGuid_CarryKeyAndGuid()
        {
            Guid guid = Guid.NewGuid();
            Assert.Equal("OK", Get("/ams/landarex/api/control/keypress/A"));
            Assert.Equal("OK", Get("/ams/landarex/api/control/video/play/movie/program/" + guid));

            Assert.Equal(PlayerAction.KeyPress, _requests[0].Action);
            Assert.Equal(Key.A, _requests[0].Key);
            Assert.True(_requests[0].IsKeyShifted);

            Assert.Equal(PlayerAction.Video_Program, _requests[1].Action);
            Assert.Equal(guid, _requests[1].Guid);
            Assert.Equal(PlayerActionGuidAction.Play2, _requests[1].GuidAction);
        }

        [Fact]
        public void UnknownControlPath_ShowsControlPageWithoutAction()
        {
            string page = Get("/ams/landarex/api/control/nothing/here");
            Assert.Contains("/ams/landarex/api/control/cursor/set/enter", page);
            Assert.Empty(_requests);
        }
    }
}
