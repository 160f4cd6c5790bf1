using System;

namespace Alvotor.Bluray.Elements
{
	/// <summary>
	/// Two-bit value taken from the title entry's first byte, so only 0 to 3 can be produced.
	/// </summary>
	public enum AccessType
	{
		/// <summary>
		/// Unknow or undefined access type
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// 1st time access
		/// </summary>
		One = 1,
		/// <summary>
		/// 2nd or more
		/// </summary>
		Two = 2,
		/// <summary>
		/// Always
		/// </summary>
		Three = 3
	}

	/// <summary>
	/// Unknown is -1 so it can never collide with a raw field value.
	/// </summary>
	public enum AspectRatio
	{
		Unknown = -1,
		Standard = 0x2,
		Widescreen = 0x3
	}

	/// <summary>
	/// Values are field codes, not channel counts: Stereo is 3 and MultiChannel is 6.
	/// </summary>
	public enum AudioFormat
	{
		/// <summary>
		/// Unknown format
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Single Mono
		/// </summary>
		Mono = 1,
		/// <summary>
		/// Dual
		/// </summary>
		Stereo = 3,
		/// <summary>
		/// Multicanal
		/// </summary>
		MultiChannel = 6,
		/// <summary>
		/// Stereo + Multicanal
		/// </summary>
		Combo_192 = 12,
		/// <summary>
		/// Stereo + Multicanal - 96Khz
		/// </summary>
		Combo_96 = 14
	}

	public enum CharacterCode
	{
		Unknown = 0,
		/// <summary>
		/// UTF-8
		/// </summary>
		UTF_8 = 0x1,
		/// <summary>
		/// UTF-16 Big Endian
		/// </summary>
		UTF_16_BE = 0x2,
		/// <summary>
		/// Shift - JIS(JIS X 0208)
		/// </summary>
		Shift_JIS = 0x3,
		/// <summary>
		/// KSC 5601-1987
		/// </summary>
		KSC_5601_1987 = 0x4,
		/// <summary>
		/// GB 18030-2000
		/// </summary>
		GB18030_20001 = 0x5,
		/// <summary>
		/// GB2312
		/// </summary>
		GB2312 = 0x6,
		/// <summary>
		/// BIG5
		/// </summary>
		BIG5 = 0x7,
	}

	/// <summary>
	/// Flat numbering of every VM command; values 0x00 to 0x2c run without gaps across the branch,
	/// compare and set groups, and Unknown is -1 so it stays outside that range.
	/// </summary>
	public enum Command
	{
		Unknown = -1,

		Branch_Nop = 0x00,
		Branch_GoTo = 0x01,
		Branch_Break = 0x02,
		Branch_JumpObject = 0x03,
		Branch_JumpTitle = 0x04,
		Branch_CallObject = 0x05,
		Branch_CallTitle = 0x06,
		Branch_Resume = 0x07,
		Branch_Play_PlayList = 0x08,
		Branch_Play_PlayItem = 0x09,
		Branch_Play_PlayMark = 0x0a,
		Branch_Play_Terminate = 0x0b,
		Branch_Link_PlayItem = 0x0c,
		Branch_Link_PlayMark = 0x0d,



		/// <summary>
		/// Compare commands continue the sequence right after the last branch command.
		/// </summary>
		Compare_BC = 0x0e,
		Compare_EQ_Equal = 0x0f,
		Compare_NE_NotEqual = 0x10,
		Compare_GE_GreaterThanOrEqual = 0x11,
		Compare_GT_GreaterThan = 0x12,
		Compare_LE_LessThanOrEqual = 0x13,
		Compare_LT_LessThan = 0x14,



		Set_Move = 0x15,
		Set_Swap = 0x16,
		Set_Add = 0x17,
		Set_Sub = 0x18,
		Set_Mul = 0x19,
		Set_Div = 0x1a,
		Set_Mod = 0x1b,
		Set_Rnd = 0x1c,
		Set_And = 0x1d,
		Set_Or = 0x1e,
		Set_Xor = 0x1f,
		Set_Bitset = 0x20,
		Set_Bitclr = 0x21,
		Set_ShiftLeft = 0x22,
		Set_ShiftRight = 0x23,

