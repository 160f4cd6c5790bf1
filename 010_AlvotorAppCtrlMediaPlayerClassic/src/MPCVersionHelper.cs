/*
 * Detects the installed player by checking whether the BE64 executable exists, returning Auto when
 * it is not found.
 */
namespace Alvotor.AppCtrl.MediaPlayerClassic {
	public static class MPCVersionHelper {

		public static MPCVersion AutoDetect() {
			// MPC-BE64
			if (Constants.Executable(MPCVersion.BE64).Exists) { return MPCVersion.BE64; }
			// Unknown version.
			return MPCVersion.Auto;
		} // AutoDetect.

		public static bool IsInstalled() { return AutoDetect() != MPCVersion.Auto; }

	} //MPCVersionHelper.
} //namespace.
