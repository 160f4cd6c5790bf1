using System;
using System.Runtime.InteropServices;

namespace Alvotor.Win32.WindowHandles
{
    /// <summary>
    /// Finds windows and closes handles (user32, kernel32).
    /// </summary>
    public static class WindowHandleTool
    {
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Finds a top-level window by its caption; IntPtr.Zero if there is none.
        /// </summary>
        public static IntPtr FindWindowByCaption(string caption)
        {
            return FindWindow(null, caption);
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);
    }

    /// <summary>
    /// Reads window attributes (GetWindowLong / GetWindowLongPtr).
    /// </summary>
    public static class GetWindowLong
    {
        public enum GWL
        {
            WndProc = -4,
            HInstance = -6,
            HwndParent = -8,
            Style = -16,
            ExStyle = -20,
            UserData = -21,
            Id = -12
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        public static IntPtr Call(IntPtr hWnd, GWL index)
        {
            if (IntPtr.Size == 8)
                return GetWindowLongPtr64(hWnd, (int)index);
            return GetWindowLong32(hWnd, (int)index);
        }
    }
}
