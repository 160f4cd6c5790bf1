/*
 * Builds a setup dialog for file playback that chooses the video decoder, the audio decoder and
 * the audio channel mode kept in the configuration's file video and audio paths. The constructor
 * fills two text lists from fixed decoder entries and adds two grouped option buttons for default
 * and stereo output. It links all four controls as focus peers and wires handlers that write each
 * choice back and call Touch on the configuration. A local setup flag stays true until every
 * control shows its stored value, so the handlers ignore changes made while loading. Changing the
 * audio decoder also enables or disables the stereo option through EnableOptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;

using Alvotor.VideoEngine.Engine.Support;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    /// <summary>
    /// Interaction logic for UIDSetupVideoFile.xaml
    /// </summary>
    public partial class UIDSetupVideoFile : UserControl, IUIDialog
    {
        #region Embedded Classes

        /// <summary>
        /// Wraps a video decoder type as a list item whose text is the enum name, or an empty
        /// string for None; AudioEntry below does the same for audio decoders.
        /// </summary>
        private class VideoEntry
        {
            #region Properties

            private VideoDecoderType _type;
            public VideoDecoderType Type
            {
                get { return _type; }
                private set { _type = value; }
            }

            #endregion

            #region Constructor

            public VideoEntry(VideoDecoderType type)
            {
                this.Type = type;
            }

            #endregion

            #region Overrides

            public override string ToString()
            {
                if (Type == VideoDecoderType.None)
                    return "";

                return Type.ToString();
            }

            #endregion
        }

        private class AudioEntry
        {
            #region Properties

            private AudioDecoderType _type;
            public AudioDecoderType Type
            {
                get { return _type; }
                private set { _type = value; }
            }

            #endregion

            #region Constructor

            public AudioEntry(AudioDecoderType type)
            {
                this.Type = type;
            }

            #endregion

            #region Overrides

            public override string ToString()
            {
                if (Type == AudioDecoderType.None)
                    return "";

                return Type.ToString();
            }

            #endregion
        }

        #endregion

        #region IUIDialog Members

        private UIDialogHelper _helper;
        public UIDialogHelper Helper { get { return _helper; } }

        /// <summary>
        /// Skips layout when either size is NaN (Double.Equals matches NaN, unlike ==) or is 50 or
        /// less. Otherwise the dialog takes 35% of the height and 60% of the width: for 800 by 1000
        /// it becomes 280 by 600, with corner radius 20 and border thickness 8.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            //
            // Verify dimensions
            //
            if (height.Equals(Double.NaN))
                return;

            if (width.Equals(Double.NaN))
                return;

            if (height <= 50)
                return;

            if (width <= 50)
                return;

            //
            // Resize, as needed
            //
            this.Height = height * 0.35;
            this.Width = width * 0.6;

            _border.CornerRadius = new CornerRadius(height / 40.0);
            _border.BorderThickness = new Thickness(height / 100.0);

            //
            // Pass layout to focus manager
            //            
            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// Hands the request to the shared dialog handler, then marks it consumed in every case.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region IActionPerformer Members

        public UIDialogManager Manager
        {
            get;
            private set;
        }        

        #endregion

        #region Properties

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDFocusManager FocusMgr { get { return _focusMgr; } }

        #region Controls

        //
        // Video
        //
        private ObservableCollection<VideoEntry> _videoFilters = new ObservableCollection<VideoEntry>();
        /// <summary>
        /// Each list shows its collection in order, so a list's SelectedIndex is also an index into
        /// the matching collection; the handlers rely on this.
        /// </summary>
        private UIDETextList<VideoEntry> _listVideoFilters = new UIDETextList<VideoEntry>();

        //
        // Audio
        //
        private ObservableCollection<AudioEntry> _audioFilters = new ObservableCollection<AudioEntry>();
        private UIDETextList<AudioEntry> _listAudioFilters = new UIDETextList<AudioEntry>();
        /// <summary>
        /// Default maps to Channels 0 and stereo maps to Channels 2.
        /// </summary>
        private UIDEOptionButton _optChannels_0 = new UIDEOptionButton();
        private UIDEOptionButton _optChannels_2_0 = new UIDEOptionButton();
        
        #endregion

        #endregion

        #region Constructor

        public UIDSetupVideoFile(UIDialogManager manager)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null)
                throw new ArgumentNullException("manager");

            this.Manager = manager;

            // Captured by every handler below; while true they return at once, so filling lists,
            // selecting stored values and checking buttons write nothing back. It is cleared only
            // after the initial focus is set.
            bool setup = true;

            //===============================//
            // init
            //
            //  Filters
            //===============================//
            _videoFilters.Add(new VideoEntry(VideoDecoderType.Sanear));
            _videoFilters.Add(new VideoEntry(VideoDecoderType.ffdshow));

            _listVideoFilters.Name = "listVideoFilters";
            _listVideoFilters.List = new UIListTextFrameworkElement<VideoEntry>(_videoFilters);
            ConfigureList_Video(_listVideoFilters, 3, 1, 5);

            // East and next lead to the audio list and previous wraps to the stereo button, giving
            // the previous/next order video list, audio list, Default, stereo.
            ConfigurePeers(_listVideoFilters, null, null, _listAudioFilters, null, _optChannels_2_0, _listAudioFilters);
            ConfigureFocus(_listVideoFilters, "Select the desired video decoder");
            _listVideoFilters.SetValue(Grid.RowSpanProperty, 5);
            // The decoder is read from the collection at SelectedIndex rather than from the index
            // argument, stored in the file video path, and followed by Touch on the configuration.
            _listVideoFilters.OnIndexChanged += index =>
            {
                if (setup)
                    return;

                Manager.Core.Config.VideoEngine_FileVideoPath.Decoder = _videoFilters[_listVideoFilters.SelectedIndex].Type;
                Manager.Core.Config.Touch();
            };

            Host.Children.Add(_listVideoFilters);

            // Selects the entry whose type matches the stored decoder, so a stored ffdshow gives
            // index 1. If nothing matches, SelectedIndex keeps whatever the list set, and setup
            // still blocks any write.
            for (int i = 0; i < _videoFilters.Count; i++)
            {
                if (_videoFilters[i].Type == Manager.Core.Config.VideoEngine_FileVideoPath.Decoder)
                    _listVideoFilters.SelectedIndex = i;
            }

            //===============================//
            // init
            //
            //  Audio
            //===============================//
            _audioFilters.Add(new AudioEntry(AudioDecoderType.LAVF));
            _audioFilters.Add(new AudioEntry(AudioDecoderType.ffmpeg));

            _listAudioFilters.Name = "listAudioFilters";
            _listAudioFilters.List = new UIListTextFrameworkElement<AudioEntry>(_audioFilters);
            ConfigureList_Audio(_listAudioFilters, 3, 3, 5);

            ConfigurePeers(_listAudioFilters, null, null, _optChannels_0, _listVideoFilters, _listVideoFilters, _optChannels_0);
            ConfigureFocus(_listAudioFilters, "Select the desired audio decoder");
            _listAudioFilters.SetValue(Grid.RowSpanProperty, 5);
            // Besides storing the decoder, this handler reapplies EnableOptions, so picking ffmpeg
            // immediately disables stereo.
            _listAudioFilters.OnIndexChanged += index =>
            {
                if (setup)
                    return;

                AudioDecoderType dec = _audioFilters[_listAudioFilters.SelectedIndex].Type;
                Manager.Core.Config.VideoEngine_FileAudioPath.Decoder = dec;
                Manager.Core.Config.Touch();

                EnableOptions(dec);
            };
            
            Host.Children.Add(_listAudioFilters);

            for (int i = 0; i < _audioFilters.Count; i++)
            {
                if (_audioFilters[i].Type == Manager.Core.Config.VideoEngine_FileAudioPath.Decoder)
                    _listAudioFilters.SelectedIndex = i;
            }            

            // Applies the stored audio decoder's enablement to the option buttons before they get
            // their labels, peers and initial check.
            EnableOptions(Manager.Core.Config.VideoEngine_FileAudioPath.Decoder);

            _optChannels_0.Name = "optChannels_0";
            // Each option button lists the other in GroupMembers, linking the pair as one group.
            _optChannels_0.GroupMembers.Add(_optChannels_2_0);
            ConfigureButton(_optChannels_0, 5, 5, "Default");
            ConfigurePeers(_optChannels_0, null, _optChannels_2_0, null, _listAudioFilters, _listAudioFilters, _optChannels_2_0);
            ConfigureFocus(_optChannels_0, "\"Default\" audio via selected output");
            Host.Children.Add(_optChannels_0);

            // Stores Channels 0 and touches the configuration. The setup guard keeps the initial
            // check, and any EnableOptions call during loading, from writing.
            _optChannels_0.OnStateChange += (sender, isChecked) =>
            {
                if (setup)
                    return;

                Manager.Core.Config.VideoEngine_FileAudioPath.Channels = 0;
                Manager.Core.Config.Touch();
            };

            _optChannels_2_0.Name = "optChannels_2_0";
            _optChannels_2_0.GroupMembers.Add(_optChannels_0);
            ConfigureButton(_optChannels_2_0, 5, 7, "Stereo (2.0)");
            ConfigurePeers(_optChannels_2_0, _optChannels_0, _optChannels_2_0, null, _listAudioFilters, _optChannels_0, _optChannels_2_0);
            ConfigureFocus(_optChannels_2_0, "Stereo (2.0) mixdown via selected output");
            Host.Children.Add(_optChannels_2_0);

            _optChannels_2_0.OnStateChange += (sender, isChecked) =>
            {
                if (setup)
                    return;

                Manager.Core.Config.VideoEngine_FileAudioPath.Channels = 2;
                Manager.Core.Config.Touch();
            };

            // Any stored Channels value other than 2 shows as Default; for example, 0 or 6 both
            // check Default.
            if (Manager.Core.Config.VideoEngine_FileAudioPath.Channels == 2)
                _optChannels_2_0.SetChecked(true);
            else
                _optChannels_0.SetChecked(true);

            FocusMgr.Set(_listVideoFilters);

            // Cleared last, so from here on every list or button change is written to the
            // configuration.
            setup = false;

            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Sets the visible row count and the grid cell, then adds the list to the focus manager; a
        /// null list is ignored. The call (3, 1, 5) gives 3 rows at column 1, row 5.
        /// </summary>
        private void ConfigureList_Video(UIDETextList<VideoEntry> list, int rowCount, int column, int row)
        {
            if (list == null)
                return;

            list.RowCount = rowCount;
            list.SetValue(Grid.ColumnProperty, column);
            list.SetValue(Grid.RowProperty, row);
            FocusMgr.Add(list);
        }

        /// <summary>
        /// Same as the video version, but it also spans 5 grid rows; the call (3, 3, 5) gives 3
        /// rows at column 3, row 5.
        /// </summary>
        private void ConfigureList_Audio(UIDETextList<AudioEntry> list, int rowCount, int column, int row)
        {
            if (list == null)
                return;

            list.RowCount = rowCount;
            list.SetValue(Grid.ColumnProperty, column);
            list.SetValue(Grid.RowProperty, row);
            list.SetValue(Grid.RowSpanProperty, 5);
            FocusMgr.Add(list);
        }

        /// <summary>
        /// Places the button at the given grid column and row with its label, registers its name
        /// with this dialog, and adds it to the focus manager; a null button is ignored.
        /// </summary>
        private void ConfigureButton(UIDEOptionButton button, int column, int row, string label)
        {
            if (button == null)
                return;

            button.Configure(column, row, label);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null)
                return;

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each focus gain replaces the description with the fixed message captured here.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null)
                return;

            focusable.FocusHelper.OnFocusGained += (sender) =>
            {
                _txtbDescription.Text = message;
            };
        }

        /// <summary>
        /// LAV and LAVF enable both buttons. None, ac3, dts and ffmpeg move a checked stereo button
        /// back to Default and then disable stereo. Other decoder values change nothing. For
        /// example, choosing ffmpeg with stereo checked after loading checks Default, whose handler
        /// then stores Channels 0.
        /// </summary>
        private void EnableOptions(AudioDecoderType adt)
        {
            switch (adt)
            {
                case AudioDecoderType.LAV:
                case AudioDecoderType.LAVF:
                    _optChannels_0.FocusHelper.Enabled = true;
                    _optChannels_2_0.FocusHelper.Enabled = true;
                    break;

                case AudioDecoderType.None:
                case AudioDecoderType.ac3:
                case AudioDecoderType.dts:
                case AudioDecoderType.ffmpeg:
                    if (_optChannels_2_0.Checked)
                        _optChannels_0.SetChecked(true);

                    _optChannels_2_0.FocusHelper.Enabled = false;
                    break;

                default:
                    break;
            }
                
        }

        #endregion       

        #region Logging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Video");
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        public LogLevel _logFilter = LogLevel.Warning;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        /// <summary>
        /// Levels are compared by enum order; messages below _logFilter are dropped before reaching
        /// the logger singleton.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Normal)
        {
            //
            // filter
            //
            if (level < _logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion
    }
}
