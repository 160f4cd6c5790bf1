namespace Alvotor.AppCtrl.VirtualCloneDrive {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Alvotor.Utilities.Extensions;

    using Microsoft.Win32;

    using Alvotor.Win32.OpticalDrive;

    /// <summary>
    /// Handle using VCD commandline to control image mounting
    /// </summary>
    public class VirtualCloneDriveDevice {
        /// <summary>
        /// Resolved once per instance; the constructor refuses to build a device when the tool is
        /// not installed.
        /// </summary>
        private FileInfo exe = VirtualCloneDriveExecutable();
        /// <summary>
        /// Start drive
        /// </summary>
        public VirtualCloneDriveDevice() {
            if (exe == null) { throw new ArgumentNullException("Unable to find Virtual Clone Drive"); }
        }

        /// <summary>
        /// Is drive
        /// </summary>
        /// <returns><C>true</C> or <C>false</C></returns>
        public bool Enabled() { return GetDeviceCount() > 0; }

        /// <summary>
        /// Mount an image.
        /// </summary>
        /// <param name="file">Image file.</param>
        /// <returns>Root folder; or <C>null</C> on error.</returns>
        public DirectoryInfo Mount(FileInfo file) {
            // With no virtual drives present there is nothing to mount on, so this returns null
            // without running the tool.
            if (GetDeviceCount() <= 0) { return null; }

            if (VirtualCloneDriveDevice.Mount(exe, file)) {
                // Get the info for the drive
                DriveInfo drive = VirtualCloneDriveDevice.GetDrive();
                if (drive == null) { return null; }

                // Drive takes a moment to register as accessable, so delay
                System.Threading.Thread.Sleep(100);
                // Waits up to 50 further polls of 100 ms, about 5 s on top of the first 100 ms
                // delay; the root directory is returned even if the drive never reports ready, so
                // callers may still find it unreadable.
                for (int ctr = 50; !drive.IsReady && ctr > 0; ctr--) {
                    System.Threading.Thread.Sleep(100);
                }
                // Drive is mounted and usable
                return drive.RootDirectory;
            }
            return null;
        }

        /// <summary>
        /// Unmount an image.
        /// </summary>
        public void Unmount() {
            // Skips running the tool when no virtual drive is registered; the result of the
            // unmount is not reported to the caller.
            if (GetDeviceCount() <= 0) { return; }
            VirtualCloneDriveDevice.Unmount(exe);
        }

        #region Static Functions

        /// <summary>
        /// Gets the installed path to the Virtual Clone Drive executable: VCDMount.exe
        /// </summary>
        /// <returns>Path to executable; or <C>null</C> if not installed or otherwise unobtainable.</returns>
        public static FileInfo VirtualCloneDriveExecutable() {
            // Only the 32-bit Program Files folder is searched, so the tool is found only under
            // the install folder shown below.
            DirectoryInfo programfile_folder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));

            if (!programfile_folder.Exists) { return null; }

            DirectoryInfo vcd_folder = programfile_folder.GetDirectoryInfo(
                Path.Combine(
                    "Elaborate Bytes",
                    "VirtualCloneDrive"
                    )
                )
                ;

            if (!vcd_folder.Exists) { return null; }

            FileInfo vcd_exe = vcd_folder.GetFileInfo("VCDMount.exe");

            if (!vcd_exe.Exists) { return null; }

            return vcd_exe;
        }

        private static int Execute(FileInfo exe, string args) {
            var p = new System.Diagnostics.Process {
                StartInfo = { FileName = exe.FullName, Arguments = args },
            };

            p.Start();
            // The wait is capped at 30 s, but ExitCode throws if the process has not exited by
            // then; the callers' catch blocks turn that into a false result.
            p.WaitForExit(30 * 1000);

            return p.ExitCode;
        }

        /// <summary>
        /// Mount an image.
        /// </summary>
        /// <param name="exe">Path to Virtual Clone Drive executable: VCDMount.exe</param>
        /// <param name="imageFile">Image file.</param>
        /// <param name="deviceId">Device ID/0 based index.</param>
        /// <returns><C>true</C> if successful; else <C>false</C>.</returns>
        /// <exception cref="System.ArgumentException">Executable not found.</exception>
        public static bool Mount(FileInfo exe, FileInfo imageFile, int deviceId = 0) {
            if (exe == null) { throw new ArgumentNullException("exe"); }
            if (!exe.Exists) { throw new ArgumentException("Executable not found"); }
            if (imageFile == null) { throw new ArgumentNullException("imageFile"); }
            // Validation happens before starting the process so a bad argument surfaces as an
            // exception rather than a false return.
            if (!imageFile.ReallyExists()) { throw new ArgumentException("imageFile not found"); }

            try {
                // The image path is quoted so paths with spaces reach the tool as one argument;
                // only exit code 0 counts as success.
                return (VirtualCloneDriveDevice.Execute(exe, "/d=" + deviceId.ToString() + " \"" + imageFile.FullName + "\"") == 0);
            } catch { }
            return false;
        }

        /// <summary>
        /// Unmount an image.
        /// </summary>
        /// <param name="exe">Path to Virtual Clone Drive executable: VCDMount.exe</param>
        /// <param name="deviceId">Device ID/0 based index.</param>
        /// <returns><C>true</C> if successful; else <C>false</C>.</returns>
        /// <exception cref="System.ArgumentException">Executable not found.</exception>
        public static bool Unmount(FileInfo exe, int deviceId = 0) {
            if (exe == null) { throw new ArgumentNullException("exe"); }
            if (!exe.Exists) { throw new ArgumentException("Executable not found"); }

            try {
                return (VirtualCloneDriveDevice.Execute(exe, "/d=" + deviceId.ToString() + " /u") == 0);
            } catch { }
            return false;
        }

        /// <summary>
        /// Show the Launch Mount Display Manager.
        /// </summary>
        /// <param name="exe">Path to Virtual Clone Drive executable: VCDMount.exe</param>
        /// <param name="deviceId">Device ID/0 based index.</param>
        /// <returns><C>true</C> if successful; else <C>false</C>.</returns>
        /// <exception cref="System.ArgumentException">Executable not found.</exception>
        public static bool ShowMDM(FileInfo exe, int deviceId = 0) {
            if (exe == null) { throw new ArgumentNullException("exe"); }
            if (!exe.Exists) { throw new ArgumentException("Executable not found"); }

            try {
                return (VirtualCloneDriveDevice.Execute(exe, "/d=" + deviceId.ToString() + " /b") == 0);
            } catch { }
            return false;
        }

        /// <summary>
        /// Collect all drives that are Virtual Clone Drives
        /// </summary>
        /// <returns>Devices; and empty list if none found</returns>
        public static List<DriveInfo> GetDrives() {
            List<DriveInfo> vcddrivelist = new List<DriveInfo>();

            // Sorting by drive name keeps the list order stable, so a device ID maps to the same
            // drive on each call as long as the set of drives is unchanged.
            foreach (var appDrive in
                from drive in DriveInfo.GetDrives()
                where drive.DriveType == DriveType.CDRom
                orderby drive.Name
                select drive
                ) {

                string driveName = DeviceUtilities.GetCDROMDevicePathFromDriveLetter(appDrive.Name);
                // A CD-ROM drive counts as a virtual clone drive only when its device path
                // contains "CLONEDRIVE" in any case; other optical drives are skipped.
                if (driveName.IndexOf("CLONEDRIVE", StringComparison.OrdinalIgnoreCase) >= 0) {
                    // Found a VCD
                    vcddrivelist.Add(appDrive);
                }
            }
            return vcddrivelist;
        }

        /// <summary>
        /// Gets the drive for the veritical clone drive.
        /// </summary>
        /// <param name="deviceId">Device ID/0 based index.</param>
        /// <returns><seealso cref="System.IO.DriveInfo"/>; else <C>null</C> if not found.</returns>
        public static DriveInfo GetDrive(int deviceId = 0) {
            List<DriveInfo> vcddrivelist = GetDrives();

            // Negative or too large IDs give null rather than an exception.
            if (deviceId >= 0 && deviceId < vcddrivelist.Count) {
                return vcddrivelist[deviceId];
            }
            // Not found
            return null;
        }

        /// <summary>
        /// Get the reported Drive Letter for the virtual clone drive.
        /// </summary>
        /// <param name="deviceId">Device ID/0 based index.</param>
        /// <returns>Drive letter not include the ':'; else <C>'\0'</C> if not found.</returns>
        public static char GetDriveLetter(int deviceId = 0) {
            DriveInfo vcddrive = GetDrive(deviceId);
            if (vcddrive != null) {
                try {
                    // Takes the first character of a name like "E:\", giving 'E'; an empty name
                    // makes the index throw and falls through to '\0'.
                    return vcddrive.Name.SafeSubstring(0, 1, "").ToCharArray()[0];
                } catch { }
            } else {
                // None found
                return '\0';
            }
            // Problem getting drive letter; return null char
            return '\0';
        }

        /// <summary>
        /// Number of Virtual Clone Drive Devices currently registered on the system.
        /// </summary>
        /// <returns>Counter.</returns>
        public static int GetDeviceCount() {
            List<DriveInfo> vcddrivelist = GetDrives();

            // Each call re-enumerates every drive, so callers that test the count and then mount
            // query the system twice.
            return vcddrivelist.Count;
        }

        #endregion
    }
}
