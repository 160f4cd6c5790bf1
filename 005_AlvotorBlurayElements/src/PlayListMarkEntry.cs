using System;
using System.IO;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// One playlist mark, fixed at 14 bytes: reserved byte, type, play item id, 32-bit timestamp,
    /// 16-bit PID and 32-bit duration, all big endian.
    /// </summary>
    public class PlayListMarkEntry
    {
        // The marker type (used to start some service; chapter "skip to chapter mark" uses this marker)
        private int _markType = 0;

        // Playitem id to be marked.
        private UInt16 _refToPlayItemID = 0;

        // Time (45 KHz against the presentation timeline, not playlist timeline) of mark
        private UInt32 _markTimeStamp = 0;

        // Packet identifier (PID of TS or sub-bitstream id (0(primary video), 1(PiP), 2(PiP), ...) for mark information
        private UInt16 _entryESPID = 0;

        // Time (45 KHz against the presentation timeline, not playlist timeline) of duration of entry mark
        private UInt32 _duration = 0;

        #region Properties

        #region Public

        /// <summary>
        /// The marker type (used to start some service; chapter "skip to chapter mark" uses this marker)
        /// </summary>
        public int MarkType
        {
            get
            {
                return _markType;
            }
            private set
            {
                _markType = value;
            }
        }

        /// <summary>
        /// Playitem id to be marked.
        /// </summary>
        public UInt16 RefToPlayItemID
        {
            get
            {
                return _refToPlayItemID;
            }
            private set
            {
                _refToPlayItemID = value;
            }
        }

        /// <summary>
        /// Time (45 KHz against the presentation timeline, not playlist timeline) of mark
        /// </summary>
        public UInt32 MarkTimeStamp
        {
            get
            {
                return _markTimeStamp;
            }
            private set
            {
                _markTimeStamp = value;
            }
        }

        /// <summary>
        /// Time as a TimeSpan object (45 KHz against the presentation timeline, not playlist timeline)
        /// </summary>
        public TimeSpan MarkTimeSpan
        {
            get
            {
                // Whole seconds only: for example 135000 / 45000 = 3 s, and 134999 gives 2 s.
                return TimeSpan.FromSeconds(MarkTimeStamp / 45000);
            }
        }

        /// <summary>
        /// Packet identifier (PID of TS or sub-bitstream id (0(primary video), 1(PiP), 2(PiP), ...) for mark information
        /// </summary>
        public UInt16 EntryESPID
        {
            get
            {
                return _entryESPID;
            }
            private set
            {
                _entryESPID = value;
            }
        }
                
        /// <summary>
        /// Time (45 KHz against the presentation timeline, not playlist timeline) of duration of entry mark
        /// </summary>
        public UInt32 Duration
        {
            get
            {
                return _duration;
            }
            private set
            {
                _duration = value;
            }
        }

        /// <summary>
        /// Time as a TimeSpan object (45 KHz against the presentation timeline, not playlist timeline)
        /// </summary>
        public TimeSpan DurationTimeSpan
        {
            get
            {
                // Same truncation as MarkTimeSpan; a duration under 45000 ticks shows as zero.
                return TimeSpan.FromSeconds(Duration / 45000);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Parse a file using the provided BinaryReader returning a Blu-ray MPLS PlayListMarkEntry type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray MPLS PlayListMarkEntry data block</param>
        /// <returns>A Blu-ray PlayListMarkEntry object whose properties were populated from the BinaryReader</returns>
        public static PlayListMarkEntry Parse(BinaryReader reader)
        {
            // The reader must sit at the start of the entry; exactly 14 bytes are consumed and
            // none are skipped afterwards.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            PlayListMarkEntry ret = new PlayListMarkEntry();

            // 8 reserved bits
            reader.ReadByte();

            // The marker type - 8 bits
            ret.MarkType = reader.ReadByte();

            // Palyitem id to be marked -16 bits
            ret.RefToPlayItemID = reader.ReadUInt16_BidEndian();

            // Time (45 KHz against the presentation timeline, not playlist timeline) of mark - 32 bits
            ret.MarkTimeStamp = reader.ReadUInt32_BidEndian();

            // PID of TS - 16 bits
            ret.EntryESPID = reader.ReadUInt16_BidEndian();

            // Time (45 KHz against the presentation timeline, not playlist timeline) of duration of entry mark - 32 bits
            ret.Duration = reader.ReadUInt32_BidEndian();

            return ret;
        }

        #region Overridden methods
        /// <summary>
        /// Return a human readable string representation of this file
        /// </summary>
        /// <returns>A human readable representation of the file</returns>
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();

            // Type
            buff.Append("Type: ");
            buff.Append(MarkType);
            buff.Append(" ");

            // Time
            buff.Append("@ ");
            buff.Append(MarkTimeSpan);
            buff.Append("  ");

            // IDs
            buff.Append("(IDs ");
            buff.Append("PlayItem: ");
            buff.Append(RefToPlayItemID);
            buff.Append(" ");
            buff.Append("EntryESP: ");
            buff.Append(EntryESPID);
            buff.Append(") ");

            // Duration
            if (Duration > 0)
            {
                buff.Append("Duration: ");
                buff.Append(DurationTimeSpan);
                buff.Append(" ");
            }

            return buff.ToString();
        }
        #endregion
    }
}
