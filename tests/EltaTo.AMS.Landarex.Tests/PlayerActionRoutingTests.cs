using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.VideoPlayerSystem;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    /// <summary>
    /// The actions Configuration's default maps bind (Pause key, MCE Skip, Streamzap Next and Stop, the I key;
    /// Configuration itself holds WPF types and does not load under Mono) reach the MPC player (its
    /// stand-in from stubs/MPC) through MediaPlayerClassicWrapper, as VideoPlayerManager hands them on.
    /// </summary>
    public class PlayerActionRoutingTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "route-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _oldDirectory = Environment.CurrentDirectory;

        public PlayerActionRoutingTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void KeyboardAndRemotePresses_ReachTheMpcPlayer()
        {
            // The stand-in goes to the player's install path (relative to the current folder, read
            // as one name and as folders), its settings name a free loopback port.
            Environment.CurrentDirectory = _root;
            string config = Path.Combine(_root, "config");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Directory.CreateDirectory(Path.Combine(config, "MPC-BE64"));
            string stub = Path.Combine(RepoRoot(), "stubs", "MPC", "mpc-be64");
            string startedPath = Path.Combine(_root, "C:", "Program Files", "MPC-BE x64", "mpc-be64.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(startedPath));
            File.Copy(stub, startedPath);
            if (!File.Exists(Path.Combine(_root, @"C:\Program Files\MPC-BE x64\mpc-be64.exe")))
                File.Copy(stub, Path.Combine(_root, @"C:\Program Files\MPC-BE x64\mpc-be64.exe"));
            Process.Start("chmod", "+x \"" + startedPath + "\"").WaitForExit();
            int port = EltaTo.AMS.Tests.LoopbackPorts.FreePorts(1);
            File.WriteAllText(config + @"\MPC-BE64\mpc-be64.ini", "[Settings]\r\nWebServerPort=" + port + "\r\n");
            string movie = Path.Combine(_root, "movie.mkv");
            File.WriteAllText(movie, "");

            using (var player = new MediaPlayerClassicWrapper(new FileInfo(movie), 60, null))
            {
                for (int i = 0; i < 50; i++)
                {
                    try { new WebClient().DownloadString("http://127.0.0.1:" + port + "/variables.html"); break; }
                    catch (WebException) { Thread.Sleep(100); }
                }

                player.PerformAction(new ActionRequestMessage(PlayerAction.Transport_Pause, PlayerActionSource.Keyboard));
                player.PerformAction(new ActionRequestMessage(PlayerAction.SeekForward, PlayerActionSource.MCERemote));
                player.PerformAction(new ActionRequestMessage(PlayerAction.Transport_Next, PlayerActionSource.StreamzapRemote));
                // The I key reaches the wrapper as KeyPress and switches the audio stream.
                player.PerformAction(new ActionRequestMessage(System.Windows.Input.Key.I, false, PlayerActionSource.Keyboard));

                // Stop quits the player and is handed back, so VideoPlayerManager closes the wrapper.
                var stop = new ActionRequestMessage(PlayerAction.Transport_Stop, PlayerActionSource.StreamzapRemote);
                player.PerformAction(stop);
                Assert.False(stop.Handled);
            }
            string log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(startedPath), "mpc-be64.log"));
            Assert.Contains("wm_command=888", log);   // pause
            Assert.Contains("wm_command=902", log);   // jump forward (medium)
            Assert.Contains("wm_command=922", log);   // next chapter
            Assert.Contains("wm_command=952", log);   // next audio stream
            Assert.Contains("wm_command=816", log);   // exit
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
