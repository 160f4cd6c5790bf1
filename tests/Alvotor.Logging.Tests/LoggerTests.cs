using System.Net;
using System.Net.Sockets;
using System.Text;
using Alvotor.Logging;
using Xunit;

namespace Alvotor.Logging.Tests
{
  public class LoggerTests
  {
    [Fact]
    public void LoggedMessageArrivesByUdpInTheServersForm()
    {
      using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        listener.Client.ReceiveTimeout = 5000;
        Logger logger = Logger.GetInstance(Logger.INSTANCE_DEFAULT);
        logger.ServerAddress = "127.0.0.1";
        logger.ServerPort = ((IPEndPoint)listener.Client.LocalEndPoint).Port;

        logger.Log(new LogMessage(new LogMessageSource("AMS/Akemi", "Core"), "Disk <full> \u00e9\nnext", LogLevel.WARN, 7));

        IPEndPoint from = null;
        byte[] data = listener.Receive(ref from);
        ReceivedLogMessage received = ReceivedLogMessage.FromXDocumentString(Encoding.ASCII.GetString(data), from.Address.ToString(), from.Port);

        Assert.Equal("AMS/Akemi", received.Process);
        Assert.Equal("Core", received.Module);
        Assert.Equal(LogLevel.Warning, received.Level);
        Assert.Equal(7, received.ThreadId);
        Assert.Equal("Disk <full> \u00e9\nnext", received.Message);
        Assert.Equal("127.0.0.1", received.FromAddress);
      }
    }

    [Fact]
    public void DisabledLoggerSendsNothing()
    {
      using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        listener.Client.ReceiveTimeout = 500;
        Logger logger = Logger.GetInstance();
        logger.ServerPort = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
        logger.Enabled = false;
        try
        {
          logger.Log(new LogMessage(new LogMessageSource("p", "m"), "dropped", LogLevel.Fatal));
          IPEndPoint from = null;
          Assert.Throws<SocketException>(() => listener.Receive(ref from));
        }
        finally { logger.Enabled = true; }
      }
    }

    [Fact]
    public void ParseAcceptsEverySpellingAndFallsBack()
    {
      Assert.Equal(LogLevel.Info, LogLevelHelper.Parse("Information", LogLevel.Fatal));
      Assert.Equal(LogLevel.Info, LogLevelHelper.Parse("info", LogLevel.Fatal));
      Assert.Equal(LogLevel.Fatal, LogLevelHelper.Parse("bogus", LogLevel.Fatal));
    }
  }
}
