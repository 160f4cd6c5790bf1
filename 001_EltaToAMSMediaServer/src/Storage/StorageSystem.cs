using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;

using Alvotor.Logging;
using Alvotor.Win32;
using EltaTo.IWS.Licensing;
using EltaTo.AMS.MediaServer.Core;
using EltaTo.Storage;


namespace EltaTo.AMS.MediaServer.Storage
{
    public class StorageSystem
    {
        public delegate void StorageLocationOfflineDelegate(StorageLocation storageLocation);
        protected StorageLocationOfflineDelegate _onStorageLocationOffline = null;

        public delegate void StorageScanFileDelegate(StorageLocation storageLocation, string fullName);
        protected StorageScanFileDelegate _onStorageScanFile = null;

        public delegate void StorageScanCompleteDelegate();
        protected StorageScanCompleteDelegate _onStorageScanComplete = null;

        #region Limit Properties
        private long _limitBytes = 0;
        public long LimitBytes
        {
            get { return (_limitBytes); }
            private set { _limitBytes = value; }
        }

        private IStorageUtilization _storageUtilization = null;
        public IStorageUtilization StorageUtilization
        {
            get { return (_storageUtilization); }
            set { _storageUtilization = value; }
        }

        private bool _limitExceeded = false;
        public bool LimitExceeded
        {
            get { return (_limitExceeded); }
            private set { _limitExceeded = value; }
        }
        #endregion

        #region Log Properties
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Storage System");
        public LogMessageSource LogSource
        {
            get { return (_logSource); }
            set { _logSource = value; }
        }

        public LogLevel _logFilter = LogLevel.WARN;
        public LogLevel LogFilter
        {
            get { return (_logFilter); }
            set
            {
                _logFilter = value;

                _removableDriveScanner.LogFilter = _logFilter;
                _locationMonitor.LogFilter = _logFilter;
                _locationScanner.LogFilter = _logFilter;
            }
        }

