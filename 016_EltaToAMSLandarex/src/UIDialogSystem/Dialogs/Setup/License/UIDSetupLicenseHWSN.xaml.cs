/*
 * Lets the user enter a hardware serial number and send it to a license agent service. The
 * constructor places one text edit and one Apply button on the host, makes each the other's focus
 * peer, and shows a description line whenever either gains focus. PerformAction hands input to the
 * shared dialog handler first; if Enter is pressed down on the focused text edit and nothing
 * handled it, a number keyboard opens and its result is copied back into the field. Apply sends
 * the text, shows a notice and closes the dialog as successful.
 */
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.ClientTools.License;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.License
{
    public partial class UIDSetupLicenseHWSN : UserControl, IUIDialog, IActionPerformer
    {
        #region Members

        private UIDialogHelper _helper;
        private UIDialogManager _manager;

        #region Focus related

        /// <summary>
        /// Shared by both controls: the Configure helpers add each control to it, the constructor
        /// sets the first focus, and PerformLayout forwards the window size to it.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        private UIDETextEdit _txtHwSerialNo = new UIDETextEdit();
        private UIDEButton _btnApply = new UIDEButton();

        #endregion

        #region Logging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/License/HWSN");
        /// <summary>
        /// Log drops any message whose level compares below this value; it is reachable both as
        /// this public field and through LogFilter.
        /// </summary>
        public LogLevel _logFilter = LogLevel.INFORMATION;

        #endregion

        #endregion

        #region Constructor

        public UIDSetupLicenseHWSN(UIDialogManager manager)
        {
            #region Initialization

            this.InitializeComponent();

            // The helper is created before the manager check, so it exists even when the
            // constructor then throws.
            _helper = new UIDialogHelper(this as IUIDialog);

            // The click handler, skin call and keyboard all reach the core through Manager, so a
            // null manager is rejected here.
            if (manager == null) { throw new ArgumentNullException("manager"); }
            this.Manager = manager;

            #endregion

            #region COMPONENTS
            
            // RegisterName in ConfigureTextEdit uses this name, and WPF rejects a duplicate name
            // in the same namescope, so it must differ from the button's.
            _txtHwSerialNo.Name = "txtPassword";
            this.ConfigureTextEdit(_txtHwSerialNo, 3, 3,
                String.Empty);
            // East, west, prev and next all point to the button, so any horizontal or tab move
            // toggles between the two controls; north and south lead nowhere.
            this.ConfigurePeers(_txtHwSerialNo,
                north: null, south: null, east: _btnApply, west: _btnApply, prev: _btnApply, next: _btnApply);
            this.ConfigureFocus(_txtHwSerialNo,
                message: "Enter the serial number as found on the back or bottom of your device.");


            _btnApply.Name = "btnApply";
            _btnApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            this.ConfigureButton(_btnApply, 5, 3, "Apply",
                ResourceTool.GetURI(IconIDs.ICON_256_APPLY),
                ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            this.ConfigurePeers(_btnApply,
                north: null, south: null, east: _txtHwSerialNo, west: _txtHwSerialNo,
                prev: _txtHwSerialNo, next: _txtHwSerialNo);
            this.ConfigureFocus(_btnApply,
                message: "Apply the serial number.");
            // Whitespace-only text is ignored and the dialog stays open. Otherwise a new agent is
            // made for each click, the serial number is sent, a notice is shown, and the dialog
            // closes with success and no data.
            _btnApply.OnClick += new UIDEButton.ClickDelegate(delegate()
            {
                if (String.IsNullOrWhiteSpace(_txtHwSerialNo.Text)) { return; }

                LicenseAgentAgent agent = new LicenseAgentAgent(NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF);

                agent.SetHwSerialNo(_txtHwSerialNo.Text, true);
                
                Manager.Core.OverlayManager.Show_UserNotice2(null,
                    "Serial number change requested",
                    "This may take some time, please be patient.");
                this.Helper.Close(success: true, data: null);
            });
            #endregion

            // Runs after both controls are in the focus manager, so the text edit can take the
            // first focus.
            this.FocusMgr.Set(_txtHwSerialNo);

            Manager.Core.SkinManager.ApplyBackground(this._border, UISkinStyle.Dialog);
        }

        /// <summary>
        /// Order per control: set grid position and text, register the name, add it to Host, then
        /// to the focus manager. A null control is skipped silently.
        /// </summary>
        private void ConfigureTextEdit(UIDETextEdit textedit,
            int column, int row, string text)
        {
            if (textedit == null) { return; }
            textedit.Configure(column, row, text);
            textedit.RegisterName(textedit.Name, this);
            this.Host.Children.Add(textedit);
            this.FocusMgr.Add(textedit);
        }

        private void ConfigureButton(UIDEButton button,
            int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null) { return; }
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            this.Host.Children.Add(button);
            this.FocusMgr.Add(button);
        }

        private void ConfigurePeers(IUIDEFocusable button,
            IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west,
            IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null) { return; }
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        private void ConfigureFocus(IUIDEFocusable focusable, String message)
        {
            if (focusable == null) { return; }
            // The delegate captures message, so each control writes its own text into the
            // description box whenever it gains focus.
            focusable.FocusHelper.OnFocusGained += new UIDEFocusHelper.FocusGainedDelegate(
                delegate(IUIDEFocusable sender)
                {
                    _txtbDescription.Text = message;
                });
        }

        #endregion

        #region Context

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// NaN or sizes of 50 or less leave the layout unchanged. Example: height 800 and width
        /// 1000 give a 320 by 600 dialog, corner radius 20 and border thickness 8. The focus
        /// manager gets the full size, not the dialog's.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(Double.NaN)) { return; }
            if (width.Equals(Double.NaN)) { return; }
            if (height <= 50.0d) { return; }
            if (width <= 50.0d) { return; }

            this.Height = height * 0.40d;
            this.Width = width * 0.60d;

            _border.CornerRadius = new CornerRadius(height / 40.0d);
            _border.BorderThickness = new Thickness(height / 100.0d);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // Shared handling runs first; the keyboard branch below only acts if that left the
            // message unhandled.
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);

            // Quick push OK to edit textfields
            if (!actionReqMsg.Handled &&
    actionReqMsg.Action == PlayerAction.Enter &&
    actionReqMsg.Direction == PlayerActionDirection.Down &&
    this.FocusMgr.Focused is UIDETextEdit)
            {
                UIDETextEdit edit = this.FocusMgr.Focused as UIDETextEdit;
                if (edit != null)
                {
                    // The keyboard takes the same tab, password and filter settings as the field,
                    // so typed input follows the field's rules.
                    UIDKeyboardNumber keyboard
                        = this.Manager.Open_Keyboard_Number("Enter the serial number", edit.Text) as UIDKeyboardNumber;

                    keyboard.InputField.WantTabs = edit.WantTabs;
                    keyboard.InputField.PasswordChar = edit.PasswordChar;
                    keyboard.InputField.FilterAction = edit.FilterAction;
                    keyboard.InputField.FilterKeypress = edit.FilterKeypress;

                    keyboard.InputField.Text = edit.Text;

                    keyboard.Helper.OnClosed += new ClosedDelegate(
                delegate(IUIDialog sender, bool success, object data)
                {
                    // The field changes only when the keyboard closes with success and returns a
                    // string; a cancelled keyboard leaves the text as it was.
                    if (success)
                    {
                        if (data is String) { edit.Text = (String)data; }
                    }
                });
                }

            } // Quick push OK to edit textfields

            // Runs after both the shared handling and the Enter branch.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region Manager

        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        #endregion

        #region Logging

        public LogMessageSource LogSource
        {
            get { return this._logSource; }
            set { this._logSource = value; }
        }

        public LogLevel LogFilter
        {
            get { return this._logFilter; }
            set { this._logFilter = value; }
        }

        protected void Log(String message, LogLevel level = LogLevel.DEBUG)
        {
            // Messages default to DEBUG, so they appear only when the filter allows that level.
            if (level < _logFilter) { return; }
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion
    }
}