		/// <summary>
		/// System set commands follow straight after the ordinary set operations.
		/// </summary>
		Set_SetStream = 0x24,
		Set_SetNVTimer = 0x25,
		Set_ButtonPage = 0x26,
		Set_EnableButton = 0x27,
		Set_DisableButton = 0x28,
		Set_SetSecondaryStream = 0x29,
		Set_PopupOff = 0x2a,
		Set_StillOn = 0x2b,
		Set_StillOff = 0x2c
	}

	/// <summary>
	/// The value 0x5 is not listed, so casting it gives an unnamed FrameRate.
	/// </summary>
	public enum FrameRate
	{
		Unknown = 0,
		_24000div1001 = 0x1,
		_24 = 0x2,
		_25 = 0x3,
		_30000div1001 = 0x4,
		_50 = 0x6,
		_60000div1001 = 0x7
	}

	/// <summary>
	/// Each member is a single bit of a 64-bit mask, counted down from the most significant bit.
	/// The bits 0x20000000000 and 0x80000000 and below have no member, so a raw mask may carry bits
	/// that print as numbers.
	/// </summary>
	[Flags]
	public enum UserOperations : ulong
	{
		/// <summary>
		/// Menu Call on User Operation
		/// </summary>
		MenuCall = 0x8000000000000000,
		/// <summary>
		/// Title Search
		/// </summary>
		TitleSearch = 0x4000000000000000,
		/// <summary>
		/// Chapter Search
		/// </summary>
		ChapterSearch = 0x2000000000000000,
		/// <summary>
		/// Time Search
		/// </summary>
		TimeSearch = 0x1000000000000000,
		/// <summary>
		/// Skip To Next Point (Playitem)
		/// </summary>
		SkipToNextPoint = 0x800000000000000,
		/// <summary>
		/// Skip To Back Point (Playitem)
		/// </summary>
		SkipToPrevPoint = 0x400000000000000,
		/// <summary>
		/// Play First / Play
		/// </summary>
		Play_FirstPlay = 0x200000000000000,
		/// <summary>
		/// Stop
		/// </summary>
		Stop = 0x100000000000000,
		/// <summary>
		/// Pause On
		/// </summary>
		PauseOn = 0x80000000000000,
		/// <summary>
		/// Pause Off
		/// </summary>
		PauseOff = 0x40000000000000,
		/// <summary>
		/// Still Off
		/// </summary>
		StillOff = 0x20000000000000,
		/// <summary>
		/// Forward Play
		/// </summary>
		ForwardPlay = 0x10000000000000,
		/// <summary>
		/// Backward Play
		/// </summary>
		BackwardPlay = 0x8000000000000,
		/// <summary>
		/// Resume
		/// </summary>
		Resume = 0x4000000000000,
		/// <summary>
		/// Move Up Selected Button
		/// </summary>
		MoveUpSelectedButton = 0x2000000000000,
		/// <summary>
		/// Move Down Selected Button
		/// </summary>
		MoveDownSelectedButton = 0x1000000000000,
		/// <summary>
		/// Move Left Selected Button
		/// </summary>
		MoveLeftSelectedButton = 0x800000000000,
		/// <summary>
		/// move Right Selected Button
		/// </summary>
		MoveRightSelectedButton = 0x400000000000,
		/// <summary>
		/// Select Button
		/// </summary>
		SelectButton = 0x200000000000,
		/// <summary>
		/// Activate Button
		/// </summary>
		ActivateButton = 0x100000000000,
		/// <summary>
		/// Select and Activate Button
		/// </summary>
		SelectAndActivateButton = 0x80000000000,
		/// <summary>
		/// Primary Audio Stream Number Change
		/// </summary>
		PrimaryAudioStreamNumberChange = 0x40000000000,
		/// <summary>
		/// Angle Number Change
		/// </summary>
		AngleNumberChange = 0x10000000000,
		/// <summary>
		/// Popup On
		/// </summary>
		PopupOn = 0x8000000000,
		/// <summary>
		/// Popup Off
		/// </summary>
		PopupOff = 0x4000000000,
		/// <summary>
		/// Primary PG Enable / Disable
		/// </summary>
		PrimaryPGEnableDisable = 0x2000000000,
		/// <summary>
		/// Primary PG Stream Number Change
		/// </summary>
		PrimaryPGStreamNumberChange = 0x1000000000,
		/// <summary>
		/// Secondary Video Enable Disable
		/// </summary>
		SecondaryVideoEnableDisable = 0x800000000,
		/// <summary>
		/// Secondary Video Stream Number Change
		/// </summary>
		SecondaryVideoStreamNumberChange = 0x400000000,
		/// <summary>
		/// Secondary Audio Enable Disable
		/// </summary>
		SecondaryAudioEnableDisable = 0x200000000,
		/// <summary>
		/// Secondary Audio Stream Number Change
		/// </summary>
		SecondaryAudioStreamNumberChange = 0x100000000,
		/// <summary>
		/// Secondary PG Stream Number Change
		/// </summary>
		SecondaryPGStreamNumberChange = 0x40000000
	}

