using System;
using System.Collections.Generic;
using System.IO;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
  /* Ref:
   * 
   * Blu-ray Disc Format 1.C Physical Format Specifications 
   * File System Specifications
   * File formats
   * 5.3.4 Playlist Stream – MPEG-2 transport stream
   * 
   * Table 5-24 STN_table()
   */

  public class STNTable
  {
    /// <summary>
    /// Gets the list of primary video.
    /// </summary>
    public List<StreamEntryAndAttributes> PrimaryVideoStreams {
      get {
        return _primaryVideoStreams;
      }
    }
    private List<StreamEntryAndAttributes> _primaryVideoStreams       = new List<StreamEntryAndAttributes>();

    /// <summary>
    /// Gets the list of primary audio streams.
    /// </summary>
    public List<StreamEntryAndAttributes> PrimaryAudioStreams {
      get {
        return _primaryAudioStreams;
      }
    }
    private List<StreamEntryAndAttributes> _primaryAudioStreams       = new List<StreamEntryAndAttributes>();

    /// <summary>
    /// Gets the list of primary PG streams.
    /// </summary>
    public List<StreamEntryAndAttributes> PrimaryPGStreams {
      get {
        return _primaryPGStreams;
      }
    }
    private List<StreamEntryAndAttributes> _primaryPGStreams          = new List<StreamEntryAndAttributes>();

    /// <summary>
    /// Gets the list of primary IG streams.
    /// </summary>
    public List<StreamEntryAndAttributes> PrimaryIGStreams {
      get {
        return _primaryIGStreams;
      }
    }
    private List<StreamEntryAndAttributes> _primaryIGStreams          = new List<StreamEntryAndAttributes>();

    // according to official docs, primary IG streams is reserved for future use
    // and this should contain 0 streams

    /// <summary>
    /// Gets the list of secondary video streams.
    /// </summary>
    public List<StreamEntryAndAttributes> SecondaryVideoStreams {
      get {
        return _secondaryVideoStreams;
      }
    }
    private List<StreamEntryAndAttributes> _secondaryVideoStreams     = new List<StreamEntryAndAttributes>();

    /// <summary>
    /// Gets the list of secondary audio streams.
    /// </summary>
    public List<StreamEntryAndAttributes> SecondaryAudioStreams {
      get {
        return _secondaryAudioStreams;
      }
    }
    private List<StreamEntryAndAttributes> _secondaryAudioStreams     = new List<StreamEntryAndAttributes>();

    /// <summary>
    /// Gets the list of secondary PG streams.
    /// </summary>
    public List<StreamEntryAndAttributes> SecondaryPGStreams {
      get {
        return _secondaryPGStreams;
      }
    }
    private List<StreamEntryAndAttributes> _secondaryPGStreams        = new List<StreamEntryAndAttributes>();

    // according to official docs, secondary IG streams is invalid
    // and this should contain 0 streams

    /// <summary>
    /// Gets the length of this object in bytes.
    /// </summary>
    public UInt16 Length {
      get {
        return _length;
      }
      private set {
        _length = value;
      }
    }
    private UInt16 _length = 0;

    /// <summary>
    /// Reads a length-prefixed stream table: a header of per-kind counts, then that many entry and
    /// attribute pairs per kind, then skips any trailing bytes the length covers.
    /// </summary>
    public static STNTable Parse(BinaryReader reader) {
      if (reader == null)
        throw new ArgumentNullException("reader");

      STNTable stnTable = new STNTable();
      stnTable.Length = reader.ReadUInt16_BidEndian();
      Int64 streamPosition = reader.BaseStream.Position;

      // The header is 2 reserved bytes, 7 count bytes and 5 reserved bytes, 14 bytes in all,
      // before the first stream entry.
      reader.ReadBytes(2);              // Reserved for word alignment
      Byte nPrimaryVideoStreams   = reader.ReadByte();
      Byte nPrimaryAudioStreams   = reader.ReadByte();
      Byte nPrimaryPGStreams      = reader.ReadByte();
      Byte nPrimaryIGStreams      = reader.ReadByte();
      // The header stores the secondary audio count before the secondary video count, which is the
      // reverse of the property order above.
      Byte nSecondaryAudioStreams = reader.ReadByte();
      Byte nSecondaryVideoStreams = reader.ReadByte();
      Byte nSecondaryPGStreams    = reader.ReadByte();
      reader.ReadBytes(5);              // Reserved for future use

      stnTable.PrimaryVideoStreams.Clear();
      for (Int32 i = 0; i < nPrimaryVideoStreams; i++) {
        // Each pair is an entry followed immediately by its attributes, so the two Parse calls
        // must stay in this order.
        stnTable.PrimaryVideoStreams.Add(new StreamEntryAndAttributes(StreamEntry.Parse(reader), StreamAttributes.Parse(reader)));
      }
      
      stnTable.PrimaryAudioStreams.Clear();
      for (Int32 i = 0; i < nPrimaryAudioStreams; i++) {
        stnTable.PrimaryAudioStreams.Add(new StreamEntryAndAttributes(StreamEntry.Parse(reader), StreamAttributes.Parse(reader)));
      }
      
      stnTable.PrimaryPGStreams.Clear();
      for (Int32 i = 0; i < nPrimaryPGStreams; i++) {
        stnTable.PrimaryPGStreams.Add(new StreamEntryAndAttributes(StreamEntry.Parse(reader), StreamAttributes.Parse(reader)));
      }
      
      // The groups are read from the stream in a fixed order: primary video, primary audio,
      // primary PG, secondary PG, primary IG, secondary audio, secondary video. This order differs
      // from the header's count order; reordering these loops assigns records to the wrong lists.
      stnTable.SecondaryPGStreams.Clear();
      for (Int32 i = 0; i < nSecondaryPGStreams; i++) {
        stnTable.SecondaryPGStreams.Add(new StreamEntryAndAttributes(StreamEntry.Parse(reader), StreamAttributes.Parse(reader)));
      }
      
      stnTable.PrimaryIGStreams.Clear();
      for (Int32 i = 0; i < nPrimaryIGStreams; i++) {
        stnTable.PrimaryIGStreams.Add(new StreamEntryAndAttributes(StreamEntry.Parse(reader), StreamAttributes.Parse(reader)));
      }
      
      stnTable.SecondaryAudioStreams.Clear();
      for (Int32 i = 0; i < nSecondaryAudioStreams; i++) {
        stnTable.SecondaryAudioStreams.Add(new StreamEntryAndAttributes(StreamEntry.Parse(reader), StreamAttributes.Parse(reader)));
      }
      
      stnTable.SecondaryVideoStreams.Clear();
      for (Int32 i = 0; i < nSecondaryVideoStreams; i++) {
        stnTable.SecondaryVideoStreams.Add(new StreamEntryAndAttributes(StreamEntry.Parse(reader), StreamAttributes.Parse(reader)));
      }

      // Trailing bytes inside the declared length are skipped so the parent parser stays aligned;
      // overreading is only logged.
      Int64 readLength = reader.BaseStream.Position - streamPosition;
      if (readLength > stnTable.Length) {
        Logger.GetInstance().Log(new LogMessage(new LogMessageSource(@"Bluray Library", @"Parser/STNTable"), @"We have read further than the object!"));
      }
      if (readLength < stnTable.Length) {
        reader.ReadBytes((Int32)(stnTable.Length - readLength));
      }

      return stnTable;
    }
  }
}
