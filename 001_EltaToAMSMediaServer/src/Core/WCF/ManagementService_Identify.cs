/*
 * Implements the identification part of the management service: returning the configured
 * identification server address and refreshing video metadata for mediums. Every refresh path ends
 * in UpdateVideoMetadata_OfMedium, which reads the config, cover art cache and video database from
 * the ServerCore singleton. The program-based variants first map program GUIDs to medium GUIDs
 * through the video database.
 */
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Core.WCF;
#region Include Packages

using System;
using System.Collections.Generic;
using System.Linq;

using Alvotor.Logging;

#endregion

namespace EltaTo.AMS.MediaServer.Core.WCF
{
	public partial class ManagementService : IIdentifyContract
	{
		#region Video Database - Identification

		public IWS.ClientTools.IWSServerAddress GetVideoIdentificationCredentials()
		{
			return ServerCore
				.GetInstance()
				.Config
				.IwsVideoIdentificationCredentials;
		}

		/// <summary>
		/// Checks that all three shared services exist before looking up the medium, then hands the
		/// medium's stored IDs, title, kind and regions to a new RefreshMetadata run.
		/// </summary>
		public void UpdateVideoMetadata_OfMedium(
			Guid mediumGuid, 
			bool forceReidentification)
		{
			var iwsServerAddress = ServerCore
				.GetInstance()
				.Config
				.IwsVideoIdentificationCredentials;

			var coverArtCache = ServerCore
				.GetInstance()
				.CoverArtCache;

			var videoDB = ServerCore.GetInstance()
				.VDatabase;

			if (iwsServerAddress == null)
				throw new ArgumentNullException("IWS Server Address is missing");

			if (coverArtCache == null)
				throw new ArgumentNullException("Cover Art Cache is missing");

			if (videoDB == null)
				throw new ArgumentNullException("Video Database is missing");

			var vmedium = videoDB.GetMedium(mediumGuid);

			if (vmedium == null)
				throw new ArgumentException("Video Medium not found by Guid");

			var refresher = new MediaServer.Video.Identification.RefreshMetadata();

			// A forced refresh of a medium with no disc IDs still passes its known VDBID, since
			// the ternary yields 0 only when at least one disc ID exists.
			refresher.StartMedium(
				  iwsServerAddress
				, mediumGuid
				// A forced re-identification looks the disc up by its IDs, not by the known VDBID.
				, forceReidentification && vmedium.DiscIDs.Count > 0 ? 0 : vmedium.VDBID
				, vmedium.DiscIDs
				, vmedium.Title
				, vmedium.Kind
				, vmedium.RegionIDs
				, coverArtCache
				, videoDB);
		}

		public void UpdateVideoMetadata_OfMediums(
			List<Guid> mediumGuids,
			bool forceReidentification)
		{
			// Runs in list order, so an exception for one medium stops the loop and leaves later
			// mediums unrefreshed.
			foreach (var mediumGuid in mediumGuids)
				UpdateVideoMetadata_OfMedium(mediumGuid, forceReidentification);
		}

		public void UpdateVideoMetadata_OfMediumViaProgram(
			Guid programGuid,
			bool forceReidentification)
		{
			var mediumGuid = ServerCore
				.GetInstance()
				.VDatabase
				.FindMediumGUIDFromProgram(programGuid);

			// Guid.Empty is the not-found result of the lookup.
			if (mediumGuid.Equals(Guid.Empty))
				throw new Exception("Medium not found from Program GUID");

			UpdateVideoMetadata_OfMedium(mediumGuid, forceReidentification);
		}

		public void UpdateVideoMetadata_OfMediumsViaProgram(
			List<Guid> programGuids,
			bool forceReidentification)
		{
			// Used as a set: two programs on one medium yield one key, so that medium is refreshed
			// once, and unresolved programs are skipped rather than thrown.
			var mediumGuids = new Dictionary<Guid, Guid>();

			foreach(var programGuid in programGuids)
			{
				var mediumGuid = ServerCore
					.GetInstance()
					.VDatabase
					.FindMediumGUIDFromProgram(programGuid);

				if (mediumGuid.Equals(Guid.Empty) == false && mediumGuids.ContainsKey(mediumGuid) == false)
					mediumGuids.Add(mediumGuid, mediumGuid);
			}

			UpdateVideoMetadata_OfMediums(mediumGuids.Keys.ToList(), forceReidentification);
		}

		#endregion
	}
}
