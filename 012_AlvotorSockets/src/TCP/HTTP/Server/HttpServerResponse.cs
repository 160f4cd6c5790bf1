using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

using Alvotor.Sockets.Utilities;

namespace Alvotor.Sockets.TCP.HTTP.Server
{
  /// <summary>
  /// An HTTP response written by the server: status line, headers and body
  /// </summary>
  public class HttpServerResponse : HttpMessageBase
  {
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="HttpServerResponse"/> class for a connected client.
    /// </summary>
    public HttpServerResponse(TcpClient client, HttpVersion version, int code)
      : this(version, code, null)
    {
      Client = client;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpServerResponse"/> class.
    /// </summary>
    public HttpServerResponse(HttpVersion version, int code)
      : this(version, code, null)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpServerResponse"/> class with a status message.
    /// </summary>
    public HttpServerResponse(HttpVersion version, int code, string msg)
    {
      Version = version;
      _code = code;
      Msg = msg;
      ContentLength = 0;
    }
    #endregion

    #region Private Variables
    private int _code;
    private bool _codeSet = false;
    private string _msg;
    private Stream _body = null;
    private bool _ownsStream = false;
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the status code
    /// </summary>
    public int Code
    {
      get { return _code; }
      set { _code = value; _codeSet = true; }
    }

    /// <summary>
    /// Gets or sets the status text; empty gives the standard text of the code
    /// </summary>
    public string Msg
    {
      get { return string.IsNullOrEmpty(_msg) ? HttpResponseCodes.GetMessage(Code) : _msg; }
      set { _msg = value; }
    }

    /// <summary>
    /// Gets or sets whether the response closes the body stream once written
    /// </summary>
    public bool OwnsStream
    {
      get { return _ownsStream; }
      set { _ownsStream = value; }
    }

    /// <summary>
    /// The body to send, or null
    /// </summary>
    public Stream BodyStream
    {
      get { return _body; }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Sets the body to the text (UTF-8); the code becomes 200 unless a handler set one.
    /// </summary>
    public void ReadBodyFromString(string body)
    {
      SetBody(new MemoryStream(Encoding.UTF8.GetBytes(body ?? "")), true);
    }

    /// <summary>
    /// Sets the body to the file's content; the code becomes 200 unless a handler set one.
    /// </summary>
    public void ReadBodyFromFile(FileInfo file)
    {
      if (string.IsNullOrEmpty(ContentType))
        ContentType = MIMETypes.getMIMEType(file);
      SetBody(new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), true);
    }

    /// <summary>
    /// Answers a byte range request ("Range: bytes=start-stop") with its part (206) or 416 when
    /// the range lies outside the body. Only a 200 response with a body is cut.
    /// </summary>
    public void SelectRange(HttpMessageBase request)
    {
      long start, stop;
      request.GetRange(out start, out stop);
      if (start < 0 || Code != 200 || _body == null || !_body.CanSeek)
        return;
      long total = _body.Length;
      // A suffix range ("bytes=-N") asks for the last N bytes.
      if (request.Headers["Range"].Replace(" ", "").Contains("=-"))
      {
        start = Math.Max(0, total - stop);
        stop = total - 1;
      }
      if (!request.Headers["Range"].TrimEnd().EndsWith("-") && stop >= start)
        stop = Math.Min(stop, total - 1);
      else
        stop = total - 1;
      if (start >= total)
      {
        SetBody(new MemoryStream(), true);
        Code = 416;
        Headers["Content-Range"] = "bytes */" + total;
        return;
      }
      _body.Position = start;
      Code = 206;
      Headers["Content-Range"] = "bytes " + start + "-" + stop + "/" + total;
      ContentLength = stop - start + 1;
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// Writes the status line, the headers and the body (HTTP/0.9: the body only)
    /// </summary>
    public static void WriteToStream(HttpServerResponse response, Stream stream, int timeout)
    {
      if (stream.CanTimeout)
        stream.WriteTimeout = timeout;
      try
      {
        if (response.Version != HttpVersion.HTTP0_9)
        {
          StringBuilder sb = new StringBuilder();
          sb.Append(HttpVersionHelper.ToString(response.Version)).Append(' ').Append(response.Code).Append(' ').Append(response.Msg).Append("\r\n");
          foreach (var header in response.Headers)
            sb.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
          sb.Append("\r\n");
          byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
          stream.Write(head, 0, head.Length);
        }
        if (response._body != null)
        {
          long remaining = response.ContentLength > 0 ? response.ContentLength : long.MaxValue;
          byte[] buffer = new byte[65536];
          int read;
          while (remaining > 0 && (read = response._body.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0)
          {
            stream.Write(buffer, 0, read);
            remaining -= read;
          }
        }
        stream.Flush();
      }
      finally
      {
        if (response.OwnsStream && response._body != null)
        {
          response._body.Dispose();
          response._body = null;
        }
      }
    }

    /// <summary>
    /// Writes the response to a network stream
    /// </summary>
    public static void WriteToNetworkStream(HttpServerResponse response, NetworkStream stream, int timeout)
    {
      WriteToStream(response, stream, timeout);
    }
    #endregion

    #region Private Methods
    private void SetBody(Stream body, bool owns)
    {
      if (_body != null && _ownsStream && _body != body)
        _body.Dispose();
      _body = body;
      _ownsStream = owns;
      ContentLength = body.Length;
      if (!_codeSet)
        _code = 200;
    }
    #endregion
  }
}
