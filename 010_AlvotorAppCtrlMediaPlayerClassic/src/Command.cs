using System;
using System.Text;

namespace Alvotor.AppCtrl.MediaPlayerClassic {
	/// <summary>
	/// Values are the player's numeric command IDs, written in hex. Several share a decimal code
	/// with the entries in ResetDefaults, such as 0x320 which is 800 and 0x3C9 which is 969.
	/// </summary>
	public enum Command {
		// Commands.
		//-------------
		// File - Quick Open
		OpenDialog_QuickOpen = 0x0003C9,			//Quick Open File
													// File
		OpenDialog_OpenFile = 0x000320,			//Open File
		OpenDialog_OpenDVD = 0x000321,			//Open BluRay/DVD/VCD
		OpenDialog_OpenAndMountISO = 0x000442,  // Open and mount ISO (File or Disk).
		File_Reopen = 0x0003D0,					//Reload File
		OpenDialog_SaveAs = 0x000325,			//Save As
		OpenDialog_SaveImage = 0x000326,			//Save Image
		SaveImageAuto = 0x000327,				//Save Image Auto
		SaveDisplayedImageAuto = 0x0003E4,			//Save Displayed Image Auto
		SaveThumbnails = 0x000328,				//Save Thumbnails
		OpenDialog_LoadSubtitle = 0x000329,		//Load Subtitle
		SaveSubtitle = 0x00032A,				//Save Subtitle
		Close = 0x000324,						//Close	
		OpenDialog_Properties = 0x00032E,		//Properties
		Exit = 0x000330,						// Exit MPC.
												// Transport
		Transport_PlayPauseToggle = 0x000379,	  //Play - Pause
		Transport_Play = 0x000377,				  //Play
		Transport_Pause = 0x000378,				  //Pause
		Transport_Stop = 0x00037A,				  //Stop
												  // Audio language.
		OpenPopupMenu_AudioLanguage = 0x0003E8,	  //Audio_Language_Popup
		OpenPopupMenu_SubtitleLanguage = 0x0003E9,				//Subtitle_Language_Popup
		OpenPopupMenu_Chapter = 0x0003EA,			//Chapters_Popup
		Transport_FrameStep_Forward = 0x00037B,		//Frame Step
		Transport_FrameStep_Back = 0x00037C,		//Frame Step Back
		OpenDialog_GotoPosition = 0x00037D,			//Go To...
		Transport_Rate_Increase = 0x00037F,			//Playback Rate +
		Transport_Rate_Decrease = 0x00037E,			//Playback Rate -
		Transport_Rate_Reset = 0x000380,			//Playback Rate x1
		/// <summary>
		/// The names say 10 ms per step; the step itself is set by the player, not by this code.
		/// </summary>
		AudioDelay_Plus10ms = 0x000389,				//Audio Delay +
		AudioDelay_Minus10ms = 0x00038A,			//Audio Delay -
		Position_JumpForward_Small = 0x000384,		//Jump Forward (Small)
		Position_JumpBackward_Small = 0x000383,		//Jump Backward (Small)
		Position_JumpForward_Medium = 0x000386,		//Jump Forward (Medium)
		Position_JumpBackward_Medium = 0x000385,	//Jump Backward (Medium)
		Position_JumpForward_Large = 0x000388,		//Jump Forward (Large)
		Position_JumpBackward_Large = 0x000387,		//Jump Backward (Large)
		Position_JumpForward_Keyframe = 0x000382,	//Jump Forward (Keyframe)
		Position_JumpBackward_Keyframe = 0x000381,	//Jump Backward (Keyframe)
		Position_Beginning = 0x00043D,				//Beginning
													// Navigate.
		Chapter_Next = 0x00039A,				//Next Chapter
		Chapter_Previous = 0x000399,			//Previous Chapter
		Playlist_NextItem = 0x000398,			//Next Playlist Item
		Playlist_PreviousItem = 0x000397,		//Previous Playlist Item
		Toggle_RepeatForever = 0x0003C7,		//Repeat Forever
		OpenPopupMenu_Favorites = 0x0003A8,		//Favorites
												// View.
		Toggle_CaptionAndMenu = 0x000331,		//Caption and Menu
		Toggle_Seeker = 0x000332,				//Seeker
		Toggle_Controls = 0x000333,				//Controls
		Toggle_Information = 0x000334,			//Information
		Toggle_Statistics = 0x000335,			//Statistics
		Toggle_Status = 0x000336,				//On Screen Display
		Toggle_SubresyncBar = 0x000337,			//Synch sub. with audio
		Toggle_PlaylistBar = 0x000338,			//Playlist Editor
		Toggle_CaptureBar = 0x000339,			//Capture Barre
		Toggle_ShaderEditorBar = 0x00033A,		//Shader Editor Bar
		View_Minimal = 0x00033B,				//Minimal
		View_Compact = 0x00033C,				//Compact
		View_Normal = 0x00033D,					//Normal
		View_Fullscreen = 0x00033E,				//Toggle Fullscreen
		View_Fullscreen_NoResChange = 0x00033F,	//Toggle Fullscreen without resolution change
		Zoom_50Pct = 0x000340,					//50%
		Zoom_100Pct = 0x000341,					//100%
		Zoom_200Pct = 0x000342,					//200%
		Zoom_AutoFit = 0x0003C8,				//Auto Fit
		Zoom_NextARPreset = 0x00035B,			// Next Zoom/AR preset
		Zoom_VideoSize_Half = 0x000343,			//Half Size
		Zoom_VideoSize_Normal = 0x000344,		//Normal Size
		Zoom_VideoSize_Double = 0x000345,		//Double Size
		Zoom_Video_Stretch = 0x000346,			//Stretch to Window
		Zoom_Video_FitInside = 0x000347,		//Fit to Window
		Zoom_Video_FitOutside = 0x000348,		//Crop to Window
		Zoom_Video_Zoom1 = 0x000349,			//Zoom 1
		Zoom_Video_Zoom2 = 0x00034A,			//Zoom 2
		Zoom_Video_Next = 0x00034B,				//Next Zoom
												// Window.
		Window_AlwaysOnTop = 0x000374,			//Always On Top
												// Volume.
		Volume_Up = 0x00038B,					//Volume +
		Volume_Down = 0x00038C,					//Volume -
		Volume_Mute = 0x00038D,					//Mute
		Volume_Boost_Increase = 0x0003CA,		//Boost
		Volume_Boost_Decrease = 0x0003CB,		//Boost
		Volume_Boost_Min = 0x0003CC,			//Boost - (Min)
		Volume_Boost_Max = 0x0003CD,			//Boost (Max)
		/// <summary>
		/// These two have no trailing note, as the popup menu entries below.
		/// </summary>
		Volume_CenterLevel_Increase = 0x00047E,
		Volume_CenterLevel_Decrease = 0x00047F,
		Volume_ToggleAutoControl = 0x0003E2,	//Normalize
												// Color.
		Color_Brightness_Increase = 0x0003D8,	//Brightness +
		Color_Brightness_Decrease = 0x0003D9,	//Brightness -
		Color_Contrast_Increase = 0x0003DA,		//Contrast +
		Color_Contrast_Decrease = 0x0003DB,		//Contrast -
		Color_Saturation_Increase = 0x0003DE,	//Saturation +
		Color_Saturation_Decrease = 0x0003DF,	//Saturation -
		Color_ResetSettings = 0x0003E0,			//Reset
												// DVD.
		DVD_Title_Menu = 0x00039B,				//Title Menu
		DVD_Root_Menu = 0x00039C,				//Root Menu
		DVD_Subtitle_Menu = 0x00039D,			//Subtitle Menu
		DVD_Audio_Menu = 0x00039E,				//Audio Menu
		DVD_Angle_Menu = 0x00039F,				//Angle Menu
		DVD_Chapter_Menu = 0x0003A0,			//Chapter Menu
		DVD_Menu_Left = 0x0003A1,				//Menu Left
		DVD_Menu_Right = 0x0003A2,				//Menu Right
		DVD_Menu_Up = 0x0003A3,					//Menu Up
		DVD_Menu_Down = 0x0003A4,				//Menu Down
		DVD_Menu_Enter = 0x0003A5,				//Menu Enter
		DVD_Menu_Back = 0x0003A6,				//Menu Back
		DVD_Menu_Exit = 0x0003A7,				//Menu Exit
												// Boss key.
		Panic_BossIsComing = 0x0003B0,			//Boss key
												// Popup menus.
		OpenPopupMenu_PlayerShort = 0x0003B5,
		OpenPopupMenu_PlayerFull = 0x0003B6,
		OpenPopupMenu_Filters = 0x0003B7,
		OpenDialog_Options = 0x00032F,			//Options ...
												// Audio
		Audio_Next = 0x0003B8,					//Next Audio
		Audio_Previous = 0x0003B9,				//Previous Audio
												// Subtitle
		Subtitle_Next = 0x0003BA,				//Next Subtitle
		Subtitle_Previous = 0x0003BB,			//Previous Subtitle
		Subtitle_OnOff = 0x0003BC,				//On/Off Subtitle
		Subtitle_Reload = 0x000495,				//Encoding - Reload
		Subtitle_Shift_Up = 0x00044C,				//Shift Up
		Subtitle_Shift_Down = 0x00044D,				//Shift Down
		Subtitle_Shift_Left = 0x00044E,				//Shift Left
		Subtitle_Shift_Right = 0x00044F,				//Shift Right
		Subtitle_Shift_Restore = 0x000450,				//Restore
		Subtitle_CopyToClipboard = 0x000452,				//Copy Subtitle to Clipboard
		Subtitle_Download = 0x00032C,				//Online Subtitles
													// Angle
		Angle_Next = 0x0003C1,					//Next Angle
		Angle_Previous = 0x0003C2,				//Previous Angle
		TearingTest = 0x000411,					//Tearing Test
		Toggle_OSD_TimeRemaining = 0x000413,	//Display Time Remaining
		Toggle_OSD_LocalTime = 0x00040C,		//Display Local Time
		Toggle_OSD_Filename = 0x00040D,			//Display Filename
		Toggle_PixelShaders = 0x0003FD,			//Pixel Shaders
		Toggle_ScreenSpacePixelShaders = 0x0003FE,	//Screen-Space Pixel Shaders
		Toggle_ExclusiveFullScreen = 0x0003FF,	//Exclusive full screen mode switching
		/// <summary>
		/// These two differ from Subtitle_Next and Subtitle_Previous: the codes 0x3F6 and 0x3F7 are
		/// separate from 0x3BA and 0x3BB.
		/// </summary>
		GotoPrevSubtitle = 0x0003F6,			//Previous Subtitle
		GotoNextSubtitle = 0x0003F7,			//Next Subtitle
		ShiftSubtitleLeft = 0x0003F4,			//Shift Subtitle Left
		ShiftSubtitleRight = 0x0003F5,			//Shift Subtityle Right
		Toggle_OSD_Statistics = 0x000412,		//Display Statistics
		EVRSyncResetStats = 0x000410,			//Reset Stats
		VSync = 0x00042A,						//Vertical Sync
		InternalVSync = 0x00042B,				//Vertical Sync on Video Renderer
		DecreaseVSyncOffset = 0x00042E,			//Vertical Sync Offset Decrease
		IncreaseVSyncOffset = 0x00042F,			//Vertical Sync Offset Increase
		EnableFrameTimeCorrection = 0x00041D,	//Enable Frame Time Correction
		/// <summary>
		/// These sit far above the rest of the range, at 24000 and 24001 in decimal.
		/// </summary>
		Subtitle_Delay_Minus = 0x005DC0,		//Shift Subtitles - 0.1
		Subtitle_Delay_Plus = 0x005DC1,			//Shift Subtitles + 0.1
												// After Playback (usually to be put in pause menu).
		AfterPlayback_Exit = 0x000390,	//Exit
		AfterPlayback_Standby = 0x000391,	//Standby
		AfterPlayback_Hibernate = 0x000392,	//Hibernate
		AfterPlayback_Shutdown = 0x000393,	//Shutdown
		AfterPlayback_Logoff = 0x000394,	//Logoff
		AfterPlayback_Lock = 0x000395,	//Lock Workstation
		AfterPlayback_AlwaysExit = 0x000435,	//Always Exit
		AfterPlayback_DoNothing = 0x0003B4,	//Do nothing
		AfterPlayback_PlayNextInFolder = 0x0003B3,	//Play next file in folder
		MoveWindowToPrimaryScreen = 0x00040E,	//Move video window to primary monitor
	} // Command.

} //namespace.
