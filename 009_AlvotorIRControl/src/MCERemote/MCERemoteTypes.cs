namespace Alvotor.IRControl.MCERemote
{
	/// <summary>
	/// Buttons independent of any particular remote, from Meta_None = 1 on; later members take
	/// consecutive values, so inserting a member renumbers every one after it.
	/// </summary>
	public enum MCERemoteButtons {
		/// <summary>
		/// Unknown must remain 0 so that default(MCERemoteButtons) means no recognised button.
		/// </summary>
		Unknown = 0,
		
		// Standard buttons
		Meta_None = 1,	// No meta key
		Windows,			// Windows key
		Power_Toggle,		// Power key
		
		Transport_Play,		// Play button
		Transport_Pause,	// Pause button
		Transport_Stop,		// Stop button
		Transport_Record,	// Record button
		Transport_Previous,	// Skip previous / backward / revers
		Transport_Next,		// Skip next / forward
		Transport_Rewind,	// Rewind
		Transport_FastForward,	// Fast forward

		Cursor_Up,			// Up / navigate up
		Cursor_Down,		// Down / navigate down
		Cursor_Left,		// Left / navigate left
		Cursor_Right,		// Right / navigate right
		Cursor_Select,		// Select / ok

		Back,				// Back / recorded TV
		Menu,				// More info [...]

		Volume_Up,			// Increase volume
		Volume_Down,		// Decrease volume
		Mute_Toggle,		// Mute

		Channel_Up,			// Next channel
		Channel_Down,		// Previous channel

		// Media
		MyOEM,				// OEM blue butterfly
		MyPictures,			// My Pictures icon
		MyVideos,			// My Videos icon
		MyMusic,			// My Music icon
		
		// Number pad
		KeyPad_1, KeyPad_2, KeyPad_3,
		KeyPad_4, KeyPad_5, KeyPad_6,
		KeyPad_7, KeyPad_8, KeyPad_9,
		KeyPad_0,
		KeyPad_Star,
		KeyPad_Hash,
		
		Clear,				// Clear
		
		// Four colored buttons
		Macro_Red, Macro_Green, Macro_Yellow, Macro_Blue,
		
		LiveTV,				// Live TV / Info / ?

		Help,				// Help
		GoTo,				// Go to
		AdvCallerId,		// Caller ID / telephony
		AdvMedia,			// Media player
		AdvRecorded,		// Recorded TV
	}
	
	/// <summary>
	/// Values after Asus = 1 are implicit, so any new id should go at the end to keep stored values
	/// stable.
	/// </summary>
	public enum MCERemoteID {
		/// <summary>
		/// NONE has no entry in MCERemoteDevice, so Get returns null for it.
		/// </summary>
		NONE = 0,
		
		// Standalone remotes
		Asus = 1,
		Philips_SRM5100,
		
		// Microsoft devices
		Microsoft_SB,
		Microsoft_BB,
		Microsoft_SF,
		
		// MCE PC makers
		Gateway_BB,
		FIC_BB,
		Mitsumi_BB,
		Philips_BB,
		SMK_BB,
		Hauppauge_BB,
		eMuzed_BB,
		ECS_BB,
		Adaptec_BB,
		Wistron_BB,
		Samsung_BB,
		Tatung_BB,
		Mitsumi_SF,
		SMK_SF,
		Shuttle_BB,
		Ricavision_BB,
		Philips_SF,
		LG_BB,
		Ricavision_BB2,
		Ricavision_SF,
		Topseed_BB,
		Topseed_SF,
		Trojan_SF,
		Trojan_SF2,
		Trojan_BB,
		Mitac_SF,
		Formosa21_BB,
		Formosa21_SF,
		Shuttle_BB2,
		Shuttle_SF,
		Gyration_BB,
		Gyration_SF,
		Dell_BB,
		Dell_SF,
		Ortek_VRC_1100,
		Fintek_F71612A,
	}
		
}
