using System;
using System.Runtime.InteropServices;

namespace Alvotor.Win32.Mouse
{
    /// <summary>
    /// Moves the mouse pointer (user32).
    /// </summary>
    public static class MousePositionTool
    {
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetCursorPos(int x, int y);

        /// <summary>
        /// Moves the pointer to screen coordinates (pixels, rounded).
        /// </summary>
        public static bool SetPosition(double x, double y)
        {
            return SetCursorPos((int)Math.Round(x), (int)Math.Round(y));
        }
    }
}
