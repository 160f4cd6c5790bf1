using System;

namespace Alvotor.AppCtrl.MediaPlayerClassic {
	public static class MPCLanguageHelper {

		/// <summary>
		/// Display name of a language; None and Unspecified read "None" and "Unspecified".
		/// </summary>
		public static string ToPrettyString(MPCLanguage language) {
			return Enum.GetName(typeof(MPCLanguage), language) ?? language.ToString();
		} // ToPrettyString.

		/// <summary>
		/// The ISO 639-2 code the player's language order settings take (e.g. "eng"); empty for
		/// None and Unspecified.
		/// </summary>
		public static string To3LetterString(MPCLanguage language) {
			switch (language) {
				case MPCLanguage.Chinese: return "chi";
				case MPCLanguage.English: return "eng";
				case MPCLanguage.French: return "fre";
				case MPCLanguage.German: return "ger";
				case MPCLanguage.Italian: return "ita";
				case MPCLanguage.Japanese: return "jpn";
				case MPCLanguage.Korean: return "kor";
				case MPCLanguage.Russian: return "rus";
				case MPCLanguage.Spanish: return "spa";
				default: return String.Empty;
			}
		} // To3LetterString.

	} // MPCLanguageHelper.

} //namespace.
