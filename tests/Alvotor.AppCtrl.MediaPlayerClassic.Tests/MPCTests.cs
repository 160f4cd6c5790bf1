using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alvotor.AppCtrl.MediaPlayerClassic;
using Xunit;

namespace Alvotor.AppCtrl.MediaPlayerClassic.Tests
{
    public class MPCTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mpc-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        private readonly string _ini;

        public MPCTests()
        {
            // The settings file sits at the path the player's code builds from the application
            // data folder (Mono reads XDG_CONFIG_HOME), "<config>\MPC-BE64\mpc-be64.ini".
            Directory.CreateDirectory(_root);
            string config = Path.Combine(_root, "config");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            _ini = config + @"\MPC-BE64\mpc-be64.ini";
            // Under MONO_IOMAP the backslashes name folders.
            Directory.CreateDirectory(Path.Combine(config, "MPC-BE64"));
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void Settings_ResetChangeAndSave()
        {
            File.WriteAllText(_ini, "[Settings]\r\nAudioGain=1.5\r\nVideoContrast=12\r\n");

            var settings = new MPCSettings(MPCVersion.BE64);
            Assert.True(settings.Exists);
            Assert.Equal(1.5f, settings.Audio_Gain);
            Assert.Equal(12, settings.Video_Contrast);

            settings.ResetDefaults();
            settings.PreferredLanguages_Audio = MPCLanguageHelper.To3LetterString(MPCLanguage.German);
            settings.PreferredLanguages_Subtitle = null;
            settings.Save();

            var reread = new MPCSettings(MPCVersion.BE64);
            Assert.Equal("ger", reread.PreferredLanguages_Audio);
            Assert.Equal("", reread.PreferredLanguages_Subtitle);
            Assert.Equal(0, reread.Video_Contrast);
            Assert.True(reread.Ini.ReadBool("Settings", "EnableWebServer"));
            Assert.True(reread.Ini.HasKey("Settings", "SubtitlesLanguageOrder"));
        }

        [Fact]
        public void Control_StartsThePlayerSendsCommandsAndSeesItClose()
        {
            // The player's fixed install path holds the MPC stand-in. Here that path is relative to
            // the current folder: the existence check reads it as one file name, while Mono starts
            // it with the backslashes turned into folders, so the stand-in goes to both.
            Environment.CurrentDirectory = _root;
            string stub = Path.Combine(RepoRoot(), "stubs", "MPC", "mpc-be64");
            string checkedPath = Path.Combine(_root, @"C:\Program Files\MPC-BE x64\mpc-be64.exe");
            string startedPath = Path.Combine(_root, "C:", "Program Files", "MPC-BE x64", "mpc-be64.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(startedPath));
            File.Copy(stub, startedPath);
            if (!File.Exists(checkedPath))
                File.Copy(stub, checkedPath);
            Process.Start("chmod", "+x \"" + startedPath + "\"").WaitForExit();

            int port = FreePort();
            // As the settings' INIFile writes it (Encoding.Default: a byte-order mark under Mono).
            File.WriteAllText(_ini, "[Settings]\r\nWebServerPort=" + port + "\r\n", System.Text.Encoding.Default);
            string movie = Path.Combine(_root, "movie.mkv");
            File.WriteAllText(movie, "");

            if (!new FileInfo(@"C:\Program Files\MPC-BE x64\mpc-be64.exe").Exists)
            {
                // MONO_IOMAP=all reads the drive-letter path as /Program Files/..., outside this
                // test's folder, where no player is installed: the control refuses to start.
                Assert.Throws<ArgumentException>(() => new MPCControl(MPCVersion.BE64, new FileInfo(movie), 0));
                return;
            }

            var closed = new ManualResetEvent(false);
            // The initial play command comes after the test, so that it cannot undo the pause.
            using (var control = new MPCControl(MPCVersion.BE64, new FileInfo(movie), 60))
            {
                control.OnClosed += (sender, ex) => closed.Set();
                Assert.True(control.Running);

                bool paused = false;
                for (int i = 0; i < 50 && !paused; i++)
                {
                    paused = control.SendCommand(Command.Transport_Pause);
                    if (!paused) Thread.Sleep(100);
                }
                Assert.True(paused);
                Assert.True(control.GotoPosition("01:02:05"));
                Assert.True(control.GotoPosition("50%"));
                string state = new WebClient().DownloadString("http://127.0.0.1:" + port + "/variables.html");
                Assert.Contains("<p id=\"state\">1</p>", state);
                Assert.Contains("<p id=\"position\">50%</p>", state);
                Assert.Contains("movie.mkv", state);

                control.SendQuit();
                Assert.True(closed.WaitOne(10000));
                Assert.False(control.Running);
                Assert.False(control.SendCommand(Command.Transport_Play));
            }
            string log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(startedPath), "mpc-be64.log"));
            Assert.Contains("wm_command=888", log);
            Assert.Contains("position=01%3A02%3A05", log);
            Assert.Contains("wm_command=816", log);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string RepoRoot([System.Runtime.CompilerServices.CallerFilePath] string path = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(path));
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
