/*
 * Wraps a Media Player Classic control so it can take player action messages. The base control
 * gets the file and the initial play delay. The constructor itself only handles a timeline start
 * bookmark, arming a one-shot timer that seeks to the bookmark's position four seconds later.
 * PerformAction turns key-down actions into player commands: transport and stream actions map to
 * single commands, play sends two, and stop quits the player. Digit keys seek by percentage
 * through GotoPosition, which is given either an hh:mm:ss time or a percentage string.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows.Input;
using Alvotor.AppCtrl.MediaPlayerClassic;
using Alvotor.VideoEngine.Engine.Bookmarking;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.VideoPlayer;

namespace EltaTo.AMS.Landarex.VideoPlayerSystem
{
    public class MediaPlayerClassicWrapper : MPCControl, IActionPerformer
    {
        #region Fields

        private StartParameters _startParameters;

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
        /// initialPlayCommandDelay goes only to the base constructor; this constructor does not use
        /// it for the seek timer.
        /// </summary>
        public MediaPlayerClassicWrapper( FileInfo file, int initialPlayCommandDelay, StartParameters startParameters )
            : base(MPCVersion.Auto, file, initialPlayCommandDelay)
        {
            this._menuPressed = DateTime.Now;

            this._startParameters = startParameters;

            Bookmark startBookmark = null;

            if (this.StartParameters != null) startBookmark = this.StartParameters.StartBookmark;

            if (startBookmark != null)
            {
                // Only a timeline bookmark reaches the seek below. Any other type, including one
                // not listed, returns from the constructor at once and leaves nothing scheduled.
                switch (startBookmark.Type)
                {
                    case BookmarkType.TIMELINE:
                        break;
                    case BookmarkType.CHAPTER:
                        return;
                    case BookmarkType.AUDIO:
                        return;
                    case BookmarkType.SUBTITLE:
                        return;
                    case BookmarkType.ANGLE:
                        return;

                    default:
                        return;
                }
                

                // The position is read as seconds and formatted as hh:mm:ss: Position 3725 gives
                // 01:02:05. The hh part holds only the hours within a day, so 90000 s (25 h)
                // formats as 01:00:00.
                TimeSpan ts = TimeSpan.FromSeconds(startBookmark.Position);
                string   pos = ts.ToString("hh\\:mm\\:ss");

                var timer = new System.Timers.Timer();

                // The seek waits a fixed 4000 ms whatever initialPlayCommandDelay is. The lambda
                // captures pos, so the position is formatted once, here.
                timer.Interval = 4000;

                timer.Elapsed +=
                    ( sender, e ) =>
                    {
                        // Stopped at once because the timer repeats by default; without this the
                        // seek would recur every four seconds. The handler runs on a thread-pool
                        // thread.
                        timer.Stop();

                        GotoPosition(pos);
                    };

                timer.Start();
            }
        }

        /// <summary>
        /// Returns early when the player is not running or the message is null or invalid.
        /// Otherwise the message is marked handled before the switch, so key-up messages and
        /// actions with no command here, such as Transport_Rewind and Menu, still count as handled.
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
                    case PlayerAction.Transport_FastForward:
                        SendCommand(Command.Position_JumpForward_Small);    
                        break;
                    case PlayerAction.SeekBackward:
                        SendCommand(Command.Position_JumpBackward_Medium);     
                        break;
                    case PlayerAction.SeekForward:
                        SendCommand(Command.Position_JumpForward_Medium);      
                        break;
                    case PlayerAction.Transport_Play:
                        if (this.ShouldWeSend(actionReqMsg))
                        {
                            // Play sends the play/pause toggle and then an explicit play, in that
                            // order.
                            SendCommand(Command.Transport_PlayPauseToggle);
                            SendCommand(Command.Transport_Play);
                        }
                        break;
                    case PlayerAction.Transport_Pause:
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.Transport_Pause);
                        break;
                    case PlayerAction.Transport_Stop:
                        // Stop quits the player rather than sending a stop command; the message is
                        // then set back to not handled below.
                        SendQuit();
                        break;
                    case PlayerAction.Transport_Next:
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.Chapter_Next);
                        break;
                    case PlayerAction.Transport_Prev:
                        if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.Chapter_Previous);
                        break;
                    case PlayerAction.Stream_Audio_Next:
                        SendCommand(Command.Audio_Next);                    
                        break;
                    case PlayerAction.Stream_Subpic_Next:
                        SendCommand(Command.Subtitle_Next);                    
                        break;
                    // NumPad0 (or the digit 0 of the keyboard and remotes) opens the player's go-to
                    // command. Keys 1 to 9 jump to 10 % to 90 % of the file; F and R slow down and
                    // speed up, V takes the next aspect-ratio preset, I and U the next audio and subtitle stream;
                    // other keys do nothing.
                    case PlayerAction.KeyPress: //VK_NUMPAD0..9
                        switch (actionReqMsg.Key)
                        {
                            case Key.F:
                                if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.Transport_Rate_Decrease);
                                break;
                            case Key.R:
                                if (this.ShouldWeSend(actionReqMsg)) SendCommand(Command.Transport_Rate_Increase);
                                break;
                            case Key.V:
                                SendCommand(Command.Zoom_NextARPreset);
                                break;
                            case Key.I:
                                SendCommand(Command.Audio_Next);
                                break;
                            case Key.U:
                                SendCommand(Command.Subtitle_Next);
                                break;
                            case Key.NumPad0:
                            case Key.D0:
								SendCommand(Command.OpenDialog_GotoPosition);
                            	break;
							case Key.NumPad1:
							case Key.D1:
								GotoPosition("10%");
                            	break;
							case Key.NumPad2:
							case Key.D2:
								GotoPosition("20%");
								break;
							case Key.NumPad3:
							case Key.D3:
								GotoPosition("30%");
								break;
							case Key.NumPad4:
							case Key.D4:
								GotoPosition("40%");
								break;
							case Key.NumPad5:
							case Key.D5:
								GotoPosition("50%");
								break;
							case Key.NumPad6:
							case Key.D6:
								GotoPosition("60%");
								break;
							case Key.NumPad7:
							case Key.D7:
								GotoPosition("70%");
								break;
							case Key.NumPad8:
							case Key.D8:
								GotoPosition("80%");
								break;
							case Key.NumPad9:
							case Key.D9:
								GotoPosition("90%");
								break;
                        }                    
                        break;

                    case PlayerAction.Menu:
                        break;

                    default:
                        break;
                }

                // Transport_Stop is the only action left reported as not handled once its command
                // has gone out.
                if (actionReqMsg.Action == PlayerAction.Transport_Stop)
                {
                    actionReqMsg.Handled = false;
                }
            }
        }

        #endregion

        #region Private Area

        private bool ShouldWeSend(ActionRequestMessage actionReqMsg)
        {
            return true;
        }

        #endregion
    }
}
