namespace Alvotor.Sockets.TCP.HTTP
{
  /// <summary>
  /// HTTP versions; no member is 0, which stands for "not set".
  /// </summary>
  public enum HttpVersion
  {
    HTTP0_9 = 9,
    HTTP1_0 = 10,
    HTTP1_1 = 11
  }

  /// <summary>
  /// Major HTTP version digit.
  /// </summary>
  public enum HttpVersionMajor
  {
    HTTP0 = 0,
    HTTP1 = 1
  }
}
