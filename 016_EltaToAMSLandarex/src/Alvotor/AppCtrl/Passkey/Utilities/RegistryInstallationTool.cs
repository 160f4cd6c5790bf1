using System;
using System.IO;

namespace Alvotor.AppCtrl.Passkey.Utilities
{
    /// <summary>
    /// Finds the Passkey installation through its entry in the Windows uninstall list, and reads
    /// registration keys from a key file.
    /// </summary>
    public static class RegistryInstallationTool
    {
        internal const string UNINSTALL_ENTRY = "DVDFab Passkey";

        /// <summary>
        /// The install folder, or null when Passkey is not registered.
        /// </summary>
        public static DirectoryInfo GetPath()
        {
            return UninstallEntry.GetPath(UNINSTALL_ENTRY);
        }

        /// <summary>
        /// True when Windows lists Passkey as installed.
        /// </summary>
        public static bool IsRegistered()
        {
            return UninstallEntry.IsRegistered(UNINSTALL_ENTRY);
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
    }
}
