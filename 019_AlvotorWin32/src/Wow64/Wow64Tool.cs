using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Alvotor.Win32.Wow64
{
    public static class Wow64Tool
    {
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process([In] IntPtr hProcess, [Out] out bool wow64Process);

        /// <summary>
        /// True when this is a 32-bit process running on 64-bit Windows.
        /// </summary>
        public static bool IsWow64()
        {
            bool isWow64;
            using (Process p = Process.GetCurrentProcess())
            {
                if (!IsWow64Process(p.Handle, out isWow64))
                    return false;
            }
            return isWow64;
        }
    }
}
