/*
 * Maps the player's ini settings to typed values for one fixed version. The constructor stores the
 * version and locates the ini file through Constants.Settings. Every later read or write goes
 * through the resulting INIFile, and Save forwards to Ini.Save. ResetDefaults, Audio, DefaultDrive
 * and ThreeD each switch on Version because TMT30 and TMT50/TMT53 use different keys or integer
 * codes for the same option. Versions with no case, such as Auto, read as defaults and write
 * nothing. Audio is stored as two keys, AudioMode and AudioMixingMode, that together encode one
 * ArcsoftTMTAudioMode.
 */
using Alvotor.AppCtrl.ArcsoftTMT.Settings;
using Alvotor.Utilities.INI;
using System;
using System.IO;

namespace Alvotor.AppCtrl.ArcsoftTMT
{
	/// <summary>
	/// Manages access to Arcsoft TotlaMedia Theatre settings.
	/// </summary>
	public class ArcsoftTMTSettings
	{
		#region Properties

		/// <summary>
		/// Fixed at construction; it picks which key set and code table every member below uses.
		/// </summary>
		private ArcsoftTMTVersion _version;
		/// <summary>
		/// Represents a known version of Arcsoft TMT.
		/// </summary>
		public ArcsoftTMTVersion Version
		{
			get { return _version; }
			private set { _version = value; }
		}

		/// <summary>
		/// Built once in the constructor; all reads and writes in this class go through it.
		/// </summary>
		private INIFile _ini;
		/// <summary>
		/// Represents the Arcsoft settings file.
		/// </summary>
		public INIFile Ini
		{
			get { return _ini; }
			private set { _ini = value; }
		}

		/// <summary>
		/// Check if the Arcsoft settings file exists.
		/// </summary>
		public Boolean Exists
		{
			get
			{
				// This null check comes before Exists, so a missing file reports false instead of
				// throwing.
				if (Ini.File == null)
					return false;
				return Ini.File.Exists;
			}
		}

		#endregion

		#region Instance

