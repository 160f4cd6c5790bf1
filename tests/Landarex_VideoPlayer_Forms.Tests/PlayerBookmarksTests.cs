using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Alvotor.VideoEngine.Component.Forms;
using Alvotor.VideoEngine.Engine.Bookmarking;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.AMS.ClientTools.Tests;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using Xunit;

namespace Landarex_VideoPlayer_Forms.Tests
{
    /// <summary>
    /// The player program's bookmarks against the running media server: its resume point, and the
    /// program bookmarks that the bookmark dialog's create rows make.
    /// </summary>
    public class PlayerBookmarksTests : IClassFixture<MediaServerFixture>
    {
        private readonly AMSServerAddress _server = new AMSServerAddress("127.0.0.1", MediaServerFixture.WcfPort, "", "");

        /// <summary>
        /// The start parameters of the server's program as Landarex's VideoPlayerManager fills
        /// them for Resume (no start bookmark, TryToPlayMovie false), and the engine 1 minute in.
        /// </summary>
        private StartParameters Start(out VideoEnginePanel engine)
        {
            var start = new StartParameters("SW-7", MediaServerFixture.Program, null, false) { ServerAddress = _server };
            var data = new MiscDataContractClient(AMSServerAddress.Binding(), _server.SvcEP_MiscData());
            start.VMediumEnvelope = data.GetVMediumEnvelopeFromProgram(MediaServerFixture.Program);
            data.Close();
            engine = new VideoEnginePanel { Source = new FileInfo("Movie.mkv"), Duration = TimeSpan.FromMinutes(95).Ticks };
            engine.PositionAsTimeSpan = TimeSpan.FromMinutes(1);
            engine.Audio = 2;
            return start;
        }

        [Fact]
        public void ResumePoint_SavedAtAStopIsSoughtAtAResumeStart()
        {
            VideoEnginePanel engine;
            StartParameters start = Start(out engine);
            var done = new AutoResetEvent(false);
            PlayerBookmarks.KeepResumePoint(start, "SW-7", "Den", engine, (sender, bookmarks, cancelled, error) => done.Set());
            Assert.True(done.WaitOne(20000));

            Bookmark found = null;
            PlayerBookmarks.FindResumePoint(start, "sw-7", point => { found = point; done.Set(); });
            Assert.True(done.WaitOne(20000));
            Assert.Equal(TimeSpan.FromMinutes(1).Ticks, found.Position);
            Assert.Equal(2, found.Audio);

            // Played to its end, the program keeps no resume point.
            engine.PositionAsTimeSpan = engine.DurationAsTimeSpan;
            PlayerBookmarks.KeepResumePoint(start, "SW-7", "Den", engine, (sender, bookmarks, cancelled, error) => done.Set());
            Assert.True(done.WaitOne(20000));
            var data = new MiscDataContractClient(AMSServerAddress.Binding(), _server.SvcEP_MiscData());
            Assert.Empty(data.Player_VBookmarkResume_List(MediaServerFixture.Medium));
            data.Close();
        }

        [Fact]
        public void CreateRows_SaveTheProgramsStartBookmarkAndBookmarks()
        {
            VideoEnginePanel engine;
            VProgram program = Start(out engine).VMediumEnvelope.PrimaryVProgram;
            var done = new AutoResetEvent(false);
            Exception error = null;
            PlayerBookmarks.Create(_server, program, new VBookmark { Position = 0 }, PlayerBookmarks.At(engine), "Opening", (sender, cancelled, ex) => { error = ex; done.Set(); });
            Assert.True(done.WaitOne(20000));
            engine.PositionAsTimeSpan = TimeSpan.FromMinutes(30);
            PlayerBookmarks.Create(_server, program, new VBookmark { Position = -1 }, PlayerBookmarks.At(engine), "Chase", (sender, cancelled, ex) => { error = ex; done.Set(); });
            Assert.True(done.WaitOne(20000));
            Assert.Null(error);

            var browse = new MgrVBrowseContractClient(AMSServerAddress.Binding(), _server.SvcEP_VBrowse());
            VBookmarkSet stored = browse.GetVProgram(MediaServerFixture.Program).Bookmarks;
            browse.Close();
            Assert.Equal("Opening", stored.Start.Description);
            Assert.Equal(TimeSpan.FromMinutes(1), stored.Start.Location);
            VBookmark added = Assert.Single(stored.List);
            Assert.Equal("Chase", added.Description);
            Assert.Equal(VBookmarkType.File, added.Type);
        }
    }
}
