namespace Alvotor.AppCtrl.MediaPlayerClassic {
	/// <summary>
	/// Auto is a marker for "not detected" and has no paths in Constants, so it cannot be used to
	/// build MPCSettings.
	/// </summary>
	public enum MPCVersion {
		BE64,		// MPC-BE 64-bit.
		Auto,       // Auto detect installed version.
	} // MPCVersion.

} //namespace.
