using System;
using System.Runtime.InteropServices;

namespace Alvotor.Win32.Wow64
{
    /// <summary>
    /// File system redirector class
    /// </summary>
    public class FileSystemRedirector
    {
        #region DLL imports

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        #endregion


        #region Properties

        /// <summary>
        /// Holds the value returned by Wow64DisableWow64FsRedirection. Nonzero means this instance
        /// has disabled redirection and must revert it.
        /// </summary>
        private IntPtr privateData = IntPtr.Zero;

        /// <summary>
        /// Determines whether file system is redirected.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if file system is redirected; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRedirected()
        {
            return !(privateData.Equals(IntPtr.Zero));
        }

        #endregion


        #region Methods

        /// <summary>
        /// Disables file system redirection
        /// </summary>
        /// <returns>true if successful; otherwise false</returns>
        public bool Disable()
        {
            // Non-WOW64 processes are not redirected, so this reports success without doing
            // anything.
            if (!Wow64Tool.IsWow64())
                return true;

            // Refuses to disable twice, so the saved value is not overwritten before Revert.
            if (!(privateData.Equals(IntPtr.Zero)))
                return false;

            return FileSystemRedirector.Wow64DisableWow64FsRedirection(ref privateData);
        }

        /// <summary>
        /// Revert file system redirection
        /// </summary>
        /// <returns>true if successful; otherwise false</returns>
        public bool Revert()
        {
            if (!Wow64Tool.IsWow64())
                return true;

            if (privateData.Equals(IntPtr.Zero))
                return false;

            // privateData is not reset afterwards, so a later Disable on the same instance returns
            // false.
            return FileSystemRedirector.Wow64RevertWow64FsRedirection(privateData);
        }

        #endregion
    }
}
