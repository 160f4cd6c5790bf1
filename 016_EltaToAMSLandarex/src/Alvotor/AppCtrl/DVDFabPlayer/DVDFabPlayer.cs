using System;
using System.IO;

namespace Alvotor.AppCtrl.DVDFabPlayer
{
	public enum DVDFabPlayerVersion
	{
		v8
	}

	/// <summary>
	/// Player commands; each value is the virtual-key code DVDFabPlayerControl presses in the
	/// player's window for it.
	/// </summary>
	public enum Command
	{
		DVDFabPlayer_DVD_PLAY = 0xFA,				// VK_PLAY
		DVDFabPlayer_DVD_PAUSE = 0x13,				// VK_PAUSE
		DVDFabPlayer_DVD_PLAY_PAUSE = 0xB3,			// VK_MEDIA_PLAY_PAUSE
		DVDFabPlayer_DVD_STOP = 0xB2,				// VK_MEDIA_STOP
		DVDFabPlayer_DVD_NEXT = 0xB0,				// VK_MEDIA_NEXT_TRACK
		DVDFabPlayer_DVD_PREV = 0xB1,				// VK_MEDIA_PREV_TRACK
		DVDFabPlayer_DVD_FORWARD = 0x27,			// VK_RIGHT
		DVDFabPlayer_DVD_REVERSE = 0x25,			// VK_LEFT
		DVDFabPlayer_DVD_FORWARD_INTERVAL = 0x22,	// VK_NEXT
		DVDFabPlayer_DVD_REVERSE_INTERVAL = 0x21,	// VK_PRIOR
		DVDFabPlayer_DVD_FULLSCREEN = 0x0D,			// VK_RETURN
		DVDFabPlayer_DVD_EXITFULLSCREEN = 0x1B,		// VK_ESCAPE
		DVDFabPlayer_ENABLE_SUBTITLES = 0x53,		// S
		DVDFabPlayer_DISABLE_SUBTITLES = 0x44,		// D
		DVDFabPlayer_MENU = 0x4D,					// M
		DVDFabPlayer_TV = 0x54						// T
	}

	public static class DVDFabPlayerVersionHelper
	{
		/// <summary>
		/// The player's executable, or null when it is not installed where its installer puts it.
		/// </summary>
		public static FileInfo Executable(DVDFabPlayerVersion version)
		{
			switch (version)
			{
				case DVDFabPlayerVersion.v8:
					FileInfo exe = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
						Path.Combine("DVDFab Media Player", "DVDFab Media Player.exe")));
					return exe.Exists ? exe : null;
			}
			return null;
		}

		public static bool IsInstalled()
		{
			return Executable(DVDFabPlayerVersion.v8) != null;
		}
	}
}
