using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using EltaTo.AMS.ClientTools.LicenseAgentSvc;
using EltaTo.IWS.LicenseAgent.Core;
using EltaTo.SNEBS;
using Stubs.IWSLicenseServer;
using Xunit;

namespace EltaTo.IWS.LicenseAgent.Core.Tests
{
    /// <summary>
    /// One licence agent (ServerCore is a singleton) started as the service starts it, with its
    /// data in a temporary folder, no License.xml, a hardware serial number, and the refusing IWS
    /// licence server stand-in on loopback. SNEBS runs on a port of its own.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        public const string HW_SERIAL = "HW-TEST-0001";
        public DirectoryInfo Data { get; private set; }
        public int WcfPort { get; private set; }
        public int HttpPort { get; private set; }
        public RefusingLicenseServer Iws { get; private set; }
        public ServerCore Core { get; private set; }
        private ServiceHost _iwsHost;

        public AgentFixture()
        {
            SNEBSClient.DefaultPort = 25354;
            Data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iws-agent-" + Guid.NewGuid().ToString("N")));
            WcfPort = FreePort();
            HttpPort = FreePort();
            int iwsPort = FreePort();

            Configuration config = new Configuration();
            config.WcfPort = WcfPort;
            config.HttpPort = HttpPort;
            config.IwsServerAddress = "127.0.0.1";
            config.IwsServerPort = iwsPort;
            config.HwSerialNo = HW_SERIAL;
            config.NiceName = "Agent under test";
            config.UpgradeStage = new DirectoryInfo(Path.Combine(Data.FullName, "stage"));
            Configuration.SaveToFile(new FileInfo(Path.Combine(Data.FullName, "IWSLicenseAgentConfig.xml")), config);

            Iws = new RefusingLicenseServer();
            _iwsHost = Stubs.IWSLicenseServer.Program.Start(iwsPort, Iws);

            Core = ServerCore.GetInstance(Data);
            Core.Start();

            // The WCF host opens on a background thread.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    LicenseAgentContractClient c = Client();
                    c.GetHttpPort();
                    c.Close();
                    break;
                }
                catch
                {
                    if (DateTime.Now > until) throw;
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// The agent's client as 003 builds it (LicenseAgentAgent: BasicHttpBinding, .../ams/licenseagent/license/).
        /// </summary>
        public LicenseAgentContractClient Client()
        {
            return new LicenseAgentContractClient(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:" + WcfPort + "/ams/licenseagent/license/"));
        }

        public string Get(string path)
        {
            using (WebClient web = new WebClient())
                return web.DownloadString("http://127.0.0.1:" + HttpPort + "/ams/licenseagent" + path);
        }

        public string Post(string path, System.Collections.Specialized.NameValueCollection form)
        {
            using (WebClient web = new WebClient())
                return System.Text.Encoding.UTF8.GetString(web.UploadValues("http://127.0.0.1:" + HttpPort + "/ams/licenseagent" + path, form));
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) throw new TimeoutException();
                Thread.Sleep(200);
            }
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            Core.Stop();
            _iwsHost.Close();
            try { Data.Delete(true); } catch { }
        }
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
