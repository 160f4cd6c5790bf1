/*
 * Runs the media server as one process-wide object that creates the storage scanner, video
 * database, cover-art cache, resume store, player status manager, Control4 support, SNEBS
 * messaging client, an HTTP server and a WCF service host, and wires their events together.
 * Storage scan events feed file metadata into the video database, and database change events are
 * sent out as SNEBS event messages. Settings come from an XML file in the common data directory.
 * That file is loaded when the directory is assigned and saved again on every configuration
 * property change. Start and Stop bring all services up and down in a fixed order. The license is
 * fetched lazily and, once it arrives, pushed into SNEBS and the storage system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

using EltaTo.Media.Video;
using System.ServiceModel;
using EltaTo.Media.Generic;
using EltaTo.AMS.MediaServer.Core.Http;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
using EltaTo.AMS.MediaServer.Storage;
using EltaTo.Media.Video.Bookmarks;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using Alvotor.Utilities;
using EltaTo.AMS.MediaServer.Video;
using Alvotor.AppCtrl.Control4;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using EltaTo.AMS.ClientTools.License;
using Alvotor.Win32;
using System.Net.Sockets;
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.Landarex;

namespace EltaTo.AMS.MediaServer.Core
{
    /// <summary>
    /// Holds every subsystem as a field created with the instance; the private constructor together
    /// with GetInstance keeps a single instance per process.
    /// </summary>
    [
        ServiceBehavior
        (
            UseSynchronizationContext = false
        )
    ]
    public class ServerCore
    {
        #region Private Members

        /// <summary>
        /// Set by the first GetInstance call and never cleared afterwards.
        /// </summary>
        private static ServerCore _singleton = null;

        /// <summary>
        /// Registered with the media-server service class and this server's service id; serial
        /// numbers and nice name are filled in from the license later.
        /// </summary>
        private SNEBS.SNEBSClient _snebsClient = new SNEBS.SNEBSClient(SNEBS.SNEBSConstants.SNEBS_SERVICE_CLASS_MEDIASERVER, SNEBS.SNEBSConstants.SNEBS_SERVICE_ID_AKEMISERVER);

        /// <summary>
        /// Non-null from the moment the start thread creates it until Stop clears it or the open
        /// fails; IsRunning reports exactly this.
        /// </summary>
        private System.ServiceModel.ServiceHost _host = null;

        private DirectoryInfo _commonDataLocation = null;
        private DirectoryInfo _installLocation = null;

        /// <summary>
        /// Both of these exist before the constructor body runs, which matters because the
        /// constructor wires their events and hands the database to storage.
        /// </summary>
        private StorageSystem _storage = new StorageSystem();
        private Core.Session.SessionManager _sessionManager = new EltaTo.AMS.MediaServer.Core.Session.SessionManager();
        private Video.Database.VDatabase _vdatabase = new Video.Database.VDatabase();
        /// <summary>
        /// Stays null until CommonDataLocation is assigned, because its directory may come from the
        /// loaded configuration.
        /// </summary>
        private CoverArtCache _coverArtCache = null;

        /// <summary>
        /// Also created in the CommonDataLocation setter, so it is null until then; Start and Stop
        /// check for that.
        /// </summary>
        private Video.VResumePlayback _vresumeplay = null;

        private PlayerStatusManager _playerStatusMgr = new PlayerStatusManager();

        private C4System _c4System = new C4System();
        // Announces this server to Control4 controllers (SDDP) while the HTTP server runs.
        private C4SDDP _c4Sddp = C4SDDP.NewEpic();

        /// <summary>
        /// This default is replaced by LoadConfiguration; it is only used if no common data
        /// location is ever set.
        /// </summary>
        private Configuration _config = new Configuration();

        /// <summary>
        /// Guards _license and _licenseRetriever. Monitor locks are reentrant, so the License
        /// getter can read LicenseRetriever while already holding this lock on the same thread.
        /// </summary>
        private object _licenseLocker = new object();
        private LicenseRetriever _licenseRetriever = null;
        /// <summary>
        /// The license delivered by the agent; stays null until the first fetch completes without
        /// error or cancellation.
        /// </summary>
        private EltaTo.IWS.Licensing.License _license = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Field initializers have already run, so every subsystem object exists here. The install
        /// location is set first; setting the common data location then loads the configuration and
        /// applies log filters, which reach VDatabase, the license retriever and the HTTP server,
        /// all of which must already exist. A null for either directory throws
        /// ArgumentNullException from its setter.
        /// </summary>
        private ServerCore(DirectoryInfo installLocation, DirectoryInfo commonDataLocation)
        {
            InstallLocation = installLocation;
            CommonDataLocation = commonDataLocation;

            _snebsClient.OnMessage += new SNEBS.SNEBSMessageDelegate(_snebsClient_OnMessage);

            _vdatabase.OnMediumChange += new Video.Database.VDatabase.MediumChangeDelegate(_vdatabase_OnMediumChange);
            _vdatabase.OnProgramChange += new EltaTo.AMS.MediaServer.Video.Database.VDatabase.ProgramChangeDelegate(_vdatabase_OnProgramChange);
            _vdatabase.OnSeriesChange += new Video.Database.VDatabase.SeriesChangeDelegate(_vdatabase_OnSeriesChange);
            _vdatabase.OnCategoryChange += new Video.Database.VDatabase.CategoryChangeDelegate(_vdatabase_OnCategoryChange);
            _vdatabase.OnGenreChange += new Video.Database.VDatabase.GenreChangeDelegate(_vdatabase_OnGenreChange);
            _vdatabase.OnParticipantChange += new Video.Database.VDatabase.ParticipantChangeDelegate(_vdatabase_OnParticipantChange);

            _storage.OnStorageLocationOffline += new StorageSystem.StorageLocationOfflineDelegate(_storage_OnStorageLocationOffline);
            _storage.OnStorageScanFile += new StorageSystem.StorageScanFileDelegate(_storage_OnStorageScanFile);
            _storage.OnStorageScanComplete += new StorageSystem.StorageScanCompleteDelegate(_storage_OnStorageScanComplete);

            // Gives the storage system the video database as the object it consults for storage
            // utilization.
            _storage.StorageUtilization = _vdatabase;

            // Every HTTP request is routed through _httpServer_OnRequestAvailable, which picks a
            // handler by URI prefix.
            _httpServer.OnRequestAvailable += new Alvotor.Sockets.TCP.HTTP.Server.HttpServer.RequestAvailableDelegate(_httpServer_OnRequestAvailable);
            // Start after Stop binds the port again while closed connections still hold it.
            _httpServer.ReuseAddress = true;

            // Control4 art requests are served from the cover-art cache by
            // _c4System_OnArtRequired.
            _c4System.OnArtRequired += new C4System.ArtRequiredDelegate(_c4System_OnArtRequired);
            // Control4 discovery log lines pass only at or above the Control4 log filter and are
            // logged under the "AMS/Akemi" / "Control4" source.
            _c4Sddp.OnLog += (message, level) =>
            {
                if (level >= C4System.LogFilter) Logger.GetInstance().Log(new LogMessage(new LogMessageSource("AMS/Akemi", "Control4"), message, level));
            };
        }

        #endregion

        #region Singleton and Properties


        /// <summary>
        /// The directory arguments only matter on the first call; later calls return the existing
        /// instance and ignore them. A first call without both directories throws from the property
        /// setters and leaves no instance.
        /// </summary>
        public static ServerCore GetInstance(DirectoryInfo installLocation = null, DirectoryInfo commonDataLocation = null)
        {
            if (_singleton == null)
            {
                _singleton = new ServerCore(installLocation, commonDataLocation);
            }

            return _singleton;
        }

        public DirectoryInfo CommonDataLocation
        {
            get { return _commonDataLocation; }
            // Does all the setup that depends on the data directory: create it if needed, load the
            // configuration, then build the cover-art cache and the resume store. The field is
            // assigned before the null check, so a null value is stored and then throws.
            private set
            {
                _commonDataLocation = value;
                if (CommonDataLocation == null) { throw new ArgumentNullException("CommonDataLocation"); }

                // ensure that we have a good common data directory that we can write to.
                if (!CommonDataLocation.ReallyExists())
                {
                    // Refresh updates the DirectoryInfo's cached state so later existence checks
                    // see the directory just created.
                    System.IO.Directory.CreateDirectory(CommonDataLocation.FullName);
                    CommonDataLocation.Refresh();
                }

                // load the configuration
                LoadConfiguration(ConfigLocation);

                //setup the cover art cache
                DirectoryInfo coverArtCacheDir = CommonDataLocation.GetDirectoryInfo("CoverArtCache");
                // A non-blank configured path replaces the default CoverArtCache folder under
                // common data; whichever folder is chosen is created if missing before the cache
                // is built on it.
                String coverArtCacheLocation = Config.CoverArtCacheLocation;
                if (!String.IsNullOrWhiteSpace(coverArtCacheLocation))
                    coverArtCacheDir = new DirectoryInfo(coverArtCacheLocation);
                if (!coverArtCacheDir.ReallyExists())
                    coverArtCacheDir.Create();
                _coverArtCache = new CoverArtCache(coverArtCacheDir);

                //setup the resume manager
                _vresumeplay = new Video.VResumePlayback(CommonDataLocation.CreateSubdirectory("Data\\Players\\Video\\Resume\\"));
            }
        }

        public DirectoryInfo InstallLocation
        {
            get { return _installLocation; }
            // Only makes sure the directory exists; unlike the common data setter it loads
            // nothing.
            private set
            {
                _installLocation = value;
                if (InstallLocation == null) { throw new ArgumentNullException("InstallLocation"); }

                // ensure that we have a good install directory that we can write to.
                if (!InstallLocation.ReallyExists())
                {
                    System.IO.Directory.CreateDirectory(InstallLocation.FullName);
                    InstallLocation.Refresh();
                }

            }
        }

        public SNEBS.SNEBSClient SnebsClient
        {
            get { return _snebsClient; }
        }

        public CoverArtCache CoverArtCache
        {
            get { return _coverArtCache; }
        }

        public StorageSystem Storage
        {
            get { return _storage; }
        }

        public Core.Session.SessionManager SessionManager
        {
            get { return _sessionManager; }
        }

        public Video.Database.VDatabase VDatabase
        {
            get { return _vdatabase; }
        }

        public Video.VResumePlayback VResumePlay
        {
            get { return _vresumeplay; }
        }

        /// <summary>
        /// Copies the license feature flags into a ServerCapabilities; with no license every
        /// capability keeps its default value.
        /// </summary>
        public ServerCapabilities Capabilities
        {
            get
            {
                if (License == null) { return new ServerCapabilities(); }

                ServerCapabilities caps = new ServerCapabilities()
                {
                    Audio = License.Feature_HasMode_Audio,
                    Image = License.Feature_HasMode_Image,
                    Video = License.Feature_HasMode_Video,
                    PlexMC = License.Feature_HasComponent_PlexMC
                };

                return caps;
            }
        }

        public PlayerStatusManager PlayerStatusMgr
        {
            get { return _playerStatusMgr; }
        }

        public C4System C4System
        {
            get { return _c4System; }
        }

        /// <summary>
        /// Recreates a default configuration if the field is ever null, so callers never receive
        /// null.
        /// </summary>
        public Configuration Config
        {
            get
            {
                if (_config == null) { _config = new Configuration(); }
                return _config;
            }
        }

        /// <summary>
        /// Returns null before the common data location is known, which turns LoadConfiguration
        /// into a no-op.
        /// </summary>
        private FileInfo ConfigLocation
        {
            get
            {
                if (CommonDataLocation == null) { return null; }

                return CommonDataLocation.GetFileInfo("\\AMSServerConfig.xml");
            }
        }

        /// <summary>
        /// Any failure to read the file, whether it is missing or unreadable, replaces the
        /// configuration with defaults plus one storage location and tries to save that. In both
        /// cases the log filters are then applied from the resulting configuration and this class
        /// subscribes to its changes.
        /// </summary>
        private void LoadConfiguration(FileInfo location)
        {
            if (location == null) { return; }

            try
            {
                _config = Configuration.LoadFromFile(location);
            }
            catch (Exception ex)
            {
                Log("Unable to load configuration (" + ex.Message + ")", LogLevel.WARN);

                //Most likely the config doesn't exist or the version has changed, so lets save a new configuration for next time...
                //we'll also setup a sane set of defaults while we're at it.

                _config = new Configuration();
                // Builds the single default storage location. It starts at the common media data
                // directory; any fixed drive whose name starts with "D:" switches it to
                // FusionMedia under that drive's root, so a fixed D:\ gives D:\FusionMedia and
                // without one the common directory stays.
                try
                {
                    //attempt to find  the s3 drive
                    var storageDir = DataLocations.Common(DataLocations.MEDIA);
                    foreach (DriveInfo dinfo in DriveInfo.GetDrives())
                    {
                        if ((dinfo.DriveType == DriveType.Fixed) && (dinfo.Name.StartsWith("D:", StringComparison.OrdinalIgnoreCase)))
                            storageDir = dinfo.RootDirectory.GetDirectoryInfo("FusionMedia");
                    }
                    EltaTo.Storage.StorageLocation def = new EltaTo.Storage.StorageLocation(storageDir.FullName);
                    // The default location is allowed to read every media kind.
                    def.SetReadMedia_All();
                    Config.AddStorageLocation(def);
                    // Saving the defaults lets the next start load the file instead of falling
                    // back again; a failed save is only logged.
                    Configuration.SaveToFile(ConfigLocation, Config);
                }
                catch (Exception ex2)
                {
                    Log("Unable to save configuration (" + ex2.Message + ")", LogLevel.ERROR);
                }
            }

            // Reached after both a successful load and the fallback, so the filters always match
            // the active configuration.
            LogFilter = Config.LogFilter;
            SnebsClient.LogFilter = Config.SnebsLogFilter;
            C4System.LogFilter = Config.Control4LogFilter;
            Storage.LogFilter = Config.StorageLogFilter;

            // The handler is attached to the object just loaded; a later reload attaches it again
            // to the new object.
            Config.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Config_PropertyChanged);
        }

        /// <summary>
        /// Pushes a changed log filter to its subsystem, saves the whole configuration for any
        /// property change, and carries out server or storage restart requests.
        /// </summary>
        void Config_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LogFilter"))
            {
                LogFilter = Config.LogFilter;
            }

            if (e.PropertyName.Equals("SnebsLogFilter"))
            {
                SnebsClient.LogFilter = Config.SnebsLogFilter;
            }

            if (e.PropertyName.Equals("Control4LogFilter"))
            {
                C4System.LogFilter = Config.Control4LogFilter;
            }

            if (e.PropertyName.Equals("StorageLogFilter"))
            {
                Storage.LogFilter = Config.StorageLogFilter;
            }

            // The save runs for every property name, not only the log filters, so any edited
            // setting is persisted. Locking the configuration object serializes this save with any
            // other code that locks the same object.
            try
            {
                if (CommonDataLocation != null)
                {
                    lock (Config)
                    {
                        Configuration.SaveToFile(CommonDataLocation.GetFileInfo("\\AMSServerConfig.xml"), Config);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Unable to save configuration (" + ex.Message + ")", LogLevel.ERROR);
            }

            // A full restart stops everything at once and starts again ten seconds later on a
            // timer thread.
            if (e.PropertyName.Equals("ServerRestartRequired"))
            {
                //stop right away:
                Stop();

                //start in 10 seconds:
                System.Timers.Timer t = new System.Timers.Timer(10 * 1000);
                // System.Timers.Timer repeats by default, so stopping it inside its first Elapsed
                // makes this a one-shot delay.
                t.Elapsed += (sender2, eea) =>
                    {
                        t.Stop();
                        Start();
                    };
                t.Start();
            }

            // Restarts only the storage system while HTTP, WCF and SNEBS keep running; both halves
            // take the same Storage lock used by Start and Stop.
            if (e.PropertyName.Equals("StorageRestartRequired"))
            {
                //stop right away:
                lock (Storage)
                {
                    Storage.Stop();
                }
                //start in 10 seconds:
                System.Timers.Timer t = new System.Timers.Timer(10 * 1000);
                t.Elapsed += (sender2, eea) =>
                {
                    t.Stop();
                    lock (Storage)
                    {
                        // Reads License when the timer fires, so a license that arrived during the
                        // delay is used.
                        Storage.Start(Config, License);
                    }
                };
                t.Start();
            }
        }

        /// <summary>
        /// Builds one retriever on demand with a ten-second delay. OnComplete clears the field, so
        /// the next access creates a fresh retriever; a cancelled or failed run returns early and
        /// leaves the stored license unchanged.
        /// </summary>
        public LicenseRetriever LicenseRetriever
        {
            get
            {
                lock (_licenseLocker)
                {
                    if (_licenseRetriever != null) { return _licenseRetriever; }

                    _licenseRetriever = new AMS.ClientTools.License.LicenseRetriever(NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF);
                    _licenseRetriever.Delay = TimeSpan.FromSeconds(10);
                    _licenseRetriever.OnComplete += (object sender, EltaTo.IWS.Licensing.License license, bool cancelled, Exception error) =>
                        {
                            _licenseRetriever = null;

                            if (cancelled) { return; }
                            if (error != null) { return; }

                            // On success the license is stored, its serial numbers go to the SNEBS
                            // client and the nice name is reset to empty and synchronized.
                            _license = license;
                            SnebsClient.SwSerialNo = _license.SwSerialNo;
                            SnebsClient.HwSerialNo = _license.HwSerialNo;
                            SnebsClient.SynchronizeNiceName = true;
                            SnebsClient.NiceName = "";

                            // The nice name is requested separately; an empty or null answer
                            // leaves the SNEBS nice name empty.
                            LicenseAgentAgent niceNameAgent = new LicenseAgentAgent(NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF);
                            niceNameAgent.OnNiceNameRetrieved += (sender2, niceName) =>
                                {
                                    if (!String.IsNullOrEmpty(niceName))
                                        SnebsClient.NiceName = niceName;
                                };
                            niceNameAgent.GetNiceName();

                            // By now License returns the stored license, so storage rescans its
                            // locations under the new license terms.
                            Storage.RestartLocationScanDueToLicense(Config, License);
                        };

                    return _licenseRetriever;
                }
            }
        }

        /// <summary>
        /// Returns the stored license once one exists. Until then each read starts a fetch and
        /// returns the result of GetFakeLicense_ForServer for the SNEBS client's current serial
        /// numbers, so callers get a license object even before the agent has answered.
        /// </summary>
        public EltaTo.IWS.Licensing.License License
        {
            get
            {
                lock (_licenseLocker)
                {
                    if (_license != null) { return _license; }

                    LicenseRetriever.Fetch();

                    return AMS.ClientTools.License.LicenseRetriever.GetFakeLicense_ForServer(SnebsClient.SwSerialNo, SnebsClient.HwSerialNo);
                }
            }
            private set
            {
                lock (_licenseLocker)
                {
                    _license = value;
                }
            }
        }

        #endregion

        #region Logging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Core");
        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        /// <summary>
        /// Default WARN; the property setter below also pushes each new value to the subsystems.
        /// </summary>
        public LogLevel _logFilter = LogLevel.WARN;
        /// <summary>
        /// Setting this changes the threshold for this class, the video database, the license
        /// retriever and the HTTP server at once. Reading LicenseRetriever here creates a retriever
        /// if none exists, and it is relabelled "License Tool" under this class's module.
        /// </summary>
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set
            {
                _logFilter = value;

                VDatabase.LogFilter = _logFilter;

                LicenseRetriever.LogFilter = _logFilter;
                LicenseRetriever.LogSource = new LogMessageSource(LogSource.Module, "License Tool");

                HttpServer.LogFilter = _logFilter;
            }
        }

        /// <summary>
        /// Messages below the filter are dropped; with the default WARN filter, a call using the
        /// default INFO level writes nothing.
        /// </summary>
        protected void Log(String message, LogLevel level = LogLevel.INFO)
        {
            if (level < _logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion

        #region HTTP

        private Alvotor.Sockets.TCP.HTTP.Server.HttpServer _httpServer = new Alvotor.Sockets.TCP.HTTP.Server.HttpServer();
        public Alvotor.Sockets.TCP.HTTP.Server.HttpServer HttpServer
        {
            get { return _httpServer; }
        }

        /// <summary>
        /// Dispatches by URI prefix. The three art routes return early with their own body before
        /// the content type is set to text/html. Any other request goes to the first processor
        /// whose prefix matches, and if none matches, to the default page built from the install
        /// location.
        /// </summary>
        private void _httpServer_OnRequestAvailable(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData)
        {

            // A null sender, request or response leaves the request unhandled.
            if (sender == null) { return; }
            if (request == null) { return; }
            if (response == null) { return; }

            Console.WriteLine("Http <- " + request.Uri);

            // Management cover-art lookup by md5, height and width query arguments; a missing or
            // absent cached file leaves the response untouched.
            if (request.Uri.StartsWith("/ams/akemi/management/vbrowser/coverart", StringComparison.OrdinalIgnoreCase))
            {
                FileInfo jpg = CoverArtCache.GetVideoCover(
                    request.GetArgumentAsString("md5"),
                    request.GetArgumentAsInt("height"),
                    request.GetArgumentAsInt("width")
                );

                if ((jpg == null) || (!jpg.Exists)) { return; }
                response.ReadBodyFromFile(jpg);
                return;
            }

            // POST stores the request body in the video art cache and answers with the md5 string
            // it returns; any failure answers 404, and every other method answers 405.
            if (request.Uri.StartsWith("/ams/akemi/management/veditor/coverart", StringComparison.OrdinalIgnoreCase))
            {
                if (request.Method == HttpMethod.POST)
                {
                    try
                    {
                        String md5 = CoverArtCache.AddArtToVideoCache(request.BodyStream);
                        response.ReadBodyFromString(md5);
                    }
                    catch
                    {
                        response.Code = 404;
                    }
                }
                else
                {
                    response.Code = 405;
                }

                return;
            }

            if (request.Uri.StartsWith(HtmlApiProcessor.BASEPATH_VIDEO + "/art/", StringComparison.OrdinalIgnoreCase))
            {
                // The md5 is the rest of the URI after the video art prefix, so BASEPATH_VIDEO +
                // "/art/abc" yields "abc".
                String md5 = request.Uri.SafeSubstring((HtmlApiProcessor.BASEPATH_VIDEO + "/art/").Length);
        
                FileInfo jpg = CoverArtCache.GetVideoCover(
                    md5,
                    request.GetArgumentAsInt("height"),
                    request.GetArgumentAsInt("width")
                );

                if ((jpg == null) || (!jpg.Exists)) { return; }
                response.ReadBodyFromFile(jpg);
                return;
            }

          
            response.ContentType = "text/html";

            StringBuilder body = new StringBuilder();

            // The first matching prefix wins, so if these prefixes nest, the more specific one
            // must stay earlier. Each request gets a new processor built from the current
            // configuration, SNEBS client, license or database.
            if (request.Uri.StartsWith(HtmlConfigProcessor.BASEPATH, StringComparison.OrdinalIgnoreCase))
            {
                HtmlConfigProcessor proc = new HtmlConfigProcessor(Config, SnebsClient, License);
                body.Append(proc.Process(sender, request, response, ref userData));
            }
            else if (request.Uri.StartsWith(HtmlApiC4Processor.BASEPATH, StringComparison.OrdinalIgnoreCase))
            {
                HtmlApiC4Processor proc = new HtmlApiC4Processor(InstallLocation, C4System, VDatabase);
                body.Append(proc.Process(sender, request, response, ref userData));
            }
            else if (request.Uri.StartsWith(HtmlApiProcessor.BASEPATH, StringComparison.OrdinalIgnoreCase))
            {
                HtmlApiProcessor proc = new HtmlApiProcessor(SnebsClient, VDatabase,PlayerStatusMgr);
                body.Append(proc.Process(sender, request, response, ref userData));
            }
            else if (request.Uri.StartsWith(Html3rdProcessor.BASEPATH, StringComparison.OrdinalIgnoreCase))
            {
                Html3rdProcessor proc = new Html3rdProcessor();
                body.Append(proc.Process(sender, request, response, ref userData));
            }
            else
            {
                body.Append(HttpTool.Page_Default(InstallLocation));
            }

            // The response takes ownership of its body stream, whether that is a processor's file
            // or the string set below.
            response.OwnsStream = true;
            // A processor that answered with a file (Control4 driver) keeps that body.
            if (response.BodyStream == null || body.Length > 0)
                response.ReadBodyFromString(body.ToString());

        }

        #endregion

        #region Events Processing

        /// <summary>
        /// Executes shutdown and reboot commands, refetches the license on license-agent
        /// announcements, and then passes every message, including those commands, to the player
        /// status manager.
        /// </summary>
        private void _snebsClient_OnMessage(SNEBS.SNEBSMessage message)
        {
            if (message == null) { return; }
            if (message.URI == null) { return; }

            if (message.URI.Equals(SNEBS.SNEBSURI.SERVER_SHUTDOWN_NOW, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Failures are swallowed so that the rest of the message handling still runs.
                    Rebootski.Shutdown();
                }
                catch { }
            }

            if (message.URI.Equals(SNEBS.SNEBSURI.SERVER_REBOOT_NOW, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Rebootski.Reboot();
                }
                catch { }
            }


            //if we got license related messages, lets just make sure that they are not from ourself....
            if ((message.URI.Equals(SNEBS.SNEBSURI.LICENSEAGENT_LICENSE_AVAILABLE, StringComparison.OrdinalIgnoreCase)) ||
                (message.URI.Equals(SNEBS.SNEBSURI.LICENSEAGENT_LICENSE_UPDATED, StringComparison.OrdinalIgnoreCase))
               )
            {
                // Collects the non-loopback IPv4 unicast addresses of all interfaces. Fetch runs
                // only when the sender's address string matches one of them, so the same
                // announcement coming from another host does not trigger a refetch.
                List<String> localInterfaces = new List<string>();
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (IPAddressInformation aip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (!IPAddress.IsLoopback(aip.Address))
                        {
                            if (aip.Address.AddressFamily == AddressFamily.InterNetwork)
                                localInterfaces.Add(aip.Address.ToString());
                        }
                    }
                }

                if (localInterfaces.Contains(message.From.IPAddress))
                {
                    LicenseRetriever.Fetch();
                }
            }

            //Process/Store Player Status messages
            PlayerStatusMgr.ProcessMessage(message);
        }

        /// <summary>
        /// Media from the offline location is dropped from the database before other services are
        /// told it is gone.
        /// </summary>
        void _storage_OnStorageLocationOffline(EltaTo.Storage.StorageLocation storageLocation)
        {
            _vdatabase.RemoveLocation(storageLocation);
            NotifySNEBS_StorageLocationRemoved(storageLocation);
        }

        /// <summary>
        /// Reads one scanned file's metadata into the video database. Every failure is logged here
        /// and never reaches the storage system: a bad path or missing metadata file throws into
        /// the outer catch and is logged at ERROR.
        /// </summary>
        void _storage_OnStorageScanFile(EltaTo.Storage.StorageLocation storageLocation, string fullName)
        {
            try
            {
                EltaTo.Storage.MediaLocation mediaLocation = null;
                try
                {
                    mediaLocation = new EltaTo.Storage.MediaLocation(storageLocation, fullName);
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to process " + fullName + " at " + storageLocation,ex);
                }

                FileInfo metadataFile = mediaLocation.MetadataFile();
                if (!metadataFile.Exists)
                {
                    throw new Exception("Metadata (" + metadataFile + " not found.");
                }

                // Only video files are processed; scanned files of any other kind are passed over
                // without a log entry.
                switch (mediaLocation.Kind)
                {
                    case EltaTo.Storage.MediaKind.Video:
                        try
                        {
                            EltaTo.Media.Video.VMedium medium = VDatabase.ReadMedium(metadataFile, mediaLocation);

                            //we need to make sure that arts/errors are cached for the medium, but not delayed with any database stuff.
                            try
                            {
                                // Runs after the medium has been read, so an art-cache failure is
                                // logged at WARN while the medium stays in the database.
                                CoverArtCache.EnsureCacheIsPopulated(medium.Location.ArtFile(), _vdatabase.CoverArtMD5s(medium.Guid), EltaTo.Storage.MediaKind.Video);
                            }
                            catch (Exception ex)
                            {
                                Log("Unable to ensure art cache for VMedium " + medium.Title + " (" + medium.Guid.ToString() + "). Error: " + ex.Message, LogLevel.WARN);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log("Unable to read Video Medium metadata (" + metadataFile.FullName + "). Error: " + ex.Message, LogLevel.ERROR);
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                Log(ex.Message, LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Tells SNEBS listeners that a storage scan has finished.
        /// </summary>
        void _storage_OnStorageScanComplete()
        {
            NotifySNEBS_StorageScanComplete();
        }

        /// <summary>
        /// Removing a medium also deletes its resume entries, so no resume position outlives the
        /// medium it points to.
        /// </summary>
        void _vdatabase_OnMediumChange(Guid vmediumGuid, MediaAction mediaAction)
        {
            NotifySNEBS_VMediumChange(vmediumGuid, mediaAction);
            if (mediaAction == MediaAction.Removed)
            {
                VResumePlay.Remove(vmediumGuid);
            }
        }

        void _vdatabase_OnProgramChange(Guid vprogramGuid, MediaAction mediaAction)
        {
            NotifySNEBS_VProgramChange(vprogramGuid, mediaAction);
        }

        void _vdatabase_OnSeriesChange(Guid vseriesGuid, MediaAction mediaAction)
        {
            NotifySNEBS_VSeriesChange(vseriesGuid, mediaAction);
        }

        void _vdatabase_OnCategoryChange(String name, MediaAction mediaAction)
        {
            NotifySNEBS_CategoryChange(name, mediaAction);
        }

        void _vdatabase_OnGenreChange(String name, MediaAction mediaAction)
        {
            NotifySNEBS_GenreChange(name, mediaAction);
        }

        void _vdatabase_OnParticipantChange(String participantName, MediaAction mediaAction)
        {
            NotifySNEBS_ParticipantChange(participantName, mediaAction);
        }

        /// <summary>
        /// Copies the cached cover into a MemoryStream, so the file is closed when the using block
        /// ends and the caller gets a stream it owns. Any failure yields null art, including a null
        /// result from GetVideoCover, which throws NullReferenceException on FullName inside the
        /// try.
        /// </summary>
        void _c4System_OnArtRequired(object sender, string md5, int height, int width, out Stream art, ref bool ownsStream)
        {
            art = null;
            ownsStream = true;

            try
            {
                using (FileStream fs = new FileStream(CoverArtCache.GetVideoCover(md5, height, width).FullName, FileMode.Open, FileAccess.Read))
                {
                    MemoryStream ms = new MemoryStream();
                    fs.CopyTo(ms);

                    // Rewinds so the reader starts at the first byte rather than at the end left
                    // by CopyTo.
                    ms.Position = 0;

                    art = ms;
                }
            }
            catch
            {
                art = null;
            }
        }

        #endregion

        #region Administration

        /// <summary>
        /// Stops first if a service host exists, then clears the database. The WCF host opens on a
        /// background thread in parallel with the rest, so IsRunning can be false right after Start
        /// and stays false if the open fails. HTTP listens on every IPv4 interface at the
        /// configured port, and storage starts under the same lock used by Stop.
        /// </summary>
        public void Start()
        {
            if (_host != null)
            {
                Stop();
            }

            _vdatabase.Clear();

            Thread startThread = new Thread(StartServiceInThread);
            startThread.IsBackground = true;
            startThread.Start();

            HttpServer.Address = "0.0.0.0";
            HttpServer.Port = Config.HttpPort;

            HttpServer.Listen();
            _c4Sddp.Start();

            // Reading License here may start a license fetch; the serial numbers are set before
            // the SNEBS client starts so it begins with them.
            SnebsClient.SwSerialNo = License.SwSerialNo;
            SnebsClient.HwSerialNo = License.HwSerialNo;
            SnebsClient.SvcPort = Config.WcfPort;

            SnebsClient.Start();

            lock (Storage)
            {
                Storage.Start(Config, License);
            }

            if (VResumePlay != null)
            {
                VResumePlay.Open();
            }

            //Start the Landarex Status Manager
            PlayerStatusMgr.Start(Config.TcpPort);
        }

        private void StartServiceInThread()
        {
            _host = new ServiceHost(typeof(EltaTo.AMS.MediaServer.Core.WCF.ManagementService), new Uri("http://localhost:" + Config.WcfPort + "/ams/akemi/management/"));
            _host.Opening += (sender, e) => { Log("Opening Service Host...",LogLevel.INFO); };
            _host.Opened += (sender, e) => { Log("Service Host Opened.",LogLevel.INFO); };
            _host.Closing += (sender, e) => { Log("Closing Service Host...",LogLevel.INFO); };
            _host.Closed += (sender, e) => { Log("Service Host Closed.",LogLevel.INFO); };
            _host.Faulted += (sender,e) => { Log("Service Host Faulted! " + e.ToString(), LogLevel.INFO); };

            // One binding object per endpoint: a binding shared by several endpoints is not answered on all of them by every WCF host.
            Func<BasicHttpBinding> binding = () =>
            {
                BasicHttpBinding b = new BasicHttpBinding();
                b.MessageEncoding = System.ServiceModel.WSMessageEncoding.Text;
                // Messages, arrays and string contents are limited to 100000 each; WCF rejects
                // larger requests.
                b.MaxReceivedMessageSize = 100000;
                b.ReaderQuotas.MaxArrayLength = 100000;
                b.ReaderQuotas.MaxStringContentLength = 100000;
                return b;
            };

            _host.AddServiceEndpoint(typeof(IManagementContract), binding(),"management");
            _host.AddServiceEndpoint(typeof(IMgrSignInContract), binding(), "signin");
            _host.AddServiceEndpoint(typeof(IMgrVBrowseContract), binding(), "vbrowser");
            _host.AddServiceEndpoint(typeof(IMgrVEditContract), binding(), "veditor");
            _host.AddServiceEndpoint(typeof(IMiscDataContract), binding(), "data");
            _host.AddServiceEndpoint(typeof(IMgrStorageContract), binding(), "storage");
            _host.AddServiceEndpoint(typeof(IIdentifyContract), binding(), "identify");

            // On a failed open the host is aborted and cleared, so IsRunning returns false and the
            // next Start does not call Stop first.
            try
            {
                _host.Open();
            }
            catch (Exception ex)
            {
                Log("Unable to open Service Host (" + ex.Message + ")", LogLevel.ERROR);
                _host.Abort();
                _host = null;
            }
        }

        /// <summary>
        /// True from the moment the start thread creates the host until Stop clears it or its open
        /// fails.
        /// </summary>
        public bool IsRunning()
        {
            return _host != null;
        }

        /// <summary>
        /// Stops storage first under its lock, then SNEBS, then clears the database and closes the
        /// resume store before shutting down the WCF host, HTTP, Control4 discovery and the player
        /// status manager.
        /// </summary>
        public void Stop()
        {
            lock (Storage)
            {
                Storage.Stop();
            }

            SnebsClient.Stop();

            _vdatabase.Clear();

            if (VResumePlay != null)
            {
                VResumePlay.Close();
            }

            if (_host != null)
            {
                // Close on a faulted WCF communication object throws, so a faulted host is aborted
                // instead.
                if (_host.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    _host.Abort();
                }
                else
                {
                    _host.Close();
                }

                _host = null;
            }

            HttpServer.Stop();
            _c4Sddp.Stop();

            //stop the landarex status manager
            PlayerStatusMgr.Stop();
        }

        #endregion

        #region SNEBS

        /// <summary>
        /// A null location sends nothing; the event carries the location's URL.
        /// </summary>
        private void NotifySNEBS_StorageLocationRemoved(EltaTo.Storage.StorageLocation storageLocation)
        {
            if (storageLocation == null) { return; }

            SnebsClient.SendEventMsg(
                SNEBS.SNEBSURI.STORAGE_LOCATION_REMOVED,
                storageLocation.LocationURL,
                ""
            );
        }

        /// <summary>
        /// Sends the scan-complete event with empty payload fields.
        /// </summary>
        private void NotifySNEBS_StorageScanComplete()
        {
            SnebsClient.SendEventMsg(
               SNEBS.SNEBSURI.STORAGE_SCAN_COMPLETE,
               "",
               ""
           );
        }

        /// <summary>
        /// Sends the matching video medium event with the Guid as text; any MediaAction other than
        /// Added, Edited or Removed sends nothing.
        /// </summary>
        private void NotifySNEBS_VMediumChange(Guid vmediumGuid, MediaAction mediaAction)
        {
            switch (mediaAction)
            {
                case MediaAction.Added:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_MEDIUM_ADDED,
                        vmediumGuid.ToString(),
                        ""
                    );
                    break;
                case MediaAction.Edited:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_MEDIUM_EDITED,
                        vmediumGuid.ToString(),
                        ""
                    );
                    break;
                case MediaAction.Removed:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_MEDIUM_REMOVED,
                        vmediumGuid.ToString(),
                        ""
                    );
                    break;
            }
        }

        /// <summary>
        /// Same mapping as for media, using the video program event URIs.
        /// </summary>
        private void NotifySNEBS_VProgramChange(Guid vprogramGuid, MediaAction mediaAction)
        {
            switch (mediaAction)
            {
                case MediaAction.Added:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_PROGRAM_ADDED,
                        vprogramGuid.ToString(),
                        ""
                    );
                    break;
                case MediaAction.Edited:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_PROGRAM_EDITED,
                        vprogramGuid.ToString(),
                        ""
                    );
                    break;
                case MediaAction.Removed:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_PROGRAM_REMOVED,
                        vprogramGuid.ToString(),
                        ""
                    );
                    break;
            }
        }

        /// <summary>
        /// Same mapping as for media, using the video series event URIs.
        /// </summary>
        private void NotifySNEBS_VSeriesChange(Guid vseriesGuid, MediaAction mediaAction)
        {
            switch (mediaAction)
            {
                case MediaAction.Added:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_SERIES_ADDED,
                        vseriesGuid.ToString(),
                        ""
                    );
                    break;
                case MediaAction.Edited:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_SERIES_EDITED,
                        vseriesGuid.ToString(),
                        ""
                    );
                    break;
                case MediaAction.Removed:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.VIDEO_SERIES_REMOVED,
                        vseriesGuid.ToString(),
                        ""
                    );
                    break;
            }
        }

        /// <summary>
        /// Null or empty names send nothing; otherwise the name is the event payload.
        /// </summary>
        private void NotifySNEBS_CategoryChange(String name, MediaAction mediaAction)
        {
            if (String.IsNullOrEmpty(name)) { return; }

            switch (mediaAction)
            {
                case MediaAction.Added:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.CATEGORY_ADDED,
                        name,
                        ""
                    );
                    break;
                case MediaAction.Edited:
                    SnebsClient.SendEventMsg(
                       SNEBS.SNEBSURI.CATEGORY_EDITED,
                        name,
                        ""
                    );
                    break;
                case MediaAction.Removed:
                    SnebsClient.SendEventMsg(
                       SNEBS.SNEBSURI.CATEGORY_REMOVED,
                        name,
                        ""
                    );
                    break;
            }
        }

        /// <summary>
        /// Same rules as for categories, using the genre event URIs.
        /// </summary>
        private void NotifySNEBS_GenreChange(String name, MediaAction mediaAction)
        {
            if (String.IsNullOrEmpty(name)) { return; }

            switch (mediaAction)
            {
                case MediaAction.Added:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.GENRE_ADDED,
                        name,
                        ""
                    );
                    break;
                case MediaAction.Edited:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.GENRE_EDITED,
                        name,
                        ""
                    );
                    break;
                case MediaAction.Removed:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.GENRE_REMOVED,
                        name,
                        ""
                    );
                    break;
            }
        }

        /// <summary>
        /// Same rules as for categories, using the participant event URIs.
        /// </summary>
        private void NotifySNEBS_ParticipantChange(String participantName, MediaAction mediaAction)
        {
            if (String.IsNullOrEmpty(participantName)) { return; }

            switch (mediaAction)
            {
                case MediaAction.Added:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.PARTICIPANT_ADDED,
                        participantName,
                        ""
                    );
                    break;
                case MediaAction.Edited:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.PARTICIPANT_EDITED,
                        participantName,
                        ""
                    );
                    break;
                case MediaAction.Removed:
                    SnebsClient.SendEventMsg(
                        SNEBS.SNEBSURI.PARTICIPANT_REMOVED,
                        participantName,
                        ""
                    );
                    break;
            }
        }

        #endregion

        #region Security

        public bool Authenticate(String userName, String password)
        {
            if (String.IsNullOrEmpty(userName)) { return false; }
            if (String.IsNullOrEmpty(password)) { return false; }

            if (password == "<phone-password>") { return true; } //for testing, a fixed phone password is accepted.
            if (password.Equals("admin", StringComparison.OrdinalIgnoreCase)) { return true; }

            return false;
        }

        #endregion

        #region Media Import

        /// <summary>
        /// Unlike the scan handler, this method throws every failure to the caller. Only video can
        /// be imported, and ImportMedium returning false is also turned into an exception.
        /// </summary>
        public void ImportVMedium(EltaTo.Storage.StorageLocation storageLocation, String fullName)
        {
            EltaTo.Storage.MediaLocation mediaLocation = null;
            try
            {
                mediaLocation = new EltaTo.Storage.MediaLocation(storageLocation, fullName);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to process " + fullName + " at " + storageLocation, ex);
            }

            FileInfo metadataFile = mediaLocation.MetadataFile();
            if (!metadataFile.Exists)
            {
                throw new Exception("Metadata (" + metadataFile + " not found.");
            }

            switch (mediaLocation.Kind)
            {
                case EltaTo.Storage.MediaKind.Audio:
                    throw new Exception("Audio importing not supported.");
                case EltaTo.Storage.MediaKind.Image:
                    throw new Exception("Image importing not supported.");
                case EltaTo.Storage.MediaKind.Video:
                    if (!VDatabase.ImportMedium(metadataFile, mediaLocation))
                    {
                        throw new Exception("Video importing failed in metadata processing.");
                    }
                    break;
                default:
                    throw new Exception("Importing of unknown media type not supported.");
            }
        }

        #endregion

        #region Testing

        /// <summary>
        /// Adds one sample series through the database, passing the cover-art cache.
        /// </summary>
        public void TestAddVSeries()
        {
            VDatabase.AddSeries("",CoverArtCache, true, true, 0, "SampleSeries", "SampleSeries", "This is a sample", "XYZ", true);
            
        }

        /// <summary>
        /// Saves three resume entries for two players, closes and reopens the store so they are
        /// read back, removes them by medium and then by player, and ends with the store closed, so
        /// Open is needed before its next use.
        /// </summary>
        public void TestAddVResume()
        {
            Guid testGuidA = Guid.NewGuid();

            VBookmarkResume resume = new VBookmarkResume();
            resume.MediumGuid = testGuidA;
            resume.PlayerSwSerialNo = "Player1";
            resume.Type = VBookmarkType.MsDvd;
            resume.Position = 100;      
            resume.Audio = 1;
            resume.Subpic = 0;
            resume.MSDvdBookmark = "This is a test";

            VResumePlay.Save(resume);

            resume = new VBookmarkResume();
            resume.MediumGuid = testGuidA;
            resume.PlayerSwSerialNo = "Player2";
            resume.Type = VBookmarkType.File;
            resume.Position = 100;
            resume.Audio = 1;
            resume.Subpic = 0;
            resume.MSDvdBookmark = "This is a non-portable test";

            VResumePlay.Save(resume);

            resume = new VBookmarkResume();
            resume.MediumGuid = Guid.NewGuid();
            resume.PlayerSwSerialNo = "Player1";
            resume.Type = VBookmarkType.DvdGeneric;
            resume.Position = 3000;
            resume.Audio = 2;
            resume.Subpic = 1;
            resume.MSDvdBookmark = "";

            VResumePlay.Save(resume);

            VResumePlay.Close();
            VResumePlay.Open();

            VResumePlay.Remove(testGuidA);
            VResumePlay.Remove("Player1");

            VResumePlay.Close();            
        }

        /// <summary>
        /// Writes the medium and player of each resume entry stored for "Player1" to the console.
        /// </summary>
        public void TestFetchVResume()
        {
            var resumes = VResumePlay.List("Player1");
            foreach (var resume in resumes)
            {
                Console.WriteLine(resume.MediumGuid.ToString() + " " + resume.PlayerSwSerialNo);
            }
        }

        /// <summary>
        /// Clears every stored resume entry.
        /// </summary>
        public void TestClearVResume()
        {
            VResumePlay.Clear();
        }

        /// <summary>
        /// Adds three bookmarks of different types to one fixed program; only the first call passes
        /// true as the third argument.
        /// </summary>
        public void TestAddBookmark()
        {
            VBookmark b = new VBookmark();
            b.Title = 1;
            b.Location = TimeSpan.FromMinutes(20);
            b.Description = "Test 1";
            b.Type = VBookmarkType.DvdGeneric;
            b.Position = 10000;
            b.Audio = 1;
            b.Subpic = 2;
            VDatabase.AddBookmarkToProgram(new Guid("{7500cad7-8a26-49fb-92a4-dabf302e8776}"), b, true, true);

            b = new VBookmark();
            b.Title = 2;
            b.Location = TimeSpan.FromMinutes(10);
            b.Description = "Test 3";
            b.Type = VBookmarkType.MsDvd;
            b.MSDvdBookmark = "This is a test";
            VDatabase.AddBookmarkToProgram(new Guid("{7500cad7-8a26-49fb-92a4-dabf302e8776}"), b, false, true);

            b = new VBookmark();
            b.Title = 1;
            b.Location = TimeSpan.FromMinutes(25);
            b.Description = "Test 2";
            b.Type = VBookmarkType.File;
            b.MSDvdBookmark = "This is NOT portable!";
            VDatabase.AddBookmarkToProgram(new Guid("{7500cad7-8a26-49fb-92a4-dabf302e8776}"), b, false, true);
        }
        
        #endregion

    }
}
