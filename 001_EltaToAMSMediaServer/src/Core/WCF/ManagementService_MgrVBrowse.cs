/*
 * Read-only browsing of the video database for management clients: categories, genres,
 * participants, programs, series and mediums. Each method forwards to ServerCore's VDatabase. List
 * methods first clamp count to maxcount, pass start, search terms, filters and sorting through
 * unchanged, and return the page along with the full match count via total. Get and list methods
 * for programs, series and mediums first sleep for delay milliseconds when it is positive, while
 * the name lists sleep for auxdelay unconditionally. Total methods neither sleep nor clamp.
 */
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Core.WCF;
using EltaTo.Media.Generic;
#region Include Packages

using System;
using System.Collections.Generic;
using System.Threading;
using Alvotor.Logging;
using EltaTo.Media.Video;
using EltaTo.SNEBS;

#endregion

namespace EltaTo.AMS.MediaServer.Core.WCF
{
	public partial class ManagementService : IMgrVBrowseContract
	{
		#region Browsing Categories, Genres, Participants, Series, Programs, Mediums

		public List<string> ListVCategories(
			  int start, int count, out int total
			, string[] searchTerms
			, AudienceRating userAudienceRatingFilter = AudienceRating.NotRated
			, bool? visible = true
			, bool sortAscending = true
			)
		{
			// Runs on every call, with no positive check as the delay-guarded methods have;
			// Thread.Sleep(0) only yields the rest of the time slice.
			Thread.Sleep(auxdelay);

			// Clamping example with maxcount 100: count 250 becomes 100, count -1 also becomes 100
			// so a negative count means a full page, and count 0 stays 0. start is never adjusted.
			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			// total is assigned by the database call through the out parameter.
			return ServerCore
				.GetInstance()
				.VDatabase
				.ListCategories(start, count, out total, searchTerms, userAudienceRatingFilter, visible, sortAscending);
		}

		public int TotalVCategories()
		{
			return ServerCore
				.GetInstance()
				.VDatabase
				.CountCategories();
		}

		public List<string> ListVGenres(
			  int start, int count, out int total
			, string[] searchTerms
			, AudienceRating userAudienceRatingFilter = AudienceRating.NotRated
			, bool? visible = true
			, bool sortAscending = true
			)
		{
			Thread.Sleep(auxdelay);

			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			return ServerCore
				.GetInstance()
				.VDatabase
				.ListGenres(start, count, out total, searchTerms, userAudienceRatingFilter, visible, sortAscending);
		}

		public int TotalVGenres()
		{
			return ServerCore
				.GetInstance()
				.VDatabase
				.CountGenres();
		}

		public List<string> ListVParticipants(
			  int start, int count, out int total
			, string[] searchTerms
			, ParticipantKind kind = ParticipantKind.Unknown
			, AudienceRating userAudienceRatingFilter = AudienceRating.NotRated
			, bool? visible = true
			, bool sortAscending = true
			)
		{
			Thread.Sleep(auxdelay);

			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			return ServerCore
				.GetInstance()
				.VDatabase
				.ListParticipants(start, count, out total, searchTerms, kind, userAudienceRatingFilter, visible, sortAscending);
		}

		/// <summary>
		/// Counts participants of the given kind, Unknown by default.
		/// </summary>
		public int TotalVParticipants(ParticipantKind kind = ParticipantKind.Unknown)
		{
			return ServerCore
				.GetInstance()
				.VDatabase
				.CountParticipants(kind);
		}

		/// <summary>
		/// The database result is returned as is; GetVMediumEnvelopeFromProgram treats a null from
		/// GetProgram as a missing program.
		/// </summary>
		public VProgram GetVProgram(Guid guid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			return ServerCore
				.GetInstance()
				.VDatabase
				.GetProgram(guid);
		}

		/// <summary>
		/// Passes category, genre, participants, search terms and seriesGuid to ListPrograms;
		/// ListVProgramsInMedium uses another ListPrograms overload that takes a medium Guid
		/// instead.
		/// </summary>
		public List<VProgram> ListVPrograms(
			  int start, int count, out int total
			, string category
			, string genre
			, Participation[] participants
			, string[] searchTerms
			, Guid seriesGuid
			, AudienceRating userAudienceRatingFilter
			, bool? visible
			, string sortBy
			, bool sortAscending)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			return ServerCore
				.GetInstance()
				.VDatabase
				.ListPrograms(start, count, out total
					, category
					, genre
					, participants
					, searchTerms
					, seriesGuid
					, userAudienceRatingFilter
					, visible
					, sortBy, sortAscending);
		}

