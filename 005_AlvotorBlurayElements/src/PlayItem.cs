using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// One entry of a playlist: a 16-bit length, clip reference, timing, user-operation and still
    /// settings, optional angles, and the stream number table.
    /// </summary>
    public class PlayItem
    {
        // The file name of the Clpi file to load for this play item
        private string _clipInformationFileName = "";

        // The codec to be used to decode the referenced video
        private string _clipCodecIdentifier = "";

        // Indicates if a multiangle or single angle is used
        private bool _isMultiAngle = false;

        // Indicates what connection between this and the previous play item (eg seamless, one frame or two full frames)
        private int _connectionCondition = 0;

        // Reference to which STC area to use
        private int _refToSTCID = 0;

        // Start of play item (ie 45KHz timer stamp)
        private UInt32 _inTime = 0;

        // End of play item (ie 45KHz timer stamp)
        private UInt32 _outTime = 0;

        // Flags to indicate the status of various user controlled actions
        private UserOperations _prohibitedUserOperations;

        // Flagged as random access when an Advanced Scheduled Recording is interrupted due to the user changing tuned channel.
        // A hint that application will be able to access to the position specified by next playitem using time based seek or search facilities.
        private bool _playItemRandomAccessFlag;

        // If the mode is time, the stillTime defines this, but the mode can override this attribute
        private StillMode _stillMode = StillMode.Unknown;

        // Amount of time to stop still
        private int _stillTime = 0;

        // If and how the audios of the angles differ
        private int _isDifferentAudios = 0;

        // Indicates if a change of angle is seamless
        private bool _isSeamlessAngleChange = false;

        // An actual list of streams that are associated with the play item
        private STNTable _stnTable;

        // Length of the data in bytes
        private UInt16 _length;

        // The angles of a multi angle play item
        private List<PlayItemAngle> _angles = new List<PlayItemAngle>();

        #region Properties

        #region Public

        /// <summary>
        /// The file name of the Clpi file to load for this play item
        /// </summary>
        public string ClipInformationFileName
        {
            get
            {
                return _clipInformationFileName;
            }
            private set
            {
                _clipInformationFileName = value;
            }
        }

        /// <summary>
        /// The codec to be used to decode the referenced video
        /// </summary>
        public string ClipCodecIdentifier
        {
            get
            {
                return _clipCodecIdentifier;
            }
            private set
            {
                _clipCodecIdentifier = value;
            }
        }

        /// <summary>
        /// Whether the play item has multiple angles
        /// </summary>
        public bool IsMultiAngle
        {
            get
            {
                return _isMultiAngle;
            }
            private set
            {
                _isMultiAngle = value;
            }
        }

        /// <summary>
        /// Connection between this and the previous play item (eg seamless, one frame or two full frames)
        /// </summary>
        public int ConnectionCondition
        {
            get
            {
                return _connectionCondition;
            }
            private set
            {
                _connectionCondition = value;
            }
        }

        /// <summary>
        /// Reference to which STC area to use
        /// </summary>
        public int RefToSTCID
        {
            get
            {
                return _refToSTCID;
            }
            private set
            {
                _refToSTCID = value;
            }
        }


        /// <summary>
        /// Start of play item (ie 45KHz timer stamp)
        /// </summary>
        public UInt32 InTime
        {
            get
            {
                return _inTime;
            }
            private set
            {
                _inTime = value;
            }
        }

        /// <summary>
        /// Start of play item as a TimeSpan object
        /// </summary>
        public TimeSpan InTimeSpan
        {
            get
            {
                // The integer division drops fractions before the conversion: for example 134999 /
                // 45000 = 2, giving 2 s.
                return TimeSpan.FromSeconds(InTime / 45000);
            }
        }

        /// <summary>
        /// End of play item (ie 45KHz timer stamp)
        /// </summary>
        public UInt32 OutTime
        {
            get
            {
                return _outTime;
            }
            private set
            {
                _outTime = value;
            }
        }
        
        /// <summary>
        /// End of play item as a TimeSpan object
        /// </summary>
        public TimeSpan OutTimeSpan
        {
            get
            {
                return TimeSpan.FromSeconds(OutTime / 45000);
            }
        }

        /// <summary>
        /// The dirrerence between the out time and the in time
        /// </summary>
        public UInt32 TimeDelta
        {
            get
            {
                // This assumes OutTime >= InTime; otherwise the unsigned subtraction wraps to a
                // very large value. For example 450000 - 90000 = 360000 ticks.
                return OutTime - InTime;
            }
        }

        /// <summary>
        /// The duration of the play item
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // For example 360000 ticks / 45000 = 8 s. Any part of a second is dropped by the
                // integer division.
                return TimeSpan.FromSeconds(TimeDelta / 45000);
            } 
        }

        /// <summary>
        /// Which user operations are prohibited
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
        /// Whether random access is in play
        /// </summary>
        public bool PlayItemRandomAccessFlag
        {
            get
            {
                return _playItemRandomAccessFlag;
            }
            private set
            {
                _playItemRandomAccessFlag = value;
            }
        }

        /// <summary>
        /// How the playback is held still
        /// </summary>
        public StillMode StillMode
        {
            get
            {
                return _stillMode;
            }
            private set
            {
                _stillMode = value;
            }
        }

        /// <summary>
        /// Amount of time to stop still
        /// </summary>
        public int StillTime
        {
            get
            {
                return _stillTime;
            }
            private set
            {
                _stillTime = value;
            }
        }

        /// <summary>
        /// If and how this audios differ
        /// </summary>
        public int IsDifferentAudios
        {
            get
            {
                return _isDifferentAudios;
            }
            private set
            {
                _isDifferentAudios = value;
            }
        }

        /// <summary>
        /// If we are dealing with different angles, but do we want to seemlessly pass between them
        /// </summary>
        public bool IsSeamlessAngleChange
        {
            get
            {
                return _isSeamlessAngleChange;
            }
            private set
            {
                _isSeamlessAngleChange = value;
            }
        }

        /// <summary>
        /// The angles of a multi angle play item
        /// </summary>
        private List<PlayItemAngle> Angles
        {
            // Private, so the parsed angles can only be seen inside this class.
            get
            {
                return _angles;
            }
        }

        /// <summary>
        /// The stream number table of the play item
        /// </summary>
        public STNTable STNTable
        {
            get
            {
                return _stnTable;
            }
            private set
            {
                _stnTable = value;
            }
        }

        /// <summary>
        /// Length of the data in bytes
        /// </summary>
        public UInt16 Length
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
        /// Parse a file using the provided BinaryReader returning a Blu-ray PlayItem type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray PlayItem</param>
        /// <returns>A Blu-ray PlayItem object whose properties were populated from the BinaryReader</returns>
        public static PlayItem Parse(BinaryReader reader)
        {
            // The reader must be positioned at this item's 16-bit length field.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            PlayItem ret = new PlayItem();

            // Length of the structure - 16 bits (in Big Endian)
            ret.Length = reader.ReadUInt16_BidEndian();

            // Recorded initial position in stream (after the length)
            long recordedPos = reader.BaseStream.Position;

            // Clip information file name - 5 bytes
            ret.ClipInformationFileName = reader.ReadString(5);

            // Clip codec identifier - 4 bytes
            ret.ClipCodecIdentifier = reader.ReadString(4);

            // 11 bits reserved
            // 1 bit - IsMultiAngle - 0 == Single or 1 == Multi
            // 4 bits - Connection Condition
            reader.ReadByte();
            // The second byte holds the multi-angle bit (0x10) and the connection condition (low 4
            // bits). The first byte is reserved.
            byte flags = reader.ReadByte();
            ret.IsMultiAngle = ((flags & 0x10) == 0x10);
            ret.ConnectionCondition = flags & 0x0f;
            // The whole byte is stored, so any set reserved bits end up in RefToSTCID as well.
            ret.RefToSTCID = reader.ReadByte();

            // Start pts value to present - 32 bits
            ret.InTime = reader.ReadUInt32_BidEndian();

            // End pts value to stop presenting - 32 bits
            ret.OutTime = reader.ReadUInt32_BidEndian();

            // User operation "prohibitions" - 64 bits
            ret.ProhibitedUserOperations = (UserOperations)reader.ReadUInt64_BidEndian();

            // Does random access come into play - 1 bit
            // And the next 7 bits are reserved
            flags = reader.ReadByte();
            // Only the top bit matters; the 7 reserved bits are discarded.
            ret.PlayItemRandomAccessFlag = ((flags & 0x80) == 0x80);

            // How will the playback be held still - 8 bits
            ret.StillMode = (StillMode)reader.ReadByte();

            // Time used as part of the stillMode, to define how long the playback should remain paused
            if (ret.StillMode == StillMode.Time)
            {
                // For any mode other than Time these two bytes are skipped, so StillTime stays 0.
                ret.StillTime = reader.ReadUInt16_BidEndian();
            }
            else
            {
                // Otherwise, get rid of the next 2 bytes, as it's not important
                reader.ReadBytes(2);
            }

            // Is there a range of angle extensions
            if (ret.IsMultiAngle)
            {
                // Number of angles - 8 bits
                int numberOfAngles = reader.ReadByte();

                // If and how the audios are different - 6 bits
                // Are we dealing with different angles, but do we want to seemlessly pass between them - 1 bit
                // 1 bit reserved
                flags = reader.ReadByte();
                // 0x02 is the different-audios bit and 0x01 the seamless bit. For example,
                // flags 0x03 gives IsDifferentAudios 1 and IsSeamlessAngleChange true.
                ret.IsDifferentAudios = ((flags & 0x02) >> 1);
                ret.IsSeamlessAngleChange = ((flags & 0x01) == 0x01);

                // Reset the Angles list
                ret.Angles.Clear();

                // These angles are read straight after the flags byte, before the STN table; they
                // need the fixed 10-byte size to stay aligned. The count includes the item's own
                // clip, so one entry fewer follows.
                for (int i = 1; i < numberOfAngles; i++)
                {
                    ret.Angles.Add(PlayItemAngle.Parse(reader));
                }
            }

            // Stream number table
            ret.STNTable = STNTable.Parse(reader);

            // Bytes consumed since the length field, including the angles and the STN table.
            long currentPosition = reader.BaseStream.Position - recordedPos;

            // Overrunning the declared length is only logged; the reader is not moved back.
            if (currentPosition > ret.Length)
            {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/PlayItem"), "We have read further than the object!", LogLevel.Error));
            }

            // If there is additional data, skip over it
            if (currentPosition < ret.Length)
            {
                // Skips any unread bytes so the next PlayItem starts at the declared boundary.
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

            // File name
            buff.Append(ClipInformationFileName + ".clpi");
            buff.Append(" (");
            buff.Append(ClipCodecIdentifier);
            buff.Append(") ");

            // Duration
            buff.Append(Duration);
            buff.Append(" [");
            buff.Append(InTimeSpan);
            buff.Append("-");
            buff.Append(OutTimeSpan);
            buff.Append("] ");

            // STC
            buff.Append("STC:");
            buff.Append(RefToSTCID);
            buff.Append(" ");

            // Random access
            if (PlayItemRandomAccessFlag)
            {
                buff.Append("RandomAccess ");
            }

            // Mode
            switch(StillMode)
            {
                // Other still modes add nothing to the output.
                case StillMode.Time:
                {
                    buff.Append("Still ");
                    buff.Append(StillTime);
                    buff.Append(" ");
                    break;
                }
                case StillMode.Infinite:
                {
                    // No trailing space is added here, unlike the Time case.
                    buff.Append("Infinite Still ");
                    buff.Append(StillTime);
                    break;
                }
            }

            return buff.ToString();
        }
        #endregion

        /// <summary>
        /// Compares the properties to determine if this playitem is the same as another.
        /// This is used to determine if the playlist is a duplication of a main feature.
        /// The properties that need to match are, ClipInformationFileName, ClipCodecIdentifier, RefToSTCID, IsMultiAngle, InTime and OutTime.
        /// </summary>
        /// <param name="obj">The play item object to compare</param>
        /// <returns>True if the properties of the object match that of the class (equals), otherwise false</returns>
        public bool EssentiallyEquals(object obj)
        {
            // Angles, STN tables, user operations and still settings are not compared, so items
            // that differ only in those count as duplicates.
            if (obj == null)
            {
                return false;
            }

            PlayItem item = obj as PlayItem;
            if (item == null)
            {
                return false;
            }

            // Clip and codec names are compared ignoring case.
            if(!item.ClipInformationFileName.Equals(ClipInformationFileName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!item.ClipCodecIdentifier.Equals(ClipCodecIdentifier, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (item.RefToSTCID != RefToSTCID)
            {
                return false;
            }

            if (item.IsMultiAngle != IsMultiAngle)
            {
                return false;
            }

            if (item.InTime != InTime)
            {
                return false;
            }

            if (item.OutTime != OutTime)
            {
                return false;
            }

            return true;
        }
    }
}
