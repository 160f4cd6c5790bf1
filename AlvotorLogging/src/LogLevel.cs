namespace Alvotor.Logging
{
  /// <summary>
  /// Level of a log message, lowest first: a filter lets through every level at or above it.
  /// </summary>
  /// <remarks>
  /// Each level has a canonical name (Undefined, Debug, Info, Notice, Warning, Error, Critical, Alert, Fatal);
  /// the other names are the spellings the callers use for the same level. The names are declared in the
  /// order of their values, and within a level the canonical name stands where Enum.ToString's binary
  /// search over the names lands, so a configuration file gets the canonical name written. Adding or
  /// removing a name moves those places.
  /// </remarks>
  public enum LogLevel
  {
    // Lowest level: nothing is filtered out
    Unknown = 0, UNKNOWN = 0, UNDEFINED = 0, Unset = 0, Invalid = 0, None = 0, NONE = 0, No = 0, OFF = 0,
    All = 0, Trace = 0, SpewLevel = 0, Undefined = 0,

    // Debugging
    DEBUG = 1, DEBUGGING = 1, DebugLevel = 1, DEBUG_LEVEL_5 = 1, Detail = 1, Debug = 1, FINE = 1, FINE_1 = 1,
    FULL = 1, Verbose = 1, VERBOSE = 1, Relaxed = 1,

    // Information
    Info = 2, INFO = 2, Information = 2, INFORMATION = 2, Informational = 2, INFORMATIONAL = 2, INFORM = 2,
    Normal = 2, NORMAL = 2, DEFAULT = 2, REMARK = 2, User = 2, Custom = 2,

    Notice = 3, NOTICE = 3,

    // Warnings
    WARN = 4, WARNING = 4, Warnings = 4, Caution = 4, Assert = 4, Warning = 4,

    Error = 5, ERROR = 5,

    Critical = 6,

    Alert = 7,

    Fatal = 8, FATAL = 8
  }
}
