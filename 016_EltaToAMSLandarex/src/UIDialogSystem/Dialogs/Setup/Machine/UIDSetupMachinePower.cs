/*
 * Builds a power-control dialog in code: six buttons and one checkbox are placed on a grid, linked
 * for directional and tab focus, and given hint texts that appear when they gain focus. The two
 * buttons in the top row call Rebootski directly to shut down or reboot. The four lower buttons
 * first start an SNEBSClient that sends a player or system command when a peer joins, then shut
 * down or reboot locally. The checkbox mirrors Manager.Core.Config.ShowPowerButton, and a setup
 * flag stops the initial sync from writing back. PerformLayout sizes the dialog to half of the
 * given area, and PerformAction routes input through UIDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using Alvotor.Win32;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using ClientResources = EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachinePower : UserControl, IUIDialog, IActionPerformer
    {
        // FIELD
        private UIDialogHelper _helper;
        /// <summary>
        /// Set once in the constructor after the null check. Every click handler and the checkbox
        /// reach the overlay, config and skin managers through it.
        /// </summary>
        private UIDialogManager _manager;

        /// <summary>
        /// Every control is added to this by ConfigureButton or ConfigureCheckBox. The constructor
        /// gives the initial focus to _btnShutdown.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        /// <summary>
        /// The button pairs sit in grid columns 1 (shutdown) and 3 (reboot). The local machine is
        /// on row 3, players on row 5 and the system on row 7.
        /// </summary>
        private UIDEButton _btnShutdown = new UIDEButton();
        private UIDEButton _btnReboot = new UIDEButton();
        
        private UIDEButton _btnShutdownPlayers = new UIDEButton();
        private UIDEButton _btnRebootPlayers = new UIDEButton();

        private UIDEButton _btnShutdownSystem = new UIDEButton();
        private UIDEButton _btnRebootSystem = new UIDEButton();
        
        /// <summary>
        /// Placed on row 9, spanning three columns so that it runs under both button columns.
        /// </summary>
        private UIDECheckBox _cbxShow = new UIDECheckBox();

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup");
        /// <summary>
        /// Used by Log, which drops any message whose level has a lower integer value than this
        /// filter.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Warning;

        // PROPERTIES
        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        // CONSTRUCTOR
        public UIDSetupMachinePower(UIDialogManager manager)
        {
            {
            // Runs before Host, _border and _txtbDescription are used below by ConfigureButton,
            // ConfigureFocus and ApplyBackground.
            InitializeComponent();

            // Helper
            _helper = new UIDialogHelper(this);

            // Check
            if (manager == null) { throw new ArgumentNullException("manager"); }

            // Data
            Manager = manager;

            // Handle Name Scope
            NameScope.SetNameScope(this, new NameScope());
            

            // //
            // == MAIN BUTTONS ==
            // //

            // Shutdown Button
            double zoomFactor = 1.2;
            // The checkbox handler captures this variable itself rather than a copy of its value.
            // It stays true while SetChecked applies the stored setting, so that sync is not
            // written back, and becomes false at the end of setup so that later toggles are saved.
            bool setup = true;
            {
                // Setup
                _btnShutdown.Name = "btnShutdown";
                // Column 1, row 3, with separate icons for the enabled and disabled states.
                ConfigureButton(_btnShutdown, 1, 3, "Shutdown Now", ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_256_EXIT), ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_256_EXIT_DISABLED));
                // Peers are given as north, south, east, west, prev and next. Following next from
                // here gives the tab cycle Shutdown → Reboot → ShutdownPlayers → RebootPlayers →
                // ShutdownSystem → RebootSystem → cbxShow → Shutdown, and prev walks the same
                // cycle backwards.
                ConfigurePeers(_btnShutdown, null, _btnShutdownPlayers, _btnReboot, null, _cbxShow, _btnReboot);
                // The hint string replaces the description text each time this button gains focus.
                ConfigureFocus(_btnShutdown, zoomFactor, "Shutdown this machine now (Power off)");
                
                // Event
                _btnShutdown.OnClick += () => {
                    // A failed Rebootski call is caught and shown as a warning overlay with the
                    // exception message, and the dialog stays open.
                    try
                    {
                        // Exit
                        Rebootski.Shutdown(Rebootski.ShutdownReason.Planned);
                    }
                    catch (Exception expt)
                    {
                        Manager.Core.OverlayManager.Show_Warning("Unable to Shutdown", expt.Message);
                    }
                };
            }


            // Reboot Button
            {
                // Setup
                _btnReboot.Name = "btnReboot";
                ConfigureButton(_btnReboot, 3, 3, "Reboot Now", ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_TRANSPORT_RESTART), ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_TRANSPORT_RESTART_DISABLED));
                // North is null because this button is in the top row. West goes back to
                // _btnShutdown, and prev and next keep the tab cycle closed.
                ConfigurePeers(_btnReboot, null, _btnRebootPlayers, null, _btnShutdown, _btnShutdown, _btnShutdownPlayers);
                ConfigureFocus(_btnReboot, zoomFactor, "Reboot this machine now (Restart)");

                // Event
                _btnReboot.OnClick += () => {
                    try
                    {
                        // Exit
                        Rebootski.Reboot(Rebootski.ShutdownReason.Planned);
                    }
                    catch (Exception expt)
                    {
                        Manager.Core.OverlayManager.Show_Warning("Unable to Shutdown", expt.Message);
                    }
                };
            }


            // Shutdown Players Button
            {
                // Setup
                _btnShutdownPlayers.Name = "btnShutdownPlayers";
                // Same icons as _btnShutdown, one row lower.
                ConfigureButton(_btnShutdownPlayers, 1, 5, "All Players Off", ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_256_EXIT), ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_256_EXIT_DISABLED));
                ConfigurePeers(_btnShutdownPlayers, _btnShutdown, _btnShutdownSystem, _btnRebootPlayers, null, _btnReboot, _btnRebootPlayers);
                ConfigureFocus(_btnShutdownPlayers, zoomFactor, "Shutdown all players now (Power off)");
                
                // Event
                _btnShutdownPlayers.OnClick += () => {
                    try 
                    {
                        // A new client is created on each click, using the video renderer service
                        // class and ID.
                        SNEBSClient client = new SNEBSClient(
                            SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER,
                            SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER,
                            0
                        );

                        // Handle Message
                        client.OnJoin += delegate(SNEBSPeer record)
                        {
                            // Transmit Command
                            client.SendEventMsg(SNEBSURI.PLAYER_SHUTDOWN_NOW, "", "");

                            // The client is stopped right after the command is sent from the join
                            // handler.
                            client.Stop();
                        };

                        // The join handler is subscribed before Start is called. After Start
                        // returns, the code goes straight on to the local Rebootski call; nothing
                        // here waits for OnJoin to run.
                        client.Start();

                        // Exit System
                        try
                        {
                            // Exit
                            Rebootski.Shutdown(Rebootski.ShutdownReason.Planned);
                        }
                        catch (Exception expt)
                        {
                            // The inner catch keeps a failed local shutdown from reaching the
                            // outer catch, so the user sees the specific exception message.
                            Manager.Core.OverlayManager.Show_Warning("Unable to Shutdown", expt.Message);
                        }
                    }
                    catch 
                    {
                        // Log
                        Manager.Core.OverlayManager.Show_Warning("Unable to shutdown all players");
                    }
                };
            }


            // Reboot Players Button
            {
                // Setup
                _btnRebootPlayers.Name = "btnRebootPlayers";
                ConfigureButton(_btnRebootPlayers, 3, 5, "Reboot All Players", ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_TRANSPORT_RESTART), ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_TRANSPORT_RESTART_DISABLED));
                // The south peer leads to the system row, and west and prev go back to
                // _btnShutdownPlayers.
                ConfigurePeers(_btnRebootPlayers, _btnReboot, _btnRebootSystem, null, _btnShutdownPlayers, _btnShutdownPlayers, _btnShutdownSystem);
                ConfigureFocus(_btnRebootPlayers, zoomFactor, "Reboot all players now (Restart)");
                
                // Event
                _btnRebootPlayers.OnClick += () => {
                    try 
                    {
                        // Same flow as the shutdown-players handler, except the command sent on
                        // join is PLAYER_REBOOT_NOW and the local step is Rebootski.Reboot.
                        SNEBSClient client = new SNEBSClient(
                            SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER,
                            SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER,
                            0
                        );

                        // Handle Message
                        client.OnJoin += delegate(SNEBSPeer record)
                        {
                            // Transmit Command
                            client.SendEventMsg(SNEBSURI.PLAYER_REBOOT_NOW, "", "");
                            
                            client.Stop();
                        };

                        client.Start();

                        // Exit System
                        try
                        {
                            // Exit
                            Rebootski.Reboot(Rebootski.ShutdownReason.Planned);
                        }
                        catch (Exception expt)
                        {
                            Manager.Core.OverlayManager.Show_Warning("Unable to Reboot", expt.Message);
                        }
                    }
                    catch 
                    {
                        // Log
                        Manager.Core.OverlayManager.Show_Warning("Unable to reboot all players");
                    }
                };
            }


            // Shutdown System Button
            {
                // Setup
                _btnShutdownSystem.Name = "btnShutdownSystem";
                ConfigureButton(_btnShutdownSystem, 1, 7, "System Off", ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_256_EXIT), ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_256_EXIT_DISABLED));
                // The south peer is the checkbox, because it is the only control on the row below.
                ConfigurePeers(_btnShutdownSystem, _btnShutdownPlayers, _cbxShow, _btnRebootSystem, null, _btnRebootPlayers, _btnRebootSystem);
                ConfigureFocus(_btnShutdownSystem, zoomFactor, "Shutdown system now (Power off)");
                
                // Event
                _btnShutdownSystem.OnClick += () => {
                    try 
                    {
                        // Sends SYSTEM_SHUTDOWN_NOW on join instead of a player command. The local
                        // machine is still shut down through Rebootski afterwards.
                        SNEBSClient client = new SNEBSClient(
                            SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER,
                            SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER,
                            0
                        );

                        // Handle Message
                        client.OnJoin += delegate(SNEBSPeer record)
                        {
                            // Transmit Command
                            client.SendEventMsg(SNEBSURI.SYSTEM_SHUTDOWN_NOW, "", "");

                            client.Stop();
                        };

                        // As in the players handlers, the local shutdown follows Start without
                        // waiting for a peer to join.
                        client.Start();

                        // Exit System
                        try
                        {
                            Rebootski.Shutdown(Rebootski.ShutdownReason.Planned);                            
                        }
                        catch (Exception expt)
                        {
                            Manager.Core.OverlayManager.Show_Warning("Unable to Shutdown", expt.Message);
                        }
                    }
                    catch 
                    {
                        // Log
                        Manager.Core.OverlayManager.Show_Warning("Unable to shutdown system");
                    }
                };
            }


            // Reboot System Button
            {
                // Setup
                _btnRebootSystem.Name = "btnRebootSystem";
                ConfigureButton(_btnRebootSystem, 3, 7, "Reboot System", ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_TRANSPORT_RESTART), ClientResources.ResourceTool.GetURI(ClientResources.Graphics.Icons.IconIDs.ICON_TRANSPORT_RESTART_DISABLED));
                // The south and next peers both lead to the checkbox, the last stop of the tab
                // cycle.
                ConfigurePeers(_btnRebootSystem, _btnRebootPlayers, _cbxShow, null, _btnShutdownSystem, _btnShutdownSystem, _cbxShow);
                ConfigureFocus(_btnRebootSystem, zoomFactor, "Reboot system now (Restart)");

                // Event
                _btnRebootSystem.OnClick += () => {
                    try 
                    {
                        // Sends SYSTEM_REBOOT_NOW on join, then reboots locally.
                        SNEBSClient client = new SNEBSClient(
                            SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER,
                            SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER,
                            0
                        );

                        // Handle Message
                        client.OnJoin += delegate(SNEBSPeer record)
                        {
                            // Transmit Command
                            client.SendEventMsg(SNEBSURI.SYSTEM_REBOOT_NOW, "", "");

                            client.Stop();
                        };

                        client.Start();

                        // Exit System
                        try
                        {
                            // Exit
                            Rebootski.Reboot(Rebootski.ShutdownReason.Planned);
                        }
                        catch (Exception expt)
                        {
                            Manager.Core.OverlayManager.Show_Warning("Unable to Reboot", expt.Message);
                        }
                    }
                    catch 
                    {
                        // Log
                        Manager.Core.OverlayManager.Show_Warning("Unable to reboot system");
                    }
                };
            }
            
            // Checkbox
            {
                // Setup
                _cbxShow.Name = "cbxShow";
                // Uses columns 1–3 of row 9. There are no images; the label sits to the east of
                // the box.
                ConfigureCheckBox(_cbxShow, 1, 9, "Show \"power button\" on Main Menu");
                _cbxShow.SetValue(Grid.ColumnSpanProperty, 3);
                // The next peer wraps back to _btnShutdown, which closes the tab cycle. The south,
                // east and west peers are null because the checkbox spans the bottom row alone.
                ConfigurePeers(_cbxShow, _btnShutdownSystem, null, null, null, _btnRebootSystem, _btnShutdown);
                ConfigureFocus(_cbxShow, zoomFactor, "Display the power command on the Main Menu");

                // Event
                _cbxShow.OnStateChange += delegate(UIDECheckBox sender, bool isChecked)
                {
                    // Skips the write while the constructor is syncing the checkbox to the stored
                    // value.
                    if (setup) { return; }
                    // Writes the config property on each user toggle after setup.
                    Manager.Core.Config.ShowPowerButton = isChecked;                    
                };

                // Fix
                _cbxShow.SetChecked(Manager.Core.Config.ShowPowerButton);
            }

            // Default Focus
            FocusMgr.Set(_btnShutdown);

            // Done
            setup = false;

            }

            // Apply Skins
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        /// <summary>
        /// Ignores NaN sizes and sizes of 50 or less. For example, with height 800 and width 1200,
        /// the dialog becomes 400 × 600, with a corner radius of 20 and a border thickness of 8.
        /// Radius and thickness scale from the full height passed in, not the halved size.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            // Check
            if (double.IsNaN(height)) { return; }
            if (double.IsNaN(width)) { return; }
            if (height <= 50d) { return; }
            if (width <= 50d) { return; }

            // Size
            Height = height * 0.5;
            Width = width * 0.5;

            // Border
            _border.CornerRadius = new CornerRadius(height / 40d);
            _border.BorderThickness = new Thickness(height / 100d);

            // Focus
            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // Input handling such as focus movement and activation is left to the shared UIDialog
            // routine, which gets this dialog's helper and focus manager.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            // Called unconditionally after PerformAction, whatever the action was.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        /// <summary>
        /// Callers that pass no level log at Info.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Info)
        {
            // Filter
            if ((int)level < (int)_logFilter) { return; }

            // Log
            Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
        }

        /// <summary>
        /// The image-with-label mode is applied to every button. The last argument to Configure is always null
        /// here.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            // Check
            if (button == null) { return; }

            // Setup
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            // Places the label south of the icon on every button.
            button.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            // Registers in the name scope set on this control in the constructor, under the Name
            // the caller assigned. The Name must therefore be set before this method is called, as
            // each block in the constructor does.
            button.RegisterName(button.Name, this);
            // The control is added to Host before FocusMgr.Add, so it is in the visual tree when
            // the focus manager takes it over.
            Host.Children.Add(button);
            
            // New
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Mirrors ConfigureButton but without icons. A null control is silently skipped.
        /// </summary>
        private void ConfigureCheckBox(UIDECheckBox button, int column, int row, string label)
        {
            // Check
            if (button == null) { return; }

            // Setup
            button.Configure(column, row, label);
            // Places the label east of the box, unlike the buttons.
            button.Mode = UIDECheckBox.ButtonMode.ImageWithLabelEast;            
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            
            // New
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Null peers mark edges with no neighbour in that direction. A null button is silently
        /// skipped.
        /// </summary>
        private void ConfigurePeers(
            IUIDEFocusable button,
            IUIDEFocusable north,
            IUIDEFocusable south,
            IUIDEFocusable east,
            IUIDEFocusable west,
            IUIDEFocusable prev,
            IUIDEFocusable next
            )
        {            
            // Check
            if (button == null) { return; }

            // Setup
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);            
        }

        /// <summary>
        /// Each control captures its own message. Whichever control gained focus last decides the
        /// description shown.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, double zoomFactor, string message)
        {
            // Check
            if (focusable == null) { return;  }

            // Handle
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                // Overwritten on every focus change; the text is never cleared.
                _txtbDescription.Text = message;
            };
        }
    }
}
