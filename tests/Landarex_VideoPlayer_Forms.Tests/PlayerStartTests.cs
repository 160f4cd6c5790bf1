using System;
using System.IO;
using System.Windows.Forms;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.VideoPlayer;
using Xunit;

namespace Landarex_VideoPlayer_Forms.Tests
{
    public class PlayerStartTests
    {
        /// <summary>
        /// Start handshake: what Landarex's VideoPlayerWrapper writes to Startup.xml in its user data
        /// folder is what the player program plays on StartEngineFromFile.
        /// </summary>
        [Fact]
        public void StartEngineFromFile_ReadsStartupXmlOfTheUserDataFolder()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "player-start-" + Guid.NewGuid().ToString("N")));
            try
            {
                var start = new StartParameters { File = new FileInfo(Path.Combine(folder.FullName, "movie.mkv")), ShowFullReleaseDate = true };
                start.ServerAddress = new AMSServerAddress("127.0.0.1", 5150, "", "");
                using (var stream = File.Create(Path.Combine(folder.FullName, Program.STARTUP_FILE_NAME)))
                    Assert.True(start.Write(stream));

                StartParameters read = Program.ReadStartParameters(ViaWindowsMessages.Command.StartEngineFromFile, folder);

                Assert.Equal(start.File.FullName, read.File.FullName);
                Assert.Equal("127.0.0.1", read.ServerAddress.IPAddress);
                Assert.True(read.ShowFullReleaseDate);
                // Without the file there is nothing to play (the player then reports PlaybackCompleted).
                File.Delete(Path.Combine(folder.FullName, Program.STARTUP_FILE_NAME));
                Assert.Null(Program.ReadStartParameters(ViaWindowsMessages.Command.StartEngineFromFile, folder));
            }
            finally
            {
                folder.Delete(true);
            }
        }

        /// <summary>
        /// Start handshake by the clipboard: the text VideoPlayerWrapper puts there (what
        /// StartParameters.Write gave, read back through a StreamReader) is what the player plays.
        /// </summary>
        [Fact]
        public void StartEngineFromClipboard_ReadsTheTextTheWrapperPutThere()
        {
            var start = new StartParameters { File = new FileInfo(Path.Combine(Path.GetTempPath(), "movie.mkv")), SwSerialNo = "SW-1" };
            using (var stream = new MemoryStream())
            {
                var reader = new StreamReader(stream);
                start.Write(stream);
                stream.Position = 0;
                Clipboard.SetText(reader.ReadToEnd(), TextDataFormat.UnicodeText);
            }

            StartParameters read = Program.ReadStartParameters(ViaWindowsMessages.Command.StartEngineFromClipboard, null);

            Assert.Equal(start.File.FullName, read.File.FullName);
            Assert.Equal("SW-1", read.SwSerialNo);
        }

        [Fact]
        public void Switches_AreReadAsVideoPlayerWrapperWritesThem()
        {
            var switches = Program.ParseSwitches(new[] { "/Fullscreen", "/Top:12.5", "/SwSerialNo:SW-1", "x" });

            Assert.Equal("True", switches["FULLSCREEN"]);
            Assert.Equal("12.5", switches["top"]);
            Assert.Equal("SW-1", switches["SWSERIALNO"]);
            Assert.Equal(3, switches.Count);
        }
    }
}
