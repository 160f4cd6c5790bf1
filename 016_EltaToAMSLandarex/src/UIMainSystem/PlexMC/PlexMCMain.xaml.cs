/*
 * Hands control to the PlexMCDevice singleton and forwards pressed keys to it. Start suspends the
 * screen saver, points the device at the configured server, subscribes to its closed event and
 * minimizes the host window. When the device reports closing, the window is restored on the UI
 * dispatcher and this control's OnPlexMCClosed is raised. Stop terminates the device and lifts the
 * screen-saver suspension that Start set. PerformAction turns Down presses into Plex actions and
 * marks every action except Noop as handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;

using Alvotor.AppCtrl.PlexMediaSystem;

namespace EltaTo.AMS.Landarex.UIMainSystem.PlexMC
{
    /// <summary>
    /// Interaction logic for PlexMCMain.xaml
    /// </summary>
    public partial class PlexMCMain : UserControl, IActionPerformer
    {
        public delegate void PlexMCClosedDelegate();

        private PlexMCStatus _status;

        //Events
        protected PlexMCClosedDelegate _onPlexMCClosed;

        #region event Setters and Getters
        /// <summary>
        /// Creates a new lock object only if the field is null; because _eventLocker is set at
        /// construction, the getter normally returns that same instance.
        /// </summary>
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                    _eventLocker = new object();

                return _eventLocker;
            }
        }
        private object _eventLocker = new object();

        public event PlexMCClosedDelegate OnPlexMCClosed
        {
            add
            {
                lock (EventLocker)
                {
                    _onPlexMCClosed += value;
                }
            }

            // Removing null clears every subscriber at once, whereas a plain -= with null would
            // leave the list unchanged.
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onPlexMCClosed = null;
                    else
                        _onPlexMCClosed -= value;
                }
            }
        }
        #endregion

        protected virtual void NotifyOnPlexMCClosed()
        {
            PlexMCClosedDelegate p;
            // The handler list is copied under the lock and invoked outside it, so handlers run
            // without holding the lock, and a concurrent removal cannot make the list null between
            // the check and the call.
            lock (EventLocker)
            {
                p = _onPlexMCClosed;
            }

            if (p != null)
            {
                p();
            }
        }

        public PlexMCMain()
		{
			this.InitializeComponent();

            image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_PLEXMC));

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            
            _status = new PlexMCStatus();
            Host.Children.Add(_status);
        }
        
        public void Start()
        {
            PlayerCore core = PlayerCore.GetInstance();
            // Suspended here and released in Stop, so the screen saver stays off between these two
            // calls.
            core.ScreenSaver.Suspended = true;

            PlexMCDevice plexmc = PlexMCDevice.GetInstance();
            plexmc.ServerAddress = core.Config.PlexMediaServerAddress;

            // GetWindow returns null when this control is not in a window yet; in that case no
            // close handler is attached and nothing is minimized, although the server address and
            // the screen-saver suspension are already set.
            Window mainWnd = Window.GetWindow(this);
            if (mainWnd != null)
            {
                plexmc.OnPlexMCClosed += delegate
                {
                    // The window and the event are touched only inside BeginInvoke, which queues
                    // the action on the UI dispatcher at Background priority whatever thread
                    // raises the device event, and returns without waiting.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (mainWnd != null)
                        {
                            mainWnd.WindowState = WindowState.Normal;
                        }

                        // This control's event is raised after the window is restored, so
                        // subscribers find a window in its normal state.
                        this.NotifyOnPlexMCClosed();
                    }));
                };

                if (mainWnd != null)
                {
                    mainWnd.WindowState = WindowState.Minimized;
                }
            }
        }

        public void Stop()
        {
            // Stop does not restore the window state; only the close handler attached in Start
            // does that.
            PlexMCDevice.Terminate();

            PlayerCore core = PlayerCore.GetInstance();
            core.ScreenSaver.Suspended = false;
        }


        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null)
                return;

            // Every action other than Noop is marked handled on the next line, whether pressed or
            // released, matched or not, and whether or not sending succeeds.
            if (actionReqMsg.Action == PlayerAction.Noop)
                return;
            actionReqMsg.Handled = true;

            // Any exception from the device calls is swallowed and only written to the console, so
            // the message still counts as handled when sending fails.
            try
            {
                // Only Down presses send anything; Up presses are consumed without action, so each
                // key press sends one Plex action.
                if (actionReqMsg.Direction == PlayerActionDirection.Down)
                {
                    switch (actionReqMsg.Action)
                    {
                        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                        /// PLAY (All)
                        /// 
                        case PlayerAction.Enter:
                            // Keyboard input for Enter and the four arrows is not forwarded; only
                            // other sources send these navigation actions.
                            if (actionReqMsg.Source != PlayerActionSource.Keyboard)
                                PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_Select);
                            break;

                        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                        /// Navigation (DVD, BD)
                        /// 
                        case PlayerAction.Cancel:
                            // Cancel is forwarded from any source, unlike Enter and the arrows.
                            PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_Back);
                            break;
                        case PlayerAction.Cursor_Scroll_Up:
                            if (actionReqMsg.Source != PlayerActionSource.Keyboard)
                                PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_MoveUp);
                            break;
                        case PlayerAction.Cursor_Scroll_Down:
                            if (actionReqMsg.Source != PlayerActionSource.Keyboard)
                                PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_MoveDown);
                            break;
                        case PlayerAction.Cursor_Scroll_Left:
                            if (actionReqMsg.Source != PlayerActionSource.Keyboard)
                                PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_MoveLeft);
                            break;
                        case PlayerAction.Cursor_Scroll_Right:
                            if (actionReqMsg.Source != PlayerActionSource.Keyboard)
                                PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_MoveRight);
                            break;

                        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                        /// DVD Angle (DVD, BD)
                        /// 
                        case PlayerAction.Cursor_Home:
                            // Remote keys are reused by position, not meaning: angle next and
                            // previous (Home and End) send Home and SwitchUser.
                            PlexMCDevice.GetInstance().SendAction(PlexAction.Home);
                            break;
                        case PlayerAction.Cursor_End:
                            PlexMCDevice.GetInstance().SendAction(PlexAction.SwitchUser);
                            break;
                        /// DVD Camera
                        /// 
                        case PlayerAction.PLAYIOW_RUN_RIGHTVIEW_ON_OFF:
                            // The three camera keys map to the RbLeft, RbBottom and RbTop actions
                            // of the device.
                            PlexMCDevice.GetInstance().SendAction(PlexAction.RbLeft);
                            break;
                        case PlayerAction.PLAYIOW_CAMERA_VIEW_NEXT:
                            PlexMCDevice.GetInstance().SendAction(PlexAction.RbBottom);
                            break;
                        case PlayerAction.PLAYIOW_CAMERA_VIEW_PREVIOUS:
                            PlexMCDevice.GetInstance().SendAction(PlexAction.RbTop);
                            break;

                        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                        /// TrueRest (DVD)
                        /// 
                        case PlayerAction.Detail_Show:
                            PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_ToggleOSD);
                            break;
                        // Unlike in NoneMain, Menu is consumed here and sent as the context-menu
                        // action instead of passing on unhandled as Mode_Setup.
                        case PlayerAction.Menu:
                            PlexMCDevice.GetInstance().SendAction(PlexAction.Navigation_ContextMenu);
                            break;

                    }
                }
            }
            catch
            {
                System.Console.WriteLine("Unable to talk to PlexMC!!!");
            }
        }
    }
}
