/*
 * Serves the HTTP API under BASEPATH for a C4System. It offers four actions: send a driver file
 * from the install folder, ask for a navigator refresh, clear one controller's media, and push the
 * whole series or medium list to a controller. Each command reads its arguments from the path
 * segments after the command name, in order, using Pop. A segment that cannot be parsed leaves its
 * default: the caller's address, or 0. Library entries are read from VDatabase in pages of 100 and
 * turned into C4Video objects, then sent in one Refresh call. Logging goes through Log, which
 * drops any message below LogFilter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Alvotor.AppCtrl.Control4;
using Alvotor.Logging;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
using Alvotor.Utilities.Extensions;
using EltaTo.AMS.MediaServer.Video.Database;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
namespace EltaTo.AMS.MediaServer.Core.Http
{
    /// <summary>
    /// Keeps the install folder, the C4System and the VDatabase it was built with, and uses them
    /// for every request. The references can only be set by the constructor.
    /// </summary>
    public class HtmlApiC4Processor
    {
        /// <summary>
        /// Each command route below is this prefix plus a command name. Routes are matched by
        /// prefix, so anything after the command name becomes its path arguments.
        /// </summary>
        public static readonly string BASEPATH = "/ams/akemi/api/control4";

        /// <summary>
        /// Source label attached to every message Log writes. It can be replaced through LogSource.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Control4");
        /// <summary>
        /// Public field that LogFilter also reads and writes, so setting either changes the
        /// threshold that Log uses.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Information;

        private DirectoryInfo _installLocation;
        /// <summary>
        /// Root folder for driver downloads. A requested file is sent only if IsWithinFolder places
        /// it inside this folder.
        /// </summary>
        public DirectoryInfo InstallLocation
        {
            get { return _installLocation; }
            private set { _installLocation = value; }
        }
        private C4System _c4System;
        public C4System C4System
        {
            get { return _c4System; }
            private set { _c4System = value; }
        }
        private VDatabase _vDatabase;
        public VDatabase VDatabase
        {
            get { return _vDatabase; }
            private set { _vDatabase = value; }
        }

        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        /// <summary>
        /// c4System must be non-null, because its LogFilter is read here and becomes this
        /// processor's threshold. installLocation and vDatabase are not checked; they are used only
        /// when the driver or refresh routes are hit.
        /// </summary>
        public HtmlApiC4Processor(DirectoryInfo installLocation, C4System c4System, VDatabase vDatabase)
        {
            this.InstallLocation = installLocation;
            this.C4System = c4System;
            this.VDatabase = vDatabase;

            this.LogFilter = this.C4System.LogFilter;
        }

        /// <summary>
        /// Writes the message only when level is at or above _logFilter. Every call in this class
        /// passes LogLevel.All, so whether those messages appear depends on where All sorts against
        /// the filter.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.All)
        {
            if (level >= this._logFilter)
            {
                Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
            }
        }
        
        #region HTTP Handler
        /// <summary>
        /// Checks the command prefixes in order, ignoring case, and the first match wins. The three
        /// command routes return "OK". The driver route writes its body through response and
        /// returns an empty string. Unknown routes also return an empty string.
        /// </summary>
        public string Process(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData)
        {
            if (null == sender) { throw new ArgumentNullException("sender"); }
            if (null == request) { throw new ArgumentNullException("request"); }
            if (null == response) { throw new ArgumentNullException("response"); }
            string uri = request.Uri;
            StringBuilder sb = new StringBuilder();

            // Version...
            if (uri.StartsWith(BASEPATH + "/driver", StringComparison.OrdinalIgnoreCase))
            {
                string uriVersion = uri.SafeSubstring((BASEPATH + "/driver/").Length);
                FileInfo file = InstallLocation.GetFileInfo(uriVersion);
                if (IsWithinFolder(InstallLocation, file) && file.Exists)
                {
                    response.ContentType = "application/octet-stream";
                    response.ReadBodyFromFile(file);
                }
            }
            else if (uri.StartsWith(BASEPATH + "/RefreshNavigators", StringComparison.OrdinalIgnoreCase))
            {
                // Expected path: /RefreshNavigators/{ip}/{port}. The address defaults to the
                // remote end of the requesting connection, despite the variable name serverIP, and
                // a valid ip segment replaces it. The port defaults to 0.
                string uriRefresh = uri.SafeSubstring((BASEPATH + "/RefreshNavigators/").Length);
                
                IPAddress serverIP = null;
                IPEndPoint serverEP = null;
                if (request.Client != null)
                {
                    serverEP = request.Client.Client.RemoteEndPoint as IPEndPoint;
                }
                if (serverEP != null)
                    serverIP = serverEP.Address;

                // Pop reads segments left to right, so the order of these calls sets the order of
                // segments in the URL.
                string ip = Pop(ref uriRefresh);
                if (!string.IsNullOrEmpty(ip))
                {
                    try
                    {
                        // An address that fails to parse is ignored by the empty catch, and the
                        // caller's address stays in use.
                        serverIP = IPAddress.Parse(ip);
                    }
                    catch { }
                }
                int portApp = 0;
                string port = Pop(ref uriRefresh);
                if (!string.IsNullOrEmpty(port))
                {
                    try
                    {
                        portApp = int.Parse(port);
                    }
                    catch { }
                }

                Log("Requesting Refresh Navigators...", LogLevel.All);
                this.C4System.RefreshNavigators(serverIP, portApp);
                sb.Append("OK");
            }
            else if (uri.StartsWith(BASEPATH + "/ClearMediaOnController", StringComparison.OrdinalIgnoreCase))
            {
                // Expected path: /ClearMediaOnController/{id}/{ip}/{port}. For example, "7/x/9000"
                // gives id 7. "x" fails to parse, so clientIP stays the caller's address, and the
                // port is 9000.
                string uriClear = uri.SafeSubstring((BASEPATH + "/ClearMediaOnController/").Length);

                IPAddress clientIP = null;
                IPEndPoint clientEP = null;
                if (request.Client != null)
                {
                    clientEP = request.Client.Client.RemoteEndPoint as IPEndPoint;
                }
                if (clientEP != null)
                    clientIP = clientEP.Address;

                int id = 0;
                string sid = Pop(ref uriClear);
                if (!string.IsNullOrEmpty(sid))
                {
                    try
                    {
                        id = int.Parse(sid);
                    }
                    catch { }
                }
                string clientIp = Pop(ref uriClear);
                if (!string.IsNullOrEmpty(clientIp))
                {
                    try
                    {
                        clientIP = IPAddress.Parse(clientIp);
                    }
                    catch { }
                }
                int portController = 0;
                string clientPort = Pop(ref uriClear);
                if (!string.IsNullOrEmpty(clientPort))
                {
                    try
                    {
                        portController = int.Parse(clientPort);
                    }
                    catch { }
                }

                Log("Requesting Clear Media on Controller (" + id.ToString() + " @ " + clientIP.ToString() + ":" + portController.ToString() + ")", LogLevel.All);
                this.C4System.Clear(id, clientIP, portController);
                sb.Append("OK");
            }
            else if (uri.StartsWith(BASEPATH + "/RefreshSeriesOnController", StringComparison.OrdinalIgnoreCase) ||
                     uri.StartsWith(BASEPATH + "/RefreshMediumsOnController", StringComparison.OrdinalIgnoreCase))
            {
                // 1 means series and 2 means mediums. The two prefixes cannot both match, so
                // exactly one of the blocks below sets the value and cuts the arguments off
                // uriRefresh.
                int mediaType = 0;
                string uriRefresh = uri;
                if (uri.StartsWith(BASEPATH + "/RefreshSeriesOnController", StringComparison.OrdinalIgnoreCase))
                {
                    uriRefresh = uri.SafeSubstring((BASEPATH + "/RefreshSeriesOnController/").Length);
                    mediaType = 1;
                }
                if (uri.StartsWith(BASEPATH + "/RefreshMediumsOnController", StringComparison.OrdinalIgnoreCase))
                {
                    uriRefresh = uri.SafeSubstring((BASEPATH + "/RefreshMediumsOnController/").Length);
                    mediaType = 2;
                }

                IPAddress clientIP = null;
                IPEndPoint clientEP = null;
                if (request.Client != null)
                {
                    clientEP = request.Client.Client.RemoteEndPoint as IPEndPoint;
                }
                if (clientEP != null)
                    clientIP = clientEP.Address;

                int id = 0;
                string sid = Pop(ref uriRefresh);
                if (!string.IsNullOrEmpty(sid))
                {
                    try
                    {
                        id = int.Parse(sid);
                    }
                    catch { }
                }
                string clientIp = Pop(ref uriRefresh);
                if (!string.IsNullOrEmpty(clientIp))
                {
                    try
                    {
                        clientIP = IPAddress.Parse(clientIp);
                    }
                    catch { }
                }
                int portController = 0;
                string clientPort = Pop(ref uriRefresh);
                if (!string.IsNullOrEmpty(clientPort))
                {
                    try
                    {
                        portController = int.Parse(clientPort);
                    }
                    catch { }
                }

                // Each flag is true only when the query argument equals "True", ignoring case. A
                // missing or different value gives false.
                bool clearAll = "True".Equals(request.GetArgumentAsString("ClearAll"), StringComparison.OrdinalIgnoreCase);
                bool noInterrupt = "True".Equals(request.GetArgumentAsString("NoInterrupt"), StringComparison.OrdinalIgnoreCase);
                bool includeArt = "True".Equals(request.GetArgumentAsString("IncludeArt"), StringComparison.OrdinalIgnoreCase);
                int height = request.GetArgumentAsInt("Height");
                int width = request.GetArgumentAsInt("Width");

                // resultsCount starts at 1000 only so the loop is entered. Each database call
                // replaces it with the count the database reports. The loop ends once enough items
                // are collected, or when an empty page sets it to 0. If three calls return 100,
                // 100 and 50 items and report 250, the count reaches 250 after the third call and
                // the loop stops.
                List<C4Video> c4Videos = new List<C4Video>();

                int page = 0;
                int itemsPerPage = 100;
                int resultsCount = 1000;
                while (c4Videos.Count < resultsCount)
                {
                    List<VSeries> lstSeries;
                    switch (mediaType)
                    {
                        case 1:
                            lstSeries = this.VDatabase.ListAllSeries(page, itemsPerPage, out resultsCount, "Title", true); // Tolerance for huge collections
                            if (lstSeries == null || lstSeries.Count <= 0)
                            {
                                // The break below leaves only the switch, not the while loop. The
                                // loop ends because c4Videos.Count < 0 can never be true.
                                resultsCount = 0; // Terminate loop
                                break;
                            }

                            foreach (VSeries vs in lstSeries)
                            {
                                // C4Video
                                C4Video c4Video = new C4Video();
                                // The "S-" and "M-" prefixes keep series and medium ids apart in
                                // the controller's single SystemGuid field.
                                c4Video.SystemGuid = "S-" + vs.Guid.ToString();
                                c4Video.Title = vs.TitleDisplay;
                                c4Video.ArtMD5 = vs.ArtMD5;
                                c4Video.AspectRatio = AspectRatioHelper.ToLongString(vs.Aggregate.VideoAspectRatio);
                                c4Video.AudienceRating = AudienceRatingHelper.ToPrettyString(vs.Aggregate.AudienceRating);
                                c4Video.Description = vs.Description;
                                // Only the first common director and first common genre are kept,
                                // but every common actor is added to the cast.
                                if (vs.Aggregate.DirectorsCommon.Count > 0)
                                    c4Video.Director = vs.Aggregate.DirectorsCommon[0].Display;
                                if (vs.Aggregate.GenresCommon.Count > 0)
                                    c4Video.Genre = vs.Aggregate.GenresCommon[0];
                                foreach (Participant p in vs.Aggregate.ActorsCommon)
                                    c4Video.AddCast(p.Display);
                                c4Video.ReleaseYear = vs.Aggregate.ReleaseDate.Year;
                                c4Video.RunningTime = vs.Aggregate.RunningTime;
                                c4Videos.Add(c4Video);
                            }

                            // page grows by itemsPerPage each round, so the calls pass 0, 100, 200
                            // and so on.
                            page += itemsPerPage;
                            break;

                        case 2:
                            // Same conversion as the series case, except that Description is not
                            // set for mediums.
                            List<VMedium> lstMediums = this.VDatabase.ListMediums(page, itemsPerPage, out resultsCount, null, null, null, null, AudienceRating.NotRated, null, "Title", true);
                            if (lstMediums == null || lstMediums.Count <= 0)
                            {
                                resultsCount = 0; // Terminate loop
                                break;
                            }

                            foreach (VMedium vm in lstMediums)
                            {
                                // C4Video
                                C4Video c4Video = new C4Video();
                                c4Video.SystemGuid = "M-" + vm.Guid.ToString();
                                c4Video.Title = vm.TitleDisplay;
                                c4Video.ArtMD5 = vm.ArtMD5;
                                c4Video.AspectRatio = AspectRatioHelper.ToLongString(vm.Aggregate.VideoAspectRatio);
                                c4Video.AudienceRating = AudienceRatingHelper.ToPrettyString(vm.Aggregate.AudienceRating);
                                if (vm.Aggregate.DirectorsCommon.Count > 0)
                                    c4Video.Director = vm.Aggregate.DirectorsCommon[0].Display;
                                if (vm.Aggregate.GenresCommon.Count > 0)
                                    c4Video.Genre = vm.Aggregate.GenresCommon[0];
                                foreach (Participant p in vm.Aggregate.ActorsCommon)
                                    c4Video.AddCast(p.Display);
                                c4Video.ReleaseYear = vm.Aggregate.ReleaseDate.Year;
                                c4Video.RunningTime = vm.Aggregate.RunningTime;
                                c4Videos.Add(c4Video);
                            }

                            page += itemsPerPage;
                            break;
                    }
                }

                // Sends the whole collected list in one Refresh call, together with the query
                // flags and the requested image size.
                Log("Requesting Refresh " + c4Videos.Count.ToString() + " Media on Controller (" + id.ToString() + " @ " + clientIP.ToString() + ":" + portController.ToString() + ")", LogLevel.All);
                this.C4System.Refresh(id, clientIP, portController, c4Videos, includeArt, height, width, clearAll, noInterrupt);

                sb.Append("OK");
            }
            return sb.ToString();
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Adds a trailing separator before the prefix test, so a sibling folder whose name only
        /// starts with the folder's name is not accepted. Path.GetFullPath resolves ".." segments
        /// before the comparison. A null folder or file returns false.
        /// </summary>
        private static bool IsWithinFolder(DirectoryInfo folder, FileInfo file)
        {
            if (folder == null || file == null)
                return false;
            string basePath = folder.FullName;
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(file.FullName).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the text before the first '/' and removes it, together with that slash, from
        /// uri. "7/x/9000" returns "7" and leaves "x/9000". Text with no slash is returned whole
        /// and leaves uri empty. A leading slash gives an empty segment, so the caller keeps its
        /// default. uri must not be null, because IndexOf is called on it.
        /// </summary>
        private string Pop(ref string uri)
        {
            string pop = uri;
            if (uri.IndexOf('/') >= 0)
            {
                pop = uri.SafeSubstring(0, uri.IndexOf('/'));
                uri = uri.SafeSubstring(uri.IndexOf('/') + 1);
            }
            else
            {
                pop = uri;
                uri = "";
            }
            return pop;
        }

        #endregion

    }
}
