// Stand-in for the built-in video engine program (Landarex_VideoPlayer_Forms.exe), which is not in
// the repository. It renders no video. It speaks the engine's side of the protocol that Landarex's
// VideoPlayerWrapper and ViaWindowsMessages use:
//  - window caption "Video Player (Forms)", registered messages LandarexVideoEngine_Request/_Response;
//  - on start it tells the host window (caption "Landarex") EngineReady (lParam 1);
//  - Request lParam 2/3: the start parameters are read from the clipboard or from Startup.xml in the
//    user data folder, and the file to play is shown;
//  - Request wParam = (int)PlayerAction: Transport_Stop or Cancel ends playback, answered with
//    PlaybackCompleted (lParam 4); any other action is listed;
//  - Request lParam 666 (TerminateEngine) closes the program.
// Start switches: /Fullscreen /Top: /Left: /Right: /Bottom: /SwSerialNo: /NoKeyboard:
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Alvotor.Win32.WindowMessages;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.VideoPlayer;

namespace LandarexVideoEngine
{
    public class EngineForm : Form
    {
        private readonly Dictionary<string, string> _switches;
        private readonly Label _status = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleCenter };

        public EngineForm(Dictionary<string, string> switches)
        {
            _switches = switches;
            Text = "Video Player (Forms)";
            BackColor = Color.Black;
            Controls.Add(_status);
            if (_switches.ContainsKey("FULLSCREEN"))
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            _status.Text = "Waiting for start parameters";
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Respond(ViaWindowsMessages.Command.EngineReady);
        }

        private void Respond(ViaWindowsMessages.Command command)
        {
            WindowMessageTool.PostMessage(ViaWindowsMessages.VideoPlayerHandle, ViaWindowsMessages.AVEResponseID, IntPtr.Zero, new IntPtr((int)command));
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)ViaWindowsMessages.AVERequestID)
            {
                if (m.WParam != IntPtr.Zero) Perform(PlayerActionHelper.Parse(m.WParam.ToInt32()));
                else Command(ViaWindowsMessages.CommandHelper.Parse(m.LParam));
                return;
            }
            base.WndProc(ref m);
        }

        private void Command(ViaWindowsMessages.Command command)
        {
            switch (command)
            {
                case ViaWindowsMessages.Command.StartEngineFromClipboard:
                    using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(Clipboard.GetText(TextDataFormat.UnicodeText))))
                        Play(StartParameters.Read(stream));
                    break;
                case ViaWindowsMessages.Command.StartEngineFromFile:
                    string file = Path.Combine(EltaTo.DataLocations.UserSpecific(EltaTo.DataLocations.LANDAREX).FullName, "Startup.xml");
                    using (var stream = File.OpenRead(file))
                        Play(StartParameters.Read(stream));
                    break;
                case ViaWindowsMessages.Command.TerminateEngine:
                    Close();
                    break;
            }
        }

        private void Play(StartParameters start)
        {
            if (start == null || start.File == null)
            {
                _status.Text = "No playable start parameters";
                Respond(ViaWindowsMessages.Command.PlaybackCompleted);
                return;
            }
            _status.Text = "Playing " + start.File.FullName;
        }

        private void Perform(PlayerAction action)
        {
            if (action == PlayerAction.Transport_Stop || action == PlayerAction.Cancel)
            {
                _status.Text = "Stopped";
                Respond(ViaWindowsMessages.Command.PlaybackCompleted);
                return;
            }
            _status.Text += Environment.NewLine + action;
        }
    }

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                if (!arg.StartsWith("/")) continue;
                int colon = arg.IndexOf(':');
                string key = (colon > 0 ? arg.Substring(1, colon - 1) : arg.Substring(1)).ToUpperInvariant();
                switches[key] = colon > 0 ? arg.Substring(colon + 1) : "True";
            }
            Application.EnableVisualStyles();
            Application.Run(new EngineForm(switches));
        }
    }
}
