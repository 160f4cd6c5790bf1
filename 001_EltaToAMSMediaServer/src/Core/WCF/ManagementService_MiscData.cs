/*
 * Serves player-facing data: resume-play bookmarks kept by ServerCore's VResumePlay, and a medium
 * envelope that bundles a medium with all its programs. Listing bookmarks also fills in each
 * player's display name through the SNEBS client.
 */
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Core.WCF;
using EltaTo.Media.Generic;
#region Include Packages

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alvotor.Logging;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.Storage;

#endregion

namespace EltaTo.AMS.MediaServer.Core.WCF
{
	public partial class ManagementService : IMiscDataContract
	{
		#region Player's Bookmarks Methods

		public List<VBookmarkResume> Player_VBookmarkResume_List(Guid mediumGuid)
		{
			var bookmarks = ServerCore.GetInstance().VResumePlay.List(mediumGuid);

			// No bookmarks comes back as an empty list rather than null.
			if (bookmarks == null)
				return new List<VBookmarkResume>();

			foreach(var bookmark in bookmarks)
			{
				// The name is looked up per bookmark from its player's software serial number and
				// written into the returned objects.
				bookmark.PlayerNiceName = ServerCore.GetInstance().SnebsClient.FindNiceName(
					bookmark.PlayerSwSerialNo, 
					SNEBS.SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER);
			}

			return bookmarks;
		}

		public void Player_VBookmarkResume_Save(VBookmarkResume bookmark)
		{
			ServerCore.GetInstance().VResumePlay.Save(bookmark);
		}

		public void Player_VBookmarkResume_Remove(string playerSwSerialNo, Guid mediumGuid)
		{
			ServerCore.GetInstance().VResumePlay.Remove(playerSwSerialNo, mediumGuid);
		}

		#endregion

		#region Player's Metadata Methods

		public VMediumEnvelope GetVMediumEnvelopeFromProgram(Guid programGuid)
		{
			if (delay > 0)
				Thread.Sleep(delay);

			var medium = ServerCore.GetInstance().VDatabase.FindMediumFromProgram(programGuid);

			if (medium == null)
				return null;

			var res = new VMediumEnvelope(programGuid, medium);

			// A medium with no program list still yields an envelope holding just the medium.
			if(medium.Programs == null || medium.Programs.Count <=0)
				return res;

			foreach(var programInMediumGuid in medium.Programs)
			{
				var newVideo = ServerCore.GetInstance().VDatabase.GetProgram(programInMediumGuid);

				// Programs the database cannot return are left out, so the envelope may hold fewer
				// programs than medium.Programs lists.
				if (newVideo != null)
					res.Programs.Add(newVideo);
			}

			return res;
		}

		#endregion
	}
}
