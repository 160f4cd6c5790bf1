/*
 * Keeps the old button enum, now marked obsolete. Its names and codes match StreamzapRemoteButtons
 * one for one, so a value converts to the new enum by a cast.
 */
using System;

namespace Alvotor.IRControl.Streamzap
{
	/// <summary>
	/// Available buttons
	/// </summary>
	[Obsolete("Use StreamzapRemoteButtons")]
	public enum StreamzapKey {
		/// <summary>
		/// The codes cover 0x00 to 0x22 with no gaps, 35 buttons in all. They are declared by
		/// function, not in numeric order.
		/// </summary>
		Power_Toggle	= 0x00,
		
		Mute_Toggle		= 0x03,
		
		KeyPad_1		= 0x15,
		KeyPad_2		= 0x16,
		KeyPad_3		= 0x17,
		KeyPad_4		= 0x18,
		KeyPad_5		= 0x19,
		KeyPad_6		= 0x1A,
		KeyPad_7		= 0x1B,
		KeyPad_8		= 0x1C,
		KeyPad_9		= 0x1D,
		KeyPad_0		= 0x1E,
		
		Channel_Up		= 0x04,
		Channel_Down	= 0x05,
		
		Volume_Up		= 0x01,
		Volume_Down		= 0x02,
		
		Cursor_Up		= 0x0E,
		Cursor_Down		= 0x0F,
		Cursor_Left		= 0x10,
		Cursor_Right	= 0x11,
		Cursor_Select	= 0x12,
		
		Menu			= 0x13,
		Exit			= 0x14,
		
		Transport_Play	= 0x06,
		Transport_Pause	= 0x07,
		Transport_Stop	= 0x08,
		Transport_Previous	= 0x0A,
		Transport_Next		= 0x0B,
		Transport_Record	= 0x09,
		Transport_Rewind	= 0x0C,
		Transport_FastForward	= 0x0D,
		
		Macro_Red		= 0x1F,
		Macro_Green		= 0x20,
		Macro_Yellow	= 0x21,
		Macro_Blue		= 0x22,

	}

}
