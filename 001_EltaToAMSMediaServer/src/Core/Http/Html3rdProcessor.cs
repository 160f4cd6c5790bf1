/*
 * Builds the HTML help pages for optional playback components served under BASEPATH, and returns
 * each page as one string. Process compares the request Uri, ignoring case, against BASEPATH plus
 * a fixed suffix, and picks one page method. It then wraps that page's output with the shared
 * header and footer from HttpTool. Every page is preceded by PageMenu, which links to every page
 * except the current one. The class keeps no state between calls. Any address that matches no
 * suffix gets the home content.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
namespace EltaTo.AMS.MediaServer.Core.Http
{
    /// <summary>
    /// Has no instance fields and only reads the request, so one instance can be reused across
    /// calls. Only Process needs an instance; the page builders are static and can be called
    /// directly.
    /// </summary>
    public class Html3rdProcessor
    {
        /// <summary>
        /// Tells PageMenu which entry to print as plain text instead of a link. Adding a page takes
        /// a member here, a branch in Process and an entry in PageMenu, each with the same suffix,
        /// or the menu and the routes will disagree.
        /// </summary>
        private enum HttpPageIdentifier
        {
            About, DirectX, DaemonTools, Arcsoft, CCCP, AnyDVD, Passkey
        }

        /// <summary>
        /// Prefix shared by the routes in Process and the links in PageMenu and Page_Home, so
        /// changing it moves routes and links together. The Home link in PageMenu is a literal and
        /// does not follow this value.
        /// </summary>
        public static readonly string BASEPATH = "/ams/akemi/3rdParty";

        #region HTTP Handler
        /// <summary>
        /// Produces the full page text in the order header, menu, page body, footer. Only
        /// request.Uri is read; the caller decides how the returned string is sent. Neither
        /// response nor userData is changed here.
        /// </summary>
        public string Process(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref object userData)
        {
            // All three arguments must be non-null even though only request is used later. A null
            // argument throws ArgumentNullException before any output is built.
            if (null == sender) { throw new ArgumentNullException("sender"); }
            if (null == request) { throw new ArgumentNullException("request"); }
            if (null == response) { throw new ArgumentNullException("response"); }
            // The whole Uri is compared with Equals, not StartsWith, so any extra trailing text
            // does not match and falls through to the home page. For example, BASEPATH +
            // "/DirectX" matches the directx branch because the comparison ignores case, but
            // BASEPATH + "/directx/" does not.
            string uri = request.Uri;
            StringBuilder sb = new StringBuilder();

            // Standard Header...
            sb.Append(HttpTool.PageHeader());



            // The About page and the fallback both call Page_Home, so the about address and every
            // unmatched address give the same output.
            if (uri.Equals(BASEPATH + "/about", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HttpPageIdentifier.About));
                sb.Append(Page_Home());

            }
            else if (uri.Equals(BASEPATH + "/directx", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HttpPageIdentifier.DirectX));
                sb.Append(Page_DirectX());
            }
            else if (uri.Equals(BASEPATH + "/daemontools", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HttpPageIdentifier.DaemonTools));
                sb.Append(Page_DaemonTools());
            }
            else if (uri.Equals(BASEPATH + "/arcsoft", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HttpPageIdentifier.Arcsoft));
                sb.Append(Page_Arcsoft());
            }
            else if (uri.Equals(BASEPATH + "/cccp", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HttpPageIdentifier.CCCP));
                sb.Append(Page_CCCP());
            }
            else if (uri.Equals(BASEPATH + "/anydvd", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HttpPageIdentifier.AnyDVD));
                sb.Append(Page_AnyDVD());
            }
            else if (uri.Equals(BASEPATH + "/passkey", StringComparison.OrdinalIgnoreCase))
            {
                sb.Append(PageMenu(HttpPageIdentifier.Passkey));
                sb.Append(Page_Passkey());
            }            
            else
            {
                // Fallback for BASEPATH itself and for any unknown suffix. It marks About as
                // current, so the menu looks as if the About page was requested.
                sb.Append(PageMenu(HttpPageIdentifier.About));
                sb.Append(Page_Home());
            }

            // The footer is appended after the page body, so every page method returns only its
            // inner fragment and must not write its own footer.
            sb.Append(HttpTool.PageFooter());
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Writes a single menu line: a Home link, then one entry per page in a fixed order,
        /// separated by " | ", and a closing rule. For DirectX the line is Home link, About link,
        /// plain DirectX text, then links for the remaining pages. Each entry repeats the same
        /// test: the current page gets plain text, every other page gets a link to BASEPATH plus
        /// its suffix.
        /// </summary>
        private static string PageMenu(HttpPageIdentifier httpPage)
        {
            StringBuilder sb = new StringBuilder();
            // Points one level above BASEPATH, to the main site root rather than to this help
            // section.
            sb.Append("<a href=\"" + @"/ams/akemi" + "\">Home</a>");
            sb.Append(" | ");
            // The plain-text label must match the link text below so the menu reads the same
            // whichever page is active. The same holds for each of the following entries.
            if (httpPage == HttpPageIdentifier.About)
                sb.Append("About");
            else
                sb.Append("<a href=\"" + BASEPATH + "/about\">About</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.DirectX)
                sb.Append("DirectX");
            else
                sb.Append("<a href=\"" + BASEPATH + "/directx\">DirectX</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.DaemonTools)
                sb.Append("Daemon Tools");
            else
                sb.Append("<a href=\"" + BASEPATH + "/daemontools\">Daemon Tools</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.Arcsoft)
                sb.Append("Arcsoft");
            else
                sb.Append("<a href=\"" + BASEPATH + "/arcsoft\">Arcsoft</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.CCCP)
                sb.Append("C.C.C.P.");
            else
                sb.Append("<a href=\"" + BASEPATH + "/cccp\">C.C.C.P.</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.AnyDVD)
                sb.Append("AnyDVD");
            else
                sb.Append("<a href=\"" + BASEPATH + "/anydvd\">AnyDVD</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.Passkey)
                sb.Append("Passkey");
            else
                sb.Append("<a href=\"" + BASEPATH + "/passkey\">Passkey</a>");
            // Separates the menu from the page body that Process appends next.
            sb.Append("<hr>");
            return sb.ToString();
        }

        #region Html Pages

        /// <summary>
        /// Fragment shown for the about address and for the fallback. It has no header, footer or
        /// menu; Process adds those. Its list follows the menu order, and each link uses BASEPATH
        /// so it resolves to a branch in Process.
        /// </summary>
        public static string Page_Home()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<b>3rd Party Components for Video Playback</b><p />");
            sb.Append("The following additional components are required for complete Media Player functionality.");
            sb.Append("<br><font size=\"-1\">These components are NOT included in software downloads. Please install them separately if appropriate.</font>");
            sb.Append("<p />");
            sb.Append("<ul>");
            sb.Append("<li><A Href=\"" + BASEPATH + "/directx\">DirectX</A></li>");
            sb.Append("<li><A Href=\"" + BASEPATH + "/daemontools\">Daemon Tools</A></li>");
            sb.Append("<li><A Href=\"" + BASEPATH + "/arcsoft\">Arcsoft TotalMedia Theatre 5</A></li>");
            sb.Append("<li><A Href=\"" + BASEPATH + "/cccp\">Combined Community Codec Pack</A></li>");
            sb.Append("<li><A Href=\"" + BASEPATH + "/anydvd\">RedFox AnyDVD</A></li>");
            sb.Append("<li><A Href=\"" + BASEPATH + "/passkey\">DVDFab Passkey</A></li>");
            sb.Append("</ul>");
            return sb.ToString();
        }

        /// <summary>
        /// Each page method returns a fragment with the same sections: bold title, description, how
        /// the Player needs it, download links, then configuration notes. Keeping this layout keeps
        /// the pages consistent.
        /// </summary>
        public static string Page_DirectX()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<b>DirectX 9.0c</b>");
            sb.Append("<p />");
            sb.Append("While Windows 7 includes DirectX 11, certain DirectX 9 components are still required. The DirectX 11 versions are not compatible. Therefore the DirectX 9.0c runtime must be installed on all computers acting as a Player.");
            sb.Append("<p />");
            sb.Append("Required by Player: <b>Always</b>");
            sb.Append("<p />");
            sb.Append("Downloads: <A HRef=\"http://www.microsoft.com/download/en/details.aspx?id=35\" target=\"_blank\">Product</A> | <A Href=\"http://www.microsoft.com\" target=\"_blank\">Company</A>");
            sb.Append("<p />");
            sb.Append("Configuration: DirectX 9.0c requires no user configuration.");
            sb.Append("<p />");
            return sb.ToString();
        }

        /// <summary>
        /// Same section layout as the other pages. Its configuration list is followed by a sentence
        /// saying every other setting stays at its default.
        /// </summary>
        public static string Page_DaemonTools()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<b>Daemon Tools Lite</b>");
            sb.Append("<p />");
            sb.Append("Daemon tools is a virtual optical drive solution used to mount ISO images for playback. The free version is fine, but consider purchasing a license to support this fine product.");
            sb.Append("<p />");
            sb.Append("Required by Player: <b>Always</b>");
            sb.Append("<p />");
            sb.Append("Downloads: <A HRef=\"http://www.daemon-tools.cc/eng/products/dtLite\" target=\"_blank\">Product</A> | <A Href=\"http://www.daemon-tools.cc\" target=\"_blank\">Company</A>");
            sb.Append("<p />");
            sb.Append("Configuration: Configure Daemon Tools as follows:");
            sb.Append("<ul>");
            sb.Append("  <li>General: Use tray Agent (Yes)</li>");
            sb.Append("  <li>General: Autostart (Yes)</li>");
            sb.Append("  <li>General: Check for Updates (NO)</li>");
            sb.Append("</ul>");
            sb.Append("All other settings should be left at their default values.");
            sb.Append("<p />");
            return sb.ToString();
        }

        /// <summary>
        /// Longest configuration list of the pages. It ends with a small-font note that these
        /// settings must be set through the 10 foot UI.
        /// </summary>
        public static string Page_Arcsoft()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<b>Arcsoft TotalMedia Theatre 5</b>");
            sb.Append("<p />");
            sb.Append("Arcsoft is used specifically for Blu-ray playback. It is not required, but without it, Blu-ray playback will not be available to a Player.");
            sb.Append("<p />");
            sb.Append("Required by Player: <b>Only for Blu-ray playback</b>");
            sb.Append("<p />");
            sb.Append("Downloads: <A Href=\"http://www.arcsoft.com/estore/software_title.asp?ProductCode=TMT5P\" target=\"_blank\">Product</A> | <A Href=\"http://www.arcsoft.com\" target=\"_blank\">Company</A>");
            sb.Append("<p />");
            sb.Append("Configuration: Configure Arcsoft's 10 foot UI (uMCEPlayer5.exe) as follows:");
            sb.Append("<ul>");
            sb.Append("  <li>Playback: Always disable Windows aero during playback (Yes)</li>");
            sb.Append("  <li>Playback: Auto-Resume: Play from the beginning</li>");
            sb.Append("  <li>Audio: Configure as appropriate for your hardware</li>");
            sb.Append("  <li>Video: Hardware Acceleration (Yes)</li>");
            sb.Append("  <li>Video: Video Mode: Auto deinterlace</li>");
            sb.Append("  <li>SimHD: Automatic (Yes)</li>");
            sb.Append("  <li>3D: Always play Blu-ray 3D movie in 3D mode (Yes)</li>");
            sb.Append("  <li>3D: Always play movies and video files in 3D mode (NO)</li>");
            sb.Append("  <li>3D: Configure additional settings as required by your TV</li>");
            sb.Append("  <li>Region: Select the region most of your Blu-rays are authored for</li>");
            sb.Append("  <li>BD-Java: Allow Access to Internet (No)</li>");
            sb.Append("  <li>BD-Java: Keyboard Shortcuts Enabled (No)</li>");
            sb.Append("</ul>");
            sb.Append("All other settings should be left at their default values.<br>");
            // Closes the configuration section in smaller text, after the line break written by
            // the previous append.
            sb.Append("<font size=\"-1\"><b>Note:</b> Access to these settings must be through the 10 foot UI interface (uMCEPlayer5.exe)</font>");
            sb.Append("<p />");
            return sb.ToString();
        }

        /// <summary>
        /// Unlike the other pages, this one writes a single download link instead of product and
        /// company links.
        /// </summary>
        public static string Page_CCCP()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<b>Combined Community Codec Pack</b>");
            sb.Append("<p />");
            sb.Append("CCCP is a collection of DirectShow filters used for playback of certain types of video content, including MPeg-4. It is not necessary to play DVDs, but may be required to play other content.");
            sb.Append("<p />");
            sb.Append("Required by Player: <b>Only for file playback</b> (i.e. MPEG-4)");
            sb.Append("<p />");
            sb.Append("Download: <A Href=\"http://www.cccp-project.net\" target=\"_blank\">Product</A>");
            sb.Append("<p />");
            sb.Append("Configuration: Configure FFDShow's Video Decoder as follows:");
            sb.Append("<ul>");
            sb.Append("  <li>Codec / MPeg2: libavcodec, DVD decoding (Yes)</li>");
            sb.Append("  <li>Codec / H.264/AVC: ffmpeg-mt</li>");
            sb.Append("</ul>");
            // HTML tag names ignore case, so the mixed-case tag pair still renders as bold. The
            // two appends that follow run together as one paragraph.
            sb.Append("<B>Note:</b> The FFDShow video decoder, not to mention it's other decoders have a large number of settings.");
            sb.Append("If file playback for a particular format is inadequate, manipulation of some settings here may be required.");
            sb.Append("<p />");
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as the previous pages. The description and list text are the same as
        /// Page_Passkey apart from the product name.
        /// </summary>
        public static string Page_AnyDVD()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<b>RedFox AnyDVD</b>");
            sb.Append("<p />");
            sb.Append("AnyDVD is a utility used to unlock DVDs and Blu-ray discs for importing or playback. This is primarily used to assist in the importing of protected DVDs / Blu-rays from a player, but may also assist in direct disc playback by removing region codes. It is not required if importing will not be done on a player. Note: Use of AnyDVD or similar products may be restricted in your jurisdiction.");
            sb.Append("<p />");
            sb.Append("Required by Player: <b>Only for disc importing</b>");
            sb.Append("<p />");
            sb.Append("Downloads: <A Href=\"http://www.redfox.bz/anydvdhd.html\" target=\"_blank\">Product</A> | <A Href=\"http://www.redfox.bz\" target=\"_blank\">Company</A>");
            sb.Append("<p />");
            sb.Append("Configuration: Configure AnyDVD as follows:");
            sb.Append("<ul>");
            sb.Append("  <li>DVD : For the \"default region\", select the region most of your DVDs are authored for</li>");
            sb.Append("  <li>DVD : Select all features to remove in \"Feature Removal\"</li>");
            sb.Append("  <li>Blu-Ray : For the \"default region\", select the region most of your BluRays are authored for</li>");
            sb.Append("  <li>Blu-ray : Select all features to remove in \"Feature Removal\"</li>");
            sb.Append("  <li>Exclusion/Drives : Uncheck any virtual drives (ELBY, DTSOFT...)</li>");
            sb.Append("  <li>General : Autostart (Yes)</li>");
            sb.Append("  <li>General : Automatically check for new version (NO)</li>");            
            sb.Append("</ul>");
            sb.Append("All other settings should be left at their default values.");
            sb.Append("<p />");
            return sb.ToString();
        }

        /// <summary>
        /// The configuration list is the same text as Page_AnyDVD's. A change meant for both pages
        /// must be made in both methods.
        /// </summary>
        public static string Page_Passkey()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<b>DVDFab Passkey</b>");
            sb.Append("<p />");
            sb.Append("Passkey is a utility used to unlock DVDs and Blu-ray discs for importing or playback. This is primarily used to assist in the importing of protected DVDs / Blu-rays from a player, but may also assist in direct disc playback by removing region codes. It is not required if importing will not be done on a player. Note: Use of Passkey or similar products may be restricted in your jurisdiction.");
            sb.Append("<p />");
            sb.Append("Required by Player: <b>Only for disc importing</b>");
            sb.Append("<p />");
            sb.Append("Downloads: <A Href=\"http://www.dvdfab.cn/passkey.htm\" target=\"_blank\">Product</A> | <A Href=\"http://www.dvdfab.cn\" target=\"_blank\">Company</A>");
            sb.Append("<p />");
            sb.Append("Configuration: Configure Passkey as follows:");
            sb.Append("<ul>");
            sb.Append("  <li>DVD : For the \"default region\", select the region most of your DVDs are authored for</li>");
            sb.Append("  <li>DVD : Select all features to remove in \"Feature Removal\"</li>");
            sb.Append("  <li>Blu-Ray : For the \"default region\", select the region most of your BluRays are authored for</li>");
            sb.Append("  <li>Blu-ray : Select all features to remove in \"Feature Removal\"</li>");
            sb.Append("  <li>Exclusion/Drives : Uncheck any virtual drives (ELBY, DTSOFT...)</li>");
            sb.Append("  <li>General : Autostart (Yes)</li>");
            sb.Append("  <li>General : Automatically check for new version (NO)</li>");
            sb.Append("</ul>");
            sb.Append("All other settings should be left at their default values.");
            sb.Append("<p />");
            return sb.ToString();
        }
        #endregion
    }
}
