/*
 * Builds the HTML configuration pages of the media server's web interface and applies the settings
 * posted back from them. Process picks a page from the request path and assembles header, menu and
 * body, then footer, into one string. For each editable page it first calls a Process_* handler,
 * which may change the shared Configuration and returns a Feedback. It then calls a static Page_*
 * builder, which renders the form from the now-current values, so a successful post shows its new
 * values at once. Every change first checks the management password with the static
 * Process_Password helper.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.LicenseAgentSvc;
using EltaTo.IWS.ClientTools;
using EltaTo.IWS.Licensing;
using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.Upgrading;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using EltaTo.Storage;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
using Alvotor.Utilities;
using Alvotor.Utilities.About;
using Alvotor.Utilities.Extensions;
using Alvotor.Win32;
using System.IO;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Linq;
using System.ServiceModel;
using System.Timers;

namespace EltaTo.AMS.MediaServer.Core.Http
{
    public class HtmlConfigProcessor
    {
        /// <summary>
        /// Config, SnebsClient and License have private setters and are assigned only by the
        /// constructor. Every page handler reads and writes settings through Config, so one
        /// processor instance shares one configuration object across all requests.
        /// </summary>
        public Configuration    Config
        {
            get { return _config; }
            private set { _config = value; }
        }
        Configuration           _config;

        /// <summary>
        /// The client whose peer list and own identity fill the SNEBS page; Page_SNEBS skips both
        /// tables when this is null.
        /// </summary>
        public SNEBSClient      SnebsClient
        {
            get { return _snebsClient; }
            private set { _snebsClient = value; }
        }
        SNEBSClient             _snebsClient;

        /// <summary>
        /// A null License hides the Upgrade menu link, because every page passes License != null as
        /// showUpgrade. It also makes the Upgrade page show only its no-license message.
        /// </summary>
        public License           License
        {
            get { return _license; }
            private set { _license = value; }
        }
        License _license;

        #region HtmlConfigProcessor()

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlConfigProcessor"/> class.
        /// </summary>
        /// <param name="config">Config.</param>
        /// <param name="snebsClient">Snebs client.</param>
        /// <param name="license">License.</param>
        public HtmlConfigProcessor(Configuration config, SNEBSClient snebsClient, License license)
        {
            // The constructor stores the references as given and does not check for null, so later
            // calls depend on them. Process dereferences Config on every settings page, while
            // SnebsClient and License are each tested before use.
            this.Config = config;
            this.SnebsClient = snebsClient;
            this.License = license;
        }

        #endregion
        #region Process()

        /// <summary>
        /// Every link and path match in this class is built from this prefix. The storage edit
        /// branch of Process cuts the GUID out of the path with Substring(31), which equals the
        /// length of this prefix (17) plus "/storage/edit/" (14). Changing this value means
        /// changing that offset too.
        /// </summary>
        public static readonly string   BASEPATH = "/ams/akemi/config";
        /// <summary>
        /// Tells PageMenu which entry is the current page; that entry is printed as plain text
        /// instead of a link.
        /// </summary>
        private enum HttpPageIdentifier
        {
            Home,
            About,
            SNEBS,
            General,
            Removable,
            Monitor,
            Storage,
            Storage_Add,
            Storage_Edit,
            IWS_Audio,
            IWS_Video,
            Password,
            Restart,
            Upgrade,
        }

        /// <summary>
        /// The result of a Process_* handler, rendered by PageMenu under the menu. A null Feedback
        /// means no post was handled. A set Exception is shown as an error and takes precedence
        /// over SuccessMessage. RestartRequired adds a note linking to the restart page.
        /// StorageLocation is set only by the storage add handler, to pass the new location's Guid
        /// back to Process.
        /// </summary>
        private class Feedback
        {
            public Exception Exception { get; set; }
            public string SuccessMessage { get; set; }
            public bool RestartRequired { get; set; }
            public Guid StorageLocation { get; set; }

            /// <summary>
            /// An empty Feedback renders nothing, because PageMenu needs either an Exception or a
            /// non-empty SuccessMessage.
            /// </summary>
            public Feedback()
            {
            }
            /// <summary>
            /// Used by every handler's catch block, so the exception's Message text becomes the red
            /// error line on the page.
            /// </summary>
            public Feedback(Exception exception)
            {
                this.Exception = exception;
            }
            /// <summary>
            /// restartRequired defaults to false, so the restart note appears only when a caller
            /// asks for it.
            /// </summary>
            public Feedback(string successMessage, bool restartRequired = false)
            {
                this.SuccessMessage   = successMessage;
                this.RestartRequired  = restartRequired;
            }
        }

        /// <summary>
        /// Processes the specified sender, request, response, and userdata.
        /// Called from OnRequest(sender, request, response, userdata) in the HttpServer class.
        /// </summary>
        /// <param name="sender">Reference to the HttpServer sending the event.</param>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <param name="userData">User data.</param>
        /// <exception cref="System.ArgumentNullException">
        /// sender
        /// or
        /// request
        /// or
        /// response.
        /// </exception>
        public string Process(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData)
        {
            // The three arguments are checked before anything is built. A null argument throws to
            // the caller and produces no page.
            if (sender == null)
                throw new ArgumentNullException("sender");

            if (request == null)
                throw new ArgumentNullException("request");

            if (response == null)
                throw new ArgumentNullException("response");

            // The full request URI is compared case-insensitively against fixed paths. A query
            // string in the URI would make the exact matches fail.
            string               serverPath = request.Uri;
            StringBuilder        sb         = new StringBuilder();

            // Each page starts with the common header. The storage add and edit branches may clear
            // the builder and replace this with a header built with a different path.
            sb.Append(HttpTool.PageHeader(0, null));

            // The bare base path and "/about" both lead to the About page. The blocks below are
            // separate if statements, but the paths are distinct, so at most one block runs. An
            // unknown path yields only header and footer.
            if (serverPath.Equals(BASEPATH, StringComparison.OrdinalIgnoreCase)
                    || serverPath.Equals(BASEPATH + "/about", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.About, License != null));
                sb.Append(Alvotor.Utilities.About.Http.Type1());
            }

            if (serverPath.Equals(BASEPATH + "/snebs", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.SNEBS, License != null));
                sb.Append(Page_SNEBS(SnebsClient));
            }

            // The handler runs before Page_General reads Config, so values that were just saved
            // show in the form on the same response.
            if (serverPath.Equals(BASEPATH + "/general", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.General, License != null, Process_General(request)));
                sb.Append(Page_General(
                    this.Config.HttpPort,
                    this.Config.TcpPort,
                    this.Config.WriteStrategy
                ));
            }

            if (serverPath.Equals(BASEPATH + "/removable", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Removable, License != null, Process_Removable(request)));
                sb.Append(Page_Removable(
                    this.Config.RemovableDrive_ScanDelay,
                    this.Config.RemovableDrive_ScanInterval
                    ));
            }

            if (serverPath.Equals(BASEPATH + "/monitor", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Monitor, License != null, Process_Monitor(request)));
                sb.Append(Page_Monitor(
                    this.Config.StorageLocation_MonitorDelay,
                    this.Config.StorageLocation_MonitorInterval
                    ));
            }

            if (serverPath.Equals(BASEPATH + "/storage", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Storage, License != null, Process_Storage(request)));
                sb.Append(Page_Storage(this.Config.StorageLocations));
            }

            // Adding a location needs special handling. When Process_Storage_Add returns a Guid
            // and the location can be found in Config, the page is replaced by a bare header built
            // with the new location's edit path. Otherwise, including on a failed add, the add
            // form is shown again with the feedback.
            if (serverPath.Equals(BASEPATH + "/storage/add", StringComparison.OrdinalIgnoreCase))
            {
                Feedback    fb      = Process_Storage_Add(request);
                StorageLocation    newloc  = null;

                if (fb != null)
                {
                    // Guid.Empty means no location was created: the request was not a POST, the
                    // button was missing, or validation failed.
                    if (!fb.StorageLocation.Equals(Guid.Empty))
                    {
                        newloc  = this.Config.FindStorageLocation(fb.StorageLocation);
                    }
                }

                if (newloc != null)
                {
                    // Clearing drops the header already appended at the start, so the response
                    // holds only the new header built with the edit path.
                    sb.Clear();
                    sb.Append(HttpTool.PageHeader(0, BASEPATH + "/storage/edit/" + newloc.Guid.ToString()));
                }
                else
                {
                    sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Storage_Add, License != null, fb));
                    sb.Append(Page_Storage_Add());
                }
            }

            // StartsWith is used because the path ends with the location's Guid. Example:
            // "/ams/akemi/config/storage/edit/" followed by a Guid string; Substring(31) leaves
            // only that Guid text.
            if (serverPath.StartsWith(BASEPATH + "/storage/edit/", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // The Guid constructor throws on malformed text, and a missing location throws
                    // below. The catch then replaces the page with a bare header built with the
                    // storage list path.
                    Guid                guid    = new Guid(serverPath.Substring(31));
                    StorageLocation            storageLocation = Config.FindStorageLocation(guid);

                    if (storageLocation == null)
                        throw new Exception("Storage location not found");

                    // The edit handler changes the found StorageLocation object in place, and the
                    // page is then rendered from that same object.
                    sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Storage_Edit, License != null, Process_Storage_Edit(request, storageLocation)));
                    sb.Append(Page_Storage_Edit(storageLocation));
                }
                catch
                {
                    // Any failure in this block, including one raised by the edit handler itself,
                    // discards the partial page and leaves only a header built with the storage
                    // path.
                    sb.Clear();
                    sb.Append(HttpTool.PageHeader(0, BASEPATH + "/storage"));
                }
            }

            if (serverPath.Equals(BASEPATH + "/iws-video", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.IWS_Video, License != null, Process_IWS_Video(request)));
                sb.Append(Page_IWS_Video(this.Config.IwsVideoIdentificationCredentials));
            }

            if (serverPath.Equals(BASEPATH + "/password", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Password, License != null, Process_Password(request)));
                sb.Append(Page_Password());
            }

            if (serverPath.Equals(BASEPATH + "/restart", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Restart, License != null, Process_Restart(request)));
                sb.Append(Page_Restart());
            }

            // The upgrade page needs data from a local license agent service: where the update
            // server is, which staging folder to use, and the installed version. That data is
            // fetched on every request to this path, before any posted form is handled.
            if (serverPath.Equals(BASEPATH + "/upgrade", StringComparison.OrdinalIgnoreCase))
            {
                IWSServerAddress                serverAddress   = null;
                string                                  current         = "";
                DirectoryInfo                           stage           = null;
                ProductUpgradeInstructions              instructions    = null;
                string                                  ewrrorMessage   = "";

                // The agent is reached over plain HTTP on the loopback interface at a fixed port
                // constant. The endpoint is built on each request, and the client is closed again
                // in the finally block below.
                string                  loopbackAddress = "http://127.0.0.1:";
                int                     licserverPort   = EltaTo.NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF;
                EndpointAddress         licserverAddress= new EndpointAddress(loopbackAddress + licserverPort.ToString() + "/ams/licenseagent/license/");
                LicenseAgentContractClient lclient         = new LicenseAgentContractClient(new BasicHttpBinding(), licserverAddress);

                // Any failure leaves serverAddress, stage and current at their earlier values and
                // stores a message for the page. Later steps test for null before using them.
                try
                {
                    serverAddress   = new IWSServerAddress(lclient.GetIWSServerAddress(), lclient.GetIWSServerPort());

                    stage           = lclient.GetUpgradeStage();
                    current         = lclient.GetUpgradeCurrentVersion();
                }
                catch (Exception ex)
                {
                    // An aborted channel is reported as a user abort instead of with the raw
                    // exception message.
                    if (ex is CommunicationObjectAbortedException)
                        ewrrorMessage   = "Aborted by user";
                    else
                        ewrrorMessage   = ex.Message;
                }
                finally
                {
                    // A WCF client in the Faulted state cannot be closed cleanly, so it is
                    // aborted; otherwise it is closed normally.
                    if (lclient.State == CommunicationState.Faulted)
                        lclient.Abort();
                    else
                        lclient.Close();
                }
                // The upgrade check runs only with a license that has a software serial number and
                // after both the server address and the stage were fetched. Otherwise instructions
                // stays null and the page reports that no upgrade is available.
                if (License != null && !string.IsNullOrWhiteSpace(License.SwSerialNo))
                {
                    if (serverAddress != null && stage != null)
                    {
                        try
                        {
                            instructions    = UpgradeTools.Check(serverAddress, stage, License.SwSerialNo);
                        }
                        catch (Exception ex)
                        {
                            if (ex is CommunicationObjectAbortedException)
                                ewrrorMessage   = "Aborted by user";
                            else
                                ewrrorMessage   = ex.Message;
                        }
                    }
                }

                // Process_Upgrade gets the stage and instructions fetched above; it acts only when
                // the Perform Upgrade button was posted.
                sb.Append(PageMenu(HtmlConfigProcessor.HttpPageIdentifier.Upgrade, License != null, Process_Upgrade(request, stage, instructions)));
                sb.Append(Page_Upgrade(License, current, instructions, ewrrorMessage));
            }

            // Every path, including an unknown one, ends with the common footer.
            sb.Append(HttpTool.PageFooter());

            return sb.ToString();
        }

        /// <summary>
        /// Builds the navigation bar and the feedback block. Each entry is a link except the
        /// current page, which is plain text. Entries are separated by " | ". Home points outside
        /// BASEPATH, at "/ams/akemi".
        /// </summary>
        private static string PageMenu(HtmlConfigProcessor.HttpPageIdentifier httpPage, bool showUpgrade, Feedback feedback=null)
        {
            StringBuilder       sb  = new StringBuilder();

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.Home)
                sb.Append("Home");
            else
                sb.Append("<a href=\"" + "/ams/akemi" + "\">Home</a>");
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.About)
                sb.Append("About");
            else
                sb.Append("<a href=\"" + BASEPATH + "/about" + "\">About</a>");
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.SNEBS)
                sb.Append("SNEBS");
            else
                sb.Append("<a href=\"" + BASEPATH + "/snebs" + "\">SNEBS</a>");
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.General)
                sb.Append("General");
            else
                sb.Append("<a href=\"" + BASEPATH + "/general" + "\">General</a>");
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.Removable)
                sb.Append("Removable");
            else
                sb.Append("<a href=\"" + BASEPATH + "/removable" + "\">Removable</a>");
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.Monitor)
                sb.Append("Monitor");
            else
                sb.Append("<a href=\"" + BASEPATH + "/monitor" + "\">Monitor</a>");
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.Storage)
                sb.Append("Storage");
            else
                sb.Append("<a href=\"" + BASEPATH + "/storage" + "\">Storage</a>");
            sb.Append(" | ");

            // The IWS entry has a sub-menu. On an IWS page it shows as "IWS (Video)", with Video
            // as plain text; elsewhere it is a single IWS link to the video page.
            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.IWS_Audio
                || httpPage == HtmlConfigProcessor.HttpPageIdentifier.IWS_Video)
            {
                sb.Append("IWS (");
                if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.IWS_Video)
                    sb.Append("Video");
                else
                    sb.Append("<a href=\"" + BASEPATH + "/iws-video" + "\">Video</a>");
                sb.Append(")");
            }
            else
            {
                sb.Append("<a href=\"" + BASEPATH + "/iws-video" + "\">IWS</a>");
            }
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.Password)
                sb.Append("Password");
            else
                sb.Append("<a href=\"" + BASEPATH + "/password" + "\">Password</a>");
            sb.Append(" | ");

            if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.Restart)
                sb.Append("Restart");
            else
                sb.Append("<a href=\"" + BASEPATH + "/restart" + "\">Restart</a>");

            // The Upgrade entry exists only when the caller passes showUpgrade, which Process sets
            // from License != null.
            if (showUpgrade)
            {
                sb.Append(" | ");

                if (httpPage == HtmlConfigProcessor.HttpPageIdentifier.Upgrade)
                    sb.Append("Upgrade");
                else
                    sb.Append("<a href=\"" + BASEPATH + "/upgrade" + "\">Upgrade</a>");
            }

            sb.Append("<hr>");

            // The <hr> always ends the menu, and feedback follows it. An exception wins over a
            // success message. An empty Feedback, as returned by the storage handler when nothing
            // was removed, adds nothing.
            if (feedback != null)
            {
                if (feedback.Exception != null)
                {
                    sb.Append("<p /><font color=\"FF0000\"><b>");
                    sb.Append(feedback.Exception.Message);
                    sb.Append("</b></font><p />");
                }
                else if (!string.IsNullOrEmpty(feedback.SuccessMessage))
                {
                    sb.Append("<p /><font color=\"008800\"><b>");
                    sb.Append(feedback.SuccessMessage);
                    sb.Append("</b></font>");
                    // The restart note appears only with a success message, never with an error.
                    if (feedback.RestartRequired)
                    {
                        sb.Append("<br><font size=\"-1\"><b>");
                        sb.Append("Note: Changes will not take effect until the server is <A Href=\"" + BASEPATH + "/restart\">restarted</A>.");
                        sb.Append("</b></font>");
                    }
                    sb.Append("<p />");
                }
            }

            return sb.ToString();
        }

        #endregion
        #region Page_Password()

        /// <summary>
        /// The shared Authorization row with the txtPassword field, added to most forms.
        /// Process_Password(request, password) reads that field name, so the two must stay in step.
        /// Its colspan fits the two-column settings tables.
        /// </summary>
        public static string TableEntry_Password()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Authorization</th>");
            sb.Append("  <td><input name=\"txtPassword\" size=\"20\" type=\"password\">");
            sb.Append("    <font size=\"-1\" color=\"red\"> Note: The management password must be provided to apply settings.</font>");
            sb.Append("  </td>");
            sb.Append("</tr>");

            return sb.ToString();
        }

        /// <summary>
        /// Throws if the posted txtPassword is absent or differs from the stored password; the
        /// comparison is ordinal and case-sensitive. Callers call this first inside their try
        /// block, so the message becomes red feedback and nothing is changed. This static overload
        /// differs from the instance Process_Password(request), which handles the password change
        /// page.
        /// </summary>
        private static void Process_Password(HttpServerRequest request, string password)
        {
            if (!request.Arguments.ContainsKey("txtPassword"))
                throw new Exception("Administration password required for action.");
            if (!request.Arguments["txtPassword"].Equals(password))
                throw new Exception("Invalid administration password.");
        }

        #endregion
        #region Page_SNEBS()

        /// <summary>
        /// Null becomes an empty string; anything else is turned into a string and HTML-encoded, so
        /// characters such as &lt; and &amp; in peer data show as text.
        /// </summary>
        private static string HtmlText(object value)
        {
            return value == null ? "" : System.Net.WebUtility.HtmlEncode(value.ToString());
        }

        /// <summary>
        /// Static text explains the service and lists the fixed multicast address and port. Then,
        /// when a client is given, a table of discovered peers follows, and a one-row table of this
        /// server's own identity with the same columns.
        /// </summary>
        public static string Page_SNEBS(SNEBSClient snebsClient)
        {
            StringBuilder        sb = new StringBuilder();

            sb.Append("<b>SNEBS</b><p />");
            sb.Append("SNEBS stands for \"Serial Number and Event Bus Services\" and is the technology ");
            sb.Append("by which components in the System discover and utilize each other. It is based ");
            sb.Append("on UDP Multicast and requires all devices that must interact to be on the same ");
            sb.Append("UDP Broadcast subnet. This includes computers running management applications, ");
            sb.Append("as well as hardware such as servers and players.<p>");

            sb.Append("If you are a network administrator with a managed network, and you are having ");
            sb.Append("difficulty with devices accessing each other, be certain you are allowing all UDP ");
            sb.Append("broadcasts between all devices on the subnet, and that all of your devices ");
            sb.Append("(including management PCs) are on the same subnet.<p>");

            sb.Append("<table border=\"1\">");
            sb.Append("<tr><td><b>Multicast Address</b></td><td>230.26.35.2</td></tr>");
            sb.Append("<tr><td><b>Multicast UDP Port</b></td><td>5350</td></tr>");
            sb.Append("</table><p>");

            if (snebsClient != null)
            {
                List<SNEBSPeer> peers;

                // The peers table is left out when ListAllPeers returns null or an empty list. The
                // Configuration table below is still shown.
                if ((peers = snebsClient.ListAllPeers()) != null && peers.Count > 0)
                {
                    sb.Append("<b>Peers</b><p />");
                    sb.Append("<table border=\"1\">");
                    sb.Append("<tr>");
                    sb.Append("  <td colspan=\"2\"><b>Serial Number</b></td>");
                    sb.Append("  <td rowspan=\"2\"><b>IP Address</b></td>");
                    sb.Append("  <td colspan=\"3\"><b>Service</b></td>");
                    sb.Append("  <td rowspan=\"2\"><b>Friendly Name</b></td>");
                    sb.Append("  <td rowspan=\"2\"><b>About Path</b></td>");
                    sb.Append("  <td rowspan=\"2\"><b>Distance</b></td>");
                    sb.Append("  <td colspan=\"2\"><b>Activity</b></td>");
                    sb.Append("</tr>");
                    sb.Append("<tr>");
                    sb.Append("  <td><b>Hardware</b></td>");
                    sb.Append("  <td><b>Software</b></td>");
                    sb.Append("  <td><b>Class</b></td>");
                    sb.Append("  <td><b>ID</b></td>");
                    sb.Append("  <td><b>Port</b></td>");
                    sb.Append("  <td><b>Last Activity</b></td>");
                    sb.Append("  <td><b>Running Since</b></td>");
                    sb.Append("</tr>");

                    foreach (SNEBSPeer p in peers)
                    {
                        sb.Append("<tr>");
                        sb.Append("<td>" + HtmlText(p.HwSerialNo) + "</td>");
                        sb.Append("<td>" + HtmlText(p.SwSerialNo) + "</td>");
                        sb.Append("<td>" + HtmlText(p.IPAddress) + "</td>");
                        sb.Append("<td>" + HtmlText(p.SvcClass) + "</td>");
                        sb.Append("<td>" + HtmlText(p.SvcID) + "</td>");
                        sb.Append("<td>" + p.SvcPort.ToString() + "</td>");
                        sb.Append("<td>" + HtmlText(p.NiceName) + "</td>");
                        if (string.IsNullOrEmpty(p.AboutPath))
                        {
                            sb.Append("<td>&nbsp;</td>");
                        }
                        else
                        {
                            string      url = "http://" + p.IPAddress + p.AboutPath;

                            sb.Append("<td><A Href=\"" + HtmlText(url) + "\" target=\"_blank\">" + HtmlText(url) + "</A></td>");
                        }
                        sb.Append("<td>" + p.Distance.ToString() + "</td>");
                        // Times are printed with a fixed "yyyy/MM/dd HH:mm:ss" pattern, so a time
                        // of 09:05:03 on 2 March prints its month and day as 03/02 with zero
                        // padding.
                        sb.Append("<td>" + p.LastActivity.ToString("yyyy/MM/dd HH:mm:ss") + "</td>");
                        sb.Append("<td>" + p.RunningSince.ToString("yyyy/MM/dd HH:mm:ss") + "</td>");
                        sb.Append("</tr>");
                    }

                    sb.Append("</table><p>");
                }

                sb.Append("<b>Configuration</b><p />");
                sb.Append("<table border=\"1\">");
                sb.Append("<tr>");
                sb.Append("  <td colspan=\"2\"><b>Serial Number</b></td>");
                sb.Append("  <td rowspan=\"2\"><b>IP Address</b></td>");
                sb.Append("  <td colspan=\"3\"><b>Service</b></td>");
                sb.Append("  <td rowspan=\"2\"><b>Friendly Name</b></td>");
                sb.Append("  <td rowspan=\"2\"><b>About Path</b></td>");
                sb.Append("  <td rowspan=\"2\"><b>Distance</b></td>");
                sb.Append("  <td colspan=\"2\"><b>Activity</b></td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("  <td><b>Hardware</b></td>");
                sb.Append("  <td><b>Software</b></td>");
                sb.Append("  <td><b>Class</b></td>");
                sb.Append("  <td><b>ID</b></td>");
                sb.Append("  <td><b>Port</b></td>");
                sb.Append("  <td><b>Last Activity</b></td>");
                sb.Append("  <td><b>Running Since</b></td>");
                sb.Append("</tr>");

                // The server's own row fills the same columns as the peer rows. Last Activity
                // stays blank here, and these values are inserted without HtmlText.
                sb.Append("<tr>");
                sb.Append("<td><i>" + snebsClient.HwSerialNo + "</i></td>");
                sb.Append("<td><i>" + snebsClient.SwSerialNo + "</i></td>");
                sb.Append("<td><i>" + snebsClient.IPAddress + "</i></td>");
                sb.Append("<td><i>" + snebsClient.SvcClass + "</i></td>");
                sb.Append("<td><i>" + snebsClient.SvcID + "</i></td>");
                sb.Append("<td><i>" + snebsClient.SvcPort.ToString() + "</i></td>");
                sb.Append("<td><i>" + snebsClient.NiceName + "</i></td>");
                sb.Append("<td><i>" + snebsClient.AboutPath + "</i></td>");
                sb.Append("<td><i>" + snebsClient.Distance.ToString() + "</i></td>");
                sb.Append("<td>&nbsp;</td>");
                sb.Append("<td><i>" + snebsClient.RunningSince.ToString("yyyy/MM/dd HH:mm:ss") + "</i></td>");
                sb.Append("</tr>");

                sb.Append("</table>");
            }
            return sb.ToString();
        }

        #endregion
        #region Page_General()

        /// <summary>
        /// Renders the port and write strategy form with current values and their defaults. The
        /// field names txtHttpPort, txtTcpPort and lstWriteStrategy, and the Apply button, are what
        /// Process_General reads back.
        /// </summary>
        public static string Page_General(int httpPort, int tcpPort, WriteStrategy writeStrategy)
        {
            StringBuilder        sb = new StringBuilder();

            sb.Append("<b>General</b><p />");
            sb.Append("The server scans storage devices for media and organizes and presents ");
            sb.Append("what it finds to the System through an HTTP interface serving XML ");
            sb.Append("and HTML data.<p />");

            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">HTTP Port</th>");
            sb.Append("  <td><input name=\"txtHttpPort\" size=\"10\" maxlength=\"5\" type=\"text\" value=\"" + httpPort.ToString() + "\"> Default: " + NetworkConstants.NETPORT_AKEMI_SERVER_HTTP.ToString() + "<br>");
            sb.Append("  <font color=\"#555555\">This is the TCP port on which the server responds to HTTP requests.</font></td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">TCP Port</th>");
            sb.Append("  <td><input name=\"txtTcpPort\" size=\"10\" maxlength=\"5\" type=\"text\" value=\"" + tcpPort.ToString() + "\"> Default: " + NetworkConstants.NETPORT_AKEMI_SERVER_TCP.ToString() + "<br>");
            sb.Append("  <font color=\"#555555\">This is the TCP port on which the server accepts connections to deliver status updates.</font></td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Write Strategy</th>");
            sb.Append("  <td><select name=\"lstWriteStrategy\" size=\"1\" >");
            // Each option value is a WriteStrategy member name. Process_General passes the chosen
            // value to WriteStrategyHelper.Parse, and the option matching the current strategy
            // gets the selected attribute.
            sb.Append("    <option value=\"MostFreePercent\" " + (writeStrategy == WriteStrategy.MostFreePercent ? "selected" : "") + ">Most Free (Percent)</option>");
            sb.Append("    <option value=\"MostFreeAbsolute\" " + (writeStrategy == WriteStrategy.MostFreeAbsolute ? "selected" : "") + ">Most Free (Absolute)</option>");
            sb.Append("    <option value=\"LeastFreePercent\" " + (writeStrategy == WriteStrategy.LeastFreePercent ? "selected" : "") + ">Least Free (Percent)</option>");
            sb.Append("    <option value=\"LeastFreeAbsolute\" " + (writeStrategy == WriteStrategy.LeastFreeAbsolute ? "selected" : "") + ">Least Free (Absolute)</option>");
            sb.Append("    <option value=\"WritePriority\" " + (writeStrategy == WriteStrategy.WritePriority ? "selected" : "") + ">Write Priority (Absolute)</option>");
            sb.Append("  </select> Recommended: Most Free (Percent)<br>");
            sb.Append("  <font color=\"#555555\">When selecting a permanent (non-removable) location to ");
            sb.Append("  store media, we use this method to select from among the available (writable) ");
            sb.Append("  locations for the media type.</font></td>");
            sb.Append("</tr>");
            sb.Append(TableEntry_Password());
            sb.Append("</table><br>");
            sb.Append("<font size=\"-1\"><b>Note: Changing these settings will not take effect until the server is restarted.</b></font>");
            sb.Append("<p /><input name=\"Apply\" type=\"submit\" value=\"Apply\"><p />");

            return sb.ToString();
        }

        /// <summary>
        /// Handles the General form. It returns null unless the request is a POST carrying Apply,
        /// so a plain GET renders the page without feedback. All fields are validated before any
        /// Config property is assigned, so a rejected post leaves the configuration unchanged.
        /// </summary>
        private Feedback Process_General(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Apply"))
                return null;

            try
            {
                Process_Password(request, this.Config.Password);

                bool        serverRestartRequired   = false;

                // The new port starts at the current value but is always replaced, because a
                // missing or unparsable field throws instead of keeping the old port.
                int         newHttpPort             = this.Config.HttpPort;
                if (!request.Arguments.ContainsKey("txtHttpPort"))
                    throw new Exception("Http port must be specified.");
                try
                {
                    int     val = int.Parse(request.Arguments["txtHttpPort"]);
                    if (val <= 0)
                        throw new Exception("Http port must be a number greater than zero (0).");
                    if (val > 65535)
                        throw new Exception("Http port must be a number less than 65535.");
                    newHttpPort = val;
                    // Any accepted port marks the change as needing a restart, even when the value
                    // equals the current one.
                    serverRestartRequired = true;
                }
                catch
                {
                    throw new Exception("Http port must be a number.");
                }

                // Validation matches the HTTP port: the value must be present and parse to an int
                // in 1..65535.
                int         newTcpPort              = this.Config.TcpPort;
                if (!request.Arguments.ContainsKey("txtTcpPort"))
                    throw new Exception("Tcp port must be specified.");
                try
                {
                    int     val = int.Parse(request.Arguments["txtTcpPort"]);
                    if (val <= 0)
                        throw new Exception("Tcp port must be a number greater than zero (0).");
                    if (val > 65535)
                        throw new Exception("Tcp port must be a number less than 65535.");
                    newTcpPort = val;
                    serverRestartRequired = true;
                }
                catch
                {
                    throw new Exception("Tcp port must be a number.");
                }

                //Is WriteStrategy required?
                if (!request.Arguments.ContainsKey("lstWriteStrategy"))
                    throw new Exception("Write strategy must be specified.");

                //Apply all the values
                this.Config.HttpPort       = newHttpPort;
                // Ports are committed only here, after all three fields were found, and together
                // with the strategy, so either all three settings change or none.
                this.Config.TcpPort        = newTcpPort;
                this.Config.WriteStrategy  = WriteStrategyHelper.Parse(request.Arguments["lstWriteStrategy"]);

                return new Feedback("Settings have been changed.", serverRestartRequired);
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }
        }

        #endregion
        #region Page_Removable()

        /// <summary>
        /// Renders the removable drive scan form. txtDelay and txtInterval carry seconds;
        /// Process_Removable accepts 0..300 for the delay and 1..300 for the interval.
        /// </summary>
        public static string Page_Removable(int delay, int interval)
        {
            StringBuilder           sb = new StringBuilder();

            sb.Append("<b>Removable (USB) Drive Scanning</b><p />");
            sb.Append("Removable (USB) drives inserted into the server directly (not into players) ");
            sb.Append("can be detected and scanned for media automatically. All media will be ");
            sb.Append("sought on these devices and published (temporarily) into the system. Media ");
            sb.Append("found on removable devices will <b>not</b> be imported, copied or moved to ");
            sb.Append("another storage location; however, while attached, the media will be managable ");
            sb.Append("from the system (meaning a user may delete the media resulting in file deletion).<p />");
            sb.Append("Note: The server may write art and metadata files to the removable device and ");
            sb.Append("must have full read/write access.<p />");

            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">Scan Delay</th>");
            sb.Append("  <td><input name=\"txtDelay\" size=\"10\" maxlength=\"5\" type=\"text\" value=\"" + delay.ToString() + "\"> Recommended: 10 seconds<br>");
            sb.Append("  <font color=\"#555555\">This is the delay (in seconds) from when the server is started, until when it begins scanning for removable (USB) drives. Zero (0) indicates no delay.</font><br></td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Scan Interval</th>");
            sb.Append("  <td><input name=\"txtInterval\" size=\"10\" maxlength=\"5\" type=\"text\" value=\"" + interval.ToString() + "\"> Recommended: 10 seconds<br>");
            sb.Append("  <font color=\"#555555\">This is the interval (in seconds) at which the server looks for removable (USB) drives. The smaller the value, the more frequent the scan, but the more load on the server.</font><br></td>");
            sb.Append("</tr>");

            sb.Append(TableEntry_Password());

            sb.Append("</table><br>");
            sb.Append("<font size=\"-1\"><b>Note: Changing these settings will not take effect until the server is restarted.</b></font>");
            sb.Append("<p /><input name=\"Apply\" type=\"submit\" value=\"Apply\"><p />");

            return sb.ToString();
        }

        /// <summary>
        /// Handles the Removable form after the POST, Apply and password checks. Unlike the General
        /// handler, each value is written to Config as soon as it validates. A rejected interval
        /// therefore still leaves a newly accepted delay in place.
        /// </summary>
        private Feedback Process_Removable(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Apply"))
                return null;

            try
            {
                Process_Password(request, this.Config.Password);

                // Set once any value is stored, and passed as RestartRequired, so a successful
                // apply always shows the restart note.
                bool        changes     = false;

                if (!request.Arguments.ContainsKey("txtDelay"))
                    throw new Exception("Delay must be specified.");
                try
                {
                    // Delay range is 0..300 seconds, with zero meaning no delay. Example: "10" is
                    // stored as 10, while "-1" or "301" ends the post with an error.
                    int     val     = int.Parse(request.Arguments["txtDelay"]);
                    if (val < 0)
                        throw new Exception("Delay must be a number greater than or equal zero (0).");
                    if (val > 300)
                        throw new Exception("Delay must be a number less than or equal 300.");
                    this.Config.RemovableDrive_ScanDelay    = val;
                    changes = true;
                }
                catch
                {
                    throw new Exception("Delay must be a number.");
                }

                if (!request.Arguments.ContainsKey("txtInterval"))
                    throw new Exception("Interval must be specified.");
                try
                {
                    // The interval must be at least 1 second, since zero would mean scanning
                    // without pause; the upper limit is 300.
                    int     val     = int.Parse(request.Arguments["txtInterval"]);
                    if (val <= 0)
                        throw new Exception("Interval must be a number greater than zero (0).");
                    if (val > 300)
                        throw new Exception("Interval must be a number less than or equal 300.");
                    this.Config.RemovableDrive_ScanInterval = val;
                    changes = true;
                }
                catch
                {
                    throw new Exception("Interval must be a number.");
                }

                return new Feedback("Settings have been changed.", changes);
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }
        }

        #endregion
        #region Page_Monitor()

        /// <summary>
        /// Renders the storage monitoring form. It reuses the field names txtDelay and txtInterval
        /// from the Removable page, but posts to its own path, so Process_Monitor handles it.
        /// </summary>
        public static string Page_Monitor(int delay, int interval)
        {
            StringBuilder           sb = new StringBuilder();

            sb.Append("<b>Storage Location Monitoring</b><p />");
            sb.Append("All storage locations (local and remote) are monitored for availability. ");
            sb.Append("This entails writing a temporary file to the root of each location, reading ");
            sb.Append("it back and verifying its integrity. If a location fails this test, it is ");
            sb.Append("taken \"off-line\". If the location later passes the test, it will return ");
            sb.Append("to \"on-line\" status.");

            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">Monitor Delay</th>");
            sb.Append("  <td><input name=\"txtDelay\" size=\"10\" maxlength=\"5\" type=\"text\" value=\"" + delay.ToString() + "\"> Recommended: 1 second<br>");
            sb.Append("  <font color=\"#555555\">This is the delay (in seconds) from when the server is ");
            sb.Append("  started, until when it begins monitoring storage locations. No location will be ");
            sb.Append("  available until after monitoring is begun. Zero (0) indicates no delay.</font><br></td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Monitor Interval</th>");
            sb.Append("  <td><input name=\"txtInterval\" size=\"10\" maxlength=\"5\" type=\"text\" value=\"" + interval.ToString() + "\"> Recommended: 300 seconds (5 minutes)<br>");
            sb.Append("  <font color=\"#555555\">This is the interval (in seconds) at which the server ");
            sb.Append("  checks each location for availability. Because this test is done to each location ");
            sb.Append("  in series, and a location can take 30 seconds or longer to be tested, this is a ");
            sb.Append("  minimum and not an absolute interval. The smaller the value, the more frequent the ");
            sb.Append("  check, but the more load on the server.</font><br></td>");
            sb.Append("</tr>");

            sb.Append(TableEntry_Password());

            sb.Append("</table><br>");
            sb.Append("<font size=\"-1\"><b>Note: Changing these settings will not take effect until the server is restarted.</b></font>");
            sb.Append("<p /><input name=\"Apply\" type=\"submit\" value=\"Apply\"><p />");

            return sb.ToString();
        }

        /// <summary>
        /// Same flow and ranges as Process_Removable, but the values go to the
        /// StorageLocation_Monitor settings. Each is stored as soon as it validates, and a
        /// successful apply asks for a restart.
        /// </summary>
        private Feedback Process_Monitor(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Apply"))
                return null;

            try
            {
                Process_Password(request, this.Config.Password);

                bool        changes     = false;

                if (!request.Arguments.ContainsKey("txtDelay"))
                    throw new Exception("Delay must be specified.");
                try
                {
                    int     val     = int.Parse(request.Arguments["txtDelay"]);
                    if (val < 0)
                        throw new Exception("Delay must be a number greater than or equal zero (0).");
                    if (val > 300)
                        throw new Exception("Delay must be a number less than or equal 300.");
                    this.Config.StorageLocation_MonitorDelay = val;
                    changes = true;
                }
                catch
                {
                    throw new Exception("Delay must be a number.");
                }

                if (!request.Arguments.ContainsKey("txtInterval"))
                    throw new Exception("Interval must be specified.");
                try
                {
                    int     val     = int.Parse(request.Arguments["txtInterval"]);
                    if (val <= 0)
                        throw new Exception("Interval must be a number greater than zero (0).");
                    if (val > 300)
                        throw new Exception("Interval must be a number less than or equal 300.");
                    this.Config.StorageLocation_MonitorInterval = val;
                    changes = true;
                }
                catch
                {
                    throw new Exception("Interval must be a number.");
                }

                return new Feedback("Settings have been changed.", changes);
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }
        }

        #endregion
        #region Page_Storage()

        /// <summary>
        /// Renders every configured location as a row. The Remove column holds a checkbox named
        /// "cbxDelete-" plus the Guid, which Process_Storage turns back into a Guid. The table has
        /// ten columns, so the Authorization row is written inline with colspan 9 instead of using
        /// TableEntry_Password.
        /// </summary>
        public static string Page_Storage(List<StorageLocation> storageLocations)
        {
            StringBuilder       sb      = new StringBuilder();

            //Header
            sb.Append("<b>Permanent Storage</b> <font size=\"-1\"><A Href=\"" + HtmlConfigProcessor.BASEPATH + "/storage/add" + "\">(add)</A></font><p />");
            sb.Append("The server uses \"permanent\" storage (fixed hard drives and network attached ");
            sb.Append("storage (NAS) drives) to store media for presentation and management. Multiple ");
            sb.Append("locations can be configured here.<p />");

            //Storage locations
            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append("<tr>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("  <th colspan=\"5\">Write</th>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th width=\"5%\">Enabled</th>");
            sb.Append("  <th>Location (&amp; Description)</th>");
            sb.Append("  <th width=\"5%\">Audio</th>");
            sb.Append("  <th width=\"5%\">Image</th>");
            sb.Append("  <th width=\"5%\">Video</th>");
            sb.Append("  <th width=\"5%\">Priority</th>");
            sb.Append("  <th width=\"5%\">Limit</th>");
            sb.Append("  <th width=\"14%\">Read Media</th>");
            sb.Append("  <th width=\"3%\">Pwd</th>");
            sb.Append("  <th width=\"6%\">Remove</th>");
            sb.Append("</tr>");

            // A null list would throw here; an empty list gives a table with only headers and the
            // password row.
            foreach (StorageLocation storageLocation in storageLocations)
            {
                sb.Append("<tr>");
                sb.Append("  <td>" + (storageLocation.Enabled ? "Yes" : "No") + "</td>");
                sb.Append("  <td>" + storageLocation.LocationURL + " <font size=\"-1\"><A Href=\"" + HtmlConfigProcessor.BASEPATH + "/storage/edit/" + storageLocation.Guid.ToString() + "\">(edit)</A></font> <br><font size=\"-1\">" + storageLocation.Description + "</font></td>");
                sb.Append("  <td>" + (storageLocation.WriteAudio ? "Yes" : "No") + "</td>");
                sb.Append("  <td>" + (storageLocation.WriteImage ? "Yes" : "No") + "</td>");
                sb.Append("  <td>" + (storageLocation.WriteVideo ? "Yes" : "No") + "</td>");
                sb.Append("  <td>" + storageLocation.WritePriority.ToString() + "</td>");
                // The limit is shown as a percentage or a megabyte count, depending on the
                // location's FreeSpaceMode.
                if (storageLocation.WriteLimitation == FreeSpaceMode.Percent)
                    sb.Append("<td>" + storageLocation.WriteLimit.ToString() + "%</td>");
                else
                    sb.Append("<td>" + storageLocation.WriteLimit.ToString() + " MB</td>");
                sb.Append("  <td><font size=\"-2\">" + storageLocation.ReadMedia_CommaSepList() + "</font></td>");
                // The Pwd column shows only whether a user name is stored, not the password.
                sb.Append("  <td>" + (!string.IsNullOrWhiteSpace(storageLocation.Username) ? "Yes" : "No") + "</td>");
                sb.Append("  <td><input name=\"cbxDelete-" + storageLocation.Guid.ToString() + "\" type=\"checkbox\" value=\"" + storageLocation.Guid.ToString() + "\"></td>");
                sb.Append("</tr>");
            }

            sb.Append("<tr><td colspan=\"10\">&nbsp;</td></tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Authorization</th>");
            sb.Append("  <td colspan=\"9\"><input name=\"txtPassword\" size=\"20\" type=\"password\">");
            sb.Append("    <font size=\"-1\" color=\"red\"> Note: The management password must be provided to apply settings.</font>");
            sb.Append("  </td>");
            sb.Append("</tr>");

            sb.Append("</table><br>");
            sb.Append("<font size=\"-1\"><b>Note: Changing these settings will not take effect until the server is restarted.</b></font>");
            sb.Append("<p /><input name=\"Apply\" type=\"submit\" value=\"Apply\"><p />");
            sb.Append("</form>");

            sb.Append("<p /><font color=\"red\"><b>Warning:</b></font> Locations of intermittent ");
            sb.Append("availability may not be detected. This could allow \"phantom media\" to ");
            sb.Append("appear in the system. Always wait double the monitor interval between ");
            sb.Append("starting and stopping network attached storage devices.<p />");

            return sb.ToString();
        }

        /// <summary>
        /// Deletes every location whose checkbox was posted, after the password check. Browsers
        /// send only checked boxes, so each "cbxDelete-" key stands for one selected location.
        /// </summary>
        private Feedback Process_Storage(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Apply"))
                return null;

            try
            {
                Process_Password(request, this.Config.Password);

                List<string>        cbxKeys = request.GetArgumentsStartingWith("cbxDelete-");
                // A null key list is reported as "No locations selected". An empty list instead
                // falls through to an empty Feedback, which shows nothing.
                if (cbxKeys == null)
                    throw new Exception("No locations selected");

                int                 deleted = 0;
                foreach (string key in cbxKeys)
                {
                    try
                    {
                        // "cbxDelete-" is 10 characters long, so Substring(10) leaves the Guid
                        // text. A malformed Guid or a failed removal is skipped silently and not
                        // counted.
                        Guid      guid = new Guid(key.Substring(10));
                        this.Config.RemoveStorageLocation(guid);
                        deleted++;
                    }
                    catch {}
                }

                if (deleted > 0)
                {
                    // One removal gives "Location removed..." and two or more give "Location(s)
                    // removed...". The restart flag is always set, and the message states that
                    // only the configuration entry is removed, not the media.
                    return new Feedback("Location" + (deleted>1 ? "(s)" : "") + " removed. No media deleted.", true);
                }

                return new Feedback();
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }
        }

        #endregion
        #region Page_Storage_Add()

        /// <summary>
        /// Renders the add form: a drive list plus a folder text field. The drive list holds an
        /// "SMB" entry for network shares, each fixed drive, and each removable drive labelled USB.
        /// Option values are the drive names, for example "C:\", which Process_Storage_Add puts in
        /// front of the normalized folder.
        /// </summary>
        public static string Page_Storage_Add()
        {
            StringBuilder       sb = new StringBuilder();

            sb.Append("<b>Add Storage Location</b><p />");

            sb.Append("<b>Add a Location</b><p />");
            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">New Location</th>");
            sb.Append("  <td><select name=\"lstDrive\" size=\"1\">");
            sb.Append("    <option value=\"SMB\">SMB</option>");
            // The drive list is read from the machine each time the page is built, so drives
            // attached later appear on the next load.
            DriveInfo[]     drives      = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed)
                {
                    sb.Append("<option value=\"" + drive.Name + "\">" + drive.Name + "</option>");
                }

                if (drive.DriveType == DriveType.Removable)
                {
                    sb.Append("<option value=\"" + drive.Name + "\">USB " + drive.Name + "</option>");
                }
            }
            sb.Append("    </select>");
            sb.Append("  <input name=\"txtNewLocation\" type=\"text\" value=\"\" size=\"100\" maxlength=\"250\"><br>");
            sb.Append("  Please enter a fully qualified local or remote location.</p>");
            sb.Append("  SMB Format: <b>\\\\address\\share</b><br>");
            sb.Append("  <font size=\"-1\">Example: \\\\192.168.1.50\\MediaShare</font><br>");
            sb.Append("  </td>");
            sb.Append("</tr>");

            sb.Append(TableEntry_Password());

            sb.Append("</table><br>");
            sb.Append("<input name=\"Add\" type=\"submit\" value=\"Add\"><p />");
            sb.Append("</form>");

            return sb.ToString();
        }

        /// <summary>
        /// Validates the add form, normalizes the folder text, builds a StorageLocation set to read
        /// all media types, and adds it to Config. On success the Feedback carries the new Guid,
        /// which Process uses to switch to that location's edit page.
        /// </summary>
        private Feedback Process_Storage_Add(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Add"))
                return null;

            try
            {
                Process_Password(request, this.Config.Password);

                //Get the drive
                if (!request.Arguments.ContainsKey("lstDrive"))
                    throw new Exception("Drive must be specified.");
                string          drive = request.Arguments["lstDrive"];
                if (string.IsNullOrEmpty(drive))
                    throw new Exception("Drive cannot be blank.");

                if (!request.Arguments.ContainsKey("txtNewLocation"))
                    throw new Exception("Folder must be specified.");
                string      newFolder = request.Arguments["txtNewLocation"];
                if (string.IsNullOrEmpty(newFolder))
                    throw new Exception("Folder cannot be blank.");

                // Strip double back-slash and remove leading and trailing back-slash 
                newFolder = Regex.Replace(newFolder, @"/", @"\");
                // Forward slashes are first turned into back-slashes. Splitting then drops empty
                // segments, so doubled, leading and trailing separators vanish. Example:
                // "/server//share/" becomes "\server\\share\", whose tokens are "server" and
                // "share".
                string[]    tokens    = newFolder.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                // The tokens are rejoined, each with a leading back-slash, and the loop below
                // strips the first one. Example: "\server\share" becomes "server\share", and for a
                // fixed drive "D:\" with "Media\Music\" the location becomes "D:\Media\Music".
                newFolder = "";
                foreach (string token in tokens)
                    newFolder += "\\" + token;
                while (newFolder.StartsWith("\\"))
                    newFolder = newFolder.Substring(1);
                // For SMB, "\\" is put back in front of the folder, so "server\share" becomes
                // "\\server\share".
                if (drive.Equals("SMB"))
                    newFolder = @"\\" + newFolder;

                // An SMB path needs at least a server token and a share token; "\\server" alone is
                // rejected.
                if (drive.Equals("SMB") && tokens.Count() < 2)
                    throw new Exception("SMB location must include a server location and share name.");

                // The location text is the drive list value followed by the normalized folder.
                // Every media type is marked readable before the validity check.
                StorageLocation             storageLocation = new StorageLocation(drive + newFolder);

                storageLocation.SetReadMedia_All();

                if (storageLocation.IsValid())
                {
                    // A null result from AddStorageLocation is reported as an overlap with an
                    // existing location. An invalid location is rejected before adding is tried.
                    if (this.Config.AddStorageLocation(storageLocation) == null)
                        throw new Exception("Location overlaps an existing storage location.");
                }
                else
                    throw new Exception("Location is not valid");

                // The success message is not shown on a normal add: Process finds the Guid and
                // replaces the page with a bare header built with the edit path.
                return new Feedback("Please configure the location now.")
                    {
                        StorageLocation = storageLocation.Guid,
                    };
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }
        }

        #endregion
        #region Page_Storage_Edit()

        /// <summary>
        /// Renders one location as a one-row form. A null location gives only the heading. Field
        /// names such as cbxEnabled, txtWritePriority, lstWriteLimitation and txtUserPass, and the
        /// Update button, are what Process_Storage_Edit reads.
        /// </summary>
        public static string Page_Storage_Edit(StorageLocation storageLocation)
        {
            StringBuilder       sb = new StringBuilder();

            sb.Append("<b>Edit Storage Location</b><p />");

            if (storageLocation == null)
                return sb.ToString();

            sb.Append("<H3>" + storageLocation.LocationURL + "</H3>");

            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append("<tr>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("  <th colspan=\"5\">Write</th>");
            sb.Append("  <th>&nbsp;</th>");
            sb.Append("  <th colspan=\"2\">Access</th>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th width=\"5%\">Enabled</th>");
            sb.Append("  <th>Location (&amp; Description)</th>");
            sb.Append("  <th width=\"5%\">Audio</th>");
            sb.Append("  <th width=\"5%\">Image</th>");
            sb.Append("  <th width=\"5%\">Video</th>");
            sb.Append("  <th width=\"5%\">Priority</th>");
            sb.Append("  <th width=\"5%\">Limit</th>");
            sb.Append("  <th width=\"14%\">Read Media</th>");
            sb.Append("  <th width=\"5%\">User</th>");
            sb.Append("  <th width=\"5%\">Pwd</th>");
            sb.Append("</tr>");

            sb.Append("<tr>");
            // Each checkbox carries the checked attribute when its flag is set.
            // Process_Storage_Edit turns a missing key back into false, because browsers do not
            // send unchecked boxes.
            sb.Append("  <td><input name=\"cbxEnabled\" type=\"checkbox\" value=\"Enabled\" " + (storageLocation.Enabled ? "checked" : "") + "></td>");
            sb.Append("  <td><textarea name=\"txtDescription\" cols=\"50\">" + storageLocation.Description + "</textarea></td>");
            sb.Append("  <td><input name=\"cbxWriteAudio\" type=\"checkbox\" value=\"WriteAudio\" " + (storageLocation.WriteAudio ? "checked" : "") + "></td>");
            sb.Append("  <td><input name=\"cbxWriteImage\" type=\"checkbox\" value=\"WriteImage\" " + (storageLocation.WriteImage ? "checked" : "") + "></td>");
            sb.Append("  <td><input name=\"cbxWriteVideo\" type=\"checkbox\" value=\"WriteVideo\" " + (storageLocation.WriteVideo ? "checked" : "") + "></td>");
            // maxlength 3 lets up to three digits be typed, but the handler accepts only 0..99 for
            // priority and 1..99 for the limit.
            sb.Append("  <td><input name=\"txtWritePriority\" size=\"4\" maxlength=\"3\" type=\"text\" value=\"" + storageLocation.WritePriority.ToString() + "\"></td>");
            sb.Append("  <td><input name=\"txtWriteLimit\" size=\"4\" maxlength=\"3\" type=\"text\" value=\"" + storageLocation.WriteLimit.ToString() + "\">");
            sb.Append("  <select name=\"lstWriteLimitation\" size=\"1\">");
            sb.Append("    <option value=\"Percent\" " + (storageLocation.WriteLimitation == FreeSpaceMode.Percent ? "selected" : "") + ">%</option>");
            sb.Append("    <option value=\"Absolute\" " + (storageLocation.WriteLimitation == FreeSpaceMode.Absolute ? "selected" : "") + ">MB</option>");
            sb.Append("  </select>");
            sb.Append("  <td><font size=\"-2\">" + storageLocation.ReadMedia_CommaSepList() + "</font></td>");
            sb.Append("  <td><input name=\"txtUserName\" size=\"4\" maxlength=\"50\" type=\"text\" value=\"" + storageLocation.Username + "\">");
            // The share password field is always rendered empty. The handler keeps the stored
            // password when this field comes back blank.
            sb.Append("  <td><input name=\"txtUserPass\" size=\"4\" maxlength=\"50\" type=\"password\" value=\"\">");
            sb.Append("</tr>");

            sb.Append("<tr><td colspan=\"10\">&nbsp;</td></tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Authorization</th>");
            sb.Append("  <td colspan=\"9\"><input name=\"txtPassword\" size=\"20\" type=\"password\">");
            sb.Append("    <font size=\"-1\" color=\"red\"> Note: The management password must be provided to apply settings.</font>");
            sb.Append("  </td>");
            sb.Append("</tr>");

            sb.Append("</table><br>");
            sb.Append("<input name=\"Update\" type=\"submit\" value=\"Update\"><p />");
            sb.Append("</form>");

            sb.Append("Location Properties:<ul>");
            sb.Append("<li>Enabled : If unchecked, this location is not used, but still retained for easy use in the future.");
            sb.Append("<li>Audio Write : If checked, audio (music) media may be stored here.");
            sb.Append("<li>Image Write : If checked, image (photo) media may be stored here.");
            sb.Append("<li>Video Write : If checked, video (movie) media may be stored here.");
            sb.Append("<li>Priority : If the write strategy is not able to select a \"best\" location from multiple locations for storing media, this value is used to \"break the tie\". The higher number wins!");
            sb.Append("<li>Limit : The amount of free space to leave at the location for performance purposes.");
            sb.Append("<li>Read Media : Lists the file extensions of the media files that will be sought here.");
            sb.Append("</ul><p />");

            return sb.ToString();
        }

        /// <summary>
        /// Applies an edit form to the given location object in place. It returns null unless the
        /// request is a POST with Update and a location, and the password is checked first. Numbers
        /// are validated before any property is assigned, so a bad value changes nothing. Success
        /// calls NotifyStorageLocationEdited and asks for a restart.
        /// </summary>
        private Feedback Process_Storage_Edit(HttpServerRequest request, StorageLocation storageLocation)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Update"))
                return null;

            if (storageLocation == null)
                return null;

            try
            {
                Process_Password(request, this.Config.Password);

                // A missing field leaves the priority at 0; a present one must parse to 0..99.
                int         writePriority = 0;
                if (request.Arguments.ContainsKey("txtWritePriority"))
                {
                    try
                    {
                        writePriority = int.Parse(request.Arguments["txtWritePriority"]);
                        if (writePriority < 0)
                            throw new Exception("Write Priority must be a number greater than or equal zero (0).");
                        if (writePriority > 99)
                            throw new Exception("Write Priority must be a number less than or equal 99.");
                    }
                    catch
                    {
                        throw new Exception("Write Priority must be a number.");
                    }
                }

                // A missing field leaves the limit at 0; a present one must parse to 1..99. Its
                // unit comes from lstWriteLimitation below.
                int         writeLimit      = 0;
                if (request.Arguments.ContainsKey("txtWriteLimit"))
                {
                    try
                    {
                        writeLimit = int.Parse(request.Arguments["txtWriteLimit"]);
                        if (writeLimit < 1)
                            throw new Exception("Write Limit must be a number greater than zero (0).");
                        if (writeLimit > 99)
                            throw new Exception("Write Limit must be a number less than or equal 99.");
                    }
                    catch
                    {
                        throw new Exception("Write Limit must be a number.");
                    }
                }

                // A missing description clears it to an empty string rather than keeping the old
                // text.
                if (request.Arguments.ContainsKey("txtDescription"))
                    storageLocation.Description          = request.Arguments["txtDescription"];
                else
                    storageLocation.Description          = "";
                // Key presence alone decides each flag, matching how browsers post checkboxes:
                // present means checked and absent means unchecked.
                storageLocation.Enabled                  = request.Arguments.ContainsKey("cbxEnabled");
                storageLocation.WriteAudio               = request.Arguments.ContainsKey("cbxWriteAudio");
                storageLocation.WriteImage               = request.Arguments.ContainsKey("cbxWriteImage");
                storageLocation.WriteVideo               = request.Arguments.ContainsKey("cbxWriteVideo");
                storageLocation.WritePriority            = writePriority;
                storageLocation.WriteLimit               = writeLimit;
                // Only the exact value "Percent" selects percent mode; any other posted value
                // selects absolute megabytes. If the field is absent, the mode is left unchanged.
                if (request.Arguments.ContainsKey("lstWriteLimitation"))
                {
                    if (request.Arguments["lstWriteLimitation"].Equals("Percent"))
                        storageLocation.WriteLimitation  = FreeSpaceMode.Percent;
                    else
                        storageLocation.WriteLimitation  = FreeSpaceMode.Absolute;
                }
                // When the user name field is posted, the password is replaced only by a non-empty
                // value, so an unchanged blank password field keeps the stored one. When the user
                // name field is absent, both are cleared.
                if (request.Arguments.ContainsKey("txtUserName"))
                {
                    storageLocation.Username             = request.Arguments["txtUserName"];
                    if (request.Arguments.ContainsKey("txtUserPass") && !string.IsNullOrEmpty(request.Arguments["txtUserPass"]))
                        storageLocation.Password         = request.Arguments["txtUserPass"];
                }
                else
                {
                    storageLocation.Username             = "";
                    storageLocation.Password             = "";
                }

                // Config is notified here because the location was changed in place and not
                // through a Config setter.
                this.Config.NotifyStorageLocationEdited();

                return new Feedback("Location updated.", true);
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }
        }

        #endregion
        #region Page_IWS_Video()

        /// <summary>
        /// Renders the video identification service form with the stored address and port. The user
        /// name and password fields always start blank. Four submit buttons share the form, and
        /// Process_IWS_Video picks its action by which button name was posted.
        /// </summary>
        public static string Page_IWS_Video(IWSServerAddress serverAddress)
        {
            StringBuilder           sb = new StringBuilder();

            sb.Append("<b>Internet Web Services (IWS) for Video</b><p />");
            sb.Append("The Internet Web Services (IWS) system provides media identification services ");
            sb.Append("to the server and other system components. This section defines the credentials ");
            sb.Append("to be used in requests for video identification. If this is not configured ");
            sb.Append("properly, disc identification will not work, or will not work as well as it could.</p>");

            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">Address</th>");
            // Reads IPAddress and Port from the given address object, so this page needs stored
            // credentials to render.
            sb.Append("  <td><input name=\"txtAddress\" size=\"50\" maxlength=\"100\" type=\"text\" value=\"" + serverAddress.IPAddress + "\"> Default: " + NetworkConstants.DNSADDRESS_IWS_VIDEOMETADATA_SERVER + "<br>");
            sb.Append("  <font color=\"#555555\">This is the address (IP or DNS) where the server can be found on the Internet.</font><br></td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Port</th>");
            sb.Append("  <td><input name=\"txtPort\" size=\"10\" maxlength=\"5\" type=\"text\" value=\"" + serverAddress.Port.ToString() + "\"> Default: " + NetworkConstants.NETPORT_IWS_VIDEOMETADATA_SERVER_WCF.ToString() + "<br>");
            sb.Append("  <font color=\"#555555\">This is the TCP port at which the server can be reached.</font><br></td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">User Name</th>");
            sb.Append("  <td><input name=\"txtUserName\" size=\"20\" maxlength=\"50\" type=\"text\" value=\"\"><br>");
            sb.Append("  <font color=\"#555555\">This is the account name (or ID) with which to request identification services.</font><br></td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("  <th>Password</th>");
            sb.Append("  <td><input name=\"txtPasswd\" size=\"10\" type=\"password\" value=\"\"><br>");
            sb.Append("  <font color=\"#555555\">This is password to use for the account.</font><br></td>");
            sb.Append("</tr>");

            sb.Append(TableEntry_Password());

            sb.Append("</table><br>");
            sb.Append("<p /><input name=\"Apply\" type=\"submit\" value=\"Apply\">");
            sb.Append("&nbsp;&nbsp;<input name=\"Reset\" type=\"submit\" value=\"Reset\">");
            sb.Append("&nbsp;&nbsp;<input name=\"Update\" type=\"submit\" value=\"Update Address & Port Only\">");
            sb.Append("&nbsp;&nbsp;<input name=\"Test\" type=\"submit\" value=\"Check Current Settings\"><p />");
            sb.Append("</form>");

            return sb.ToString();
        }

        /// <summary>
        /// Handles the four IWS buttons, checked in the order Apply, Reset, Update, Test; only the
        /// first one found is acted on. A POST with none of them yields a "Command not understood"
        /// error.
        /// </summary>
        private Feedback Process_IWS_Video(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            // Apply replaces all four values. Address, port, user name and password must all be
            // posted and non-blank, and the port must fall between 1 and 65534.
            if (request.Arguments.ContainsKey("Apply"))
            {
                try
                {
                    Process_Password(request, this.Config.Password);

                    if (!request.Arguments.ContainsKey("txtAddress"))
                        throw new Exception("Server address must be specified.");
                    if (!request.Arguments.ContainsKey("txtPort"))
                        throw new Exception("Server TCP port must be specified.");
                    if (!request.Arguments.ContainsKey("txtUserName"))
                        throw new Exception("Account ID (name) must be specified.");
                    if (!request.Arguments.ContainsKey("txtPasswd"))
                        throw new Exception("Account password must be specified.");

                    string      address = request.Arguments["txtAddress"];
                    if (string.IsNullOrEmpty(address))
                        throw new Exception("Address cannot be blank.");

                    int         port    = 0;
                    // A port that does not parse gets its own message here. The range checks below
                    // run outside this try block, so they keep their own messages.
                    try
                    {
                        port    = int.Parse(request.Arguments["txtPort"]);
                    }
                    catch
                    {
                        throw new Exception("Port must be a number greater than zero (0) and less than 65536.");
                    }
                    if (port <= 0)
                        throw new Exception("Port must be a number greater than zero (0).");
                    if (port >= 65535)
                        throw new Exception("Port must be a number greater than 65535.");

                    string      uname   = request.Arguments["txtUserName"];
                    if (string.IsNullOrEmpty(uname))
                        throw new Exception("Account ID (name) cannot be blank.");

                    string      passwd  = request.Arguments["txtPasswd"];
                    if (string.IsNullOrEmpty(passwd))
                        throw new Exception("Password cannot be blank.");

                    IWSServerAddress        newAddress   = new IWSServerAddress(address, port, uname, passwd);
                    // Setting the property stores the new address object; the feedback does not
                    // ask for a restart.
                    this.Config.IwsVideoIdentificationCredentials  = newAddress;

                    return new Feedback("ISW has been changed", false);
                }
                catch (Exception ex)
                {
                    return new Feedback(ex);
                }
            }
            else if (request.Arguments.ContainsKey("Reset"))
            {
                // Reset sets the stored credentials to null after the password check.
                try
                {
                    Process_Password(request, this.Config.Password);

                    this.Config.IwsVideoIdentificationCredentials  = null;

                    return new Feedback("ISW has been changed", false);
                }
                catch (Exception ex)
                {
                    return new Feedback(ex);
                }
            }
            else if (request.Arguments.ContainsKey("Update"))
            {
                // Update changes only address and port and copies the user name and password from
                // the stored credentials. A port that does not parse raises a FormatException,
                // whose message becomes the feedback.
                try
                {
                    Process_Password(request, this.Config.Password);

                    if (!request.Arguments.ContainsKey("txtAddress"))
                        throw new Exception("Server address must be specified.");
                    if (!request.Arguments.ContainsKey("txtPort"))
                        throw new Exception("Server TCP port must be specified.");

                    string      address = request.Arguments["txtAddress"];
                    if (string.IsNullOrEmpty(address))
                        throw new Exception("Address cannot be blank.");

                    int         port    = int.Parse(request.Arguments["txtPort"]);
                    if (port <= 0)
                        throw new Exception("Port must be a number greater than zero (0).");
                    if (port >= 65535)
                        throw new Exception("Port must be a number greater than 65535.");

                    IWSServerAddress        newAddress   = new IWSServerAddress(
                            address,
                            port,
                            this.Config.IwsVideoIdentificationCredentials.UserName,
                            this.Config.IwsVideoIdentificationCredentials.Password);
                    this.Config.IwsVideoIdentificationCredentials  = newAddress;

                    return new Feedback("ISW has been changed", false);
                }
                catch (Exception ex)
                {
                    return new Feedback(ex);
                }
            }
            else if (request.Arguments.ContainsKey("Test"))
            {
                // Test tries a sign-in with the stored credentials. Any failure, including null
                // credentials, is reported with one fixed message instead of the underlying error.
                try
                {
                    Test_IWS(this.Config.IwsVideoIdentificationCredentials);

                    return new Feedback("ISW has been verified", false);
                }
                catch
                {
                    return new Feedback(new Exception("IWS can not be reached or credentials not accepted."));
                }
            }
            else
            {
                return new Feedback(new Exception("Command not understood"));
            }
        }

        /// <summary>
        /// Checks credentials with a sign-in round trip. It gets an authorization token, hashes
        /// user name, password and token with UserRecord.AuthenticationHash, and signs in with that
        /// hash. It throws if the sign-in is refused and signs out again on success.
        /// </summary>
        private void Test_IWS(IWSServerAddress serverAddress)
        {
            if (serverAddress == null)
                throw new ArgumentNullException("serverAddress");

            EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc.SignInContractClient svcSI =
                new EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc.SignInContractClient (
                    new BasicHttpBinding (),
                    serverAddress.SvcEP_VideoMetadata_SignIn ());
            try
            {
                // Only the hash built from the token goes into SignIn; the plain password is used
                // only to compute that hash.
                string              token       = svcSI.GetAuthorizationToken ();
                string              hash        = UserRecord.AuthenticationHash (serverAddress.UserName, serverAddress.Password, token);
                EmployeeRecord      employee    = null;
                CustomerRecord      customer    = null;
                if (!svcSI.SignIn (out employee, out customer, serverAddress.UserName, token, hash))
                    throw new Exception ("IWS credentials not accepted.");
                svcSI.SignOut (token);
            }
            finally
            {
                // Same clean-up as the license client in Process: abort a faulted channel,
                // otherwise close it.
                if (svcSI.State == CommunicationState.Faulted)
                    svcSI.Abort ();
                else
                    svcSI.Close ();
            }
        }

        #endregion
        #region Page_Password()

        /// <summary>
        /// Renders the management password change form. The new password is entered twice, as
        /// txtNewPassword1 and txtNewPassword2, and the current one in the shared Authorization
        /// row.
        /// </summary>
        public static string Page_Password()
        {
            StringBuilder       sb = new StringBuilder();

            sb.Append("<b>Password</b><p />");
            sb.Append("Important information about passwords:<ul>");
            sb.Append("<li>The management password is required for <i>all</i> management activities.</li>");
            sb.Append("<li>The default management password is \"<b>DEFAULT_PASSWORD</b>\".</li>");
            sb.Append("<li>There is only one management password for the server.</li>");
            sb.Append("<li>You may change the password, however the password <b>cannot</b> be reset or recovered.</li>");
            sb.Append("<li><b>Do not forget or lose the password.</b></li></ul><p />");

            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");

            sb.Append("<tr>");
            sb.Append("  <th width=\"20%\">New Password</th>");
            sb.Append("  <td><input name=\"txtNewPassword1\" size=\"40\" type=\"password\" >");
            sb.Append("  <br>Please enter the new password to be used for configuration management.");
            sb.Append("  <br><b>Passwords are case sensitive.</b></td>");
            sb.Append("</tr>");

            sb.Append("<tr>");
            sb.Append("  <th>Confirm</th>");
            sb.Append("  <td><input name=\"txtNewPassword2\" size=\"40\" type=\"password\" >");
            sb.Append("  <br>Please repeat the new password here to confirm there were no mistakes in typing.</td>");
            sb.Append("</tr>");

            sb.Append(TableEntry_Password());

            sb.Append("</table>");
            sb.Append("<P><input name=\"Apply\" type=\"submit\" value=\"Apply\">");
            sb.Append("</form>");

            return sb.ToString();
        }

        /// <summary>
        /// Handles the password change. It returns null unless a POST carries Apply. The current
        /// password is checked through the static overload, then the two new entries must be
        /// non-empty and match with an ordinal, case-sensitive comparison. Only then is
        /// Config.Password replaced.
        /// </summary>
        private Feedback Process_Password(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Apply"))
                return null;

            try
            {
                //First check the password..
                Process_Password(request, this.Config.Password);

                //Now change the password.
                if (!request.Arguments.ContainsKey("txtNewPassword1"))
                    throw new Exception("New password must be specified.");
                if (!request.Arguments.ContainsKey("txtNewPassword2"))
                    throw new Exception("New password must be confirmed.");

                string      pwd1    = request.Arguments["txtNewPassword1"];
                string      pwd2    = request.Arguments["txtNewPassword2"];

                // Only an empty string is refused; a password of spaces is accepted, since
                // IsNullOrEmpty does not trim.
                if (string.IsNullOrEmpty(pwd1))
                    throw new Exception("New password cannot be blank.");
                if (!pwd1.Equals(pwd2))
                    throw new Exception("New password not confirmed.");

                this.Config.Password   = pwd1;

                return new Feedback("Password has been changed", false);
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }
        }

        #endregion
        #region Page_Restart()

        /// <summary>
        /// Renders the restart form, which holds only the shared Authorization row and a Restart
        /// button.
        /// </summary>
        public static string Page_Restart()
        {
            StringBuilder   sb = new StringBuilder();

            sb.Append("<b>Restart</b><p />");
            sb.Append("After certain configuration changes, a restart of the server is required. ");
            sb.Append("When the server is restarted, all players will lose all media, and not be ");
            sb.Append("able to browse or play media until the server completes it's restart process.<p />");
            sb.Append("<form name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<table width=\"100%\"  border=\"1\">");
            sb.Append(TableEntry_Password());
            sb.Append("</table><br>");
            sb.Append("<input name=\"Restart\" type=\"submit\" value=\"Restart\">");
            sb.Append("</form>");

            return sb.ToString();
        }

        /// <summary>
        /// After the password check, a one-second timer calls NotifyServerRestartRequired. The
        /// feedback page is therefore built and returned before the restart is signalled.
        /// </summary>
        private Feedback Process_Restart(HttpServerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (!request.Arguments.ContainsKey("Restart"))
                return null;

            // A wrong or missing password returns an error before any timer is created.
            try
            {
                Process_Password(request, this.Config.Password);
            }
            catch (Exception ex)
            {
                return new Feedback(ex);
            }

            // The timer's handler stops the timer first, so the notification fires once and does
            // not repeat every second.
            Timer       timer = new Timer(1000);
            timer.Elapsed += new ElapsedEventHandler(delegate(object sender2, ElapsedEventArgs e)
                {
                    timer.Stop();

                    this.Config.NotifyServerRestartRequired();
                });
            timer.Start();

            return new Feedback("Server will restart in a few seconds.", false);
        }

        #endregion
        #region Page_Upgrade()

        /// <summary>
        /// Renders version information and, when an upgrade is available, the form that starts it.
        /// Three license checks run first and each ends the page with a message: no license, no
        /// server component, or a Landarex component present. A blank current version is shown as
        /// "Unknown".
        /// </summary>
        public static string Page_Upgrade(License license, string currentVersion, ProductUpgradeInstructions instructions, string ewrrorMessage)
        {
            StringBuilder   sb = new StringBuilder();

            sb.Append("<b>Upgrade</b><p />");

            if (license == null)
            {
                sb.Append("Upgrade cannot be performed without license.<p />");
                return sb.ToString();
            }
            if (!license.Feature_HasComponent_AkemiServer)
            {
                sb.Append("Upgrade can only be performed on Servers.<p />");
                return sb.ToString();
            }

            if (license.Feature_HasComponent_Landarex)
            {
                sb.Append("Upgrade can only be performed on Servers.<br>Please use the GUI to upgrade players.<p />");
                return sb.ToString();
            }

            if (string.IsNullOrWhiteSpace(currentVersion))
                currentVersion  = "Unknown";

            sb.Append("Current version: " + currentVersion + "<br />");
            // An upgrade counts as available only when instructions exist with a non-blank
            // Version; the form also needs a DownloadUrl.
            if (instructions == null || string.IsNullOrWhiteSpace(instructions.Version))
                sb.Append("Available version: None (no upgrade available)<br />");
            else
                sb.Append("Available version: " + instructions.Version + "<br />");

            if (instructions != null && !string.IsNullOrWhiteSpace(instructions.Version) && !string.IsNullOrWhiteSpace(instructions.DownloadUrl))
            {
                sb.Append("<form name=\"frmUpgrade\" id=\"frmUpgrade\" method=\"post\" action=\"\">");
                sb.Append("<table width=\"100%\"  border=\"1\">");
                sb.Append(TableEntry_Password());
                sb.Append("</table><br>");
                // btnUpgradePerform and cbxUpgradeClean are the names Process_Upgrade checks; the
                // checkbox adds the clean option to the upgrade command.
                sb.Append("<input type=\"submit\" name=\"btnUpgradePerform\" id=\"btnUpgradePerform\" value=\"Perform Upgrade\" />");
                sb.Append("&nbsp;");
                sb.Append("<input type=\"checkbox\" name=\"cbxUpgradeClean\" id=\"cbxUpgradeClean\" value=\"Clean\" />Do NOT restore configurations (not recommended)");
                sb.Append("</form>");
                sb.Append("</p><b>Warning: </b><font color=\"red\">Upgrading will result in a reboot.</font></p>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Starts an upgrade when btnUpgradePerform is posted and the password matches. It stages
        /// the upgrade with the fetched instructions, then finds the upgrade script in the stage
        /// folder. It records a command to run the script under the machine's RunOnce key and
        /// reboots Windows. Any other POST returns null.
        /// </summary>
        private Feedback Process_Upgrade(HttpServerRequest request, DirectoryInfo stage, ProductUpgradeInstructions instructions)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (request.Method != HttpMethod.POST)
                return null;

            if (request.Arguments.ContainsKey("btnUpgradePerform"))
            {
                try
                {
                    Process_Password(request, this.Config.Password);

                    // The stage is prepared before the script is looked up; the script check below
                    // fails if staging did not place the file.
                    UpgradeTools.SetStage(stage, instructions);

                    var             script  = stage.GetFileInfo(UpgradeTools.SCRIPT_FILENAME);
                    if (script == null || !script.ReallyExists())
                    {
                        throw new Exception("Stage not set properly.");
                    }

                    // The script path is quoted so that spaces survive. Example: a script at
                    // "C:\Stage\run.cmd" with the clean box checked gives "\"C:\Stage\run.cmd\"
                    // /upgrade /clean".
                    string          cmd     = "\"" + script.FullName + "\" /upgrade";
                    if (request.Arguments.ContainsKey("cbxUpgradeClean"))
                    {
                        cmd     += " /clean";
                    }

                    // Windows runs each value under RunOnce once and then deletes it, so the
                    // upgrade command runs a single time after the reboot below. The key is opened
                    // writable.
                    using (var runOnceKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true))
                    {
                        runOnceKey.SetValue(@"AMS_Upgrade", cmd);
                    }

                    // The reboot is requested with a software shutdown reason; the upgrade itself
                    // runs from the RunOnce entry.
                    Rebootski.Reboot(Rebootski.ShutdownReason.SHTDN_REASON_MAJOR_SOFTWARE | Rebootski.ShutdownReason.SHTDN_REASON_MINOR_OTHER);

                    return new Feedback("Upgrade in progress...");
                }
                catch (Exception ex)
                {
                    return new Feedback("Error: " + ex.Message);
                }
            }

            return null;
        }

        #endregion
    }
}
