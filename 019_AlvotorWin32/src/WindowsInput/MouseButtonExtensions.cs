using Alvotor.Win32.WindowsInput.Native;

namespace Alvotor.Win32.WindowsInput
{
    internal static class MouseButtonExtensions
    {
        /// <summary>
        /// Maps a button to its press flag. Any value other than left, middle or right falls back
        /// to the left-button press.
        /// </summary>
        internal static MouseFlag ToMouseButtonDownFlag(this MouseButton button)
        {
            switch (button)
            {
                case MouseButton.LeftButton:
                    return MouseFlag.LeftDown;
                case MouseButton.MiddleButton:
                    return MouseFlag.MiddleDown;
                case MouseButton.RightButton:
                    return MouseFlag.RightDown;
                default:
                    return MouseFlag.LeftDown;
            }
        }

        /// <summary>
        /// Release counterpart of ToMouseButtonDownFlag with the same fallback to left, so a press
        /// and release for the same button always pair up.
        /// </summary>
        internal static MouseFlag ToMouseButtonUpFlag(this MouseButton button)
        {
            switch (button)
            {
                case MouseButton.LeftButton:
                    return MouseFlag.LeftUp;
                case MouseButton.MiddleButton:
                    return MouseFlag.MiddleUp;
                case MouseButton.RightButton:
                    return MouseFlag.RightUp;
                default:
                    return MouseFlag.LeftUp;
            }
        }
    }
}