	/// <summary>
	/// Two-bit value from the top of a title entry's first byte; 3 has no name and is treated as
	/// unknown by Title.
	/// </summary>
	public enum ObjectType
	{
		Unknown = 0,
		/// <summary>
		/// Blu-ray Movie Object Playback
		/// </summary>
		HDMV = 0x1,
		/// <summary>
		/// Blu-ray-J Application Object Playback
		/// </summary>
		BD_J = 0x2
	}

	public enum OutputMode
	{
		/// <summary>
		/// Not read yet
		/// </summary>
		None = -1,
		/// <summary>
		/// For 2D display
		/// </summary>
		_2D = 0,
		/// <summary>
		/// For 3D display (stereo). Selects secondary stream in ssif only if configured
		/// </summary>
		_3D = 0x1
	}

	/// <summary>
	/// Read as two bits, so only 0 to 3 arise from parsing; Unknown is -1 and never comes from the
	/// disc. The HDMV values are only meaningful with ObjectType.HDMV and the BD-J values only with
	/// ObjectType.BD_J.
	/// </summary>
	public enum PlaybackType
	{
		Unknown = -1,
		/// <summary>
		/// Blu-ray Movie Object Playback
		/// </summary>
		HDMV_Movie = 0,
		/// <summary>
		/// Blu-ray Movie Object Playback With Menu
		/// </summary>
		HDMV_Interactive = 1,
		/// <summary>
		/// Blu-ray-J Application Playback Mode
		/// </summary>
		BD_J_Movie = 2,
		/// <summary>
		/// Blu-ray-J Application Playback Mode With Menu Outside
		/// </summary>
		BD_J_Interactive = 3
	}

	/// <summary>
	/// 12 and 14 name combinations rather than a single rate.
	/// </summary>
	public enum SampleRate
	{
		Unknown = 0,
		_48_KHz = 0x1,
		_96_KHz = 0x4,
		_192_KHz = 0x5,
		_48_and_192_KHz = 12,
		_48_and_96_KHz = 14
	}

	public enum StillMode
	{
		Unknown = -1,
		/// <summary>
		/// No cell still mode (standard time display). 
		/// Time display TBD value of TNVT
		/// </summary>
		None = 0,
		/// <summary>
		/// Time still mode
		/// </summary>
		Time = 1,
		/// <summary>
		/// Infinity still mode
		/// </summary>
		Infinite = 2
	}

	/// <summary>
	/// Values are coding-type codes as they appear in stream entries, not a contiguous range;
	/// StreamCodingTypeHelper groups them by kind.
	/// </summary>
	public enum StreamCodingType
	{
		Unknown = 0,
		Video_MPEG1 = 0x1,
		Video_MPEG2 = 0x2,
		Video_MPEG4_AVC = 0x1b,
		Video_SMTPE_VC1 = 0xea,

