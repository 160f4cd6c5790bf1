using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Alvotor.Logging;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
using Alvotor.Win32;
using Alvotor.Win32.Sound.Management;
using Alvotor.WPF;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent;
using EltaTo.AMS.ClientTools.Agent.MiscData;
using EltaTo.AMS.ClientTools.Agent.Video.Editor;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.AMS.ClientTools.License;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core.Http;
using EltaTo.AMS.Landarex.Core.OpticalDrive;
using EltaTo.AMS.Landarex.Core.Video;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine.AudioWizard;
using EltaTo.AMS.Landarex.UIMainSystem;
using EltaTo.AMS.Landarex.UIOverlaySystem;
using EltaTo.AMS.Landarex.VideoPlayerSystem;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using EltaTo.Storage;
using License = EltaTo.IWS.Licensing.License;

namespace EltaTo.AMS.Landarex.Core
{
    /// <summary>
    /// The player's core: one per process, made by FrmMain on its layer grids. It builds the skin,
    /// overlay, dialog, main and video-player managers, the screen saver, background and cover-art
    /// caches; loads the configuration and saves it on every change; runs the player's HTTP API and
    /// SNEBS client; fetches the licence; finds the media server and fills the video lists; and
    /// routes every action to whichever layer has the user's attention.
    /// </summary>
    public class PlayerCore : INotifyPropertyChanged, IActionPerformer
    {
        private static readonly object _singletonLocker = new object();
        private static PlayerCore _singleton;
        private static LogMessageSource _logSource = new LogMessageSource("Landarex", "PlayerCore");

        /// <summary>
        /// The configuration in the user-specific Landarex folder, named as 018's
        /// ConfigurationBackupRestoreTool backs it up.
        /// </summary>
        public const string CONFIG_FILE_NAME = "AMSLandarexConfig.xml";

        /// <summary>
        /// The audio-wizard presets in the common Landarex folder, named as 018's
        /// ConfigurationBackupRestoreTool backs them up.
        /// </summary>
        public const string AUDIO_WIZARD_FILE_NAME = "AMSAudioWizardConfig.xml";

        #region Singleton

        /// <summary>
        /// The first call (FrmMain) passes the locations and the layer grids; later calls take none.
        /// </summary>
        public static PlayerCore GetInstance(DirectoryInfo install = null, DirectoryInfo commonData = null, DirectoryInfo userData = null,
                                             Grid background = null, Grid main = null, Grid dialog = null, Grid overlay = null,
                                             Grid screenSaver = null, Grid videoPlayer = null, Grid videoUnderscan = null)
        {
            lock (_singletonLocker)
            {
                if (_singleton == null)
                    _singleton = new PlayerCore(install, commonData, userData, background, main, dialog, overlay, screenSaver, videoPlayer, videoUnderscan);
                return _singleton;
            }
        }

        public static void Shutdown()
        {
            PlayerCore core;
            lock (_singletonLocker) { core = _singleton; _singleton = null; }
            if (core != null) core.Stop();
        }

