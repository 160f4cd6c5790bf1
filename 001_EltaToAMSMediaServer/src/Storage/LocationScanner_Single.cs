using System;
using System.Linq;

using System.Threading;
using System.IO;

using Alvotor.Logging;

using EltaTo.Storage;


namespace EltaTo.AMS.MediaServer.Storage
{
    /// <summary>
    ///     Scans the file system for media files (images, videos, etc.), based on a SINGLE Storage Location.
    /// </summary>
    public class LocationScanner_Single : IDisposable
    {       
        #region Events


        public delegate void StorageScanCompleteDelegate(LocationScanner_Single sender);
        /// <summary>
        /// Setting limitExceeded to true in a handler cancels this scanner's walk after the current
        /// item.
        /// </summary>
        public delegate void StorageScanFileDelegate(LocationScanner_Single sender, StorageLocation storageLocation, string fullName, ref bool limitExceeded);
        public delegate void StorageScanStartedDelegate(LocationScanner_Single sender);

        protected object _eventLocker = new object();


        /// <summary>
        ///     Invoked when a storage scan, in a "location" (manager) has completed.
        /// </summary>
        protected StorageScanCompleteDelegate _onStorageScanComplete;
        /// <summary>
        ///     Invoked when a media (image, audio, and video) file is discovered during a scan.
        /// </summary>
        protected StorageScanFileDelegate _onStorageScanFile;
        /// <summary>
        ///     Invoked when a storage scan for a "location" (manager) has been started.
        /// </summary>
        protected StorageScanStartedDelegate _onStorageScanStarted;


