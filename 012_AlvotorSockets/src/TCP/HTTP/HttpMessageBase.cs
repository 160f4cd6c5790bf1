using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Sockets.TCP.HTTP
{
  /// <summary>
  /// Base HTTP message from which to derrive HTTP client request or server responses
  /// </summary>
  public class HttpMessageBase
  {
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="HttpMessageBase"/> class.
    /// </summary>
    public HttpMessageBase()
    { }
    #endregion

    #region Constant Variables
    /// <summary>
    /// Used to store a more user-friendly time string.
    /// For ex.: "Sun, 06 Nov 1994 08:49:37 GMT"
    /// </summary>
    public static string DATETIMESTAMP = @"ddd, dd MMM yyyy HH:mm:ss \G\M\T";
    #endregion

    #region Private Variables
    /// <summary>
    /// Null until a derived class assigns Client; RemoteAddress reports null while it stays unset.
    /// </summary>
    private TcpClient _client = null;
    private HttpVersion _version = HttpVersion.HTTP0_9;
    /// <summary>
    /// Header names are compared ignoring case, so "content-type" and "Content-Type" address the
    /// same entry and a later set replaces the earlier value.
    /// </summary>
    private Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    #endregion

    #region Properties
    /// <summary>
    /// The TCP client for which the HTTP message is associated with
    /// </summary>
    public TcpClient Client
    {
      get { return _client; }
      protected set { _client = value; }
    }

    /// <summary>
    /// The TCP remote IP address
    /// </summary>
    public IPAddress RemoteAddress
    {
      get
      {
        if (_client == null)
          return null;
        // The cast assumes the socket's remote endpoint is an IPEndPoint, which holds for TCP over
        // IPv4 or IPv6.
        return ((IPEndPoint)_client.Client.RemoteEndPoint).Address;
      }
    }

    /// <summary>
    /// Gets or sets a version of HTTP being used
    /// </summary>
    public HttpVersion Version
    {
      get { return _version; }
      protected set { _version = value; }
    }

    /// <summary>
    /// The Hypertext Transfer Protocol header as a collection of key, value pair
    /// </summary>
    public Dictionary<string, string> Headers
    {
      get { return _headers; }
      protected set { _headers = value; }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Get the value of a header property key as a string type
    /// </summary>
    /// <param name="key">The header property</param>
    /// <param name="defaultValue">The default value if there is no header property defined or in case of error</param>
    /// <returns>The string value of the header property key</returns>
    public string GetHeaderAsString(string key, string defaultValue = "")
    {
      string value;
      // A key that is present but holds a null value returns null here, not defaultValue.
      if (Headers.TryGetValue(key, out value))
        return value;
      return defaultValue;
    }

    /// <summary>
    /// Get the value of a header property key as an integer type
    /// </summary>
    /// <param name="key">The header property</param>
    /// <param name="defaultValue">The default value if there is no header property defined or in case of error</param>
    /// <returns>The integer value of the header property key</returns>
    public int GetHeaderAsInt(string key, int defaultValue = 0)
    {
      string value;
      if (Headers.TryGetValue(key, out value))
      {
        int i = 0;
        // Any value that int.TryParse rejects, such as "12abc" or a number above int.MaxValue,
        // yields defaultValue just as a missing key does.
        if (int.TryParse(value, out i))
          return i;
        return defaultValue;
      }
      return defaultValue;
    }
    #endregion

    #region Helper HTTP Header Properties
    //General Header Fields

    //message-header = field-name ":" [ field-value ]
    //field-name     = token
    //field-value    = *( field-content | LWS )
    //field-content  = <the OCTETs making up the field-value
    //                 and consisting of either *TEXT or combinations
    //                 of token, separators, and quoted-string>

    /// <summary>
    /// Gets or sets which media types acceptable for the requested resource
    /// </summary>
    public string Accept
    {
      get
      {
        if (Headers.ContainsKey("Accept"))
          return Headers["Accept"];
        else
          return "";
      }
      set
      {
        Headers["Accept"] = value;
      }
    }

    /// <summary>
    /// Gets or sets which charactersets are acceptable for the response
    /// </summary>
    public string AcceptCharset
    {
      get
      {
        if (Headers.ContainsKey("Accept-Charset"))
          return Headers["Accept-Charset"];
        else
          return "";
      }
      set
      {
        Headers["Accept-Charset"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the acceptable encodings for the response
    /// </summary>
    public string AcceptEncoding
    {
      get
      {
        if (Headers.ContainsKey("Accept-Encoding"))
          return Headers["Accept-Encoding"];
        else
          return "";
      }
      set
      {
        Headers["Accept-Encoding"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the preferred document languages for the response
    /// </summary>
    public string AcceptLanguage
    {
      get
      {
        if (Headers.ContainsKey("Accept-Language"))
          return Headers["Accept-Language"];
        else
          return "";
      }
      set
      {
        Headers["Accept-Language"] = value;
      }
    }

    /// <summary>
    /// Gets or sets what partial content range types this server supports
    /// </summary>
    public string AcceptRanges
    {
      get
      {
        if (Headers.ContainsKey("Accept-Ranges"))
          return Headers["Accept-Ranges"];
        else
          return "";
      }
      set
      {
        Headers["Accept-Ranges"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the age of the response in seconds (how long ago did server HTTP server generate response)
    /// </summary>
    public long Age
    {
      get
      {
        if (Headers.ContainsKey("Age"))
        {
          int i = 0;
          // The setter accepts a long, but the getter parses as int, so a stored age above
          // int.MaxValue reads back as 0.
          if (int.TryParse(Headers["Age"], out i))
            return i;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        Headers["Age"] = value.ToString();
      }
    }

    /// <summary>
    /// HTTP methods allowed for a URL
    /// </summary>
    /// <remarks>
    /// The "Allow" header field lists the set of methods support by a resource
    /// The purpose of the "Allow" header field is to strictly inform the
    /// recipient of valid methods associated with the resource.
    /// The actual set of allowed methods is defined by the origin server at
    /// the time of each request.
    /// </remarks>
    public string Allow
    {
      get
      {
        if (Headers.ContainsKey("Allow"))
          return Headers["Allow"];
        else
          return "";
      }
      set
      {
        Headers["Allow"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the the client authorization & authentication method
    /// </summary>
    public string Authorization
    {
      get
      {
        if (Headers.ContainsKey("Authorization"))
          return Headers["Authorization"];
        else
          return "";
      }
      set
      {
        Headers["Authorization"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the caching properties on the response
    /// </summary>
    /// <remarks>
    /// <para>
    /// Cache-Control has several options:
    /// </para>
    /// <para>private - all reverse proxies store response but not other
    /// people in ISP's dialup pool</para>
    /// <para>no-cache - dont use anything in cache, perform full request
    /// </para>
    /// <para>no-store - server doesn't store request</para>
    /// <para>no-transform - manipulate or re-encode request</para>
    /// <para>public - reverse proxies should store request</para>
    /// <para>public, must-revalidate, max-age=NNNNN - revalidate request
    /// after some time. the client must send an "If-Modified-Since" and may
    /// send an "If-None-Match" at that point</para>
    /// <para>public, proxy-revalidate, s-max-age=NNNNN - revalidate request
    /// for multiple clients sharing a proxy after some time. the client must
    /// send an "If-Modified-Since" and may send an "If-None-Match" at that
    /// point</para>
    /// </remarks>
    public string CacheControl
    {
      get
      {
        if (Headers.ContainsKey("Cache-Control"))
          return Headers["Cache-Control"];
        else
          return "";
      }
      set
      {
        Headers["Cache-Control"] = value;
      }
    }

    /// <summary>
    /// Gets or sets what type of connection to use
    /// </summary>
    public string Connection
    {
      get
      {
        if (Headers.ContainsKey("Connection"))
          return Headers["Connection"];
        else
          return "";
      }
      set
      {
        Headers["Connection"] = value;
      }
    }

    /// <summary>
    /// Gets or sets how the resource should be transferred. "attachment" prompts the user to save as a file, inline prompts to open
    /// </summary>
    public string ContentDisposition
    {
      get
      {
        // Because the dictionary ignores case, this key matches the "Content-Disposition" entry
        // written by the setter.
        if (Headers.ContainsKey("Content-disposition"))
          return Headers["Content-disposition"];
        else
          return "";
      }
      set
      {
        Headers["Content-Disposition"] = value;
      }
    }

    /// <summary>
    /// Specifies that the Client should prompt the end-user to save the data in a seperate file, specifiying a file name
    /// </summary>
    /// <param name="filename"></param>
    public void RequireSaveAs(string filename)
    {
      // The file name is inserted as given, without quotes or escaping, so a name containing
      // spaces or ';' reaches the header unchanged.
      ContentDisposition = "attachment; filename=" + filename;
    }

    /// <summary>
    /// Gets or sets the type of incoming content encoding 
    /// </summary>
    public string ContentEncoding
    {
      get
      {
        if (Headers.ContainsKey("Content-Encoding"))
          return Headers["Content-Encoding"];
        else
          return "";
      }
      set
      {
        Headers["Content-Encoding"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the  natural language of the intended audience for the enclosed entity
    /// </summary>
    public string ContentLanguage
    {
      get
      {
        if (Headers.ContainsKey("Content-Language"))
          return Headers["Content-Language"];
        else
          return "";
      }
      set
      {
        Headers["Content-Language"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the the expected length of the body of the package
    /// </summary>
    public long ContentLength
    {
      get
      {
        if (Headers.ContainsKey("Content-Length"))
        {
          long i;
          // Parsed as long, so an unparsable value reads back as 0, the
          // same as a missing header.
          if (long.TryParse(Headers["Content-Length"], out i))
            return i;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        // Values below -1 are ignored and leave any earlier header in place. -1 is stored as "-1",
        // and the server reads a negative length as a reason to close the connection after the
        // response.
        if (value < -1)
          return;
        Headers["Content-Length"] = value.ToString();
      }
    }

    /// <summary>
    /// Gets or sets a URL for the body of the package
    /// </summary>
    public string ContentLocation
    {
      get
      {
        if (Headers.ContainsKey("Content-Location"))
          return Headers["Content-Location"];
        else
          return "";
      }
      set
      {
        Headers["Content-Location"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a MD5 digest of the body of the package
    /// </summary>
    public string ContentMD5
    {
      get
      {
        if (Headers.ContainsKey("Content-MD5"))
          return Headers["Content-MD5"];
        else
          return "";
      }
      set
      {
        Headers["Content-MD5"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the start line number of the partial data
    /// </summary>
    public long ContentRangeStart
    {
      get
      {
        if (Headers.ContainsKey("Content-Range"))
        {
          // Parses the form "bytes start-stop/total" by peeling off the unit at the first space,
          // then splitting at '-' and '/'. For example, "bytes 0-499/1234" gives start 0, stop 499
          // and total 1234.
          string val = Headers["Content-Range"];
          val.Pop(" ", out val);
          string right = val.Pop("-", out val);
          string rightOfR;
          val.Pop("/", out rightOfR);
          long start = 0;
          if (long.TryParse(right, out start))
            return start;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        // Each setter rebuilds the whole header from the other two getters, so a missing or
        // unparsable part is written back as 0. For example, setting only the start to 5 on an
        // empty header gives "bytes 5-0/0".
        Headers["Content-Range"] = "bytes " + value + "-" + ContentRangeStop + "/" + ContentRangeTotal;
      }
    }

    /// <summary>
    /// Gets or sets the stop line number of the partial data
    /// </summary>
    public long ContentRangeStop
    {
      get
      {
        if (Headers.ContainsKey("Content-Range"))
        {
          string val = Headers["Content-Range"];
          val.Pop(" ", out val);
          val.Pop("-", out val);
          string rightOfR;
          string right = val.Pop("/", out rightOfR);
          long stop = 0;
          if (long.TryParse(right, out stop))
            return stop;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        Headers["Content-Range"] = "bytes " + ContentRangeStart + "-" + value + "/" + ContentRangeTotal;
      }
    }

    /// <summary>
    /// Gets or sets the total number of lines in the full data
    /// </summary>
    public long ContentRangeTotal
    {
      get
      {
        if (Headers.ContainsKey("Content-Range"))
        {
          string val = Headers["Content-Range"];
          val.Pop(" ", out val);
          val.Pop("-", out val);
          string total;
          val.Pop("/", out total);
          long totalLines = 0;
          if (long.TryParse(total, out totalLines))
            return totalLines;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        Headers["Content-Range"] = "bytes " + ContentRangeStart + "-" + ContentRangeStop + "/" + value;
      }
    }

    /// <summary>
    /// Gets the values of Content-Range in triplicate. first=start line, second=stop
    /// line, third=total lines
    /// </summary>
    /// <param name="start">The start line number of the full data</param>
    /// <param name="stop">The stop line number of the full data</param>
    /// <param name="total">Thete total lines of the full data</param>
    public void GetContentRange(out long start, out long stop, out long total)
    {
      // The outputs stay at -1 only when the header is absent. When it is present, long.TryParse
      // sets any part it cannot read to 0, not -1.
      start = -1;
      stop = -1;
      total = -1;
      if (Headers.ContainsKey("Content-Range"))
      {
        string val = Headers["Content-Range"];
        val.Pop(" ", out val);
        string totalLines;
        string startLine = val.Pop("-", out val);
        string stopLine = val.Pop("/", out totalLines);
        long.TryParse(startLine, out start);
        long.TryParse(stopLine, out stop);
        long.TryParse(totalLines, out total);
      }
    }

    /// <summary>
    /// Sets the values of Content-Range in triplicate
    /// </summary>
    /// <param name="start">The start line number of the full data</param>
    /// <param name="stop">The stop line number of the full data</param>
    /// <param name="total">The total lines of the full data</param>
    public void SetContentRange(long start, long stop, long total)
    {
      Headers["Content-Range"] = "bytes " + start + "-" + stop + "/" + total;
    }

    /// <summary>
    /// Gets or sets the media type (MIME type) of the content
    /// </summary>
    public string ContentType
    {
      get
      {
        if (Headers.ContainsKey("Content-Type"))
          return Headers["Content-Type"];
        else
          return "";
      }
      set
      {
        Headers["Content-Type"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the date and time the message was originated
    /// </summary>
    public DateTime Date
    {
      get
      {
        if (!Headers.ContainsKey("Date"))
          return DateTime.MinValue;
        DateTime dt;
        // The same fixed pattern is used for reading and writing. AssumeUniversal treats the text
        // as UTC, so the value returned is converted to local time.
        DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
        dtfi.FullDateTimePattern = DATETIMESTAMP;
        if (DateTime.TryParseExact(Headers["Date"], DATETIMESTAMP, dtfi, DateTimeStyles.AssumeUniversal, out dt))
          return dt;
        return DateTime.MinValue;
      }
      set
      {
        // Converted to UTC before formatting because the pattern hard-codes the literal "GMT". The
        // invariant culture's day and month names are used, matching the parser here.
        Headers["Date"] = value.ToUniversalTime().ToString(DATETIMESTAMP, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Gets or sets the entity tag (ETag), which provides a client a way to track an object and retrieve the latest version
    /// </summary>
    public string ETag
    {
      get
      {
        if (Headers.ContainsKey("ETag"))
          return Headers["ETag"];
        else
          return "";
      }
      set
      {
        Headers["ETag"] = value;
      }
    }

    /// <summary>
    /// Gets or sets special processing or actions that the client needs the HTTP server to perform 
    /// </summary>
    public string Expect
    {
      get
      {
        if (Headers.ContainsKey("Expect"))
          return Headers["Expect"];
        else
          return "";
      }
      set
      {
        Headers["Expect"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the date and time of expiration
    /// </summary>
    public DateTime Expires
    {
      get
      {
        if (!Headers.ContainsKey("Expires"))
          return DateTime.MinValue;
        DateTime dt;
        DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
        dtfi.FullDateTimePattern = DATETIMESTAMP;
        if (DateTime.TryParseExact(Headers["Expires"], DATETIMESTAMP, dtfi, DateTimeStyles.AssumeUniversal, out dt))
          return dt;
        return DateTime.MinValue;
      }
      set
      {
        Headers["Expires"] = value.ToUniversalTime().ToString(DATETIMESTAMP, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Gets or sets the E-Mail address of the client associated with the user
    /// </summary>
    public string From
    {
      get
      {
        if (Headers.ContainsKey("From"))
          return Headers["From"];
        else
          return "";
      }
      set
      {
        Headers["From"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the Internet host and port number of the resource being requested
    /// </summary>
    public string Host
    {
      get
      {
        if (Headers.ContainsKey("Host"))
          return Headers["Host"];
        else
          return "";
      }
      set
      {
        Headers["Host"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the specific instance of the resource that should be returned
    /// </summary>
    public string IfMatch
    {
      get
      {
        if (Headers.ContainsKey("If-Match"))
          return Headers["If-Match"];
        else
          return "";
      }
      set
      {
        Headers["If-Match"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the conditional action that requires a specific time
    /// </summary>
    public DateTime IfModifiedSince
    {
      get
      {
        if (!Headers.ContainsKey("If-Modified-Since"))
          return DateTime.MinValue;
        DateTime dt;
        DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
        dtfi.FullDateTimePattern = DATETIMESTAMP;
        if (DateTime.TryParseExact(Headers["If-Modified-Since"], DATETIMESTAMP, dtfi, DateTimeStyles.AssumeUniversal, out dt))
          return dt;
        return DateTime.MinValue;
      }
      set
      {
        Headers["If-Modified-Since"] = value.ToUniversalTime().ToString(DATETIMESTAMP, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Gets or sets the conditional action that states its ok to send a response as long as it doesn't have this ETag value
    /// </summary>
    public string IfNoneMatch
    {
      get
      {
        if (Headers.ContainsKey("If-None-Match"))
          return Headers["If-None-Match"];
        else
          return "";
      }
      set
      {
        Headers["If-None-Match"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the conditional action that states the start and end lines of partial data if this value matchs
    /// a condition of the server.
    /// For ex.: in a resume downloading session client tells the server:
    /// "If you see that what I have is the same as what you have (via Entity-tag then send me the stream of data that I am missing."
    /// </summary>
    public string IfRange
    {
      get
      {
        if (Headers.ContainsKey("If-Range"))
          return Headers["If-Range"];
        else
          return "";
      }
      set
      {
        Headers["If-Range"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the conditional action that states the time in which to perform a response if the resource is not modified beyond this time
    /// </summary>
    public DateTime IfUnmodifiedSince
    {
      get
      {
        if (!Headers.ContainsKey("If-Unmodified-Since"))
          return DateTime.MinValue;
        DateTime dt;
        DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
        dtfi.FullDateTimePattern = DATETIMESTAMP;
        if (DateTime.TryParseExact(Headers["If-Unmodified-Since"], DATETIMESTAMP, dtfi, DateTimeStyles.AssumeUniversal, out dt))
          return dt;
        return DateTime.MinValue;
      }
      set
      {
        Headers["If-Unmodified-Since"] = value.ToUniversalTime().ToString(DATETIMESTAMP, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Gets or sets the time the server determines the content of a document to be last changed
    /// </summary>
    public DateTime LastModified
    {
      get
      {
        if (!Headers.ContainsKey("Last-Modified"))
          return DateTime.MinValue;
        DateTime dt;
        DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
        dtfi.FullDateTimePattern = DATETIMESTAMP;
        if (DateTime.TryParseExact(Headers["Last-Modified"], DATETIMESTAMP, dtfi, DateTimeStyles.AssumeUniversal, out dt))
          return dt;
        return DateTime.MinValue;
      }
      set
      {
        Headers["Last-Modified"] = value.ToUniversalTime().ToString(DATETIMESTAMP, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Gets or sets a redirect location to direct the client to a resource
    /// The processing of this header field is determined by the response code.
    /// If a response code is 201 (Created) the resource was created and it is a URL to it.
    /// If a response code is 300 (Multiple Choice) or a 301 (Moved Permanently) then this
    /// is the preferred URL (or actual URL in the case of the 301) 
    /// </summary>
    public string Location
    {
      get
      {
        if (Headers.ContainsKey("Location"))
          return Headers["Location"];
        else
          return "";
      }
      set
      {
        Headers["Location"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the max number of proxies that will let the message pass through
    /// </summary>
    public int MaxForwards
    {
      get
      {
        if (Headers.ContainsKey("Max-Forwards"))
        {
          int i = 0;
          if (int.TryParse(Headers["Max-Forwards"], out i))
            return i;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        Headers["Max-Forwards"] = value.ToString();
      }
    }

    /// <summary>
    /// Gets or sets implementation-specific directives (optional header)
    /// </summary>
    public string Pragma
    {
      get
      {
        if (Headers.ContainsKey("Pragma"))
          return Headers["Pragma"];
        else
          return "";
      }
      set
      {
        Headers["Pragma"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the firewall authentication requirements
    /// </summary>
    public string ProxyAuthenticate
    {
      get
      {
        if (Headers.ContainsKey("Proxy-Authenticate"))
          return Headers["Proxy-Authenticate"];
        else
          return "";
      }
      set
      {
        Headers["Proxy-Authenticate"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the authentication method for proxies
    /// </summary>
    public string ProxyAuthorization
    {
      get
      {
        if (Headers.ContainsKey("Proxy-Authorization"))
          return Headers["Proxy-Authorization"];
        else
          return "";
      }
      set
      {
        Headers["Proxy-Authorization"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the range of data being transfered in the form start-stop (helper function to access as two properties) 
    /// </summary>
    public long RangeStart
    {
      get
      {
        if (Headers.ContainsKey("Range"))
        {
          string val = Headers["Range"];
          // Parses the form "bytes=start-stop" by dropping everything up to '=' and splitting at
          // '-'. For example, "bytes=100-199" gives start 100 and stop 199.
          val.Pop("=", out val);
          string stop;
          string start = val.Pop("-", out stop);
          long rangeStart = 0;
          if (long.TryParse(start, out rangeStart))
            return rangeStart;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        // Like the Content-Range setters, this rebuilds the header from the other getter, so an
        // open range such as "bytes=100-" is written back with a stop of 0.
        Headers["Range"] = "bytes=" + value + "-" + RangeStop;
      }
    }

    /// <summary>
    /// Gets or sets the stop line number of the data
    /// </summary>
    public long RangeStop
    {
      get
      {
        if (Headers.ContainsKey("Range"))
        {
          string val = Headers["Range"];
          val.Pop("=", out val);
          string stop;
          val.Pop("-", out stop);
          long rangeStop = 0;
          if (long.TryParse(stop, out rangeStop))
            return rangeStop;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        Headers["Range"] = "bytes=" + RangeStart + "-" + value;
      }
    }

    /// <summary>
    /// Gets the values of Range. first=start line, second=stop line
    /// </summary>
    /// <param name="start">The start line number of the data</param>
    /// <param name="stop">The stop line number of the data</param>
    public void GetRange(out long start, out long stop)
    {
      // -1 marks an absent header. A present header with an empty stop part, as in "bytes=100-",
      // sets stop to 0 instead.
      start = -1;
      stop = -1;
      if (Headers.ContainsKey("Range"))
      {
        string val = Headers["Range"];
        val.Pop("=", out val);
        string stopLine;
        string startLine = val.Pop("-", out stopLine);
        long.TryParse(startLine, out start);
        long.TryParse(stopLine, out stop);
      }
    }

    /// <summary>
    /// Sets the values of Range
    /// </summary>
    /// <param name="start">The start line number of the data</param>
    /// <param name="stop">The stop line number of the data</param>
    /// <param name="total">Thete total lines of the full data</param>
    public void SetRange(long start, long stop, long total)
    {
      // Only start and stop are written; total has no effect on the header.
      Headers["Range"] = "bytes=" + start + "-" + stop;
    }

    /// <summary>
    /// Gets or sets the previous location (URL)
    /// </summary>
    public string Referer
    {
      get
      {
        if (Headers.ContainsKey("Referer"))
          return Headers["Referer"];
        else
          return "";
      }
      set
      {
        Headers["Referer"] = value;
      }
    }

    /// <summary>
    /// Gets or sets either a date and time or a second amount which the server tells a client to wait
    /// </summary>
    public int RetryAfter
    {
      get
      {
        if (Headers.ContainsKey("Retry-After"))
        {
          int i = 0;
          // Only the delay in whole seconds is parsed, so a Retry-After value sent as a date reads
          // as 0.
          if (int.TryParse(Headers["Retry-After"], out i))
            return i;
          return 0;
        }
        else
          return 0;
      }
      set
      {
        Headers["Retry-After"] = value.ToString();
      }
    }

    /// <summary>
    /// Gets or sets the software name and version being used by the server
    /// </summary>
    public string Server
    {
      get
      {
        if (Headers.ContainsKey("Server"))
          return Headers["Server"];
        else
          return "";
      }
      set
      {
        Headers["Server"] = value;
      }
    }

    /// <summary>
    /// Gets or sets what extension transfer-coding is acceptable for the response
    /// </summary>
    public string TE
    {
      get
      {
        if (Headers.ContainsKey("TE"))
          return Headers["TE"];
        else
          return "";
      }
      set
      {
        Headers["TE"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the associated Headers that make up the Trailer section of a message.
    /// </summary>
    public string Trailer
    {
      get
      {
        if (Headers.ContainsKey("Trailer"))
          return Headers["Trailer"];
        else
          return "";
      }
      set
      {
        Headers["Trailer"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a list of transformations that have been applied to the body
    /// </summary>
    public string TransferEncoding
    {
      get
      {
        if (Headers.ContainsKey("Transfer-Encoding"))
          return Headers["Transfer-Encoding"];
        else
          return "";
      }
      set
      {
        Headers["Transfer-Encoding"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the extra communications capabilities the client or server has
    /// </summary>
    public string Upgrade
    {
      get
      {
        if (Headers.ContainsKey("Upgrade"))
          return Headers["Upgrade"];
        else
          return "";
      }
      set
      {
        Headers["Upgrade"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the client software used
    /// </summary>
    public string UserAgent
    {
      get
      {
        if (Headers.ContainsKey("User-Agent"))
          return Headers["User-Agent"];
        else
          return "";
      }
      set
      {
        Headers["User-Agent"] = value;
      }
    }

    /// <summary>
    /// Gets or sets what header fields are used in the response while using content negotiation
    /// </summary>
    public string Vary
    {
      get
      {
        if (Headers.ContainsKey("Vary"))
          return Headers["Vary"];
        else
          return "";
      }
      set
      {
        Headers["Vary"] = value;
      }
    }

    /// <summary>
    /// Gets or sets what intermediate nodes the message passed through
    /// </summary>
    public string Via
    {
      get
      {
        if (Headers.ContainsKey("Via"))
          return Headers["Via"];
        else
          return "";
      }
      set
      {
        Headers["Via"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a general warning header that servers can use in addition of the response code
    /// </summary>
    public string Warning
    {
      get
      {
        if (Headers.ContainsKey("Warning"))
          return Headers["Warning"];
        else
          return "";
      }
      set
      {
        Headers["Warning"] = value;
      }
    }

    /// <summary>
    /// Gets or sets authentication methods recognized by the server
    /// </summary>
    public string WWWAuthenticate
    {
      get
      {
        if (Headers.ContainsKey("WWW-Authenticate"))
          return Headers["WWW-Authenticate"];
        else
          return "";
      }
      set
      {
        Headers["WWW-Authenticate"] = value;
      }
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// Appends a value to a dictionary key (helper method)
    /// </summary>
    /// <param name="dictionary">The dictionary to append</param>
    /// <param name="key">The key to find in the dictionary</param>
    /// <param name="value">The value to append to the key's value</param>
    public static void DictionaryAppend(Dictionary<string, string> dictionary, string key, string value)
    {
      if (dictionary == null)
        return;
      if (string.IsNullOrEmpty(key))
        return;
      if (value == null)
        return;
      // Combines repeated headers into one comma-separated value. For example, "gzip" then "br"
      // becomes "gzip,br". The entry is removed and re-added because Add would throw for an
      // existing key.
      if (dictionary.ContainsKey(key))
      {
        string existing = dictionary[key];
        dictionary.Remove(key);
        dictionary.Add(key, existing + "," + value);
      }
      else
        dictionary.Add(key, value);
    }
    #endregion
  }
}
