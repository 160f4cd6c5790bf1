using Alvotor.Logging;
using Alvotor.Utilities.Extensions;
using Alvotor.Win32.WindowMessages;
using EltaTo.AMS.Landarex.Control;
using EltaTo.Media.Generic;
using EltaTo.SNEBS;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
namespace EltaTo.AMS.Landarex.VideoPlayerSystem
{
    /// <summary>
    /// Wraps the external video engine process: starts it, hands it the start parameters on
    /// request, forwards player actions as posted window messages and shuts it down on dispose.
    /// </summary>
    public class VideoPlayerWrapper : IActionPerformer, IDisposable
    {
        public delegate void ClosedDelegate(object sender, Exception ex);

        #region Fields

        private object _locker = new object();

        private AMS.Landarex.Core.PlayerCore _core;
        private Process _wrapper;
        private DirectoryInfo _engineLocation;
        private DirectoryInfo _userSpecificDataLocation;
        private VideoPlayer.StartParameters _startParams;

        #endregion


        #region Properties

        public AMS.Landarex.Core.PlayerCore Core
        {
            get => _core;
            private set { _core = value; }
        }

        #endregion


        #region Logger

        #region Props

        private LogMessageSource _logSource = new LogMessageSource("AppControl", "VideoPlayer");
        public LogMessageSource LogSource
        {
            get => _logSource;
            set { _logSource = value; }
        }

        public LogLevel _logFilter = LogLevel.Info;
        public LogLevel LogFilter
        {
            get => _logFilter;
            set { _logFilter = value; }
        }

        #endregion


        protected void Log(string message, LogLevel level = LogLevel.Debug)
        {
            if (level < this._logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(this._logSource, message, level));
        }

        #endregion


        #region Callbacks

        #region OnClosed

        private object _eventLocker = new object();
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                    _eventLocker = new object();

