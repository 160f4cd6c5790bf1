using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using EltaTo.Media.Generic;

namespace EltaTo.AMS.Landarex.Core.Video
{
    /// <summary>
    /// What the list asks its loader for: the filter (one of category, genre, participant or search
    /// terms; a series; the user's rating limit) and the sort.
    /// </summary>
    public class ItemWithArtListQuery
    {
        public string Category { get; set; }
        public string Genre { get; set; }
        public string Participant { get; set; }
        public string[] SearchTerms { get; set; }
        public Guid SeriesGuid { get; set; }
        public AudienceRating AudienceRating { get; set; }
        public string SortBy { get; set; }
        public bool SortAscending { get; set; }
    }

    /// <summary>
    /// Fetches the items for a query, and the total number of items without filters.
    /// </summary>
    public delegate List<T> ItemWithArtListLoader<T>(ItemWithArtListQuery query, out int total);

    /// <summary>
    /// The server's items of one kind as the screens show them: filtered and sorted by the server
    /// through the loader, with one selected item. Each change of filter or sort reloads on a
    /// worker thread; the result is applied on the creating thread's synchronization context (the
    /// UI thread) and announced by CollectionChanged (Reset) and PropertyChanged.
    /// </summary>
    public class ItemWithArtList<T> : IEnumerable<T>, INotifyPropertyChanged, INotifyCollectionChanged where T : MediaItemWithArt
    {
        private readonly object _locker = new object();
        private readonly SynchronizationContext _context;
        private List<T> _items = new List<T>();
        private int _total;
        private int _selectedIndex = -1;
        private int _generation;
        private Guid _selectAfterLoad = Guid.Empty;
        private bool _selectLastPlayedAfterLoad;

        private string _filterCategory, _filterGenre, _filterParticipant;
        private string[] _filterSearchTerms;
        private Guid _filterBySeries = Guid.Empty;
        private AudienceRating _filterAudienceRating = default(AudienceRating);
        private string _sortByField = "";
        private bool _sortAscending = true;

        public ItemWithArtList(ItemWithArtListLoader<T> loader = null)
        {
            Loader = loader;
            _context = SynchronizationContext.Current;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The source of the items; null gives an empty list.
        /// </summary>
        public ItemWithArtListLoader<T> Loader { get; set; }

        /// <summary>
        /// Runs once after the next load has been applied.
        /// </summary>
        public Action PerformOnNextComplete { get; set; }

        #region Items and selection

        public int Count { get { lock (_locker) { return _items.Count; } } }

        /// <summary>
        /// Number of items without any filter, as the loader reports it.
        /// </summary>
        public int Total { get { return _total; } }

        public T this[int index] { get { lock (_locker) { return _items[index]; } } }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> copy;
            lock (_locker) { copy = new List<T>(_items); }
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                int index;
                lock (_locker) { index = _items.Count == 0 ? -1 : Math.Max(0, Math.Min(value, _items.Count - 1)); }
                if (index == _selectedIndex) return;
                _selectedIndex = index;
                Notify("SelectedIndex");
                Notify("SelectedItem");
            }
        }

        public T SelectedItem
        {
            get { lock (_locker) { return _selectedIndex >= 0 && _selectedIndex < _items.Count ? _items[_selectedIndex] : null; } }
        }

        /// <summary>
        /// Selects the item with this guid; false when the list holds none.
        /// </summary>
        public bool SelectByGuid(Guid guid)
        {
            int index;
            lock (_locker) { index = _items.FindIndex(i => i.Guid == guid); }
            if (index < 0) return false;
            SelectedIndex = index;
            return true;
        }

        #endregion

        #region Filters

        public bool IsFiltered
        {
            get
            {
                return !string.IsNullOrEmpty(_filterCategory) || !string.IsNullOrEmpty(_filterGenre) ||
                       !string.IsNullOrEmpty(_filterParticipant) || (_filterSearchTerms != null && _filterSearchTerms.Length > 0);
            }
        }

        public string[] FilterSearchTerms { get { return _filterSearchTerms; } }

