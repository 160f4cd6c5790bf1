using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Alvotor.Utilities.Machine.Clock {
	/// <summary>
	/// Sets the machine's time zone (Win32 SetTimeZoneInformation; needs the time zone privilege).
	/// </summary>
	public static class TimeZoneControl {
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetTimeZoneInformation(ref TimeZoneInformation tzi);

		public static void SetTimeZone(TimeZoneInformation tzi) {
			Alvotor.Win32.Rebootski.EnablePrivilege("SeTimeZonePrivilege");
			if (!SetTimeZoneInformation(ref tzi))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
	}
}
