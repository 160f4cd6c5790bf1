using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using EltaTo.AMS.MediaServer.Core;
using EltaTo.AMS.Tests;
using EltaTo.IWS.ClientTools;
using EltaTo.Storage;
using Stubs.Control4Controller;

namespace EltaTo.AMS.MediaServer.Tests
{
    /// <summary>
    /// One media server for all tests (ServerCore is a singleton): a temporary data folder, two
    /// storage locations with media and metadata XML, loopback ports, and the stand-ins it calls.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        // Free ports, so that runs side by side don't meet (clients take HTTP at the WCF port + 1).
        public static readonly int WcfPort = LoopbackPorts.FreePorts(3), HttpPort = WcfPort + 1, TcpPort = WcfPort + 2, Control4Port = LoopbackPorts.FreePorts(1), IwsPort = LoopbackPorts.FreePorts(2);
        public static readonly Guid MovieMedium = new Guid("11111111-0000-0000-0000-000000000001");
        public static readonly Guid MovieProgram = new Guid("11111111-0000-0000-0000-000000000002");
        public static readonly Guid ExtraMedium = new Guid("22222222-0000-0000-0000-000000000001");
        public static readonly Guid OldProgram = new Guid("33333333-0000-0000-0000-000000000002");
        public static readonly Guid ClassicMedium = new Guid("44444444-0000-0000-0000-000000000001");

        public DirectoryInfo Root, Data, LocationA, LocationB;
        public string ArtMD5;
        public ServerCore Core;
        public Control4ControllerStandIn Controller = new Control4ControllerStandIn();

        public ServerFixture()
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ams-ms-" + Guid.NewGuid().ToString("N")));
            Data = Root.CreateSubdirectory("data");
            LocationA = Root.CreateSubdirectory("locA");
            LocationB = Root.CreateSubdirectory("locB");
            Environment.SetEnvironmentVariable("LMSHARES_DIR", Root.CreateSubdirectory("shares").FullName);
            EltaTo.SNEBS.SNEBSClient.DefaultPort = LoopbackPorts.FreePorts(1);

            byte[] jpg = Jpeg();
            ArtMD5 = BitConverter.ToString(MD5.Create().ComputeHash(jpg)).Replace("-", "").ToLowerInvariant();
            Medium(LocationA.CreateSubdirectory("Movies"), "MovieOne", MovieMedium, 500, ArtMD5,
                Program(MovieProgram, "Movie One", "PG", "never", "Drama", "Jane Doe", "Movie One"));
            using (ZipArchive zip = ZipFile.Open(Path.Combine(LocationA.FullName, "Movies", "MovieOne.amsart"), ZipArchiveMode.Create))
            using (Stream s = zip.CreateEntry(ArtMD5 + ".JPG").Open())
                s.Write(jpg, 0, jpg.Length);
            Medium(LocationA, "OldNews", new Guid("33333333-0000-0000-0000-000000000001"), 0, "",
                Program(OldProgram, "Old News", "G", "2000-01-01T00:00:00", "News", "Ann Chor", "Old News"));
            Medium(LocationA, "Classic", ClassicMedium, 600, "",
                "<discids><discid kind=\"UPC\" id=\"0123456789012\"/></discids>" + Program(new Guid("44444444-0000-0000-0000-000000000002"), "Classic", "G", "never", "Western", "Old Star", "Classic"));
            Medium(LocationB, "Extra", ExtraMedium, 0, "",
                Program(new Guid("22222222-0000-0000-0000-000000000002"), "Extra Feature", "G", "never", "Comedy", "Joe Bloggs", "Extras"));

            StorageLocation a = new StorageLocation(LocationA.FullName);
            a.SetReadMedia_All();
            a.WriteVideo = true;
            StorageLocation b = new StorageLocation(LocationB.FullName);
            b.SetReadMedia_All();
            Configuration config = new Configuration();
            config.WcfPort = WcfPort;
            config.HttpPort = HttpPort;
            config.TcpPort = TcpPort;
            config.StorageLocation_MonitorDelay = 0;
            config.StorageLocation_MonitorInterval = 1;
            config.StorageLogFilter = Alvotor.Logging.LogLevel.Debug;
            config.IwsVideoIdentificationCredentials = new IWSServerAddress("127.0.0.1", IwsPort, "tester", "secret");
            config.AddStorageLocation(a);
            config.AddStorageLocation(b);
            Configuration.SaveToFile(new FileInfo(Path.Combine(Data.FullName, "AMSServerConfig.xml")), config);

            Controller.Start(Control4Port);

            Core = ServerCore.GetInstance(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory), Data);
            Core.Start();
            WaitUntilServing();
        }

        /// <summary>
        /// Waits until HTTP answers and the scan has put media of both locations into the database.
        /// </summary>
        public void WaitUntilServing()
        {
            WaitFor(() => Get("/ams/akemi/api/media/video/medium/get/" + MovieMedium).Contains("MovieOne") &&
                Get("/ams/akemi/api/media/video/medium/get/" + ExtraMedium).Contains("Extra"), 60);
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                try { if (condition()) return; }
                catch (Exception) { if (DateTime.Now > end) throw; }
                if (DateTime.Now > end) throw new TimeoutException("Condition not met in " + seconds + " s");
                Thread.Sleep(200);
            }
        }

        public static string Get(string path)
        {
            using (WebClient client = new WebClient())
                return client.DownloadString("http://127.0.0.1:" + HttpPort + path);
        }

        public static byte[] Jpeg(int width = 60, int height = 90)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        public static string Program(Guid guid, string title, string rating, string expires, string genre, string actor, string series)
        {
            return "<program guid=\"" + guid + "\" title=\"" + title + "\" display=\"" + title + "\" expires=\"" + expires +
                "\" visible=\"true\" rating=\"" + rating + "\" userrating=\"" + rating + "\" released=\"2010-05-01\" runtime=\"95\">" +
                "<plot>About " + title + ".</plot><categories><category name=\"Favourites\" rank=\"1\" /></categories>" +
                "<genres><genre name=\"" + genre + "\" rank=\"1\" /></genres>" +
                "<participants><participant name=\"" + actor + "\" kind=\"Actor\" rank=\"1\" /></participants>" +
                "<series title=\"" + series + "\" display=\"" + series + "\" /></program>";
        }

        public static void Medium(DirectoryInfo folder, string name, Guid guid, long vdbid, string artMD5, string programs)
        {
            File.WriteAllBytes(Path.Combine(folder.FullName, name + ".mkv"), new byte[4096]);
            File.WriteAllText(Path.Combine(folder.FullName, name + ".xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><medium guid=\"" + guid + "\" vdbid=\"" + vdbid + "\" artmd5=\"" + artMD5 +
                "\" title=\"" + name + "\" display=\"" + name + "\" kind=\"File\">" + programs + "</medium>");
        }

        public void Dispose()
        {
            Core.Stop();
            Controller.Dispose();
            try { Root.Delete(true); } catch { }
        }
    }
}
