/*
 * Cleans storage-location folders on a background thread. It deletes folders and files whose names
 * start with "$$" and removes child folders that hold no files. Clean starts at most one Execute
 * thread at a time, guarded by _locker, and Execute clears _thread when it ends so another run can
 * begin. Dispose sets a cancel flag that Execute and CleanFolder check between folders and files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alvotor.Logging;
using Alvotor.Utilities;
using EltaTo.Storage;

namespace EltaTo.AMS.MediaServer.Storage
{
    public class LocationCleaner : IDisposable
    {
        private Thread _thread;
        /// <summary>
        /// Written by Dispose on the caller's thread and read by the worker. It is reset to false
        /// at the start of every Execute.
        /// </summary>
        private bool _cancelled;
        private object _locker = new object();

        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Location Cleaner");
        public LogLevel _logFilter = LogLevel.Information;


        protected void Log(string message, LogLevel level = LogLevel.Information)
        {
            // Messages whose level is below LogFilter are dropped.
            if (level < _logFilter) { return; }
            Logger.GetInstance(ThreadTool.ManagedThreadID).Log(new LogMessage(_logSource, message, level, ThreadTool.ManagedThreadID));
        }
        public void Dispose()
        {
            _cancelled = true;
        }


        public void Clean(List<StorageLocation> locations)
        {
            lock (_locker)
            {
                // A second call while a run is under way is ignored, apart from a warning, and its
                // list is not queued.
                if (_thread != null) { Log("Clean already under way", LogLevel.Warning); return; }
                _thread = new Thread(Execute);
                _thread.IsBackground = true;
                _thread.Priority = ThreadPriority.BelowNormal;
                // Execute takes an object parameter so it can serve as the thread start routine.
                // The list is passed through as that object.
                _thread.Start(locations);
            }
        }
        private void CleanFolder(DirectoryInfo folder)
        {
            if (_cancelled) { return; }

            foreach (DirectoryInfo childFolder in folder.EnumerateDirectories("*"))
            {
                // The extension is lowercased and its dot removed, so "Song.XYZ" gives "xyz" to
                // compare with the container extensions.
                string ext = Path.GetExtension(childFolder.FullName).ToLower();
                if (ext.Length > 0) { ext = ext.Substring(1); }
                // Folders with a container extension are never descended into. They are deleted
                // whole only if the name starts with "$$", and left alone otherwise.
                if ((ext.Equals(FileExtensions.AKEMI_MEDIA_AUDIO_CONTAINER)) ||
                    (ext.Equals(FileExtensions.AKEMI_MEDIA_IMAGE_CONTAINER)) ||
                     (ext.Equals(FileExtensions.AKEMI_MEDIA_VIDEO_CONTAINER)))
                {
                    if (childFolder.Name.StartsWith("$$"))
                    {
                        try { childFolder.Delete(true); Log("Recursively Removed Folder: " + childFolder.FullName); }
                        catch { }
                    }
                }
                else
                {
                    if (_cancelled) { return; }
                    CleanFolder(childFolder);
                }

                // Refresh updates Exists after a possible recursive delete, so the empty-folder
                // check only runs on folders still on disk.
                childFolder.Refresh();
                if (childFolder.Exists)
                {
                    // Only files directly inside count. Delete without recursion fails on a folder
                    // that still has subfolders, and the empty catch swallows that failure.
                    if (childFolder.GetFiles().Count() <= 0) 
                    { 
                        try { childFolder.Delete(); Log("Removed Folder: " + childFolder.FullName); }                
                        catch {}                
                    }
                }
            }

            // Only files in this folder whose names start with "$$" are deleted. The cancel flag
            // is checked before each one.
            foreach (FileInfo file in folder.EnumerateFiles("$$*.*"))
            {
                if (_cancelled) { return; }
                try { file.Delete(); Log("Deleted File: " + file.FullName); }
                catch { }
            }
        }


        public void Execute(Object data)
        {
            _cancelled = false;
            
            Log("Storage location cleaning started...");
            try
            {
                // Data that is not a List<StorageLocation> gives null here and ends the run with
                // the same warning as an empty list.
                var locations = data as List<StorageLocation>;
                if ((locations == null) || (locations.Count <= 0)) { Log("No locations to clean!", LogLevel.Warning); return; }


                foreach (var location in locations)
	            {
                    try
                    {
                        Log("Starting clean of " + location.LocationURL);

                        // Each check below skips only the current location. The finally block
                        // still logs it as completed.
                        if (!location.IsValid()) 
                        { 
                            Log("Cleaning discontinued (" + location + ") is invalid."); 
                            continue;
                        }

                        if (!location.Enabled) 
                        { 
                            Log("Cleaning discontinued (" + location + ") is NOT enabled."); 
                            continue;
                        }

                        if (location.ReadMedia.Count <= 0) { Log("Cleaning discontinued (no media types defined to read)."); continue; }          


                        DirectoryInfo baseFolder = location.Directory();
                        if (!baseFolder.Exists)
                        {
                            Log("Cleaning discontinued (" + location + ") folder does not exist.");
                            continue;
                        }

                        // This inner try has no catch, so an exception here ends the whole run
                        // through the outer catch, and remaining locations are skipped.
                        CleanFolder(baseFolder);
                    }
                    finally
                    {
                        if (_cancelled) { Log("Cleaning cancelled", LogLevel.Warning); }
                        else {Log("Completed clean of " + location.LocationURL);}
                    }


                    if (_cancelled) { return; }
	            }

            }
            catch (Exception ex)
            {
                Log("Cleaning failed: " + ex.Message, LogLevel.Warning);
            }
            finally
            {
                Log("Storage location cleaning stopped.");

                // Clearing _thread under the same lock Clean uses lets a new Clean start once this
                // run has finished.
                lock (_locker)
                {
                    _thread = null;
                }
            }
        }
    }
}
