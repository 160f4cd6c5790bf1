/*
 * Defines the HTTP page identifiers, one value for each page: home, about, settings and log.
 */
namespace Alvotor.Logging.Server.Core.Http
{
  public enum HttpPageIdentifier
  {
    /// <summary>
    /// Home page.
    /// </summary>
    Home,
    /// <summary>
    /// About page.
    /// </summary>
    About,
    /// <summary>
    /// Settings page.
    /// </summary>
    Settings,
    /// <summary>
    /// Log page.
    /// </summary>
    Log
  }
}
