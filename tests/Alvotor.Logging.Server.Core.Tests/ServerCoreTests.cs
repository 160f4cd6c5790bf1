using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Alvotor.Logging;
using Alvotor.Logging.Server.Core;
using Xunit;

namespace Alvotor.Logging.Server.Core.Tests
{
  /// <summary>
  /// The jobs of the logging server, through its ServerCore (a process-wide singleton: one class, run in order).
  /// </summary>
  public class ServerCoreTests : IDisposable
  {
    private static readonly DirectoryInfo Install = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "logsrv-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar);
    private readonly ServerCore _core = ServerCore.GetInstance(Install);
    private Configuration _config;

    public void Dispose()
    {
      _core.Stop();
      // The next test's settings make the folder again.
      try { Directory.Delete(Install.FullName, true); } catch (IOException) { }
    }

    private static int FreePort()
    {
      TcpListener l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      int port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    /// <summary>
    /// Starts the core on fresh loopback ports with the given log settings (saved, then reloaded by Start).
    /// </summary>
    private void Start(bool logToFile, string folder, int limitCount = 0, int limitInMB = 0)
    {
      Configuration config = new Configuration();
      config.UdpAddress = config.TcpAddress = config.HttpAddress = "127.0.0.1";
      config.UdpPort = FreePort();
      config.TcpPort = FreePort();
      config.HttpPort = FreePort();
      config.LogToFile = logToFile;
      config.LogFolder = new DirectoryInfo(Path.Combine(Install.FullName, folder));
      config.LimitCount = limitCount;
      config.LimitInMB = limitInMB;
      _core.Config = config;
      _core.Start();
      _config = _core.Config;
      Logger.GetInstance().ServerAddress = "127.0.0.1";
      Logger.GetInstance().ServerPort = _config.UdpPort;
    }

    /// <summary>
    /// Logs through the Logger and waits until the server has handled the message.
    /// </summary>
    private void LogAndWait(string text)
    {
      using (ManualResetEvent handled = new ManualResetEvent(false))
      {
        ServerCore.LogMessageDelegate onMessage = (s, m) => { if (m.Message == text) handled.Set(); };
        _core.OnLogMessage += onMessage;
        Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Test", "Job"), text, LogLevel.Warning));
        Assert.True(handled.WaitOne(5000), "message not received");
        _core.OnLogMessage -= onMessage;
      }
    }

    private FileInfo TodaysLog
    {
      get { return new FileInfo(Path.Combine(_config.LogFolder.FullName, DateTime.Now.ToString("yyyy-MM-dd") + ".log")); }
    }

    [Fact]
    public void UdpMessageIsWrittenToTheDaysLogOnlyWhenFileLoggingIsOn()
    {
      Start(true, "Logs");
      LogAndWait("written line");
      string[] lines = File.ReadAllLines(TodaysLog.FullName);
      Assert.StartsWith("<?xml", lines[0]);
      Assert.Equal("written line", ReceivedLogMessage.FromXElementString(lines.Last()).Message);

      Configuration off = _core.Config;
      off.LogToFile = false;
      _core.Config = off;
      LogAndWait("not written");
      Assert.DoesNotContain("not written", File.ReadAllText(TodaysLog.FullName));
    }

    [Fact]
    public void TcpClientReceivesEachNewMessage()
    {
      Start(false, "Logs");
      using (TcpClient client = new TcpClient("127.0.0.1", _config.TcpPort))
      {
        Thread.Sleep(300); // let the server register the connection
        LogAndWait("live message");
        client.ReceiveTimeout = 5000;
        StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        Assert.StartsWith("HTTP/1.1 200", reader.ReadLine());
        int length = 0;
        string header;
        while ((header = reader.ReadLine()) != "")
          if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
        char[] body = new char[length];
        int read = 0;
        while (read < length) read += reader.Read(body, read, length - read);
        Assert.Equal("live message", ReceivedLogMessage.FromXDocumentString(new string(body), "", 0).Message);
      }
    }

    [Fact]
    public void HttpPagesShowAndChangeTheServer()
    {
      Start(true, "Pages");
      LogAndWait("shown <in> page");
      string name = TodaysLog.Name;
      string root = "http://127.0.0.1:" + _config.HttpPort;
      using (WebClient web = new WebClient())
      {
        Assert.Contains("Log Server", web.DownloadString(root + "/"));
        Assert.Contains("<b>Program</b>", web.DownloadString(root + "/about"));
        Assert.Contains("txtLimitCount", web.DownloadString(root + "/config"));

        NameValueCollection form = new NameValueCollection();
        form["cbxLogToFile"] = "on";
        form["txtLogFolder"] = _config.LogFolder.FullName;
        form["txtLimitInMB"] = "7";
        form["txtLimitCount"] = "9";
        form["btnApply"] = "Apply";
        Assert.Contains("value=\"9\"", Encoding.ASCII.GetString(web.UploadValues(root + "/config", form)));
        Assert.Equal(9, Configuration.LoadFromFile(new FileInfo(Path.Combine(Install.FullName, "ElderaLogServerConfig.xml"))).LimitCount);

        Assert.Contains("/log/" + name, web.DownloadString(root + "/log/list"));
        Assert.Contains("shown &lt;in&gt; page", web.DownloadString(root + "/log/" + name));
        Assert.Equal(File.ReadAllBytes(TodaysLog.FullName), web.DownloadData(root + "/download/log/" + name));

        WebException missing = Assert.Throws<WebException>(() => web.DownloadData(root + "/download/log/missing.log"));
        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
      }
    }

    [Fact]
    public void MonitorTrimsOldestLogsByCountThenBySize()
    {
      DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Install.FullName, "Trim"));
      for (int day = 1; day <= 5; day++)
      {
        string file = Path.Combine(folder.FullName, "2020-01-0" + day + ".log");
        File.WriteAllBytes(file, new byte[400 * 1024]);
        File.SetCreationTime(file, new DateTime(2020, 1, day));
        File.SetLastWriteTime(file, new DateTime(2020, 1, day));
      }

      Start(false, "Trim", limitCount: 3);
      Assert.Equal(new[] { "2020-01-03.log", "2020-01-04.log", "2020-01-05.log" }, WaitForLogs(folder, 3));

      Start(false, "Trim", limitInMB: 1);
      Assert.Equal(new[] { "2020-01-04.log", "2020-01-05.log" }, WaitForLogs(folder, 2));
    }

    private static string[] WaitForLogs(DirectoryInfo folder, int count)
    {
      string[] names = null;
      for (int i = 0; i < 50; i++)
      {
        names = folder.GetFiles("*.log").Select(f => f.Name).OrderBy(n => n).ToArray();
        if (names.Length <= count) break;
        Thread.Sleep(100);
      }
      return names;
    }
  }
}
