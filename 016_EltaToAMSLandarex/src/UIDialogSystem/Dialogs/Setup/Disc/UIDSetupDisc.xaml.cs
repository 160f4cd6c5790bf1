/*
 * A settings dialog for disc handling that lets the user step three time settings up and down,
 * toggle two flags, open sub-dialogs for the default action and the decryption tools, and eject
 * all optical drives. The constructor builds every control, places it, links it into the focus
 * grid and wires its click or state handler. Edits go straight into Manager.Core.Config, and
 * Config_PropertyChanged refreshes the shown text when a value changes, so the numbers on screen
 * update through that round trip rather than directly. Input from the action system passes through
 * PerformAction, where left and right scrolls on the arrow buttons call the same step methods as
 * clicks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Alvotor.Logging;
using Alvotor.Win32.OpticalDrive;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc
{
	/// <summary>
	/// Interaction logic for UIDSetupDisc.xaml
	/// </summary>
	public partial class UIDSetupDisc : UserControl, IUIDialog, IActionPerformer
	{
		#region Variables
        /// <summary>
        /// Created in the constructor around this control and exposed through Helper, which the
        /// shared UIDialog.PerformAction and the eject handler use.
        /// </summary>
        private UIDialogHelper _helper;

        /// <summary>
        /// Every button and checkbox is added here by ConfigureButton or ConfigureCheckBox, and its
        /// Focused value decides which control PerformAction applies a scroll to.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private UIDialogManager _manager;

        /// <summary>
        /// All controls are created at field initialisation so that ConfigurePeers can refer to
        /// controls whose own setup comes later in the constructor, such as _cbxAutoDetect being
        /// named as a peer before it is configured.
        /// </summary>
        private UIDEButton _btnScanInterval_Decrease = new UIDEButton();
        private UIDEButton _btnScanInterval_Increase = new UIDEButton();
        private UIDECheckBox _cbxAutoDetect = new UIDECheckBox();
        private UIDEButton _btnDefaultTimeout_Decrease = new UIDEButton();
        private UIDEButton _btnDefaultTimeout_Increase = new UIDEButton();
        private UIDEButton _btnDefaultAction = new UIDEButton();
        private UIDEButton _btnTitleQueryTimeout_Decrease = new UIDEButton();
        private UIDEButton _btnTitleQueryTimeout_Increase = new UIDEButton();
        private UIDEButton _btnManageAnyDVD = new UIDEButton();
        private UIDEButton _btnManagePasskey = new UIDEButton();
        private UIDECheckBox _cbxShowAvailableStorage = new UIDECheckBox();
        private UIDEButton _btnEmergencyEject = new UIDEButton();

        private LogMessageSource _logSource = new LogMessageSource(
            "AMS/Landarex",
            "Setup/Disc"
        );
        /// <summary>
        /// Public field that backs LogFilter; Log discards messages whose level is below it.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Warning;
		#endregion

		#region Constructors
		public UIDSetupDisc(UIDialogManager manager)
        {
            // Must run first, because the XAML-named elements used below (_gridScanInterval, Host,
            // the _txtb text blocks, _border) exist only after it.
            this.InitializeComponent();

            this._helper = new UIDialogHelper(this);
            // A null manager throws here, after _helper has already been built.
            if (null == manager) throw new ArgumentNullException("manager");
            this.Manager = manager;
            // Because of this subscription, the Config writes made by the step methods and
            // sub-dialogs come back through Config_PropertyChanged to refresh the labels.
            Manager.Core.Config.PropertyChanged += new PropertyChangedEventHandler(Config_PropertyChanged);

            // Captured by both checkbox handlers. While it is true they return at once, so the
            // initial SetChecked calls with the current config values are not written back to
            // Config. It is cleared once construction is done.
            bool setup = true;
            
            _btnScanInterval_Decrease.Name = "btnScanInterval_Decrease";
            _btnScanInterval_Decrease.Mode = UIDEButton.ButtonMode.Image;
            // Column and row are relative to _gridScanInterval, the grid the button is added to,
            // not to Host. The increase button sits at column 2 of the same grid.
            ConfigureButton(_btnScanInterval_Decrease, 0, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED));
            // The peer order is north, south, east, west, prev, next. North is null because this
            // is the top row, and prev wraps round to _btnEmergencyEject so the prev/next chain
            // forms a loop.
            ConfigurePeers(_btnScanInterval_Decrease, null, _cbxAutoDetect, _btnScanInterval_Increase, null, _btnEmergencyEject, _btnScanInterval_Increase);
            ConfigureFocus(_btnScanInterval_Decrease, "Decrease frequency (in seconds) to check for disc insertion");
            _gridScanInterval.Children.Add(_btnScanInterval_Decrease);
            // Clicking and a left scroll while focused (see PerformAction) both end in
            // DecreaseDiscScanInterval.
            _btnScanInterval_Decrease.OnClick += new UIDEButton.ClickDelegate(delegate() {
                DecreaseDiscScanInterval();
            });

            _btnScanInterval_Increase.Name = "btnScanInterval_Increase";
            _btnScanInterval_Increase.Mode = UIDEButton.ButtonMode.Image;
            ConfigureButton(_btnScanInterval_Increase, 2, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
            ConfigurePeers(_btnScanInterval_Increase, null, _cbxAutoDetect, null, _btnScanInterval_Decrease, _btnScanInterval_Decrease, _cbxAutoDetect);
            ConfigureFocus(_btnScanInterval_Increase, "Increase frequency (in seconds) to check for disc insertion");
            _gridScanInterval.Children.Add(_btnScanInterval_Increase);
            _btnScanInterval_Increase.OnClick += new UIDEButton.ClickDelegate(delegate() {
                IncreaseDiscScanInterval();
            });

            _cbxAutoDetect.Name = "cbxAutoDetect";
            // Placed on Host at column 3, row 5.
            ConfigureCheckBox(_cbxAutoDetect, 3, 5, "Auto");
            ConfigurePeers(_cbxAutoDetect, _btnScanInterval_Increase, _btnDefaultTimeout_Decrease, null, null, _btnScanInterval_Increase, _btnDefaultTimeout_Decrease);
            ConfigureFocus(_cbxAutoDetect, "Automatically act on a disc when inserted");
            Host.Children.Add(_cbxAutoDetect);
            _cbxAutoDetect.OnStateChange += new UIDECheckBox.StateChangeDelegate(delegate(UIDECheckBox sender, bool isChecked) {
                if (setup) return;
                Manager.Core.Config.DiscAutoDetect = isChecked;
            });
            // Runs while setup is still true, so the guard in the handler above stops any state
            // change from being written to Config.
            _cbxAutoDetect.SetChecked(Manager.Core.Config.DiscAutoDetect);
            
            _btnDefaultTimeout_Decrease.Name = "btnDefaultTimeout_Decrease";
            _btnDefaultTimeout_Decrease.Mode = UIDEButton.ButtonMode.Image;
            ConfigureButton(_btnDefaultTimeout_Decrease, 0, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED));
            ConfigurePeers(_btnDefaultTimeout_Decrease, _cbxAutoDetect, _btnDefaultAction, _btnDefaultTimeout_Increase, null, _cbxAutoDetect, _btnDefaultTimeout_Increase);
            ConfigureFocus(_btnDefaultTimeout_Decrease, "Decrease time (in seconds) to wait for user action");
            _gridDefaultTimeout.Children.Add(_btnDefaultTimeout_Decrease);
            _btnDefaultTimeout_Decrease.OnClick += new UIDEButton.ClickDelegate(delegate() {
                DecreaseDefaultTimeoutInterval();
            });

            _btnDefaultTimeout_Increase.Name = "btnDefaultTimeout_Increase";
            _btnDefaultTimeout_Increase.Mode = UIDEButton.ButtonMode.Image;
            ConfigureButton(_btnDefaultTimeout_Increase, 2, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
            ConfigurePeers(_btnDefaultTimeout_Increase, _cbxAutoDetect, _btnDefaultAction, null, _btnDefaultTimeout_Decrease, _btnDefaultTimeout_Decrease, _btnDefaultAction);
            ConfigureFocus(_btnDefaultTimeout_Increase, "Increase time (in seconds) to wait for user action");
            _gridDefaultTimeout.Children.Add(_btnDefaultTimeout_Increase);
            _btnDefaultTimeout_Increase.OnClick += new UIDEButton.ClickDelegate(delegate() {
                IncreaseDefaultTimeoutInterval();
            });

            _btnDefaultAction.Name = "btnDefaultAction";
            _btnDefaultAction.Mode = UIDEButton.ButtonMode.LabelSouth;
            // No label or images are given here; the label is filled from Config just below and
            // later by Config_PropertyChanged.
            ConfigureButton(_btnDefaultAction, 3, 9, "", null, null);
            ConfigurePeers(_btnDefaultAction, _btnDefaultTimeout_Increase, _btnTitleQueryTimeout_Decrease, null, null, _btnDefaultTimeout_Increase, _btnTitleQueryTimeout_Decrease);
            ConfigureFocus(_btnDefaultAction, "If no action is specified, do this");
            Host.Children.Add(_btnDefaultAction);
            _btnDefaultAction.OnClick += new UIDEButton.ClickDelegate(delegate() {
                // Opens a separate dialog. Whatever it sets in Config.DiscDefaultAction comes back
                // to this button's label through Config_PropertyChanged.
                Manager.Open_Setup_Disc_Action();
            });
            _btnDefaultAction.Label = Manager.Core.Config.DiscDefaultAction.ToString();
            
            _btnTitleQueryTimeout_Decrease.Name = "btnTitleQueryTimeout_Decrease";
            _btnTitleQueryTimeout_Decrease.Mode = UIDEButton.ButtonMode.Image;
            ConfigureButton(_btnTitleQueryTimeout_Decrease, 0, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED));
            ConfigurePeers(_btnTitleQueryTimeout_Decrease, _btnDefaultAction, _btnManageAnyDVD, _btnTitleQueryTimeout_Increase, null, _btnDefaultAction, _btnTitleQueryTimeout_Increase);
            ConfigureFocus(_btnTitleQueryTimeout_Decrease, "Decrease time (in seconds) to wait for user title");
            _gridTitleQueryTimeout.Children.Add(_btnTitleQueryTimeout_Decrease);
            _btnTitleQueryTimeout_Decrease.OnClick += new UIDEButton.ClickDelegate(delegate() {
                DecreaseTitleQueryTimeoutInterval();
            });

            _btnTitleQueryTimeout_Increase.Name = "btnTitleQueryTimeout_Increase";
            _btnTitleQueryTimeout_Increase.Mode = UIDEButton.ButtonMode.Image;
            ConfigureButton(_btnTitleQueryTimeout_Increase, 2, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
            ConfigurePeers(_btnTitleQueryTimeout_Increase, _btnDefaultAction, _btnManageAnyDVD, null, _btnTitleQueryTimeout_Decrease, _btnTitleQueryTimeout_Decrease, _btnManageAnyDVD);
            ConfigureFocus(_btnTitleQueryTimeout_Increase, "Increase time (in seconds) to wait for user title");
            _gridTitleQueryTimeout.Children.Add(_btnTitleQueryTimeout_Increase);
            _btnTitleQueryTimeout_Increase.OnClick += new UIDEButton.ClickDelegate(delegate() {
                IncreaseTitleQueryTimeoutInterval();
            });

            _btnManageAnyDVD.Name = "btnManageAnyDVD";
            _btnManageAnyDVD.Mode = UIDEButton.ButtonMode.LabelSouth;
            // The Host rows 13, 15, 17 and 19 hold the two Manage buttons, the storage checkbox
            // and the eject button.
            ConfigureButton(_btnManageAnyDVD, 3, 13, "Manage", null, null);
            ConfigurePeers(_btnManageAnyDVD, _btnTitleQueryTimeout_Increase, _btnManagePasskey, null, null, _btnTitleQueryTimeout_Increase, _btnManagePasskey);
            ConfigureFocus(_btnManageAnyDVD, "Manage AnyDVD decryption software");
            Host.Children.Add(_btnManageAnyDVD);
            _btnManageAnyDVD.OnClick += new UIDEButton.ClickDelegate(delegate() {
                Manager.Open_Setup_Disc_AnyDVD();
            });

            _btnManagePasskey.Name = "btnManagePasskey";
            _btnManagePasskey.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnManagePasskey, 3, 15, "Manage", null, null);
            ConfigurePeers(_btnManagePasskey, _btnManageAnyDVD, _cbxShowAvailableStorage, null, null, _btnTitleQueryTimeout_Increase, _cbxShowAvailableStorage);
            ConfigureFocus(_btnManagePasskey, "Manage Passkey decryption software");
            Host.Children.Add(_btnManagePasskey);
            _btnManagePasskey.OnClick += new UIDEButton.ClickDelegate(delegate() {
                Manager.Open_Setup_Disc_Passkey();
            });
            // The Passkey button is still placed, named and listed as a peer by its neighbours,
            // but its focus helper is switched off.
            _btnManagePasskey.FocusHelper.Enabled = false;

            // This Name, not the field name, is the string ConfigureCheckBox registers in the name
            // scope.
            _cbxShowAvailableStorage.Name = "cbxDisplayAvailableStorage";
            ConfigureCheckBox(_cbxShowAvailableStorage, 3, 17, "Show");
            ConfigurePeers(_cbxShowAvailableStorage, _btnManagePasskey, _btnEmergencyEject, null, null, _btnManagePasskey, _btnEmergencyEject);
            ConfigureFocus(_cbxShowAvailableStorage, "Show available storage when importing");
            Host.Children.Add(_cbxShowAvailableStorage);
            _cbxShowAvailableStorage.OnStateChange += new UIDECheckBox.StateChangeDelegate(delegate(UIDECheckBox sender, bool isChecked) {
                if (setup) return;
                Manager.Core.Config.DiscShowAvailableStorage = isChecked;
            });
            _cbxShowAvailableStorage.SetChecked(Manager.Core.Config.DiscShowAvailableStorage);
            
            _btnEmergencyEject.Name = "btnEmergencyEject";
            _btnEmergencyEject.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnEmergencyEject, 3, 19, "Eject All", null, null);
            // South is null because this is the last row, and next wraps to
            // _btnScanInterval_Decrease, closing the prev/next loop.
            ConfigurePeers(_btnEmergencyEject, _cbxShowAvailableStorage, null, null, null, _cbxShowAvailableStorage, _btnScanInterval_Decrease);
            ConfigureFocus(_btnEmergencyEject, "Eject all optical drives right now.");
            Host.Children.Add(_btnEmergencyEject);
            _btnEmergencyEject.OnClick += new UIDEButton.ClickDelegate(delegate() {
                // Each drive is ejected on its own, and any exception is swallowed, so one failing
                // drive does not stop the rest. The dialog is closed after the loop whether or not
                // any eject succeeded.
                foreach (DriveInfo driveInfo in OpticalDriveTool.GetRealOpticalDrives()) {
                    try {
                        OpticalDriveTool.Eject(driveInfo);
                    } catch { }
                }
                Helper.Close(false, null);
            });

            // The top-left arrow gets the initial focus, which also triggers its description text
            // if the focus helper raises OnFocusGained.
            FocusMgr.Set(_btnScanInterval_Decrease);

            // Shows TotalSeconds as a double, so a 15-second TimeSpan shows "15", while a value
            // with a fractional part would show decimals.
            _txtbScanInterval.Text = Manager.Core.Config.DiscScanInterval.TotalSeconds.ToString();
            _txtbDefaultTimeout.Text = Manager.Core.Config.DiscDefaultTimeout.TotalSeconds.ToString();
            _txtbTitleQueryTimeout.Text = Manager.Core.Config.DiscTitleQueryTimeout.TotalSeconds.ToString();

            // From here on, checkbox changes are written to Config.
            setup = false;

            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Null buttons are ignored. Otherwise the button is configured with its grid coordinates
        /// and images, registered under its Name in this control's name scope, and added to the
        /// focus manager. The trailing null goes to Configure as it stands.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (null == button) return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Same steps as ConfigureButton for a checkbox, without images.
        /// </summary>
        private void ConfigureCheckBox(UIDECheckBox button, int column, int row, string label)
        {
            if (null == button) return;
            button.Configure(column, row, label);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }
        
        /// <summary>
        /// Any peer may be null, meaning there is no neighbour in that direction.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (null == button) return;
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each control gets its own closure over message, so gaining focus replaces
        /// _txtbDescription with that control's text. Nothing restores the previous text.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (null == focusable) return;
            focusable.FocusHelper.OnFocusGained += new UIDEFocusHelper.FocusGainedDelegate(delegate(IUIDEFocusable sender) {
                _txtbDescription.Text = message;
            });
        }
        #endregion

        #region IUIDialog Implementation
		/// <summary>
		/// Sizes the dialog to 80% of the given height and 40% of the given width, with corners and
		/// border scaled from the height. For example, height 1000 and width 1600 give 800 by 640,
		/// a corner radius of 25 and a border of 10. NaN is tested with Equals because
		/// double.Equals treats NaN as equal to NaN, while == would not. Sizes of 50 or less are
		/// ignored.
		/// </summary>
		public void PerformLayout(double height, double width)
		{
            if (height.Equals(double.NaN)) return;
            if (width.Equals(double.NaN)) return;
            if (height <= 50) return;
            if (width <= 50) return;
            this.Height = height * 0.8;
            this.Width = width * 0.4;
            this._border.CornerRadius = new CornerRadius(height / 40.0d);
            this._border.BorderThickness = new Thickness(height / 100.0d);
            // The focus manager is laid out with the full outer size, not the reduced dialog size.
            this._focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
            // The shared dialog handling runs first. The scroll mapping below applies only if it
            // left the message unhandled and the direction is Down.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
			if (!actionReqMsg.Handled && PlayerActionDirection.Down == actionReqMsg.Direction) {
                // Only the six arrow buttons react, and each only to its own direction: left on a
                // Decrease button, right on an Increase button. Any other combination stays
                // unhandled here.
                if (this.FocusMgr.Focused == _btnScanInterval_Decrease && PlayerAction.Cursor_Scroll_Left == actionReqMsg.Action) {
                    DecreaseDiscScanInterval();
                    actionReqMsg.Handled = true;
                }
                if (this.FocusMgr.Focused == _btnScanInterval_Increase && PlayerAction.Cursor_Scroll_Right == actionReqMsg.Action) {
                    IncreaseDiscScanInterval();
                    actionReqMsg.Handled = true;
                }
                if (this.FocusMgr.Focused == _btnDefaultTimeout_Decrease && PlayerAction.Cursor_Scroll_Left == actionReqMsg.Action) {
                    DecreaseDefaultTimeoutInterval();
                    actionReqMsg.Handled = true;
                }
                if (this.FocusMgr.Focused == _btnDefaultTimeout_Increase && PlayerAction.Cursor_Scroll_Right == actionReqMsg.Action) {
                    IncreaseDefaultTimeoutInterval();
                    actionReqMsg.Handled = true;
                }
                if (this.FocusMgr.Focused == _btnTitleQueryTimeout_Decrease && PlayerAction.Cursor_Scroll_Left == actionReqMsg.Action) {
                    DecreaseTitleQueryTimeoutInterval();
                    actionReqMsg.Handled = true;
                }
                if (this.FocusMgr.Focused == _btnTitleQueryTimeout_Increase && PlayerAction.Cursor_Scroll_Right == actionReqMsg.Action) {
                    IncreaseTitleQueryTimeoutInterval();
                    actionReqMsg.Handled = true;
                }
            }
			// Called on every path, whether or not anything above handled the message.
			UIDialog.ConsumeAction(actionReqMsg);
		}
		#endregion

        #region UIDialog Implementation Properties
        /// <summary>
        /// Read-only; set once in the constructor.
        /// </summary>
        public UIDialogHelper Helper
        {
            get
            {
                return this._helper;
            }
        }

        /// <summary>
        /// The setter is private, so the manager can only be assigned by the constructor.
        /// </summary>
        public UIDialogManager Manager
        {
            get { return this._manager; }
            private set { this._manager = value; }
        }

        public UIDFocusManager FocusMgr
        {
            get { return this._focusMgr; }
        }

        #region Logging Implementation
        public LogMessageSource LogSource
        {
            get
            {
                return this._logSource;
            }
            set
            {
                this._logSource = value;
            }
        }

        /// <summary>
        /// Gets/sets the log filter to reduce the amount of messages logged.
        /// If a message is logged with a lower level, then it is discarded.
        /// </summary>
        public LogLevel LogFilter
        {
            get
            {
                return this._logFilter;
            }
            set
            {
                this._logFilter = value;
            }
        }

        /// <summary>
        /// Relies on the numeric order of LogLevel. With the default filter Warning, a call that
        /// uses the default Info level is dropped.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Info)
        {
            if (level < this._logFilter) return;
			Logger.GetInstance().Log(new LogMessage(
				this._logSource, message, level
			));
        }
        #endregion
        #endregion

        #region Event Handlers
        /// <summary>
        /// Ignores senders that are not a Configuration and events with no property name. Names are
        /// matched without regard to case, and only the control tied to the changed property is
        /// refreshed. DiscAutoDetect and DiscShowAvailableStorage are not handled, so the
        /// checkboxes do not follow changes made elsewhere.
        /// </summary>
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Configuration config = sender as Configuration;
            if (null == config) return;
            if (null == e || string.IsNullOrEmpty(e.PropertyName)) return;
            if (e.PropertyName.Equals("DiscDefaultAction", StringComparison.OrdinalIgnoreCase))
                _btnDefaultAction.Label = config.DiscDefaultAction.ToString();
            if (e.PropertyName.Equals("DiscScanInterval", StringComparison.OrdinalIgnoreCase))
                _txtbScanInterval.Text = config.DiscScanInterval.TotalSeconds.ToString();
            if (e.PropertyName.Equals("DiscDefaultTimeout", StringComparison.OrdinalIgnoreCase))
                _txtbDefaultTimeout.Text = config.DiscDefaultTimeout.TotalSeconds.ToString();
            if (e.PropertyName.Equals("DiscTitleQueryTimeout", StringComparison.OrdinalIgnoreCase))
                _txtbTitleQueryTimeout.Text = config.DiscTitleQueryTimeout.TotalSeconds.ToString();
        }

        /// <summary>
        /// Truncates the current value to whole seconds, subtracts one and enforces a floor of 5.
        /// For example, 12.7 s becomes 12 and then 11. At 5 the value goes to 4, is raised back to
        /// 5 and is still written.
        /// </summary>
        private void DecreaseDiscScanInterval()
        {
            int val = (int)Manager.Core.Config.DiscScanInterval.TotalSeconds;
            val--;
            if (val < 5) val = 5;
            Manager.Core.Config.DiscScanInterval = TimeSpan.FromSeconds(val);
        }

        /// <summary>
        /// Adds one second to the truncated value with a ceiling of 60, so 60 stays 60. Only the
        /// upper bound is enforced here, so a stored value below 5 rises by one without being
        /// lifted to the floor.
        /// </summary>
        private void IncreaseDiscScanInterval()
        {
            int val = (int)Manager.Core.Config.DiscScanInterval.TotalSeconds;
            val++;
            if (val > 60) val = 60;
            Manager.Core.Config.DiscScanInterval = TimeSpan.FromSeconds(val);
        }

        /// <summary>
        /// Lower bound 10. Only the floor is checked, so a stored value above 300, such as 400,
        /// becomes 399.
        /// </summary>
        private void DecreaseDefaultTimeoutInterval()
        {
            int val = (int)Manager.Core.Config.DiscDefaultTimeout.TotalSeconds;
            val--;
            if (val < 10) val = 10;
            Manager.Core.Config.DiscDefaultTimeout = TimeSpan.FromSeconds(val);
        }

        /// <summary>
        /// Upper bound 300. For example, 300 becomes 301 and is clamped back to 300.
        /// </summary>
        private void IncreaseDefaultTimeoutInterval()
        {
            int val = (int)Manager.Core.Config.DiscDefaultTimeout.TotalSeconds;
            val++;
            if (val > 300) val = 300;
            Manager.Core.Config.DiscDefaultTimeout = TimeSpan.FromSeconds(val);
        }

        /// <summary>
        /// Same 10-second floor as the default timeout.
        /// </summary>
        private void DecreaseTitleQueryTimeoutInterval()
        {
            int val = (int)Manager.Core.Config.DiscTitleQueryTimeout.TotalSeconds;
            val--;
            if (val < 10) val = 10;
            Manager.Core.Config.DiscTitleQueryTimeout = TimeSpan.FromSeconds(val);
        }

        /// <summary>
        /// Same 300-second ceiling as the default timeout, applied to the title query timeout.
        /// </summary>
        private void IncreaseTitleQueryTimeoutInterval()
        {
            int val = (int)Manager.Core.Config.DiscTitleQueryTimeout.TotalSeconds;
            val++;
            if (val > 300) val = 300;
            Manager.Core.Config.DiscTitleQueryTimeout = TimeSpan.FromSeconds(val);
        }
        #endregion
	}
}
