namespace EltaTo.AMS.Landarex.Core.Http
{
    using System;
    using System.Linq;
    using System.Text;

    public class HttpTool
    {
        public static String PageHeader(int refresh = 0, String url = null)
        {
            StringBuilder Builder = new StringBuilder();
            Builder.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            Builder.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            Builder.AppendLine("<head>");
            Builder.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");

            // The refresh meta tag appears when a positive delay or a url is given; PageHeader(5,
            // "/x") writes content="5; url=/x", while PageHeader(0, "/x") writes content="0;
            // url=/x", an immediate redirect.
            if (refresh > 0 || !String.IsNullOrEmpty(url))
            {
                Builder.Append("<meta http-equiv=\"Refresh\" content=\"");
                Builder.Append(refresh);
                if (!String.IsNullOrEmpty(url))
                {
                    Builder.Append("; url=");
                    Builder.Append(url);
                }
                Builder.Append("\" />");
            }

            Builder.AppendLine("<title>Video Player</title>");
            Builder.AppendLine("</head>");
            Builder.AppendLine("<body>");
            Builder.AppendLine("Media System | Player<BR>");
            Builder.AppendLine("<H2>Media Player (Landarex)</H2><p>");
            return Builder.ToString();
        }

        public static String PageFooter()
        {
            StringBuilder Builder = new StringBuilder();
            Builder.Append("<hr />");
            Builder.Append("<font size=\"-1\">");
            Builder.Append(Copyright.Html());
            // Closes the paragraph that the header's "<p>" left open.
            Builder.Append("</font></p>");
            Builder.Append("</body>");
            Builder.Append("</html>");
            return Builder.ToString();
        }


        public static String Page_API_Help()
        {
            StringBuilder Builder = new StringBuilder();
            Builder.Append("<table border=\"1\">");

            Builder.Append(" <tr><th>URL</th>");
            Builder.Append(" <th>Operation</th></tr>");

            Builder.Append(" <tr><td><A href=\"/ams/akemi/api/version\" target=\"_blank\">/ams/akemi/api/version</A></td>");
            Builder.Append(" <td>Returns the 'version' of the component</td></tr>");

            Builder.Append(" <tr><td>/ams/akemi/api/help</td>");
            Builder.Append(" <td>Return this 'help' page</td></tr>");

            Builder.Append("</table>");
            // The footer is included here, so callers add none after this page.
            Builder.Append(Core.Http.HttpTool.PageFooter());
            return Builder.ToString();
        }
    }
}
