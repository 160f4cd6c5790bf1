using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using EltaTo.Storage;
using Alvotor.Logging;

namespace EltaTo.AMS.MediaServer.Storage
{
    public class OldLocationScanner : IDisposable
    {

        public delegate void StorageScanStartedDelegate(StorageLocation storageLocation);
        public delegate void StorageScanFileDelegate(StorageLocation storageLocation, string fullName);
        public delegate void StorageScanCompleteDelegate();

        protected StorageScanStartedDelegate _onStorageScanStarted;
        protected StorageScanFileDelegate _onStorageScanFile;
        protected StorageScanCompleteDelegate _onStorageScanComplete;

        private Dictionary<string, StorageLocation> _locations = new Dictionary<string, StorageLocation>();
        private object _locker = new object();

        private StorageLocation _activeLocation = null;

        private int _debugDelayInMSecs = 0;

        public int DebugDelayInMSecs
        {
            get { return _debugDelayInMSecs; }
            set { _debugDelayInMSecs = value; }
        }

        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", 
                                                                        "Location Scanner");
        public LogLevel _logFilter = LogLevel.INFORMATIONAL;

        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        protected void Log(String message, LogLevel level = LogLevel.DEBUGGING)
        {
            if (level < _logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        // ---------------------------------------------------
 
        protected object _eventLocker = new object();

        // ---

        public event StorageScanStartedDelegate OnStorageScanStarted
        {
            add { lock (_eventLocker) { this._onStorageScanStarted += value; } }
            remove 
            { 
                lock (_eventLocker) 
                {
                    if (value == null)
                    {
                        this._onStorageScanStarted = null;
                        return;
                    }

                    this._onStorageScanStarted -= value; 
                }
            }
        }

        protected virtual void NotifyOnStorageScanStarted(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            StorageScanStartedDelegate handler;
            lock (_eventLocker) { handler = this._onStorageScanStarted; }
            if (null != handler) handler(storageLocation.DeepClone());
        }

        // ---

        public event StorageScanFileDelegate OnStorageScanFile
        {
            add { lock (_eventLocker) { this._onStorageScanFile += value; } }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        this._onStorageScanFile = null;
                        return;
                    }

                    this._onStorageScanFile -= value;
                }
            }
        }

        protected virtual void NotifyOnStorageScanFile(StorageLocation storageLocation, String fullName)
        {
            if (null == storageLocation)
                return;

            if (String.IsNullOrEmpty(fullName))
                return;

            StorageScanFileDelegate handler;
            lock (_eventLocker) { handler = this._onStorageScanFile; }
            if (null != handler) handler(storageLocation.DeepClone(), fullName);
        }

        // ---

        public event StorageScanCompleteDelegate OnStorageScanComplete
        {
            add { lock (_eventLocker) { this._onStorageScanComplete += value; } }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        this._onStorageScanComplete = null;
                        return;
                    }

                    this._onStorageScanComplete -= value;
                }
            }
        }

        protected virtual void NotifyOnStorageScanComplete()
        {
            StorageScanCompleteDelegate handler;
            lock (_eventLocker) { handler = this._onStorageScanComplete; }
            if (null != handler) handler();
        }

        // ---------------------------------------------------

        public void Add(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            lock (_locker)
            {
                if ( (null != _activeLocation) && _activeLocation.Equals(storageLocation))
                {
                    Log("Storage Location (" + storageLocation.LocationURL + ") is already being scanned (now).", LogLevel.INFORMATIONAL);
                    return;
                }

                if (_locations.ContainsKey(storageLocation.LocationURL))
                {
                    Log("Storage Location (" + storageLocation.LocationURL + ") is already queued for scanning.", LogLevel.INFORMATIONAL);
                    return;
                }

                Log("Added Storage Location (" + storageLocation.LocationURL + ") to queue for scanning.");

                _locations.Add(storageLocation.LocationURL, storageLocation.DeepClone());

                if (_locations.Count == 1)
                    Monitor.Pulse(  _locker  );
            }
        }

        public void Remove(StorageLocation storageLocation)
        {
            lock (_locker)
            {
                if (_locations.Remove(storageLocation.LocationURL))
                    Log("Removed " + storageLocation.LocationURL + " from queue.");

                if ( (null != _activeLocation) && _activeLocation.Equals(storageLocation))
                {
                    Log("Cancelling scan of " + storageLocation.LocationURL + " (due to removal).", LogLevel.INFORMATIONAL);
                    _activeLocation = null;
                    _cancelled = true;
                }
            }
        }

        public OldLocationScanner()
        {
        }

        // ---------------------------------------------------

        private Thread _thread = null;

        public void Start()
        {
            Stop();

            _thread = new Thread(new ThreadStart(Execute));
            _thread.IsBackground = true;
            _thread.Priority = ThreadPriority.BelowNormal;
            _thread.Start();
        }

        public void Stop()
        {
            _terminated = true;
            _cancelled = true;

            lock (_locker)
            {
                _locations.Clear();
                _activeLocation = null;
                Monitor.Pulse(_locker);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void ParseFullFileName(String fullName, out string fullNameWithoutExtension, out string extension)
        {
            extension = Path.GetExtension(fullName).ToLower();
            fullNameWithoutExtension = fullName;
            if (extension.Length > 0)
            {
                extension = extension.Substring(1);
                fullNameWithoutExtension = fullName.Substring(0, fullName.Length - extension.Length - 1);
            }
        }

        private void ParseFullFileName(StorageLocation sl, String fullName,
                                            out string relativePath, out string fileNameWithoutExtension, out string fileExtension)
        {
            relativePath = "";
            fileNameWithoutExtension = "";
            fileExtension = "";

            if (sl == null)
                return;

            if (String.IsNullOrEmpty(fullName))
                return;

            if (!fullName.StartsWith(sl.Directory().FullName))
                throw new ArgumentOutOfRangeException("sl", "FullName is NOT inside Storage Location.");

            fileExtension = Path.GetExtension(fullName).ToLower();
            String temp = fullName.Substring(sl.Directory().FullName.Length);
            if (fileExtension.Length > 0)
            {
                fileExtension = fileExtension.Substring(1);
                temp = temp.Substring(0, temp.Length - fileExtension.Length - 1);
            }

            int lastSlash = temp.LastIndexOf("\\");
            if (lastSlash < 0)
            {
                fileNameWithoutExtension = temp;
            }
            else
            {
                fileNameWithoutExtension = temp.Substring(lastSlash + 1);
                relativePath = temp.Substring(0, lastSlash + 1);
            }

        }

        private void ScanFolder(StorageLocation sl, DirectoryInfo folder)
        {
            if (_cancelled)
                return;

            foreach (String mediaExtension in sl.GetReadMedia())
            {
                foreach (FileInfo fi in folder.EnumerateFiles("*." + mediaExtension))
                {
                    String fullNameWithoutExtension;
                    String fileExtension2;
                    ParseFullFileName(fi.FullName, out fullNameWithoutExtension, out fileExtension2);

                    String relativePath;
                    String fileNameWithoutExtension;
                    String fileExtension;
                    ParseFullFileName(sl, fi.FullName, out relativePath, out fileNameWithoutExtension, out fileExtension);
Console.WriteLine(sl.LocationURL + "   " + relativePath + "   " + fileNameWithoutExtension + "   " + fileExtension);


                    if (_cancelled)
                        return;

                    Log("Found File: " + fi.FullName + " @ " + sl);
                    NotifyOnStorageScanFile(sl, fi.FullName);

                    if (DebugDelayInMSecs > 0)
                        Thread.Sleep(DebugDelayInMSecs);
                }
            }

            foreach (DirectoryInfo di in folder.EnumerateDirectories("*"))
            {
                String fileExtension = Path.GetExtension(di.FullName).ToLower();
                if (fileExtension.Length > 0)
                    fileExtension = fileExtension.Substring(1);

                if (fileExtension.Equals(FileExtensions.AKEMI_MEDIA_AUDIO_CONTAINER) ||
                      fileExtension.Equals(FileExtensions.AKEMI_MEDIA_IMAGE_CONTAINER) ||
                      fileExtension.Equals(FileExtensions.AKEMI_MEDIA_VIDEO_CONTAINER))
                {
                    String fullNameWithoutExtension;
                    String fileExtension2;
                    ParseFullFileName(di.FullName, out fullNameWithoutExtension, out fileExtension2);

                    String relativePath;
                    String fileNameWithoutExtension;
                    String fileExtension3;
                    ParseFullFileName(sl, di.FullName, out relativePath, out fileNameWithoutExtension, out fileExtension3);

Console.WriteLine(sl.LocationURL + "   " + relativePath + "   " + fileNameWithoutExtension + "   " + fileExtension3);

                    if (_cancelled)
                        return;

                   Log("Found Folder: " + di.FullName);
                    NotifyOnStorageScanFile(sl, di.FullName);

                    if (DebugDelayInMSecs > 0)
                        Thread.Sleep(DebugDelayInMSecs);
                }
                else
                {
                    if (_cancelled)
                        return;

                    ScanFolder(sl, di);
                }
            }
        }

        private volatile bool _cancelled = false;
        private volatile bool _terminated = false;

        public void Execute()
        {
            _terminated = false;
            while (!_terminated)
            {
                _cancelled = false;

                try
                {
                    StorageLocation activeLocation = null;

                    lock (_locker)
                    {
                        if (_locations.Keys.Count <= 0)
                        {
                            activeLocation = null;
                        }
                        else
                        {
                            String firstKey = _locations.Keys.First();
                            if (firstKey != null)
                                activeLocation = _locations[firstKey];

                            _locations.Remove(firstKey);
                        }

                        _activeLocation = activeLocation;
                    }

                    if (null == activeLocation)
                    {
                        Log("No locations to scan!", LogLevel.INFORMATIONAL);
                        continue;
                    }

                    NotifyOnStorageScanStarted(activeLocation);
                    Log("Starting scan of " + activeLocation.LocationURL);

                    if (!activeLocation.IsValid())
                    {
                        Log("Scanning discontinued (" + activeLocation + ") is invalid.");
                        continue;
                    }

                    if (!activeLocation.Enabled)
                    {
                        Log("Scanning discontinued (" + activeLocation + ") is NOT enabled.");
                        continue;
                    }

                    if (activeLocation.ReadMedia.Count <= 0)
                    {
                        Log("Scanning discontinued (no media types defined to read).");
                        continue;
                    }

                    if (!activeLocation.Directory().Exists)
                    {
                        Log("Scanning discontinued (" + activeLocation + ") folder does not exist.");
                        continue;
                    }

                    ScanFolder(activeLocation, activeLocation.Directory());
                }
                finally
                {
                    bool notifyCompleted = false;

                    lock (_locker)
                    {
                        if (null != _activeLocation)
                            Log("Completed scan of " + _activeLocation.LocationURL);

                        notifyCompleted = ((null != _activeLocation) && (_locations.Keys.Count <= 0));

                        _activeLocation = null;
                    }

                    if (notifyCompleted)
                        NotifyOnStorageScanComplete();

                    if (!_terminated)
                    {
                        lock (_locker)
                        {
                            if (_locations.Keys.Count <= 0)
                                Monitor.Wait(_locker, 60 * 1000); // 60,000
                        }
                    }

                    Log("Restarting scan");
                }

            }

            Log("Storage location scanning stopped.");
        }
    }
}
