using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace EltaTo.IWS.Upgrading
{
    /// <summary>
    /// The result an upgrade script leaves in the stage folder (Result.ini), e.g.
    /// [Result] Success=1, Version=1.2.3, When=2012/08/01 03:00:00, ErrorMsg=...
    /// </summary>
    public class UpgradeResult
    {
        public bool Success { get; set; }
        public string Version { get; set; }
        public DateTime When { get; set; }
        public string ErrorMsg { get; set; }

        /// <summary>
        /// Reads the result file; null when the script left none.
        /// </summary>
        public static UpgradeResult Read(FileInfo resultIni)
        {
            if (resultIni == null) return null;
            resultIni.Refresh();
            if (!resultIni.Exists) return null;

            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in File.ReadAllLines(resultIni.FullName))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("[")) continue;
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }

            UpgradeResult result = new UpgradeResult();
            string s;
            result.Success = values.TryGetValue("Success", out s) && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));
            result.Version = values.TryGetValue("Version", out s) ? s : "";
            result.ErrorMsg = values.TryGetValue("ErrorMsg", out s) ? s : "";
            DateTime when;
            if (values.TryGetValue("When", out s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out when))
                result.When = when;
            else
                result.When = resultIni.LastWriteTime;
            return result;
        }
    }
}
