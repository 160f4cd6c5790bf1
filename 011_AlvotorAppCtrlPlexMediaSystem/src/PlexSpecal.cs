namespace Alvotor.AppCtrl.PlexMediaSystem
{
	/// <summary>
	/// Numeric values are explicit and must stay as they are; this enum is not used by the
	/// URL-based sending shown here.
	/// </summary>
	public enum PlexKeypress
	{
		Cursor_Up       = 270,
		Cursor_Down     = 271,
		Cursor_Left     = 272,
		Cursor_Right    = 273,
		Back            = 274,
		Select          = 61453,
		Escape          = 61467
	}

	/// <summary>
	/// Implicit values; ToString maps each member by name, so a new member needs a matching case
	/// there or it sends nothing.
	/// </summary>
	public enum PlexAction
	{
		Navigation_MoveUp,
		Navigation_MoveDown,
		Navigation_MoveLeft,
		Navigation_MoveRight,
		Navigation_PageUp,
		Navigation_PageDown,
		Navigation_NextLetter,
		Navigation_PreviousLetter,
		Navigation_Select,
		Navigation_Back,
		Navigation_ContextMenu,
		Navigation_ToggleOSD,

		Playback_Play,
		Playback_Pause,
		Playback_Stop,
		Playback_Rewind,
		Playback_FastForward,
		Playback_StepForward,
		Playback_BigStepForward,
		Playback_StepBack,
		Playback_BigStepBack,
		Playback_SkipNext,
		Playback_SkipPrevious,

		// Remote keys of the front end that have no Plex path in PlexActionHelper, so nothing is
		// sent for them.
		Home,
		SwitchUser,
		RbLeft,
		RbBottom,
		RbTop,
	}
}
