namespace Alvotor.Sockets.TCP.HTTP
{
  /// <summary>
  /// HTTP request methods (RFC 2616); parsed without case by HttpMethodHelper.
  /// </summary>
  public enum HttpMethod
  {
    Unknown = 0,
    GET,
    HEAD,
    POST,
    PUT,
    DELETE,
    OPTIONS,
    TRACE,
    CONNECT
  }
}
