/*
 * Shows a dialog with two buttons that freeze or unfreeze display EDIDs through EdidTools. Freeze
 * first opens a confirmation dialog through the manager, and it calls EdidTools.FreezeAll only
 * after that dialog closes with success. Unfreeze acts at once. Either path then closes this
 * dialog with success; if it throws, a warning overlay shows the exception message and the dialog
 * stays open. Both buttons take their enabled state from a single EdidTools.AreAnyFrozen check
 * made in the constructor, so they start in opposite states.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;
using Alvotor.Win32.DisplaySettings;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachineVideoEdid : UserControl, IUIDialog
    {
    #region Members

        private UIDialogHelper  _helper         = null;
        private UIDialogManager _manager        = null;

    #endregion

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Sizes the dialog to 40% of the given height and 35% of the given width, and scales the
        /// border from the height alone. For example, 800 by 1200 gives 320 by 420, a corner radius
        /// of 20 and a thickness of 8. NaN or any dimension of 50 or less leaves everything
        /// unchanged, including the focus manager layout.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            // Prevent dialog from being deformed (I shouldn't have to do this but whatever)
            if (height.Equals(double.NaN)) 
                return;

            if (width.Equals(double.NaN)) 
                return;

            if (height <= 50) 
                return;

            if (width <= 50) 
                return;

            this.Height = height * 0.4;
            this.Width  = width  * 0.35;

            this._border.CornerRadius    = new CornerRadius(height/40.0);
            this._border.BorderThickness = new Thickness   (height/100.0);

            this._focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
	        UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        public UIDialogManager Manager
        {
            get { return _manager; }
            private set
            {
                _manager = value;
            }
        }

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public  UIDFocusManager FocusMgr   { get { return _focusMgr; } }

        private UIDEButton _btnFreezeAll    = new UIDEButton();
        private UIDEButton _btnUnfreezeAll  = new UIDEButton();
        
    #region Logging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Machine/Video/EDID");
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        /// <summary>
        /// Public field that backs LogFilter; Log drops any message whose level compares below it.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
        
        /// <summary>
        /// Discards messages below _logFilter and sends the rest to the Logger singleton, tagged
        /// with this dialog's log source.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Normal)
        {
            if (level < _logFilter)
                return;
            
            Logger logger = Logger.GetInstance();
            
            logger.Log(new LogMessage(_logSource, message, level));
        }

    #endregion

        public UIDSetupMachineVideoEdid(UIDialogManager manager)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            // The check runs after InitializeComponent and after the helper is created, so a null
            // manager still builds the visual tree before the exception.
            if (manager == null)
                throw new ArgumentNullException("manager");

            Manager = manager;

            _btnFreezeAll.Name = "btnFreezeAll";
            _btnFreezeAll.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton (_btnFreezeAll, 2, 3, "Freeze All", null, null);
            // South, previous and next all point to the unfreeze button, so each of those moves
            // jumps between the two buttons.
            ConfigurePeers  (_btnFreezeAll, null, _btnUnfreezeAll, null, null, _btnUnfreezeAll, _btnUnfreezeAll);
            ConfigureFocus  (_btnFreezeAll, "Freeze all display EDIDs...");
            Host.Children.Add(_btnFreezeAll);
            // If the manager returns no confirmation dialog, the click does nothing.
            _btnFreezeAll.OnClick += delegate
            {
                IUIDialog dialog = Manager.Open_Setup_Machine_VideoEdidConfirmFreeze();
                if (dialog != null)
                {
                    dialog.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                    {
                        // Only a confirmation that closes with success freezes the EDIDs; any
                        // other close leaves them unchanged.
                        if (success)
                        {
                            try
                            {
                                EdidTools.FreezeAll();
                                Helper.Close(true);
                            }
                            catch (Exception ex)
                            {
                                // Helper.Close is skipped when FreezeAll throws, so the user can
                                // retry or unfreeze.
                                Manager.Core.OverlayManager.Show_Warning("EDID Error", ex.Message); 
                            }
                        }
                    };
                }
            };
            // This state is read once here and is not refreshed afterwards.
            _btnFreezeAll.FocusHelper.Enabled = !EdidTools.AreAnyFrozen();

            _btnUnfreezeAll.Name = "btnUnfreezeAll";
            _btnUnfreezeAll.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton (_btnUnfreezeAll, 2, 5, "Unfreeze All", null, null);
            ConfigurePeers  (_btnUnfreezeAll, _btnFreezeAll, null, null, null, _btnFreezeAll, _btnFreezeAll);
            ConfigureFocus  (_btnUnfreezeAll, "Unfreeze all display EDIDs");
            Host.Children.Add(_btnUnfreezeAll);
            _btnUnfreezeAll.OnClick += delegate
            {
                try
                {
                    EdidTools.UnfreezeAll();
                    Helper.Close(true);
                }
                catch (Exception ex)
                {
                    Manager.Core.OverlayManager.Show_Warning("EDID Error", ex.Message); 
                }
            };
            _btnUnfreezeAll.FocusHelper.Enabled = EdidTools.AreAnyFrozen();
            
            // The unfreeze check runs second, so it would take focus if both were enabled. Since
            // their states are opposite, the enabled button receives the focus.
            if (_btnFreezeAll.FocusHelper.Enabled)
                FocusMgr.Set(_btnFreezeAll);
            if (_btnUnfreezeAll.FocusHelper.Enabled)
                FocusMgr.Set(_btnUnfreezeAll);
            
            manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        /// <summary>
        /// A null button is ignored. Otherwise the button is placed at the given grid cell with the
        /// optional icons, and it is added to the focus manager so that it takes part in navigation
        /// and layout.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
                return;

            button.Configure(column, row, label, enabledUri, disabledUri, null);
            
            button.RegisterName(button.Name, this);

            FocusMgr.Add(button);
        }

        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null)
                return;

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each button captures its own message, which replaces the description text whenever that
        /// button gains focus.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null)
                return;

            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender) 
            {
                _txtbDescription.Text = message;
            };
        }
    }
}
