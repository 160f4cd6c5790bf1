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

        /// <summary>
        /// The file a player opens to play this disc (see FindIndexFile), or null without a drive.
        /// </summary>
        public FileInfo IndexFile
        {
            get { return (Drive == null) ? null : FindIndexFile(Drive.RootDirectory); }
        }

        /// <summary>
        /// A Blu-ray's BDMV\index.bdmv, else a DVD's VIDEO_TS\VIDEO_TS.IFO, under the disc's root;
        /// null when the disc holds neither.
        /// </summary>
        public static FileInfo FindIndexFile(DirectoryInfo root)
        {
            FileInfo index = new FileInfo(Path.Combine(root.FullName, "BDMV", "index.bdmv"));
            if (index.Exists) return index;

            index = new FileInfo(Path.Combine(root.FullName, "VIDEO_TS", "VIDEO_TS.IFO"));
            return index.Exists ? index : null;
        }
    }

    /// <summary>
    /// A disc import in progress; the core holds one while a disc is being imported.
    /// </summary>
    public class ODVideoImport
    {
    }
}
