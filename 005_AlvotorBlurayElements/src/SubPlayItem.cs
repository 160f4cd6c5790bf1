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
   * Table 5-26 SubPlayItem()
   */

  /// <summary>
  /// Contains the in and out times for a part of the playlist.
  /// </summary>
  public class SubPlayItem
  {
    /// <summary>
    /// Gets the name of the file containing the clip informattion (.clpi).
    /// </summary>
    public String ClipInformationFileName {
      get {
        return _clipInformationFileName;
      }
      private set {
        _clipInformationFileName = value;
      }
    }
    private String _clipInformationFileName         = "";

    /// <summary>
    /// Gets the name of the Clip Codec.  This should always be "M2TS".
    /// </summary>
    public String ClipCodecIdentifier {
      get {
        return _clipCodecIdentifier;
      }
      private set {
        _clipCodecIdentifier = value;
      }
    }
    private String _clipCodecIdentifier             = "";

    /// <summary>
    /// Gets the connection condition.
    /// </summary>
    public Int32 ConnectionCondition {
      get {
        return _connectionCondition;
      }
      private set {
        _connectionCondition = value;
      }
    }
    private Int32 _connectionCondition              = 0;

    /// <summary>
    /// Gets a value indicating whether Multi Clip entries follow.
    /// </summary>
    public Boolean IsMultiClipEntries {
      get {
        return _isMultiClipEntries;
      }
      private set {
        _isMultiClipEntries = value;
      }
    }
    private Boolean _isMultiClipEntries             = false;

    /// <summary>
    /// Gets the STC sequence Id (which always = 0).
    /// </summary>
    public Int32 RefToSTCID {
      get {
        return _refToSTCID;
      }
      private set {
        _refToSTCID = value;
      }
    }
    private Int32 _refToSTCID                       = 0;

    /// <summary>
    /// Gets the In Time.
    /// </summary>
    public UInt32 InTime {
      get {
        return _inTime;
      }
      private set {
        _inTime = value;
      }
    }
    private UInt32 _inTime                          = 0;

    /// <summary>
    /// Gets the Out Time.
    /// </summary>
    public UInt32 OutTime {
      get {
        return _outTime;
      }
      private set {
        _outTime = value;
      }
    }
    private UInt32 _outTime                         = 0;

    /// <summary>
    /// Gets the Duration (OutTime - InTime) as a <see cref="TimeSpan"/>.
    /// </summary>
    public TimeSpan Duration {
      get {
        // The tick difference is divided by 45000 in unsigned integer arithmetic before
        // conversion, so whole seconds only: 90000 ticks give 2 seconds, 89999 give 1. If OutTime
        // is below InTime the subtraction wraps to a huge value instead of going negative.
        return TimeSpan.FromSeconds((OutTime - InTime) / 45000u);
      }
    }

    /// <summary>
    /// Gets the id for synchronously dependant playitem.
    /// </summary>
    public UInt16 SyncPlayItemID {
      get {
        return _syncPlayItemID;
      }
      private set {
        _syncPlayItemID = value;
      }
    }
    private UInt16 _syncPlayItemID                  = 0;

    /// <summary>
    /// Gets the sync start PTS of synchronously dependant PlayItem.
    /// </summary>
    public UInt32 SyncStartPTS {
      get {
        return _syncStartPTS;
      }
      private set {
        _syncStartPTS = value;
      }
    }
    private UInt32 _syncStartPTS                    = 0;

    /// <summary>
    /// Gets the list of multi clip entries.
    /// </summary>
    public List<MultiClipEntry> MultiClipEntries {
      get {
        return _multiClipEntries;
      }
    }
    private List<MultiClipEntry> _multiClipEntries  = new List<MultiClipEntry>();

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
    private UInt16 _length                          = 0;

    /// <summary>
    /// Initialises a new instance of the SubPlayItem class from the specified binary reader.
    /// </summary>
    /// <param name="reader">A binary reader.</param>
    /// <returns>A new instance of the <see cref="SubPlayItem"/>class.</returns>
    public static SubPlayItem Parse(BinaryReader reader) {
      if (reader == null)
        throw new ArgumentNullException("reader");

      SubPlayItem subPlayItem = new SubPlayItem();
      // Length counts the bytes after this two-byte field, so the position is taken after reading
      // it and the trailing check measures against the body alone.
      subPlayItem.Length = reader.ReadUInt16_BidEndian();
      Int64 streamPosition = reader.BaseStream.Position;
      subPlayItem.ClipInformationFileName = reader.ReadString(5);
      subPlayItem.ClipCodecIdentifier     = reader.ReadString(4);
      reader.ReadBytes(3);   // reserved bytes
      Byte connectionCondition_IsMultiClipEntries = reader.ReadByte();
      // Bits 1 to 4 hold the connection condition and bit 0 the multi-clip flag; a byte of 0x0B
      // gives condition 5 with the flag set.
      subPlayItem.ConnectionCondition     = (connectionCondition_IsMultiClipEntries & 0x1E) >> 1;
      subPlayItem.IsMultiClipEntries      = ((connectionCondition_IsMultiClipEntries & 0x01) == 0x01);
      subPlayItem.RefToSTCID              = reader.ReadByte();
      subPlayItem.InTime                  = reader.ReadUInt32_BidEndian();
      subPlayItem.OutTime                 = reader.ReadUInt32_BidEndian();
      subPlayItem.SyncPlayItemID          = reader.ReadUInt16_BidEndian();
      subPlayItem.SyncStartPTS            = reader.ReadUInt32_BidEndian();
      // The count and its padding byte are present only when the flag bit was set, so reading them
      // unconditionally would shift every later field.
      if (subPlayItem.IsMultiClipEntries) {
        Byte noOfMultiClips = reader.ReadByte();
        reader.ReadByte();   // reserved byte
        subPlayItem.MultiClipEntries.Clear();
        // The count includes the item's own clip, so one entry fewer follows.
        for (Int32 index = 1; index < noOfMultiClips; index++) {
          subPlayItem.MultiClipEntries.Add(MultiClipEntry.Parse(reader));
        }
      }

      // Any bytes the declared length covers beyond the known fields are skipped so the caller's
      // next read lands on the following record. Overreading is only logged; the stream is not
      // rewound, so later records are read from the wrong offset.
      Int64 readLength = reader.BaseStream.Position - streamPosition;
      if (readLength > subPlayItem.Length) {
        Logger.GetInstance().Log(new LogMessage(new LogMessageSource(@"Bluray Library", @"Parser/PlayListSubPlayItem"), @"We have read further than the object!"));
      }
      if (readLength < subPlayItem.Length) {
        // The cast is safe because a UInt16 length minus a smaller positive count always fits in
        // Int32.
        reader.ReadBytes((Int32)(subPlayItem.Length - readLength));
      }

      return subPlayItem;
    }
  }
}