                return _eventLocker;
            }
        }

        protected ClosedDelegate _onClosed;

        public event ClosedDelegate OnClosed
        {
            add
            {
                lock (EventLocker)
                {
                    this._onClosed += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                    {
                        this._onClosed = null;
                        return;
                    }

                    this._onClosed -= value;
                }
            }
        }

        protected virtual void NotifyOnClosed(Exception ex)
        {
            ClosedDelegate todo = null;
            lock (EventLocker)
            {
                todo = this._onClosed;
            }

            if (todo != null)
                todo(this, ex);
        }

        #endregion

        #endregion


        #region Constructor

        public VideoPlayerWrapper(AMS.Landarex.Core.PlayerCore core, DirectoryInfo engineLocation, DirectoryInfo userSpecificDataLocation,
            Thickness inset, bool fullscreen, string swSerialNo, VideoPlayer.StartParameters startParams)
        {
            if (startParams == null)
                throw new System.ArgumentNullException("startParams");
            _startParams = startParams;

            if (core == null)
                throw new System.ArgumentNullException("core");
            this.Core = core;

            if (engineLocation == null)
                throw new System.ArgumentNullException("engineLocation");
            if (engineLocation.ReallyExists() == false)
                throw new System.ArgumentException("Engine location does not exist");

            if (userSpecificDataLocation == null)
                throw new System.ArgumentNullException("dataLocation");
            if (userSpecificDataLocation.ReallyExists() == false)
                throw new System.ArgumentException("Engine data location does not exist");

            _engineLocation = engineLocation;
            _userSpecificDataLocation = userSpecificDataLocation;

            FileInfo wrapperInfo = engineLocation.GetFileInfo("Landarex_VideoPlayer_Forms.exe");
            if (wrapperInfo == null)
                throw new System.ArgumentException("Unable to find Video Player");
            if (wrapperInfo.Exists == false)
                throw new System.ArgumentException("Unable to find Video Player at " + wrapperInfo.FullName);


            StringBuilder arguments = new StringBuilder();

            if (fullscreen)
                arguments.Append(" /Fullscreen");
            arguments.Append(" /Top:" + inset.Top.ToString());
            arguments.Append(" /Left:" + inset.Left.ToString());
            arguments.Append(" /Right:" + inset.Right.ToString());
            arguments.Append(" /Bottom:" + inset.Bottom.ToString());

            arguments.Append(" /SwSerialNo:" + swSerialNo);

            arguments.Append(" /NoKeyboard:True");

            // The stored engine handle is cleared before starting so that no message goes to a
            // previous engine's window; the new handle is not known until the engine reports back.
            lock (_locker)
            {
                ViaWindowsMessages.ClearVideoEngineHandle();
                _wrapper = new Process();
                _wrapper.StartInfo.FileName = wrapperInfo.FullName;
                _wrapper.StartInfo.Arguments = arguments.ToString();
                // Without EnableRaisingEvents the Exited event never fires, and _wrapper would
                // stay set after the engine quits.
                _wrapper.EnableRaisingEvents = true;
                _wrapper.Exited += new EventHandler(_wrapper_Exited);
                _wrapper.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread; subscribers of OnClosed must marshal to
        /// the UI themselves. The ex argument is always null here.
        /// </summary>
        private void _wrapper_Exited(object sender, EventArgs e)
        {
            ViaWindowsMessages.ClearVideoEngineHandle();

            lock (_locker)
            {
                _wrapper = null;
            }

            NotifyOnClosed(null);
        }

        #endregion

        #region Close

        /// <summary>
        /// Asks the engine to finish on its own, then kills it after one second if it has not
        /// exited by then. The kill runs on a background thread so Dispose returns at once and the
        /// thread does not keep the application alive.
        /// </summary>
        public void Dispose()
        {
            lock (_locker)
            {
                if (_wrapper != null)
                {
                    // Posted while holding the lock; PostMessage does not wait for the engine, so
                    // the lock is held only briefly.
                    Send(ViaWindowsMessages.Command.TerminateEngine);
                }
            }

            new Thread(new ThreadStart(delegate
            {
                // Quit the wrapper
                try
                {
                    Thread.Sleep(1000);
                    lock (_locker)
                    {
                        if (_wrapper != null)
                            _wrapper.Kill();
                    }
                }
                catch { }
            }))
            { IsBackground = true }.Start();
        }

        #endregion


        #region Windows Message

        /// <summary>
        /// Hook for the host window's message loop. It always returns zero and never sets handled,
        /// so other hooks still see the message.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == ViaWindowsMessages.AVEResponseID)
            {
                switch (ViaWindowsMessages.CommandHelper.Parse(lParam))
                {
                    case ViaWindowsMessages.Command.EngineReady:
                        {
                            try
                            {
                                // The engine asks for the start parameters only once its window is
                                // ready; sending them earlier would find no handle to post to.
                                Open(_startParams);
                            }
                            catch (Exception ex)
                            {
                                // If transmission fails, the engine is shut down and subscribers
                                // get the cause, so they are not left waiting for a player that
                                // never starts.
                                Dispose();
                                NotifyOnClosed(new Exception("Can't transmit SP: " + ex.Message));
                            }
                        }
                        break;

                    case ViaWindowsMessages.Command.PlaybackCompleted:
                        Dispose();
                        break;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends the video player the data it needs to display the video based on <paramref name="start"/>
        /// </summary>
        private void Open(VideoPlayer.StartParameters start)
        {
            if (start == null)
                throw new System.ArgumentNullException("startParams");

            int retry = 10;
            bool ok = false;

            while ((retry > 0) && (ok == false))
            {
                try
                {
                    // The clipboard can be held by another process, so a failure here is expected
                    // and leads to the file fallback rather than aborting.
                    Clipboard.Clear();
                    using (var stream = new MemoryStream())
                    {
                        // The reader is not disposed separately, because disposing it would also
                        // close the stream; the using on the stream releases it.
                        var reader = new StreamReader(stream);
                        start.Write(stream);
                        // Write leaves the position at the end, so it is rewound before reading;
                        // otherwise ReadToEnd returns an empty string.
                        stream.Position = 0;
                        Clipboard.SetText(reader.ReadToEnd(), TextDataFormat.UnicodeText);
                    }

                    Send(ViaWindowsMessages.Command.StartEngineFromClipboard);
                    ok = true;
                }
                catch (Exception ex)
                {
                    Log("Start Parameters could not be sent to engine via Clipboard (" + ex.Message + ")", LogLevel.Info);

                    // Only failed clipboard attempts use up retries. A successful file fallback
                    // sets ok, which ends the loop.
                    retry--;
                    if (retry <= 0)
                    {
                        Log("Start Parameters could not be sent to engine (" + ex.Message + ")", LogLevel.Error);
                        // Rethrowing with "throw ex" resets the stack trace; the caller sees only
                        // the message, which it wraps for OnClosed.
                        throw ex;
                    }

                    try
                    {
                        // Save stream to file
                        if (_userSpecificDataLocation == null)
                            throw new Exception("Data data location missing");
                        if (_userSpecificDataLocation.Exists == false)
                            throw new Exception("Data data location invalid");

                        var deepDataLocation = _userSpecificDataLocation;
                        var file = deepDataLocation.GetFileInfo("Startup.xml");

                        // The old file is deleted before writing so the engine never reads
                        // leftover data from an earlier start.
                        if (file.Exists)
                            file.Delete();

                        using (var stream = new FileStream(file.FullName, FileMode.Create, FileAccess.Write))
                        {
                            start.Write(stream);
                        }

                        // Send it
                        Send(ViaWindowsMessages.Command.StartEngineFromFile);
                        ok = true;
                    }
                    catch (Exception ex2)
                    {
                        Log("Start Parameters could not be sent to engine via File (" + ex2.Message + ")", LogLevel.Info);
                    }
                }
            }

            if (ok)
            {
                if (start != null && start.VMediumEnvelope != null)
                {
                    // Medium is cast to MediaItem to get its Guid; any other medium type throws
                    // InvalidCastException here, after the engine has already received the
                    // parameters.
                    this.Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_PROGRAM_CHANGED, start.VMediumEnvelope.PrimaryVProgramGuid.ToString(), "");
                    if (start.VMediumEnvelope.Medium != null)
                        this.Core.SnebsClient.SendEventMsg(SNEBSURI.PLAYER_ENGINE_MEDIUM_CHANGED, start.VMediumEnvelope.Medium.Guid.ToString() + "|" + start.VMediumEnvelope.Medium.TitleDisplay, "");
                }
            }
        }

        /// <summary>
        /// Commands go in lParam with wParam zero; player actions use wParam. The engine tells the
        /// two kinds apart by which parameter is set.
        /// </summary>
        public void Send(ViaWindowsMessages.Command command)
        {
            WindowMessageTool.PostMessage(ViaWindowsMessages.VideoEngineHandle, ViaWindowsMessages.AVERequestID, IntPtr.Zero, new IntPtr((int)command));
        }

        public void Send(AMS.Landarex.Control.PlayerAction playerAction)
        {
            WindowMessageTool.PostMessage(ViaWindowsMessages.VideoEngineHandle, ViaWindowsMessages.AVERequestID, new IntPtr((int)playerAction), IntPtr.Zero);
        }

        public void Send(AMS.Landarex.Control.ActionRequestMessage msg)
        {
            if (msg == null)
                return;

            // Only KeyPress carries the key in lParam; every other action sends zero there.
            if (msg.Action == AMS.Landarex.Control.PlayerAction.KeyPress)
            {
                WindowMessageTool.PostMessage(ViaWindowsMessages.VideoEngineHandle, ViaWindowsMessages.AVERequestID, new IntPtr((int)msg.Action), new IntPtr((int)msg.Key));
            }
            else
            {
                WindowMessageTool.PostMessage(ViaWindowsMessages.VideoEngineHandle, ViaWindowsMessages.AVERequestID, new IntPtr((int)msg.Action), IntPtr.Zero);
            }
        }

        /// <summary>
        /// Ignored when no engine is running. Otherwise the message is marked handled, so other
        /// performers skip it; USER_DATA is the exception and is passed on. Only PRESSED messages
        /// are forwarded.
        /// </summary>
        public void PerformAction(AMS.Landarex.Control.ActionRequestMessage actionReqMsg)
        {
            lock (_locker)
            {
                if (_wrapper == null)
                    return;
            }

            if (actionReqMsg == null)
                return;

            if (actionReqMsg.IsValid() == false)
                return;

            actionReqMsg.Handled = true;

            if (actionReqMsg.Direction == AMS.Landarex.Control.PlayerActionDirection.Down)
            {
                if (actionReqMsg.Action != AMS.Landarex.Control.PlayerAction.Noop)
                {
                    // Redesign keys for usual operations
                    switch (actionReqMsg.Action)
                    {
                        // The zoom keys are remapped to user setting 0 and 1 instead of being
                        // forwarded as they are.
                        case AMS.Landarex.Control.PlayerAction.BROWSER_ZOOM_OUT:
                            Send(AMS.Landarex.Control.PlayerAction.USER_SETTING_AND_VALUE_0);
                            break;
                        case AMS.Landarex.Control.PlayerAction.BROWSER_ZOOM_IN:
                            Send(AMS.Landarex.Control.PlayerAction.USER_SETTING_AND_VALUE_1);
                            break;
                        default:
                            Send(actionReqMsg);
                            break;
                    }
                }

                // User data is passed on to other performers as well
                if (actionReqMsg.Action == AMS.Landarex.Control.PlayerAction.USER_DATA)
                    actionReqMsg.Handled = false;
            }
        }

        #endregion
    }
}
