using System;
using System.Runtime.InteropServices;

namespace Alvotor.Win32
{
    /// <summary>
    /// Thrown when a LAN Manager share call fails; the message ends with the NET_API_STATUS.
    /// </summary>
    public class LMShareException : Exception
    {
        public LMShareException(string message, int error)
            : base(message + " (error " + error + ")")
        {
        }
    }

    /// <summary>
    /// Creates, comments and removes disk shares on this machine (netapi32).
    /// </summary>
    public static class LMShareTool
    {
        private const uint STYPE_DISKTREE = 0;
        private const int SHI_USES_UNLIMITED = -1;
        private const int NERR_Success = 0;
        private const int NERR_DuplicateShare = 2118;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_2
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_netname;
            public uint shi2_type;
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_remark;
            public uint shi2_permissions;
            public int shi2_max_uses;
            public uint shi2_current_uses;
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_path;
            [MarshalAs(UnmanagedType.LPWStr)] public string shi2_passwd;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_1004
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string shi1004_remark;
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareAdd([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, ref SHARE_INFO_2 buf, out uint parm_err);

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareSetInfo([MarshalAs(UnmanagedType.LPWStr)] string servername, [MarshalAs(UnmanagedType.LPWStr)] string netname, int level, ref SHARE_INFO_1004 buf, out uint parm_err);

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareDel([MarshalAs(UnmanagedType.LPWStr)] string servername, [MarshalAs(UnmanagedType.LPWStr)] string netname, int reserved);

        /// <summary>
        /// Shares a folder under a name. An existing share of that name is left as it is.
        /// </summary>
        public static void AddShare(string path, string shareName, string remark)
        {
            SHARE_INFO_2 info = new SHARE_INFO_2();
            info.shi2_netname = shareName;
            info.shi2_type = STYPE_DISKTREE;
            info.shi2_remark = remark;
            info.shi2_permissions = 0;
            info.shi2_max_uses = SHI_USES_UNLIMITED;
            info.shi2_current_uses = 0;
            info.shi2_path = path;
            info.shi2_passwd = null;

            uint parmErr;
            int result = NetShareAdd(null, 2, ref info, out parmErr);
            if (result != NERR_Success && result != NERR_DuplicateShare)
                throw new LMShareException("Unable to add share " + shareName, result);
        }

        public static void SetShareComment(string shareName, string remark)
        {
            SHARE_INFO_1004 info = new SHARE_INFO_1004();
            info.shi1004_remark = remark;
            uint parmErr;
            int result = NetShareSetInfo(null, shareName, 1004, ref info, out parmErr);
            if (result != NERR_Success)
                throw new LMShareException("Unable to set comment of share " + shareName, result);
        }

        public static void RemoveShare(string shareName)
        {
            int result = NetShareDel(null, shareName, 0);
            if (result != NERR_Success)
                throw new LMShareException("Unable to remove share " + shareName, result);
        }
    }
}
