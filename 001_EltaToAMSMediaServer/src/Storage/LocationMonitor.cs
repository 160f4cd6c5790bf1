using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using EltaTo.Storage;
using Alvotor.Logging;
using Alvotor.Win32;

namespace EltaTo.AMS.MediaServer.Storage
{
    // ****
    // This class monitors storage locations, detects when they go on and off-line and notifies
    // other classes using DELEGATES
    // ****

    public class LocationMonitor : IDisposable
    {

        public delegate void StorageLocationOnlineDelegate(StorageLocation storageLocation);
        public delegate void StorageLocationOfflineDelegate(StorageLocation storageLocation);

        protected StorageLocationOnlineDelegate _onStorageLocationOnline;
        protected StorageLocationOfflineDelegate _onStorageLocationOffline;


        private volatile int _delayInSeconds = 1;
        private volatile int _intervalInSeconds = 300;

        private volatile bool _added;

        private Dictionary<string, StorageLocation> _online = new Dictionary<string, StorageLocation>();
        private Dictionary<string, StorageLocation> _offline = new Dictionary<string, StorageLocation>();

        private object _locker = new object();

        public int DelayInSeconds
        {
            get { return _delayInSeconds; }
            set { _delayInSeconds = value; }
        }

        public int IntervalInSeconds
        {
            get { return _intervalInSeconds; }
            set { _intervalInSeconds = value; }
        }

        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi",
                                                                        "Location Monitor");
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

        public event StorageLocationOnlineDelegate OnStorageLocationOnline
        {
            add { lock (_eventLocker) { this._onStorageLocationOnline += value; } }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        this._onStorageLocationOnline = null;
                        return;
                    }

