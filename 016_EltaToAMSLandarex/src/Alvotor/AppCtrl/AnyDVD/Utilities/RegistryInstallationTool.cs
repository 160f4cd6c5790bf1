using System;
using System.IO;
using Microsoft.Win32;

namespace Alvotor.AppCtrl.AnyDVD.Utilities
{
    /// <summary>
    /// Finds the AnyDVD installation through its entry in the Windows uninstall list (64-bit view
    /// first, then the 32-bit view).
    /// </summary>
    public static class RegistryInstallationTool
    {
        private const string UNINSTALL_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\AnyDVD";
        private const string UNINSTALL_KEY_WOW64 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\AnyDVD";

        /// <summary>
        /// The install folder, or null when AnyDVD is not registered.
        /// </summary>
        public static DirectoryInfo GetPath()
        {
            string location = ReadValue("InstallLocation");
            if (String.IsNullOrEmpty(location))
            {
                // Entries without InstallLocation still name the uninstaller inside the folder.
                string uninstall = ReadValue("UninstallString");
                if (String.IsNullOrEmpty(uninstall)) return null;
                location = Path.GetDirectoryName(uninstall.Trim('"'));
            }
            return new DirectoryInfo(location.Trim('"'));
        }

        /// <summary>
        /// True when Windows lists AnyDVD as installed.
        /// </summary>
        public static bool IsRegistered()
        {
            return ReadValue("DisplayName") != null;
        }

        private static string ReadValue(string name)
        {
            foreach (string keyName in new string[] { UNINSTALL_KEY, UNINSTALL_KEY_WOW64 })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key == null) continue;
                    object value = key.GetValue(name);
                    if (value != null) return value.ToString();
                }
            }
            return null;
        }
    }
}
