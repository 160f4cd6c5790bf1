using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

using Alvotor.Sockets.Utilities;

namespace Alvotor.Sockets.TCP.HTTP.Server
{
  /// <summary>
  /// An HTTP request received by the server: request line, headers, query and form arguments and body
  /// </summary>
  public class HttpServerRequest : HttpMessageBase
  {
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="HttpServerRequest"/> class for a connected client.
    /// </summary>
    public HttpServerRequest(TcpClient client)
    {
      Client = client;
    }
    #endregion

    #region Private Variables
    private string _uri = "";
    private string _methodExtension = "";
    private HttpMethod _method = HttpMethod.Unknown;
    private Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private Stream _bodyStream = null;
    #endregion

    #region Properties
    /// <summary>
    /// The requested path, unescaped and without the query
    /// </summary>
    public string Uri
    {
      get { return _uri; }
      protected set { _uri = value; }
    }

    /// <summary>
    /// The method as sent by the client; empty until a request line has been read
    /// </summary>
    public string MethodExtension
    {
      get { return _methodExtension; }
      protected set { _methodExtension = value; }
    }

    /// <summary>
    /// The method, Unknown for a method outside RFC 2616
    /// </summary>
    public HttpMethod Method
    {
      get { return _method; }
      protected set { _method = value; }
    }

    /// <summary>
    /// The query arguments and the form fields of the body (names ignore case)
    /// </summary>
    public Dictionary<string, string> Arguments
    {
      get { return _arguments; }
    }

    /// <summary>
    /// The body as sent, or the first file of a multipart/form-data body; null without a body
    /// </summary>
    public Stream BodyStream
    {
      get { return _bodyStream; }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Gets an argument as a string
    /// </summary>
    public string GetArgumentAsString(string key, string defaultValue = "")
    {
      string value;
      if (Arguments.TryGetValue(key, out value))
        return value;
      return defaultValue;
    }

    /// <summary>
    /// Gets an argument as an integer
    /// </summary>
    public int GetArgumentAsInt(string key, int defaultValue = 0)
    {
      int i;
      if (int.TryParse(GetArgumentAsString(key, null), out i))
        return i;
      return defaultValue;
    }

    /// <summary>
    /// Gets the names of the arguments starting with the prefix
    /// </summary>
    public List<string> GetArgumentsStartingWith(string prefix)
    {
      List<string> keys = new List<string>();
      foreach (string key in Arguments.Keys)
        if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
          keys.Add(key);
      return keys;
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// Reads a request from the stream into the request object
    /// </summary>
    /// <param name="request">The request to fill</param>
    /// <param name="stream">The client stream</param>
    /// <param name="serverVersion">The highest version the server speaks</param>
    /// <param name="timeout">Milliseconds to wait for data</param>
    /// <exception cref="IOException">The connection closed before a request line arrived</exception>
    /// <exception cref="FormatException">The request is malformed</exception>
    public static void ReadFromStream(HttpServerRequest request, Stream stream, HttpVersion serverVersion, int timeout)
    {
      if (stream.CanTimeout)
        stream.ReadTimeout = timeout;

      // Request line; line ends left over from a previous request are skipped.
      int first;
      do
      {
        first = stream.ReadByte();
        if (first == -1)
          throw new IOException("Connection closed waiting for request.");
      } while (first == '\r' || first == '\n');
      string line = (char)first + StreamReaderTool.ReadLine(stream);

      string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length > 0)
        request.MethodExtension = parts[0];
      if (parts.Length < 2 || parts.Length > 3 || !parts[1].StartsWith("/"))
        throw new FormatException("Malformed request line");
      request.Method = HttpMethodHelper.Parse(parts[0]);
      request.Version = parts.Length == 3 ? HttpVersionHelper.Parse(parts[2]) : HttpVersion.HTTP0_9;
      if (parts.Length == 3 && !parts[2].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
        throw new FormatException("Malformed HTTP version");
      if (request.Version > serverVersion)
        request.Version = serverVersion;

      string query;
      string path = parts[1];
      int q = path.IndexOf('?');
      query = q < 0 ? "" : path.Substring(q + 1);
      if (q >= 0)
        path = path.Substring(0, q);
      request.Uri = System.Uri.UnescapeDataString(path);
      ParseUrlEncoded(request.Arguments, query);

      // HTTP/0.9 requests have no headers
      if (parts.Length == 2)
        return;

      // Headers
      while ((line = StreamReaderTool.ReadLine(stream)).Length > 0)
      {
        int sep = line.IndexOf(':');
        if (sep <= 0)
          throw new FormatException("Malformed header");
        DictionaryAppend(request.Headers, line.Substring(0, sep).Trim(), line.Substring(sep + 1).Trim());
      }

      // Body
      long length = request.ContentLength;
      if (length <= 0)
        return;
      MemoryStream body = new MemoryStream();
      byte[] buffer = new byte[8192];
      while (body.Length < length)
      {
        int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - body.Length));
        if (read <= 0)
          throw new IOException("Connection closed while reading the body.");
        body.Write(buffer, 0, read);
      }
      body.Position = 0;
      request._bodyStream = body;

      string contentType = request.ContentType;
      if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
      {
        ParseUrlEncoded(request.Arguments, Encoding.UTF8.GetString(body.ToArray()));
      }
      else if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
      {
        MultiPartParser parser = new MultiPartParser();
        Stream file = null;
        parser.OnFormField += (sender, name, value) => { if (name != null) request.Arguments[name] = value ?? ""; };
        parser.OnFormFileAvailable += (object sender, string name, string filename, string type, ref Stream bodyStream, ref bool dispose) =>
        {
          bodyStream = new MemoryStream();
          if (file == null)
            file = bodyStream;
        };
        parser.Parse(body, contentType);
        body.Position = 0;
        if (file != null)
        {
          file.Position = 0;
          request._bodyStream = file;
        }
      }
    }

    private static void ParseUrlEncoded(Dictionary<string, string> arguments, string text)
    {
      foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
      {
        int eq = pair.IndexOf('=');
        string name = eq < 0 ? pair : pair.Substring(0, eq);
        string value = eq < 0 ? "" : pair.Substring(eq + 1);
        arguments[Unescape(name)] = Unescape(value);
      }
    }

    private static string Unescape(string s)
    {
      return System.Uri.UnescapeDataString(s.Replace('+', ' '));
    }
    #endregion
  }
}
