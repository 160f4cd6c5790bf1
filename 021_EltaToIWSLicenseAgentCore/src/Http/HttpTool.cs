/*
 * Builds complete HTML pages, returned as strings, for the license agent's web interface under
 * BASEPATH, plus a help page that lists the BASEPATH_API endpoints. Each public page generator
 * creates a StringBuilder and appends, in order, PageHeader, PageMenu (given that page's
 * identifier and any error text), the page-specific content, and PageFooter; every page therefore
 * opens and closes the same html and body elements. Forms use an empty action, so they post back
 * to the URL that served them, and their fields and buttons carry fixed names (txt…, lst…, cbx…,
 * btn…) for the request handler to read. Page_Power builds its page from three fragment builders
 * (Page_Power_Basic, Page_Power_RebootSchedule, Page_Power_Peers), which add no header or footer
 * of their own. The class keeps no mutable state. It reads only the Configuration, License,
 * SNEBSClient and PeerManager objects passed in, plus the clock, the registry and the local MAC
 * address list.
 */
using Alvotor.Logging;
using Alvotor.Utilities;
using EltaTo.IWS.Licensing;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EltaTo.IWS.LicenseAgent.Core.Http
{
    /// <summary>
    /// Generates the HTML pages of the license agent's web interface
    /// </summary>
    public static class HttpTool
    {
        /// <summary>
        /// Root prefix for every menu link and in-page link on the HTML pages. Links are built by
        /// plain string concatenation, for example BASEPATH + "/config/ports", so they resolve only
        /// if the server answers under this same prefix.
        /// </summary>
        public static readonly string BASEPATH = "/ams/licenseagent";
        /// <summary>
        /// Prefix for the endpoint links on the API help page. It is written out in full rather
        /// than derived from BASEPATH. Page_Default builds its help link as BASEPATH + "/api/help",
        /// which matches BASEPATH_API + "/help" only while this value stays BASEPATH plus "/api".
        /// </summary>
        public static readonly string BASEPATH_API = "/ams/licenseagent/api";

        /// <summary>
        /// Turns any value into text with ToString and HTML-encodes it, so characters such as &lt;,
        /// &gt;, &amp; and quotes show literally and cannot end an attribute value early. A null
        /// value gives an empty string, so callers can pass optional properties without checking
        /// them first. For example, a name "A&amp;B" becomes "A&amp;amp;B".
        /// </summary>
        private static string HtmlEncode(object value)
        {
            return value == null ? String.Empty : System.Net.WebUtility.HtmlEncode(value.ToString());
        }



#region Page Components
        /// <summary>
        /// Emits the doctype, the html and head elements, the charset and title, then opens body
        /// and a paragraph and leaves them open. PageFooter closes body and html, so the two must
        /// always be used as a pair around the page content.
        /// </summary>
        private static string PageHeader(int refresh = 0)
        {
            StringBuilder html = new StringBuilder();

            html.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            html.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            html.AppendLine("<head>");
            html.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            // A positive refresh value adds a meta Refresh tag, which makes the browser reload the
            // same URL after that many seconds; PageHeader(5) writes content="5". A value of zero
            // or less omits the tag, which is the default for every page except the license
            // refresh page.
            if (refresh > 0)
            {
                html.Append("<meta http-equiv=\"Refresh\" content=\"");
                html.Append(refresh);
                html.Append("\" />");
            }
            html.AppendLine("<title>License Agent</title>");
            html.AppendLine("</head>");
            html.AppendLine("<body>");
            html.AppendLine("Media System | Licensing<BR>");
            html.AppendLine("<H2>License Agent</H2><p>");


            return html.ToString();
        }

        /// <summary>
        /// Builds the one-line navigation bar shared by all pages. The entry for the current page
        /// is written as plain text and every other entry as a link, so the user can see where they
        /// are. Entries are separated by " | ".
        /// </summary>
        private static string PageMenu(HttpPageIdentifier httpPage, String error = "")
        {
            StringBuilder html = new StringBuilder();

            //
            //Home Nav
            //
            if (httpPage == HttpPageIdentifier.Home)
                html.Append("Home");
            else
                html.Append("<a href=\"" + BASEPATH + "\">Home</a>");
            html.Append(" | ");

            //
            //About Nav
            //
            if (httpPage == HttpPageIdentifier.About)
                html.Append("About");
            else
                html.Append("<a href=\"" + BASEPATH + "/about\">About</a>");
            html.Append(" | ");

            //
            //SNEBS Nav
            //
            if (httpPage == HttpPageIdentifier.SNEBS)
                html.Append("SNEBS");
            else
                html.Append("<a href=\"" + BASEPATH + "/snebs\">SNEBS</a>");
            html.Append(" | ");


            //
            //License Nav
            //
            if (httpPage == HttpPageIdentifier.License)
                html.Append("License");
            else
                html.Append("<a href=\"" + BASEPATH + "/license\">License</a>");
            html.Append(" | ");

            //
            //Config Nav
            //
            if (httpPage == HttpPageIdentifier.Settings_Basic ||
                httpPage == HttpPageIdentifier.Settings_DateTime ||
                httpPage == HttpPageIdentifier.Settings_HwSerialNo ||
                httpPage == HttpPageIdentifier.Settings_IWS ||
                httpPage == HttpPageIdentifier.Settings_Ports)
            {
                html.Append("Settings (");
                if (httpPage == HttpPageIdentifier.Settings_Basic)
                    html.Append("Basic");
                else
                    html.Append("<a href=\"" + BASEPATH + "/config/basic\">Basic</a>");

                html.Append(" | ");
                if (httpPage == HttpPageIdentifier.Settings_DateTime)
                    html.Append("Time");
                else
                    html.Append("<a href=\"" + BASEPATH + "/config/datetime\">Time</a>");

                html.Append(" | ");
                if (httpPage == HttpPageIdentifier.Settings_HwSerialNo)
                    html.Append("Serial #");
                else
                    html.Append("<a href=\"" + BASEPATH + "/config/serial\">Serial #</a>");

                html.Append(" | ");
                if (httpPage == HttpPageIdentifier.Settings_IWS)
                    html.Append("IWS");
                else
                    html.Append("<a href=\"" + BASEPATH + "/config/iws\">IWS</a>");

                html.Append(" | ");
                if (httpPage == HttpPageIdentifier.Settings_Ports)
                    html.Append("Ports");
                else
                    html.Append("<a href=\"" + BASEPATH + "/config/ports\">Ports</a>");

                html.Append(")");
            }
            else
                html.Append("<a href=\"" + BASEPATH + "/config/basic\">Settings</a>");
            html.Append(" | ");

            //
            //Power Nav
            //
            if (httpPage == HttpPageIdentifier.Power)
                html.Append("Power");
            else
                html.Append("<a href=\"" + BASEPATH + "/power\">Power</a>");

            // The error defaults to an empty string, and IsNullOrEmpty also skips null, so only a
            // non-empty message adds the red bold line under the menu. The config pages forward
            // their own error argument here.
            if (!String.IsNullOrEmpty(error))
            {
                html.Append("<p /><font color=\"FF0000\"><b>");
                html.Append(error);
                html.Append("</b></font>");
            }

            return html.ToString();
        }
#endregion


#region HTML Page Generators

        /// <summary>
        /// Static home page: it takes no input, describes the agent, and links to the date/time
        /// page, the basic settings page and the API help page.
        /// </summary>
        public static string Page_Default()
        {
            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.Home));

            html.Append("<hr />");
            html.Append("This is the License Agent for this machine.<p />");
            html.Append("The agent provides naming and licensing services and is essential ");
            html.Append("to normal system operation.<p />");

            html.Append("Casual users should feel free to perform the following operations:<p />");

            html.Append("<ul>");
            // These two links point at the same paths that PageMenu uses for the Time and Basic
            // settings entries.
            html.Append("<li>Set the machine's date and time <a href=\"" + BASEPATH + "/config/datetime\">here</a>.</li>");
            html.Append("<li>Change the \"Friendly Name\" of the machine <a href=\"" + BASEPATH + "/config/basic\">here</a>.</li>");
            html.Append("</ul><p />");


            html.Append("Other settings should only be managed by a user familiar with the system's operation and management.<p />");
            
            // This link is built from BASEPATH rather than BASEPATH_API; see the note on
            // BASEPATH_API.
            html.Append("Developers may want to look at the <a href=\"" + BASEPATH + "/api/help\">API documentation</a>.");
            html.Append("<p />");

            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Shows the output of About.Http.Type1. It then tries to add a remote-support section from
        /// a registry value, and adds the footer in every case.
        /// </summary>
        public static string Page_About()
        {
            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.About));
            html.Append("<hr />");


            html.Append(Alvotor.Utilities.About.Http.Type1());

            try
            {

                // Opens the key under HKLM's Wow6432Node branch, the registry view used by 32-bit
                // software on 64-bit Windows. If the key is absent, OpenSubKey returns null and
                // the next line throws.
                using (Microsoft.Win32.RegistryKey ckey = Microsoft.Win32.Registry.LocalMachine.
                                                                    OpenSubKey(@"SOFTWARE\Wow6432Node\TeamViewer\Version7"))
                {
                    // The value must be stored as a 32-bit integer (DWORD). A missing value gives
                    // null, and unboxing null to int throws; a value of another type throws
                    // InvalidCastException. Every such failure ends up in the empty catch below.
                    int id = (int)ckey.GetValue("ClientID");

                    html.Append("<hr />");
                    html.Append("<b>Remote Support</b><p />");
                    // The custom format pads with zeros and inserts literal hyphens: id 123456789
                    // gives "123-456-789" and id 42 gives "000-000-042".
                    html.Append("Address: <b>TV7-" + id.ToString("000-000-000") + "</b>");
                 }
            }
            catch { }

                // The footer is appended whether or not the registry section was added.
                html.Append(PageFooter());
            return html.ToString();
        }

        /// <summary>
        /// Renders the license page. config must not be null (ArgumentNullException), but license
        /// may be null, which shows a "no license" message with a refresh form instead of the
        /// details. Both branches post btnRefresh from a form named frmLicense.
        /// </summary>
        public static string Page_License(Configuration config, License license)
        {
            if (config == null) throw new ArgumentNullException("config");
            
            StringBuilder html = new StringBuilder();

            html.AppendLine(PageHeader());
            html.AppendLine(PageMenu(HttpPageIdentifier.License));
            html.AppendLine("<hr />");

            // A null license leaves only the refresh button. The page reads config only in the
            // other branch, for the last-updated time.
            if (license == null)
            {
                html.Append("<b>License</b><p />");
                html.Append("No license is available at this time.<br />");
                html.Append("If the IWS location and Hardware Serial # are correct, a license can be retrieved by clicking the \"Refresh\" button below.<p />");

                html.Append("<form name=\"frmLicense\" id=\"frmLicense\" method=\"post\" action=\"\">");
                html.Append("<input type=\"submit\" name=\"btnRefresh\" id=\"btnRefresh\" value=\"Re-acquire from Internet\" />");
                html.Append("</form>");
            } else {

                //
                // General Information
                // 

                html.Append("<b>License</b> <font size=\"-1\"><a href=\"" + BASEPATH + "/license/download\">download</a></font><p />");
                // Borderless table of identity fields, followed by the expiry, customer and
                // condition rows. A download link above it points at BASEPATH +
                // "/license/download".
                html.Append("<table border=\"0\">");
                html.Append("<tr><td>Model: </td><td><b>");
                html.Append(license.ModelId);
                html.Append("</b></td></tr>");
                html.Append("<tr><td>Hw Serial #: </td><td><b>");
                html.Append(license.HwSerialNo);
                html.Append("</b></td></tr>");
                html.Append("<tr><td>Sw Serial #: </td><td>");
                html.Append(license.SwSerialNo);
                html.Append("</td></tr>");


                // The Expires row appears only if an absolute date is set (later than
                // DateTime.MinValue) or a positive number of days is given. The absolute date
                // takes priority over the relative one.
                if (license.ExpiresDate > DateTime.MinValue || license.ExpiresDays > 0)
                {
                    html.Append("<tr><td>Expires: </td><td>");
                    if (license.ExpiresDate > DateTime.MinValue)
                    {
                        // In a custom format string, "/" stands for the current culture's date
                        // separator, so the printed separator follows the server's culture.
                        html.Append(license.ExpiresDate.ToString("yyyy/MM/dd"));
                    }
                    else {
                        // A lease length is counted from the license creation time: ExpiresDays 30
                        // shows the day 30 days after Created.
                        DateTime endLease = license.Created.AddDays(license.ExpiresDays);
                        html.Append(endLease.ToString("yyyy/MM/dd"));
                    }
                    html.Append("</td></tr>");
                }

                html.Append("<tr><td>Customer ID: </td><td>");
                // Both null and empty customer IDs show "Unassigned".
                if (String.IsNullOrEmpty(license.CustomerId))
                {
                    html.Append("Unassigned"); 
                }  else {
                    html.Append(license.CustomerId); 
                }
                html.Append("</td></tr>");

                // Empty row that visually separates the identity block from the condition row.
                html.Append("<tr><td>&nbsp;</td><td>&nbsp;</td></tr>");
                html.Append("<tr><td>Condition: </td><td><b>");
                // Any condition other than Valid is wrapped in red. The opening and closing tags
                // test the same condition, so the font element always stays balanced.
                if (license.Condition != LicenseCondition.Valid) html.Append("<font color=\"red\">");
                html.Append(license.Condition.ToPrettyString());
                if (license.Condition != LicenseCondition.Valid) html.Append("</font>");
                html.Append("</b></td></tr>");

                html.Append("</table><p />");


                //
                //Other Information
                //
                html.Append("<form name=\"frmLicense\" id=\"frmLicense\" method=\"post\" action=\"\">");
                html.Append("<input type=\"submit\" name=\"btnRefresh\" id=\"btnRefresh\" value=\"Re-acquire from Internet\" />");
                html.Append("<font size=\"-1\"> Last updated: ");
                // Shows config.Refreshed as the last-updated time, using the same
                // culture-dependent "/" separator as the expiry date.
                html.Append(config.Refreshed.ToString("yyyy/MM/dd HH:mm:ss"));
                html.Append("</font><br />");
                html.Append("</form>");

                html.Append("<hr />");
                html.Append("Features<br />");
                html.Append("<table border=\"1\">");
                // The keys are copied into a list and sorted with the default string comparer,
                // which is culture-sensitive. Rows therefore appear in alphabetical order whatever
                // the dictionary's internal order. Keys and values are lowercased for display
                // only.
                List<String> keys = license.Features.Keys.ToList();
                keys.Sort();
                foreach (String key in keys)
                {
                    html.Append("<tr><td>");
                    html.Append(key.ToLower());
                    html.Append("</td><td>");
                    html.Append(license.Features[key].ToLower());
                    html.Append("</td></tr>");
                }
                html.Append("</table><p />");


            }

            html.AppendLine(PageFooter());
            return html.ToString();
        }

        /// <summary>
        /// Interim page shown while the license is being fetched again. PageHeader(refreshDelay)
        /// makes the browser reload after refreshDelay seconds, and the empty href in the fallback
        /// link reloads the current URL by hand. If refreshDelay is zero or less, no meta tag is
        /// written and only the link reloads the page.
        /// </summary>
        public static string Page_License_Refresh(int refreshDelay)
        {

            StringBuilder html = new StringBuilder();

            html.Append(PageHeader(refreshDelay));
            html.Append(PageMenu(HttpPageIdentifier.License));
            html.Append("<hr />");
            html.Append("<b>License</b><p />");

            html.Append("The license is being re-acquired from the Internet.<p />");
            html.Append("This page should reload in ");
            html.Append(refreshDelay);
            html.Append(" seconds.<br />");
            html.Append("If it does not, please click <a href=\"\">here</a>.<p />");


            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Renders the SNEBS explanation and a fixed table of multicast settings. When snebsClient
        /// is not null, it adds a table of discovered peers (only if there are any) and a second
        /// table with the local client's own values in the same columns. A null client leaves only
        /// the explanatory text.
        /// </summary>
        public static string Page_SNEBS(SNEBSClient snebsClient)
        {

            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.SNEBS));
            html.Append("<hr />");

            html.Append("<b>SNEBS</b><p />");
            html.Append("SNEBS stands for \"Serial Number and Event Bus Services\" and is the technology ");
            html.Append("by which components in the System discover and utilize each other. It is based on ");
            html.Append("UDP Multicast and requires all devices that must interact to be on the same UDP ");
            html.Append("Broadcast subnet. This includes computers running management applications, as well ");
            html.Append("as hardware such as servers and players.<p>");
            html.Append("If you are a network administrator with a managed network, and you are having ");
            html.Append("difficulty with devices accessing each other, be certain you are allowing all UDP ");
            html.Append("broadcasts between all devices on the subnet, and that all of your devices ");
            html.Append("(including management PCs) are on the same subnet.<p>");

            html.Append("<table border=\"1\">");
            // These address and port cells are literal text and are not read from snebsClient, so
            // the page shows them unchanged whatever the client is configured with.
            html.Append("<tr><td><b>Multicast Address</b></td><td>230.26.35.2</td></tr>");
            html.Append("<tr><td><b>Multicast UDP Port</b></td><td>5350</td></tr>");
            html.Append("</table><p>");
            

            if (snebsClient != null)
            {
                List<SNEBSPeer> peers;
                // ListAllPeers returning null or an empty list both skip the whole Peers section,
                // header included.
                peers = snebsClient.ListAllPeers();
                if (peers!=null && peers.Count>0)
                {
                    html.Append("<b>Peers</b><p />");
                    // Two-row header. The first row groups Serial Number (2 columns), Service (3)
                    // and Activity (2) and spans the four single columns across both rows, for 11
                    // data columns in total. Every data row below must append exactly 11 cells in
                    // the same order.
                    html.Append("<table border=\"1\">");
                    html.Append("<tr>");
                    html.Append("  <td colspan=\"2\"><b>Serial Number</b></td>");
                    html.Append("  <td rowspan=\"2\"><b>IP Address</b></td>");
                    html.Append("  <td colspan=\"3\"><b>Service</b></td>");
                    html.Append("  <td rowspan=\"2\"><b>Friendly Name</b></td>");
                    html.Append("  <td rowspan=\"2\"><b>About Path</b></td>");
                    html.Append("  <td rowspan=\"2\"><b>Distance</b></td>");
                    html.Append("  <td colspan=\"2\"><b>Activity</b></td>");
                    html.Append("</tr>");
			        html.Append("<tr>");
                    html.Append("  <td><b>Hardware</b></td>");
                    html.Append("  <td><b>Software</b></td>");
                    html.Append("  <td><b>Class</b></td>");
				    html.Append("  <td><b>ID</b></td>");
				    html.Append("  <td><b>Port</b></td>");
                    html.Append("  <td><b>Last Activity</b></td>");
                    html.Append("  <td><b>Running Since</b></td>");
			        html.Append("</tr>");

			        foreach (SNEBSPeer peer in peers)
			        {
                        html.Append("<tr>");
				        // Peer-reported strings pass through HtmlEncode, which also turns null
				        // into an empty cell. Numeric and date fields are formatted directly.
				        html.Append("<td>"+HtmlEncode(peer.HwSerialNo)+"</td>");
				        html.Append("<td>"+HtmlEncode(peer.SwSerialNo)+"</td>");
				        html.Append("<td>"+HtmlEncode(peer.IPAddress)+"</td>");
				        html.Append("<td>"+HtmlEncode(peer.SvcClass)+"</td>");
				        html.Append("<td>"+HtmlEncode(peer.SvcID)+"</td>");
				        html.Append("<td>"+peer.SvcPort.ToString()+"</td>");
				        html.Append("<td>"+HtmlEncode(peer.NiceName)+"</td>");
                        if (String.IsNullOrEmpty(peer.AboutPath))
				            html.Append("<td>&nbsp;</td>");
                        else {
                            // The encoded URL serves as both the href and the visible text, and
                            // target _blank opens it in a new window.
                            string uriStr = HtmlEncode("http://"+peer.IPAddress+peer.AboutPath);
					        html.Append("<td><A Href=\""+uriStr+"\" target=\"_blank\">"+uriStr+"</A></td>");
                        }
                        html.Append("<td>" + peer.Distance.ToString() + "</td>");
                        // The timestamps use the custom "yyyy/MM/dd HH:mm:ss" pattern (24-hour
                        // clock), the same one used on the other pages.
                        html.Append("<td>" + peer.LastActivity.ToString("yyyy/MM/dd HH:mm:ss") + "</td>");
                        html.Append("<td>" + peer.RunningSince.ToString("yyyy/MM/dd HH:mm:ss") + "</td>");
			            html.Append("</tr>");
                    }
                    html.Append("</table><p>");
                }


                // The local client's row reuses the 11-column header of the peers table, with
                // values shown in italics.
                html.Append("<b>Configuration</b><p />");
                html.Append("<table border=\"1\">");
                html.Append("<tr>");
                html.Append("  <td colspan=\"2\"><b>Serial Number</b></td>");
                html.Append("  <td rowspan=\"2\"><b>IP Address</b></td>");
                html.Append("  <td colspan=\"3\"><b>Service</b></td>");
                html.Append("  <td rowspan=\"2\"><b>Friendly Name</b></td>");
                html.Append("  <td rowspan=\"2\"><b>About Path</b></td>");
                html.Append("  <td rowspan=\"2\"><b>Distance</b></td>");
                html.Append("  <td colspan=\"2\"><b>Activity</b></td>");
                html.Append("</tr>");
                html.Append("<tr>");
                html.Append("  <td><b>Hardware</b></td>");
                html.Append("  <td><b>Software</b></td>");
                html.Append("  <td><b>Class</b></td>");
                html.Append("  <td><b>ID</b></td>");
                html.Append("  <td><b>Port</b></td>");
                html.Append("  <td><b>Last Activity</b></td>");
                html.Append("  <td><b>Running Since</b></td>");
                html.Append("</tr>");
                html.Append("<tr>");
                // Null properties show as empty cells because HtmlEncode maps null to an empty
                // string.
                html.Append("<td><i>" + HtmlEncode(snebsClient.HwSerialNo) + "</i></td>");
                html.Append("<td><i>" + HtmlEncode(snebsClient.SwSerialNo) + "</i></td>");
                html.Append("<td><i>"+HtmlEncode(snebsClient.IPAddress)+"</i></td>");
                html.Append("<td><i>" + HtmlEncode(snebsClient.SvcClass) + "</i></td>");
                html.Append("<td><i>" + HtmlEncode(snebsClient.SvcID) + "</i></td>");
                html.Append("<td><i>"+snebsClient.SvcPort.ToString()+"</i></td>");
                html.Append("<td><i>"+HtmlEncode(snebsClient.NiceName)+"</i></td>");
                html.Append("<td><i>"+HtmlEncode(snebsClient.AboutPath)+"</i></td>");
                html.Append("<td><i>"+snebsClient.Distance.ToString()+"</i></td>");
                // The local client has no Last Activity value, so a blank cell keeps Running Since
                // under its header.
                html.Append("<td>&nbsp;</td>");
                html.Append("<td><i>" + snebsClient.RunningSince.ToString("yyyy/MM/dd HH:mm:ss") + "</i></td>");
                html.Append("</tr>");
                html.Append("</table>");
            }


            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Settings form for the friendly name and the log filter, posted with btnApply. config
        /// must not be null. Any error text appears under the menu.
        /// </summary>
        public static string Page_Config_Basic(Configuration config, String error = "")
        {

            if (config == null) throw new ArgumentNullException("config");
            
            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.Settings_Basic, error));
            html.Append("<hr />");


            html.Append("<b>Basic Settings</b><p />");
            html.Append("<form name=\"frmBasic\" id=\"frmBasic\" method=\"post\" action=\"\">");

            html.Append("Friendly Name<br />");
            // maxlength 20 only limits what the browser lets a user type; the posted value arrives
            // as txtNiceName.
            html.Append("<input name=\"txtNiceName\" id=\"txtNiceName\" type=\"text\" value=\"");
            // Encoding keeps a quote in the stored name from ending the value attribute early.
            html.Append(HtmlEncode(config.NiceName));
            html.Append("\" size=\"40\" maxlength=\"20\" />");
            html.Append("<p />");

            html.Append("Log Level<br />");
            // An option is marked selected only when config.LogFilter equals its level. For any
            // other LogLevel no option is marked, and the browser then shows the first option,
            // Critical.
            html.Append("<select name=\"lstLogFilter\" id=\"lseLogFilter\">");
            if (config.LogFilter == LogLevel.Critical)
                html.Append("<option value=\"Critical\" selected=\"selected\">Critical</option>");
            else
                html.Append("<option value=\"Critical\">Critical</option>");

            if (config.LogFilter == LogLevel.Error)
                html.Append("<option value=\"Error\" selected=\"selected\">Error &amp; Critical</option>");
            else
                html.Append("<option value=\"Error\">Error &amp; Critical</option>");

            if (config.LogFilter == LogLevel.Warning)
                html.Append("<option value=\"Warning\" selected=\"selected\">Warning, Error &amp; Critical</option>");
            else
                html.Append("<option value=\"Warning\">Warning, Error &amp; Critical</option>");

            // The option labels list every level each filter lets through, from Critical alone up
            // to Information plus all the levels above it.
            if (config.LogFilter == LogLevel.Info)
                html.Append("<option value=\"Information\" selected=\"selected\">Information, Warning, Error &amp; Critical</option>");
            else
                html.Append("<option value=\"Info\">Information, Warning, Error &amp; Critical</option>");
            html.Append("</select>");
            html.Append("<p />");


            html.Append("<input type=\"submit\" name=\"btnApply\" id=\"btnApply\" value=\"Apply\" />");
            html.Append("</form>");

            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Form for setting the clock, with separate selects for year, month, day, hour, minute and
        /// second. Each select is preselected from the server's local time at the moment the page
        /// is built. btnApply and btnApplyAll post the same fields, and the button name tells the
        /// handler whether to apply the time to this machine or to all machines.
        /// </summary>
        public static string Page_Config_DateTime(String error = "")
        {

            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.Settings_DateTime, error));
            html.Append("<hr />");

            html.Append("<b>Date &amp; Time</b><p />");
            html.Append("<form name=\"frmDateTime\" id=\"frmDateTime\" method=\"post\" action=\"\">");

            html.Append("Current Date<br />");
            html.Append("<select name=\"lstYear\" id=\"lstYear\">");
            // The year list runs from 2011 to 2020 or to the current year, whichever is later, so
            // the current year is always offered and preselected.
            for (int i = 2011; i <= Math.Max(2020, DateTime.Now.Year); i++)
            {
                html.Append("<option value=\"");
                html.Append(i);
                html.Append("\" ");
                if (DateTime.Now.Year == i) html.Append("selected=\"selected\"");
                html.Append(">");
                html.Append(i);
                html.Append("</option>");
            }
            html.Append("</select>");
            html.Append("<select name=\"lstMonth\" id=\"lstMonth\">");
            for (int i = 1; i <= 12; i++)
            {
                html.Append("<option value=\"");
                html.Append(i);
                html.Append("\" ");
                if (DateTime.Now.Month == i) html.Append("selected=\"selected\"");
                html.Append(">");
                // Month names follow the current culture, but option values are the numbers 1 to
                // 12, so the posted value does not depend on the language.
                html.Append(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i));
                html.Append("</option>");
            }
            html.Append("</select>");
            html.Append("<select name=\"lstDay\" id=\"lstDay\">");
            // Days 1 to 31 are offered for every month, so the posted combination can name a day
            // the month does not have, such as month 2 with day 31.
            for (int i = 1; i <= 31; i++)
            {
                html.Append("<option value=\"");
                html.Append(i);
                html.Append("\" ");
                if (DateTime.Now.Day == i) html.Append("selected=\"selected\"");
                html.Append(">");
                // Labels are zero-padded while values are not: day 7 shows as "07" but posts "7".
                html.Append(i.ToString("00"));
                html.Append("</option>");
            }
            html.Append("</select>");

            html.Append("<p />Current Time<br />");
            html.Append("<select name=\"lstHour\" id=\"lstHour\">");
            // The hour list uses the 24-hour range, matching DateTime.Hour, so exactly one option
            // matches the current hour.
            for (int i = 0; i <= 23; i++)
            {
                html.Append("<option value=\"");
                html.Append(i);
                html.Append("\" ");
                if (DateTime.Now.Hour == i) html.Append("selected=\"selected\"");
                html.Append(">");
                html.Append(i.ToString("00"));
                html.Append("</option>");
            }
            html.Append("</select>");
            html.Append("<select name=\"lstMinute\" id=\"lstMinute\">");
            for (int i = 0; i <= 59; i++)
            {
                html.Append("<option value=\"");
                html.Append(i);
                html.Append("\" ");
                if (DateTime.Now.Minute == i) html.Append("selected=\"selected\"");
                html.Append(">");
                html.Append(i.ToString("00"));
                html.Append("</option>");
            }
            html.Append("</select>");
            html.Append("<select name=\"lstSecond\" id=\"lstSecond\">");
            for (int i = 0; i <= 59; i++)
            {
                html.Append("<option value=\"");
                html.Append(i);
                html.Append("\" ");
                if (DateTime.Now.Second == i) html.Append("selected=\"selected\"");
                html.Append(">");
                html.Append(i.ToString("00"));
                html.Append("</option>");
            }
            html.Append("</select>");
            html.Append("<p />");

            // Both buttons are submits in the same form, so whichever is pressed is the only
            // button name posted alongside the six selects.
            html.Append("<input type=\"submit\" name=\"btnApply\" id=\"btnApply\" value=\"Apply\" />");
            html.Append("<input type=\"submit\" name=\"btnApplyAll\" id=\"btnApplyAll\" value=\"Apply to ALL machines in system\" />");
            html.Append("</form>");

            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Form for the hardware serial number, posted as txtHwSerialNo with btnApply. config must
        /// not be null.
        /// </summary>
        public static string Page_Config_Serial(Configuration config, String error = "")
        {

            if (config == null) throw new ArgumentNullException("config");
            
            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.Settings_HwSerialNo, error));
            html.Append("<hr />");


            html.Append("<b>Serial Number</b><p />");
            html.Append("Your serial number can be found on the back or bottom of your device.");
            html.Append("<p />");

            html.Append("<form id=\"frmSerial\" name=\"frmSerial\" method=\"post\" action=\"\">");
            html.Append("Hardware Serial Number<br />");
            html.Append("<input name=\"txtHwSerialNo\" type=\"text\" id=\"txtHwSerialNo\" value=\"");
            // The current value is encoded before it goes into the value attribute.
            html.Append(HtmlEncode(config.HwSerialNo));
            html.Append("\" size=\"30\" maxlength=\"20\" />");
            html.Append("<p />");
            html.Append("<input type=\"submit\" name=\"btnApply\" id=\"btnApply\" value=\"Apply\" />");
            html.Append("</form>");

            html.Append("<p /><font color=\"red\"><b>Warning:</b> Do <b>not</b> enter a value other than the serial number found on the back of your device.</font>");
            // The notice states that a serial number change forces a license refresh.
            html.Append("<p /><b>Notice:</b> A change to the serial number will force a license refresh.");

            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Form for the license server's address and TCP port. btnApply posts the typed values and
        /// btnRestoreDefaults asks for the defaults. config must not be null.
        /// </summary>
        public static string Page_Config_IWS(Configuration config, String error = "")
        {

            if (config == null) throw new ArgumentNullException("config");
            
            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.Settings_IWS, error));
            html.Append("<hr />");


            html.Append("<b>Internet Web Services - Licensing</b><p />");
            html.Append("The IWS License Server provides licensing services for products.");
            html.Append("<p />");

            html.Append("<form id=\"frmIWS\" name=\"frmISW\" method=\"post\" action=\"\">");
            html.Append("IWS Server Address (default is license.example)<br />");
            html.Append("<input name=\"txtIWSServerAddress\" type=\"text\" id=\"txtIWSServerAddress\" value=\"");
            // The address is encoded for the attribute. The port on the next field is a number and
            // is written with ToString only.
            html.Append(HtmlEncode(config.IwsServerAddress));
            html.Append("\" size=\"80\" maxlength=\"60\" />");
            html.Append("<p />");
            html.Append("IWS Server TCP Port<br />");
            html.Append("<input name=\"txtIWSServerPort\" type=\"text\" id=\"txtIWSServerPort\" value=\"");
            html.Append(config.IwsServerPort.ToString());
            // maxlength 5 allows any port up to 65535 to be typed, but it does not keep out larger
            // numbers or non-digits.
            html.Append("\" size=\"10\" maxlength=\"5\" />");
            html.Append("<p />");
            html.Append("<input type=\"submit\" name=\"btnApply\" id=\"btnApply\" value=\"Apply\" />");
            html.Append("<input type=\"submit\" name=\"btnRestoreDefaults\" id=\"btnRestoreDefaults\" value=\"Restore Defaults\" />");
            html.Append("</form>");

            html.Append("<p /><font color=\"red\"><b>Warning:</b> Do <b>not</b> change these values without explicit instructions from technical support.</font>");
            html.Append("<p /><b>Notice:</b> A change to the IWS location will force a license refresh.");

            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Form for the two TCP ports the service listens on (txtWcfPort and txtHttpPort), each
        /// shown with ToString and limited to five characters in the browser. config must not be
        /// null.
        /// </summary>
        public static string Page_Config_Ports(Configuration config, String error = "")
        {

            if (config == null) throw new ArgumentNullException("config");

            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.Settings_Ports, error));
            html.Append("<hr />");

            html.Append("<b>Network Ports</b><p />");
            html.Append("These are the network ports this service uses.");
            html.Append("<p />");

            html.Append("<form id=\"frmPorts\" name=\"frmPorts\" method=\"post\" action=\"\">");
            html.Append("Service Port (TCP)<br />");
            html.Append("<input name=\"txtWcfPort\" type=\"text\" id=\"txtWcfPort\" value=\"");
            html.Append(config.WcfPort.ToString());
            html.Append("\" size=\"10\" maxlength=\"5\" />");
            html.Append("<p />");
            html.Append("HTTP Port (TCP)<br />");
            html.Append("<input name=\"txtHttpPort\" type=\"text\" id=\"txtHttpPort\" value=\"");
            html.Append(config.HttpPort.ToString());
            html.Append("\" size=\"10\" maxlength=\"5\" />");
            html.Append("<p />");

            html.Append("<input type=\"submit\" name=\"btnApply\" id=\"btnApply\" value=\"Apply\" />");
            html.Append("</form>");

            html.Append("<p /><font color=\"red\"><b>Warning:</b> Do <b>not</b> change these values without explicit instructions from technical support.</font>");
            // The notice states that new ports take effect only after a reboot.
            html.Append("<p /><b>Notice:</b> A port change will not take effect until a reboot.");

            html.Append(PageFooter());

            return html.ToString();
        }


        /// <summary>
        /// Puts the power page together from fragments: the local power buttons, then the reboot
        /// schedule, then peer management. config must not be null, because the schedule fragment
        /// reads it.
        /// </summary>
        public static string Page_Power(Configuration config, PeerManager peers, String error = "")
        {
            if (config == null) throw new ArgumentNullException("config");
            
            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            html.Append(PageMenu(HttpPageIdentifier.Power, error));
            html.Append("<hr />");

            html.Append("<b>Power Management</b><p />");
            html.Append(Page_Power_Basic());

            html.Append("<hr />");
            html.Append(Page_Power_RebootSchedule(config));

            // The peer section is added only when peers is not null and has at least one entry. An
            // empty or null manager leaves it out instead of showing an empty table.
            if (peers!=null && peers.Count()>0)
            {
                html.Append("<hr />");
                html.Append(Page_Power_Peers(peers));
            }


            html.Append(PageFooter());

            return html.ToString();
        }

        /// <summary>
        /// Fragment with no header or footer. It lists this machine's MAC addresses as Wake On Lan
        /// candidates, then offers reboot and shutdown buttons for this machine or for all
        /// machines.
        /// </summary>
        public static string Page_Power_Basic()
        {
            StringBuilder html = new StringBuilder();

            html.Append("One or more of the following MAC addresses on this machine may be configured to Wake On Lan.<p />");
            html.Append("<ul>");
            // The addresses are copied into an array once and then enumerated.
            System.Net.NetworkInformation.PhysicalAddress[] macs = License.ListLocalMacAddresses().ToArray();
            foreach (System.Net.NetworkInformation.PhysicalAddress item in macs)
            {
                // PhysicalAddress.ToString prints the bytes as hex digits with no separators (six
                // bytes give twelve digits). A zero-length address prints as an empty string and
                // is skipped.
                if (!String.IsNullOrEmpty(item.ToString()))
                {
                    html.Append("<li>");
                    html.Append(item);
                    html.Append("</li>");
                }
            }
            html.Append("</ul>");



            // All four buttons sit in one form, so a post carries only the name of the button that
            // was pressed.
            html.Append("<form name=\"frmPower\" id=\"frmPower\" method=\"post\" action=\"\">");

            html.Append("<table ");
            html.Append("<table border=\"0\" width=\"100\"><tr>");
            html.Append("<td><input type=\"submit\" name=\"btnReboot\" id=\"btnReboot\" value=\"Reboot\" /></td>");
            html.Append("<td><input type=\"submit\" name=\"btnRebootAll\" id=\"btnRebootAll\" value=\"Reboot All\" /></td>");
            html.Append("<td><input type=\"submit\" name=\"btnShutdown\" id=\"btnShutdown\" value=\"Shutdown\" /></td>");
            html.Append("<td><input type=\"submit\" name=\"btnShutdownAll\" id=\"btnShutdownAll\" value=\"Shutdown All\" /></td>");
            html.Append("</tr></table>");
            html.Append("</form>");


            return html.ToString();
        }
        /// <summary>
        /// Fragment that shows config.RebootSchedule as a form: an enable checkbox, a day (every
        /// day or one weekday), hour, minute, a random-spread delta, and a delay-if-busy checkbox,
        /// posted with btnApply. config must not be null.
        /// </summary>
        public static string Page_Power_RebootSchedule(Configuration config)
        {
            if (config == null) throw new ArgumentNullException("config");

            StringBuilder html = new StringBuilder();

            html.Append("<b>Automatic Reboot</b><p />");
            html.Append("<form id=\"frmReboot\" name=\"frmReboot\" method=\"post\" action=\"\">");

            // A checkbox posts its value "checked" only when it is ticked. An unticked box sends
            // nothing, so the handler has to treat a missing cbxReboot as disabled.
            html.Append("<input name=\"cbxReboot\" type=\"checkbox\" id=\"cbxReboot\" value=\"checked\"");
            if (config.RebootSchedule.Enabled)
                html.Append("checked=\"checked\" />");
            else
                html.Append("/>");

            html.Append("<select name=\"lstDayOfWeek\" id=\"lstDayOfWeek\">");
            html.Append("<option value=\"EveryDay\" ");
            // Daily takes priority: when it is set, Every Day is selected and every weekday test
            // below is false, whatever DayOfWeek holds.
            if (config.RebootSchedule.Daily) html.Append("selected=\"selected\"");
            html.Append(">Every Day</option>");
            html.Append("<option value=\"Sunday\" ");
            if (!config.RebootSchedule.Daily && config.RebootSchedule.DayOfWeek == DayOfWeek.Sunday) html.Append("selected=\"selected\"");
            html.Append(">Sunday</option>");
            html.Append("<option value=\"Monday\" ");
            if (!config.RebootSchedule.Daily && config.RebootSchedule.DayOfWeek == DayOfWeek.Monday) html.Append("selected=\"selected\"");
            html.Append(">Monday</option>");
            html.Append("<option value=\"Tuesday\" ");
            if (!config.RebootSchedule.Daily && config.RebootSchedule.DayOfWeek == DayOfWeek.Tuesday) html.Append("selected=\"selected\"");
            html.Append(">Tuesday</option>");
            html.Append("<option value=\"Wednesday\" ");
            if (!config.RebootSchedule.Daily && config.RebootSchedule.DayOfWeek == DayOfWeek.Wednesday) html.Append("selected=\"selected\"");
            html.Append(">Wednesday</option>");
            html.Append("<option value=\"Thursday\" ");
            if (!config.RebootSchedule.Daily && config.RebootSchedule.DayOfWeek == DayOfWeek.Thursday) html.Append("selected=\"selected\"");
            html.Append(">Thursday</option>");
            html.Append("<option value=\"Friday\" ");
            if (!config.RebootSchedule.Daily && config.RebootSchedule.DayOfWeek == DayOfWeek.Friday) html.Append("selected=\"selected\"");
            html.Append(">Friday</option>");
            html.Append("<option value=\"Saturday\" ");
            if (!config.RebootSchedule.Daily && config.RebootSchedule.DayOfWeek == DayOfWeek.Saturday) html.Append("selected=\"selected\"");
            html.Append(">Saturday</option>");
            html.Append("</select>");


            html.Append(" at ");

            html.Append("<select name=\"lstHour\" id=\"lstHour\">");
            for (int i = 0; i < 24; i++)
            {
                html.Append("<option value=\"");
                // Unlike the date/time page, hour and minute values are zero-padded here: hour 7
                // posts "07".
                html.Append(i.ToString("00"));
                html.Append("\" ");
                // An Hour outside 0 to 23 matches no option, and the browser then shows 00.
                if (config.RebootSchedule.Hour == i) html.Append("selected=\"selected\"");
                html.Append(">");
                html.Append(i.ToString("00"));
                html.Append("</option>");
            }
            html.Append("</select>");
            html.Append("<select name=\"lstMinute\" id=\"lstMinute\">");
            for (int i = 0; i < 60; i++)
            {
                html.Append("<option value=\"");
                html.Append(i.ToString("00"));
                html.Append("\" ");
                if (config.RebootSchedule.Minute == i) html.Append("selected=\"selected\"");
                html.Append(">");
                html.Append(i.ToString("00"));
                html.Append("</option>");
            }
            html.Append("</select>");
            
            html.Append(" +/-");

            // Only 0, 10, 20 and 30 minutes are offered as the spread around the chosen time.
            html.Append("<select name=\"lstDelta\" id=\"lstDelta\">");
            html.Append("<option value=\"0\" ");
            if (config.RebootSchedule.MinuteDelta == 0) html.Append("selected=\"selected\"");
            html.Append(">0</option>");
            html.Append("<option value=\"10\" ");
            if (config.RebootSchedule.MinuteDelta == 10) html.Append("selected=\"selected\"");
            html.Append(">10</option>");
            html.Append("<option value=\"20\" ");
            if (config.RebootSchedule.MinuteDelta == 20) html.Append("selected=\"selected\"");
            html.Append(">20</option>");
            html.Append("<option value=\"30\" ");
            // Any MinuteDelta other than 0, 10 or 20 selects 30, so exactly one option is always
            // preselected. For example, a stored 15 or 45 shows as 30, and saving the form would
            // post 30.
            if (config.RebootSchedule.MinuteDelta == 30 || (config.RebootSchedule.MinuteDelta != 0 && config.RebootSchedule.MinuteDelta != 10 && config.RebootSchedule.MinuteDelta != 20)) html.Append("selected=\"selected\"");
            html.Append(">30</option>");
            html.Append("</select>");

            html.Append(" minutes<br />");
            // Posts "checked" only when ticked, the same rule as cbxReboot.
            html.Append("<input name=\"cbxDelayIfBusy\" type=\"checkbox\" id=\"cbxDelayIfBusy\" value=\"checked\" ");
            if (config.RebootSchedule.DelayIfBusy) {
                html.Append("checked=\"checked\" ");
            }
            html.Append("/> Do NOT reboot if this is a player actually playing media.");
            html.Append("<p />");


            // This btnApply belongs to frmReboot, so pressing it posts only this form's fields,
            // not those of the other forms on the power page.
            html.Append("<td><input type=\"submit\" name=\"btnApply\" id=\"btnApply\" value=\"Apply\" /></td>");
            
            html.Append("</form>");

            return html.ToString();
        }

        /// <summary>
        /// Fragment that lists managed peers with per-peer power buttons, plus a Clear List button.
        /// peers must not be null (ArgumentNullException).
        /// </summary>
        public static string Page_Power_Peers(PeerManager peers)
        {
            if (peers == null) throw new ArgumentNullException("peers");

            StringBuilder html = new StringBuilder();

            html.Append("<b>Peer Management</b><p />");


            html.Append("<form id=\"frmPeers\" name=\"frmPeers\" method=\"post\" action=\"\">");
            // btnClearPeers posts the frmPeers form with no other peer data.
            html.Append("<input type=\"submit\" name=\"btnClearPeers\" id=\"btnClearPeers\" value=\"Clear List\" /><p />");
            html.Append("<table border=\"1\">");
            html.Append("<tr>");
            html.Append("<th>SwSN</th>");
            html.Append("<th>HwSN</th>");
            html.Append("<th>Nice Name</th>");
            html.Append("<th>Power</th>");
            html.Append("</tr>");

            foreach (Peer peer in peers.Peers)
            {
                // Peers without a hardware serial number are left out entirely, even if they have
                // a software serial number and a name.
                if (!String.IsNullOrEmpty(peer.HwSerialNo))
                {
                    html.Append("<tr>");
                    html.Append("<td>");
                    html.Append(HtmlEncode(peer.SwSerialNo));
                    html.Append("</td>");
                    html.Append("<td>");
                    html.Append(HtmlEncode(peer.HwSerialNo));
                    html.Append("</td>");
                    html.Append("<td>");
                    html.Append(HtmlEncode(peer.NiceName));
                    html.Append("</td>");

                    html.Append("<td>");
                    // Each button name joins a fixed prefix with the peer's software serial
                    // number, so the handler can tell the action and the peer from the posted name
                    // alone. SwSerialNo "AB12" gives btnPowerOn_AB12, btnPowerOff_AB12 and
                    // btnReboot_AB12.
                    html.Append("<input type=\"submit\" name=\"btnPowerOn_");
                    html.Append(HtmlEncode(peer.SwSerialNo));
                    html.Append("\" id=\"btnPowerOn_");
                    html.Append(HtmlEncode(peer.SwSerialNo));
                    html.Append("\" value=\"On\" />&nbsp;");
                    html.Append("<input type=\"submit\" name=\"btnPowerOff_");
                    html.Append(HtmlEncode(peer.SwSerialNo));
                    html.Append("\" id=\"btnPowerOff_");
                    html.Append(HtmlEncode(peer.SwSerialNo));
                    html.Append("\" value=\"Off\" />&nbsp;");
                    html.Append("<input type=\"submit\" name=\"btnReboot_");
                    html.Append(HtmlEncode(peer.SwSerialNo));
                    html.Append("\" id=\"btnReboot_");
                    html.Append(HtmlEncode(peer.SwSerialNo));
                    html.Append("\" value=\"Reboot\" />&nbsp;");
                    html.Append("</td>");

                    html.Append("</tr>");
                }
            }
            html.Append("</table>");
            html.Append("</form>");

            return html.ToString();
        }
        private static string PageFooter()
        {
            StringBuilder html = new StringBuilder();

            html.Append("<hr />");
            html.Append("<font size=\"-1\">");
            html.Append(Copyright.Html());
            html.Append("</font></p>");

            html.Append("</body>");
            html.Append("</html>");


            return html.ToString();
        }


