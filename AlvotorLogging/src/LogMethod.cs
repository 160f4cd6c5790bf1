namespace Alvotor.Logging
{
  /// <summary>
  /// A method that logs a message at a level (handed to code that logs on behalf of its caller).
  /// </summary>
  public delegate void LogMethod(string message, LogLevel level);
}