        private PlayerCore(DirectoryInfo install, DirectoryInfo commonData, DirectoryInfo userData,
                           Grid background, Grid main, Grid dialog, Grid overlay, Grid screenSaver, Grid videoPlayer, Grid videoUnderscan)
        {
            // Set first, so that a manager built below which asks GetInstance() gets this core.
            _singleton = this;
            InstallLocation = install ?? new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            CommonDataLocation = commonData;
            UserSpecificDataLocation = userData ?? new DirectoryInfo(Path.Combine(Path.GetTempPath(), "Landarex"));
            VideoUnderscanLayer = videoUnderscan;
            _dispatcher = Dispatcher.CurrentDispatcher;

            LoadConfiguration();

            DirectoryInfo artCache = new DirectoryInfo(string.IsNullOrWhiteSpace(Config.CoverArtCacheLocation)
                ? Path.Combine(UserSpecificDataLocation.FullName, "CoverArt")
                : Config.CoverArtCacheLocation);
            CoverArtCache = new CoverArtCache(artCache);
            CoverArtMemoryCache = new CoverArtMemoryCache(_dispatcher, CoverArtCache);
            CoverArtMemoryCache.OnCoverArtAvailable += (sender, md5, kind, height, width, img) =>
            {
                var handler = OnMemoryCoverArtAvailable;
                if (handler != null) handler(sender, md5, kind, height, width, img);
            };

            VSeriesList = new ItemWithArtList<VSeries>(LoadVSeries);
            VProgramList = new ItemWithArtList<VProgram>(LoadVPrograms);
            VMediumList = new ItemWithArtList<VMedium>(LoadVMediums);

            SkinManager = new UISkinManager();
            if (background != null) Background = new UIBackground(this, background);
            if (overlay != null)
            {
                OverlayManager = new UIOverlayManager(overlay);
                OverlayManager.NoticeTimeout = Config.UIOverlay_NoticeTimeout;
                OverlayManager.WarningTimeout = Config.UIOverlay_WarningTimeout;
            }
            if (dialog != null) DialogManager = new UIDialogManager(this, dialog);
            if (main != null) MainManager = new UIMainManager(this, main);
            if (videoPlayer != null) VideoPlayer = new VideoPlayerManager(this, videoPlayer);
            if (screenSaver != null)
            {
                ScreenSaver = new UIScreenSaver(screenSaver);
                ScreenSaver.Delay = Config.ScreenSaverDelay;
                ScreenSaver.UseCoverArtCache = Config.ScreenSaverUseCoverArtCache;
                ScreenSaver.ArtLocation = artCache;
            }

            ODMonitor = new ODMonitor();
            ODMonitor.OnDiscInserted += (sender, info) =>
            {
                if (!Config.DiscAutoDetect) return;
                var msg = new ActionRequestMessage(PlayerAction.Disc_Show_Automatic, PlayerActionSource.HID) { Data = info };
                RunOnDispatcher(() => PerformAction(msg));
            };
        }

        #endregion

        #region Properties

        private readonly Dispatcher _dispatcher;

        public DirectoryInfo InstallLocation { get; private set; }
        public DirectoryInfo CommonDataLocation { get; private set; }
        public DirectoryInfo UserSpecificDataLocation { get; private set; }
        public Grid VideoUnderscanLayer { get; private set; }

        public IntPtr WindowHandle { get; set; }
        public FullscreenTool FullscreenTool { get; set; }

        public Configuration Config { get; private set; }
        public FileInfo ConfigFile { get; private set; }

        public UISkinManager SkinManager { get; private set; }
        public UIOverlayManager OverlayManager { get; private set; }
        public UIDialogManager DialogManager { get; private set; }
        public UIMainManager MainManager { get; private set; }
        public VideoPlayerManager VideoPlayer { get; private set; }
        public UIScreenSaver ScreenSaver { get; private set; }
        public UIBackground Background { get; private set; }
        public CoverArtCache CoverArtCache { get; private set; }
        public CoverArtMemoryCache CoverArtMemoryCache { get; private set; }

        public ODMonitor ODMonitor { get; private set; }
        public ODVideoImport ODVideoImport { get; set; }

        public ItemWithArtList<VSeries> VSeriesList { get; private set; }
        public ItemWithArtList<VProgram> VProgramList { get; private set; }
        public ItemWithArtList<VMedium> VMediumList { get; private set; }

        private readonly ObservableCollection<string> _vCategories = new ObservableCollection<string>();
        private readonly ObservableCollection<string> _vGenres = new ObservableCollection<string>();
        private readonly ObservableCollection<Participant> _vParticipants = new ObservableCollection<Participant>();
        public ObservableCollection<string> VCategories { get { return _vCategories; } }
        public ObservableCollection<string> VGenres { get { return _vGenres; } }
        public ObservableCollection<Participant> VParticipants { get { return _vParticipants; } }

        private SNEBSClient _snebsClient;
        public SNEBSClient SnebsClient
        {
            get
            {
                if (_snebsClient == null)
                    _snebsClient = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, Config.HttpPort);
                return _snebsClient;
            }
        }

        private AMSServerAddress _serverAddress;
        /// <summary>
        /// The media server in use; null until one is found (in the player program: the one its start
        /// parameters name).
        /// </summary>
        public AMSServerAddress ServerAddress
        {
            get { return _serverAddress; }
            set { _serverAddress = value; NotifyPropertyChanged("ServerAddress"); }
        }

