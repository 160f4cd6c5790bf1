namespace EltaTo.AMS.Landarex.Core.Http
{
    using System;
    using Alvotor.Sockets.TCP.HTTP;
    using Alvotor.Sockets.TCP.HTTP.Server;

    /// <summary>
    /// The player's HTTP server: every request is answered by the API processor as an HTML page
    /// (or "OK" for a control request).
    /// </summary>
    public class PlayerHttpServer : HttpServer
    {
        public PlayerHttpServer(HtmlApiProcessor processor, int port)
        {
            if (processor == null) throw new ArgumentNullException("processor");
            this.Processor = processor;
            this.Port = port;
            this.OnRequestAvailable += PlayerHttpServer_OnRequestAvailable;
        }

        public HtmlApiProcessor Processor { get; private set; }

        private void PlayerHttpServer_OnRequestAvailable(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData)
        {
            if (request == null || response == null) return;
            response.ContentType = "text/html";
            response.ReadBodyFromString(this.Processor.Process(sender, request, response, ref userData));
        }
    }
}
