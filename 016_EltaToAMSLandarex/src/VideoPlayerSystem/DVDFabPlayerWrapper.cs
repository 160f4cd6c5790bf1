/*
 * Wraps a DVDFab player control so it can take player action messages. The constructor keeps the
 * start parameters and, unless TryToPlayMovie is set, arms a one-shot timer that sends the play
 * command once a delay has passed. That delay comes from a timeline start bookmark if there is
 * one, and otherwise from the given delay. PerformAction then turns key-down actions and a few
 * keys into player commands. It uses _menuPressed, which is set in the constructor and read in the
 * Menu case, to tell a fresh Menu press from a quick repeat.
 */
using System;
using System.IO;
using System.Timers;
using Alvotor.AppCtrl.DVDFabPlayer;
using Alvotor.VideoEngine.Engine.Bookmarking;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.VideoPlayer;

namespace EltaTo.AMS.Landarex.VideoPlayerSystem
{
    public class DVDFabPlayerWrapper : DVDFabPlayerControl, IActionPerformer
    {
        #region Fields

        private StartParameters _startParameters;

        /// <summary>
        /// Time of the last MENU command sent, set to construction time at first; the Menu case
        /// compares against it to choose between MENU and PLAY.
        /// </summary>
        private DateTime _menuPressed;

        #endregion

        #region Properties

        public StartParameters StartParameters
        {
            get { return this._startParameters; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// initialPlayCommandDelay is in seconds; a null startParameters means no bookmark is used
        /// and the play timer is armed.
        /// </summary>
        public DVDFabPlayerWrapper( FileInfo file, int initialPlayCommandDelay, StartParameters startParameters )
            : base(DVDFabPlayerVersion.v8, file)
        {
            this._menuPressed = DateTime.Now;

            this._startParameters = startParameters;

            Bookmark startBookmark = null;

            if (this.StartParameters != null) startBookmark = this.StartParameters.StartBookmark;

            // Without start parameters play is sent as with TryToPlayMovie false, its default.
            if (startParameters == null || !startParameters.TryToPlayMovie)
            {
                long delay = initialPlayCommandDelay;

                // A timeline bookmark's position replaces the delay, so play is sent after that
                // many seconds: Position 90 gives 90000 ms, while with no such bookmark a delay of
                // 3 gives 3000 ms.
                if (startBookmark != null && startBookmark.Type == BookmarkType.TIMELINE) delay = startBookmark.Position;

                var timer = new System.Timers.Timer();

                // System.Timers.Timer rejects an interval of zero or less with ArgumentException,
                // so the chosen delay must be positive.
                timer.Interval = TimeSpan.FromSeconds(delay).TotalMilliseconds;

                timer.Elapsed +=
                    (sender, e) =>
                    {
                        // The timer repeats by default, so stopping it first makes play go out
                        // once; the handler runs on a thread-pool thread, not the one that built
                        // the wrapper.
                        timer.Stop();

                        SendCommand(Command.DVDFabPlayer_DVD_PLAY);
                    };

                timer.Start();
            }

            if (startBookmark != null)
            {
                switch (startBookmark.Type)
                {
                    case BookmarkType.TIMELINE:
                        break;
                    case BookmarkType.CHAPTER:
                        break;
                    case BookmarkType.AUDIO:
                        break;
                    case BookmarkType.SUBTITLE:
                        break;
                    case BookmarkType.ANGLE:
                        break;
                }
            }
        }

        /// <summary>
        /// Nothing is done while the player is not running, or for a null or invalid message. Each
        /// message that gets past these checks is marked handled, key-up ones included, even when
        /// the switch sends nothing.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (!this.Running) return;

            if (actionReqMsg == null) return;

            if (!actionReqMsg.IsValid()) return;

            actionReqMsg.Handled = true;

            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.Transport_Rewind:
                        // ShouldWeSend drops these transport and seek commands when the message
                        // came from the HID source, and the message stays marked handled.
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.DVDFabPlayer_DVD_REVERSE);
                        break;
                    case PlayerAction.Transport_FastForward:
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.DVDFabPlayer_DVD_FORWARD);
                        break;
                    case PlayerAction.SeekBackward:
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.DVDFabPlayer_DVD_REVERSE_INTERVAL);
                        break;
                    case PlayerAction.SeekForward:
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.DVDFabPlayer_DVD_FORWARD_INTERVAL);
                        break;
                    case PlayerAction.Transport_Play:
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.DVDFabPlayer_DVD_PLAY_PAUSE);
                        break;
                    case PlayerAction.Menu:
                        // A Menu press more than a second after the last sent MENU sends MENU and
                        // restarts the clock; a press within that second sends PLAY and leaves the
                        // clock alone. With MENU sent at 5.0 s, a press at 5.4 s sends PLAY and
                        // one at 6.2 s sends MENU.
                        if ((DateTime.Now.Subtract(this._menuPressed)).TotalSeconds > 1)
                        {
                            SendCommand(Command.DVDFabPlayer_MENU);
                            this._menuPressed = DateTime.Now;
                        }
                        else SendCommand(Command.DVDFabPlayer_DVD_PLAY);
                            break;
                    case PlayerAction.Transport_Pause:
                        SendCommand(Command.DVDFabPlayer_DVD_PAUSE);
                            break;
                    case PlayerAction.Transport_Stop:
                        SendCommand(Command.DVDFabPlayer_DVD_STOP);
                            break;
                    case PlayerAction.Transport_Next:
                        SendCommand(Command.DVDFabPlayer_DVD_NEXT);
                        break;
                    case PlayerAction.Transport_Prev:
                        SendCommand(Command.DVDFabPlayer_DVD_PREV);
                        break;
                    case PlayerAction.Stream_Audio_Next:
                        SendCommand(Command.DVDFabPlayer_DISABLE_SUBTITLES);
                        break;
                    case PlayerAction.Stream_Subpic_Next:
                        SendCommand(Command.DVDFabPlayer_ENABLE_SUBTITLES);
                        break;
                    // The F, R and V keys: leave and enter full screen, and the TV output; I and U as the Stream_* cases.
                    case PlayerAction.KeyPress:
                        if (actionReqMsg.Key == System.Windows.Input.Key.F) SendCommand(Command.DVDFabPlayer_DVD_EXITFULLSCREEN);
                        else if (actionReqMsg.Key == System.Windows.Input.Key.R) SendCommand(Command.DVDFabPlayer_DVD_FULLSCREEN);
                        else if (actionReqMsg.Key == System.Windows.Input.Key.V) SendCommand(Command.DVDFabPlayer_TV);
                        else if (actionReqMsg.Key == System.Windows.Input.Key.I) SendCommand(Command.DVDFabPlayer_DISABLE_SUBTITLES);
                        else if (actionReqMsg.Key == System.Windows.Input.Key.U) SendCommand(Command.DVDFabPlayer_ENABLE_SUBTITLES);
                        break;

                    default:
                        break;
                }

                // After the stop command is sent the message is turned back to not handled, so
                // Transport_Stop is the one action here that reports itself unhandled.
                if (actionReqMsg.Action == PlayerAction.Transport_Stop)
                {
                    actionReqMsg.Handled = false;
                }
            }
        }

        #endregion

        #region Private Area

        /// <summary>
        /// True for every source but HID, so only HID-sourced transport and seek requests are held
        /// back.
        /// </summary>
        private bool ShouldWeSend(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg.Source != PlayerActionSource.HID) return true;

            return false;
        }

        #endregion
    }
}
