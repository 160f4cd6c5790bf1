/*
 * Keeps an in-memory catalogue of media (VMedium), the programs listed on them (VProgram) and the
 * series those programs belong to (VSeries), and keeps each medium's XML metadata file and
 * compiled cover art in step with it. Access to the dictionaries and the byte total is wrapped in
 * lock(_locker), and the Get and Find methods return DeepClone results. The Add, Edit, Delete,
 * Expand and Update methods change the stored objects, reaggregate the affected series and media,
 * rewrite metadata through UpdateMetadataFile and then raise change events, in most paths after
 * the lock block ends. ReadMedium parses a metadata file and merges it through the Rectify
 * methods, which keep whatever is already stored under a GUID or series title; WriteMedium writes
 * that same layout. The bundle methods reconcile a stored medium's programs and series with a
 * VMediumBundle by VDBID.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;
using Alvotor.Sockets.Utilities;
using EltaTo.Storage;
using EltaTo.Media.Generic;
using EltaTo.AMS.MediaServer.Core;
using EltaTo.AMS.MediaServer.Storage;
using EltaTo.Media.Extensions;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.Media.Video;


namespace EltaTo.AMS.MediaServer.Video.Database
{
    /// <summary>
    /// Implements IStorageUtilization by reporting the summed file size of the stored media, and
    /// the constructor starts an expiration monitor that is given this instance.
    /// </summary>
    public class VDatabase : Storage.IStorageUtilization
    {
        //---- Private properties ---------
        
        private object _locker = new object();
        /// <summary>
        /// Media by GUID. A medium lists its programs only by GUID in Programs, so getting from a
        /// medium to its programs and series means looking those GUIDs up in the two maps below.
        /// </summary>
        private IDictionary<Guid, VMedium> _mediums = new Dictionary<Guid, VMedium>();
        /// <summary>
        /// Programs by GUID. Each program names its series through Series. The category, genre and
        /// participant names reported by the List and Count methods are derived from these programs
        /// on every call and are not stored anywhere else.
        /// </summary>
        private IDictionary<Guid, VProgram> _programs = new Dictionary<Guid, VProgram>();
        private IDictionary<Guid, VSeries> _series = new Dictionary<Guid, VSeries>();
        /// <summary>
        /// Second index over the same series, keyed by the title trimmed and upper-cased, so " Lost
        /// " and "lost" both become "LOST". RectifySeries uses it to merge series by title, and
        /// RemoveSeriesTitle and the title branch of EditSeries keep it in step with _series.
        /// </summary>
        private IDictionary<string, VSeries> _seriesByTitle = new Dictionary<string, VSeries>();
        /// <summary>
        /// Running sum of FileSizeInBytes for media stored through RectifyMedium. RemoveMedium and
        /// the last-program path of DeleteProgram subtract from it, and Clear resets it to zero.
        /// </summary>
        private long _totalBytes;


        //---- Protected properties -------
        
        protected MediumChangeDelegate _onMediumChange;
        /// <summary>
        /// In this class these backing delegates are read and written only under _eventLocker,
        /// through the custom add and remove accessors and the Notify methods.
        /// </summary>
        protected ProgramChangeDelegate _onProgramChange;
        protected SeriesChangeDelegate _onSeriesChange;
        protected CategoryChangeDelegate _onCategoryChange;
        protected GenreChangeDelegate _onGenreChange;
        protected ParticipantChangeDelegate _onParticipantChange;
        /// <summary>
        /// Created and started by the constructor with this database as its argument; the LogFilter
        /// setter forwards its level to it.
        /// </summary>
        private VExpirationMonitor expirer;
       

        //---- Public properties ----------
        
        public long TotalBytes
        {
            // Read under _locker because a 64-bit read is not guaranteed to be atomic on 32-bit
            // platforms, and every writer of _totalBytes also takes the lock.
            get
            {
                lock (_locker)
                {
                    return this._totalBytes;
                }
            }
        }


        /// <summary>
        /// Both byte adjusters take _locker themselves. Callers that already hold it, such as
        /// RectifyMedium and RemoveMedium, re-enter it, which a C# lock allows on the same thread.
        /// </summary>
        protected void IncreaseTotalBytes(long valueInBytes)
        {
            lock (_locker)
            {
                _totalBytes = _totalBytes + valueInBytes;
            }
        }


        protected void DecreaseTotalBytes(long valueInBytes)
        {
            lock (_locker)
            {
                _totalBytes = _totalBytes - valueInBytes;
            }
        }


        /// <summary>
        /// Explicit interface implementation, so TotalUsedBytes is reachable only through an
        /// IStorageUtilization reference; it returns the same locked value as TotalBytes.
        /// </summary>
        long EltaTo.AMS.MediaServer.Storage.IStorageUtilization.TotalUsedBytes
        {
            get { return TotalBytes; }
        }

        
        /// <summary>
        /// Source attached to every message written through Log; the setter can replace it at any
        /// time without locking.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Database");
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


        /// <summary>
        /// Public field as well as a property. Assigning the field directly skips the forwarding to
        /// the expiration monitor that the LogFilter setter performs.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Warning;
        public LogLevel LogFilter
        {
            get
            {
                return this._logFilter;
            }
            set
            {
                this._logFilter = value;
                if (this.expirer != null)
                { this.expirer.LogFilter = this._logFilter; }
                
            }
        }

        /// <summary>
        /// Drops any message whose level sorts below the filter in LogLevel enum order and passes
        /// the rest to the shared Logger instance. A call that gives no level uses Assert.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Assert)
        {
            if (level < this._logFilter)
            {
                return;
            }
            Logger.GetInstance().Log(new LogMessage(this._logSource, message, level));
        }

        /// <summary>
        /// Change events carry only an identifier, a GUID for media, programs and series or a name
        /// for categories, genres and participants, together with the action. Handlers that need
        /// details call back into the Get or List methods.
        /// </summary>
        public delegate void MediumChangeDelegate(Guid vmediumGuid, MediaAction mediaAction);
        public delegate void ProgramChangeDelegate(Guid vprogramGuid, MediaAction mediaAction);
        public delegate void SeriesChangeDelegate(Guid vseriesGuid, MediaAction mediaAction);
        public delegate void CategoryChangeDelegate(string name, MediaAction mediaAction);
        public delegate void GenreChangeDelegate(string name, MediaAction mediaAction);
        public delegate void ParticipantChangeDelegate(string participantName, MediaAction mediaAction);

        /// <summary>
        /// Separate from _locker, so subscribing, unsubscribing and taking handler snapshots never
        /// wait on a long database operation such as a metadata rewrite.
        /// </summary>
        protected object _eventLocker = new object();
        
        
        /// <summary>
        /// Custom accessors serialize subscription under _eventLocker. Removing a null handler
        /// clears every subscriber at once, whereas -= null on a plain field-like event leaves the
        /// list as it is. The other five events follow the same pattern.
        /// </summary>
        public event MediumChangeDelegate OnMediumChange
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onMediumChange += value;
                }
            }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onMediumChange = null;
                        return;
                    }
                    this._onMediumChange -= value;
                }
            }
        }


        /// <summary>
        /// Copies the delegate under _eventLocker and invokes the copy outside it. Delegates are
        /// immutable, so a handler that subscribes or unsubscribes during the call changes the
        /// field but not the list being invoked, and it cannot deadlock on _eventLocker.
        /// </summary>
        protected virtual void NotifyOnMediumChange(Guid vmediumGuid, MediaAction mediaAction)
        {
            MediumChangeDelegate handlers;
            lock (this._eventLocker)
            {
                handlers = this._onMediumChange;
            }
            if (handlers != null)
            {
                handlers(vmediumGuid, mediaAction);
            }
        }


        public event ProgramChangeDelegate OnProgramChange
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onProgramChange += value;
                }
            }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onProgramChange = null;
                        return;
                    }
                    this._onProgramChange -= value;
                }
            }
        }


        /// <summary>
        /// Same snapshot-then-invoke pattern as NotifyOnMediumChange, for program GUIDs.
        /// </summary>
        protected virtual void NotifyOnProgramChange(Guid vprogramGuid, MediaAction mediaAction)
        {
            ProgramChangeDelegate handlers;
            lock (this._eventLocker)
            {
                handlers = this._onProgramChange;
            }
            if (handlers != null)
            {
                handlers(vprogramGuid, mediaAction);
            }
        }


        public event SeriesChangeDelegate OnSeriesChange
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onSeriesChange += value;
                }
            }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onSeriesChange = null;
                        return;
                    }
                    this._onSeriesChange -= value;
                }
            }
        }


        /// <summary>
        /// Same snapshot-then-invoke pattern, for series GUIDs.
        /// </summary>
        protected virtual void NotifyOnSeriesChange(Guid vseriesGuid, MediaAction mediaAction)
        {
            SeriesChangeDelegate handlers;
            lock (this._eventLocker)
            {
                handlers = this._onSeriesChange;
            }
            if (handlers != null)
            {
                handlers(vseriesGuid, mediaAction);
            }
        }


        public event CategoryChangeDelegate OnCategoryChange
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onCategoryChange += value;
                }
            }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onCategoryChange = null;
                        return;
                    }
                    this._onCategoryChange -= value;
                }
            }
        }


        /// <summary>
        /// Null or empty names are never announced. Callers that diff name lists can therefore pass
        /// every entry, and a nameless category does not reach subscribers.
        /// </summary>
        protected virtual void NotifyOnCategoryChange(string name, MediaAction mediaAction)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            CategoryChangeDelegate handlers;
            lock (this._eventLocker)
            {
                handlers = this._onCategoryChange;
            }
            if (handlers != null)
            {
                handlers(name, mediaAction);
            }
        }


        public event GenreChangeDelegate OnGenreChange
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onGenreChange += value;
                }
            }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onGenreChange = null;
                        return;
                    }
                    this._onGenreChange -= value;
                }
            }
        }


        /// <summary>
        /// Same empty-name guard and snapshot pattern as NotifyOnCategoryChange, for genre names.
        /// </summary>
        protected virtual void NotifyOnGenreChange(string name, MediaAction mediaAction)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            GenreChangeDelegate handlers;
            lock (this._eventLocker)
            {
                handlers = this._onGenreChange;
            }
            if (handlers != null)
            {
                handlers(name, mediaAction);
            }
        }


        public event ParticipantChangeDelegate OnParticipantChange
        {
            add
            {
                lock (this._eventLocker)
                {
                    this._onParticipantChange += value;
                }
            }
            remove
            {
                lock (this._eventLocker)
                {
                    if (value == null)
                    {
                        this._onParticipantChange = null;
                        return;
                    }
                    this._onParticipantChange -= value;
                }
            }
        }


        /// <summary>
        /// Same empty-name guard and snapshot pattern, for participant names.
        /// </summary>
        protected virtual void NotifyOnParticipantChange(string participantName, MediaAction mediaAction)
        {
            if (string.IsNullOrEmpty(participantName))
            {
                return;
            }
            ParticipantChangeDelegate handlers;
            lock (this._eventLocker)
            {
                handlers = this._onParticipantChange;
            }
            if (handlers != null)
            {
                handlers(participantName, mediaAction);
            }
        }
       

        /// <summary>
        /// Creates the expiration monitor with this database and starts it in the constructor,
        /// before any media have been loaded into the maps.
        /// </summary>
        public VDatabase()
        {
            this.expirer = new VExpirationMonitor(this);
            expirer.Start();
        }


        /// <summary>
        /// Drops every medium stored at the given location from the maps through RemoveMedium,
        /// which does not delete files; a medium with AllowDelete false is only logged and stays. A
        /// null location does nothing. The location test is StorageLocation.Equals on each medium's
        /// location.
        /// </summary>
        public void RemoveLocation(StorageLocation storageLocation, bool notify = false)
        {
            if (storageLocation == null)
            {
                return;
            }
            lock (_locker)
            {
                // The values are copied with ToList because RemoveMedium deletes from _mediums
                // while this loop runs, and changing a Dictionary during enumeration throws
                // InvalidOperationException.
                foreach (var medium in (_mediums.Values).ToList())
                {
                    if (medium.Location.StorageLocation.Equals(storageLocation))
                    {
                        // RemoveMedium takes _locker again, which the owning thread may do, and it
                        // raises its notifications while this outer lock is still held.
                        RemoveMedium(medium.Guid, notify);
                    }
                }
            }
        }


        /// <summary>
        /// Swaps in empty maps and zeroes the byte count. No events are raised and no files are
        /// touched, so subscribers are not told that the media, programs or series are gone.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                _mediums = new Dictionary<Guid, VMedium>();
                _programs = new Dictionary<Guid, VProgram>();
                _series = new Dictionary<Guid, VSeries>();
                _seriesByTitle = new Dictionary<string, VSeries>();
                this._totalBytes = 0;
            }
        }


        /// <summary>
        /// Collects the art hashes that make up a medium's compiled cover: the medium's own MD5,
        /// then for each of its programs the program's MD5 and that program's series MD5. Empty or
        /// null hashes are skipped.
        /// </summary>
        public List<String> CoverArtMD5s(Guid vmediumGuid)
        {
            var md5s = new List<String>();

            lock (_locker)
            {
                VMedium medium;
                if (_mediums.TryGetValue(vmediumGuid, out medium))
                {
                    if (!String.IsNullOrEmpty(medium.ArtMD5))
                    {
                        md5s.Add(medium.ArtMD5);
                    }

                    // A program GUID with no stored program is skipped, as is a series GUID that
                    // is not in _series; neither case throws.
                    foreach (var guid in medium.Programs)
                    {
                        VProgram program;
                        if (_programs.TryGetValue(guid, out program))
                        {
                            if (!String.IsNullOrEmpty(program.ArtMD5))
                            {
                                md5s.Add(program.ArtMD5);
                            }
                            VSeries series;
                            if (_series.TryGetValue(program.Series, out series))
                            {
                                if (!String.IsNullOrEmpty(series.ArtMD5))
                                {
                                    md5s.Add(series.ArtMD5);
                                }
                            }
                        }
                    }
                }
            }
            // Distinct removes repeats. Example: medium art A with two programs that both use art
            // B and belong to a series with art C gives A, B, C, B, C before this line and A, B, C
            // after it. An unknown medium GUID yields an empty list.
            return md5s.Distinct().ToList();
        }


        /// <summary>
        /// Stores a medium unless its GUID is already present and returns the instance the database
        /// keeps. On a repeat the stored medium is returned, the argument is discarded and its size
        /// is not counted again. A null medium or one without any program GUIDs throws before the
        /// lock is taken.
        /// </summary>
        public VMedium RectifyMedium(VMedium medium)
        {
            if (medium == null)
            {
                throw new System.ArgumentNullException("medium");
            }
            if (medium.Programs == null)
            {
                throw new System.ArgumentException("Medium must have at least one Program (null).");
            }
            if (medium.Programs.Count() <= 0)
            {
                throw new System.ArgumentException("Medium must have at least one Program.");
            }
            lock (_locker)
            {
                VMedium existingMedium;
                if (_mediums.TryGetValue(medium.Guid, out existingMedium))
                {
                    return existingMedium;
                }
                _mediums.Add(medium.Guid, medium);
                this.IncreaseTotalBytes(medium.FileSizeInBytes);
                return medium;
            }
        }


        /// <summary>
        /// Requires a series GUID and gives the program a new GUID when it has none. If a program
        /// with this GUID is already stored, the stored program is returned and the argument is not
        /// kept, so callers must continue with the returned object.
        /// </summary>
        public VProgram RectifyProgram(VProgram program)
        {
            if (program == null)
            {
                throw new System.ArgumentNullException("program");
            }
            if (program.Series == Guid.Empty)
            {
                throw new System.ArgumentNullException("program.Series", "Program must be part of a Series (empty).");
            }
            if (program.Guid.Equals(Guid.Empty))
            {
                program.Guid = Guid.NewGuid();
            }
            lock (_locker)
            {
                VProgram existingProgram;
                if (_programs.TryGetValue(program.Guid, out existingProgram))
                {
                    return existingProgram;
                }
                _programs.Add(program.Guid, program);
                return program;
            }
        }


        /// <summary>
        /// Drops the series' title key while it still points at this series. Callers hold _locker.
        /// </summary>
        private void RemoveSeriesTitle(VSeries series)
        {
            // The KeyValuePair overload of ICollection.Remove removes the entry only when both the
            // key and the value match, so a key that maps to a different series stays. It uses the
            // current Title, so it must run before a title is changed, as EditSeries does.
            _seriesByTitle.Remove(new KeyValuePair<string, VSeries>(series.Title.Trim().ToUpper(), series));
        }

        /// <summary>
        /// Merges by title, not by GUID: when the trimmed, upper-cased title is already a key, the
        /// stored series is returned even if its GUID differs, and the argument is dropped. A null
        /// or empty title throws, while a title of only spaces passes and is stored under the empty
        /// key.
        /// </summary>
        public VSeries RectifySeries(VSeries series)
        {
            if (series == null)
            {
                throw new System.ArgumentNullException("series");
            }
            if (string.IsNullOrEmpty(series.Title))
            {
                throw new System.ArgumentNullException("series.Title", "Series requires a title.");
            }
            string title = series.Title.Trim().ToUpper();
            lock (_locker)
            {
                VSeries existingSeries;
                if (_seriesByTitle.TryGetValue(title, out existingSeries))
                {
                    return existingSeries;
                }
                // Both maps are filled together so that _seriesByTitle and _series describe the
                // same set. Paths that remove a series or change its title update both as well.
                _seriesByTitle.Add(title, series);
                _series.Add(series.Guid, series);
                return series;
            }
        }


        /// <summary>
        /// All List and Count methods below hand the live collections to VDBQueries while _locker
        /// is held, so no writer can change a dictionary during the query. The out parameter total
        /// is assigned by that same call inside the lock.
        /// </summary>
        public List<string> ListCategories(int start, int count, out int total, string[] searchTerms, AudienceRating userAudienceRatingFilter = AudienceRating.NotRated, bool? visible = true, bool sortAscending = true)
        {
            List<string> result;
            lock (_locker)
            {
                result = VDBQueries.ListCategories(_programs.Values, start, count, out total, searchTerms, userAudienceRatingFilter, visible, sortAscending);
            }
            return result;
        }


        /// <summary>
        /// Categories are computed from the programs on each call, so the count reflects program
        /// edits at once.
        /// </summary>
        public int CountCategories()
        {
            int result;
            lock (_locker)
            {
                result = VDBQueries.CountCategories(_programs.Values);
            }
            return result;
        }


        /// <summary>
        /// Same locking pattern as ListCategories, over the programs' genres.
        /// </summary>
        public List<string> ListGenres(int start, int count, out int total, string[] searchTerms, AudienceRating userAudienceRatingFilter = AudienceRating.NotRated, bool? visible = true, bool sortAscending = true)
        {
            List<string> result;
            lock (_locker)
            {
                result = VDBQueries.ListGenres(_programs.Values, start, count, out total, searchTerms, userAudienceRatingFilter, visible, sortAscending);
            }
            return result;
        }


        public int CountGenres()
        {
            int result;
            lock (_locker)
            {
                result = VDBQueries.CountGenres(_programs.Values);
            }
            return result;
        }


        /// <summary>
        /// The VDBQueries call takes kind before searchTerms, a different order from this method's
        /// parameters; the arguments are mapped by name here.
        /// </summary>
        public List<string> ListParticipants(int start, int count, out int total, string[] searchTerms, ParticipantKind kind = ParticipantKind.Any, AudienceRating userAudienceRatingFilter = AudienceRating.NotRated, bool? visible = true, bool sortAscending = true)
        {
            List<string> result;
            lock (_locker)
            {
                result = VDBQueries.ListParticipants(_programs.Values, start, count, out total, kind, searchTerms, userAudienceRatingFilter, visible, sortAscending);
            }
            return result;
        }


        /// <summary>
        /// Counts participant names from the programs, optionally limited to one kind; the default
        /// Any is passed through unchanged.
        /// </summary>
        public int CountParticipants(ParticipantKind kind = ParticipantKind.Any)
        {
            int result;
            lock (_locker)
            {
                result = VDBQueries.CountParticipants(_programs.Values, kind);
            }
            return result;
        }


        /// <summary>
        /// Returns program.DeepClone() rather than the stored object, or null for an unknown GUID.
        /// Stored programs are changed through EditProgram and the bookmark methods, which also
        /// rewrite metadata and raise events.
        /// </summary>
        public VProgram GetProgram(Guid guid)
        {
            VProgram program = null;
            VProgram result;
            lock (_locker)
            {
                if (_programs.TryGetValue(guid, out program))
                {
                    result = program.DeepClone();
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }


        /// <summary>
        /// This overload filters by series GUID together with category, genre, participants, search
        /// terms, rating and visibility.
        /// </summary>
        public List<VProgram> ListPrograms(int start, int count, out int total, string category, string genre, Participation[] participants, string[] searchTerms, Guid seriesGuid, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
        {
            List<VProgram> result;
            lock (_locker)
            {
                result = VDBQueries.ListPrograms(_programs.Values, start, count, out total, category, genre, participants, searchTerms, seriesGuid, userAudienceRatingFilter, visible, sortBy, sortAscending);
            }
            return result;
        }


        /// <summary>
        /// This overload also passes the media, so VDBQueries can restrict the result to the
        /// programs of the given medium.
        /// </summary>
        public List<VProgram> ListPrograms(int start, int count, out int total, string[] searchTerms, Guid mediumGuid, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
        {
            List<VProgram> result;
            lock (_locker)
            {
                result = VDBQueries.ListPrograms(_mediums.Values, _programs.Values, start, count, out total, searchTerms, mediumGuid, userAudienceRatingFilter, visible, sortBy, sortAscending);
            }
            return result;
        }


        /// <summary>
        /// The optional time span, null included, is passed through unchanged to VDBQueries.
        /// </summary>
        public List<VProgram> ListExpiringPrograms(TimeSpan? timeSpan)
        {
            List<VProgram> result;
            lock (_locker)
            {
                result = VDBQueries.ListExpiringPrograms(_programs.Values, timeSpan);
            }
            return result;
        }


        /// <summary>
        /// Count over the key-value pairs gives the same number as the dictionary's own Count.
        /// </summary>
        public int CountPrograms()
        {
            int result;
            lock (_locker)
            {
                result = _programs.Count<KeyValuePair<Guid, VProgram>>();
            }
            return result;
        }


        /// <summary>
        /// Counts the stored programs whose series is seriesGuid, through VDBQueries under the
        /// lock.
        /// </summary>
        public int CountProgramsInSeries(Guid seriesGuid)
        {
            int result;
            lock (_locker)
            {
                result = VDBQueries.CountProgramsInSeries(_programs.Values, seriesGuid);
            }
            return result;
        }


        /// <summary>
        /// Returns series.DeepClone() for a known GUID and null otherwise, like GetProgram.
        /// </summary>
        public VSeries GetSeries(Guid guid)
        {
            VSeries series = null;
            VSeries result;
            lock (_locker)
            {
                if (_series.TryGetValue(guid, out series))
                {
                    result = series.DeepClone();
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }


        /// <summary>
        /// Zero and negative ids return null without scanning. Otherwise the first series in
        /// dictionary enumeration order with this VDBID is cloned and returned; returning from
        /// inside the lock block releases the lock as the block exits.
        /// </summary>
        public VSeries FindSeriesByVdbId(long vdbid)
        {
            if (vdbid <= 0)
            {
                return null;
            }
            VSeries result;
            lock (_locker)
            {
                foreach (var current in _series.Values)
                {
                    if (current.VDBID == vdbid)
                    {
                        result = current.DeepClone();
                        return result;
                    }
                }
                result = null;
            }
            return result;
        }


        /// <summary>
        /// Tries the title index first, then a case-insensitive scan of Title, then, when
        /// includeDisplayTitle is true, a scan of TitleDisplay. The scans reach series that lack an
        /// index entry, which happens when EditSeries gave a series a title whose key another
        /// series already holds. The scans compare the untrimmed argument, so " Lost " is found
        /// through the key but would not match a scan.
        /// </summary>
        public VSeries FindSeriesByTitle(string title, bool includeDisplayTitle)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return null;
            }
            VSeries result;
            lock (_locker)
            {
                string titleKey = title.Trim().ToUpper();
                if (_seriesByTitle.ContainsKey(titleKey))
                {
                    result = _seriesByTitle[titleKey].DeepClone();
                }
                else
                {
                    foreach (var current in _series.Values)
                    {
                        if (current.Title.Equals(title, StringComparison.OrdinalIgnoreCase))
                        {
                            result = current.DeepClone();
                            return result;
                        }
                    }
                    if (includeDisplayTitle)
                    {
                        foreach (var current in _series.Values)
                        {
                            if (current.TitleDisplay.Equals(title, StringComparison.OrdinalIgnoreCase))
                            {
                                result = current.DeepClone();
                                return result;
                            }
                        }
                    }
                    result = null;
                }
            }
            return result;
        }


        public List<VSeries> ListSeries(int start, int count, out int total, string category, string genre, Participation[] participants, string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
        {
            List<VSeries> result;
            lock (_locker)
            {
                result = VDBQueries.ListSeries(_programs.Values, _series, start, count, out total, category, genre, participants, searchTerms, userAudienceRatingFilter, visible, sortBy, sortAscending);
            }
            return result;
        }


        /// <summary>
        /// Unlike ListSeries, this looks at no programs and applies no filters; it pages over every
        /// stored series.
        /// </summary>
        public List<VSeries> ListAllSeries(int start, int count, out int total, string sortBy, bool sortAscending)
        {
            List<VSeries> result;
            lock (_locker)
            {
                result = VDBQueries.ListAllSeries(_series.Values, start, count, out total, sortBy, sortAscending);
            }
            return result;
        }


        /// <summary>
        /// Counts the entries of _series; series that are missing from the title index are still
        /// counted.
        /// </summary>
        public int CountSeries()
        {
            int result;
            lock (_locker)
            {
                result = _series.Count<KeyValuePair<Guid, VSeries>>();
            }
            return result;
        }


        /// <summary>
        /// Returns medium.DeepClone() for a known GUID and null otherwise.
        /// </summary>
        public VMedium GetMedium(Guid guid)
        {
            VMedium medium = null;
            VMedium result;
            lock (_locker)
            {
                if (_mediums.TryGetValue(guid, out medium))
                {
                    result = medium.DeepClone();
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }


        /// <summary>
        /// Returns a clone of the first medium whose program list contains the GUID. If several
        /// media list it, the one found first in dictionary enumeration order is used; null means
        /// no medium lists it.
        /// </summary>
        public VMedium FindMediumFromProgram(Guid programGuid)
        {
            VMedium result;
            lock (_locker)
            {
                VMedium medium = (from a in (from a in _mediums
                                             where a.Value.Programs.Contains(programGuid)
                                             select a.Value).ToList<VMedium>()
                                  select a).FirstOrDefault<VMedium>();
                if (medium != null)
                {
                    result = medium.DeepClone();
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }


        /// <summary>
        /// Same search as FindMediumFromProgram but returns only the GUID, with Guid.Empty when no
        /// medium lists the program, so nothing is cloned.
        /// </summary>
        public Guid FindMediumGUIDFromProgram(Guid programGuid)
        {
            Guid result;
            lock (_locker)
            {
                VMedium medium = (from a in (from a in _mediums
                                             where a.Value.Programs.Contains(programGuid)
                                             select a.Value).ToList<VMedium>()
                                  select a).FirstOrDefault<VMedium>();
                if (medium != null)
                {
                    result = medium.Guid;
                }
                else
                {
                    result = Guid.Empty;
                }
            }
            return result;
        }


        /// <summary>
        /// Passes the program values together with the medium dictionary so VDBQueries can filter
        /// media through the programs they contain.
        /// </summary>
        public List<VMedium> ListMediums(int start, int count, out int total, string category, string genre, Participation[] participants, string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
        {
            List<VMedium> result;
            lock (_locker)
            {
                result = VDBQueries.ListMediums(_programs.Values, _mediums, start, count, out total, category, genre, participants, searchTerms, userAudienceRatingFilter, visible, sortBy, sortAscending);
            }
            return result;
        }


        /// <summary>
        /// Counts stored media; media removed through RemoveLocation or DeleteMedium are already
        /// gone from this count.
        /// </summary>
        public int CountMediums()
        {
            int result;
            lock (_locker)
            {
                result = _mediums.Count<KeyValuePair<Guid, VMedium>>();
            }
            return result;
        }


        /// <summary>
        /// Recomputes series-level data from its programs through VSeries._Aggregate and changes
        /// the series object in place. With programs null it gathers every stored program whose
        /// Series equals this series' GUID; a caller may instead supply its own set.
        /// </summary>
        public void AggregateSeries(VSeries series, IEnumerable<VProgram> programs = null)
        {
            if (series == null)
            {
                throw new System.ArgumentNullException("series");
            }
            lock (_locker)
            {
                if (programs == null)
                {
                    programs = (from a in _programs.Values
                                where a.Series.Equals(series.Guid)
                                select a).ToList<VProgram>();
                }
                series._Aggregate(programs);
            }
        }


        /// <summary>
        /// With programs null, joins the medium's program GUIDs to _programs by key, so GUIDs
        /// without a stored program drop out. The join is a deferred query that runs against
        /// _programs whenever the sequence is enumerated.
        /// </summary>
        public void AggregateMedium(VMedium medium, IEnumerable<VProgram> programs = null)
        {
            if (medium == null)
            {
                throw new System.ArgumentNullException("medium");
            }
            lock (_locker)
            {
                if (programs == null)
                {
                    programs = from a in medium.Programs
                               join b in _programs on a equals b.Key
                               select b.Value;
                }
                medium._Aggregate(programs);
            }
        }


        /// <summary>
        /// Shared worker for renaming or deleting a category across all programs. It checks the
        /// names before locking, finds the programs that carry the category case-insensitively
        /// along with the media and series that hold them, rewrites each program's categories,
        /// reaggregates and rewrites metadata, and raises events after the lock. Example: renaming
        /// "scifi" to "Science Fiction" raises scifi Removed, Science Fiction Added, then Edited
        /// for each series, program and medium touched.
        /// </summary>
        private void EditDeleteCategory(string oldName, string newName, bool delete)
        {
            List<Guid> programGuids;
            List<Guid> seriesGuids;
            if (string.IsNullOrWhiteSpace(oldName))
            {
                throw new System.ArgumentNullException("oldName");
            }
            // newName is only checked for an edit, so DeleteCategory can pass an empty string.
            if (!delete && string.IsNullOrWhiteSpace(newName))
            {
                throw new System.ArgumentNullException("newName");
            }

            List<VProgram> programs;
            List<VMedium> mediums;
            List<VSeries> allSeries;
            List<Guid> mediumGuids;
            lock (_locker)
            {
                // The matches are materialized with ToList before the loop below changes the
                // category lists that this where clause reads.
                programs = (from a in _programs.Values
                            where a.Categories.Any(b => b.Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
                            select a).ToList<VProgram>();
                programGuids = (from a in programs
                                select a.Guid).ToList<Guid>();
                mediums = (from a in _mediums.Values
                           where a.Programs.ContainsAny(programGuids, null)
                           select a).ToList<VMedium>();
                mediumGuids = (from a in mediums
                               select a.Guid).ToList<Guid>();
                // seriesGuids holds one entry per matched program, so a series with several
                // matched programs appears several times here and is notified that many times.
                seriesGuids = (from a in programs
                               select a.Series).ToList<Guid>();
                allSeries = (from a in _series
                             where a.Key.EqualsAny(seriesGuids)
                             select a.Value).ToList<VSeries>();
                foreach (VProgram current in programs)
                {
                    if (!delete)
                    {
                        current.CategoryReplace(oldName, newName);
                    }
                    else
                    {
                        current.CategoryRemove(oldName);
                    }
                }

                // Media and series are reaggregated before the metadata files are written, so each
                // file reflects the renamed or removed category.
                foreach (var medium in mediums)
                {
                    this.AggregateMedium(medium, null);
                }
                foreach (var series in allSeries)
                {
                    this.AggregateSeries(series, null);
                }
                foreach (var medium in mediums)
                {
                    this.UpdateMetadataFile(medium);
                }
            }
            // Events are raised outside _locker. The Removed event for the old name is raised even
            // when no program carried it.
            this.NotifyOnCategoryChange(oldName, MediaAction.Removed);
            if (!delete)
            {
                this.NotifyOnCategoryChange(newName, MediaAction.Added);
            }
            foreach (var guid in seriesGuids)
            {
                this.NotifyOnSeriesChange(guid, MediaAction.Edited);
            }
            foreach (var guid in programGuids)
            {
                this.NotifyOnProgramChange(guid, MediaAction.Edited);
            }
            foreach (var guid in mediumGuids)
            {
                this.NotifyOnMediumChange(guid, MediaAction.Edited);
            }
        }


        /// <summary>
        /// Renames a category on every program that has it; both names must be non-blank or
        /// ArgumentNullException is thrown.
        /// </summary>
        public void EditCategory(string oldName, string newName)
        {
            this.EditDeleteCategory(oldName, newName, false);
        }


        /// <summary>
        /// Passes an empty newName together with the delete flag, which makes EditDeleteCategory
        /// skip the newName check.
        /// </summary>
        public void DeleteCategory(string name)
        {
            this.EditDeleteCategory(name, "", true);
        }


        /// <summary>
        /// Same sequence as EditDeleteCategory, matching and rewriting genres instead of
        /// categories, with genre events in place of category events.
        /// </summary>
        private void EditDeleteGenre(string oldName, string newName, bool delete)
        {
            List<Guid> programGuids;
            List<Guid> seriesGuids;
            if (string.IsNullOrWhiteSpace(oldName))
            {
                throw new System.ArgumentNullException("oldName");
            }
            if (!delete && string.IsNullOrWhiteSpace(newName))
            {
                throw new System.ArgumentNullException("newName");
            }

            List<VProgram> programs;
            List<VMedium> mediums;
            List<VSeries> allSeries;
            List<Guid> mediumGuids;
            lock (_locker)
            {
                programs = (from a in _programs.Values
                            where a.Genres.Any(b => b.Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
                            select a).ToList<VProgram>();
                programGuids = (from a in programs
                                select a.Guid).ToList<Guid>();
                mediums = (from a in _mediums.Values
                           where a.Programs.ContainsAny(programGuids, null)
                           select a).ToList<VMedium>();
                mediumGuids = (from a in mediums
                               select a.Guid).ToList<Guid>();
                seriesGuids = (from a in programs
                               select a.Series).ToList<Guid>();
                allSeries = (from a in _series
                             where a.Key.EqualsAny(seriesGuids)
                             select a.Value).ToList<VSeries>();
                foreach (VProgram current in programs)
                {
                    if (!delete)
                    {
                        current.GenreReplace(oldName, newName);
                    }
                    else
                    {
                        current.GenreRemove(oldName);
                    }
                }

                foreach (var medium in mediums)
                {
                    this.AggregateMedium(medium, null);
                }
                foreach (var series in allSeries)
                {
                    this.AggregateSeries(series, null);
                }
                foreach (var medium in mediums)
                {
                    this.UpdateMetadataFile(medium);
                }
            }
            this.NotifyOnGenreChange(oldName, MediaAction.Removed);
            if (!delete)
            {
                this.NotifyOnGenreChange(newName, MediaAction.Added);
            }
            foreach (var guid in seriesGuids)
            {
                this.NotifyOnSeriesChange(guid, MediaAction.Edited);
            }
            foreach (var guid in programGuids)
            {
                this.NotifyOnProgramChange(guid, MediaAction.Edited);
            }
            foreach (var guid in mediumGuids)
            {
                this.NotifyOnMediumChange(guid, MediaAction.Edited);
            }
        }


        /// <summary>
        /// Renames a genre on every program that has it, through EditDeleteGenre.
        /// </summary>
        public void EditGenre(string oldName, string newName)
        {
            this.EditDeleteGenre(oldName, newName, false);
        }


        /// <summary>
        /// Deletes a genre from every program, passing an empty new name that the delete flag lets
        /// through.
        /// </summary>
        public void DeleteGenre(string name)
        {
            this.EditDeleteGenre(name, "", true);
        }


        /// <summary>
        /// Same sequence as EditDeleteCategory for participants. Matching compares Part.Name only
        /// and ignores the participation kind, so every kind of participation under that name is
        /// selected.
        /// </summary>
        private void EditDeleteParticipant(string oldName, string newName, bool delete)
        {
            List<Guid> programGuids;
            List<Guid> seriesGuids;
            if (string.IsNullOrWhiteSpace(oldName))
            {
                throw new System.ArgumentNullException("oldName");
            }
            if (!delete && string.IsNullOrWhiteSpace(newName))
            {
                throw new System.ArgumentNullException("newName");
            }

            List<VProgram> programs;
            List<VMedium> mediums;
            List<VSeries> allSeries;
            List<Guid> mediumGuids;
            lock (_locker)
            {
                programs = (from a in _programs.Values
                            where a.Participants.Any(b => b.Part.Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
                            select a).ToList<VProgram>();
                programGuids = (from a in programs
                                select a.Guid).ToList<Guid>();
                mediums = (from a in _mediums.Values
                           where a.Programs.ContainsAny(programGuids, null)
                           select a).ToList<VMedium>();
                mediumGuids = (from a in mediums
                               select a.Guid).ToList<Guid>();
                seriesGuids = (from a in programs
                               select a.Series).ToList<Guid>();
                allSeries = (from a in _series
                             where a.Key.EqualsAny(seriesGuids)
                             select a.Value).ToList<VSeries>();
                foreach (VProgram current in programs)
                {
                    if (!delete)
                    {
                        current.ParticipantReplace(oldName, newName);
                    }
                    else
                    {
                        current.ParticipantRemove(oldName);
                    }
                }

                foreach (var medium in mediums)
                {
                    this.AggregateMedium(medium, null);
                }
                foreach (var series in allSeries)
                {
                    this.AggregateSeries(series, null);
                }
                foreach (var medium in mediums)
                {
                    this.UpdateMetadataFile(medium);
                }
            }
            this.NotifyOnParticipantChange(oldName, MediaAction.Removed);
            if (!delete)
            {
                this.NotifyOnParticipantChange(newName, MediaAction.Added);
            }
            foreach (var guid in seriesGuids)
            {
                this.NotifyOnSeriesChange(guid, MediaAction.Edited);
            }
            foreach (var guid in programGuids)
            {
                this.NotifyOnProgramChange(guid, MediaAction.Edited);
            }
            foreach (var guid in mediumGuids)
            {
                this.NotifyOnMediumChange(guid, MediaAction.Edited);
            }
        }


        /// <summary>
        /// Renames a participant on every program that lists one with the old name, through
        /// EditDeleteParticipant.
        /// </summary>
        public void EditParticipant(string oldName, string newName)
        {
            this.EditDeleteParticipant(oldName, newName, false);
        }


        /// <summary>
        /// Removes a participant from every program, passing an empty new name that the delete flag
        /// lets through.
        /// </summary>
        public void DeleteParticipant(string name)
        {
            this.EditDeleteParticipant(name, "", true);
        }


        /// <summary>
        /// Creates a series with a fresh GUID and stores it through RectifySeries. Art is kept only
        /// when artmd5 is non-blank and artCache has that cover; otherwise it is left empty without
        /// an error, whereas the Edit methods throw. If the title key is already taken, the stored
        /// series is returned as it is and none of these arguments are applied to it.
        /// </summary>
        public VSeries AddSeries(string artmd5, CoverArtCache artCache, bool allowDelete, bool allowRefresh, long vdbid, string title, string titleDisplay, string description, string descriptionSource, bool notify)
        {
            Guid guid = Guid.NewGuid();
            // Edited starts at default(DateTime), which is DateTime.MinValue, instead of the
            // current time.
            VSeries @new = new VSeries("", "")
            {
                Edited = default(DateTime),
                Guid = guid
            };
            if (artmd5 != null && artCache != null && !string.IsNullOrWhiteSpace(artmd5) && artCache.GetVideoCover(artmd5) != null)
            {
                @new.ArtMD5 = artmd5;
            }
            @new.AllowDelete = allowDelete;
            @new.AllowRefresh = allowRefresh;
            @new.VDBID = vdbid;
            @new.Title = title;
            @new.TitleDisplay = titleDisplay;
            @new.Description = description;
            @new.DescriptionSource = descriptionSource;
            VSeries result2 = this.RectifySeries(@new);
            // A returned GUID equal to the fresh one means this call stored the series, and only
            // then is Added raised. On a title merge the existing GUID comes back and no event
            // fires. The & between two bools evaluates both sides and acts as a logical AND.
            if (result2.Guid == guid & notify)
            {
                this.NotifyOnSeriesChange(result2.Guid, MediaAction.Added);
            }
            return result2;
        }


        /// <summary>
        /// Applies only the arguments that are set: nullable values that have a value, title and
        /// display title when non-blank, description and source when non-null so that an empty
        /// string clears them, and art when both artmd5 and artCache are given. If anything was
        /// applied it stamps Edited, rewrites the metadata of every medium holding a program of
        /// this series, recompiling art first when art changed, and raises Edited after the lock.
        /// An unknown GUID does nothing.
        /// </summary>
        protected void EditSeries(Guid guid, string artmd5, CoverArtCache artCache, bool? allowDelete, bool? allowRefresh, long? vdbid, string title, string titleDisplay, string description, string descriptionSource, bool notify)
        {
            Guid notifyGuid = Guid.Empty;
            lock (_locker)
            {
                VSeries vseries;
                if (_series.TryGetValue(guid, out vseries))
                {
                    bool unused = false;
                    bool reCompile = false;
                    // Art is handled before any other field, so an MD5 missing from the cache
                    // throws while the series is still unchanged. A blank MD5 clears the art.
                    // reCompile is only set in this branch, which requires artCache, so artCache
                    // is non-null wherever it is used later.
                    if (artmd5 != null && artCache != null)
                    {
                        if (string.IsNullOrWhiteSpace(artmd5))
                        {
                            vseries.ArtMD5 = "";
                        }
                        else
                        {
                            if (artCache.GetVideoCover(artmd5) == null)
                            {
                                throw new System.ArgumentException("Art (md5) must exist in cache.");
                            }
                            vseries.ArtMD5 = artmd5;
                        }
                        reCompile = true;
                        unused = true;
                    }
                    if (allowDelete.HasValue)
                    {
                        vseries.AllowDelete = allowDelete.Value;
                        unused = true;
                    }
                    if (allowRefresh.HasValue)
                    {
                        vseries.AllowRefresh = allowRefresh.Value;
                        unused = true;
                    }
                    if (vdbid.HasValue)
                    {
                        vseries.VDBID = vdbid.Value;
                        unused = true;
                    }
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        // The series is moved to its new title key. A key already held by
                        // another series stays with that series.
                        RemoveSeriesTitle(vseries);
                        vseries.Title = title;
                        // Example: renaming series A to "Lost" while series B already owns the key
                        // "LOST" removes A's old key and sets A.Title, but A gets no key; it can
                        // then be found only through the scans in FindSeriesByTitle.
                        if (!_seriesByTitle.ContainsKey(title.Trim().ToUpper())) _seriesByTitle.Add(title.Trim().ToUpper(), vseries);
                        unused = true;
                    }
                    if (!string.IsNullOrWhiteSpace(titleDisplay))
                    {
                        vseries.TitleDisplay = titleDisplay;
                        unused = true;
                    }
                    if (description != null)
                    {
                        vseries.Description = description;
                        unused = true;
                    }
                    if (descriptionSource != null)
                    {
                        vseries.DescriptionSource = descriptionSource;
                        unused = true;
                    }
                    if (unused)
                    {
                        vseries.Edited = DateTime.Now;

                        // The program GUIDs of the series are collected first and media are
                        // matched with ContainsAny, so a medium holding several programs of this
                        // series is rewritten once.
                        var programGuids = (from a in _programs.Values
                                            where a.Series.Equals(guid)
                                            select a).ToList<VProgram>().Select(a => a.Guid).ToList();

                        var mediums = (from a in _mediums.Values
                                       where a.Programs.ContainsAny(programGuids)
                                       select a).ToList<VMedium>();


                        foreach (var medium in mediums)
                        {
                            if (reCompile)
                            {
                                // CoverArtMD5s takes _locker again on this thread, which the
                                // reentrant lock allows, and reads the art just assigned above.
                                CoverArtTool.CompileArt(medium.Location.ArtFile(), this.CoverArtMD5s(medium.Guid), artCache.VideoCoverArt, false);
                            }

                            this.UpdateMetadataFile(medium);
                        }
                        if (notify)
                        {
                            notifyGuid = vseries.Guid;
                        }
                    }
                }
            }
            if (notifyGuid != Guid.Empty)
            {
                this.NotifyOnSeriesChange(notifyGuid, MediaAction.Edited);
            }
        }


        /// <summary>
        /// Applies the same arguments to each GUID in turn, each call with its own lock and its own
        /// notification; a null list does nothing. Giving one title to several series leaves the
        /// title key with whichever series held it first.
        /// </summary>
        public void EditSeries(List<Guid> guids, string artmd5, CoverArtCache artCache, bool? allowDelete, bool? allowRefresh, long? vdbid, string title, string titleDisplay, string description, string descriptionSource, bool notify)
        {
            if (guids == null)
            {
                return;
            }
            foreach (Guid current in guids)
            {
                this.EditSeries(current, artmd5, artCache, allowDelete, allowRefresh, vdbid, title, titleDisplay, description, descriptionSource, notify);
            }
        }


        /// <summary>
        /// Deletes a series by deleting each of its programs. Removal of the series itself happens
        /// in DeleteProgram once its last program is gone. Programs with AllowDelete false stay,
        /// and then the series stays too. A series with no programs is removed here.
        /// </summary>
        public void DeleteSeries(Guid guid, bool notify)
        {
            Guid notifyGuid = Guid.Empty;
            lock (_locker)
            {
                VSeries vseries;
                if (_series.TryGetValue(guid, out vseries))
                {
                    // With AllowDelete false nothing is deleted and no event fires; returning from
                    // inside the lock block releases the lock.
                    if (!vseries.AllowDelete)
                    {
                        this.Log("Deletion of Series (" + vseries.Guid.ToString() + ") is disallowed.", LogLevel.Warning);
                        return;
                    }
                    // The programs are materialized with ToList because DeleteProgram removes them
                    // from _programs during the loop. DeleteProgram re-enters _locker and, when
                    // notify is set, raises its own events while this lock is still held.
                    foreach (var current in (from a in _programs.Values
                                             where a.Series.Equals(guid)
                                             select a).ToList<VProgram>())
                    {
                        this.DeleteProgram(current.Guid, notify);
                    }
                    // A series without programs is not removed by DeleteProgram.
                    if (!_programs.Values.Any(a => a.Series.Equals(guid)))
                    {
                        _series.Remove(guid);
                        RemoveSeriesTitle(vseries);
                    }
                    if (notify)
                    {
                        notifyGuid = vseries.Guid;
                    }
                }
            }
            if (notifyGuid != Guid.Empty)
            {
                this.NotifyOnSeriesChange(notifyGuid, MediaAction.Removed);
            }
        }


        /// <summary>
        /// Gives chosen programs of a series a series of their own through ExpandProgramsToSeries.
        /// With moviesOnly only programs whose Season is exactly 0 are chosen; for example, a
        /// series with episodes in seasons 1 and 2 and one program at season 0 moves only that
        /// program. An unknown series GUID does nothing.
        /// </summary>
        public void ExpandSeries(Guid guid, bool moviesOnly, CoverArtCache artCache, bool notify)
        {
            lock (_locker)
            {
                VSeries vseries;
                if (_series.TryGetValue(guid, out vseries))
                {
                    List<Guid> programGuids = new List<Guid>();
                    foreach (VProgram current in (from a in _programs.Values
                                                  where a.Series.Equals(guid)
                                                  select a).ToList<VProgram>())
                    {
                        if (moviesOnly)
                        {
                            if (current.Season == 0.0)
                            {
                                programGuids.Add(current.Guid);
                            }
                        }
                        else
                        {
                            programGuids.Add(current.Guid);
                        }
                    }
                    // Runs while _locker is held; the nested AddSeries and EditProgram calls take
                    // it again on the same thread, and their events are raised inside this lock.
                    this.ExpandProgramsToSeries(programGuids, artCache, notify);
                }
            }
        }


        /// <summary>
        /// Builds a program from the arguments, attaches it to an existing medium and series,
        /// reaggregates both, rewrites the medium's metadata and raises events after the lock. The
        /// result is notifyGuid, so the caller gets the new GUID only when notify is true and
        /// Guid.Empty otherwise, even though the program was added. A bad art MD5 throws before the
        /// lock, and an unknown medium or series throws inside it, in both cases before anything is
        /// stored.
        /// </summary>
        public Guid AddProgram(Guid mediumGuid, string artmd5, CoverArtCache artCache, bool visible, bool allowDelete, bool allowRefresh, DateTime expires, long vdbid, string titleSort, string titleDisplay, string titleCutName, AspectRatio discAspectRatio, AspectRatio videoAspectRatio, AudienceRating audienceRating, AudienceRating audienceRatingUser, ReleaseDate releaseDate, int runningTime, bool threeD, double season, double episode, int starRating, string studio, string plot, string plotSummary, string plotSummarySource, string review, bool bonus, ZoomMode zoomMode, int zoomLevel, VBookmarkSet bookmarks, List<CategoryInSomething> categories, List<GenreInSomething> genres, List<ParticipantInSomething> participants, Guid seriesGuid, bool notify)
        {
            Guid notifyGuid = Guid.Empty;
            VProgram @new = new VProgram();
            // A fresh GUID, so RectifyProgram further down stores this object instead of returning
            // another program.
            @new.Guid = Guid.NewGuid();
            bool reCompile = false;
            if (artmd5 != null && artCache != null)
            {
                if (string.IsNullOrWhiteSpace(artmd5))
                {
                    @new.ArtMD5 = "";
                }
                else
                {
                    if (artCache.GetVideoCover(artmd5) == null)
                    {
                        throw new System.ArgumentException("Art (md5) must exist in cache.");
                    }
                    @new.ArtMD5 = artmd5;
                }
                reCompile = true;
            }
            @new.Created = DateTime.Now;
            @new.Edited = DateTime.Now;
            @new.Visible = visible;
            @new.AllowDelete = allowDelete;
            @new.AllowRefresh = allowRefresh;
            @new.Expires = expires;
            @new.VDBID = vdbid;
            @new.TitleSort = titleSort;
            @new.TitleDisplay = titleDisplay;
            @new.TitleCutName = titleCutName;
            @new.DiscAspectRatio = discAspectRatio;
            @new.VideoAspectRatio = videoAspectRatio;
            @new.AudienceRating = audienceRating;
            @new.AudienceRatingUser = audienceRatingUser;
            @new.ReleaseDate = releaseDate;
            @new.RunningTime = runningTime;
            @new.ThreeD = threeD;
            @new.Season = season;
            @new.Episode = episode;
            @new.StarRating = starRating;
            @new.Studio = studio;
            @new.Plot = plot;
            @new.PlotSummary = plotSummary;
            @new.PlotSummarySource = plotSummarySource;
            @new.Review = review;
            @new.Bonus = bonus;
            @new.ZoomMode = zoomMode;
            @new.ZoomLevel = zoomLevel;
            // Bookmarks are copied entry by entry into the program's own set, with the start point
            // set first and Rectify run after all entries are in.
            if (bookmarks != null)
            {
                @new.Bookmarks.Start = bookmarks.Start;
                @new.Bookmarks.ClearList();
                foreach (VBookmark current in bookmarks.List)
                {
                    @new.Bookmarks.Add(current);
                }
                @new.Bookmarks.Rectify();
            }
            // List.Sort reorders the caller's list in place before the entries are copied, so the
            // caller sees its list sorted afterwards. Each name is added with rank 0 and
            // CategoriesRectify runs at the end; genres and participants below follow the same
            // steps.
            if (categories != null)
            {
                categories.Sort();
                @new.Categories.Clear();
                // Magic categories are added before the caller's category names.
                this.ApplyMagicCategories(@new);
                foreach (CategoryInSomething current2 in categories)
                {
                    @new.CategoryAdd(current2.Name, 0);
                }
                @new.CategoriesRectify();
            }
            if (genres != null)
            {
                genres.Sort();
                @new.Genres.Clear();
                foreach (GenreInSomething current3 in genres)
                {
                    @new.GenreAdd(current3.Name, 0);
                }
                @new.GenresRectify();
            }
            if (participants != null)
            {
                participants.Sort();
                @new.Participants.Clear();
                foreach (ParticipantInSomething current4 in participants)
                {
                    @new.ParticipantAdd(current4.Part.Name, current4.Kind, 0);
                }
                @new.ParticipantsRectify();
            }
            VMedium vmedium = null;
            VSeries vseries = null;
            lock (_locker)
            {
                if (!_mediums.TryGetValue(mediumGuid, out vmedium))
                {
                    throw new System.ArgumentException("Medium must be specified");
                }
                // Location, MIME type and the 4K flag are taken from the medium, so they describe
                // the file that the program is listed on.
                @new.Location = vmedium.Location;
                @new.MimeType = vmedium.MimeType;
                @new.Is4K = (vmedium.Kind == MediumKind.BD4K);
                if (!_series.TryGetValue(seriesGuid, out vseries))
                {
                    throw new System.ArgumentException("Series is required");
                }
                @new.Series = vseries.Guid;
                // RectifyProgram returns this same object here because its GUID is new; it also
                // rejects a program whose Series is Guid.Empty.
                @new = this.RectifyProgram(@new);
                // The Contains check keeps the medium's program list free of duplicate GUIDs.
                if (!vmedium.Programs.Contains(@new.Guid))
                {
                    vmedium.Programs.Add(@new.Guid);
                }
                if (notify)
                {
                    notifyGuid = @new.Guid;
                }
                // Series and medium are reaggregated before art compilation and the metadata
                // write, so the rewritten file includes the new program.
                this.AggregateSeries(vseries, null);
                this.AggregateMedium(vmedium, null);
                if (reCompile)
                {
                    // Art is compiled only when an art argument was given; CoverArtMD5s supplies
                    // the medium, program and series hashes for the compiled file.
                    CoverArtTool.CompileArt(vmedium.Location.ArtFile(), this.CoverArtMD5s(vmedium.Guid), artCache.VideoCoverArt, false);
                }
                this.UpdateMetadataFile(vmedium);
            }
            if (notifyGuid != Guid.Empty)
            {
                this.NotifyOnProgramChange(notifyGuid, MediaAction.Added);
            }
            // The series and medium Edited events follow the program Added event, all outside the
            // lock.
            if (notify)
            {
                this.NotifyOnSeriesChange(vseries.Guid, MediaAction.Edited);
            }
            if (notify)
            {
                this.NotifyOnMediumChange(vmedium.Guid, MediaAction.Edited);
            }

            return notifyGuid;
        }


        /// <summary>
        /// Applies each supplied argument to a stored program, moves it to another series on
        /// request, reaggregates the series and media involved, rewrites metadata and raises events
        /// after the lock. It also snapshots the distinct category, genre and participant names
        /// across all programs before and after the change and announces names that appeared in or
        /// vanished from the whole database. Example: if the only program with genre "Noir" is
        /// given genres ["Drama"] and Drama is used elsewhere, the only genre event is Noir
        /// Removed.
        /// </summary>
        protected void EditProgram(Guid guid, string artmd5, CoverArtCache artCache, DateTime? expires, bool? visible, bool? allowDelete, bool? allowRefresh, long? vdbid, string titleSort, string titleDisplay, string titleCutName, AspectRatio? discAspectRatio, AspectRatio? videoAspectRatio, AudienceRating? audienceRating, AudienceRating? audienceRatingUser, ReleaseDate releaseDate, int? runningTime, bool? threeD, double? season, double? episode, int? starRating, DateTime? lastPlayedOn, string studio, string plot, string plotSummary, string plotSummarySource, string review, bool? bonus, ZoomMode? zoomMode, int? zoomLevel, VBookmarkSet bookmarks, List<CategoryInSomething> categories, List<GenreInSomething> genres, List<ParticipantInSomething> participants, Guid? seriesGuid, bool notify)
        {
            Guid notifyGuid = Guid.Empty;
            Guid sourceSeriesGuid = Guid.Empty;
            Guid destinationSeriesGuid = Guid.Empty;
            Guid notifyMediumGuid = Guid.Empty;
            List<string> originalCategories = null;
            List<string> originalGenres = null;
            List<string> originalParticipants = null;
            List<string> editCategories = null;
            List<string> editGenres = null;
            List<string> editParticipants = null;
            lock (_locker)
            {
                VProgram vprogram;
                if (_programs.TryGetValue(guid, out vprogram))
                {
                    // The snapshots span every program, not only this one, because a name counts
                    // as present while any program carries it.
                    originalCategories = (from a in _programs
                                          from b in a.Value.Categories
                                          select b.Name).Distinct<string>().ToList<string>();
                    originalGenres = (from a in _programs
                                      from b in a.Value.Genres
                                      select b.Name).Distinct<string>().ToList<string>();
                    originalParticipants = (from a in _programs
                                            from b in a.Value.Participants
                                            select b.Part.Name).Distinct<string>().ToList<string>();
                    bool unused = false;
                    bool reCompile = false;
                    DateTime now = DateTime.Now;
                    // As in EditSeries, art is checked first, so an MD5 missing from the cache
                    // throws before any field of the program changes.
                    if (artmd5 != null && artCache != null)
                    {
                        if (string.IsNullOrWhiteSpace(artmd5))
                        {
                            vprogram.ArtMD5 = "";
                        }
                        else
                        {
                            if (artCache.GetVideoCover(artmd5) == null)
                            {
                                throw new System.ArgumentException("Art (md5) must exist in cache.");
                            }
                            vprogram.ArtMD5 = artmd5;
                        }
                        reCompile = true;
                        unused = true;
                    }
                    if (expires.HasValue)
                    {
                        vprogram.Expires = expires.Value;
                        unused = true;
                    }
                    if (visible.HasValue)
                    {
                        vprogram.Visible = visible.Value;
                        unused = true;
                    }
                    if (allowDelete.HasValue)
                    {
                        vprogram.AllowDelete = allowDelete.Value;
                        unused = true;
                    }
                    if (allowRefresh.HasValue)
                    {
                        vprogram.AllowRefresh = allowRefresh.Value;
                        unused = true;
                    }
                    if (vdbid.HasValue)
                    {
                        vprogram.VDBID = vdbid.Value;
                        unused = true;
                    }
                    // Sort and display titles change only when non-blank. TitleCutName, Studio,
                    // Plot, PlotSummary, PlotSummarySource and Review below change whenever the
                    // argument is non-null, so an empty string clears them and null leaves them
                    // alone.
                    if (!string.IsNullOrWhiteSpace(titleSort))
                    {
                        vprogram.TitleSort = titleSort;
                        unused = true;
                    }
                    if (!string.IsNullOrWhiteSpace(titleDisplay))
                    {
                        vprogram.TitleDisplay = titleDisplay;
                        unused = true;
                    }
                    if (titleCutName != null)
                    {
                        vprogram.TitleCutName = titleCutName;
                        unused = true;
                    }
                    if (discAspectRatio.HasValue)
                    {
                        vprogram.DiscAspectRatio = discAspectRatio.Value;
                        unused = true;
                    }
                    if (videoAspectRatio.HasValue)
                    {
                        vprogram.VideoAspectRatio = videoAspectRatio.Value;
                        unused = true;
                    }
                    if (audienceRating.HasValue)
                    {
                        vprogram.AudienceRating = audienceRating.Value;
                        unused = true;
                    }
                    if (audienceRatingUser.HasValue)
                    {
                        vprogram.AudienceRatingUser = audienceRatingUser.Value;
                        unused = true;
                    }
                    // A release date is applied only when it is non-null and IsValid reports true;
                    // otherwise the stored date stays.
                    if (releaseDate != null && releaseDate.IsValid())
                    {
                        vprogram.ReleaseDate = releaseDate;
                        unused = true;
                    }
                    // Numeric arguments treat negative values as absent: runningTime -1 leaves the
                    // running time as it is, while 0 sets it to 0. Season, episode, star rating
                    // and zoom level below follow the same rule.
                    if (runningTime.HasValue && runningTime.Value >= 0)
                    {
                        vprogram.RunningTime = runningTime.Value;
                        unused = true;
                    }
                    if (threeD.HasValue)
                    {
                        vprogram.ThreeD = threeD.Value;
                    }
                    unused = true;
                    if (season.HasValue && season.Value >= 0.0)
                    {
                        vprogram.Season = season.Value;
                        unused = true;
                    }
                    if (episode.HasValue && episode.Value >= 0.0)
                    {
                        vprogram.Episode = episode.Value;
                        unused = true;
                    }
                    if (starRating.HasValue && starRating.Value >= 0)
                    {
                        vprogram.StarRating = starRating.Value;
                        unused = true;
                    }
                    // When lastPlayedOn is supplied, now is replaced by the current Edited value,
                    // so the Edited assignment further down leaves Edited unchanged for the whole
                    // call, even when other fields change in the same call.
                    if (lastPlayedOn.HasValue && lastPlayedOn.Value >= DateTime.MinValue)
                    {
                        vprogram.LastPlayedOn = lastPlayedOn.Value;
                        unused = true;
                        now = vprogram.Edited;
                    }
                    if (studio != null)
                    {
                        vprogram.Studio = studio;
                        unused = true;
                    }
                    if (plot != null)
                    {
                        vprogram.Plot = plot;
                        unused = true;
                    }
                    if (plotSummary != null)
                    {
                        vprogram.PlotSummary = plotSummary;
                        unused = true;
                    }
                    if (plotSummarySource != null)
                    {
                        vprogram.PlotSummarySource = plotSummarySource;
                        unused = true;
                    }
                    if (review != null)
                    {
                        vprogram.Review = review;
                        unused = true;
                    }
                    if (bonus.HasValue)
                    {
                        vprogram.Bonus = bonus.Value;
                        unused = true;
                    }
                    if (zoomMode.HasValue)
                    {
                        vprogram.ZoomMode = zoomMode.Value;
                        unused = true;
                    }
                    if (zoomLevel.HasValue && zoomLevel.Value >= 0)
                    {
                        vprogram.ZoomLevel = zoomLevel.Value;
                        unused = true;
                    }
                    if (bookmarks != null)
                    {
                        vprogram.Bookmarks.Start = bookmarks.Start;
                        vprogram.Bookmarks.ClearList();
                        foreach (VBookmark current in bookmarks.List)
                        {
                            vprogram.Bookmarks.Add(current);
                        }
                        vprogram.Bookmarks.Rectify();
                        unused = true;
                    }
                    // Categories are rebuilt from scratch: the list is cleared, the magic
                    // categories for this program's MIME type and 3D and 4K flags are applied
                    // again, then the caller's names are added with rank 0 and rectified. Genres
                    // and participants below are rebuilt the same way without magic entries.
                    if (categories != null)
                    {
                        categories.Sort();
                        vprogram.Categories.Clear();
                        this.ApplyMagicCategories(vprogram);
                        foreach (CategoryInSomething current2 in categories)
                        {
                            vprogram.CategoryAdd(current2.Name, 0);
                        }
                        vprogram.CategoriesRectify();
                        unused = true;
                    }
                    if (genres != null)
                    {
                        genres.Sort();
                        vprogram.Genres.Clear();
                        foreach (GenreInSomething current3 in genres)
                        {
                            vprogram.GenreAdd(current3.Name, 0);
                        }
                        vprogram.GenresRectify();
                        unused = true;
                    }
                    if (participants != null)
                    {
                        participants.Sort();
                        vprogram.Participants.Clear();
                        foreach (ParticipantInSomething current4 in participants)
                        {
                            vprogram.ParticipantAdd(current4.Part.Name, current4.Kind, 0);
                        }
                        vprogram.ParticipantsRectify();
                        unused = true;
                    }
                    // The after-snapshots are taken here, once all name lists of this program have
                    // been rewritten.
                    editCategories = (from a in _programs
                                      from b in a.Value.Categories
                                      select b.Name).Distinct<string>().ToList<string>();
                    editGenres = (from a in _programs
                                  from b in a.Value.Genres
                                  select b.Name).Distinct<string>().ToList<string>();
                    editParticipants = (from a in _programs
                                        from b in a.Value.Participants
                                        select b.Part.Name).Distinct<string>().ToList<string>();
                    VSeries series = null;
                    // A series GUID that is not stored is ignored without error.
                    // destinationSeriesGuid receives the program's previous series here, before
                    // Series is overwritten.
                    if (seriesGuid.HasValue && _series.TryGetValue(seriesGuid.Value, out series))
                    {
                        destinationSeriesGuid = vprogram.Series;
                        vprogram.Series = series.Guid;
                        unused = true;
                    }
                    if (unused)
                    {
                        vprogram.Edited = now;
                        if (notify)
                        {
                            notifyGuid = vprogram.Guid;
                        }
                        // The program's current series is reaggregated and kept in
                        // sourceSeriesGuid for notification; the previous series held in
                        // destinationSeriesGuid is reaggregated next so that it no longer counts
                        // this program.
                        Guid seriesGuid2 = vprogram.Series;
                        series = null;
                        if (seriesGuid2 != Guid.Empty && _series.TryGetValue(seriesGuid2, out series))
                        {
                            this.AggregateSeries(series, null);
                            if (notify)
                            {
                                sourceSeriesGuid = series.Guid;
                            }
                        }
                        series = null;
                        if (destinationSeriesGuid != Guid.Empty && _series.TryGetValue(destinationSeriesGuid, out series))
                        {
                            this.AggregateSeries(series, null);
                            // Without notify the GUID is cleared so the event block after the lock
                            // skips it; sourceSeriesGuid is only filled when notify is true.
                            if (!notify)
                            {
                                destinationSeriesGuid = Guid.Empty;
                            }
                        }
                        // Every medium listing this program is reaggregated and rewritten, with
                        // its art recompiled when art changed; notifyMediumGuid ends up with the
                        // GUID of the last medium visited.
                        foreach (VMedium current5 in (from a in _mediums.Values
                                                      where a.Programs.Contains(vprogram.Guid)
                                                      select a).ToList<VMedium>())
                        {
                            this.AggregateMedium(current5, null);
                            if (reCompile)
                            {
                                CoverArtTool.CompileArt(current5.Location.ArtFile(), this.CoverArtMD5s(current5.Guid), artCache.VideoCoverArt, false);
                            }
                            this.UpdateMetadataFile(current5);
                            if (notify)
                            {
                                notifyMediumGuid = current5.Guid;
                            }
                        }
                    }
                }
            }
            if (notifyGuid != Guid.Empty)
            {
                this.NotifyOnProgramChange(notifyGuid, MediaAction.Edited);
            }
            if (sourceSeriesGuid != Guid.Empty)
            {
                this.NotifyOnSeriesChange(sourceSeriesGuid, MediaAction.Edited);
            }
            if (destinationSeriesGuid != Guid.Empty)
            {
                this.NotifyOnSeriesChange(destinationSeriesGuid, MediaAction.Edited);
            }
            if (notifyMediumGuid != Guid.Empty)
            {
                this.NotifyOnMediumChange(notifyMediumGuid, MediaAction.Edited);
            }
            // Both name lists stay null when the program was not found, so no name events are
            // raised in that case.
            if (originalCategories == null || editCategories == null)
            {
                return;
            }
            // Except yields names in the first list that are missing from the second: after minus
            // before gives names new to the database, and before minus after gives names that no
            // program carries any more.
            foreach (string current6 in editCategories.Except(originalCategories))
            {
                this.NotifyOnCategoryChange(current6, MediaAction.Added);
            }
            foreach (string current7 in originalCategories.Except(editCategories))
            {
                this.NotifyOnCategoryChange(current7, MediaAction.Removed);
            }
            foreach (string current8 in editGenres.Except(originalGenres))
            {
                this.NotifyOnGenreChange(current8, MediaAction.Added);
            }
            foreach (string current9 in originalGenres.Except(editGenres))
            {
                this.NotifyOnGenreChange(current9, MediaAction.Removed);
            }
            foreach (string current10 in editParticipants.Except(originalParticipants))
            {
                this.NotifyOnParticipantChange(current10, MediaAction.Added);
            }
            foreach (string current11 in originalParticipants.Except(editParticipants))
            {
                this.NotifyOnParticipantChange(current11, MediaAction.Removed);
            }
        }


        /// <summary>
        /// Runs EditProgram for each GUID with the same arguments, each call under its own lock and
        /// with its own notifications; a null list does nothing. Shared list arguments such as
        /// categories are sorted in place during the first call.
        /// </summary>
        public void EditPrograms(List<Guid> guids, string artmd5, CoverArtCache artCache, DateTime? expires, bool? visible, bool? allowDelete, bool? allowRefresh, long? vdbid, string titleSort, string titleDisplay, string titleCutName, AspectRatio? discAspectRatio, AspectRatio? videoAspectRatio, AudienceRating? audienceRating, AudienceRating? audienceRatingUser, ReleaseDate releaseDate, int? runningTime, bool? threeD, double? season, double? episode, int? starRating, DateTime? lastPlayedOn, string studio, string plot, string plotSummary, string plotSummarySource, string review, bool? bonus, ZoomMode? zoomMode, int? zoomLevel, VBookmarkSet bookmarks, List<CategoryInSomething> categories, List<GenreInSomething> genres, List<ParticipantInSomething> participants, Guid? seriesGuid, bool notify)
        {
            if (guids == null)
            {
                return;
            }
            foreach (Guid current in guids)
            {
                this.EditProgram(current, artmd5, artCache, expires, visible, allowDelete, allowRefresh, vdbid, titleSort, titleDisplay, titleCutName, discAspectRatio, videoAspectRatio, audienceRating, audienceRatingUser, releaseDate, runningTime, threeD, season, episode, starRating, lastPlayedOn, studio, plot, plotSummary, plotSummarySource, review, bonus, zoomMode, zoomLevel, bookmarks, categories, genres, participants, seriesGuid, notify);
            }
        }


        /// <summary>
        /// Removes one program. A series left with no programs is removed too. A disc left with no
        /// programs has its media deleted from storage and is removed. Other discs are reaggregated
        /// and their metadata rewritten. Programs with AllowDelete false, and the last program of a
        /// disc with AllowDelete false, are only logged. Events fire after the lock is released, in
        /// the order program, series, then disc.
        /// </summary>
        public void DeleteProgram(Guid guid, bool notify)
        {
            Guid notifyProgramGuid = Guid.Empty;
            List<Guid> notifySeriesEditGuids = new List<Guid>();
            List<Guid> notifySeriesDeleteGuids = new List<Guid>();
            List<Guid> notifyMediumEditGuids = new List<Guid>();
            List<Guid> notifyMediumDeleteGuids = new List<Guid>();
            lock (_locker)
            {
                VProgram vprogram;
                if (_programs.TryGetValue(guid, out vprogram))
                {
                    // These early returns happen before anything is removed or collected, so no
                    // event fires.
                    if (!vprogram.AllowDelete)
                    {
                        this.Log("Deletion of Program (" + vprogram.Guid.ToString() + ") is disallowed.", LogLevel.Warning);
                        return;
                    }
                    // The last program of a disc with AllowDelete false stays, so the disc keeps
                    // its files, as in DeleteMedium.
                    VMedium protectedMedium = _mediums.Values.FirstOrDefault(a => !a.AllowDelete && a.Programs.Count == 1 && a.Programs.Contains(guid));
                    if (protectedMedium != null)
                    {
                        this.Log("Deletion of Medium (" + protectedMedium.Guid.ToString() + ") is disallowed.", LogLevel.Warning);
                        return;
                    }
                    this._programs.Remove(guid);
                    if (notify)
                    {
                        notifyProgramGuid = vprogram.Guid;
                    }
                    // Look for the Series, remove if there's no Programs left for it.
                    Guid seriesGuid = vprogram.Series;
                    if (seriesGuid != Guid.Empty)
                    {
                        VSeries vseries = null;
                        if (this._series.TryGetValue(seriesGuid, out vseries))
                        {
                            // FirstOrDefault stops at the first remaining program of this series;
                            // null means the deleted program was its last one.
                            VProgram row = (from a in this._programs.Values
                                            where a.Series == seriesGuid
                                            select a).FirstOrDefault<VProgram>();
                            if (row == null)
                            {
                                // No Programs left for this Series, remove it.
                                this._series.Remove(seriesGuid);
                                this.RemoveSeriesTitle(vseries);
                                if (notify)
                                {
                                    notifySeriesDeleteGuids.Add(vseries.Guid);
                                }
                            }
                            else
                            {
                                this.AggregateSeries(vseries, null);
                                if (notify)
                                {
                                    notifySeriesEditGuids.Add(vseries.Guid);
                                }
                            }
                        }
                    }
                    // Look to Mediums for a matching Program, remove.
                    foreach (VMedium vmedium in (from a in (from a in _mediums
                                                            where a.Value.Programs.Contains(guid)
                                                            select a.Value).ToList<VMedium>().Distinct<VMedium>()
                                                 select a).ToList<VMedium>())
                    {
                        // The media are copied into a list before the loop because the loop
                        // removes entries from _mediums; Distinct drops any repeated reference.
                        vmedium.Programs.Remove(guid);
                        // A medium left empty has its stored media deleted through
                        // StorageSystem.DeleteMedia, leaves the map and has its size subtracted
                        // from the total. A medium that keeps other programs is reaggregated and
                        // its metadata file rewritten instead.
                        if (vmedium.Programs.Count <= 0)
                        {
                            // No Programs left for this Medium.
                            StorageSystem.DeleteMedia(vmedium.Location, new LogMethod(Log));
                            this._mediums.Remove(vmedium.Guid);
                            this.DecreaseTotalBytes(vmedium.FileSizeInBytes);
                            if (notify)
                            {
                                notifyMediumDeleteGuids.Add(vmedium.Guid);
                            }
                        }
                        else
                        {
                            // There are other Programs for this Medium.
                            this.AggregateMedium(vmedium, null);
                            this.UpdateMetadataFile(vmedium);
                            if (notify)
                            {
                                notifyMediumEditGuids.Add(vmedium.Guid);
                            }
                        }
                    }
                }
            }
            if (notifyProgramGuid != Guid.Empty)
            {
                this.NotifyOnProgramChange(notifyProgramGuid, MediaAction.Removed);
            }
            foreach (Guid current in notifySeriesEditGuids)
            {
                this.NotifyOnSeriesChange(current, MediaAction.Edited);
            }
            foreach (Guid current2 in notifySeriesDeleteGuids)
            {
                this.NotifyOnSeriesChange(current2, MediaAction.Removed);
            }
            foreach (Guid current3 in notifyMediumEditGuids)
            {
                this.NotifyOnMediumChange(current3, MediaAction.Edited);
            }
            foreach (Guid current4 in notifyMediumDeleteGuids)
            {
                this.NotifyOnMediumChange(current4, MediaAction.Removed);
            }
        }


        /// <summary>
        /// Creates a series from the program's own data and moves the program into it: TitleSort
        /// becomes the series title, PlotSummary its description, the program's art its art, and
        /// the series allows delete but not refresh and has VDBID 0. Because AddSeries merges by
        /// title key, a program whose TitleSort matches a stored series joins that series instead.
        /// An unknown program GUID does nothing.
        /// </summary>
        public void ExpandProgramToSeries(Guid guid, CoverArtCache artCache, bool notify)
        {
            lock (_locker)
            {
                VProgram vprogram;
                if (_programs.TryGetValue(guid, out vprogram))
                {
                    // RectifySeries inside AddSeries throws ArgumentNullException when TitleSort
                    // is null or empty.
                    VSeries vseries = this.AddSeries(vprogram.ArtMD5, artCache, true, false, 0L, vprogram.TitleSort, vprogram.TitleDisplay, vprogram.PlotSummary, vprogram.PlotSummarySource, notify);
                    if (vseries != null)
                    {
                        // Only the series GUID and notify are set in this call; artmd5 is null, so
                        // the art branch and recompilation are skipped and every other field keeps
                        // its value.
                        this.EditProgram(vprogram.Guid, null, artCache, default(DateTime?), default(bool?), default(bool?), default(bool?), default(long?), null, null, null, default(AspectRatio?), default(AspectRatio?), default(AudienceRating?), default(AudienceRating?), null, default(int?), default(bool?), default(double?), default(double?), default(int?), default(DateTime?), null, null, null, null, null, default(bool?), default(ZoomMode?), default(int?), null, null, null, null, new Guid?(vseries.Guid), notify);
                    }
                }
            }
        }


        /// <summary>
        /// Runs ExpandProgramToSeries for each GUID; a null list does nothing.
        /// </summary>
        public void ExpandProgramsToSeries(List<Guid> guids, CoverArtCache artCache, bool notify)
        {
            if (guids == null)
            {
                return;
            }
            foreach (Guid current in guids)
            {
                this.ExpandProgramToSeries(current, artCache, notify);
            }
        }


        /// <summary>
        /// A null or invalid bookmark is ignored. With start true the bookmark becomes the start
        /// point and the list of other bookmarks is cleared; otherwise it is appended. Edited is
        /// stamped, every medium listing the program is reaggregated and rewritten, and events are
        /// raised after the lock.
        /// </summary>
        public void AddBookmarkToProgram(Guid guid, VBookmark bookmark, bool start, bool notify)
        {
            if (bookmark == null)
            {
                return;
            }
            if (!bookmark.IsValid())
            {
                return;
            }
            Guid notifyProgramGuid = Guid.Empty;
            Guid notifyMediumGuid = Guid.Empty;
            lock (_locker)
            {
                VProgram vprogram;
                if (_programs.TryGetValue(guid, out vprogram))
                {
                    if (start)
                    {
                        vprogram.Bookmarks.Start = bookmark;
                        vprogram.Bookmarks.ClearList();
                    }
                    else
                    {
                        vprogram.Bookmarks.Add(bookmark);
                    }
                    vprogram.Edited = DateTime.Now;
                    if (notify)
                    {
                        notifyProgramGuid = vprogram.Guid;
                    }
                    foreach (VMedium vmedium in (from a in _mediums.Values
                                                 where a.Programs.Contains(vprogram.Guid)
                                                 select a).ToList<VMedium>())
                    {
                        this.AggregateMedium(vmedium, null);
                        this.UpdateMetadataFile(vmedium);
                        if (notify)
                        {
                            notifyMediumGuid = vmedium.Guid;
                        }
                    }
                }
            }
            if (notifyProgramGuid != Guid.Empty)
            {
                this.NotifyOnProgramChange(notifyProgramGuid, MediaAction.Edited);
            }
            if (notifyMediumGuid != Guid.Empty)
            {
                this.NotifyOnMediumChange(notifyMediumGuid, MediaAction.Edited);
            }
        }


        /// <summary>
        /// Guid.Empty as the bookmark ID returns at once. For a known program, Edited is stamped
        /// and the metadata rewritten whether or not a bookmark with this ID existed, since the
        /// result of Remove is not checked.
        /// </summary>
        public void RemoveBookmarkFromProgram(Guid guid, Guid bookmarkId, bool notify)
        {
            if (bookmarkId.Equals(Guid.Empty))
            {
                return;
            }
            Guid notifyProgramGuid = Guid.Empty;
            Guid notifyMediumGuid = Guid.Empty;
            lock (_locker)
            {
                VProgram vprogram;
                if (_programs.TryGetValue(guid, out vprogram))
                {
                    vprogram.Bookmarks.Remove(bookmarkId);
                    vprogram.Edited = DateTime.Now;
                    if (notify)
                    {
                        notifyProgramGuid = vprogram.Guid;
                    }
                    foreach (VMedium vmedium in (from a in _mediums.Values
                                                 where a.Programs.Contains(vprogram.Guid)
                                                 select a).ToList<VMedium>())
                    {
                        this.AggregateMedium(vmedium, null);
                        this.UpdateMetadataFile(vmedium);
                        if (notify)
                        {
                            notifyMediumGuid = vmedium.Guid;
                        }
                    }
                }
            }
            if (notifyProgramGuid != Guid.Empty)
            {
                this.NotifyOnProgramChange(notifyProgramGuid, MediaAction.Edited);
            }
            if (notifyMediumGuid != Guid.Empty)
            {
                this.NotifyOnMediumChange(notifyMediumGuid, MediaAction.Edited);
            }
        }


        /// <summary>
        /// Calls ClearList on the program's bookmarks, then stamps Edited, reaggregates and
        /// rewrites every medium listing the program, and raises events after the lock. An unknown
        /// program GUID does nothing.
        /// </summary>
        public void ClearBookmarksOnProgram(Guid guid, bool notify)
        {
            Guid notifyProgramGuid = Guid.Empty;
            Guid notifyMediumGuid = Guid.Empty;
            lock (_locker)
            {
                VProgram vprogram;
                if (_programs.TryGetValue(guid, out vprogram))
                {
                    vprogram.Bookmarks.ClearList();
                    vprogram.Edited = DateTime.Now;
                    if (notify)
                    {
                        notifyProgramGuid = vprogram.Guid;
                    }
                    foreach (VMedium vmedium in (from a in _mediums.Values
                                                 where a.Programs.Contains(vprogram.Guid)
                                                 select a).ToList<VMedium>())
                    {
                        this.AggregateMedium(vmedium, null);
                        this.UpdateMetadataFile(vmedium);
                        if (notify)
                        {
                            notifyMediumGuid = vmedium.Guid;
                        }
                    }
                }
            }
            if (notifyProgramGuid != Guid.Empty)
            {
                this.NotifyOnProgramChange(notifyProgramGuid, MediaAction.Edited);
            }
            if (notifyMediumGuid != Guid.Empty)
            {
                this.NotifyOnMediumChange(notifyMediumGuid, MediaAction.Edited);
            }
        }



        // apply the dvd, bluray, 4k, and 3d categories to a program object

        private void ApplyMagicCategories(VProgram program)
        {
            // DVD and Bluray categories are only ever added here, from the MIME type. The 3D and
            // 4K branches also remove a magic category when their flag is false, so those follow
            // the flags in both directions.
            if (program == null)
            {
                return;
            }

            // program is a DVD
            if (MIMETypes.IsDVD(program.MimeType))
            {
                program.CategoryAdd(MagicCategoryHelper.ToString(MagicCategory.DVD), 0);
            }

            // program is BluRay
            if (MIMETypes.IsBluray(program.MimeType))
            {
                program.CategoryAdd(MagicCategoryHelper.ToString(MagicCategory.Bluray), 0);
            }

            // program is 3D
            if (program.ThreeD)
            {
                program.CategoryAdd("3D", 0);
            }
            else
            {
                program.CategoryRemove(MagicCategoryHelper.ToString(MagicCategory.ThreeD));
            }

            // program is 4K
            if (program.Is4K)
            {
                program.CategoryAdd(MagicCategoryHelper.ToString(MagicCategory.Bluray4K), 0);
            }
            else
            {
                program.CategoryRemove(MagicCategoryHelper.ToString(MagicCategory.Bluray4K));
            }
        }


        /// <summary>
        /// Reads one metadata file into the database and raises events for whatever is new:
        /// category, genre and participant names, the medium, its programs and their series. GUIDs
        /// and names are snapshotted under the lock, ReadMedium runs without holding it because
        /// each Rectify call locks by itself, the art cache is populated, and the state is
        /// compared. Any exception from reading is logged and turns into false. Importing the same
        /// file twice raises nothing the second time, since every GUID and title key is already
        /// stored.
        /// </summary>
        public bool ImportMedium(FileInfo metadata, MediaLocation loc)
        {
            if (metadata == null)
            {
                throw new System.ArgumentNullException("metadata");
            }
            if (loc == null)
            {
                throw new System.ArgumentNullException("loc");
            }

            List<Guid> originalMediumsGuids = null;
            List<Guid> originalProgramsGuids = null;
            List<Guid> originalSeriesGuids = null;
            List<string> originalCategories = null;
            List<string> originalGenres = null;
            List<string> originalParticipants = null;
            List<Guid> addingMediumProgramSeriesGuids = new List<Guid>();
            lock (_locker)
            {
                originalMediumsGuids = _mediums.Keys.ToList<Guid>();
                originalProgramsGuids = _programs.Keys.ToList<Guid>();
                originalSeriesGuids = _series.Keys.ToList<Guid>();
                originalCategories = (from a in _programs
                                      from b in a.Value.Categories
                                      select b.Name).Distinct<string>().ToList<string>();
                originalGenres = (from a in _programs
                                  from b in a.Value.Genres
                                  select b.Name).Distinct<string>().ToList<string>();
                originalParticipants = (from a in _programs
                                        from b in a.Value.Participants
                                        select b.Part.Name).Distinct<string>().ToList<string>();
            }
            try
            {
                var medium = this.ReadMedium(metadata, loc);
                try
                {
                    // The art cache is filled from the medium's compiled art file and the hashes
                    // CoverArtMD5s reports for it; a failure here is only logged and the import
                    // continues.
                    ServerCore.GetInstance(null, null).CoverArtCache.EnsureCacheIsPopulated(medium.Location.ArtFile(), this.CoverArtMD5s(medium.Guid), MediaKind.Video);
                }
                catch (Exception ex)
                {
                    this.Log("Unable to ensure art cache for VMedium " + medium.Title + " (" + medium.Guid.ToString() + "). Error: " + ex.Message, LogLevel.Warning);
                }
                List<string> editCategories;
                List<string> editGenres;
                List<string> editParticipants;
                lock (_locker)
                {
                    editCategories = (from a in _programs
                                      from b in a.Value.Categories
                                      select b.Name).Distinct<string>().ToList<string>();
                    editGenres = (from a in _programs
                                  from b in a.Value.Genres
                                  select b.Name).Distinct<string>().ToList<string>();
                    editParticipants = (from a in _programs
                                        from b in a.Value.Participants
                                        select b.Part.Name).Distinct<string>().ToList<string>();
                }
                foreach (string current in editCategories.Except(originalCategories))
                {
                    this.NotifyOnCategoryChange(current, MediaAction.Added);
                }
                foreach (string current2 in originalCategories.Except(editCategories))
                {
                    this.NotifyOnCategoryChange(current2, MediaAction.Removed);
                }
                foreach (string current3 in editGenres.Except(originalGenres))
                {
                    this.NotifyOnGenreChange(current3, MediaAction.Added);
                }
                foreach (string current4 in originalGenres.Except(editGenres))
                {
                    this.NotifyOnGenreChange(current4, MediaAction.Removed);
                }
                foreach (string current5 in editParticipants.Except(originalParticipants))
                {
                    this.NotifyOnParticipantChange(current5, MediaAction.Added);
                }
                foreach (string current6 in originalParticipants.Except(editParticipants))
                {
                    this.NotifyOnParticipantChange(current6, MediaAction.Removed);
                }
                if (!originalMediumsGuids.Contains(medium.Guid))
                {
                    this.NotifyOnMediumChange(medium.Guid, MediaAction.Added);
                }
                // medium is the instance returned by RectifyMedium, that is, the stored medium, so
                // its program list is the one held in the database.
                foreach (Guid current8 in medium.Programs)
                {
                    if (!originalProgramsGuids.Contains(current8))
                    {
                        this.NotifyOnProgramChange(current8, MediaAction.Added);
                    }
                    lock (_locker)
                    {
                        if (_programs.ContainsKey(current8))
                        {
                            // The list can hold one series GUID per program of the medium, and the
                            // loop below announces each entry that was not present before.
                            addingMediumProgramSeriesGuids.Add(_programs[current8].Series);
                        }
                    }
                }
                foreach (Guid current10 in addingMediumProgramSeriesGuids)
                {
                    if (!originalSeriesGuids.Contains(current10))
                    {
                        this.NotifyOnSeriesChange(current10, MediaAction.Added);
                    }
                }
                
                return true;
            }
            catch (Exception ex2)
            {
                // The exception is logged at Error level and not rethrown; the caller only sees
                // false.
                this.Log("Unable to read Video Medium metadata (" + metadata.FullName + "). Error: " + ex2.Message, LogLevel.Error);
            }
            return false;
        }


        /// <summary>
        /// Same pattern as EditSeries for a medium's own fields. Title, display title and region
        /// IDs change only when non-blank, while discSide accepts an empty string. When anything
        /// changed, Edited is stamped, the art is recompiled if art was given, the metadata file is
        /// rewritten, and Edited is raised after the lock.
        /// </summary>
        protected void EditMedium(Guid guid, string artmd5, CoverArtCache artCache, bool? allowDelete, bool? allowRefresh, long? vdbid, string title, string titleDisplay, MediumKind? kind, string regionIDs, int? discNumber, string discSide, int? discCount, bool notify)
        {
            Guid notifyGuid = Guid.Empty;
            lock (_locker)
            {
                VMedium vmedium;
                if (_mediums.TryGetValue(guid, out vmedium))
                {
                    bool unused = false;
                    bool reCompile = false;
                    if (artmd5 != null && artCache != null)
                    {
                        if (string.IsNullOrWhiteSpace(artmd5))
                        {
                            vmedium.ArtMD5 = "";
                        }
                        else
                        {
                            if (artCache.GetVideoCover(artmd5) == null)
                            {
                                throw new System.ArgumentException("Art (md5) must exist in cache.");
                            }
                            vmedium.ArtMD5 = artmd5;
                        }
                        reCompile = true;
                        unused = true;
                    }
                    if (allowDelete.HasValue)
                    {
                        vmedium.AllowDelete = allowDelete.Value;
                        unused = true;
                    }
                    if (allowRefresh.HasValue)
                    {
                        vmedium.AllowRefresh = allowRefresh.Value;
                        unused = true;
                    }
                    if (vdbid.HasValue)
                    {
                        vmedium.VDBID = vdbid.Value;
                        unused = true;
                    }
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        vmedium.Title = title;
                        unused = true;
                    }
                    if (!string.IsNullOrWhiteSpace(titleDisplay))
                    {
                        vmedium.TitleDisplay = titleDisplay;
                        unused = true;
                    }
                    if (kind.HasValue)
                    {
                        vmedium.Kind = kind.Value;
                        unused = true;
                    }
                    if (!string.IsNullOrWhiteSpace(regionIDs))
                    {
                        vmedium.RegionIDs = regionIDs;
                        unused = true;
                    }
                    if (discNumber.HasValue)
                    {
                        vmedium.DiscNumber = discNumber.Value;
                        unused = true;
                    }
                    if (discSide != null)
                    {
                        vmedium.DiscSide = discSide;
                        unused = true;
                    }
                    if (discCount.HasValue)
                    {
                        vmedium.DiscCount = discCount.Value;
                        unused = true;
                    }
                    if (unused)
                    {
                        vmedium.Edited = DateTime.Now;
                        if (reCompile)
                        {
                            CoverArtTool.CompileArt(vmedium.Location.ArtFile(), this.CoverArtMD5s(vmedium.Guid), artCache.VideoCoverArt, false);
                        }
                        this.UpdateMetadataFile(vmedium);
                        if (notify)
                        {
                            notifyGuid = vmedium.Guid;
                        }
                    }
                }
            }
            if (notifyGuid != Guid.Empty)
            {
                this.NotifyOnMediumChange(notifyGuid, MediaAction.Edited);
            }
        }


        /// <summary>
        /// Runs EditMedium for each GUID with the same arguments; a null list does nothing.
        /// </summary>
        public void EditMediums(List<Guid> guids, string artmd5, CoverArtCache artCache, bool? allowDelete, bool? allowRefresh, long? vdbid, string title, string titleDisplay, MediumKind? kind, string regionIDs, int? discNumber, string discSide, int? discCount, bool notify)
        {
            if (guids == null)
            {
                return;
            }
            foreach (Guid current in guids)
            {
                this.EditMedium(current, artmd5, artCache, allowDelete, allowRefresh, vdbid, title, titleDisplay, kind, regionIDs, discNumber, discSide, discCount, notify);
            }
        }


        /// <summary>
        /// Takes a medium and all of its programs out of the maps without touching files, then
        /// removes each series that no longer has any program. Only the medium's AllowDelete is
        /// checked, not the programs'. Example: a medium with P1 and P2 in series S, where S also
        /// has P3 on another medium, loses P1 and P2 while S stays because P3 remains. Events
        /// follow this method's lock block in the order medium, programs, series.
        /// </summary>
        private void RemoveMedium(Guid guid, bool notify)
        {
            Guid notifyMediumGuid = Guid.Empty;
            List<Guid> notifyProgramGuids = new List<Guid>();
            List<Guid> notifySeriesGuids = new List<Guid>();
            lock (_locker)
            {
                VMedium vmedium;
                if (_mediums.TryGetValue(guid, out vmedium))
                {
                    if (!vmedium.AllowDelete)
                    {
                        this.Log("Removal of Medium (" + vmedium.Guid.ToString() + ") is disallowed.", LogLevel.Warning);
                        return;
                    }
                    this.DecreaseTotalBytes(vmedium.FileSizeInBytes);
                    this._mediums.Remove(guid);
                    if (notify)
                    {
                        notifyMediumGuid = vmedium.Guid;
                    }
                    // Used as a set of distinct series GUIDs; each key is stored with itself as
                    // the value.
                    Dictionary<Guid, Guid> newTempSeriesGuids = new Dictionary<Guid, Guid>();
                    foreach (Guid current in vmedium.Programs)
                    {
                        VProgram vprogram = null;
                        if (this._programs.TryGetValue(current, out vprogram))
                        {
                            this._programs.Remove(current);
                            if (notify)
                            {
                                notifyProgramGuids.Add(vprogram.Guid);
                            }
                            if (vprogram.Series != Guid.Empty && !newTempSeriesGuids.ContainsKey(vprogram.Series))
                            {
                                newTempSeriesGuids.Add(vprogram.Series, vprogram.Series);
                            }
                        }
                    }
                    var tempSeriesGuids = newTempSeriesGuids.Keys.ToList();
                    // Walks backwards so RemoveAt does not shift entries that are still to be
                    // checked; a series that still has a program is dropped from the removal list.
                    for (int i = tempSeriesGuids.Count - 1; i >= 0; i--)
                    {
                        if ((from a in this._programs.Values
                             where a.Series == tempSeriesGuids[i]
                             select a).FirstOrDefault<VProgram>() != null)
                        {
                            tempSeriesGuids.RemoveAt(i);
                        }
                    }
                    foreach (Guid current2 in tempSeriesGuids)
                    {
                        VSeries vseries = null;
                        if (this._series.TryGetValue(current2, out vseries))
                        {
                            this._series.Remove(current2);
                            this.RemoveSeriesTitle(vseries);
                            if (notify)
                            {
                                notifySeriesGuids.Add(current2);
                            }
                        }
                    }
                }
            }
            if (notifyMediumGuid != Guid.Empty)
            {
                this.NotifyOnMediumChange(notifyMediumGuid, MediaAction.Removed);
            }
            foreach (Guid current3 in notifyProgramGuids)
            {
                this.NotifyOnProgramChange(current3, MediaAction.Removed);
            }
            foreach (Guid current4 in notifySeriesGuids)
            {
                this.NotifyOnSeriesChange(current4, MediaAction.Removed);
            }
        }


        /// <summary>
        /// Deletes the medium's stored media through StorageSystem.DeleteMedia and then drops it
        /// and its programs through RemoveMedium. AllowDelete is checked before the files are
        /// touched, so a protected medium keeps both its files and its entries.
        /// </summary>
        public void DeleteMedium(Guid guid, bool notify)
        {
            lock (_locker)
            {
                VMedium vmedium;
                if (_mediums.TryGetValue(guid, out vmedium))
                {
                    if (!vmedium.AllowDelete)
                    {
                        this.Log("Deletion of Medium (" + vmedium.Guid.ToString() + ") is disallowed.", LogLevel.Warning);
                        return;
                    }
                    StorageSystem.DeleteMedia(vmedium.Location, new LogMethod(Log));
                    // RemoveMedium runs inside this lock, so its events are raised while _locker
                    // is still held by this thread.
                    this.RemoveMedium(guid, notify);
                }
            }
        }


        /// <summary>
        /// Decides whether refreshed series data describes the stored series: it does when both
        /// share the same positive VDBID or when the titles match case-insensitively. Then the
        /// stored series is edited, if AllowRefresh permits, and its GUID returned; otherwise a
        /// series is added. Examples: VDBID 42 on both refreshes; VDBID 0 with "Lost" and "LOST"
        /// refreshes; "Lost" with VDBID 0 against "Lost (2004)" with VDBID 7 adds one. Null means
        /// the refresh was refused.
        /// </summary>
        public Guid? UpdateSeries(VSeries originalSeries, VSeries updatedSeries, CoverArtCache artCache)
        {
            if (originalSeries == null)
            {
                throw new System.ArgumentNullException("originalSeries");
            }
            if (updatedSeries == null)
            {
                throw new System.ArgumentNullException("updatedSeries");
            }
            if (artCache == null)
            {
                throw new System.ArgumentNullException("artCache");
            }
            if ((originalSeries.VDBID == updatedSeries.VDBID && originalSeries.VDBID > 0) || originalSeries.Title.Equals(updatedSeries.Title, StringComparison.OrdinalIgnoreCase))
            {
                if (!originalSeries.AllowRefresh)
                {
                    this.Log("Series (" + originalSeries.Guid.ToString() + ") refresh is not permitted.", LogLevel.Warning);
                    return default(Guid?);
                }
                // allowDelete and allowRefresh are passed as null, so the stored flags stay; VDBID
                // is overwritten with the refreshed value even when that is 0, and notify is true.
                this.EditSeries(originalSeries.Guid, updatedSeries.ArtMD5, artCache, default(bool?), default(bool?), new long?(updatedSeries.VDBID), updatedSeries.Title, updatedSeries.TitleDisplay, updatedSeries.Description, updatedSeries.DescriptionSource, true);
                return new Guid?(originalSeries.Guid);
            }
            else
            {
                // AddSeries merges by title key, so when another stored series already has the
                // refreshed title, that series' GUID is returned instead of a new one.
                originalSeries = this.AddSeries(updatedSeries.ArtMD5, artCache, true, true, updatedSeries.VDBID, updatedSeries.Title, updatedSeries.TitleDisplay, updatedSeries.Description, updatedSeries.DescriptionSource, true);
                if (originalSeries != null)
                {
                    return new Guid?(originalSeries.Guid);
                }
            }
            return default(Guid?);
        }


        /// <summary>
        /// Refreshes one stored program from the bundle entry with the same VDBID. Programs with
        /// AllowRefresh false are skipped silently, and a program without a match in the bundle is
        /// logged. Its series is refreshed or replaced through UpdateSeries, bookmarks are taken
        /// from the bundle only when the program has no start bookmark, and EditProgram applies the
        /// rest with notify on. Expiry, visibility, the delete and refresh flags, user rating,
        /// stars, zoom and categories keep their stored values because those arguments are null.
        /// </summary>
        public void UpdateProgramFromBundle(Guid programGuid, VMediumBundle mediumBundle, CoverArtCache artCache)
        {
            if (programGuid.Equals(Guid.Empty))
            {
                throw new System.ArgumentNullException("programGuid");
            }
            if (mediumBundle == null)
            {
                throw new System.ArgumentNullException("mediumBundle");
            }
            if (mediumBundle.Programs == null)
            {
                throw new System.ArgumentNullException("mediumBundle.Programs");
            }
            if (mediumBundle.Programs.Count <= 0)
            {
                throw new System.ArgumentException("mediumBundle.Programs missing");
            }
            if (artCache == null)
            {
                throw new System.ArgumentNullException("artCache");
            }
            // GetProgram returns a DeepClone result that is only read here; the change itself goes
            // through EditProgram by GUID.
            VProgram originalProgram = this.GetProgram(programGuid);
            if (originalProgram == null)
            {
                throw new System.ArgumentException("programGuid invalid");
            }
            if (!originalProgram.AllowRefresh)
            {
                return;
            }
            VProgram updatedProgram = mediumBundle.FindProgramByVdbId(originalProgram.VDBID);
            if (updatedProgram == null)
            {
                this.Log("Program (" + originalProgram.Guid.ToString() + ") refresh impossible.", LogLevel.Warning);
                return;
            }
            Guid? seriesGuid = default(Guid?);
            VSeries updatedSeries = mediumBundle.FindSeriesByGuid(updatedProgram.Series);
            if (updatedSeries != null)
            {
                VSeries originalSeries = this.GetSeries(originalProgram.Series);
                if (originalSeries != null)
                {
                    seriesGuid = this.UpdateSeries(originalSeries, updatedSeries, artCache);
                }
            }
            VBookmarkSet bookmarkSet = null;
            if (originalProgram.Bookmarks.Start == null)
            {
                bookmarkSet = updatedProgram.Bookmarks;
            }
            // Comparing the nullable with Guid.Empty is true only when it holds an empty GUID; a
            // null seriesGuid already leaves the series unchanged.
            if (seriesGuid == Guid.Empty)
            {
                seriesGuid = default(Guid?);
            }
            // LastPlayedOn from the bundle is passed as a value, so under EditProgram's
            // lastPlayedOn rule the program's Edited stamp keeps its previous value.
            this.EditProgram(programGuid, updatedProgram.ArtMD5, artCache, default(DateTime?), default(bool?), default(bool?), default(bool?), new System.Nullable<long>(updatedProgram.VDBID), updatedProgram.TitleSort, updatedProgram.TitleDisplay, updatedProgram.TitleCutName, new System.Nullable<AspectRatio>(updatedProgram.DiscAspectRatio), new System.Nullable<AspectRatio>(updatedProgram.VideoAspectRatio), new System.Nullable<AudienceRating>(updatedProgram.AudienceRating), default(AudienceRating?), updatedProgram.ReleaseDate, new System.Nullable<int>(updatedProgram.RunningTime), new System.Nullable<bool>(updatedProgram.ThreeD), new System.Nullable<double>(updatedProgram.Season), new System.Nullable<double>(updatedProgram.Episode), default(int?), new DateTime?(updatedProgram.LastPlayedOn), updatedProgram.Studio, updatedProgram.Plot, updatedProgram.PlotSummary, updatedProgram.PlotSummarySource, updatedProgram.Review, new System.Nullable<bool>(updatedProgram.Bonus), default(ZoomMode?), default(int?), bookmarkSet, null, updatedProgram.Genres, updatedProgram.Participants, seriesGuid, true);
        }


        /// <summary>
        /// Refreshes a stored medium and its programs from a bundle. The medium's own fields are
        /// edited first. Stored programs are then sorted into those that match a bundle program by
        /// positive VDBID, which are refreshed, and obsolete ones. Bundle programs with no stored
        /// match are added with a resolved series, and the obsolete programs are deleted last. A
        /// medium with AllowRefresh false is left as it is.
        /// </summary>
        public void UpdateMediumFromBundle(Guid mediumGuid, VMediumBundle mediumBundle, CoverArtCache artCache)
        {
            if (mediumGuid.Equals(Guid.Empty))
            {
                throw new System.ArgumentNullException("mediumGuid");
            }
            if (mediumBundle == null)
            {
                throw new System.ArgumentNullException("mediumBundle");
            }
            if (mediumBundle.Medium == null)
            {
                throw new System.ArgumentNullException("mediumBundle.Medium");
            }
            if (mediumBundle.Programs == null)
            {
                throw new System.ArgumentNullException("mediumBundle.Programs");
            }
            if (mediumBundle.Programs.Count <= 0)
            {
                throw new System.ArgumentException("mediumBundle.Programs missing");
            }
            if (artCache == null)
            {
                throw new System.ArgumentNullException("artCache");
            }
            VMedium originalMedium = this.GetMedium(mediumGuid);
            if (originalMedium == null)
            {
                throw new System.ArgumentException("originalMedium invalid");
            }
            if (!originalMedium.AllowRefresh)
            {
                return;
            }
            VMedium updatedMedium = mediumBundle.Medium;
            this.EditMedium(originalMedium.Guid, updatedMedium.ArtMD5, artCache, default(bool?), default(bool?), new long?(updatedMedium.VDBID), updatedMedium.Title, updatedMedium.TitleDisplay, new MediumKind?(updatedMedium.Kind), updatedMedium.RegionIDs, new System.Nullable<int>(updatedMedium.DiscNumber), updatedMedium.DiscSide, new System.Nullable<int>(updatedMedium.DiscCount), true);
            // originalMedium is the DeepClone result from GetMedium; its program list is copied
            // again so entries can be removed while scanning.
            List<Guid> originalProgramGuids = new List<Guid>(originalMedium.Programs);
            List<Guid> obsoleteProgramGuids = new List<Guid>();
            // Walks backwards so RemoveAt does not skip entries. GUIDs whose program no longer
            // exists are dropped from the list, as there is nothing to refresh or delete.
            for (int i = originalProgramGuids.Count - 1; i >= 0; i--)
            {
                VProgram originalProgram = this.GetProgram(originalProgramGuids[i]);
                if (originalProgram != null)
                {
                    VProgram updatedProgram = mediumBundle.FindProgramByVdbId(originalProgram.VDBID);
                    // A stored program without a positive VDBID cannot be matched, so it counts as
                    // obsolete, as does one whose VDBID is not in the bundle.
                    if (updatedProgram == null || originalProgram.VDBID <= 0)
                    {
                        obsoleteProgramGuids.Add(originalProgramGuids[i]);
                        originalProgramGuids.RemoveAt(i);
                    }
                }
                else
                {
                    originalProgramGuids.RemoveAt(i);
                }
            }
            foreach (Guid current in originalProgramGuids)
            {
                this.UpdateProgramFromBundle(current, mediumBundle, artCache);
            }
            // Bundle programs that matched no stored program are new. Example: stored P1 with
            // VDBID 10 and P2 with VDBID 0, against bundle programs 10 and 11: P1 is refreshed,
            // bundle 10 is skipped here, bundle 11 is added, and P2 is deleted at the end.
            foreach (VProgram current2 in mediumBundle.Programs)
            {
                bool found = false;
                // GetProgram returns null for a program deleted since the list was made, which is
                // skipped as in the loop above.
                for (int j = 0; j < originalProgramGuids.Count && !found; j++)
                {
                    VProgram originalProgram2 = this.GetProgram(originalProgramGuids[j]);
                    if (originalProgram2 != null && current2.VDBID == originalProgram2.VDBID && originalProgram2.VDBID > 0)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    // The new program's series is looked up by VDBID, then by title through
                    // FindSeriesByTitle, and created when neither finds it. A bundle program whose
                    // series is missing from the bundle, or whose series refresh is refused, is
                    // not added.
                    Guid? seriesGuid = default(Guid?);
                    VSeries updatedSeries = mediumBundle.FindSeriesByGuid(current2.Series);
                    if (updatedSeries != null)
                    {
                        VSeries originalSeries = this.FindSeriesByVdbId(updatedSeries.VDBID);
                        if (originalSeries == null)
                        {
                            originalSeries = this.FindSeriesByTitle(updatedSeries.Title, false);
                        }
                        if (originalSeries != null)
                        {
                            seriesGuid = this.UpdateSeries(originalSeries, updatedSeries, artCache);
                        }
                        else
                        {
                            VSeries series = this.AddSeries(updatedSeries.ArtMD5, artCache, true, true, updatedSeries.VDBID, updatedSeries.Title, updatedSeries.TitleDisplay, updatedSeries.Description, updatedSeries.DescriptionSource, true);
                            if (series != null)
                            {
                                seriesGuid = new Guid?(series.Guid);
                            }
                        }
                    }
                    if (seriesGuid.HasValue)
                    {
                        Guid value = seriesGuid.Value;
                        // New programs start visible, deletable and refreshable, with Expires set
                        // to DateTime.MinValue, which WriteMedium stores as never.
                        this.AddProgram(originalMedium.Guid, current2.ArtMD5, artCache, true, true, true, DateTime.MinValue, current2.VDBID, current2.TitleSort, current2.TitleDisplay, current2.TitleCutName, current2.DiscAspectRatio, current2.VideoAspectRatio, current2.AudienceRating, current2.AudienceRatingUser, current2.ReleaseDate, current2.RunningTime, current2.ThreeD, current2.Season, current2.Episode, current2.StarRating, current2.Studio, current2.Plot, current2.PlotSummary, current2.PlotSummarySource, current2.Review, current2.Bonus, current2.ZoomMode, current2.ZoomLevel, current2.Bookmarks, current2.Categories, current2.Genres, current2.Participants, value, true);
                    }
                }
            }
            // Obsolete programs are deleted only after the new ones were added, so when at least
            // one program was added, removing the last old one does not leave the medium empty,
            // and DeleteProgram keeps its files.
            foreach (Guid current3 in obsoleteProgramGuids)
            {
                this.DeleteProgram(current3, true);
            }
        }


        /// <summary>
        /// Rewrites a medium's metadata by writing a temp file, checking that it exists, deleting
        /// the current file and moving the temp file into place, so a failed write leaves the
        /// current file as it was. A failure to delete an old temp file or to write throws. A
        /// failure to delete the current file is only logged; the move then fails, and its catch
        /// logs Critical, tries a move between the two paths and rethrows.
        /// </summary>
        private void UpdateMetadataFile(VMedium vmedium)
        {
            if (vmedium == null)
            {
                throw new System.ArgumentNullException("vmedium");
            }
            FileInfo metadataTempFile = vmedium.Location.MetadataTempFile();
            try
            {
                if (metadataTempFile.Exists)
                {
                    metadataTempFile.Delete();
                }
            }
            catch (Exception ex)
            {
                this.Log("Unable to delete old metadata temp file (" + metadataTempFile.FullName + "). Error: " + ex.Message, LogLevel.Error);
                throw ex;
            }
            this.WriteMedium(vmedium, metadataTempFile);
            // Refresh is required because FileInfo caches Exists from its first query and would
            // otherwise report the state from before the write.
            metadataTempFile.Refresh();
            if (!metadataTempFile.Exists)
            {
                throw new System.IO.IOException("Unable to write metadata file to disk!");
            }
            FileInfo metadataFile = vmedium.Location.MetadataFile();
            try
            {
                if (metadataFile.Exists)
                {
                    metadataFile.Delete();
                }
            }
            catch (Exception ex2)
            {
                this.Log("Unable to delete current metadata file (" + metadataFile.FullName + "). Error: " + ex2.Message, LogLevel.Error);
            }
            try
            {
                // File.Move with two arguments does not overwrite, so this fails if the current
                // metadata file could not be deleted above.
                System.IO.File.Move(metadataTempFile.FullName, metadataFile.FullName);
            }
            catch (Exception ex3)
            {
                this.Log("Unable to replace metadata file (" + metadataFile.FullName + "). Error: " + ex3.Message, LogLevel.Critical);
                try
                {
                    System.IO.File.Move(metadataFile.FullName, metadataTempFile.FullName);
                }
                catch (Exception ex4)
                {
                    this.Log("Unable to restore metadata file (" + metadataFile.FullName + "). Error: " + ex4.Message, LogLevel.Critical);
                }
                throw ex3;
            }
        }


        /// <summary>
        /// Looks the medium up by GUID and writes the DeepClone result; an empty GUID or an unknown
        /// medium throws before any file is created.
        /// </summary>
        public void WriteMedium(Guid mediumGuid, FileInfo file)
        {
            if (file == null)
            {
                throw new System.ArgumentNullException("file");
            }
            if (mediumGuid == Guid.Empty)
            {
                throw new System.ArgumentNullException("mediumGuid");
            }
            VMedium medium = this.GetMedium(mediumGuid);
            if (medium == null)
            {
                throw new System.ArgumentException("Medium not found.");
            }
            this.WriteMedium(medium, file);
        }


        /// <summary>
        /// Serializes a medium as one XML root with attributes for its own fields, an optional
        /// discids list and one program element per program GUID. Each program element embeds its
        /// series' fields without the series GUID, so the reader matches series by title. A program
        /// GUID with no stored program, or whose series is missing, is left out of the file.
        /// ReadMedium parses this same layout.
        /// </summary>
        public void WriteMedium(VMedium medium, FileInfo file)
        {
            if (file == null)
            {
                throw new System.ArgumentNullException("file");
            }
            if (medium == null)
            {
                throw new System.ArgumentNullException("medium");
            }
            XmlDocument xmlDocument = new XmlDocument();
            // PreserveWhitespace keeps the whitespace of text content such as the plot and summary
            // as given when the document is saved.
            xmlDocument.PreserveWhitespace = true;
            XmlElement xmlElement = xmlDocument.CreateElement("medium");
            xmlDocument.AppendChild(xmlElement);
            xmlElement.SetAttribute_AsGuid("guid", medium.Guid);
            xmlElement.SetAttribute_AsDTS("edited", medium.Edited);
            xmlElement.SetAttribute("artmd5", medium.ArtMD5);
            xmlElement.SetAttribute_AsLong("vdbid", medium.VDBID);
            xmlElement.SetAttribute_AsBool("allowDelete", medium.AllowDelete);
            xmlElement.SetAttribute_AsBool("allowRefresh", medium.AllowRefresh);
            xmlElement.SetAttribute("title", medium.Title);
            xmlElement.SetAttribute("display", medium.TitleDisplay);
            xmlElement.SetAttribute_AsMediumKind("kind", medium.Kind);
            xmlElement.SetAttribute("regions", medium.RegionIDs);
            xmlElement.SetAttribute_AsInt("discnumber", medium.DiscNumber);
            xmlElement.SetAttribute("discside", medium.DiscSide);
            xmlElement.SetAttribute_AsInt("disccount", medium.DiscCount);
            if (medium.DiscIDs != null && medium.DiscIDs.Count > 0)
            {
                XmlElement xmlElement2 = xmlDocument.CreateElement("discids");
                xmlElement.AppendChild(xmlElement2);
                foreach (DiscIdentifier current in medium.DiscIDs)
                {
                    xmlElement2.SetElement_AsDiscIdentifier(current, "discid");
                }
            }
            foreach (Guid current2 in medium.Programs)
            {
                // GetProgram and GetSeries take _locker themselves, which works both when the
                // caller already holds it, as in UpdateMetadataFile, and when it does not.
                VProgram program = this.GetProgram(current2);
                VSeries series = (program != null) ? this.GetSeries(program.Series) : null;
                if (program != null && series != null)
                {
                    XmlElement xmlElement3 = xmlDocument.CreateElement("program");
                    xmlElement.AppendChild(xmlElement3);
                    xmlElement3.SetAttribute_AsGuid("guid", program.Guid);
                    xmlElement3.SetAttribute_AsDTS("created", program.Created);
                    xmlElement3.SetAttribute_AsDTS("edited", program.Edited);
                    // DateTime.MinValue is written as the word never, and ReadMedium reads never
                    // back as DateTime.MinValue.
                    if (program.Expires == DateTime.MinValue)
                    {
                        xmlElement3.SetAttribute("expires", "never");
                    }
                    else
                    {
                        xmlElement3.SetAttribute_AsDTS("expires", program.Expires);
                    }
                    xmlElement3.SetAttribute_AsBool("visible", program.Visible);
                    xmlElement3.SetAttribute_AsBool("allowDelete", program.AllowDelete);
                    xmlElement3.SetAttribute_AsBool("allowRefresh", program.AllowRefresh);
                    xmlElement3.SetAttribute("artmd5", program.ArtMD5);
                    xmlElement3.SetAttribute_AsLong("vdbid", program.VDBID);
                    // The program's sort title is stored in the title attribute and read back into
                    // TitleSort.
                    xmlElement3.SetAttribute("title", program.TitleSort);
                    xmlElement3.SetAttribute("display", program.TitleDisplay);
                    xmlElement3.SetAttribute("cutname", program.TitleCutName);
                    xmlElement3.SetAttribute_AsAspectRatio("discAR", program.DiscAspectRatio);
                    xmlElement3.SetAttribute_AsAspectRatio("videoAR", program.VideoAspectRatio);
                    xmlElement3.SetAttribute_AsAudienceRating("rating", program.AudienceRating);
                    xmlElement3.SetAttribute_AsAudienceRating("userrating", program.AudienceRatingUser);
                    xmlElement3.SetAttribute_AsReleaseDate("released", program.ReleaseDate);
                    xmlElement3.SetAttribute_AsInt("runtime", program.RunningTime);
                    xmlElement3.SetAttribute_AsBool("threeD", program.ThreeD);
                    xmlElement3.SetAttribute_AsDouble("season", program.Season);
                    xmlElement3.SetAttribute_AsDouble("episode", program.Episode);
                    xmlElement3.SetAttribute_AsInt("stars", program.StarRating);
                    xmlElement3.SetAttribute_AsDTS("lastplayed", program.LastPlayedOn);
                    xmlElement3.SetAttribute("studio", program.Studio);
                    xmlElement3.SetAttribute_AsBool("bonus", program.Bonus);
                    xmlElement3.SetAttribute_AsZoomMode("zoommode", program.ZoomMode);
                    xmlElement3.SetAttribute_AsInt("zoomlevel", program.ZoomLevel);
                    XmlElement xmlElement4 = xmlDocument.CreateElement("plot");
                    xmlElement3.AppendChild(xmlElement4);
                    xmlElement4.SetText(program.Plot);
                    xmlElement4 = xmlDocument.CreateElement("summary");
                    xmlElement3.AppendChild(xmlElement4);
                    xmlElement4.SetAttribute("source", program.PlotSummarySource);
                    xmlElement4.SetText(program.PlotSummary);
                    xmlElement4 = xmlDocument.CreateElement("review");
                    xmlElement3.AppendChild(xmlElement4);
                    xmlElement4.SetText(program.Review);
                    if (program.Bookmarks != null)
                    {
                        XmlElement xmlElement5 = xmlDocument.CreateElement("bookmarks");
                        xmlElement3.AppendChild(xmlElement5);
                        if (program.Bookmarks.Start != null)
                        {
                            xmlElement5.SetElement_AsVideoBookmark(program.Bookmarks.Start, "start");
                        }
                        foreach (VBookmark current3 in program.Bookmarks.List)
                        {
                            xmlElement5.SetElement_AsVideoBookmark(current3, "bookmark");
                        }
                    }
                    if (program.Categories != null && program.Categories.Count > 0)
                    {
                        XmlElement xmlElement6 = xmlDocument.CreateElement("categories");
                        xmlElement3.AppendChild(xmlElement6);
                        foreach (CategoryInSomething current4 in program.Categories)
                        {
                            xmlElement6.SetElement_AsCategoryInSomething(current4, "category");
                        }
                    }
                    if (program.Genres != null && program.Genres.Count > 0)
                    {
                        XmlElement xmlElement7 = xmlDocument.CreateElement("genres");
                        xmlElement3.AppendChild(xmlElement7);
                        foreach (GenreInSomething current5 in program.Genres)
                        {
                            xmlElement7.SetElement_AsGenreInSomething(current5, "genre");
                        }
                    }
                    if (program.Participants != null && program.Participants.Count > 0)
                    {
                        XmlElement xmlElement8 = xmlDocument.CreateElement("participants");
                        xmlElement3.AppendChild(xmlElement8);
                        foreach (ParticipantInSomething current6 in program.Participants)
                        {
                            xmlElement8.SetElement_AsParticipantInSomething(current6, "participant");
                        }
                    }
                    // The series is written inside each program, so a medium with three programs
                    // of one series repeats that series' fields three times.
                    XmlElement xmlElement9 = xmlDocument.CreateElement("series");
                    xmlElement3.AppendChild(xmlElement9);
                    xmlElement9.SetAttribute_AsDTS("edited", series.Edited);
                    xmlElement9.SetAttribute("artmd5", series.ArtMD5);
                    xmlElement9.SetAttribute_AsBool("allowDelete", series.AllowDelete);
                    xmlElement9.SetAttribute_AsBool("allowRefresh", series.AllowRefresh);
                    xmlElement9.SetAttribute_AsLong("vdbid", series.VDBID);
                    xmlElement9.SetAttribute("title", series.Title);
                    xmlElement9.SetAttribute("display", series.TitleDisplay);
                    XmlElement xmlElement10 = xmlDocument.CreateElement("description");
                    xmlElement9.AppendChild(xmlElement10);
                    xmlElement10.SetAttribute("source", series.DescriptionSource);
                    xmlElement10.SetText(series.Description);
                }
            }
            // Save writes to the full path, replacing any file already there.
            xmlDocument.Save(file.FullName);
        }


        /// <summary>
        /// Parses a metadata file in WriteMedium's layout and merges it: each program's series goes
        /// through RectifySeries, each program through RectifyProgram, and the medium through
        /// RectifyMedium at the end, so anything already stored under a GUID or series title wins
        /// over the parsed copy. Series and medium are reaggregated after each program. The lock is
        /// not held across the whole parse; each of those calls locks by itself.
        /// </summary>
        public VMedium ReadMedium(FileInfo file, MediaLocation location)
        {
            if (file == null)
            {
                throw new System.ArgumentNullException("file");
            }
            if (!file.Exists)
            {
                throw new System.ArgumentException("File not found");
            }
            XmlDocument xmlDocument = new XmlDocument();
            // A null XmlResolver stops the loader from fetching external DTDs or entities that the
            // file refers to.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file.FullName);
            XmlElement documentElement = xmlDocument.DocumentElement;
            if (documentElement == null)
            {
                throw new System.Exception("VMedium not found");
            }
            VMedium vmedium = new VMedium("", "");
            vmedium.Guid = documentElement.GetAttribute_AsGuid("guid");
            vmedium.Edited = documentElement.GetAttribute_AsDTS("edited", DateTime.MinValue);
            vmedium.ArtMD5 = documentElement.GetAttribute("artmd5");
            vmedium.VDBID = documentElement.GetAttribute_AsLong("vdbid", 0L);
            // Missing allowDelete and allowRefresh attributes default to true, so a file without
            // them produces a deletable, refreshable medium.
            vmedium.AllowDelete = documentElement.GetAttribute_AsBool("allowDelete", true);
            vmedium.AllowRefresh = documentElement.GetAttribute_AsBool("allowRefresh", true);
            vmedium.Title = documentElement.GetAttribute("title");
            vmedium.TitleDisplay = documentElement.GetAttribute("display");
            vmedium.Kind = documentElement.GetAttribute_AsMediumKind("kind");
            vmedium.RegionIDs = documentElement.GetAttribute("regions");
            vmedium.DiscNumber = documentElement.GetAttribute_AsInt("discnumber", 0);
            vmedium.DiscSide = documentElement.GetAttribute("discside");
            vmedium.DiscCount = documentElement.GetAttribute_AsInt("disccount", 0);
            vmedium.Location = location;
            vmedium.MimeType = MIMETypes.MIMEType(vmedium.Location.Extension);
            // FileSizeInBytes is set only when the location reports a data file; this is the size
            // RectifyMedium adds to the running total.
            if (vmedium.Location.DataFile() != null)
            {
                vmedium.FileSizeInBytes = vmedium.Location.DataFile().Length;
            }
            XmlNodeList elementsByTagName = documentElement.GetElementsByTagName("discids");
            // The discids element is used only when there is exactly one of it, and identifiers of
            // kind Unknown are dropped.
            if (elementsByTagName != null && elementsByTagName.Count == 1)
            {
                foreach (object current in ((XmlElement)elementsByTagName[0]).GetElementsByTagName("discid"))
                {
                    XmlElement xmlElement = (XmlElement)current;
                    DiscIdentifier element_AsDiscIdentifier = xmlElement.GetElement_AsDiscIdentifier("discid");
                    if (element_AsDiscIdentifier.Kind != DiscIDKind.Unknown)
                    {
                        vmedium.DiscIDs.Add(element_AsDiscIdentifier);
                    }
                }
            }
            // GetElementsByTagName searches all descendants, so every program element under the
            // root is read, in document order.
            foreach (object obj in documentElement.GetElementsByTagName("program"))
            {
                XmlElement xmlElement2 = (XmlElement)obj;
                VProgram vprogram = new VProgram();
                vprogram.Guid = xmlElement2.GetAttribute_AsGuid("guid");
                vprogram.Created = xmlElement2.GetAttribute_AsDTS("created", DateTime.MinValue);
                vprogram.Edited = xmlElement2.GetAttribute_AsDTS("edited", DateTime.MinValue);
                if (xmlElement2.GetAttribute("expires").Equals("never", StringComparison.OrdinalIgnoreCase))
                {
                    vprogram.Expires = DateTime.MinValue;
                }
                else
                {
                    vprogram.Expires = xmlElement2.GetAttribute_AsDTS("expires", DateTime.MinValue);
                }
                // Visible has no default: only the text true, in any case and after trimming,
                // makes a program visible, and a missing attribute gives false.
                vprogram.Visible = xmlElement2.GetAttribute("visible").Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                vprogram.AllowDelete = xmlElement2.GetAttribute_AsBool("allowDelete", true);
                vprogram.AllowRefresh = xmlElement2.GetAttribute_AsBool("allowRefresh", true);
                vprogram.ArtMD5 = xmlElement2.GetAttribute("artmd5");
                vprogram.VDBID = xmlElement2.GetAttribute_AsLong("vdbid", 0L);
                vprogram.TitleSort = xmlElement2.GetAttribute("title");
                vprogram.TitleDisplay = xmlElement2.GetAttribute("display");
                vprogram.TitleCutName = xmlElement2.GetAttribute("cutname");
                vprogram.DiscAspectRatio = xmlElement2.GetAttribute_AsAspectRatio("discAR");
                vprogram.VideoAspectRatio = xmlElement2.GetAttribute_AsAspectRatio("videoAR");
                vprogram.AudienceRating = xmlElement2.GetAttribute_AsAudienceRating("rating");
                vprogram.AudienceRatingUser = xmlElement2.GetAttribute_AsAudienceRating("userrating");
                vprogram.ReleaseDate = xmlElement2.GetAttribute_AsReleaseDate("released");
                vprogram.RunningTime = xmlElement2.GetAttribute_AsInt("runtime", 0);
                vprogram.ThreeD = xmlElement2.GetAttribute_AsBool("threeD", false);
                vprogram.Season = xmlElement2.GetAttribute_AsDouble("season", 0.0);
                vprogram.Episode = xmlElement2.GetAttribute_AsDouble("episode", 0.0);
                vprogram.StarRating = xmlElement2.GetAttribute_AsInt("stars", 0);
                vprogram.LastPlayedOn = xmlElement2.GetAttribute_AsDTS("lastplayed", DateTime.MinValue);
                vprogram.Studio = xmlElement2.GetAttribute("studio");
                vprogram.Bonus = xmlElement2.GetAttribute_AsBool("bonus", false);
                vprogram.ZoomMode = xmlElement2.GetAttribute_AsZoomMode("zoommode");
                vprogram.ZoomLevel = xmlElement2.GetAttribute_AsInt("zoomlevel", 0);
                XmlElement childElement = xmlElement2.GetChildElement("plot");
                if (childElement != null)
                {
                    vprogram.Plot = childElement.GetText();
                }
                XmlElement childElement2 = xmlElement2.GetChildElement("summary");
                if (childElement2 != null)
                {
                    vprogram.PlotSummarySource = childElement2.GetAttribute("source");
                    vprogram.PlotSummary = childElement2.GetText();
                }
                XmlElement childElement3 = xmlElement2.GetChildElement("review");
                if (childElement3 != null)
                {
                    vprogram.Review = childElement3.GetText();
                }
                // Location, MIME type and the 4K flag are copied from the medium before
                // ApplyMagicCategories runs below, so the DVD, Bluray and 4K checks see this
                // file's values.
                vprogram.Location = vmedium.Location;
                vprogram.MimeType = vmedium.MimeType;
                vprogram.Is4K = (vmedium.Kind == MediumKind.BD4K);
                XmlElement childElement4 = xmlElement2.GetChildElement("bookmarks");
                VSeries vseries;
                if (childElement4 != null)
                {
                    XmlElement childElement5 = childElement4.GetChildElement("start");
                    if (childElement5 != null)
                    {
                        vprogram.Bookmarks.Start = childElement5.GetElement_AsVideoBookmark("bookmark");
                    }
                    foreach (XmlNode xmlNode in childElement4.GetElementsByTagName("bookmark"))
                    {
                        XmlElement element = (XmlElement)xmlNode;
                        vprogram.Bookmarks.Add(element.GetElement_AsVideoBookmark("bookmark"));
                    }
                    vprogram.Bookmarks.Rectify();
                }
                // Magic categories go in first, then the categories stored in the file with their
                // saved ranks.
                this.ApplyMagicCategories(vprogram);
                childElement4 = xmlElement2.GetChildElement("categories");
                if (childElement4 != null)
                {
                    foreach (XmlNode xmlNode2 in childElement4.GetElementsByTagName("category"))
                    {
                        XmlElement xmlElement3 = (XmlElement)xmlNode2;
                        vprogram.CategoryAdd(xmlElement3.GetAttribute("name"), xmlElement3.GetAttribute_AsInt("rank", 0));
                    }
                    vprogram.CategoriesRectify();
                }
                vprogram.CategoriesRectify();
                childElement4 = xmlElement2.GetChildElement("genres");
                if (childElement4 != null)
                {
                    foreach (XmlNode xmlNode3 in childElement4.GetElementsByTagName("genre"))
                    {
                        XmlElement xmlElement4 = (XmlElement)xmlNode3;
                        vprogram.GenreAdd(xmlElement4.GetAttribute("name"), xmlElement4.GetAttribute_AsInt("rank", 0));
                    }
                    vprogram.GenresRectify();
                }
                childElement4 = xmlElement2.GetChildElement("participants");
                if (childElement4 != null)
                {
                    foreach (XmlNode xmlNode4 in childElement4.GetElementsByTagName("participant"))
                    {
                        XmlElement xmlElement5 = (XmlElement)xmlNode4;
                        vprogram.ParticipantAdd(xmlElement5.GetAttribute("name"), xmlElement5.GetAttribute_AsParticipantKind("kind"), xmlElement5.GetAttribute_AsInt("rank", 0));
                    }
                    vprogram.ParticipantsRectify();
                }
                vseries = null;
                XmlNodeList elementsByTagName2 = xmlElement2.GetElementsByTagName("series");
                // Exactly one series element is required; otherwise vprogram.Series keeps what the
                // VProgram constructor set, and RectifyProgram throws if that is Guid.Empty, which
                // ImportMedium turns into false.
                if (elementsByTagName2 != null && elementsByTagName2.Count == 1)
                {
                    XmlElement xmlElement6 = (XmlElement)elementsByTagName2[0];
                    vseries = new VSeries("", "");
                    // The file holds no series GUID, so a fresh one is assigned. RectifySeries
                    // replaces this object with the stored series when the title key is already
                    // known, and the fresh GUID is then discarded.
                    vseries.Guid = Guid.NewGuid();
                    vseries.Edited = xmlElement6.GetAttribute_AsDTS("edited", DateTime.MinValue);
                    vseries.ArtMD5 = xmlElement6.GetAttribute("artmd5");
                    vseries.AllowDelete = xmlElement6.GetAttribute_AsBool("allowDelete", true);
                    vseries.AllowRefresh = xmlElement6.GetAttribute_AsBool("allowRefresh", true);
                    vseries.VDBID = xmlElement6.GetAttribute_AsLong("vdbid", 0L);
                    vseries.Title = xmlElement6.GetAttribute("title");
                    vseries.TitleDisplay = xmlElement6.GetAttribute("display");
                    XmlElement childElement6 = xmlElement6.GetChildElement("description");
                    if (childElement6 != null)
                    {
                        vseries.DescriptionSource = childElement6.GetAttribute("source");
                        vseries.Description = childElement6.GetText();
                    }
                    vseries = this.RectifySeries(vseries);
                    vprogram.Series = vseries.Guid;
                }
                // If the program GUID is already stored, the stored program is kept and returned,
                // and its GUID is still added to this medium's list.
                vprogram = this.RectifyProgram(vprogram);
                vmedium.Programs.Add(vprogram.Guid);
                if (vseries != null)
                {
                    // Both aggregates run after each program; the parsed medium is not yet in
                    // _mediums at this point, and AggregateMedium joins its GUIDs with the
                    // programs stored so far.
                    this.AggregateSeries(vseries, null);
                }
                this.AggregateMedium(vmedium, null);
            }
            // The parsed medium is stored only if its GUID is new; otherwise the stored medium is
            // returned and this parsed one, with the program GUIDs collected above, is discarded.
            // A file without any program element makes RectifyMedium throw.
            return this.RectifyMedium(vmedium);
        }

    } // end class

} // end namespace
