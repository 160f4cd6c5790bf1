using System;
using System.IO;
using Microsoft.Win32;

namespace Alvotor.AppCtrl.Passkey.Utilities
{
    /// <summary>
    /// Finds the Passkey installation through its entry in the Windows uninstall list (64-bit view
    /// first, then the 32-bit view), and reads registration keys from a key file.
    /// </summary>
    public static class RegistryInstallationTool
    {
        private const string UNINSTALL_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\DVDFab Passkey";
        private const string UNINSTALL_KEY_WOW64 = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\DVDFab Passkey";

        /// <summary>
        /// The install folder, or null when Passkey is not registered.
        /// </summary>
        public static DirectoryInfo GetPath()
        {
            string location = ReadValue("InstallLocation");
            if (String.IsNullOrEmpty(location))
            {
                string uninstall = ReadValue("UninstallString");
                if (String.IsNullOrEmpty(uninstall)) return null;
                location = Path.GetDirectoryName(uninstall.Trim('"'));
            }
            return new DirectoryInfo(location.Trim('"'));
        }

        /// <summary>
        /// True when Windows lists Passkey as installed.
        /// </summary>
        public static bool IsRegistered()
        {
            return ReadValue("DisplayName") != null;
        }

        /// <summary>
        /// The key file holds "name=value" lines; the DVD key is on the "DVD" line.
        /// </summary>
        public static string ReadRegistrationKey_DVD(FileInfo keyFile)
        {
            return ReadKeyFileValue(keyFile, "DVD");
        }

        /// <summary>
        /// The Blu-ray key is on the "BluRay" line (or "BD").
        /// </summary>
        public static string ReadRegistrationKey_BluRay(FileInfo keyFile)
        {
            string key = ReadKeyFileValue(keyFile, "BluRay");
            return key ?? ReadKeyFileValue(keyFile, "BD");
        }

        private static string ReadKeyFileValue(FileInfo keyFile, string name)
        {
            if (keyFile == null) throw new ArgumentNullException("keyFile");

            foreach (string line in File.ReadAllLines(keyFile.FullName))
            {
                int equals = line.IndexOf('=');
                if (equals <= 0) continue;
                if (line.Substring(0, equals).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(equals + 1).Trim();
            }
            return null;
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
