using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.IO;

using Alvotor.Logging;


namespace EltaTo.AMS.MediaServer.Storage
{
    /// <summary>
    ///     Scans the computer hardware (system store/file system) for any REMOVABLE drives, such as USB sticks, that are added or removed.
    /// </summary>
    public class RemovableDriveScanner : IDisposable
    {
        #region Events


        public delegate void RemoveableDriveAddedDelegate(DriveInfo drive);
        public delegate void RemovableDriveRemovedDelegate(DriveInfo drive);
        

        protected object _eventLocker = new object();


        /// <summary>
        ///     Invoked when a removable drive has been added.
        /// </summary>
        protected RemoveableDriveAddedDelegate _onRemoveableDriveAdded;
        /// <summary>
        ///     Invoked when a removable drive has been removed.
        /// </summary>
        protected RemovableDriveRemovedDelegate _onRemovableDriveRemoved;


        /// <summary>
        ///     Add or remove a delegate (for removable drive scanning.)
        /// </summary>
        public event RemoveableDriveAddedDelegate OnRemoveableDriveAdded
        {
            add
            {
                lock (_eventLocker)
                {
                    _onRemoveableDriveAdded += value;
                }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        _onRemoveableDriveAdded = null;
                        return;
                    }

                    _onRemoveableDriveAdded -= value;
                }
            }
        }


        /// <summary>
        ///     Invoke the event.
        /// </summary>
        protected virtual void NotifyOnRemoveableDriveAdded(DriveInfo drive)
        {
            if (drive == null)
                return;


            RemoveableDriveAddedDelegate theDelegate;

            lock (_eventLocker)
            {
                theDelegate = _onRemoveableDriveAdded;
            }


            if (theDelegate != null)
                theDelegate(drive);
        }


        /// <summary>
        ///     Add or remove a delegate (for removable drive scanning.)
        /// </summary>
        public event RemovableDriveRemovedDelegate OnRemovableDriveRemoved
        {
            add
            {
                lock (_eventLocker)
                {
                    _onRemovableDriveRemoved += value;
                }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                    {
                        _onRemovableDriveRemoved = null;
                        return;
                    }

                    _onRemovableDriveRemoved -= value;
                }
            }
        }


        /// <summary>
        ///     Invoke the event.
        /// </summary>
        protected virtual void NotifyOnRemovableDriveRemoved(DriveInfo drive)
        {
            if (drive == null)
                return;

                       

            RemovableDriveRemovedDelegate theDelegate;

            lock (_eventLocker)
            {
                theDelegate = _onRemovableDriveRemoved;
            }


            if (theDelegate != null)
                theDelegate(drive);
        }


        #endregion Delegates and Events


        #region Class Variables and Properties

        private Thread _thread;
        private volatile bool _running;


        // compute differences of "between" the list of (original) drives and (latest) new drives...
        private List<DriveInfo> _previousDrives = new List<DriveInfo>();


        /// <summary>
        /// Volatile because the setters may run while the scan thread is reading these values.
        /// </summary>
        private volatile int _delayInSeconds = 10;
        public int DelayInSeconds { get { return _delayInSeconds; } set { _delayInSeconds = value; } }


        private volatile int _intervalInSeconds = 10;
        public int IntervalInSeconds { get { return _intervalInSeconds; } set { _intervalInSeconds = value; } }


        /// <summary>
        /// Keys are normalised to upper-case "X:\" form, so "e", "E:" and "e:\" all name the same
        /// drive.
        /// </summary>
        private Dictionary<String, String> _ignoredDrives = new Dictionary<String, String>(); // threadsafe...
        private object _ignoredDrivesLocker = new object(); // where we need it...
        public void AddIgnoredDrive(String driveName)
        {
            if (_ignoredDrives == null)
                return;
            if (string.IsNullOrEmpty(driveName))
                return;
                        

            // don't need to match it formally...
            if (!driveName.EndsWith(":\\"))
                driveName = driveName.TrimEnd(':') + ":\\";
            driveName = driveName.ToUpper();


            lock (_ignoredDrivesLocker)
            {
                if (!_ignoredDrives.ContainsKey(driveName))
                    _ignoredDrives.Add(driveName, driveName);
            }
        }


        public void RemoveIgnoredDrive(String driveName)
        {
            if (_ignoredDrives == null)
                return;
            if (string.IsNullOrEmpty(driveName))
                return;


            // don't need to match it formally...
            if (!driveName.EndsWith(":\\"))
                driveName = driveName.TrimEnd(':') + ":\\";
            driveName = driveName.ToUpper();


            lock (_ignoredDrivesLocker)
            {
                if (_ignoredDrives.ContainsKey(driveName))
                    _ignoredDrives.Remove(driveName);
            }
        }


        #region Logging Stuff...

        /// <summary>
        /// Source information for all log output from this class.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Removable Drive Scanner");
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


        #region Constructors and Destructors...


        public RemovableDriveScanner(int delayInSeconds = 10, int intervalInSeconds = 10)
        {
            DelayInSeconds = delayInSeconds;
            IntervalInSeconds = intervalInSeconds;
        }


        #endregion Constructors and Destructors


        #region Public Methods and Operators...


        /// <summary>
        ///     Start a single (and unique) scan of REMOVABLE DRIVES, in the Storage Location.
        /// </summary>
        public void Start()
        {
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
        ///     Whether this instance is actively running or waiting.
        /// </summary>
        public bool IsRunning { get { return _running; } }


        /// <summary>
        ///     Stop a single (and unique) scan of REMOVABLE DRIVES, in the Storage Location, if already started.
        /// </summary>
        public void Stop()
        {
            // Interrupt wakes the thread from Sleep, so it stops without waiting out the whole
            // interval.
            if (_thread != null)
            {
                _thread.Interrupt();
                _thread = null;
            }


            _running = false;
        }
        #endregion Public Methods and Operators



        #region IDisposable Support

        public void Dispose()
        {
            Stop();
        }

        #endregion IDisposable Support


        #region Private and Protected Methods and Operators...


        private void Execute()
        {
            // An interval of zero or less ends the thread at once; no events are raised.
            if (IntervalInSeconds <= 0)
            {
                Log("Scanning discontinued (interval < 1)", LogLevel.Caution);
                return;
            }


            // In case starting while already inserted...
            if (DelayInSeconds > 0)
            {
                try
                {
                    Log("Scanning for removable drives begins in " + DelayInSeconds + " seconds.");
                    // The lock on this is taken only for the first sleep.
                    lock(this)
                        Thread.Sleep(DelayInSeconds * 1000);
                }
                catch (ThreadInterruptedException e)
                {
                    Log("Removable drive scanning cancelled (" + e.Message + ").", LogLevel.Caution);
                    return;
                }
            }



            Log("Scanning for removable drives every " + IntervalInSeconds + " seconds.");
            List<DriveInfo> current = null;



            // Set only after the start delay, so IsRunning is false while that delay is running. A
            // loop that breaks leaves it true until Stop is called.
            _running = true;
            while (true)
            {
                // computer diff between "current previous" and "new current" drives...
                List<DriveInfo> _previousDrives_copy = null;
                lock (_previousDrives)
                {
                    // Works on a copy, so handlers never see the list change while events are
                    // being raised.
                    _previousDrives_copy = new List<DriveInfo>(this._previousDrives);
                }



                // copy both Locker protected collections HERE, and then LOCK BLACK after in their separate lock s...


                List<string> ignoredDrives_copy = null;
                lock (_ignoredDrivesLocker)
                {
                    ignoredDrives_copy = new List<string>(_ignoredDrives.Keys.ToList());
                }


                


                // find removable drives (disregard floppy drives)...                
                var drives = DriveInfo.GetDrives();
                current = new List<DriveInfo>();
                foreach (var drive in drives)
                {
                    // A and B are skipped as floppy roots even when they report themselves as
                    // removable.
                    if (drive.DriveType == DriveType.Removable
                        &&
                        !drive.RootDirectory.FullName.Equals("A:\\", StringComparison.OrdinalIgnoreCase)
                        &&
                        !drive.RootDirectory.FullName.Equals("B:\\", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        bool found = false;
                        foreach (var ignored in ignoredDrives_copy)
                        {
                            // Compares with the drive's own name, which ends in ":\" to match the
                            // keys AddIgnoredDrive stores.
                            if (drive.Name.Equals(ignored, StringComparison.OrdinalIgnoreCase))
                                found = true;
                        }


                        if (!found)
                            current.Add(drive);
                        else
                            Log("Ignoring " + drive.Name + " because it's been blacklisted.", LogLevel.Caution);
                    }
                }


                var c = new List<DriveInfo>(current);
                // Every pair with matching roots is removed from both copies. What is left in the
                // previous list was removed and what is left in the new list was added.
                for (int i = _previousDrives_copy.Count - 1; i >= 0; i--)
                {
                    for (int x = c.Count-1; x >= 0; x--)
                    {
                        // Do NOT compare on "DriveInfo.Equals()" method;  We want "Name/Path/Root equivalency", not "class instance equality"..
                        if (_previousDrives_copy[i].RootDirectory.FullName.Equals(c[x].RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                        {
                            // The break matters: index i is gone, so the inner loop must not
                            // compare it again.
                            _previousDrives_copy.RemoveAt(i);
                            c.RemoveAt(x);
                            break;
                        }
                    }
                }


                // On the first pass the previous list is empty, so any drive already plugged in is
                // reported as added.
                foreach (var drive in _previousDrives_copy)
                {
                    Log("Removed " + drive.RootDirectory.FullName);
                    NotifyOnRemovableDriveRemoved(drive);
                }


                foreach (var drive in c)
                {                    
                    Log("Added " + drive.RootDirectory.FullName);
                    NotifyOnRemoveableDriveAdded(drive);
                }


                // swap...
                lock (_previousDrives)
                {
                    // The lock is taken on the old list object while the field is swapped, so
                    // another reader may lock the new list at the same moment.
                    _previousDrives = current;
                }


                // Wait...
                try
                {
                    Thread.Sleep(IntervalInSeconds * 1000);
                }
                catch (ThreadInterruptedException e)
                {
                    Log("Removable drive scanning stopped (" + e.Message + ").");
                    break;
                }                
            }
        }
        #endregion Private and Protected Methods and Operators                
    }
}
