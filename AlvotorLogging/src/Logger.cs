using System;
using System.Configuration;
using System.Net.Sockets;
using System.Text;

namespace Alvotor.Logging
{
  /// <summary>
  /// Process-wide logger: sends every message by UDP to the logging server.
  /// </summary>
  /// <remarks>
  /// The server's address and port come from the application settings "Alvotor.Logging.ServerAddress" and
  /// "Alvotor.Logging.ServerPort" (default 127.0.0.1:5910, the logging server's UDP port). Logging never throws.
  /// </remarks>
  public class Logger
  {
    #region Constants
    /// <summary>
    /// Instance id of the default logger (all ids share one logger).
    /// </summary>
    public const long INSTANCE_DEFAULT = -1;
    public const long kAnonymousInstance = -1;
    public const long LOGGER_ID_NOT_DEFINED = -1;

    public const string DEFAULT_SERVER_ADDRESS = "127.0.0.1";
    public const int DEFAULT_SERVER_PORT = 5910;
    #endregion

    #region Members
    private static Logger _singleton = null;
    private static readonly object _singletonLocker = new object();
    private readonly object _sendLocker = new object();
    private UdpClient _udpClient = null;
    #endregion

    private Logger()
    {
      Enabled = true;
      ServerAddress = DEFAULT_SERVER_ADDRESS;
      ServerPort = DEFAULT_SERVER_PORT;
      try
      {
        string address = ConfigurationManager.AppSettings["Alvotor.Logging.ServerAddress"];
        if (!string.IsNullOrEmpty(address)) ServerAddress = address;
        int port;
        if (int.TryParse(ConfigurationManager.AppSettings["Alvotor.Logging.ServerPort"], out port)) ServerPort = port;
      }
      catch { /* no settings: defaults */ }
    }

    #region Instances
    /// <summary>
    /// The logger.
    /// </summary>
    public static Logger GetInstance()
    {
      lock (_singletonLocker)
      {
        if (_singleton == null) _singleton = new Logger();
        return _singleton;
      }
    }

    /// <summary>
    /// The logger (every instance id gives the same logger).
    /// </summary>
    public static Logger GetInstance(long id)
    {
      return GetInstance();
    }

    public static Logger Instance
    {
      get { return GetInstance(); }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Messages are sent only while enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Address of the logging server.
    /// </summary>
    public string ServerAddress { get; set; }

    /// <summary>
    /// UDP port of the logging server.
    /// </summary>
    public int ServerPort { get; set; }
    #endregion

    /// <summary>
    /// Send a message to the logging server.
    /// </summary>
    public void Log(LogMessage message)
    {
      if (!Enabled || (message == null)) return;

      try
      {
        byte[] data = Encoding.ASCII.GetBytes(message.AsXmlDocumentString());
        lock (_sendLocker)
        {
          if (_udpClient == null) _udpClient = new UdpClient();
          _udpClient.Send(data, data.Length, ServerAddress, ServerPort);
        }
      }
      catch { /* logging never fails its caller */ }
    }
  }
}