        /// <summary>
        /// Connected once a media server is known and the licence lets this player run.
        /// </summary>
        public bool IsConnected
        {
            get { return ServerAddress != null && License != null && License.Feature_HasComponent_Landarex; }
        }

        private readonly object _licenseLocker = new object();
        private License _license;
        /// <summary>
        /// The licence from the licence agent; until it arrives, the player's stand-in licence
        /// from LicenseRetriever, which enables no mode.
        /// </summary>
        public License License
        {
            get
            {
                lock (_licenseLocker)
                {
                    if (_license != null) return _license;
                    return LicenseRetriever.GetFakeLicense_ForPlayer(SnebsClient.SwSerialNo, SnebsClient.HwSerialNo);
                }
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            RunOnDispatcher(() => handler(this, new PropertyChangedEventArgs(propertyName)));
        }

        public event CoverArtMemoryCache.CoverArtAvailableDelegate OnMemoryCoverArtAvailable;

        #endregion

        #region Configuration

        private void LoadConfiguration()
        {
            ConfigFile = new FileInfo(Path.Combine(UserSpecificDataLocation.FullName, CONFIG_FILE_NAME));
            Configuration config = null;
            try
            {
                if (ConfigFile.Exists) config = Configuration.LoadFromFile(ConfigFile);
            }
            catch (Exception ex)
            {
                Log("Configuration unreadable, defaults used: " + ex.Message, LogLevel.Warning);
            }
            Config = config ?? new Configuration();
            Config.PropertyChanged += Config_PropertyChanged;
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveConfiguration();
            if (e == null || e.PropertyName == null) return;
            if (e.PropertyName == "ParentalRating")
            {
                VSeriesList.FilterAudienceRating = Config.ParentalRating;
                VProgramList.FilterAudienceRating = Config.ParentalRating;
            }
            if (e.PropertyName == "HttpPort") RestartHttpServer();
            if (ScreenSaver != null)
            {
                if (e.PropertyName == "ScreenSaverDelay") ScreenSaver.Delay = Config.ScreenSaverDelay;
                if (e.PropertyName == "ScreenSaverUseCoverArtCache") ScreenSaver.UseCoverArtCache = Config.ScreenSaverUseCoverArtCache;
            }
            if (OverlayManager != null)
            {
                if (e.PropertyName == "UIOverlay_NoticeTimeout") OverlayManager.NoticeTimeout = Config.UIOverlay_NoticeTimeout;
                if (e.PropertyName == "UIOverlay_WarningTimeout") OverlayManager.WarningTimeout = Config.UIOverlay_WarningTimeout;
            }
            if ((e.PropertyName == "DiscAutoDetect" || e.PropertyName == "DiscScanInterval") && _started)
            {
                if (Config.DiscAutoDetect) ODMonitor.Start(Config.DiscScanInterval);
                else ODMonitor.Stop();
            }
        }

        public void SaveConfiguration()
        {
            try
            {
                if (!UserSpecificDataLocation.Exists) UserSpecificDataLocation.Create();
                Config.SaveToFile(ConfigFile);
            }
            catch (Exception ex)
            {
                Log("Configuration not saved: " + ex.Message, LogLevel.Error);
            }
        }

        #endregion

        #region Start and stop

        private PlayerHttpServer _httpServer;
        private HtmlApiProcessor _htmlApiProcessor;
        private LicenseRetriever _licenseRetriever;
        private Timer _serverSearchTimer;
        private DispatcherTimer _parentalTimer;
        private DateTime _parentalRestrictionLiftedUntil = DateTime.MinValue;
        private PlayerSnebsListener _snebsListener;
        private bool _started;

        /// <summary>
        /// Called by FrmMain once the window is loaded.
        /// </summary>
        public void Start()
        {
            StartHttpServer();

            _snebsListener = new PlayerSnebsListener(SnebsClient);
            _snebsListener.OnLibraryChanged += () => RunOnDispatcher(() => { if (ServerAddress != null) RefreshVideoLists(); });
            _snebsListener.OnLicenseChanged += () => RunOnDispatcher(FetchLicense);
            _snebsListener.OnPowerRequest += action => RunOnDispatcher(() => Power(action));
            try { SnebsClient.Start(); }
            catch (Exception ex) { Log("SNEBS client not started: " + ex.Message, LogLevel.Error); }

            FetchLicense();

            _serverSearchTimer = new Timer(state => FindServer(), null, TimeSpan.Zero, TimeSpan.FromSeconds(10));

            _parentalTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            _parentalTimer.Tick += (sender, e) =>
            {
                if (_parentalRestrictionLiftedUntil != DateTime.MinValue && DateTime.Now >= _parentalRestrictionLiftedUntil)
                    ReinstateParentalRestriction();
            };
            _parentalTimer.Start();

            if (Config.DiscAutoDetect) ODMonitor.Start(Config.DiscScanInterval);
            _started = true;
        }

        private void Stop()
        {
            _started = false;
            if (_serverSearchTimer != null) { _serverSearchTimer.Dispose(); _serverSearchTimer = null; }
            if (_parentalTimer != null) { _parentalTimer.Stop(); _parentalTimer = null; }
            if (_licenseRetriever != null) _licenseRetriever.Cancel();
            if (ODMonitor != null) ODMonitor.Stop();
            StopHttpServer();
            try { if (_snebsClient != null) _snebsClient.Stop(); } catch { }
            SaveConfiguration();
        }

        private void StartHttpServer()
        {
            try
            {
                _htmlApiProcessor = new HtmlApiProcessor();
                _htmlApiProcessor.OnActionRequest += (sender, arm) => RunOnDispatcher(() => PerformAction(arm));
                _htmlApiProcessor.OnConfigRequest += (object sender, ref Configuration config) => { config = Config; };

                _httpServer = new PlayerHttpServer(_htmlApiProcessor, Config.HttpPort);
                _httpServer.Listen();
            }
            catch (Exception ex)
            {
                Log("HTTP API not started on port " + Config.HttpPort + ": " + ex.Message, LogLevel.Error);
            }
        }

        private void StopHttpServer()
        {
            try { if (_httpServer != null) _httpServer.Stop(); } catch { }
            _httpServer = null;
        }

        private void RestartHttpServer()
        {
            StopHttpServer();
            StartHttpServer();
        }

        #endregion

        #region Licence

        /// <summary>
        /// Fetches the licence from the licence agent: at start, and again whenever the agent
        /// announces a new or refreshed licence (Setup > Licence, a changed hardware serial). A
        /// fetch still running will bring the agent's latest licence.
        /// </summary>
        private void FetchLicense()
        {
            if (_licenseRetriever != null) return;
            _licenseRetriever = new LicenseRetriever(EltaTo.NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF);
            // While the agent has no licence to give (e.g. the licence server refuses), the
            // licence notice stays up.
            _licenseRetriever.OnStillTrying += sender =>
                RunOnDispatcher(() => { if (OverlayManager != null) OverlayManager.Show_LicenseProblematic(null); });
            _licenseRetriever.OnComplete += (sender, license, cancelled, error) =>
            {
                _licenseRetriever = null;
                if (cancelled) return;
                if (error != null || license == null)
                {
                    Log("Licence unavailable: " + (error != null ? error.Message : "none"), LogLevel.Warning);
                    RunOnDispatcher(() => { if (OverlayManager != null) OverlayManager.Show_LicenseProblematic(license); });
                    return;
                }

                lock (_licenseLocker) { _license = license; }
                SnebsClient.SwSerialNo = license.SwSerialNo;
                SnebsClient.HwSerialNo = license.HwSerialNo;

                RunOnDispatcher(() =>
                {
                    ApplyLicenseToModes(license);
                    if (OverlayManager != null)
                    {
                        if (license.Feature_HasComponent_Landarex && (license.Feature_HasMode_Audio || license.Feature_HasMode_Image || license.Feature_HasMode_Video))
                            OverlayManager.Close_LicenseProblematic();
                        else
                            OverlayManager.Show_LicenseProblematic(license);
                    }
                });
                NotifyPropertyChanged("License");
            };
            _licenseRetriever.Fetch();
        }

        /// <summary>
        /// The modes the licence does not enable stay off.
        /// </summary>
        private void ApplyLicenseToModes(License license)
        {
            if (MainManager == null) return;
            MainManager.VideoEnabled = license.Feature_HasMode_Video;
            MainManager.AudioEnabled = license.Feature_HasMode_Audio;
            MainManager.ImageEnabled = license.Feature_HasMode_Image;
            MainManager.PlexMCEnabled = license.Feature_HasComponent_PlexMC;
        }

        #endregion

        #region Media server

        /// <summary>
        /// Looks for a media server among the SNEBS peers; on the first one found (or a change of
        /// address) the server is taken and the video lists are loaded.
        /// </summary>
        private void FindServer()
        {
            try
            {
                SNEBSPeer peer = SnebsClient.FindPeers(SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER).FirstOrDefault();
                if (peer == null)
                {
                    if (ServerAddress != null) { ServerAddress = null; RunOnDispatcher(() => { if (OverlayManager != null) OverlayManager.Show_ServerUnavailable(); }); }
                    return;
                }
                if (ServerAddress != null && ServerAddress.IPAddress == peer.IPAddress) return;

                ServerAddress = new AMSServerAddress(peer.IPAddress, peer.SvcPort > 0 ? peer.SvcPort : EltaTo.NetworkConstants.NETPORT_AKEMI_SERVER_WCF, "", "");
                RunOnDispatcher(() =>
                {
                    if (OverlayManager != null) OverlayManager.Close_ServerUnavailable();
                    RefreshVideoLists();
                });
            }
            catch (Exception ex)
            {
                Log("Server search failed: " + ex.Message, LogLevel.Debug);
            }
        }

        /// <summary>
        /// Reloads the series, programs, mediums and the filter choices from the server.
        /// </summary>
        public void RefreshVideoLists()
        {
            ShowLoadingNotice(VSeriesList, "VSeries");
            ShowLoadingNotice(VMediumList, "VMedium");
            // A lifted restriction stays lifted until it is reinstated or runs out.
            AudienceRating rating = IsParentalRestrictionLifted() ? default(AudienceRating) : Config.ParentalRating;
            VSeriesList.FilterAudienceRating = rating;
            VProgramList.FilterAudienceRating = rating;
            VMediumList.Refresh();

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    MgrVBrowseContractClient client = NewBrowseClient();
                    int total;
                    List<string> categories = client.ListVCategories(0, int.MaxValue, out total, null, rating, true, true);
                    List<string> genres = client.ListVGenres(0, int.MaxValue, out total, null, rating, true, true);
                    List<string> participants = client.ListVParticipants(0, int.MaxValue, out total, null, ParticipantKind.Any, rating, true, true);
                    client.Close();
                    RunOnDispatcher(() =>
                    {
                        Fill(_vCategories, categories);
                        Fill(_vGenres, genres);
                        _vParticipants.Clear();
                        foreach (string name in participants ?? new List<string>()) _vParticipants.Add(new Participant(name));
                    });
                }
                catch (Exception ex)
                {
                    Log("Filter lists not loaded: " + ex.Message, LogLevel.Warning);
                }
            });
        }

        /// <summary>
        /// Shows the loading notice of a list until its next load completes.
        /// </summary>
        private void ShowLoadingNotice<T>(ItemWithArtList<T> list, string metadataType) where T : MediaItemWithArt
        {
            if (OverlayManager == null) return;
            OverlayManager.Show_LoadingMetadata(metadataType, TimeSpan.FromMinutes(5), 0);
            Action next = list.PerformOnNextComplete;
            list.PerformOnNextComplete = () =>
            {
                RunOnDispatcher(() => OverlayManager.Close_LoadingMetadata(metadataType));
                if (next != null) next();
            };
        }

        private static void Fill(ObservableCollection<string> target, List<string> items)
        {
            target.Clear();
            foreach (string item in items ?? new List<string>()) target.Add(item);
        }

        private MgrVBrowseContractClient NewBrowseClient()
        {
            AMSServerAddress address = ServerAddress;
            if (address == null) throw new InvalidOperationException("No media server");
            return new MgrVBrowseContractClient(AMSServerAddress.Binding(), address.SvcEP_VBrowse());
        }

        private List<VSeries> LoadVSeries(ItemWithArtListQuery query, out int total)
        {
            total = 0;
            if (ServerAddress == null) return new List<VSeries>();
            MgrVBrowseContractClient client = NewBrowseClient();
            try
            {
                List<VSeries> items = client.ListVSeries(0, int.MaxValue, out total, query.Category, query.Genre, Participations(query.Participant),
                                                         query.SearchTerms, query.AudienceRating, true, query.SortBy, query.SortAscending);
                total = client.TotalVSeries();
                return items;
            }
            finally { client.Close(); }
        }

        private List<VProgram> LoadVPrograms(ItemWithArtListQuery query, out int total)
        {
            total = 0;
            if (ServerAddress == null) return new List<VProgram>();
            MgrVBrowseContractClient client = NewBrowseClient();
            try
            {
                List<VProgram> items = client.ListVPrograms(0, int.MaxValue, out total, query.Category, query.Genre, Participations(query.Participant),
                                                            query.SearchTerms, query.SeriesGuid, query.AudienceRating, true, query.SortBy, query.SortAscending);
                total = query.SeriesGuid != Guid.Empty ? client.TotalVProgramsInSeries(query.SeriesGuid) : client.TotalVPrograms();
                return items;
            }
            finally { client.Close(); }
        }

        private List<VMedium> LoadVMediums(ItemWithArtListQuery query, out int total)
        {
            total = 0;
            if (ServerAddress == null) return new List<VMedium>();
            MgrVBrowseContractClient client = NewBrowseClient();
            try
            {
                List<VMedium> items = client.ListVMediums(0, int.MaxValue, out total, query.Category, query.Genre, Participations(query.Participant),
                                                          query.SearchTerms, query.AudienceRating, true, query.SortBy, query.SortAscending);
                total = client.TotalVMediums();
                return items;
            }
            finally { client.Close(); }
        }

        private static Participation[] Participations(string participant)
        {
            if (string.IsNullOrEmpty(participant)) return null;
            return new[] { new Participation(participant) };
        }

        public Guid FindMediumGuidFromProgramGuid(Guid programGuid)
        {
            MgrVBrowseContractClient client = NewBrowseClient();
            try
            {
                VMedium medium = client.GetVMediumFromProgram(programGuid);
                return medium == null ? Guid.Empty : medium.Guid;
            }
            finally { client.Close(); }
        }

        public EditVideoAgent<T> GetAgent_EditVideo<T>() where T : MediaItemWithArt
        {
            return new EditVideoAgent<T>(ServerAddress);
        }

        public IwsCredentialsAgent GetAgent_IwsCredentials()
        {
            return new IwsCredentialsAgent(ServerAddress);
        }

        public PlayerVBookmarkResumeAgent GetAgent_PlayerVBookmarkResume()
        {
            return new PlayerVBookmarkResumeAgent(ServerAddress);
        }

        #endregion

        #region Cover art

        public BitmapImage GetVideoCoverArt_FromMemory(string md5, int height, int width)
        {
            return CoverArtMemoryCache.GetBitmapImage(ServerAddress, md5, MediaKind.Video, height, width);
        }

        #endregion

        #region Parental restriction

        public bool IsParentalRestrictionLifted()
        {
            return _parentalRestrictionLiftedUntil > DateTime.Now;
        }

        /// <summary>
        /// Shows everything regardless of rating until the time runs out.
        /// </summary>
        public void LiftParentalRestriction(TimeSpan duration)
        {
            _parentalRestrictionLiftedUntil = DateTime.Now.Add(duration);
            VSeriesList.FilterAudienceRating = default(AudienceRating);
            VProgramList.FilterAudienceRating = default(AudienceRating);
            if (OverlayManager != null) OverlayManager.Show_ParentalRestrictionLifted((int)duration.TotalMinutes);
        }

        public void ReinstateParentalRestriction()
        {
            _parentalRestrictionLiftedUntil = DateTime.MinValue;
            VSeriesList.FilterAudienceRating = Config.ParentalRating;
            VProgramList.FilterAudienceRating = Config.ParentalRating;
        }

        #endregion

        #region Optical drive

        /// <summary>
        /// Reads the disc in the drive now and offers it like an inserted one.
        /// </summary>
        public void ODMonitor_Read()
        {
            OpticalDiscInfo info = ODMonitor.Read();
            if (info == null) return;
            PerformAction(new ActionRequestMessage(PlayerAction.Optical_Disc_Import, PlayerActionSource.HID) { Data = info });
        }

        #endregion

        #region Speech

        /// <summary>
        /// Says the text when the user has audio feedback on.
        /// </summary>
        public void Speak(string text)
        {
            if (!Config.UIAudioFeedback || string.IsNullOrWhiteSpace(text)) return;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    using (var synth = new System.Speech.Synthesis.SpeechSynthesizer()) synth.Speak(text);
                }
                catch (Exception ex) { Log("Speech failed: " + ex.Message, LogLevel.Debug); }
            });
        }

        #endregion

        #region Actions

        /// <summary>
        /// Power and audio act at once. Every other action counts as activity for the screen saver (a
        /// running one only closes). Then the playing video gets it, else the top dialog, else the
        /// main screen.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null) return;

            // Power and audio act on the machine whatever has the user's attention, also while
            // the screen saver runs.
            if (actionReqMsg.IsValid() &&
                (actionReqMsg.Action == PlayerAction.Power_Off || actionReqMsg.Action == PlayerAction.Power_Restart ||
                actionReqMsg.Action == PlayerAction.Reconfigure_Audio))
            {
                actionReqMsg.Handled = true;
                if (actionReqMsg.Direction != PlayerActionDirection.Down) return;
                if (actionReqMsg.Action == PlayerAction.Reconfigure_Audio) ReconfigureAudio(actionReqMsg.Data as string);
                else Power(actionReqMsg.Action);
                return;
            }

            if (ScreenSaver != null)
            {
                bool wasRunning = ScreenSaver.Running;
                ScreenSaver.PerformAction(actionReqMsg);
                // An inserted disc is still offered once the screen saver has closed.
                if (wasRunning && actionReqMsg.Action != PlayerAction.Disc_Show_Automatic) { actionReqMsg.Handled = true; return; }
            }

            if (!actionReqMsg.IsValid()) return;

            if (VideoPlayer != null && VideoPlayer.Visibility == System.Windows.Visibility.Visible)
            {
                VideoPlayer.PerformAction(actionReqMsg);
                if (actionReqMsg.Handled) return;
            }

            if (DialogManager != null && DialogManager.IsDialogOpen)
            {
                DialogManager.PerformAction(actionReqMsg);
                return;
            }

            if (MainManager != null) MainManager.PerformAction(actionReqMsg);
        }

        #endregion

        #region Power

        /// <summary>
        /// Shuts this machine down (Power_Off) or restarts it (Power_Restart), as the power
        /// dialog's buttons do; a failure shows as a warning.
        /// </summary>
        public void Power(PlayerAction action)
        {
            bool restart = action == PlayerAction.Power_Restart;
            try
            {
                if (restart) Rebootski.Reboot(Rebootski.ShutdownReason.UserRequested);
                else Rebootski.Shutdown(Rebootski.ShutdownReason.UserRequested);
            }
            catch (Exception ex)
            {
                if (OverlayManager != null) OverlayManager.Show_Warning(restart ? "Unable to Reboot" : "Unable to Shutdown", ex.Message);
            }
        }

        #endregion

        #region Audio

        /// <summary>
        /// The audio-wizard presets; null when there are none.
        /// </summary>
        public AudioWizardConfiguration LoadAudioWizardConfiguration()
        {
            FileInfo presets = new FileInfo(Path.Combine((CommonDataLocation ?? InstallLocation).FullName, AUDIO_WIZARD_FILE_NAME));
            if (!presets.Exists) return null;
            return AudioWizardConfiguration.LoadFromFile(presets);
        }

        /// <summary>
        /// Applies the audio-wizard entry of that name (Reconfigure_Audio).
        /// </summary>
        private void ReconfigureAudio(string name)
        {
            name = Uri.UnescapeDataString(name ?? "");
            try
            {
                AudioWizardConfiguration config = LoadAudioWizardConfiguration();
                AudioWizardConfigurationEntry entry = config == null ? null
                    : config.Entries.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    if (OverlayManager != null) OverlayManager.Show_Warning("Audio Error", "Unable to find audio configuration " + name);
                    return;
                }
                ApplyAudioWizardEntry(entry);
            }
            catch (Exception ex)
            {
                // A request from outside (HTTP) must not end the player.
                if (OverlayManager != null) OverlayManager.Show_Warning("Audio Error", ex.Message);
            }
        }

        /// <summary>
        /// Applies an audio-wizard entry in order: default sound device, then per-source playback
        /// audio paths, then the installed Arcsoft players. A failing step warns and marks failure
        /// but does not stop the later steps. Returns false if the device was not found or an
        /// Arcsoft save failed.
        /// </summary>
        public bool ApplyAudioWizardEntry(AudioWizardConfigurationEntry entry)
        {
            bool success = true;

            // Change the default audio output

            var soundTool = new SoundDeviceToolEx();
            try
            {
                soundTool.Open();

                SoundOutputDevice device = null;
                // Devices are matched by display name, ignoring case; if several match,
                // the last one wins.
                foreach (var d in soundTool.Devices)
                    if (d.ToString().Equals(entry.Device, StringComparison.OrdinalIgnoreCase))
                        device = d;

                if (device == null)
                {
                    OverlayManager.Show_Warning(
                        "Audio Error", "Unable to find selected audio device");
                    success = false;
                }
                else
                {
                    soundTool.SetDefault(device);
                }
            }
            finally
            {
                // Close runs even when Open or SetDefault throws, though such an exception
                // still leaves the caller.
                soundTool.Close();
            }

            // Applying audio settings on our AppCtrl

            if (entry.Bd != null)
            {
                Config.VideoEngine_BDAudioPath.Decoder = entry.Bd.Decoder;
                Config.VideoEngine_BDAudioPath.Channels = entry.Bd.Channels;
                Config.VideoEngine_BDAudioPath.Renderer = entry.Bd.Renderer;
                Config.Touch();
            }

            if (entry.Dvd != null)
            {
                Config.VideoEngine_DVDAudioPath.Decoder = entry.Dvd.Decoder;
                Config.VideoEngine_DVDAudioPath.Channels = entry.Dvd.Channels;
                Config.VideoEngine_DVDAudioPath.Renderer = entry.Dvd.Renderer;
                Config.Touch();
            }

            if (entry.Avc != null)
            {
                Config.VideoEngine_AVCAudioPath.Decoder = entry.Avc.Decoder;
                Config.VideoEngine_AVCAudioPath.Channels = entry.Avc.Channels;
                Config.VideoEngine_AVCAudioPath.Renderer = entry.Avc.Renderer;
                Config.Touch();
            }

            // Arcsoft 3 audio

            Config.ArcsoftAudioMode = entry.Arcsoft;

            var v3 = new Alvotor.AppCtrl.ArcsoftTMT.ArcsoftTMTSettings(Alvotor.AppCtrl.ArcsoftTMT.ArcsoftTMTVersion.TMT30);
            if (v3.Exists)
            {
                try
                {
                    v3.Audio = Config.ArcsoftAudioMode;
                    v3.Save();
                }
                catch
                {
                    OverlayManager.Show_Warning(
                        "Arcsoft Audio Error", "Unable to apply Arcsoft 3 audio setting");
                    success = false;
                }
            }

            // Arcsoft 5 audio

            var v5 = new Alvotor.AppCtrl.ArcsoftTMT.ArcsoftTMTSettings(Alvotor.AppCtrl.ArcsoftTMT.ArcsoftTMTVersion.TMT53);
            // The "Arcsoft 5" slot falls back to the v4 settings when v5 is not present;
            // if neither exists the step is skipped silently.
            if (!v5.Exists)
                v5 = new Alvotor.AppCtrl.ArcsoftTMT.ArcsoftTMTSettings(Alvotor.AppCtrl.ArcsoftTMT.ArcsoftTMTVersion.TMT50);
            if (v5.Exists)
            {
                try
                {
                    v5.Audio = Config.ArcsoftAudioMode;
                    v5.Save();
                }
                catch
                {
                    OverlayManager.Show_Warning(
                        "Arcsoft Audio Error", "Unable to apply Arcsoft 5 audio setting");
                    success = false;
                }
            }

            return success;
        }

        #endregion

        #region Helpers

        private void RunOnDispatcher(Action action)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess()) action();
            else _dispatcher.BeginInvoke(action);
        }

        private static void Log(string message, LogLevel level)
        {
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion
    }
}
