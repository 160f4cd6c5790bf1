using System;

namespace Alvotor.Win32.WindowsVersion
{
    /// <summary>
    /// Windows versions in release order, so they can be compared.
    /// </summary>
    public enum WinVersion
    {
        Unknown = 0,
        WinXP,
        WinServer2003,
        Vista,
        Win7,
        Win8,
        Win81,
        Win10
    }

    /// <summary>
    /// Determines the running Windows version and bittage.
    /// </summary>
    public static class DetermineWinOSVersion
    {
        /// <summary>
        /// 64 on a 64-bit operating system (also for a 32-bit process under WOW64), else 32.
        /// </summary>
        public static int OSBittage()
        {
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }

        /// <summary>
        /// The running Windows version. Windows 8.1 and later report
        /// 6.2 to processes without a compatibility manifest, and are then seen as Win8.
        /// </summary>
        public static WinVersion ActualVersion()
        {
            Version v = Environment.OSVersion.Version;
            if (v.Major >= 10) return WinVersion.Win10;
            if (v.Major == 6)
            {
                switch (v.Minor)
                {
                    case 0: return WinVersion.Vista;
                    case 1: return WinVersion.Win7;
                    case 2: return WinVersion.Win8;
                    default: return WinVersion.Win81;
                }
            }
            if (v.Major == 5)
                return v.Minor >= 2 ? WinVersion.WinServer2003 : WinVersion.WinXP;
            return WinVersion.Unknown;
        }
    }
}
