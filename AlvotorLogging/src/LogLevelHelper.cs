using System;

namespace Alvotor.Logging
{
  /// <summary>
  /// Conversions of a LogLevel to and from text.
  /// </summary>
  public static class LogLevelHelper
  {
    /// <summary>
    /// Parse a level from its name (any spelling, case ignored) or its number.
    /// </summary>
    /// <param name="s">Text to parse.</param>
    /// <param name="defaultValue">Level returned when the text is no level.</param>
    public static LogLevel Parse(string s, LogLevel defaultValue)
    {
      LogLevel level;
      if (!string.IsNullOrEmpty(s) && Enum.TryParse<LogLevel>(s.Trim(), true, out level) && Enum.IsDefined(typeof(LogLevel), level))
        return level;
      return defaultValue;
    }

    /// <summary>
    /// Canonical name of a level (Enum.ToString may give any of its spellings).
    /// </summary>
    public static string ToString(LogLevel level)
    {
      switch (level)
      {
        case LogLevel.Debug: return "Debug";
        case LogLevel.Info: return "Info";
        case LogLevel.Notice: return "Notice";
        case LogLevel.Warning: return "Warning";
        case LogLevel.Error: return "Error";
        case LogLevel.Critical: return "Critical";
        case LogLevel.Alert: return "Alert";
        case LogLevel.Fatal: return "Fatal";
        default: return "Undefined";
      }
    }
  }
}
