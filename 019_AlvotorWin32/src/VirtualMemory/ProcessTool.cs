using System;
using System.Runtime.InteropServices;

namespace Alvotor.Win32.VirtualMemory
{
    /// <summary>
    /// Process handles and cross-process memory access (kernel32, user32).
    /// </summary>
    public static class ProcessTool
    {
        [Flags]
        public enum Access : uint
        {
            Terminate = 0x0001,
            VMOperation = 0x0008,
            VMRead = 0x0010,
            VMWrite = 0x0020,
            QueryInformation = 0x0400,
            Synchronize = 0x00100000,
            AllAccess = 0x001F0FFF
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out IntPtr lpdwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(Access dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, IntPtr dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, IntPtr lpBuffer, IntPtr nSize, out IntPtr lpNumberOfBytesWritten);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, IntPtr lpBuffer, IntPtr nSize, out IntPtr lpNumberOfBytesRead);
    }

    /// <summary>
    /// Allocates memory in another process.
    /// </summary>
    public static class VirtualAllocEx
    {
        [Flags]
        public enum AllocationType : uint
        {
            Commit = 0x1000,
            Reserve = 0x2000,
            Reset = 0x80000
        }

        [Flags]
        public enum MemoryProtection : uint
        {
            NoAccess = 0x01,
            ReadOnly = 0x02,
            ReadWrite = 0x04,
            Execute = 0x10,
            ExecuteReadWrite = 0x40
        }

        [DllImport("kernel32.dll", EntryPoint = "VirtualAllocEx", SetLastError = true)]
        private static extern IntPtr NativeVirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, AllocationType flAllocationType, MemoryProtection flProtect);

        public static IntPtr Call(IntPtr hProcess, IntPtr address, UInt32 size, AllocationType allocationType, MemoryProtection protection)
        {
            return NativeVirtualAllocEx(hProcess, address, (UIntPtr)size, allocationType, protection);
        }
    }

    /// <summary>
    /// Frees memory allocated in another process.
    /// </summary>
    public static class VirtualFreeEx
    {
        [Flags]
        public enum FreeType : uint
        {
            Decommit = 0x4000,
            Release = 0x8000
        }

        [DllImport("kernel32.dll", EntryPoint = "VirtualFreeEx", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeVirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, FreeType dwFreeType);

        public static bool Call(IntPtr hProcess, IntPtr address, int size, FreeType freeType)
        {
            // MEM_RELEASE frees the whole allocation and requires a size of 0.
            return NativeVirtualFreeEx(hProcess, address, freeType == FreeType.Release ? UIntPtr.Zero : (UIntPtr)(uint)size, freeType);
        }
    }
}
