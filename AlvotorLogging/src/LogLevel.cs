namespace Alvotor.Logging
{
  /// <summary>
  /// Level of a log message, lowest first: a filter lets through every level at or above it.
  /// </summary>
  /// <remarks>
  /// The canonical names come first; the other names are the spellings the callers use for the same level.
  /// </remarks>
  public enum LogLevel
  {
    Undefined = 0,
    Debug = 1,
    Info = 2,
    Notice = 3,
    Warning = 4,
    Error = 5,
    Critical = 6,
    Alert = 7,
    Fatal = 8,

    // Lowest level: nothing is filtered out
    Unknown = Undefined, UNKNOWN = Undefined, UNDEFINED = Undefined, Unset = Undefined, Invalid = Undefined,
    None = Undefined, NONE = Undefined, No = Undefined, OFF = Undefined, All = Undefined, Trace = Undefined,
    SpewLevel = Undefined,

    // Debugging
    DEBUG = Debug, DEBUGGING = Debug, DebugLevel = Debug, DEBUG_LEVEL_5 = Debug, Detail = Debug, FINE = Debug,
    FINE_1 = Debug, FULL = Debug, Verbose = Debug, VERBOSE = Debug, Relaxed = Debug,

    // Information
    INFO = Info, Information = Info, INFORMATION = Info, Informational = Info, INFORMATIONAL = Info, INFORM = Info,
    Normal = Info, NORMAL = Info, DEFAULT = Info, REMARK = Info, User = Info, Custom = Info,

    NOTICE = Notice,

    // Warnings
    WARN = Warning, WARNING = Warning, Warnings = Warning, Caution = Warning, Assert = Warning,

    ERROR = Error,

    FATAL = Fatal
  }
}
