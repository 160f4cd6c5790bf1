using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.Storage;
using Alvotor.Logging;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachineVideoScreenSaver : UserControl,
                                                           IUIDialog,
                                                           IActionPerformer
    {
        // Data Members:
        // - Externals (parent)
        private UIDialogHelper _helper        = null;
        
        // - Private
        private UIDFocusManager _focusMgr     = new UIDFocusManager();

        // - Backer
        private UIDialogManager _manager = null;

        // - UI Demoting Elements
        private UIDEButton _btnScreenSaverDelay_Decrease             = new UIDEButton();
        private UIDEButton _btnScreenSaverDelay_Increase             = new UIDEButton();
        private UIDEButton _btnScreenSaverDelayForVideoEngine_Decrease = new UIDEButton();
        private UIDEButton _btnScreenSaverDelayForVideoEngine_Increase = new UIDEButton();
        private UIDECheckBox _cbxUseCoverArtCache                    = new UIDECheckBox();
        private UIDEButton _btnClearCoverArtCache                    = new UIDEButton();

        // - Logging
        private LogMessageSource _logSource     = new LogMessageSource("AMS/Landarex", "Setup/Machine/Video/ScreenSaver");
#if DEBUG
        public LogLevel _logFilter = LogLevel.Debug;
#else
        public LogLevel _logFilter = LogLevel.Information;
#endif

        //
        //
        public UIDSetupMachineVideoScreenSaver(UIDialogManager manager)
        {
            // Initialization:
            InitializeComponent();
            _helper = new UIDialogHelper(this);
            {
                // Manager supplied?
                if (manager == null) throw new ArgumentNullException("manager");
                Manager = manager;

                // Prepare Setup Mode (i.e. block all events)
                bool setup = true;

                // Events:
                // - IUIDialog
                Manager.Core.Config.PropertyChanged += Config_PropertyChanged;

                // Elements:
                //  - Left Decrease
                _btnScreenSaverDelay_Decrease.Name = "btnScreenSaverDelay_Decrease";
                _btnScreenSaverDelay_Decrease.Mode = UIDEButton.ButtonMode.Image;
                ConfigureButton(_btnScreenSaverDelay_Decrease, 0, 0,
                                "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED) );
                ConfigurePeers(_btnScreenSaverDelay_Decrease,
                               null,
                               _btnScreenSaverDelayForVideoEngine_Decrease,
                               _btnScreenSaverDelay_Increase,
                               null,
                               _btnClearCoverArtCache,
                               _btnScreenSaverDelay_Increase);
                ConfigureFocus(_btnScreenSaverDelay_Decrease, "Decrease screen saver delay (minutes)");
                _gridScreenSaver.Children.Add(_btnScreenSaverDelay_Decrease);
                _btnScreenSaverDelay_Decrease.OnClick += () =>
                {
                    // If there was a change, realize it now.
                    Manager.Core.Config.ScreenSaverDelay = Manager.Core.Config.ScreenSaverDelay.Subtract(TimeSpan.FromMinutes(1));
                };

                // - Increase Increase
                _btnScreenSaverDelay_Increase.Name = "btnScreenSaverDelay_Increase";
                _btnScreenSaverDelay_Increase.Mode = UIDEButton.ButtonMode.Image;
                ConfigureButton(_btnScreenSaverDelay_Increase, 2, 0,
                                "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED) );
                ConfigurePeers(_btnScreenSaverDelay_Increase,
                               null,
                               _btnScreenSaverDelayForVideoEngine_Increase,
                               null,
                               _btnScreenSaverDelay_Decrease,
                               _btnScreenSaverDelay_Decrease,
                               _btnScreenSaverDelayForVideoEngine_Decrease);
                ConfigureFocus(_btnScreenSaverDelay_Increase, "Increase screen saver delay (minutes)");
                _gridScreenSaver.Children.Add(_btnScreenSaverDelay_Increase);
                _btnScreenSaverDelay_Increase.OnClick += () =>
                {
                    // If there was a change, realize it now.
                    Manager.Core.Config.ScreenSaverDelay = Manager.Core.Config.ScreenSaverDelay.Add(TimeSpan.FromMinutes(1));
                };

                //  - Left Decrease
                _btnScreenSaverDelayForVideoEngine_Decrease.Name = "btnScreenSaverDelayForVideoEngine_Decrease";
                _btnScreenSaverDelayForVideoEngine_Decrease.Mode = UIDEButton.ButtonMode.Image;
                ConfigureButton(_btnScreenSaverDelayForVideoEngine_Decrease, 0, 0,
                        "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED) );
                ConfigurePeers(_btnScreenSaverDelayForVideoEngine_Decrease,
                               _btnScreenSaverDelay_Decrease,
                               _cbxUseCoverArtCache,
                               _btnScreenSaverDelayForVideoEngine_Increase,
                               null,
                               _btnScreenSaverDelay_Increase,
                               _btnScreenSaverDelayForVideoEngine_Increase);
                ConfigureFocus(_btnScreenSaverDelayForVideoEngine_Decrease, "Decrease screen saver delay (seconds) for Video Engine");
                _gridScreenSaverForVideoEngine.Children.Add(_btnScreenSaverDelayForVideoEngine_Decrease);
                _btnScreenSaverDelayForVideoEngine_Decrease.OnClick += () =>
                {
                    // If there was a change, realize it now.
                    DecrementScreenSaverDelayForVideoEngine();
                };

                // - Increase Increase
                _btnScreenSaverDelayForVideoEngine_Increase.Name = "btnScreenSaverDelay_Increase";
                _btnScreenSaverDelayForVideoEngine_Increase.Mode = UIDEButton.ButtonMode.Image;
                ConfigureButton(_btnScreenSaverDelayForVideoEngine_Increase, 2, 0,
                                "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED) );
                ConfigurePeers(_btnScreenSaverDelayForVideoEngine_Increase,
                               _btnScreenSaverDelay_Increase,
                               _cbxUseCoverArtCache,
                               null,
                               _btnScreenSaverDelayForVideoEngine_Decrease,
                               _btnScreenSaverDelayForVideoEngine_Decrease,
                               _cbxUseCoverArtCache);
                ConfigureFocus(_btnScreenSaverDelayForVideoEngine_Increase, "Increase screen saver delay (seconds) for Video Engine");
                _gridScreenSaverForVideoEngine.Children.Add(_btnScreenSaverDelayForVideoEngine_Increase);
                _btnScreenSaverDelayForVideoEngine_Increase.OnClick += () =>
                {
                    // If there was a change, realize it now.
                    IncrementScreenSaverDelayForVideoEngine();
                };

                // - Checkbox
                _cbxUseCoverArtCache.Name = "cbxUseCoverArt";
                ConfigureCheckBox(_cbxUseCoverArtCache, 3, 7, "from Cache");
                ConfigurePeers(_cbxUseCoverArtCache,
                               _btnScreenSaverDelayForVideoEngine_Increase, _btnClearCoverArtCache, null, null,
                               _btnScreenSaverDelayForVideoEngine_Increase,
                               _btnClearCoverArtCache);
                ConfigureFocus(_cbxUseCoverArtCache, "Use cover art from the cache for the screen saver");
                _cbxUseCoverArtCache.OnStateChange += (sender, isChecked) =>
                {
                    if (setup) return;

                    Manager.Core.Config.ScreenSaverUseCoverArtCache = isChecked;
                };
                _cbxUseCoverArtCache.SetChecked(Manager.Core.Config.ScreenSaverUseCoverArtCache);
                
                // - Right
                _btnClearCoverArtCache.Name = "btnClearCoverArtCache";
                _btnClearCoverArtCache.Mode = UIDEButton.ButtonMode.LabelSouth;
                ConfigureButton(_btnClearCoverArtCache, 3, 9, "Clear");
                ConfigurePeers(_btnClearCoverArtCache,
                               _cbxUseCoverArtCache, null, null, null,
                               _cbxUseCoverArtCache,
                               _btnScreenSaverDelay_Decrease);
                ConfigureFocus(_btnClearCoverArtCache, "Clear the cover art cache");
                Host.Children.Add(_btnClearCoverArtCache);
                _btnClearCoverArtCache.OnClick += () =>
                {
                    Manager.Core.CoverArtCache.Clear();
                    Manager.Core.CoverArtMemoryCache.Clear();

                    // Close the dialog.
                    Helper.Close(false);
                };

                // Focus Point:
                // - UIDFocusManager
                FocusMgr.Set(_btnScreenSaverDelay_Decrease);

                // Configure:
                DisplayScreenSaver(Manager.Core.Config.ScreenSaverDelay);
                DisplayScreenSaverForVideoEngine(Manager.Core.Config.ScreenSaverDelayForVideoEngine);

                // End Setup
                setup = false;
            }
        
            // Skin
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        //
        //
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri = null, Uri disabledUri = null)
        {
            // Validation:
            if (button == null) return;

            // Configure
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        //
        //
        private void ConfigureCheckBox(UIDECheckBox button, int column, int row, string label)
        {
            // Validation:
            if (button == null) return;

            // Configure
            button.Configure(column, row, label);
            button.Mode = UIDECheckBox.ButtonMode.ImageWithLabelEast;
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
        }


        //
        //
        private void ConfigurePeers(IUIDEFocusable button,
                                    IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west,
                                    IUIDEFocusable prev,  IUIDEFocusable next)
        {
            // Validation:
            if (button == null) return;

            // Configure
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        //
        //
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            // Validation:
            if (focusable == null) return;

            // Configure:
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                // Change Description Text
                _txtbDescription.Text = message;
            };
        }

        //
        //
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Configuration config = sender as Configuration;
            if (config == null) return;

            if (e == null || string.IsNullOrEmpty(e.PropertyName)) return;

            // ScreenSaverDelay?
            if (e.PropertyName.Equals("ScreenSaverDelay", StringComparison.OrdinalIgnoreCase) )
            {
                DisplayScreenSaver(config.ScreenSaverDelay);
            }
            if (e.PropertyName.Equals("ScreenSaverDelayForVideoEngine", StringComparison.OrdinalIgnoreCase) )
            {
                DisplayScreenSaverForVideoEngine(config.ScreenSaverDelayForVideoEngine);
            }
        }


        //
        //
        private void IncrementScreenSaverDelayForVideoEngine()
        {
            int seconds = (int)Manager.Core.Config.ScreenSaverDelayForVideoEngine.TotalSeconds;

            if      (seconds < 10) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(10);
            else if (seconds < 20) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(20);
            else if (seconds < 30) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(30);
            else if (seconds < 45) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(45);
            else if (seconds < 60) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(60);
            else if (seconds < 90) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(90);
            else if (seconds < 120) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(120);
            else if (seconds < 180) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(180);
            else if (seconds < 240) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(240);
            else if (seconds < 300) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(300);
        }
        //
        //
        private void DecrementScreenSaverDelayForVideoEngine()
        {
            int seconds = (int)Manager.Core.Config.ScreenSaverDelayForVideoEngine.TotalSeconds;

            if      (seconds > 240) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(240);
            else if (seconds > 180) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(180);
            else if (seconds > 120) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(120);
            else if (seconds > 90 ) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(90);
            else if (seconds > 60 ) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(60);
            else if (seconds > 45 ) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(45);
            else if (seconds > 30 ) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(30);
            else if (seconds > 20 ) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(20);
            else if (seconds > 10 ) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.FromSeconds(10);
            else if (seconds > 0  ) Manager.Core.Config.ScreenSaverDelayForVideoEngine = TimeSpan.Zero;
        }

        //
        //
        private void DisplayScreenSaver(TimeSpan delay)
        {
            if (delay.TotalMinutes <= 0)
            {
                _txtbScreenSaverDelay.Text       = "Off";
                _txtbScreenSaverDelay.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                _txtbScreenSaverDelay.Text       = delay.TotalMinutes.ToString();
                _txtbScreenSaverDelay.Foreground = new SolidColorBrush(Colors.White);
            }
        }
        private void DisplayScreenSaverForVideoEngine(TimeSpan delay)
        {
            if (delay.TotalSeconds <= 0)
            {
                _txtbScreenSaverDelayForVideoEngine.Text       = "Off";
                _txtbScreenSaverDelayForVideoEngine.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                _txtbScreenSaverDelayForVideoEngine.Text       = delay.TotalSeconds.ToString();
                _txtbScreenSaverDelayForVideoEngine.Foreground = new SolidColorBrush(Colors.White);
            }
        }
        

        //
        //
        public void PerformLayout(double height, double width)
        {
            // Validation:
            if (height.Equals(Double.NaN)) return;       // Height not set.
            if (width.Equals(Double.NaN))  return;       // Width not set.
            if (height <= 50) return;
            if (width  <= 50) return;
            
            // Layout
            this.Height               = height     * 0.55;
            this.Width                = width      * 0.45;

            _border.CornerRadius      = new CornerRadius(height / 40);
            _border.BorderThickness   = new Thickness(height / 100);

            FocusMgr.PerformLayout(height, width);
        }

        //
        //
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // External:
            // - Interface implemented methods
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            if (actionReqMsg.Handled == false && actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                // - Components of this UI Dialog
                // - UIDFocusManager
                if (FocusMgr.Focused == _btnScreenSaverDelay_Decrease && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
                {
                    // If there was a change, realize it now.
                    Manager.Core.Config.ScreenSaverDelay = Manager.Core.Config.ScreenSaverDelay.Subtract(TimeSpan.FromMinutes(1));
                    actionReqMsg.Handled = true;
                }
                // - UIDFocusManager
                if (FocusMgr.Focused == _btnScreenSaverDelay_Increase && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
                {
                    // If there was a change, realize it now.
                    Manager.Core.Config.ScreenSaverDelay = Manager.Core.Config.ScreenSaverDelay.Add(TimeSpan.FromMinutes(1));
                    actionReqMsg.Handled = true;
                }
                // - Components of this UI Dialog
                // - UIDFocusManager
                if (FocusMgr.Focused == _btnScreenSaverDelayForVideoEngine_Decrease && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
                {
                    // If there was a change, realize it now.
                    DecrementScreenSaverDelayForVideoEngine();
                    actionReqMsg.Handled = true;
                }
                // - UIDFocusManager
                if (FocusMgr.Focused == _btnScreenSaverDelayForVideoEngine_Increase && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
                {
                    // If there was a change, realize it now.
                    IncrementScreenSaverDelayForVideoEngine();
                    actionReqMsg.Handled = true;
                }
            }

            // Consume the action
            UIDialog.ConsumeAction(actionReqMsg);
        }


        // Interface:
        // - IUIDialog
        //
        //
        public UIDialogManager Manager
        {
            get
            {
                return _manager;
            }
            private set
            {
                _manager = value;
            }
        }
        //
        //
        public UIDFocusManager FocusMgr
        {
            get
            {
                return _focusMgr;
            }
        }
        //
        //
        public UIDialogHelper Helper
        {
            get
            {
                return _helper;
            }
        }


        //
        // Logging
        public LogMessageSource LogSource
        {
            get
            {
                return _logSource;
            }
            set
            {
                _logSource = value;
            }
        }
        public LogLevel LogFilter
        {
            get
            {
                return _logFilter;
            }
            set
            {
                _logFilter = value;
            }
        }

        // Utility:
        //
        //
        protected void Log(string message, LogLevel level = LogLevel.Unset)
        {
            if (level < _logFilter) return;
            
            Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level));
        }
    }
}
