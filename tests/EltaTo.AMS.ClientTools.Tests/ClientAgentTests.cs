using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent.MiscData;
using EltaTo.AMS.ClientTools.Agent.Video.Browser.Fetch;
using EltaTo.AMS.ClientTools.Agent.Video.Editor;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.AMS.MediaServer.Core;
using EltaTo.IWS.ClientTools;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.Storage;
using EltaTo.AMS.Tests;
using Xunit;

namespace EltaTo.AMS.ClientTools.Tests
{
    /// <summary>
    /// The media server, started in this process on loopback ports with one medium (a movie with
    /// cover art) in a temporary storage location.
    /// </summary>
    public class MediaServerFixture : IDisposable
    {
        // Free ports, so that runs side by side don't meet (clients take HTTP at the WCF port + 1).
        public static readonly int WcfPort = LoopbackPorts.FreePorts(3), HttpPort = WcfPort + 1, TcpPort = WcfPort + 2, IwsPort = LoopbackPorts.FreePorts(2);
        public static readonly Guid Medium = new Guid("44444444-0000-0000-0000-000000000001");
        public static readonly Guid Program = new Guid("44444444-0000-0000-0000-000000000002");

        public DirectoryInfo Root;
        public string ArtMD5;
        public ServerCore Core;

        public MediaServerFixture()
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ams-ct-" + Guid.NewGuid().ToString("N")));
            DirectoryInfo data = Root.CreateSubdirectory("data");
            DirectoryInfo location = Root.CreateSubdirectory("loc");
            Environment.SetEnvironmentVariable("LMSHARES_DIR", Root.CreateSubdirectory("shares").FullName);

            byte[] jpg;
            using (var bitmap = new Bitmap(60, 90))
            using (var ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(ms, ImageFormat.Jpeg);
                jpg = ms.ToArray();
            }
            ArtMD5 = BitConverter.ToString(MD5.Create().ComputeHash(jpg)).Replace("-", "").ToLowerInvariant();
            File.WriteAllBytes(Path.Combine(location.FullName, "Movie.mkv"), new byte[4096]);
            File.WriteAllText(Path.Combine(location.FullName, "Movie.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><medium guid=\"" + Medium + "\" vdbid=\"0\" artmd5=\"" + ArtMD5 +
                "\" title=\"Movie\" display=\"Movie\" kind=\"File\"><program guid=\"" + Program + "\" title=\"Movie\" display=\"Movie\" expires=\"never\"" +
                " visible=\"true\" rating=\"PG\" userrating=\"PG\" released=\"2010-05-01\" runtime=\"95\"><plot>About it.</plot>" +
                "<genres><genre name=\"Drama\" rank=\"1\" /></genres><series title=\"Movie\" display=\"Movie\" /></program></medium>");
            using (var zip = System.IO.Compression.ZipFile.Open(Path.Combine(location.FullName, "Movie.amsart"), System.IO.Compression.ZipArchiveMode.Create))
            using (Stream s = zip.CreateEntry(ArtMD5 + ".JPG").Open())
                s.Write(jpg, 0, jpg.Length);

            StorageLocation storage = new StorageLocation(location.FullName);
            storage.SetReadMedia_All();
            Configuration config = new Configuration();
            config.WcfPort = WcfPort;
            config.HttpPort = HttpPort;
            config.TcpPort = TcpPort;
            config.StorageLocation_MonitorDelay = 0;
            config.StorageLocation_MonitorInterval = 1;
            config.IwsVideoIdentificationCredentials = new IWSServerAddress("127.0.0.1", IwsPort, "tester", "secret");
            config.AddStorageLocation(storage);
            Configuration.SaveToFile(new FileInfo(Path.Combine(data.FullName, "AMSServerConfig.xml")), config);

            Core = ServerCore.GetInstance(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory), data);
            Core.Start();
            DateTime end = DateTime.Now.AddSeconds(60);
            while (true)
            {
                try
                {
                    using (var client = new WebClient())
                        if (client.DownloadString("http://127.0.0.1:" + HttpPort + "/ams/akemi/api/media/video/medium/count").Contains("count=\"1\"")) break;
                }
                catch (WebException) { }
                if (DateTime.Now > end) throw new TimeoutException("Media server did not load the medium");
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            Core.Stop();
            try { Root.Delete(true); } catch { }
        }
    }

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
