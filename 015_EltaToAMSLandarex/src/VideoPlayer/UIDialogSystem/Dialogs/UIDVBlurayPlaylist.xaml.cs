/*
 * Shows a list of Blu-ray titles with their positions and closes with the title the user picks.
 * `TitleMetadata` reads a playlist through `Alvotor.Bluray.Reader` and gathers audio and subtitle
 * labels. The caller supplies one of these per title, keyed by title number. The constructor fills
 * the list from `availableTitles`, selects `currentTitle`, and redraws the description text each
 * time the selection moves. A click, or a released Enter, closes the dialog with `Action.Title`
 * and the selected row position plus one; a released Cancel closes it with no result. `metadata`
 * must not be null, because the constructor already reads it through `DisplayDescription`.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Alvotor.Bluray.Elements;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using System.Windows;
using System.Windows.Controls;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs
{
    public partial class UIDVBlurayPlayList : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// Result kinds passed back through `Parameters`; only `Title` is produced by this dialog.
        /// </summary>
        public enum Action
        {
            None,
            Title
        }

        /// <summary>
        /// Data handed to `Helper.Close`; with `Action.Title`, `Index` is the one-based title
        /// number, and the one-argument constructor leaves it at 0.
        /// </summary>
        public class Parameters
        {
            public Action Action { get; private set; }
            public int Index { get; private set; }

            public Parameters(Action action)
            {
                Action = action;
            }

            public Parameters(Action action, int index)
            {
                Action = action;
                Index = index;
            }
        }

        /// <summary>
        /// Per-title summary of audio and subtitle tracks; each dictionary maps a display label to
        /// itself, so its keys act as a set of unique labels.
        /// </summary>
        public class TitleMetadata
        {
            private Dictionary<string, string> _audioTracks;
            /// <summary>
            /// Created on first read, so callers and the description properties never see null.
            /// </summary>
            public Dictionary<string, string> AudioTracks
            {
                get
                {
                    if (_audioTracks == null)
                    {
                        _audioTracks = new Dictionary<string, string>();
                    }

                    return _audioTracks;
                }
                private set { _audioTracks = value; }
            }

            /// <summary>
            /// Joins the audio labels with ", ", for example "English(6.0, DTS-HD), French(2.0,
            /// DD)"; with no tracks it returns "".
            /// </summary>
            public string AudioDescription
            {
                get
                {
                    string ret = "";
                    foreach (string language in AudioTracks.Keys)
                    {
                        if (!string.IsNullOrWhiteSpace(ret))
                        {
                            ret += ", ";
                        }

                        ret += language;
                    }

                    return ret;
                }
            }

            private Dictionary<string, string> _subpicTracks;
            public Dictionary<string, string> SubpicTracks
            {
                get
                {
                    if (_subpicTracks == null)
                    {
                        _subpicTracks = new Dictionary<string, string>();
                    }

                    return _subpicTracks;
                }
                private set { _subpicTracks = value; }
            }

            /// <summary>
            /// Same joining as `AudioDescription`, applied to subtitle languages such as "English,
            /// German".
            /// </summary>
            public string SubpicDescription
            {
                get
                {
                    string ret = "";
                    foreach (string language in SubpicTracks.Keys)
                    {
                        if (!string.IsNullOrWhiteSpace(ret))
                        {
                            ret += ", ";
                        }

                        ret += language;
                    }

                    return ret;
                }
            }

            /// <summary>
            /// A null playlist leaves both dictionaries empty; any exception while reading or
            /// parsing is swallowed, keeping whatever labels were collected before it.
            /// </summary>
            public TitleMetadata(BDPlayList playlist)
            {
                if (playlist == null)
                {
                    return;
                }

                // The current culture's casing rules turn a language such as "english" into
                // "English".
                System.Globalization.TextInfo textInfo = Thread.CurrentThread.CurrentCulture.TextInfo;

                try
                {
                    foreach (PlayItem playItem in Alvotor.Bluray.Reader.PlaylistFile(playlist.File).PlayList.PlayItems)
                    {
                        foreach (StreamEntryAndAttributes eaa in playItem.STNTable.PrimaryAudioStreams)
                        {
                            if (eaa.Attributes.IsAudio)
                            {
                                string language = textInfo.ToTitleCase(eaa.Attributes.Language);
                                if (!string.IsNullOrWhiteSpace(language))
                                {
                                    // The suffix is a channel label, then ", ", then a codec
                                    // label; Stereo with Dolby Digital gives "2.0, DD", so the
                                    // entry becomes "English(2.0, DD)".
                                    string suffix = "";
                                    switch (eaa.Attributes.AudioFormat)
                                    {
                                        case AudioFormat.Mono:
                                            suffix += "1.0";
                                            break;

                                        case AudioFormat.Stereo:
                                            suffix += "2.0";
                                            break;

                                        case AudioFormat.MultiChannel:
                                            suffix += "6.0";
                                            break;
                                    }

                                    if (!string.IsNullOrWhiteSpace(suffix))
                                    {
                                        suffix += ", ";
                                    }
                                    switch (eaa.Attributes.StreamCodingType)
                                    {
                                        case StreamCodingType.Audio_Primary_Dolby_Digital:
                                            suffix += "DD";
                                            break;

                                        case StreamCodingType.Audio_Primary_Dolby_DigitalPlus:
                                            suffix += "DD+";
                                            break;

                                        case StreamCodingType.Audio_Primary_Dolby_TrueHD:
                                            suffix += "TrueHD";
                                            break;

                                        case StreamCodingType.Audio_Primary_DTS:
                                            suffix += "DTS";
                                            break;

                                        case StreamCodingType.Audio_Primary_DTS_HD:
                                            suffix += "DTS-HD";
                                            break;

                                        case StreamCodingType.Audio_Primary_DTS_HD_Master:
                                            suffix += "DTS HD-M";
                                            break;
                                    }

                                    if (!string.IsNullOrWhiteSpace(suffix))
                                    {
                                        language = language + "(" + suffix + ")";
                                    }

                                    // One language with different formats or codecs gives separate
                                    // entries; identical labels from several play items are added
                                    // once.
                                    if (!AudioTracks.ContainsKey(language))
                                    {
                                        AudioTracks.Add(language, language);
                                    }
                                }
                            }
                        }

                        // Interactive-graphics and presentation-graphics streams both count as
                        // subtitles, keyed only by language, so a language found in both appears
                        // once.
                        foreach (StreamEntryAndAttributes eaa in playItem.STNTable.PrimaryIGStreams)
                        {
                            if (eaa.Attributes.IsText || eaa.Attributes.IsGraphics)
                            {
                                string language = textInfo.ToTitleCase(eaa.Attributes.Language);
                                if (!string.IsNullOrWhiteSpace(language) && !SubpicTracks.ContainsKey(language))
                                {
                                    SubpicTracks.Add(language, language);
                                }
                            }
                        }

                        foreach (StreamEntryAndAttributes eaa in playItem.STNTable.PrimaryPGStreams)
                        {
                            if (eaa.Attributes.IsText || eaa.Attributes.IsGraphics)
                            {
                                string language = textInfo.ToTitleCase(eaa.Attributes.Language);
                                if (!string.IsNullOrWhiteSpace(language) && !SubpicTracks.ContainsKey(language))
                                {
                                    SubpicTracks.Add(language, language);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// One list row; `ToString` supplies the row text, for example 3 and 01:05:00 give "3 -
        /// 01:05:00".
        /// </summary>
        private class TitleInfo
        {
            public int Number { get; private set; }
            public TimeSpan Position { get; private set; }

            public TitleInfo(int number, TimeSpan position)
            {
                Number = number;
                Position = position;
            }

            public override string ToString()
            {
                return Number + " - " + Position;
            }
        }

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        /// <summary>
        /// Backing collection for `_list`, filled once in the constructor in the enumeration order
        /// of `availableTitles`.
        /// </summary>
        private ObservableCollection<TitleInfo> _items = new ObservableCollection<TitleInfo>();
        private UIDETextList<TitleInfo> _list = new UIDETextList<TitleInfo>();

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        private UIDialogHelper _helper;

        private UIDialogManager _manager;

        /// <summary>
        /// Keyed by one-based title number, matching `SelectedIndex + 1`.
        /// </summary>
        private Dictionary<int, TitleMetadata> _metadata;

        public UIDVBlurayPlayList(UIDialogManager manager, int currentTitle, Dictionary<int, TimeSpan> availableTitles, Dictionary<int, TitleMetadata> metadata)
        {
            InitializeComponent();

            // The helper is created before the null check, so it exists even when the constructor
            // throws.
            _helper = new UIDialogHelper(this);

            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            Manager = manager;
            Metadata = metadata;

            // Rows follow dictionary enumeration order; `Number` is shown but not used to pick the
            // result.
            foreach (int number in availableTitles.Keys)
            {
                TitleInfo titleInfo = new TitleInfo(number, availableTitles[number]);
                _items.Add(titleInfo);
            }

            _list.Name = "list";
            _list.List = new UIListTextFrameworkElement<TitleInfo>(_items);
            _list.RowCount = 5;
            _list.SetValue(Grid.ColumnProperty, 1);
            _list.SetValue(Grid.RowProperty, 3);
            _list.OnClick += PerformClick;
            _list.OnIndexChanged += PerformIndexChanged;
            Host.Children.Add(_list);
            FocusMgr.Add(_list);

            // Selects the row only when `currentTitle` lies between 1 and the row count; title 3
            // of 5 selects index 2, and any other value keeps the list's own default selection.
            if (currentTitle > 0 && currentTitle <= _items.Count)
            {
                _list.SelectedIndex = currentTitle - 1;
            }

            // Fills the texts for the initial selection, since `OnIndexChanged` covers only later
            // moves.
            DisplayDescription();

            FocusMgr.Set(_list);
        }

        /// <summary>
        /// Returns the row position plus one rather than the row's `Number`. The two agree only
        /// when the titles are keyed 1, 2, 3… in enumeration order.
        /// </summary>
        private void PerformClick()
        {
            Helper.Close(true, new Parameters(Action.Title, _list.SelectedIndex + 1));
        }

        private void PerformIndexChanged(int index)
        {
            DisplayDescription();
        }

        /// <summary>
        /// Always rewrites the heading, and clears the track lines first so that a title without
        /// metadata shows no stale tracks.
        /// </summary>
        private void DisplayDescription()
        {
            int titleNumber = _list.SelectedIndex + 1;
            txtbDescription.Text = "Play video title " + titleNumber + " (containing tracks listed below)";

            txtbAudioDescription.Text = "";
            txtbSubpicDescription.Text = "";

            if (Metadata.ContainsKey(_list.SelectedIndex + 1))
            {
                txtbAudioDescription.Text = "Audio: " + Metadata[_list.SelectedIndex + 1].AudioDescription;
                txtbSubpicDescription.Text = "Subtitles: " + Metadata[_list.SelectedIndex + 1].SubpicDescription;
            }
        }

        #region IActionPerformer

        /// <summary>
        /// Ignores NaN sizes and sizes of 50 or less; otherwise it fills the whole given area with
        /// a border 1% of the height thick, so a height of 600 gives 6.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(double.NaN))
            {
                return;
            }

            if (width.Equals(double.NaN))
            {
                return;
            }

            if (height <= 50)
            {
                return;
            }

            if (width <= 50)
            {
                return;
            }

            // No change
            Height = height * 1.0;
            Width = width * 1.0;

            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// Shared handling runs first; then, on key release, Enter closes with the selected title
        /// and Cancel closes unsuccessfully. Both return before the action is consumed, while every
        /// other action is consumed.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

            if (actionReqMsg.Direction == PlayerActionDirection.Up)
            {
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.Enter:
                        Helper.Close(true, new Parameters(Action.Title, _list.SelectedIndex + 1));
                        return;

                    case PlayerAction.Cancel:
                        Helper.Close(false, null);
                        return;
                }
            }
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion IActionPerformer

        #region IUIDialog

        public UIDialogManager Manager
        {
            get
            {
                return _manager;
            }

            private set
            {
                _manager = value;
            }
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        public Dictionary<int, TitleMetadata> Metadata
        {
            get { return _metadata; }
            private set { _metadata = value; }
        }

        #endregion IUIDialog

        #region Logging

        /// <summary>
        /// Tags every message from this dialog in the shared logger.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/LandarexVideoPlayer", "Dialog/Pause/Chapter");
        public LogMessageSource LogSource
        {
            get
            {
                return _logSource;
            }

            set
            {
                _logSource = value;
            }
        }

        public LogLevel _logFilter = PlayerLogLevels.Default;
        public LogLevel LogFilter
        {
            get
            {
                return _logFilter;
            }

            set
            {
                _logFilter = value;
            }
        }

        /// <summary>
        /// Drops messages whose level is below `_logFilter`; the rest go to the shared `Logger`
        /// instance.
        /// </summary>
        protected void Log(string message, LogLevel level = PlayerLogLevels.DEFAULT_LOG_LEVEL)
        {
            if (level < _logFilter)
            {
                return;
            }

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion Logging
    }
}
