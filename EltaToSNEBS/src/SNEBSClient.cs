using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using Alvotor.Logging;
using Alvotor.Sockets;
using Alvotor.Sockets.UDP;
using EltaTo.SNEBS.DNS;

namespace EltaTo.SNEBS
{
    /// <summary>
    /// A member of the SNEBS bus (Serial Number and Event Bus Services): peer-to-peer UDP multicast.
    /// Every client announces its own record, keeps the records of the other members (peers) and
    /// sends / receives events. There is no server.
    /// Frames are UTF-8 text: a first line "SNEBS/1.0 KIND", "Key: value" header lines (values
    /// URI-escaped), an empty line and the body. KIND is ANNOUNCE, QUERY (announce and ask
    /// everybody to announce), EVENT or BYE.
    /// </summary>
    public class SNEBSClient : SNEBSPeerCore
    {
        #region Settings

        // Each setting is read from the application settings ("EltaTo.SNEBS.Group", ".Port",
        // ".Interface"), else from the environment (AMS_SNEBS_GROUP, AMS_SNEBS_PORT, AMS_SNEBS_INTERFACE).

        /// <summary>
        /// Multicast group; default 230.26.35.2.
        /// </summary>
        public static string DefaultGroup = Setting("Group", "AMS_SNEBS_GROUP", "230.26.35.2");

        /// <summary>
        /// Multicast UDP port; default 5350.
        /// </summary>
        public static int DefaultPort = Int32.Parse(Setting("Port", "AMS_SNEBS_PORT", "5350"));

        /// <summary>
        /// Interface address(es) used to join the group and send, comma separated. "0.0.0.0" (or "*")
        /// means every NIC of the machine (a real installation). Default 127.0.0.1: the loopback
        /// interface only, and then datagrams get a time-to-live of 0 so none leaves this machine.
        /// </summary>
        public static string DefaultInterface = Setting("Interface", "AMS_SNEBS_INTERFACE", "127.0.0.1");

        /// <summary>Seconds between two announcements; a peer silent for 3 periods is dropped.</summary>
        public static int AnnouncePeriodSeconds = 60;

        private static string Setting(string name, string environmentVariable, string defaultValue)
        {
            string s = null;
            try { s = ConfigurationManager.AppSettings["EltaTo.SNEBS." + name]; }
            catch (ConfigurationErrorsException) { }
            if (String.IsNullOrEmpty(s)) s = Environment.GetEnvironmentVariable(environmentVariable);
            return String.IsNullOrEmpty(s) ? defaultValue : s.Trim();
        }

        #endregion

        #region Fields

        private const string PROTOCOL = "SNEBS/1.0";
        private const string KIND_ANNOUNCE = "ANNOUNCE";
        private const string KIND_QUERY = "QUERY";
        private const string KIND_EVENT = "EVENT";
        private const string KIND_BYE = "BYE";

        private readonly string _instance = Guid.NewGuid().ToString("N");
        private readonly object _locker = new object();
        private readonly Dictionary<string, SNEBSPeer> _peers = new Dictionary<string, SNEBSPeer>();
        private UdpServerMulticast _server;
        private Timer _timer;
        private bool _synchronizeNiceName;

        #endregion

        #region Constructor

        public SNEBSClient(string svcClass, string svcId, int svcPort = 0)
        {
            base.SvcClass = svcClass;
            base.SvcID = svcId;
            base.SvcPort = svcPort;
            base.Distance = 0;
            base.IPAddress = OwnIPAddress();
        }

        #endregion

        #region Properties

        /// <summary>Gets the service class.</summary>
        public override string SvcClass { get { return base.SvcClass; } set { } }
        /// <summary>Gets the service ID.</summary>
        public override string SvcID { get { return base.SvcID; } set { } }
        /// <summary>Gets this machine's own non-loopback IPv4 address (127.0.0.1 if there is none).</summary>
        public override string IPAddress { get { return base.IPAddress; } set { } }
        /// <summary>Always 0 for the own record.</summary>
        public override int Distance { get { return 0; } set { } }

