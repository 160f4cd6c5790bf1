using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// The PlayListMark block: a 32-bit length, a 16-bit mark count, then fixed-size mark entries.
    /// </summary>
    public class PlayListMark
    {
        // The collection of playlist markers
        private List<PlayListMarkEntry> _playListMarks = new List<PlayListMarkEntry>();

        // Length of data in bytes
        private UInt32 _length;

        #region Properties

        #region Public

        /// <summary>
        /// The collection of playlist markers
        /// </summary>
        public List<PlayListMarkEntry> PlayListMarks
        {
            get
            {
                return _playListMarks;
            }
        }

        /// <summary>
        /// Length of data in bytes
        /// </summary>
        public UInt32 Length
        {
            get
            {
                return _length;
            }
            private set
            {
                _length = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Parse a file using the provided BinaryReader returning a Blu-ray MPLS PlayListMark type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray MPLS PlayListMark data block</param>
        /// <returns>A Blu-ray PlayListMark object whose properties were populated from the BinaryReader</returns>
        public static PlayListMark Parse(BinaryReader reader)
        {
            // The reader must be positioned at this block's length field.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            PlayListMark ret = new PlayListMark();

            // Length of the structure - 32 bits (in Big Endian)
            ret.Length = reader.ReadUInt32_BidEndian();

            // Recorded initial position in stream (after the length)
            long recordedPos = reader.BaseStream.Position;

            // The Number of play list marks - 16 bits
            int numberOfPlayListMarks = reader.ReadUInt16_BidEndian();

            // Reset the PlayListMarks list
            ret.PlayListMarks.Clear();

            // Read in the play list marks
            for (int i = 0; i < numberOfPlayListMarks; i++)
            {
                // Each entry has no length field and consumes exactly 14 bytes.
                ret.PlayListMarks.Add(PlayListMarkEntry.Parse(reader));
            }

            // For example, 3 marks give 2 + 3 * 14 = 44 bytes consumed.
            long currentPosition = reader.BaseStream.Position - recordedPos;
            if (currentPosition > ret.Length)
            {
                // Overrunning the declared length is only logged.
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/PlayListMark"), "We have read further than the object!", LogLevel.Error));
            }

            // If there is additional data, skip over it
            if (currentPosition < ret.Length)
            {
                // Skips any trailing bytes in the block.
                reader.ReadBytes((int)(ret.Length - currentPosition));
            }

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

            // The text counts every mark, of every MarkType.
            buff.Append(this.PlayListMarks.Count);
            buff.Append(" bookmarks");

            return buff.ToString();
        }
        #endregion
    }
}
