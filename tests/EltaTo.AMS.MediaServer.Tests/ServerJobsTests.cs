using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using EltaTo.AMS.MediaServer.Core;
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Video.Database;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.Storage;
using Stubs.LandarexPlayer;
using Xunit;

namespace EltaTo.AMS.MediaServer.Tests
{
    /// <summary>
    /// The media server's jobs, each run from the server started by the fixture.
    /// </summary>
    public partial class ServerJobsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture F;

        public ServerJobsTests(ServerFixture fixture)
        {
            F = fixture;
        }

        private static bool Accepts(int port)
        {
            try { using (TcpClient c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch (SocketException) { return false; }
        }

        [Fact]
        public void StartStop_WritesConfigurationAndOpensThenClosesHttpTcpWcf()
        {
            Assert.Contains("<HttpPort>" + ServerFixture.HttpPort + "</HttpPort>", File.ReadAllText(Path.Combine(F.Data.FullName, "AMSServerConfig.xml")));
            Assert.True(Accepts(ServerFixture.TcpPort));
            Assert.True(Wcf.Client<IManagementClient>("management").GetCapabilities().Video);

            F.Core.Stop();
            ServerFixture.WaitFor(() => !Accepts(ServerFixture.HttpPort) && !Accepts(ServerFixture.TcpPort) && !Accepts(ServerFixture.WcfPort));

            // With the WCF port taken the service host does not open, and the server stays up.
            TcpListener taken = new TcpListener(IPAddress.Loopback, ServerFixture.WcfPort);
            taken.Start();
            try
            {
                F.Core.Start();
                F.WaitUntilServing();
                System.Threading.Thread.Sleep(3000);
                Assert.False(F.Core.IsRunning());
            }
            finally
            {
                taken.Stop();
                F.Core.Stop();
            }

            F.Core.Start();
            F.WaitUntilServing();
            ServerFixture.WaitFor(() => Wcf.Client<IManagementClient>("management").GetCapabilities() != null);
        }

        [Fact]
        public void Storage_ScanFillsDatabase_AndAnOfflineLocationTakesItsMediaAway()
        {
            VDatabase db = F.Core.VDatabase;
            int total;
            Assert.Equal("MovieOne", db.GetMedium(ServerFixture.MovieMedium).Title);
            Assert.Contains("Drama", db.ListGenres(0, 50, out total, null));
            Assert.Contains("Favourites", db.ListCategories(0, 50, out total, null));
            Assert.Contains("Jane Doe", db.ListParticipants(0, 50, out total, null, ParticipantKind.Actor));
            Assert.Contains(db.ListAllSeries(0, 50, out total, "Title", true), s => s.TitleDisplay == "Extras");

            // A file in the folder's place: the monitor can neither find nor create the folder.
            string folder = F.LocationB.FullName.TrimEnd('/'), blocker = folder + ".file";
            File.WriteAllText(blocker, "");
            Directory.Move(folder, folder + "-away");
            File.Move(blocker, folder);
            ServerFixture.WaitFor(() => db.GetMedium(ServerFixture.ExtraMedium) == null);
            Assert.NotNull(db.GetMedium(ServerFixture.MovieMedium));

            File.Delete(folder);
            Directory.Move(folder + "-away", folder);
            ServerFixture.WaitFor(() => db.GetMedium(ServerFixture.ExtraMedium) != null);
        }

        [Fact]
        public void Storage_ReportSelectionFollowWriteStrategy_AndCleanRemovesTempFiles()
        {
            IStorageClient storage = Wcf.Client<IStorageClient>("storage");
            string temp = Path.Combine(F.LocationA.FullName, "$$left.mkv");
            File.WriteAllText(temp, "");

            StorageLocationReport report = storage.GetStorageReport();
            Assert.False(report.LicensedStorageExceeded);
            Assert.True(report.Entries.All(e => e.Online && e.BytesAvailable > 0));
            Assert.Equal(F.LocationA.FullName.TrimEnd('/') + "/", storage.SelectStorageLocation(MediaKind.Video, 1000).LocationURL);
            Assert.Null(storage.SelectStorageLocation(MediaKind.Audio, 1000));
            Assert.Null(storage.SelectStorageLocation(MediaKind.Video, ulong.MaxValue));

            storage.CleanAllStorage();
            ServerFixture.WaitFor(() => !File.Exists(temp));
            Assert.True(File.Exists(Path.Combine(F.LocationA.FullName, "Movies", "MovieOne.mkv")));
        }

        [Fact]
        public void Http_MetadataApi_CountsListsFiltersSortsAndGets()
        {
            string api = "/ams/akemi/api/media/video";
            Assert.Contains("<genres count=", ServerFixture.Get(api + "/genre/count"));
            string drama = ServerFixture.Get(api + "/program/list/0/10/NotRated?Genre=Drama");
            Assert.Contains("Movie One", drama);
            Assert.DoesNotContain("Extra Feature", drama);
            string sorted = ServerFixture.Get(api + "/program/list/0/10/NotRated?SortBy=Title&SortAscending=false");
            Assert.True(sorted.IndexOf("Old News") < sorted.IndexOf("Extra Feature"));
            Assert.Contains("Movie One", ServerFixture.Get(api + "/program/get/" + ServerFixture.MovieProgram));
            Assert.Contains(ServerFixture.MovieMedium.ToString(), ServerFixture.Get(api + "/medium/findfromprogram/" + ServerFixture.MovieProgram));
            Assert.NotEmpty(ServerFixture.Get("/ams/akemi/api/version").Trim());
            Assert.Contains("/ams/akemi/api/media/video", ServerFixture.Get("/ams/akemi/api/help"));
        }

        [Fact]
        public void Http_CoverArt_PostedArtIsServedScaled()
        {
            byte[] jpg = ServerFixture.Jpeg(200, 300);
            string md5;
            using (WebClient client = new WebClient())
                md5 = client.Encoding.GetString(client.UploadData("http://127.0.0.1:" + ServerFixture.HttpPort + "/ams/akemi/management/veditor/coverart", "POST", jpg));

            using (WebClient client = new WebClient())
            using (System.Drawing.Image scaled = System.Drawing.Image.FromStream(new MemoryStream(client.DownloadData(
                "http://127.0.0.1:" + ServerFixture.HttpPort + "/ams/akemi/api/media/video/art/" + md5 + "?height=60&width=40"))))
            {
                Assert.Equal(60, scaled.Height);
            }
            WebException refused = Assert.Throws<WebException>(() => ServerFixture.Get("/ams/akemi/management/veditor/coverart"));
            Assert.Equal(HttpStatusCode.MethodNotAllowed, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void Http_ConfigPage_ChangesSettingsOnlyWithThePassword()
        {
            DirectoryInfo added = F.Root.CreateSubdirectory("added");
            NameValueCollection form = new NameValueCollection { { "Add", "Add" }, { "lstDrive", "/" }, { "txtNewLocation", added.FullName.Trim('/') } };
            using (WebClient client = new WebClient())
            {
                form["txtPassword"] = "wrong";
                Assert.Contains("Invalid administration password", Encoding.UTF8.GetString(client.UploadValues("http://127.0.0.1:" + ServerFixture.HttpPort + "/ams/akemi/config/storage/add", form)));
                Assert.DoesNotContain(F.Core.Config.StorageLocations, l => l.LocationURL.StartsWith(added.FullName));

                form["txtPassword"] = F.Core.Config.Password;
                client.UploadValues("http://127.0.0.1:" + ServerFixture.HttpPort + "/ams/akemi/config/storage/add", form);
            }
            Assert.Contains(F.Core.Config.StorageLocations, l => l.LocationURL.StartsWith(added.FullName));
            Assert.Contains(added.FullName, File.ReadAllText(Path.Combine(F.Data.FullName, "AMSServerConfig.xml")));
        }

        [Fact]
        public void Wcf_ManagementSignInAndBrowse_Answer()
        {
            Assert.True(Wcf.Client<IManagementClient>("management").GetCapabilities().Video);
            ISignInClient signIn = Wcf.Client<ISignInClient>("signin");
            SessionID session = new SessionID(Guid.NewGuid());
            Assert.ThrowsAny<Exception>(() => signIn.SignIn(session, "user", "bad"));
            signIn.SignIn(session, "user", "admin");
            signIn.SignOut(session);

            IMgrVBrowseContract browse = Wcf.Client<IMgrVBrowseContract>("vbrowser");
            int total;
            List<VProgram> programs = browse.ListVPrograms(0, 10, out total, null, "Drama", null, null, Guid.Empty, AudienceRating.NotRated, null, "Title", true);
            Assert.Contains("Movie One", programs.Select(p => p.TitleDisplay));
            Assert.DoesNotContain("Extra Feature", programs.Select(p => p.TitleDisplay));
            Assert.Contains("Jane Doe", browse.ListVParticipants(0, 10, out total, null, ParticipantKind.Any, AudienceRating.NotRated, null, true));
            Assert.Equal(ServerFixture.MovieMedium, browse.GetVMediumFromProgram(ServerFixture.MovieProgram).Guid);
            Assert.True(browse.TotalVSeries() >= 3);
        }

        [Fact]
        public void Wcf_Editor_AddsEditsDeletesSeries_KeepsBookmarks_AndImportsAMedium()
        {
            IMgrVEditContract edit = Wcf.Client<IMgrVEditContract>("veditor");
            IMgrVBrowseContract browse = Wcf.Client<IMgrVBrowseContract>("vbrowser");
            VSeries series = edit.AddVSeries("", true, true, 0, "Collection", "Collection", "A set.", "test");
            edit.EditVSeries(new List<Guid> { series.Guid }, null, null, null, null, null, "Collection Two", null, null);
            Assert.Equal("Collection Two", browse.GetVSeries(series.Guid).TitleDisplay);
            edit.DeleteVSeries(series.Guid);
            Assert.Null(browse.GetVSeries(series.Guid));

            edit.AddVProgramBookmark(ServerFixture.MovieProgram, new VBookmark { Description = "Start", Type = VBookmarkType.File, Position = 1 }, true);
            edit.AddVProgramBookmark(ServerFixture.MovieProgram, new VBookmark { Description = "Best scene", Type = VBookmarkType.File, Position = 2520 }, false);
            Assert.Contains(browse.GetVProgram(ServerFixture.MovieProgram).Bookmarks.List, b => b.Description == "Best scene");
            Assert.Contains("Best scene", File.ReadAllText(Path.Combine(F.LocationA.FullName, "Movies", "MovieOne.xml")));

            DirectoryInfo folder = F.LocationA.CreateSubdirectory("Imported");
            Guid imported = Guid.NewGuid();
            ServerFixture.Medium(folder, "NewOne", imported, 0, "", ServerFixture.Program(Guid.NewGuid(), "New One", "G", "never", "Drama", "Jane Doe", "New One"));
            edit.ImportVMedium(F.Core.Config.StorageLocations[0].Guid, "Imported/NewOne.mkv");
            Assert.Equal("NewOne", browse.GetVMedium(imported).Title);
        }

        /// <summary>
        /// A disc with art in its own folder of the first location, imported through the editor.
        /// </summary>
        private void Disc(string name, Guid medium, string programs)
        {
            DirectoryInfo folder = F.LocationA.CreateSubdirectory(name);
            ServerFixture.Medium(folder, name, medium, 0, "", programs);
            File.Copy(Path.Combine(F.LocationA.FullName, "Movies", "MovieOne.amsart"), Path.Combine(folder.FullName, name + ".amsart"));
            Wcf.Client<IMgrVEditContract>("veditor").ImportVMedium(F.Core.Config.StorageLocations[0].Guid, name + "/" + name + ".mkv");
        }

        [Fact]
        public void Wcf_Editor_SeriesTitleLookupFollowsRenameAndRemoval()
        {
            IMgrVEditContract edit = Wcf.Client<IMgrVEditContract>("veditor");
            IMgrVBrowseContract browse = Wcf.Client<IMgrVBrowseContract>("vbrowser");
            VSeries renamed = edit.AddVSeries("", true, true, 0, "Was Named", "Was Named", "", "test");
            edit.EditVSeries(new List<Guid> { renamed.Guid }, null, null, null, null, "Now Named", null, null, null);
            Assert.NotEqual(renamed.Guid, edit.AddVSeries("", true, true, 0, "Was Named", "Was Named", "", "test").Guid);
            Assert.Equal(renamed.Guid, edit.AddVSeries("", true, true, 0, "Now Named", "Now Named", "", "test").Guid);

            // The series is deleted, leaves with its last program, then with its disc; the same title comes back.
            edit.DeleteVSeries(renamed.Guid);
            Assert.NotNull(browse.GetVSeries(edit.AddVSeries("", true, true, 0, "Now Named", "Now Named", "", "test").Guid));
            Guid program = Guid.NewGuid();
            Disc("Gone", Guid.NewGuid(), ServerFixture.Program(program, "Gone", "G", "never", "Drama", "Jane Doe", "Gone Series"));
            edit.DeleteVProgram(program);
            Assert.NotNull(browse.GetVSeries(edit.AddVSeries("", true, true, 0, "Gone Series", "Gone Series", "", "test").Guid));
            Guid medium = Guid.NewGuid();
            program = Guid.NewGuid();
            Disc("Back", medium, ServerFixture.Program(program, "Back", "G", "never", "Drama", "Jane Doe", "Back Series"));
            edit.DeleteVMedium(medium);
            Disc("Back", medium, ServerFixture.Program(program, "Back", "G", "never", "Drama", "Jane Doe", "Back Series"));
            Assert.NotNull(browse.GetVSeries(browse.GetVProgram(program).Series));
        }

        [Fact]
        public void Wcf_Editor_DeletingTheLastProgramOfAProtectedDiscKeepsItsFiles()
        {
            IMgrVEditContract edit = Wcf.Client<IMgrVEditContract>("veditor");
            Guid medium = Guid.NewGuid(), program = Guid.NewGuid();
            Disc("Kept", medium, ServerFixture.Program(program, "Kept", "G", "never", "Drama", "Jane Doe", "Kept"));
            edit.EditVMediums(new List<Guid> { medium }, null, false, null, null, null, null, null, null, null, null, null);
            edit.DeleteVProgram(program);
            Assert.True(File.Exists(Path.Combine(F.LocationA.FullName, "Kept", "Kept.mkv")));
            Assert.NotNull(F.Core.VDatabase.GetProgram(program));
        }

        [Fact]
        public void Wcf_Data_ResumeBookmarksSaveListRemove_AndEnvelope()
        {
            IMiscDataContract data = Wcf.Client<IMiscDataContract>("data");
            data.Player_VBookmarkResume_Save(new VBookmarkResume { MediumGuid = ServerFixture.MovieMedium, PlayerSwSerialNo = "P1", Type = VBookmarkType.File, Position = 1234 });
            Assert.Equal(1234, data.Player_VBookmarkResume_List(ServerFixture.MovieMedium).Single().Position);
            data.Player_VBookmarkResume_Remove("P1", ServerFixture.MovieMedium);
            Assert.Empty(data.Player_VBookmarkResume_List(ServerFixture.MovieMedium));
            Assert.Equal(ServerFixture.MovieMedium, data.GetVMediumEnvelopeFromProgram(ServerFixture.MovieProgram).Medium.Guid);
        }

        [Fact]
        public void Wcf_Identify_RefreshesMetadataFromTheIwsStandIn()
        {
            DirectoryInfo catalogue = F.Root.CreateSubdirectory("iws");
            File.WriteAllText(Path.Combine(catalogue.FullName, "users.txt"), "tester:secret\n");
            File.WriteAllBytes(Path.Combine(catalogue.FullName, F.ArtMD5 + ".jpg"), ServerFixture.Jpeg());
            VMedium medium = new VMedium("Classic", "Classic") { Guid = Guid.NewGuid(), VDBID = 600, Kind = MediumKind.File, ArtMD5 = F.ArtMD5 };
            VProgram program = new VProgram { Guid = Guid.NewGuid(), VDBID = 601, TitleSort = "Classic Remastered", TitleDisplay = "Classic (Remastered)" };
            VSeries series = new VSeries("Classic", "Classic") { Guid = Guid.NewGuid(), VDBID = 602 };
            program.Series = series.Guid;
            medium.Programs.Add(program.Guid);
            VMediumBundle bundle = new VMediumBundle { Medium = medium };
            bundle.Programs.Add(program);
            bundle.Series.Add(series);
            // The same disc under another VDBID, found by its disc ID.
            VMedium cut = new VMedium("Classic", "Classic") { Guid = Guid.NewGuid(), VDBID = 610, Kind = MediumKind.File };
            cut.DiscIDs.Add(new DiscIdentifier("0123456789012", DiscIDKind.UPC));
            VProgram cutProgram = new VProgram { Guid = Guid.NewGuid(), VDBID = 611, TitleSort = "Classic Cut", TitleDisplay = "Classic (Director's Cut)", Series = series.Guid };
            cut.Programs.Add(cutProgram.Guid);
            VMediumBundle cutBundle = new VMediumBundle { Medium = cut };
            cutBundle.Programs.Add(cutProgram);
            cutBundle.Series.Add(series);
            using (FileStream fs = File.Create(Path.Combine(catalogue.FullName, "catalogue.xml")))
                new DataContractSerializer(typeof(List<VMediumBundle>)).WriteObject(fs, new List<VMediumBundle> { bundle, cutBundle });
            Stubs.IWSVideoMetadataServer.Program iws = Stubs.IWSVideoMetadataServer.Program.Start(ServerFixture.IwsPort, catalogue);
            try
            {
                IIdentifyClient identify = Wcf.Client<IIdentifyClient>("identify");
                Assert.Equal(ServerFixture.IwsPort, identify.GetVideoIdentificationCredentials().Port);
                identify.UpdateVideoMetadata_OfMedium(ServerFixture.ClassicMedium, false);
                ServerFixture.WaitFor(() => F.Core.VDatabase.GetMedium(ServerFixture.ClassicMedium).Programs.Any(g => F.Core.VDatabase.GetProgram(g).TitleDisplay == "Classic (Remastered)"));
                Assert.Equal(F.ArtMD5, F.Core.VDatabase.GetMedium(ServerFixture.ClassicMedium).ArtMD5);

                identify.UpdateVideoMetadata_OfMedium(ServerFixture.ClassicMedium, true);
                ServerFixture.WaitFor(() => F.Core.VDatabase.GetMedium(ServerFixture.ClassicMedium).Programs.Any(g => F.Core.VDatabase.GetProgram(g).TitleDisplay == "Classic (Director's Cut)"));
            }
            finally
            {
                iws.Stop();
            }
        }

        [Fact]
        public void Licence_WithoutALicenceTheServerRunsUnlicensed_WithTheStorageCap()
        {
            IWS.Licensing.License license = F.Core.License;
            Assert.False(license.Enabled);
            Assert.NotEqual(IWS.Licensing.LicenseCondition.Valid, license.Condition);
            Assert.Equal(50L * 1073741824L, F.Core.Storage.LimitBytes);
            ServerCapabilities caps = Wcf.Client<IManagementClient>("management").GetCapabilities();
            Assert.True(caps.Video && !caps.PlexMC);
        }

        [Fact]
        public void Expiration_MonitorRemovesExpiredPrograms()
        {
            // From 02:00 to 04:00 (its default window) the database's own monitor may have removed it already.
            if (DateTime.Now.Hour < 2 || DateTime.Now.Hour >= 4)
                Assert.NotNull(F.Core.VDatabase.GetProgram(ServerFixture.OldProgram));
            using (VExpirationMonitor monitor = new VExpirationMonitor(F.Core.VDatabase))
            {
                monitor.DelayInSeconds = 0;
                monitor.Time = DateTime.Now.AddMinutes(-1);
                monitor.Window = TimeSpan.FromMinutes(10);
                monitor.Start();
                ServerFixture.WaitFor(() => F.Core.VDatabase.GetProgram(ServerFixture.OldProgram) == null);
            }
            Assert.NotNull(F.Core.VDatabase.GetProgram(ServerFixture.MovieProgram));
        }

        [Fact]
        public void Players_ListAndStatusAnswerFromSnebs_OtherPathsGoToThePlayer()
        {
            using (LandarexPlayerStandIn player = new LandarexPlayerStandIn("PLAYER-T", "Test Room"))
            {
                player.Start();
                ServerFixture.WaitFor(() => ServerFixture.Get("/ams/akemi/api/player/list").Contains("Test Room"));
                ServerFixture.WaitFor(() => ServerFixture.Get("/ams/akemi/api/player/PLAYER-T/status/mode").Trim() == "Video");

                Assert.Equal("OK /control/mode/set/Audio", ServerFixture.Get("/ams/akemi/api/player/PLAYER-T/control/mode/set/Audio").Trim());
                ServerFixture.WaitFor(() => ServerFixture.Get("/ams/akemi/api/player/PLAYER-T/status/mode").Trim() == "Audio");
            }
        }

        [Fact]
        public void Control4_LibraryIsSentWithArt_ThenReconciled()
        {
            string c4 = "/ams/akemi/api/control4/";
            string at = "/127.0.0.1/" + ServerFixture.Control4Port;
            Assert.Equal("OK", ServerFixture.Get(c4 + "RefreshMediumsOnController/41" + at + "?IncludeArt=True&Height=30&Width=20"));
            ServerFixture.WaitFor(() => F.Controller.Library(41).Count >= 3);
            Dictionary<string, string> movie = F.Controller.Library(41).Values.Single(v => v["SystemGuid"] == "M-" + ServerFixture.MovieMedium);
            using (System.Drawing.Image art = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(movie["Art"]))))
                Assert.Equal(30, art.Height);

            // Series on the same controller: the mediums are removed, the series added.
            ServerFixture.Get(c4 + "RefreshSeriesOnController/41" + at);
            ServerFixture.WaitFor(() => F.Controller.Library(41).Values.All(v => v["SystemGuid"].StartsWith("S-")));
            Assert.Contains("REMOVE 41 ", string.Join("\n", F.Controller.Requests));

            ServerFixture.Get(c4 + "ClearMediaOnController/41" + at);
            ServerFixture.WaitFor(() => F.Controller.Library(41).Count == 0);

            // A refresh with no titles ends its run, so a later refresh that must not interrupt still runs.
            Alvotor.AppCtrl.Control4.C4Controller controller = new Alvotor.AppCtrl.Control4.C4Controller(42, IPAddress.Loopback, ServerFixture.Control4Port);
            controller.Refresh(new List<Alvotor.AppCtrl.Control4.C4Video>(), false, 0, 0, false, false);
            ServerFixture.WaitFor(() =>
            {
                controller.Refresh(new List<Alvotor.AppCtrl.Control4.C4Video> { new Alvotor.AppCtrl.Control4.C4Video { SystemGuid = "M-42", Title = "Late" } }, false, 0, 0, false, true);
                return F.Controller.Library(42).Count == 1;
            });
        }

        [Fact]
        public void Control4_SddpSearchFromThisMachine_IsAnsweredWithTheServersAnnouncement()
        {
            IPAddress own = Alvotor.Sockets.NicTool.GetAllUnicastIPAddressesIPv4(true, true, true)[0];
            using (UdpClient client = new UdpClient(new IPEndPoint(own, 0)))
            {
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, own.GetAddressBytes());
                client.Client.ReceiveTimeout = 10000;
                byte[] search = Encoding.ASCII.GetBytes("SEARCH * SDDP/1.0\r\nFrom: \"" + client.Client.LocalEndPoint + "\"\r\nTran: 7\r\n");
                client.Send(search, search.Length, new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1902));
                IPEndPoint from = null;
                string reply = Encoding.ASCII.GetString(client.Receive(ref from));
                Assert.StartsWith("SDDP/1.0 200 OK", reply);
                Assert.Contains("Tran: 7", reply);
                Assert.Contains("Type: \"SolsaTra:AMS\"", reply);
                Assert.Contains("Config-URL: \"http://" + own + ":5151\"", reply);
            }
        }
    }
}
