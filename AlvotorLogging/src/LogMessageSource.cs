namespace Alvotor.Logging
{
  /// <summary>
  /// Where a log message comes from: a process (program) and a module within it.
  /// </summary>
  public class LogMessageSource
  {
    public LogMessageSource(string process, string module)
    {
      Process = process ?? "";
      Module = module ?? "";
    }

    /// <summary>
    /// Name of the sending process.
    /// </summary>
    public string Process { get; private set; }

    /// <summary>
    /// Name of the module within the process.
    /// </summary>
    public string Module { get; private set; }
  }
}
