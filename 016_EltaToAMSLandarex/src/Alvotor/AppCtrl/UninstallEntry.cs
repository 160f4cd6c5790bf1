using System;
using System.IO;
using Microsoft.Win32;

namespace Alvotor.AppCtrl
{
    /// <summary>
    /// A program's entry in the Windows uninstall list (64-bit view first, then the 32-bit view),
    /// read by the AnyDVD and Passkey installation tools.
    /// </summary>
    internal static class UninstallEntry
    {
        /// <summary>
        /// The install folder, or null when the program is not registered.
        /// </summary>
        public static DirectoryInfo GetPath(string entryName)
        {
            string location = ReadValue(entryName, "InstallLocation");
            if (String.IsNullOrEmpty(location))
            {
                // Entries without InstallLocation still name the uninstaller inside the folder.
                string uninstall = ReadValue(entryName, "UninstallString");
                if (String.IsNullOrEmpty(uninstall)) return null;
                location = Path.GetDirectoryName(uninstall.Trim('"'));
            }
            return new DirectoryInfo(location.Trim('"'));
        }

        /// <summary>
        /// True when Windows lists the program as installed.
        /// </summary>
        public static bool IsRegistered(string entryName)
        {
            return ReadValue(entryName, "DisplayName") != null;
        }

        /// <summary>
        /// Runs the program's uninstall command from its entry (the quiet one where the entry has
        /// it) and waits for it; throws when there is none or it fails.
        /// </summary>
        public static void Uninstall(string entryName)
        {
            string command = ReadValue(entryName, "QuietUninstallString") ?? ReadValue(entryName, "UninstallString");
            if (String.IsNullOrEmpty(command)) throw new InvalidOperationException(entryName + " has no uninstall command");

            // "C:\Program Files\X\uninst.exe" /args or MsiExec.exe /X{...}: program, then arguments.
            command = command.Trim();
            int split = command.StartsWith("\"") ? command.IndexOf('"', 1) + 1 : command.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase) + 4;
            if (split < 4) split = command.Length;
            InstallAgent.RunAndWait(command.Substring(0, split).Trim('"'), command.Substring(split).Trim());
        }

        private static string ReadValue(string entryName, string name)
        {
            foreach (string keyName in new string[] { "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\", "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName + entryName))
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
