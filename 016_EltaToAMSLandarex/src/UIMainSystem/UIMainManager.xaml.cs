/*
 * Hosts the main views (none, video series, audio, image and PlexMC) above a status bar, switches
 * between them as the player mode changes, and routes user actions. Mode changes come from core
 * property changes, from mode actions in PerformAction and from the PlexMC view closing. Each
 * change goes through the Mode setter, which checks availability, cancels a running slide, reports
 * the new mode and view over the SNEBS client, and slides the new view in from the right while the
 * old one slides out to the left. When a slide completes, the new mode is announced by speech, and
 * PlexMC is started. PerformAction handles mode actions first, then offers the rest to the current
 * view, then handles setup, disc and video-mode actions; an optical disc is either taken in video
 * mode or rejected and ejected.
 */
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Core.OpticalDrive;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video;
using EltaTo.AMS.Landarex.UIMainSystem.Audio;
using EltaTo.AMS.Landarex.UIMainSystem.Image;
using EltaTo.AMS.Landarex.UIMainSystem.None;
using EltaTo.AMS.Landarex.UIMainSystem.PlexMC;
using EltaTo.AMS.Landarex.UIMainSystem.Video;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.SNEBS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace EltaTo.AMS.Landarex.UIMainSystem
{
    public partial class UIMainManager : UserControl, IActionPerformer
    {
        /// <summary>
        /// Set once in the constructor and checked there for null, so every other member can use it
        /// without a check.
        /// </summary>
        public PlayerCore   Core                        { get; private set; }

        /// <summary>
        /// Used as the duration of both halves of a slide.
        /// </summary>
        private TimeSpan    _slideTimeSpan              = TimeSpan.FromMilliseconds(250);
        public  TimeSpan    SlideTimeSpan               {
            get { return _slideTimeSpan; }
            set { _slideTimeSpan = value; }
        }

        private TimeSpan    _zoomInTimeSpan             = TimeSpan.FromMilliseconds(300);
        public TimeSpan     ZoomInTimeSpan              {
            get { return _zoomInTimeSpan; }
            set { _zoomInTimeSpan = value; }
        }

        private TimeSpan    _zoomOutTimeSpan            = TimeSpan.FromMilliseconds(200);
        public TimeSpan     ZoomOutTimeSpan             {
            get { return _zoomOutTimeSpan; }
            set { _zoomOutTimeSpan = value; }
        }

        /// <summary>
        /// Only None is added here. The Video, Audio, Image and PlexMC getters throw
        /// KeyNotFoundException until their setter has stored a value. The Mode setter ignores any
        /// mode that is absent or false.
        /// </summary>
        private Dictionary<PlayerModes, bool>   _modeAvailability           = new Dictionary<PlayerModes, bool>();

        public bool VideoEnabled                        {
            get { return _modeAvailability[PlayerModes.Video]; }
            set { _modeAvailability[PlayerModes.Video] = value; }
        }

        public bool AudioEnabled                        {
            get { return _modeAvailability[PlayerModes.Audio]; }
            set { _modeAvailability[PlayerModes.Audio] = value; }
        }

        public bool ImageEnabled                        {
            get { return _modeAvailability[PlayerModes.Image]; }
            set { _modeAvailability[PlayerModes.Image] = value; }
        }

        public bool PlexMCEnabled                        {
            get { return _modeAvailability[PlayerModes.PlexMC]; }
            set { _modeAvailability[PlayerModes.PlexMC] = value; }
        }

        private GlobalStatusBar     _status                 = new GlobalStatusBar();

        /// <summary>
        /// The view sliding out. It is kept so that a slide cut short by a new mode change can
        /// still hide it and clear its transform.
        /// </summary>
        private UserControl         _previousMain           = null;
        private UserControl         _currentMain            = null;
        private NoneMain            _mainNone               = new NoneMain();
        private AFakeMain           _mainAudio              = new AFakeMain();
        private IFakeMain           _mainImage              = new IFakeMain();
        /// <summary>
        /// Built in the constructor because it needs the core.
        /// </summary>
        private VSeriesMain         _mainVideoSeries        = null;
        private PlexMCMain          _mainPlexMC             = new PlexMCMain();

        /// <summary>
        /// Kept so the PlexMC closed handler can be detached when the mode leaves PlexMC or when
        /// PlexMC is entered again.
        /// </summary>
        private PlexMCMain.PlexMCClosedDelegate _plexMCClosedHandler = null;

        public UIMainManager(PlayerCore core, Panel container) {

            // Runs before the argument checks, so the XAML content exists even if the constructor
            // then throws ArgumentNullException.
            InitializeComponent();

            if (core == null) {
                throw new ArgumentNullException("core");
            }

            this.Core = core;

            if (container == null) {
                throw new ArgumentNullException("Container required to host UIMainManager");
            }

            container.Children.Add(this);

            _mainVideoSeries = new VSeriesMain(core);

            // None is always available, so falling back to None can never be refused by the Mode
            // setter.
            _modeAvailability.Add(PlayerModes.None, true);

            _status.SetValue(Grid.RowProperty, 1);
            Host.Children.Add(_status);

            // Storyboards in Slide find their targets by name ("xform1", "xform2") relative to
            // Host, so Host needs its own name scope.
            NameScope.SetNameScope(Host, new NameScope());

            // One translate transform is shared by whichever view slides in and another by
            // whichever slides out. Because of this, only one slide may run at a time.
            xform1 = new TranslateTransform(0, 0);
            Host.RegisterName("xform1", xform1);

            xform2 = new TranslateTransform(0, 0);
            Host.RegisterName("xform2", xform2);

            xform3 = new ScaleTransform(1, 1);
            Host.RegisterName("xform3", xform3);

            // Every view starts hidden; None is then shown directly, without a slide, as the start
            // state.
            AddMainElement(_mainNone);
            AddMainElement(_mainVideoSeries);
            AddMainElement(_mainAudio);
            AddMainElement(_mainImage);
            AddMainElement(_mainPlexMC);

            _currentMain            = _mainNone;
            _currentMain.Visibility = Visibility.Visible;

            // Reacts only to ServerAddress or License changes, compared without regard to case.
            // When connected, the none view shows connected status and the mode moves to the one
            // NextMode picks after None from the availability map; otherwise the mode returns to
            // None.
            this.Core.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e) {

                PlayerCore playerCore = sender as PlayerCore;

                if (playerCore == null) {
                    return;
                }

                if (e == null || string.IsNullOrEmpty(e.PropertyName)) {
                    return;
                }

                if (e.PropertyName.Equals("ServerAddress", StringComparison.OrdinalIgnoreCase) ||
                    e.PropertyName.Equals("License", StringComparison.OrdinalIgnoreCase)) {

                    if (playerCore.IsConnected) {
                        _mainNone.Status(true);
                        this.Mode = PlayerModes.None.NextMode(_modeAvailability);
                        return;
                    }

                    _mainNone.Status(false);
                    this.Mode = PlayerModes.None;
                }
            };

            _mainNone.SetValue(Grid.RowProperty, 0);
        }

        /// <summary>
        /// Hides the view, centres its transform origin and registers it under its Name in Host's
        /// scope. A second view with the same name would make RegisterName throw.
        /// </summary>
        private void AddMainElement(UserControl main) {

            main.Visibility             = Visibility.Hidden;
            main.RenderTransformOrigin  = new Point(0.5, 0.5);

            HostMain.Children.Add(main);
            Host.RegisterName(main.Name, main);
        }

        private void Host_SizeChanged(object sender, SizeChangedEventArgs e) {
        }

        private PlayerModes         _mode                   = PlayerModes.None;
        public  PlayerModes         Mode { 
            get { return _mode; }
            // Requests for an absent, disabled or current mode are ignored silently. Otherwise the
            // order is: cancel the running slide, leave PlexMC, store the mode, pick the view,
            // send events, then start the slide.
            protected set {
            
                if (!_modeAvailability.ContainsKey(value)) {
                    return;
                }

                if (!_modeAvailability[value]) {
                    return;
                }

                if (Mode == value) {
                    return;
                }

                // Detaching before Stop keeps a cut-short slide from running its completion, which
                // would speak the old mode or start PlexMC. For example, asking for Audio
                // mid-slide into Video hides the view sliding out, and the video view then slides
                // out in turn.
                if (_slideSB != null && _slideHandler != null) {
                    _slideSB.Completed   -= _slideHandler;
                    _slideSB.Stop();

                    if (_previousMain != null && _previousMain != _currentMain) {
                        _previousMain.Visibility      = Visibility.Hidden;
                        _previousMain.RenderTransform = null;
                    }

                    _slideSB    = null;
                    _slideHandler = null;
                }

                // Stops PlexMC and detaches its closed handler before leaving, so a later close
                // event cannot switch the mode again.
                if (_currentMain != null && _currentMain is PlexMCMain) {
                    LeaveMode_PlexMC();
                }

                Console.WriteLine("Mode: " + _mode.ToString() + " -> " + value.ToString());

                _mode           = value;
                _previousMain   = _currentMain;

                switch (_mode) {
                    
                    case PlayerModes.Video  : _currentMain = _mainVideoSeries;  break;
                    case PlayerModes.Audio  : _currentMain = _mainAudio;        break;
                    case PlayerModes.Image  : _currentMain = _mainImage;        break;
                    case PlayerModes.PlexMC : _currentMain = _mainPlexMC;       break;
                    default                 : _currentMain = _mainNone;         break;
                }

                if (_currentMain == null) {
                    return;
                }

                // Events go out before the slide starts. The view is reported as "Episode" while
                // the video program list is visible, "Series" otherwise, and empty for every other
                // mode.
                this.Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_MODE_CHANGED, _mode.ToString(), "");
                
                if (_currentMain == _mainVideoSeries) {
                    
                    if (_mainVideoSeries.ProgramListVisible) {
                        this.Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_VIEW_CHANGED, "Episode", "");
                    }
                    else {
                        this.Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_VIEW_CHANGED, "Series", "");
                    }
                }
                else {
                    this.Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_VIEW_CHANGED, "", "");
                }

                Console.WriteLine("Starting Slide...");

                // The completion clears the slide state, announces the mode by voice and, for
                // PlexMC, starts it only once the view is fully in place.
                Slide(_previousMain, _currentMain, delegate(object sender, EventArgs e) {

                    _slideSB      = null;
                    _slideHandler = null;

                    if (_currentMain != null) {
                    
                        if (_currentMain is NoneMain) {
                            Core.Speak("No mode");
                        }

                        if (_currentMain is AFakeMain) {
                            Core.Speak("Music mode");
                        }

                        if (_currentMain is IFakeMain) {
                            Core.Speak("Photo mode");
                        }

                        if (_currentMain is VSeriesMain) {
                            Core.Speak("Movie mode");
                        }

                        if (_currentMain is PlexMCMain) {
                            Core.Speak("Plex mode");
                            EnterMode_PlexMC();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing unless the current view is PlexMC; callers run it before _currentMain
        /// changes.
        /// </summary>
        private void LeaveMode_PlexMC() {

            PlexMCMain main = _currentMain as PlexMCMain;

            if (main == null) {
                return;
            }

            if (_plexMCClosedHandler != null) {
                main.OnPlexMCClosed -= _plexMCClosedHandler;
                _plexMCClosedHandler = null;
            }

            main.Stop();
        }

        /// <summary>
        /// Replaces any earlier closed handler, so only one is attached at a time. When PlexMC
        /// closes, the mode moves to the one after PlexMC. If Start throws, its message is shown as
        /// a notice and the mode stays PlexMC.
        /// </summary>
        private void EnterMode_PlexMC() {
            
            PlexMCMain main = _currentMain as  PlexMCMain;

            if (main == null) {
                return;
            }

            if (_plexMCClosedHandler != null) {
                main.OnPlexMCClosed -= _plexMCClosedHandler;
            }

            _plexMCClosedHandler = delegate() {
                this.Mode = this.Mode.NextMode(_modeAvailability);
            };

            main.OnPlexMCClosed += _plexMCClosedHandler;

            try {
                ((PlexMCMain)_currentMain).Start();
            }
            catch (Exception e) {
                this.Core.OverlayManager.Show_UserNotice1(
                    ResourceTool.GetURI(IconIDs.ICON_256_AGT_STOP),
                    e.Message);
            }
        }

        /// <summary>
        /// Both are non-null only while a slide runs. The Mode setter uses them to stop that slide
        /// and detach its completion.
        /// </summary>
        private Storyboard       _slideSB                   = null;
        private EventHandler     _slideHandler              = null;

        private TranslateTransform xform1;
        private TranslateTransform xform2;
        private ScaleTransform xform3;

        /// <summary>
        /// With an 800 px wide control, the new view's X goes from 800 to 0 and the old view's X
        /// goes from 0 to -800, each over SlideTimeSpan. Ratios of 0.2 speed up over the first 20%
        /// of the time and slow down over the last 20%. The completion hides the old view, clears
        /// its transform and then calls OnComplete.
        /// </summary>
        private void Slide(
            UserControl     oldMain,
            UserControl     newMain,
            EventHandler    OnComplete) {

            if (newMain == null) {
                return;
            }

            newMain.RenderTransform    = xform1;

            if (oldMain != null) {
                oldMain.RenderTransform    = xform2;
            }

            DoubleAnimation   SB_XSlideNew = new DoubleAnimation {
                    From     = this.ActualWidth,
                    To       = 0,
                    Duration = this.SlideTimeSpan};

            DoubleAnimation   SB_XSlideOld = new DoubleAnimation {
                    From     = 0,
                    To       = -this.ActualWidth,
                    Duration = this.SlideTimeSpan};
            
            Storyboard sb = new Storyboard {
                AccelerationRatio = 0.2,
                DecelerationRatio = 0.2
            };

            sb.Children.Add(SB_XSlideNew);
            sb.Children.Add(SB_XSlideOld);

            _slideHandler = delegate(object sender, EventArgs e) {

                if (oldMain != null) {
                    oldMain.Visibility = Visibility.Hidden;
                    oldMain.RenderTransform = null;
                }
                
                if (OnComplete != null) {
                    OnComplete(sender, e);
                }
            };

            sb.Completed += _slideHandler;

            Storyboard.SetTargetName(SB_XSlideNew,      "xform1");
            Storyboard.SetTargetProperty(SB_XSlideNew,  new PropertyPath(TranslateTransform.XProperty));

            Storyboard.SetTargetName(SB_XSlideOld,      "xform2");
            Storyboard.SetTargetProperty(SB_XSlideOld,  new PropertyPath(TranslateTransform.XProperty));

            // The new view must be visible before the animation begins, so it is seen moving in
            // from the right edge.
            newMain.Visibility  = Visibility.Visible;
            
            _slideSB               = sb;
            // Begins the storyboard as controllable with Host as the name-scope owner, so the
            // names resolve and the Mode setter's Stop takes effect.
            sb.Begin(this.Host, true);
        }

        /// <summary>
        /// Only valid messages for a key-down direction are acted on; other directions are ignored.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg) {

            if (actionReqMsg == null) {
                return;
            }

            if (!actionReqMsg.IsValid()) {
                return;
            }

            if (actionReqMsg.Direction != PlayerActionDirection.Down) {
                return;
            }

            if (actionReqMsg.Action == PlayerAction.Mode_Video ||
                actionReqMsg.Action == PlayerAction.Mode_Audio ||
                actionReqMsg.Action == PlayerAction.Mode_Image ||
                actionReqMsg.Action == PlayerAction.Mode_PlexMC ||
                actionReqMsg.Action == PlayerAction.Mode_Next) {

                // Mode actions count as handled even when refused. While disconnected they are
                // reported unsuccessful and change nothing.
                actionReqMsg.Handled = true;

                if (!Core.IsConnected) {
                    actionReqMsg.Success = false;
                    return;
                }
            }


            switch (actionReqMsg.Action) {
            
                // The setter may still ignore the request (unavailable or already current); the
                // action stays handled either way.
                case PlayerAction.Mode_Video:  this.Mode = PlayerModes.Video;  break;
                case PlayerAction.Mode_Audio:  this.Mode = PlayerModes.Audio;  break;
                case PlayerAction.Mode_Image:  this.Mode = PlayerModes.Image;  break;
                case PlayerAction.Mode_PlexMC: this.Mode = PlayerModes.PlexMC; break;

                case PlayerAction.Mode_Next: {
                    this.Mode = this.Mode.NextMode(_modeAvailability);
                    break;
                }
            }

            if (actionReqMsg.Handled) {
                return;
            }

            // Anything not yet handled is offered to the current view first, so a view can
            // override the actions below.
            IActionPerformer main = _currentMain as IActionPerformer;

            if (main != null) {
                main.PerformAction(actionReqMsg);
            }

            if (actionReqMsg.Handled) {
                return;
            }

            // Setup is consumed but not opened while a disc video import is running.
            if (actionReqMsg.Action == PlayerAction.Mode_Setup) {

                actionReqMsg.Handled = true;

                if (this.Core.ODVideoImport != null) {
                    return;
                }

                this.Core.DialogManager.Open_Setup();
                return;
            }
            
            if (actionReqMsg.Action == PlayerAction.Disc_Show_Automatic ||
                actionReqMsg.Action == PlayerAction.Disc_Show) {
                // During a running import, showing the disc opens the cancel dialog instead of
                // reading the drive.
                actionReqMsg.Handled = true;

                if (this.Core.ODVideoImport != null) {
                    this.Core.DialogManager.Open_Video_Disc_Cancel();
                    return;
                }

                this.Core.ODMonitor_Read();
            }

            switch (Mode) {
                case PlayerModes.Video: {

                    // In the series view, the program list is filtered to the selected series. Its
                    // completion callback is assigned before FilterBySeries changes. With exactly
                    // one program, the callback opens the action dialog for it; otherwise it marks
                    // the action handled and records the current view as previous.
                    if (actionReqMsg.Action == PlayerAction.Opt_Attach) {

                        if (_currentMain != _mainVideoSeries) {
                            break;
                        }

                        VSeries series = Core.VSeriesList.SelectedItem;

                        // Without a selected series, the action is consumed and nothing happens.
                        if (series == null) {
                            actionReqMsg.Handled = true;
                            break;
                        }

                        Core.VProgramList.PerformOnNextComplete = delegate() {

                            if (Core.VProgramList.Count == 1) {

                                VProgram prog = Core.VProgramList.SelectedItem;

                                if (prog != null) {
                                    Core.DialogManager.Open_Video_Action(prog);
                                }
                            }
                            else {
                                actionReqMsg.Handled = true;
                                _previousMain = _currentMain;
                            }
                        };

                        Core.VProgramList.FilterBySeries = series.Guid;

                        break;
                    }

                    if (actionReqMsg.Action != PlayerAction.Optical_Disc_Import) {
                        break;
                    }

                    actionReqMsg.Handled = true;

                    if (Mode == PlayerModes.None) {
                        return;
                    }

                    // A disc offered in video mode opens the disc dialog (play or eject). The disc is
                    // ejected if no dialog opens or the dialog closes without success.
                    UIDVDisc disc = this.Core.DialogManager.Open_Video_Disc(actionReqMsg.Data as OpticalDiscInfo) as UIDVDisc;

                    if (disc == null) {
                        this.Core.ODMonitor.Eject();
                        return;
                    }

                    disc.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data) {
                        if (!success) {
                            this.Core.ODMonitor.Eject();
                        }
                    };

                    break;
                }

                default: break;
            }

            // A disc no mode accepted is offered in video mode (interrupt mode), or else rejected
            // with a notice and ejected.
            if (actionReqMsg.Action == PlayerAction.Optical_Disc_Import) {

                // Already taken by a view or by the video case above, so nothing more is needed.
                if (actionReqMsg.Handled) {
                    return;
                }

                actionReqMsg.Handled = true;

                // With interrupt mode on, the disc interrupts the current mode: video mode takes
                // over and the disc is offered again there.
                if (this.Core.Config.DiscInterruptMode) {
                    // The setter may refuse video mode, so the mode is checked again. If video
                    // mode is now active, the message is reset and processed again; the video case
                    // then marks it handled, so this branch is not reached a second time.
                    this.Mode = PlayerModes.Video;

                    if (Mode == PlayerModes.Video) {
                        actionReqMsg.Handled = false;
                        PerformAction(actionReqMsg);
                        return;
                    }
                }

                // No mode took the disc, so the user is told and the disc is ejected.
                this.Core.OverlayManager.Show_UserNotice2(
                    ResourceTool.GetURI(IconIDs.ICON_256_AGT_STOP), 
                    "Disc Rejected",
                    "Not in correct mode.");

                this.Core.ODMonitor.Eject();
                return;
            }

            if (actionReqMsg.Handled) {
                return;
            }
        }
    }
}
