using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Alvotor.Utilities.Machine.Clock {
	/// <summary>
	/// Sets the machine's clock (Win32 SetLocalTime; needs the right to change the system time).
	/// </summary>
	public static class SimpleClock {
		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEMTIME {
			public short year, month, dayOfWeek, day, hour, minute, second, milliseconds;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetLocalTime(ref SYSTEMTIME time);

		/// <summary>
		/// Sets the local date and time.
		/// </summary>
		public static void SetLocalDateTime(DateTime dateTime) {
			SYSTEMTIME st = new SYSTEMTIME();
			st.year = (short)dateTime.Year;
			st.month = (short)dateTime.Month;
			st.dayOfWeek = (short)dateTime.DayOfWeek;
			st.day = (short)dateTime.Day;
			st.hour = (short)dateTime.Hour;
			st.minute = (short)dateTime.Minute;
			st.second = (short)dateTime.Second;
			st.milliseconds = (short)dateTime.Millisecond;
			if (!SetLocalTime(ref st))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
	}
}
