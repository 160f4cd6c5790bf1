using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Alvotor.Win32.OpticalDrive
{
    /// <summary>
    /// Turns drive letters into device paths for CreateFile.
    /// </summary>
    public static class DeviceUtilities
    {
        private static readonly Guid GUID_DEVINTERFACE_CDROM = new Guid("53f56308-b6bf-11d0-94f2-00a0c91efb8b");
        private const int DIGCF_PRESENT = 0x02;
        private const int DIGCF_DEVICEINTERFACE = 0x10;
        private const uint IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x002D1080;
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ_WRITE = 0x3;
        private const uint OPEN_EXISTING = 3;

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVICE_INTERFACE_DATA
        {
            public int cbSize;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_DEVICE_NUMBER
        {
            public int DeviceType;
            public int DeviceNumber;
            public int PartitionNumber;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, out int requiredSize, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, IntPtr inBuffer, int inBufferSize, out STORAGE_DEVICE_NUMBER outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        /// <summary>
        /// "D", "D:" or "D:\" become "\\.\D:".
        /// </summary>
        public static string PrepareDevicePath(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                throw new ArgumentException("driveLetter");
            return @"\\.\" + driveLetter.Substring(0, 1).ToUpperInvariant() + ":";
        }

        /// <summary>
        /// The device interface path of the CD-ROM behind a drive letter (it names the bus, vendor
        /// and product, e.g. \\?\scsi#cdrom&amp;ven_elby&amp;prod_clonedrive#...).
        /// </summary>
        public static string GetCDROMDevicePathFromDriveLetter(string driveLetter)
        {
            int deviceNumber = GetDeviceNumber(PrepareDevicePath(driveLetter));
            if (deviceNumber < 0)
                return String.Empty;

            Guid guid = GUID_DEVINTERFACE_CDROM;
            IntPtr devInfo = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            if (devInfo == new IntPtr(-1))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                SP_DEVICE_INTERFACE_DATA data = new SP_DEVICE_INTERFACE_DATA();
                data.cbSize = Marshal.SizeOf(data);
                for (int index = 0; SetupDiEnumDeviceInterfaces(devInfo, IntPtr.Zero, ref guid, index, ref data); index++)
                {
                    int required;
                    SetupDiGetDeviceInterfaceDetail(devInfo, ref data, IntPtr.Zero, 0, out required, IntPtr.Zero);
                    IntPtr detail = Marshal.AllocHGlobal(required);
                    try
                    {
                        // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA: 8 on 64-bit, 6 (ANSI 5) on 32-bit.
                        Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : (Marshal.SystemDefaultCharSize == 2 ? 6 : 5));
                        if (!SetupDiGetDeviceInterfaceDetail(devInfo, ref data, detail, required, out required, IntPtr.Zero))
                            continue;
                        string path = Marshal.PtrToStringAuto(new IntPtr(detail.ToInt64() + 4));
                        if (GetDeviceNumber(path) == deviceNumber)
                            return path;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(detail);
                    }
                }
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(devInfo);
            }
            return String.Empty;
        }

        private static int GetDeviceNumber(string devicePath)
        {
            using (SafeFileHandle handle = CreateFile(devicePath, 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    return -1;
                STORAGE_DEVICE_NUMBER number;
                int returned;
                if (!DeviceIoControl(handle, IOCTL_STORAGE_GET_DEVICE_NUMBER, IntPtr.Zero, 0, out number, Marshal.SizeOf(typeof(STORAGE_DEVICE_NUMBER)), out returned, IntPtr.Zero))
                    return -1;
                return number.DeviceNumber;
            }
        }
    }
}
