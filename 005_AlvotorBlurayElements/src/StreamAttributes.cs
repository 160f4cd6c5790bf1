/*
 * Decodes one stream-attributes block, which STNTable.Parse reads right after each StreamEntry and
 * pairs with it. Parse reads a length byte and a coding-type byte, then fills only the fields of
 * that type's group: video format and frame rate; audio format, sample-rate code and language; a
 * language for graphics; or a character code and language for text subtitles. Bytes the switch
 * leaves unread are skipped by length, so the next entry starts in place. The Is* properties ask
 * StreamCodingTypeHelper for the type's group, and ToString uses them to pick which fields to
 * print.
 */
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
   * Table 5-22 StreamAttributes()
   * 
   */

    /// <summary>
    /// Stores the stream attributes after a stream entry.
    /// </summary>
    public class StreamAttributes {
        /// <summary>
        /// Gets the Stream Coding Type.
        /// </summary>
        public StreamCodingType StreamCodingType {
            get {
                return _streamCodingType;
            }
            private set {
                _streamCodingType = value;
            }
        }
        /// <summary>
        /// new StreamCodingType() is the enum's zero value; Parse always replaces it with the byte
        /// it reads.
        /// </summary>
        private StreamCodingType _streamCodingType      = new StreamCodingType();

        /// <summary>
        /// Gets a value indicating whether this stream is for video.
        /// </summary>
        public Boolean IsVideo {
            // Derived from StreamCodingType on each access rather than stored, so it always
            // matches the parsed type; the same holds for IsAudio, IsGraphics and IsText.
            get {
                return StreamCodingTypeHelper.IsVideo(StreamCodingType);
            }
        }

        /// <summary>
        /// Gets the video format enumeration.
        /// </summary>
        public VideoFormat VideoFormat {
            get {
                return _videoFormat;
            }
            private set {
                _videoFormat = value;
            }
        }
        /// <summary>
        /// Set only for the three video coding types Parse handles; for other types it stays
        /// Unknown.
        /// </summary>
        private VideoFormat _videoFormat                = VideoFormat.Unknown;

        /// <summary>
        /// Gets the Frame Rate enumeration.
        /// </summary>
        public FrameRate VideoFrameRate {
            get {
                return _videoFrameRate;
            }
            private set {
                _videoFrameRate = value;
            }
        }
        private FrameRate _videoFrameRate               = FrameRate.Unknown;

        /// <summary>
        /// Gets a value indicating whether this stream is for audio.
        /// </summary>
        public Boolean IsAudio {
            get {
                return StreamCodingTypeHelper.IsAudio(StreamCodingType);
            }
        }

        /// <summary>
        /// Gets the Audio Format Enumeration.
        /// </summary>
        public AudioFormat AudioFormat {
            get {
                return _audioFormat;
            }
            private set {
                _audioFormat = value;
            }
        }
        private AudioFormat _audioFormat                = AudioFormat.Unknown;

        /// <summary>
        /// Gets the Audio Sample Rate
        /// </summary>
        public Int32 AudioSampleRate {
            get {
                return _audioSampleRate;
            }
            private set {
                _audioSampleRate = value;
            }
        }
        /// <summary>
        /// Holds the raw low-nibble code from the attributes byte, 0 to 15, not a rate in hertz. It
        /// stays 0 when the stream is not one of the audio types Parse handles.
        /// </summary>
        private Int32 _audioSampleRate                  = 0;

        /// <summary>
        /// Gets a value indicating whether this stream is for graphics.
        /// </summary>
        public Boolean IsGraphics {
            get {
                return StreamCodingTypeHelper.IsGraphics(StreamCodingType);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this stream is for text.
        /// </summary>
        public Boolean IsText {
            get {
                return StreamCodingTypeHelper.IsText(StreamCodingType);
            }
        }

        /// <summary>
        /// Gets the character code enumeration.
        /// This is valid for text streams.
        /// </summary>
        public CharacterCode CharCode {
            get {
                return _charCode;
            }
            private set {
                _charCode = value;
            }
        }
        /// <summary>
        /// Only text subtitle streams set this; it stays Unknown for every other coding type.
        /// </summary>
        private CharacterCode _charCode                 = CharacterCode.Unknown;

        /// <summary>
        /// Gets the language of this stream.
        /// </summary>
        public String Language {
            get {
                return _language;
            }
            private set {
                _language = value;
            }
        }
        /// <summary>
        /// Filled for audio, graphics and text streams from three characters; video streams keep
        /// the empty string.
        /// </summary>
        private String _language                        = "";

        /// <summary>
        /// Gets the length of this object.
        /// </summary>
        public Byte Length {
            get {
                return _length;
            }
            private set {
                _length = value;
            }
        }
        /// <summary>
        /// A single byte, so a block body can be at most 255 bytes. It counts the bytes after
        /// itself, the coding-type byte included.
        /// </summary>
        private Byte _length                            = 0;

        /// <summary>
        /// Initialises a new instance of the <see cref="StreamAttributes"/> class from the specified binary reader.
        /// </summary>
        /// <param name="reader">A binary reader.</param>
        /// <returns>A new instance of the <see cref="StreamAttributes"/> class.</returns>
        public static StreamAttributes Parse(BinaryReader reader) {
            if (reader == null)
                throw new ArgumentNullException("reader");

            StreamAttributes streamAttributes = new StreamAttributes();
            streamAttributes.Length = reader.ReadByte();
            // Position is marked after the length byte, so readLength below includes the
            // coding-type byte. For a video block that reads 2 bytes with Length 5, 3 bytes are
            // then skipped.
            Int64 streamPosition = reader.BaseStream.Position;
            // Any byte casts to the enum, even one with no member. Such a type matches no case
            // below, so only this byte is read and the length check skips the rest.
            streamAttributes.StreamCodingType = (StreamCodingType)reader.ReadByte();

            // Video_MPEG1, Audio_Primary_MPEG1 and Audio_Primary_MPEG2 have no case here. ToString
            // still names them, but their bodies are skipped and their format fields keep their
            // defaults.
            switch (streamAttributes.StreamCodingType) {
                case StreamCodingType.Video_MPEG2:
                case StreamCodingType.Video_MPEG4_AVC:
                case StreamCodingType.Video_SMTPE_VC1:
                    Byte videoFormat_FrameRate = reader.ReadByte();
                    // The high nibble is the format and the low nibble the rate, so a byte of 0x31
                    // gives format 3 and rate 1. Nibble values without an enum member print
                    // nothing in ToString.
                    streamAttributes.VideoFormat= (VideoFormat)(((Int32)videoFormat_FrameRate & 0xF0) >> 4);
                    streamAttributes.VideoFrameRate = (FrameRate)((Int32)videoFormat_FrameRate & 0x0F);
                    break;
                
                case StreamCodingType.Audio_Primary_LPCM:
                case StreamCodingType.Audio_Primary_Dolby_Digital:
                case StreamCodingType.Audio_Primary_DTS:
                case StreamCodingType.Audio_Primary_Dolby_TrueHD:
                case StreamCodingType.Audio_Primary_Dolby_DigitalPlus:
                case StreamCodingType.Audio_Primary_DTS_HD:
                case StreamCodingType.Audio_Primary_DTS_HD_Master:
                case StreamCodingType.Audio_Secondary_Dolby_DigitalPlus:
                case StreamCodingType.Audio_Secondary_DTS_HD:
                    // Primary and secondary audio types share this layout: one format/sample-rate
                    // byte, then a three-character language code.
                    Byte format_SampleRate = reader.ReadByte();
                    // The audio format is the high nibble, shifted down like VideoFormat.
                    streamAttributes.AudioFormat = (AudioFormat)(((Int32)format_SampleRate & 0xF0) >> 4);
                    // Kept as the nibble code: for a byte of 0x31 this stores 1, and the format
                    // above becomes 3.
                    streamAttributes.AudioSampleRate = (Int32)format_SampleRate & 0x0F;
                    // ReadChars(3) reads three characters, so the bytes consumed depend on the
                    // reader's encoding. The length check below still aligns the stream afterward.
                    streamAttributes.Language = new String(reader.ReadChars(3));
                    break;

                case StreamCodingType.Graphics_Presentation:
                case StreamCodingType.Graphics_Interactive:
                    // Graphics streams carry only a language code, with no format byte before it.
                    streamAttributes.Language = new String(reader.ReadChars(3));
                    break;

                case StreamCodingType.Text_Subtitle:
                    // The character-code byte comes before the language, whereas in the audio
                    // layout the language follows a packed format byte.
                    streamAttributes.CharCode = (CharacterCode)reader.ReadByte();
                    streamAttributes.Language = new String(reader.ReadChars(3));
                    break;
            }

            // Over-reading is only logged and the reader is not moved back. A shortfall is
            // consumed unread, so the caller's next Parse starts at the following block.
            Int64 readLength = reader.BaseStream.Position - streamPosition;
            if (readLength > streamAttributes.Length) {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource(@"Bluray Library", @"Parser/StreamAttributes"), @"We have read further than the object!"));
            }
            // The difference fits in Int32 because Length is a byte, at most 255.
            if (readLength < streamAttributes.Length) {
                reader.ReadBytes((Int32)(streamAttributes.Length - readLength));
            }

            return streamAttributes;
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string description of this instance.</returns>
        public override String ToString() {
            // The coding-type name always comes first and ends with a space; unknown types give "?
            // ". The category parts that follow depend on the Is* helpers, not on which fields
            // Parse filled, and the result is not trimmed.
            StringBuilder result = new StringBuilder();

            switch (StreamCodingType) {
                case StreamCodingType.Video_MPEG1:
                    result.Append("MPEG1 Video ");
                    break;
                case StreamCodingType.Video_MPEG2:
                    result.Append("MPEG2 Video ");
                    break;
                case StreamCodingType.Video_MPEG4_AVC:
                    result.Append("MPEG4 AVC Video ");
                    break;
                case StreamCodingType.Video_SMTPE_VC1:
                    result.Append("VC1 Video ");
                    break;
                case StreamCodingType.Audio_Primary_Dolby_Digital:
                    result.Append("Dolby Digital Audio ");
                    break;
                case StreamCodingType.Audio_Primary_Dolby_DigitalPlus:
                    result.Append("Dolby Digital+ Audio ");
                    break;
                case StreamCodingType.Audio_Primary_Dolby_TrueHD:
                    result.Append("Dolby TrueHD Audio ");
                    break;
                case StreamCodingType.Audio_Primary_DTS:
                    result.Append("DTS Audio ");
                    break;
                case StreamCodingType.Audio_Primary_DTS_HD:
                    result.Append("DTS HD Audio ");
                    break;
                case StreamCodingType.Audio_Primary_DTS_HD_Master:
                    result.Append("DTS HD MasterAudio ");
                    break;
                case StreamCodingType.Audio_Primary_LPCM:
                    result.Append("LPCM Audio ");
                    break;
                case StreamCodingType.Audio_Primary_MPEG1:
                    result.Append("MPEG1 Audio ");
                    break;
                case StreamCodingType.Audio_Primary_MPEG2:
                    result.Append("MPEG2 Audio ");
                    break;

                case StreamCodingType.Audio_Secondary_Dolby_DigitalPlus:
                    result.Append("Dolby Digital+ (2) Audio ");
                    break;
                case StreamCodingType.Audio_Secondary_DTS_HD:
                    result.Append("DTS HD (2) Audio ");
                    break;

                case StreamCodingType.Graphics_Interactive:
                    result.Append("Interactive Graphics ");
                    break;
                case StreamCodingType.Graphics_Presentation:
                    result.Append("Presentation Graphics ");
                    break;
                case StreamCodingType.Text_Subtitle:
                    result.Append("Subtitle Text ");
                    break;
                default:
                    result.Append("? ");
                    break;
            }

            // Format and rate are each printed only when the enum matches a listed member;
            // unmatched values add an empty string.
            if (IsVideo) {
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
                        result.Append("");
                        break;
                }
                switch (VideoFrameRate) {
                    case FrameRate._24:
                        result.Append("24 fsp ");
                        break;
                    case FrameRate._24000div1001:
                        result.Append("23.97 fsp ");
                        break;
                    case FrameRate._25:
                        result.Append("25 fsp ");
                        break;
                    case FrameRate._30000div1001:
                        result.Append("29.97 fsp ");
                        break;
                    case FrameRate._50:
                        result.Append("50 fsp ");
                        break;
                    case FrameRate._60000div1001:
                        result.Append("59.97 fsp ");
                        break;
                    default:
                        result.Append("");
                        break;
                }
            }

            // Audio output is the format name, then the raw sample-rate code followed by " Hz ",
            // then the language.
            if (IsAudio) {
                switch (AudioFormat) {
                    case AudioFormat.Mono:
                        result.Append("Mono ");
                        break;
                    case AudioFormat.Stereo:
                        result.Append("Stereo ");
                        break;
                    case AudioFormat.MultiChannel:
                        result.Append("Multi-Channel ");
                        break;
                    case AudioFormat.Combo_96:
                        result.Append("Combo 96 ");
                        break;
                    case AudioFormat.Combo_192:
                        result.Append("Combo 192 ");
                        break;
                    default:
                        result.Append("");
                        break;
                }
                result.Append(AudioSampleRate);
                result.Append(" Hz ");
                result.Append(Language);
            }

            // Graphics streams show only their language after the type name.
            if (IsGraphics) {
                result.Append(Language);
            }

            // CharCode is appended as its enum name, directly after the "Char Code" label.
            if (IsText) {
                result.Append("Char Code");
                result.Append(CharCode);
                result.Append(" ");
                result.Append(Language);
            }

            return result.ToString();
        }
    }
}
