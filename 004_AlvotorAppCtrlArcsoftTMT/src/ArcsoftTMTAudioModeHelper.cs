using System;

namespace Alvotor.AppCtrl.ArcsoftTMT
{
	public static class ArcsoftTMTAudioModeHelper
	{
		/// <summary>
		/// Converts <c>ArcsoftTMTAudioMode</c> into a pretty string.
		/// </summary>
		/// <param name="audioMode"></param>
		/// <returns></returns>
		public static String ToPrettyString(ArcsoftTMTAudioMode audioMode)
		{
			switch (audioMode)
			{
				case ArcsoftTMTAudioMode.Headphones: return "Headphones";
				case ArcsoftTMTAudioMode.Stereo_TwoPointZero: return "Stereo (2.0)";
				case ArcsoftTMTAudioMode.Surround_FivePointOne: return "Surround (5.1)";
				case ArcsoftTMTAudioMode.Surround_SevenPointOne: return "Surround (7.1)";
				case ArcsoftTMTAudioMode.SPDIF_Original: return "S/PDIF (Original)";
				case ArcsoftTMTAudioMode.SPDIF_DTS: return "S/PDIF (DTS)";
				case ArcsoftTMTAudioMode.SPDIF_DolbyDigital: return "S/PDIF (Dolby Digital)";
				case ArcsoftTMTAudioMode.HDMI_Original: return "HDMI (Original)";
				case ArcsoftTMTAudioMode.HDMI_DTS: return "HDMI (DTS)";
				case ArcsoftTMTAudioMode.HDMI_DolbyDigital: return "HDMI (Dolby Digital)";
				case ArcsoftTMTAudioMode.HDMI_Smart: return "HDMI (Smart)";
				case ArcsoftTMTAudioMode.HDMI_MixToPCMUncompressed: return "HDMI (Mix to PCM uncompressed)";
			}
			return Enum.GetName(typeof(ArcsoftTMTAudioMode), audioMode);
		}
	}
}
