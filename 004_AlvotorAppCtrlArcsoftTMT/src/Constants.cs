/*
 * Holds window message codes and resolves the player's executable and ini file paths under the
 * Program Files (x86) and roaming application data folders. Each resolver walks down one folder at
 * a time and returns null as soon as a folder or file is missing, so callers receive either an
 * existing FileInfo or null.
 */
using System;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.AppCtrl.ArcsoftTMT
{
	public static class Constants
	{
		#region ArcSoft
		public const UInt32 WM_ARCSOFT = 1469;

		/// <summary>
		/// These are the standard Win32 key-down, key-up and close message codes.
		/// </summary>
		public const UInt32 WM_KEYDOWN = 0x0100;
		public const UInt32 WM_KEYUP = 0x0101;
		public const UInt32 WM_CLOSE = 0x0010;

		private static DirectoryInfo ArcsoftInstallFolder()
		{
			var root = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
			if (root == null || !root.Exists)
				return null;

			root = root.GetDirectoryInfo("ArcSoft\\");
			if (root == null || !root.Exists)
				return null;

			return root;
		}
		/// <summary>
		/// TMT50 and TMT53 resolve to the same folder and executable, so an existing file here
		/// cannot tell them apart. TestNotepad still needs the vendor install folder to exist
		/// because that check runs first. Versions with no case, such as Auto, return null.
		/// </summary>
		public static FileInfo Executable(ArcsoftTMTVersion version)
		{
			DirectoryInfo ArcSoftFolder = ArcsoftInstallFolder();
			if (ArcSoftFolder == null || !ArcSoftFolder.Exists)
				return null;

			FileInfo executable = null;
			switch (version)
			{
				case ArcsoftTMTVersion.TMT30:
					ArcSoftFolder = ArcSoftFolder.GetDirectoryInfo("TotalMedia Theatre 3\\");
					if (ArcSoftFolder == null || !ArcSoftFolder.Exists)
						return null;
					executable = ArcSoftFolder.GetFileInfo("MMCEDT3.exe");
					if (executable == null || !executable.Exists)
						return null;
					break;
				case ArcsoftTMTVersion.TMT50:
				case ArcsoftTMTVersion.TMT53:
					ArcSoftFolder = ArcSoftFolder.GetDirectoryInfo("TotalMedia Theatre 5\\");
					if (ArcSoftFolder == null || !ArcSoftFolder.Exists)
						return null;
					executable = ArcSoftFolder.GetFileInfo("MMCEDT5.exe");
					if (executable == null || !executable.Exists)
						return null;
					break;
				case ArcsoftTMTVersion.TestNotepad:
					executable = new FileInfo("C:\\Windows\\System32\\Notepad.exe");
					if (executable == null || !executable.Exists)
						return null;
					break;
			}

			return executable;
		}

		private static DirectoryInfo ArcsoftSettingsFolder()
		{
			var root = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
			if (root == null || !root.Exists)
				return null;

			root = root.GetDirectoryInfo("ArcSoft\\");
			if (root == null || !root.Exists)
				return null;

			return root;
		}
		/// <summary>
		/// Unlike Executable, TMT50 and TMT53 use separate 5.0 and 5.3 subfolders with the same ini
		/// file name. Auto, TestNotepad and other versions with no case return null.
		/// </summary>
		public static FileInfo Settings(ArcsoftTMTVersion version)
		{
			DirectoryInfo readme = ArcsoftSettingsFolder();
			if (readme == null || !readme.Exists)
				return null;

			FileInfo settings = null;
			switch (version)
			{
				case ArcsoftTMTVersion.TMT30:
					readme = readme.GetDirectoryInfo("Arcsoft TotalMedia Theatre 3(Vista Media Center)\\3.0\\");
					if (readme == null || !readme.Exists)
						return null;
					settings = readme.GetFileInfo("PlayDVD.ini");
					if (settings == null || !settings.Exists)
						return null;
					break;
				case ArcsoftTMTVersion.TMT50:
					readme = readme.GetDirectoryInfo("Arcsoft TotalMedia Theatre 5(Media Center)\\5.0\\");
					if (readme == null || !readme.Exists)
						return null;
					settings = readme.GetFileInfo("MCEPlayDVD.ini");
					if (settings == null || !settings.Exists)
						return null;
					break;
				case ArcsoftTMTVersion.TMT53:
					readme = readme.GetDirectoryInfo("Arcsoft TotalMedia Theatre 5(Media Center)\\5.3\\");
					if (readme == null || !readme.Exists)
						return null;
					settings = readme.GetFileInfo("MCEPlayDVD.ini");
					if (settings == null || !settings.Exists)
						return null;
					break;
			}

			return settings;
		}
		#endregion

	}
}
