/*
 * Write operations on the video database for management clients. They rename and delete
 * categories, genres and participants, and add, edit, expand and delete series, programs,
 * bookmarks and mediums. Each method sleeps for delay milliseconds when it is positive, then
 * forwards to ServerCore's VDatabase. It supplies the shared CoverArtCache wherever art is
 * involved (artmd5) and a trailing true argument on series, program, bookmark and medium calls.
 * ImportVMedium is the exception: it validates a file path under a storage location and hands the
 * file to ServerCore itself.
 */
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Core.WCF;
using EltaTo.Media.Generic;
#region Include Packages

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Alvotor.Logging;
using EltaTo.AMS.MediaServer.Storage;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.IWS.ClientTools;

#endregion

namespace EltaTo.AMS.MediaServer.Core.WCF
{
	public partial class ManagementService : IMgrVEditContract
	{
		#region Editing Categories, Genres, Participants

		/// <summary>
		/// Renames by old name; what happens when oldName is unknown or newName already exists is
		/// left to EditCategory.
		/// </summary>
		public void EditVCategory(string oldName, string newName)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.EditCategory(oldName, newName);
		}

		/// <summary>
		/// Deletion is by name, matching the rename methods.
		/// </summary>
		public void DeleteVCategory(string name)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.DeleteCategory(name);
		}

		public void EditVGenre(string oldName, string newName)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.EditGenre(oldName, newName);
		}

		public void DeleteVGenre(string name)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.DeleteGenre(name);
		}

		public void EditVParticipant(string oldName, string newName)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.EditParticipant(oldName, newName);
		}

		public void DeleteVParticipant(string name)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.DeleteParticipant(name);
		}

		#endregion

		#region Editing Series

		/// <summary>
		/// Creates a series and returns the stored VSeries; artmd5 is passed together with the
		/// cover art cache rather than as image data.
		/// </summary>
		public VSeries AddVSeries(
			string artmd5,
			bool allowDelete,
			bool allowRefresh,
			long vdbid,
			string title, string titleDisplay,
			string description,
			string descriptionSource)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			return ServerCore.GetInstance().VDatabase.AddSeries(
				artmd5, 
				ServerCore.GetInstance().CoverArtCache,
				allowDelete, allowRefresh,
				vdbid, title, titleDisplay, 
				description, descriptionSource, true);
		}

		/// <summary>
		/// Applies one set of values to every series in guids; the optional fields are nullable and
		/// handed on exactly as received, so how a null is treated is settled by EditSeries.
		/// </summary>
		public void EditVSeries(List<Guid> guids, string artmd5, bool? allowDelete, bool? allowRefresh,
			long? vdbid,
			string title, string titleDisplay,
			string description,
			string descriptionSource)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.EditSeries(
				guids,
				artmd5,
				ServerCore.GetInstance().CoverArtCache,
				allowDelete, allowRefresh,
				vdbid,
				title, titleDisplay,
				description,
				descriptionSource, true);
		}


		public void DeleteVSeries(Guid guid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.DeleteSeries(guid, true);
		}

		/// <summary>
		/// moviesOnly and the cover art cache are passed to ExpandSeries along with the series
		/// Guid.
		/// </summary>
		public void ExpandSeries(Guid guid, bool moviesOnly)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.ExpandSeries(
				guid,
				moviesOnly, 
				ServerCore.GetInstance().CoverArtCache, true);
		}

		#endregion

		#region Editing Programs

		/// <summary>
		/// Returns the Guid the database gives the new program on mediumGuid; the parameters are
		/// non-nullable, so every field must be supplied, unlike EditVPrograms.
		/// </summary>
		public Guid AddVProgram(
			Guid mediumGuid,
			string artmd5,
			bool visible,
			bool allowDelete,
			bool allowRefresh,
			DateTime expires,
			long vdbid,
			string titleSort,
			string titleDisplay,
			string titleCutName,
			AspectRatio discAspectRatio,
			AspectRatio videoAspectRatio,
			AudienceRating audienceRating,
			AudienceRating audienceRatingUser,
			ReleaseDate releaseDate,
			int runningTime,
			bool threeD,
			double season,
			double episode,
			int starRating,
			string studio,
			string plot,
			string plotSummary,
			string plotSummarySource,
			string review,
			bool bonus,
			ZoomMode zoomMode,
			int zoomLevel,
			VBookmarkSet bookmarks,
			List<CategoryInSomething> categories,
			List<GenreInSomething> genres,
			List<ParticipantInSomething> participants,
			Guid seriesGuid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			return ServerCore.GetInstance().VDatabase.AddProgram(
					  mediumGuid,
					  artmd5,
					  ServerCore.GetInstance().CoverArtCache,
					  visible,
					  allowDelete,
					  allowRefresh,
					  expires,
					  vdbid,
					  titleSort,
					  titleDisplay,
					  titleCutName,
					  discAspectRatio,
					  videoAspectRatio,
					  audienceRating,
					  audienceRatingUser,
					  releaseDate,
					  runningTime,
					  threeD,
					  season,
					  episode,
					  starRating,
					  studio,
					  plot,
					  plotSummary,
					  plotSummarySource,
					  review,
					  bonus,
					  zoomMode,
					  zoomLevel,
					  bookmarks,
					  categories,
					  genres,
					  participants,
					  seriesGuid,
					  true);
		}

		/// <summary>
		/// Batch edit across all guids with nullable fields; unlike AddVProgram it also accepts
		/// lastPlayedOn, while releaseDate, the text fields, bookmarks and the category, genre and
		/// participant lists are references that may be null.
		/// </summary>
		public void EditVPrograms(List<Guid> guids, string artmd5,
			DateTime? expires, bool? visible, bool? allowDelete, bool? allowRefresh, long? vdbid,
			string titleSort, string titleDisplay, string titleCutName,
			AspectRatio? discAspectRatio, AspectRatio? videoAspectRatio,
			AudienceRating? audienceRating, AudienceRating? audienceRatingUser, ReleaseDate releaseDate, int? runningTime, bool? threeD,
			double? season, double? episode,
			int? starRating, DateTime? lastPlayedOn, string studio,
			string plot, string plotSummary, string plotSummarySource, string review,
			bool? bonus,
			ZoomMode? zoomMode, int? zoomLevel,
			VBookmarkSet bookmarks,
			List<CategoryInSomething> categories, List<GenreInSomething> genres, List<ParticipantInSomething> participants,
			Guid? seriesGuid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.EditPrograms(
				guids,
				  artmd5,
				  ServerCore.GetInstance().CoverArtCache,
				  expires,
				  visible,
				  allowDelete,
				  allowRefresh,
				  vdbid,
				  titleSort,
				  titleDisplay,
				  titleCutName,
				  discAspectRatio,
				  videoAspectRatio,
				  audienceRating,
				  audienceRatingUser,
				  releaseDate,
				  runningTime,
				  threeD,
				  season,
				  episode,
				  starRating,
				  lastPlayedOn,
				  studio,
				  plot,
				  plotSummary,
				  plotSummarySource,
				  review,
				  bonus,
				  zoomMode,
				  zoomLevel,
				  bookmarks,
				  categories,
				  genres,
				  participants,
				  seriesGuid,
				  true);
		}


		public void DeleteVProgram(Guid guid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.DeleteProgram(guid, true);
		}

		/// <summary>
		/// Takes a list of program Guids, passing it with the cover art cache to
		/// ExpandProgramsToSeries.
		/// </summary>
		public void ExpandProgramsToSeries(List<Guid> guids)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.ExpandProgramsToSeries(
				guids,
				ServerCore.GetInstance().CoverArtCache, true);
		}

		/// <summary>
		/// start is passed through to AddBookmarkToProgram unchanged.
		/// </summary>
		public void AddVProgramBookmark(Guid guid, VBookmark bookmark, bool start)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.AddBookmarkToProgram(guid, bookmark, start, true);
		}

		/// <summary>
		/// Bookmarks are removed by their own Guid within the program given by guid.
		/// </summary>
		public void RemoveVProgramBookmark(Guid guid, Guid bookmarkId)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.RemoveBookmarkFromProgram(guid, bookmarkId, true);
		}

		public void ClearVProgramBookmarks(Guid guid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.ClearBookmarksOnProgram(guid, true);
		}

		#endregion

		#region Editing Mediums

		/// <summary>
		/// Checks run in order: empty path, unknown storage location, unresolvable file, absent
		/// file. Each throws before anything is imported, and only the full path of an existing
		/// file reaches ServerCore.ImportVMedium.
		/// </summary>
		public void ImportVMedium(Guid storageLocation, string relativeLocation)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			if (string.IsNullOrEmpty(relativeLocation))
				throw new ArgumentNullException("relativeLocation");

			// The second argument false is passed to FindLocation; a null result is reported as an
			// ArgumentNullException naming storageLocation.
			var physicalLocation = ServerCore.GetInstance().Storage
				.FindLocation(storageLocation, false);

			if (physicalLocation == null)
				throw new ArgumentNullException("storageLocation");

			var videoFileInfo = physicalLocation.File(relativeLocation);

			if (videoFileInfo == null)
				throw new ArgumentException("Unable to determine file");

			// The message includes the resolved full path, so the client sees where the file was
			// expected.
			if (videoFileInfo.Exists == false)
				throw new ArgumentException("Media (" + videoFileInfo.FullName + ") not found.");

			ServerCore.GetInstance().ImportVMedium(physicalLocation, videoFileInfo.FullName);
		}

		/// <summary>
		/// Like EditVSeries, applies one set of nullable values to every medium in guids; disc
		/// number, side and count are forwarded together.
		/// </summary>
		public void EditVMediums(List<Guid> guids, string artmd5, bool? allowDelete, bool? allowRefresh,
			long? vdbid,
			string title, string titleDisplay,
			MediumKind? kind,
			string regionIDs,
			int? discNumber, string discSide, int? discCount)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.EditMediums(
				guids,
				  artmd5,
				  ServerCore.GetInstance().CoverArtCache,
				  allowDelete,
				  allowRefresh,

				  vdbid,
				  title,
				  titleDisplay,

				  kind,
				  regionIDs,

				  discNumber, discSide, discCount,
				  true);
		}

		/// <summary>
		/// Deletes a single medium by Guid with the trailing true argument.
		/// </summary>
		public void DeleteVMedium(Guid guid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			ServerCore.GetInstance().VDatabase.DeleteMedium(guid, true);
		}

		#endregion
	}
}
