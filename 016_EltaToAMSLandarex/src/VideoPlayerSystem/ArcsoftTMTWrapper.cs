/*
 * Drives an ArcsoftTMTControl player by turning PlayerActions into the player's key presses and
 * commands. PerformAction acts only on valid Down messages while the player is running. It marks
 * each accepted message Handled, except Stop, which it also leaves for other performers. Most
 * cursor and transport actions pass through ShouldWeSend, which holds back MCE remote input while
 * the player's own window is in the foreground. The Menu action switches between Popup and Menu
 * depending on how recently Popup was sent.
 */
using System;
using System.IO;
using Alvotor.IRControl.StreamzapRemote;
using Alvotor.AppCtrl.ArcsoftTMT;
using Alvotor.Win32.WindowHandles;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Control;


namespace EltaTo.AMS.Landarex.VideoPlayerSystem
{
    public class ArcsoftTMTWrapper : ArcsoftTMTControl, IActionPerformer
    {
        /// <summary>
        /// Time of the last Popup command. It starts at construction time, so a Menu action within
        /// one second of construction sends Menu rather than Popup.
        /// </summary>
        private DateTime _menuPressed = DateTime.Now;

        /// <summary>
        /// Passes ArcsoftTMTVersion.Auto and the given delay for the first play command to the base
        /// control.
        /// </summary>
        public ArcsoftTMTWrapper(FileInfo file, int initialPlayCommandDelay) : base(ArcsoftTMTVersion.Auto, file, initialPlayCommandDelay) { }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (!Running)
                return;

            if (actionReqMsg == null)
                return;

            if (!actionReqMsg.IsValid())
                return;

            // if we are going to process this, mark the msg as being handled
            actionReqMsg.Handled = true;

            // Up messages were already marked Handled above, so they are consumed with no effect.
            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.Cursor_Scroll_Up:
                        if (ShouldWeSend(actionReqMsg))
                            SendKeyPress(Key.Up);
                        break;
                    case PlayerAction.Cursor_Scroll_Down:
                        if (ShouldWeSend(actionReqMsg))
                            SendKeyPress(Key.Down);
                        break;
                    case PlayerAction.Cursor_Scroll_Left:
                        if (ShouldWeSend(actionReqMsg))
                            SendKeyPress(Key.Left);
                        break;
                    case PlayerAction.Cursor_Scroll_Right:
                        if (ShouldWeSend(actionReqMsg))
                            SendKeyPress(Key.Right);
                        break;
                    case PlayerAction.Enter:
                        if (ShouldWeSend(actionReqMsg))
                            SendKeyPress(Key.Enter);
                        break;
                    case PlayerAction.Cursor_Home:
                        if (ShouldWeSend(actionReqMsg))
                            SendCommand(Command.Title, 0);
                        break;
                    case PlayerAction.Menu:
                        // Example: the first press more than 1 s after the last Popup sends Popup
                        // and resets the timer. A second press 0.5 s later sends Menu. A press at
                        // 2 s sends Popup again.
                        if (DateTime.Now.Subtract(_menuPressed).TotalSeconds > 1.0)
                        {
                            SendCommand(Command.Popup, 0);
                            _menuPressed = DateTime.Now;
                        }
                        else
                        {
                            SendCommand(Command.Menu, 0);
                        }
                        break;
                    case PlayerAction.Transport_Pause:
                        if (ShouldWeSend(actionReqMsg))
                            SendCommand(Command.Pause, 0);
                        break;
                    case PlayerAction.Transport_Play:
                        if (ShouldWeSend(actionReqMsg))
                            SendCommand(Command.Play, 0);
                        break;
                    case PlayerAction.Transport_Stop:
                        SendQuit();  // if Arcsoft is ignoring Stop, we send Quit instead
                        break;
                    case PlayerAction.SeekForward:
                        if (ShouldWeSend(actionReqMsg))
                            SendCommand(Command.Forward, 0);
                        break;
                    case PlayerAction.SeekBackward:
                        if (ShouldWeSend(actionReqMsg))
                            SendCommand(Command.Backward, 0);
                        break;
                    case PlayerAction.Transport_FastForward:
                        if (ShouldWeSend(actionReqMsg))
                            SendCommand(Command.Forward, 0);
                        break;
                    case PlayerAction.Transport_Rewind:
                        if (ShouldWeSend(actionReqMsg))
                            SendCommand(Command.Backward, 0);
                        break;
                    // The paging actions reuse the Audio and Subpic keys and skip the ShouldWeSend
                    // check, so they are always sent.
                    case PlayerAction.Cursor_Page_Up:
                        SendKeyPress(Key.Audio);
                        break;
                    case PlayerAction.Cursor_Page_Down:
                        SendKeyPress(Key.Subpic);
                        break;
                    case PlayerAction.Stream_Audio_Next:
                        SendKeyPress(Key.Audio);
                        break;
                    case PlayerAction.Stream_Subpic_Next:
                        SendKeyPress(Key.Subpic);
                        break;
                }

                if (actionReqMsg.Action == PlayerAction.Transport_Stop)  // because we faked out a STOP action, we should let someone else also process it
                    actionReqMsg.Handled = false;
            }
        }

        /// <summary>
        /// Returns false only for MCE remote messages while this control's Handle matches the
        /// foreground window. Every other case is sent.
        /// </summary>
        private bool ShouldWeSend(ActionRequestMessage actionReqMsg)
        {
            // if the source is something other than the MCE remote we should always send
            if (actionReqMsg.Source != PlayerActionSource.MCERemote)
                return true;

            // if the source is the MCE remote, only send when the player window does not have the focus
            if (!this.Handle.Equals(WindowHandleTool.GetForegroundWindow()))
                return true;

            return false;
        }
    }
}
