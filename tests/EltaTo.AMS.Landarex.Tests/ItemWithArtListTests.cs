using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EltaTo.AMS.Landarex.Core.Video;
using EltaTo.Media.Video;
using Xunit;

namespace EltaTo.AMS.Landarex.Tests
{
    public class ItemWithArtListTests
    {
        private readonly List<ItemWithArtListQuery> _queries = new List<ItemWithArtListQuery>();
        private readonly List<VSeries> _all = new[] { "Alpha", "Bravo", "Charlie" }
            .Select(t => new VSeries { Title = t, Guid = Guid.NewGuid() }).ToList();

        private List<VSeries> Load(ItemWithArtListQuery query, out int total)
        {
            _queries.Add(query);
            var all = _all;
            total = all.Count;
            IEnumerable<VSeries> items = all;
            if (query.SearchTerms != null) items = items.Where(s => query.SearchTerms.Any(t => s.Title.Contains(t)));
            if (query.SortBy == "Title" && !query.SortAscending) items = items.Reverse();
            return items.ToList();
        }

        private static void Wait(ItemWithArtList<VSeries> list, Action change)
        {
            var done = new ManualResetEvent(false);
            list.PerformOnNextComplete = () => done.Set();
            change();
            Assert.True(done.WaitOne(5000));
        }

        [Fact]
        public void FilterAndSort_ReloadThroughTheLoader()
        {
            var list = new ItemWithArtList<VSeries>(Load);
            Wait(list, list.Refresh);
            Assert.Equal(3, list.Count);
            Assert.Equal(0, list.SelectedIndex);

            Wait(list, () => list.ApplyFilter_Search(new[] { "ra", " " }));
            Assert.Equal(new[] { "ra" }, _queries.Last().SearchTerms);
            Assert.True(list.IsFiltered);
            Assert.Equal("Keyword", list.FilterKindDescription);
            Assert.Equal(1, list.Count);
            Assert.Equal(3, list.Total);

            Wait(list, list.ClearFilters);
            list.SelectedIndex = 2;
            Wait(list, () => list.ApplySort("Title", false, true));
            Assert.Equal("Title", _queries.Last().SortBy);
            Assert.Equal("Charlie", list.SelectedItem.Title);
            Assert.Equal(0, list.SelectedIndex);
        }

        [Fact]
        public void SelectByGuid_FalseForUnknownItem()
        {
            var list = new ItemWithArtList<VSeries>(Load);
            Wait(list, list.Refresh);
            Assert.True(list.SelectByGuid(list[1].Guid));
            Assert.Equal(1, list.SelectedIndex);
            Assert.False(list.SelectByGuid(Guid.NewGuid()));
            Assert.Equal(1, list.SelectedIndex);
        }
    }
}
