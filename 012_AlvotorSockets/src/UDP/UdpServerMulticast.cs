/*
 * Extends UdpServer to bind a UDP socket and join an IPv4 multicast group. When LocalEP.Address is
 * Any, the group is joined on every address in LocalAddresses, or on the unicast IPv4 addresses
 * from NicTool; otherwise only on LocalEP.Address. Listen sets reuse, TTL and loopback before
 * binding, joins the group, then starts the inherited ReadMessage loop on a background thread. The
 * joined addresses are kept in _boundAddresses, and Send uses them to send one copy per interface,
 * or sends once through the listening socket when there are none.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Threading;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Sockets.UDP
{
    /// <summary>
    /// This UDP server class allows to bind and join the specified multicast group.
    /// The server can bind on a specific address (with multiple interface) and / or port, but will bind and join on all interface if no address is specified.
    /// The server then listens for incoming packets.
    /// Multicast packets can be send be specifing Multicast LocalEP / Adress / Port are all valid.
    /// If no port is specified on those values (in particular LocalEP.Port only !), the group port is used instead.
    /// </summary>
    public class UdpServerMulticast : UdpServer
    {
        // Interface adresses to use to bind a join a multicast group.
        // Leave empty to use all (IPv4 only).
        private IPAddress[] _localAddresses;

        // Address to join for multicast receiving / emitting.
        // Save value as it is needed for sending.
        private IPAddress _group;
        // Echo sent datagrams.
        private bool _loopback = true;
        // Number of routers that datagram can pass through before being discarded.
        // 0 = host, 1 = subnet, < 32 = site, < 64 = Region, < 128 = continent, 255 = unrestricted.
        private Int32 _timeToLive = 1;

        // We don't know how many bound addresses we will have, so use a list.
        private IPAddress[] _boundAddresses;

        /// <summary>
        /// Gets or sets the local IP listening address for the server.
        /// Null or Empty, will cause the server to listen on all the NICs and also join the multicast group through all the NIC.
        /// If a address is set on LocalEP it overwrites this property.
        /// </summary>
        public IPAddress[] LocalAddresses
        {
            get { return _localAddresses; }
            // There is no Active guard, because the list is read only on the next Listen.
            set { _localAddresses = value; }
        }
        /// <summary>
        /// Gets or sets the multicast group IP address.
        /// Cannot be set while the server is active.
        /// </summary>
        public IPAddress GroupIP
        {
            get { return _group; }
            set
            {
                if (Active) { throw new Exception("Cannot set group while active."); }
                _group = value;
            }
        }
        /// <summary>
        /// Gets or sets a string representation of the multicast group IP address.
        /// Cannot be set while the server is active.
        /// </summary>
        public string Group
        {
            // This throws NullReferenceException while no group has been set.
            get { return GroupIP.ToString(); }
            set
            {
                if (Active) { throw new Exception("Cannot set group while active."); }
                GroupIP = IPAddress.Parse(value);
            }
        }
        /// <summary>
        /// Gets or sets whether the echo sent datagrams.
        /// Cannot be set while the server is active.
        /// </summary>
        public Boolean Loopback
        {
            get { return _loopback; }
            set
            {
                if (Active) { throw new Exception("Cannot set loopback while active."); }
                _loopback = value;
            }
        }
        /// <summary>
        /// Gets or sets the Time to Live to define the routing limit (for multicast).
        /// </summary>
        public Int32 TimeToLive
        {
            get { return _timeToLive; }
            set
            {
                _timeToLive = value;
                // Negative values clamp to 0. The TTL is applied to the listening socket only in
                // Listen, but it is read again for each per-interface socket in Send, so a change
                // while active affects later sends.
                if (_timeToLive < 0) { _timeToLive = 0; }
            }
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        public UdpServerMulticast()
        {
            // Address reuse lets other sockets bind the same port. Send needs this, because each
            // per-interface socket binds the same Port as the listening socket.
            LogSource = new LogMessageSource("ElderaSockect", "UdpServerMulticast");

            // We should always reuse address for multicast
            ReuseAddress = true;
        }


        /// <summary>
        /// Listen for incoming multicast connection.
        /// </summary>
        public override void Listen()
        {
            // Any previous socket is closed first, so repeated Listen calls rebind instead of
            // clashing with the old socket.
            Stop();

            if (LocalEP == null) { throw new ArgumentNullException("LocalEP"); }
            if (LocalEP.Address == null) { throw new ArgumentNullException("LocalEP.Address"); }

            try
            {
                // Reuse is set before Bind because the option only affects a bind made after it.
                _socket = new UdpClient();
                // Set socket options
                _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ReuseAddress);
                // TTL and loopback are also set before any datagram is sent, so they apply to all
                // traffic from this socket.
                _socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, TimeToLive);
                _socket.MulticastLoopback = Loopback;
                // Connect socket to specific local endpoint
                _socket.Client.Bind(LocalEP);
            }
            catch (SocketException socketEx)
            {
                // A bind failure is logged and passed on. No group has been joined and no reader
                // is running at this point.
                Log("Unable to listen on " + LocalEP.ToString() + " or join " + Group.ToString(), LogLevel.ERROR);
                throw socketEx;
            }

            // Join group (specific address or all)
            if (LocalEP.Address.ToString() == System.Net.IPAddress.Any.ToString())
            {
                // Bind on all nic if we don't support them
                if (_localAddresses != null && _localAddresses.Length > 0) { _boundAddresses = _localAddresses; }
                else { _boundAddresses = NicTool.GetAllUnicastIPAddressesIPv4(true, true, true); }
                foreach (var address in _boundAddresses)
                {
                    // If any join fails, JoinGroup closes the socket and throws, so Listen ends
                    // without starting a reader.
                    JoinGroup(GroupIP, address);
                }
            }
            else
            {
                JoinGroup(GroupIP, LocalEP.Address);
            }

            // Start listening
            _reader = new Thread(ReadMessage);
            _reader.Name = "UDP Server (" + LocalEP.ToString() + " / " + Group.ToString() + ")";
            _reader.IsBackground = true;
            _reader.Start(_socket);
            Log("Listening on " + LocalEP.ToString() + " and joined " + Group.ToString());
        }

        // Join the multicast group with the specfied IP address / NIC
        private void JoinGroup(IPAddress group, IPAddress addr)
        {
            try
            {
                // Join multicast group
                _socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, addr));
                Log("Joined group \"" + group.ToString() + "\" on interface \"" + addr.ToString() + "\"");
            }
            catch (SocketException socketEx)
            {
                Log("Unable to join group \"" + group.ToString() + "\" on interface \"" + addr.ToString() + "\"", LogLevel.ERROR);
                // The socket is closed so the port is released, and the error becomes a
                // MulticastJoinException carrying the socket error code, group and interface.
                _socket.Close();
                throw new MulticastJoinException(socketEx.ErrorCode, group, addr);
            }
        }
        /// <summary>
        /// Stop listening for incoming connections.
        /// </summary>
        public override void Stop()
        {
            // Clearing the reader first makes Active false before the socket is closed, and
            // closing ends the blocking receive.
            _reader = null;

            if (_socket != null) { _socket.Close(); }
            _socket = null;
        }


        #region Outgoing messages
        // Send the outgoing packet (whether it's a response or event).
        public override Int32 Send(UdpMessage udpMessage)
        {
            // While not listening, this returns 0 without sending, even before the arguments are
            // checked.
            if (_socket == null) { return 0; }
            if (udpMessage == null) { throw new ArgumentNullException("udpMessage"); }
            if (udpMessage.Data == null) { throw new ArgumentNullException("udpMessage.Data"); }
            var endpoint = udpMessage.Address;
            if (endpoint == null) { endpoint = new IPEndPoint(GroupIP, Port); }
            // Missing parts are filled from the server settings. A message to group:0 on a server
            // using port 5000 goes to group:5000, and the message's own endpoint now holds 5000.
            if (endpoint.Port == 0) { endpoint.Port = Port; }
            if (endpoint.Address == null) { endpoint.Address = GroupIP; }
            if (_boundAddresses == null)
            {
                // Single-interface case: the listening socket sends once and its byte count is
                // returned.
                return _socket.Send(udpMessage.Data, udpMessage.Data.Length, endpoint);
            }
            else
            {
                var sent = 0;
                foreach (var address in _boundAddresses)
                {
                    // A new socket per interface, bound to address:Port, makes each copy leave
                    // through that interface with the server's port as source.
                    var sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, TimeToLive);
                    sock.Bind(new IPEndPoint(address, Port));
                    sock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(GroupIP, address));
                    sent += sock.SendTo(udpMessage.Data, endpoint);
                    // Each per-interface socket is closed right after its single send.
                    sock.Close();
                }
                // The total is divided by the interface count through SafeDivide. For example, 100
                // bytes sent on 3 interfaces sums to 300 and reports 100.
                return sent.SafeDivide(_boundAddresses.Length, 0);
            }
        }
        #endregion // Outgoung messages
    }
}
