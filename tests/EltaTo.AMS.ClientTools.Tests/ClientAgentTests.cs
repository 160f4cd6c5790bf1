using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent.MiscData;
using EltaTo.AMS.ClientTools.Agent.Video.Browser.Fetch;
using EltaTo.AMS.ClientTools.Agent.Video.Editor;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.Storage;
using Xunit;

namespace EltaTo.AMS.ClientTools.Tests
{
    /// <summary>
    /// The front end's server agents (client side of 003) against the running media server.
    /// </summary>
    public class ClientAgentTests : IClassFixture<MediaServerFixture>
    {
        private readonly MediaServerFixture F;
        private readonly AMSServerAddress _server = new AMSServerAddress("127.0.0.1", MediaServerFixture.WcfPort, "", "");

        public ClientAgentTests(MediaServerFixture fixture)
        {
            F = fixture;
        }

        [Fact]
        public void BrowseAndFetch_GetTheServersSeriesAndProgram()
        {
            var browse = new MgrVBrowseContractClient(AMSServerAddress.Binding(), _server.SvcEP_VBrowse());
            int total;
            List<VSeries> series = browse.ListVSeries(0, int.MaxValue, out total, null, null, null, null, default(AudienceRating), true, "", true);
            Assert.Equal("Movie", Assert.Single(series).TitleDisplay);
            Assert.Equal(MediaServerFixture.Medium, browse.GetVMediumFromProgram(MediaServerFixture.Program).Guid);
            browse.Close();

            VProgram fetched = null;
            Exception error = null;
            var agent = new FetchVideoAgent<VProgram>(_server);
            agent.OnComplete += (sender, item, cancelled, ex) => { fetched = item; error = ex; };
            agent.Start(MediaServerFixture.Program, true);
            Assert.Null(error);
            Assert.Equal("Movie", fetched.TitleDisplay);

            // Started in the background from a thread with a context (a window's), the reply comes
            // through that context.
            var context = new PostCounter();
            var done = new ManualResetEvent(false);
            agent.OnComplete += (sender, item, cancelled, ex) => done.Set();
            SynchronizationContext.SetSynchronizationContext(context);
            try { agent.Start(MediaServerFixture.Program, false); }
            finally { SynchronizationContext.SetSynchronizationContext(null); }
            Assert.True(done.WaitOne(20000));
            Assert.Equal(1, context.Posts);
        }

        [Fact]
        public void EditAgent_StampsLastPlayedOnAndSavesTheZoom()
        {
            var done = new ManualResetEvent(false);
            Exception error = null;
            var agent = new EditVideoAgent<VProgram>(_server);
            agent.OnComplete += (sender, cancelled, ex) => { error = ex; done.Set(); };
            DateTime stamp = new DateTime(2020, 1, 2, 3, 4, 5);
            agent.StartEdit(new List<Guid> { MediaServerFixture.Program }, stamp, ZoomMode.Zoom);
            Assert.True(done.WaitOne(20000));
            Assert.Null(error);

            var browse = new MgrVBrowseContractClient(AMSServerAddress.Binding(), _server.SvcEP_VBrowse());
            VProgram edited = browse.GetVProgram(MediaServerFixture.Program);
            Assert.Equal(stamp, edited.LastPlayedOn);
            Assert.Equal(ZoomMode.Zoom, edited.ZoomMode);
            browse.Close();
        }

        [Fact]
        public void ResumeAgent_ListsWhatAPlayerSaved()
        {
            var data = new MiscDataContractClient(AMSServerAddress.Binding(), _server.SvcEP_MiscData());
            data.Player_VBookmarkResume_Save(new VBookmarkResume { MediumGuid = MediaServerFixture.Medium, PlayerSwSerialNo = "PLAYER-1", Type = VBookmarkType.File, Position = 600000000 });
            data.Close();

            var done = new ManualResetEvent(false);
            List<VBookmarkResume> list = null;
            var agent = new PlayerVBookmarkResumeAgent(_server);
            agent.OnComplete += (sender, bookmarks, cancelled, ex) => { list = bookmarks; done.Set(); };
            agent.FetchList(MediaServerFixture.Medium);
            Assert.True(done.WaitOne(20000));
            Assert.Equal("PLAYER-1", Assert.Single(list).PlayerSwSerialNo);
        }

        private class PostCounter : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref Posts);
                base.Post(d, state);
            }
        }

        [Fact]
        public void CoverArtCache_FetchesOnceThenServesFromDisk()
        {
            var folder = Directory.CreateDirectory(Path.Combine(F.Root.FullName, "art-cache"));
            var cache = new CoverArtCache(folder);
            var done = new ManualResetEvent(false);
            FileInfo announced = null;
            cache.OnCoverArtAvailable += (sender, md5, kind, height, width, location) => { announced = location; done.Set(); };

            Assert.Null(cache.GetFileInfo(_server, F.ArtMD5, MediaKind.Video, 45, 30));
            Assert.True(done.WaitOne(20000));
            Assert.True(announced.Length > 0);
            Assert.Equal(announced.FullName, cache.GetFileInfo(_server, F.ArtMD5, MediaKind.Video, 45, 30).FullName);

            cache.Clear(MediaKind.Video);
            Assert.False(File.Exists(announced.FullName));
        }
    }
}
