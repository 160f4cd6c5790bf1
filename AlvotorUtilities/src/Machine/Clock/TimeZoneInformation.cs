using System;
using System.Runtime.InteropServices;

namespace Alvotor.Utilities.Machine.Clock {
	/// <summary>
	/// Win32 SYSTEMTIME, as used for the transition dates of a time zone.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SystemTime {
		public Int16 year;
		public Int16 month;
		public Int16 dayOfWeek;
		public Int16 day;
		public Int16 hour;
		public Int16 minute;
		public Int16 second;
		public Int16 milliseconds;
	}

	/// <summary>
	/// Win32 TIME_ZONE_INFORMATION. Biases are in minutes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct TimeZoneInformation {
		public int bias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string standardName;
		public SystemTime standardDate;
		public int standardBias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string daylightName;
		public SystemTime daylightDate;
		public int daylightBias;
	}
}
