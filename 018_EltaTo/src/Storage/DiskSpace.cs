using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EltaTo.Storage
{
    /// <summary>
    /// Free and total space of the volume holding a folder (local, UNC or Unix path).
    /// </summary>
    public static class DiskSpace
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);

        public static ulong BytesAvailable(string root)
        {
            ulong free, total;
            Query(root, out free, out total);
            return free;
        }

        public static ulong BytesTotal(string root)
        {
            ulong free, total;
            Query(root, out free, out total);
            return total;
        }

        private static void Query(string root, out ulong free, out ulong total)
        {
            if (String.IsNullOrEmpty(root)) throw new ArgumentNullException("root");
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ulong totalFree;
                if (!GetDiskFreeSpaceEx(root, out free, out total, out totalFree))
                    throw new IOException("Unable to get the free space of " + root + " (error " + Marshal.GetLastWin32Error() + ")");
                return;
            }
            // Elsewhere: the mounted volume with the longest root that holds the path.
            string path = Path.GetFullPath(root);
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string r = drive.RootDirectory.FullName;
                if (!path.StartsWith(r, StringComparison.Ordinal)) continue;
                if (r.Length > 1 && path.Length > r.Length && !r.EndsWith("/") && path[r.Length] != '/') continue;
                if (best == null || r.Length > best.RootDirectory.FullName.Length) best = drive;
            }
            if (best == null) throw new IOException("No volume holds " + root);
            free = (ulong)best.AvailableFreeSpace;
            total = (ulong)best.TotalSize;
        }
    }
}
