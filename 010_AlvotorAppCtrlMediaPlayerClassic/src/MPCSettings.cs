/*
 * Wraps the player's ini settings file for one MPCVersion. The constructor resolves the file path
 * through Constants.Settings and keeps one INIFile, and every setting property and ResetDefaults
 * reads or writes keys through that object. Each setting acts only when Version is BE64: getters
 * return the ini value, and setters first clamp their input into a fixed range and then write it.
 * ResetDefaults overwrites a fixed set of keys, including the keyboard command mappings. No member
 * calls Save on its own, so a caller changes values and then calls Save, which forwards to
 * Ini.Save.
 */
using Alvotor.Utilities.INI;
using System;
using System.IO;
using System.Text;

namespace Alvotor.AppCtrl.MediaPlayerClassic {
	public class MPCSettings {

		private MPCVersion _version;
		/// <summary>
		/// The single INIFile that all settings go through; it is assigned once, in the
		/// constructor.
		/// </summary>
		private INIFile _ini;

		// Settings.
		public MPCVersion Version { get { return _version; } private set { _version = value; } }
		public INIFile Ini { get { return _ini; } private set { _ini = value; } }

		/// <summary>
		/// Version is set before the path is resolved. Constants.Settings throws ArgumentException
		/// for any value other than BE64, including Auto, so no instance is created for those.
		/// </summary>
		public MPCSettings(MPCVersion version) {
			Version = version;
			Ini = new INIFile(Constants.Settings(version));
		}

		/// <summary>
		/// False when the INIFile holds no FileInfo; otherwise it reports whether that file exists.
		/// </summary>
		public bool Exists { get { return (Ini.File == null ? false : Ini.File.Exists); } }

		// Methods.
		public void Save() { Ini.Save(); }

