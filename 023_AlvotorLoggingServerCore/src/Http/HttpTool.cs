/*
 * Builds complete HTML pages as strings for the server's management web interface: home, about,
 * settings form, log-file list and single-log viewer. Every public page is assembled in the same
 * order: PageHeader, PageMenu marking the current page, page content, then PageFooter. The
 * settings and log pages embed forms that post back to their own URL with an empty action. These
 * methods only render those forms and do not read the posted fields. The log viewer parses each
 * line of a log file into a ReceivedLogMessage and renders it as an HTML-encoded table row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;

using Alvotor.Utilities;

namespace Alvotor.Logging.Server.Core.Http
{

    public static class HttpTool
    {
        #region "Pages"

        /// <summary>
        /// Leaves a &lt;p&gt; open after the heading; PageFooter's closing &lt;/p&gt; pairs with
        /// it.
        /// </summary>
        private static string PageHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            sb.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            sb.Append("<head>");
            sb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            sb.Append("<title>Log Server</title>");
            sb.Append("</head>");
            sb.Append("<body>");
            sb.Append("<H2>Log Server</H2><p>");
            return sb.ToString();
        }


        /// <summary>
        /// The current page appears as plain text and the others as links, always in the order Home
        /// | About | Settings | Logs. Example: Settings yields links for Home and About, plain
        /// "Settings", then a link for Logs.
        /// </summary>
        private static string PageMenu(HttpPageIdentifier httpPage, string error = "")
        {
            StringBuilder sb = new StringBuilder();

            if (httpPage == HttpPageIdentifier.Home)
                sb.Append("Home");
            else
                sb.Append("<a href=\"/\">Home</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.About)
                sb.Append("About");
            else
                sb.Append("<a href=\"/about\">About</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.Settings)
                sb.Append("Settings");
            else
                sb.Append("<a href=\"/config\">Settings</a>");
            sb.Append(" | ");
            if (httpPage == HttpPageIdentifier.Log)
                sb.Append("Logs");
            else
                sb.Append("<a href=\"/log/list\">Logs</a>");

            // The red error block appears only when a non-empty message is passed; among these
            // pages only Page_Config passes one.
            if (!String.IsNullOrEmpty(error))
            {
                sb.Append("<p /><font color=\"FF0000\"><b>");
                sb.Append(error);
                sb.Append("</b></font>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Home page
        /// </summary>
        public static string Page_Default(Configuration config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            StringBuilder sb = new StringBuilder();

            sb.Append(PageHeader());
            sb.Append(PageMenu(HttpPageIdentifier.Home));
            sb.Append("<hr />");
            sb.Append("This log server component provides basic loging services for other ");
            sb.Append("software components. Other components can \"write to the log\" by ");
            sb.Append("sending specially formatted UDP messages to this server's UDP port. ");
            sb.Append("Log activity can be viewed in real time by connecting a Log Viewer ");
            sb.Append("to this server's TCP port. Finally, this server offers rudamentary ");
            sb.Append("management through it's Http interface.");
            sb.Append(PageFooter());
            return sb.ToString();
        }


        /// <summary>
        /// About page
        /// </summary>
        public static string Page_About()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(PageHeader());
            sb.Append(PageMenu(HttpPageIdentifier.About));
            sb.Append("<hr />");
            // The about body comes entirely from the shared utility helper.
            sb.Append(Alvotor.Utilities.About.Http.Type1());
            sb.Append(PageFooter());
            return sb.ToString();
        }


        /// <summary>
        /// Configuation page
        /// </summary>
        /// <param name="error">An error message that was set to be rendered on page load</param>
        public static string Page_Config(Configuration config, string error = "")
        {
            if (config == null)
                throw new ArgumentNullException("config");

            StringBuilder sb = new StringBuilder();

            sb.Append(PageHeader());
            sb.Append(PageMenu(HttpPageIdentifier.Settings, error));
            sb.Append("<hr />");

            sb.Append("<b>Settings</b><p />");
            // An empty action posts back to the current URL. The POST carries the field names
            // cbxLogToFile, txtLogFolder, txtLimitInMB and txtLimitCount, and an unchecked
            // checkbox is left out of the posted data altogether.
            sb.Append("<form id=\"form1\" name=\"form1\" method=\"post\" action=\"\"><p>");
            sb.Append("<label><input name=\"cbxLogToFile\" type=\"checkbox\" id=\"cbxLogToFile\" ");
            // The checked attribute is written only when LogToFile is true.
            if (config.LogToFile)
                sb.Append("checked=\"checked\" ");
            sb.Append("/>Save Log to Folder</label><br />");
            sb.Append("<label><input name=\"txtLogFolder\" type=\"text\" id=\"txtLogFolder\" value=\"");
            // A null LogFolder leaves the text box empty instead of failing.
            if (config.LogFolder != null)
                sb.Append(config.LogFolder.FullName);
            sb.Append("\" size=\"80\" maxlength=\"250\" /></label><br />");
            sb.Append("<font color=\"#666666\">Files are named: YYYY-MM-DD.log</font><p>");

            sb.Append("Disk space to use for log files (oldest files deleted first)<br />");
            sb.Append("<label><input name=\"txtLimitInMB\" type=\"text\" id=\"txtLimitInMB\" value=\"");
            // maxlength="3" limits what a browser lets the user type to three characters, so at
            // most 999 in the form.
            sb.Append(config.LimitInMB.ToString());
            sb.Append("\" size=\"6\" maxlength=\"3\" /></label> MB<p>");

            sb.Append("Number of days worth of logs to retain<br />");
            sb.Append("<label><input name=\"txtLimitCount\" type=\"text\" id=\"txtLimitCount\" value=\"");
            sb.Append(config.LimitCount.ToString());
            sb.Append("\" size=\"6\" maxlength=\"3\" /></label>");
            sb.Append("<font color=\"#666666\">Use Zero (0) to not limit the log to a number of days</font><p>");
            
            sb.Append("<label><input type=\"submit\" name=\"btnApply\" id=\"btnApply\" value=\"Apply\" /></label><p>");
            sb.Append("</form>");
            sb.Append("<hr />");

            sb.Append("Network Utilization<br>");
            sb.Append("<ul>");
            sb.Append("<li>UDP ");
            sb.Append(config.UdpAddress);
            sb.Append(":");
            sb.Append(config.UdpPort);
            sb.Append(" - Listen for UDP log event messages");
            sb.Append("</li>");
            sb.Append("<li>TCP ");
            sb.Append(config.TcpAddress);
            sb.Append(":");
            sb.Append(config.TcpPort);
            sb.Append(" - Listen for clients to receive event notifications");
            sb.Append("</li>");
            sb.Append("<li>TCP ");
            sb.Append(config.HttpAddress);
            sb.Append(":");
            sb.Append(config.HttpPort);
            sb.Append(" - Listen for HTTP requests (management)");
            sb.Append("</li>");
            sb.Append("</ul>");
            sb.Append(PageFooter());
            return sb.ToString();
        }


        /// <summary>
        /// List logs in a directory
        /// </summary>
        public static string Page_Logs(DirectoryInfo dir)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(PageHeader());
            sb.Append(PageMenu(HttpPageIdentifier.Log));
            sb.Append("<hr />");
            sb.Append("<b>Logs</b><p />");

            // A missing or nonexistent folder returns early, without the Delete All form or the
            // list, and points the user to the settings page.
            if (dir == null || !dir.Exists)
            {
                sb.Append("No logs available.<p>");
                sb.Append("The server may not be <a href=\"/config\">configured</a> to save logs.<p>");
                return sb.ToString();
            }

            sb.Append("<form id=\"form1\" name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<input type=\"submit\" name=\"btnDeleteAll\" id=\"btnDeleteAll\" value=\"Delete All\"/>");
            sb.Append("</form><p />");
 
            sb.Append("Available logs:<p>");
            sb.Append("<ul>");
            // Only *.log files directly in the folder are listed; subfolders are ignored.
            FileInfo[] files = dir.GetFiles("*.log", SearchOption.TopDirectoryOnly);
            // Ordered by file creation time, not by file name, before the reversal.
            Array.Sort(files, (f1, f2) => f1.CreationTime.CompareTo(f2.CreationTime));
            Array.Reverse(files); // Reverse to put newest on top
            for (int i = 0; i < files.Count(); i++)
            {
                sb.Append("<li>");
                // Each entry links to /log/ followed by the bare file name.
                sb.Append("<a href=\"/log/" + files[i].Name + "\">");
                sb.Append(files[i].Name);
                sb.Append("</a>");
                sb.Append("</li>");
            }
            sb.Append("</ul>");
            
            sb.Append(PageFooter());

            return sb.ToString();
        }


        /// <summary>
        /// Display a log file.
        /// </summary>
        public static string Page_Log(FileInfo file)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(PageHeader());
            sb.Append(PageMenu(HttpPageIdentifier.Log));
            sb.Append("<hr />");

            // A null or vanished file gives only a short notice, with no delete form or table.
            if (file == null || !file.Exists)
            {
                sb.Append("Log not available.<p>");
                return sb.ToString();
            }

            // The download link carries only the file name, while the link text shows the full
            // path.
            sb.Append("<b>Log</b>: <a href=\"/download/log/");
            sb.Append(file.Name);
            sb.Append("\">");
            sb.Append(file.FullName);
            sb.Append("</a><p />");

            // The Delete form posts btnDelete back to this same log URL.
            sb.Append("<form id=\"form1\" name=\"form1\" method=\"post\" action=\"\">");
            sb.Append("<input type=\"submit\" name=\"btnDelete\" id=\"btnDelete\" value=\"Delete\"/>");
            sb.Append("</form><p />");

            sb.Append("<table border=\"1\">");
            sb.Append("<tr>");
            sb.Append("<th>Received</th>");
            sb.Append("<th>Created</th>");
            sb.Append("<th>From</th>");
            sb.Append("<th>Level</th>");
            sb.Append("<th>Module</th>");
            sb.Append("<th>Process</th>");
            sb.Append("<th>Thread ID</th>");
            sb.Append("<th>Message</th>");
            sb.Append("</tr>");
            // Each non-empty line is expected to hold one message serialized as an XML element
            // string; blank lines are skipped.
            using (StreamReader sr = new StreamReader(file.FullName))
            {
                string line = "";
                while ((line = sr.ReadLine()) != null)
                {
                    if (!String.IsNullOrEmpty(line))
                    {
                        // Any line that throws while parsing or rendering is dropped, so the
                        // remaining lines still produce rows.
                        try
                        {
                            ReceivedLogMessage message = ReceivedLogMessage.FromXElementString(line);
                            if (!String.IsNullOrEmpty(line))
                            {
                                sb.Append("<tr>");
                                sb.Append("<td>");
                                // HH gives 24-hour time and fff gives milliseconds, so messages
                                // within the same second can still be told apart.
                                sb.Append(message.Received.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                                sb.Append("</td>");
                                sb.Append("<td>");
                                sb.Append(message.Created.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                                sb.Append("</td>");
                                sb.Append("<td>");
                                // Shown as address:port of the sender, with the address
                                // HTML-encoded.
                                sb.Append(HtmlText(message.FromAddress));
                                sb.Append(":");
                                sb.Append(message.FromPort);
                                sb.Append("</td>");
                                sb.Append("<td>");
                                // A level outside these four cases leaves the cell empty.
                                switch (message.Level)
                                {
                                    case LogLevel.Information: sb.Append("Information"); break;
                                    case LogLevel.Warning: sb.Append("Warning"); break;
                                    case LogLevel.Error: sb.Append("Error"); break;
                                    case LogLevel.Critical: sb.Append("Critical"); break;
                                }
                                sb.Append("</td>");
                                sb.Append("<td>");
                                sb.Append(HtmlText(message.Module));
                                sb.Append("</td>");
                                sb.Append("<td>");
                                sb.Append(HtmlText(message.Process));
                                sb.Append("</td>");
                                sb.Append("<td>");
                                sb.Append(message.ThreadId.ToString());
                                sb.Append("</td>");
                                sb.Append("<td>");
                                sb.Append(HtmlText(message.Message));
                                sb.Append("</td>");
                                sb.Append("</tr>");
                            }
                        }
                        catch { }
                    }
                }
            }
            sb.Append("</table>");

            sb.Append(PageFooter());
            return sb.ToString();
        }


        /// <summary>
        /// Convert.ToString turns null into an empty string, and HtmlEncode escapes markup
        /// characters. Example: a message of "&lt;b&gt;" is shown literally as &amp;lt;b&amp;gt;
        /// instead of bolding the page.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }


        /// <summary>
        /// Closes the paragraph opened by PageHeader, then the body and html elements, so it must
        /// be the last piece appended.
        /// </summary>
        private static string PageFooter()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<hr />");
            sb.Append("<font size=\"-1\">Copyright 2011 <a href=\"http://www.vendor.example\" target=\"_blank\">Alvotor</a>, LLC. All rights reserved worldwide.</font></p>");
            sb.Append("</body>");
            sb.Append("</html>");
            return sb.ToString();
        }

        #endregion

    }
}