                    this._onStorageLocationOnline -= value;
                }
            }
        }

        protected virtual void NotifyOnStorageLocationOnline(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            StorageLocationOnlineDelegate handler;
            lock (_eventLocker) { handler = this._onStorageLocationOnline; }
            if (null != handler) handler(storageLocation.DeepClone());
        }

        // ---

        public event StorageLocationOfflineDelegate OnStorageLocationOffline
        {
            add { lock (_eventLocker) { this._onStorageLocationOffline += value; } }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        this._onStorageLocationOffline = null;
                        return;
                    }

                    this._onStorageLocationOffline -= value;
                }
            }
        }

        protected virtual void NotifyOnStorageLocationOffline(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            StorageLocationOfflineDelegate handler;
            lock (_eventLocker) { handler = this._onStorageLocationOffline; }
            if (null != handler) handler(storageLocation.DeepClone());
        }

        // ---------------------------------------------------

        public void Add(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            lock (_locker)
            {
                if (_online.ContainsKey(storageLocation.LocationURL))
                    return;

                if (_offline.ContainsKey(storageLocation.LocationURL))
                    return;

                _offline.Add(storageLocation.LocationURL, storageLocation.DeepClone());

                if (_thread != null)
                {
                    if (_running)
                    {
                        _added = true;
                        _thread.Interrupt();
                    }
                }
            }
        }

        public void Remove(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            lock (_locker)
            {
                _online.Remove(storageLocation.LocationURL);
                _offline.Remove(storageLocation.LocationURL);

                NotifyOnStorageLocationOffline(storageLocation);
            }

            Log(storageLocation + " is Off-line");
        }

        private void BringOnLine(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            lock (_locker)
            {
                _offline.Remove(storageLocation.LocationURL);
                _online.Add(storageLocation.LocationURL, storageLocation);

                NotifyOnStorageLocationOnline(storageLocation);

            }

            Log(storageLocation + " is On-line");
        }

        private void TakeOffLine(StorageLocation storageLocation, String reason = "")
        {
            if (null == storageLocation)
                return;

            lock (_locker)
            {
                _online.Remove(storageLocation.LocationURL);
                _offline.Add(storageLocation.LocationURL, storageLocation);

                NotifyOnStorageLocationOffline(storageLocation);
            }

            if (String.IsNullOrEmpty(reason))
                Log(storageLocation + " is Off-line");
            else
                Log(storageLocation + " is Off-line (" + reason + ")");
        }

        public LocationMonitor(int delayInSeconds = 10, int intervalInSeconds = 10)
        {
            DelayInSeconds = delayInSeconds;
            IntervalInSeconds = intervalInSeconds;
        }

        private Thread _thread = null;

        public void Start()
        {
            InternalStop();

            _thread = new Thread(new ThreadStart(Execute));
            _thread.IsBackground = true;
            _thread.Priority = ThreadPriority.BelowNormal;
            _thread.Start();
        }

        private volatile bool _running;

        public bool IsRunning
        {
            get { return _running;  }
        }

        private void InternalStop()
        {
            if (_thread != null)
            {
                _thread.Interrupt();
                _thread = null;
            }

            _running = false;
        }

        public void Stop()
        {
            this.InternalStop();
            lock (_locker)
            {
                _online.Clear();
                _offline.Clear();
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        // ----------------------------------------------------------------------

        private void TestLocation(StorageLocation storageLocation)
        {
            if (null == storageLocation)
                return;

            storageLocation.LastKnownError = "";

            DirectoryInfo di = storageLocation.Directory();

            if (storageLocation.Kind == LocationKind.SMB)
            {
                try
                {
                    StorageLocation.Authenticate(storageLocation, di);
                }
                catch (Exception x)
                {
                    storageLocation.LastKnownError = x.Message;
                    throw x;
                }
            }

            if (!di.Exists)
            {
                try
                {
                    di.Create();
                }
                catch (Exception x)
                {
                    storageLocation.LastKnownError = "Unable to create directories (" + di.FullName + ")";
                    throw new Exception(storageLocation.LastKnownError, x);
                }
            }

            FileInfo fi = new FileInfo(Path.Combine(di.FullName, "$$amsTest.tmp"));
            if (fi.Exists)
            {
                try
                {
                    fi.Delete();
                }
                catch (Exception x)
                {
                    storageLocation.LastKnownError = "Failed to delete previous temp file (" + fi.FullName + ")";
                    throw new Exception(storageLocation.LastKnownError, x);
                }
            }

            try
            {
                const String fileContents = "This is a temporary file created by the Akemi Media Server.\r\n" +
                  "This is used only for testing by the server while running.\r\n" +
                  "It may be safely deleted if the server is not running.\r\n";

                try
                {
                    using (TextWriter tw = new StreamWriter(fi.FullName))
                        tw.Write(fileContents);
                }
                catch (Exception x)
                {
                    storageLocation.LastKnownError = "Failed to write test file. (" + fi.FullName + ")";
                    Log(storageLocation.LastKnownError, LogLevel.INFORMATIONAL);
                    throw new Exception(storageLocation.LastKnownError, x);
                }

                try
                {
                    using (TextReader tr = new StreamReader(fi.FullName))
                    {
                        String contents = tr.ReadToEnd();
                        if (!fileContents.Equals(contents))
                            throw new Exception("Test file (" + fi.FullName + ") is NOT identical!");
                    }

                }
                catch (Exception x)
                {
                    storageLocation.LastKnownError = "Failed to read test file. (" + fi.FullName + ")";
                    Log(storageLocation.LastKnownError, LogLevel.INFORMATIONAL);
                    throw new Exception(storageLocation.LastKnownError, x);
                }

            }
            finally
            {
                try { fi.Delete(); }
                catch (Exception x)
                {
                    storageLocation.LastKnownError = "Failed to delete temp file (" + fi.FullName + ")";
                    throw new Exception(storageLocation.LastKnownError, x);
                }
            }
        }

        public void Execute()
        {
            if (IntervalInSeconds <= 0)
            {
                Log("Location monitoring discontinued (interval < 1)", LogLevel.INFORMATIONAL);
                return;
            }

            if (DelayInSeconds > 0)
            {
                try
                {
                    Log("Monitoring storage locations begins in " + DelayInSeconds + " seconds.");
                    lock (this)
                    {
                        Thread.Sleep(DelayInSeconds * 1000);
                    }
                }
                catch (ThreadInterruptedException x)
                {
                    Log("Storage location monitoring cancelled (" + x.Message + ").", LogLevel.INFORMATIONAL);
                    return;
                }
            }

            Log("Monitoring storage locations every " + IntervalInSeconds + " seconds.");
            _running = true;
            while (true)
            {
                List<StorageLocation> onLine;
                lock (_locker)
                    onLine = _online.Values.ToList();

                foreach (StorageLocation sl in onLine)
                {
                    try
                    {
                        TestLocation(sl);
                    }
                    catch (Exception x)
                    {
                        TakeOffLine(sl, x.Message);
                    }
                }

                List<StorageLocation> offLine;
                lock (_locker)
                    offLine = _offline.Values.ToList();

                foreach (StorageLocation sl in offLine)
                {
                    if (!sl.Enabled)
                        continue;

                    try
                    {
                        TestLocation(sl);
                        BringOnLine(sl);
                    }
                    catch(Exception x)
                    {
                        Log(sl + " can not be brought On-line (" + x.Message + ")", LogLevel.INFORMATIONAL);
                    }
                }

                try
                {
                    Thread.Sleep(IntervalInSeconds * 1000);
                }
                catch (ThreadInterruptedException x)
                {
                    if (this._added)
                    {
                        _added = false;
                        continue;
                    }

                    Log("Storage location monitoring stopped (" + x.Message + ").");
                    break;
                }
            }
        }

        // ---------------------------------------------

        public StorageLocation FindLocation(Guid guid, bool includeOffline)
        {
            List<StorageLocation> onLine;
            lock (_locker) onLine = _online.Values.ToList();
            foreach (StorageLocation sl in onLine)
            {
                if (sl.IsValid())
                    if (sl.Guid.Equals(guid))
                        return sl;
            }

            List<StorageLocation> offLine;
            lock (_locker) offLine = _offline.Values.ToList();
            foreach (StorageLocation sl in offLine)
            {
                if (sl.IsValid())
                    if (sl.Guid.Equals(guid))
                        return sl;
            }

            return null;
        }

        public List<StorageLocationReportEntry> GetStorageReport()
        {
            List<StorageLocationReportEntry> list = new List<StorageLocationReportEntry>();
            List<StorageLocation> onLine;
            lock (_locker) onLine = _online.Values.ToList();
            foreach (StorageLocation sl in onLine)
            {
                if (sl.IsValid())
                {
                    try
                    {
                        StorageLocationReportEntry sr = new StorageLocationReportEntry(sl);
                        sr.Online = true;
                        sr.BytesAvailable = DiskSpace.BytesAvailable(sr.Root);
                        list.Add(sr);
                    }
                    catch
                    {
                    }
                }
            }

            List<StorageLocation> offLine;
            lock (_locker) offLine = _offline.Values.ToList();
            foreach (StorageLocation sl in offLine)
            {
                if (sl.IsValid())
                {
                    try
                    {
                        StorageLocationReportEntry sr = new StorageLocationReportEntry(sl);
                        sr.Online = false;
                        list.Add(sr);
                    }
                    catch { }
                }
            }

            return list;
        }

        public StorageLocation SelectLocation(WriteStrategy writeStrategy, MediaKind mediaType, UInt64 mediaSizeInBytes)
        {
            List<StorageLocation> locations;

            lock (_locker)
            {
                locations = _online.Values.ToList();
            }

            return StorageLocation.Select(locations, writeStrategy, mediaType, mediaSizeInBytes);
        }

        public List<StorageLocation> SelectLocations(WriteStrategy writeStrategy, MediaKind mediaType, UInt64 mediaSizeInBytes)
        {
            List<StorageLocation> locations;

            lock (_locker)
            {
                locations = _online.Values.ToList();
            }

            return StorageLocation.Prioritize(locations, writeStrategy, mediaType, mediaSizeInBytes);
        }
    }
}
