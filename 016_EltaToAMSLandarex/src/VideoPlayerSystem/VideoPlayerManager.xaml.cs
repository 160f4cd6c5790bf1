/*
 * Hosts a full-screen curtain control that fades in over a container while a video is prepared,
 * then hands playback to one of several player wrappers. Open resolves a program guid through the
 * server's MiscData service to a media file, mounts .udf and .iso images, fills StartParameters
 * from Core.Config and picks a wrapper. OpenDisc does the same for a file already on a disc drive
 * and locks that drive. Both do their work on a BackgroundWorker and report failures on the UI
 * thread by hiding the curtain and showing a notice. Assigning Wrapper wires the wrapper's
 * OnClosed to _wrapper_OnClosed, which undoes the session, and PerformAction forwards action
 * requests to the wrapper under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Net;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Alvotor.AppCtrl.ArcsoftTMT;
using Alvotor.AppCtrl.DVDFabPlayer;
using Alvotor.AppCtrl.MediaPlayerClassic;
using Alvotor.AppCtrl.VirtualCloneDrive;
using Alvotor.Bluray;
using Alvotor.Utilities.Extensions;
using Alvotor.Win32;
using Alvotor.Win32.Mouse;
using Alvotor.Win32.OpticalDrive;
using Alvotor.WPF;
using EvneRex;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent.Video.Editor;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Storage;
using EltaTo.SNEBS;
using EltaTo.AMS.Landarex.Core;

namespace EltaTo.AMS.Landarex.VideoPlayerSystem
{
    public partial class VideoPlayerManager : UserControl, IActionPerformer
    {
        #region Properties
        /// <summary>
        /// Set once by the constructor, which throws on null, so it is never null afterwards. Every
        /// method here takes its configuration, server address, event client and overlays from it.
        /// </summary>
        public PlayerCore Core { get; private set; }

        /// <summary>
        /// Guards the Wrapper setter and the calls PerformAction makes on the wrapper. The setter
        /// runs on the BackgroundWorker thread and from _wrapper_OnClosed, while actions arrive
        /// from elsewhere.
        /// </summary>
        private object _wrapperLocker = new object();
        /// <summary>
        /// Setting it first removes the window hook of the previous wrapper, then stores the new
        /// value. A null value stops there, and a non-null value is wired up only once the Loaded
        /// handler has set _hwndsource.
        /// </summary>
        public IActionPerformer Wrapper
        {
            get { return _wrapper; }
            private set
            {
                lock (_wrapperLocker)
                {
                    if (_hook != null)
                    {
                        _hwndsource.RemoveHook(_hook);
                    }

                    _hook = null;
                    _wrapper = value;

                    if (_wrapper == null)
                    {
                        return;
                    }

                    // Before Loaded has run, the wrapper is stored but gets neither the OnClosed
                    // subscription nor the hook, so _wrapper_OnClosed is not called for it.
                    if (_hwndsource == null)
                    {
                        return;
                    }

                    // Parks the mouse pointer at the bottom-left corner of the primary screen, at
                    // (0, PrimaryScreenHeight), whenever a new wrapper is wired.
                    MousePositionTool.SetPosition(0.0, SystemParameters.PrimaryScreenHeight);

                    if (_wrapper is VideoPlayerWrapper)
                    {
                        VideoPlayerWrapper vWrapper = ((VideoPlayerWrapper)_wrapper);
                        vWrapper.OnClosed += _wrapper_OnClosed;

                        // VideoPlayerWrapper receives the host window's messages through its
                        // WndProc. The hook is kept in _hook so the next assignment, including the
                        // null set by _wrapper_OnClosed, can remove it.
                        _hook = new HwndSourceHook(vWrapper.WndProc);
                        _hwndsource.AddHook(_hook);
                    }

                    if (_wrapper is MediaPlayerClassicWrapper)
                    {
                        ((MediaPlayerClassicWrapper)_wrapper).OnClosed += _wrapper_OnClosed;
                    }

                    if (_wrapper is DVDFabPlayerWrapper)
                    {
                        ((DVDFabPlayerWrapper)_wrapper).OnClosed += _wrapper_OnClosed;
                    }

                    if (_wrapper is ArcsoftTMTWrapper)
                    {
                        ArcsoftTMTWrapper awrap = ((ArcsoftTMTWrapper)_wrapper);
                        awrap.OnClosed += _wrapper_OnClosed;

                        // One-shot timer: after 3 seconds (3000 ms) it stops itself and calls
                        // Maximize. Elapsed runs on a thread-pool thread, so the setter returns
                        // without waiting and Maximize does not run on the UI thread.
                        System.Timers.Timer maximizeTimer = new System.Timers.Timer();
                        maximizeTimer.Interval = TimeSpan.FromSeconds(3).TotalMilliseconds;
                        maximizeTimer.Elapsed += (sender, e) =>
                        {
                            maximizeTimer.Stop();
                            awrap.Maximize();
                        };
                        maximizeTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a program guid to the time WasRecentlyStarted last recorded it. Only that method
        /// reads or writes it.
        /// </summary>
        private Dictionary<Guid, DateTime> _recentlyStarted = new Dictionary<Guid, DateTime>();
        /// <summary>
        /// Returns true if programGuid was recorded within the last olderThan; otherwise it records
        /// it now and returns false. Expired entries are pruned first, so an old entry counts as
        /// absent and is replaced. With olderThan 30 s: a first call at t=0 stores G and returns
        /// false. A call at t=20 finds G and returns true without refreshing its time. A call at
        /// t=45 removes G (0 &lt; cutoff 15), stores G at 45 and returns false.
        /// </summary>
        protected bool WasRecentlyStarted(Guid programGuid, TimeSpan olderThan)
        {
            // Clean
            foreach (Guid key in _recentlyStarted.Keys.ToList())
            {
                // The cutoff is taken from the current time for each key. An entry exactly at the
                // cutoff is not older, so it is kept.
                var cutoff = DateTime.Now.Subtract(olderThan);
                if (_recentlyStarted.ContainsKey(key) && _recentlyStarted[key] < cutoff)
                {
                    _recentlyStarted.Remove(key);
                }
            }

            if (_recentlyStarted.ContainsKey(programGuid))
            {
                return true;
            }
            else
            {
                _recentlyStarted.Add(programGuid, DateTime.Now);
            }

            return false;
        }

        /// <summary>
        /// True only for the auto-detected versions TMT30, TMT50 and TMT53. AutoDetect runs again
        /// for each comparison, up to three times per read.
        /// </summary>
        public bool IsArcsoftAvailable
        {
            get
            {
                return ((ArcsoftTMTVersionHelper.AutoDetect() == ArcsoftTMTVersion.TMT30) ||
                        (ArcsoftTMTVersionHelper.AutoDetect() == ArcsoftTMTVersion.TMT50) ||
                        (ArcsoftTMTVersionHelper.AutoDetect() == ArcsoftTMTVersion.TMT53));
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Looks for Curtain.jpg, .png, .gif and then .bmp, first in imageUserLocation and then in
        /// imageLocation, and shows the first existing file in imgEnjoyTheShow. A user file
        /// therefore wins over an installed one. It returns with no change when imageLocation is
        /// null or does not exist; when no file is found or decoding fails, the previous image
        /// stays.
        /// </summary>
        private void Curtain_Load(DirectoryInfo imageLocation, DirectoryInfo imageUserLocation)
        {
            if (imageLocation == null)
            {
                return;
            }

            if (!imageLocation.Exists)
            {
                return;
            }

            var curtainFile = imageUserLocation.GetFileInfo("Curtain.jpg");
            if (!curtainFile.Exists)
            {
                curtainFile = imageUserLocation.GetFileInfo("Curtain.png");
            }
            if (!curtainFile.Exists)
            {
                curtainFile = imageUserLocation.GetFileInfo("Curtain.gif");
            }
            if (!curtainFile.Exists)
            {
                curtainFile = imageUserLocation.GetFileInfo("Curtain.bmp");
            }
            if (!curtainFile.Exists)
            {
                curtainFile = imageLocation.GetFileInfo("Curtain.jpg");
            }
            if (!curtainFile.Exists)
            {
                curtainFile = imageLocation.GetFileInfo("Curtain.png");
            }
            if (!curtainFile.Exists)
            {
                curtainFile = imageLocation.GetFileInfo("Curtain.gif");
            }
            if (!curtainFile.Exists)
            {
                curtainFile = imageLocation.GetFileInfo("Curtain.bmp");
            }

            if (curtainFile.Exists)
            {
                try
                {
                    // The file is copied into memory and decoded with OnLoad, which reads all
                    // pixels at EndInit. Both streams can then be disposed at once and no handle
                    // stays open on the file, so RefreshCurtain can load a replaced file.
                    using (FileStream fs = new FileStream(curtainFile.FullName, FileMode.Open, FileAccess.Read))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        fs.CopyTo(ms);
                        ms.Position = 0;

                        BitmapImage bmp = new BitmapImage();
                        bmp.BeginInit();
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.StreamSource = ms;
                        bmp.EndInit();

                        imgEnjoyTheShow.Source = bmp;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public TimeSpan ShowTimeSpan
        {
            get { return _showTimeSpan; }
            set { _showTimeSpan = value; }
        }
        /// <summary>
        /// Fades the control in from opacity 0 to 1 over ShowTimeSpan and makes the control and the
        /// curtain image visible. It returns false and changes nothing when the control is already
        /// visible, so a second call does not restart the fade.
        /// </summary>
        private bool Show()
        {
            if (Visibility == System.Windows.Visibility.Visible)
            {
                return false;
            }

            DoubleAnimation showAnimation = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = ShowTimeSpan
            };

            Storyboard sb = new Storyboard() { Children = { showAnimation } };
            sb.Completed += (sender, e) =>
            {
            };

            // The animation targets this control by Name, which the Loaded handler registers in
            // the control's own NameScope. sb.Begin(this) resolves the name there, so Show needs
            // the control to have been loaded.
            Storyboard.SetTargetName(showAnimation, Name);
            Storyboard.SetTargetProperty(showAnimation, new PropertyPath(OpacityProperty));

            // Opacity is set to 0 before the control becomes visible, so no frame is drawn at full
            // opacity before the animation starts.
            this.Opacity = 0;
            Visibility = System.Windows.Visibility.Visible;
            imgEnjoyTheShow.Visibility = System.Windows.Visibility.Visible;

            sb.Begin(this);

            return true;
        }

        public TimeSpan HideTimeSpan
        {
            get { return _hideTimeSpan; }
            set { _hideTimeSpan = value; }
        }
        /// <summary>
        /// Fades from opacity 1 to 0 over HideTimeSpan and collapses the control only when the
        /// storyboard completes. The fade starts at 1 whatever the current opacity is.
        /// </summary>
        protected void Hide()
        {
            DoubleAnimation hideAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = HideTimeSpan
            };

            Storyboard sb = new Storyboard() { Children = { hideAnimation } };
            sb.Completed += (sender, e) =>
            {
                // Collapsing here rather than before Begin keeps the control visible for the whole
                // fade. Afterwards Show's visibility check lets the next session fade in again.
                Visibility = System.Windows.Visibility.Collapsed;
            };

            Storyboard.SetTargetName(hideAnimation, Name);
            Storyboard.SetTargetProperty(hideAnimation, new PropertyPath(OpacityProperty));

            sb.Begin(this);
        }
        #endregion Methods

        #region Data
        private IActionPerformer _wrapper;
        /// <summary>
        /// True while the current session came from OpenDisc. _wrapper_OnClosed reads it to decide
        /// whether to unlock and eject the drive.
        /// </summary>
        private bool _playingDisc;
        /// <summary>
        /// Window source of the host window, set in the Loaded handler. While it is null the
        /// Wrapper setter stores a wrapper without wiring it.
        /// </summary>
        private HwndSource _hwndsource;
        /// <summary>
        /// Hook currently added to _hwndsource for a VideoPlayerWrapper, or null.
        /// </summary>
        private HwndSourceHook _hook;
        /// <summary>
        /// Defaults are a 2 s fade-in and a 250 ms fade-out.
        /// </summary>
        private TimeSpan _showTimeSpan = TimeSpan.FromSeconds(2.0);
        private TimeSpan _hideTimeSpan = TimeSpan.FromMilliseconds(250);
        #endregion Data

        #region Event handling and delegates
        /// <summary>
        /// Creates the control collapsed, requires a core and a container, adds itself to the
        /// container's children and loads the curtain image at once. A null core throws before
        /// anything else happens; a null container throws after Core is set.
        /// </summary>
        public VideoPlayerManager(PlayerCore core, Panel container)
        {
            InitializeComponent();
            Visibility = System.Windows.Visibility.Collapsed;

            if (core == null)
            {
                throw new ArgumentNullException("core");
            }
            Core = core;

            if (container == null)
            {
                throw new ArgumentNullException("Container required to host VPMainManager");
            }
            container.Children.Add(this);

            Curtain_Load(core.InstallLocation, core.UserSpecificDataLocation);

            this.Loaded += (sender, e) =>
            {
                // A fresh NameScope holding this control's own name lets the Show and Hide
                // storyboards find it by Name. The HwndSource exists only once the control sits in
                // a window's visual tree, so it is fetched here and not in the constructor.
                NameScope.SetNameScope(this, new NameScope());
                this.RegisterName(this.Name, this);

                _hwndsource = PresentationSource.FromVisual(this) as HwndSource;
            };
        }

        /// <summary>
        /// Hands the settings setup keeps for ArcSoft TMT to TMT's own settings file before it
        /// starts: its defaults (ArcsoftResetConfiguration), the audio mode and 3D settings
        /// (ArcsoftMaintainConfiguration), and the drive that holds the file to play.
        /// </summary>
        private void Arcsoft_ApplySettings(FileInfo file)
        {
            ArcsoftTMTSettings settings = new ArcsoftTMTSettings(ArcsoftTMTVersionHelper.AutoDetect());
            // When settings.Exists is false, nothing is reset, changed or saved.
            if (!settings.Exists)
            {
                return;
            }

            if (Core.Config.ArcsoftResetConfiguration)
            {
                settings.ResetDefaults();
            }

            if (Core.Config.ArcsoftMaintainConfiguration)
            {
                settings.Audio = Core.Config.ArcsoftAudioMode;
                settings.ThreeD = Core.Config.Arcsoft3DConfiguration;
            }

            // The drive is the root of the file path. For a mounted image's E:\BDMV\INDEX.BDMV
            // that is E:\. Save then writes this together with the reset and copied values above.
            settings.DefaultDrive(new DriveInfo(Path.GetPathRoot(file.FullName)));
            settings.Save();
        }

        /// <summary>
        /// Starts playback of a library program identified by startParameters.ProgramGuid. A null
        /// argument or Guid.Empty returns without showing anything. Otherwise the curtain is shown
        /// at once, and the server lookup, mounting and wrapper choice run on a BackgroundWorker. A
        /// successful start leaves the curtain shown; an exception in the worker becomes an error
        /// notice.
        /// </summary>
        public void Open(StartParameters startParameters)
        {
            // Cleared before the guards, so _wrapper_OnClosed does not unlock or eject a drive for
            // a file session, even when this call returns early.
            _playingDisc = false;
            if (startParameters == null)
            {
                return;
            }

            if (startParameters.ProgramGuid.Equals(Guid.Empty))
            {
                return;
            }
            // Copies the settings the wrappers need onto startParameters on the calling thread,
            // before the worker starts.
            startParameters.ScreensaverDelay = Core.Config.ScreenSaverDelayForVideoEngine;
            startParameters.ScreensaverUseCoverArtCache = Core.Config.ScreenSaverUseCoverArtCache;
            startParameters.ShowFullReleaseDate = Core.Config.UIDisplay_ShowFullReleaseDate;
            startParameters.ServerAddress = Core.ServerAddress;
            // Setup's Blu-ray choice: without a Blu-ray capable built-in engine, ArcSoft TMT plays
            // Blu-rays where it is installed.
            startParameters.BlurayPreferArcsoft = !Core.Config.VideoEngine_BlurayCapable;

            // The result is ignored: loading goes ahead even when the curtain was already visible.
            Show();

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, args) =>
            {
                // A null result means success to RunWorkerCompleted; any caught exception replaces
                // it.
                args.Result = null;

                // Checked once per Open. mpc_BDInstalled also gates the DVD and plain-file
                // MediaPlayerClassicWrapper branches below.
                Boolean mpc_BDInstalled = MPCVersionHelper.IsInstalled();
                Boolean dvdfab_Installed = DVDFabPlayerVersionHelper.IsInstalled();

                try
                {
                    // Retrieve VP
                    {
                        // A new client is created per call and closed in the finally block in
                        // either case. A faulted channel is aborted instead, because closing a
                        // faulted WCF channel throws.
                        MiscDataContractClient client = new MiscDataContractClient(AMSServerAddress.Binding(), Core.ServerAddress.SvcEP_MiscData());
                        try
                        {
                            startParameters.VMediumEnvelope = client.GetVMediumEnvelopeFromProgram(startParameters.ProgramGuid);

                            // A missing envelope or a missing primary program ends the worker with
                            // an exception, which becomes the error notice.
                            if (startParameters.VMediumEnvelope == null)
                            {
                                throw new ArgumentNullException("Medium could not be found");
                            }

                            if (startParameters.VMediumEnvelope.PrimaryVProgram == null)
                            {
                                throw new ArgumentNullException("VMedium has no Program");
                            }
                            startParameters.VMediumEnvelope.FindProgram(startParameters.ProgramGuid);
                        }
                        finally
                        {
                            if (client.State == CommunicationState.Faulted)
                            {
                                client.Abort();
                            }
                            else
                            {
                                client.Close();
                            }
                        }
                    }

                    // Retrieve F
                    FileInfo f = MediumLocation(System.Net.IPAddress.Parse(Core.ServerAddress.IPAddress),
                                                startParameters.VMediumEnvelope.PrimaryVProgram.Location);

                    // MediumLocation returns null for missing or invalid location data.
                    // IPAddress.Parse throws on malformed server address text, which also ends in
                    // the error notice.
                    if (f == null)
                    {
                        throw new ArgumentNullException("Unable to find media file (null)");
                    }

                    // A file not visible yet may sit on a share that needs credentials. The
                    // storage location is authenticated for the file's directory, and ReallyExists
                    // then checks the file again.
                    if (!f.Exists)
                    {
                        StorageLocation.Authenticate(startParameters.VMediumEnvelope.PrimaryVProgram.Location.StorageLocation, f.Directory);
                    }

                    if (!f.ReallyExists())
                    {
                        throw new ArgumentNullException("Unable to find media file (exists)");
                    }

                    // The extension alone chooses the path, compared case-insensitively: .udf is
                    // treated as a Blu-ray image and .iso as a DVD image. Any other extension is
                    // played as a file.
                    Boolean sourceIsBD = (f.Extension.Equals(".UDF", StringComparison.OrdinalIgnoreCase));
                    Boolean sourceIsDVD = (f.Extension.Equals(".ISO", StringComparison.OrdinalIgnoreCase));

                    // Image?
                    if (sourceIsBD || sourceIsDVD)
                    {
                        DirectoryInfo image = null;
                        // VirtualCloneDriveDevice mounts the image when it is enabled, otherwise
                        // DaemonToolsDevice does. Any exception from either is swallowed and shows
                        // up below as a null image.
                        try
                        {
                            VirtualCloneDriveDevice vcd = new VirtualCloneDriveDevice();

                            if (vcd.Enabled())
                            {
                                image = vcd.Mount(f);
                            }
                            else
                            {
                                image = new DaemonToolsDevice().Mount(f);
                            }
                        }
                        catch
                        {
                        }

                        if (image == null)
                        {
                            throw new ArgumentNullException("Unable to mount " + f.ExtensionWithoutDot() + " image");
                        }

                        if (sourceIsBD)
                        {
                            // The entry file inside the mounted image replaces f, so every wrapper
                            // below receives INDEX.BDMV rather than the .udf image. An image
                            // without that file is rejected.
                            f = image.GetFileInfo(@"\BDMV\INDEX.BDMV");
                            if (!f.Exists)
                            {
                                throw new ArgumentNullException("UDF image is NOT a BD");
                            }

                            startParameters.File = f;
                            // The Blu-ray rendering paths and playlist threshold come from config.
                            // AudioRenderingPaths is cleared first, so exactly one audio path is
                            // passed on.
                            startParameters.VideoRenderingPath = Core.Config.VideoEngine_BDVideoPath;
                            startParameters.AudioRenderingPaths.Clear();
                            startParameters.AudioRenderingPaths.Add(Core.Config.VideoEngine_BDAudioPath);
                            startParameters.BlurayPlayListThreshold = Core.Config.VideoEngine_BlurayPlayListThreshold;
                        }
                        else
                        {
                            // A DVD image must contain VIDEO_TS.IFO, which then replaces f. It
                            // gets the DVD paths, again with exactly one audio path and no
                            // playlist threshold.
                            f = image.GetFileInfo(@"\VIDEO_TS\VIDEO_TS.IFO");
                            if (!f.Exists)
                            {
                                throw new ArgumentNullException("ISO image is NOT a DVD");
                            }

                            startParameters.File = f;
                            startParameters.VideoRenderingPath = Core.Config.VideoEngine_DVDVideoPath;
                            startParameters.AudioRenderingPaths.Clear();
                            startParameters.AudioRenderingPaths.Add(Core.Config.VideoEngine_DVDAudioPath);
                        }

                        // Blu-ray engine priority: Arcsoft when available and preferred, then
                        // DVDFab, then MPC when enabled for BD, then MPC for 4K programs, and
                        // finally the built-in engine. A DVD goes to MPC when enabled for DVD,
                        // else to the built-in engine.
                        if (sourceIsBD && IsArcsoftAvailable && startParameters.BlurayPreferArcsoft)
                        {
                            // Settings are saved before ArcsoftTMTWrapper is built from the entry
                            // file and the configured initial play command delay.
                            Arcsoft_ApplySettings(f);
                            Wrapper = new ArcsoftTMTWrapper(f, Core.Config.ArcsoftInitialPlayCommandDelay);

                            if ((startParameters != null) &&
                                (startParameters.VMediumEnvelope != null))
                            {
                                // Only this branch of Open announces the session. It sends the
                                // primary program guid, then the medium guid and TitleDisplay
                                // joined by '|', for example 'guid|Title'. _wrapper_OnClosed later
                                // sends both events with empty strings.
                                Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_PROGRAM_CHANGED, startParameters.VMediumEnvelope.PrimaryVProgramGuid.ToString(), "");

                                if (startParameters.VMediumEnvelope.Medium != null)
                                {
                                    Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, startParameters.VMediumEnvelope.Medium.Guid.ToString() + "|" + startParameters.VMediumEnvelope.Medium.TitleDisplay, "");
                                }
                            }

                        }
                        else if (sourceIsBD && dvdfab_Installed)
                        {
                            Wrapper = new DVDFabPlayerWrapper(f, 6, startParameters);
                        }
                        else if (sourceIsBD && mpc_BDInstalled && Core.Config.VideoEngine_MPC_PlayBD)
                        {
                            Wrapper = new MediaPlayerClassicWrapper(f, 0, startParameters);
                        }
                        else if (sourceIsBD && startParameters.VMediumEnvelope.PrimaryVProgram.Is4K)
                        {
                            // Reached for a 4K Blu-ray program when no branch above matched.
                            // Unlike the branch above, it checks neither mpc_BDInstalled nor
                            // VideoEngine_MPC_PlayBD.
                            Wrapper = new MediaPlayerClassicWrapper(f, 0, startParameters);
                        }
                        else if (sourceIsDVD && mpc_BDInstalled && Core.Config.VideoEngine_MPC_PlayDVD)
                        {
                            Wrapper = new MediaPlayerClassicWrapper(f, 0, startParameters);
                        }
                        else
                        {
                            if (sourceIsDVD)
                            {
                                // For a DVD on the built-in engine with no start bookmark,
                                // starting the same program again within 30 seconds clears
                                // TryToPlayMovie. The first call records the program, so opening
                                // the same DVD program twice 10 s apart sets TryToPlayMovie to
                                // false on the second start.
                                if (startParameters.TryToPlayMovie && (startParameters.StartBookmark == null))
                                {
                                    if (WasRecentlyStarted(startParameters.VMediumEnvelope.PrimaryVProgramGuid, TimeSpan.FromSeconds(30)))
                                    {
                                        startParameters.TryToPlayMovie = false;
                                    }
                                }
                            }

                            // The built-in engine takes the Engine folder under InstallLocation
                            // and the user data folder, plus the underscan, fullscreen and serial
                            // values from Core, along with the prepared startParameters.
                            Wrapper = new VideoPlayerWrapper(Core,
                                                             Core.InstallLocation.GetDirectoryInfo("Engine"),
                                                             Core.UserSpecificDataLocation,
                                                             Core.Config.VideoUnderscanInset,
                                                             Core.FullscreenTool.Fullscreen,
                                                             Core.SnebsClient.SwSerialNo,
                                                             startParameters);
                        }
                    }
                    else if (f.Extension.Equals(".MP4", StringComparison.OrdinalIgnoreCase) ||
                             f.Extension.Equals(".MKV", StringComparison.OrdinalIgnoreCase) ||
                             f.Extension.Equals(".AVC", StringComparison.OrdinalIgnoreCase))
                    {
                        // .mp4, .mkv and .avc files use the AVC rendering paths, and other
                        // extensions below use the generic file paths. Both go to
                        // MediaPlayerClassicWrapper only when it is installed and
                        // VideoEngine_MPC_PlayFile is set.
                        startParameters.File = f;
                        startParameters.VideoRenderingPath = Core.Config.VideoEngine_AVCVideoPath;
                        startParameters.AudioRenderingPaths.Clear();
                        startParameters.AudioRenderingPaths.Add(Core.Config.VideoEngine_AVCAudioPath);

                        if (mpc_BDInstalled && Core.Config.VideoEngine_MPC_PlayFile)
                        {
                            Wrapper = new MediaPlayerClassicWrapper(f, 0, startParameters);
                        }
                        else
                        {
                            Wrapper = new VideoPlayerWrapper(Core,
                                                             Core.InstallLocation.GetDirectoryInfo("Engine"),
                                                             Core.UserSpecificDataLocation,
                                                             Core.Config.VideoUnderscanInset,
                                                             Core.FullscreenTool.Fullscreen,
                                                             Core.SnebsClient.SwSerialNo,
                                                             startParameters);
                        }
                    }
                    else    // Unsupported type so far
                    {
                        startParameters.File = f;
                        startParameters.VideoRenderingPath = Core.Config.VideoEngine_FileVideoPath;
                        startParameters.AudioRenderingPaths.Clear();
                        startParameters.AudioRenderingPaths.Add(Core.Config.VideoEngine_FileAudioPath);

                        if (mpc_BDInstalled && Core.Config.VideoEngine_MPC_PlayFile)
                        {
                            Wrapper = new MediaPlayerClassicWrapper(f, 0, startParameters);
                        }
                        else
                        {
                            Wrapper = new VideoPlayerWrapper(Core,
                                                             Core.InstallLocation.GetDirectoryInfo("Engine"),
                                                             Core.UserSpecificDataLocation,
                                                             Core.Config.VideoUnderscanInset,
                                                             Core.FullscreenTool.Fullscreen,
                                                             Core.SnebsClient.SwSerialNo,
                                                             startParameters);
                        }
                    }

                    // Set BORS
                    {
                        // Stamps BORS with the current time once a wrapper exists. A failure here
                        // is ignored, because playback has already started.
                        try
                        {
                            EditVideoAgent<VProgram> vp_a = Core.GetAgent_EditVideo<VProgram>();
                            vp_a.StartEdit(new List<Guid>() { startParameters.ProgramGuid },
                                           setBORS: DateTime.Now);
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Stored as the result instead of being rethrown, so RunWorkerCompleted reads
                    // it from args.Result and not from args.Error.
                    args.Result = ex;
                }
            };
            // BackgroundWorker raises RunWorkerCompleted on the starting thread when that thread
            // has a synchronization context, here the UI dispatcher. Hide and the overlay can
            // therefore touch UI elements.
            bw.RunWorkerCompleted += (sender, args) =>
            {
                try
                {
                    Exception ex = args.Result as Exception;
                    if (ex == null)
                    {
                        // On success the curtain stays shown; _wrapper_OnClosed hides it when the
                        // wrapper closes.
                        return;
                    }

                    Hide();

                    Core.OverlayManager.Show_UserNotice2(ResourceTool.GetURI(IconIDs.ICON_256_AGT_ACTION_FAIL),
                                                         "Error loading media",
                                                         ex.Message);
                }
                catch
                {
                }
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Plays a file already on a disc drive, given in startParameters.File, with no server
        /// lookup or mounting. A .bdmv file goes to ArcsoftTMTWrapper when available and preferred,
        /// otherwise to the built-in engine. A .ifo file always goes to the built-in engine, and
        /// other extensions fail. Once a wrapper is set, the drive is locked, and _playingDisc
        /// makes _wrapper_OnClosed unlock and eject it.
        /// </summary>
        public void OpenDisc(StartParameters startParameters)
        {
            _playingDisc = true;
            if (startParameters == null)
            {
                return;
            }

            startParameters.ScreensaverDelay = Core.Config.ScreenSaverDelayForVideoEngine;
            startParameters.ScreensaverUseCoverArtCache = Core.Config.ScreenSaverUseCoverArtCache;
            startParameters.ShowFullReleaseDate = Core.Config.UIDisplay_ShowFullReleaseDate;
            startParameters.ServerAddress = Core.ServerAddress;
            // Setup's Blu-ray choice: without a Blu-ray capable built-in engine, ArcSoft TMT plays
            // Blu-rays where it is installed.
            startParameters.BlurayPreferArcsoft = !Core.Config.VideoEngine_BlurayCapable;

            Show();

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, args) =>
            {
                args.Result = null;

                try
                {
                    bool capable3D = Core.Config.Hardware_3DCapable;

                    #region Prepare
                    // Unlike Open there is no guid check; a null or missing file ends the worker
                    // with an error notice.
                    if (startParameters.File == null ||
                        !startParameters.File.Exists)
                    {
                        throw new ArgumentNullException("Unable to find media file");
                    }
                    #endregion Prepare

                    #region BLURAY
                    if (startParameters.File.Extension.Equals(".BDMV", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            Alvotor.Bluray.Elements.OutputMode prefOutput = Reader.IndexFile(startParameters.File).AppInfo.InitialOutputModePreference;
                        }
                        catch
                        {
                        }

                        if (IsArcsoftAvailable && startParameters.BlurayPreferArcsoft)
                        {
                            Arcsoft_ApplySettings(startParameters.File);
                            Wrapper = new ArcsoftTMTWrapper(startParameters.File, Core.Config.ArcsoftInitialPlayCommandDelay);

                            if ((Wrapper != null) &&
                                (startParameters != null) &&
                                (startParameters.VMediumEnvelope != null))
                            {
                                Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_PROGRAM_CHANGED, startParameters.VMediumEnvelope.PrimaryVProgramGuid.ToString(), "");

                                if (startParameters.VMediumEnvelope.Medium != null)
                                {
                                    Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, startParameters.VMediumEnvelope.Medium.Guid.ToString() + "|" + startParameters.VMediumEnvelope.Medium.TitleDisplay, "");
                                }
                            }
                        }
                        else
                        {
                            // The built-in Blu-ray path gets the same config values as a mounted
                            // .udf image in Open.
                            startParameters.BlurayPlayListThreshold = Core.Config.VideoEngine_BlurayPlayListThreshold;
                            startParameters.VideoRenderingPath = Core.Config.VideoEngine_BDVideoPath;
                            startParameters.AudioRenderingPaths.Clear();
                            startParameters.AudioRenderingPaths.Add(Core.Config.VideoEngine_BDAudioPath);

                            Wrapper = new VideoPlayerWrapper(Core,
                                                             Core.InstallLocation.GetDirectoryInfo("Engine"),
                                                             Core.UserSpecificDataLocation,
                                                             Core.Config.VideoUnderscanInset,
                                                             Core.FullscreenTool.Fullscreen,
                                                             Core.SnebsClient.SwSerialNo,
                                                             startParameters);
                        }
                    }
                    #endregion BLURAY
                    #region DVD
                    else if (startParameters.File.Extension.Equals(".IFO", StringComparison.OrdinalIgnoreCase))
                    {
                        startParameters.VideoRenderingPath = Core.Config.VideoEngine_DVDVideoPath;
                        startParameters.AudioRenderingPaths.Clear();
                        startParameters.AudioRenderingPaths.Add(Core.Config.VideoEngine_DVDAudioPath);

                        Wrapper = new VideoPlayerWrapper(Core,
                                                         Core.InstallLocation.GetDirectoryInfo("Engine"),
                                                         Core.UserSpecificDataLocation,
                                                         Core.Config.VideoUnderscanInset,
                                                         Core.FullscreenTool.Fullscreen,
                                                         Core.SnebsClient.SwSerialNo,
                                                         startParameters);
                    }
                    #endregion DVD
                    else
                    {
                        throw new ArgumentNullException("Unable to play disc");
                    }

                    if ((Wrapper != null) &&
                        (startParameters != null))
                    {
                        try
                        {
                            // Locks the drive given by the file's root, for example D:\ for
                            // D:\BDMV\INDEX.BDMV. A lock failure does not stop playback.
                            OpticalDriveTool.Lock(new DriveInfo(Path.GetPathRoot(startParameters.File.FullName)));
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    args.Result = ex;
                }
            };
            // Reports errors the same way as Open: the curtain hides and a notice shows the
            // exception message.
            bw.RunWorkerCompleted += (sender, args) =>
            {
                try
                {
                    Exception ex = args.Result as Exception;
                    if (ex == null)
                    {
                        return;
                    }

                    Hide();

                    Core.OverlayManager.Show_UserNotice2(ResourceTool.GetURI(IconIDs.ICON_256_AGT_ACTION_FAIL),
                                                         "Error loading media",
                                                         ex.Message);
                }
                catch
                {
                }
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Handles OnClosed for every wrapper type wired by the Wrapper setter; ex carries a
        /// failure or is null. Wrapper is cleared on the raising thread, which also removes any
        /// window hook. The visible cleanup is queued to the dispatcher, since it touches UI
        /// elements.
        /// </summary>
        private void _wrapper_OnClosed(object sender,
                                       Exception ex)
        {
            Wrapper = null;
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_playingDisc)
                    {
                        // Only sessions started by OpenDisc unlock and eject, through
                        // Core.ODMonitor.
                        Core.ODMonitor.Unlock();
                        Core.ODMonitor.Eject();
                    }

                    imgEnjoyTheShow.Visibility = System.Windows.Visibility.Collapsed;

                    Hide();
                    try
                    {
                        // Both virtual drives are unmounted whichever one was used, and for file
                        // and disc sessions too. Errors are ignored.
                        new VirtualCloneDriveDevice().Unmount();
                        new DaemonToolsDevice().Unmount();
                    }
                    catch
                    {
                    }
                    // Empty payloads clear the program and medium announced when playback started.
                    Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_PROGRAM_CHANGED, "", "");
                    Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, "", "");

                    // A failure reported by the wrapper gets the same notice as a start failure.
                    if (ex != null)
                    {
                        Core.OverlayManager.Show_UserNotice2(ResourceTool.GetURI(IconIDs.ICON_256_AGT_ACTION_FAIL),
                                                             "Error loading media",
                                                             ex.Message);
                    }

                    MouseVisibilityTool mvt = new MouseVisibilityTool(Window.GetWindow(this), true);

                    // Parks the pointer at the bottom-left corner again, as the Wrapper setter
                    // does.
                    MousePositionTool.SetPosition(0.0, SystemParameters.PrimaryScreenHeight);
                }), null);
        }

        /// <summary>
        /// Forwards an action to the current wrapper, and handles Transport_Stop itself when the
        /// wrapper leaves it unhandled. The action is ignored while the control is not visible, and
        /// for null or invalid messages. Any message that passes these checks leaves here marked
        /// Handled, whether or not a wrapper exists.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }

            if (actionReqMsg == null)
            {
                return;
            }

            if (!actionReqMsg.IsValid())
            {
                return;
            }

            // The lock keeps the wrapper from being replaced mid-call by the worker or by
            // _wrapper_OnClosed.
            lock (_wrapperLocker)
            {
                if (Wrapper != null)
                {
                    Wrapper.PerformAction(actionReqMsg);
                }
            }

            if (actionReqMsg.Handled)
            {
                return;
            }

            if (actionReqMsg.Action == PlayerAction.Transport_Stop)
            {
                lock (_wrapperLocker)
                {
                    // Dispose runs under the lock. Monitor locks are re-entrant, so a wrapper that
                    // raises OnClosed synchronously during Dispose can still set Wrapper to null
                    // on this thread.
                    IDisposable wrap = Wrapper as IDisposable;
                    if (wrap != null)
                    {
                        wrap.Dispose();
                    }
                }

                // Only the curtain image is hidden here; the control itself is hidden through Hide
                // in _wrapper_OnClosed or on the error path.
                imgEnjoyTheShow.Visibility = System.Windows.Visibility.Collapsed;
            }

            actionReqMsg.Handled = true;
        }

        /// <summary>
        /// Builds the UNC path of a library file from the server IP and its MediaLocation, without
        /// touching the file system. It returns null for a null IP, a null location, or a null or
        /// invalid StorageLocation. Drive locations use the server IP and share name, and SMB
        /// locations use the stored address and folder. Any other kind starts from an empty prefix.
        /// </summary>
        private FileInfo MediumLocation(IPAddress ipAddress,
                                        MediaLocation mediaLocation)
        {
            if (ipAddress == null)
            {
                return null;
            }

            if (mediaLocation == null)
            {
                return null;
            }

            StorageLocation storageLocation = mediaLocation.StorageLocation;

            if (storageLocation == null)
            {
                return null;
            }
            if (!storageLocation.IsValid())
            {
                return null;
            }

            string path = "";
            switch (storageLocation.Kind)
            {
                case LocationKind.Drive:
                    path = @"\\" + (ipAddress == null ? null : ipAddress.ToString()) + @"\" + storageLocation.ShareName() + @"\";
                    break;

                case LocationKind.SMB:
                    path = @"\\" + storageLocation.Address + storageLocation.Folder;
                    break;
            }

            // Example: Drive kind, share name Media, RelativePath 'Films/', FileName 'Title' and
            // Extension 'mkv' give \\IP\Media\Films/Title.mkv, where IP is the server address
            // text. The replace of the plain '/' pattern then yields \\IP\Media\Films\Title.mkv.
            path = path + mediaLocation.RelativePath + mediaLocation.FileName + "." + mediaLocation.Extension;
            path = Regex.Replace(path,
                                 "/",
                                 Path.DirectorySeparatorChar.ToString());

            return new FileInfo(path);
        }

        /// <summary>
        /// Reloads the curtain image from the same two folders, so a Curtain file placed there
        /// since construction is picked up.
        /// </summary>
        public void RefreshCurtain()
        {
            Curtain_Load(Core.InstallLocation, Core.UserSpecificDataLocation);
        }
        #endregion Event handling and delegates
    }
}