        /// <summary>
        /// Gets and sets the nice name; a running client announces a change at once.
        /// </summary>
        public override string NiceName
        {
            get { return base.NiceName; }
            set
            {
                base.NiceName = value;
                if (IsRunning) Send(KIND_ANNOUNCE, "", "", "");
            }
        }

        /// <summary>Gets and sets whether the nice name is kept in step with the licence agent (stored flag).</summary>
        public bool SynchronizeNiceName { get { return _synchronizeNiceName; } set { _synchronizeNiceName = value; } }

        /// <summary>Whether the client is started.</summary>
        public bool IsRunning { get { lock (_locker) { return _server != null; } } }

        #endregion

        #region Events

        /// <summary>Raised for every event addressed to everybody or to this SwSerialNo.</summary>
        public event SNEBSMessageDelegate OnMessage;

        /// <summary>Raised once for every newly seen member.</summary>
        public event JoinDelegate OnJoin;

        #endregion

        #region Log

        private LogMessageSource _logSource = new LogMessageSource("SNEBS", "SNEBSClient");
        private LogLevel _logFilter = LogLevel.Info;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        private void Log(string message, LogLevel level = LogLevel.Info)
        {
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion

        #region Start / Stop

        /// <summary>
        /// Joins the group and asks every member to announce itself.
        /// </summary>
        public void Start()
        {
            Stop();

            UdpServerMulticast server = new UdpServerMulticast();
            server.LogFilter = LogFilter;
            server.Group = DefaultGroup;
            server.LocalEP = new IPEndPoint(System.Net.IPAddress.Any, DefaultPort);
            List<IPAddress> interfaces = new List<IPAddress>();
            foreach (string s in DefaultInterface.Split(','))
            {
                if (s.Trim() == "*" || s.Trim() == "0.0.0.0" || s.Trim() == "") continue;
                interfaces.Add(System.Net.IPAddress.Parse(s.Trim()));
            }
            if (interfaces.Count > 0)
            {
                server.LocalAddresses = interfaces.ToArray();
                // Host only when every interface is a loopback one.
                if (interfaces.TrueForAll(System.Net.IPAddress.IsLoopback)) server.TimeToLive = 0;
            }
            else if (NicTool.GetAllUnicastIPAddressesIPv4(true, true, true).Length == 0)
            {
                server.LocalAddresses = new IPAddress[] { System.Net.IPAddress.Loopback };
                server.TimeToLive = 0;
            }
            server.OnPacketReceived += Server_OnPacketReceived;
            server.Listen();

            lock (_locker)
            {
                _server = server;
                RunningSince = DateTime.Now;
                _peers.Clear();
                _timer = new Timer(Timer_Elapsed, null, AnnouncePeriodSeconds * 1000, AnnouncePeriodSeconds * 1000);
            }
            Log("Started on " + DefaultGroup + ":" + DefaultPort + " (" + DefaultInterface + ")");
            Send(KIND_QUERY, "", "", "");
        }

        /// <summary>
        /// Says goodbye and leaves the group. Can be called from an OnJoin/OnMessage handler.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning) return;
            try { Send(KIND_BYE, "", "", ""); }
            catch (Exception ex) { Log("Unable to send BYE (" + ex.Message + ")", LogLevel.Warning); }

            UdpServerMulticast server;
            lock (_locker)
            {
                server = _server;
                _server = null;
                if (_timer != null) _timer.Dispose();
                _timer = null;
                _peers.Clear();
            }
            server.OnPacketReceived -= Server_OnPacketReceived;
            server.Stop();
            Log("Stopped");
        }

        #endregion

        #region Peers

        /// <summary>Copies of all known peers.</summary>
        public List<SNEBSPeer> ListAllPeers()
        {
            List<SNEBSPeer> list = new List<SNEBSPeer>();
            lock (_locker)
            {
                foreach (SNEBSPeer peer in _peers.Values) list.Add(peer.Copy());
            }
            return list;
        }

