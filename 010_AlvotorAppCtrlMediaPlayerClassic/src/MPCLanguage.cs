/*
 * Lists languages; None is zero and the rest count upward.
 */
namespace Alvotor.AppCtrl.MediaPlayerClassic {
	public enum MPCLanguage {
		None = 0,
		Chinese,
		English,
		French,
		German,
		Italian,
		Japanese,
		Korean,
		Russian,
		Spanish,
		Unspecified,
	} // MPCLanguage.

} //namespace.
