/*
 * Serves the player's small HTTP control API. Process receives each request path from the HTTP
 * server and either returns an HTML help page or turns the path into an ActionRequestMessage.
 * Paths under BASEPATH_CONTROL are matched case-insensitively against a fixed set of command
 * routes. A matched command is raised through OnActionRequest and the reply body shrinks to "OK".
 * Configuration reads go the other way: ConfigGet raises OnConfigRequest so a subscriber can hand
 * back a Configuration whose value becomes the body. Both events share one lock, and their
 * handlers run synchronously inside Process, so the HTTP reply waits until every handler has
 * returned.
 */
namespace EltaTo.AMS.Landarex.Core.Http {
    using System;
    using System.Text;
    using System.Windows.Input;

    using EltaTo.AMS.Landarex.Control;

    using Alvotor.Sockets.TCP.HTTP.Server;
    using Alvotor.Utilities.Extensions;
    using Alvotor.WPF;

    /// <summary>
    /// Holds no request state of its own, only the two subscriber lists, so one instance can serve
    /// every request as long as the subscribers tolerate being called from whatever thread invokes
    /// Process.
    /// </summary>
    public class HtmlApiProcessor {
        /// <summary>
        /// Single lock object guarding both delegate fields, so adding, removing and snapshotting
        /// handlers for either event never interleave.
        /// </summary>
        private object _eventLocker = new object();

        /// <summary>
        /// Root of the API; any path that matches neither the control prefix nor the direct-play
        /// route falls through to the home page, and the navigation links on every page point back
        /// here.
        /// </summary>
        public static readonly string BASEPATH = "/ams/landarex/api";
        /// <summary>
        /// Equal to BASEPATH plus "/control". Every route test in Process and every link on the
        /// generated pages is built by appending to this value, so changing it moves all routes and
        /// links together.
        /// </summary>
        public static readonly string BASEPATH_CONTROL = "/ams/landarex/api/control";

        #region Events

        /// <summary>
        /// Recreates the lock object if the field is ever null. The field initializer normally
        /// guarantees a value, so this only guards against the field being cleared later.
        /// </summary>
        protected object EventLocker {
            get {
                if (this._eventLocker == null)
                    this._eventLocker = new object();
                return (this._eventLocker);
            }
        }

        /// <summary>
        /// Receives the processor as sender and the message built from the request path.
        /// </summary>
        public delegate void ActionRequestDelegate(object sender, ActionRequestMessage arm);
        protected ActionRequestDelegate _onActionRequest;
        /// <summary>
        /// Custom accessors so that subscription changes happen under EventLocker instead of the
        /// compiler-generated accessors.
        /// </summary>
        public event ActionRequestDelegate OnActionRequest {
            add {
                lock (this.EventLocker)
                    this._onActionRequest += value;
            }
            remove {
                lock (this.EventLocker) {
                    // Removing null clears every subscriber at once; a plain "-= null" would leave
                    // the list unchanged.
                    if (value == null)
                        this._onActionRequest = null;
                    else
                        this._onActionRequest -= value;
                }
            }
        }
        /// <summary>
        /// Copies the delegate under the lock and invokes the copy outside it, so a handler may
        /// subscribe or unsubscribe without deadlocking and a concurrent removal cannot null the
        /// field between the check and the call. If a handler throws, the remaining handlers are
        /// skipped and the exception leaves Process.
        /// </summary>
        protected virtual void NotifyOnActionRequest(ActionRequestMessage arm) {
            ActionRequestDelegate OnActionRequestLocal;
            lock (this.EventLocker)
                OnActionRequestLocal = this._onActionRequest;
            if (OnActionRequestLocal != null) OnActionRequestLocal(this, arm);
        }

