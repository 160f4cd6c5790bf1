/*
 * Reads one application-info block from a binary stream into read-only properties and renders it
 * as a one-line summary. Parse reads the block's length, unpacks two flag bytes and a user data
 * field, then compares how far it read against that length. An over-read is logged, and any unread
 * tail is skipped so the reader stops at the block's end. ToString reads only the parsed
 * properties, so before Parse runs it shows nothing but the defaults.
 */
using System;
using System.IO;
using System.Text;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements {
    /*
   * D.2 - Defintion of the syntax
   */

    /// <summary>
    /// Overall app description.
    /// </summary>
    public class AppInfoBDMV {
        /// <summary>
        /// Gets the initial output mode preference (for 3d displays).
        /// </summary>
        public OutputMode InitialOutputModePreference {
            get {
                return _initialOutputModePreference;
            }
            private set {
                _initialOutputModePreference = value;
            }
        }
        /// <summary>
        /// Stays None only on an instance not built by Parse; Parse always overwrites it with the
        /// value of bit 6, which can only be 0 or 1.
        /// </summary>
        private OutputMode _initialOutputModePreference    = OutputMode.None;

        /// <summary>
        /// Gets a value indicating whether 3d playback is supported, 
        /// false means 2D only.
        /// </summary>
        public Boolean StereoscopicContentExists {
            get {
                return _stereoscopicContentExists;
            }
            private set {
                _stereoscopicContentExists = value;
            }
        }
        private Boolean _stereoscopicContentExists      = false;

        /// <summary>
        /// Gets the video format.
        /// </summary>
        public VideoFormat VideoFormat {
            get {
                return _videoFormat;
            }
            private set {
                _videoFormat = value;
            }
        }
        private VideoFormat _videoFormat                = VideoFormat.Unknown;

        /// <summary>
        /// Gets the frame rate.
        /// </summary>
        public FrameRate FrameRate {
            get {
                return _frameRate;
            }
            private set {
                _frameRate = value;
            }
        }
        private FrameRate _frameRate                    = FrameRate.Unknown;

        /// <summary>
        /// Gets the disc title.
        /// </summary>
        public String UserData {
            get {
                return _userData;
            }
            private set {
                _userData = value;
            }
        }
        /// <summary>
        /// Empty by default; ToString leaves out the quoted part when this is empty or whitespace.
        /// </summary>
        private String _userData                        = "";

        /// <summary>
        /// Gets the length in bytes of this object.
        /// </summary>
        public UInt32 Length {
            get {
                return _length;
            }
            private set {
                _length = value;
            }
        }
        /// <summary>
        /// Counts only the bytes after the length field itself, because Parse marks its start
        /// position after reading the length.
        /// </summary>
        private UInt32 _length                          = 0;

        /// <summary>
        /// Initialises a new instance of the <see cref="AppInfoBDMV"/> class from the specified reader.
        /// </summary>
        /// <param name="reader">A binary reader.</param>
        /// <returns>A new instance of the <see cref="AppInfoBDMV"/> class.</returns>
        public static AppInfoBDMV Parse(BinaryReader reader) {
            if (reader == null)
                throw new ArgumentNullException("reader");

            AppInfoBDMV result = new AppInfoBDMV();
            result.Length = reader.ReadUInt32_BidEndian();
            // The start is taken after the length field, so readLength below measures only the
            // body that Length describes.
            Int64 streamPosition = reader.BaseStream.Position;

            // A length other than 34 is only logged as a warning; parsing goes on and the tail
            // check below still applies.
            if (result.Length != 34) {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource(@"Bluray Library", @"Parser/AppInfoBDMV"), @"Length was NOT 34 (it was " + result.Length + ")", LogLevel.Warning));
            }

            Byte OutputModePreference_reserved = reader.ReadByte();
            // Bit 6 of the first byte gives the output mode and bit 5 the stereoscopic flag. For
            // 0x60, 0x60 & 0x40 = 0x40, shifted right 6 gives mode 1, and 0x60 & 0x20 = 0x20 sets
            // the flag; the other bits are ignored.
            result.InitialOutputModePreference = (OutputMode)((OutputModePreference_reserved & 0x40) >> 6);
            result.StereoscopicContentExists = ((OutputModePreference_reserved & 0x20) == 0x20);

            Byte videoFormat_FrameRate = reader.ReadByte();
            // The second byte packs the video format in its high nibble and the frame rate in its
            // low nibble, so 0x61 gives format (0x60 >> 4) = 6 and rate 1. The casts accept any
            // nibble, so values with no enum member reach ToString's default branches.
            result.VideoFormat = (VideoFormat)(((Int32)videoFormat_FrameRate & 0xF0) >> 4);
            result.FrameRate = (FrameRate)((Int32)videoFormat_FrameRate & 0x0F);

            result.UserData = reader.ReadString(32);

            // Over-reading is only logged and the position is not moved back, so a block shorter
            // than what was read leaves the reader past its end. When the body is longer, the
            // extra bytes are consumed unread: Length 40 after 34 bytes read skips 6.
            Int64 readLength = reader.BaseStream.Position - streamPosition;
            if (readLength > result.Length) {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource(@"Bluray Library", @"Parser/AppInfoBDMV"), @"We have read further than the object!"));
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
            // Parts are appended in a fixed order: quoted user data, format, frame rate, 2D/3D,
            // then start mode. Most parts end with a space, which the final Trim removes.
            StringBuilder result = new StringBuilder();

            // for Panasonic UB820, we get sent\received 8 @ length of 32, which will be blank
            // for others, it has real data
            if (!String.IsNullOrWhiteSpace(UserData)) {
                result.Append("\"");
                result.Append(UserData);
                result.Append("\" ");
            }

            switch (VideoFormat) {
                case VideoFormat._1080i:
                    result.Append("1080i ");
                    break;
                case VideoFormat._1080p:
                    result.Append("1080p ");
                    break;
                case VideoFormat._480i:
                    result.Append("480i ");
                    break;
                case VideoFormat._480p:
                    result.Append("480p ");
                    break;
                case VideoFormat._576i:
                    result.Append("576i ");
                    break;
                case VideoFormat._576p:
                    result.Append("576p ");
                    break;
                case VideoFormat._720p:
                    result.Append("720p ");
                    break;
                default:
                    result.Append("?");
                    break;
            }

            // Frame-rate codes outside the six listed append nothing, so the rate drops out of the
            // summary.
            switch (FrameRate) {
                case FrameRate._24:
                    result.Append("24fps ");
                    break;
                case FrameRate._24000div1001:
                    result.Append("23.97fps ");
                    break;
                case FrameRate._25:
                    result.Append("25fps ");
                    break;
                case FrameRate._30000div1001:
                    result.Append("29.97fps ");
                    break;
                case FrameRate._50:
                    result.Append("50fps ");
                    break;
                case FrameRate._60000div1001:
                    result.Append("59.97fps ");
                    break;
                default:
                    result.Append("");
                    break;
            }

            if (StereoscopicContentExists) {
                result.Append("3D ");
            } else {
                result.Append("2D ");
            }

            // Only the two named modes add text; any other value, such as the None default, adds
            // nothing.
            switch (InitialOutputModePreference) {
                case OutputMode._2D:
                    result.Append("(start in 2D) ");
                    break;
                case OutputMode._3D:
                    result.Append("(start in 3D) ");
                    break;
            }

            return result.ToString().Trim();
        }
    }
}
