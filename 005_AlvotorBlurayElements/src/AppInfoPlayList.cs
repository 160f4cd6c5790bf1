using System;
using System.IO;
using System.Text;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// The AppInfoPlayList block: a 32-bit length followed by playback type, playback count,
    /// prohibited user operations and three flag bits.
    /// </summary>
    public class AppInfoPlayList
    {
        // How this playlist is to played back
        private PlaybackType _playbackType = PlaybackType.Unknown;

        // How many times it is to be played back (if required)
        private int _playbackCount = 0;

        // Flags to indicate the status of various user controlled actions
        private UserOperations _prohibitedUserOperations;

        // Flagged as random access when an Advanced Scheduled Recording is interrupted due to the user changing tuned channel.
        // A hint that application will be able to access to the position specified by next playitem using time based seek or search facilities.
        private bool _randomAccessFlag;

        // Indicates if audio mixing can take place (ie combining or audio feeds)
        private bool _audioMixFlag;

        // Indicates if deocdeing this playlist is possible without secondary audio streams, even they are present in the playlist.
        private bool _losslessBypassFlag;

        // Length of the data in bytes
        private UInt32 _length;

        #region Properties

        #region Public

        /// <summary>
        /// How this playlist is to played back
        /// </summary>
        public PlaybackType PlaybackType
        {
            get
            {
                return _playbackType;
            }
            private set
            {
                _playbackType = value;
            }
        }

        /// <summary>
        /// How many times it is to be played back (if required)
        /// </summary>
        public int PlaybackCount
        {
            get
            {
                return _playbackCount;
            }
            private set
            {
                _playbackCount = value;
            }
        }

        /// <summary>
        /// Flags to indicate which user controlled actions are prohibited
        /// </summary>
        public UserOperations ProhibitedUserOperations
        {
            get
            {
                return _prohibitedUserOperations;
            }
            private set
            {
                _prohibitedUserOperations = value;
            }
        }

        /// <summary>
        /// A hint that application will be able to access to the position specified by next playitem using time based seek or search facilities.
        /// Flagged as random access when an Advanced Scheduled Recording is interrupted due to the user changing tuned channel.
        /// </summary>
        public bool RandomAccessFlag
        {
            get
            {
                return _randomAccessFlag;
            }
            private set
            {
                _randomAccessFlag = value;
            }
        }

        /// <summary>
        /// Returns true if audio mixing can take place (ie combining or audio feeds)
        /// </summary>
        public bool AudioMixFlag
        {
            get
            {
                return _audioMixFlag;
            }
            private set
            {
                _audioMixFlag = value;
            }
        }

        /// <summary>
        /// Indicates if deocdeing this playlist is possible without secondary audio streams, even they are present in the playlist.
        /// </summary>
        public bool LosslessBypassFlag
        {
            get
            {
                return _losslessBypassFlag;
            }
            private set
            {
                _losslessBypassFlag = value;
            }
        }

        /// <summary>
        /// Length of the data in bytes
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
        /// Parse a file using the provided BinaryReader returning a Blu-ray AppInfoPlayList type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray AppInfoPlayList</param>
        /// <returns>A Blu-ray AppInfoPlayList object whose properties were populated from the BinaryReader</returns>
        public static AppInfoPlayList Parse(BinaryReader reader)
        {
            // The reader must already be positioned at this block's length field; the block is
            // read in place.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            AppInfoPlayList ret = new AppInfoPlayList();

            // Length of the structure - 32 bits (in Big Endian)
            ret.Length = reader.ReadUInt32_BidEndian();

            // Recorded initial position in stream (after the length)
            long recordedPos = reader.BaseStream.Position;

            // A reserved bit - 8 bits
            reader.ReadByte();

            // How this playlist is to be played - 8 bits
            ret.PlaybackType = (PlaybackType)reader.ReadByte();

            // the playback count (forcefully played n times)
            if (ret.PlaybackType == PlaybackType.BD_J_Interactive || ret.PlaybackType == PlaybackType.BD_J_Movie)
            {
                // Only read the playback count if it's a type BD_J*, as this tells us how many times it is to be played
                ret.PlaybackCount = reader.ReadUInt16_BidEndian();
            }
            else
            {
                // Otherwise skip this area, as it is unimportant
                reader.ReadBytes(2); // Skip 2 bytes, if 2 bytes were written, PlaybackCount would be the value
            }

            // Flags to indicate the status of various user controlled actions - 64 bits
            ret.ProhibitedUserOperations = (UserOperations)reader.ReadUInt64_BidEndian();

            // Read the special flags - 8 bits
            byte flags = reader.ReadByte();
            // The top three bits of this byte are the flags: 0x80 random access, 0x40 audio mix,
            // 0x20 lossless bypass. The remaining five bits are ignored.
            ret.RandomAccessFlag = ((flags & 0x80) == 0x80);
            ret.AudioMixFlag = ((flags & 0x40) == 0x40);
            ret.LosslessBypassFlag = ((flags & 0x20) == 0x20);

            // Padding byte - 8 bits
            reader.ReadByte();

            // Bytes consumed since the length field; 12 for the fields read above (1 + 1 + 2 + 8 +
            // 1 + 1 - wait no: reserved 1, type 1, count 2, operations 8, flags 1, padding 1 =
            // 14).
            long currentPosition = reader.BaseStream.Position - recordedPos;
            // Reading past the declared length is only logged; the reader is not moved back.
            if (currentPosition > ret.Length)
            {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/AppInfoPlayList"), "We have read further than the object!", LogLevel.Error));
            }

            // If there is additional data, skip over it
            if (currentPosition < ret.Length)
            {
                // Skipping any trailing bytes leaves the reader at the next element, whatever
                // extra fields this parser does not read. Length is 32 bits but is cast to int
                // here, so the skip only works for sizes that fit.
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

            // Any value not among the four known playback types prints as "?".
            switch(PlaybackType)
            {
                case PlaybackType.HDMV_Movie:
                {
                    buff.Append("HDMV ");
                    
                    break;
                }
                case PlaybackType.HDMV_Interactive:
                {
                    buff.Append("HDMV (interactive) ");
                    
                    break;
                }
                case PlaybackType.BD_J_Movie:
                {
                    buff.Append("BD-J ");
                    
                    break;
                }
                case PlaybackType.BD_J_Interactive:
                {
                    buff.Append("BD-J (interactive) ");
                    
                    break;
                }
                default:
                {
                    buff.Append("? ");
                    
                    break;
                }
            }

            // PlaybackCount is only read for the BD-J types, so for the others it stays 0 and
            // nothing is shown.
            if (PlaybackCount > 0)
            {
                buff.Append("[x");
                buff.Append(PlaybackCount);
                buff.Append("] ");
            }

            StringBuilder buff2 = new StringBuilder();

            if (RandomAccessFlag)
            {
                buff2.Append("RandomAccess");
            }

            if (AudioMixFlag)
            {
                // A comma is only added once an earlier flag has been written, giving for example
                // "RandomAccess, AudioMix".
                if (!String.IsNullOrWhiteSpace(buff2.ToString()))
                {
                    buff2.Append(", ");
                }
                buff2.Append("AudioMix");
            }

            if (LosslessBypassFlag)
            {
                if (!String.IsNullOrWhiteSpace(buff2.ToString()))
                {
                    buff2.Append(", ");
                }
                buff2.Append("LosslessBypass");
            }

            buff.Append(buff2.ToString());

            // Trim removes the trailing space the playback type leaves when no count or flag
            // follows.
            return buff.ToString().Trim();
        }
        #endregion
    }
}
