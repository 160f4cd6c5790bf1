namespace Alvotor.AppCtrl.ArcsoftTMT
{
	public static class ArcsoftTMTVersionHelper
	{
		/// <summary>
		/// Tries to automatically detect the version of Arcsoft TMT installed
		/// </summary>
		/// <returns>Returns <c>ArcsoftTMTVersion</c></returns>
		public static ArcsoftTMTVersion AutoDetect()
		{
			// Checked newest first, so when several versions are installed 5.3 wins; Auto means
			// none was found.
			if ((Constants.Executable(ArcsoftTMTVersion.TMT53)?.Exists ?? false))
				return ArcsoftTMTVersion.TMT53;
			else if ((Constants.Executable(ArcsoftTMTVersion.TMT50)?.Exists ?? false))
				return ArcsoftTMTVersion.TMT50;
			else if ((Constants.Executable(ArcsoftTMTVersion.TMT30)?.Exists ?? false))
				return ArcsoftTMTVersion.TMT30;
			
			return ArcsoftTMTVersion.Auto;
		}
	}
}
