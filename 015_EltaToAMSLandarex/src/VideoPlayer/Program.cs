using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.VideoPlayer
{
    /// <summary>
    /// Start of the player program Landarex_VideoPlayer_Forms, which Landarex's VideoPlayerWrapper
    /// runs with the switches /Fullscreen /Top: /Left: /Right: /Bottom: /SwSerialNo: /NoKeyboard:.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The file through which Landarex hands over the start parameters when the clipboard fails.
        /// </summary>
        public const string STARTUP_FILE_NAME = "Startup.xml";

        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmMain(ParseSwitches(args)));
        }

        /// <summary>
        /// "/Name:value" gives NAME = value, "/Name" gives NAME = True; other arguments are ignored.
        /// </summary>
        public static Dictionary<string, string> ParseSwitches(string[] args)
        {
            var switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                if (!arg.StartsWith("/")) continue;
                int colon = arg.IndexOf(':');
                string key = (colon > 0 ? arg.Substring(1, colon - 1) : arg.Substring(1)).ToUpperInvariant();
                switches[key] = colon > 0 ? arg.Substring(colon + 1) : "True";
            }
            return switches;
        }

        /// <summary>
        /// The start parameters Landarex announced with the command: from the clipboard, or from
        /// Startup.xml in Landarex's user data folder. Null for any other command or unreadable data.
        /// </summary>
        public static StartParameters ReadStartParameters(ViaWindowsMessages.Command command, DirectoryInfo userSpecificDataLocation)
        {
            switch (command)
            {
                case ViaWindowsMessages.Command.StartEngineFromClipboard:
                    // The text is what StartParameters.Write gave, read back as UTF-8 by the wrapper.
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Clipboard.GetText(TextDataFormat.UnicodeText))))
                        return StartParameters.Read(stream);
                case ViaWindowsMessages.Command.StartEngineFromFile:
                    FileInfo file = new FileInfo(Path.Combine(userSpecificDataLocation.FullName, STARTUP_FILE_NAME));
                    if (!file.Exists) return null;
                    using (var stream = file.OpenRead())
                        return StartParameters.Read(stream);
            }
            return null;
        }
    }
}
