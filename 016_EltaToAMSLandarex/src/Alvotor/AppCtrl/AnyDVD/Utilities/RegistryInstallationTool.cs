using System.IO;

namespace Alvotor.AppCtrl.AnyDVD.Utilities
{
    /// <summary>
    /// Finds the AnyDVD installation through its entry in the Windows uninstall list.
    /// </summary>
    public static class RegistryInstallationTool
    {
        internal const string UNINSTALL_ENTRY = "AnyDVD";

        /// <summary>
        /// The install folder, or null when AnyDVD is not registered.
        /// </summary>
        public static DirectoryInfo GetPath()
        {
            return UninstallEntry.GetPath(UNINSTALL_ENTRY);
        }

        /// <summary>
        /// True when Windows lists AnyDVD as installed.
        /// </summary>
        public static bool IsRegistered()
        {
            return UninstallEntry.IsRegistered(UNINSTALL_ENTRY);
        }
    }
}
