using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;

using Alvotor.Logging;

namespace Alvotor.Sockets.TCP.HTTP.Server
{
	/// <summary>
	/// The HTTP server class based the TCP Server
	/// </summary>
	/// <remarks>
	/// This class was derrived from TCP Server
	/// </remarks>
	public class HttpServer : TcpServer
	{
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="HttpServer"/> class.
    /// </summary>
		public HttpServer()
		{
			// Listens on port 80 on all interfaces by default. Binding to that port may require
			// elevated rights on the host.
			LocalEP = new IPEndPoint(IPAddress.Any, 80);
      LogSource = new LogMessageSource("ElderaSocket", "HttpServer");
		}
    #endregion

    #region Protected Variables
		/// <summary>
    /// The subscribers of the request available event
		/// </summary>
    protected RequestAvailableDelegate _onRequestAvailable = null;
		#endregion

		#region Private Variables
    private HttpVersion _version = HttpVersion.HTTP1_1;
    private int _readTimeout = 10000;
    private int _writeTimeout = 10000;
		#endregion

		#region Properties
    /// <summary>
    /// Gets or sets the version of HTTP used
    /// </summary>
    public HttpVersion Version
		{
			get { return _version; }
			set 
			{ 
				_version = value;
				// A value of 0 is replaced with HTTP/1.1, so the server never runs with the zero
				// enum value.
				if (_version == 0)
					_version = HttpVersion.HTTP1_1;
			}
		}

    /// <summary>
    /// Gets or sets the milliseconds to wait for reading a request
    /// </summary>
    public int ReadTimeout
    {
      get { return _readTimeout; }
      set
      {
        _readTimeout = value;
        // Zero or negative timeouts are raised to 1 ms and never passed on as "infinite"; a value
        // that small makes almost every read time out.
        if (_readTimeout <= 0)
          _readTimeout = 1;
      }
    }

    /// <summary>
    /// Gets or sets the milliseconds to wait for a write request response transaction
    /// </summary>
    public int WriteTimeout
    {
      get { return _writeTimeout; }
      set
      {
        _writeTimeout = value;
        if (_writeTimeout <= 0)
          _writeTimeout = 1;
      }
    }
    #endregion

    #region Events
    /// <summary>
    /// Holds the delegate for processing an incoming HTTP request
    /// </summary>
    /// <param name="sender">The HttpServer which is providing/sending the HTTP request </param>
    /// <param name="request">The incoming HTTP request</param>
    /// <param name="response">The HTTP response</param>
    /// <param name="userData">Userdata to be passed along</param>
    public delegate void RequestAvailableDelegate(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData);
    
    /// <summary>
		/// Notifies the users of subscribing to the request avaialble event
		/// </summary>
	  public event RequestAvailableDelegate OnRequestAvailable
	  {
		  add 
      {
        lock (EventLocker)
        {
          // Changes to the handler list are made under EventLocker so that
          // NotifyOnRequestAvailable always reads a complete delegate list.
          _onRequestAvailable += value;
        }
      }
		  remove 
      {
        lock (EventLocker)
        {
          // Removing null clears every subscriber, which differs from the usual event semantics
          // where that would do nothing.
          if (value == null)
            _onRequestAvailable = null;
          else
            _onRequestAvailable -= value;
        }
      }
	  }
    #endregion

    #region Triggers
    /// <summary>
    /// Triggers the on request available event handler
    /// </summary>
    protected virtual void NotifyOnRequestAvailable(HttpServerRequest request, HttpServerResponse response, ref object userData)
    {
      if (request == null)
        return;
      if (response == null)
        return;
      // The Server and Date headers are set before the handlers run, so a handler can overwrite
      // them.
      response.Server = LogSource.Process;
      response.Date = DateTime.Now;
      RequestAvailableDelegate onRequestAvailable;
      lock (EventLocker)
      {
        // The delegate list is copied inside the lock and invoked outside it, so handlers never
        // run while EventLocker is held and a concurrent unsubscribe cannot null the list
        // mid-call.
        onRequestAvailable = _onRequestAvailable;
      }
      if (onRequestAvailable != null)
        onRequestAvailable(this, request, response, ref userData);
    }
    #endregion

