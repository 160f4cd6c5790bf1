using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace EltaTo.AMS.MediaServer.Tests
{
    public partial class ServerJobsTests
    {
        private static string Post(string path, NameValueCollection form)
        {
            using (WebClient client = new WebClient())
                return Encoding.UTF8.GetString(client.UploadValues("http://127.0.0.1:" + ServerFixture.HttpPort + path, form));
        }

        [Fact]
        public void Http_StorageAdd_RefusesAnEmptyOrOverlappingFolder()
        {
            NameValueCollection form = new NameValueCollection { { "Add", "Add" }, { "lstDrive", "/" }, { "txtNewLocation", "" }, { "txtPassword", F.Core.Config.Password } };
            Assert.Contains("Folder cannot be blank", Post("/ams/akemi/config/storage/add", form));
            form["txtNewLocation"] = Path.Combine(F.LocationA.FullName, "Movies").Trim('/');
            Assert.Contains("overlaps", Post("/ams/akemi/config/storage/add", form));
            Assert.DoesNotContain(F.Core.Config.StorageLocations, l => l.LocationURL == "/" || l.LocationURL.Contains("Movies"));
        }

        [Fact]
        public void Http_IwsTest_ReportsRefusedCredentials()
        {
            DirectoryInfo catalogue = F.Root.CreateSubdirectory("iws-refusing");
            File.WriteAllText(Path.Combine(catalogue.FullName, "users.txt"), "tester:other\n");
            Stubs.IWSVideoMetadataServer.Program iws = Stubs.IWSVideoMetadataServer.Program.Start(ServerFixture.IwsPort, catalogue);
            try
            {
                Assert.Contains("credentials not accepted", Post("/ams/akemi/config/iws-video", new NameValueCollection { { "Test", "Test" } }));
            }
            finally
            {
                iws.Stop();
            }
        }

        [Fact]
        public void Http_ParticipantListWithoutKind_ListsEveryKind()
        {
            Assert.Contains("Jane Doe", ServerFixture.Get("/ams/akemi/api/media/video/participant/list/0/10"));
        }
    }
}