        /// <summary>
        /// The Configuration is passed by reference so that a handler can assign the instance the
        /// caller should read from, rather than receiving one.
        /// </summary>
        public delegate void ConfigRequestDelegate(object sender, ref Configuration config);
        protected ConfigRequestDelegate _onConfigRequest;
        public event ConfigRequestDelegate OnConfigRequest {
            add {
                lock (this.EventLocker)
                    this._onConfigRequest += value;
            }
            remove {
                lock (this.EventLocker) {
                    if (value == null)
                        this._onConfigRequest = null;
                    else
                        this._onConfigRequest -= value;
                }
            }
        }
        /// <summary>
        /// Same snapshot-then-invoke pattern as NotifyOnActionRequest. Every handler sees the same
        /// ref variable, so when several handlers assign it, the last one to run decides what
        /// ConfigGet reads; with no subscribers the variable keeps whatever the caller passed in.
        /// </summary>
        protected virtual void NotifyOnConfigRequest(ref Configuration config) {
            ConfigRequestDelegate OnConfigRequestLocal;
            lock (this.EventLocker)
                OnConfigRequestLocal = this._onConfigRequest;
            if (OnConfigRequestLocal != null) OnConfigRequestLocal(this, ref config);
        }

        #endregion


        /// <summary>
        /// Returns the complete response body as a string and never writes to response itself.
        /// There are three outcomes: an HTML page (home, control or direct play), the literal "OK"
        /// when a command was recognised and dispatched, or the raw configuration value for a
        /// config read.
        /// </summary>
        public string Process(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData) {
            if (sender == null) throw new ArgumentNullException("sender");
            if (request == null) throw new ArgumentNullException("request");
            if (response == null) throw new ArgumentNullException("response");

            // The request's Uri is compared as-is with Equals and StartsWith using
            // OrdinalIgnoreCase, so "/AMS/Landarex/API/Control/Cursor/Set/Up" matches the same
            // route as its lower-case form.
            string path = request.Uri;
            StringBuilder resultData = new StringBuilder();

            // Check if request is for 'Control Direct'
            if (path.Equals(BASEPATH_CONTROL + "/directplay", StringComparison.OrdinalIgnoreCase)) {
                resultData.Append(HttpTool.PageHeader());
                resultData.Append(HtmlApiProcessor.Page_DirectPlay());
                resultData.Append(HttpTool.PageFooter());
                return (resultData.ToString());
            }

            // Check if request is for 'Control'
            if (path.StartsWith(BASEPATH_CONTROL, StringComparison.OrdinalIgnoreCase)) {
                // The control page is built before the command is known. When a command matches,
                // the page is discarded and replaced with "OK"; when nothing matches, the page is
                // the reply.
                resultData.Append(HttpTool.PageHeader());
                resultData.Append(HtmlApiProcessor.Page_Control());

                // Stays null unless a route below matches. The tests are independent ifs rather
                // than else-ifs, so every one runs on each request and a later match would
                // overwrite an earlier one; the exact-match routes are all distinct, so at most
                // one of them can hit.
                ActionRequestMessage arm = null;
                if (path.Equals(BASEPATH_CONTROL + "/mode/set/audio", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Mode_Audio, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/mode/set/image", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Mode_Image, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/mode/set/video", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Mode_Video, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/mode/set/plexmc", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Mode_PlexMC, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/mode/set/next", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Mode_Next, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/mode/set/setup", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Mode_Setup, PlayerActionSource.HTTP);

                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/menu", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Menu, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/up", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Up, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/down", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Down, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/left", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Left, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/right", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Right, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/enter", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Enter, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/cancel", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cancel, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/pageup", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_Page_Up, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/pagedown", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_Page_Down, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/home", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_Home, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/cursor/set/end", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Cursor_End, PlayerActionSource.HTTP);

                if (path.Equals(BASEPATH_CONTROL + "/transport/set/play", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_Play, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/transport/set/pause", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_Pause, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/transport/set/stop", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_Stop, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/transport/set/record", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_Record, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/transport/set/previous", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_Prev, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/transport/set/next", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_Next, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/transport/set/rewind", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_Rewind, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/transport/set/fastforward", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Transport_FastForward, PlayerActionSource.HTTP);

                if (path.Equals(BASEPATH_CONTROL + "/audio/set/next", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Stream_Audio_Next, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/subpicture/set/next", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Stream_Subpic_Next, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/subpicture/toggle_onoff", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Stream_Subpic_ToggleOnOff, PlayerActionSource.HTTP);

                if (path.Equals(BASEPATH_CONTROL + "/action/detail/toggle", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Detail_Show, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/action/filter/toggle", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Filter_Show, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/action/sort/toggle", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Sort_Show, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/action/letterjump/toggle", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.LetterJump_Show, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/action/disc/toggle", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Disc_Show, PlayerActionSource.HTTP);

                if (path.Equals(BASEPATH_CONTROL + "/action/shutdown", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Power_Off, PlayerActionSource.HTTP);
                if (path.Equals(BASEPATH_CONTROL + "/action/reboot", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Power_Restart, PlayerActionSource.HTTP);

                // Everything after the prefix becomes Data unchanged. For example,
                // ".../config/set/audio/hdmi" gives Data "hdmi", and a path ending in the trailing
                // slash gives an empty string. The StartsWith test guarantees the path is at least
                // as long as the prefix, so Substring cannot run past the end.
                if (path.StartsWith(BASEPATH_CONTROL + "/config/set/audio/", StringComparison.OrdinalIgnoreCase))
                    arm = new ActionRequestMessage(PlayerAction.Reconfigure_Audio, PlayerActionSource.HTTP) { Data = path.Substring((BASEPATH_CONTROL + "/config/set/audio/").Length) };

                // ConfigGet clears the builder and writes only the requested value in place of the
                // header and control page. arm stays null on this route, so that value is what
                // gets returned, followed by the footer that is appended below.
                if (path.StartsWith(BASEPATH_CONTROL + "/config/get/", StringComparison.OrdinalIgnoreCase))
                    this.ConfigGet(path, resultData);

                // Turns the path segment after "/keypress/" into a WPF Key and sends it as a
                // key-press message, so any key name KeyUtilities.StringToKey understands can be
                // sent without its own route.
                if (path.StartsWith(BASEPATH_CONTROL + "/keypress/", StringComparison.OrdinalIgnoreCase)) {
                    bool modifierOnly = false;
                    // SafeSubstring takes the text after the prefix. StringToKey also reports
                    // through modifierOnly whether that text named only a modifier, and that flag
                    // travels with the key in the message. Key.Escape is passed as its third
                    // argument.
                    arm = new ActionRequestMessage(Alvotor.WPF.KeyUtilities.StringToKey(path.SafeSubstring((BASEPATH_CONTROL + "/keypress/").Length), out modifierOnly, Key.Escape), modifierOnly, PlayerActionSource.HTTP);
                }

                // The six GUID routes below share one pattern: take the text after the prefix and
                // parse it as a Guid. Any parse failure is swallowed and leaves Guid.Empty, and
                // the message is still dispatched with that empty Guid.
                if (path.StartsWith(BASEPATH_CONTROL + "/video/select/series/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    // The start index is BASEPATH_CONTROL.Length (25) plus
                    // "/video/select/series/".Length (21), so the Guid text begins at character
                    // 46. Anything after the Guid, such as a trailing slash, makes the parse fail
                    // and yields Guid.Empty.
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/select/series/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Series, guid, PlayerActionGuidAction.Select, PlayerActionSource.HTTP);
                }
                // Same target type as the series select route above, but the message carries
                // PlayerActionGuidAction.Open instead of Select.
                if (path.StartsWith(BASEPATH_CONTROL + "/video/open/series/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/open/series/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Series, guid, PlayerActionGuidAction.Open, PlayerActionSource.HTTP);
                }
                // Program routes send PlayerAction.Video_Program with the same Select/Open
                // distinction as the series routes.
                if (path.StartsWith(BASEPATH_CONTROL + "/video/select/program/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/select/program/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Program, guid, PlayerActionGuidAction.Select, PlayerActionSource.HTTP);
                }
                if (path.StartsWith(BASEPATH_CONTROL + "/video/open/program/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/open/program/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Program, guid, PlayerActionGuidAction.Open, PlayerActionSource.HTTP);
                }

                // The "disc" play routes map to PlayerActionGuidAction.Play1 and the "movie" play
                // routes to Play2, for both programs and media.
                if (path.StartsWith(BASEPATH_CONTROL + "/video/play/disc/program/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/play/disc/program/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Program, guid, PlayerActionGuidAction.Play1, PlayerActionSource.HTTP);
                }
                if (path.StartsWith(BASEPATH_CONTROL + "/video/play/movie/program/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/play/movie/program/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Program, guid, PlayerActionGuidAction.Play2, PlayerActionSource.HTTP);
                }

                // Medium routes differ from program routes only in sending
                // PlayerAction.Video_Medium; the Guid parsing is identical.
                if (path.StartsWith(BASEPATH_CONTROL + "/video/play/disc/medium/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/play/disc/medium/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Medium, guid, PlayerActionGuidAction.Play1, PlayerActionSource.HTTP);
                }
                if (path.StartsWith(BASEPATH_CONTROL + "/video/play/movie/medium/", StringComparison.OrdinalIgnoreCase)) {
                    Guid guid = Guid.Empty;
                    try { guid = new Guid(path.SafeSubstring(BASEPATH_CONTROL.Length + "/video/play/movie/medium/".Length)); }
                    catch {}
                    arm = new ActionRequestMessage(PlayerAction.Video_Medium, guid, PlayerActionGuidAction.Play2, PlayerActionSource.HTTP);
                }
                
                // Appended on every control-prefix path, including the config read, so a config
                // reply is the bare value followed by the footer markup.
                resultData.Append(HttpTool.PageFooter());

                // Only a recognised command reaches the handlers. The notification runs before the
                // body is replaced, so an exception thrown by a handler escapes Process and no
                // "OK" is produced.
                if (arm != null) {
                    this.NotifyOnActionRequest(arm);
                    resultData.Clear();
                    resultData.Append("OK");
                }
                return (resultData.ToString());
            }

            // Send Home response
            resultData.Append(HttpTool.PageHeader());
            resultData.Append(HtmlApiProcessor.Page_Home());
            resultData.Append(HttpTool.PageFooter());
            return (resultData.ToString());
        }

        /// <summary>
        /// Replaces the page with the requested configuration value. Kept apart from Process so
        /// that only a config request loads the configuration type.
        /// </summary>
        private void ConfigGet(string path, StringBuilder resultData) {
            // Starts as null and is only replaced if an OnConfigRequest subscriber assigns it.
            // With no subscriber the body ends up empty.
            Configuration config = null;
            this.NotifyOnConfigRequest(ref config);

            // Clears the builder before the null check, so the header and control page that
            // Process already appended are dropped even when no configuration is available.
            resultData.Clear();
            if (config != null) {
                // Prefix tests, so a longer path such as ".../config/get/parentalrating/x" still
                // returns the rating. The two names already differ at "parentalr" and "parentalp",
                // so a request can never match both.
                if (path.StartsWith(BASEPATH_CONTROL + "/config/get/parentalrating", StringComparison.OrdinalIgnoreCase))
                    resultData.Append(config.ParentalRating);
                if (path.StartsWith(BASEPATH_CONTROL + "/config/get/parentalpassword", StringComparison.OrdinalIgnoreCase))
                    resultData.Append(config.ParentalPassword);
            }
        }

        /// <summary>
        /// Static HTML for the API root: a navigation bar with the current page in bold, followed
        /// by a short explanation of addressing a player directly versus routing commands through
        /// the server by software serial number.
        /// </summary>
        public static string Page_Home() {
            StringBuilder sb = new StringBuilder();
            // The three pages share this navigation bar. Each one bolds its own entry and links
            // the other two, so a new page needs an entry added to all three.
            sb.Append("<b>API</b>&nbsp;&nbsp;|&nbsp;&nbsp;<A Href=\"" + BASEPATH_CONTROL + "\">Control</A>&nbsp;&nbsp;|&nbsp;&nbsp;<A Href=\"" + BASEPATH_CONTROL + "/directplay\">Direct Play</A><p />");
            sb.Append("This simple one-way API is used to control a player directly. ");
            sb.Append("This is not the preferred method. A better approach is to send ");
            sb.Append("all control through the server's control API. Doing so allows ");
            sb.Append("players to be controlled without knowing IP addresses (which ");
            sb.Append("may change) and instead address players with serial numbers ");
            sb.Append("(which should never change).<p />");
            sb.Append("To control a player by sending commands to a server, the URL must be ");
            sb.Append("modified for the server to identify the player. The first part of the ");
            sb.Append("URL \"/ams/landarex/api\" is replaced with \"ams/akemi/api/player/[swSerialNo]\", ");
            sb.Append("where [swSerialNo] is the software serial number of the player to be controlled.<p />");
            sb.Append("Example:<ul>");
            // These example paths are display text only and are never parsed by Process.
            sb.Append("<li>Direct to player 5121: /ams/landarex/api/control/cursor/set/enter</li>");
            sb.Append("<li>To server for player 5151: /ams/akemi/api/player/[Software Serial #]/control/cursor/set/enter</li>");
            sb.Append("</ul>");
            sb.Append("<p /><b>Note:</b> The server and player listen for commands on different ");
            sb.Append("ports. Be sure to use the correct port for the proper target.<p />");
            return (sb.ToString());
        }

        /// <summary>
        /// Builds the table of clickable command links. Every href is BASEPATH_CONTROL plus one of
        /// the exact routes tested in Process, so renaming a route there means updating its link
        /// here. Shutdown, reboot, config, keypress and the GUID routes have no links.
        /// </summary>
        public static string Page_Control() {
            StringBuilder sb = new StringBuilder();
            sb.Append("<A Href=\"" + BASEPATH + "\">API</A>&nbsp;&nbsp;|&nbsp;&nbsp;<b>Control</b>&nbsp;&nbsp;|&nbsp;&nbsp;<A Href=\"" + BASEPATH_CONTROL + "/directplay\">Direct Play</A><p />");
            sb.Append("<table border=\"1\">");

            sb.Append("<tr><th>Modes</th><td>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            // target="_blank" opens each command in a new browser window, which shows the "OK"
            // reply while the control page itself stays open.
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/mode/set/audio\" target=\"_blank\">Audio</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/mode/set/image\" target=\"_blank\">Image</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/mode/set/video\" target=\"_blank\">Video</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/mode/set/plexmc\" target=\"_blank\">PlexMC</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/mode/set/next\" target=\"_blank\">Next</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/mode/set/setup\" target=\"_blank\">Setup</A>");
            sb.Append("</td></tr>");

            // Empty full-width row used only as vertical spacing between the groups of links.
            sb.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");

            // Nested three-row, six-column grid laid out like a remote control: Up above Enter,
            // Left and Right beside it, Down below, with paging and Home/End off to the right.
            // Empty cells keep the columns aligned.
            sb.Append("<tr><th>Cursor</th><td>");
            sb.Append("<table cellpadding=\"10\">");
            sb.Append("  <tr>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/menu\" target=\"_blank\">Menu</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/up\" target=\"_blank\">Up</A></td>");
            sb.Append("    <td>&nbsp;</td>");
            sb.Append("    <td>&nbsp;</td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/pageup\" target=\"_blank\">Page Up</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/home\" target=\"_blank\">Home</A></td>");
            sb.Append("  </tr>");
            sb.Append("  <tr>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/left\" target=\"_blank\">Left</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/enter\" target=\"_blank\">Enter</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/right\" target=\"_blank\">Right</A></td>");
            sb.Append("    <td>&nbsp;</td>");
            sb.Append("    <td>&nbsp;</td>");
            sb.Append("    <td>&nbsp;</td>");
            sb.Append("  </tr>");
            sb.Append("  <tr>");
            sb.Append("    <td>&nbsp;</td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/down\" target=\"_blank\">Down</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/cancel\" target=\"_blank\">Cancel</A></td>");
            sb.Append("    <td>&nbsp;</td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/pagedown\" target=\"_blank\">Page Down</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/cursor/set/end\" target=\"_blank\">End</A></td>");
            sb.Append("  </tr>");
            sb.Append("</table>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");

            // Two rows of four transport links. Previous and Next sit in the second row next to
            // Rewind and Fast Forward.
            sb.Append("<tr><th>Transport</th><td>");
            sb.Append("<table cellpadding=\"10\">");
            sb.Append("  <tr>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/play\" target=\"_blank\">Play</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/pause\" target=\"_blank\">Pause</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/stop\" target=\"_blank\">Stop</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/record\" target=\"_blank\">Record</A></td>");
            sb.Append("  </tr>");
            sb.Append("  <tr>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/rewind\" target=\"_blank\">Rewind</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/previous\" target=\"_blank\">Previous</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/fastforward\" target=\"_blank\">Fast Forward</A></td>");
            sb.Append("    <td><A Href=\"" + BASEPATH_CONTROL + "/transport/set/next\" target=\"_blank\">Next</A></td>");
            sb.Append("  </tr>");
            sb.Append("</table>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");

            // Stream routes cycle the audio or subpicture track, or switch subpictures on and off.
            sb.Append("<tr><th>Streams</th><td>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/audio/set/next\" target=\"_blank\">Next Audio</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/subpicture/set/next\" target=\"_blank\">Next Subpicture</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/subpicture/toggle_onoff\" target=\"_blank\">Subpicture On/Off</A>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");

            // Each of these links sends a toggle route; Process maps, for example,
            // "/action/detail/toggle" to PlayerAction.Detail_Show.
            sb.Append("<tr><th>Commands</th><td>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/action/detail/toggle\" target=\"_blank\">Detail</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/action/filter/toggle\" target=\"_blank\">Filter</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/action/sort/toggle\" target=\"_blank\">Sort</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/action/letterjump/toggle\" target=\"_blank\">Letter Jump</A>");
            sb.Append("&nbsp;&nbsp;|&nbsp;&nbsp;");
            sb.Append("<A Href=\"" + BASEPATH_CONTROL + "/action/disc/toggle\" target=\"_blank\">Disc</A>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");

            sb.Append("</table><p />");
            return (sb.ToString());
        }

        /// <summary>
        /// Help text only, with no links, because every direct-play route needs a real media GUID
        /// appended. The URL patterns listed here must match the GUID prefixes parsed in Process.
        /// </summary>
        public static string Page_DirectPlay() {
            StringBuilder sb = new StringBuilder();
            sb.Append("<A Href=\"" + BASEPATH + "\">API</A>&nbsp;&nbsp;|&nbsp;&nbsp;<A Href=\"" + BASEPATH_CONTROL + "\">Control</A>&nbsp;&nbsp;|&nbsp;&nbsp;<b>Direct Play</b><p />");
            sb.Append("There are two things that can be done directly to media: Selection and Playback.<p />");
            sb.Append("Selection navigates the user interface to the appropriate media.<br>");
            sb.Append("Playback begins playing the media immediately.<p />");
            sb.Append("To select video:<ul>");
            // The literal "[guid]" placeholder would fail Guid parsing if sent unchanged, so
            // Process would dispatch the action with Guid.Empty.
            sb.Append("<li>Series: " + BASEPATH_CONTROL + "/video/select/series/[guid]</li>");
            sb.Append("<li>Program: " + BASEPATH_CONTROL + "/video/select/program/[guid]</li>");
            sb.Append("</ul>");
            sb.Append("To open video:<ul>");
            sb.Append("<li>Series: " + BASEPATH_CONTROL + "/video/open/series/[guid]</li>");
            sb.Append("<li>Program: " + BASEPATH_CONTROL + "/video/open/program/[guid]</li>");
            sb.Append("</ul>");
            sb.Append("To play video:<ul>");
            // The two Medium lines and the two Program lines differ only in "disc" and "movie",
            // which Process maps to Play1 and Play2 respectively.
            sb.Append("<li>Medium: " + BASEPATH_CONTROL + "/video/play/disc/medium/[guid]</li>");
            sb.Append("<li>Medium: " + BASEPATH_CONTROL + "/video/play/movie/medium/[guid]</li>");
            sb.Append("<li>Program: " + BASEPATH_CONTROL + "/video/play/disc/program/[guid]</li>");
            sb.Append("<li>Program: " + BASEPATH_CONTROL + "/video/play/movie/program/[guid]</li>");
            sb.Append("</ul>");
            sb.Append("<p /><b>Note:</b> The \"[guid]\" must be replaced with the GUID if the media in question.<br>");
            // This ordering requirement is stated for the caller only; Process does not check it
            // and forwards the request regardless.
            sb.Append("<b>Note:</b> To select, open or play a Program, the Series must abready be \"opened\".<p />");
            return (sb.ToString());
        }
    }
}
