using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alvotor.Utilities.MediaIDServices.TheMovieDB;
using EltaTo.IWS.ClientTools.Agent;
using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.VideoMetadata.Database.Data;
using EltaTo.IWS.VideoMetadata.Database.Data.Base;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using Xunit;

namespace EltaTo.IWS.ClientTools.Tests
{
    [Collection("standins")]
    public class AgentTests
    {
        private readonly StandInFixture _s;

        public AgentTests(StandInFixture s)
        {
            _s = s;
        }

        private string SignIn(IWSServerAddress server, AgentTarget target, string password)
        {
            UserRecord user = null;
            string token = null;
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            SignInAgent agent = new SignInAgent(server, target);
            agent.OnComplete += (sender, u, t, cancelled, e) => { user = u; token = t; error = e; done.Set(); };
            agent.SignIn(server.UserName, password);
            Assert.True(done.WaitOne(20000));
            Assert.Null(error);
            return user == null ? null : token;
        }

        [Fact]
        public void SignIn_MetadataServerChecksThePassword_LicenseServerRefuses()
        {
            Assert.False(String.IsNullOrEmpty(SignIn(_s.Metadata, AgentTarget.VideoMetadata, "secret")));
            Assert.Null(SignIn(_s.Metadata, AgentTarget.VideoMetadata, "wrong"));
            Assert.Null(SignIn(_s.Licensing, AgentTarget.License, "secret"));
        }

        [Fact]
        public void Identify_DiscById_GivesMediumAndCoverArt()
        {
            string token = SignIn(_s.Metadata, AgentTarget.VideoMetadata, "secret");
            List<VMediumBundle> mediums = null;
            Dictionary<string, Stream> arts = null;
            ManualResetEvent done = new ManualResetEvent(false);
            IdentifyAgent agent = new IdentifyAgent(_s.Metadata, true);
            agent.OnComplete += (sender, m, a, cancelled, e) => { mediums = m; arts = a; done.Set(); };
            agent.Identify_L2_Disc(token, new List<BaseIDRecord>() { new BaseIDRecord() { Identifier = StandInFixture.DISC_ID, Kind = DiscIDKind.MicrosoftID } });
            Assert.True(done.WaitOne(20000));

            Assert.Equal("The Matrix", mediums.Single().Medium.TitleDisplay);
            Assert.True(arts.ContainsKey(_s.ArtMD5));
        }

        [Fact]
        public void ToImport_RequestIsFoundAfterItWasMade()
        {
            string token = SignIn(_s.Metadata, AgentTarget.VideoMetadata, "secret");
            List<BaseIDRecord> ids = new List<BaseIDRecord>() { new BaseIDRecord() { Identifier = "B00005JKZY", Kind = DiscIDKind.ASIN } };
            Assert.Null(RunToImport(a => a.CheckAlreadyRequested(token, MediumKind.DVD, ids)));

            ToImportRecord made = RunToImport(a => a.MakeRequest(token, new ToImportRecord() { Kind = MediumKind.DVD, ASIN = "B00005JKZY" }));
            ToImportRecord found = RunToImport(a => a.CheckAlreadyRequested(token, MediumKind.DVD, ids));
            Assert.Equal(made.Id, found.Id);
        }

        private ToImportRecord RunToImport(Action<ToImportAgent> start)
        {
            ToImportRecord record = null;
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ToImportAgent agent = new ToImportAgent(_s.Metadata);
            agent.OnComplete += (sender, r, cancelled, e) => { record = r; error = e; done.Set(); };
            start(agent);
            Assert.True(done.WaitOne(20000));
            Assert.Null(error);
            return record;
        }

        [Fact]
        public void TheMovieDB_TitleSearch_GivesBundleWithPoster()
        {
            List<VMediumBundle> mediums = null;
            Dictionary<string, Stream> arts = null;
            ManualResetEvent done = new ManualResetEvent(false);
            TheMovieDBAgent agent = new TheMovieDBAgent();
            agent.TmdbConnection = new TmdbConnection(_s.TmdbUrl, "test-key");
            agent.OnComplete += (sender, m, a, cancelled, e) => { mediums = m; arts = a; done.Set(); };
            agent.Identify("matrix");
            Assert.True(done.WaitOne(20000));

            VMediumBundle bundle = mediums.Single();
            Assert.Equal("Matrix, The", bundle.Medium.Title);
            Assert.Equal(136, bundle.Programs[0].RunningTime);
            Assert.Equal(_s.ArtMD5, bundle.Medium.ArtMD5);
            Assert.True(arts.ContainsKey(_s.ArtMD5));
        }

        [Fact]
        public void CoverArtCache_FetchesArtFromTheMetadataServer()
        {
            DirectoryInfo cache = new DirectoryInfo(Path.Combine(_s.Folder.FullName, "cache"));
            FileInfo got = null;
            ManualResetEvent done = new ManualResetEvent(false);
            CoverArtCache cac = new CoverArtCache(cache);
            cac.OnCoverArtAvailable += (sender, md5, location) => { got = location; done.Set(); };
            Assert.Null(cac.GetFileInfo(_s.Metadata, _s.ArtMD5));
            Assert.True(done.WaitOne(20000));
            Assert.Equal(new FileInfo(Path.Combine(_s.Folder.FullName, _s.ArtMD5 + ".jpg")).Length, got.Length);
            Assert.NotNull(cac.GetFileInfo(_s.Metadata, _s.ArtMD5));
        }

        [Fact]
        public void UpgradeCheck_LicenseServerOffersNoUpgrade()
        {
            DirectoryInfo stage = new DirectoryInfo(Path.Combine(_s.Folder.FullName, "stage"));
            Assert.Null(UpgradeTools.Check(_s.Licensing, stage, "AX01-TEST"));
            Assert.Null(UpgradeTools.GetResult(stage));
        }
    }
}
