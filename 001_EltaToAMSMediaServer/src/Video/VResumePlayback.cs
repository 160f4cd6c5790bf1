/*
 * Keeps one resume bookmark per medium and player in memory, in two mirrored indexes under one
 * lock: medium GUID to player key to bookmark, and player key to medium GUID to bookmark. Player
 * keys are the serial number trimmed and upper-cased, so lookups ignore case and surrounding
 * spaces. Open reloads every .bmk file under the root folder through Save. When the folder exists,
 * Close writes each in-memory bookmark to one file per player and medium and then empties memory.
 * Between those calls, Save and the two-argument Remove touch memory only, while Clear and the
 * one-argument Remove overloads also delete files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

using Alvotor.Utilities.Extensions;

using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.MediaServer.Video
{
    public class VResumePlayback
    {
        private DirectoryInfo _rootFolder = null;
        public DirectoryInfo RootFolder
        {
            get
            {
                return _rootFolder;
            }
            // Setting the folder creates it if it is missing and throws ArgumentException if it
            // still does not exist, so a constructed instance starts with a usable folder.
            private set
            {
                _rootFolder = value;
                if (!_rootFolder.ReallyExists())
                {
                    _rootFolder.Create();
                }
                if (!_rootFolder.ReallyExists())
                {
                    throw new ArgumentException("Unable to create VResumePlayback folder.");
                }
            }
        }
        private object _locker = new object();
        /// <summary>
        /// Both indexes hold the same bookmark instances. Save and the Remove overloads update them
        /// together, so a bookmark is found by either key.
        /// </summary>
        private Dictionary<Guid, Dictionary<String, VBookmarkResume>> _byMedium = new Dictionary<Guid, Dictionary<String, VBookmarkResume>>();
        private Dictionary<String, Dictionary<Guid, VBookmarkResume>> _byPlayer = new Dictionary<String, Dictionary<Guid, VBookmarkResume>>();
        
        public VResumePlayback(DirectoryInfo rootFolder)
        {
            this.RootFolder = rootFolder;
        }

        /// <summary>
        /// Replaces both indexes with empty ones, then deserializes every .bmk file in the folder
        /// tree. Files that fail to open or deserialize, and bookmarks that are not valid, are
        /// skipped. Each remaining bookmark goes through Save: its key is normalized and its
        /// PlayerNiceName cleared, and when two files hold the same medium and player, the one read
        /// later wins.
        /// </summary>
        public void Open()
        {
            if (RootFolder == null)
            {
                return;
            }

            // The folder may have been removed since construction, so it is recreated here. If
            // that still fails, Open returns before the reset below, and the indexes are left as
            // they were.
            if (!RootFolder.ReallyExists())
            {
                RootFolder.Create();
            }
            if (!RootFolder.ReallyExists())
            {
                return;
            }

            lock (_locker)
            {
                _byMedium = new Dictionary<Guid, Dictionary<String, VBookmarkResume>>();
                _byPlayer = new Dictionary<String, Dictionary<Guid, VBookmarkResume>>();
            }

            foreach (FileInfo fileInfo in RootFolder.EnumerateFiles(
                searchPattern: "*.bmk",
                searchOption: SearchOption.AllDirectories))
            {
                VBookmarkResume bookmark = null;

                if (fileInfo.Exists)
                {
                    try
                    {
                        using (FileStream readStream = new FileStream(fileInfo.FullName, FileMode.Open))
                        {
                            DataContractSerializer serializer = 
                                new DataContractSerializer(typeof(VBookmarkResume));
                            bookmark = serializer.ReadObject(readStream) as VBookmarkResume;
                        }
                    }
                    catch
                    {
                    }
                }
                if (bookmark != null)
                {
                    if (bookmark.IsValid())
                    {
                        Save(bookmark);
                    }
                }
            }
        }
        /// <summary>
        /// Empties memory first, then deletes every .bmk file under the root folder, so the
        /// bookmarks are gone now and after the next Open.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                _byMedium = new Dictionary<Guid, Dictionary<String, VBookmarkResume>>();
                _byPlayer = new Dictionary<String, Dictionary<Guid, VBookmarkResume>>();
            }

            if (RootFolder == null)
            {
                return;
            }
            if (!RootFolder.Exists)
            {
                return;
            }

            foreach (FileInfo fileInfo in RootFolder.EnumerateFiles(
                searchPattern: "*.bmk",
                searchOption: SearchOption.AllDirectories))
            {
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
            }
        }
        /// <summary>
        /// Persists memory and then empties it; if the folder is missing, nothing is written and
        /// memory is kept. The bookmarks are copied out under the lock and written without it, so
        /// other callers are not blocked during disk writes. Each valid bookmark goes to a
        /// subfolder named by its PlayerSwSerialNo, in a file named by its MediumGuid plus .bmk.
        /// FileMode.Create replaces any older file, and a failed write is skipped without stopping
        /// the rest.
        /// </summary>
        public void Close()
        {
            if (RootFolder == null)
            {
                return;
            }
            if (!RootFolder.Exists)
            {
                return;
            }

            List<VBookmarkResume> bookmarks = new List<VBookmarkResume>();
            lock (_locker)
            {
                foreach (Dictionary<String, VBookmarkResume> medium in _byMedium.Values)
                {
                    bookmarks.AddRange(medium.Values);
                }
            }

            foreach (VBookmarkResume bookmark in bookmarks)
            {
                if (bookmark.IsValid())
                {
                    DirectoryInfo playerFolder = RootFolder.CreateSubdirectory(bookmark.PlayerSwSerialNo);
                    if (playerFolder.Exists)
                    {
                        FileInfo bookmarkFile =
                            playerFolder.GetFileInfo(bookmark.MediumGuid.ToString() + ".bmk");
                        try
                        {
                            using (FileStream writeStream = new FileStream(bookmarkFile.FullName, FileMode.Create))
                            {
                                DataContractSerializer serializer =
                                    new DataContractSerializer(typeof(VBookmarkResume));
                                serializer.WriteObject(writeStream, bookmark);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            lock (_locker)
            {
                _byMedium = new Dictionary<Guid, Dictionary<String, VBookmarkResume>>();
                _byPlayer = new Dictionary<String, Dictionary<Guid, VBookmarkResume>>();
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the index. Guid.Empty or
        /// an unknown medium gives an empty list.
        /// </summary>
        public List<VBookmarkResume> List(Guid mediumGuid)
        {
            List<VBookmarkResume> ret = new List<VBookmarkResume>();
            if (mediumGuid.Equals(Guid.Empty))
            {
                return ret;
            }

            lock (_locker)
            {
                if (_byMedium.ContainsKey(mediumGuid))
                {
                    ret = _byMedium[mediumGuid].Values.ToList();
                }
            }

            return ret;
        }
        public List<VBookmarkResume> List(string playerSwSerialNo)
        {
            List<VBookmarkResume> ret = new List<VBookmarkResume>();
            if (string.IsNullOrEmpty(playerSwSerialNo))
            {
                return ret;
            }

            // Same normalization as Save: " ab12 " becomes "AB12", so it matches however the
            // serial was cased when saved. A serial of only spaces gives an empty list.
            string key = playerSwSerialNo.Trim().ToUpper();
            if (string.IsNullOrEmpty(key))
            {
                return ret;
            }

            lock (_locker)
            {
                if (_byPlayer.ContainsKey(key))
                {
                    ret = _byPlayer[key].Values.ToList();
                }
            }

            return ret;
        }
        /// <summary>
        /// Looks up through the medium index and returns null for an empty GUID, a blank serial or
        /// no stored bookmark. The result is the stored instance itself, not a copy.
        /// </summary>
        public VBookmarkResume Fetch(Guid mediumGuid, string playerSwSerialNo)
        {
            if (mediumGuid.Equals(Guid.Empty))
            {
                return null;
            }
            if (string.IsNullOrEmpty(playerSwSerialNo))
            {
                return null;
            }
            string playerKey = playerSwSerialNo.Trim().ToUpper();
            if (string.IsNullOrEmpty(playerKey))
            {
                return null;
            }

            lock (_locker)
            {
                if (_byMedium.ContainsKey(mediumGuid))
                {
                    var medium = _byMedium[mediumGuid];
                    if (medium != null)
                    {
                       if (medium.ContainsKey(playerKey))
                       {
                            return medium[playerKey];
                       }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stores or replaces the bookmark for its medium and normalized player key in both
        /// indexes. PlayerNiceName is blanked on the caller's object before the validity checks, so
        /// even a rejected bookmark comes back with it cleared. Nothing is written to disk until
        /// Close.
        /// </summary>
        public void Save(VBookmarkResume bookmark)
        {
            if (bookmark == null)
            {
                return;
            }

            //PlayerNiceName is not stored with bookmark
            bookmark.PlayerNiceName = "";

            if (!bookmark.IsValid())
            {
                return;
            }
            if (bookmark.MediumGuid.Equals(Guid.Empty))
            {
                return;
            }
            if (string.IsNullOrEmpty(bookmark.PlayerSwSerialNo))
            {
                return;
            }
            string playerKey = bookmark.PlayerSwSerialNo.Trim().ToUpper();
            if (string.IsNullOrEmpty(playerKey))
            {
                return;
            }

            lock (_locker)
            {
                // An existing entry for the same medium and player is overwritten, so each pair
                // holds at most one bookmark.
                var medium = 
                    (_byMedium.ContainsKey(bookmark.MediumGuid)) ? _byMedium[bookmark.MediumGuid] : null;
                if (medium != null)
                {
                    if (medium.ContainsKey(playerKey))
                    {
                        medium[playerKey] = bookmark;
                    }
                    else
                    {
                        medium.Add(playerKey, bookmark);
                    }
                }
                else
                {
                    medium = new Dictionary<String, VBookmarkResume>();
                    medium.Add(playerKey, bookmark);
                    _byMedium.Add(bookmark.MediumGuid, medium);
                }

                var player =
                    (_byPlayer.ContainsKey(playerKey)) ? _byPlayer[playerKey] : null;
                if (player != null)
                {
                    if (player.ContainsKey(bookmark.MediumGuid))
                    {
                        player[bookmark.MediumGuid] = bookmark;
                    }
                    else
                    {
                        player.Add(bookmark.MediumGuid, bookmark);
                    }
                }
                else
                {
                    player = new Dictionary<Guid, VBookmarkResume>();
                    player.Add(bookmark.MediumGuid, bookmark);
                    _byPlayer.Add(playerKey, player);
                }
            }
        }

        /// <summary>
        /// Removes one pair from memory only, so any .bmk file already on disk for it stays. Inner
        /// dictionaries left empty are kept.
        /// </summary>
        public void Remove(string playerSwSerialNo, Guid mediumGuid)
        {
            if (string.IsNullOrEmpty(playerSwSerialNo))
            {
                return;
            }
            string playerKey = playerSwSerialNo.Trim().ToUpper();
            if (string.IsNullOrEmpty(playerKey))
            {
                return;
            }
            if (mediumGuid.Equals(Guid.Empty))
            {
                return;
            }

            //from memory
            lock (_locker)
            {
                if (_byPlayer.ContainsKey(playerKey))
                {
                    _byPlayer[playerKey].Remove(mediumGuid);
                }
                if (_byMedium.ContainsKey(mediumGuid))
                {
                    _byMedium[mediumGuid].Remove(playerKey);
                }
            }
        }
        /// <summary>
        /// Removes the medium from both indexes and deletes its file in each player folder where
        /// memory held a bookmark for it. Files are gathered under the lock and deleted after the
        /// lock is released. CreateSubdirectory makes the player folder if it is absent, and the
        /// path uses the upper-cased key.
        /// </summary>
        public void Remove(Guid mediumGuid)
        {
            if (mediumGuid.Equals(Guid.Empty))
            {
                return;
            }

            List<FileInfo> filesToDelete = new List<FileInfo>();

            //from memory
            lock (_locker)
            {
                _byMedium.Remove(mediumGuid);
                foreach(string playerKey in _byPlayer.Keys)
                {
                    // Changing an inner dictionary does not modify _byPlayer itself, so
                    // enumerating its keys stays valid.
                    if (_byPlayer[playerKey].Remove(mediumGuid))
                    {
                        FileInfo bookmarkFile =
                            RootFolder.CreateSubdirectory(playerKey).GetFileInfo(mediumGuid.ToString() + ".bmk");
                        if (bookmarkFile.Exists)
                        {
                            filesToDelete.Add(bookmarkFile);
                        }
                    }
                }
            }

            //from disk
            foreach(FileInfo bookmarkFile in filesToDelete)
            {
                bookmarkFile.Delete();
            }
        }
        /// <summary>
        /// Counterpart of Remove(Guid) keyed by player: it drops the player's index entry, removes
        /// the player from every medium, and deletes the matching files outside the lock. Only
        /// files for bookmarks found in memory are deleted.
        /// </summary>
        public void Remove(string playerSwSerialNo)
        {
            if (string.IsNullOrEmpty(playerSwSerialNo))
            {
                return;
            }
            string playerKey = playerSwSerialNo.Trim().ToUpper();

            List<FileInfo> filesToDelete = new List<FileInfo>();

            //from memory
            lock (_locker)
            {
                _byPlayer.Remove(playerKey);
                foreach (Guid guid in _byMedium.Keys)
                {
                    if (_byMedium[guid].Remove(playerKey))
                    {
                        FileInfo bookmarkFile =
                            RootFolder.CreateSubdirectory(playerKey).GetFileInfo(guid.ToString() + ".bmk");
                        if (bookmarkFile.Exists)
                        {
                            filesToDelete.Add(bookmarkFile);
                        }
                    }
                }
            }

            //from disk
            foreach (FileInfo bookmarkFile in filesToDelete)
            {
                bookmarkFile.Delete();
            }
        }
    }
}