        public string FilterKindDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(_filterCategory)) return "Category";
                if (!string.IsNullOrEmpty(_filterGenre)) return "Genre";
                if (!string.IsNullOrEmpty(_filterParticipant)) return "Participant";
                if (_filterSearchTerms != null && _filterSearchTerms.Length > 0) return "Keyword";
                return "";
            }
        }

        public string FilterValueDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(_filterCategory)) return _filterCategory;
                if (!string.IsNullOrEmpty(_filterGenre)) return _filterGenre;
                if (!string.IsNullOrEmpty(_filterParticipant)) return _filterParticipant;
                if (_filterSearchTerms != null && _filterSearchTerms.Length > 0) return string.Join(" ", _filterSearchTerms);
                return "";
            }
        }

        /// <summary>
        /// The audience rating limit handed to the loader.
        /// </summary>
        public AudienceRating FilterAudienceRating
        {
            get { return _filterAudienceRating; }
            set { _filterAudienceRating = value; Notify("FilterAudienceRating"); Refresh(); }
        }

        public void ApplyFilter_Category(string category) { SetFilter(category, null, null, null); }
        public void ApplyFilter_Genre(string genre) { SetFilter(null, genre, null, null); }
        public void ApplyFilter_Participant(string participant) { SetFilter(null, null, participant, null); }

        public void ApplyFilter_Search(string[] searchTerms)
        {
            string[] terms = searchTerms == null ? null : searchTerms.Where(t => !string.IsNullOrWhiteSpace(t)).ToArray();
            SetFilter(null, null, null, terms != null && terms.Length > 0 ? terms : null);
        }

        public void ClearFilters() { SetFilter(null, null, null, null); }

        /// <summary>
        /// Restricts the list to one series (the episode list); setting it reloads.
        /// </summary>
        public Guid FilterBySeries
        {
            get { return _filterBySeries; }
            set
            {
                _filterBySeries = value;
                _filterSearchTerms = null;
                Refresh();
            }
        }

        /// <summary>
        /// Shows one series and selects its most recently played item once loaded.
        /// </summary>
        public void FilterBySeriesAndSelectLastPlayed(Guid seriesGuid)
        {
            _selectLastPlayedAfterLoad = true;
            FilterBySeries = seriesGuid;
        }

        private void SetFilter(string category, string genre, string participant, string[] searchTerms)
        {
            _filterCategory = category;
            _filterGenre = genre;
            _filterParticipant = participant;
            _filterSearchTerms = searchTerms;
            Notify("IsFiltered");
            Notify("FilterKindDescription");
            Notify("FilterValueDescription");
            Refresh();
        }

        #endregion

        #region Sort

        public bool IsSorted { get { return !string.IsNullOrEmpty(_sortByField); } }
        public string SortByField { get { return _sortByField; } }

        public string SortDescription
        {
            get { return IsSorted ? _sortByField + (_sortAscending ? " (ascending)" : " (descending)") : ""; }
        }

        /// <summary>
        /// Sorts by a field of the items; with retainSelection the selected item stays selected.
        /// </summary>
        public void ApplySort(string field, bool ascending, bool retainSelection)
        {
            _sortByField = field ?? "";
            _sortAscending = ascending;
            T selected = SelectedItem;
            if (retainSelection && selected != null) _selectAfterLoad = selected.Guid;
            Notify("IsSorted");
            Notify("SortByField");
            Notify("SortDescription");
            Refresh();
        }

        public void ClearSort() { ApplySort("", true, true); }

        #endregion

        #region Loading

        public ItemWithArtListQuery CurrentQuery()
        {
            return new ItemWithArtListQuery
            {
                Category = _filterCategory,
                Genre = _filterGenre,
                Participant = _filterParticipant,
                SearchTerms = _filterSearchTerms,
                SeriesGuid = _filterBySeries,
                AudienceRating = _filterAudienceRating,
                SortBy = _sortByField,
                SortAscending = _sortAscending
            };
        }

        /// <summary>
        /// Reloads with the current filter and sort. A newer reload supersedes an older one that
        /// has not finished.
        /// </summary>
        public void Refresh()
        {
            ItemWithArtListQuery query = CurrentQuery();
            int generation = Interlocked.Increment(ref _generation);
            ItemWithArtListLoader<T> loader = Loader;
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<T> items = null;
                int total = 0;
                try { if (loader != null) items = loader(query, out total); }
                catch { items = null; }
                Post(() => Apply(generation, items ?? new List<T>(), total));
            });
        }

        private void Post(Action action)
        {
            if (_context != null) _context.Post(s => action(), null);
            else action();
        }

        private void Apply(int generation, List<T> items, int total)
        {
            if (generation != _generation) return;

            Guid keep = _selectAfterLoad;
            _selectAfterLoad = Guid.Empty;
            bool lastPlayed = _selectLastPlayedAfterLoad;
            _selectLastPlayedAfterLoad = false;

            lock (_locker) { _items = items; }
            _total = total;
            _selectedIndex = items.Count > 0 ? 0 : -1;

            if (keep != Guid.Empty) SelectByGuidQuiet(keep);
            if (lastPlayed) SelectLastPlayedQuiet();

            NotifyCollectionChanged();
            Notify("Count");
            Notify("Total");
            Notify("SelectedIndex");
            Notify("SelectedItem");

            Action complete = PerformOnNextComplete;
            PerformOnNextComplete = null;
            if (complete != null) complete();
        }

        private void SelectByGuidQuiet(Guid guid)
        {
            int index;
            lock (_locker) { index = _items.FindIndex(i => i.Guid == guid); }
            if (index >= 0) _selectedIndex = index;
        }

        private void SelectLastPlayedQuiet()
        {
            lock (_locker)
            {
                DateTime latest = DateTime.MinValue;
                for (int i = 0; i < _items.Count; i++)
                {
                    var property = _items[i].GetType().GetProperty("LastPlayedOn");
                    object value = property == null ? null : property.GetValue(_items[i], null);
                    if (value is DateTime && (DateTime)value > latest)
                    {
                        latest = (DateTime)value;
                        _selectedIndex = i;
                    }
                }
            }
        }

        private void NotifyCollectionChanged()
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null) handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Notify(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
