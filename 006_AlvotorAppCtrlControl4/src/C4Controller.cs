/*
 * Keeps a cache of the videos believed to be on one remote controller and brings the controller in
 * line with a supplied list on a background thread. Refresh deep-clones the cache (unless
 * clearFirst) and the incoming list into dictionaries keyed by SystemGuid string. It then either
 * yields to a running refresh or cancels it, and starts Thread_Refresh with both dictionaries
 * bundled in a RequestParameters. The thread removes entries missing from the incoming list, sends
 * new and changed videos through IOTool after asking OnArtRequired subscribers for art, and at the
 * end swaps its working dictionary in as the cache. _videoLocker guards _videos and
 * _threadRefresh, and _threadRefreshCancelled is polled between items so a newer Refresh can abort
 * the old run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Alvotor.AppCtrl.Control4.Tools;
using Alvotor.Logging;

namespace Alvotor.AppCtrl.Control4
{
    public class C4Controller
    {
        #region Public Delegates
        /// <summary>
        /// C4 Controller ArtRequired delegate
        /// </summary>
        public delegate void ArtRequiredDelegate(Object sender, String md5, Int32 height, Int32 width, out String base64EncodedJpeg);

        #endregion

        #region Private Fields

        /// <summary>
        /// Stays -1 until a constructor sets it; every IOTool call carries it.
        /// </summary>
        private Int32 _deviceID = -1;
        private IPAddress _ipAddress;
        /// <summary>
        /// Only the three-argument constructor replaces this default.
        /// </summary>
        private Int32 _tcpPort = Tools.Tools.TCP_PORT;

        /// <summary>
        /// Milliseconds, as is _readTimeout. Both are copied into RequestParameters when a thread
        /// starts, so later changes affect only later requests.
        /// </summary>
        private Int32 _connectTimeout = 10 * 1000; // 10s
        private Int32 _readTimeout = 10 * 1000; // 10s

        /// <summary>
        /// Guards _videos and _threadRefresh. It is held only for copies and swaps and never across
        /// a network call.
        /// </summary>
        private Object _videoLocker = new Object();
        /// <summary>
        /// What the last completed refresh left on the controller, keyed by SystemGuid.ToString().
        /// It is replaced as a whole at the end of Thread_Refresh, or emptied by Clear.
        /// </summary>
        private Dictionary<String, C4Video> _videos = new Dictionary<String, C4Video>();

        private LogMessageSource _logSource = new LogMessageSource("Alvotor", "Control4 Controller");
        /// <summary>
        /// Public backing field for LogFilter; Log drops any message whose level orders below it.
        /// </summary>
        public LogLevel _logFilter = LogLevel.NOTICE;

        protected ArtRequiredDelegate _onArtRequired = null;
        
        /// <summary>
        /// The refresh thread in flight, or null. Refresh reads it to decide whether to return or
        /// cancel, and the thread clears it in its finally block.
        /// </summary>
        private Thread _threadRefresh = null;

        private Object _eventLocker = new Object();

        /// <summary>
        /// Volatile, so the per-item checks in Thread_Refresh see a value set by Refresh on another
        /// thread without taking a lock.
        /// </summary>
        private volatile Boolean _threadRefreshCancelled = false;
        
        #endregion

        #region Default Constructor

        public C4Controller(Int32 deviceID, IPAddress ipAddress, Int32 tcpPort)
        {
            DeviceID = deviceID;
            IPAddress = ipAddress;
            TCPPort = tcpPort;
        }

        /// <summary>
        /// TCPPort keeps the Tools.Tools.TCP_PORT default from the field initialiser.
        /// </summary>
        public C4Controller(Int32 deviceID, IPAddress ipAddress)
        {
            DeviceID = deviceID;
            IPAddress = ipAddress;
        }

        public override String ToString()
        {
            StringBuilder sbText = new StringBuilder();
            sbText.Append(DeviceID);
            sbText.Append(" @ ");
            sbText.Append(IPAddress.ToString());
            sbText.Append(":");
            sbText.Append(TCPPort);
            return sbText.ToString();
        }

        #endregion

        #region Public Properties

        public Int32 DeviceID
        {
            get { return _deviceID; }
            private set { _deviceID = value; }
        }
        public IPAddress IPAddress
        {
            get { return _ipAddress; }
            private set { _ipAddress = value; }
        }

        public Int32 TCPPort
        {
            get { return _tcpPort; }
            private set { _tcpPort = value; }
        }

        public Int32 ConnectTimeout
        {
            get { return _connectTimeout; }
            set { _connectTimeout = value; }
        }

        public Int32 ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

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
        
        #endregion

        #region Protected Methods

        protected void Log(String message, LogLevel level = LogLevel.DEFAULT)
        {
            // Filtered messages never reach the shared Logger instance.
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        #region Public Methods

        public void ClearAll()
        {
            // Fire-and-forget: the call returns at once and the outcome is only logged. Settings
            // are captured now, and _videos is left as it is.
            Thread thread = new Thread(Thread_ClearAll);
            thread.Name = "C4Controller " + this.ToString() + " ClearAll";
            thread.Priority = ThreadPriority.BelowNormal;
            thread.IsBackground = true;
            thread.Start(new RequestParameters(DeviceID, IPAddress, TCPPort, ConnectTimeout, ReadTimeout));
        }
        private void Thread_ClearAll(Object requestParameters)
        {
            RequestParameters parms = requestParameters as RequestParameters;
            // Any argument that is not a RequestParameters ends the thread silently.
            if (parms == null) return;

            try
            {
                if (IOTool.V170_ClearAllVideos(parms.DeviceID, parms.IPAddress.ToString(), parms.TCPPort, parms.ConnectTimeout, parms.ReadTimeout))
                {
                    Log("All videos cleared");
                }
                else
                {
                    Log("Failed to clear all videos", LogLevel.NOTICE);
                }

            }
            catch (Exception ex)
            {
                Log("Failed to clear all videos: " + ex.Message, LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent Refresh calls run one at a time,
        /// including any Join on the previous thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Refresh(List<C4Video> videos, Boolean includeArt, Int32 artHeight, Int32 artWidth, Boolean clearFirst, Boolean doNOTInterrupt)
        {
            Thread running;
            lock (_videoLocker)
            {
                // _threadRefresh is reset to null when a refresh ends, however it ends.
                if (_threadRefresh != null && doNOTInterrupt) return;
                // With doNOTInterrupt set, a running refresh wins and this call does nothing.
                // Otherwise the running thread is captured here so it can be cancelled below.
                running = _threadRefresh;
            }
            // Joined outside the lock, which the refresh thread takes before it exits.
            if (running != null) 
            {
                // The flag is set first so the next per-item check throws. Interrupt only raises
                // ThreadInterruptedException if the thread is blocked in a wait, sleep or join.
                // Join waits until the old thread's finally block has run.
                _threadRefreshCancelled = true;
                running.Interrupt();
                running.Join();
            }
            // Reset only after Join, so the old thread has already read the flag in its catch and
            // finally blocks before the new run begins.
            _threadRefreshCancelled = false;
            
            Dictionary<String, C4Video> videosOnController = new Dictionary<String, C4Video>();
            // With clearFirst the controller side starts empty. Every incoming video then counts
            // as new, and Thread_Refresh first wipes the controller.
            if (clearFirst == false)
            {
                lock (_videoLocker)
                {
                    foreach (String key in _videos.Keys)
                    {
                        // Clones give the thread its own objects to add, remove and stamp with
                        // Control4ID without touching the cache other callers may read.
                        videosOnController.Add(key, _videos[key].DeepClone());
                    }
                }
            }

            Dictionary<String, C4Video> videosInSystem = new Dictionary<String, C4Video>();
            lock (_videoLocker)
            {
                foreach (C4Video video in videos)
                {
                    // Keys match those of _videos. A duplicate SystemGuid makes Add throw here, on
                    // the caller's thread, before any thread is started.
                    videosInSystem.Add(video.SystemGuid.ToString(), video.DeepClone());
                }
            }

            _threadRefresh = new Thread(Thread_Refresh);
            _threadRefresh.Name = "C4Controller " + this.ToString() + " Refresh";
            _threadRefresh.Priority = ThreadPriority.BelowNormal;
            _threadRefresh.IsBackground = true;
            _threadRefresh.Start(new RequestParameters(
                DeviceID, videosOnController, videosInSystem, includeArt, artHeight, artWidth,
                IPAddress, TCPPort, ConnectTimeout, ReadTimeout));
        }
        private void Thread_Refresh(Object requestParameters)
        {
            // These counters are reported in the finally block even after an early return or an
            // exception.
            Int32 addedCount = 0;
            Int32 updatedCount = 0;
            Int32 removedCount = 0;
            Int32 ignoredCount = 0;
            Int32 errorCount = 0;

            RequestParameters parms = requestParameters as RequestParameters;
            if (parms == null) return;
            if (parms.VideosOnController == null) return;
            if (parms.VideosInSystem == null) return;

            try
            {
                Boolean clearSuccess = false;
                // Source is empty
                if (parms.VideosInSystem.Count <= 0)
                {
                    clearSuccess = true;
                    lock (_videoLocker)
                    {
                        _videos.Clear();
                    }

                    if (IOTool.V170_ClearAllVideos(parms.DeviceID, parms.IPAddress.ToString(), parms.TCPPort, parms.ConnectTimeout, parms.ReadTimeout))
                    {
                        Log("All videos cleared");
                    }
                    else
                    {
                        Log("Failed to clear all videos", LogLevel.NOTICE);
                    }

                    return;
                }
                else if (parms.VideosOnController.Count <= 0 && (clearSuccess == false))
                {
                    if (IOTool.V170_ClearAllVideos(parms.DeviceID, parms.IPAddress.ToString(), parms.TCPPort, parms.ConnectTimeout, parms.ReadTimeout))
                    {
                        Log("All videos cleared");
                    }
                    else
                    {
                        Log("Failed to clear all videos", LogLevel.NOTICE);
                    }
                }

                // RECONCILE
                // --------------------------------------------------------------------------------------------------
                foreach (String key in parms.VideosOnController.Keys)
                {
                    // Checked once per item. The exception lands in the catch block, which wipes
                    // the controller and the cache when cancelled.
                    if (_threadRefreshCancelled) throw new Exception("User Interrupted");

                    C4Video videoOnController = parms.VideosOnController[key];
                    if (parms.VideosInSystem.ContainsKey(key) == false)
                    {
                        if (IOTool.V170_RemoveVideo(parms.DeviceID, videoOnController.Control4ID, parms.IPAddress.ToString(), parms.TCPPort, parms.ConnectTimeout, parms.ReadTimeout))
                        {
                            removedCount++;
                            Log("Removed \"" + videoOnController.Title + "\" (" + videoOnController.SystemGuid + ") aka " + videoOnController.Control4ID);
                        }
                        else
                        {
                            errorCount++;
                            Log("Failed to remove \"" + videoOnController.Title + "\" (" + videoOnController.SystemGuid + ") aka " + videoOnController.Control4ID, LogLevel.NOTICE);
                        }
                    }
                }

                // UPDATE / ADD
                // --------------------------------------------------------------------------------------------------
                Log("We have " + parms.VideosInSystem.Count + " videos to process... ");
                // Each incoming video is compared with its known entry: changed ones are re-sent,
                // unchanged ones are counted as ignored, and unknown ones are added.
                foreach (String key in parms.VideosInSystem.Keys)
                {
                    if (_threadRefreshCancelled) throw new Exception("User Interrupted");

                    C4Video videoInSystem = parms.VideosInSystem[key];
                    C4Video videoOnController = null;
                    if (parms.VideosOnController.ContainsKey(key))
                    {
                        videoOnController = parms.VideosOnController[key];
                    }

                    if (videoOnController != null)
                    {
                        // There is no separate update call; a changed video is sent again with
                        // V170_AddVideo, and the id it returns replaces the old entry.
                        if (videoOnController.IsDifferentFrom(videoInSystem))
                        {
                            Int32 controller4Id = 0;
                            String art = "";
                            // art stays "" when no handler is subscribed, so the video is sent
                            // without art.
                            NotifyOnArtRequired(videoInSystem.ArtMD5, parms.ArtHeight, parms.ArtWidth, out art);

                            if (IOTool.V170_AddVideo(
                                parms.DeviceID, videoInSystem, art, out controller4Id, 
                                parms.IPAddress.ToString(), parms.TCPPort, parms.ConnectTimeout, parms.ReadTimeout))
                            {
                                // Remove then Add replaces the entry. Editing VideosOnController
                                // here is allowed because the loop enumerates VideosInSystem.
                                if (parms.VideosOnController.ContainsKey(key)) parms.VideosOnController.Remove(key);
                                // videoInSystem is a clone, so stamping the controller id leaves
                                // the caller's list untouched.
                                videoInSystem.Control4ID = controller4Id;
                                parms.VideosOnController.Add(key, videoInSystem);

                                updatedCount++;
                                Log("Updated \"" + videoInSystem.Title + "\" (" + videoInSystem.SystemGuid + ")");
                            }
                            else
                            {
                                // On failure the old entry and its previous Control4ID remain in
                                // the working dictionary.
                                errorCount++;
                                Log("Failed to update \"" + videoInSystem.Title + "\" (" + videoInSystem.SystemGuid + ")", LogLevel.NOTICE);
                            }
                        }
                        else
                        {
                            ignoredCount++;
                        }
                    }
                    else
                    {
                        Int32 controller4Id = 0;
                        String art = "";
                        NotifyOnArtRequired(videoInSystem.ArtMD5, parms.ArtHeight, parms.ArtWidth, out art);

                        if (IOTool.V170_AddVideo(
                            parms.DeviceID, videoInSystem, art, out controller4Id, 
                            parms.IPAddress.ToString(), parms.TCPPort, parms.ConnectTimeout, parms.ReadTimeout))
                        {
                            videoInSystem.Control4ID = controller4Id;
                            parms.VideosOnController.Add(key, videoInSystem);

                            addedCount++;
                            Log("Added \"" + videoInSystem.Title + "\" (" + videoInSystem.SystemGuid + ")");
                        }
                        else
                        {
                            errorCount++;
                            Log("Failed to add \"" + videoInSystem.Title + "\" (" + videoInSystem.SystemGuid + ")", LogLevel.NOTICE);
                        }
                    }
                }

                // Reached only when no exception occurred; a failed run keeps the previous cache.
                lock (_videoLocker)
                {
                    // The working dictionary becomes the cache.
                    _videos = parms.VideosOnController;
                }
            }
            catch (Exception ex)
            {
                // Catches every exception, including the "User Interrupted" one and a
                // ThreadInterruptedException from Refresh.
                Log("Refresh Exception " + ex.Message, LogLevel.NOTICE);
                
                // Clean-up on cancel
                if (_threadRefreshCancelled)
                {
                    try
                    {
                        IOTool.V170_ClearAllVideos(parms.DeviceID, parms.IPAddress.ToString(), parms.TCPPort, parms.ConnectTimeout, parms.ReadTimeout);
                    }
                    catch {}
                    lock (_videoLocker)
                    {
                        _videos.Clear();
                    }
                }

                return;
            }
            finally
            {
                // _threadRefresh is cleared under the same lock that Refresh checks.
                lock (_videoLocker)
                {
                    // The identity check clears the field only if it still refers to this thread.
                    if (_threadRefresh == Thread.CurrentThread) _threadRefresh = null;
                }
                StringBuilder stats = new StringBuilder();
                stats.Append("Added: " + addedCount.ToString());
                stats.Append(" Updated: " + updatedCount.ToString());
                stats.Append(" Removed: " + removedCount.ToString());
                stats.Append(" Ignored: " + ignoredCount.ToString());
                stats.Append(" Failed: " + errorCount.ToString());

                // A cancelled run is reported as failed even with no errors, because Refresh
                // resets the flag only after Join.
                if (errorCount == 0 && _threadRefreshCancelled == false)
                {
                    Log("Refresh OK (" + stats.ToString());
                }
                else
                {
                    Log("Refresh Failed (" + stats.ToString(), LogLevel.NOTICE);
                }
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Notifies the ArtRequired event.
        /// </summary>
        public event ArtRequiredDelegate OnArtRequired
        {
            add
            {
                // Subscriptions are changed under EventLocker, the same lock NotifyOnArtRequired
                // uses to read the delegate.
                lock (EventLocker)
                {
                    _onArtRequired += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Removing null drops every subscriber at once rather than doing nothing.
                    if (value == null)
                    {
                        _onArtRequired = null;
                        return;
                    }
                    _onArtRequired -= value;
                }
            }
        }

        /// <summary>
        /// Copies the delegate under the lock and invokes it outside, so handlers may unsubscribe
        /// without deadlock. Handlers run on the refresh thread; with several subscribers, the out
        /// value from the last one is kept.
        /// </summary>
        protected virtual void NotifyOnArtRequired(String md5, Int32 height, Int32 width, out String base64EncodedJpeg)
        {
            base64EncodedJpeg = "";

            ArtRequiredDelegate onArtRequiredEvent;
            lock (EventLocker)
            {
                onArtRequiredEvent = _onArtRequired;
            }

            if (onArtRequiredEvent != null)
            {
                onArtRequiredEvent(this, md5, height, width, out base64EncodedJpeg);
            }
        }

        protected Object EventLocker
        {
            get
            {
                // Falls back to a new lock object if the field is null.
                if (_eventLocker == null) _eventLocker = new Object();
                return _eventLocker;
            }
        }

        #endregion

        #region Private Classes
        /// <summary>
        /// The thread start argument: a fixed snapshot of connection settings plus the two working
        /// dictionaries. The dictionaries default to empty instances rather than null.
        /// </summary>
        private class RequestParameters
        {
            #region Private Fields

            private Int32 _deviceID = -1;
            private IPAddress _ipAddress;
            private Int32 _tcpPort = Tools.Tools.TCP_PORT;

            private Int32 _connectTimeout = 10 * 1000; // 10s
            private Int32 _readTimeout = 10 * 1000; // 10s

            private Dictionary<String, C4Video> _videosOnController = new Dictionary<String, C4Video>();
            private Dictionary<String, C4Video> _videosInSystem = new Dictionary<String, C4Video>();
            private Boolean _includeArt = false;
            private Int32 _artHeight = 0;
            private Int32 _artWidth = 0;

            #endregion

            #region Public Properties

            public Int32 DeviceID
            {
                get { return _deviceID; }
                private set { _deviceID = value; }
            }
            public IPAddress IPAddress
            {
                get { return _ipAddress; }
                private set { _ipAddress = value; }
            }

            public Int32 TCPPort
            {
                get { return _tcpPort; }
                private set { _tcpPort = value; }
            }

            public Int32 ConnectTimeout
            {
                get { return _connectTimeout; }
                private set { _connectTimeout = value; }
            }

            public Int32 ReadTimeout
            {
                get { return _readTimeout; }
                private set { _readTimeout = value; }
            }

            public Dictionary<String, C4Video> VideosOnController
            {
                get { return _videosOnController; }
                private set { _videosOnController = value; }
            }
            public Dictionary<String, C4Video> VideosInSystem
            {
                get { return _videosInSystem; }
                private set { _videosInSystem = value; }
            }
            public Boolean IncludeArt
            {
                get { return _includeArt; }
                private set { _includeArt = value; }
            }
            public Int32 ArtHeight
            {
                get { return _artHeight; }
                private set { _artHeight = value; }
            }
            public Int32 ArtWidth
            {
                get { return _artWidth; }
                private set { _artWidth = value; }
            }
            #endregion

            #region Public Constructors

            /// <summary>
            /// Used by ClearAll; both video dictionaries stay as the empty defaults.
            /// </summary>
            public RequestParameters(Int32 deviceID, IPAddress ipAddress, Int32 tcpPort, Int32 connectTimeout, Int32 readTimeout)
            {
                DeviceID = deviceID;
                IPAddress = ipAddress;
                TCPPort = tcpPort;
                ConnectTimeout = connectTimeout;
                ReadTimeout = readTimeout;
            }
            /// <summary>
            /// Used by Refresh. The dictionaries are passed by reference, and Thread_Refresh edits
            /// VideosOnController and then publishes it as _videos.
            /// </summary>
            public RequestParameters(Int32 deviceID, Dictionary<String, C4Video> videosOnController, Dictionary<String, C4Video> videosInSystem, 
                Boolean includeArt, Int32 artHeight, Int32 artWidth, 
                IPAddress ipAddress, Int32 tcpPort, Int32 connectTimeout, Int32 readTimeout)
            {
                DeviceID = deviceID;
                VideosOnController = videosOnController;
                VideosInSystem = videosInSystem;
                IncludeArt = includeArt;
                ArtHeight = artHeight;
                ArtWidth = artWidth;
                IPAddress = ipAddress;
                TCPPort = tcpPort;
                ConnectTimeout = connectTimeout;
                ReadTimeout = readTimeout;
            }

            #endregion

        }
        #endregion
    }
}
