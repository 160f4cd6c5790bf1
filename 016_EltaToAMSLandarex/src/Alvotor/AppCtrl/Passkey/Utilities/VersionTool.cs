using System;
using System.IO;
using System.Net;

namespace Alvotor.AppCtrl.Passkey.Utilities
{
    /// <summary>
    /// The latest version as announced by the version file.
    /// </summary>
    public class VersionInfo
    {
        public string Version { get; set; }

        /// <summary>
        /// Download address of the installer.
        /// </summary>
        public string Url { get; set; }
    }

    public static class VersionTool
    {
        /// <summary>
        /// Reads the version file at the given address: "name=value" lines, of which "Version" and
        /// "Url" (or "DownloadUrl") are taken. Throws when the file names no download address.
        /// </summary>
        public static VersionInfo GetLatestVersion(string url)
        {
            string text;
            using (WebClient client = new WebClient())
            {
                text = client.DownloadString(url);
            }

            VersionInfo info = new VersionInfo();
            using (StringReader reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int equals = line.IndexOf('=');
                    if (equals <= 0) continue;
                    string name = line.Substring(0, equals).Trim();
                    string value = line.Substring(equals + 1).Trim();
                    if (name.Equals("Version", StringComparison.OrdinalIgnoreCase)) info.Version = value;
                    else if (name.Equals("Url", StringComparison.OrdinalIgnoreCase) || name.Equals("DownloadUrl", StringComparison.OrdinalIgnoreCase)) info.Url = value;
                }
            }

            if (String.IsNullOrEmpty(info.Url)) throw new InvalidDataException("No download address in " + url);
            return info;
        }
    }
}
