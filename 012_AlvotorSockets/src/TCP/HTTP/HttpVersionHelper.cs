using System;

namespace Alvotor.Sockets.TCP.HTTP
{
  /// <summary>
  /// Help class that deals with Enumerations of versions
  /// </summary>
  public static class HttpVersionHelper
  {
    /// <summary>
    /// Parse a version string and returm the HTTP method
    /// </summary>
    /// <param name="method">The HTTP version string</param>
    /// <returns>The actual HttpVersion value</returns>
    public static HttpVersion Parse(string method)
    {
      if (string.IsNullOrEmpty(method))
        return HttpVersion.HTTP0_9;
      // Matching ignores case and surrounding whitespace. Any string that is unknown, null or
      // empty maps to HTTP/0.9 and raises no error.
      switch (method.Trim().ToUpper())
      {
        // RFC 1945
        case "HTTP/0.9":
          return HttpVersion.HTTP0_9;
        case "HTTP/1.0":
          return HttpVersion.HTTP1_0;
        case "HTTP/1.1":
          return HttpVersion.HTTP1_1;
        default:
          return HttpVersion.HTTP0_9;
      }
    }

    /// <summary>
    /// Convert an HttpVersion value to string
    /// </summary>
    /// <param name="method">The HttpVersion value</param>
    /// <returns>The HTTP version string value</returns>
    public static string ToString(HttpVersion method)
    {
      switch (method)
      {
        // RFC 1945
        case HttpVersion.HTTP0_9:
          return "HTTP/0.9";
        case HttpVersion.HTTP1_0:
          return "HTTP/1.0";
        case HttpVersion.HTTP1_1:
          return "HTTP/1.1";
        default:
          // Enum values with no case of their own are written as HTTP/0.9, which matches the
          // fallback used by Parse.
          return "HTTP/0.9";
      }
    }

    /// <summary>
    /// Gets the major verison digit based on the HTTP version
    /// </summary>
    /// <param name="version">The HTTP version type)</param>
    /// <returns>The major version digit part of the HTTP version</returns>
    public static HttpVersionMajor MajorVersion(HttpVersion version)
    {
      switch (version)
      {
        case HttpVersion.HTTP0_9:
          return HttpVersionMajor.HTTP0;
        case HttpVersion.HTTP1_0:
          return HttpVersionMajor.HTTP1;
        case HttpVersion.HTTP1_1:
          return HttpVersionMajor.HTTP1;
        default:
          return HttpVersionMajor.HTTP0;
      }
    }
  }
}
