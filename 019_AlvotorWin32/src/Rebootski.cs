using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Alvotor.Win32
{
    /// <summary>
    /// Shuts down or restarts this machine (ExitWindowsEx, with the shutdown privilege enabled).
    /// </summary>
    public static class Rebootski
    {
        /// <summary>
        /// Reason recorded with the shutdown (SHTDN_REASON_*).
        /// </summary>
        [Flags]
        public enum ShutdownReason : uint
        {
            None = 0,
            SHTDN_REASON_MINOR_OTHER = 0x00000000,
            SHTDN_REASON_MAJOR_SOFTWARE = 0x00030000,
            UserRequested = 0x40000000,
            Planned = 0x80000000
        }

        private const uint EWX_SHUTDOWN = 0x00000001;
        private const uint EWX_REBOOT = 0x00000002;
        private const uint EWX_FORCE = 0x00000004;
        private const uint EWX_POWEROFF = 0x00000008;
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool ExitWindowsEx(uint flg, uint rea);

        public static void Shutdown()
        {
            Shutdown(ShutdownReason.None);
        }

        public static void Shutdown(ShutdownReason reason)
        {
            Exit(EWX_SHUTDOWN | EWX_POWEROFF | EWX_FORCE, reason);
        }

        public static void Reboot()
        {
            Reboot(ShutdownReason.None);
        }

        public static void Reboot(ShutdownReason reason)
        {
            Exit(EWX_REBOOT | EWX_FORCE, reason);
        }

        private static void Exit(uint flags, ShutdownReason reason)
        {
            EnablePrivilege(SE_SHUTDOWN_NAME);

            if (!ExitWindowsEx(flags, (uint)reason))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Enables a privilege (e.g. "SeShutdownPrivilege") in this process's token.
        /// </summary>
        public static void EnablePrivilege(string privilegeName)
        {
            IntPtr htok = IntPtr.Zero;
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            TokPriv1Luid tp;
            tp.Count = 1;
            tp.Luid = 0;
            tp.Attr = SE_PRIVILEGE_ENABLED;
            if (!LookupPrivilegeValue(null, privilegeName, ref tp.Luid))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            if (!AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
