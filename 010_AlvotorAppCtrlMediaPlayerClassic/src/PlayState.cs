/*
 * Playback states with fixed values: Stopped 0, Paused 1, Playing 2.
 */
namespace Alvotor.AppCtrl.MediaPlayerClassic {
	public enum PlayState  {
		Stopped = 0,
		Paused = 1,
		Playing = 2,
	} //PlayState.

} //namespace.
