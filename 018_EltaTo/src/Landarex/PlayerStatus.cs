using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using Alvotor.Utilities.Cloning;
using SNEBS = EltaTo.SNEBS;

namespace EltaTo.Landarex
{
    /// <summary>
    /// The live state of one player (Landarex), built from the player's SNEBS status events.
    /// Every change of a property raises PropertyChanged with the property's name.
    /// </summary>
    public class PlayerStatus : INotifyPropertyChanged, IDeepCloneable<PlayerStatus>
    {
        #region Keys

        // Property name -> key as used by the server's player status API (/status/<key>).
        private static readonly Dictionary<string, string> _keys = new Dictionary<string, string>()
        {
            { "Mode", "mode" },
            { "View", "view" },
            { "TransportState", "transport/state" },
            { "TransportSpeed", "transport/speed" },
            { "Position", "position" },
            { "Duration", "duration" },
            { "VideoSelectionSeries", "selected/series" },
            { "VideoSelectionSeriesTitle", "selected/series/title" },
            { "VideoSelectionProgram", "selected/program" },
            { "VideoSelectionProgramTitle", "selected/program/title" },
            { "VideoPlayingMedium", "playing/medium" },
            { "VideoPlayingMediumTitle", "playing/medium/title" },
            { "Title", "title" },
            { "TitleCount", "title/count" },
            { "Chapter", "chapter" },
            { "ChapterCount", "chapter/count" },
            { "Audio", "audio" },
            { "AudioCount", "audio/count" },
            { "AudioLanguage", "audio/language" },
            { "Subpic", "subpicture" },
            { "SubpicCount", "subpicture/count" },
            { "SubpicLanguage", "subpicture/language" },
            { "Ripping", "rip" },
            { "RipTitle", "rip/title" },
            { "RipProgress", "rip/progress" },
        };

        #endregion

        #region Fields

        private string _swSerialNo = "";
        private string _hwSerialNo = "";
        private DateTime _lastUpdate = DateTime.Now;

        private string _mode = "";
        private string _view = "";
        private string _transportState = "";
        private double _transportSpeed;
        private TimeSpan _position = TimeSpan.Zero;
        private TimeSpan _duration = TimeSpan.Zero;
        private Guid _videoSelectionSeries = Guid.Empty;
        private string _videoSelectionSeriesTitle = "";
        private Guid _videoSelectionProgram = Guid.Empty;
        private string _videoSelectionProgramTitle = "";
        private Guid _videoPlayingMedium = Guid.Empty;
        private string _videoPlayingMediumTitle = "";
        private int _title;
        private int _titleCount;
        private int _chapter;
        private int _chapterCount;
        private int _audio;
        private int _audioCount;
        private string _audioLanguage = "";
        private int _subpic;
        private int _subpicCount;
        private string _subpicLanguage = "";
        private bool _ripping;
        private int _ripTitle;
        private int _ripProgress;

        #endregion

        public PlayerStatus(string swSerialNo, string hwSerialNo)
        {
            _swSerialNo = swSerialNo ?? "";
            _hwSerialNo = hwSerialNo ?? "";
        }

        #region Properties

        public string SwSerialNo { get { return _swSerialNo; } }
        public string HwSerialNo { get { return _hwSerialNo; } }

