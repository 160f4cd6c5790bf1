using System.IO;

namespace EltaTo.AMS.Landarex.Core.OpticalDrive
{
    /// <summary>
    /// A disc found in an optical drive, handed with the disc-import action.
    /// </summary>
    public class OpticalDiscInfo
    {
        public OpticalDiscInfo(DriveInfo drive)
        {
            Drive = drive;
        }

        public DriveInfo Drive { get; private set; }

        public string VolumeLabel { get { try { return Drive.VolumeLabel; } catch { return ""; } } }

        public bool IsBluray { get { return Directory.Exists(Path.Combine(Drive.RootDirectory.FullName, "BDMV")); } }

        public bool IsDvd { get { return Directory.Exists(Path.Combine(Drive.RootDirectory.FullName, "VIDEO_TS")); } }
    }

    /// <summary>
    /// A disc import in progress; the core holds one while a disc is being imported.
    /// </summary>
    public class ODVideoImport
    {
        public ODVideoImport(OpticalDiscInfo disc)
        {
            Disc = disc;
        }

        public OpticalDiscInfo Disc { get; private set; }
    }
}
