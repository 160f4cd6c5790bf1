using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Alvotor.Sockets.TCP;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
using Alvotor.Sockets.UDP;
using Xunit;

namespace Alvotor.Sockets.Tests
{
    public class ServerTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Starts the HTTP server on loopback with a handler like the programs' ones, sends the raw
        /// request and returns the raw response (the server closes the connection).
        /// </summary>
        private static string Exchange(string rawRequest)
        {
            var server = new HttpServer();
            server.LocalEP = new IPEndPoint(IPAddress.Loopback, FreePort());
            server.OnRequestAvailable += (HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData) =>
            {
                if (request.Uri == "/hello")
                {
                    response.ContentType = "text/plain";
                    response.Headers["X-Method"] = HttpMethodHelper.ToString(request.Method);
                    response.ReadBodyFromString("hi " + request.GetArgumentAsString("name") + " " + request.GetArgumentAsInt("n", -1));
                }
                else if (request.Uri == "/digits")
                    response.ReadBodyFromString("0123456789");
            };
            server.Listen();
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, server.Port);
                    client.ReceiveTimeout = 10000;
                    var stream = client.GetStream();
                    byte[] data = Encoding.ASCII.GetBytes(rawRequest);
                    stream.Write(data, 0, data.Length);
                    return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void HttpServer_AnswersGetAndFormPost()
        {
            string get = Exchange("GET /hello?name=Ann%20B&n=3 HTTP/1.1\r\nHost: x\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 200 ", get);
            Assert.Contains("Content-Type: text/plain\r\n", get);
            Assert.Contains("X-Method: GET\r\n", get);
            // No keep-alive asked for: the server closes the connection and says so.
            Assert.Contains("Connection: close\r\n", get);
            Assert.EndsWith("\r\n\r\nhi Ann B 3", get);

            string body = "name=Bob+C&n=42";
            string post = Exchange("POST /hello HTTP/1.0\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
            Assert.StartsWith("HTTP/1.0 200 ", post);
            Assert.Contains("X-Method: POST\r\n", post);
            Assert.EndsWith("\r\n\r\nhi Bob C 42", post);
        }

        [Fact]
        public void HttpServer_MalformedRequestGets400()
        {
            string response = Exchange("NONSENSE\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 400 ", response);
        }

        [Fact]
        public void HttpServer_IdleConnectionIsClosedWithoutAnswer()
        {
            var server = new HttpServer();
            server.LocalEP = new IPEndPoint(IPAddress.Loopback, FreePort());
            server.ReadTimeout = 200;
            server.Listen();
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, server.Port);
                    client.ReceiveTimeout = 10000;
                    Assert.Equal("", new StreamReader(client.GetStream()).ReadToEnd());
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void HttpServer_RangeRequestGetsItsPart()
        {
            string response = Exchange("GET /digits HTTP/1.1\r\nRange: bytes=2-5\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 206 ", response);
            Assert.Contains("Content-Range: bytes 2-5/10\r\n", response);
            Assert.EndsWith("\r\n\r\n2345", response);

            response = Exchange("GET /digits HTTP/1.1\r\nRange: bytes=-3\r\n\r\n");
            Assert.Contains("Content-Range: bytes 7-9/10\r\n", response);
            Assert.EndsWith("\r\n\r\n789", response);
        }

        [Fact]
        public void TcpServer_AcceptsClient()
        {
            var server = new TcpServer();
            server.LocalEP = new IPEndPoint(IPAddress.Loopback, FreePort());
            var accepted = new ManualResetEvent(false);
            server.OnConnectionAvailable += (s, tcpClient) => { accepted.Set(); tcpClient.Close(); };
            server.Listen();
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, server.Port);
                    Assert.True(accepted.WaitOne(10000));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UdpServer_ReceivesDatagram()
        {
            var server = new UdpServer();
            server.LocalEP = new IPEndPoint(IPAddress.Loopback, FreePort());
            string received = null;
            var done = new ManualResetEvent(false);
            server.OnPacketReceived += message => { received = message.Message; done.Set(); };
            server.Listen();
            try
            {
                using (var client = new UdpClient())
                {
                    byte[] data = Encoding.ASCII.GetBytes("ping");
                    client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, server.Port));
                    Assert.True(done.WaitOne(10000));
                    Assert.Equal("ping", received);
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
