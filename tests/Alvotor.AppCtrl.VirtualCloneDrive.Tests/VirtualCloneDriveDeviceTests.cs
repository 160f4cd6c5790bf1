using System;
using System.Diagnostics;
using System.IO;
using Alvotor.AppCtrl.VirtualCloneDrive;
using Xunit;

namespace Alvotor.AppCtrl.VirtualCloneDrive.Tests
{
    public class VirtualCloneDriveDeviceTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "vcd-" + Guid.NewGuid().ToString("N"));
        private readonly FileInfo _exe;

        public VirtualCloneDriveDeviceTests()
        {
            // The VCDMount command-line stand-in, copied so that its state stays in this folder.
            Directory.CreateDirectory(_root);
            _exe = new FileInfo(Path.Combine(_root, "VCDMount.exe"));
            File.Copy(Path.Combine(RepoRoot(), "stubs", "VirtualCloneDrive", "VCDMount"), _exe.FullName);
            Process.Start("chmod", "+x \"" + _exe.FullName + "\"").WaitForExit();
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void MountAndUnmountAnImage()
        {
            var image = new FileInfo(Path.Combine(_root, "movie.iso"));
            File.WriteAllText(image.FullName, "iso");

            Assert.True(VirtualCloneDriveDevice.Mount(_exe, image));
            Assert.Contains("movie.iso", File.ReadAllText(Path.Combine(_root, "VCDMount.state")));
            Assert.True(VirtualCloneDriveDevice.Unmount(_exe));
            Assert.False(VirtualCloneDriveDevice.Unmount(_exe));
        }

        [Fact]
        public void MissingImageIsRefusedBeforeTheTool()
        {
            Assert.Throws<ArgumentException>(() => VirtualCloneDriveDevice.Mount(_exe, new FileInfo(Path.Combine(_root, "missing.iso"))));
            Assert.False(File.Exists(Path.Combine(_root, "VCDMount.state")));
        }

        private static string RepoRoot([System.Runtime.CompilerServices.CallerFilePath] string path = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(path));
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
