/*
 * Holds what the process needs to exchange window messages with other windows: two message IDs
 * registered from fixed names, and two window handles found by caption and cached. CommandHelper
 * turns a message's lParam into a Command.
 */
using System;
using Alvotor.Win32.WindowHandles;
using Alvotor.Win32.WindowMessages;

namespace EltaTo.AMS.Landarex.Control
{
    public static class ViaWindowsMessages
    {
        #region Static constructor

        /// <summary>
        /// Runs once, before the first access to any member of the class, so both IDs are set
        /// before anything reads them.
        /// </summary>
        static ViaWindowsMessages()
        {
            AVERequestID = WindowMessageTool.RegisterWindowMessage(AVERequest);
            AVEResponseID = WindowMessageTool.RegisterWindowMessage(AVEResponse);
        }

        #endregion

        #region Constants

        private const string AVERequest = "LandarexVideoEngine_Request";
        private const string AVEResponse = "LandarexVideoEngine_Response";

        #endregion

        #region Public static readonly members

        public static readonly uint AVERequestID;
        public static readonly uint AVEResponseID;

        #endregion

        #region Public static members

        public static IntPtr VideoPlayerHandle
        {
            // A zero handle means the window has not been found yet, so each read retries the
            // caption search until a window exists. After that, the cached value is returned.
            get
            {
                if (_videoPlayerHandle.Equals(IntPtr.Zero))
                {
                    _videoPlayerHandle = WindowHandleTool.FindWindowByCaption("Landarex");
                }
                return _videoPlayerHandle;
            }
        }

        public static IntPtr VideoEngineHandle
        {
            get
            {
                if (_videoEngineHandle.Equals(IntPtr.Zero))
                {
                    _videoEngineHandle = WindowHandleTool.FindWindowByCaption("Video Player (Forms)");
                }
                return _videoEngineHandle;
            }
        }

        /// <summary>
        /// Forces the next VideoEngineHandle read to search again; the player handle has no such
        /// reset.
        /// </summary>
        public static void ClearVideoEngineHandle()
        {
            _videoEngineHandle = IntPtr.Zero;
        }

        #endregion

        #region Static member field(s)

        public static IntPtr _videoPlayerHandle = IntPtr.Zero;
        public static IntPtr _videoEngineHandle = IntPtr.Zero;

        #endregion

        public enum Command
        {
            None = 0,

            EngineReady = 1,

            StartEngineFromClipboard = 2,
            StartEngineFromFile = 3,

            PlaybackCompleted = 4,

            TerminateEngine = 666,
        }

        public static class CommandHelper
        {
            /// <summary>
            /// Values that are not defined in Command give None. On a 64-bit process, ToInt32
            /// throws OverflowException if lParam does not fit in 32 bits.
            /// </summary>
            public static Command Parse(IntPtr lParam)
            {
                if (Enum.IsDefined(typeof(Command), lParam.ToInt32()))
                {
                    return (Command)lParam.ToInt32();
                }

                return Command.None;
            }
        }
    }
}