		Audio_Primary_MPEG1 = 0x3,
		Audio_Primary_MPEG2 = 0x4,
		Audio_Primary_LPCM = 0x80,
		Audio_Primary_Dolby_Digital = 0x81,
		Audio_Primary_DTS = 0x82,
		Audio_Primary_Dolby_TrueHD = 0x83,
		Audio_Primary_Dolby_DigitalPlus = 0x84,
		Audio_Primary_DTS_HD = 0x85,
		Audio_Primary_DTS_HD_Master = 0x86,
		Audio_Secondary_Dolby_DigitalPlus = 0xa1,
		Audio_Secondary_DTS_HD = 0xa2,

		Graphics_Presentation = 0x90,
		Graphics_Interactive = 0x91,

		Text_Subtitle = 0x92

	}

	/// <summary>
	/// Backed by byte so it can be cast directly from a single field byte.
	/// </summary>
	public enum StreamType : byte
	{
		Unknown = 0,
		Disc_PlayItem = 0x1,
		Disc_SubPath = 0x2,
		LocalStorage_PlayItem = 0x3,
		LocalStorage_SubPath = 0x4
	}

	public enum VideoFormat
	{
		Unknown = 0,
		_480i = 0x1,
		_576i = 0x2,
		_480p = 0x3,
		_1080i = 0x4,
		_720p = 0x5,
		_1080p = 0x6,
		_576p = 0x7
	}

	namespace VM
	{
		/// <summary>
		/// The VM enumerations hold the raw field values that CommandHelper.Select receives as
		/// ints.
		/// </summary>
		public enum InstructionBranchGoto
		{
			NoOp = 0,
			Goto = 1,
			Break = 2
		}

		public enum InstructionBranchJump
		{
			Jump_Object = 0,
			Jump_Title = 1,
			Call_Object = 2,
			Call_Title = 3,
			Resume = 4
		}

		public enum InstructionBranchPlay
		{
			Play_PlayList = 0,
			Play_PlayList_Item = 1,
			Play_PlayList_Mark = 2,
			Terminate_PlayList = 3,
			Link_PlayList_Item = 4, 
			Link_PlayList_Mark = 5
		}

		public enum InstructionBranchSubgroup
		{
			Goto = 0,
			Jump = 1,
			Play = 2
		}

		/// <summary>
		/// Starts at 1; 0 has no member and is mapped to Command.Unknown.
		/// </summary>
		public enum InstructionCompare
		{
			BC = 0x1,
			Equal = 0x2,
			NotEqual = 0x3,
			GreaterThanOrEqual = 0x4,
			GreaterThan = 0x5,
			LessThanOrEqual = 0x6,
			LessThan = 0x7
		}

		public enum InstructionGroup
		{
			Branch = 0,
			Compare = 1,
			Set = 2
		}

		public enum InstructionSetSet
		{
			Move = 0x1,
			Swap = 0x2, 
			Add = 0x3, 
			Subtract = 0x4, 
			Multiply = 0x5, 
			Divide = 0x6, 
			Modulo = 0x7, 
			Random = 0x8, 
			And = 0x9, 
			Or = 0xA,
			Xor = 0xB,
			BitSet = 0xC,
			BitClear = 0xD,
			ShiftLeft = 0xE,
			ShiftRight = 0xF
		}

		public enum InstructionSetSubgroup
		{
			Set = 0,
			Set_System = 1
		}

		public enum InstructionSetSystem
		{
			Set_Stream = 0x1, 
			Set_NV_Timer = 0x2, 
			Set_Button_Page = 0x3,
			Set_Button_Enable = 0x4,
			Set_Button_Disable = 0x5,
			Set_Secondary_Stream = 0x6, 
			Set_Popup_Off = 0x7, 
			Set_Still_On = 0x8, 
			Set_Still_Off = 0x9
		}
	}
}
