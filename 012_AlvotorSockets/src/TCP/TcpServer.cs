/*
 * Accepts TCP connections on a configurable local endpoint and hands each TcpClient to
 * OnConnectionAvailable subscribers. Listen stops any previous listener, opens a TcpListener and
 * starts a background thread running ReadMessage. That loop blocks on AcceptTcpClient and queues
 * each client to ProcessRequest on the thread pool, and ProcessRequest raises the event. Stop
 * clears the reader reference and stops the listener, which makes the pending accept throw and
 * ends the loop. Endpoint settings can change only while Active is false, and both event delegates
 * are read and written under EventLocker.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Threading;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Alvotor.Logging;

namespace Alvotor.Sockets.TCP
{
    /// <summary>
    /// The SSL properties are only stored here. Nothing in this class opens an SslStream, so they
    /// take effect only where other code reads them or uses HandleSSLRemoteCertificateValidation.
    /// </summary>
    public class TcpServer
    {
        #region Fields
        // Server's endpoint
        private IPEndPoint _localEP = new IPEndPoint(IPAddress.Any, 0);
        // Uses address / port concurrently with other applications.
        private bool _reuseAddress;

        // SSL certificate
        private X509Certificate _sslCertificate;
        // SSL protocol
        private SslProtocols _sslProtocol = SslProtocols.Tls;
        // SSL require client certificate
        private Boolean _sslRequireClientCertificate;
        // SSL check certificate revocation
        private Boolean _sslCheckCertificateRevocation;
        #endregion // Fields


        #region Events
        // Delegates
        public delegate void ConnectionAvailableDelegate(TcpServer tcpServer, TcpClient tcpClient);
        // SSL : https://msdn.microsoft.com/en-us/library/ax36wd9x.aspx
        // SSL : http://stackoverflow.com/questions/27874576/tcplistener-and-client-certificate
        // SSL : http://www.codeproject.com/Articles/248506/Sample-code-to-build-an-HTTP-Server-over-Internet/?fid=1583612&df=90&mpp=25&sort=Position&spc=Relaxed&tid=4315019
        public delegate Boolean SSLRemoteCertificateValidationDelegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);


        /// <summary>
        /// Raised when a new client is received and registered.
        /// </summary>
        protected ConnectionAvailableDelegate _onConnectionAvailable;
        /// <summary>
        /// Event raised when a new client is received and registered.
        /// </summary>
        public event ConnectionAvailableDelegate OnConnectionAvailable
        {
            add
            {
                // The lock keeps concurrent subscriptions from losing each other's handlers,
                // because += on a delegate field is a read-modify-write.
                lock (EventLocker) { _onConnectionAvailable += value; }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Passing null to -= removes every handler at once. With a normal event,
                    // removing null does nothing.
                    if (value == null) { _onConnectionAvailable = null; } // Remove all
                    else { _onConnectionAvailable -= value; } // Remove specific
                }
            }
        }
        /// <summary>
        /// Raised to validate the client SSL certificate.
        /// </summary>
        protected SSLRemoteCertificateValidationDelegate _onSSLRemoteCertificateValidation;
        /// <summary>
        /// Event raised to validate the client SSL certificate.
        /// </summary>
        public event SSLRemoteCertificateValidationDelegate OnSSLRemoteCertificateValidation
        {
            add
            {
                lock (EventLocker) { _onSSLRemoteCertificateValidation += value; }
            }
            remove
            {
                lock (EventLocker)
                {
                    // As with OnConnectionAvailable, removing null clears all validation handlers.
                    if (value == null) { _onSSLRemoteCertificateValidation = null; } // Remove all
                    else { _onSSLRemoteCertificateValidation -= value; } // Remove specific
                }
            }
        }

        /// <summary>
        /// Raises the OnConnectionAvailable event.
        /// </summary>
        /// <param name="tcpClient"></param>
        protected virtual void NotifyOnConnectionAvailable(TcpClient tcpClient)
        {
            // A null client is dropped without raising the event, so handlers always receive a
            // real connection.
            if (tcpClient == null) { return; }
            ConnectionAvailableDelegate dlg;
            // The delegate is copied under the lock and the copy is invoked outside it. A handler
            // that subscribes or unsubscribes therefore cannot deadlock, and a concurrent removal
            // cannot null the field between the check and the call.
            lock (EventLocker) { dlg = _onConnectionAvailable; }
            // Handlers run synchronously on the thread-pool thread that called ProcessRequest,
            // once per accepted client.
            if (dlg != null) { dlg(this, tcpClient); }
        }
        /// <summary>
        /// Raises the OnSSLRemoteCertificateValidation event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        protected virtual Boolean NotifyOnSSLRemoteCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            SSLRemoteCertificateValidationDelegate dlg;
            lock (EventLocker) { dlg = _onSSLRemoteCertificateValidation; }
            // When subscribers exist, their answer alone decides. For a multicast delegate, only
            // the last handler's return value comes back.
            if (dlg != null) { return dlg(sender, certificate, chain, sslPolicyErrors); }
            if (sslPolicyErrors == SslPolicyErrors.None) { return true; }
            // Without subscribers, no policy errors means accept. The only other accepted case is
            // a client that sent no certificate while client certificates are optional. For
            // example, RemoteCertificateNameMismatch, or any combination of flags, returns false.
            return !SSLRequireClientCertificate && sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable;
        }
        #endregion // Events


        #region Log
        // http://tools.ietf.org/html/rfc5424

        // Logger
        private LogMessageSource _logSource = new LogMessageSource("ElderaSocket", "TcpServer");
        /// <summary>
        /// The message source used with the Logger.
        /// </summary>
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
        /// <summary>
        /// Log filter defined by LogLevel.
        /// Valid value are: Debug, Info, Notice, Warn, Error, Critical, Alert, Emergency.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;
        /// <summary>
        /// Raising this hides more messages, lowering it shows more. It is read on every Log call,
        /// so changes apply at once.
        /// </summary>
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
        /// <summary>
        /// Sends a log message, with the specified level, to the Logger using a predefine LogMessageSource.
        /// Filtering is checked when this method is called.
        /// </summary>
        /// <param name="message">String message to log</param>
        /// <param name="level">LogLevel value to use to log this message</param>
        protected void Log(string message, LogLevel level = LogLevel.No)
        {
            // Messages whose level compares below the filter are dropped before a LogMessage is
            // built. Calls that omit the level pass LogLevel.No, so whether they are written
            // depends on where No sits in LogLevel relative to the filter.
            if (level < _logFilter) { return; }

            var logMessage = new LogMessage(_logSource, message, level);
            // Each message is tagged with LogSource and passed to the logger returned by
            // Logger.GetInstance.
            var logger = Logger.GetInstance();
            logger.Log(logMessage);
        }
        #endregion // Log


        #region Properties TCP Server
        /// <summary>
        /// Gets or sets the local endpoint for the server.
        /// Cannot be set while the server is active.
        /// </summary>
        public IPEndPoint LocalEP
        {
            get { return _localEP; }
            set
            {
                // A null value is ignored silently, so this setter can never make LocalEP null.
                if (value == null) { return; }
                // Active is true from a Listen call until Stop, because it only tests whether a
                // reader thread is recorded.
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
                // The shared _localEP is changed in place, so LocalEP shows the change too. A null
                // value is stored and later makes Listen throw ArgumentNullException.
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
                if (value == null) { return; }
                if (Active) { throw new Exception("Cannot set address while active."); }
                // IPAddress.Parse throws FormatException on text that is not an address, and the
                // stored address then stays unchanged.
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
                // The IPEndPoint setter rejects values outside 0 to 65535. Port 0 lets the system
                // choose a free port when the listener starts.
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
                // Read only by Listen, where it becomes the listener's ExclusiveAddressUse.
                _reuseAddress = value;
            }
        }
        #endregion // Properties TCP Server


        #region Properties SSL
        /// <summary>
        /// Gets or sets the SSL certificate (if any).
        /// </summary>
        public X509Certificate SSLCertificate
        {
            get { return _sslCertificate; }
            set
            {
                _sslCertificate = value;
            }
        }
        /// <summary>
        /// Gets or sets the SSL protocol.
        /// </summary>
        public SslProtocols SSLProtocol
        {
            get { return _sslProtocol; }
            set
            {
                _sslProtocol = value;
            }
        }
        /// <summary>
        /// Gets or sets whether the SSL server must authenticate the client with a certificate.
        /// Type: System.Boolean
        /// true to specify that the client must authenticate itself; otherwise, false.
        /// </summary>
        public Boolean SSLRequireClientCertificate
        {
            get { return _sslRequireClientCertificate; }
            set
            {
                _sslRequireClientCertificate = value;
            }
        }
        /// <summary>
        /// Gets or sets whether the SSL server should check the client certificate revocation.
        /// Type: System.Boolean
        /// true to specify that the certificate revocation list is checked during authentication; otherwise, false.
        /// </summary>
        public Boolean SSLCheckCertificateRevocation
        {
            get { return _sslCheckCertificateRevocation; }
            set
            {
                _sslCheckCertificateRevocation = value;
            }
        }
        #endregion // Properties SSL


        #region Locks
        // Lock used to ensure thread safety when events are accessed
        private object _eventLocker = new object();
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null) { _eventLocker = new object(); }
                return _eventLocker;
            }
        }
        #endregion // Locks


        #region Methods TCP Server
        /// <summary>
        /// Listen for incoming connections.
        /// </summary>
        public virtual void Listen()
        {
            // Stopping first makes a second Listen call replace the old listener and reader
            // instead of leaving the old socket bound.
            Stop();

            if (LocalEP == null) { throw new ArgumentNullException("LocalEP"); }
            // The IPAddress setter accepts null, so the address is checked here before TcpListener
            // receives it.
            if (LocalEP.Address == null) { throw new ArgumentNullException("LocalEP.Address"); }

            try
            {
                _socket = new TcpListener(LocalEP);
                // This must be set before Start binds the socket, because TcpListener refuses to
                // change it afterwards. ReuseAddress false gives exclusive use.
                _socket.ExclusiveAddressUse = !ReuseAddress;
                _socket.Start();

                // The thread is created only after Start succeeds, so a bind failure leaves Active
                // false.
                _reader = new Thread(ReadMessage);
                _reader.Name = "TCP Server (" + LocalEP.ToString() + ")";
                // As a background thread it does not keep the process alive once foreground
                // threads end.
                _reader.IsBackground = true;
                // The listener is passed as the thread argument, so the loop keeps using this
                // instance even after _socket is reassigned.
                _reader.Start(_socket);
                Log("Listening on " + LocalEP.ToString());
            }
            catch (SocketException socketEx)
            {
                Log("Unable to listen on " + LocalEP.ToString() + " (" + socketEx.Message + ")", LogLevel.ERROR);
                // The failure is logged, then passed on to the caller.
                throw socketEx;
            }
        }
        /// <summary>
        /// Whether the  server is listening for incoming connections.
        /// </summary>
        public bool Active
        {
            // This reflects only whether a reader reference is set, not whether the thread is
            // still running.
            get { return _reader != null; }
            set
            {
                // Setting true always calls Listen, which restarts the server even if it is
                // already active.
                if (value) { Listen(); }
                else { Stop(); }
            }
        }
        /// <summary>
        /// Stop listening for incoming connections.
        /// </summary>
        public virtual void Stop()
        {
            // Clearing the reader first makes Active false at once and makes the accept loop's
            // condition fail on its next check.
            _reader = null;

            // TcpListener.Stop makes a blocked AcceptTcpClient throw SocketException, which is how
            // ReadMessage ends.
            if (_socket != null) { _socket.Stop(); }
            _socket = null;
        }
        #endregion // Methods TCP Server


        #region Threads
        // The Socket which is the core to the application.
        protected TcpListener _socket;

        // The thread reading incoming connections.
        // Create a thread for each accepted connection
        protected Thread _reader;

        // Read incoming connections (each new http connection creates a thread).
        protected void ReadMessage(object obj)
        {
            TcpListener tcpListener = (TcpListener)obj;
            try
            {
                // The condition is checked only after each accept returns, so the loop mainly
                // exits through the exception raised when the listener stops.
                while (_reader != null)
                {
                    // AcceptTcpClient runs on this reader thread as the state argument, before
                    // queuing. The reader blocks until a client arrives, and each client is then
                    // handled on a pool thread, where the lambda receives it as threadContext.
                    ThreadPool.QueueUserWorkItem((threadContext) =>
                    {
                        ProcessRequest(threadContext as TcpClient);
                    }, tcpListener.AcceptTcpClient());
                }
            }
            catch (SocketException)
            {
                // A SocketException is the normal way out after Stop. Other exception types are
                // not caught here.
                Log("Stopped listening on " + LocalEP.ToString());
            }
        }

        // Process client requests
        protected virtual void ProcessRequest(TcpClient tcpClient)
        {
            // This is the per-connection override point. The base only raises
            // OnConnectionAvailable and never closes the client, so closing is left to subscribers
            // or overrides.
            if (tcpClient == null) { return; }
            NotifyOnConnectionAvailable(tcpClient);
        }
        #endregion // Threads


        #region SSL
        /// <summary>
        /// Generic implementation of an SslStream SSL certificate event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        public virtual Boolean HandleSSLRemoteCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The signature matches RemoteCertificateValidationCallback, so this method can be
            // given to an SslStream. The decision comes from
            // NotifyOnSSLRemoteCertificateValidation.
            return NotifyOnSSLRemoteCertificateValidation(sender, certificate, chain, sslPolicyErrors);
        }
        #endregion // SSL
    }
}
