/*
 * Main window that turns keyboard, MCE remote and Streamzap remote input into ActionRequestMessage
 * objects and feeds them to the PlayerCore singleton. The constructor builds that singleton from
 * the window's layer controls, and Window_Loaded starts it and then the remote listeners. Every
 * input handler funnels through PerformAction, which handles window-level actions (fullscreen,
 * minimise) itself and forwards the rest to the core. PerformAction also remembers the last
 * forwarded message so that a long Enter hold can be turned into a different action. Modifier-key
 * state lives in two flags that persist across key events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Alvotor.IRControl.MCERemote;
using Alvotor.WPF;
using Alvotor.IRControl.StreamzapRemote;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex
{
    /// <summary>
    /// Interaction logic for FrmMain.xaml
    /// </summary>
    public partial class FrmMain : Window, IActionPerformer
    {
        /// <summary>
        /// Created in Window_Loaded, so it is null before the window loads; Window_PreviewKeyDown
        /// reads it without a null check.
        /// </summary>
        private MCERemoteListener_WPF _mceRemote = null;
        private StreamzapRemoteListener _streamzapRemote = null;
        private FullscreenTool _fullscreenTool = null;
        private MouseVisibilityTool _mouseTool = null;
        /// <summary>
        /// Last message forwarded to the core. PerformAction compares it with the current one to
        /// time an Enter Down followed by an Enter Up.
        /// </summary>
        private ActionRequestMessage lastMsg = null;
        /// <summary>
        /// Set and cleared by the preview key handlers so that later key messages carry the Shift
        /// and Ctrl state.
        /// </summary>
        private volatile bool _keyboardShiftDown = false;
        private volatile bool _keyboardCtrlDown = false;

        public FrmMain()
        {
            // Must run first: the layer controls passed to PlayerCore below are created by
            // InitializeComponent.
            InitializeComponent();

            // This call with arguments creates the singleton from the install folder, the data
            // folders and the UI layers. Every later GetInstance() call in this file takes no
            // arguments and uses that instance.
            PlayerCore.GetInstance(
                new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory),
                DataLocations.Common(DataLocations.LANDAREX),
                DataLocations.UserSpecific(DataLocations.LANDAREX),
                layerGUIBackground,
                layerGUIMain,
                layerGUIDialog,
                layerGUIOverlay,
                layerGUIScreenSaver,
                layerVideoPlayer,
                layerVideoUnderscan);

            // Starts in fullscreen only when the FULLSCREEN command-line switch is present.
            _fullscreenTool = new FullscreenTool(this, true, App.CmdLineArgs.ContainsKey("FULLSCREEN"), new Size(800, 450), new Size(160, 90));
            _fullscreenTool.OnStateChange += new FullscreenTool.StateChangeDelegate(fullscreen =>
            {
                if (fullscreen)
                {
                    // Moves the mouse to the screen's top-left corner each time fullscreen is
                    // entered.
                    Alvotor.Win32.Mouse.MousePositionTool.SetPosition(0, 0);
                }
            });

            PlayerCore.GetInstance().FullscreenTool = _fullscreenTool;

            _mouseTool = new MouseVisibilityTool(this, true);
            // Moves the pointer to the left edge at the height of the primary screen.
            Alvotor.Win32.Mouse.MousePositionTool.SetPosition(0d, SystemParameters.PrimaryScreenHeight);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PlayerCore core = PlayerCore.GetInstance();
            // Applies the current overscan inset once. Later changes arrive through
            // Config_PropertyChanged.
            gridGUI.Margin = core.Config.OverscanInset;
            core.Config.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Config_PropertyChanged);
            // The core is started before the remote listeners, so it exists before any remote
            // message can reach PerformAction.
            core.Start();

            _mceRemote = MCERemoteListener_WPF.GetInstance(this);
            _mceRemote.OnMCEButtonPress += new MCERemoteListener_Base.MCEButtonPressDelegate(_mceRemote_OnMCEButtonPress);
            _mceRemote.OnMCEButtonRelease += new MCERemoteListener_Base.MCEButtonReleaseDelegate(_mceRemote_OnMCEButtonRelease);
            _mceRemote.Start();

            _streamzapRemote = StreamzapRemoteListener.GetInstance();
            _streamzapRemote.OnStreamzapButtonPress += new StreamzapRemoteListener.StreamzapButtonPressDelegate(_streamzapRemote_OnStreamzapButtonPress);
            _streamzapRemote.Start(this);

            if (App.CmdLineArgs.ContainsKey("FULLSCREEN"))
            {
                Alvotor.Win32.Mouse.MousePositionTool.SetPosition(0, 0);
            }

            // The on-screen remote, owned by this window so that it stays in front of it and
            // closes with it.
            if (App.CmdLineArgs.ContainsKey("REMOTECONTROL"))
            {
                new FrmRemoteControl { Owner = this, Left = Left + ActualWidth, Top = Top }.Show();
            }
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {            
            // The window handle exists only from SourceInitialized onward, so the core receives it
            // here rather than in the constructor.
            PlayerCore.GetInstance().WindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Asks the application to exit with code 98, then shuts the core down.
            Application.Current.Shutdown(98);
            PlayerCore.Shutdown();
        }

        private void gridRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The underscan border scales with window height. For example, a height of 450 gives a
            // stroke of 15.
            rectVideoUnderscan.StrokeThickness = this.Height / 30d;
            rectVideoUnderscan2.StrokeThickness = this.Height / 30d;
        }

        private void Config_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Names are compared case-insensitively. Only these two properties affect this
            // window's layout.
            if (e.PropertyName.Equals("OverscanInset", StringComparison.OrdinalIgnoreCase))
            {
                gridGUI.Margin = PlayerCore.GetInstance().Config.OverscanInset;
            }

            if (e.PropertyName.Equals("VideoUnderscanInset", StringComparison.OrdinalIgnoreCase))
            {
                layerVideoUnderscan.Margin = PlayerCore.GetInstance().Config.VideoUnderscanInset;
            }
        }

        /// <summary>
        /// Null messages and the Null action are dropped. Fullscreen and show-desktop actions are
        /// handled here and never reach the core; Ctrl+Q requests exit with code 98 but is still passed on.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The rest of the method assumes a non-null message.
            if (actionReqMsg == null)
                return;

            if (actionReqMsg.Action == PlayerAction.Noop)
                return;

            // Window actions fire only on Down, so a button release does not toggle fullscreen a
            // second time.
            if(actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.Window_Fullscreen:
                        actionReqMsg.Handled = true;
                        _fullscreenTool.Fullscreen = true;
                        break;
                    case PlayerAction.Window_Windowed:
                        actionReqMsg.Handled = true;
                        _fullscreenTool.Fullscreen = false;
                        break;
                    case PlayerAction.Window_FullscreenWindowedToggle:
                        actionReqMsg.Handled = true;
                        _fullscreenTool.Fullscreen = !_fullscreenTool.Fullscreen;
                        break;
                    case PlayerAction.ShowDesktop:
                        actionReqMsg.Handled = true;
                        WindowState = WindowState.Minimized;
                        break;
                    case PlayerAction.KeyPress:
                        if (actionReqMsg.Key == System.Windows.Input.Key.Q && actionReqMsg.IsKeyCtrlDown)
                        {
                            // The message is not marked Handled here, so Ctrl+Q still reaches the
                            // core below.
                            Application.Current.Shutdown(98);
                        }
                        break;
                }
            }

            // Anything handled by the switch above stops here and never reaches the core.
            if(!actionReqMsg.Handled)
            {
                // Detects Enter released after Enter pressed. Because lastMsg ignores repeated
                // Downs of the same action, the timing starts at the first Down.
                if (lastMsg != null && lastMsg.Action == PlayerAction.Enter && lastMsg.Direction == PlayerActionDirection.Down &&
                    actionReqMsg.Action == PlayerAction.Enter && actionReqMsg.Direction == PlayerActionDirection.Up)
                {
                    TimeSpan ts = new TimeSpan(actionReqMsg.Occurred.Ticks - lastMsg.Occurred.Ticks);
                    // Example: Down at 0 s and Up at 25 s gives 25 > 20, so the Up is rewritten to
                    // Blindfold before the core sees it. Releasing at 15 s leaves it as Enter.
                    if (ts.TotalSeconds > 20)
                        actionReqMsg.ChangeAction(PlayerAction.Blindfold);
                }

                PlayerCore.GetInstance().PerformAction(actionReqMsg);

                // Updates lastMsg only when the action or direction changes. Auto-repeated Downs
                // therefore keep the timestamp of the first Down.
                if (lastMsg == null ||
                    lastMsg.Action != actionReqMsg.Action ||
                    (lastMsg.Action == actionReqMsg.Action && lastMsg.Direction != actionReqMsg.Direction))
                {
                    lastMsg = actionReqMsg;
                }
            }

        }

        private void _mceRemote_OnMCEButtonPress(MCERemoteListener_Base sender, MCERemoteButtons button, bool local)
        {
            PlayerCore core = PlayerCore.GetInstance();
            ActionRequestMessage msg = null;
            PlayerAction pa = PlayerAction.Noop;

            // Buttons missing from the map stay Noop, which PerformAction drops.
            if (core.Config.ActionMap_MCERemote.ContainsKey(button))
            {
                pa = core.Config.ActionMap_MCERemote[button];
            }

            // Buttons mapped to KeyPress are sent as a keystroke translated from the button.
            if (pa == PlayerAction.KeyPress)
            {
                msg = new ActionRequestMessage(PlayerAction.KeyPress, PlayerActionSource.MCERemote);
                msg.Key = MCERemoteListener_Base.ButtonToKeypress(button);
            }
            else
            {
                msg = new ActionRequestMessage(pa, PlayerActionSource.MCERemote);
            }

            PerformAction(msg);
        }

        private void _mceRemote_OnMCEButtonRelease(MCERemoteListener_Base sender, MCERemoteButtons button, bool local)
        {
            PlayerCore core = PlayerCore.GetInstance();
            ActionRequestMessage msg = null;
            PlayerAction pa = PlayerAction.Noop;

            if (core.Config.ActionMap_MCERemote.ContainsKey(button))
            {
                pa = core.Config.ActionMap_MCERemote[button];
            }

            if (pa == PlayerAction.KeyPress)
            {
                msg = new ActionRequestMessage(PlayerAction.KeyPress, PlayerActionSource.MCERemote);
                msg.Key = MCERemoteListener_Base.ButtonToKeypress(button);
            }
            else
            {
                msg = new ActionRequestMessage(pa, PlayerActionSource.MCERemote);
            }

            // Same mapping as a press, but marked Up so that PerformAction's Enter timing and
            // Down-only switch treat it as a release.
            msg.Direction = PlayerActionDirection.Up;

            PerformAction(msg);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the MCE listener reports a button as current, keyboard events are swallowed
            // and produce no action.
            if (_mceRemote.CurrentButton != MCERemoteButtons.Unknown)
            {
                e.Handled = true;
                return;
            }

            // Shift and Ctrl only update the modifier flags and are never sent as actions.
            if(e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                if(e.IsDown)
                    _keyboardShiftDown = true;
                return;
            }

            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                if (e.IsDown)
                    _keyboardCtrlDown = true;
                return;
            }

            PlayerCore core = PlayerCore.GetInstance();
            ActionRequestMessage msg = null;
            // Defaults to KeyPress, so unmapped keys are passed through as raw keys.
            PlayerAction pa = PlayerAction.KeyPress;

            if (core.Config.ActionMap_Keyboard.ContainsKey(e.Key))
            {
                // Letter keys use their mapped action only while Ctrl is held. Example: P without
                // Ctrl is sent as a KeyPress of P, while Ctrl+P sends whatever P is mapped to.
                if (KeyUtilities.IsKeyLetter(e.Key))
                {
                    if (_keyboardCtrlDown)
                        pa = core.Config.ActionMap_Keyboard[e.Key];
                }
                else
                    pa = core.Config.ActionMap_Keyboard[e.Key];
            }

            if (pa == PlayerAction.KeyPress)
            {
                msg = new ActionRequestMessage(PlayerAction.KeyPress, PlayerActionSource.Keyboard);
                msg.Key = e.Key;
                msg.IsKeyShifted = _keyboardShiftDown;
                msg.IsKeyCtrlDown = _keyboardCtrlDown;
            }
            else
            {
                msg = new ActionRequestMessage(pa, PlayerActionSource.Keyboard);
            }

            PerformAction(msg);
        }

        /// <summary>
        /// Mirrors Window_PreviewKeyDown but marks messages Up. It does not check the MCE
        /// listener's current button.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                if(e.IsUp)
                    _keyboardShiftDown = false;
                return;
            }

            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                if (e.IsUp)
                    _keyboardCtrlDown = false;
                return;
            }

            PlayerCore core = PlayerCore.GetInstance();
            ActionRequestMessage msg = null;
            PlayerAction pa = PlayerAction.KeyPress;

            if (core.Config.ActionMap_Keyboard.ContainsKey(e.Key))
            {
                if (KeyUtilities.IsKeyLetter(e.Key))
                {
                    if (_keyboardCtrlDown)
                        pa = core.Config.ActionMap_Keyboard[e.Key];
                }
                else
                    pa = core.Config.ActionMap_Keyboard[e.Key];
            }

            if (pa == PlayerAction.KeyPress)
            {
                msg = new ActionRequestMessage(PlayerAction.KeyPress, PlayerActionSource.Keyboard);
                msg.Key = e.Key;
                msg.IsKeyShifted = _keyboardShiftDown;
                msg.IsKeyCtrlDown = _keyboardCtrlDown;
            }
            else
            {
                msg = new ActionRequestMessage(pa, PlayerActionSource.Keyboard);
            }

            msg.Direction = PlayerActionDirection.Up;

            PerformAction(msg);
        }

        private void Window_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sends a Noop straight to the core, bypassing PerformAction, which would drop a Noop.
            PlayerCore.GetInstance().PerformAction(new ActionRequestMessage(PlayerAction.Noop, PlayerActionSource.Keyboard));
        }

        private void _streamzapRemote_OnStreamzapButtonPress(StreamzapRemoteListener sender, StreamzapRemoteButtons button)
        {
            PlayerCore core = PlayerCore.GetInstance();
            ActionRequestMessage msg = null;
            // Unlike the MCE handlers, unmapped Streamzap buttons default to KeyPress. Only
            // presses are reported, so no Up message is ever sent from this remote.
            PlayerAction pa = PlayerAction.KeyPress;

            if (core.Config.ActionMap_StreamzapRemote.ContainsKey(button))
            {
                pa = core.Config.ActionMap_StreamzapRemote[button];
            }

            if (pa == PlayerAction.KeyPress)
            {
                msg = new ActionRequestMessage(PlayerAction.KeyPress, PlayerActionSource.StreamzapRemote);
                msg.Key = StreamzapRemoteListener.ButtonToKeypress(button);
            }
            else
            {
                msg = new ActionRequestMessage(pa, PlayerActionSource.StreamzapRemote);
            }

            PerformAction(msg);
        }
    }
}
