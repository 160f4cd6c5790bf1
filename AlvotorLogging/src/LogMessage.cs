using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace Alvotor.Logging
{
  /// <summary>
  /// One log message, as sent to the logging server.
  /// </summary>
  /// <remarks>
  /// On the wire: &lt;Alvotor version="1.00"&gt;&lt;LogMessage created="..." level="..." process="..." module="..." thread="..."&gt;text&lt;/LogMessage&gt;&lt;/Alvotor&gt;, ASCII only.
  /// </remarks>
  public class LogMessage
  {
    /// <summary>
    /// Longest message text sent (keeps a datagram small).
    /// </summary>
    public const int MAX_MESSAGE_LENGTH = 8000;

    internal const string ROOT_ELEMENT = "Alvotor";
    internal const string ROOT_VERSION = "1.00";
    internal const string MESSAGE_ELEMENT = "LogMessage";

    /// <summary>
    /// Create a log message.
    /// </summary>
    /// <param name="source">Sending process and module.</param>
    /// <param name="message">Message text.</param>
    /// <param name="level">Level of the message.</param>
    /// <param name="threadId">Thread id; below 0 the current managed thread.</param>
    public LogMessage(LogMessageSource source, string message, LogLevel level = LogLevel.Info, long threadId = -1)
    {
      Source = source ?? new LogMessageSource("", "");
      Message = message ?? "";
      Level = level;
      Created = DateTime.Now;
      ThreadId = (threadId < 0) ? Thread.CurrentThread.ManagedThreadId : (int)threadId;
    }

    public LogMessageSource Source { get; protected set; }
    public string Message { get; protected set; }
    public LogLevel Level { get; protected set; }
    public DateTime Created { get; protected set; }
    public int ThreadId { get; protected set; }

    /// <summary>
    /// The message as a whole XML document (the UDP datagram sent to the logging server).
    /// </summary>
    public virtual string AsXmlDocumentString()
    {
      return WriteXml(true);
    }

    /// <summary>
    /// Write the message element with its attributes and text.
    /// </summary>
    protected virtual void WriteAttributes(XmlWriter writer)
    {
      writer.WriteAttributeString("created", XmlConvert.ToString(Created, XmlDateTimeSerializationMode.RoundtripKind));
      writer.WriteAttributeString("level", LogLevelHelper.ToString(Level));
      writer.WriteAttributeString("process", Source.Process);
      writer.WriteAttributeString("module", Source.Module);
      writer.WriteAttributeString("thread", ThreadId.ToString());
    }

    /// <summary>
    /// ASCII XML of the message: a whole document or the element alone, on one line.
    /// </summary>
    protected string WriteXml(bool document)
    {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Encoding = Encoding.ASCII;
      settings.OmitXmlDeclaration = !document;
      settings.ConformanceLevel = document ? ConformanceLevel.Document : ConformanceLevel.Fragment;
      settings.NewLineHandling = NewLineHandling.Entitize;
      settings.Indent = false;

      using (MemoryStream stream = new MemoryStream())
      {
        using (XmlWriter writer = XmlWriter.Create(stream, settings))
        {
          if (document)
          {
            writer.WriteStartElement(ROOT_ELEMENT);
            writer.WriteAttributeString("version", ROOT_VERSION);
          }
          writer.WriteStartElement(MESSAGE_ELEMENT);
          WriteAttributes(writer);
          string text = Message;
          if (text.Length > MAX_MESSAGE_LENGTH) text = text.Substring(0, MAX_MESSAGE_LENGTH);
          // A line break in the text is written as an entity, so the message stays on one line.
          string[] lines = text.Split('\n');
          for (int i = 0; i < lines.Length; i++)
          {
            if (i > 0) writer.WriteCharEntity('\n');
            writer.WriteString(lines[i]);
          }
          writer.WriteEndElement();
          if (document) writer.WriteEndElement();
        }
        return Encoding.ASCII.GetString(stream.ToArray());
      }
    }
  }
}
