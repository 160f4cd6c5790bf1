/*
 * Turns on-screen remote-control buttons and key presses in this window into ActionRequestMessage
 * objects tagged with PlayerActionSource.UserInterface. Each message is handed to the PlayerCore
 * instance returned by GetInstance. Buttons go through one of two DoIt helpers: one sends a named
 * PlayerAction, the other sends a raw Key under PlayerAction.KeyPress. Window_KeyDown builds its
 * messages inline with the same shape, so a button and its matching key produce the same request.
 * No state is kept between calls; every message is built fresh and sent at once.
 */
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace EltaTo.AMS.Landarex
{
    /// <summary>
    /// Logique d'interaction pour FrmRemoteControl.xaml
    /// </summary>
    public partial class FrmRemoteControl : Window
    {
        #region Constructors

        public FrmRemoteControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Functions - Private

        /// <summary>
        /// Every caller in this file passes only an action, so Key keeps its default Key.None and
        /// the core receives a bare action request.
        /// </summary>
        private void DoIt(PlayerAction action, Key key = Key.None)
        {
            var actionRequestMessage = new ActionRequestMessage(action, PlayerActionSource.UserInterface)
            {
                Key = key
            }; 

            // The core is looked up on every call rather than stored in a field, so the window
            // holds no reference to it between clicks.
            var core = PlayerCore.GetInstance();
            core.PerformAction(actionRequestMessage);
        }

        /// <summary>
        /// Sends a raw key under PlayerAction.KeyPress. This is the same message the default branch of
        /// Window_KeyDown builds, so the digit buttons and the main-row digit keys reach the core
        /// the same way.
        /// </summary>
        private void DoIt(Key key)
        {
            var actionRequestMessage = new ActionRequestMessage(PlayerAction.KeyPress, PlayerActionSource.UserInterface)
            {
                Key = key
            }; 

            var core = PlayerCore.GetInstance();
            core.PerformAction(actionRequestMessage);
        }

        private void btnPower_Click(object sender, RoutedEventArgs e)
        {
            // Power sends Noop, as do Eject, the two channel buttons and the four color buttons,
            // so these clicks reach the core only as Noop requests.
            DoIt(PlayerAction.Noop);
        }

        private void btnEject_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Noop);
        }

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            // Digit buttons send the main-row keys D0 to D9, not NumPad0 to NumPad9, so a digit
            // typed on the numeric keypad reaches the core as a different Key than the button
            // sends.
            DoIt(Key.D1);
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D2);
        }

        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D3);
        }

        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D4);
        }

        private void btn5_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D5);
        }

        private void btn6_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D6);
        }

        private void btn7_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D7);
        }

        private void btn8_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D8);
        }

        private void btn9_Click(object sender, RoutedEventArgs e)
        {
            DoIt(Key.D9);
        }

        private void btn0_Click(object sender, RoutedEventArgs e)
        {
            // D0 has no case in Window_KeyDown, so typing 0 on the main row falls to the default
            // branch and sends the same KeyPress message as this button.
            DoIt(Key.D0);
        }

        private void btnChannelPlus_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Noop);
        }

        private void btnChannelMinus_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Noop);
        }

        private void btnVolumePlus_Click(object sender, RoutedEventArgs e)
        {
            // The volume buttons send the same actions as the PageUp and PageDown cases in
            // Window_KeyDown.
            DoIt(PlayerAction.VolumeUp);
        }

        private void btnVolumeMinus_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.VolumeDown);
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // The four direction buttons match the four arrow-key cases in Window_KeyDown one to
            // one.
            DoIt(PlayerAction.Cursor_Scroll_Up);
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Cursor_Scroll_Down);
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Cursor_Scroll_Left);
        }

        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Cursor_Scroll_Right);
        }

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            // Enter is also sent by the Enter and Home keys, so three inputs lead to one and the
            // same request.
            DoIt(PlayerAction.Enter);
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // Menu has no case in Window_KeyDown; from the keyboard it only reaches the core as a
            // KeyPress carrying the pressed key.
            DoIt(PlayerAction.Menu);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Exit maps to Cancel, the same action as the Escape key.
            DoIt(PlayerAction.Cancel);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // The transport buttons have no keyboard case either; any key pressed instead falls to
            // the default branch as a plain KeyPress message.
            DoIt(PlayerAction.Transport_Play);
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Transport_Pause);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Transport_Stop);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Transport_Prev);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Transport_Next);
        }

        private void btnRec_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Transport_Record);
        }

        private void btnRew_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Transport_Rewind);
        }

        private void btnFFwd_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Transport_FastForward);
        }

        private void btnRed_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Noop);
        }

        private void btnGreen_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Noop);
        }

        private void btnYellow_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Noop);
        }

        private void btnBlue_Click(object sender, RoutedEventArgs e)
        {
            DoIt(PlayerAction.Noop);
        }

        /// <summary>
        /// Keyboard mapping for the window. The listed keys become fixed actions and carry no Key.
        /// Every other key is forwarded unchanged under PlayerAction.KeyPress, so each key press sends
        /// exactly one message.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Each branch assigns and sends this variable itself; it is not read after the switch.
            ActionRequestMessage actionRequestMessage = null;

            // e.Handled is left unset in every branch, so WPF keeps routing the key event after
            // the message is sent.
            switch (e.Key)
            {
                // Home and End have no matching button, so the Enter and Detail_Show they send
                // can only be reached from the keyboard here.
                case Key.Home:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.Enter, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.End:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.Detail_Show, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.PageUp:
                    // PageUp and PageDown carry volume rather than paging, matching btnVolumePlus
                    // and btnVolumeMinus.
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.VolumeUp, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.PageDown:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.VolumeDown, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.Up:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Up, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.Down:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Down, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.Left:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Left, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.Right:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.Cursor_Scroll_Right, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.Escape:
                    actionRequestMessage = new ActionRequestMessage(PlayerAction.Cancel, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                case Key.Enter:
                     actionRequestMessage = new ActionRequestMessage(PlayerAction.Enter, PlayerActionSource.UserInterface);

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;

                default:
                     // Any unlisted key, including Tab, Space and the digits, lands here with its
                     // Key copied over; when Alt is held, WPF reports Key.System, and that value
                     // is what gets forwarded.
                     actionRequestMessage = new ActionRequestMessage(PlayerAction.KeyPress, PlayerActionSource.UserInterface)
                    {
                        Key = e.Key
                    };

                    PlayerCore.GetInstance().PerformAction(actionRequestMessage);
                    break;
            }
        }

        #endregion
    }
}
