/*
 * Runs a single logging server that listens on UDP, HTTP and TCP using addresses and ports taken
 * from an XML configuration kept under the install location. Log messages arrive as UDP packets,
 * and the server's own messages come from Log; both go through ProcessMessage, which appends them
 * to a daily file, pushes them to every connected TCP client and raises OnLogMessage. The HTTP
 * side serves small pages for viewing, downloading and deleting log files and for editing the
 * configuration, which is saved back to disk. A background thread started by Start deletes old log
 * files every hour so the count and size limits are kept. Create the instance through GetInstance,
 * then call Start; Stop turns off all three listeners and the monitor.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Threading;
using Alvotor.Sockets.TCP;
using Alvotor.Sockets.TCP.HTTP.Server;
using System.Text;
using System.IO;
using Alvotor.Sockets.UDP;
using System.Collections.Generic;
using Alvotor.Logging.Server.Core.Http;
using System.Net;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Logging.Server.Core
{
  /// <summary>
  /// The main class for LogServer.
  /// </summary>
  public class ServerCore
  {
    #region Members
    
    /// <summary>
    /// Path location where configuration and data is stored.
    /// </summary>
    private DirectoryInfo _installLocation = null;

    /// <summary>
    /// Singleton instance of the server core.
    /// </summary>
    static ServerCore _singleton = null;

    /// <summary>
    /// Server configuration.
    /// </summary>
    private Configuration _config = new Configuration();

    /// <summary>
    /// UDP Server.
    /// </summary>
    private UdpServer _udpServer = new UdpServer();

    /// <summary>
    /// HTTP Server.
    /// </summary>
    private HttpServer _httpServer = new HttpServer();

    /// <summary>
    /// TCP Server.
    /// </summary>
    private TcpServer _tcpServer = new TcpServer();

    /// <summary>
    /// Event locker.
    /// </summary>
    private object _eventLocker = new object();

    /// <summary>
    /// Delegate for receiving logging messages.
    /// </summary>
    /// <param name="sender">Sender of this event.</param>
    /// <param name="message">Log message received.</param>
    public delegate void LogMessageDelegate(object sender, ReceivedLogMessage message);

    /// <summary>
    /// Cached method to notify when a logging message is received.
    /// </summary>
    protected LogMessageDelegate _onLogMessage = null;

    /// <summary>
    /// Background disk usage monitoring thread.
    /// </summary>
    private Thread _monitor = null;

    #endregion

    #region Properties

    /// <summary>
    /// LogServer's singleton instance.
    /// </summary>
    /// <param name="installLocation">Server's location, only used on the very first call to this method.</param>
    /// <returns>The singleton instance.</returns>
    public static ServerCore GetInstance(DirectoryInfo installLocation = null)
    {
      // The instance is created lazily on the first call, so installLocation only matters then and
      // is ignored by every later call.
      if (_singleton == null)
      {
        _singleton = new ServerCore(installLocation);
      }

      return _singleton;
    }

    /// <summary>
    /// Data location, writable folder.
    /// </summary>
    public static DirectoryInfo DataLocation
    {
      get
      {
        // Built anew on each read under the machine-wide application data folder; ServerCore
        // itself reads and writes its files under InstallLocation instead.
        return new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + DATAFOLDER);
      }
    }

    private readonly static string DATAFOLDER = Path.DirectorySeparatorChar + "Alvotor" + Path.DirectorySeparatorChar + "Logging" + Path.DirectorySeparatorChar;

    /// <summary>
    /// LogServer's configuration.
    /// </summary>
    /// <remarks>Setter also saves configuration to config file.</remarks>
    public Configuration Config
    {
      get { return _config; }
      set
      {
        // Assigning the whole object also writes it to the XML file, so a change made through this
        // setter persists across restarts.
        _config = value;
        SaveConfiguration(this.ConfigLocation);
      }
    }

    /// <summary>
    /// XML config's file location.
    /// </summary>
    private FileInfo ConfigLocation
    {
      // Stays null until InstallLocation is set, which turns LoadConfiguration and
      // SaveConfiguration into no-ops.
      get { return (InstallLocation == null) ? null : InstallLocation.GetFileInfo("\\ElderaLogServerConfig.xml"); }
    }

    /// <summary>
    /// Load configuration from specied file.
    /// </summary>
    /// <param name="location">XML file, no load if 'null'.</param>
    private void LoadConfiguration(FileInfo location)
    {
      if (location == null) return;

      try
      {
        // A failed load is handled below: a default configuration is saved and becomes current,
        // but only if that save succeeds; otherwise _config keeps its previous value.
        _config = Configuration.LoadFromFile(location);
      }
      catch (Exception ex)
      {
        Configuration defaultConfig = new Configuration();
        defaultConfig.LogFolder = new DirectoryInfo(this.InstallLocation.FullName + "Logs");

        // Log error
        Log("Unable to load configuration (" + ex.Message + ")", LogLevel.Warning);

        // Save default config
        try
        {
          // Writes the default to the same file name that ConfigLocation uses, so the next Start
          // loads it without error.
          Configuration.SaveToFile(this.InstallLocation.GetFileInfo("\\ElderaLogServerConfig.xml"), defaultConfig);
          _config = defaultConfig;
        }
        catch (Exception ex2)
        {
          Log("Unable to save configuration (" + ex2.Message + ")", LogLevel.Error);
        }
      }
    }

    /// <summary>
    /// Save configuration to specified file.
    /// </summary>
    /// <param name="location">XML file, no save if 'null'.</param>
    private void SaveConfiguration(FileInfo location)
    {
      if (location == null) return;

      try
      {
        // Creates the folder first so the save also works on a fresh install.
        Directory.CreateDirectory(location.DirectoryName);

        Configuration.SaveToFile(location, Config);
      }
      catch (Exception ex)
      {
        Log("Unable to save configuration (" + ex.Message + ")", LogLevel.Error);
      }
    }

    /// <summary>
    /// Install location where the server is launched.
    /// </summary>
    public DirectoryInfo InstallLocation
    {
      get { return _installLocation; }
      private set { _installLocation = value; }
    }

    /// <summary>
    /// UDP Server instance.
    /// </summary>
    public UdpServer UdpServer
    {
      get { return _udpServer; }
    }

    /// <summary>
    /// HTTP Server instance
    /// </summary>
    public HttpServer HttpServer
    {
      get { return _httpServer; }
    }

    /// <summary>
    /// TCP Server instance.
    /// </summary>
    public TcpServer TcpServer
    {
      get { return _tcpServer; }
    }

    /// <summary>
    /// Locker instance for thread-safe calls.
    /// </summary>
    protected object EventLocker
    {
      get
      {
        // Recreated on demand if it is ever null, so add, remove and notify always have an object
        // to lock on.
        if (_eventLocker == null) _eventLocker = new object();
        return _eventLocker;
      }
    }

    /// <summary>
    /// Received log message event handler.
    /// </summary>
    public event LogMessageDelegate OnLogMessage
    {
      add
      {
        lock (EventLocker) { _onLogMessage += value; }
      }
      remove
      {
        // Removing a null handler clears every subscriber at once.
        lock (EventLocker) { if (value == null) _onLogMessage = null; else _onLogMessage -= value; }
      }
    }

    /// <summary>
    /// Notify the OnLogMessage event.
    /// </summary>
    /// <param name="message">Logging message received.</param>
    /// <remarks>
    /// Use of this method ensures that all events handled are thread-safe.
    /// </remarks>
    protected virtual void NotifyOnLogMessage(ReceivedLogMessage message)
    {
      LogMessageDelegate onLogMessage;

      // The delegate is read under the lock and called outside it, so handlers run without holding
      // the lock, and a concurrent unsubscribe cannot change the list this call invokes.
      lock (EventLocker) { onLogMessage = _onLogMessage; }

      if (onLogMessage != null) onLogMessage(this, message);
    }
    
    /// <summary>
    /// Source information for this logging source.
    /// </summary>
    public LogMessageSource LogSource
    {
      get { return _logSource; }
      set { _logSource = value; }
    }
    private LogMessageSource _logSource = new LogMessageSource("LogServer", "Core");

    /// <summary>
    /// Logging verbosity to use.
    /// </summary>
    /// <remarks>Default is to log warnings and above.</remarks>
    public LogLevel LogFilter
    {
      get { return _logFilter; }
      set
      {
        _logFilter = value;

        // Apply filter to sub-components as well
        this.UdpServer.LogFilter = this.LogFilter;
        // Every change is copied to the three listeners so they filter at the same level as the
        // core.
        this.HttpServer.LogFilter = this.LogFilter;
        this.TcpServer.LogFilter = this.LogFilter;
      }
    }
    /// <summary>
    /// Writing this field directly skips the copy to the listeners that the property setter does.
    /// </summary>
    public LogLevel _logFilter = LogLevel.Warning;

    /// <summary>
    /// Logs a message (if filter allows it).
    /// </summary>
    /// <param name="message">Message to log.</param>
    /// <param name="level">Logging level of message.</param>
    protected void Log(string message, LogLevel level = LogLevel.Information)
    {
      // Messages below the current filter are dropped; the rest go through ProcessMessage just
      // like remote messages, so they are written to file, sent to TCP clients and raised as
      // events.
      if (level < _logFilter) return;

      // Process message as if coming from a remote machine
      this.ProcessMessage(new ReceivedLogMessage(new LogMessage(_logSource, message, level)));
    }
    #endregion

    List<TcpClient> _clients = new List<TcpClient>();

    #region Constructors
    
    /// <summary>
    /// Create an instance of the logging server's application.
    /// </summary>
    /// <param name="installLocation">Location of all files needed by the server.</param>
    private ServerCore(DirectoryInfo installLocation)
    {
      // Ensure directory exists
      Directory.CreateDirectory(installLocation.FullName);

      // Has to be set before the configuration is loaded, because ConfigLocation is derived from
      // it.
      this.InstallLocation = installLocation;

      // Load configuration
      LoadConfiguration(ConfigLocation);

      // Set logging properties
      LogFilter = LogLevel.Error;
      // Handlers are attached only once, here, while Start and Stop just switch the listeners on
      // and off, so a restart never adds duplicate subscriptions.
      this.UdpServer.OnPacketReceived += new UdpServer.PacketReceivedDelegate(UdpServer_OnPacketReceived);
      
      this.HttpServer.OnRequestAvailable += new HttpServer.RequestAvailableDelegate(HttpServer_OnRequestAvailable);
      this.TcpServer.OnConnectionAvailable += new TcpServer.ConnectionAvailableDelegate(TcpServer_OnConnectionAvailable);
      // Start after Stop binds the ports again while closed connections still hold them.
      this.HttpServer.ReuseAddress = true;
      this.TcpServer.ReuseAddress = true;
    }
    #endregion

    #region Server methods

    /// <summary>
    /// Starts the listening server based on the configuration.
    /// </summary>
    public void Start()
    {
      // Make sure we're stopped first (only when we restart)
      if (IsRunning()) Stop();

      // Reload configuration
      LoadConfiguration(ConfigLocation);

      // Listeners start in the order UDP, HTTP, TCP; if any step throws, the catch calls Stop to
      // turn off those already listening, logs the error and throws it again to the caller.
      try
      {
        // Prepare the UDP server
        this.UdpServer.Address = this.Config.UdpAddress;
        this.UdpServer.Port = this.Config.UdpPort;
        this.UdpServer.Listen();

        // Prepare the HTTP server
        this.HttpServer.Address = this.Config.HttpAddress;
        this.HttpServer.Port = this.Config.HttpPort;
        this.HttpServer.Listen();

        // Prepare the TCP server
        this.TcpServer.Address = this.Config.TcpAddress;
        this.TcpServer.Port = this.Config.TcpPort;
        this.TcpServer.Listen();

        // Start monitoring
        StartMonitor();
      }
      catch (Exception ex)
      {
        Stop();
        Log("Unable to start server (" + ex.Message + ")", LogLevel.Fatal);
        throw ex;
      }
    }

    /// <summary>
    /// Indicate whether one of the service is still running.
    /// </summary>
    /// <returns>'true' if the server is active and listening for connections.</returns>
    public bool IsRunning()
    {
      // Any single active listener counts as running, so after a partial start Start still calls
      // Stop before binding again.
      if (UdpServer.Active) return true;
      if (HttpServer.Active) return true;
      if (TcpServer.Active) return true;
      return false;
    }

    /// <summary>
    /// Stop the server.
    /// </summary>
    public void Stop()
    {
      // Stop monitoring
      StopMonitor();

      // Stop UDP
      this.UdpServer.Active = false;

      // Stop HTTP
      this.HttpServer.Active = false;

      // Stop TCP
      this.TcpServer.Active = false;
    }

    /// <summary>
    /// Handle a received message.
    /// </summary>    
    /// <param name="message">Message received.</param>
    private void UdpServer_OnPacketReceived(UdpMessage message)
    {
      // ElderaSockets.UdpServer ensures message available
      if (message == null) return;

      // The sender's IP address and port are attached to the parsed message; a packet that does
      // not parse is logged as a warning and dropped, and with the constructor's Error filter that
      // warning is not recorded.
      try
      {
        // Receive the logging message
        ReceivedLogMessage logMessage = ReceivedLogMessage.FromXDocumentString(message.Message, message.Address.Address.ToString(), message.Address.Port);

        // Log it
        ProcessMessage(logMessage);
      }
      catch (Exception ex)
      {
        Log("Error reading UDP packet (" + ex.Message + ")", LogLevel.Warning);
      }
    }
    #endregion

    #region HTTP Utilities
    /// <summary>
    /// Routes on the request path, ignoring case, and the order of the checks matters: "/log/list"
    /// is tested before the "/log/" prefix so it is not treated as a file named "list". Any path
    /// that does not match falls through to the home page.
    /// </summary>
    private void HttpServer_OnRequestAvailable(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData)
    {
      StringBuilder html = new StringBuilder();

      if (request.Uri.Equals("/about", StringComparison.OrdinalIgnoreCase))
      {
        // About page
        html.Append(HttpTool.Page_About());
      }
      else if (request.Uri.Equals("/config", StringComparison.OrdinalIgnoreCase))
      {
        // Configuration
        string error = "";

        // Change configuration?
        if ((request.Method == Alvotor.Sockets.TCP.HTTP.HttpMethod.POST) &&
            (request.Arguments.ContainsKey("btnApply")))
        {
          try
          {
            // newConfig is the same object as _config, so the assignments below change the live
            // configuration directly; the assignment at the end is what saves it to disk.
            Configuration newConfig = this.Config;

            // Logging
            newConfig.LogToFile = request.Arguments.ContainsKey("cbxLogToFile");
            // An unchecked checkbox is absent from the form, so LogToFile becomes false and
            // LogFolder is cleared to null, which also hides the log list and stops file writes.
            if (newConfig.LogToFile && request.Arguments.ContainsKey("txtLogFolder"))
              newConfig.LogFolder = new DirectoryInfo(request.Arguments["txtLogFolder"]);
            else newConfig.LogFolder = null;

            // int.Parse throws on text that is not a number; the catch then puts the exception
            // message on the returned page.
            if (request.Arguments.ContainsKey("txtLimitInMB")) newConfig.LimitInMB = int.Parse(request.Arguments["txtLimitInMB"]);
            if (request.Arguments.ContainsKey("txtLimitCount")) newConfig.LimitCount = int.Parse(request.Arguments["txtLimitCount"]);

            this.Config = newConfig;
          }
          catch (Exception ex)
          {
            error = ex.Message;
          }
        }

        // The page always shows the current configuration, with error left empty when nothing
        // failed.
        html.Append(HttpTool.Page_Config(this.Config, error));
      }
      else if (request.Uri.Equals("/log/list", StringComparison.OrdinalIgnoreCase))
      {
        // Logs
        DirectoryInfo logFolder = this.Config.LogFolder;

        // Delete?
        if ((logFolder != null) && (request.Method == Alvotor.Sockets.TCP.HTTP.HttpMethod.POST) &&
            (request.Arguments.ContainsKey("btnDeleteAll")))
        {
          // Remove from the list all registered logs
          foreach (FileInfo file in logFolder.GetFiles("*.log", SearchOption.TopDirectoryOnly))
          {
            // Errors are ignored for each file separately, so one locked file does not stop the
            // rest from being deleted.
            try
            {
              file.Delete();
            }
            catch { /* ignore errors */ }
          }
        }

        html.Append(HttpTool.Page_Logs(logFolder));
      }
      else if (request.Uri.StartsWith("/log/", StringComparison.OrdinalIgnoreCase))
      {
        // Get the log
        string fileName = request.Uri.SafeSubstring(5, ""); // /log/[logfile.log]
        // fileName is the text after the five-character "/log/" prefix, so "/log/a.log" gives
        // "a.log".
        FileInfo file = null;
        DirectoryInfo logFolder = this.Config.LogFolder;
        if ((logFolder != null) && (!string.IsNullOrEmpty(fileName)))
          file = logFolder.GetFileInfo(fileName);
        // A name that resolves outside the log folder, such as one containing "..", gives a null
        // file, so the page shows no log.
        if ((file != null) && !IsInsideFolder(logFolder, file))
          file = null;

        // Delete?
        if ((request.Method == Alvotor.Sockets.TCP.HTTP.HttpMethod.POST) &&
            (request.Arguments.ContainsKey("btnDelete")))
        {
          // Remove the log
          try
          {
            // If file is null this throws inside the try; the error is swallowed and the log list
            // is shown anyway.
            file.Delete();
          }
          catch { /* ignore errors */ }

          html.Append(HttpTool.Page_Logs(logFolder));
        }
        else
        {
          html.Append(HttpTool.Page_Log(file));
        }
      }
      else if (request.Uri.StartsWith("/download/log/", StringComparison.OrdinalIgnoreCase))
      {
        // Get the log
        string fileName = request.Uri.SafeSubstring(14, ""); // /download/log/[logfile.log]
        // Same lookup as the view page, but with the fourteen-character "/download/log/" prefix
        // removed first.
        FileInfo file = null;
        DirectoryInfo logFolder = this.Config.LogFolder;
        if ((logFolder != null) && (!string.IsNullOrEmpty(fileName)))
          file = logFolder.GetFileInfo(fileName);
        if ((file != null) && !IsInsideFolder(logFolder, file))
          file = null;

        if ((file == null) || (!file.Exists))
        {
          // Returns early with 404 and a status message and no HTML body, so the shared send step
          // at the end is skipped.
          response.Code = (int)HttpStatusCode.NotFound;
          response.Msg = "Log file not found.";
          return;
        }

        response.ContentType = "application/octet-stream";
        // The file itself becomes the body, sent as a generic binary type so browsers offer to
        // save it.
        response.ReadBodyFromFile(file);
        return;
      }
      else
      {
        // Home
        html.Append(HttpTool.Page_Default(this.Config));
      }

      // Send to client
      response.OwnsStream = true;
      // Sends the HTML collected by whichever page branch ran above.
      response.ReadBodyFromString(html.ToString());
    }

    /// <summary>
    /// Indicate whether a file resolves to a location within the specified folder.
    /// </summary>
    /// <param name="folder">Base folder.</param>
    /// <param name="file">File to check.</param>
    /// <returns>'true' if the file is located within the folder.</returns>
    private static bool IsInsideFolder(DirectoryInfo folder, FileInfo file)
    {
      try
      {
        // A separator is added to the end of the base path so that a folder such as "Logs" does
        // not match a sibling such as "LogsOld"; the comparison ignores case, and any path error
        // counts as outside.
        string basePath = Path.GetFullPath(folder.FullName);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
          basePath += Path.DirectorySeparatorChar;
        return Path.GetFullPath(file.FullName).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
      }
      catch
      {
        return false;
      }
    }
    #endregion

    #region TCP Utilities
    void TcpServer_OnConnectionAvailable(TcpServer tcpServer, TcpClient tcpClient)
    {
      lock (_clients)
      {
        // Clients stay in the list until SendToClients finds them disconnected or fails to write
        // to them.
        _clients.Add(tcpClient);
      }
    }

    void SendToClients(ReceivedLogMessage msg)
    {
      lock (_clients)
      {
        // Iterates backwards so that removing the current client does not shift the next one past
        // the index.
        for (int i = _clients.Count - 1; i >= 0; i--)
        {
          TcpClient client = _clients[i];

          if (!client.Connected)
          {
            _clients.Remove(client);
            continue;
          }

          try
          {
            NetworkStream networkStream = client.GetStream();
            if (networkStream == null) throw new ArgumentNullException("NetworkStream");
            if (!networkStream.CanWrite) throw new ArgumentException("Cannot write to NetworkStream");

            // Each message goes out as its own HTTP 1.1 200 response with the XML as the body; the
            // lock is held for the whole loop, so one slow client delays the rest and concurrent
            // messages are sent one after another.
            HttpServerResponse response = new HttpServerResponse(Alvotor.Sockets.TCP.HTTP.HttpVersion.HTTP1_1, (int)HttpStatusCode.OK, "");
            response.ReadBodyFromString(msg.AsXmlDocumentString());

            HttpServerResponse.WriteToNetworkStream(response, networkStream, 10000);
            networkStream.Flush();
          }
          catch
          {
            // Any failure while writing, including the checks above, drops the client from the
            // list for good.
            _clients.Remove(client);
          }
        }
      }
    }
    #endregion

    #region Message handling
    /// <summary>
    /// Process a message according to the server defined configuration.
    /// </summary>
    /// <param name="msg">Message to process.</param>
    /// <remarks>
    /// Actions taken: save to file, send to connected clients, notify handlers.
    /// </remarks>
    private void ProcessMessage(ReceivedLogMessage msg)
    {
      // Save to file?
      if (Config.LogToFile)
      {
        // The folder is read again for each message, so changes made from the config page take
        // effect at once.
        DirectoryInfo directory = Config.LogFolder;
        
        // Check directory exists
        if (directory != null)
        {
          if (!directory.Exists) Directory.CreateDirectory(directory.FullName);

          // Writing is skipped if the folder still cannot be confirmed after the create attempt;
          // sending to clients and notifying handlers still happen.
          if (directory.ReallyExists())
          {
            // One file per local calendar day, named by the yyyy-MM-dd pattern with a ".log"
            // extension, so all messages from one day go to the same file.
            WriteReceivedLogMessageToFile(directory.GetFileInfo(DateTime.Now.ToString("yyyy-MM-dd") + ".log"), msg);
          }
        }
      }

      // Notify client
      SendToClients(msg);

      // Forward log message to handlers (UI, service, etc.)
      NotifyOnLogMessage(msg);
    }

    /// <summary>
    /// Write a message to the specified file (appended).
    /// </summary>
    /// <param name="file">File to write to.</param>
    /// <param name="msg">Message to write in file.</param>
    private void WriteReceivedLogMessageToFile(FileInfo file, ReceivedLogMessage msg)
    {
      // Existence is checked before the writer opens the file, because opening in append mode
      // creates it; the XML declaration and head element are written only when the file is new,
      // and each later message is appended as a single element line.
      if (file == null) return;

      // Detect if need element
      bool needElement = !file.Exists;

      // Check message
      if (msg == null) return;

      // Write message
      Encoding encoding = Encoding.ASCII;
      using (StreamWriter writer = new StreamWriter(file.FullName, true, encoding))
      {
        if (needElement)
        {
          writer.WriteLine(DocumentTagDeclaration + DocumentTagHead);
        }

        // Format message in XML
        writer.WriteLine(msg.AsXmlElementString());
      }
    }

    /// <summary>
    /// Header written once at the top of each new daily file.
    /// </summary>
    const string DocumentTagDeclaration = "<?xml version=\"1.0\" encoding=\"windows-1252\"?>";
    const string DocumentTagHead = "<Alvotor version=\"1.00\">";

    #endregion

    #region Disk Usage Monitoring
    /// <summary>
    /// Start the monitoring thread.
    /// </summary>
    private void StartMonitor()
    {
      // Stop previous thread
      StopMonitor();

      // Start new thread
      _monitor = new System.Threading.Thread(PerformMonitor);
      // As a background thread it does not keep the process alive, and its lower priority keeps
      // the hourly scan from competing with message handling.
      _monitor.IsBackground = true;
      _monitor.Priority = ThreadPriority.BelowNormal;
      _monitor.Name = "Disk Usage Monitor";
      // The thread receives this Config object and reads the folder and limits from it on every
      // pass.
      _monitor.Start(Config);
    }

    /// <summary>
    /// Stop the monitoring thread.
    /// </summary>
    private void StopMonitor()
    {
      if (_monitor != null)
      {
        // Interrupt breaks the thread out of its hourly Sleep with ThreadInterruptedException,
        // which ends the loop; the thread is not waited for, so it may still be finishing a pass
        // after this returns.
        _monitor.Interrupt();
        _monitor = null;
      }
    }

    /// <summary>
    /// Perform monitoring action (repeated).
    /// </summary>
    /// <param name="configuration">Copy of the configuration to use.</param>
    /// <remarks>
    /// Once every hour.
    /// </remarks>
    private void PerformMonitor(object configuration)
    {
      // An argument of the wrong type, or a configuration with no log folder when the thread
      // starts, ends the thread at once.
      Configuration configMonitor = configuration as Configuration;
      if (configMonitor == null) return;

      // Check data location
      if (configMonitor.LogFolder == null) return;

      try
      {
        while (true)
        {
          DirectoryInfo folder = configMonitor.LogFolder;
          // A limit of zero or less turns that check off, and with both off a pass does nothing
          // but sleep.
          if ((configMonitor.LimitCount > 0) || (configMonitor.LimitInMB > 0))
          {
            if (configMonitor.LimitCount > 0)
            {
              FileInfo[] files = folder.GetFiles("*.log", SearchOption.TopDirectoryOnly);
              // Sorting by creation time and then reversing puts the newest file first, so every
              // index from LimitCount up is an older file; with a LimitCount of 3 and five files,
              // the two oldest are deleted.
              Array.Sort(files, (f1, f2) => f1.CreationTime.CompareTo(f2.CreationTime));
              Array.Reverse(files);
              for (int i = configMonitor.LimitCount; i < files.Count(); i++) // Keep first files
              {
                try
                {
                  files[i].Delete();
                }
                catch { /* ignore errors */ }
              }
            }

            if (configMonitor.LimitInMB > 0)
            {
              // The folder is listed again so that files deleted by the count pass are not counted
              // toward the size.
              FileInfo[] files = folder.GetFiles("*.log", SearchOption.TopDirectoryOnly);
              Array.Sort(files, (f1, f2) => f1.CreationTime.CompareTo(f2.CreationTime));
              Array.Reverse(files);
              // The 1024L factors keep the multiplication in long arithmetic, so large megabyte
              // values do not overflow int; 10 MB gives 10485760 bytes.
              long limit = configMonitor.LimitInMB * 1024L * 1024L;
              long sum = 0;
              for (int i = 0; i < files.Count(); i++)
              {
                sum += files[i].Length;
                // The running total keeps growing even after a deletion, so once the limit is
                // passed that file and every older one are deleted; with a 10 MB limit and
                // newest-first sizes of 4, 4 and 4 MB, the totals are 4, 8 and 12, and only the
                // third file goes.
                if (sum > limit) // Keep first files
                {
                  try
                  {
                    files[i].Delete();
                  }
                  catch { /* ignore errors */ }
                }
              }
            }
          }

          // The first pass runs as soon as the thread starts, and each later pass runs an hour
          // after the previous one.
          System.Threading.Thread.Sleep(TimeSpan.FromHours(1));
        }
      }
      catch (Exception ex)
      {
        // An interrupt from StopMonitor is the normal way out and is logged at Information level,
        // while any other error ends monitoring with a Warning; neither is recorded under the
        // Error filter that the constructor sets.
        if (ex is System.Threading.ThreadInterruptedException)
        {
          Log("Monitor exited", LogLevel.Information);
        }
        else
        {
          // Log error
          Log("Monitor terminated (" + ex.Message + ")", LogLevel.Warning);
        }
      }
    }

    #endregion
  }
}
