using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Alvotor.Logging;
using EltaTo.Storage;

namespace EltaTo.AMS.ClientTools
{
    /// <summary>
    /// Disk cache of the media server's cover art: a file that is there is returned at once;
    /// otherwise it is fetched in the background from the server's HTTP API
    /// (/ams/akemi/api/media/&lt;kind&gt;/art/&lt;md5&gt;) and announced by OnCoverArtAvailable.
    /// </summary>
    public class CoverArtCache
    {
        public delegate void CoverArtAvailableDelegate(object sender, string md5, MediaKind kind, int height, int width, FileInfo location);

        public event CoverArtAvailableDelegate OnCoverArtAvailable;

        private static LogMessageSource _logSource = new LogMessageSource("ClientTools", "CoverArtCache");

        private readonly Queue<Request> _queue = new Queue<Request>();
        private readonly AutoResetEvent _are = new AutoResetEvent(false);
        private readonly Thread _thread;

        public DirectoryInfo Folder { get; private set; }

        public CoverArtCache(DirectoryInfo rootFolder)
        {
            Folder = rootFolder;
            _thread = new Thread(DoWork) { IsBackground = true, Name = "AMS Cover Art Cache", Priority = ThreadPriority.BelowNormal };
            _thread.Start();
        }

        private class Request
        {
            public AMSServerAddress ServerAddress;
            public string MD5;
            public MediaKind Kind;
            public int Height, Width;
            public FileInfo Location;
        }

        private FileInfo Location(string md5, MediaKind kind, int height, int width)
        {
            string name = md5.Trim().ToUpperInvariant();
            if (height != 0 || width != 0) name += "_" + height + "x" + width;
            return new FileInfo(Path.Combine(Path.Combine(Folder.FullName, kind.ToString()), name + ".jpg"));
        }

        /// <summary>
        /// The cached file, or null after queueing a fetch from the server (also when forceRefresh).
        /// </summary>
        public FileInfo GetFileInfo(AMSServerAddress serverAddress, string md5, MediaKind kind, int height = 0, int width = 0, bool forceRefresh = false)
        {
            if (String.IsNullOrWhiteSpace(md5) || Folder == null) return null;

            FileInfo file = Location(md5, kind, height, width);
            file.Refresh();
            if (file.Exists && file.Length > 0 && !forceRefresh) return file;

            if (serverAddress == null) throw new ArgumentNullException("serverAddress");
            if (String.IsNullOrEmpty(serverAddress.IPAddress)) throw new ArgumentException("serverAddress.IPAddress is required");

            lock (_queue)
            {
                foreach (Request queued in _queue)
                    if (queued.Location.FullName == file.FullName) return null;
                _queue.Enqueue(new Request { ServerAddress = serverAddress, MD5 = md5.Trim(), Kind = kind, Height = height, Width = width, Location = file });
            }
            _are.Set();
            return null;
        }

        /// <summary>
        /// Deletes the cached files of one kind (Unknown: all kinds).
        /// </summary>
        public void Clear(MediaKind kind = MediaKind.Unknown)
        {
            if (Folder == null) return;
            DirectoryInfo folder = kind == MediaKind.Unknown ? Folder : new DirectoryInfo(Path.Combine(Folder.FullName, kind.ToString()));
            folder.Refresh();
            if (folder.Exists) folder.Delete(true);
        }

        private void DoWork()
        {
            while (true)
            {
                Request request = null;
                lock (_queue) { if (_queue.Count > 0) request = _queue.Dequeue(); }
                if (request == null) { _are.WaitOne(); continue; }

                try
                {
                    // The server's HTTP API listens one above its WCF port.
                    string url = "http://" + request.ServerAddress.IPAddress + ":" + (request.ServerAddress.Port + 1) +
                                 "/ams/akemi/api/media/" + request.Kind.ToString().ToLowerInvariant() + "/art/" + request.MD5 +
                                 "?height=" + request.Height + "&width=" + request.Width;
                    if (!request.Location.Directory.Exists) request.Location.Directory.Create();
                    string temp = request.Location.FullName + ".part";
                    using (WebClient client = new WebClient()) client.DownloadFile(url, temp);
                    if (new FileInfo(temp).Length == 0) { File.Delete(temp); continue; }
                    if (File.Exists(request.Location.FullName)) File.Delete(request.Location.FullName);
                    File.Move(temp, request.Location.FullName);
                    request.Location.Refresh();
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().Log(new LogMessage(_logSource, "Cover art " + request.MD5 + " not fetched: " + ex.Message, LogLevel.Warning));
                    continue;
                }

                CoverArtAvailableDelegate handler = OnCoverArtAvailable;
                if (handler != null) handler(this, request.MD5, request.Kind, request.Height, request.Width, request.Location);
            }
        }
    }
}
