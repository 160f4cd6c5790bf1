using System;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Win32;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs
{
    /// <summary>
    /// Interaction logic for UIDPower.xaml
    /// </summary>
    public partial class UIDPower : UserControl, IUIDialog, IActionPerformer
    {
        //Helper to implement common IUIDialog methods
        private UIDialogHelper _helper;
        public UIDialogHelper Helper { get { return _helper; } }

        private UIDialogManager _manager;
        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        /// <summary>
        /// Performs the Layout
        /// </summary>
        /// <param name="height">Controller's height replacing the TStblContent.</param>
        /// <param name="width">Controller's width replacing the TStblContent.</param>
        public void PerformLayout(double height, double width)
        {
            // NaN is rejected first because it fails every comparison, so the size checks below
            // would let it through.
            if (height.Equals(double.NaN)) { return; }
            if (width.Equals(double.NaN)) { return; }
            // Sizes of 50 or less leave the layout unchanged.
            if (height <= 50) { return; }
            if (width <= 50) { return; }

            // The dialog takes 40% of the given size each way, e.g. 1080 × 1920 gives 432 × 768.
            Height = height * 0.40;
            Width = width * 0.40;

            // Corner and border scale with height: 1080 gives radius 27 and thickness 10.8.
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// Processes/Reacts to a request.
        /// </summary>
        /// <param name="actionReqMsg">Message containing information about the action request.</param>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The action goes to the dialog logic first and is consumed afterwards, so it never
            // passes on to other handlers.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        private UIDEButton _btnShutdown = new UIDEButton();
        private UIDEButton _btnReboot = new UIDEButton();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">UIDialogManager that will own this dialog.</param>
        public UIDPower(UIDialogManager manager)
        {
            // InitializeComponent has to run first, since _border, Host and _txtbDescription are
            // used below.
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            // The helper is built before the null check, so a null manager fails only after that
            // step.
            if (manager == null) { throw new ArgumentNullException("manager"); }

            Manager = manager;

            // A new name scope is set before the buttons are configured, because ConfigureButton
            // registers each button's name in it.
            NameScope.SetNameScope(this, new NameScope());

            #region Buttons

            double zoomFactor = 1.2;

            #region Shutdown
            _btnShutdown.Name = "btnPowerOff";
            ConfigureButton(_btnShutdown, 1, 3, "Shutdown Now",
                ResourceTool.GetURI(IconIDs.ICON_256_EXIT),
                ResourceTool.GetURI(IconIDs.ICON_256_EXIT_DISABLED)
                );

            // Shutdown and reboot are each other's east/west and prev/next peers, so focus moves
            // between just these two; north and south stay empty.
            ConfigurePeers(_btnShutdown, null, null, _btnReboot, null, _btnReboot, _btnReboot);
            ConfigureFocus(_btnShutdown, zoomFactor, "Shutdown this machine now (Power off)");

            _btnShutdown.OnClick += delegate()
            {
                // The core shows any failure as a warning with its message, so a failed request
                // leaves the dialog open instead of failing the handler. Power_Off (HTTP, keys)
                // and the players' shutdown command take the same way.
                this.Manager.Core.Power(PlayerAction.Power_Off);
            };
            #endregion

            #region Reboot
            _btnReboot.Name = "btnReboot";
            ConfigureButton(_btnReboot, 3, 3, "Reboot Now",
                ResourceTool.GetURI(IconIDs.ICON_TRANSPORT_RESTART),
                ResourceTool.GetURI(IconIDs.ICON_TRANSPORT_RESTART_DISABLED)
                );

            ConfigurePeers(_btnReboot, null, null, null, _btnShutdown, _btnShutdown, _btnShutdown);
            ConfigureFocus(_btnReboot, zoomFactor, "Reboot this machine now (Restart)");

            _btnReboot.OnClick += delegate()
            {
                // Reboot failures are reported the same way as shutdown failures.
                this.Manager.Core.Power(PlayerAction.Power_Restart);
            };
            #endregion
            #endregion

            // Shutdown gets the first focus; this is set after both buttons are in the focus
            // manager.
            _focusMgr.Set(_btnShutdown);

            // Needs Manager, so it stays after the null check.
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        /// <summary>
        /// Configures a UIDEButton.
        /// </summary>
        /// <param name="column">0, 1, 2 or 3. Use 0 and 3 if you don't want to center the buttons.</param>
        /// <param name="row">Same thing: 0, 1, 2 or 3. Use 0 and 3 if you don't want to center the buttons.</param>
        /// <param name="label">Text to print under the button</param>
        /// <param name="enabledUri">URI for the enabled state BMP File</param>
        /// <param name="disabledUri">URI for the disabled state BMP File</param>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null) { return; }

            // Every button gets the same mode with its label below the icon.
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;

            // Registering the name needs the name scope set in the constructor, and Name must be
            // set before this call.
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Configures the Peers of a UIDEButton.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null) { return; }

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Configures the default object for gained focus events.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, double zoomFactor, string message)
        {
            if (focusable == null) { return; }

            // Each focus gain writes this button's message into the bottom description line.
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                _txtbDescription.Text = message;
            };
        }

        #region Virtual source file for platform logging system
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Main Menu");
        #endregion

        #region Logging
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
        public LogLevel _logFilter = LogLevel.DEBUG;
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
        protected void Log(string message, LogLevel level = LogLevel.INFO)
        {
            // Messages below the filter level are dropped; the default filter is DEBUG.
            if (level < _logFilter) { return; }
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion
    }
}
