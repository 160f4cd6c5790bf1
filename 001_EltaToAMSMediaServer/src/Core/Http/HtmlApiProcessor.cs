/*
 * Serves an HTTP API for a media server: Process receives each request, matches its URI by
 * case-insensitive prefix, and returns the response body as a string while setting the content
 * type or error code on the response object. Player requests go two ways: status queries are
 * answered from a local PlayerStatusManager cache, and every other player command is forwarded
 * over HTTP to the player, whose address is found through the SNEBS client. Video metadata
 * requests query a VDatabase and are rendered as XML by the WriteXML_* helpers, with XmlEncode
 * escaping text. Paging values and GUIDs come from the path through the PopInt, PopStr and PopGuid
 * helpers, which consume the path one slash-separated segment at a time. Filters and sort options
 * come from query-string arguments. Any other URI gets an HTML help page built by Page_Help.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using Alvotor.Utilities;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
using Alvotor.Utilities.Extensions;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Landarex;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using EltaTo.AMS.MediaServer.Video.Database;

namespace EltaTo.AMS.MediaServer.Core.Http
{
	/// <summary>
	/// Apart from the three collaborators set at construction, it keeps no per-request state: every
	/// request's values live in locals of Process and the static helpers.
	/// </summary>
	public class HtmlApiProcessor
	{
		#region Members

		/// <summary>
		/// Used to look up players on the network, both for the player list and for forwarding
		/// commands to one player by its software serial number.
		/// </summary>
		private SNEBSClient _snebsClient;
		/// <summary>
		/// Metadata source for every request under BASEPATH_VIDEO; nothing in this class checks it
		/// for null before use.
		/// </summary>
		private VDatabase _vdatabase;
		/// <summary>
		/// Cache of player state that PlayerGet reads so status queries never contact the player
		/// itself.
		/// </summary>
		private PlayerStatusManager _playerStatusMgr;

		/// <summary>
		/// Prefix for the version and help requests; Process tests it only after the longer player
		/// and video prefixes, because those prefixes start with this one.
		/// </summary>
		public static readonly string BASEPATH = "/ams/akemi/api";
		/// <summary>
		/// Process strips this plus a trailing slash, which is 22 characters, so
		/// "/ams/akemi/api/player/ABC/status/mode" leaves "ABC/status/mode".
		/// </summary>
		public static readonly string BASEPATH_PLAYER = "/ams/akemi/api/player";
		/// <summary>
		/// This prefix is 26 characters long; Process removes exactly that many, so the remainder
		/// keeps its leading slash, for example "/genre/count".
		/// </summary>
		public static readonly string BASEPATH_VIDEO = "/ams/akemi/api/media/video";

		/// <summary>
		/// Path prefix of the player's own HTTP API; PlayerSet puts it between the player's address
		/// and the forwarded command path.
		/// </summary>
		public static readonly string PLAYER_BASEPATH = "/ams/landarex/api";

		/// <summary>
		/// Gets or sets the SNEBS client.
		/// </summary>
		/// <value>The SNEBS client.</value>
		public SNEBSClient SnebsClient {
			get { return _snebsClient; }
			// The setter is private and only the constructor assigns it, so the reference stays
			// fixed for the life of the instance; the same holds for the two properties below.
			private set { _snebsClient = value; }
		}

		/// <summary>
		/// Gets or sets the video metadata database.
		/// </summary>
		/// <value>The VDB.</value>
		public VDatabase VDatabase {
			get { return _vdatabase; }
			private set { _vdatabase = value; }
		}

		/// <summary>
		/// Gets or sets the player status manager.
		/// </summary>
		/// <value>The player status manager.</value>
		public PlayerStatusManager PlayerStatusMgr {
			get { return _playerStatusMgr; }
			private set { _playerStatusMgr = value; }
		}

		#endregion

		#region Construction

		/// <summary>
		/// No argument is checked here. A null status manager makes status queries fail with
		/// "Status not available". A null SNEBS client makes forwarded commands fail with "Players
		/// not available". A null database is not guarded at all.
		/// </summary>
		public HtmlApiProcessor(SNEBSClient snebsClient, VDatabase vdatabase, PlayerStatusManager playerStatusMgr)
		{
			SnebsClient = snebsClient;
			VDatabase = vdatabase;
			PlayerStatusMgr = playerStatusMgr;
		}

		#endregion

		#region Player Functions

		/// <summary>
		/// Routes one player request. swSerialNo selects the player, and url is the rest of the
		/// path after the serial number, beginning with a slash.
		/// </summary>
		private string PlayerProcess(string swSerialNo, string url)
		{
			string s = "";

			// The match ignores case, so "/STATUS/mode" is answered from the cache. A path without
			// the trailing slash, such as "/status", goes to PlayerSet and is forwarded to the
			// player.
			if (url.StartsWith("/status/", StringComparison.OrdinalIgnoreCase))
				s = PlayerGet(swSerialNo, url);

			else
				s = PlayerSet(swSerialNo, url);

			// Both local and forwarded replies end in CRLF. If either branch throws, this line is
			// skipped and Process builds the error text instead.
			s += "\r\n";

			return s;
		}

		/// <summary>
		/// Reads one value from the cached PlayerStatus and makes no network call. The value is
		/// picked by the longest matching path prefix, and any unmatched path throws so that
		/// Process can answer with a 400.
		/// </summary>
		private string PlayerGet(string swSerialNo, string url)
		{
			// Successful Results: No error, content may or may not be returned.
			// Error Results: Error from landarex (MS returns 400 error to caller), content may or may not be returned.
			// Failures: MS Program error, content may or may not be returned.

			if (PlayerStatusMgr == null)
				throw new Exception("Status not available");

			// An empty or null serial number is rejected before any lookup.
			if (string.IsNullOrEmpty(swSerialNo))
				throw new ArgumentNullException("swSerialNo");

			if (string.IsNullOrEmpty(swSerialNo))
				throw new ArgumentNullException("url");


			// The player must already be known to the status manager; an unknown serial number
			// throws, and the caller sees the message with a 400 status.
			PlayerStatus player = PlayerStatusMgr.Find(swSerialNo);

			if (player == null)
				throw new Exception ("Player (" + swSerialNo + ") status not available");

			// "Mode"
			if (url.StartsWith("/status/mode", StringComparison.OrdinalIgnoreCase))
			{
				// Mode, View and TransportState are returned as stored. The numeric and Guid
				// properties further down are turned into text with their own ToString.
				return player.Mode;
			}
			// "View"
			else if (url.StartsWith("/status/view", StringComparison.OrdinalIgnoreCase))
			{
				return player.View;
			}
			// "TransportState"
			else if (url.StartsWith("/status/transport/state", StringComparison.OrdinalIgnoreCase))
			{
				return player.TransportState;
			}
			// "TransportSpeed"
			else if (url.StartsWith("/status/transport/speed", StringComparison.OrdinalIgnoreCase))
			{
				return player.TransportSpeed.ToString();
			}
			// "Position"
			else if (url.StartsWith("/status/position", StringComparison.OrdinalIgnoreCase))
			{
				return player.Position.ToString();
			}
			// "Duration"
			else if (url.StartsWith("/status/duration", StringComparison.OrdinalIgnoreCase))
			{
				return player.Duration.ToString();
			}
			// "Selection/Series"
			else if (url.StartsWith("/status/selected", StringComparison.OrdinalIgnoreCase))
			{
				// Every test uses StartsWith, so the longer path must be tested first.
				// "/status/selected/series/title" also starts with "/status/selected/series", and
				// swapping the order would return the Guid instead of the title.
				if (url.StartsWith("/status/selected/series", StringComparison.OrdinalIgnoreCase))
				{
					// Any tail after "series" other than "/title" still returns the series value,
					// so "/status/selected/seriesX" is answered like "/status/selected/series".
					if (url.StartsWith("/status/selected/series/title", StringComparison.OrdinalIgnoreCase))
						return player.VideoSelectionSeriesTitle;
					else
						return player.VideoSelectionSeries.ToString();
				}
				else if (url.StartsWith("/status/selected/program", StringComparison.OrdinalIgnoreCase))
				{
					if (url.StartsWith("/status/selected/program/title", StringComparison.OrdinalIgnoreCase))
						return player.VideoSelectionProgramTitle;
					else
						return player.VideoSelectionProgram.ToString();
				}
				else
					throw new Exception("Specify media type (series or program)");
			}
			// "Playing/Medium/.."
			else if (url.StartsWith("/status/playing", StringComparison.OrdinalIgnoreCase))
			{
				// Under "playing" only a medium is recognised; "/status/playing" alone or with
				// another tail throws.
				if (url.StartsWith("/status/playing/medium", StringComparison.OrdinalIgnoreCase))
				{
					if (url.StartsWith("/status/playing/medium/title", StringComparison.OrdinalIgnoreCase))
						return player.VideoPlayingMediumTitle;
					else
						return player.VideoPlayingMedium.ToString();
				}
				else
					throw new Exception("Specify media type (medium)");
			}
			// "Title"
			else if (url.StartsWith("/status/title", StringComparison.OrdinalIgnoreCase))
			{
				// "/status/title/count" is checked before the plain title because it shares the
				// "/status/title" prefix.
				if (url.StartsWith("/status/title/count", StringComparison.OrdinalIgnoreCase))
					return player.TitleCount.ToString();
				else
					return player.Title.ToString();
			}
			// "Chapter"
			else if (url.StartsWith("/status/chapter", StringComparison.OrdinalIgnoreCase))
			{
				if (url.StartsWith("/status/chapter/count", StringComparison.OrdinalIgnoreCase))
					return player.ChapterCount.ToString();
				else
					return player.Chapter.ToString();
			}
			// "Audio"
			else if (url.StartsWith("/status/audio", StringComparison.OrdinalIgnoreCase))
			{
				// Language and count are tested before the plain audio value; any other tail, such
				// as "/status/audiox", falls through to Audio.
				if (url.StartsWith("/status/audio/language", StringComparison.OrdinalIgnoreCase))
					return player.AudioLanguage;
				else if (url.StartsWith("/status/audio/count", StringComparison.OrdinalIgnoreCase))
					return player.AudioCount.ToString();
				else
					return player.Audio.ToString();
			}
			// "Subpicture"
			else if (url.StartsWith("/status/subpicture", StringComparison.OrdinalIgnoreCase))
			{
				// Same ordering as audio: language, then count, then the subpicture value itself.
				if (url.StartsWith("/status/subpicture/language", StringComparison.OrdinalIgnoreCase))
					return player.SubpicLanguage;
				else if (url.StartsWith("/status/subpicture/count", StringComparison.OrdinalIgnoreCase))
					return player.SubpicCount.ToString();
				else
					return player.Subpic.ToString();
			}
			// "Rip"
			else if (url.StartsWith("/status/rip", StringComparison.OrdinalIgnoreCase))
			{
				// A bare "/status/rip" returns the Ripping flag, while "/title" and "/progress"
				// return the import details.
				if (url.StartsWith("/status/rip/title", StringComparison.OrdinalIgnoreCase))
					return player.RipTitle.ToString();
				else if (url.StartsWith("/status/rip/progress", StringComparison.OrdinalIgnoreCase))
					return player.RipProgress.ToString();
				else
					return player.Ripping.ToString();
			}

			// Reached when the path starts with "/status/" but matches none of the names above,
			// for example "/status/volume".
			throw new Exception("Request not understood.");
		}

		/// <summary>
		/// Forwards a non-status command to the player over HTTP and returns the player's reply
		/// body unchanged. Any failure surfaces as an exception that Process turns into a 400.
		/// </summary>
		private string PlayerSet(string swSerialNo, string url){
			// Successful Results: No error, content may or may not be returned.
			// Error Results: Error from landarex (MS returns 400 error to caller), content may or may not be returned.
			// Failures: MS Program error, content may or may not be returned.

			if (string.IsNullOrEmpty(swSerialNo))
				throw new ArgumentNullException("swSerialNo");
			if (string.IsNullOrEmpty(swSerialNo))
				throw new ArgumentNullException("url");

			// The SNEBS client is checked only after the argument checks, so a missing client is
			// reported as "Players not available".
			if (SnebsClient == null)
				throw new Exception ("Players not available");

			// The serial number must match a peer the SNEBS client currently knows about; if none
			// matches, the command is not sent.
			SNEBSPeer player = SnebsClient.FindPeer(swSerialNo);

			if (player == null)
				throw new Exception("Player not found");

			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("http://" + player.IPAddress + ":" + NetworkConstants.NETPORT_LANDAREX_PLAYER_HTTP + PLAYER_BASEPATH + url);
			// HttpWebRequest.GetResponse throws a WebException for error status codes. That
			// exception reaches Process and becomes a 400 carrying its message.
			HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();

			// Covers any non-OK status that GetResponse returns without throwing.
			if (webResponse.StatusCode != HttpStatusCode.OK)
			{
				throw new Exception("Player reports error: " + webResponse.StatusCode.ToString());
			}

			// The whole body is read as text and returned; PlayerProcess then adds the CRLF.
			using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
			{
				return sr.ReadToEnd();
			}
		}

		#endregion

		#region Process Commands

        /// <summary>
        /// Entry point for each HTTP request. It dispatches on the request URI and fills a
        /// StringBuilder that becomes the returned body. Besides the body, it may set
        /// response.ContentType to text/xml or response.Code to 400.
        /// </summary>
        public string Process(HttpServer sender, HttpServerRequest request, HttpServerResponse response,
			ref Object userData)
		{
			#region Sanity Check

			// All three arguments are required even though only request and response are read
			// below.
			if (sender == null)
				throw new ArgumentNullException("sender");

			if (request == null)
				throw new ArgumentNullException("request");

			if (response == null)
				throw new ArgumentNullException("response");

			#endregion

			// Every match below uses StartsWith with OrdinalIgnoreCase, so upper and lower case in
			// the URI are treated alike.
			string uri = request.Uri;

			// Configure The Setup On The Result
			StringBuilder sb = new StringBuilder();

			// Checked before BASEPATH because "/ams/akemi/api/player/" also starts with
			// "/ams/akemi/api".
			if (uri.StartsWith(BASEPATH_PLAYER + "/", StringComparison.OrdinalIgnoreCase))
			{
				// Removes the 22-character prefix including its trailing slash, so "p" starts with
				// either "list" or a serial number.
				string p = uri.SafeSubstring((BASEPATH_PLAYER + "/").Length);

				// An exact comparison, so "list/" or "list?x" is treated as a player whose serial
				// number is "list" and goes down the forwarding path.
				if (p.Equals("list", StringComparison.OrdinalIgnoreCase))
				{
					// Only peers advertising the video renderer service ID are listed, so other
					// SNEBS peers on the network are left out.
					System.Collections.Generic.List<SNEBSPeer> players = SnebsClient.FindPeers(SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER);

					// Build output
					response.ContentType = "text/xml";
					// Each XML reply is wrapped in HttpTool's page header and footer around a
					// single root element.
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<players>");
					foreach (SNEBSPeer player in players)
					{
						// Serial numbers and the nice name are escaped, so a name containing
						// quotes or angle brackets cannot break the attribute or element text.
						sb.AppendLine("<player swserialno=\"" + XmlEncode(player.SwSerialNo) + "\" hwserialno=\"" + 
							XmlEncode(player.HwSerialNo) + "\">" + 
							XmlEncode(player.NiceName) + "</player>");
					}
					sb.AppendLine("</players>");
					sb.Append(HttpTool.XMLPageFooter());
				}
				else
				{
					// Extract The Player SW Serial Number
					int pos = p.IndexOf('/');
					// The split happens at the first slash. "ABC123/status/mode" gives pos 6, so
					// playerUrl is "/status/mode" and keeps its slash for the prefix tests in
					// PlayerProcess.
					string playerUrl = p.SafeSubstring(pos);
					// The text before the first slash is the software serial number, "ABC123" in
					// the example above.
					string playerId = p.SafeSubstring(0, pos);

					// Interface with Player and HTTP Server
					try
					{
						// Every exception from the player path, whether a bad path, an unknown
						// player or a network error, is caught here instead of escaping Process.
						sb.Append(PlayerProcess(playerId, playerUrl));
					}
					catch (Exception ex)
					{
						// Failures become status 400 with "Error: " plus the exception message as
						// a plain text body.
						response.Code = (int)HttpStatusCode.BadRequest;
						sb.Append("Error: " + ex.Message);
					}
				}
			}
			else if (uri.StartsWith(BASEPATH_VIDEO + "/", StringComparison.OrdinalIgnoreCase))
			{
				// Cutting at BASEPATH_VIDEO.Length keeps the leading slash.
				// "/ams/akemi/api/media/video/genre/list/0/10" becomes "/genre/list/0/10".
				string u = uri.SafeSubstring(BASEPATH_VIDEO.Length);

				// A count request ignores anything after "/genre/count" and returns a single
				// self-closing element.
				if (u.StartsWith("/genre/count", StringComparison.OrdinalIgnoreCase))
				{
					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<genres count=\"" + VDatabase.CountGenres().ToString() + "\" />");
					sb.Append(HttpTool.XMLPageFooter());
				}
				// These tests are separate ifs, not an else chain, so each one sees u as an
				// earlier branch left it. A list branch consumes u down to its leftover segments
				// before the later tests run. If no test matches, the body stays empty.
				if (u.StartsWith("/genre/list", StringComparison.OrdinalIgnoreCase))
				{
					// Twelve characters is the length of "/genre/list/", so only the parameter
					// segments remain, for example "0/10".
					u = u.SafeSubstring(12, u.Length);

					// The segments are consumed in order start, count, rating. "5/20" gives start
					// 5, count 20, and a rating parsed from the default "Not Rated". An empty tail
					// gives 0, 10 and "Not Rated".
					int start = PopInt(ref u, 0);
					int count = PopInt(ref u, 10);
					int total = 0;
					AudienceRating rating = AudienceRatingHelper.Parse(PopStr(ref u, "Not Rated"));

					// Free-text search is not exposed here: no search terms, AND matching and
					// ascending order are always passed.
					string[] searchTerms = null;
					bool? doAnd = true;
					bool sortAscending = true;

					// The database fills total with the full number of matches, so a client can
					// page through the list with further start values.
					System.Collections.Generic.List<string> genres = VDatabase.ListGenres(start, count, out total, searchTerms, rating, doAnd, sortAscending);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					// The start and count attributes echo the request, not the number of entries
					// returned; a client should count the child elements or compare against total.
					sb.AppendLine("<genres start=\"" + start.ToString() + "\" count=\"" + count.ToString() +
						"\" total=\"" + total.ToString() + "\" audiencerating=\"" + rating.ToString() +
						"\">");
					foreach (string g in genres)
					{
						sb.AppendLine("<genre>" + XmlEncode(g) + "</genre>");
					}
					sb.AppendLine("</genres>");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/category/count", StringComparison.OrdinalIgnoreCase))
				{
					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<categories count=\"" + VDatabase.CountCategories().ToString() + "\" />");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/category/list", StringComparison.OrdinalIgnoreCase))
				{
					// Fifteen characters is the length of "/category/list/"; parameters follow the
					// same start, count, rating order as genres.
					u = u.SafeSubstring(15, u.Length);

					int start = PopInt(ref u, 0);
					int count = PopInt(ref u, 10);
					int total = 0;
					AudienceRating rating = AudienceRatingHelper.Parse(PopStr(ref u, "Not Rated"));

					string[] searchTerms = null;
					bool? doAnd = true;
					bool sortAscending = true;

					// Categories use the same fixed search, AND and sort settings as genres.
					System.Collections.Generic.List<string> names = VDatabase.ListCategories(start, count, out total, searchTerms, rating, doAnd, sortAscending);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<categories start=\"" + start.ToString() + "\" count=\"" + count.ToString() +
						"\" total=\"" + total.ToString() + "\" audiencerating=\"" + rating.ToString() +
						"\">");
					foreach (string n in names)
					{
						sb.AppendLine("<category>" + XmlEncode(n) + "</category>");
					}
					sb.AppendLine("</categories>");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/participant/count", StringComparison.OrdinalIgnoreCase))
				{
					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<participants count=\"" + VDatabase.CountParticipants(ParticipantKind.Any).ToString() + "\" />");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/participant/list", StringComparison.OrdinalIgnoreCase))
				{
					// Eighteen characters is the length of "/participant/list/". A fourth segment
					// selects the participant kind, which defaults to "Any" when it is missing or
					// empty.
					u = u.SafeSubstring(18, u.Length);

					int start = PopInt(ref u, 0);
					int count = PopInt(ref u, 10);
					int total = 0;
					AudienceRating rating = AudienceRatingHelper.Parse(PopStr(ref u, "Not Rated"));
					ParticipantKind kind = ParticipantKindHelper.Parse(PopStr(ref u, "Any"));

					string[] searchTerms = null;
					bool? doAnd = true;
					bool sortAscending = true;

					// The kind filter is passed along with the rating, so "0/10//Actor" uses the
					// default rating and filters on the kind parsed from "Actor".
					System.Collections.Generic.List<string> names = VDatabase.ListParticipants(start, count, out total, searchTerms, kind, rating, doAnd, sortAscending);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<participants start=\"" + start.ToString() + "\" count=\"" + count.ToString() +
						"\" total=\"" + total.ToString() + "\" kind=\"" + kind.ToString() + 
						"\" audiencerating=\"" + rating.ToString() +
						"\">");
					foreach (string n in names)
					{
						// Each returned name is wrapped in a Participant only to obtain its
						// Display form for the attribute; the raw name stays the element text.
						var participant = new Participant(n);
						sb.AppendLine("<participant display=\"" + XmlEncode(participant.Display) + "\">" + XmlEncode(n) + "</participant>");
					}
					sb.AppendLine("</participants>");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/series/count", StringComparison.OrdinalIgnoreCase))
				{
					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<series count=\"" + VDatabase.CountSeries().ToString() + "\" />");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/series/list", StringComparison.OrdinalIgnoreCase))
				{
					// Thirteen characters is the length of "/series/list/". Paging and rating come
					// from the path, while the other filters come from query-string arguments.
					u = u.SafeSubstring(13, u.Length);

					int start = PopInt(ref u, 0);
					int count = PopInt(ref u, 10);
					int total = 0;
					AudienceRating rating = AudienceRatingHelper.Parse(PopStr(ref u, "Not Rated"));

					// A missing argument becomes an empty string, which the database call receives
					// as is.
					string category = request.GetArgumentAsString("Category", "");
					string genre = request.GetArgumentAsString("Genre", "");
					string participant = request.GetArgumentAsString("Participant", "");
					// ParticipantKind is parsed even when it is absent, but it only matters once a
					// Participant name is given.
					ParticipantKind kind = ParticipantKindHelper.Parse(request.GetArgumentAsString("ParticipantKind", ""));
					Participation[] plist = null;
					// At most one participation filter can be built from the query, and plist
					// stays null when no participant is named.
					if (!string.IsNullOrEmpty(participant))
					{
						plist = new Participation[1];
						plist[0] = new Participation(participant, kind);
					}
					string[] stringSearch = null;
					bool? doAnd = true;

					// SortBy is passed through as raw text, so its meaning is decided by the
					// database.
					string sortBy = request.GetArgumentAsString("SortBy", "");
					string sortAsc = request.GetArgumentAsString("SortAscending", "");
					bool sortAscending = true;
					// Only the word "false", in any case, switches to descending order. A missing
					// value, "0" or "no" all keep ascending order.
					if (!sortAsc.IsNullOrReallyEmpty() && sortAsc.Equals("false", StringComparison.OrdinalIgnoreCase))
						sortAscending = false;

					System.Collections.Generic.List<VSeries> names = VDatabase.ListSeries(start, count, out total, category, genre, plist, stringSearch, rating, doAnd, sortBy, sortAscending);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					// Optional filter attributes are written only when set, so a client can tell
					// from the root element which filters applied.
					sb.Append("<series start=\"" + start.ToString() + "\" count=\"" + count.ToString() +
						"\" total=\"" + total.ToString() + "\" audiencerating=\"" + rating.ToString() + "\"");
					if (!string.IsNullOrEmpty(category))
						sb.Append(" category=\"" + XmlEncode(category) + "\"");
					if (!string.IsNullOrEmpty(genre))
						sb.Append(" genre=\"" + XmlEncode(genre) + "\"");
					if (!string.IsNullOrEmpty(participant))
					{
						sb.Append(" participant=\"" + XmlEncode(participant) + "\"");
						sb.Append(" participantkind=\"" + kind.ToString() + "\"");
					}
					sb.AppendLine(">");
					foreach (VSeries s in names)
					{
						// Each series is written with its aggregate block, because
						// WriteXML_VSeries includes it by default.
						sb.AppendLine(WriteXML_VSeries(s));
					}
					sb.AppendLine("</series>");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/series/get", StringComparison.OrdinalIgnoreCase))
				{
					// Twelve characters is the length of "/series/get/". The remaining segment is
					// parsed as a Guid, and an unparsable one becomes Guid.Empty.
					u = u.SafeSubstring(12, u.Length);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					// If the lookup returns null, WriteXML_VSeries yields an empty string and the
					// reply holds only the XML header and footer.
					sb.Append(WriteXML_VSeries(VDatabase.GetSeries(PopGuid(ref u))));
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/medium/count", StringComparison.OrdinalIgnoreCase))
				{
					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<medium count=\"" + VDatabase.CountMediums().ToString() + "\" />");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/medium/list", StringComparison.OrdinalIgnoreCase))
				{
					// Thirteen characters is the length of "/medium/list/"; the parsing and
					// filters match the series list, with the results rendered by
					// WriteXML_VMedium.
					u = u.SafeSubstring(13, u.Length);

					int start = PopInt(ref u, 0);
					int count = PopInt(ref u, 10);
					int total = 0;
					AudienceRating rating = AudienceRatingHelper.Parse(PopStr(ref u, "Not Rated"));

					string category = request.GetArgumentAsString("Category", "");
					string genre = request.GetArgumentAsString("Genre", "");
					string participant = request.GetArgumentAsString("Participant", "");
					ParticipantKind kind = ParticipantKindHelper.Parse(request.GetArgumentAsString("ParticipantKind", ""));
					Participation[] plist = null;
					if (!string.IsNullOrEmpty(participant))
					{
						plist = new Participation[1];
						plist[0] = new Participation(participant, kind);
					}
					string[] stringSearch = null;
					bool? doAnd = true;

					string sortBy = request.GetArgumentAsString("SortBy", "");
					string sortAsc = request.GetArgumentAsString("SortAscending", "");
					bool sortAscending = true;
					if (!sortAsc.IsNullOrReallyEmpty() && sortAsc.Equals("false", StringComparison.OrdinalIgnoreCase))
						sortAscending = false;

					// The arguments go in the same order as for ListSeries, so a new filter must
					// be added to both branches in step.
					System.Collections.Generic.List<VMedium> names = VDatabase.ListMediums(start, count, out total, category, genre, plist, stringSearch, rating, doAnd, sortBy, sortAscending);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.Append("<mediums start=\"" + start.ToString() + "\" count=\"" + count.ToString() +
						"\" total=\"" + total.ToString() + "\" audiencerating=\"" + rating.ToString() + "\"");
					if (!string.IsNullOrEmpty(category))
						sb.Append(" category=\"" + XmlEncode(category) + "\"");
					if (!string.IsNullOrEmpty(genre))
						sb.Append(" genre=\"" + XmlEncode(genre) + "\"");
					if (!string.IsNullOrEmpty(participant))
					{
						sb.Append(" participant=\"" + XmlEncode(participant) + "\"");
						sb.Append(" participantkind=\"" + kind.ToString() + "\"");
					}
					sb.AppendLine(">");
					foreach (VMedium p in names)
					{
						sb.AppendLine(WriteXML_VMedium(p));
					}
					sb.AppendLine("</mediums>");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/medium/get", StringComparison.OrdinalIgnoreCase))
				{
					// Twelve characters is the length of "/medium/get/"; a missing medium gives a
					// header-and-footer-only reply, as for series.
					u = u.SafeSubstring(12, u.Length);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.Append(WriteXML_VMedium(VDatabase.GetMedium(PopGuid(ref u))));
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/medium/findfromprogram", StringComparison.OrdinalIgnoreCase))
				{
					// Twenty-four characters is the length of "/medium/findfromprogram/". The Guid
					// here identifies a program, and the reply describes the medium that holds it.
					u = u.SafeSubstring(24, u.Length);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.Append(WriteXML_VMedium(VDatabase.FindMediumFromProgram(PopGuid(ref u))));
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/program/count", StringComparison.OrdinalIgnoreCase))
				{
					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.AppendLine("<program count=\"" + VDatabase.CountPrograms().ToString() + "\" />");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/program/list", StringComparison.OrdinalIgnoreCase))
				{
					// Fourteen characters is the length of "/program/list/". Programs accept one
					// extra filter, the Series query argument.
					u = u.SafeSubstring(14, u.Length);

					int start = PopInt(ref u, 0);
					int count = PopInt(ref u, 10);
					int total = 0;
					AudienceRating rating = AudienceRatingHelper.Parse(PopStr(ref u, "Not Rated"));

					string category = request.GetArgumentAsString("Category", "");
					string genre = request.GetArgumentAsString("Genre", "");
					string participant = request.GetArgumentAsString("Participant", "");
					ParticipantKind kind = ParticipantKindHelper.Parse(request.GetArgumentAsString("ParticipantKind", ""));
					Participation[] plist = null;
					if (!string.IsNullOrEmpty(participant))
					{
						plist = new Participation[1];
						plist[0] = new Participation(participant, kind);
					}

					// Guid.Empty is the fallback when no usable series Guid is given.
					Guid series = Guid.Empty;
					try
					{
						// The Guid constructor throws on an empty or malformed string, and the
						// empty catch keeps Guid.Empty. A bad Series value therefore does not fail
						// the request.
						series = new Guid(request.GetArgumentAsString("Series", ""));
					}
					catch{}

					string[] stringSearch = null;
					bool? doAnd = true;

					string sortBy = request.GetArgumentAsString("SortBy", "");
					string sortAsc = request.GetArgumentAsString("SortAscending", "");
					bool sortAscending = true;
					if (!sortAsc.IsNullOrReallyEmpty() && sortAsc.Equals("false", StringComparison.OrdinalIgnoreCase))
						sortAscending = false;

					// The series Guid sits between the text search and the rating, which is the
					// one difference from the series and medium list calls.
					System.Collections.Generic.List<VProgram> names = VDatabase.ListPrograms(start, count, out total, category, genre, plist, stringSearch, series, rating, doAnd, sortBy, sortAscending);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.Append("<programs start=\"" + start.ToString() + "\" count=\"" + count.ToString() +
						"\" total=\"" + total.ToString() + "\" audiencerating=\"" + rating.ToString() + "\"");
					if (!string.IsNullOrEmpty(category))
						sb.Append(" category=\"" + XmlEncode(category) + "\"");
					if (!string.IsNullOrEmpty(genre))
						sb.Append(" genre=\"" + XmlEncode(genre) + "\"");
					if (!string.IsNullOrEmpty(participant))
					{
						sb.Append(" participant=\"" + XmlEncode(participant) + "\"");
						sb.Append(" participantkind=\"" + kind.ToString() + "\"");
					}
					sb.AppendLine(">");
					foreach (VProgram p in names)
					{
						sb.AppendLine(WriteXML_VProgram(p));
					}
					sb.AppendLine("</programs>");
					sb.Append(HttpTool.XMLPageFooter());
				}
				if (u.StartsWith("/program/get", StringComparison.OrdinalIgnoreCase))
				{
					// Thirteen characters is the length of "/program/get/".
					u = u.SafeSubstring(13, u.Length);

					response.ContentType = "text/xml";
					sb.Append(HttpTool.XMLPageHeader());
					sb.Append(WriteXML_VProgram(VDatabase.GetProgram(PopGuid(ref u))));
					sb.Append(HttpTool.XMLPageFooter());
				}
			}
			else if (uri.StartsWith(BASEPATH + "/version", StringComparison.OrdinalIgnoreCase))
			{
				// A failure to read the version is reported in the body as "Error: " plus the
				// message; this branch leaves the response code untouched.
				try
				{
					AssemblyTool assTool = new AssemblyTool();
					sb.Append(assTool.Version);
				}
				catch (Exception ex)
				{
					sb.Append("Error: " + ex.Message);
				}
			}
			else if (uri.StartsWith(BASEPATH + "/help", StringComparison.OrdinalIgnoreCase))
			{
				// The help reply is an HTML page, and unlike the XML branches it does not set a
				// content type here.
				sb.Append(HttpTool.PageHeader());
				sb.Append(HttpTool.PageMenu(HttpTool.HttpPageIdentifier.Unknown, ""));

				sb.Append("<hr><b>API Help</b><p />");

				sb.Append(Page_Help());

				sb.Append(HttpTool.PageFooter());
			}
			else
			{
				// Any URI matching none of the prefixes above gets the same help page. An unknown
				// path under BASEPATH_VIDEO does not, because that branch was already taken and
				// simply returns an empty body.
				sb.Append(HttpTool.PageHeader());
				sb.Append(HttpTool.PageMenu(HttpTool.HttpPageIdentifier.Unknown, ""));

				sb.Append("<hr><b>API Help</b><p />");

				sb.Append(Page_Help());

				sb.Append(HttpTool.PageFooter());
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the help page as an HTML fragment from string constants and the network port
		/// constants alone. It needs no instance state, which is why it is static.
		/// </summary>
		public static string Page_Help()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("To retrieve metadata or control system components, make HTTP requests to the ");
			// The port shown is the constant's value, so the text follows any change to the
			// server's configured HTTP port constant.
			sb.Append("server's TCP port (generally " + NetworkConstants.NETPORT_AKEMI_SERVER_HTTP + ").</p>");

			sb.Append("Transactions have the following characteristics:<ul>");
			sb.Append("<li>Requests are HTTP GET Requests</li>");
			sb.Append("<li>Responses are HTTP Responses</li>");
			sb.Append("<li>Responses may contain no user data, plain text data or XML. This is request dependent.</li>");
			sb.Append ("<li>XML responses may be partial. (i.e. A partial list of results, where additional requests are required to retrieve more data)</li>");
			sb.Append("</ul>");

			// The "[swSerialNo]" placeholder in the player URLs below stands for the serial number
			// that Process splits off at the first slash.
			sb.Append("In examples below, replace \"[swSerialNo]\" with the target player's serial number.</p>");

			sb.Append("<br>");
			// "API" Functions
			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><th>URL</th>");
			sb.Append(" <th>Operation</th></tr>");

			sb.Append(" <tr><td><A href=\"/ams/akemi/api/version\" target=\"_blank\">/ams/akemi/api/version</A></td>");
			sb.Append(" <td>Returns the 'version' of the component</td></tr>");

			sb.Append(" <tr><td>/ams/akemi/api/help</td>");
			sb.Append(" <td>Return this 'help' page</td></tr>");

			sb.Append(" <tr><td>/ams/akemi/api/media/...</td>");
			sb.Append(" <td>Address the command to the server for metadata retrieval</td></tr>");

			// The player path is built from BASEPATH_PLAYER, so it tracks that constant, unlike
			// the hard-coded version and help links above.
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/...</td>");
			sb.Append(" <td>Address the command to a player specified by the software serial number</td></tr>");

			sb.Append("</table>");

			// Metadata Functions
			sb.Append("<H3>Server Metadata</H3>");
			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><th>URL</th>");
			sb.Append(" <th>Operation</th></tr>");

			// Each count link points at a path that Process answers with a single element carrying
			// a count attribute.
			sb.Append(" <tr><td><A Href=\"" + BASEPATH_VIDEO + "/genre/count\">" + BASEPATH_VIDEO + "/genre/count</A></td>");
			sb.Append(" <td>Return the number of genres available in the system</td></tr>");

			sb.Append(" <tr><td><A Href=\"" + BASEPATH_VIDEO + "/category/count\">" + BASEPATH_VIDEO + "/category/count</A></td>");
			sb.Append(" <td>Return the number of categories available in the system</td></tr>");

			sb.Append(" <tr><td><A Href=\"" + BASEPATH_VIDEO + "/participant/count\">" + BASEPATH_VIDEO + "/participant/count</A></td>");
			sb.Append(" <td>Return the number of participants available in the system</td></tr>");

			sb.Append(" <tr><td><A Href=\"" + BASEPATH_VIDEO + "/series/count\">" + BASEPATH_VIDEO + "/series/count</A></td>");
			sb.Append(" <td>Return the number of series available in the system</td></tr>");

			sb.Append(" <tr><td><A Href=\"" + BASEPATH_VIDEO + "/medium/count\">" + BASEPATH_VIDEO + "/medium/count</A></td>");
			sb.Append(" <td>Return the number of mediums available in the system</td></tr>");

			sb.Append(" <tr><td><A Href=\"" + BASEPATH_VIDEO + "/program/count\">" + BASEPATH_VIDEO + "/program/count</A></td>");
			sb.Append(" <td>Return the number of programs available in the system</td></tr>");

			sb.Append("</table><p />");

			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><th>URL</th>");
			sb.Append(" <th>Operation</th></tr>");

			sb.Append(" <tr><td>/ams/akemi/api/player/list</td>");
			sb.Append(" <td>Return a list of players the server knows about.<br><font size=\"-1\">");
			sb.Append(" <A Href=\"/ams/akemi/api/player/list\">Example</A>");
			sb.Append(" </font></td></tr>");

			// The bracketed segments are read in this order by PopInt, PopInt and PopStr; leaving
			// them out gives start 0, count 10 and the "Not Rated" rating.
			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/<br>genre/list/[start]/[count]/[rating]</td>");
			sb.Append(" <td>Return a list of genres<br><font size=\"-1\">");
			sb.Append(" [start] = zero based index of list entry<br>");
			sb.Append(" [count] = maximum number of entries to return<br>");
			sb.Append(" [rating] = filter to limit list<br>");
			sb.Append(" <A Href=\"" + BASEPATH_VIDEO + "/genre/list/0/1\">Example</A>");
			sb.Append(" </font></td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/<br>category/list/[start]/[count]/[rating]</td>");
			sb.Append(" <td>Return a list of categories<br><font size=\"-1\">");
			sb.Append(" [start] = zero based index of list entry<br>");
			sb.Append(" [count] = maximum number of entries to return<br>");
			sb.Append(" [rating] = filter to limit list<br>");
			sb.Append(" <A Href=\"" + BASEPATH_VIDEO + "/category/list/0/1\">Example</A>");
			sb.Append(" </font></td></tr>");

			// The fourth segment, kind, is read only by the participant list.
			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/<br>participant/list/[start]/[count]/[rating]/[kind]</td>");
			sb.Append(" <td>Return a list of participants<br><font size=\"-1\">");
			sb.Append(" [start] = zero based index of list entry<br>");
			sb.Append(" [count] = maximum number of entries to return<br>");
			sb.Append(" [rating] = filter to limit list<br>");
			sb.Append(" [kind] = the type of participant (i.e. Actor, Director)<br>");
			sb.Append(" <A Href=\"" + BASEPATH_VIDEO + "/participant/list/0/1\">Example</A>");

			// The query-argument names shown here are the ones Process reads with
			// GetArgumentAsString.
			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/<br>series/list/[start]/[count]/[rating]<br>?Genre=[genre]&Category=[category]<br>&Participant=[participant]&ParticipantKind=[kind]</td>");
			sb.Append(" <td>Return a list of series<br><font size=\"-1\">");
			sb.Append(" [start] = zero based index of list entry<br>");
			sb.Append(" [count] = maximum number of entries to return<br>");
			sb.Append(" [rating] = filter to limit list<br>");
			sb.Append(" [genre] = filter to limit list by genre<br>");
			sb.Append(" [category] = filter to limit list by category<br>");
			sb.Append(" [participant] = filter to limit list by participant<br>");
			sb.Append(" [participantkind] = filter to limit participant to a kind<br>");
			sb.Append(" <A Href=\"" + BASEPATH_VIDEO + "/series/list/0/1\">Example</A>");

			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/<br>medium/list/[start]/[count]/[rating]<br>?Genre=[genre]&Category=[category]<br>&Participant=[participant]&ParticipantKind=[kind]</td>");
			sb.Append(" <td>Return a list of mediums<br><font size=\"-1\">");
			sb.Append(" [start] = zero based index of list entry<br>");
			sb.Append(" [count] = maximum number of entries to return<br>");
			sb.Append(" [rating] = filter to limit list<br>");
			sb.Append(" [genre] = filter to limit list by genre<br>");
			sb.Append(" [category] = filter to limit list by category<br>");
			sb.Append(" [participant] = filter to limit list by participant<br>");
			sb.Append(" [participantkind] = filter to limit participant to a kind<br>");
			sb.Append(" <A Href=\"" + BASEPATH_VIDEO + "/medium/list/0/1\">Example</A>");

			// Series is the extra program filter; it must be a Guid string, or it is silently
			// ignored.
			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/<br>program/list/[start]/[count]/[rating]<br>?Series=[guid]&Genre=[genre]&Category=[category]<br>&Participant=[participant]&ParticipantKind=[kind]</td>");
			sb.Append(" <td>Return a list of programs<br><font size=\"-1\">");
			sb.Append(" [start] = zero based index of list entry<br>");
			sb.Append(" [count] = maximum number of entries to return<br>");
			sb.Append(" [rating] = filter to limit list<br>");
			sb.Append(" [series] = filter to limit list by a series<br>");
			sb.Append(" [genre] = filter to limit list by genre<br>");
			sb.Append(" [category] = filter to limit list by category<br>");
			sb.Append(" [participant] = filter to limit list by participant<br>");
			sb.Append(" [participantkind] = filter to limit participant to a kind<br>");
			sb.Append(" <A Href=\"" + BASEPATH_VIDEO + "/program/list/0/1\">Example</A>");

			sb.Append("</table><p />");

			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><th>URL</th>");
			sb.Append(" <th>Operation</th></tr>");

			// The get and findfromprogram paths take a single Guid segment, parsed by PopGuid.
			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/series/get/[guid]</td>");
			sb.Append(" <td>Return the details of the series specified by [guid]</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/medium/get/[guid]</td>");
			sb.Append(" <td>Return the details of the medium specified by [guid]</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/medium/findfromprogram/[guid]</td>");
			sb.Append(" <td>Return the details of the medium specified by a program's [guid]</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_VIDEO + "/program/get/[guid]</td>");
			sb.Append(" <td>Return the details of the program specified by [guid]</td></tr>");

			sb.Append(" <tr><td>/ams/akemi/api/media/video/art/[art]</td>");
			sb.Append(" <td>Return the cover art by 'art' ID (from metadata)</td></tr>");

			sb.Append("</table><p />");

			// Control Functions
			sb.Append("<H3>Player Control</H3>");
			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><th>URL</th>");
			sb.Append(" <th>Operation</th></tr>");

			// Everything after the serial number in these control paths is forwarded unchanged to
			// the player by PlayerSet, since none of them starts with "/status/".
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/menu</td>");
			sb.Append(" <td>Go to the player's menu</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/enter</td>");
			sb.Append(" <td>Select the current item</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/cancel</td>");
			sb.Append(" <td>Cancel the current item</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/up</td>");
			sb.Append(" <td>Move up</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/down</td>");
			sb.Append(" <td>Move down</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/left</td>");
			sb.Append(" <td>Move left</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/right</td>");
			sb.Append(" <td>Move right</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/pageup</td>");
			sb.Append(" <td>Move one page up</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/cursor/set/pagedown</td>");
			sb.Append(" <td>Move one page down</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/play</td>");
			sb.Append(" <td>Set the player's transport to play</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/pause</td>");
			sb.Append(" <td>Set the player's transport to pause</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/stop</td>");
			sb.Append(" <td>Set the player's transport to stop</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/record</td>");
			sb.Append(" <td>Set the player's transport to record</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/previous</td>");
			sb.Append(" <td>Set the player's transport to previous</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/rewind</td>");
			sb.Append(" <td>Set the player's transport to rewind (more)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/fastforward</td>");
			sb.Append(" <td>Set the player's transport to fast forward (more)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/transport/set/next</td>");
			sb.Append(" <td>Set the player's transport to next</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/audio/set/next</td>");
			sb.Append(" <td>Go to the next available audio stream</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/subpicture/set/next</td>");
			sb.Append(" <td>Go to the next available subpicture stream</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/subpicture/toggle_onoff</td>");
			sb.Append(" <td>Only for 4K engine, toggle subpicture on and off</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/action/detail/toggle</td>");
			sb.Append(" <td>Toggle the player's detail dialog</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/action/filter/toggle</td>");
			sb.Append(" <td>Open the player's filter dialog</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/action/sort/toggle</td>");
			sb.Append(" <td>Open the player's sort dialog</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/action/letterjump/toggle</td>");
			sb.Append(" <td>Open the player's Jump by Letter dialog</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/action/disc/toggle</td>");
			sb.Append(" <td>Open the player's disc dialog</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/action/shutdown</td>");
			sb.Append(" <td>Shut down the player</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/action/reboot</td>");
			sb.Append(" <td>Reboot the player</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			// The audio setting id or name travels to the player as part of the forwarded path;
			// this server does not interpret it.
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/config/set/audio/[id or name]</td>");
			sb.Append(" <td>Switch audio settings to the ID (#) or Name specified</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			// The key replaces the final path segment and is likewise passed straight through to
			// the player.
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/keypress/?</td>");
			sb.Append(" <td>Send this key (replace ?) to the player (A-Z, 0-9)</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td colspan=\"2\">There are two things that can be done directly to media: Selection and Playback.<br>");
			sb.Append("     Selection navigates the user interface to the appropriate media.<br>");
			sb.Append("     Playback begins playing the media immediately.");
			sb.Append(" </td>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/select/series/[guid]</td>");
			sb.Append(" <td>Select the Series specified by [guid]</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/select/program/[guid]</td>");
			sb.Append(" <td>Select the Program specified by [guid]</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/open/series/[guid]</td>");
			sb.Append(" <td>\"Open\" the Series specified by [guid]</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/open/program/[guid]</td>");
			sb.Append(" <td>\"Open\" the Program specified by [guid]</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/play/disc/medium/[guid]</td>");
			sb.Append(" <td>Play the Medium specified by [guid] at it's menu</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/play/movie/medium/[guid]</td>");
			sb.Append(" <td>Play the Medium specified by [guid] at it's start</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/play/disc/program/[guid]</td>");
			sb.Append(" <td>Play the Program specified by [guid] at it's menu</td></tr>");

			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/control/video/play/movie/program/[guid]</td>");
			sb.Append(" <td>Play the Program specified by [guid] at it's start</td></tr>");

			sb.Append(" <tr><td colspan=\"2\"><b>Note:</b> The \"[guid]\" must be replaced with the GUID if the media in question.<br>");
			sb.Append(" <b>Note:</b> To select, open or play a Program, the Series must already be \"opened\".</td>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td colspan=\"2\"><font size=\"-1\"><b>Note:</b> Commands may be ignored if inappropriate for the player's current state.</font></td>");
			sb.Append("</table>");

			sb.Append("<H3>Player Status</H3>");
			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><th>URL</th>");
			sb.Append(" <th>Operation</th></tr>");

			// These status paths are answered by PlayerGet from the cached status, without
			// contacting the player.
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/mode</td>");
			sb.Append(" <td>Returns the player's media mode (Audio, Image, Video, PlexMC)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/transport/state</td>");
			sb.Append(" <td>Returns the player's transport state (i.e. Play, Pause, Stop)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/transport/speed</td>");
			sb.Append(" <td>Returns the player's transport speed (i.e. 2.0, -4.0, etc.)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/position</td>");
			sb.Append(" <td>Returns the player's media position (in seconds)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/duration</td>");
			sb.Append(" <td>Returns the player's media duration (in seconds)</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/selected/series</td>");
			sb.Append(" <td>Returns the player's selected video series Guid</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/selected/series/title</td>");
			sb.Append(" <td>Returns the player's selected video series Title</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/selected/program</td>");
			sb.Append(" <td>Returns the player's selected video program Guid</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/selected/program/title</td>");
			sb.Append(" <td>Returns the player's selected video program Title</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/playing/medium</td>");
			sb.Append(" <td>Returns the player's selected video medium Guid</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/playing/medium/title</td>");
			sb.Append(" <td>Returns the player's selected video medium Title</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/title</td>");
			sb.Append(" <td>Returns the player's selected video's Title (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/title/count</td>");
			sb.Append(" <td>Returns the player's selected video's Title count (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/chapter</td>");
			sb.Append(" <td>Returns the player's selected video's Chapter (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/chapter/count</td>");
			sb.Append(" <td>Returns the player's selected video's Chapter count (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/audio</td>");
			sb.Append(" <td>Returns the player's selected video's Audio (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/audio/count</td>");
			sb.Append(" <td>Returns the player's selected video's Audio count (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/audio/language</td>");
			sb.Append(" <td>Returns the player's selected video's Audio language (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/subpicture</td>");
			sb.Append(" <td>Returns the player's selected video's Subpicture (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/subpicture/count</td>");
			sb.Append(" <td>Returns the player's selected video's Subpicture count (i.e. DVD)</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/subpicture/language</td>");
			sb.Append(" <td>Returns the player's selected video's Subpicture language (i.e. DVD)</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			// The bare rip path returns the Ripping flag; the title and progress paths return the
			// import details.
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/rip</td>");
			sb.Append(" <td>Returns True if the player is importing, or False otherwise</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/rip/title</td>");
			sb.Append(" <td>Returns the title of the disc being imported</td></tr>");
			sb.Append(" <tr><td>" + BASEPATH_PLAYER + "/[swSerialNo]/status/rip/progress</td>");
			sb.Append(" <td>Returns the percent of progress of the current import</td></tr>");

			sb.Append(" <tr><td colspan=\"2\">&nbsp</td>");
			sb.Append(" <tr><td colspan=\"2\"><font size=\"-1\"><b>Note:</b> Some commands may be ignored if inappropriate for the player's current mode or state.</font></td>");
			sb.Append("</table>");

			sb.Append("<H3>Player Feedback</H3>");
			// The feedback port comes from a separate constant from the HTTP port mentioned at the
			// top of the page.
			sb.Append("For direct notification of system events, connect to the server's TCP port ");
			sb.Append("(generally " + NetworkConstants.NETPORT_AKEMI_SERVER_TCP + ").<br>The server ");
			sb.Append("will send ASCII plain text messages to any connected client as events occur.<p>");
			sb.Append("Messages have the following characteristics:<ul>");
			sb.Append("<li>ASCII plain text data</li>");
			sb.Append("<li>Terminated with CRLF pair (0x0D 0x0A)</li>");
			sb.Append("<li>Indicates source of event (\"Server\" or Player's software serial number)</li>");
			sb.Append("<li>Indicates \"Property\" that has changed (i.e. Mode)</li>");
			sb.Append("<li>Indicates new value of the property (i.e. Video)</li>");
			sb.Append("</ul>");
			sb.Append("The format is as follows: [source]/[property]=[value]<p />");

			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><td>[source]</td><td>The source of the event (\"Server\" or the software serial number of a player</td></tr>");
			sb.Append(" <tr><td>[property]</td><td>The identifier of a property.<br>");
			sb.Append(" <font size=\"-1\">Generally these are the same as the unique part of the status request url for the property</font></td></tr>");
			sb.Append(" <tr><td>[value]</td><td>The new value the property has taken.</td></tr>");
			sb.Append("</table>");

			sb.Append("<H3>Direct Player Control</H3>");
			sb.Append("Alternativly, a player can be controlled directly (as opposed to through the ");
			sb.Append("server) by sending commands directly to it on TCP port ");
			// The player's direct port is the same constant PlayerSet uses when it forwards
			// commands.
			sb.Append(NetworkConstants.NETPORT_LANDAREX_PLAYER_HTTP);
			sb.Append(".</br> This requires the player to have a static IP address for reliability.</p>");
			sb.Append("<table border=\"1\">");
			sb.Append(" <tr><th>URL</th>");
			sb.Append(" <th>Operation</th></tr>");

			sb.Append(" <tr><td>/ams/landarex/api/...</td>");
			sb.Append(" <td>Address the command to a player directly</td></tr>");
			sb.Append("</table>");

			return sb.ToString();
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Consumes the first slash-separated segment of url and returns it as an int. The value is
		/// defaultValue when the segment does not parse. "5/20/G" returns 5 and leaves "20/G";
		/// "abc/20" returns the default and leaves "20".
		/// </summary>
		private static int PopInt(ref string url, int defaultValue = 0)
		{
			int retVal = defaultValue;

			int p = url.IndexOf('/');

			// A slash at index 0 also lands in the else branch. There the whole string, slash
			// included, fails to parse, so "/5" yields the default and empties url.
			if (p > 0)
			{
				try
				{
					// int.Parse throws on empty, non-numeric or out-of-range text, and the empty
					// catch turns all of these into the default.
					retVal = int.Parse(url.SafeSubstring(0, p));
				}
				catch {}

				// Keeps only what follows the first slash, so the next Pop call starts at the
				// following segment.
				url = url.SafeSubstring(url.IndexOf('/') + 1, url.Length);
			}
			else
			{
				try
				{
					retVal = int.Parse(url);
				}
				catch {}

				// The last segment has been used, so url is emptied and any further Pop calls
				// return their defaults.
				url = "";
			}

			return retVal;
		}

		/// <summary>
		/// Consumes the first segment like PopInt but returns it as text. An empty segment yields
		/// defaultValue: "/Actor" has its slash at index 0, so the whole string is taken, while ""
		/// returns the default.
		/// </summary>
		private static string PopStr(ref string url, string defaultValue = "")
		{
			string retVal = defaultValue;

			int p = url.IndexOf('/');

			if (p > 0)
			{
				retVal = url.SafeSubstring(0, p);

				url = url.SafeSubstring(url.IndexOf('/') + 1, url.Length);
			}
			else
			{
				retVal = url;

				url = "";
			}

			// Also covers "//": a slash at index 0 goes to the else branch, so the result would be
			// the raw "/" text, and only a truly empty segment falls back to the default.
			if (string.IsNullOrEmpty(retVal))
				retVal = defaultValue;

			return retVal;
		}

		/// <summary>
		/// Consumes the first segment as a Guid. It returns Guid.Empty when the segment is missing
		/// or malformed, and the callers pass that value on to the database lookups.
		/// </summary>
		private static Guid PopGuid(ref string url)
		{
			Guid retVal = Guid.Empty;

			int p = url.IndexOf('/');

			if (p > 0)
			{
				try
				{
					// The Guid constructor accepts the usual formats, such as 32 hex digits with
					// or without hyphens and braces; anything else throws and is swallowed.
					retVal = new Guid(url.SafeSubstring(0, p));
				}
				catch {}

				url = url.SafeSubstring(url.IndexOf('/') + 1, url.Length);
			}
			else
			{
				try
				{
					retVal = new Guid(url);
				}
				catch {}

				url = "";
			}

			return retVal;
		}

		/// <summary>
		/// Escapes the five XML special characters so text can go inside element content or
		/// double-quoted attributes. Null, and whatever IsNullOrReallyEmpty treats as empty, become
		/// an empty string.
		/// </summary>
		private static string XmlEncode(string str)
		{
			if (str == null)
				return "";

			if (str.IsNullOrReallyEmpty())
				return "";

			// The ampersand must be replaced first; otherwise the "&" inside "&lt;" and the other
			// entities would be escaped again. "a<b & c" becomes "a&lt;b &amp; c".
			str = str.Replace("&", "&amp;");
			str = str.Replace("<", "&lt;");
			str = str.Replace(">", "&gt;");
			str = str.Replace("\"", "&quot;");
			str = str.Replace("'", "&apos;");

			return str;
		}

		/// <summary>
		/// Renders a program aggregate as an aggregate element with its summary values as
		/// attributes and optional genre, category and actor child lists. Null gives an empty
		/// string, so the caller's output simply has no aggregate.
		/// </summary>
		private static string WriteXML_Aggregate(VProgramAggregateInformation aggregate)
		{
			if (aggregate == null)
				return "";

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("<aggregate");
			sb.Append(" audiencerating=\"" + aggregate.AudienceRating.ToString() + "\"");
			sb.Append(" useraudiencerating=\"" + aggregate.AudienceRatingUser.ToString() + "\"");
			sb.Append(" episodecount=\"" + aggregate.EpisodeCount.ToString() + "\"");
			sb.Append(" programcount=\"" + aggregate.ProgramCount.ToString() + "\"");
			// ReleaseDate and RunningTime use their own ToString, so their text format depends on
			// those types.
			sb.Append(" releasedate=\"" + aggregate.ReleaseDate.ToString() + "\"");
			sb.Append(" runningtime=\"" + aggregate.RunningTime.ToString() + "\"");
			sb.Append(" seasons=\"" + aggregate.SeasonsAsString + "\"");
			sb.Append(" aspectratio=\"" + aggregate.VideoAspectRatio.ToString() + "\"");
			// DateTime.MinValue marks "never played", and the attribute is left out in that case.
			// In the custom format, "/" and ":" are the current culture's date and time
			// separators.
			if (aggregate.LastPlayedOn > DateTime.MinValue)
				sb.Append(" lastplayedon=\"" + aggregate.LastPlayedOn.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			sb.Append(">");

			// Empty or null lists produce no wrapper element, so a client must treat a missing
			// element as an empty list.
			if (aggregate.GenresCommon != null && aggregate.GenresCommon.Count > 0)
			{
				sb.AppendLine("<genres>");
				foreach (string g in aggregate.GenresCommon)
				{
					sb.AppendLine("<genre>" + XmlEncode(g) + "</genre>");
				}
				sb.AppendLine("</genres>");
			}

			if (aggregate.CategoriesCommon != null && aggregate.CategoriesCommon.Count > 0)
			{
				sb.AppendLine("<categories>");
				foreach (string c in aggregate.CategoriesCommon)
				{
					sb.AppendLine("<category>" + XmlEncode(c) + "</category>");
				}
				sb.AppendLine("</categories>");
			}

			if (aggregate.ActorsCommon != null && aggregate.ActorsCommon.Count > 0)
			{
				sb.AppendLine("<actors>");
				foreach (Participant a in aggregate.ActorsCommon)
				{
					sb.AppendLine("<actor display=\"" + XmlEncode(a.Display) + "\">" + XmlEncode(a.Name) + "</actor>");
				}
				sb.AppendLine("</actors>");
			}

			sb.AppendLine("</aggregate>");

			return sb.ToString();
		}

		/// <summary>
		/// Writes one series element with identity, timestamps and visibility as attributes, then a
		/// description element and, by default, the aggregate. A null series gives an empty string.
		/// </summary>
		private static string WriteXML_VSeries(VSeries series, bool includeAggregate = true)
		{
			if (series == null)
				return "";

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("<series");
			sb.Append(" guid=\"" + series.Guid.ToString() + "\"");
			sb.Append(" title=\"" + XmlEncode(series.Title) + "\"");
			sb.Append(" display=\"" + XmlEncode(series.TitleDisplay) + "\"");
			// The art value is the key a client would use to fetch cover art; it is written
			// without escaping.
			sb.Append(" art=\"" + series.ArtMD5 + "\"");
			// Created is always written. Edited and Expires are written only when later than
			// DateTime.MinValue, which stands for "not set".
			sb.Append(" created=\"" + series.Created.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (series.Edited > DateTime.MinValue)
				sb.Append(" edited=\"" + series.Edited.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (series.Expires > DateTime.MinValue)
				sb.Append(" expires=\"" + series.Expires.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			// VDBID appears only when positive, so zero or negative ids are omitted.
			if (series.VDBID > 0)
				sb.Append(" VDBID=\"" + series.VDBID.ToString() + "\"");
			if (series.Visible)
				sb.Append(" visible=\"true\"");
			else
				sb.Append(" visible=\"false\"");
			sb.AppendLine(">");

			// The description text sits on its own line between the tags after escaping, so a
			// client may see surrounding newlines in the element text.
			sb.AppendLine("<description source=\"" + XmlEncode(series.DescriptionSource) + "\">");
			sb.AppendLine(XmlEncode(series.Description));
			sb.Append("</description>");

			// The aggregate follows the description directly, inside the series element.
			if (includeAggregate)
				sb.Append(WriteXML_Aggregate(series.Aggregate));

			sb.AppendLine("</series>");

			return sb.ToString();
		}

		/// <summary>
		/// Writes one medium element. It has the same common attributes as a series, plus kind and
		/// the optional disc details, then the lists of program Guids and disc identifiers and, by
		/// default, the aggregate.
		/// </summary>
		private static string WriteXML_VMedium(VMedium medium, bool includeAggregate = true)
		{
			if (medium == null)
				return "";

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("<medium");
			sb.Append(" guid=\"" + medium.Guid.ToString() + "\"");
			sb.Append(" title=\"" + XmlEncode(medium.Title) + "\"");
			sb.Append(" display=\"" + XmlEncode(medium.TitleDisplay) + "\"");
			sb.Append(" art=\"" + medium.ArtMD5 + "\"");
			sb.Append(" created=\"" + medium.Created.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (medium.Edited > DateTime.MinValue)
				sb.Append(" edited=\"" + medium.Edited.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (medium.Expires > DateTime.MinValue)
				sb.Append(" expires=\"" + medium.Expires.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (medium.VDBID > 0)
				sb.Append(" VDBID=\"" + medium.VDBID.ToString() + "\"");
			if (medium.Visible)
				sb.Append(" visible=\"true\"");
			else
				sb.Append(" visible=\"false\"");
			// Kind is always written; regions, disc number, side, disc count and MIME type appear
			// only when set or positive.
			sb.Append(" kind=\"" + medium.Kind.ToString() + "\"");
			if (!string.IsNullOrEmpty(medium.RegionIDs))
				sb.Append(" regions=\"" + medium.RegionIDs + "\"");
			if (medium.DiscNumber > 0)
				sb.Append(" discnumber=\"" + medium.DiscNumber.ToString() + "\"");
			if (!string.IsNullOrEmpty(medium.DiscSide))
				sb.Append(" discside=\"" + medium.DiscSide + "\"");
			if (medium.DiscCount > 0)
				sb.Append(" disccount=\"" + medium.DiscCount.ToString() + "\"");
			if (!string.IsNullOrEmpty(medium.MimeType))
				sb.Append(" mimetype=\"" + XmlEncode(medium.MimeType) + "\"");
			sb.AppendLine(">");

			// Program Guids are written as plain guid elements and can be fetched one by one
			// through the program get path.
			if (medium.Programs != null && medium.Programs.Count > 0)
			{
				sb.AppendLine("<programs>");
				foreach (Guid g in medium.Programs)
				{
					sb.AppendLine("<guid>" + g.ToString() + "</guid>");
				}
				sb.AppendLine("</programs>");
			}

			if (medium.DiscIDs != null && medium.DiscIDs.Count > 0)
			{
				sb.AppendLine("<ids>");
				foreach (DiscIdentifier id in medium.DiscIDs)
				{
					// Each disc identifier carries its kind as an attribute and its identifier as
					// element text.
					sb.AppendLine("<id kind=\"" + id.Kind.ToString() + "\">" + id.Identifier + "</id>");
				}
				sb.AppendLine("</ids>");
			}

			if (includeAggregate)
				sb.Append(WriteXML_Aggregate(medium.Aggregate));

			sb.AppendLine("</medium>");

			return sb.ToString();
		}

		/// <summary>
		/// Writes one program element with its full attribute set, then ranked genre, category and
		/// participant lists and the plot summary. Programs have no aggregate block; a null program
		/// gives an empty string.
		/// </summary>
		private static string WriteXML_VProgram(VProgram program)
		{
			if (program == null)
				return "";

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("<program");
			sb.Append(" guid=\"" + program.Guid.ToString() + "\"");
			// The title attribute carries TitleSort, while display carries TitleDisplay.
			sb.Append(" title=\"" + XmlEncode(program.TitleSort) + "\"");
			sb.Append(" display=\"" + XmlEncode(program.TitleDisplay) + "\"");
			if (!string.IsNullOrEmpty(program.TitleCutName))
				sb.Append(" cutname=\"" + XmlEncode(program.TitleCutName) + "\"");
			sb.Append(" art=\"" + program.ArtMD5 + "\"");
			sb.Append(" created=\"" + program.Created.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (program.Edited > DateTime.MinValue)
				sb.Append(" edited=\"" + program.Edited.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (program.Expires > DateTime.MinValue)
				sb.Append(" expires=\"" + program.Expires.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
			if (program.VDBID > 0)
				sb.Append(" VDBID=\"" + program.VDBID.ToString() + "\"");
			if (program.Visible)
				sb.Append(" visible=\"true\"");
			else
				sb.Append(" visible=\"false\"");
			// Bonus and fourK are written only when true, so their absence means false.
			if (program.Bonus)
				sb.Append(" bonus=\"true\"");
			if (!string.IsNullOrEmpty(program.Studio))
				sb.Append(" studio=\"" + XmlEncode(program.Studio) + "\"");
			sb.Append(" audiencerating=\"" + program.AudienceRating.ToString() + "\"");
			sb.Append(" useraudiencerating=\"" + program.AudienceRatingUser.ToString() + "\"");
			sb.Append(" season=\"" + program.SeasonAsString + "\"");
			sb.Append(" episodes=\"" + program.EpisodeAsString + "\"");
			sb.Append(" releasedate=\"" + program.ReleaseDate.ToString() + "\"");
			sb.Append(" runningtime=\"" + program.RunningTime.ToString() + "\"");
			sb.Append(" videoaspectratio=\"" + program.VideoAspectRatio.ToString() + "\"");
			sb.Append(" discaspectratio=\"" + program.DiscAspectRatio.ToString() + "\"");
			// The series attribute holds the owning series value as text, which a client can pass
			// to the series get path or the Series filter of the program list.
			sb.Append(" series=\"" + XmlEncode(program.Series.ToString()) + "\"");
			if (!string.IsNullOrEmpty(program.MimeType))
				sb.Append(" mimetype=\"" + XmlEncode(program.MimeType) + "\"");
			if (program.Is4K)
				sb.Append(" fourK=\"true\"");
			sb.AppendLine(">");

			if (program.Genres != null && program.Genres.Count > 0)
			{
				sb.AppendLine("<genres>");
				foreach (GenreInSomething s in program.Genres)
				{
					// Rank is written for each genre, category and participant, so a client can
					// order them itself.
					sb.AppendLine("<genre rank=\"" + s.Rank.ToString() + "\">" + XmlEncode(s.Name) + "</genre>");
				}
				sb.AppendLine("</genres>");
			}

			if (program.Categories != null && program.Categories.Count > 0)
			{
				sb.AppendLine("<categories>");
				foreach (CategoryInSomething s in program.Categories)
				{
					sb.AppendLine("<category rank=\"" + s.Rank.ToString() + "\">" + XmlEncode(s.Name) + "</category>");
				}
				sb.AppendLine("</categories>");
			}

			if (program.Participants != null && program.Participants.Count > 0)
			{
				sb.AppendLine("<participants>");
				foreach (ParticipantInSomething p in program.Participants)
				{
					sb.AppendLine("<participant rank=\"" + p.Rank.ToString() + "\" kind=\"" + p.Kind.ToString() + "\" display=\"" + XmlEncode(p.Part.Display) + "\">" + XmlEncode(p.Part.Name) + "</participant>");
				}
				sb.AppendLine("</participants>");
			}

			// The plot summary follows the same layout as the series description: a source
			// attribute and escaped text on its own line.
			sb.AppendLine("<plotsummary source=\"" + XmlEncode(program.PlotSummarySource) + "\">");
			sb.AppendLine(XmlEncode(program.PlotSummary));
			sb.Append("</plotsummary>");

			// AppendLine after the closing tag gives each program its own line when the list
			// branch joins them.
			sb.AppendLine("</program>");

			return sb.ToString();
		}

		#endregion
	}
}
