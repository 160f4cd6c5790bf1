/*
 * Keeps a local folder of cover-art images, each named by an MD5 string, and fills it in the
 * background. GetFileInfo returns a cached .jpg when one exists with nonzero length. Otherwise it
 * queues a request, at most one per MD5, and sets the AutoResetEvent to wake the worker thread
 * that the constructor starts. DoWork takes requests one at a time under a lock on the queue,
 * downloads each over HTTP into the cache folder, tries to decode it as an image, and raises
 * OnCoverArtAvailable when a file exists at the target path. Callers therefore get a fetched file
 * later, on the worker thread, never from the GetFileInfo call that queued it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Web;

using System.Threading;
using System.Drawing;

using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace EltaTo.IWS.ClientTools
{
    /// <summary>
    /// Each instance starts its own worker thread, which loops until the thread is aborted.
    /// Creating many instances creates many threads.
    /// </summary>
    public class CoverArtCache
    {
        #region Events
        /// <summary>
        /// Handlers receive the cache as sender, the MD5 exactly as it was passed to GetFileInfo,
        /// and the file the image was written to.
        /// </summary>
        public delegate void CoverArtAvailableDelegate(object sender, string md5, FileInfo location);

        protected CoverArtAvailableDelegate _onCoverArtAvailable;
        /// <summary>
        /// Adding and removing handlers are serialized on _eventLocker, so they cannot race with
        /// the snapshot taken in NotifyOnCoverArtAvailable. Passing null to remove clears every
        /// handler at once.
        /// </summary>
        public event CoverArtAvailableDelegate OnCoverArtAvailable
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onCoverArtAvailable += value;
                }
            }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onCoverArtAvailable = null;
                    }
                    else
                    {
                        this._onCoverArtAvailable -= value;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the worker thread, so handlers run there too and must marshal to a UI thread
        /// themselves. The delegate is copied under the lock and invoked outside it, so a handler
        /// that subscribes or unsubscribes does not deadlock. An empty MD5 raises nothing.
        /// </summary>
        protected virtual void NotifyOnCoverArtAvailable(string md5, FileInfo location)
        {
            if (String.IsNullOrEmpty(md5))
            {
                return;
            }

            CoverArtAvailableDelegate eventToRaise;
            lock (this._eventLocker)
            {
                eventToRaise = this._onCoverArtAvailable;
            }
            if (eventToRaise != null)
            {
                eventToRaise(this, md5, location);
            }
        }
        #endregion

        #region Logging
        private LogMessageSource _logSource = new LogMessageSource("IWS Client", "CoverArtCache");
        /// <summary>
        /// Gets or sets the source details for log messages
        /// </summary>
        public LogMessageSource LogSource
        {
            get
            {
                return this._logSource;
            }
            set
            {
                this._logSource = value;
            }
        }

        public LogLevel _logFilter = LogLevel.Information;
        /// <summary>
        /// Filter used to control output of log messages recoreded at different levels
        /// </summary>
        public LogLevel LogFilter
        {
            get
            {
                return this._logFilter;
            }
            set
            {
                this._logFilter = value;
            }
        }

        /// <summary>
        /// Drops any message whose level compares below LogFilter. The rest go to the shared Logger
        /// instance, tagged with LogSource.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Unknown)
        {
            if (level < this._logFilter)
            {
                return;
            }
            Logger.GetInstance().Log(new LogMessage(this._logSource, message, level));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Setting a non-null folder creates it if it is missing, and throws ArgumentException if
        /// it still is not there, so a bad root fails in the constructor. A null folder is
        /// accepted, and GetFileInfo and Clear then do nothing.
        /// </summary>
        public DirectoryInfo Folder
        {
            get
            {
                return this._folder;
            }
            private set
            {
                this._folder = value;
                if (this._folder != null)
                {
                    if (!this._folder.ReallyExists())
                    {
                        this._folder.Create();
                    }
                    if (!this._folder.ReallyExists())
                    {
                        throw new ArgumentException("Unable to create art cache folder.");
                    }
                }
            }
        }
        #endregion

        //-- Thread / Queue
        private Queue<RequestParameters> _queue = new Queue<RequestParameters>();

        protected object _eventLocker = new Object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rootFolder">Top folder of the cache (Obtained during Connect)</param>
        public CoverArtCache(DirectoryInfo rootFolder)
        {
            this.Folder = rootFolder;

            // Starting signalled makes the worker's first WaitOne return at once; it then finds
            // the queue empty and waits again. Because the worker checks the queue before it
            // waits, a Set that arrives between the check and the wait is not lost.
            this._are = new AutoResetEvent(true); //-- Start signalled

            this._thread = new Thread(new ThreadStart(DoWork));
            // As a background thread, it does not keep the process alive at exit, even though its
            // loop never ends on its own.
            this._thread.IsBackground = true;
            this._thread.Name = "Cover Art Cache";
            this._thread.Priority = ThreadPriority.BelowNormal;
            this._thread.Start();
        }

        /// <summary>
        /// Deletes the cache folder with every downloaded image and recreates it empty. Requests
        /// already queued still hold paths inside the folder, so they download into the recreated
        /// folder. Does nothing when the cache has no folder.
        /// </summary>
        public void Clear()
        {
            if (this.Folder == null)
            {
                return;
            }

            this.Folder.Delete(true);
            this.Folder.Create();
        }

        private Thread _thread;
        private AutoResetEvent _are;
        private DirectoryInfo _folder;

        /// <summary>
        /// One pending download: the server to fetch from, the MD5 that identifies the art, and the
        /// local file to write.
        /// </summary>
        private class RequestParameters
        {
            public IWSServerAddress ServerAddress
            {
                get
                {
                    return this._serverAddress;
                }
                private set
                {
                    this._serverAddress = value;
                }
            }
            public string MD5
            {
                get
                {
                    return this._md5;
                }
                private set
                {
                    this._md5 = value;
                }
            }
            public FileInfo Location
            {
                get
                {
                    return this._location;
                }
                private set
                {
                    this._location = value;
                }
            }

            private IWSServerAddress _serverAddress;
            private string _md5 = "";
            private FileInfo _location;

            public RequestParameters(IWSServerAddress serverAddress, string md5, FileInfo location)
            {
                this.ServerAddress = serverAddress;
                this.MD5 = md5;
                this.Location = location;
            }

            /// <summary>
            /// GetFileInfo already rejects a null address, an empty IP and an empty MD5 before it
            /// queues a request. The worker checks again and skips the download when this returns
            /// false.
            /// </summary>
            public bool IsValid()
            {
                if (this.ServerAddress == null)
                {
                    return false;
                }
                if (String.IsNullOrEmpty(this.ServerAddress.IPAddress))
                {
                    return false;
                }
                if (String.IsNullOrEmpty(this.MD5))
                {
                    return false;
                }
                if (this.Location == null)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Requests are equal when their MD5 strings match exactly, ordinal and case-sensitive,
            /// whatever their server or location. Queue.Contains in GetFileInfo relies on this to
            /// keep at most one pending request per MD5 string.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (!(obj is RequestParameters))
                {
                    return false;
                }

                if (((RequestParameters)obj).MD5 == this.MD5)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Hashes only the MD5 so that it stays consistent with Equals. Appending a null MD5
            /// adds nothing, so it hashes like an empty string.
            /// </summary>
            public override int GetHashCode()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(this.MD5);

                return sb.ToString().GetHashCode();
            }
        }
        /// <summary>
        /// Get the FileInfo, if it exists in local cache, otherwise queues a fetch from the webserver and returns null
        /// </summary>
        /// <param name="serverAddress"></param>
        /// <param name="md5">MD5 of the cover art</param>
        /// <returns></returns>
        public FileInfo GetFileInfo(IWSServerAddress serverAddress, string md5, bool forceRefresh = false)
        {
            // Returns null without queuing anything when the MD5 is empty or the cache has no
            // folder.
            if (String.IsNullOrEmpty(md5))
            {
                return null;
            }
            if (this.Folder == null)
            {
                return null;
            }

            //-- File exists
            string cacheFilename = md5.Trim();
            // The cache file name is the trimmed MD5 plus .jpg; for example, " abc " maps to
            // abc.jpg. The queued request keeps the untrimmed " abc " for the server query and for
            // the event.
            FileInfo fileInfo = this.Folder.GetFileInfo(cacheFilename + ".jpg");
            // A zero-length file counts as missing and is fetched again. forceRefresh skips the
            // cache check, but the old file stays on disk until the download overwrites it.
            if (fileInfo.Exists && fileInfo.Length > 0 && !forceRefresh)
            {
                return fileInfo;
            }

            //-- File doesn't exist, send message to background thread to fetch it.
            if (serverAddress == null)
            {
                // Server details are needed only when a download must be queued, so cache hits
                // work with a null address.
                throw new ArgumentNullException("ServerAddress is required");
            }
            if (String.IsNullOrEmpty(serverAddress.IPAddress))
            {
                throw new ArgumentNullException("ServerAddress.IPAddress is required");
            }

            RequestParameters request = new RequestParameters(serverAddress, md5, fileInfo);
            // Contains scans the whole queue, so the cost grows with the number of pending
            // requests. A duplicate MD5 is not queued again, but the event is still set, which
            // only makes the worker loop once more.
            lock (this._queue)
            {
                if (!this._queue.Contains(request))
                {
                    this._queue.Enqueue(request);
                }

                //-- Signal work to be done
                this._are.Set();
            }
            // Queued or already-pending requests return null here; the file is delivered later
            // through OnCoverArtAvailable.
            return null;
        }

        /// <summary>
        /// Runs for the life of the thread. Only ThreadAbortException is caught at this level, and
        /// download or decode errors are handled inside the loop.
        /// </summary>
        private void DoWork()
        {
            try
            {
                do
                {
                    RequestParameters parms = null;
                    lock (this._queue)
                    {
                        if (this._queue.Count > 0)
                        {
                            parms = this._queue.Dequeue();
                        }
                    }

                    // Waits only when the queue was empty. After waking, parms is still null, so
                    // the loop goes back and dequeues.
                    if (parms == null)
                    {
                        this._are.WaitOne();
                    }

                    if (parms != null)
                    {
                        if (parms.IsValid())
                        {
                            // A new WebClient is created for each request and disposed after its
                            // download attempt.
                            using (WebClient client = new WebClient())
                            {
                                try
                                {
                                    StringBuilder qryString = new StringBuilder();
                                    qryString.Append("http://");
                                    qryString.Append(parms.ServerAddress.IPAddress);
                                    qryString.Append(":");
                                    qryString.Append(parms.ServerAddress.Port + 1);
                                    qryString.Append("/iws/metadata/video/art");
                                    qryString.Append("?md5=");
                                    qryString.Append(parms.MD5);

                                    // Writes straight to the cache path, replacing any file
                                    // already there.
                                    client.DownloadFile(qryString.ToString(), parms.Location.FullName);
                                    try
                                    {
                                        // Decoding only checks the download. A file that is not an
                                        // image is logged but left in place, so the event below
                                        // still fires and later GetFileInfo calls return it.
                                        // Disposing the image releases the lock that FromFile
                                        // holds on the file.
                                        Image image = Image.FromFile(parms.Location.FullName);
                                        image.Dispose();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.Log("Unable to decode Cover Art (" + parms.Location.FullName + "). - " + ex.Message, LogLevel.Warnings);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // Failures are logged and not retried. If an earlier file
                                    // already exists at Location, the event below still fires with
                                    // that file.
                                    this.Log("Unable to retrieve Cover Art (" + parms.MD5 + ") from server (" + parms.ServerAddress.IPAddress + ":" + parms.ServerAddress.Port.ToString() + ") - " + ex.Message, LogLevel.Warnings);
                                }
                            }
                        }

                        //-- Send event to any listeners
                        if (parms.Location.ReallyExists())
                        {
                            // Fires whenever a file exists at the path after the attempt, even if
                            // this attempt failed. It does not fire when no file is there.
                            this.NotifyOnCoverArtAvailable(parms.MD5, parms.Location);
                        }
                    }
                } while (true);
            }
            catch (ThreadAbortException ex)
            {
                // Aborting the thread is the only way the loop ends.
                this.Log("Cover Art Cache thread has ended. (" + ex.Message + ")", LogLevel.Information);
            }
        }
    }
}
