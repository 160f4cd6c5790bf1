// Stand-in for a Control4 controller: the video library that 006 Alvotor.AppCtrl.Control4 (IOTool)
// fills over TCP. One request line per connection ("CLEARALL id", "REMOVE id control4Id",
// "ADD id field=value&...", "REFRESHNAVIGATORS"), one reply line ("OK", "OK control4Id", "ERROR text").
// It keeps the titles it was given per device and prints each request.
// Run: mono Control4Controller.exe [port]   (default 8750, on 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Control4Controller
{
    public class Control4ControllerStandIn : IDisposable
    {
        private TcpListener _listener;
        private int _nextId = 1;
        private readonly object _locker = new object();

        /// <summary>device ID -> (Control4 ID -> fields of the title)</summary>
        public Dictionary<int, Dictionary<int, Dictionary<string, string>>> Libraries = new Dictionary<int, Dictionary<int, Dictionary<string, string>>>();
        public List<string> Requests = new List<string>();
        public int NavigatorRefreshes;

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            if (_listener != null) _listener.Stop();
        }

        public Dictionary<int, Dictionary<string, string>> Library(int deviceId)
        {
            lock (_locker)
            {
                Dictionary<int, Dictionary<string, string>> library;
                if (!Libraries.TryGetValue(deviceId, out library))
                    Libraries[deviceId] = library = new Dictionary<int, Dictionary<string, string>>();
                return library;
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line = reader.ReadLine();
                if (line == null) return;
                string reply = Handle(line);
                byte[] data = Encoding.UTF8.GetBytes(reply + "\r\n");
                stream.Write(data, 0, data.Length);
            }
        }

        public string Handle(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 3);
            lock (_locker)
            {
                // ADD is recorded without its fields (the art alone can be large).
                Requests.Add(parts[0] == "ADD" && parts.Length > 1 ? "ADD " + parts[1] : line);
                Console.WriteLine(Requests[Requests.Count - 1]);
                int deviceId;
                switch (parts[0])
                {
                    case "REFRESHNAVIGATORS":
                        NavigatorRefreshes++;
                        return "OK";
                    case "CLEARALL":
                        if (parts.Length < 2 || !int.TryParse(parts[1], out deviceId)) return "ERROR device";
                        Library(deviceId).Clear();
                        return "OK";
                    case "REMOVE":
                        int control4Id;
                        if (parts.Length < 3 || !int.TryParse(parts[1], out deviceId) || !int.TryParse(parts[2], out control4Id)) return "ERROR arguments";
                        return Library(deviceId).Remove(control4Id) ? "OK" : "ERROR unknown title " + control4Id;
                    case "ADD":
                        if (parts.Length < 3 || !int.TryParse(parts[1], out deviceId)) return "ERROR arguments";
                        Dictionary<string, string> fields = parts[2].Split('&').Select(f => f.Split(new[] { '=' }, 2))
                            .ToDictionary(f => f[0], f => f.Length > 1 ? Uri.UnescapeDataString(f[1]) : "");
                        if (!fields.ContainsKey("SystemGuid") || !fields.ContainsKey("Title")) return "ERROR missing title";
                        // A title sent again replaces the one of the same system guid.
                        foreach (int old in Library(deviceId).Where(v => v.Value["SystemGuid"] == fields["SystemGuid"]).Select(v => v.Key).ToList())
                            Library(deviceId).Remove(old);
                        int id = _nextId++;
                        Library(deviceId)[id] = fields;
                        return "OK " + id;
                    default:
                        return "ERROR unknown request";
                }
            }
        }

        public static void Main(string[] args)
        {
            Control4ControllerStandIn standIn = new Control4ControllerStandIn();
            standIn.Start(args.Length > 0 ? int.Parse(args[0]) : 8750);
            Console.WriteLine("Control4 controller stand-in on 127.0.0.1:" + standIn.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
