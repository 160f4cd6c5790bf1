using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using Alvotor.Utilities.Cryptography;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using Xunit;

namespace EltaTo.IWS.ClientTools.Tests
{
    /// <summary>
    /// The IWS video metadata and licence server stand-ins and the TheMovieDB stand-in on loopback,
    /// working from data made here in a temporary folder: one DVD ("The Matrix", Microsoft disc id
    /// 1A2B3C4D), its cover art, and the user tester/secret.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public const string DISC_ID = "1A2B3C4D";
        public DirectoryInfo Folder { get; private set; }
        public string ArtMD5 { get; private set; }
        public IWSServerAddress Metadata { get; private set; }
        public IWSServerAddress Licensing { get; private set; }
        public string TmdbUrl { get; private set; }
        private Stubs.IWSVideoMetadataServer.Program _metadata;
        private Stubs.TheMovieDB.Program _tmdb;
        private ServiceHost _licensing;

        public StandInFixture()
        {
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iws-standins-" + Guid.NewGuid().ToString("N")));

            string art = Path.Combine(Folder.FullName, "poster.jpg");
            using (Bitmap bmp = new Bitmap(40, 60))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.DarkGreen);
                bmp.Save(art, ImageFormat.Jpeg);
            }
            ArtMD5 = HashMD5.Sum(new FileInfo(art));
            File.Copy(art, Path.Combine(Folder.FullName, ArtMD5 + ".jpg"));

            VSeries series = new VSeries("Matrix, The", "The Matrix") { Guid = Guid.NewGuid(), ArtMD5 = ArtMD5 };
            VProgram program = new VProgram() { Guid = Guid.NewGuid(), TitleDisplay = "The Matrix", ArtMD5 = ArtMD5, Series = series.Guid };
            VMedium medium = new VMedium("Matrix, The", "The Matrix") { Guid = Guid.NewGuid(), ArtMD5 = ArtMD5, Kind = MediumKind.DVD, VDBID = 1 };
            medium.DiscIDs.Add(new DiscIdentifier(DISC_ID, DiscIDKind.MicrosoftID));
            medium.Programs.Add(program.Guid);
            VMediumBundle bundle = new VMediumBundle() { Medium = medium };
            bundle.Programs.Add(program);
            bundle.Series.Add(series);
            using (FileStream fs = File.Create(Path.Combine(Folder.FullName, "catalogue.xml")))
                new DataContractSerializer(typeof(List<VMediumBundle>)).WriteObject(fs, new List<VMediumBundle>() { bundle });
            File.WriteAllText(Path.Combine(Folder.FullName, "users.txt"), "tester:secret\n");

            File.WriteAllText(Path.Combine(Folder.FullName, "movies.json"),
                "[{\"id\":603,\"title\":\"The Matrix\",\"overview\":\"A hacker learns the truth.\",\"certification\":\"R\",\"release_date\":\"1999-03-31\",\"runtime\":136," +
                "\"studios\":[{\"name\":\"Warner Bros.\"}],\"genres\":[{\"name\":\"Action\"}],\"directors\":[{\"name\":\"Lana Wachowski\"}]," +
                "\"cast\":[{\"name\":\"Keanu Reeves\"}],\"posters\":[{\"url\":\"poster.jpg\",\"width\":40,\"height\":60}]}," +
                "{\"id\":604,\"title\":\"Heat\",\"runtime\":170,\"posters\":[]}]");

            int metadataPort = FreePort(2);
            _metadata = Stubs.IWSVideoMetadataServer.Program.Start(metadataPort, Folder);
            Metadata = new IWSServerAddress("127.0.0.1", metadataPort, "tester", "secret");

            int licensingPort = FreePort(1);
            _licensing = Stubs.IWSLicenseServer.Program.Start(licensingPort, new Stubs.IWSLicenseServer.RefusingLicenseServer());
            Licensing = new IWSServerAddress("127.0.0.1", licensingPort, "tester", "secret");

            int tmdbPort = FreePort(1);
            _tmdb = Stubs.TheMovieDB.Program.Start(tmdbPort, Folder);
            TmdbUrl = "http://127.0.0.1:" + tmdbPort;
        }

        /// <summary>
        /// A free port whose following ports (count - 1) are free too.
        /// </summary>
        private static int FreePort(int count)
        {
            while (true)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                bool free = true;
                for (int i = 1; i < count; i++)
                {
                    try { TcpListener n = new TcpListener(IPAddress.Loopback, port + i); n.Start(); n.Stop(); }
                    catch { free = false; }
                }
                if (free) return port;
            }
        }

        public void Dispose()
        {
            _metadata.Stop();
            _tmdb.Stop();
            _licensing.Close();
            try { Folder.Delete(true); } catch { }
        }
    }

    [CollectionDefinition("standins")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
