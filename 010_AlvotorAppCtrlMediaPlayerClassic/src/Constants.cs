/*
 * Maps an MPCVersion to the player's executable and its settings ini file. Only BE64 has paths;
 * any other value, Auto included, throws ArgumentException.
 */
using System;
using System.IO;

namespace Alvotor.AppCtrl.MediaPlayerClassic {
	static class Constants {

		// Executables.
		public static FileInfo Executable(MPCVersion version) {
			switch (version) {
				case MPCVersion.BE64: return new FileInfo(@"C:\Program Files\MPC-BE x64\mpc-be64.exe");
				default: throw new ArgumentException("Unknow MPCVersion", "version");
			}
		} // Executable.

		// Settings.
		public static FileInfo Settings(MPCVersion version) {
			switch (version) {
				// Built by string concatenation onto the current user's roaming application data
				// folder.
				case MPCVersion.BE64: return new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MPC-BE64\mpc-be64.ini");
				default: throw new ArgumentException("Unknow MPCVersion", "version");
			}
		} // Settings.

	} //Constants.

} //namespace.