#endregion

#region API Page Generators

        /// <summary>
        /// Lists the API endpoints under BASEPATH_API with a short description of each. It is
        /// rendered inside the normal header, menu and footer.
        /// </summary>
        public static string Page_API_Help()
        {
            StringBuilder html = new StringBuilder();

            html.Append(PageHeader());
            // Unknown matches no menu entry, so every entry is a link and Settings is shown
            // collapsed.
            html.Append(PageMenu(HttpPageIdentifier.Unknown));
            html.Append("<hr />");

            html.Append("<b>API Help</b><p />");
            
            html.Append("<table border=\"1\">");
            html.Append(" <tr><th>URL</th>");
            html.Append(" <th>Operation</th></tr>");

            html.Append(" <tr><td><A href=\""+BASEPATH_API+"/version\" target=\"_blank\">" + BASEPATH_API + "/version</A></td>");
            html.Append(" <td>Returns the 'version' of the component</td></tr>");
            // The help row is plain text, since it points at this page. The other rows are links
            // that open in a new window.
            html.Append(" <tr><td>" + BASEPATH_API + "/help</td>");
            html.Append(" <td>Return this 'help' page</td></tr>");

            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/license\" target=\"_blank\">" + BASEPATH_API + "/license</A></td>");
            html.Append(" <td>Returns the 'condition' of the license</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/serial\" target=\"_blank\">" + BASEPATH_API + "/serial</A></td>");
            html.Append(" <td>Returns hardware serial number of component</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/nicename\" target=\"_blank\">" + BASEPATH_API + "/nicename</A></td>");
            html.Append(" <td>Returns 'nice name' of the machine (if available)</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/macaddresses\" target=\"_blank\">" + BASEPATH_API + "/macaddresses</A></td>");
            html.Append(" <td>Return the MAC address(es) of the machine (if available)</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/datetime\" target=\"_blank\">" + BASEPATH_API + "/datetime</A></td>");
            html.Append(" <td>Return the current date/time as a formatted string</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/datetime/set\" target=\"_blank\">" + BASEPATH_API + "/datetime/set</A></td>");
            // The accepted time format is taken from SNEBSURI.SYSTEM_TIME_FORMAT, so this text
            // always matches that constant.
            html.Append(" <td>Set the machine's date/time (format: " + SNEBSURI.SYSTEM_TIME_FORMAT + ")</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/datetime/set/all\" target=\"_blank\">" + BASEPATH_API + "/datetime/set/all</A></td>");
            html.Append(" <td>Set ALL machines date/time (format: " + SNEBSURI.SYSTEM_TIME_FORMAT + ")</td></tr>");


            // Power endpoints come in pairs: the bare path acts on this machine and the /all path
            // on every machine.
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/reboot\" target=\"_blank\">" + BASEPATH_API + "/reboot</A></td>");
            html.Append(" <td>Reboot this machine</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/reboot/all\" target=\"_blank\">" + BASEPATH_API + "/reboot/all</A></td>");
            html.Append(" <td>Reboot ALL machines</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/shutdown\" target=\"_blank\">" + BASEPATH_API + "/shutdown</A></td>");
            html.Append(" <td>Shutdown this machine</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/shutdown/all\" target=\"_blank\">" + BASEPATH_API + "/shutdown/all</A></td>");
            html.Append(" <td>Shutdown ALL machines</td></tr>");

            // Peer endpoints are listed with the identifier each one expects, as stated in its
            // description.
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/peer/list\" target=\"_blank\">" + BASEPATH_API + "/peer/list</A></td>");
            html.Append(" <td>Peer - Return a list of Peer SWSN = Nice (Friendly) Name KV pairs</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/peer/poweron\" target=\"_blank\">" + BASEPATH_API + "/peer/poweron</A></td>");
            html.Append(" <td>Peer - Power On the specified peer by HWSN (if supported)</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/peer/poweroff\" target=\"_blank\">" + BASEPATH_API + "/peer/poweroff</A></td>");
            html.Append(" <td>Peer - Power Off the specified peer by HWSN</td></tr>");
            html.Append(" <tr><td><A href=\"" + BASEPATH_API + "/peer/reboot\" target=\"_blank\">" + BASEPATH_API + "/peer/reboot</A></td>");
            html.Append(" <td>Peer - Reboot the specified peer by HWSN</td></tr>");

            html.Append("</table>");
            // The footer closes the body and html elements opened by PageHeader.
            html.Append(PageFooter());

            return html.ToString();
        }
#endregion
    }
}