        /// <summary>
        ///     Add or remove a delegate (for Storage file scanning.)
        /// </summary>
        public event StorageScanStartedDelegate OnStorageScanStarted
        {
            add
            {
                lock (_eventLocker)
                {
                    _onStorageScanStarted += value;
                }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        _onStorageScanStarted = null;
                        return;
                    }

                    _onStorageScanStarted -= value;
                }
            }
        }


        /// <summary>
        ///     Invoke the event.
        /// </summary>
        protected virtual void NotifyOnStorageScanStarted()
        {
            StorageScanStartedDelegate theDelegate;

            lock (_eventLocker)
            {
                theDelegate = _onStorageScanStarted;
            }


            if (theDelegate != null)
                theDelegate(this);
        }


        /// <summary>
        ///     Add or remove a delegate (for Storage file scanning.)
        /// </summary>
        public event StorageScanFileDelegate OnStorageScanFile
        {
            add
            {
                lock (_eventLocker)
                {
                    _onStorageScanFile += value;
                }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        _onStorageScanFile = null;
                        return;
                    }

                    _onStorageScanFile -= value;
                }
            }
        }


        /// <summary>
        ///     Invoke the event.
        /// </summary>
        protected virtual void NotifyOnStorageScanFile(StorageLocation storageLocation, String fullName, ref bool limitExceeded)
        {
            if (storageLocation == null)
                return;
            if (string.IsNullOrEmpty(fullName))
                return;

            StorageScanFileDelegate theDelegate;

            lock (_eventLocker)
            {
                theDelegate = _onStorageScanFile;
            }


            if (theDelegate != null)
                theDelegate(this, storageLocation.DeepClone(), fullName, ref limitExceeded);
        }


        /// <summary>
        ///     Add or remove a delegate (for Storage file scanning.)
        /// </summary>
        public event StorageScanCompleteDelegate OnStorageScanComplete
        {
            add
            {
                lock (_eventLocker)
                {
                    _onStorageScanComplete += value;
                }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        _onStorageScanComplete = null;
                        return;
                    }

                    _onStorageScanComplete -= value;
                }
            }
        }


        /// <summary>
        ///     Invoke the event.
        /// </summary>
        protected virtual void NotifyOnStorageScanComplete()
        {
            StorageScanCompleteDelegate theDelegate;

            lock (_eventLocker)
            {
                theDelegate = _onStorageScanComplete;
            }


            if (theDelegate != null)
                theDelegate(this);
        }


        #endregion Delegates and Events


        #region Class Variables and Properties


        private Thread _thread;
        /// <summary>
        /// Volatile because Stop and LimitExceeded set it from other threads while the scan thread
        /// polls it.
        /// </summary>
        private volatile bool _cancelled;

        private String _locationUrl = "";
        private StorageLocation _storageLocation;

        private object _locker = new object();


        /// <summary>
        ///     Location (URL, File System Path) being scanned.
        /// </summary>
        public string LocationUrl { get { return _locationUrl; } private set { _locationUrl = value; } }


        private bool _limitExceeded;
        /// <summary>
        ///     Did this scanner locate media larger than the amount provided/alllowed in the license?
        ///     This is the largest/maximum size of files automatically inserted into material pools.
        /// </summary>
        public bool LimitExceeded { get { return _limitExceeded; } private set { _limitExceeded = value; if (_limitExceeded) _cancelled = true; } }


        private int _debugDelayInMSecs = 0;
        /// <summary>
        ///     Number of MSecs to wait/delay when scanning files.  For debugging use only, not an actual "sleep" or "production" delay.
        /// </summary>
        public int DebugDelayInMSecs
        {
            get { return _debugDelayInMSecs; }
            set { _debugDelayInMSecs = value; }
        }


        #region Logging Stuff...

        /// <summary>
        /// Source information for all log output from this class.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Location Scanner (Single)");
        /// <summary>
        /// Source information for all log output from this class.
        /// </summary>
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } } 


        /// <summary>
        /// Filter to log only those messages of the given priority or higher.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Caution;
        
        /// <summary>
        /// Filter to log only those messages of the given priority or higher.
        /// </summary>
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } } 
        

        /// <summary>
        /// Log a message. The message is only logged if its level is greater
        /// than or equal to <see cref="LogFilter"/>.
        /// 
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="level">Level of the message.</param>
        protected void Log(String message, LogLevel level = LogLevel.Debug)
        {
            if (level < _logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }


        #endregion Logging Stuff


        #endregion Class Variables and Properties


        #region Constructors and Destructors


        public LocationScanner_Single(StorageLocation storageLocation)
        {
            lock (_locker)
            {
                // Stored by the constructor and read under the same lock in Execute, which runs on
                // the scan thread.
                _storageLocation = storageLocation;
            }
        }


        #endregion Constructors and Destructors



        #region Public Methods and Operators...


        /// <summary>
        ///     Start a single (and unique) scan of files, in the Storage Location.
        /// </summary>
        public void Start()
        {
            // Raises the cancel flag for a previous run, but Execute clears it on entry, so an
            // earlier thread that has not yet checked the flag may keep running.
            Stop();


            // New thread...
            _thread = new Thread(Execute);


            // Run in background...
            _thread.IsBackground = true;


            // LOW priority...
            _thread.Priority = ThreadPriority.BelowNormal;


            _thread.Start();
        }


        /// <summary>
        ///     Stop a single (and unique) scan of files, in the Storage Location, if already started.
        /// </summary>
        public void Stop()
        {
            // Cooperative only: the thread is not interrupted or joined, and the flag is checked
            // between files and folders.
            _cancelled = true;
        }
        #endregion Public Methods and Operators


        #region IDisposable Support

        public void Dispose()
        {
            Stop();
        }

        #endregion IDisposable Support


        #region Private and Protected Methods and Operators...


        private void ParseFullFileName(String fullName, out string fullNameWithoutExtension, out string extension)
        {
            // Example: "C:\a\b.JPG" gives extension "jpg" and "C:\a\b"; a name with no dot keeps
            // the full name and an empty extension.
            extension = Path.GetExtension(fullName).ToLower();


            fullNameWithoutExtension = fullName;
            if (extension.Length > 0)
            {
                extension = extension.Substring(1);
                fullNameWithoutExtension = fullName.Substring(0, fullName.Length - extension.Length - 1);
            }
        }


        /// <summary>
        /// Find the relative path, name WITHOUT extension, and extension, from the FullName...
        /// </summary>
        /// <param name="sl"></param>
        /// <param name="fullName"></param>
        /// <param name="relativePath"></param>
        /// <param name="fileNameWithoutExtension"></param>
        /// <param name="fileExtension"></param>
        private void ParseFullFileName(StorageLocation sl, String fullName, out string relativePath, out string fileNameWithoutExtension, out string fileExtension)
        {
            relativePath = "";
            fileNameWithoutExtension = "";
            fileExtension = "";


            if (sl == null)
                return;
            if (string.IsNullOrEmpty(fullName))
                return;


            // The prefix test is case-sensitive and ordinal; a path that differs from the
            // location's folder only in case throws.
            if (!fullName.StartsWith(sl.Directory().FullName))
                throw new ArgumentOutOfRangeException("sl", "FullName is NOT inside Storage Location.");



            fileExtension = Path.GetExtension(fullName).ToLower();
            // Example: location "C:\Media" and file "C:\Media\x\y.png" give parse "\x\y", then
            // relative path "\x\" and name "y".
            var parse = fullName.Substring(sl.Directory().FullName.Length);
            if (fileExtension.Length > 0)
            {
                fileExtension = fileExtension.Substring(1);
                parse = parse.Substring(0, parse.Length - fileExtension.Length - 1);
            }


            // Only backslash is treated as a separator, so paths with forward slashes come back
            // with no relative path.
            int i = parse.LastIndexOf("\\");
            if (i < 0)
            {
                fileNameWithoutExtension = parse;
                return;
            }


            fileNameWithoutExtension = parse.Substring(i + 1);
            relativePath = parse.Substring(0, i + 1);
        }


        /// <summary>
        /// Scan a folder for material.  Recursively.  All sub-folders are scanned.
        /// </summary>
        /// <param name="sl"></param>
        /// <param name="folder"></param>
        private void ScanFolder(StorageLocation sl, DirectoryInfo folder)
        {
            // Each file type in the list starts its own enumeration, so a file that matches two
            // patterns is reported twice.
            if (_cancelled) return;
            try
            {
            foreach (var filespec in sl.GetReadMedia())
            {
                foreach (var file in folder.EnumerateFiles("*." + filespec))
                {
                    String fullName = "";
                    String ext = "";
                    ParseFullFileName(file.FullName, out fullName, out ext);

                    String relativePath = "";
                    String fileName = "";
                    String extension = "";
                    ParseFullFileName(sl, file.FullName, out relativePath, out fileName, out extension);

                    Console.WriteLine(sl.LocationURL + "   " + relativePath + "   " + fileName + "   " + extension);

                    // The check comes after parsing but before the event, so no file is reported
                    // once the scan is cancelled.
                    if (_cancelled) return;
                    Log("Found File: " + file.FullName + " @ " + sl);

                    bool limitExceeded = false;
                    NotifyOnStorageScanFile(sl, file.FullName, ref limitExceeded);
                    // Once set, the flag also sets _cancelled, and the next check ends the walk.
                    if (limitExceeded)
                        LimitExceeded = true;


                    // Sleeps only when positive; zero or a negative value adds no delay.
                    if (DebugDelayInMSecs > 0)
                        Thread.Sleep(DebugDelayInMSecs);
                }
            }


            #region This is a LIBRARY folder; Do NOT keep PHYSICALLY scanning it;  ADD it as a SKELETON (Tree/Level Gather) object directly to the Media/Element Library...?


            foreach (var dir in folder.EnumerateDirectories("*"))
            {
                var ext = Path.GetExtension(dir.FullName).ToLower();
                if (ext.Length > 0)
                    ext = ext.Substring(1);

                // A folder with one of the container extensions is reported as a single item and
                // never entered, so its contents are not reported one by one.
                if (ext.Equals(FileExtensions.AKEMI_MEDIA_AUDIO_CONTAINER) || ext.Equals(FileExtensions.AKEMI_MEDIA_IMAGE_CONTAINER) || ext.Equals(FileExtensions.AKEMI_MEDIA_VIDEO_CONTAINER))
                {
                    String fullName = "";
                    String ext3 = "";
                    ParseFullFileName(dir.FullName, out fullName, out ext3);

                    String relativePath = "";
                    String fileName = "";
                    String extension = "";
                    ParseFullFileName(sl, dir.FullName, out relativePath, out fileName, out extension);

                    Console.WriteLine(sl.LocationURL + "   " + relativePath + "   " + fileName + "   " + extension);

                    if (_cancelled) return;
                    Log("Found Folder: " + dir.FullName);

                    bool limitExceeded = false;
                    NotifyOnStorageScanFile(sl, dir.FullName, ref limitExceeded);
                    if (limitExceeded)
                        LimitExceeded = true;


                    if (DebugDelayInMSecs > 0)
                        Thread.Sleep(DebugDelayInMSecs);
                }
                else
                {
                    if (_cancelled) return;

                    // Recursion follows folder depth, and every level checks _cancelled on entry.
                    ScanFolder(sl, dir);
                }
            }

            #endregion
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log("Could not scan folder " + folder.FullName + ": " + ex.Message, LogLevel.Caution);
            }
        }



        /// <summary>
        /// Scan for all media and folders in Storage Location, starting with the top-level folder.
        /// </summary>
        public void Execute()
        {
            // Clearing the flag here means a Stop that arrives before the thread starts running is
            // lost.
            _cancelled = false;



            try
            {
                // Raised before any checks, so every run is paired with one completion event in
                // finally, even one that does nothing.
                NotifyOnStorageScanStarted();




                StorageLocation sl = null;

                lock (_locker)
                {
                    sl = _storageLocation;
                }


                if (sl == null)
                {
                    Log("No location to scan!", LogLevel.Caution);
                    return;
                }



                LocationUrl = sl.LocationURL;                
                Log("Starting scan of " + LocationUrl);


                if (!sl.IsValid())
                {
                    Log("Scanning discontinued (" + sl + ") is invalid.");
                    return;
                }


                if (!sl.Enabled)
                {
                    Log("Scanning discontinued (" + sl + ") is NOT enabled.");
                    return;
                }

                // Each precondition returns early, yet the finally block still raises completion
                // so the manager can count this location as done.
                if (sl.ReadMedia.Count <= 0)
                {
                    Log("Scanning discontinued (no media types defined to read).");
                    return;                    
                }

                if (!sl.Directory().Exists)
                {
                    Log("Scanning discontinued (" + sl + ") folder does not exist.");
                    return;
                }


                ScanFolder(sl, sl.Directory());
            }


            finally
            {
                String reason = "";
                if (_cancelled)
                    reason = "cancelled";
                // The limit reason wins over a plain cancel, because reaching the limit sets both
                // flags.
                if (LimitExceeded)
                    reason = "cancelled, limit (license) exceeded";



                if (string.IsNullOrWhiteSpace(reason))
                    Log("Completed scan of " + LocationUrl);
                else
                    Log("Completed scan of " + LocationUrl + " (" + reason + ")", LogLevel.Caution);


                // Runs even when an exception escapes. The exception still continues up on the
                // background thread, where it ends the process.
                NotifyOnStorageScanComplete();
            }
        }
        #endregion Private and Protected Methods and Operators        
    }
}
