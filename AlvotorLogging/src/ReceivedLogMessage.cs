using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Alvotor.Logging
{
  /// <summary>
  /// A log message as received by the logging server: the message plus when and from where it came.
  /// </summary>
  public class ReceivedLogMessage : LogMessage
  {
    /// <summary>
    /// A message of the server itself (received now, no sender).
    /// </summary>
    public ReceivedLogMessage(LogMessage message)
      : base(message.Source, message.Message, message.Level, message.ThreadId)
    {
      Created = message.Created;
      Received = DateTime.Now;
      FromAddress = "";
      FromPort = 0;
    }

    private ReceivedLogMessage(XElement element, DateTime received, string fromAddress, int fromPort)
      : base(new LogMessageSource((string)element.Attribute("process"), (string)element.Attribute("module")),
             element.Value,
             LogLevelHelper.Parse((string)element.Attribute("level"), LogLevel.Undefined),
             ParseInt((string)element.Attribute("thread")))
    {
      string created = (string)element.Attribute("created");
      Created = string.IsNullOrEmpty(created) ? received : XmlConvert.ToDateTime(created, XmlDateTimeSerializationMode.RoundtripKind);
      Received = received;
      FromAddress = fromAddress ?? "";
      FromPort = fromPort;
    }

    public DateTime Received { get; private set; }
    public string FromAddress { get; private set; }
    public int FromPort { get; private set; }

    public string Process { get { return Source.Process; } }
    public string Module { get { return Source.Module; } }

    /// <summary>
    /// Read a message received as an XML document (one UDP datagram).
    /// </summary>
    public static ReceivedLogMessage FromXDocumentString(string xml, string fromAddress, int fromPort)
    {
      XDocument document = XDocument.Parse(xml);
      XElement element = document.Descendants(MESSAGE_ELEMENT).FirstOrDefault();
      if (element == null) throw new FormatException("No " + MESSAGE_ELEMENT + " element.");
      return new ReceivedLogMessage(element, DateTime.Now, fromAddress, fromPort);
    }

    /// <summary>
    /// Read a message from one line of a log file (as written by AsXmlElementString).
    /// </summary>
    public static ReceivedLogMessage FromXElementString(string line)
    {
      XElement element = XElement.Parse(line);
      if (element.Name.LocalName != MESSAGE_ELEMENT) throw new FormatException("Not a " + MESSAGE_ELEMENT + " element.");
      string received = (string)element.Attribute("received");
      return new ReceivedLogMessage(element,
        string.IsNullOrEmpty(received) ? DateTime.MinValue : XmlConvert.ToDateTime(received, XmlDateTimeSerializationMode.RoundtripKind),
        (string)element.Attribute("from"), ParseInt((string)element.Attribute("port")));
    }

    /// <summary>
    /// The message element alone, on one line (one line of a log file).
    /// </summary>
    public string AsXmlElementString()
    {
      return WriteXml(false);
    }

    protected override void WriteAttributes(XmlWriter writer)
    {
      base.WriteAttributes(writer);
      writer.WriteAttributeString("received", XmlConvert.ToString(Received, XmlDateTimeSerializationMode.RoundtripKind));
      writer.WriteAttributeString("from", FromAddress);
      writer.WriteAttributeString("port", FromPort.ToString(CultureInfo.InvariantCulture));
    }

    private static int ParseInt(string s)
    {
      int value;
      return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -1;
    }
  }
}
