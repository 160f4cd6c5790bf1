/*
 * Maps each PlexAction value to the relative command path that PlexMCDevice.SendAction hands to
 * SendCommand, which appends it to the player URL.
 */
using System;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.AppCtrl.PlexMediaSystem
{
	public static class PlexActionHelper
	{
		#region Static methods

		/// <summary>
		/// Builds a "Category/command" path from the category prefix and a camel-cased command
		/// name. Any value without a case, such as Home, SwitchUser or the Rb keys, falls to the
		/// default.
		/// </summary>
		public static String ToString(PlexAction action)
		{
			switch (action)
			{
				case PlexAction.Navigation_MoveUp:			return "Navigation/moveUp";
				case PlexAction.Navigation_MoveDown:		return "Navigation/moveDown";
				case PlexAction.Navigation_MoveLeft:		return "Navigation/moveLeft";
				case PlexAction.Navigation_MoveRight:		return "Navigation/moveRight";
				case PlexAction.Navigation_PageUp:			return "Navigation/pageUp";
				case PlexAction.Navigation_PageDown:		return "Navigation/pageDown";
				case PlexAction.Navigation_NextLetter:		return "Navigation/nextLetter";
				case PlexAction.Navigation_PreviousLetter:	return "Navigation/previousLetter";
				case PlexAction.Navigation_Select:			return "Navigation/select";
				case PlexAction.Navigation_Back:			return "Navigation/back";
				case PlexAction.Navigation_ContextMenu:		return "Navigation/contextMenu";
				case PlexAction.Navigation_ToggleOSD:		return "Navigation/toggleOSD";

				case PlexAction.Playback_Play:				return "Playback/play";
				case PlexAction.Playback_Pause:				return "Playback/pause";
				case PlexAction.Playback_Stop:				return "Playback/stop";
				case PlexAction.Playback_Rewind:			return "Playback/rewind";
				case PlexAction.Playback_FastForward:		return "Playback/fastForward";
				case PlexAction.Playback_StepForward:		return "Playback/stepForward";
				case PlexAction.Playback_BigStepForward:	return "Playback/bigStepForward";
				case PlexAction.Playback_StepBack:			return "Playback/stepBack";
				case PlexAction.Playback_BigStepBack:		return "Playback/bigStepBack";
				case PlexAction.Playback_SkipNext:			return "Playback/skipNext";
				case PlexAction.Playback_SkipPrevious:		return "Playback/skipPrevious";

				// An empty path is still queued by SendCommand, which then returns true, but the
				// sender thread skips transmissions whose Command is empty, so nothing reaches
				// Plex.
				default:									return "";
			}
		}

		#endregion
	}
}
