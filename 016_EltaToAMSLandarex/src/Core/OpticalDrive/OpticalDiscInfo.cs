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
    }

    /// <summary>
    /// A disc import in progress; the core holds one while a disc is being imported.
    /// </summary>
    public class ODVideoImport
    {
    }
}
