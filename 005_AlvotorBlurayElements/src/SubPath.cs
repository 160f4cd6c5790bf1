using System;
using System.Collections.Generic;
using System.IO;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// A sub-path: a 32-bit length, type and repeat flag, then its sub play items.
    /// </summary>
    public class SubPath
    {
        // Type of the path in question
        private int _subPathType = 0;

        // Indicates if it repeats
        private bool _isRepeatSubPath = false;

        // Other possible play items and other stuff
        private List<SubPlayItem> _subPlayItems = new List<SubPlayItem>();

        // Length of data in bytes
        private UInt32 _length;

        #region Properties

        #region Public

        /// <summary>
        /// Type of the path in question
        /// </summary>
        public int SubPathType
        {
            get
            {
                return _subPathType;
            }
            private set
            {
                _subPathType = value;
            }
        }

        /// <summary>
        /// Indicates if it repeats
        /// </summary>
        public bool IsRepeatSubPath
        {
            get
            {
                return _isRepeatSubPath;
            }
            private set
            {
                _isRepeatSubPath = value;
            }
        }

        /// <summary>
        /// Other possible play items and other stuff
        /// </summary>
        public List<SubPlayItem> SubPlayItems
        {
            get
            {
                return _subPlayItems;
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
        /// Parse a file using the provided BinaryReader returning a Blu-ray MPLS SubPath type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray MPLS SubPath data block</param>
        /// <returns>A Blu-ray SubPath object whose properties were populated from the BinaryReader</returns>
        public static SubPath Parse(BinaryReader reader)
        {
            // The reader must be positioned at this sub-path's length field.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            SubPath ret = new SubPath();

            // Length of the structure - 32 bits (in Big Endian)
            ret.Length = reader.ReadUInt32_BidEndian();

            // Recorded initial position in stream (after the length)
            long recordedPos = reader.BaseStream.Position;

            // 8 reserved bits - 8 bits
            reader.ReadByte();

            // Type of the path in question - 8 bits
            ret.SubPathType = reader.ReadByte();

            // 15 reserved bits - 8 bits
            reader.ReadByte();

            // Indicates if it repeats - 1 bit
            byte flags = reader.ReadByte();
            ret.IsRepeatSubPath = ((flags & 0x01) == 0x01);

            // 8 reserved bits, then the count - 8 bits, so at most 255 sub play items.
            reader.ReadByte();
            int numberOfSubPlayItems = reader.ReadByte();

            // Reset the SubPlayItems list
            ret.SubPlayItems.Clear();

            for (int i = 0; i < numberOfSubPlayItems; i++)
            {
                // Each SubPlayItem.Parse must leave the reader at the next item, since no boundary
                // is enforced between them.
                ret.SubPlayItems.Add(SubPlayItem.Parse(reader));
            }

            // Bytes consumed since the length field.
            long currentPosition = reader.BaseStream.Position - recordedPos;
            if (currentPosition > ret.Length)
            {
                // Overrunning the declared length is only logged; the reader is not moved back.
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/PlayListSubPath"), "We have read further than the object!", LogLevel.Error));
            }

            // If there is additional data, skip over it
            if (currentPosition < ret.Length)
            {
                // Skips any trailing bytes so the next SubPath starts at the declared boundary.
                reader.ReadBytes((int)(ret.Length - currentPosition));
            }

            return ret;
        }
    }
}
