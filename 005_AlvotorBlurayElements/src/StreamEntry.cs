using System;
using System.IO;
using System.Text;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements {
  /*
   * Blu-ray Disc Format 1.C Physical Format Specifications 
   * File System Specifications
   * File formats
   * 5.3 – Streams on BD-ROM
   * 
   * Table 5-20 StreamEntry()
   * 
   * ES = elementary stream
   */

  /// <summary>
  /// Stores information about a stream.
  /// </summary>
  public class StreamEntry {
    /// <summary>
    /// Gets the format of the stream.
    /// </summary>
    public StreamType StreamType {
      get {
        return _streamType;
      }
      private set {
        _streamType = value;
      }
    }
    private StreamType _streamType            = new StreamType();

    /// <summary>
    /// Gets the PID reference to the stream.
    /// </summary>
    public UInt16 RefToStreamPID {
      get {
        return _refToStreamPID;
      }
      private set {
        _refToStreamPID = value;
      }
    }
    private UInt16 _refToStreamPID            = 0;

    /// <summary>
    /// Gets the reference to the subpath ID.
    /// </summary>
    public Byte RefToSubPathID {
      get {
        return _refToSubPathID;
      }
      private set {
        _refToSubPathID = value;
      }
    }
    private Byte _refToSubPathID              = 0;

    /// <summary>
    /// Gets the reference to the clip ID.
    /// </summary>
    public Byte RefToSubClipID {
      get {
        return _refToSubClipID;
      }
      private set {
        _refToSubClipID = value;
      }
    }
    private Byte _refToSubClipID              = 0;

    /// <summary>
    /// Gets the length of this object in bytes.
    /// </summary>
    public Byte Length {
      get {
        return _length;
      }
      private set {
        _length = value;
      }
    }
    private Byte _length                      = 0;

    /// <summary>
    /// Initialises a new instance of the <see cref="StreamEntry"/> class from the specified binary reader.
    /// </summary>
    /// <param name="reader">A binary reader.</param>
    /// <returns>A new instance of the <see cref="StreamEntry"/> class.</returns>
    public static StreamEntry Parse(BinaryReader reader) {
      if (reader == null)
        throw new ArgumentNullException("reader");

      StreamEntry result = new StreamEntry();
      result.Length = reader.ReadByte();
      Int64 streamPosition = reader.BaseStream.Position;
      // The type byte decides which references follow: playitem kinds carry only a PID, subpath
      // kinds carry subpath ID, subclip ID and then PID.
      result.StreamType = (StreamType)reader.ReadByte();

      switch (result.StreamType) {
        case Bluray.Elements.StreamType.Disc_PlayItem:
          result.RefToStreamPID = reader.ReadUInt16_BidEndian();
          break;
        case Bluray.Elements.StreamType.Disc_SubPath:
          result.RefToSubPathID = reader.ReadByte();
          result.RefToSubClipID = reader.ReadByte();
          result.RefToStreamPID = reader.ReadUInt16_BidEndian();
          break;
        case Bluray.Elements.StreamType.LocalStorage_PlayItem:
          result.RefToStreamPID = reader.ReadUInt16_BidEndian();
          break;

        case Bluray.Elements.StreamType.LocalStorage_SubPath:
          result.RefToSubPathID = reader.ReadByte();
          result.RefToSubClipID = reader.ReadByte();
          result.RefToStreamPID = reader.ReadUInt16_BidEndian();
          break;
      }

      // Unknown stream types read nothing past the type byte and rely on this skip to reach the
      // end of the entry.
      Int64 readLength = reader.BaseStream.Position - streamPosition;
      if (readLength > result.Length) {
        Logger.GetInstance().Log(new LogMessage(new LogMessageSource(@"Bluray Library", @"Parser/StreamEntry"), @"We have read further than the object!"));
      }
      if (readLength < result.Length) {
        reader.ReadBytes((Int32)(result.Length - readLength));
      }

      return result;
    }

    /// <summary>
    /// Converts the value of this instance to its equivalent string representation.
    /// </summary>
    /// <returns>The string description of this instance.</returns>
    public override String ToString() {
      StringBuilder result = new StringBuilder();
      switch (StreamType) {
        case StreamType.Disc_PlayItem:
          result.Append("PlayItem (disc) ");
          result.Append("Stream PID = ");
          result.Append(RefToStreamPID);
          break;
        case StreamType.Disc_SubPath:
          result.Append("SubPath (disc) ");
          result.Append("SubPath ID = ");
          result.Append(RefToSubPathID);
          result.Append(" (SubClip ID = ");
          result.Append(RefToSubClipID);
          result.Append(", Stream PID = ");
          result.Append(RefToStreamPID);
          result.Append(")");
          break;
        case StreamType.LocalStorage_PlayItem:
          result.Append("PlayItem (local) ");
          result.Append("Stream PID = ");
          result.Append(RefToStreamPID);
          break;
        case StreamType.LocalStorage_SubPath:
          result.Append("SubPath (local) ");
          result.Append("SubPath ID = ");
          result.Append(RefToSubPathID);
          result.Append(" (SubClip ID = ");
          result.Append(RefToSubClipID);
          result.Append(", Stream PID = ");
          result.Append(RefToStreamPID);
          result.Append(")");
          break;
        default:
          result.Append("?");
          break;
      }
      return result.ToString();
    }
  }
}
