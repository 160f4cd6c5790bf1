using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alvotor.Logging;

namespace Alvotor.Sockets.UDP
{
    public class UdpServer
    {
        #region Fields
        // Server's endpoint
        private IPEndPoint _localEP = new IPEndPoint(IPAddress.Any, 0);
        // Uses address / port concurrently with other applications.
        private bool _reuseAddress;
        #endregion // Fields


        #region Events
        // Delegates
        public delegate void PacketReceivedDelegate(UdpMessage message);


        // Events lock
        protected object _eventLocker = new object();

        /// <summary>
        /// Raised when a packet is received.
        /// </summary>
        protected PacketReceivedDelegate _onPacketReceived;
        /// <summary>
        /// Event raised when a packet is received.
        /// </summary>
        public event PacketReceivedDelegate OnPacketReceived
        {
            add
            {
                lock (_eventLocker) { _onPacketReceived += value; }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null) { _onPacketReceived = null; } // Remove all
                    else { _onPacketReceived -= value; } // Remove specific
                }
            }
        }
        /// <summary>
        /// Raises the OnPacketReceived event.
        /// </summary>
        /// <param name="message"></param>
        protected virtual void NotifyOnPacketReceived(UdpMessage message)
        {
            PacketReceivedDelegate dlg;
            lock (_eventLocker) { dlg = _onPacketReceived; }
            if (dlg != null) { dlg(message); }
        }
        #endregion // Events


        #region Log
        // http://tools.ietf.org/html/rfc5424

        // Logger
        private LogMessageSource _logSource = new LogMessageSource("ElderaSocket", "UdpServer");
        /// <summary>
        /// The message source used with the Logger.
        /// </summary>
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
        /// <summary>
        /// Log filter defined by LogLevel.
        /// Valid value are: Debug, Info, Notice, Warn, Error, Critical, Alert, Emergency.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
        /// <summary>
        /// Sends a log message, with the specified level, to the Logger using a predefine LogMessageSource.
        /// Filtering is checked when this method is called.
        /// </summary>
        /// <param name="message">String message to log</param>
        /// <param name="level">LogLevel value to use to log this message</param>
        protected void Log(string message, LogLevel level = LogLevel.No)
        {
            if (level < _logFilter) { return; }

            var logMessage = new LogMessage(_logSource, message, level);
            var logger = Logger.GetInstance();
            logger.Log(logMessage);
        }
        #endregion // Log


        #region Properties UDP Server
        /// <summary>
        /// Gets or sets the local endpoint for the server.
        /// Cannot be set while the server is active.
        /// </summary>
        public IPEndPoint LocalEP
        {
            get { return _localEP; }
            set
            {
                if (Active) { throw new Exception("Cannot set endpoint while active."); }
                _localEP = value;
            }
        }
        /// <summary>
        /// Gets or sets the local IP address for the server.
        /// Cannot be set while the server is active.
        /// </summary>
        public IPAddress IPAddress
        {
            get
            {
                return _localEP.Address;
            }
            set
            {
                if (Active) { throw new Exception("Cannot set address while active."); }
                _localEP.Address = value;
            }
        }
        /// <summary>
        /// Gets or sets a string representation of the local IP address for the server.
        /// Cannot be set while the server is active.
        /// </summary>
        public string Address
        {
            get
            {
                return _localEP.Address.ToString();
            }
            set
            {
                if (Active) { throw new Exception("Cannot set address while active."); }
                _localEP.Address = IPAddress.Parse(value);
            }
        }
        /// <summary>
        /// Gets or sets the local port for the server.
        /// Cannot be set while the server is active.
        /// </summary>
        public int Port
        {
            get { return _localEP.Port; }
            set
            {
                if (Active) { throw new Exception("Cannot set port while active."); }
                _localEP.Port = value;
            }
        }
        /// <summary>
        /// Gets or sets whether the server can use its address / post concurently with other applications.
        /// Default = false.
        /// Cannot be set while the server is active.
        /// </summary>
        public bool ReuseAddress
        {
            get { return _reuseAddress; }
            set
            {
                if (Active) { throw new Exception("Cannot set address reuse while active."); }
                _reuseAddress = value;
            }
        }
        #endregion // Properties UDP Server


        #region Methods UDP Server
        /// <summary>
        /// Listen for incoming connections.
        /// </summary>
        public virtual void Listen()
        {
            Stop();

            if (LocalEP == null) { throw new ArgumentNullException("LocalEP"); }
            if (LocalEP.Address == null) { throw new ArgumentNullException("LocalEP.Address"); }

            try
            {
                _socket = new UdpClient();
                _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ReuseAddress);
                _socket.Client.Bind(LocalEP);

                _reader = new Thread(ReadMessage);
                _reader.Name = "UDP Server (" + LocalEP.ToString() + ")";
                _reader.IsBackground = true;
                _reader.Start(_socket);
                Log("Listening on " + LocalEP.ToString());
            }
            catch (SocketException socketEx)
            {
                Log("Unable to listen on " + LocalEP.ToString() + " (" + socketEx.Message + ")", LogLevel.ERROR);
                throw socketEx;
            }
        }
        /// <summary>
        /// Whether the  server is listening for incoming connections.
        /// </summary>
        public bool Active
        {
            get { return _reader != null; }
            set
            {
                if (value) { Listen(); }
                else { Stop(); }
            }
        }
        /// <summary>
        /// Stop listening for incoming connections.
        /// </summary>
        public virtual void Stop()
        {
            _reader = null;

            if (_socket != null) { _socket.Close(); }
            _socket = null;
        }
        #endregion // Methods UDP Server


        #region Threads
        // The Socket which is the core to the application.
        protected UdpClient _socket;

        // The thread reading incoming packets.
        protected Thread _reader;

        // Read incoming packets.
        protected void ReadMessage(object obj)
        {
            UdpClient udpClient = (UdpClient)obj;
            try
            {
                while (_reader != null)
                {
                    // Blocking call to receive messages
                    IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] buffer = new byte[2048];
                    try
                    {
                        buffer = udpClient.Receive(ref endpoint);
                    }
                    catch (SocketException socketEx)
                    {
                        if (socketEx.SocketErrorCode == SocketError.ConnectionReset) { continue; }
                        throw;
                    }
                    UdpMessage udpMessage = new UdpMessage(endpoint, buffer);
                    ProcessMessage(udpMessage);
                }
            }
            catch (SocketException)
            {
                Log("Stopped listening on " + LocalEP.ToString());
            }
            catch (ObjectDisposedException)
            {
                Log("Stopped listening on " + LocalEP.ToString());
            }
        }
        #endregion // Threads


        #region Process incoming requests
        // Process incoming packets
        protected void ProcessMessage(UdpMessage message)
        {
            if (message == null) { return; }
            NotifyOnPacketReceived(message);
        }
        #endregion // Process incoming requests


        #region Outgoing messages
        // Send the outgoing packet (whether it's a response or event).
        public virtual Int32 Send(UdpMessage udpMessage)
        {
            if (_socket == null) { return 0; }
            if (udpMessage == null) { throw new ArgumentNullException("udpMessage"); }
            if (udpMessage.Data == null) { throw new ArgumentNullException("udpMessage.Data"); }
            IPEndPoint endpoint = udpMessage.Address;
            if (endpoint == null) { throw new ArgumentNullException("udpMessage.Address"); }
            if (endpoint.Address == null) { throw new ArgumentNullException("udpMessage.Address.Address"); }
            if (endpoint.Address.ToString() == IPAddress.Broadcast.ToString())
            {
                _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            }
            else
            {
                _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, false);
            }
            return _socket.Send(udpMessage.Data, udpMessage.Data.Length, endpoint);
        }
        #endregion // Outgoung messages
    }
}
