using System;
using System.Collections.Generic;
using System.Linq;

using Alvotor.Logging;
using EltaTo.Storage;


namespace EltaTo.AMS.MediaServer.Storage
{
    /// <summary>
    ///     Scans the file system for media files (images, videos, etc.), based on Storage Locations.
    /// </summary>
    public class LocationScanner_Manager : IDisposable
    {
        #region Events


        /// <summary>
        /// Raised only when the last running scanner finishes and removes itself, so it means every
        /// location is done.
        /// </summary>
        public delegate void StorageScanCompleteDelegate();
        /// <summary>
        /// Handlers set limitExceeded to true to report a licence limit; the scanner that found the
        /// file then stops.
        /// </summary>
        public delegate void StorageScanFileDelegate(StorageLocation storageLocation, string fullName, ref bool limitExceeded);
        public delegate void StorageScanStartedDelegate();

        /// <summary>
        /// One lock guards all three delegate fields, so add, remove and the notify snapshot never
        /// see a half-updated invocation list.
        /// </summary>
        protected object _eventLocker = new object();


        /// <summary>
        ///     Invoked when a storage scan **all**, has completed.
        /// </summary>
        protected StorageScanCompleteDelegate _onStorageScanComplete;
        /// <summary>
        ///     Invoked when a media (image, audio, and video) file is discovered during a scan.
        /// </summary>
        protected StorageScanFileDelegate _onStorageScanFile;
        /// <summary>
        ///     Invoked when a storage scan **all**, has been started.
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
                    // Removing a null handler clears every subscriber at once; any other value
                    // removes just that one delegate.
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
                // Reads the delegate under the lock but calls it outside, so a handler that
                // subscribes or unsubscribes cannot deadlock against the lock.
                theDelegate = _onStorageScanStarted;
            }


            if (theDelegate != null)
                theDelegate();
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
            // A null location or an empty name raises no event and leaves limitExceeded unchanged.
            if (storageLocation == null)
                return;
            if (string.IsNullOrEmpty(fullName))
                return;

            StorageScanFileDelegate theDelegate;

            lock (_eventLocker)
            {
                theDelegate = _onStorageScanFile;
            }


