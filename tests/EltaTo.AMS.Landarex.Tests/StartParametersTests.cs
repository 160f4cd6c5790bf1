using System;
using System.IO;
using Alvotor.VideoEngine.Engine.Bookmarking;
using Alvotor.VideoEngine.Engine.Support;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.Landarex.VideoPlayer;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    public class StartParametersTests
    {
        /// <summary>
        /// The start parameters go to the engine as DataContract XML (by clipboard or Startup.xml):
        /// what the engine reads back is what the player wrote.
        /// </summary>
        [Fact]
        public void WrittenStartParameters_ReadBackForTheEngine()
        {
            Guid program = Guid.NewGuid();
            var start = new StartParameters("SW-1", program, new Bookmark(2, 1234567L, 3, 1), true);
            start.File = new FileInfo(Path.Combine(Path.GetTempPath(), "movie.mkv"));
            start.ServerAddress = new AMSServerAddress("127.0.0.1", 5150, "", "");
            start.VideoRenderingPath = new VideoRenderingPath(VideoDecoderType.ffmpeg, VideoRendererType.EVR);
            start.AudioRenderingPaths.Add(new AudioRenderingPath(AudioDecoderType.LPCM, 6, "HDMI"));

            using (var stream = new MemoryStream())
            {
                Assert.True(start.Write(stream));
                stream.Position = 0;
                StartParameters read = StartParameters.Read(stream);

                Assert.Equal("SW-1", read.SwSerialNo);
                Assert.Equal(program, read.ProgramGuid);
                Assert.True(read.TryToPlayMovie);
                Assert.Equal(start.File.FullName, read.File.FullName);
                Assert.Equal("http://127.0.0.1:5150/ams/akemi/management/data", read.ServerAddress.SvcEP_MiscData().Uri.ToString());
                Assert.Equal(2, read.StartBookmark.Title);
                Assert.Equal(1234567L, read.StartBookmark.Position);
                Assert.Equal(VideoDecoderType.ffmpeg, read.VideoRenderingPath.Decoder);
                Assert.Equal(6, read.AudioRenderingPaths[0].Channels);
                Assert.Equal("HDMI", read.AudioRenderingPaths[0].Renderer);
            }
        }

        [Fact]
        public void UnreadableData_GivesNull()
        {
            using (var stream = new MemoryStream(new byte[] { 1, 2, 3 }))
                Assert.Null(StartParameters.Read(stream));
        }
    }
}
