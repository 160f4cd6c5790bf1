// Stand-in for the absent video engine component library (Alvotor.VideoEngine): the types the
// Landarex front end names, with the members it calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Alvotor.VideoEngine.Engine.Support
{
    public enum EngineType { NotSet, File, Dvd }

    public enum TransportState { Initial, Playing, Paused, Stopped, Disposed }

    public enum ClosedCaption { NotSet, Caption1, Caption2 }

    public enum StretchMode { Uniform, Fill, UniformToFill }

    public enum CursorAction { Up, Down, Left, Right, Select, Back }

    public enum MenuAction { TopMenu, Title, Root, Chapter, Audio, Angle, Subpic }

    [DataContract(Namespace = "http://www.alvotor.com/videoengine")]
    public enum VideoDecoderType
    {
        [EnumMember] None,
        [EnumMember] LAV,
        [EnumMember] MPC,
        [EnumMember] ffmpeg,
        [EnumMember] libbluray,
        [EnumMember] ffdshow,
        [EnumMember] MadVR,
        [EnumMember] EVR,
        [EnumMember] VMR9,
        [EnumMember] Sanear,
        [EnumMember] Other,
        LAVVideo = LAV,
    }

    [DataContract(Namespace = "http://www.alvotor.com/videoengine")]
    public enum VideoRendererType
    {
        [EnumMember] EVR,
    }

    [DataContract(Namespace = "http://www.alvotor.com/videoengine")]
    public enum AudioDecoderType
    {
        [EnumMember] None,
        [EnumMember] Auto,
        [EnumMember] LAV,
        [EnumMember] ffmpeg,
        [EnumMember] libbluray,
        [EnumMember] AC3,
        [EnumMember] dts,
        [EnumMember] LPCM,
        [EnumMember] DirectShow,
        [EnumMember] LAVF,
        [EnumMember] MadVR,
        [EnumMember] VideoEngine,
        [EnumMember] Other,
        LAVAudio = LAV,
        ac3 = AC3,
    }

    /// <summary>
    /// Decoder and renderer of the video stream.
    /// </summary>
    [DataContract(Namespace = "http://www.alvotor.com/videoengine")]
    public class VideoRenderingPath
    {
        public VideoRenderingPath() : this(VideoDecoderType.LAV, VideoRendererType.EVR) { }

        public VideoRenderingPath(VideoDecoderType decoder, VideoRendererType renderer)
        {
            Decoder = decoder;
            Renderer = renderer;
        }

        [DataMember] public VideoDecoderType Decoder { get; set; }
        [DataMember] public VideoRendererType Renderer { get; set; }

        public override string ToString() { return Decoder + "/" + Renderer; }
    }

    /// <summary>
    /// Decoder, channel count and output device name of an audio stream.
    /// </summary>
    [DataContract(Namespace = "http://www.alvotor.com/videoengine")]
    public class AudioRenderingPath
    {
        public AudioRenderingPath() : this(AudioDecoderType.LAV, 2, "") { }

        public AudioRenderingPath(AudioDecoderType decoder, int channels, string renderer)
        {
            Decoder = decoder;
            Channels = channels;
            Renderer = renderer ?? "";
        }

        [DataMember] public AudioDecoderType Decoder { get; set; }
        [DataMember] public int Channels { get; set; }
        [DataMember] public string Renderer { get; set; }

        public override string ToString() { return Decoder + "/" + Channels + "ch/" + Renderer; }
    }

    public static class MiscUtilities
    {
        /// <summary>
        /// h:mm:ss, or m:ss under an hour.
        /// </summary>
        public static string TimeSpanToPrettyString(TimeSpan value)
        {
            if (value < TimeSpan.Zero) value = value.Negate();
            if (value.TotalHours >= 1)
                return string.Format("{0}:{1:00}:{2:00}", (int)value.TotalHours, value.Minutes, value.Seconds);
            return string.Format("{0}:{1:00}", value.Minutes, value.Seconds);
        }
    }
}

namespace Alvotor.VideoEngine.Engine.Support.MediaAttributes
{
    /// <summary>
    /// One audio or subpicture stream of the playing title.
    /// </summary>
    public class StreamAttributes
    {
        public StreamAttributes(int id, int format, CultureInfo language)
        {
            Id = id;
            Format = format;
            Language = language;
        }

        public int Id { get; private set; }
        public int Format { get; private set; }
        public CultureInfo Language { get; private set; }

        /// <summary>
        /// The language's name, or null without a language.
        /// </summary>
        public string Description
        {
            get { return Language == null ? null : Language.DisplayName; }
        }
    }

    public class AudioAttributes
    {
        private readonly List<StreamAttributes> _streams = new List<StreamAttributes>();
        public List<StreamAttributes> AvailableStreams { get { return _streams; } }
    }

    public class VideoAttributes
    {
        private readonly List<StreamAttributes> _subpicStreams = new List<StreamAttributes>();
        public List<StreamAttributes> AvailableSubpicStreams { get { return _subpicStreams; } }
    }

    /// <summary>
    /// The streams of the playing title.
    /// </summary>
    public class MediaAttributes
    {
        private readonly AudioAttributes _audio = new AudioAttributes();
        private readonly VideoAttributes _video = new VideoAttributes();
        public AudioAttributes Audio { get { return _audio; } }
        public VideoAttributes Video { get { return _video; } }
    }
}

namespace Alvotor.VideoEngine.Engine.Bookmarking
{
    public enum BookmarkType { TIMELINE, CHAPTER, AUDIO, SUBTITLE, ANGLE }

    /// <summary>
    /// Where playback starts: a position (with audio and subpicture stream), a position in a
    /// title, or a DVD navigator bookmark.
    /// </summary>
    [DataContract(Namespace = "http://www.alvotor.com/videoengine")]
    public class Bookmark
    {
        public Bookmark(long position, int audio, int subpic) : this(0, position, audio, subpic) { }

        public Bookmark(int title, long position, int audio, int subpic)
        {
            Type = BookmarkType.TIMELINE;
            Title = title;
            Position = position;
            Audio = audio;
            Subpic = subpic;
        }

        public Bookmark(string msDvdBookmark, bool chapter)
        {
            Type = chapter ? BookmarkType.CHAPTER : BookmarkType.TIMELINE;
            MSDvdBookmark = msDvdBookmark;
        }

        [DataMember] public BookmarkType Type { get; set; }
        [DataMember] public int Title { get; set; }
        [DataMember] public long Position { get; set; }
        [DataMember] public int Audio { get; set; }
        [DataMember] public int Subpic { get; set; }
        [DataMember] public string MSDvdBookmark { get; set; }
    }
}
