/*
 * Shows a small dialog that asks for the parental password and checks it against the password
 * stored in the core configuration. The constructor builds both controls in code, adds them to the
 * Host panel and the focus manager, links them as focus peers, and attaches the Apply logic. Apply
 * either runs the caller's callback and closes the dialog with success, or closes it with failure.
 * When Enter is pressed on the text box, PerformAction opens the full on-screen keyboard, and the
 * keyboard's result is copied back into the text box.
 */
namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.ParentalControl
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Alvotor.Logging;
    using EltaTo.AMS.Landarex.Control;
    using EltaTo.AMS.PelvaVia;
    using EltaTo.AMS.Landarex.UIDialogSystem;
    using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
    using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
    using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
    using EltaTo.AMS.ClientTools.Resources;
    using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
    using EltaTo.AMS.ClientTools.Resources.Graphics;

    /// <summary>Interaction logic for UIDEnterParentalPassword.xaml</summary>
    public partial class UIDEnterParentalPassword : UserControl, IUIDialog, IActionPerformer
    {
        #region object/instance fields

        private UIDialogHelper _helper;
        private UIDialogManager _manager;
        /// <summary>
        /// Holds both controls once ConfigureButton and ConfigureTextBox have added them, and
        /// starts focused on the password box.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private UIDETextEdit _txtPassword = new UIDETextEdit();
        private UIDEButton _buttonApply = new UIDEButton();
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "EnterParentalPassword");
        /// <summary>
        /// Public field that the LogFilter property also exposes; Log compares each message level
        /// against it.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Informational;

        #endregion
        #region constructors/destructor/finalizer

        /// <summary>Initializes a new instance of the UIDEnterParentalPassword instance.</summary>
        public UIDEnterParentalPassword(UIDialogManager manager, PerformWhenAccepted performWhenAccepted)
            : base()
        {
            //require
            if (manager == null)
                throw new ArgumentNullException("manager");

            //initialize
            this.InitializeComponent();

            //setup instance
            _helper = new UIDialogHelper(this);
            // Stored so that PerformAction can open the keyboard later; the constructor's own
            // closures use the manager parameter directly.
            this.Manager = manager;

            //setup password text box
            _txtPassword.Name = "txtPassword";
            _txtPassword.PasswordChar = '*';
            _txtPassword.OnTextChanged += delegate(UIDETextEdit sender, string textchanged)
            {
                // Keeps Apply disabled while the box is empty, matching the disabled state set
                // below, so a click normally only arrives with some text entered.
                _buttonApply.FocusHelper.Enabled = !string.IsNullOrEmpty(_txtPassword.Text);
            };
            // The text box is at column 3 and the button at column 5 of row 3, so the two controls
            // sit on the same row.
            this.ConfigureTextBox(_txtPassword, 3, 3, "");
            // The arguments run north, south, east, west, previous, next, so every sideways or tab
            // move from the text box leads to the button, and the vertical peers are null.
            this.ConfigurePeers(_txtPassword, null, null, _buttonApply, _buttonApply, _buttonApply, _buttonApply);
            this.ConfigureFocus(_txtPassword, "Enter the password for parental access.");

            //setup apply button
            _buttonApply.Name = "btnApply";
            _buttonApply.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _buttonApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            this.ConfigureButton(_buttonApply, 5, 3, "Apply", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            this.ConfigurePeers(_buttonApply, null, null, _txtPassword, _txtPassword, _txtPassword, _txtPassword);
            this.ConfigureFocus(_buttonApply, "Apply the password now");
            _buttonApply.FocusHelper.Enabled = false;
            _buttonApply.OnClick += delegate
            {
                // Empty configured password: any entry is accepted. Empty entry: the dialog closes
                // with failure and no warning. Otherwise string.Equals compares ordinally and
                // case-sensitively. For example, with a stored "1234", entering "1234" runs the
                // callback and closes with true, while "1243" shows a warning and closes with
                // false.
                string parent_pass = manager.Core.Config.ParentalPassword;
                string entered_pass = _txtPassword.Text;
                if (string.IsNullOrEmpty(parent_pass))
                {
                    // The callback runs before Close, so it happens while the dialog is still
                    // open.
                    if (performWhenAccepted != null)
                        performWhenAccepted();
                    Helper.Close(true, null);
                    return;
                }
                else if (string.IsNullOrEmpty(entered_pass))
                {
                    Helper.Close(false, null);
                    return;
                }
                else if (parent_pass.Equals(entered_pass))
                {
                    if (performWhenAccepted != null)
                        performWhenAccepted();
                    Helper.Close(true, null);
                    return;
                }
                else
                {
                    // The warning is shown by the overlay manager, and this dialog then closes, so
                    // the user has to reopen it to try again.
                    manager.Core.OverlayManager.Show_Warning("Password invalid", null);
                    Helper.Close(false, null);
                    return;
                }
            };

            //setup focus manager
            _focusMgr.Set(_txtPassword);

            //setup background
            manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        #endregion
        #region overridable instance methods

        /// <summary>Configure new buttons</summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            //check
            if (button == null)
                return;

            //configure UI
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            this.Host.Children.Add(button);

            //register focus
            _focusMgr.Add(button);
        }

        /// <summary>Configure new text boxes</summary>
        private void ConfigureTextBox(UIDETextEdit textbox, int column, int row, string text)
        {
            //check
            if (textbox == null)
                return;

            //configure UI
            textbox.Configure(column, row, text);
            textbox.RegisterName(textbox.Name, this);
            this.Host.Children.Add(textbox);

            //register focus
            _focusMgr.Add(textbox);
        }

        /// <summary>Setup focus peers</summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            //check
            if (button == null)
                return;

            // Passes the peers in the order north, south, east, west, previous, next; callers must
            // keep that order.
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            //check
            if (focusable == null)
                return;

            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                // Each focused control writes its own hint into the shared description text block,
                // so the text always describes the most recently focused control.
                _txtbDescription.Text = message;
            };
            focusable.FocusHelper.OnFocusLost += delegate(IUIDEFocusable sender)
            {
            };
        }

        #endregion
        #region overridden instance methods

        /// <summary>
        /// Updates the layout.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            //require
            if (height.Equals(double.NaN))
                return;
            if (width.Equals(double.NaN))
                return;
            // Sizes of 50 or less are ignored, and the previous layout stays in place.
            if (height <= 50)
                return;
            if (width <= 50)
                return;

            //layout
            this.Height = height * 0.25;
            // Everything scales from the given size: a height of 800 and a width of 1200 give a
            // dialog of 200 by 420, a corner radius of 20 and a border of 8.
            this.Width = width * 0.35;
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);
            _focusMgr.PerformLayout(height, width);
        }

        #endregion
        #region IUIDialog

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The shared handler goes first; the keyboard only opens if it left the message
            // unhandled, the action is Enter on its Down direction, and the text box has focus.
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
            if (!actionReqMsg.Handled &&
                actionReqMsg.Action == PlayerAction.Enter &&
                actionReqMsg.Direction == PlayerActionDirection.Down &&
                _focusMgr.Focused is UIDETextEdit)
            {
                var edit = this._focusMgr.Focused as UIDETextEdit;
                if (edit != null)
                {
                    UIDKeyboardFull keyboard =
                        (UIDKeyboardFull)Manager.Open_Keyboard_Full("Enter the parental access password", edit.Text, null);
                    //copy config
                    keyboard.InputField.WantTabs = edit.WantTabs;
                    // The keyboard's input field gets the same masking and filters, so the
                    // password stays hidden and limited to the same keys there too.
                    keyboard.InputField.PasswordChar = edit.PasswordChar;
                    keyboard.InputField.FilterAction = edit.FilterAction;
                    keyboard.InputField.FilterKeypress = edit.FilterKeypress;
                    keyboard.InputField.Text = edit.Text;
                    //handle result
                    keyboard.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                    {
                        // The text box is only overwritten when the keyboard closes with success
                        // and returns a string; cancelling leaves the old text.
                        if (success && data is string)
                            edit.Text = (string) data;
                    };
                }
            }
            // Runs on every path, so the action is consumed whether or not this dialog used it.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion
        #region logging

        /// <summary>
        /// Messages whose level is below the current filter are dropped before the shared Logger
        /// instance is asked for.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Debug)
        {
            //check filtration
            if (level < _logFilter)
                return;
            Logger logger = Logger.GetInstance();
            logger.Log(new LogMessage(_logSource, message, level));
        }

        #endregion

        public UIDialogManager Manager
        {
            get { return _manager; }
            // Private setter: the manager is assigned once in the constructor and cannot be
            // replaced from outside.
            private set { _manager = value; }
        }

        #region properties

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

        #endregion
        #region delegates

        /// <summary>
        /// Parameterless callback that the constructor receives; it runs only when the password is
        /// accepted, and it may be null.
        /// </summary>
        public delegate void PerformWhenAccepted();

        #endregion
    }
}
