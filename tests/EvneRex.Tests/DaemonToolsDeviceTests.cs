using System;
using System.Diagnostics;
using System.IO;
using EvneRex;
using Xunit;

namespace EvneRex.Tests
{
    public class DaemonToolsDeviceTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dtlite-" + Guid.NewGuid().ToString("N"));
        private readonly FileInfo _exe;

        public DaemonToolsDeviceTests()
        {
            // The DAEMON Tools command-line stand-in, copied so that its state stays in this folder.
            Directory.CreateDirectory(_root);
            _exe = new FileInfo(Path.Combine(_root, "DTLite.exe"));
            File.Copy(Path.Combine(RepoRoot(), "stubs", "DaemonTools", "DTLite"), _exe.FullName);
            Process.Start("chmod", "+x \"" + _exe.FullName + "\"").WaitForExit();
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void MountAndUnmountAnImage()
        {
            string image = Path.Combine(_root, "movie.iso");
            File.WriteAllText(image, "iso");

            Assert.Equal(1, DaemonToolsDevice.GetDeviceCount(_exe));
            Assert.True(DaemonToolsDevice.Mount(_exe, 0, image));
            Assert.Contains("movie.iso", File.ReadAllText(Path.Combine(_root, "DTLite.state")));
            Assert.Equal('Z', DaemonToolsDevice.GetDriveLetter(_exe, 0));
            Assert.True(DaemonToolsDevice.Unmount(_exe, 0));
            Assert.DoesNotContain("movie.iso", File.ReadAllText(Path.Combine(_root, "DTLite.state")));
        }

        [Fact]
        public void RefusedCallsReportFailure()
        {
            Assert.False(DaemonToolsDevice.Mount(_exe, 0, "a\"b.iso"));
            Assert.False(DaemonToolsDevice.Mount(_exe, 3, Path.Combine(_root, "missing.iso")));
            Assert.Equal('\0', DaemonToolsDevice.GetDriveLetter(_exe, 5));
            Assert.True(DaemonToolsDevice.SetDeviceCount(_exe, 40));
            Assert.Equal(26, DaemonToolsDevice.GetDeviceCount(_exe));
            Assert.Throws<ArgumentException>(() => DaemonToolsDevice.Unmount(new FileInfo(Path.Combine(_root, "none.exe")), 0));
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