		/// <summary>
		/// Returns a new instance of <c>ArcsoftTMTSettings</c>
		/// </summary>
		/// <param name="version">Specify the version associated to the Arcsoft settings file</param>
		public ArcsoftTMTSettings(ArcsoftTMTVersion version)
		{
			Version = version;
			// Constants.Settings returns null when the settings folder or ini file is absent, or
			// for versions it has no case for, such as Auto and TestNotepad. The INIFile is still
			// created in that case, so check Exists before relying on values read from it.
			Ini = new INIFile(Constants.Settings(version));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Save all changes.
		/// </summary>
		public void Save()
		{
			Ini.Save();
		}

		#endregion

		#region General

		/// <summary>
		/// Reset Arcsoft TMT settings to their default values.
		/// </summary>
		public void ResetDefaults()
		{
			// TMT30 and TMT50/TMT53 share the core playback and Internet keys. The TMT5 branch
			// also sets the aero, private-mode, SimHD and both 3D playback keys. Any other Version
			// value falls through and leaves the file untouched.
			switch (Version)
			{
				case ArcsoftTMTVersion.TMT30:
					Ini.WriteBool("General", "AutoPlay", false);
					Ini.WriteBool("General", "AutoResume", false);
					Ini.WriteBool("General", "Keyboard", true);
					Ini.WriteBool("General", "HardwareAccelerate", true);
					Ini.WriteInt("General", "DeInterlace", 3);
					Ini.WriteInt("General", "SoundCardNum", 0);
					Ini.WriteBool("Internet", "EnbleConnect", false); //False to avoid popup at startup.
					Ini.WriteInt("Internet", "Certification", 1);
					break;
				case ArcsoftTMTVersion.TMT50:
				case ArcsoftTMTVersion.TMT53:
					Ini.WriteBool("General", "AutoPlay", false);
					Ini.WriteBool("General", "AutoResume", false);
					Ini.WriteBool("General", "AeroModeForceOff", true); //Make it fit with fullscreen mode
					Ini.WriteBool("General", "Keyboard", true); //Make sure keyboard commands are enabled
					Ini.WriteBool("General", "PrivateMode", false); //Private mode false (don't keep track of history)
					Ini.WriteBool("General", "HardwareAccelerate", true);
					Ini.WriteInt("General", "DeInterlace", 3);
					Ini.WriteBool("General", "SimHDAutoTech", true);
					Ini.WriteBool("General", "BlueRay3DMode", false);
					Ini.WriteBool("General", "DVDFile3DMode", false);
					Ini.WriteInt("General", "SoundCardNum", 0);
					Ini.WriteBool("Internet", "EnbleConnect", false);
					Ini.WriteInt("Internet", "Certification", 1);
					break;
			}
		}

		#endregion

		#region Audio

		/// <summary>
		/// Gets or sets audio mode of Arcsoft TMT settings.
		/// </summary>
		public ArcsoftTMTAudioMode Audio
		{
			get
			{
				// Both codes default to 0 when the section or key is missing. For TMT30, AudioMode
				// 0 has no case and ends at the Stereo fallback. For TMT50/TMT53, 0 is the
				// headphone code, so a file without AudioMode reads as Headphones.
				Int32 audioMode = 0, audioMixingMode = 0;

				if (Ini.HasSection("General"))
				{
					if (Ini.HasKey("General", "AudioMode"))
						audioMode = Ini.ReadInt("General", "AudioMode");
					if (Ini.HasKey("General", "AudioMixingMode"))
						audioMixingMode = Ini.ReadInt("General", "AudioMixingMode");
				}

				// Codes differ by version; for example, 5.1 surround is AudioMode 4 on TMT30 but 3
				// on TMT50/TMT53. AudioMixingMode is consulted only for the digital and
				// auto-detect modes, where it picks the encoding. Any unlisted mixing value maps
				// to the matching *_Original variant.
				switch (Version)
				{
					case ArcsoftTMTVersion.TMT30:
						switch (audioMode)
						{
							case 1: //SDL_StereoOut
								return ArcsoftTMTAudioMode.Stereo_TwoPointZero;
							case 2: //SDL_DigitalOut
								switch (audioMixingMode)
								{
									case 1: //SDL_EncodeDTS
										return ArcsoftTMTAudioMode.SPDIF_DTS;
									case 2: //SDL_EncodeAC3
										return ArcsoftTMTAudioMode.SPDIF_DolbyDigital;
									default: //SDL_EncodeNull
										return ArcsoftTMTAudioMode.SPDIF_Original;
								}
							case 4: //SDL_MultiChannelOut
								return ArcsoftTMTAudioMode.Surround_FivePointOne;
							case 6: //SDL_MultiChannelOut7
								return ArcsoftTMTAudioMode.Surround_SevenPointOne;
							case 7: //SDL_EarPhoneOut
								return ArcsoftTMTAudioMode.Headphones;
							case 8: //SDL_AutoDetect
								switch (audioMixingMode)
								{
									case 1: //SDL_EncodeDTS
										return ArcsoftTMTAudioMode.HDMI_DTS;
									case 2: //SDL_EncodeAC3
										return ArcsoftTMTAudioMode.HDMI_DolbyDigital;
									default: //SDL_EncodeNull
										return ArcsoftTMTAudioMode.HDMI_Original;
								}
						}
						break;
					case ArcsoftTMTVersion.TMT50:
					case ArcsoftTMTVersion.TMT53:
						// Example: AudioMode=6 with AudioMixingMode=3 gives HDMI_Smart, and with
						// AudioMixingMode=4 gives HDMI_MixToPCMUncompressed. TMT30 has neither
						// mixing code, so on TMT30 code 8 with mixing 3 or 4 gives HDMI_Original.
						switch (audioMode)
						{
							case 0: //SDL_EarPhoneOut
								return ArcsoftTMTAudioMode.Headphones;
							case 1: //SDL_StereoOut
								return ArcsoftTMTAudioMode.Stereo_TwoPointZero;
							case 3: //SDL_MultiChannelOut
								return ArcsoftTMTAudioMode.Surround_FivePointOne;
							case 4: //SDL_MultiChannelOut7
								return ArcsoftTMTAudioMode.Surround_SevenPointOne;
							case 5: //SDL_DigitalOut
								switch (audioMixingMode)
								{
									case 1: //SDL_EncodeDTS
										return ArcsoftTMTAudioMode.SPDIF_DTS;
									case 2: //SDL_EncodeAC3
										return ArcsoftTMTAudioMode.SPDIF_DolbyDigital;
									default: //SDL_EncodeNull
										return ArcsoftTMTAudioMode.SPDIF_Original;
								}
							case 6: //SDL_AutoDetect
								switch (audioMixingMode)
								{
									case 1: //SDL_EncodeDTS
										return ArcsoftTMTAudioMode.HDMI_DTS;
									case 2: //SDL_EncodeAC3
										return ArcsoftTMTAudioMode.HDMI_DolbyDigital;
									case 3: //HDMI_BITSTREAM
										return ArcsoftTMTAudioMode.HDMI_Smart;
									case 4: //SDL_Convert2Uncompressed
										return ArcsoftTMTAudioMode.HDMI_MixToPCMUncompressed;
									default: //SDL_EncodeNull
										return ArcsoftTMTAudioMode.HDMI_Original;
								}
						}
						break;
				}
				// Reached for unlisted AudioMode codes (for example 3 or 5 on TMT30, 2 on
				// TMT50/TMT53) and for versions with no case.
				return ArcsoftTMTAudioMode.Stereo_TwoPointZero;
			}

			set
			{
				// Writes two keys in sequence: the first switch sets AudioMode from the output
				// family, and the second sets AudioMixingMode from the encoding. The getter needs
				// both to rebuild the value.
				switch (Version)
				{
					case ArcsoftTMTVersion.TMT30:
						switch (value)
						{
							case ArcsoftTMTAudioMode.Headphones:
								Ini.WriteInt("General", "AudioMode", 7); //SDL_EarPhoneOut
								break;
							case ArcsoftTMTAudioMode.Stereo_TwoPointZero:
								Ini.WriteInt("General", "AudioMode", 1); //SDL_StereoOut
								break;
							case ArcsoftTMTAudioMode.Surround_FivePointOne:
								Ini.WriteInt("General", "AudioMode", 4); //SDL_MultiChannelOut
								break;
							case ArcsoftTMTAudioMode.Surround_SevenPointOne:
								Ini.WriteInt("General", "AudioMode", 6); //SDL_MultiChannelOut7
								break;
							case ArcsoftTMTAudioMode.SPDIF_Original:
							case ArcsoftTMTAudioMode.SPDIF_DTS:
							case ArcsoftTMTAudioMode.SPDIF_DolbyDigital:
								Ini.WriteInt("General", "AudioMode", 2); //SDL_DigitalOut
								break;
							case ArcsoftTMTAudioMode.HDMI_Original:
							case ArcsoftTMTAudioMode.HDMI_DTS:
							case ArcsoftTMTAudioMode.HDMI_DolbyDigital:
								Ini.WriteInt("General", "AudioMode", 8); //SDL_AutoDetect
								break;
						}
						// Any value without DTS or AC3 encoding writes mixing code 0. On TMT30,
						// HDMI_Smart and HDMI_MixToPCMUncompressed match no case in the switch
						// above, so AudioMode keeps its previous value while AudioMixingMode
						// becomes 0.
						switch (value)
						{
							case ArcsoftTMTAudioMode.SPDIF_DTS:
							case ArcsoftTMTAudioMode.HDMI_DTS:
								Ini.WriteInt("General", "AudioMixingMode", 1); //SDL_EncodeDTS
								break;
							case ArcsoftTMTAudioMode.SPDIF_DolbyDigital:
							case ArcsoftTMTAudioMode.HDMI_DolbyDigital:
								Ini.WriteInt("General", "AudioMixingMode", 2); //SDL_EncodeAC3
								break;
							default:
								Ini.WriteInt("General", "AudioMixingMode", 0); //SDL_EncodeNull
								break;
						}
						break;
					case ArcsoftTMTVersion.TMT50:
					case ArcsoftTMTVersion.TMT53:
						switch (value)
						{
							case ArcsoftTMTAudioMode.Headphones:
								Ini.WriteInt("General", "AudioMode", 0); //SDL_EarPhoneOut
								break;
							case ArcsoftTMTAudioMode.Stereo_TwoPointZero:
								Ini.WriteInt("General", "AudioMode", 1); //SDL_StereoOut
								break;
							case ArcsoftTMTAudioMode.Surround_FivePointOne:
								Ini.WriteInt("General", "AudioMode", 3); //SDL_MultiChannelOut
								break;
							case ArcsoftTMTAudioMode.Surround_SevenPointOne:
								Ini.WriteInt("General", "AudioMode", 4); //SDL_MultiChannelOut7
								break;
							case ArcsoftTMTAudioMode.SPDIF_Original:
							case ArcsoftTMTAudioMode.SPDIF_DTS:
							case ArcsoftTMTAudioMode.SPDIF_DolbyDigital:
								Ini.WriteInt("General", "AudioMode", 5); //SDL_DigitalOut
								break;
							case ArcsoftTMTAudioMode.HDMI_Original:
							case ArcsoftTMTAudioMode.HDMI_DTS:
							case ArcsoftTMTAudioMode.HDMI_DolbyDigital:
							case ArcsoftTMTAudioMode.HDMI_Smart:
							case ArcsoftTMTAudioMode.HDMI_MixToPCMUncompressed:
								Ini.WriteInt("General", "AudioMode", 6); //SDL_AutoDetect
								break;
						}
						// Codes 3 and 4 are written here for HDMI_Smart and
						// HDMI_MixToPCMUncompressed, matching the TMT50/TMT53 getter, so each mode
						// listed in this setter reads back as itself.
						switch (value)
						{
							case ArcsoftTMTAudioMode.SPDIF_DTS:
							case ArcsoftTMTAudioMode.HDMI_DTS:
								Ini.WriteInt("General", "AudioMixingMode", 1); //SDL_EncodeDTS
								break;
							case ArcsoftTMTAudioMode.SPDIF_DolbyDigital:
							case ArcsoftTMTAudioMode.HDMI_DolbyDigital:
								Ini.WriteInt("General", "AudioMixingMode", 2); //SDL_EncodeAC3
								break;
							case ArcsoftTMTAudioMode.HDMI_Smart:
								Ini.WriteInt("General", "AudioMixingMode", 3); //HDMI_BITSTREAM
								break;
							case ArcsoftTMTAudioMode.HDMI_MixToPCMUncompressed:
								Ini.WriteInt("General", "AudioMixingMode", 4); //SDL_Convert2Uncompressed
								break;
							default:
								Ini.WriteInt("General", "AudioMixingMode", 0); //SDL_EncodeNull
								break;
						}
						break;
				}
			}
		}

		#endregion

		#region Taskbar

		/// <summary>
		/// Default drive
		/// </summary>
		public void DefaultDrive(DriveInfo drive)
		{
			// Both version branches write drive.Name (such as "D:\") to the same key, and other
			// versions write nothing. drive must not be null for these versions, since its Name is
			// read.
			switch (Version)
			{
				case ArcsoftTMTVersion.TMT30:
					Ini.WriteString("General", "Default Driver", drive.Name);
					break;
				case ArcsoftTMTVersion.TMT50:
				case ArcsoftTMTVersion.TMT53:
					Ini.WriteString("General", "Default Driver", drive.Name);
					break;
			}
		}

		#endregion

		#region 3D

		public Settings.ArcsoftTMT3DSettings ThreeD
		{
			get
			{
				// Starts from the ArcsoftTMT3DSettings defaults, and each field is overwritten
				// only when its key exists, so missing keys keep those defaults. With no General
				// section, or on TMT30, the defaults come back unchanged.
				var threeD = new Settings.ArcsoftTMT3DSettings();

				if (!Ini.HasSection("General"))
					return threeD;

				switch (Version)
				{
					case ArcsoftTMTVersion.TMT30:
						break;
					case ArcsoftTMTVersion.TMT50:
					case ArcsoftTMTVersion.TMT53:
						// Only 1 counts as on for both 3D playback flags; any other stored number
						// reads as off.
						if (Ini.HasKey("General", "BlueRay3DMode"))
							threeD.AlwaysPlay3DBlurayIn3D = Ini.ReadInt("General", "BlueRay3DMode") == 1;
						if (Ini.HasKey("General", "DVDFile3DMode"))
							threeD.AlwaysPlayFilesIn3D = Ini.ReadInt("General", "DVDFile3DMode") == 1;

						// Layout is decoded only when both 2DTo3D and Layout exist. The starting
						// state is autodetect on with a TwoD layout, and it remains for any 2DTo3D
						// value other than 0 or 1.
						if (Ini.HasKey("General", "2DTo3D") && Ini.HasKey("General", "Layout"))
						{
							var autodetectLayout = Ini.ReadInt("General", "2DTo3D");
							var layout = Ini.ReadInt("General", "Layout");
							threeD.AutodetectSourceFileLayout = true;
							threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.TwoD;
							// 2DTo3D=0 means a fixed layout chosen by Layout, and unknown codes
							// fall back to Left_Right. 2DTo3D=1 uses Layout 1024 for plain 2D and
							// 4080 for autodetect, mirroring the setter. Example: 2DTo3D=0 with
							// Layout=513 gives Checkerboard with autodetect off.
							switch (autodetectLayout)
							{
								case 0: // false
									threeD.AutodetectSourceFileLayout = false;
									switch (layout)
									{
										case 0:
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.Left_Right;
											break;
										case 1:
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.Top_Down;
											break;
										case 769:
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.Anaglyph;
											break;
										case 257:
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.Line_Interleave;
											break;
										case 513:
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.Checkerboard;
											break;
										default:
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.Left_Right;
											break;
									}
									break;
								case 1: // true
									// Any Layout value other than 1024 or 4080 keeps the
									// autodetect-on TwoD state set above.
									switch (layout)
									{
										case 1024: // false
											threeD.AutodetectSourceFileLayout = false;
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.TwoD;
											break;
										case 4080: // true
											threeD.AutodetectSourceFileLayout = true;
											threeD.SourceFileLayout = Settings.ArcsoftTMT3DSourceFileLayout.TwoD;
											break;
									}
									break;
							}
						}
						// The stored offset is 10 less than DepthPerception: DepthOffset -3 reads
						// as 7, and the setter writes DepthPerception 7 back as -3.
						if (Ini.HasKey("General", "DepthOffset"))
							threeD.DepthPerception = Ini.ReadInt("General", "DepthOffset") + 10;
						if (Ini.HasKey("General", "PureReadMode"))
						{
							// Codes 1 to 3 map to specific displays, while 4 and any unlisted code
							// read as Other. Code 1 is also what the setter writes for AMD_HD3D,
							// so that choice reads back as Intel_S3D.
							switch (Ini.ReadInt("General", "PureReadMode"))
							{
								case 1:
									threeD.TvConfiguration = ArcsoftTMT3DTVConfiguration.Intel_S3D;
									break;
								case 2:
									threeD.TvConfiguration = ArcsoftTMT3DTVConfiguration.LCD_Micropolarized;
									break;
								case 3:
									threeD.TvConfiguration = ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV;
									break;
								case 4:
									threeD.TvConfiguration = ArcsoftTMT3DTVConfiguration.Other;
									break;
								default:
									threeD.TvConfiguration = ArcsoftTMT3DTVConfiguration.Other;
									break;
							}
						}
						// Only the value 1 counts as swapped; any other number reads as false.
						if (Ini.HasKey("General", "3DFlag"))
							threeD.SwapLeftRightForEyeStrain = Ini.ReadInt("General", "3DFlag") == 1;
						break;
				}

				return threeD;
			}

			set
			{
				// On TMT50/TMT53 every 3D key is written regardless of what it held, so value must
				// not be null there. TMT30 and other versions ignore the assignment.
				switch (Version)
				{
					case ArcsoftTMTVersion.TMT30:
						break;
					case ArcsoftTMTVersion.TMT50:
					case ArcsoftTMTVersion.TMT53:
						// AlwaysPlay3DBlurayIn3D
						if (value.AlwaysPlay3DBlurayIn3D)
							Ini.WriteInt("General", "BlueRay3DMode", 1);
						else
							Ini.WriteInt("General", "BlueRay3DMode", 0);
						// AlwaysPlayFilesIn3D
						if (value.AlwaysPlayFilesIn3D)
							Ini.WriteInt("General", "DVDFile3DMode", 1);
						else
							Ini.WriteInt("General", "DVDFile3DMode", 0);
						// AutodetectSourceFileLayout
						if (value.AutodetectSourceFileLayout)
						{
							// With autodetect on, SourceFileLayout is ignored and the 1/4080 pair
							// is written, which the getter reads back as autodetect on with TwoD.
							Ini.WriteInt("General", "2DTo3D", 1);
							Ini.WriteInt("General", "Layout", 4080);
						}
						else
						{
							// Each layout writes the same 2DTo3D/Layout pair the getter decodes;
							// for example, Top_Down writes 0 and 1. TwoD writes 1/1024, which
							// reads back as autodetect off with TwoD.
							switch (value.SourceFileLayout)
							{
								case Settings.ArcsoftTMT3DSourceFileLayout.TwoD:
									Ini.WriteInt("General", "2DTo3D", 1);
									Ini.WriteInt("General", "Layout", 1024);
									break;
								case Settings.ArcsoftTMT3DSourceFileLayout.Left_Right:
									Ini.WriteInt("General", "2DTo3D", 0);
									Ini.WriteInt("General", "Layout", 0);
									break;
								case Settings.ArcsoftTMT3DSourceFileLayout.Top_Down:
									Ini.WriteInt("General", "2DTo3D", 0);
									Ini.WriteInt("General", "Layout", 1);
									break;
								case Settings.ArcsoftTMT3DSourceFileLayout.Anaglyph:
									Ini.WriteInt("General", "2DTo3D", 0);
									Ini.WriteInt("General", "Layout", 769);
									break;
								case Settings.ArcsoftTMT3DSourceFileLayout.Line_Interleave:
									Ini.WriteInt("General", "2DTo3D", 0);
									Ini.WriteInt("General", "Layout", 257);
									break;
								case Settings.ArcsoftTMT3DSourceFileLayout.Checkerboard:
									Ini.WriteInt("General", "2DTo3D", 0);
									Ini.WriteInt("General", "Layout", 513);
									break;
								// An unlisted layout falls back to the autodetect pair rather than
								// writing nothing, so 2DTo3D and Layout are written together in
								// this branch too.
								default:
									Ini.WriteInt("General", "2DTo3D", 1);
									Ini.WriteInt("General", "Layout", 4080);
									break;
							}
						}
						// DepthPerception
						Ini.WriteInt("General", "DepthOffset", value.DepthPerception - 10);
						// TvConfiguration
						switch (value.TvConfiguration)
						{
							// Writes the codes the getter decodes, and an unlisted configuration
							// falls back to 4, the code read as Other.
							case Settings.ArcsoftTMT3DTVConfiguration.Intel_S3D:
								Ini.WriteInt("General", "PureReadMode", 1);
								break;
							case Settings.ArcsoftTMT3DTVConfiguration.AMD_HD3D:
								Ini.WriteInt("General", "PureReadMode", 1);
								break;
							case Settings.ArcsoftTMT3DTVConfiguration.LCD_Micropolarized:
								Ini.WriteInt("General", "PureReadMode", 2);
								break;
							case Settings.ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV:
								Ini.WriteInt("General", "PureReadMode", 3);
								break;
							case Settings.ArcsoftTMT3DTVConfiguration.Other:
								Ini.WriteInt("General", "PureReadMode", 4);
								break;
							default:
								Ini.WriteInt("General", "PureReadMode", 4);
								break;
						}
						// SwapLeftRightForEyeStrain
						if (value.SwapLeftRightForEyeStrain)
							Ini.WriteInt("General", "3DFlag", 1);
						else
							Ini.WriteInt("General", "3DFlag", 0);
						break;
				}
			}
		}
		#endregion
	}
}
