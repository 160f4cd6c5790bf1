using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Alvotor.Win32.OpticalDrive
{
    /// <summary>
    /// The safe optical drive handle.
    /// </summary>
    public sealed class SafeOpticalDriveHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SafeOpticalDriveHandle" /> class.
        /// </summary>
        public SafeOpticalDriveHandle()
            : base(true)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeOpticalDriveHandle" /> class.
        /// </summary>
        /// <param name="preexistingHandle">The preexisting handle.</param>
        /// <param name="ownsHandle">If set to <c>true</c> owns handle.</param>
        public SafeOpticalDriveHandle(IntPtr preexistingHandle, bool ownsHandle)
            : base(ownsHandle)
        {
            // Takes the raw value without validating it. Whether it is closed on release depends
            // on ownsHandle.
            SetHandle(preexistingHandle);
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// When overridden in a derived class, executes the code required to free the handle.
        /// </summary>
        /// <returns>
        /// true if the handle is released successfully; otherwise, in the event of a catastrophic failure, false. In this case, it generates a releaseHandleFailed MDA Managed Debugging Assistant.
        /// </returns>
        protected override bool ReleaseHandle()
        {
            // Call the unsafe Win32 API function to release the live handle
            if (handle != IntPtr.Zero)
            {
                // The result of CloseHandle is ignored, so this reports success even if the close
                // fails.
                CloseHandle(handle);
                handle = IntPtr.Zero;
                return true;
            }

            // Reached only when the handle is zero. The base class treats both zero and -1 as
            // invalid, so it normally does not call this for them.
            return false;
        }
    }
}