		public List<VProgram> ListVProgramsInMedium(
			  int start, int count, out int total
			, string[] searchTerms
			, Guid mediumGuid
			, AudienceRating userAudienceRatingFilter
			, bool? visible
			, string sortBy
			, bool sortAscending)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			return ServerCore
				.GetInstance()
				.VDatabase
				.ListPrograms(start, count, out total
					, searchTerms
					, mediumGuid
					, userAudienceRatingFilter
					, visible
					, sortBy, sortAscending);
		}

		public List<VProgram> ListVProgramsInSameMedium(
			  int start, int count, out int total
			, string[] searchTerms
			, Guid programGuid
			, AudienceRating userAudienceRatingFilter
			, bool? visible
			, string sortBy
			, bool sortAscending)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			// Resolves the program to its medium first; the listing then covers the programs on
			// that medium.
			var medium = ServerCore
				.GetInstance()
				.VDatabase
				.FindMediumFromProgram(programGuid);

			// total must be assigned before the early return because it is an out parameter; a
			// program with no medium yields an empty list and total 0.
			total = 0;

			if (medium == null)
				return new List<VProgram>();

			// Goes through ListVProgramsInMedium rather than the database so the same clamping
			// applies; when delay is positive it is therefore slept twice, once here and once
			// there.
			return ListVProgramsInMedium(start, count, out total
				, searchTerms, medium.Guid
				, userAudienceRatingFilter
				, visible
				, sortBy, sortAscending);
		}

		public int TotalVPrograms()
		{
			return ServerCore
				.GetInstance()
				.VDatabase
				.CountPrograms();
		}

		/// <summary>
		/// Counts only programs in the given series, unlike TotalVPrograms.
		/// </summary>
		public int TotalVProgramsInSeries(Guid seriesGuid)
		{
			return ServerCore
				.GetInstance()
				.VDatabase
				.CountProgramsInSeries(seriesGuid);
		}

		public VSeries GetVSeries(Guid guid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			return ServerCore
				.GetInstance()
				.VDatabase
				.GetSeries(guid);
		}

		public List<VSeries> ListVSeries(
			  int start, int count, out int total
			, string category
			, string genre
			, Participation[] participants
			, string[] searchTerms
			, AudienceRating userAudienceRatingFilter
			, bool? visible
			, string sortBy
			, bool sortAscending)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			return ServerCore
				.GetInstance()
				.VDatabase
				.ListSeries(start, count, out total
					, category
					, genre
					, participants
					, searchTerms
					, userAudienceRatingFilter
					, visible
					, sortBy, sortAscending);
		}

		/// <summary>
		/// Takes no filters, only paging and sorting, and calls ListAllSeries.
		/// </summary>
		public List<VSeries> ListAllVSeries(int start, int count, out int total, string sortBy, bool sortAscending)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			return ServerCore
				.GetInstance()
				.VDatabase
				.ListAllSeries(start, count, out total, sortBy, sortAscending);
		}

		public int TotalVSeries()
		{
			return ServerCore
				.GetInstance()
				.VDatabase
				.CountSeries();
		}

		public VMedium GetVMedium(Guid guid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			return ServerCore
				.GetInstance()
				.VDatabase
				.GetMedium(guid);
		}

		/// <summary>
		/// Returns whatever FindMediumFromProgram gives; callers elsewhere in this class treat null
		/// from it as no medium.
		/// </summary>
		public VMedium GetVMediumFromProgram(Guid programGuid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			return ServerCore
				.GetInstance()
				.VDatabase
				.FindMediumFromProgram(programGuid);
		}

		/// <summary>
		/// Same filter set as ListVSeries, applied to mediums.
		/// </summary>
		public List<VMedium> ListVMediums(
			  int start, int count, out int total
			, string category
			, string genre
			, Participation[] participants
			, string[] searchTerms
			, AudienceRating userAudienceRatingFilter
			, bool? visible
			, string sortBy
			, bool sortAscending)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			if (count > maxcount)
				count = maxcount;

			if (count < 0)
				count = maxcount;

			return ServerCore
				.GetInstance()
				.VDatabase
				.ListMediums(start, count, out total
					, category
					, genre
					, participants
					, searchTerms
					, userAudienceRatingFilter
					, visible
					, sortBy, sortAscending);
		}

		public int TotalVMediums()
		{
			return ServerCore
				.GetInstance()
				.VDatabase
				.CountMediums();
		}

		#endregion
	}
}
