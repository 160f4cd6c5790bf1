using System;
using System.Collections.Generic;
using System.Linq;

using Alvotor.Utilities.Extensions;
using EltaTo.Media.Extensions;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace EltaTo.AMS.MediaServer.Video.Database
{
	/// <summary>
	/// Provides the queries and counts over the video programs, series and mediums.
	/// </summary>
	static class VDBQueries
	{
		#region Constants

		/// <summary>
		/// The maximum total number of entries that can be requested at once.
		/// </summary>
		private const int MAX_ENTRIES = 100;

		#endregion
		#region Support

		/// <summary>
		/// Prepares user supplied search strings for inclusion into a
		/// query. We have to remove empty entries, otherwise the query
		/// will match everything.
		/// </summary>
		/// <param name="searchTerms">The user supplied list of terms to process.</param>
		/// <returns>The cleaned list of terms, or <c>null</c> if there
		/// are none left.</returns>
		static private List<string> PrepareSearchTerms(string[] searchTerms)
		{
			// A null array yields null, so callers treat "no terms" and "only blank terms" the
			// same way.
			if (searchTerms == null)
				return null;

			List<string> clean = new List<string>();
			foreach (string search in searchTerms)
			{
				// Terms are trimmed, so "  " becomes empty and is dropped. An empty term would
				// match any text and turn the search filter into a no-op match-all.
				string term = search.Trim();
				if (!String.IsNullOrEmpty(term))
					clean.Add(term);
			}

			// Null rather than an empty list, so callers can test for null alone. A null entry
			// inside the array is not handled here and will throw on Trim.
			return (clean.Count > 0) ? clean : null;
		}

		#endregion
		#region Query support

		/// <summary>
		/// Lists the categories in <paramref name="programs"/>.
		/// Query optionally sorted by <paramref name="sortAscending"/>.
		/// </summary>
		/// <param name="programs">The <see cref="VProgram"/>s to search in.</param>
		/// <param name="start">The starting position in the results. Use 0 for the first result.</param>
		/// <param name="count">The amount of results to return.</param>
		/// <param name="total">Returns the total amount of results.</param>
		/// <param name="searchTerms">The search terms fine tuning the results.</param>
		/// <param name="userAudienceRatingFilter">The audience rating of the user making the request. Results
		/// returned will be all programs
		/// with <see cref="VProgram.AudienceRatingUser"/> equal to or greater than this value.</param>
		/// <param name="visible">Whether to only include visible items (<c>true</c>) or only hidden
		/// items (<c>false</c>). Use <c>null</c> to include both.</param>
		/// <param name="sortAscending">If set, query will be sorted ascending,
		/// else descending.</param>
		/// <returns>The results; a list of <c>string</c> category names. Will return an empty
		/// list if no programs found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="programs"/> is <c>null</c>.</exception>
		internal static List<string> ListCategories(IEnumerable<VProgram> programs, int start, int count, out int total,
			string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			// Select all programs that are not more restricted than the current user's permissions
			// and restricted to visible or non visisble only (if specified).
			IEnumerable<VProgram> filtered = null;
			// Programs are filtered by rating and visibility first, so a category that occurs only
			// in hidden or too restricted programs never shows up in the list.
			filtered = programs.Where(a => a.AudienceRatingUser >= userAudienceRatingFilter);
			if (visible != null)
				filtered = filtered.Where(a => a.Visible == visible);

			// Get list of Categories.
			IEnumerable<string> categories = null;
			// Distinct is applied to the names with the default case-sensitive string equality, so
			// names differing only in case are listed separately.
			categories = filtered.SelectMany(b => b.Categories.Select(c => c.Name)).Distinct();

			// If search terms have been specified filter on these.
			List<string> terms = PrepareSearchTerms(searchTerms);
			if ((terms != null) && (terms.Count() > 0))
				categories = categories.Where(a => a.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));

			// Determine the total unskipped/untaken entries.
			total = categories.Count();

			// Sanity check the given parameters.
			if (start < 0) start = 0;
			// A negative count means "all", but the cap below still applies. For example, count -1
			// with a total of 250 becomes 250 and is then cut to 100.
			if (count < 0) count = total;
			// The per-request cap. Callers page through larger totals with start, for example
			// start 100 for entries 101 to 200.
			if (count > MAX_ENTRIES) count = MAX_ENTRIES;

			// Sort, take and convert to list in one.
			return (sortAscending)
				? categories.OrderBy(a => a, StringComparer.CurrentCulture).Skip(start).Take(count).ToList()
				: categories.OrderByDescending(a => a, StringComparer.CurrentCulture).Skip(start).Take(count).ToList();
		}

		/// <summary>
		/// Counts the distinct number of categories in the <paramref name="programs"/>.
		/// </summary>
		internal static int CountCategories(IEnumerable<VProgram> programs)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			// This count uses no rating, visibility or search filter, so it can exceed the total
			// that ListCategories reports.
			return programs.SelectMany(b => b.Categories.Select(c => c.Name)).Distinct().Count();
		}

		/// <summary>
		/// Lists the genres in <paramref name="programs"/>.
		/// Query optionally sorted by <paramref name="sortAscending"/>.
		/// </summary>
		/// <param name="programs">The <see cref="VProgram"/>s to search in.</param>
		/// <param name="start">The starting position in the results. Use 0 for the first result.</param>
		/// <param name="count">The amount of results to return.</param>
		/// <param name="total">Returns the total amount of results.</param>
		/// <param name="searchTerms">The search terms fine tuning the results.</param>
		/// <param name="userAudienceRatingFilter">The audience rating of the user making the request. Results
		/// returned will be all programs
		/// with <see cref="VProgram.AudienceRatingUser"/> equal to or greater than this value.</param>
		/// <param name="visible">Whether to only include visible items (<c>true</c>) or only hidden
		/// items (<c>false</c>). Use <c>null</c> to include both.</param>
		/// <param name="sortAscending">If set, query will be sorted ascending,
		/// else descending.</param>
		/// <returns>The results; a list of <c>string</c> genre names. Will return an empty
		/// list if no programs found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="programs"/> is <c>null</c>.</exception>
		internal static List<string> ListGenres(IEnumerable<VProgram> programs, int start, int count, out int total,
			string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			// Select all programs that are not more restricted than the current user's permissions
			// and restricted to visible or non visisble only (if specified).
			IEnumerable<VProgram> filtered = null;
			filtered = programs.Where(a => a.AudienceRatingUser >= userAudienceRatingFilter);
			if (visible != null)
				filtered = filtered.Where(a => a.Visible == visible);

			// Get list of Genres.
			IEnumerable<string> genres = null;
			genres = filtered.SelectMany(b => b.Genres.Select(c => c.Name)).Distinct();

			// If search terms have been specified filter on these.
			List<string> terms = PrepareSearchTerms(searchTerms);
			if ((terms != null) && (terms.Count() > 0))
				genres = genres.Where(a => a.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));

			// Determine the total unskipped/untaken entries.
			total = genres.Count();

			// Sanity check the given parameters.
			if (start < 0) start = 0;
			// A negative count asks for all results and is then capped at MAX_ENTRIES.
			if (count < 0) count = total;
			if (count > MAX_ENTRIES) count = MAX_ENTRIES;

			// Sort, take and convert to list in one.
			return (sortAscending)
				? genres.OrderBy(a => a, StringComparer.CurrentCulture).Skip(start).Take(count).ToList()
				: genres.OrderByDescending(a => a, StringComparer.CurrentCulture).Skip(start).Take(count).ToList();
		}

		/// <summary>
		/// Counts the distinct number of genres in the <paramref name="programs"/>.
		/// </summary>
		internal static int CountGenres(IEnumerable<VProgram> programs)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			// This count uses no rating, visibility or search filter, so it can exceed the total
			// that ListGenres reports.
			return programs.SelectMany(b => b.Genres.Select(c => c.Name)).Distinct().Count();
		}

		/// <summary>
		/// Lists the participants in <paramref name="programs"/>.
		/// Query optionally sorted by <paramref name="sortAscending"/>.
		/// </summary>
		/// <param name="programs">The <see cref="VProgram"/>s to search in.</param>
		/// <param name="start">The starting position in the results. Use 0 for the first result.</param>
		/// <param name="count">The amount of results to return.</param>
		/// <param name="total">Returns the total amount of results.</param>
		/// <param name="kind">The category of participants to list.</param>
		/// <param name="searchTerms">The search terms fine tuning the results.</param>
		/// <param name="userAudienceRatingFilter">The audience rating of the user making the request. Results
		/// returned will be all programs
		/// with <see cref="VProgram.AudienceRatingUser"/> equal to or greater than this value.</param>
		/// <param name="visible">Whether to only include visible items (<c>true</c>) or only hidden
		/// items (<c>false</c>). Use <c>null</c> to include both.</param>
		/// <param name="sortAscending">If set, query will be sorted ascending,
		/// else descending.</param>
		/// <returns>The results; a list of <c>string</c> participant names. Will return an empty
		/// list if no programs found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="programs"/> is <c>null</c>.</exception>
		internal static List<string> ListParticipants(IEnumerable<VProgram> programs, int start, int count, out int total,
			ParticipantKind kind, string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, bool sortAscending)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			// Select all programs that are not more restricted than the current user's permissions
			// and restricted to visible or non visisble only (if specified).
			IEnumerable<VProgram> filtered = null;
			filtered = programs.Where(a => a.AudienceRatingUser >= userAudienceRatingFilter);
			if (visible != null)
				filtered = filtered.Where(a => a.Visible == visible);

			// Get list of participants of given kinds.
			IEnumerable<ParticipantInSomething> participant = null;
			// Any takes every participant regardless of kind. Any other value keeps only
			// participants of exactly that kind.
			if (kind == ParticipantKind.Any)
				participant = filtered.SelectMany(b => b.Participants);
			else
				participant = filtered.SelectMany(b => b.Participants.Where(c => c.Kind == kind));
			// A person credited in several programs, or in several kinds under Any, is listed once
			// by name.
			IEnumerable<string> participants = participant.Select(c => c.Part.Name).Distinct();

			// If search terms have been specified filter on these.
			List<string> terms = PrepareSearchTerms(searchTerms);
			if ((terms != null) && (terms.Count() > 0))
				participants = participants.Where(a => a.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));

			// Determine the total unskipped/untaken entries.
			total = participants.Count();

			// Sanity check the given parameters.
			if (start < 0) start = 0;
			// A negative count asks for all results and is then capped at MAX_ENTRIES.
			if (count < 0) count = total;
			if (count > MAX_ENTRIES) count = MAX_ENTRIES;

			// Sort, take and convert to list in one.
			return (sortAscending)
				? participants.OrderBy(a => a, StringComparer.CurrentCulture).Skip(start).Take(count).ToList()
				: participants.OrderByDescending(a => a, StringComparer.CurrentCulture).Skip(start).Take(count).ToList();
		}

		/// <summary>
		/// Counts the distinct number of participants of given <paramref name="kind"/> in the
		/// <paramref name="programs"/>.
		/// </summary>
		internal static int CountParticipants(IEnumerable<VProgram> programs, ParticipantKind kind)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			IEnumerable<ParticipantInSomething> participant = null;
			// Any counts participants of all kinds. Any other value counts only that kind.
			if (kind == ParticipantKind.Any)
				participant = programs.SelectMany(b => b.Participants);
			else
				participant = programs.SelectMany(b => b.Participants.Where(c => c.Kind == kind));

			// This count ignores rating and visibility, and names are compared case-sensitively.
			return participant.Select(c => c.Part.Name).Distinct().Count();
		}

		/// <summary>
		/// Lists the programs in <paramref name="programs"/>, optionally filtered on <paramref name="genre"/>,
		/// <paramref name="participants"/> and search <paramref name="searchTerms"/>,
		/// and optionally sorted by <paramref name="sortBy"/>
		/// and <paramref name="sortAscending"/>.
		/// </summary>
		/// <param name="programs">The <see cref="VProgram"/>s to search in.</param>
		/// <param name="start">The starting position in the results. Use 0 for the first result.</param>
		/// <param name="count">The amount of results to return.</param>
		/// <param name="total">Returns the total amount of results.</param>
		/// <param name="category">The category of programs to return.</param>
		/// <param name="genre">The genre of programs to return.</param>
		/// <param name="participants">The participants of programs to return.</param>
		/// <param name="searchTerms">The search terms fine tuning the results.</param>
		/// <param name="seriesGuid">The series to only select programs from, or an
		/// empty guid.</param>
		/// <param name="userAudienceRatingFilter">The audience rating of the user making the request. Results
		/// returned will be all programs
		/// with <see cref="VProgram.AudienceRatingUser"/> equal to or greater than this value.</param>
		/// <param name="visible">Whether to only include visible items (<c>true</c>) or only hidden
		/// items (<c>false</c>). Use <c>null</c> to include both.</param>
		/// <param name="sortBy">Sort results by given property. Used C# property names. Use <c>null</c>
		/// to sort on the season episode value if a series <paramref name="seriesGuid"/> was specified,
		/// else the <see cref="VProgram.TitleSort"/> name.</param>
		/// <param name="sortAscending">If set, query will be sorted ascending, else descending.</param>
		/// <returns>The query results; a list of <see cref="VProgram"/>s. Will return an empty
		/// list if no programs found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="programs"/> is <c>null</c>.</exception>
		internal static List<VProgram> ListPrograms(IEnumerable<VProgram> programs, int start, int count, out int total,
			string category, string genre, Participation[] participants, string[] searchTerms, Guid seriesGuid,
			AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			// Select the programs matching the given criteria.
			// Refer to the comment in all the sort by's.
			IEnumerable<VProgram> query = programs;

			// Select programs for the specified series.
			if (seriesGuid != Guid.Empty)
				query = query.Where(a => a.Series == seriesGuid);

			// Select all programs that are not more restricted than the current user's permissions
			// and restricted to visible or non visisble only (if specified).
			query = query.Where(a => a.AudienceRatingUser >= userAudienceRatingFilter);
			if (visible != null)
				query = query.Where(a => a.Visible == visible);

			// If a category was requested select only programs from that category.
			if (!String.IsNullOrEmpty(category))
				query = query.Where(a => a.Categories.Contains(category, StringComparison.OrdinalIgnoreCase));

			// If a genre was requested select only programs from that genre.
			if (!String.IsNullOrEmpty(genre))
				query = query.Where(a => a.Genres.Contains(genre, StringComparison.OrdinalIgnoreCase));

			// If one or more participants were requested select only programs from those participants.
			if (participants != null)
			{
				if (participants.Count() > 0)
				{
					// Each participant with a name adds one more filter, so a program must match
					// every listed participant, not just any of them. Entries with an empty name
					// are skipped rather than matching everything.
					foreach (Participation p in participants)
					{
						if (!String.IsNullOrEmpty(p.Name))
						{
							// Under the C# 4 compiler used here, every lambda created in this loop
							// shares one loop variable, so a deferred filter would see only the
							// last participant when run. The ToList below runs this filter while
							// the variable still holds the current participant.
							query = query.Where(a => a.Participants.Contains(p.Name, p.Kind, StringComparison.OrdinalIgnoreCase));

							// We need to force a query to refresh the underlying source objects
							// in the query variable.
							query = query.ToList();
						}
					}
				}
			}

			// If search terms have been specified filter on these. Search the title, sort title
			// and cut title, and the studio, review and plot fields (summary optional).
			List<string> terms = PrepareSearchTerms(searchTerms);
			if ((terms != null) && (terms.Count() > 0))
			{
				// Each term list is matched against each field separately. A program is kept when
				// any term occurs in any of the ten fields, compared case-insensitively.
				IEnumerable<VProgram> t1 = query.Where(a => a.TitleDisplay.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t2 = query.Where(a => a.TitleSort.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t3 = query.Where(a => a.TitleCutName.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t4 = query.Where(a => a.Studio.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t5 = query.Where(a => a.Plot.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t6 = query.Where(a => a.PlotSummary.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t7 = query.Where(a => a.Review.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t8 = query.Where(a => a.Categories.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VProgram> t9 = query.Where(a => a.Genres.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VProgram> t10 = query.Where(a => a.Participants.Where(b => b.Part.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				// Union removes programs that matched more than one field, so a program appears
				// once however many fields hit. The order follows first appearance, t1 first,
				// though the sort below reorders it anyway.
				query = t1.Union(t2).Union(t3).Union(t4).Union(t5).Union(t6).Union(t7).Union(t8).Union(t9).Union(t10);
			}

			// Determine the total unskipped/untaken entries.
			total = query.Count();

			// Sanity check the given parameters.
			if (start < 0) start = 0;
			// A negative count asks for all results, and the cap below limits it. For example, -1
			// with a total of 40 gives 40, and -1 with a total of 400 gives 100.
			if (count < 0) count = total;
			if (count > MAX_ENTRIES) count = MAX_ENTRIES;

			// Determine the 'OrderBy' statement. I made it this complicated as we can't use reflection
			// to determine the C# property name as Linq doesn't support this. We could use ReflectionHelper
			// helper method, but this would return the cached 'PropertyInfo' meaning is host specific; we
			// need to create a host agnostic solution.
			// If no order by specified, sort via season-episode if series, else title.
			if (String.IsNullOrEmpty(sortBy))
			{
				sortBy = "TitleSort";
				// Inside a series the natural order is by season, then episode. Otherwise the
				// title sort key is used.
				if (seriesGuid != Guid.Empty)
					sortBy = "SeasonEpisode";
			}
			// The sort name is matched without regard to case. An unknown name falls through to
			// the title sort.
			switch (sortBy.ToUpper())
			{
				case "ART":
					query = (sortAscending)
						? query.OrderBy(a => a.ArtMD5)
						: query.OrderByDescending(a => a.ArtMD5);
					break;

				case "CREATED":
					query = (sortAscending)
						? query.OrderBy(a => a.Created)
						: query.OrderByDescending(a => a.Created);
					break;

				case "EDITED":
					query = (sortAscending)
						? query.OrderBy(a => a.Edited)
						: query.OrderByDescending(a => a.Edited);
					break;

				case "EXPIRES":
					// Expiration uses dedicated comparers for each direction rather than simply
					// reversing one, so their handling of unset values stays as those comparers
					// define it.
					query = (sortAscending)
						? query.OrderBy(a => a.Expires, new EltaTo.Media.Comparers.CompareExpirationAscending())
						: query.OrderByDescending(a => a.Expires, new EltaTo.Media.Comparers.CompareExpirationDescending());
					break;

				case "VISIBLE":
					query = (sortAscending)
						? query.OrderBy(a => a.Visible)
						: query.OrderByDescending(a => a.Visible);
					break;

				case "TITLEDISPLAY":
					query = (sortAscending)
						? query.OrderBy(a => a.TitleDisplay, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.TitleDisplay, StringComparer.CurrentCulture);
					break;

				case "RUNNINGTIME":
					query = (sortAscending)
						? query.OrderBy(a => a.RunningTime)
						: query.OrderByDescending(a => a.RunningTime);
					break;

				case "ASPECTRATIO":
					query = (sortAscending)
						? query.OrderBy(a => a.VideoAspectRatio)
						: query.OrderByDescending(a => a.VideoAspectRatio);
					break;

				case "AUDIENCERATING":
					query = (sortAscending)
						? query.OrderBy(a => a.AudienceRating)
						: query.OrderByDescending(a => a.AudienceRating);
					break;

				case "RELEASEDATE":
					query = (sortAscending)
						? query.OrderBy(a => a.ReleaseDate)
						: query.OrderByDescending(a => a.ReleaseDate);
					break;

				case "STARRATING":
					query = (sortAscending)
						? query.OrderBy(a => a.StarRating)
						: query.OrderByDescending(a => a.StarRating);
					break;

				case "LASTPLAYEDON":
					// Season and episode stay ascending in both directions. Only the last played
					// time is reversed, and ties are broken by season, then episode.
					query = (sortAscending)
						? query.OrderBy(a => a.LastPlayedOn).ThenBy(b => b.Season).ThenBy(b => b.Episode)
						: query.OrderByDescending(a => a.LastPlayedOn).ThenBy(b => b.Season).ThenBy(b => b.Episode);
					break;

				case "SEASONEPISODE":
					// In descending order both season and episode are reversed, so the last
					// episode of the last season comes first.
					query = (sortAscending)
						? query.OrderBy(a => a.Season).ThenBy(b => b.Episode)
						: query.OrderByDescending(a => a.Season).ThenByDescending(b => b.Episode);
					break;

				case "TITLESORT":
				default:
					// This branch sorts on the title sort key and then goes through the copying
					// loop at the end of the method.
					query = (sortAscending)
						? query.OrderBy(a => a.TitleSort, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.TitleSort, StringComparer.CurrentCulture);
					break;
			}

			// Extract cloned results from query.
			List<VProgram> results = new List<VProgram>();
			// Paging happens after sorting, so start and count refer to positions in the sorted
			// order. Each returned program is a deep copy.
			foreach (VProgram t in query.Skip(start).Take(count))
				results.Add(t.DeepClone());

			return results;
		}

		/// <summary>
		/// Counts the number of programs in the <paramref name="programs"/> part of the given series.
		/// </summary>
		internal static int CountProgramsInSeries(IEnumerable<VProgram> programs, Guid seriesGuid)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			IEnumerable<VProgram> query = programs;
			// An empty guid counts every program, not those without a series.
			if (seriesGuid != Guid.Empty)
				query = query.Where(a => a.Series == seriesGuid);

			// The count applies no rating or visibility filter.
			return query.Count();
		}

		/// <summary>
		/// Lists the programs in <paramref name="programs"/> that are part of the given
		/// <paramref name="mediums"/>, optionally filtered on
		/// search <paramref name="searchTerms"/>,
		/// and optionally sorted by <paramref name="sortBy"/>
		/// and <paramref name="sortAscending"/>.
		/// </summary>
		/// <param name="mediums">The <see cref="VMedium"/>s to search in.</param>
		/// <param name="programs">The <see cref="VProgram"/>s to search in.</param>
		/// <param name="start">The starting position in the results. Use 0 for the first result.</param>
		/// <param name="count">The amount of results to return.</param>
		/// <param name="total">Returns the total amount of results.</param>
		/// <param name="searchTerms">The search terms fine tuning the results.</param>
		/// <param name="mediumGuid">The medium 'in' which to select programs.</param>
		/// <param name="userAudienceRatingFilter">The audience rating of the user making the request. Results
		/// returned will be all programs
		/// with <see cref="VProgram.AudienceRatingUser"/> equal to or greater than this value.</param>
		/// <param name="visible">Whether to only include visible items (<c>true</c>) or only hidden
		/// items (<c>false</c>). Use <c>null</c> to include both.</param>
		/// <param name="sortBy">Sort results by given property. Used C# property names. Use <c>null</c>
		/// to sort on the season-episode values.</param>
		/// <param name="sortAscending">If set, query will be sorted ascending, else descending.</param>
		/// <returns>The query results; a list of <see cref="VProgram"/>s. Will return an empty
		/// list if no programs found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="mediums"/> is <c>null</c> or
		/// <paramref name="programs"/> is <c>null</c>.</exception>
		internal static List<VProgram> ListPrograms(IEnumerable<VMedium> mediums, IEnumerable<VProgram> programs,
			int start, int count, out int total, string[] searchTerms, Guid mediumGuid,
			AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
		{
			if (mediums == null)
				throw new ArgumentNullException("mediums");
			if (programs == null)
				throw new ArgumentNullException("programs");

			// Select the programs matching the given criteria.
			// Refer to the comment in all the sort by's.
			IEnumerable<VProgram> query = null;

			// Select all the programs in the medium.
			IEnumerable<Guid> pGuids = mediums
				.Where(a => a.Guid == mediumGuid)
				.SelectMany(b => b.Programs);
			// The join yields a program once for each time its guid is listed in the medium.
			// Programs listed in the medium but absent from the programs collection are dropped.
			query = programs.Join(pGuids, p => p.Guid, programGuid => programGuid, (p, programGuid) => p);

			// Select all programs that are not more restricted than the current user's permissions
			// and restricted to visible or non visisble only (if specified).
			query = query.Where(a => a.AudienceRatingUser >= userAudienceRatingFilter);
			if (visible != null)
				query = query.Where(a => a.Visible == visible);

			// If search terms have been specified filter on these. Search the title, sort title
			// and cut title, and the studio, review and plot fields (summary optional).
			List<string> terms = PrepareSearchTerms(searchTerms);
			if ((terms != null) && (terms.Count() > 0))
			{
				// A program is kept when any term occurs, case-insensitively, in any one of these
				// ten fields.
				IEnumerable<VProgram> t1 = query.Where(a => a.TitleDisplay.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t2 = query.Where(a => a.TitleSort.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t3 = query.Where(a => a.TitleCutName.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t4 = query.Where(a => a.Studio.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t5 = query.Where(a => a.Plot.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t6 = query.Where(a => a.PlotSummary.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t7 = query.Where(a => a.Review.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VProgram> t8 = query.Where(a => a.Categories.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VProgram> t9 = query.Where(a => a.Genres.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VProgram> t10 = query.Where(a => a.Participants.Where(b => b.Part.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				// Union removes programs found by several field searches, so each program is
				// counted once in the total below.
				query = t1.Union(t2).Union(t3).Union(t4).Union(t5).Union(t6).Union(t7).Union(t8).Union(t9).Union(t10);
			}

			// Determine the total unskipped/untaken entries.
			total = query.Count();

			// Sanity check the given parameters.
			if (start < 0) start = 0;
			// A negative count asks for all results and is then capped at MAX_ENTRIES.
			if (count < 0) count = total;
			if (count > MAX_ENTRIES) count = MAX_ENTRIES;

			// Determine the 'OrderBy' statement. I made it this complicated as we can't use reflection
			// to determine the C# property name as Linq doesn't support this. We could use ReflectionHelper
			// helper method, but this would return the cached 'PropertyInfo' meaning is host specific; we
			// need to create a host agnostic solution.
			// If no order by specified, sort via season-episode.
			if (String.IsNullOrEmpty(sortBy))
				sortBy = "SeasonEpisode";
			// The sort name is matched without regard to case. An unknown name falls through to
			// the title sort.
			switch (sortBy.ToUpper())
			{
				case "ART":
					query = (sortAscending)
						? query.OrderBy(a => a.ArtMD5)
						: query.OrderByDescending(a => a.ArtMD5);
					break;

				case "CREATED":
					query = (sortAscending)
						? query.OrderBy(a => a.Created)
						: query.OrderByDescending(a => a.Created);
					break;

				case "EDITED":
					query = (sortAscending)
						? query.OrderBy(a => a.Edited)
						: query.OrderByDescending(a => a.Edited);
					break;

				case "EXPIRES":
					query = (sortAscending)
						? query.OrderBy(a => a.Expires)
						: query.OrderByDescending(a => a.Expires);
					break;

				case "VISIBLE":
					query = (sortAscending)
						? query.OrderBy(a => a.Visible)
						: query.OrderByDescending(a => a.Visible);
					break;

				case "TITLEDISPLAY":
					query = (sortAscending)
						? query.OrderBy(a => a.TitleDisplay, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.TitleDisplay, StringComparer.CurrentCulture);
					break;

				case "RUNNINGTIME":
					query = (sortAscending)
						? query.OrderBy(a => a.RunningTime)
						: query.OrderByDescending(a => a.RunningTime);
					break;

				case "ASPECTRATIO":
					query = (sortAscending)
						? query.OrderBy(a => a.VideoAspectRatio)
						: query.OrderByDescending(a => a.VideoAspectRatio);
					break;

				case "AUDIENCERATING":
					query = (sortAscending)
						? query.OrderBy(a => a.AudienceRating)
						: query.OrderByDescending(a => a.AudienceRating);
					break;

				case "RELEASEDATE":
					query = (sortAscending)
						? query.OrderBy(a => a.ReleaseDate)
						: query.OrderByDescending(a => a.ReleaseDate);
					break;

				case "STARRATING":
					query = (sortAscending)
						? query.OrderBy(a => a.StarRating)
						: query.OrderByDescending(a => a.StarRating);
					break;

				case "LASTPLAYEDON":
					query = (sortAscending)
						? query.OrderBy(a => a.LastPlayedOn).ThenBy(b => b.Season).ThenBy(b => b.Episode)
						: query.OrderByDescending(a => a.LastPlayedOn).ThenBy(b => b.Season).ThenBy(b => b.Episode);
					break;

				case "SEASONEPISODE":
					query = (sortAscending)
						? query.OrderBy(a => a.Season).ThenBy(b => b.Episode)
						: query.OrderByDescending(a => a.Season).ThenByDescending(b => b.Episode);
					break;

				case "TITLESORT":
				default:
					// This branch sorts on the title sort key and then goes through the copying
					// loop below.
					query = (sortAscending)
						? query.OrderBy(a => a.TitleSort, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.TitleSort, StringComparer.CurrentCulture);
					break;
			}

			// Extract cloned results from query.
			List<VProgram> results = new List<VProgram>();
			// Each returned program is deep copied after sorting and paging.
			foreach (VProgram t in query.Skip(start).Take(count))
				results.Add(t.DeepClone());

			return results;
		}

		/// <summary>
		/// Returns deep copies of every program that WillExpireIn reports for the given span. There
		/// is no paging, count cap, rating or visibility filter.
		/// </summary>
		public static List<VProgram> ListExpiringPrograms(IEnumerable<VProgram> programs, TimeSpan? timeSpan)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");

			// The null or non-null span is passed straight to WillExpireIn, which decides what
			// each case means.
			IEnumerable<VProgram> query = programs.Where(a => a.WillExpireIn(timeSpan));

			// Extract cloned results from query.
			List<VProgram> results = new List<VProgram>();
			// The whole result is copied, so the list size is bounded only by the input.
			foreach (VProgram t in query)
				results.Add(t.DeepClone());

			return results;
		}

		/// <summary>
		/// Lists the series for <paramref name="programs"/> that <b>also</b> occur in
		/// <paramref name="series"/>, optionally filtered on <paramref name="participants"/>,
		/// <paramref name="genre"/> and search <paramref name="searchTerms"/>,
		/// and optionally sorted by <paramref name="sortBy"/>
		/// and <paramref name="sortAscending"/>.
		/// </summary>
		/// <param name="programs">The programs to use in the query, to determine which series
		/// match the query.</param>
		/// <param name="series">The series to search in.</param>
		/// <param name="start">The starting position in the results. Use 0 for the first result.</param>
		/// <param name="count">The amount of results to return.</param>
		/// <param name="total">Returns the total amount of results.</param>
		/// <param name="category">The category of series to return.</param>
		/// <param name="genre">The genre of series to return.</param>
		/// <param name="participants">The participants of series to return.</param>
		/// <param name="searchTerms">The search terms fine tuning the results.</param>
		/// <param name="userAudienceRatingFilter">The audience rating of the user making the request. Results
		/// returned will be all series with programs
		/// with <see cref="VProgram.AudienceRatingUser"/> equal to or greater than this value.</param>
		/// <param name="visible">Whether to only include visible items (<c>true</c>) or only hidden
		/// items (<c>false</c>). Use <c>null</c> to include both.</param>
		/// <param name="sortBy">Sort results by given property. Used C# property names. Use <c>null</c>
		/// to sort on the <see cref="VSeries.Title"/> name.</param>
		/// <param name="sortAscending">If set, query will be sorted ascending, else descending.</param>
		/// <returns>The query results; a list of <see cref="VSeries"/>. Will return an empty
		/// list if no series found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="programs"/> is <c>null</c> or
		/// <paramref name="series"/> is <c>null</c>.</exception>
		internal static List<VSeries> ListSeries(IEnumerable<VProgram> programs, IDictionary<Guid, VSeries> series,
			int start, int count, out int total, string category, string genre, Participation[] participants,
			string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");
			if (series == null)
				throw new ArgumentNullException("series");

			// Select the series matching the given criteria.
			// Refer to the comment in all the sort by's.
			IEnumerable<VSeries> query = null;
			IEnumerable<VProgram> p = null;

			// Select the subset of programs to use in determining the series.
			p = programs;

			// If a category is specified we only select series that have at least one program
			// in that specific category.
			if (!String.IsNullOrEmpty(category))
				p = p.Where(a => a.Categories.Contains(category, StringComparison.OrdinalIgnoreCase));

			// If a genre is specified we only select series that have at least one program
			// in that specific genre.
			if (!String.IsNullOrEmpty(genre))
				p = p.Where(a => a.Genres.Contains(genre, StringComparison.OrdinalIgnoreCase));

			// If one or more participants are specified we only select series that have at least one program
			// credited to that participant.
			if (participants != null)
			{
				if (participants.Count() > 0)
				{
					// Each named participant narrows the program set further, so a series is kept
					// only if one of its programs credits all listed participants.
					foreach (Participation participant in participants)
					{
						if (!String.IsNullOrEmpty(participant.Name))
						{
							// Under the C# 4 compiler every lambda in this loop shares one loop
							// variable, so the filter has to run in this same pass. The ToList
							// below runs it at once, so each participant's filter binds its own
							// name and kind.
							p = p.Where(a => a.Participants.Contains(participant.Name, participant.Kind, StringComparison.OrdinalIgnoreCase));

							// We need to force a query to refresh the underlying source objects
							// in the query variable.
							p = p.ToList();
						}
					}
				}
			}

			// Select all programs that are not more restricted than the current user's permissions
			// and restricted to visible or non visisble only (if specified).
			p = p.Where(a => a.AudienceRatingUser >= userAudienceRatingFilter);
			if (visible != null)
				p = p.Where(a => a.Visible == visible);

			// Select the subset of series we are interested in.
			List<Guid> seriesGuids = p.Select(a => a.Series).Distinct().ToList();
			// Series are chosen by key from the dictionary. A program whose series guid is not a
			// key adds nothing.
			query = series.Where(a => a.Key.EqualsAny<Guid>(seriesGuids)).Select(a => a.Value).ToList();

			// If search terms have been specified filter on these. Search the titles and description,
			// and the common categories, genres, actors and directors.
			List<string> terms = PrepareSearchTerms(searchTerms);
			if ((terms != null) && (terms.Count() > 0))
			{
				// Matching runs against the series' own titles and description and against the
				// categories, genres, actors and directors its aggregate holds in common.
				IEnumerable<VSeries> s1 = query.Where(a => a.TitleDisplay.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VSeries> s2 = query.Where(a => a.Title.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VSeries> s3 = query.Where(a => a.Description.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VSeries> s4 = query.Where(a => a.Aggregate.CategoriesCommon.Where(b => b.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VSeries> s5 = query.Where(a => a.Aggregate.GenresCommon.Where(b => b.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VSeries> s6 = query.Where(a => a.Aggregate.ActorsCommon.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VSeries> s7 = query.Where(a => a.Aggregate.DirectorsCommon.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				// Union drops series matched by several fields, so the total counts each series
				// once.
				query = s1.Union(s2).Union(s3).Union(s4).Union(s5).Union(s6).Union(s7);
			}

			// Determine the total unskipped/untaken entries.
			return ListAllSeries(query, start, count, out total, sortBy, sortAscending);
		}

		/// <summary>
		/// Sorts, pages and deep copies a set of series. The total covers all the given series.
		/// Aggregate properties supply the sort keys for per-program values such as running time
		/// and rating.
		/// </summary>
		internal static List<VSeries> ListAllSeries(IEnumerable<VSeries> series, int start, int count, out int total, string sortBy, bool sortAscending)
		{
			if (series == null)
				throw new ArgumentNullException("series");

			IEnumerable<VSeries> query = null;

			// The input is materialized once, so counting and sorting below do not re-run the
			// caller's query.
			query = series.ToList();

			total = query.Count();

			// Sanity check the given parameters.
			if (start < 0) start = 0;
			// A negative count asks for all results and is then capped at MAX_ENTRIES.
			if (count < 0) count = total;
			if (count > MAX_ENTRIES) count = MAX_ENTRIES;

			// Determine the 'OrderBy' statement. I made it this complicated as we can't use reflection
			// to determine the C# property name as Linq doesn't support this. We could use ReflectionHelper
			// helper method, but this would return the cached 'PropertyInfo' meaning is host specific; we
			// need to create a host agnostic solution.
			// If no order by specified, sort via title.
			if (String.IsNullOrEmpty(sortBy))
				sortBy = "TitleSort";
			// The sort name is matched without regard to case. An unknown name falls through to
			// sorting on Title.
			switch (sortBy.ToUpper())
			{
				case "ART":
					query = (sortAscending)
						? query.OrderBy(a => a.ArtMD5)
						: query.OrderByDescending(a => a.ArtMD5);
					break;

				case "CREATED":
					query = (sortAscending)
						? query.OrderBy(a => a.Created)
						: query.OrderByDescending(a => a.Created);
					break;

				case "EDITED":
					query = (sortAscending)
						? query.OrderBy(a => a.Edited)
						: query.OrderByDescending(a => a.Edited);
					break;

				case "EXPIRES":
					query = (sortAscending)
						? query.OrderBy(a => a.Expires, new EltaTo.Media.Comparers.CompareExpirationAscending())
						: query.OrderByDescending(a => a.Expires, new EltaTo.Media.Comparers.CompareExpirationDescending());
					break;

				case "VISIBLE":
					query = (sortAscending)
						? query.OrderBy(a => a.Visible)
						: query.OrderByDescending(a => a.Visible);
					break;

				case "TITLEDISPLAY":
					query = (sortAscending)
						? query.OrderBy(a => a.TitleDisplay, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.TitleDisplay, StringComparer.CurrentCulture);
					break;

				case "RUNNINGTIME":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.RunningTime)
						: query.OrderByDescending(a => a.Aggregate.RunningTime);
					break;

				case "ASPECTRATIO":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.VideoAspectRatio)
						: query.OrderByDescending(a => a.Aggregate.VideoAspectRatio);
					break;

				case "AUDIENCERATING":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.AudienceRating)
						: query.OrderByDescending(a => a.Aggregate.AudienceRating);
					break;

				case "RELEASEDATE":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.ReleaseDate)
						: query.OrderByDescending(a => a.Aggregate.ReleaseDate);
					break;

				case "STARRATING":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.StarRatingAverage)
						: query.OrderByDescending(a => a.Aggregate.StarRatingAverage);
					break;

				case "LASTPLAYEDON":
					// Series with the same last played time are ordered by title ascending in
					// either direction.
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.LastPlayedOn).ThenBy(a => a.Title, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.Aggregate.LastPlayedOn).ThenBy(a => a.Title, StringComparer.CurrentCulture);
					break;

				case "TITLESORT":
				default:
					// This branch orders on Title even though it is named TITLESORT, then goes
					// through the copying loop below.
					query = (sortAscending)
						? query.OrderBy(a => a.Title, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.Title, StringComparer.CurrentCulture);
					break;
			}

			// Extract cloned results from query.
			List<VSeries> results = new List<VSeries>();
			// The results are deep copied after sorting and paging.
			foreach (VSeries t in query.Skip(start).Take(count))
				results.Add(t.DeepClone());

			return results;
		}

		/// <summary>
		/// Lists the mediums for <paramref name="programs"/> that <b>also</b> occur in
		/// <paramref name="mediums"/>, optionally filtered on <paramref name="participants"/>,
		/// <paramref name="genre"/> and search <paramref name="searchTerms"/>,
		/// and optionally sorted by <paramref name="sortBy"/>
		/// and <paramref name="sortAscending"/>.
		/// </summary>
		/// <param name="programs">The programs to use in the query, to determine which mediums
		/// match the query.</param>
		/// <param name="mediums">The mediums to search in.</param>
		/// <param name="start">The starting position in the results. Use 0 for the first result.</param>
		/// <param name="count">The amount of results to return.</param>
		/// <param name="total">Returns the total amount of results.</param>
		/// <param name="category">The category of mediums to return.</param>
		/// <param name="genre">The genre of mediums to return.</param>
		/// <param name="participants">The participants of mediums to return.</param>
		/// <param name="searchTerms">The search terms fine tuning the results.</param>
		/// <param name="userAudienceRatingFilter">The audience rating of the user making the request. Results
		/// returned will be all mediums with programs
		/// with <see cref="VProgram.AudienceRatingUser"/> equal to or greater than this value.</param>
		/// <param name="visible">Whether to only include visible items (<c>true</c>) or only hidden
		/// items (<c>false</c>). Use <c>null</c> to include both.</param>
		/// <param name="sortBy">Sort results by given property. Used C# property names. Use <c>null</c>
		/// to sort on the <see cref="VMedium.Title"/> name.</param>
		/// <param name="sortAscending">If set, query will be sorted ascending, else descending.</param>
		/// <returns>The query results; a list of <see cref="VMedium"/>. Will return an empty
		/// list if no mediums found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="programs"/> is <c>null</c> or
		/// <paramref name="mediums"/> is <c>null</c>.</exception>
		internal static List<VMedium> ListMediums(IEnumerable<VProgram> programs, IDictionary<Guid, VMedium> mediums,
			int start, int count, out int total, string category, string genre, Participation[] participants,
			string[] searchTerms, AudienceRating userAudienceRatingFilter, bool? visible, string sortBy, bool sortAscending)
		{
			if (programs == null)
				throw new ArgumentNullException("programs");
			if (mediums == null)
				throw new ArgumentNullException("mediums");

			// Select the mediums matching the given criteria.
			// Refer to the comment in all the sort by's.
			IEnumerable<VMedium> query = null;
			IEnumerable<VProgram> p = null;

			// Select the subset of programs to use in determining the mediums.
			p = programs;

			// If a category is specified we only select meduims that have at least one program
			// in that specific category.
			if (!String.IsNullOrEmpty(category))
				p = p.Where(a => a.Categories.Contains(category, StringComparison.OrdinalIgnoreCase));

			// If a genre is specified we only select mediums that have at least one program
			// in that specific genre.
			if (!String.IsNullOrEmpty(genre))
				p = p.Where(a => a.Genres.Contains(genre, StringComparison.OrdinalIgnoreCase));

			// If one or more participants are specified we only select mediums that have at least one program
			// credited to that participant.
			if (participants != null)
			{
				if (participants.Count() > 0)
				{
					// Each named participant narrows the program set further, so a medium is kept
					// only if one of its programs credits all listed participants.
					foreach (Participation participant in participants)
					{
						if (!String.IsNullOrEmpty(participant.Name))
						{
							// Under the C# 4 compiler every lambda in this loop shares one loop
							// variable, so the filter has to run in this same pass. The ToList
							// below runs it at once, so each participant's filter binds its own
							// name and kind.
							p = p.Where(a => a.Participants.Contains(participant.Name, participant.Kind, StringComparison.OrdinalIgnoreCase));

							// We need to force a query to refresh the underlying source objects
							// in the query variable.
							p = p.ToList();
						}
					}
				}
			}

			// Select all programs that are not more restricted than the current user's permissions
			// and restricted to visible or non visisble only (if specified).
			p = p.Where(a => a.AudienceRatingUser >= userAudienceRatingFilter);
			if (visible != null)
				p = p.Where(a => a.Visible == visible);

			// Select the subset of mediums we are interested in.
			List<Guid> progGuids = p.Select(a => a.Guid).Distinct().ToList();
			// A medium is kept when it lists any of the remaining program guids. Only the
			// dictionary's values are returned, and the list is materialized once.
			query = mediums.Where(a => a.Value.Programs.ContainsAny(progGuids)).Select(a => a.Value).ToList();

			// If search terms have been specified filter on these. Search the titles, and the
			// common categories, genres, actors and directors.
			List<string> terms = PrepareSearchTerms(searchTerms);
			if ((terms != null) && (terms.Count() > 0))
			{
				// Mediums are matched on their titles and on the categories, genres, actors and
				// directors their aggregate holds in common.
				IEnumerable<VMedium> m1 = query.Where(a => a.TitleDisplay.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VMedium> m2 = query.Where(a => a.Title.ContainsAny(terms, StringComparison.OrdinalIgnoreCase));
				IEnumerable<VMedium> m3 = query.Where(a => a.Aggregate.CategoriesCommon.Where(b => b.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VMedium> m4 = query.Where(a => a.Aggregate.GenresCommon.Where(b => b.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VMedium> m5 = query.Where(a => a.Aggregate.ActorsCommon.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				IEnumerable<VMedium> m6 = query.Where(a => a.Aggregate.DirectorsCommon.Where(b => b.Name.ContainsAny(terms, StringComparison.OrdinalIgnoreCase)).Count() > 0);
				// Union drops mediums matched by several fields, so the total counts each medium
				// once.
				query = m1.Union(m2).Union(m3).Union(m4).Union(m5).Union(m6);
			}

			// Determine the total unskipped/untaken entries.
			total = query.Count();

			// Sanity check the given parameters.
			if (start < 0) start = 0;
			// A negative count asks for all results and is then capped at MAX_ENTRIES.
			if (count < 0) count = total;
			if (count > MAX_ENTRIES) count = MAX_ENTRIES;

			// Determine the 'OrderBy' statement. I made it this complicated as we can't use reflection
			// to determine the C# property name as Linq doesn't support this. We could use ReflectionHelper
			// helper method, but this would return the cached 'PropertyInfo' meaning is host specific; we
			// need to create a host agnostic solution.
			// If no order by specified, sort via title.
			if (String.IsNullOrEmpty(sortBy))
				sortBy = "TitleSort";
			// The sort name is matched without regard to case. An unknown name falls through to
			// sorting on Title, then disc number, then disc side.
			switch (sortBy.ToUpper())
			{
				case "ART":
					query = (sortAscending)
						? query.OrderBy(a => a.ArtMD5)
						: query.OrderByDescending(a => a.ArtMD5);
					break;

				case "CREATED":
					query = (sortAscending)
						? query.OrderBy(a => a.Created)
						: query.OrderByDescending(a => a.Created);
					break;

				case "EDITED":
					query = (sortAscending)
						? query.OrderBy(a => a.Edited)
						: query.OrderByDescending(a => a.Edited);
					break;

				case "EXPIRES":
					query = (sortAscending)
						? query.OrderBy(a => a.Expires, new EltaTo.Media.Comparers.CompareExpirationAscending())
						: query.OrderByDescending(a => a.Expires, new EltaTo.Media.Comparers.CompareExpirationDescending());
					break;

				case "VISIBLE":
					query = (sortAscending)
						? query.OrderBy(a => a.Visible)
						: query.OrderByDescending(a => a.Visible);
					break;

				case "TITLEDISPLAY":
					query = (sortAscending)
						? query.OrderBy(a => a.TitleDisplay, StringComparer.CurrentCulture)
						: query.OrderByDescending(a => a.TitleDisplay, StringComparer.CurrentCulture);
					break;

				case "KIND":
					query = (sortAscending)
						? query.OrderBy(a => a.Kind)
						: query.OrderByDescending(a => a.Kind);
					break;

				// Both names give the same order, by disc count and then by disc number.
				case "DISCCOUNT": // Fall through
				case "DISCNUMBER":
					query = (sortAscending)
						? query.OrderBy(a => a.DiscCount).ThenBy(b => b.DiscNumber)
						: query.OrderByDescending(a => a.DiscCount).ThenByDescending(b => b.DiscNumber);
					break;

				case "RUNNINGTIME":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.RunningTime)
						: query.OrderByDescending(a => a.Aggregate.RunningTime);
					break;

				case "ASPECTRATIO":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.VideoAspectRatio)
						: query.OrderByDescending(a => a.Aggregate.VideoAspectRatio);
					break;

				case "AUDIENCERATING":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.AudienceRating)
						: query.OrderByDescending(a => a.Aggregate.AudienceRating);
					break;

				case "RELEASEDATE":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.ReleaseDate)
						: query.OrderByDescending(a => a.Aggregate.ReleaseDate);
					break;

				case "STARRATING":
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.StarRatingAverage)
						: query.OrderByDescending(a => a.Aggregate.StarRatingAverage);
					break;

				case "LASTPLAYEDON":
					// Ties on last played time are ordered by title, disc number and disc side,
					// always ascending.
					query = (sortAscending)
						? query.OrderBy(a => a.Aggregate.LastPlayedOn).ThenBy(a => a.Title, StringComparer.CurrentCulture).ThenBy(a => a.DiscNumber).ThenBy(a => a.DiscSide)
						: query.OrderByDescending(a => a.Aggregate.LastPlayedOn).ThenBy(a => a.Title, StringComparer.CurrentCulture).ThenBy(a => a.DiscNumber).ThenBy(a => a.DiscSide);
					break;

				case "TITLESORT":
				default:
					// This branch goes through the copying loop below. Ties on title are ordered
					// by disc number and then side, in the same direction as the title.
					query = (sortAscending)
						? query.OrderBy(a => a.Title, StringComparer.CurrentCulture).ThenBy(a => a.DiscNumber).ThenBy(a => a.DiscSide)
						: query.OrderByDescending(a => a.Title, StringComparer.CurrentCulture).ThenByDescending(a => a.DiscNumber).ThenByDescending(a => a.DiscSide);
					break;
			}

			// Extract cloned results from query.
			List<VMedium> results = new List<VMedium>();
			// Each returned medium is deep copied after sorting and paging.
			foreach (VMedium t in query.Skip(start).Take(count))
				results.Add(t.DeepClone());

			return results;
		}

		#endregion
	}
}
