using System;
using System.IO;
using System.Linq;
using System.Threading;
using Alvotor.Win32.OpticalDrive;

namespace EltaTo.AMS.Landarex.Core.OpticalDrive
{
    /// <summary>
    /// Watches the first optical drive: reports a disc once when it becomes ready, and ejects,
    /// locks and unlocks the drive.
    /// </summary>
    public class ODMonitor
    {
        public delegate void DiscInsertedDelegate(ODMonitor sender, OpticalDiscInfo disc);
        public event DiscInsertedDelegate OnDiscInserted;

        private Timer _timer;
        private bool _discPresent;

        public DriveInfo Drive
        {
            get { return DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.CDRom); }
        }

        public void Start(TimeSpan interval)
        {
            Stop();
            if (interval <= TimeSpan.Zero) interval = TimeSpan.FromSeconds(5);
            _timer = new Timer(state => Poll(), null, TimeSpan.Zero, interval);
        }

        public void Stop()
        {
            if (_timer != null) { _timer.Dispose(); _timer = null; }
        }

        private void Poll()
        {
            OpticalDiscInfo disc = Read();
            bool present = disc != null;
            if (present && !_discPresent)
            {
                var handler = OnDiscInserted;
                if (handler != null) handler(this, disc);
            }
            _discPresent = present;
        }

        /// <summary>
        /// The disc in the drive, or null with no drive or no readable disc.
        /// </summary>
        public OpticalDiscInfo Read()
        {
            DriveInfo drive = Drive;
            if (drive == null || !drive.IsReady) return null;
            return new OpticalDiscInfo(drive);
        }

        public bool Eject()
        {
            DriveInfo drive = Drive;
            return drive != null && OpticalDriveTool.Eject(drive);
        }

        public bool Lock()
        {
            DriveInfo drive = Drive;
            return drive != null && OpticalDriveTool.Lock(drive);
        }

        public bool Unlock()
        {
            DriveInfo drive = Drive;
            return drive != null && OpticalDriveTool.Unlock(drive);
        }
    }
}