        public string Mode { get { return _mode; } set { Set(ref _mode, value ?? "", "Mode"); } }
        public string View { get { return _view; } set { Set(ref _view, value ?? "", "View"); } }
        public string TransportState { get { return _transportState; } set { Set(ref _transportState, value ?? "", "TransportState"); } }
        public double TransportSpeed { get { return _transportSpeed; } set { Set(ref _transportSpeed, value, "TransportSpeed"); } }
        public TimeSpan Position { get { return _position; } set { Set(ref _position, value, "Position"); } }
        public TimeSpan Duration { get { return _duration; } set { Set(ref _duration, value, "Duration"); } }
        public Guid VideoSelectionSeries { get { return _videoSelectionSeries; } set { Set(ref _videoSelectionSeries, value, "VideoSelectionSeries"); } }
        public string VideoSelectionSeriesTitle { get { return _videoSelectionSeriesTitle; } set { Set(ref _videoSelectionSeriesTitle, value ?? "", "VideoSelectionSeriesTitle"); } }
        public Guid VideoSelectionProgram { get { return _videoSelectionProgram; } set { Set(ref _videoSelectionProgram, value, "VideoSelectionProgram"); } }
        public string VideoSelectionProgramTitle { get { return _videoSelectionProgramTitle; } set { Set(ref _videoSelectionProgramTitle, value ?? "", "VideoSelectionProgramTitle"); } }
        public Guid VideoPlayingMedium { get { return _videoPlayingMedium; } set { Set(ref _videoPlayingMedium, value, "VideoPlayingMedium"); } }
        public string VideoPlayingMediumTitle { get { return _videoPlayingMediumTitle; } set { Set(ref _videoPlayingMediumTitle, value ?? "", "VideoPlayingMediumTitle"); } }
        public int Title { get { return _title; } set { Set(ref _title, value, "Title"); } }
        public int TitleCount { get { return _titleCount; } set { Set(ref _titleCount, value, "TitleCount"); } }
        public int Chapter { get { return _chapter; } set { Set(ref _chapter, value, "Chapter"); } }
        public int ChapterCount { get { return _chapterCount; } set { Set(ref _chapterCount, value, "ChapterCount"); } }
        public int Audio { get { return _audio; } set { Set(ref _audio, value, "Audio"); } }
        public int AudioCount { get { return _audioCount; } set { Set(ref _audioCount, value, "AudioCount"); } }
        public string AudioLanguage { get { return _audioLanguage; } set { Set(ref _audioLanguage, value ?? "", "AudioLanguage"); } }
        public int Subpic { get { return _subpic; } set { Set(ref _subpic, value, "Subpic"); } }
        public int SubpicCount { get { return _subpicCount; } set { Set(ref _subpicCount, value, "SubpicCount"); } }
        public string SubpicLanguage { get { return _subpicLanguage; } set { Set(ref _subpicLanguage, value ?? "", "SubpicLanguage"); } }
        public bool Ripping { get { return _ripping; } set { Set(ref _ripping, value, "Ripping"); } }
        public int RipTitle { get { return _ripTitle; } set { Set(ref _ripTitle, value, "RipTitle"); } }
        public int RipProgress { get { return _ripProgress; } set { Set(ref _ripProgress, value, "RipProgress"); } }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when no status event has been applied within the time span.
        /// </summary>
        public bool IsStale(TimeSpan timeSpan)
        {
            return DateTime.Now - _lastUpdate > timeSpan;
        }

        /// <summary>The names of the status properties.</summary>
        public IEnumerable<string> ListProperties()
        {
            return _keys.Keys;
        }

        /// <summary>The key of a status property (the path used by the status API, e.g. "transport/state").</summary>
        public string Property_ToKey(string propertyName)
        {
            string key;
            return propertyName != null && _keys.TryGetValue(propertyName, out key) ? key : propertyName;
        }

        /// <summary>The value of a status property as text.</summary>
        public string Property_ToValue(string propertyName)
        {
            PropertyInfo pi = propertyName == null ? null : GetType().GetProperty(propertyName);
            if (pi == null) return "";
            object value = pi.GetValue(this, null);
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// A copy without the subscribers of PropertyChanged.
        /// </summary>
        public PlayerStatus DeepClone()
        {
            PlayerStatus clone = (PlayerStatus)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        /// <summary>
        /// Applies one player status event to the player.
        /// </summary>
        public static void Process(PlayerStatus player, string uri, string body)
        {
            if (player == null || uri == null) return;
            body = body ?? "";

            if (uri.Equals(SNEBS.SNEBSURI.PLAYER_MODE_CHANGED, StringComparison.OrdinalIgnoreCase))
            {
                player.Mode = body;
            }
            else if (uri.Equals(SNEBS.SNEBSURI.PLAYER_VIEW_CHANGED, StringComparison.OrdinalIgnoreCase))
            {
                player.View = body;
            }
            else if (uri.Equals(SNEBS.SNEBSURI.PLAYER_ENGINE_PROGRAM_CHANGED, StringComparison.OrdinalIgnoreCase))
            {
                player.VideoSelectionProgram = ToGuid(body);
            }
            else if (uri.Equals(SNEBS.SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, StringComparison.OrdinalIgnoreCase))
            {
                // "guid|title"; empty when the engine stopped.
                int bar = body.IndexOf('|');
                player.VideoPlayingMedium = ToGuid(bar < 0 ? body : body.Substring(0, bar));
                player.VideoPlayingMediumTitle = bar < 0 ? "" : body.Substring(bar + 1);
            }
            else
            {
                return;
            }
            player._lastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Applies a SNEBS message when it is a status event of this installation's player.
        /// </summary>
        public static void ProcessEX(PlayerStatus player, SNEBS.SNEBSMessage message)
        {
            if (player == null || message == null || message.From == null) return;
            if (!message.From.SwSerialNo.Trim().Equals(player.SwSerialNo.Trim(), StringComparison.OrdinalIgnoreCase)) return;
            if (!message.From.SvcClass.Equals(SNEBS.SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, StringComparison.OrdinalIgnoreCase)) return;
            Process(player, message.URI, message.BodyAsString);
        }

        private static Guid ToGuid(string s)
        {
            Guid guid;
            return Guid.TryParse((s ?? "").Trim(), out guid) ? guid : Guid.Empty;
        }

        #endregion
    }
}
