using Alvotor.Logging;
using Xunit;

namespace Alvotor.Logging.Tests
{
  public class LogMessageLineTests
  {
    [Fact]
    public void MessageWithLineBreaksIsWrittenOnOneLogLine()
    {
      ReceivedLogMessage message = new ReceivedLogMessage(new LogMessage(new LogMessageSource("Test", "Job"), "first\r\nsecond\nthird"));
      string line = message.AsXmlElementString();
      Assert.DoesNotContain("\n", line);
      Assert.Equal("first\r\nsecond\nthird", ReceivedLogMessage.FromXElementString(line).Message);
    }
  }
}
