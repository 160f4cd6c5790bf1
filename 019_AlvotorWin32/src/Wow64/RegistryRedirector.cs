using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Alvotor.Win32.Wow64
{
    /// <summary>
    /// Registry access through advapi32, so a 32-bit process can reach the 64-bit view
    /// (RegSAM.WOW64_64Key).
    /// </summary>
    public static class RegistryRedirector
    {
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public int nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
            public IntPtr lpSecurityDescriptor = IntPtr.Zero;
            public int bInheritHandle = 0;
        }

        public enum RegOption
        {
            NonVolatile = 0x0,
            Volatile = 0x1,
            CreateLink = 0x2,
            BackupRestore = 0x4,
            OpenLink = 0x8
        }

        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100,
            WOW64_Res = 0x0300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }

        [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int NativeRegCreateKeyEx(IntPtr hKey, string lpSubKey, int reserved, string lpClass, RegOption dwOptions,
            RegSAM samDesired, SECURITY_ATTRIBUTES lpSecurityAttributes, out UIntPtr phkResult, out RegResult lpdwDisposition);

        /// <summary>
        /// Creates or opens a key below a predefined hive. Returns 0 on success.
        /// </summary>
        public static int RegCreateKeyEx(RegistryHive hive, string subKey, int reserved, string lpClass, RegOption options,
            RegSAM samDesired, SECURITY_ATTRIBUTES securityAttributes, out UIntPtr hKey, out RegResult disposition)
        {
            // The predefined HKEY values are sign-extended 32-bit handles.
            return NativeRegCreateKeyEx(new IntPtr((int)hive), subKey, reserved, lpClass, options, samDesired, securityAttributes, out hKey, out disposition);
        }

        /// <summary>
        /// Writes a value; the data string goes out as ANSI bytes (cbData of them). Returns 0 on success.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int RegSetValueEx(UIntPtr hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, int reserved,
            RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPStr)] string lpData, int cbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegCloseKey(UIntPtr hKey);
    }
}
