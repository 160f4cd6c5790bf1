// Stand-in for a Landarex player (016), as far as the media server reaches it: it announces itself
// on SNEBS as a video renderer (AyaneVideoRenderer), sends its mode as a status event, and answers
// the player HTTP API (http://127.0.0.1:5121/ams/landarex/api/...) that the server proxies to.
// "/control/mode/set/<mode>" changes the mode (and sends the event); every request is recorded and
// answered "OK <path>".
// Run: mono LandarexPlayer.exe [swSerialNo] [niceName]
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using EltaTo.SNEBS;

namespace Stubs.LandarexPlayer
{
    public class LandarexPlayerStandIn : IDisposable
    {
        public const string API = "/ams/landarex/api";
        public const int HTTP_PORT = 5121;

        private HttpListener _listener = new HttpListener();
        private SNEBSClient _snebs = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, HTTP_PORT);

        public List<string> Requests = new List<string>();
        public string Mode = "Video";

        public LandarexPlayerStandIn(string swSerialNo, string niceName)
        {
            _snebs.SwSerialNo = swSerialNo;
            _snebs.HwSerialNo = "HW-" + swSerialNo;
            _snebs.NiceName = niceName;
        }

        public void Start()
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + HTTP_PORT + API + "/");
            _listener.Start();
            _snebs.Start();
            _snebs.SendEventMsg(SNEBSURI.PLAYER_MODE_CHANGED, Mode);
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            _snebs.Stop();
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }

                string path = context.Request.Url.AbsolutePath.Substring(API.Length);
                lock (Requests) Requests.Add(path);
                Console.WriteLine(path);
                if (path.StartsWith("/control/mode/set/", StringComparison.OrdinalIgnoreCase))
                {
                    Mode = path.Substring("/control/mode/set/".Length);
                    _snebs.SendEventMsg(SNEBSURI.PLAYER_MODE_CHANGED, Mode);
                }

                byte[] body = Encoding.UTF8.GetBytes("OK " + path);
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            LandarexPlayerStandIn player = new LandarexPlayerStandIn(args.Length > 0 ? args[0] : "PLAYER-STANDIN", args.Length > 1 ? args[1] : "Living Room");
            player.Start();
            Console.WriteLine("Landarex player stand-in on 127.0.0.1:" + HTTP_PORT + API);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