        /// <summary>Copies of the peers offering the service ID.</summary>
        public List<SNEBSPeer> FindPeers(string svcId)
        {
            return ListAllPeers().FindAll(p => String.Equals(p.SvcID, svcId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The peer with the software serial number, null if there is none.</summary>
        public SNEBSPeer FindPeer(string swSerialNo)
        {
            if (String.IsNullOrEmpty(swSerialNo)) return null;
            return ListAllPeers().Find(p => String.Equals(p.SwSerialNo.Trim(), swSerialNo.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The nice name of the peer with the software serial number and service ID; "" if there is none.</summary>
        public string FindNiceName(string swSerialNo, string svcId)
        {
            SNEBSPeer peer = FindPeers(svcId).Find(p => String.Equals(p.SwSerialNo.Trim(), (swSerialNo ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
            return peer == null ? "" : peer.NiceName;
        }

        #endregion

        #region Sending

        /// <summary>
        /// Sends an event to every member, or only to the installation with toSwSerialNo.
        /// </summary>
        public void SendEventMsg(string uri, string body = "", string toSwSerialNo = "")
        {
            if (String.IsNullOrEmpty(uri)) throw new ArgumentNullException("uri");
            Send(KIND_EVENT, uri, body, toSwSerialNo);
        }

        private void Send(string kind, string uri, string body, string to)
        {
            UdpServerMulticast server;
            lock (_locker) { server = _server; }
            if (server == null)
            {
                Log("Not started: " + kind + " " + uri + " not sent", LogLevel.Warning);
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(PROTOCOL).Append(' ').Append(kind).Append("\r\n");
            Header(sb, "Instance", _instance);
            Header(sb, "SwSerialNo", SwSerialNo);
            Header(sb, "HwSerialNo", HwSerialNo);
            Header(sb, "IPAddress", IPAddress);
            Header(sb, "SvcClass", SvcClass);
            Header(sb, "SvcID", SvcID);
            Header(sb, "SvcPort", SvcPort.ToString());
            Header(sb, "NiceName", NiceName);
            Header(sb, "AboutPath", AboutPath);
            Header(sb, "RunningSince", RunningSince.ToUniversalTime().ToString("o"));
            if (!String.IsNullOrEmpty(uri)) Header(sb, "URI", uri);
            if (!String.IsNullOrEmpty(to)) Header(sb, "To", to);
            sb.Append("\r\n");
            sb.Append(body ?? "");

            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            try
            {
                server.Send(new UdpMessage(new IPEndPoint(server.GroupIP, server.Port), data));
                Log("Sent " + kind + " " + uri, LogLevel.Debug);
            }
            catch (Exception ex)
            {
                Log("Unable to send " + kind + " " + uri + " (" + ex.Message + ")", LogLevel.Error);
            }
        }

        private static void Header(StringBuilder sb, string key, string value)
        {
            sb.Append(key).Append(": ").Append(Uri.EscapeDataString(value ?? "")).Append("\r\n");
        }

        private void Timer_Elapsed(object state)
        {
            try
            {
                // Drop peers that have been silent for three periods.
                DateTime limit = DateTime.Now.AddSeconds(-3 * AnnouncePeriodSeconds);
                lock (_locker)
                {
                    List<string> stale = new List<string>();
                    foreach (KeyValuePair<string, SNEBSPeer> kv in _peers)
                        if (kv.Value.LastActivity < limit) stale.Add(kv.Key);
                    foreach (string key in stale) _peers.Remove(key);
                }
                Send(KIND_ANNOUNCE, "", "", "");
            }
            catch (Exception ex)
            {
                Log("Announce failed (" + ex.Message + ")", LogLevel.Error);
            }
        }

        #endregion

        #region Receiving

        private void Server_OnPacketReceived(UdpMessage udpMessage)
        {
            try
            {
                Process(udpMessage);
            }
            catch (Exception ex)
            {
                // Never let a bad frame or a handler end the receiving thread.
                Log("Unable to process frame from " + udpMessage.Address + " (" + ex.Message + ")", LogLevel.Warning);
            }
        }

        private void Process(UdpMessage udpMessage)
        {
            if (udpMessage == null || udpMessage.Data == null) return;
            string text = Encoding.UTF8.GetString(udpMessage.Data);

            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (end < 0) return;
            string body = text.Substring(end + 4);
            string[] lines = text.Substring(0, end).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            if (!lines[0].StartsWith(PROTOCOL + " ", StringComparison.Ordinal)) return;
            string kind = lines[0].Substring(PROTOCOL.Length + 1).Trim();

            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon <= 0) continue;
                headers[lines[i].Substring(0, colon).Trim()] = Uri.UnescapeDataString(lines[i].Substring(colon + 1).Trim());
            }

            string instance = Get(headers, "Instance");
            if (String.IsNullOrEmpty(instance) || instance == _instance) return;

            if (kind == KIND_BYE)
            {
                lock (_locker) { _peers.Remove(instance); }
                Log("Peer left: " + Get(headers, "SwSerialNo"), LogLevel.Debug);
                return;
            }

            // Every frame carries the sender's record.
            SNEBSPeer peer;
            bool joined = false;
            lock (_locker)
            {
                if (_server == null) return;
                if (!_peers.TryGetValue(instance, out peer))
                {
                    peer = new SNEBSPeer();
                    peer.Instance = instance;
                    _peers.Add(instance, peer);
                    joined = true;
                }
                peer.SwSerialNo = Get(headers, "SwSerialNo");
                peer.HwSerialNo = Get(headers, "HwSerialNo");
                peer.IPAddress = Get(headers, "IPAddress");
                peer.SvcClass = Get(headers, "SvcClass");
                peer.SvcID = Get(headers, "SvcID");
                int port;
                peer.SvcPort = Int32.TryParse(Get(headers, "SvcPort"), out port) ? port : 0;
                peer.NiceName = Get(headers, "NiceName");
                peer.AboutPath = Get(headers, "AboutPath");
                DateTime since;
                if (DateTime.TryParse(Get(headers, "RunningSince"), null, System.Globalization.DateTimeStyles.RoundtripKind, out since))
                    peer.RunningSince = since.ToLocalTime();
                peer.Distance = IsLocal(peer.IPAddress, udpMessage.Address) ? 0 : 1;
                peer.LastActivity = DateTime.Now;
                peer = peer.Copy();
            }

            if (kind == KIND_QUERY) Send(KIND_ANNOUNCE, "", "", "");

            if (joined)
            {
                Log("Peer joined: " + peer.SvcID + " " + peer.SwSerialNo + " (" + peer.IPAddress + ")", LogLevel.Debug);
                JoinDelegate onJoin = OnJoin;
                if (onJoin != null) onJoin(peer);
            }

            if (kind == KIND_EVENT)
            {
                string to = Get(headers, "To");
                if (to.Length > 0 && !to.Trim().Equals(SwSerialNo.Trim(), StringComparison.OrdinalIgnoreCase)) return;
                SNEBSMessage message = new SNEBSMessage(Get(headers, "URI"), peer, body, to);
                Log("Received " + message.URI + " from " + peer.SwSerialNo, LogLevel.Debug);
                SNEBSMessageDelegate onMessage = OnMessage;
                if (onMessage != null) onMessage(message);
            }
        }

        private static string Get(Dictionary<string, string> headers, string key)
        {
            string value;
            return headers.TryGetValue(key, out value) ? value : "";
        }

        #endregion

        #region Addresses

        private static string OwnIPAddress()
        {
            // On the loopback interface only, peers reach this one at the loopback address.
            bool loopbackOnly = true;
            foreach (string s in DefaultInterface.Split(','))
            {
                IPAddress a;
                if (!System.Net.IPAddress.TryParse(s.Trim(), out a) || !System.Net.IPAddress.IsLoopback(a)) loopbackOnly = false;
            }
            if (loopbackOnly) return System.Net.IPAddress.Loopback.ToString();

            try
            {
                IPAddress[] addresses = NicTool.GetAllUnicastIPAddressesIPv4(true, true, true);
                if (addresses.Length > 0) return addresses[0].ToString();
            }
            catch { }
            return System.Net.IPAddress.Loopback.ToString();
        }

        private static bool IsLocal(string ipAddress, IPEndPoint source)
        {
            if (source != null && System.Net.IPAddress.IsLoopback(source.Address)) return true;
            try
            {
                foreach (IPAddress a in NicTool.GetAllUnicastIPAddressesIPv4(false, false, false))
                    if (a.ToString() == ipAddress) return true;
            }
            catch { }
            return false;
        }

        #endregion
    }
}