            // Each call hands handlers their own deep clone, so changes a handler makes never
            // reach the scanner's copy of the location.
            if (theDelegate != null)
                theDelegate(storageLocation.DeepClone(), fullName, ref limitExceeded);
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
                theDelegate();
        }


        #endregion Delegates and Events


        #region Class Variables and Properties


        private int _debugDelayInMSecs = 0;
        /// <summary>
        ///     Number of MSecs to wait/delay when scanning files.  For debugging use only, not an actual "sleep" or "production" delay.
        /// </summary>
        public int DebugDelayInMSecs
        {
            get { return _debugDelayInMSecs; }
            set { _debugDelayInMSecs = value; }
        }


        /// <summary>
        /// Keyed by LocationURL upper-cased, so two URLs that differ only in case share one
        /// scanner.
        /// </summary>
        private Dictionary<String, LocationScanner_Single> _locationScanners = new Dictionary<String, LocationScanner_Single>();


        // add one "Location" scanner (thread) for each Storage Location (i.e. Image or Video), if enabled, active, and valid...


        #region Logging Stuff...

        /// <summary>
        /// Source information for all log output from this class.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Location Scanner Manager");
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
            // Messages below the filter are dropped before a LogMessage is built.
            if (level < _logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }


        #endregion Logging Stuff


        #endregion Class Variables and Properties


        #region Constructors and Destructors...


        public LocationScanner_Manager()
        {                     
        }


        #endregion Constructors and Destructors


        #region Public Methods and Operators...


        /// <summary>
        ///     Restart (rescans) of Location Scanners that WERE stopped, due to reaching a license limit, and which have now been deleted.
        ///     (It is assumed that scanning of EXISTING locations should CONTINUE and NOT be restarted (so NO events are incorrectly fired.)
        /// </summary>
        /// <param name="storageLocations">
        ///     Collection of Storage Locations (from the license) to APPLY restart.
        ///     Any other locations will do NOTHING.
        /// </param>
        public void Restart(List<StorageLocation> storageLocations)
        {
            // Only locations named in the list are affected; scanners for other locations keep
            // running untouched.
            LocationScanner_Single scanner = null;


            //
            // lock...
            //


            lock (_locationScanners)
            {
                Log("Restarting storage location scans due to license change...");
                foreach (StorageLocation storageLocation in storageLocations)
                {
                    // Upper-cased the same way as in Add, so the lookup hits the key Add stored.
                    String locationURL = storageLocation.LocationURL.ToUpper();
                    Boolean addScanner = true;



                    if (_locationScanners.ContainsKey(locationURL))
                    {
                        scanner = _locationScanners[locationURL];
                        // A scanner that has not hit the limit, whether it is still running or
                        // finished, is left alone so its files are not reported twice.
                        if (!scanner.LimitExceeded)
                        {
                            Log("Location (" + storageLocation + ") has NOT hit a limit and will NOT be restarted.");
                            addScanner = false;
                        }
                        else
                        {
                            Log("Location (" + storageLocation + ") HAS hit a limit and WILL be restarted.");
                            // The limited scanner must be taken out of the dictionary before Add,
                            // or Add would see the key and refuse to start a new scan.
                            StopScanner(scanner);
                            _locationScanners.Remove(locationURL);
                        }
                    }


                    if(addScanner)
                    {
                        // Add takes the same lock again; this works because Monitor locks are
                        // re-entrant on the same thread.
                        Add(storageLocation);
                    }

                } // foreach (StorageLocation storageLocation in storageLocations)
            }
            

        }



        /// <summary>
        ///     Add a new scanner for the Storage Location.
        /// </summary>
        /// <param name="storageLocation">
        ///     Storage location to be included in scanning process.
        /// </param>
        public void Add(StorageLocation storageLocation)
        {
            // A null location is ignored silently; an empty or whitespace URL is logged as an
            // error.
            if (storageLocation == null)
                return;

            int count = 0;



            //
            // lock...
            //


            lock (_locationScanners)
            {
                // This throws if LocationURL is null, because the check for an empty URL runs only
                // after ToUpper.
                String locationURL = storageLocation.LocationURL.ToUpper();
                if (string.IsNullOrWhiteSpace(locationURL))
                {
                    Log("Storage Location (" + storageLocation.LocationURL + ") is invalid.", LogLevel.Error);
                    return;
                }


                if (_locationScanners.ContainsKey(locationURL))
                {
                    Log("Storage Location (" + storageLocation.LocationURL + ") is already being scanned (now).", LogLevel.Caution);
                    return;
                }

                Log("Added Storage Location (" + storageLocation.LocationURL + ") to queue for scanning.");


                // The scanner gets its own clone, so later edits to the caller's location do not
                // change a scan that is already running.
                LocationScanner_Single scanner = new LocationScanner_Single(storageLocation.DeepClone());
                scanner.LogFilter = LogFilter;
                scanner.DebugDelayInMSecs = DebugDelayInMSecs;
                scanner.OnStorageScanFile += scanner_OnStorageScanFile;
                scanner.OnStorageScanComplete += scanner_OnStorageScanComplete;


                // Stored before Start, so a complete event from a very short scan can still find
                // the scanner and remove it.
                _locationScanners.Add(locationURL, scanner);
                count = _locationScanners.Count;


                // Start returns at once because the scan runs on the scanner's own thread.
                scanner.Start();                
            }


            // "1" because guarantees just added, and does NOT slow down CONSIDERABLY like "Contains()" for "Count" greater than "1"...
            if (count == 1)
                NotifyOnStorageScanStarted();
        }


        /// <summary>
        ///     Remove/cancel a scanner for the Storage Location.
        /// </summary>
        /// <param name="storageLocation">
        ///     Storage location to be excluded from scanning process.
        /// </param>
        public void Remove(StorageLocation storageLocation)
        {
            // Unlike Add, a null location here throws instead of returning.
            var locationURL = storageLocation.LocationURL.ToUpper();



            //
            // lock...
            //


            lock (_locationScanners)
            {
                if (_locationScanners.ContainsKey(locationURL))
                {
                    var scanner = _locationScanners[locationURL];

                    Log("Cancelling scan of " + storageLocation.LocationURL + " (due to removal).", LogLevel.Caution);
                    // Stop only raises the cancel flag; the thread leaves at its next check. The
                    // completion event it then raises no longer finds this scanner in the
                    // dictionary.
                    scanner.Stop();

                    _locationScanners.Remove(locationURL);
                }
            }
        }

        #endregion Public Methods and Operators


        #region Private and Protected Methods and Operators...


        /// <summary>
        /// Stop a scanner, disconnecting events (to avoid Akemi filesystem changes) before the stop occurs.
        /// </summary>
        /// <param name="scanner"></param>
        public void StopScanner(LocationScanner_Single scanner)
        {
            if (scanner == null)
                return;

            // Passing null uses the remove accessors' clear-all rule to drop every subscriber
            // before stopping, so no more files from this scanner reach the manager.
            scanner.OnStorageScanStarted -= null;
            scanner.OnStorageScanFile -= null;
            scanner.Stop();
        }


        /// <summary>
        ///     Stop/cancel ALL scanners...
        /// </summary>
        public void Stop()
        {
            lock (_locationScanners)
            {
                // The values are copied before Clear, so every scanner is still stopped after the
                // dictionary is empty.
                var scanners = _locationScanners.Values.ToList();
                _locationScanners.Clear();

                foreach (var scanner in scanners)
                {
                    StopScanner(scanner);
                }
            }
        }

        #endregion Private and Protected Methods and Operators


        #region IDisposable Support

        public void Dispose()
        {
            Stop();
        }

        #endregion IDisposable Support


        #region Event Delegates...


        private void scanner_OnStorageScanFile(LocationScanner_Single sender, StorageLocation storageLocation, string fullName, ref bool limitExceeded)
        {
            // remember to DEEP CLONE this storageLocation...
            // otherwise, caller has to remember this...

            // pass the "ref" inward/outward...
            NotifyOnStorageScanFile(storageLocation, fullName, ref limitExceeded);
        }


        private void scanner_OnStorageScanComplete(LocationScanner_Single sender)
        {
            if (sender == null)
                return;

            int locationScannerCount = -1;



            //
            // lock...
            //

            lock (_locationScanners)
            {
                // Only a scanner still in the set counts; one that was removed or replaced cannot
                // trigger the completion event.
                if (_locationScanners.ContainsValue(sender))
                {
                    // LocationUrl is set by the scanner from its own cloned location, so it
                    // matches the upper-cased key after ToUpper.
                    var locationURL = sender.LocationUrl.ToUpper();

                    _locationScanners.Remove(locationURL);
                    // Stays at -1 when the sender was not found, so the completion event is not
                    // raised.
                    locationScannerCount = _locationScanners.Count;
                }
            }


            // only must notify when final scanner has completed (removed itself)...
            if(locationScannerCount  == 0)
                NotifyOnStorageScanComplete();
        }

        #endregion Event Delegates        
    }
}
