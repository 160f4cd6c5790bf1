/*
 * Announces this host as a discoverable device on a UDP multicast group and answers discovery
 * searches. The constructor stores the identity strings, points the multicast listener at its
 * group and port, and sets up a repeating one-minute timer. Start picks the first IPv4 unicast
 * address and its interface, begins listening, sends NOTIFY ALIVE at once and then on each tick,
 * while Stop sends OFFLINE and stops. Each packet is parsed into method, argument, version and
 * headers and passed to OnMessage. A matching SEARCH gets a unicast "200 OK" sent to the From
 * address if that address lies on a local subnet. PrepareMessage builds the header block shared by
 * every outgoing message, and logging reaches only OnLog subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using Alvotor.Logging;
using Alvotor.Sockets;
using Alvotor.Sockets.UDP;

namespace Alvotor.AppCtrl.Control4
{
    public class C4SDDP : IDisposable
    {
        #region Fields

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so Notify_Alive can run alongside packet handling.
        /// </summary>
        private Timer _timer;

        private UdpServerMulticast _server = new UdpServerMulticast();
        /// <summary>
        /// Set in InternalStart and null before the first Start, when My_IpAddress returns "" and
        /// the From header carries no address.
        /// </summary>
        private IPAddress _ipAddress;
        /// <summary>
        /// The interface found for _ipAddress; the MAC is read from it on each use.
        /// </summary>
        private NetworkInterface _networkInterface;

        private String _c4_Type = "";
        private String _c4_Manufacturer = "";
        private String _c4_Model = "";
        /// <summary>
        /// A list owned by this instance; the constructor copies the caller's entries into it, so
        /// later changes to the caller's list don't show up here.
        /// </summary>
        private List<String> _c4_Proxies = new List<String>();
        private String _c4_Driver = "";
        private String _c4_ConfigUrl = "";

        /// <summary>
        /// One lock guards both _onMessage and _onLog.
        /// </summary>
        protected object _eventLocker = new object();

        #endregion

        #region Delegates

        public delegate void MessageDelegate(String method, String argument, String version, Dictionary<String,String> headers);

        public delegate void LogDelegate(String message, LogLevel level);
        #endregion

        #region Public Properties

        public String My_IpAddress
        {
            get
            {
                if (_ipAddress == null) return "";
                return _ipAddress.ToString();
            }
        }
        public String My_MacAddress
        {
            get
            {
                if (_networkInterface == null) return "";
                // Bytes 00 1A 2B 3C 4D 5E give "00:1A:2B:3C:4D:5E"; PrepareMessage lowercases this
                // inside Host.
                return String.Join(":", _networkInterface.GetPhysicalAddress().GetAddressBytes().Select(z => z.ToString("X2")).ToArray<String>());
            }
        }
        
        public String C4_Type
        {
            get { return _c4_Type; }
            private set { _c4_Type = value; }
        }
        public String C4_Manufacturer
        {
            get { return _c4_Manufacturer; }
            private set { _c4_Manufacturer = value; }
        }
        public String C4_Model
        {
            get { return _c4_Model; }
            private set { _c4_Model = value; }
        }
        public List<String> C4_Proxies
        {
            get { return _c4_Proxies; }
            private set { _c4_Proxies = value; }
        }
        public String C4_Driver
        {
            get { return _c4_Driver; }
            private set { _c4_Driver = value; }
        }
        public String C4_ConfigUrl
        {
            get { return _c4_ConfigUrl; }
            private set { _c4_ConfigUrl = value; }
        }
        #endregion

        #region Public Constructors

        /// <summary>
        /// C4SDDP Object
        /// </summary>
        public C4SDDP(String type, String manufacturer, String model, List<String> proxies, String driver, String configUrl)
        {
            C4_Type = type;
            C4_Manufacturer = manufacturer;
            C4_Model = model;
            C4_Driver = driver;
            C4_ConfigUrl = configUrl;

            C4_Proxies.Clear();
            if (proxies != null)
            {
                foreach (String proxy in proxies)
                {
                    C4_Proxies.Add(proxy);
                }
            }

            // The group and port are used both for listening and for multicast notifications, and
            // 1902 is also the default reply port and the advertised From port.
            _server.Group = "239.255.255.250";
            _server.Port = 1902;
            _server.OnPacketReceived += new UdpServer.PacketReceivedDelegate(OnPacketReceived);

            _timer = new System.Timers.Timer();
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.AutoReset = true;
            // 60000 ms. AutoReset repeats ALIVE every minute until Stop, well inside the Max-Age
            // of 1800 sent in each message.
            _timer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
        }

        #endregion

        #region Events
        /// <summary>
        /// Notifies the Message event.
        /// </summary>
        public event MessageDelegate OnMessage
        {
            add
            {
                lock (_eventLocker)
                {
                    _onMessage += value;
                }
            }
            remove
            {
                lock (_eventLocker)
                {
                    // Removing null clears every subscriber at once.
                    if (value == null)
                    {
                        _onMessage = null;
                        return;
                    }
                    _onMessage -= value;
                }
            }
        }
        protected MessageDelegate _onMessage = null;
        /// <summary>
        /// Copies the delegate under the lock and invokes it outside, so a handler may unsubscribe
        /// without deadlock. It runs on whatever thread received the packet.
        /// </summary>
        protected virtual void NotifyOnMessage(String method, String argument, String version, Dictionary<String, String> headers)
        {
            MessageDelegate onMessageEvent;
            lock (_eventLocker)
            {
                onMessageEvent = _onMessage;
            }

            if (onMessageEvent != null)
            {
                onMessageEvent(method, argument, version, headers);
            }
        }

        /// <summary>
        /// Notifies the Log event.
        /// </summary>
        public event LogDelegate OnLog
        {
            add
            {
                lock (_eventLocker)
                {
                    _onLog += value;
                }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        _onLog = null;
                        return;
                    }
                    _onLog -= value;
                }
            }
        }
        protected LogDelegate _onLog = null;
        protected virtual void NotifyOnLog(String message, LogLevel level)
        {
            LogDelegate onLogEvent;
            lock (_eventLocker)
            {
                onLogEvent = _onLog;
            }

            if (onLogEvent != null)
            {
                onLogEvent(message, level);
            }
        }
        #endregion

        #region Private Methods

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Notify_Alive();
        }
        /// <summary>
        /// With no OnLog subscribers, messages are dropped.
        /// </summary>
        protected void Log(String message, LogLevel level = LogLevel.DEFAULT)
        {
            NotifyOnLog(message, level);
        }
        public void Dispose()
        {
            Stop();
        }

        private void InternalStart()
        {
            // The first address returned is used. If none is found, _ipAddress and
            // _networkInterface keep their previous values.
            IPAddress[] ipAddresses = NicTool.GetAllUnicastIPAddressesIPv4(true, true, true);
            if (ipAddresses.Count() > 0)
            {
                _ipAddress = ipAddresses[0];
                _networkInterface = NicTool.FindNetworkInterface(_ipAddress);
            }

            Log("Starting...");
            try
            {
                // Listens on all interfaces whatever _ipAddress is; that address only fills the
                // outgoing headers.
                _server.IPAddress = System.Net.IPAddress.Any;
                _server.Listen();
                Notify_Alive();
                _timer.Start();
                Log("Started.");
            }
            catch (Exception ex)
            {
                Log("Unable to start (" + ex.Message + ")", LogLevel.ERROR);
                // Logged, then passed on to the caller of Start.
                throw ex;
            }
        }

        private void InternalStop()
        {
            Log("Stopping...");
            // The timer stops first so no ALIVE follows the OFFLINE. OFFLINE goes out before the
            // server stops, because Notify refuses to send when the server is inactive.
            _timer.Stop();
            Notify_Offline();
            _server.Stop();
            Log("Stopped.");
        }
        #endregion

        #region Public Methods
        public Boolean Start()
        {
            // Restarts when already running, which sends OFFLINE and then ALIVE. It always returns
            // true; failures surface as exceptions.
            if (Active == true) InternalStop();
            InternalStart();
            return true;
        }
        public Boolean Active
        {
            get { return _server.Active; }
            set
            {
                if (value == true) Start();
                else Stop();
            }
        }
        public void Stop()
        {
            InternalStop();
        }
        private void OnPacketReceived(UdpMessage udpMessage)
        {
            // Decoded with code page 1251; replies are encoded as ASCII in Send.
            String message = Encoding.GetEncoding(1251).GetString(udpMessage.Data, 0, udpMessage.Data.Length);

            String method = "";
            String argument = "";
            String version = "";
            Dictionary<String, String> headers = ParseMessage(out method, out argument, out version, message);

            // Every packet is forwarded, whatever its method.
            NotifyOnMessage(method, argument, version, headers);

            // The method match is case-sensitive, while the argument is compared without regard to
            // case.
            if (method.Equals("SEARCH"))
            {
                // Assumes C4_Type contains ':'. The first part, e.g. "SolsaTra" from
                // "SolsaTra:AMS", allows a prefix match, and "*" matches any type.
                String type = C4_Type.Substring(0, C4_Type.IndexOf(":"));
                if (argument.Equals("*") || argument.StartsWith(type, StringComparison.OrdinalIgnoreCase) || argument.Equals(C4_Type, StringComparison.OrdinalIgnoreCase))
                {
                    String ip = "";
                    Int32 udp = 1902;
                    if (headers.ContainsKey("From"))
                    {
                        String[] parts = Regex.Split(headers["From"].Trim(), ":");
                        if (parts.Length == 2)
                        {
                            ip = parts[0].Trim();
                            Int32.TryParse(parts[1].Trim(), out udp);
                        }
                    }

                    Int32 transaction = 0;
                    if (headers.ContainsKey("Tran")) Int32.TryParse(headers["Tran"].Trim(), out transaction);

                    Int32 timeout = 0;
                    if (headers.ContainsKey("Timeout")) Int32.TryParse(headers["Timeout"].Trim(), out timeout);


                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("SDDP/1.0 200 OK");    
                    // Echoes the searcher's Tran so it can match this reply. The value is 0 if the
                    // header is missing or not a number.
                    sb.AppendLine("Tran: " + transaction);

                    sb = PrepareMessage(sb);
                    Send(ip, udp, sb.ToString());
                }
            }
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// The first line must be three space-separated tokens, so "SEARCH * SDDP/1.0" gives method
        /// SEARCH, argument * and version SDDP/1.0; any other count leaves all three "". Later
        /// "Name: value" lines become headers, and a repeated name makes Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<String,String> ParseMessage(out String method, out String argument, out String version, String message)
        {
            method = "";
            argument = "";
            version = "";
            Dictionary<String, String> headers = new Dictionary<string, string>();

            String[] lines = message.Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length <= 0) return headers;

            Boolean headerLine = true;
            foreach (String line in lines)
            {
                if (headerLine == true)
                {
                    // Splits on single spaces, so a double space yields an empty token and the
                    // line is not taken as the request line.
                    String[] parts = Regex.Split(line.Trim(), " ");
                    if (parts.Length == 3)
                    {
                        method = parts[0].Trim();
                        argument = parts[1].Trim();
                        version = parts[2].Trim();
                    }
                    headerLine = false;
                }
                else
                {
                    Int32 pos = line.IndexOf(':');
                    if (pos > 0)
                    {
                        String header = line.Substring(0, pos).Trim();
                        String value = line.Substring(pos + 1).Trim();
                        // Strips at most one leading and one trailing quote and then trims, so "\"
                        // a \"" becomes "a".
                        if (value.StartsWith("\"")) value = value.Substring(1);
                        if (value.EndsWith("\"")) value = value.Substring(0, value.Length - 1);
                        value = value.Trim();

                        headers.Add(header, value);
                    }
                }
            }

            return headers;
        }

        #endregion

        #region Notifications

        private StringBuilder PrepareMessage(StringBuilder sb)
        {
            if (sb == null) sb = new StringBuilder();
            sb.AppendLine("From: \"" + My_IpAddress + ":1902\"");
            String host = "_mac_" + My_MacAddress + "_ip_" + My_IpAddress;
            sb.AppendLine("Host: \"" + host.ToLower() + "\"");
            sb.AppendLine("Max-Age: 1800");
            sb.AppendLine("Type: \"" + C4_Type + "\"");
            sb.AppendLine("Manufacturer: \""  + C4_Manufacturer + "\"");
            sb.AppendLine("Model: \""  + C4_Model + "\"");
            sb.AppendLine("Driver: \""  + C4_Driver + "\"");
            if (!String.IsNullOrWhiteSpace(C4_ConfigUrl))
            {
                String configUrl = C4_ConfigUrl.Replace("<ipaddress>", My_IpAddress);
                sb.AppendLine("Config-URL: \"" + configUrl + "\"");
            }
            if (C4_Proxies != null && C4_Proxies.Count > 0)
            {
                // The first proxy is also listed as primary. All proxies are comma-joined, so
                // ["a","b"] gives "a,b" and a single entry gives just "a".
                sb.AppendLine("Primary-Proxy: \"" + C4_Proxies[0] + "\"");
                String proxies = "";
                for (int i = 0; i < C4_Proxies.Count - 1; i++)
                {
                    proxies += C4_Proxies[i] + ",";
                }
                proxies += C4_Proxies[C4_Proxies.Count - 1];
                sb.AppendLine("Proxies: \"" + proxies + "\"");
            }
            return sb;
        }
        private Boolean Notify(String message)
        {
            if (message == null) return false;
            try
            {
                // Returns false when not listening, after logging.
                if (_server.Active == false)
                {
                    Log("Unable to send message (server not running)", LogLevel.NOTICE);
                }
                else
                {
                    // Multicasts to the group and port; true only when more than zero bytes were
                    // sent.
                    return (_server.Send(new UdpMessage(new IPEndPoint(_server.GroupIP, _server.Port), message)) > 0);
                }
            }
            catch (Exception ex)
            {
                Log("Failed to send message (" + ex.Message + ")", LogLevel.ERROR);
            }
            return false;
        }
        /// <summary>
        /// Public so callers can announce at other times. Before Start it only logs that the server
        /// is not running.
        /// </summary>
        public void Notify_Alive()
        {
            StringBuilder sbMessages = new StringBuilder();
            sbMessages.AppendLine("NOTIFY ALIVE SDDP/1.0");
            sbMessages = PrepareMessage(sbMessages);
            Log("Sending ALIVE...");
            Notify(sbMessages.ToString());
        }
        public void Notify_Offline()
        {
            StringBuilder sbMessages = new StringBuilder();
            sbMessages.AppendLine("NOTIFY OFFLINE SDDP/1.0");
            sbMessages = PrepareMessage(sbMessages);
            Log("Sending OFFLINE...");
            Notify(sbMessages.ToString());
        }
        public void Notify_Identify()
        {
            StringBuilder sbMessages = new StringBuilder();
            sbMessages.AppendLine("NOTIFY IDENTIFY SDDP/1.0");
            sbMessages = PrepareMessage(sbMessages);
            Log("Sending IDENTIFY...");
            Notify(sbMessages.ToString());
        }


        /// <summary>
        /// Replies go unicast from a new socket rather than through the multicast server. A blank
        /// address or a port outside 1..65535 is ignored.
        /// </summary>
        private void Send(String ipAddress, Int32 udpPort, String message)
        {
            if (String.IsNullOrWhiteSpace(ipAddress)) return;
            if (udpPort <= 0 || udpPort > IPEndPoint.MaxPort) return;
            IPAddress target = IPAddress.Parse(ipAddress);
            // Only addresses inside a subnet of an up interface get a reply.
            if (!IsOnLocalNetwork(target))
            {
                Log("Ignoring SEARCH reply to " + target + " (not on a local network)", LogLevel.NOTICE);
                return;
            }
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            byte[] send_buffer = Encoding.ASCII.GetBytes(message);
            IPEndPoint sender = new IPEndPoint(target, udpPort);
            sock.SendTo(send_buffer, sender);
        }

        private static Boolean IsOnLocalNetwork(IPAddress address)
        {
            if (address == null || address.AddressFamily != AddressFamily.InterNetwork) return false;
            byte[] target = address.GetAddressBytes();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up) continue;
                foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null) continue;
                    byte[] local = unicast.Address.GetAddressBytes();
                    byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                    if (local.Length != target.Length || mask.Length != target.Length) continue;
                    Boolean match = true;
                    for (int i = 0; i < target.Length; i++)
                    {
                        if ((local[i] & mask[i]) != (target[i] & mask[i])) { match = false; break; }
                    }
                    if (match) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Preset identity with a single proxy; the "&lt;ipaddress&gt;" placeholder in its config
        /// URL is filled when messages are built.
        /// </summary>
        public static C4SDDP NewEpic()
        {
            List<String> proxies = new List<string>();
            proxies.Add("media_player");

            return new C4SDDP("SolsaTra:AMS", "PririTia", "Epic (AMS)", proxies, "priritia_epic.c4i", "http://<ipaddress>:5151");
        }

        /// <summary>
        /// A second preset with the same structure, differing in type, model, proxy, driver and
        /// config URL port.
        /// </summary>
        public static C4SDDP NewOvation()
        {
            List<String> proxies = new List<string>();
            proxies.Add("media_service");

            return new C4SDDP("SolsaTra:OMS", "PririTia", "Ovation (OMS)", proxies, "priritia_ovation.c4i", "http://<ipaddress>:4742");
        }
        #endregion
    }
}
