using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Alvotor.Win32.OpticalDrive;
using Alvotor.Win32.OpticalDrive.DiscID;
using Xunit;

namespace Alvotor.Win32.Tests
{
    /// <summary>
    /// The disc tools read "&lt;letter&gt;:\..."; on this machine that path is the folder named after
    /// the letter under the current folder, so the test's disc is the folder "D" in a temp folder.
    /// </summary>
    public class DiscIDTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "disc-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        private readonly byte[] _ifo = Enumerable.Range(0, 0x40).Select(i => (byte)i).ToArray();

        public DiscIDTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "D", "VIDEO_TS"));
            _ifo[0x23] = 0xFE; // every region but 1 prohibited
            File.WriteAllBytes(Path.Combine(_root, "D", "VIDEO_TS", "VIDEO_TS.IFO"), _ifo);
            File.WriteAllBytes(Path.Combine(_root, "D", "VIDEO_TS", "VTS_01_0.VOB"), new byte[100]);
            Environment.CurrentDirectory = _root;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            Directory.Delete(_root, true);
        }

        [Fact]
        public void DVD_IDsAndRegionsFromTheFolder()
        {
            Assert.True(FusionIDv1.IsDVD("D"));
            string expected = BitConverter.ToString(MD5.Create().ComputeHash(_ifo)).Replace("-", "");
            Assert.Equal(expected, FusionIDv1.DVD("D:\\"));

            Assert.Equal(0xFE, RegionTool.DVD_ProhibitedRegionMask("D"));
            Assert.Equal("1", RegionTool.DVD_DescribeRegions(RegionTool.DVD_PermittedRegionMask("D")));

            string v3 = FusionIDv3.DVD("D");
            Assert.Matches("^[0-9A-F]{32}$", v3);
            // v3 hashes the listing (names and sizes): same-size content keeps it, a new file changes it.
            File.WriteAllBytes(Path.Combine(_root, "D", "VIDEO_TS", "VTS_01_0.VOB"), Enumerable.Repeat((byte)7, 100).ToArray());
            Assert.Equal(v3, FusionIDv3.DVD("D"));
            File.WriteAllBytes(Path.Combine(_root, "D", "VIDEO_TS", "VTS_01_1.VOB"), new byte[1]);
            Assert.NotEqual(v3, FusionIDv3.DVD("D"));
        }

        [Fact]
        public void Region_ShortIFOFallsBackToTheBackup()
        {
            File.WriteAllBytes(Path.Combine(_root, "D", "VIDEO_TS", "VIDEO_TS.IFO"), new byte[0x23]);
            byte[] bup = (byte[])_ifo.Clone();
            bup[0x23] = 0x00;
            File.WriteAllBytes(Path.Combine(_root, "D", "VIDEO_TS", "VIDEO_TS.BUP"), bup);

            Assert.Equal(0, RegionTool.DVD_ProhibitedRegionMask("D"));
            Assert.Equal("1,2,3,4,5,6,7,8", RegionTool.DVD_DescribeRegions(RegionTool.DVD_PermittedRegionMask("D")));
        }

        [Fact]
        public void BD_IDJoinsIndexAndMovieObjectWithBackupFallback()
        {
            Directory.CreateDirectory(Path.Combine(_root, "E", "BDMV", "BACKUP"));
            File.WriteAllBytes(Path.Combine(_root, "E", "BDMV", "index.bdmv"), new byte[] { 1, 2 });
            File.WriteAllBytes(Path.Combine(_root, "E", "BDMV", "BACKUP", "MovieObject.bdmv"), new byte[] { 3 });

            Assert.True(FusionIDv1.IsBD("E"));
            string expected = BitConverter.ToString(MD5.Create().ComputeHash(new byte[] { 1, 2, 3 })).Replace("-", "");
            Assert.Equal(expected, FusionIDv1.BD("E"));
        }
    }
}
