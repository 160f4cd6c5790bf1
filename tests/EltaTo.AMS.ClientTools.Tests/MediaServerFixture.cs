using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using EltaTo.AMS.MediaServer.Core;
using EltaTo.AMS.Tests;
using EltaTo.IWS.ClientTools;
using EltaTo.Storage;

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
}
