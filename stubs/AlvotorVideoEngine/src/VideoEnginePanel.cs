// Stand-in for the absent video engine component (Alvotor.VideoEngine.Component.Forms): the
// engine's playback panel. It renders nothing; it keeps the playback state the front end reads
// and sets, so the menus and status panels that drive it work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Alvotor.Logging;
using Alvotor.VideoEngine.Engine.Support;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;

namespace Alvotor.VideoEngine.Component.Forms
{
    public class VideoEnginePanel : Control
    {
        private FileInfo _source;
        private double _volume = 1.0, _speed = 1.0, _scale = 1.0;
        private long _position;

        public EngineType EngineType { get; private set; }
        public VideoRenderingPath VideoRenderingPath { get; set; }
        public List<AudioRenderingPath> AudioRenderingPaths { get; set; }
        public TransportState TransportState { get; set; }
        public LogLevel LogFilter { get; set; }
        public ClosedCaption ClosedCap { get; set; }
        public StretchMode Stretch { get; set; }
        public bool Mute { get; set; }
        public bool SubpicVisible { get; set; }

        private readonly MediaAttributes _mediaAttributes = new MediaAttributes();

        /// <summary>The audio and subpicture streams of the playing title (none without video).</summary>
        public MediaAttributes MediaAttributes { get { return _mediaAttributes; } }

        /// <summary>
        /// Setting a source (a VIDEO_TS folder's .IFO means DVD, anything else a file) resets
        /// the position and leaves the engine stopped.
        /// </summary>
        public FileInfo Source
        {
            get { return _source; }
            set
            {
                _source = value;
                EngineType = value == null ? EngineType.NotSet
                    : value.Extension.Equals(".IFO", StringComparison.OrdinalIgnoreCase) ? EngineType.Dvd : EngineType.File;
                _position = 0;
                Title = Chapter = Audio = Subpic = Angle = 1;
                TransportState = value == null ? TransportState.Initial : TransportState.Stopped;
            }
        }

        public double Volume { get { return _volume; } set { _volume = Math.Max(0, Math.Min(1, value)); } }
        public double Speed { get { return _speed; } set { _speed = value; } }
        public double Scale { get { return _scale; } set { _scale = value; } }

        /// <summary>Position and duration in 100 ns units.</summary>
        public long Position { get { return _position; } set { _position = Math.Max(0, Math.Min(Duration, value)); } }
        public long Duration { get; set; }
        public TimeSpan PositionAsTimeSpan { get { return TimeSpan.FromTicks(Position); } set { Position = value.Ticks; } }
        public TimeSpan DurationAsTimeSpan { get { return TimeSpan.FromTicks(Duration); } }

        public int Title { get; set; }
        public int TitleCount { get; set; }
        public int Chapter { get; set; }
        public int ChapterCount { get; set; }
        public int Audio { get; set; }
        public int AudioCount { get; set; }
        public int Subpic { get; set; }
        public int SubpicCount { get; set; }
        public int Angle { get; set; }
        public int AngleCount { get; set; }

        public void Rewind() { Speed = Speed < 0 ? Speed * 2 : -2; }
        public void FastForward() { Speed = Speed > 1 ? Speed * 2 : 2; }
        public void FrameStep() { TransportState = TransportState.Paused; Position += TimeSpan.FromSeconds(1 / 25.0).Ticks; }

        public void ChapterPrev() { if (Chapter > 1) Chapter--; }
        public void ChapterNext() { if (Chapter < ChapterCount) Chapter++; }
        public void AudioPrev() { Audio = Cycle(Audio, AudioCount, -1); }
        public void AudioNext() { Audio = Cycle(Audio, AudioCount, 1); }
        public void SubpicPrev() { Subpic = Cycle(Subpic, SubpicCount, -1); }
        public void SubpicNext() { Subpic = Cycle(Subpic, SubpicCount, 1); }

        /// <summary>DVD menu navigation; a file has no menus.</summary>
        public void CursorMove(CursorAction action) { }

        public void Menu(MenuAction action) { }

        private static int Cycle(int current, int count, int step)
        {
            if (count <= 0) return current;
            int next = current + step;
            if (next > count) next = 1;
            if (next < 1) next = count;
            return next;
        }
    }
}

namespace Alvotor.VideoEngine.Component.Forms.Dialogs
{
    public enum InputMode { Speed, Title, Chapter, Audio, Angle, Subpic }

    /// <summary>
    /// What the open-media request hands back: the file and the rendering paths to play it with.
    /// </summary>
    public class OpenParameters
    {
        public FileInfo File { get; set; }
        public VideoRenderingPath VideoRenderingPath { get; set; }
        public List<AudioRenderingPath> AudioRenderingPaths { get; set; }
    }
}
