/*
 * Holds the player's stored settings: input-to-action maps for the keyboard and two kinds of
 * infrared remote, parental control, screen saver and overlay timing, screen insets, decoder and
 * renderer choices for each source type, disc handling, update-check settings for external disc
 * tools, and picture and sound adjustments. Almost every setter checks its value and then raises a
 * named change notification through NotifyOnPropertyChanged from ConfigurationBase. An
 * out-of-range value is handled in one of three ways depending on the property: it is ignored,
 * clamped to a bound, or replaced with a default. The constructor fills the three action maps with
 * default bindings; all other defaults come from field initializers or from getters that rebuild a
 * value when the field is null. LoadFromFile and SaveToFile pass the whole object to
 * ConfigurationTool for reading and writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Alvotor.VideoEngine.Engine.Support;
using System.Net;
// Robust
using Alvotor.Utilities.ConfigurationSerializer;
using EltaTo.Config;
using EltaTo.Media.Generic;
using EltaTo.AMS.Landarex.Control;

// IR-Control
using Alvotor.IRControl.MCERemote;
using Alvotor.IRControl.StreamzapRemote;
using Alvotor.AppCtrl.ArcsoftTMT;
using Alvotor.AppCtrl.ArcsoftTMT.Settings;
using Alvotor.AppCtrl.MediaPlayerClassic;
using Alvotor.Win32.WindowsVersion;
using Key = System.Windows.Input.Key;

namespace EltaTo.AMS.Landarex.Core
{
    /// <summary>
    /// The contract name and namespace given here are part of how the configuration contract
    /// attribute labels this type, so keep them unchanged if settings written under them must still
    /// match.
    /// </summary>
    [RobustConfigurationContract(Name = "Configuration", Namespace = "http://www.alvotor.example/ams/2012")]
    public class Configuration : ConfigurationBase
    {
        #region Member variables


        #region Action maps

        /// <summary>
        /// Default bindings from MCE remote buttons to player actions, filled in by the
        /// constructor. Each button maps to one action, but several buttons can share an action:
        /// Back and Menu both lead to Cancel.
        /// </summary>
        private Dictionary<MCERemoteButtons, PlayerAction> _actionMap_MCERemote = new Dictionary<MCERemoteButtons, PlayerAction>();

        /// <summary>
        /// The setter is protected, so outside code can add, change or remove entries but cannot
        /// swap in a different dictionary. Replacing the dictionary raises no change notification.
        /// </summary>
        [RobustConfigurationMember]
        public Dictionary<MCERemoteButtons, PlayerAction> ActionMap_MCERemote { get { return _actionMap_MCERemote; } protected set { _actionMap_MCERemote = value; } }

        /// <summary>
        /// Keyed by System.Windows.Input.Key. The using alias at the top pins Key to that type, so
        /// it cannot be confused with another Key type from the imported namespaces.
        /// </summary>
        private Dictionary<Key, PlayerAction> _actionMap_Keyboard = new Dictionary<Key, PlayerAction>();

        [RobustConfigurationMember]
        public Dictionary<Key, PlayerAction> ActionMap_Keyboard { get { return _actionMap_Keyboard; } protected set { _actionMap_Keyboard = value; } }

        /// <summary>
        /// Bindings for the StreamzapRemoteButtons enum. They are kept separate from the MCE map,
        /// so the same action can sit on differently named buttons on each remote.
        /// </summary>
        private Dictionary<StreamzapRemoteButtons, PlayerAction> _actionMap_StreamzapRemote = new Dictionary<StreamzapRemoteButtons, PlayerAction>();

        [RobustConfigurationMember]
        public Dictionary<StreamzapRemoteButtons, PlayerAction> ActionMap_StreamzapRemote { get { return _actionMap_StreamzapRemote; } protected set { _actionMap_StreamzapRemote = value; } }

        #endregion

        /// <summary>
        /// There is no initializer, so the rating starts at the enum member whose value is zero.
        /// </summary>
        private AudienceRating _parentalRating;

        [RobustConfigurationMember]
        public AudienceRating ParentalRating
        {
            get
            {
                return (_parentalRating);
            }
            set
            {
                // Returning early on an equal value means listeners are told only about real
                // changes.
                if (_parentalRating == value)
                {
                    return;
                }

                _parentalRating = value;

                NotifyOnPropertyChanged("ParentalRating");
            }
        }

        /// <summary>
        /// Starts as an empty string, not null, and the setter keeps it that way.
        /// </summary>
        private string _parentalPassword = "";

        [RobustConfigurationMember]
        public string ParentalPassword
        {
            get
            {
                return (_parentalPassword);
            }
            set
            {
                // Null and empty are both stored as "". Readers can therefore compare the password
                // without a null check, and setting null while the value is "" counts as no change
                // and raises no notification.
                if (string.IsNullOrEmpty(value))
                {
                    value = "";
                }

                if (_parentalPassword == value)
                {
                    return;
                }

                _parentalPassword = value;

                NotifyOnPropertyChanged("ParentalPassword");
            }
        }

        private bool _screenSaverUseCoverArtCache;

        [RobustConfigurationMember]
        public bool ScreenSaverUseCoverArtCache
        {
            get
            {
                return (_screenSaverUseCoverArtCache);
            }
            set
            {
                // There is no equality check, so every assignment raises a notification, even one
                // that repeats the current value.
                _screenSaverUseCoverArtCache = value;

                NotifyOnPropertyChanged("ScreenSaverUseCoverArtCache");
            }
        }

        /// <summary>
        /// The five-minute default sits inside the 0 to 60 minute window that the setter accepts.
        /// </summary>
        private TimeSpan _screenSaverDelay = TimeSpan.FromMinutes(5);

        /// <summary>
        /// The value is a TimeSpan. The help text names the unit in which the setter's range check
        /// is made, through TotalMinutes.
        /// </summary>
        [RobustConfigurationMember(HelpText = "Minutes")]
        public TimeSpan ScreenSaverDelay
        {
            get
            {
                return (_screenSaverDelay);
            }
            set
            {
                if (_screenSaverDelay == value)
                {
                    return;
                }

                // Out-of-range values are dropped, not clamped. Setting 90 minutes keeps the
                // previous delay and raises no notification. Exactly 60 minutes is accepted,
                // because only values above 60 are refused.
                if (value.TotalMinutes > 60)
                {
                    return;
                }

                // Negative spans are refused the same way. TimeSpan.Zero passes both checks and is
                // stored.
                if (value.TotalMinutes < 0)
                {
                    return;
                }

                _screenSaverDelay = value;

                NotifyOnPropertyChanged("ScreenSaverDelay");
            }
        }

        /// <summary>
        /// The 180-second default lies inside the 0 to 300 second range enforced below.
        /// </summary>
        private TimeSpan _screenSaverDelayForVideoEngine = TimeSpan.FromSeconds(180);

        [RobustConfigurationMember(HelpText = "Seconds")]
        public TimeSpan ScreenSaverDelayForVideoEngine
        {
            get
            {
                return (_screenSaverDelayForVideoEngine);
            }
            set
            {
                if (_screenSaverDelayForVideoEngine == value)
                {
                    return;
                }

                // As with ScreenSaverDelay, an out-of-range value is ignored. Setting 301 seconds
                // keeps the old value and sends no notification, while 300 seconds is accepted.
                if (value.TotalSeconds > 300)
                {
                    return;
                }

                if (value.TotalSeconds < 0)
                {
                    return;
                }

                _screenSaverDelayForVideoEngine = value;

                NotifyOnPropertyChanged("ScreenSaverDelayForVideoEngine");
            }
        }

        /// <summary>
        /// Thickness is a struct. Writing this public field directly skips the notification that
        /// OverscanInset raises. The Shift methods read the field but write back through the
        /// property.
        /// </summary>
        public Thickness _overscanInset = new Thickness(0, 0, 0, 0);

        [RobustConfigurationMember]
        public Thickness OverscanInset
        {
            get
            {
                return (_overscanInset);
            }
            set
            {
                // This setter has no equality check and no bounds. Only the Shift methods keep
                // edges from going negative.
                _overscanInset = value;

                NotifyOnPropertyChanged("OverscanInset");
            }
        }

        /// <summary>
        /// Moves the top edge by a signed step and floors the result at zero. For example, top 2
        /// with value -5 gives -3, which is stored as 0. A new Thickness is built and assigned
        /// through the property so the change notification fires.
        /// </summary>
        public void ShiftOverscanInsetTop(int value)
        {
            double topValue = _overscanInset.Top;
            topValue += value;

            // Only a lower bound is applied here. A large positive step is added in full.
            if (topValue < 0)
            {
                topValue = 0;
            }

            // The left, right and bottom edges are copied unchanged from the current field.
            OverscanInset = new Thickness(_overscanInset.Left, topValue, _overscanInset.Right, _overscanInset.Bottom);
        }

        /// <summary>
        /// Same as ShiftOverscanInsetTop, but for the left edge. For example, left 10 with value 4
        /// gives 14, and with value -12 gives 0.
        /// </summary>
        public void ShiftOverscanInsetLeft(int value)
        {
            double leftValue = _overscanInset.Left;
            leftValue += value;

            if (leftValue < 0)
            {
                leftValue = 0;
            }

            OverscanInset = new Thickness(leftValue, _overscanInset.Top, _overscanInset.Right, _overscanInset.Bottom);
        }

        /// <summary>
        /// Same pattern for the right edge: the other three edges are copied and the new right
        /// value is floored at zero.
        /// </summary>
        public void ShiftOverscanInsetRight(int value)
        {
            double rightValue = _overscanInset.Right;
            rightValue += value;

            if (rightValue < 0)
            {
                rightValue = 0;
            }

            OverscanInset = new Thickness(_overscanInset.Left, _overscanInset.Top, rightValue, _overscanInset.Bottom);
        }

        /// <summary>
        /// Same pattern for the bottom edge. Bottom 1 with value -1 gives exactly 0, which is kept.
        /// </summary>
        public void ShiftOverscanInsetBottom(int value)
        {
            double bottomValue = _overscanInset.Bottom;
            bottomValue += value;

            if (bottomValue < 0)
            {
                bottomValue = 0;
            }

            OverscanInset = new Thickness(_overscanInset.Left, _overscanInset.Top, _overscanInset.Right, bottomValue);
        }

        /// <summary>
        /// There is no initializer, so the flag starts false.
        /// </summary>
        bool _showPowerButton;

        [RobustConfigurationMember]
        public bool ShowPowerButton
        {
            get
            {
                return (_showPowerButton);
            }
            set
            {
                _showPowerButton = value;

                NotifyOnPropertyChanged("ShowPowerButton");
            }
        }

        bool _uiAudioFeedback = false;

        /// <summary>
        /// This and the other plain flag properties store any value and notify on every assignment,
        /// whether or not it changes anything.
        /// </summary>
        [RobustConfigurationMember]
        public bool UIAudioFeedback
        {
            get
            {
                return (_uiAudioFeedback);
            }
            set
            {
                _uiAudioFeedback = value;

                NotifyOnPropertyChanged("UIAudioFeedback");
            }
        }

        /// <summary>
        /// The 10-second default lies within the 1 to 30 second range enforced by the setter.
        /// </summary>
        private TimeSpan _uiOverlay_NoticeTimeout = TimeSpan.FromSeconds(10);

        [RobustConfigurationMember]
        public TimeSpan UIOverlay_NoticeTimeout
        {
            get
            {
                return (_uiOverlay_NoticeTimeout);
            }
            set
            {
                // The value is stored first and clamped afterwards, so the notification always
                // reports the clamped value. For example, 45 s becomes 30 s and 500 ms becomes 1
                // s. Unlike the screen-saver delays, nothing is rejected here.
                _uiOverlay_NoticeTimeout = value;

                // CompareTo below zero means shorter than one second, so zero and negative spans
                // are also raised to one second.
                if (_uiOverlay_NoticeTimeout.CompareTo(TimeSpan.FromSeconds(1)) < 0)
                {
                    _uiOverlay_NoticeTimeout = TimeSpan.FromSeconds(1);
                }

                if (_uiOverlay_NoticeTimeout.CompareTo(TimeSpan.FromSeconds(30)) > 0)
                {
                    _uiOverlay_NoticeTimeout = TimeSpan.FromSeconds(30);
                }

                NotifyOnPropertyChanged("UIOverlay_NoticeTimeout");
            }
        }

        /// <summary>
        /// The default already sits at the 30-second upper bound, so this timeout can only be
        /// shortened.
        /// </summary>
        private TimeSpan _uiOverlay_WarningTimeout = TimeSpan.FromSeconds(30);

        [RobustConfigurationMember]
        public TimeSpan UIOverlay_WarningTimeout
        {
            get
            {
                return (_uiOverlay_WarningTimeout);
            }
            set
            {
                _uiOverlay_WarningTimeout = value;

                // Same clamp as the notice timeout: anything under 1 s becomes 1 s, and anything
                // over 30 s becomes 30 s.
                if (_uiOverlay_WarningTimeout.CompareTo(TimeSpan.FromSeconds(1)) < 0)
                {
                    _uiOverlay_WarningTimeout = TimeSpan.FromSeconds(1);
                }

                if (_uiOverlay_WarningTimeout.CompareTo(TimeSpan.FromSeconds(30)) > 0)
                {
                    _uiOverlay_WarningTimeout = TimeSpan.FromSeconds(30);
                }

                NotifyOnPropertyChanged("UIOverlay_WarningTimeout");
            }
        }

        bool _uiDisplay_ShowFullReleaseDate = false;

        [RobustConfigurationMember]
        public bool UIDisplay_ShowFullReleaseDate
        {
            get
            {
                return (_uiDisplay_ShowFullReleaseDate);
            }
            set
            {
                _uiDisplay_ShowFullReleaseDate = value;

                NotifyOnPropertyChanged("UIDisplay_ShowFullReleaseDate");
            }
        }

        /// <summary>
        /// Starts true, unlike most other display flags in this class.
        /// </summary>
        bool _uiCoverArt_100PercentVisible = true;

        [RobustConfigurationMember]
        public bool UICoverArt_100PercentVisible
        {
            get
            {
                return (_uiCoverArt_100PercentVisible);
            }
            set
            {
                _uiCoverArt_100PercentVisible = value;

                NotifyOnPropertyChanged("UICoverArt_100PercentVisible");
            }
        }

        bool _uiListView_ContinuousDisplay = false;

        [RobustConfigurationMember]
        public bool UIListView_ContinuousDisplay
        {
            get
            {
                return (_uiListView_ContinuousDisplay);
            }
            set
            {
                _uiListView_ContinuousDisplay = value;

                NotifyOnPropertyChanged("UIListView_ContinuousDisplay");
            }
        }

        bool _videoShowAdvancedMenus = true;

        [RobustConfigurationMember]
        public bool VideoShowAdvancedMenus
        {
            get
            {
                return (_videoShowAdvancedMenus);
            }
            set
            {
                _videoShowAdvancedMenus = value;

                NotifyOnPropertyChanged("VideoShowAdvancedMenus");
            }
        }

        /// <summary>
        /// There is no initializer, so the flag starts false.
        /// </summary>
        bool _videoAllowMultiProgramResume;

        [RobustConfigurationMember]
        public bool VideoAllowMultiProgramResume
        {
            get
            {
                return (_videoAllowMultiProgramResume);
            }
            set
            {
                _videoAllowMultiProgramResume = value;

                NotifyOnPropertyChanged("VideoAllowMultiProgramResume");
            }
        }

        /// <summary>
        /// The default of 3 is the smallest count the setter allows. The only values that can be
        /// stored are 3, 5, 7 and 9.
        /// </summary>
        private int _videoSeriesRowCount = 3;

        [RobustConfigurationMember]
        public int VideoSeriesRowCount
        {
            get
            {
                return (_videoSeriesRowCount);
            }
            set
            {
                // This test compares the raw value before rounding. Setting 4 while the count is 3
                // passes it, is rounded down to 3, and stores 3 again with a notification.
                if (_videoSeriesRowCount == value)
                {
                    return;
                }

                // Even values drop to the next lower odd number: 8 becomes 7 and 10 becomes 9. For
                // negatives, -2 becomes -3. Odd negatives leave a remainder of -1 in C# and are
                // kept as they are.
                if (value % 2 == 0)
                {
                    value--;
                }

                // After rounding, anything below 3 is dropped with no notification. For example, 2
                // rounds to 1 and is refused, and 1, 0 and negative values are refused too.
                if (value < 3)
                {
                    return;
                }

                // Values above 9 after rounding are refused. 10 still gets through as 9, but 11
                // stays odd and is rejected.
                if (value > 9)
                {
                    return;
                }

                _videoSeriesRowCount = value;

                NotifyOnPropertyChanged("VideoSeriesRowCount");
            }
        }

        /// <summary>
        /// Public struct field, like the overscan one. A direct write skips the VideoUnderscanInset
        /// notification, while the Shift methods below assign through the property.
        /// </summary>
        public Thickness _videoUnderscanInset = new Thickness(0, 0, 0, 0);

        [RobustConfigurationMember]
        public Thickness VideoUnderscanInset
        {
            get
            {
                return (_videoUnderscanInset);
            }
            set
            {
                _videoUnderscanInset = value;

                NotifyOnPropertyChanged("VideoUnderscanInset");
            }
        }

        /// <summary>
        /// Mirrors ShiftOverscanInsetTop for the video underscan inset. For example, top 0 with
        /// value 3 gives 3, and with value -3 gives 0.
        /// </summary>
        public void ShiftVideoUnderscanInsetTop(int value)
        {
            double topValue = _videoUnderscanInset.Top;
            topValue += value;

            if (topValue < 0)
            {
                topValue = 0;
            }

            VideoUnderscanInset = new Thickness(_videoUnderscanInset.Left, topValue, _videoUnderscanInset.Right, _videoUnderscanInset.Bottom);
        }

        /// <summary>
        /// Left-edge version: the step is added, the result is floored at zero, and the other edges
        /// are copied.
        /// </summary>
        public void ShiftVideoUnderscanInsetLeft(int value)
        {
            double leftValue = _videoUnderscanInset.Left;
            leftValue += value;

            if (leftValue < 0)
            {
                leftValue = 0;
            }

            VideoUnderscanInset = new Thickness(leftValue, _videoUnderscanInset.Top, _videoUnderscanInset.Right, _videoUnderscanInset.Bottom);
        }

        /// <summary>
        /// Right-edge version, with the same zero floor and no upper limit.
        /// </summary>
        public void ShiftVideoUnderscanInsetRight(int value)
        {
            double rightValue = _videoUnderscanInset.Right;
            rightValue += value;

            if (rightValue < 0)
            {
                rightValue = 0;
            }

            VideoUnderscanInset = new Thickness(_videoUnderscanInset.Left, _videoUnderscanInset.Top, rightValue, _videoUnderscanInset.Bottom);
        }

        /// <summary>
        /// Bottom-edge version, with the same zero floor and no upper limit.
        /// </summary>
        public void ShiftVideoUnderscanInsetBottom(int value)
        {
            double bottomValue = _videoUnderscanInset.Bottom;
            bottomValue += value;

            if (bottomValue < 0)
            {
                bottomValue = 0;
            }

            VideoUnderscanInset = new Thickness(_videoUnderscanInset.Left, _videoUnderscanInset.Top, _videoUnderscanInset.Right, bottomValue);
        }

        /// <summary>
        /// Starts null, so the OS-based default is picked on the first read rather than when the
        /// object is constructed.
        /// </summary>
        private VideoRenderingPath _videoEngine_DvdVideoPath = null;

        [RobustConfigurationMember]
        public VideoRenderingPath VideoEngine_DVDVideoPath
        {
            get
            {
                // A null field, either before the first read or after null has been assigned, is
                // replaced by a default that is then cached in the field.
                if (_videoEngine_DvdVideoPath == null)
                {
                    // Windows 8 or later gets the LAV decoder, and older versions get the MPC
                    // decoder. Both choices use the EVR renderer.
                    var version = DetermineWinOSVersion.ActualVersion();

                    if (version >= WinVersion.Win8)
                    {
                        _videoEngine_DvdVideoPath = new VideoRenderingPath(VideoDecoderType.LAV, VideoRendererType.EVR);
                    }
                    else
                    {
                        _videoEngine_DvdVideoPath = new VideoRenderingPath(VideoDecoderType.MPC, VideoRendererType.EVR);
                    }
                }

                return (_videoEngine_DvdVideoPath);
            }
            set
            {
                // There is no null check here. Assigning null raises a notification, and the next
                // read rebuilds the OS-based default.
                _videoEngine_DvdVideoPath = value;

                NotifyOnPropertyChanged("VideoEngine_DVDVideoPath");
            }
        }

        /// <summary>
        /// Built eagerly. The getter rebuilds the same default if null has been assigned, so
        /// readers never receive null. The constructor's arguments are passed as they stand.
        /// </summary>
        private AudioRenderingPath _videoEngine_DvdAudioPath = new AudioRenderingPath(AudioDecoderType.LAV, 2, "DVD");

        [RobustConfigurationMember]
        public AudioRenderingPath VideoEngine_DVDAudioPath
        {
            get
            {
                // Only an explicit null assignment reaches this branch, because the field
                // initializer already supplies a value.
                if (_videoEngine_DvdAudioPath == null)
                {
                    _videoEngine_DvdAudioPath = new AudioRenderingPath(AudioDecoderType.LAV, 2, "DVD");
                }

                return (_videoEngine_DvdAudioPath);
            }
            set
            {
                _videoEngine_DvdAudioPath = value;

                NotifyOnPropertyChanged("VideoEngine_DVDAudioPath");
            }
        }

        /// <summary>
        /// Capability flag that starts false and accepts any value with no check against the
        /// hardware.
        /// </summary>
        private bool _videoEngine_BlurayCapable = false;

        [RobustConfigurationMember]
        public bool VideoEngine_BlurayCapable
        {
            get
            {
                return (_videoEngine_BlurayCapable);
            }
            set
            {
                _videoEngine_BlurayCapable = value;

                NotifyOnPropertyChanged("VideoEngine_BlurayCapable");
            }
        }

        private bool _videoEngine_Bluray4KCapable = false;

        [RobustConfigurationMember]
        public bool VideoEngine_Bluray4KCapable
        {
            get
            {
                return (_videoEngine_Bluray4KCapable);
            }
            set
            {
                _videoEngine_Bluray4KCapable = value;

                NotifyOnPropertyChanged("VideoEngine_Bluray4KCapable");
            }
        }

        /// <summary>
        /// The default Blu-ray video path pairs the libbluray decoder with the EVR renderer. The
        /// getter rebuilds it when the field is null.
        /// </summary>
        private VideoRenderingPath _videoEngine_BdVideoPath = new VideoRenderingPath(VideoDecoderType.libbluray, VideoRendererType.EVR);

        [RobustConfigurationMember]
        public VideoRenderingPath VideoEngine_BDVideoPath
        {
            get
            {
                if (_videoEngine_BdVideoPath == null)
                {
                    _videoEngine_BdVideoPath = new VideoRenderingPath(VideoDecoderType.libbluray, VideoRendererType.EVR);
                }

                return (_videoEngine_BdVideoPath);
            }
            set
            {
                _videoEngine_BdVideoPath = value;

                NotifyOnPropertyChanged("VideoEngine_BDVideoPath");
            }
        }

        /// <summary>
        /// The default Blu-ray audio path uses the libbluray decoder. It follows the same
        /// rebuild-on-null rule as the other rendering paths.
        /// </summary>
        private AudioRenderingPath _videoEngine_BdAudioPath = new AudioRenderingPath(AudioDecoderType.libbluray, 2, "BD");

        [RobustConfigurationMember]
        public AudioRenderingPath VideoEngine_BDAudioPath
        {
            get
            {
                if (_videoEngine_BdAudioPath == null)
                {
                    _videoEngine_BdAudioPath = new AudioRenderingPath(AudioDecoderType.libbluray, 2, "BD");
                }

                return (_videoEngine_BdAudioPath);
            }
            set
            {
                _videoEngine_BdAudioPath = value;

                NotifyOnPropertyChanged("VideoEngine_BDAudioPath");
            }
        }

        /// <summary>
        /// Defaults to 300 seconds.
        /// </summary>
        private TimeSpan _videoEngine_BlurayPlayListThreshold = TimeSpan.FromSeconds(300);

        [RobustConfigurationMember]
        public TimeSpan VideoEngine_BlurayPlayListThreshold
        {
            get
            {
                return (_videoEngine_BlurayPlayListThreshold);
            }
            set
            {
                // Zero or negative values become 30 seconds, not the 300-second default. For
                // example, setting TimeSpan.Zero yields 30 s. Positive values are stored with no
                // upper limit.
                if (value <= TimeSpan.Zero)
                {
                    _videoEngine_BlurayPlayListThreshold = TimeSpan.FromSeconds(30);
                }
                else
                {
                    _videoEngine_BlurayPlayListThreshold = value;
                }

                NotifyOnPropertyChanged("VideoEngine_BlurayPlayListThreshold");
            }
        }

        /// <summary>
        /// The AVC video path defaults to the ffmpeg decoder with the EVR renderer and is rebuilt
        /// on null like the others.
        /// </summary>
        private VideoRenderingPath _videoEngine_AvcVideoPath = new VideoRenderingPath(VideoDecoderType.ffmpeg, VideoRendererType.EVR);

        [RobustConfigurationMember]
        public VideoRenderingPath VideoEngine_AVCVideoPath
        {
            get
            {
                if (_videoEngine_AvcVideoPath == null)
                {
                    _videoEngine_AvcVideoPath = new VideoRenderingPath(VideoDecoderType.ffmpeg, VideoRendererType.EVR);
                }

                return (_videoEngine_AvcVideoPath);
            }
            set
            {
                _videoEngine_AvcVideoPath = value;

                NotifyOnPropertyChanged("VideoEngine_AVCVideoPath");
            }
        }

        /// <summary>
        /// The AVC audio path uses the ffmpeg decoder. Its constructor arguments are passed as they
        /// stand.
        /// </summary>
        private AudioRenderingPath _videoEngine_AvcAudioPath = new AudioRenderingPath(AudioDecoderType.ffmpeg, 2, "HDM");

        [RobustConfigurationMember]
        public AudioRenderingPath VideoEngine_AVCAudioPath
        {
            get
            {
                if (_videoEngine_AvcAudioPath == null)
                {
                    _videoEngine_AvcAudioPath = new AudioRenderingPath(AudioDecoderType.ffmpeg, 2, "HDM");
                }

                return (_videoEngine_AvcAudioPath);
            }
            set
            {
                _videoEngine_AvcAudioPath = value;

                NotifyOnPropertyChanged("VideoEngine_AVCAudioPath");
            }
        }

        /// <summary>
        /// The file-playback video path has the same default as the AVC path: ffmpeg with EVR.
        /// </summary>
        private VideoRenderingPath _videoEngine_FileVideoPath = new VideoRenderingPath(VideoDecoderType.ffmpeg, VideoRendererType.EVR);

        [RobustConfigurationMember]
        public VideoRenderingPath VideoEngine_FileVideoPath
        {
            get
            {
                if (_videoEngine_FileVideoPath == null)
                {
                    _videoEngine_FileVideoPath = new VideoRenderingPath(VideoDecoderType.ffmpeg, VideoRendererType.EVR);
                }

                return (_videoEngine_FileVideoPath);
            }
            set
            {
                _videoEngine_FileVideoPath = value;

                NotifyOnPropertyChanged("VideoEngine_FileVideoPath");
            }
        }

        /// <summary>
        /// The file-playback audio path also uses ffmpeg. The getter rebuilds it when the field is
        /// null.
        /// </summary>
        private AudioRenderingPath _videoEngine_fileAudioPath = new AudioRenderingPath(AudioDecoderType.ffmpeg, 2, "SDM");

        [RobustConfigurationMember]
        public AudioRenderingPath VideoEngine_FileAudioPath
        {
            get
            {
                if (_videoEngine_fileAudioPath == null)
                {
                    _videoEngine_fileAudioPath = new AudioRenderingPath(AudioDecoderType.ffmpeg, 2, "SDM");
                }

                return (_videoEngine_fileAudioPath);
            }
            set
            {
                _videoEngine_fileAudioPath = value;

                NotifyOnPropertyChanged("VideoEngine_FileAudioPath");
            }
        }

        // Web server

        private int _httpPort = NetworkConstants.NETPORT_LANDAREX_PLAYER_HTTP;

        /// <summary>
        /// Defaults to a constant from NetworkConstants. The setter accepts any int without a range
        /// check, so values outside 0 to 65535 are stored as given.
        /// </summary>
        [RobustConfigurationMember]
        public int HttpPort
        {
            get
            {
                return (_httpPort);
            }
            set
            {
                _httpPort = value;

                NotifyOnPropertyChanged("HttpPort");
            }
        }

        /// <summary>
        /// Null until it is assigned. The setter accepts any address, including null, without
        /// checking it.
        /// </summary>
        private IPAddress _plexMediaServerAddress;

        [RobustConfigurationMember]
        public IPAddress PlexMediaServerAddress
        {
            get
            {
                return (_plexMediaServerAddress);
            }
            set
            {
                _plexMediaServerAddress = value;

                NotifyOnPropertyChanged("PlexMediaServerAddress");
            }
        }

        /// <summary>
        /// Starts false and is only changed by assignment.
        /// </summary>
        bool _hardware_3DCapable = false;

        [RobustConfigurationMember]
        public bool Hardware_3DCapable
        {
            get
            {
                return (_hardware_3DCapable);
            }
            set
            {
                _hardware_3DCapable = value;

                NotifyOnPropertyChanged("Hardware_3DCapable");
            }
        }

        #region Disc management

        /// <summary>
        /// Defaults to 5 seconds.
        /// </summary>
        TimeSpan _discScanInterval = TimeSpan.FromSeconds(5);

        [RobustConfigurationMember]
        public TimeSpan DiscScanInterval
        {
            get
            {
                return (_discScanInterval);
            }
            set
            {
                // Outside the 0 to 60 second range, the value is reset to the 5-second default
                // rather than clamped or refused. For example, 90 s becomes 5 s, while 0 and 60 s
                // are kept. A notification fires in every case.
                _discScanInterval = value;

                if ((_discScanInterval.TotalSeconds < 0) || (_discScanInterval.TotalSeconds > 60))
                {
                    _discScanInterval = TimeSpan.FromSeconds(5);
                }

                NotifyOnPropertyChanged("DiscScanInterval");
            }
        }

        bool _discAutoDetect = true;

        [RobustConfigurationMember]
        public bool DiscAutoDetect
        {
            get
            {
                return (_discAutoDetect);
            }
            set
            {
                _discAutoDetect = value;

                NotifyOnPropertyChanged("DiscAutoDetect");
            }
        }

        /// <summary>
        /// This timeout and the title query timeout below accept any TimeSpan, including zero or
        /// negative values.
        /// </summary>
        TimeSpan _discDefaultTimeout = TimeSpan.FromSeconds(30);

        [RobustConfigurationMember]
        public TimeSpan DiscDefaultTimeout
        {
            get
            {
                return (_discDefaultTimeout);
            }
            set
            {
                _discDefaultTimeout = value;

                NotifyOnPropertyChanged("DiscDefaultTimeout");
            }
        }

        /// <summary>
        /// Nested enum, so outside code refers to it as Configuration.DiscAction. None is its zero
        /// value, so default(DiscAction) is None.
        /// </summary>
        public enum DiscAction
        {
            None, Play, Import
        };

        /// <summary>
        /// Import is the default action rather than the zero value None.
        /// </summary>
        DiscAction _discDefaultAction = DiscAction.Import;

        [RobustConfigurationMember]
        public DiscAction DiscDefaultAction
        {
            get
            {
                return (_discDefaultAction);
            }
            set
            {
                _discDefaultAction = value;

                NotifyOnPropertyChanged("DiscDefaultAction");
            }
        }

        /// <summary>
        /// Defaults to two minutes, with no range check in the setter.
        /// </summary>
        TimeSpan _discTitleQueryTimeout = TimeSpan.FromMinutes(2);

        [RobustConfigurationMember]
        public TimeSpan DiscTitleQueryTimeout
        {
            get
            {
                return (_discTitleQueryTimeout);
            }
            set
            {
                _discTitleQueryTimeout = value;

                NotifyOnPropertyChanged("DiscTitleQueryTimeout");
            }
        }

        bool _discInterruptMode = true;

        [RobustConfigurationMember]
        public bool DiscInterruptMode
        {
            get
            {
                return (_discInterruptMode);
            }
            set
            {
                _discInterruptMode = value;

                NotifyOnPropertyChanged("DiscInterruptMode");
            }
        }

        bool _discShowAvailableStorage = false;

        [RobustConfigurationMember]
        public bool DiscShowAvailableStorage
        {
            get
            {
                return (_discShowAvailableStorage);
            }
            set
            {
                _discShowAvailableStorage = value;

                NotifyOnPropertyChanged("DiscShowAvailableStorage");
            }
        }

        #endregion

        #region AnyDVD related memebers

        /// <summary>
        /// Default download location. Any null or empty assignment restores it.
        /// </summary>
        private string _anyDvdDownloadUrl = "http://www.redfox.bz/download/SetupAnyDVD.exe";

        [RobustConfigurationMember]
        public string AnyDvdDownloadUrl
        {
            get
            {
                return (_anyDvdDownloadUrl);
            }
            set
            {
                _anyDvdDownloadUrl = value;

                // Null and empty both fall back to the default, so the setter never leaves this
                // field null or empty. Strings made only of whitespace are kept as given.
                if (String.IsNullOrEmpty(_anyDvdDownloadUrl))
                {
                    _anyDvdDownloadUrl = "http://www.redfox.bz/download/SetupAnyDVD.exe";
                }

                NotifyOnPropertyChanged("AnyDvdDownloadUrl");
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, the earliest date DateTime can represent.
        /// </summary>
        private DateTime _anyDvdUpdateCheckLast = DateTime.MinValue;

        [RobustConfigurationMember]
        public DateTime AnyDvdUpdateCheckLast
        {
            get
            {
                return (_anyDvdUpdateCheckLast);
            }
            set
            {
                _anyDvdUpdateCheckLast = value;

                NotifyOnPropertyChanged("AnyDvdUpdateCheckLast");
            }
        }

        /// <summary>
        /// Defaults to seven days.
        /// </summary>
        TimeSpan _anyDvdUpdateCheckPeriod = TimeSpan.FromDays(7);

        [RobustConfigurationMember]
        public TimeSpan AnyDvdUpdateCheckPeriod
        {
            get
            {
                return (_anyDvdUpdateCheckPeriod);
            }
            set
            {
                _anyDvdUpdateCheckPeriod = value;

                // Negative periods are clamped to zero, and zero itself is accepted. For example,
                // setting -1 day stores TimeSpan.Zero.
                if (_anyDvdUpdateCheckPeriod.CompareTo(TimeSpan.Zero) < 0)
                {
                    _anyDvdUpdateCheckPeriod = TimeSpan.Zero;
                }

                NotifyOnPropertyChanged("AnyDvdUpdateCheckPeriod");
            }
        }

        bool _anyDvdAutoCheckForUpdates = true;

        [RobustConfigurationMember]
        public bool AnyDvdAutoCheckForUpdates
        {
            get
            {
                return (_anyDvdAutoCheckForUpdates);
            }
            set
            {
                _anyDvdAutoCheckForUpdates = value;

                NotifyOnPropertyChanged("AnyDvdAutoCheckForUpdates");
            }
        }

        bool _anyDvdAutoUpdate = true;

        [RobustConfigurationMember]
        public bool AnyDvdAutoUpdate
        {
            get
            {
                return (_anyDvdAutoUpdate);
            }
            set
            {
                _anyDvdAutoUpdate = value;

                NotifyOnPropertyChanged("AnyDvdAutoUpdate");
            }
        }

        /// <summary>
        /// Region numbers start at 1, which is also the lower clamp.
        /// </summary>
        int _anyDvdDvdRegion = 1;

        [RobustConfigurationMember]
        public int AnyDvdDvdRegion
        {
            get
            {
                return (_anyDvdDvdRegion);
            }
            set
            {
                _anyDvdDvdRegion = value;

                // The value is clamped to the range 1 to 8. For example, 0 becomes 1, 12 becomes
                // 8, and 5 is kept.
                if (_anyDvdDvdRegion < 1)
                {
                    _anyDvdDvdRegion = 1;
                }

                if (_anyDvdDvdRegion > 8)
                {
                    _anyDvdDvdRegion = 8;
                }

                NotifyOnPropertyChanged("AnyDvdDvdRegion");
            }
        }

        bool _anyDvdBdRegionRemoval = false;

        [RobustConfigurationMember]
        public bool AnyDvdBdRegionRemoval
        {
            get
            {
                return (_anyDvdBdRegionRemoval);
            }
            // Same store-and-notify pattern as the other flags, written on one line.
            set { _anyDvdBdRegionRemoval = value; NotifyOnPropertyChanged("AnyDvdBdRegionRemoval"); }
        }

        bool _anyDvdMaintainConfiguration = true;

        [RobustConfigurationMember]
        public bool AnyDvdMaintainConfiguration
        {
            get
            {
                return (_anyDvdMaintainConfiguration);
            }
            set
            {
                _anyDvdMaintainConfiguration = value;

                NotifyOnPropertyChanged("AnyDvdMaintainConfiguration");
            }
        }

        #endregion

        #region Passkey related memebers

        /// <summary>
        /// Default version-check location. Like the download location above, it is restored when
        /// null or empty is assigned.
        /// </summary>
        private string _passkeyVersionUrl = "http://www.dvdfab.cn/update_check_dvdfab_passkey.ini";

        [RobustConfigurationMember]
        public string PasskeyVersionUrl
        {
            get
            {
                return (_passkeyVersionUrl);
            }
            set
            {
                _passkeyVersionUrl = value;

                if (String.IsNullOrEmpty(_passkeyVersionUrl))
                {
                    _passkeyVersionUrl = "http://www.dvdfab.cn/update_check_dvdfab_passkey.ini";
                }

                NotifyOnPropertyChanged("PasskeyVersionUrl");
            }
        }

        /// <summary>
        /// Also starts at DateTime.MinValue, and any value is accepted.
        /// </summary>
        private DateTime _passkeyUpdateCheckLast = DateTime.MinValue;

        [RobustConfigurationMember]
        public DateTime PasskeyUpdateCheckLast
        {
            get
            {
                return (_passkeyUpdateCheckLast);
            }
            set
            {
                _passkeyUpdateCheckLast = value;

                NotifyOnPropertyChanged("PasskeyUpdateCheckLast");
            }
        }

        /// <summary>
        /// Defaults to seven days, and negative values are clamped to zero below.
        /// </summary>
        TimeSpan _passkeyUpdateCheckPeriod = TimeSpan.FromDays(7);

        [RobustConfigurationMember]
        public TimeSpan PasskeyUpdateCheckPeriod
        {
            get
            {
                return (_passkeyUpdateCheckPeriod);
            }
            set
            {
                _passkeyUpdateCheckPeriod = value;

                // A negative period becomes TimeSpan.Zero, and zero or positive periods are kept.
                if (_passkeyUpdateCheckPeriod.CompareTo(TimeSpan.Zero) < 0)
                {
                    _passkeyUpdateCheckPeriod = TimeSpan.Zero;
                }

                NotifyOnPropertyChanged("PasskeyUpdateCheckPeriod");
            }
        }

        bool _passkeyAutoCheckForUpdates = true;

        [RobustConfigurationMember]
        public bool PasskeyAutoCheckForUpdates
        {
            get
            {
                return (_passkeyAutoCheckForUpdates);
            }
            set
            {
                _passkeyAutoCheckForUpdates = value;

                NotifyOnPropertyChanged("PasskeyAutoCheckForUpdates");
            }
        }

        bool _passkeyAutoUpdate = true;

        [RobustConfigurationMember]
        public bool PasskeyAutoUpdate
        {
            get
            {
                return (_passkeyAutoUpdate);
            }
            set
            {
                _passkeyAutoUpdate = value;

                NotifyOnPropertyChanged("PasskeyAutoUpdate");
            }
        }

        /// <summary>
        /// Starts at 1 and uses the same 1 to 8 clamp as AnyDvdDvdRegion.
        /// </summary>
        int _passkeyDvdRegion = 1;

        [RobustConfigurationMember]
        public int PasskeyDvdRegion
        {
            get
            {
                return (_passkeyDvdRegion);
            }
            set
            {
                _passkeyDvdRegion = value;

                // For example, -3 becomes 1, 9 becomes 8, and 4 is kept.
                if (_passkeyDvdRegion < 1)
                {
                    _passkeyDvdRegion = 1;
                }

                if (_passkeyDvdRegion > 8)
                {
                    _passkeyDvdRegion = 8;
                }

                NotifyOnPropertyChanged("PasskeyDvdRegion");
            }
        }

        /// <summary>
        /// Stored as one upper-case letter, and "A" is the default.
        /// </summary>
        string _passkeyBdRegion = "A";

        [RobustConfigurationMember]
        public string PasskeyBdRegion
        {
            get
            {
                return (_passkeyBdRegion);
            }
            set
            {
                // The assigned string is normalised to "A", "B" or "C". For example, "b" becomes
                // "B" and "c" becomes "C", while "D", "" or any longer string becomes "A".
                _passkeyBdRegion = value;

                // The comparison is ordinal and ignores case, so the check is not affected by the
                // current culture.
                if (_passkeyBdRegion.Equals("C", StringComparison.OrdinalIgnoreCase))
                {
                    _passkeyBdRegion = "C";
                }
                else if (_passkeyBdRegion.Equals("B", StringComparison.OrdinalIgnoreCase))
                {
                    _passkeyBdRegion = "B";
                }
                else
                {
                    _passkeyBdRegion = "A";
                }

                NotifyOnPropertyChanged("PasskeyBdRegion");
            }
        }

        bool _passkeyMaintainConfiguration = true;

        [RobustConfigurationMember]
        public bool PasskeyMaintainConfiguration
        {
            get
            {
                return (_passkeyMaintainConfiguration);
            }
            set
            {
                _passkeyMaintainConfiguration = value;

                NotifyOnPropertyChanged("PasskeyMaintainConfiguration");
            }
        }

        #endregion

        #region ArcsoftTMT related memebers

        /// <summary>
        /// Plain int with no range check. Any value, including a negative one, is stored.
        /// </summary>
        int _arcsoftInitialPlayCommandDelay = 0;

        [RobustConfigurationMember]
        public int ArcsoftInitialPlayCommandDelay
        {
            get
            {
                return (_arcsoftInitialPlayCommandDelay);
            }
            set
            {
                _arcsoftInitialPlayCommandDelay = value;

                NotifyOnPropertyChanged("ArcsoftInitialPlayCommandDelay");
            }
        }

        bool _arcsoftResetConfiguration = true;

        [RobustConfigurationMember]
        public bool ArcsoftResetConfiguration
        {
            get
            {
                return (_arcsoftResetConfiguration);
            }
            set
            {
                _arcsoftResetConfiguration = value;

                NotifyOnPropertyChanged("ArcsoftResetConfiguration");
            }
        }

        /// <summary>
        /// Defaults to SPDIF_DolbyDigital.
        /// </summary>
        ArcsoftTMTAudioMode _arcsoftAudioMode = ArcsoftTMTAudioMode.SPDIF_DolbyDigital;

        [RobustConfigurationMember]
        public ArcsoftTMTAudioMode ArcsoftAudioMode
        {
            get
            {
                return (_arcsoftAudioMode);
            }
            set
            {
                _arcsoftAudioMode = value;

                NotifyOnPropertyChanged("ArcsoftAudioMode");
            }
        }

        bool _arcsoftMaintainConfiguration = true;

        [RobustConfigurationMember]
        public bool ArcsoftMaintainConfiguration
        {
            get
            {
                return (_arcsoftMaintainConfiguration);
            }
            set
            {
                _arcsoftMaintainConfiguration = value;

                NotifyOnPropertyChanged("ArcsoftMaintainConfiguration");
            }
        }

        /// <summary>
        /// A settings object is created with the configuration. The setter stores whatever
        /// reference it is given, including null.
        /// </summary>
        ArcsoftTMT3DSettings _arcsoft3DConfiguration = new ArcsoftTMT3DSettings();

        [RobustConfigurationMember]
        public ArcsoftTMT3DSettings Arcsoft3DConfiguration
        {
            get
            {
                return (_arcsoft3DConfiguration);
            }
            set
            {
                _arcsoft3DConfiguration = value;

                NotifyOnPropertyChanged("Arcsoft3DConfiguration");
            }
        }

        #endregion

        #region Video Engine settings

        /// <summary>
        /// The three MPC play flags have no initializers, so each one starts false.
        /// </summary>
        private bool _videoEngine_MPC_PlayDVD;

        [RobustConfigurationMember]
        public bool VideoEngine_MPC_PlayDVD
        {
            get
            {
                return (_videoEngine_MPC_PlayDVD);
            }
            set
            {
                _videoEngine_MPC_PlayDVD = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_PlayDVD");
            }
        }

        private bool _videoEngine_MPC_PlayBD;

        [RobustConfigurationMember]
        public bool VideoEngine_MPC_PlayBD
        {
            get
            {
                return (_videoEngine_MPC_PlayBD);
            }
            set
            {
                _videoEngine_MPC_PlayBD = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_PlayBD");
            }
        }

        private bool _videoEngine_MPC_PlayFile;

        [RobustConfigurationMember]
        public bool VideoEngine_MPC_PlayFile
        {
            get
            {
                return (_videoEngine_MPC_PlayFile);
            }
            set
            {
                _videoEngine_MPC_PlayFile = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_PlayFile");
            }
        }

        /// <summary>
        /// Audio and subtitle preferences both default to MPCLanguage.English.
        /// </summary>
        MPCLanguage _videoEngine_MPC_PreferredLanguages_Audio = MPCLanguage.English;

        [RobustConfigurationMember]
        public MPCLanguage VideoEngine_MPC_PreferredLanguages_Audio
        {
            get
            {
                return (_videoEngine_MPC_PreferredLanguages_Audio);
            }
            set
            {
                _videoEngine_MPC_PreferredLanguages_Audio = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_PreferredLanguages_Audio");
            }
        }

        MPCLanguage _videoEngine_MPC_PreferredLanguages_Subtitle = MPCLanguage.English;

        [RobustConfigurationMember]
        public MPCLanguage VideoEngine_MPC_PreferredLanguages_Subtitle
        {
            get
            {
                return (_videoEngine_MPC_PreferredLanguages_Subtitle);
            }
            set
            {
                _videoEngine_MPC_PreferredLanguages_Subtitle = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_PreferredLanguages_Subtitle");
            }
        }

        /// <summary>
        /// Starts at 0, inside the range the setter enforces.
        /// </summary>
        float _videoEngine_MPC_Audio_Gain = 0.0F;

        [RobustConfigurationMember]
        public float VideoEngine_MPC_Audio_Gain
        {
            get
            {
                return (_videoEngine_MPC_Audio_Gain);
            }
            set
            {
                // The incoming value is clamped to the range -3 to 10 before it is stored. For
                // example, 12.5 becomes 10 and -5 becomes -3. Comparisons with NaN are false, so
                // NaN passes both checks unchanged.
                if (value < -3.0F)
                {
                    value = -3.0F;
                }

                if (value > 10.0F)
                {
                    value = 10.0F;
                }

                _videoEngine_MPC_Audio_Gain = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_Audio_Gain");
            }
        }

        private bool _videoEngine_MPC_Audio_AutoVolume;

        [RobustConfigurationMember]
        public bool VideoEngine_MPC_Audio_AutoVolume
        {
            get
            {
                return (_videoEngine_MPC_Audio_AutoVolume);
            }
            set
            {
                _videoEngine_MPC_Audio_AutoVolume = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_Audio_AutoVolume");
            }
        }

        /// <summary>
        /// Starts at 0, the middle of its allowed range.
        /// </summary>
        private int _videoEngine_MPC_Video_Brightness = 0;

        [RobustConfigurationMember]
        public int VideoEngine_MPC_Video_Brightness
        {
            get
            {
                return (_videoEngine_MPC_Video_Brightness);
            }
            set
            {
                // The value is clamped to the range -100 to 100. For example, 150 becomes 100 and
                // -250 becomes -100.
                if (value < -100)
                {
                    value = -100;
                }

                if (value > 100)
                {
                    value = 100;
                }

                _videoEngine_MPC_Video_Brightness = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_Video_Brightness");
            }
        }

        private int _videoEngine_MPC_Video_Contrast = 0;

        [RobustConfigurationMember]
        public int VideoEngine_MPC_Video_Contrast
        {
            get
            {
                return (_videoEngine_MPC_Video_Contrast);
            }
            set
            {
                // Same range of -100 to 100 as brightness. For example, -101 becomes -100.
                if (value < -100)
                {
                    value = -100;
                }

                if (value > 100)
                {
                    value = 100;
                }

                _videoEngine_MPC_Video_Contrast = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_Video_Contrast");
            }
        }

        private int _videoEngine_MPC_Video_Hue = 0;

        [RobustConfigurationMember]
        public int VideoEngine_MPC_Video_Hue
        {
            get
            {
                return (_videoEngine_MPC_Video_Hue);
            }
            set
            {
                // Hue uses a wider range of -180 to 180. For example, -200 becomes -180 and 270
                // becomes 180.
                if (value < -180)
                {
                    value = -180;
                }

                if (value > 180)
                {
                    value = 180;
                }

                _videoEngine_MPC_Video_Hue = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_Video_Hue");
            }
        }

        private int _videoEngine_MPC_Video_Saturation = 0;

        [RobustConfigurationMember]
        public int VideoEngine_MPC_Video_Saturation
        {
            get
            {
                return (_videoEngine_MPC_Video_Saturation);
            }
            set
            {
                // Same range of -100 to 100 as brightness and contrast.
                if (value < -100)
                {
                    value = -100;
                }

                if (value > 100)
                {
                    value = 100;
                }

                _videoEngine_MPC_Video_Saturation = value;

                NotifyOnPropertyChanged("VideoEngine_MPC_Video_Saturation");
            }
        }

        #endregion

        /// <summary>
        /// There is no initializer, so the location is null until it is assigned.
        /// </summary>
        private string _coverArtCacheLocation;

        [RobustConfigurationMember]
        public string CoverArtCacheLocation
        {
            get
            {
                return (_coverArtCacheLocation);
            }
            set
            {
                // This setter raises no change notification, so listeners are not told when the
                // location changes. Null and any other string are stored as given.
                _coverArtCacheLocation = value;
            }
        }

        #endregion Member variables

        /// <summary>
        /// Fills the three action maps with their default bindings. Dictionary.Add throws
        /// ArgumentException on a repeated key, so listing a button a second time here throws while
        /// the object is being constructed.
        /// </summary>
        public Configuration()
        {
            // MCE Remote. The listener has one mute button (Mute_Toggle) and no Del button, so
            // those defaults are not bound.
            _actionMap_MCERemote.Add(MCERemoteButtons.GoTo, PlayerAction.Cursor_Page_Up);
            // GoTo and Transport_Record page the cursor up and down, matching the keyboard's
            // PageUp and PageDown. The action is set by this map, not by the button's name.
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_Record, PlayerAction.Cursor_Page_Down);
            _actionMap_MCERemote.Add(MCERemoteButtons.Cursor_Up, PlayerAction.Cursor_Scroll_Up);
            _actionMap_MCERemote.Add(MCERemoteButtons.Cursor_Down, PlayerAction.Cursor_Scroll_Down);
            _actionMap_MCERemote.Add(MCERemoteButtons.Cursor_Left, PlayerAction.Cursor_Scroll_Left);
            _actionMap_MCERemote.Add(MCERemoteButtons.Cursor_Right, PlayerAction.Cursor_Scroll_Right);
            _actionMap_MCERemote.Add(MCERemoteButtons.Cursor_Select, PlayerAction.Enter);
            // Back and Menu both lead to Cancel, while Help opens the menu. On this remote, the
            // button named Menu therefore does not open the menu.
            _actionMap_MCERemote.Add(MCERemoteButtons.Back, PlayerAction.Cancel);
            _actionMap_MCERemote.Add(MCERemoteButtons.Menu, PlayerAction.Cancel);
            _actionMap_MCERemote.Add(MCERemoteButtons.Help, PlayerAction.Menu);
            // The digit buttons are bound to KeyPress (sent with their digit key), while Clear,
            // Asterix and Del are bound to Nothing. The two actions are kept apart on purpose, so a
            // digit should not be switched to Nothing without checking how PlayerAction handles each one.
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_0, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_1, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_2, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_3, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_4, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_5, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_6, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_7, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_8, PlayerAction.KeyPress);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_9, PlayerAction.KeyPress);
            // Clear and KeyPad_Star are mapped to Noop. They stay in the map, but their action
            // names no operation.
            _actionMap_MCERemote.Add(MCERemoteButtons.Clear, PlayerAction.Noop);
            _actionMap_MCERemote.Add(MCERemoteButtons.KeyPad_Star, PlayerAction.Noop);
            // The Next and Previous transport buttons seek, while Channel_Up and Channel_Down
            // below step to the next and previous item. On the Streamzap map, Transport_Next steps
            // instead.
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_Next, PlayerAction.SeekForward);
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_Previous, PlayerAction.SeekBackward);
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_Stop, PlayerAction.Transport_Stop);
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_Pause, PlayerAction.Transport_Pause);
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_Play, PlayerAction.Transport_Play);
            // These three advanced buttons match keyboard F, O and D and the Streamzap red, green
            // and yellow buttons, giving the same three actions on every input.
            _actionMap_MCERemote.Add(MCERemoteButtons.AdvCallerId, PlayerAction.Window_FullscreenWindowedToggle);
            _actionMap_MCERemote.Add(MCERemoteButtons.AdvMedia, PlayerAction.Power_Off);
            _actionMap_MCERemote.Add(MCERemoteButtons.AdvRecorded, PlayerAction.Detail_Show);
            _actionMap_MCERemote.Add(MCERemoteButtons.Volume_Up, PlayerAction.VolumeUp);
            _actionMap_MCERemote.Add(MCERemoteButtons.Volume_Down, PlayerAction.VolumeDown);
            // The toggle button maps to MuteOn, the same as on the Streamzap map.
            _actionMap_MCERemote.Add(MCERemoteButtons.Mute_Toggle, PlayerAction.MuteOn);
            _actionMap_MCERemote.Add(MCERemoteButtons.Channel_Up, PlayerAction.Transport_Next);
            _actionMap_MCERemote.Add(MCERemoteButtons.Channel_Down, PlayerAction.Transport_Prev);
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_FastForward, PlayerAction.Transport_FastForward);
            _actionMap_MCERemote.Add(MCERemoteButtons.Transport_Rewind, PlayerAction.Transport_Rewind);
            // MyOEM shows the desktop, like keyboard W and the Streamzap Power_Toggle button.
            _actionMap_MCERemote.Add(MCERemoteButtons.MyOEM, PlayerAction.ShowDesktop);

            // Keyboard
            _actionMap_Keyboard.Add(Key.Home, PlayerAction.Cursor_Home);
            // Home and End jump the cursor. Neither remote map contains Cursor_Home or Cursor_End,
            // so only the keyboard triggers those actions.
            _actionMap_Keyboard.Add(Key.End, PlayerAction.Cursor_End);
            _actionMap_Keyboard.Add(Key.PageUp, PlayerAction.Cursor_Page_Up);
            _actionMap_Keyboard.Add(Key.PageDown, PlayerAction.Cursor_Page_Down);

            // The arrow keys give the same four scroll actions as the remotes' cursor buttons.
            _actionMap_Keyboard.Add(Key.Up, PlayerAction.Cursor_Scroll_Up);
            _actionMap_Keyboard.Add(Key.Down, PlayerAction.Cursor_Scroll_Down);
            _actionMap_Keyboard.Add(Key.Left, PlayerAction.Cursor_Scroll_Left);
            _actionMap_Keyboard.Add(Key.Right, PlayerAction.Cursor_Scroll_Right);

            // Escape and Enter match the Back and Select buttons on the remotes.
            _actionMap_Keyboard.Add(Key.Escape, PlayerAction.Cancel);
            _actionMap_Keyboard.Add(Key.Enter, PlayerAction.Enter);

            // Oem3 and F1 both open the menu. Oem3 is a layout-dependent key, so the physical key
            // varies with the keyboard layout.
            _actionMap_Keyboard.Add(Key.Oem3, PlayerAction.Menu);
            _actionMap_Keyboard.Add(Key.F1, PlayerAction.Menu);

            _actionMap_Keyboard.Add(Key.W, PlayerAction.ShowDesktop);
            // M starts playback. This map has no volume, mute, fast-forward or rewind keys, so
            // those actions come only from the remotes.
            _actionMap_Keyboard.Add(Key.M, PlayerAction.Transport_Play);

            _actionMap_Keyboard.Add(Key.F, PlayerAction.Window_FullscreenWindowedToggle);
            _actionMap_Keyboard.Add(Key.O, PlayerAction.Power_Off);
            _actionMap_Keyboard.Add(Key.D, PlayerAction.Detail_Show);

            // The media keys stand for the same transport actions as the remotes' buttons.
            _actionMap_Keyboard.Add(Key.Pause, PlayerAction.Transport_Pause);
            // Key.Pause, the Pause/Break key, pauses playback. The media stop, next and previous
            // keys follow it.
            _actionMap_Keyboard.Add(Key.MediaStop, PlayerAction.Transport_Stop);
            _actionMap_Keyboard.Add(Key.MediaNextTrack, PlayerAction.Transport_Next);
            _actionMap_Keyboard.Add(Key.MediaPreviousTrack, PlayerAction.Transport_Prev);

            // Streamzap Remote
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Channel_Up, PlayerAction.Cursor_Page_Up);
            // On this remote the channel buttons page the cursor, whereas on the MCE remote they
            // step to the next or previous item.
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Channel_Down, PlayerAction.Cursor_Page_Down);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Cursor_Up, PlayerAction.Cursor_Scroll_Up);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Cursor_Down, PlayerAction.Cursor_Scroll_Down);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Cursor_Left, PlayerAction.Cursor_Scroll_Left);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Cursor_Right, PlayerAction.Cursor_Scroll_Right);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Cursor_Select, PlayerAction.Enter);

            // Exit cancels and Menu opens the menu, unlike the MCE remote, where the Menu button
            // cancels.
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Exit, PlayerAction.Cancel);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Menu, PlayerAction.Menu);

            // The digit buttons are bound to KeyPress, which matches the digit buttons on the MCE
            // map.
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_0, PlayerAction.KeyPress);
            // As on the MCE map, these ten digit buttons all share the same KeyPress action.
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_1, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_2, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_3, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_4, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_5, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_6, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_7, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_8, PlayerAction.KeyPress);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.KeyPad_9, PlayerAction.KeyPress);


            // The red, green and yellow buttons carry the fullscreen toggle, power-off and detail
            // actions.
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Macro_Red, PlayerAction.Window_FullscreenWindowedToggle);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Macro_Green, PlayerAction.Power_Off);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Macro_Yellow, PlayerAction.Detail_Show);

            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Volume_Up, PlayerAction.VolumeUp);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Volume_Down, PlayerAction.VolumeDown);
            // The mute toggle maps to MuteOn.
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Mute_Toggle, PlayerAction.MuteOn);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Transport_Next, PlayerAction.Transport_Next);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Transport_Previous, PlayerAction.Transport_Prev);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Transport_FastForward, PlayerAction.Transport_FastForward);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Transport_Rewind, PlayerAction.Transport_Rewind);

            // Power_Toggle shows the desktop rather than powering off. Power_Off is on the green
            // button.
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Power_Toggle, PlayerAction.ShowDesktop);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Transport_Play, PlayerAction.Transport_Play);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Transport_Pause, PlayerAction.Transport_Pause);
            _actionMap_StreamzapRemote.Add(StreamzapRemoteButtons.Transport_Stop, PlayerAction.Transport_Stop);

        }

        /// <summary>
        /// Raises a change notification under the name "Unknown", which is not the name of any
        /// property here. Listeners that filter by name ignore it, while listeners that react to
        /// any change still run. No value is changed.
        /// </summary>
        public void Touch()
        {
            NotifyOnPropertyChanged("Unknown");
        }

        /// <summary>
        /// Passes this instance to the static overload.
        /// </summary>
        public void SaveToFile(FileInfo fileInfo)
        {
            SaveToFile(fileInfo, this);
        }

        /// <summary>
        /// Passes the file and object unchanged to
        /// ConfigurationTool&lt;Configuration&gt;.SaveToRobustFile. This method checks neither
        /// argument and catches nothing, so any failure comes from that call.
        /// </summary>
        public static void SaveToFile(FileInfo fileInfo, Configuration item)
        {
            ConfigurationTool<Configuration>.SaveToRobustFile(fileInfo, item);
        }

        /// <summary>
        /// Returns whatever LoadFromRobustFile produces. This method adds no fallback or defaults
        /// of its own, so the handling of a missing or unreadable file rests entirely on that call.
        /// </summary>
        public static Configuration LoadFromFile(FileInfo fileInfo)
        {
            return ConfigurationTool<Configuration>.LoadFromRobustFile(fileInfo);
        }
    }
}