		/// <summary>
		/// Overwrites only the keys named below with fixed values, and for any Version other than
		/// BE64 it writes nothing. Values go through Ini, and nothing here calls Save.
		/// </summary>
		public void ResetDefaults() {
			if (Version == MPCVersion.BE64) {
				Ini.WriteBool("Settings", "EnableWebServer", true);
				Ini.WriteBool("Settings", "WebServerLocalhostOnly", true);
				Ini.WriteBool("Settings", "WebServerUseCompression", false);
				// These are the same two keys that PreferredLanguages_Audio and
				// PreferredLanguages_Subtitle read and write.
				Ini.WriteString("Settings", "AudiosLanguageOrder", "eng");
				Ini.WriteString("Settings", "SubtitlesLanguageOrder", "eng");
				Ini.WriteBool("Settings", "ChapterMarker", true);
				Ini.WriteBool("Settings", "ClosedCaptions", true);
				Ini.WriteBool("Settings", "LaunchFullScreen", true);
				Ini.WriteBool("Settings", "D3DFullScreen", true);
				Ini.WriteBool("Settings", "ExitFullscreenAtFocusLost", false);
				Ini.WriteBool("Settings", "ExitFullscreenAtTheEnd", false);
				Ini.WriteString("Settings", "FullScreenMonitor", "Current");
				// These are the keys the Video_ properties use, and 0 lies inside each of their
				// clamped ranges.
				Ini.WriteInt("Settings", "VideoBrightness", 0);
				Ini.WriteInt("Settings", "VideoContrast", 0);
				Ini.WriteInt("Settings", "VideoHue", 0);
				Ini.WriteInt("Settings", "VideoSaturation", 0);				
				// Three jump distances from large to small, 60000, 30000 and 5000, written as
				// plain ints.
				Ini.WriteInt("Settings", "JumpDistL", 60000);
				Ini.WriteInt("Settings", "JumpDistM", 30000);
				Ini.WriteInt("Settings", "JumpDistS", 5000);
				Ini.WriteBool("Settings", "ForcedSubtitles", false);
				// ForcedSubtitles is written in both the Settings section and this filter section,
				// so both hold false after a reset.
				Ini.WriteBool("Filters\\MPEG Video Decoder", "ForcedSubtitles", false);
				Ini.WriteBool("Settings", "KeepHistory", false);
				Ini.WriteBool("Settings", "LastFileInfoPage", false);
				Ini.WriteBool("Settings", "RememberPlaylistItems", false);
				// Curtain logo.
				FileInfo curtainFi = new FileInfo(@"C:\Program Files (x86)\Alvotor\AMS\Media Player\Curtain.jpg");
				// The logo keys are written only when this file exists; otherwise LogoExt and
				// LogoFile keep whatever they held before. The path is repeated as a literal in
				// the LogoFile write, so both must change together.
				if (curtainFi != null && curtainFi.Exists) {
					Ini.WriteBool("Settings", "LogoExt", true);
					Ini.WriteString("Settings", "LogoFile", @"C:\Program Files (x86)\Alvotor\AMS\Media Player\Curtain.jpg");
				}
				// MPC Audio Decoder.
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "AVSync", true);
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "DRC", false);
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "HDMI_dtshd", true);
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "HDMI_eac3", true);
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "HDMI_truehd", true);
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "SPDIF_ac3", true);
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "SPDIF_ac3enc", false);
				Ini.WriteBool(@"Filters\MPC Audio Decoder", "SPDIF_dts", true);
				// Reset commands mapped by keyboard shortcuts.
				Ini.WriteString("Commands2", "CommandMod0", "969 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod1", "800 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod10", "804 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod100", "812 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod101", "1041 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod102", "1043 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod103", "1036 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod104", "1037 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod105", "1021 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod106", "1022 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod107", "1023 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod108", "1014 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod109", "1015 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod11", "814 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod110", "1012 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod111", "1013 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod112", "1042 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod113", "1040 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod114", "1066 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod115", "1067 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod116", "1070 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod117", "1071 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod118", "1053 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod119", "24000 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod12", "816 9 51 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod120", "24001 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod121", "1038 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod13", "889 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod14", "887 3 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod15", "888 3 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod16", "890 3 be \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod17", "1001 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod18", "1000 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod19", "1002 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod2", "801 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod20", "891 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod21", "892 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod22", "893 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod23", "895 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod24", "894 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod25", "896 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod26", "905 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod27", "906 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod28", "902 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod29", "901 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod3", "802 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod30", "898 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod31", "897 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod32", "1085 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod33", "922 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod34", "921 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod35", "920 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod36", "919 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod37", "974 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod38", "975 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod39", "817 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod4", "976 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod40", "818 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod41", "819 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod42", "820 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod43", "821 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod44", "822 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod45", "823 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod46", "824 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod47", "825 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod48", "826 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod49", "827 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod5", "806 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod50", "828 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod51", "829 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod52", "830 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod53", "831 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod54", "832 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod55", "833 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod56", "834 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod57", "968 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod58", "843 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod59", "884 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod6", "807 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod60", "861 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod61", "862 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod62", "864 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod63", "866 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod64", "863 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod65", "865 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod66", "867 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod67", "876 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod68", "868 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod69", "869 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod7", "996 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod70", "870 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod71", "871 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod72", "872 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod73", "873 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod74", "874 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod75", "875 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod76", "881 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod77", "882 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod78", "907 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod79", "908 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod8", "809 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod80", "909 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod81", "923 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod82", "924 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod83", "929 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod84", "930 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod85", "931 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod86", "932 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod87", "944 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod88", "949 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod89", "815 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod9", "810 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod90", "952 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod91", "953 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod92", "954 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod93", "955 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod94", "956 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod95", "1100 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod96", "1101 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod97", "1102 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod98", "1103 1 0 \"\" 5 0 0 0");
				Ini.WriteString("Commands2", "CommandMod99", "1104 1 0 \"\" 5 0 0 0");
			}
		}

		// PreferredLanguages_Audio.
		public string PreferredLanguages_Audio {
			// Returns the ini text as read, such as "eng" after ResetDefaults, and String.Empty
			// for any other version.
			get { return (Version == MPCVersion.BE64 ? Ini.ReadString("Settings", "AudiosLanguageOrder") : String.Empty); }
			set {
				if (Version == MPCVersion.BE64) {
					// Null and empty both take the WriteEmptyString path, so WriteString here
					// never receives a null or empty value.
					if (String.IsNullOrEmpty(value)) {
						Ini.WriteEmptyString("Settings", "AudiosLanguageOrder");
					}
					else {
						Ini.WriteString("Settings", "AudiosLanguageOrder", value);
					}
				}
			}
		}

		// PreferredLanguages_Subtitle.
		public string PreferredLanguages_Subtitle {
			// Same pattern as the audio order, applied to the SubtitlesLanguageOrder key.
			get { return (Version == MPCVersion.BE64 ? Ini.ReadString("Settings", "SubtitlesLanguageOrder") : String.Empty); }
			set {
				if (Version == MPCVersion.BE64) {
					if (String.IsNullOrEmpty(value)) {
						Ini.WriteEmptyString("Settings", "SubtitlesLanguageOrder");
					}
					else {
						Ini.WriteString("Settings", "SubtitlesLanguageOrder", value);
					}
				}
			}
		}

		// Audio_Gain.
		public float Audio_Gain {
			// Read back with ReadFloat from the fixed-format text that the setter writes.
			get { return Version == MPCVersion.BE64 ? Ini.ReadFloat("Settings", "AudioGain") : 0; }
			set {
				// -1 is mapped to 0 first, and then the value is clamped to -3 through 10. So -1
				// gives 0, -5 gives -3, 12.3 gives 10, and 2.5 stays 2.5. Because of that mapping,
				// -1 itself can never be stored.
				if (value == -1f) { value = 0f; }                                        // Legacy.
				if (value < -3f) { value = -3f; }
				if (value > 10f) { value = 10f; }
				if (Version == MPCVersion.BE64) {
					// Written as text with a fixed four-decimal format, so 2.5 is stored as
					// "2.5000". The format uses the invariant culture, so the separator is always a
					// dot.
					Ini.WriteString("Settings", "AudioGain", value.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));  // Keep 4 digits.
				}
			}
		}
		/// <summary>
		/// A plain bool on AudioAutoVolumeControl, with false for any other version.
		/// </summary>
		public bool Audio_AutoVolume {
			get { return (Version == MPCVersion.BE64 ? Ini.ReadBool("Settings", "AudioAutoVolumeControl") : false); }
			set {
				if (Version == MPCVersion.BE64) {
					Ini.WriteBool("Settings", "AudioAutoVolumeControl", value);
				}
			}
		}
		public  bool Audio_AutoVolumeBoost {
			// Unlike Audio_AutoVolume, the fallback for any other version here is true.
			get { return (Version == MPCVersion.BE64 ? Ini.ReadBool("Settings", "AudioNormBoost") : true); }
			set {
				if (Version == MPCVersion.BE64) {
					Ini.WriteBool("Settings", "AudioNormBoost", value);
				}
			}
		}
		public int Audio_AutoBoostLevel {
			// The fallback of 75 matches the value that the setter substitutes for -1.
			get { return Version == MPCVersion.BE64 ? Ini.ReadInt("Settings", "AudioNormLevel") : 75; }
			set {
				// -1 must be checked before the lower bound; otherwise it would clamp to 0 instead
				// of becoming 75. For example, -1 gives 75, -7 gives 0, 150 gives 100, and 40
				// stays 40.
				if (value == -1) { value = 75; }
				if (value < 0) { value = 0; }
				if (value > 100) { value = 100; }
				if (Version == MPCVersion.BE64) {
					Ini.WriteInt("Settings", "AudioNormLevel", value);
				}
			}
		}
		public  int Audio_AutoBoostReleaseTime {
			// The getter and setter use the same key text exactly as written, so any change to the
			// key must be made in both.
			get { return (Version == MPCVersion.BE64 ? Ini.ReadInt("Settings", "AudioNormRealeaseTime") : 8); }
			set {
				// -1 becomes 8 before the 5 to 10 clamp; in the other order it would clamp to 5.
				// For example, -1 gives 8, 3 gives 5, 12 gives 10, and 7 stays 7.
				if (value == -1) { value = 8; }
				if (value < 5) { value = 5; }
				if (value > 10) { value = 10; }
				if (Version == MPCVersion.BE64) {
					Ini.WriteInt("Settings", "AudioNormRealeaseTime", value);
				}
			}
		}

		// Video_Brightness.
		public int Video_Brightness {
			// The four video setters clamp their input, but the getters return the ini value as
			// read. A value edited outside this class therefore comes back unclamped.
			get { return (Version == MPCVersion.BE64 ? Ini.ReadInt("Settings", "VideoBrightness") : 0); }
			set {
				// Clamped to -100 through 100: -250 becomes -100, 250 becomes 100, and the 0
				// written by ResetDefaults stays 0.
				if (value < -100) { value = -100; }
				if (value > 100) { value = 100; }
				if (Version == MPCVersion.BE64) {
					Ini.WriteInt("Settings", "VideoBrightness", value);
				}
			}
		}

		// Video_Contrast.
		public int Video_Contrast {
			get { return (Version == MPCVersion.BE64 ? Ini.ReadInt("Settings", "VideoContrast") : 0); }
			set {
				// Same -100 to 100 range as brightness.
				if (value < -100) { value = -100; }
				if (value > 100) { value = 100; }
				if (Version == MPCVersion.BE64) {
					Ini.WriteInt("Settings", "VideoContrast", value);
				}
			}
		}

		// Video_Hue.
		public int Video_Hue {
			get { return (Version == MPCVersion.BE64 ? Ini.ReadInt("Settings", "VideoHue") : 0); }
			set {
				// Hue has the wider range of -180 to 180: -200 becomes -180, 200 becomes 180, and
				// 90 stays 90.
				if (value < -180) { value = -180; }
				if (value > 180) { value = 180; }
				if (Version == MPCVersion.BE64) {
					Ini.WriteInt("Settings", "VideoHue", value);
				}
			}
		}

		// Video_Saturation.
		public int Video_Saturation {
			get { return (Version == MPCVersion.BE64 ? Ini.ReadInt("Settings", "VideoSaturation") : 0); }
			set {
				// Same -100 to 100 range as brightness and contrast.
				if (value < -100) { value = -100; }
				if (value > 100) { value = 100; }
				if (Version == MPCVersion.BE64) {
					Ini.WriteInt("Settings", "VideoSaturation", value);
				}
			}
		}
	} //MPCSettings.

} //namespace.