    #region Thread Function
    /// <summary>
    /// Processes the TCP request to HTTP
    /// </summary>
    /// <param name="tcpClient">The TCP client accepted requesting a service</param>
    protected override void ProcessRequest(TcpClient tcpClient)
    {
      if (tcpClient == null)
        return;

      Log("HTTP thread \"" + Thread.CurrentThread.Name + "\" started", LogLevel.DEBUG_LEVEL_5);

      // The same stream serves every request on this connection. The finally block closes it
      // whatever way the loop ends.
      Stream clientStream = tcpClient.GetStream();
      // userData is kept across all requests on one connection, so handlers can carry state from
      // one request to the next through the ref parameter.
      object userData = null;

      try
      {
        // Keep the connection alive if HTTP 1.1
        while (tcpClient.Connected)
        {
          HttpServerRequest request = null;
          HttpServerResponse response = null;

          #region Read and Parse the HTTP Request
          Log("Reading HTTP request...", LogLevel.DEBUG_LEVEL_5);
          // The request is created before reading so that the catch block can inspect how far
          // parsing got.
          request = new HttpServerRequest(tcpClient);
          try
          {
            // First attempt to read the HTTP request
            HttpServerRequest.ReadFromStream(request, clientStream, Version, ReadTimeout);
            // Now create an initial not found response based on the version.
            response = new HttpServerResponse(tcpClient, request.Version, 404);
          }
          catch (Exception ex)
          {
            // While still connected the error can be answered with a bad request response of our own
            if (tcpClient.Connected && !string.IsNullOrEmpty(request.MethodExtension))
            {
              // A bad request is still passed to the handlers, together with a 400 response at the
              // server's own version, and then sent back. The client is not disconnected.
              response = new HttpServerResponse(Version, 400);
              response.Msg = HttpResponseCodes.GetMessage(response.Code) + " (" + ex.Message + ")";
            }
            else
            {
              // Connection closed, or left idle, before receiving the request
              if (string.IsNullOrEmpty(request.MethodExtension))
                throw new IOException("Connection closed waiting for request.");
              // Throwing ends the keep-alive loop. An IOException, thrown when no method had been
              // read yet, is logged as information, while other failures are logged as warnings.
              throw new Exception("Connection lost while reading request.", ex);
            }
          }
          #endregion

          #region Process the HTTP Request
          Log("Processing HTTP request...", LogLevel.DEBUG_LEVEL_5);
          // Leftover bytes are drained only after the handlers run, so any bytes a pipelining
          // client sent early for the next request are discarded too.
          NotifyOnRequestAvailable(request, response, ref userData);
          // A Range request is answered with the requested part of the body the handler set.
          response.SelectRange(request);
          // Sometimes a NetworkStream will return extra unused bytes (presumably the "empty line")
          // so need to check before sending bytes via write.
          if (clientStream is NetworkStream)
            while ((clientStream as NetworkStream).DataAvailable)
              (clientStream as NetworkStream).ReadByte();
          #endregion

          #region Send HTTP Response
          // Close connection if not HTTP/1.1
          bool close = true;
          // The connection stays open only when the server, the response and the request's
          // Connection header all agree on HTTP/1.1 keep-alive.
          if (Version == HttpVersion.HTTP1_1 &&
            response.Version == HttpVersion.HTTP1_1 &&
            request.Connection.Equals("keep-alive", StringComparison.OrdinalIgnoreCase))
            close = false;
          // If the response doesnt have a content length then it means it may be transfer encoding it
          if (response.ContentLength < 0)
            close = true;
          // A connection that is closed after this response says so, so the client does not send its
          // next request on it.
          if (close)
            response.Connection = "close";
          try
          {
            Log("Returning HTTP response...", LogLevel.DEBUG_LEVEL_5);
            HttpServerResponse.WriteToStream(response, clientStream, WriteTimeout);
          }
          catch (Exception ex)
          {
            throw new Exception("Connection lost while writing response.", ex);
          }
          #endregion

          #region Connection Closing
          // Define close the connection
          if (close)
          {
            Log("Closing HTTP connection", LogLevel.DEBUG_LEVEL_5);
            // Once the client is closed, tcpClient.Connected becomes false and the loop ends. The
            // close calls in the finally block then run a second time.
            clientStream.Close();
            tcpClient.Close();
          }
          #endregion

          Log("HTTP request completed", LogLevel.DEBUG_LEVEL_5);
        }
      }
      catch (Exception ex)
      {
        // Can occur if the connection was timed out or closed
        if (ex is IOException)
          Log(ex.Message, LogLevel.INFORMATION);
        else
          Log(ex.Message, LogLevel.WARNING);
      }
      finally
      {
        if (clientStream != null)
          clientStream.Close();
        tcpClient.Close();
      }
      Log("HTTP thread finished", LogLevel.DEBUG_LEVEL_5);
    }
    #endregion
	}
}
