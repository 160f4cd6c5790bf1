/*
 * Builds the server's HTML and XML pages as plain strings using StringBuilder. PageHeader opens an
 * XHTML document and ends just inside the body. PageMenu adds the Home and Config links, and
 * PageFooter closes the body and html elements. A page is therefore assembled as header, menu,
 * content and footer in that order, which is exactly what Page_Default does. XMLPageHeader and
 * XMLPageFooter wrap XML content in an AMS root element the same way. The only shared state is the
 * read-only BASEPATH used in the links.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace EltaTo.AMS.MediaServer.Core.Http
{
	public class HttpTool
	{
		/// <summary>
		/// Declared static readonly rather than const, so referencing assemblies read the value at
		/// run time instead of baking it in.
		/// </summary>
		public static readonly string BASEPATH = "/ams/akemi";

		public static string PageHeader(int refresh = 0, string url = null)
		{
			StringBuilder header = new StringBuilder();
			header.AppendLine( "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" " +
			                   "\"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" );
			header.AppendLine( "<html xmlns=\"http://www.w3.org/1999/xhtml\">" );
			header.AppendLine( "<head>" );
			header.AppendLine( "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />" );
			// A refresh tag is written when either a positive delay or a URL is given. For
			// example, refresh 0 with url "/x" yields content="0; url=/x", an immediate redirect.
			// Refresh 5 with no url reloads the same page every five seconds.
			if( refresh > 0 || !string.IsNullOrEmpty( url ) )
			{
				header.Append( "<meta http-equiv=\"Refresh\" content=\"" );
				header.Append( refresh );
				if( !string.IsNullOrEmpty( url ) )
				{
					header.Append( "; url=" );
					header.Append( url );
				}
				header.Append( "\" />" );
			}
			header.AppendLine( "<title>Media Server</title>" );
			header.AppendLine( "</head>" );
			header.AppendLine( "<body>" );
			header.AppendLine( "Media System | Server<BR>" );
			header.AppendLine( "<H2>Media Server (Akemi)</H2><p>" );
			return header.ToString();
		}

		public static string PageFooter()
		{
			StringBuilder footer = new StringBuilder();
			footer.Append( "<hr />" );
			footer.Append( "<font size=\"-1\">" );
			footer.Append( Copyright.Html() );
			// Closes the paragraph that PageHeader leaves open with its final "<p>", so this
			// footer only pairs correctly with a page that began with PageHeader.
			footer.Append( "</font></p>" );
			footer.Append( "</body>" );
			footer.Append( "</html>" );
			return footer.ToString();
		}

		public static string XMLPageHeader()
		{
			StringBuilder header = new StringBuilder();
			header.AppendLine( "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" );
			header.AppendLine( "<AMS>" );
			return header.ToString();
		}

		public static string XMLPageFooter()
		{
			StringBuilder footer = new StringBuilder();
			footer.AppendLine( "</AMS>" );
			return footer.ToString();
		}

		public enum HttpPageIdentifier
		{
			Unknown,
			Home,
			Config
		}

		public static string PageMenu( HttpPageIdentifier httpPage, string error = "" )
		{
			StringBuilder menu = new StringBuilder();
			// The current page is shown as plain text and the other page as a link, so a page
			// never links to itself.
			if( httpPage == HttpPageIdentifier.Home )
			{
				menu.Append( "Home" );
			}
			else
			{
				menu.Append( "<a href=\"" + BASEPATH + "\">Home</a>" );
			}
			menu.Append( " | " );
			if( httpPage == HttpPageIdentifier.Config )
			{
				menu.Append( "Config" );
			}
			else
			{
				menu.Append( "<a href=\"" + BASEPATH + "/config\">Config</a>" );
			}
			//	Add error (something broke) if we got one
			if( !string.IsNullOrEmpty( error ) )
			{
				menu.Append( "<p /><font color=\"FF0000\"><b>" );
				menu.Append( error );
				menu.Append( "</b></font>" );
			}
			return menu.ToString();
		}

		public static string Page_Default( DirectoryInfo installLocation )
		{
			StringBuilder page = new StringBuilder();
			page.Append( PageHeader() );
			page.Append( PageMenu( HttpPageIdentifier.Home ) );

			page.Append( "<hr />" );
			page.Append( "This is the Media Server for this machine.<p />" );

			page.Append( "The server provides media search and publishing services and is essential " );
			page.Append( "to normal system operation.<p />" );

			page.Append( "Casual users should feel free to perform the following operations:<p />" );
			page.Append( "<ul>" );
			page.Append( "<li>Browse media and control system players <a href=\"" + BASEPATH + "/client\">" +
			             "here</a>.</li>" );
			page.Append( "<li>Read more about 3rd party components a Player requires " +
			             "<a href=\"" + BASEPATH + "/3rdParty\">" + "here</a>.</li>" );

			// offer downloading of all Control4 drivers the server has for us
			FileInfo[] fiDrivers = installLocation.GetFiles( "*.c4i", SearchOption.TopDirectoryOnly );
			// GetFiles returns an empty array when nothing matches, so no drivers means no list
			// items. Each .c4i file in the install folder's top level gets a link under
			// HtmlApiC4Processor.BASEPATH rather than under this class's BASEPATH.
			if( fiDrivers != null && fiDrivers.Count() > 0 )
			{
				foreach( FileInfo fiDriver in fiDrivers )
				{
					page.Append( "<li>Download the Control 4 Driver " +
					             "<a href=\"" + HtmlApiC4Processor.BASEPATH + "/driver/" + fiDriver.Name + "\">" +
					             fiDriver.Name + "</a></li>" );
				}
			}

			page.Append( "</ul><p />" );

			page.Append( "Settings should only be managed by a user familiar with the system's operation and " +
			             "management.<p />" );

			page.Append( "Developers may want to look at the " +
			             "<a href=\"" + BASEPATH + "/api/help\">" + "API documentation</a>." );
			page.Append( "<p />" );

			page.Append( PageFooter() );

			return page.ToString();
		}
	}
}