        protected void Log(string message, LogLevel level = LogLevel.DEBUG)
        {
            if (level < _logFilter) return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        #region Event Handlers
        protected object _eventLocker = new object();

        public event StorageLocationOfflineDelegate OnStorageLocationOffline
        {
            add { lock (_eventLocker) { _onStorageLocationOffline += value; } }
            remove { lock (_eventLocker) { if (value == null) { _onStorageLocationOffline = null; } else { _onStorageLocationOffline -= value; } } }
        }

        protected virtual void NotifyOnStorageLocationOffline(StorageLocation storageLocation)
        {
            if (storageLocation == null) return;

            StorageLocationOfflineDelegate call = null;
            lock (_eventLocker) { call = _onStorageLocationOffline; }

            if (call != null) call(storageLocation);
        }

        public event StorageScanFileDelegate OnStorageScanFile
        {
            add { lock (_eventLocker) { _onStorageScanFile += value; } }
            remove { lock (_eventLocker) { if (value == null) { _onStorageScanFile = null; } else { _onStorageScanFile -= value; } } }
        }

        protected virtual void NotifyOnStorageScanFile(StorageLocation storageLocation, string fullName)
        {
            if (storageLocation == null) return;
            if (string.IsNullOrEmpty(fullName)) return;

            StorageScanFileDelegate call = null;
            lock (_eventLocker) { call = _onStorageScanFile; }

            if (call != null) call(storageLocation, fullName);

            Log("Found: " + fullName + " at " + storageLocation);
        }

        public event StorageScanCompleteDelegate OnStorageScanComplete
        {
            add { lock (_eventLocker) { _onStorageScanComplete += value; } }
            remove { lock (_eventLocker) { if (value == null) { _onStorageScanComplete = null; } else { _onStorageScanComplete -= value; } } }
        }

        protected virtual void NotifyOnStorageScanComplete()
        {
            StorageScanCompleteDelegate call = null;
            lock (_eventLocker) { call = _onStorageScanComplete; }

            if (call != null) call();
        }
        #endregion

        #region Members
        private LocationScanner_Manager _locationScanner = new LocationScanner_Manager();
        private LocationCleaner _locationCleaner = new LocationCleaner();

        // NOTE: These interval values are in seconds.
        private LocationMonitor _locationMonitor = new LocationMonitor(10, 10);
        private RemovableDriveScanner _removableDriveScanner = new RemovableDriveScanner(10, 10);
        #endregion

        // # # # # #
        #region Ctor
        public StorageSystem()
            : base()
        {
            // Handle drive changes (primarily for removable drives).
            _removableDriveScanner.OnRemoveableDriveAdded += _removableDriveScanner_OnRemoveableDriveAdded;
            _removableDriveScanner.OnRemovableDriveRemoved += _removableDriveScanner_OnRemovableDriveRemoved;

            // Handle location changes.
            _locationMonitor.OnStorageLocationOnline += _locationMonitor_OnStorageLocationOnline;
            _locationMonitor.OnStorageLocationOffline += _locationMonitor_OnStorageLocationOffline;

            // Handle scanner events.
            _locationScanner.OnStorageScanStarted += _locationScanner_OnStorageScanStarted;
            _locationScanner.OnStorageScanFile += _locationScanner_OnStorageScanFile;
            _locationScanner.OnStorageScanComplete += _locationScanner_OnStorageScanComplete;
        }
        #endregion

        // # # # # #
        #region Method(s)
        public void Start(Core.Configuration config, License license)
        {
            if (config == null) throw new ArgumentNullException("config");

            LimitExceeded = false;

            long bytesPerGigabyte = 1073741824L;
            LimitBytes = (50L * bytesPerGigabyte);              // Default storage size (when no license available)
            if ((license != null) && (license.Condition == EltaTo.IWS.Licensing.LicenseCondition.Valid))
                LimitBytes = (license.Feature_StorageLimit_GB * bytesPerGigabyte);                  // Limited storage size (as per the license).

            Log("Starting storage scan with license storage limit of " + LimitBytes + " bytes");

            _locationScanner.DebugDelayInMSecs = 0;

            // Load storage locations.
            // NOTE: For a cleaner architecture, we could detect storage locations here...
            if (config != null)
            {
                _removableDriveScanner.DelayInSeconds = config.RemovableDrive_ScanDelay;
                _removableDriveScanner.IntervalInSeconds = config.RemovableDrive_ScanInterval;

                _locationMonitor.DelayInSeconds = config.StorageLocation_MonitorDelay;
                _locationMonitor.IntervalInSeconds = config.StorageLocation_MonitorInterval;
                foreach (StorageLocation sl in config.StorageLocations)
                {
                    _locationMonitor.Add(sl);
                }

                foreach (StorageLocation sl in config.StorageLocations)
                {
                    _locationScanner.Add(sl);
                }
            }

            // Start background threads.
            _locationMonitor.Start();
            _removableDriveScanner.Start();
        }

        public void RestartLocationScanDueToLicense(Core.Configuration config, License license)
        {
            long bytesPerGigabyte = 1073741824L;
            long limitBytes = (50L * bytesPerGigabyte);              // Default storage size (when no license is available).

            if ((license != null) && (license.Condition == EltaTo.IWS.Licensing.LicenseCondition.Valid))
                limitBytes = (license.Feature_StorageLimit_GB * bytesPerGigabyte);                  // Limited storage size (as per the license).

            if (limitBytes == LimitBytes)
            {
                Log("Restart unnecessary since license storage limit has not changed (" + LimitBytes + ")", LogLevel.WARN);
                return;
            }

            LimitExceeded = false;
            LimitBytes = limitBytes;
            _locationScanner.Restart(config.StorageLocations);
        }

        public void Stop()
        {
            _removableDriveScanner.Stop();
            _locationMonitor.Stop();
            _locationScanner.Stop();
        }

        public void Clean(List<StorageLocation> storageLocations)
        {
            _locationCleaner.Clean(storageLocations);
        }

        private void _removableDriveScanner_OnRemoveableDriveAdded(DriveInfo drive)
        {
            StorageLocation sl = new StorageLocation(drive.RootDirectory.FullName);
            sl.Enabled = true;
            sl.Removable = true;
            sl.SetReadMedia_All();
            sl.SetAllWritable(false);
            sl.Description = "Local removable drive (" + sl.LocationURL + ")";

            // Make sure we can read this drive.
            try
            {
                string shareName = sl.ShareName();

                Alvotor.Win32.LMShareTool.AddShare(drive.RootDirectory.FullName, shareName, "Do not edit. Managed by Media Server.");

                SecurityIdentifier builtin_admins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                SecurityIdentifier world_sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                // Everyone gets share-level read access (read + execute); administrators keep full control.
                GeneralSecurity secur = new GeneralSecurity(false, ResourceType.LMShare, shareName);
                secur.AddAccessRule(new GeneralAccessRule(world_sid, 1179817, AccessControlType.Allow));
                secur.AddAccessRule(new GeneralAccessRule(builtin_admins, 268435456, AccessControlType.Allow));
                secur.Persist(shareName);

                Alvotor.Win32.LMShareTool.SetShareComment(shareName, "Do not edit. Managed by Media Server.");
            }
            catch (Alvotor.Win32.LMShareException lshEx)
            {
                Log("Unable to share drive " + drive.RootDirectory.FullName + " (" + lshEx.Message + ")", LogLevel.ERROR);
                return;
            }

            // Scan new storage location.
            _locationScanner.Add(sl);
        }

        private void _removableDriveScanner_OnRemovableDriveRemoved(DriveInfo drive)
        {
            StorageLocation sl = new StorageLocation(drive.RootDirectory.FullName);

            // Unshare drive.
            try
            {
                LMShareTool.RemoveShare(sl.ShareName());
            }
            catch (Alvotor.Win32.LMShareException lshEx)
            {
                Log("Unable to un-share drive " + drive.RootDirectory.FullName + " (" + lshEx.Message + ")", LogLevel.WARN);
            }

            // Stop scan on removed storage location.
            _locationScanner.Remove(sl);
            NotifyOnStorageLocationOffline(sl);
        }

        private void _locationMonitor_OnStorageLocationOnline(StorageLocation storageLocation)
        {
            if (storageLocation.Kind == LocationKind.Drive)
            {
                try
                {
                    string shareName = storageLocation.ShareName();

                    Alvotor.Win32.LMShareTool.AddShare(storageLocation.Directory().FullName, shareName, "Do not edit. Managed by Media Server.");

                    SecurityIdentifier builtin_admins = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    SecurityIdentifier world_sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                    // Everyone gets share-level read access (read + execute); administrators keep full control.
                    GeneralSecurity secur = new GeneralSecurity(false, ResourceType.LMShare, shareName);
                    secur.AddAccessRule(new GeneralAccessRule(world_sid, 1179817, AccessControlType.Allow));
                    secur.AddAccessRule(new GeneralAccessRule(builtin_admins, 268435456, AccessControlType.Allow));
                    secur.Persist(shareName);

                    Alvotor.Win32.LMShareTool.SetShareComment(shareName, "Do not edit. Managed by Media Server.");
                }
                catch (Exception ex)
                {
                    Log("Unable to share drive " + storageLocation.Directory().FullName + " (" + ex.Message + ")", LogLevel.ERROR);
                    return;
                }
            }

            _locationScanner.Add(storageLocation);
            if (storageLocation.Kind == LocationKind.Drive)
            {
                _removableDriveScanner.AddIgnoredDrive(storageLocation.Address);
            }
        }

        private void _locationMonitor_OnStorageLocationOffline(StorageLocation storageLocation)
        {
            if (storageLocation.Kind == LocationKind.Drive)
            {
                try
                {
                    LMShareTool.RemoveShare(storageLocation.ShareName());
                }
                catch (Alvotor.Win32.LMShareException lshEx)
                {
                    Log("Unable to un-share drive " + storageLocation.Directory().FullName + " (" + lshEx.Message + ")", LogLevel.WARN);
                }
            }

            _locationScanner.Remove(storageLocation);
            NotifyOnStorageLocationOffline(storageLocation);
            if (storageLocation.Kind == LocationKind.Drive)
            {
                _removableDriveScanner.RemoveIgnoredDrive(storageLocation.Address);
            }
        }

        private void _locationScanner_OnStorageScanStarted()
        {
        }

        private void _locationScanner_OnStorageScanFile(StorageLocation storageLocation, string fullName, ref bool limitExceeded)
        {
            // If we have exceeded the storage limit, scanning no longer triggers library updates.
            if ((StorageUtilization != null) && (StorageUtilization.TotalUsedBytes > LimitBytes))
            {
                Log("Ignored file (" + fullName + " @ " + storageLocation + ") due to license limitations.", LogLevel.WARN);
                LimitExceeded = true;
                limitExceeded = LimitExceeded;
                return;
            }

            NotifyOnStorageScanFile(storageLocation, fullName);
        }

        private void _locationScanner_OnStorageScanComplete()
        {
            NotifyOnStorageScanComplete();
        }

        public static void DeleteMedia(MediaLocation mediaLocation, LogMethod log)
        {
            if (mediaLocation == null) throw new ArgumentNullException("mediaLocation");

            // A media consists of 3 files (data, metadata, artwork) and finally the containing folder.
            // We first need to remove the data file so that new discoveries will not identify this Media.
            // We need to keep the other data in the event that we encounter an equal file and need to revert.
            // When it is safe to remove the metadata and artwork (and the folder), we mark some temporary files so that we can remove them on boot.

            System.IO.FileInfo fiDataTemp = mediaLocation.DataTempFile();
            System.IO.FileInfo fiMetadataTemp = mediaLocation.MetadataTempFile();
            System.IO.FileInfo fiArtTemp = mediaLocation.ArtTempFile();

            DeleteTemp_Pre(fiDataTemp, log);
            DeleteTemp_Pre(fiMetadataTemp, log);
            DeleteTemp_Pre(fiArtTemp, log);

            System.IO.FileInfo fiDataFile = mediaLocation.DataFile();
            System.IO.FileInfo fiMetadataFile = mediaLocation.MetadataFile();
            System.IO.FileInfo fiArtFile = mediaLocation.ArtFile();

            bool dataExists = false;
            bool metadataExists = false;
            bool artExists = false;

            try
            {
                dataExists = DeleteTemp_Backup(fiDataFile, fiDataTemp, log);
                metadataExists = DeleteTemp_Backup(fiMetadataFile, fiMetadataTemp, log);
                artExists = DeleteTemp_Backup(fiArtFile, fiArtTemp, log);

                DeleteTemp_Post(fiDataTemp, log);
                DeleteTemp_Post(fiMetadataTemp, log);
                DeleteTemp_Post(fiArtTemp, log);
                try { mediaLocation.BaseFileDirectory().Delete(); } catch { }
            }
            catch (Exception ex)
            {
                if (dataExists) DeleteTemp_Restore(fiDataTemp, fiDataFile, log);
                if (metadataExists) DeleteTemp_Restore(fiMetadataTemp, fiMetadataFile, log);
                if (artExists) DeleteTemp_Restore(fiArtTemp, fiArtFile, log);

                throw (ex);
            }
        }

        private static void DeleteTemp_Pre(FileInfo file, LogMethod log)
        {
            if (file == null) throw new ArgumentNullException("file");

            try
            {
                if (file.Exists) file.Delete();
            }
            catch (Exception ex)
            {
                if (log != null) log("DeleteMedia Failure: Unable to delete old temp Media (" + file.FullName + "). Error: " + ex.Message, LogLevel.ERROR);
                throw (ex);
            }
        }

        private static bool DeleteTemp_Backup(FileInfo realfile, FileInfo tempfile, LogMethod log)
        {
            if (realfile == null) throw new ArgumentNullException("realfile");
            if (tempfile == null) throw new ArgumentNullException("tempfile");

            try
            {
                System.IO.File.Move(realfile.FullName, tempfile.FullName);
                return (true);
            }
            catch (Exception ex)
            {
                if (log != null) log("DeleteMedia Failure: Unable to move Media (" + realfile.FullName + ") to Temp. Error: " + ex.Message, LogLevel.FATAL);
                throw (ex);
            }
        }

        private static void DeleteTemp_Post(FileInfo file, LogMethod log)
        {
            if (file == null) throw new ArgumentNullException("file");

            try
            {
                file.Delete();
            }
            catch (Exception ex)
            {
                if (log != null) log("DeleteMedia Failure: Unable to delete temp Media (" + file.FullName + "). Error: " + ex.Message, LogLevel.WARN);
                // Ignore error, since it isn't the end of the world. We'll try the delete again the next time we boot.
            }
        }

        private static void DeleteTemp_Restore(FileInfo oldfile, FileInfo newfile, LogMethod log)
        {
            if (oldfile == null) throw new ArgumentNullException("oldfile");
            if (newfile == null) throw new ArgumentNullException("newfile");

            try
            {
                System.IO.File.Move(oldfile.FullName, newfile.FullName);
            }
            catch (Exception ex)
            {
                if (log != null) log("DeleteMedia Failure: Unable to restore Media (" + oldfile.FullName + ") from Temp. Error: " + ex.Message, LogLevel.FATAL);
                // Ignore error, since it isn't the end of the world. We'll try the delete again the next time we boot.
            }
        }

        public StorageLocation FindLocation(Guid guid, bool includeOffline)
        {
            return (_locationMonitor.FindLocation(guid, includeOffline));
        }

        public StorageLocationReport GetStorageReport()
        {
            StorageLocationReport report = new StorageLocationReport(_locationMonitor.GetStorageReport());
            report.LicensedStorageExceeded = LimitExceeded;
            return (report);
        }

        public StorageLocation SelectLocation(WriteStrategy writeStrategy, MediaKind mediaType, UInt64 mediaSizeInBytes)
        {
            return (_locationMonitor.SelectLocation(writeStrategy, mediaType, mediaSizeInBytes));
        }

        public List<StorageLocation> SelectLocations(WriteStrategy writeStrategy, MediaKind mediaType, UInt64 mediaSizeInBytes)
        {
            return (_locationMonitor.SelectLocations(writeStrategy, mediaType, mediaSizeInBytes));
        }
        #endregion
    }
}
