using System;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc
{
    /// <summary>
    ///     Class used to handle the UI for the "Passkey Version URL"
    ///     
    ///     This URL is used to check for (new) version of Passkey library
    ///     This is a system-wide settings.
    /// </summary>
    public partial class UIDSetupDiscPasskeyVersionUrl : UserControl, IUIDialog
    {
        #region Properties

        /// <summary>
        ///     Get the Helper function
        /// </summary>
        public UIDialogHelper Helper { get { return (_helper); } }

        #endregion
        #region Properties

        /// <summary>
        ///     Perform layout computations
        ///     
        ///     Used to scale the primitive so that it fills the whole screen (screen
        ///     can be portrait or landscape)
        /// </summary>
        /// <param name="height">Height of the screen</param>
        /// <param name="width">Width of the screen</param>
        public void PerformLayout(double height, double width)
        { // Check for bad height/width
            // Double.Equals treats NaN as equal to NaN, unlike ==, so these checks do catch an
            // unmeasured size and keep the previous layout.
            if (height.Equals(Double.NaN)) { return; }
            if (width.Equals(Double.NaN)) { return; }
            // Sanity check the height/width
            if (height <= 50) { return; }
            // A height or width of 50 or less is ignored and the dialog keeps its previous size,
            // which avoids collapsing it during transient layout passes.
            if (width <= 50) { return; }
            // Compute the height/width of the dialog
            Height = height * 0.4;
            // Dialog sizes come from the screen, e.g. 1080 x 1920 gives Height 432 and Width 1152.
            // The radius is then 27 and the border 10.8, both scaled from the screen height.
            Width = width * 0.6;

            // Adjust the border radius
            _border.CornerRadius = new CornerRadius(height / 40);
            // Adjust the border thickness
            _border.BorderThickness = new Thickness(height / 100);

            // Let the focus manager do it's own thing
            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        ///     Perform an action. The dialogs handles all actions that can be handled
        ///     locally and returns
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            #region Boilerplate code

            // Perform the action (action can be "handled" by the baseclass)
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

            #endregion
            // Handle direction down for an textbox/edit box, unless already "handled"
            if ((!actionReqMsg.Handled) && (actionReqMsg.Action == PlayerAction.Enter))
            { // Only down is valid
                if (actionReqMsg.Direction == PlayerActionDirection.Down)
                {
                    // Only a focused text edit opens the keyboard. A Down action on the buttons is
                    // consumed with no further effect.
                    if ((FocusMgr.Focused) is UIDETextEdit)
                    {
                        UIDETextEdit edit = (FocusMgr.Focused as UIDETextEdit);
                        // After the type check above this cast cannot yield null. The check only
                        // guards the captured reference used by the closing handler.
                        if (edit != null)
                        { // Bring up the on-screen keyboard
                            // The keyboard is seeded with the current text, so the user edits the
                            // existing URL rather than starting empty.
                            var keyboard = (Manager.Open_Keyboard_Full("Enter the version URL for Passkey", edit.Text) as UIDKeyboardFull);
                            // Copy rest of the attributes
                            keyboard.InputField.WantTabs = edit.WantTabs;
                            // The password character and filters are copied so the keyboard
                            // enforces the same input rules as the text box, including the URL
                            // keypress filter.
                            keyboard.InputField.PasswordChar = edit.PasswordChar;
                            keyboard.InputField.FilterAction = edit.FilterAction;
                            keyboard.InputField.FilterKeypress = edit.FilterKeypress;
                            // The text is assigned again after the filters are copied.
                            keyboard.InputField.Text = edit.Text;
                            keyboard.Helper.OnClosed += delegate(IUIDialog sender, Boolean success, Object data)
                                {
                                    // Cancelling, or a result that is not a string, leaves the
                                    // text box unchanged. Even on OK the value is only shown here
                                    // and is not saved until Apply is clicked.
                                    if ((success) && (data is String))
                                    { // User clicked on 'OK' and entered a new URL
                                        edit.Text = (String)(data);
                                    }
                                };
                        }
                    }
                }
            }

            // Action is consumed
            UIDialog.ConsumeAction(actionReqMsg);
        }

        /// <summary>
        ///     The dialog manager that owns this user control
        /// </summary>
        public UIDialogManager Manager
        {
            get { return (_manager); }
            private set { _manager = value; }
        }

        /// <summary>
        ///     Get the Focus Manager
        /// </summary>
        public UIDFocusManager FocusMgr { get { return (_focusMgr); } }

        /// <summary>
        ///     LogMessageSource instance used to log to a sub-folder instead of logging to
        ///     the "AMS" root
        /// </summary>
        public LogMessageSource LogSource
        {
            // The log source can be replaced to send this dialog's messages to another sub-folder.
            // By default they go under AMS/Landarex, Setup/Disc/Passkey/VersionUrl.
            get { return (_logSource); }
            set { _logSource = value; }
        }

        /// <summary>
        ///     Stores the filter that controls what messages to log
        /// </summary>
        public LogLevel LogFilter
        {
            get { return (_logFilter); }
            set { _logFilter = value; }
        }

        /// <summary>
        ///     Helper function used to log a message, with a severity
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="level">Severity of message</param>
        protected void Log(String message, LogLevel level = LogLevel.INFORMATIONAL)
        { // Check against filter
            // Messages below the filter level are dropped. With the initial REMARK filter,
            // anything less severe than REMARK is not logged.
            if (level < _logFilter) { return; }
            // Add to log
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion
        #region Data Members

        // Store the dialog helper
        private UIDialogHelper _helper;
        // Store the dialog manager
        private UIDialogManager _manager;
        // Focus manager
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        // All the widgets
        private UIDETextEdit _txtVersionUrl = new UIDETextEdit();
        /// <summary>
        /// The widgets are created when the fields are initialised, so the constructor can name
        /// _btnApply and _btnDefault as peers before their own setup has run.
        /// </summary>
        private UIDEButton _btnApply = new UIDEButton();
        private UIDEButton _btnDefault = new UIDEButton();

        // Stores the location of the LOG message source
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", 
            "Setup/Disc/Passkey/VersionUrl");
        // Stores the filter that controls what messages to log
        public LogLevel _logFilter = LogLevel.REMARK;

        #endregion
        #region Construction / Destruction

        /// <summary>
        ///     Set-up the dialog
        /// </summary>
        /// <param name="manager">The dialog manager that creates this user control</param>
        public UIDSetupDiscPasskeyVersionUrl(UIDialogManager manager)
        {
            // This must run first. _border, Host and _txtbDescription come from the XAML and are
            // used by the Configure helpers and the skin call below.
            InitializeComponent();

            // Set up the helper
            _helper = new UIDialogHelper(this);

            // Check that manager is valid
            if (manager == null) { throw new ArgumentNullException("manager"); }
            // Save the manager
            Manager = manager;

            #region Setup widgets

            // Setup the version URL
            _txtVersionUrl.Name = "btnNiceName";
            _txtVersionUrl.FilterKeypress = new UIDETextEdit.UIDETextEditFilter(UIDETextEditFilterUrl.ProcessKeypress);
            // The box starts with the value currently in the configuration. Edits stay local to
            // the dialog until Apply writes them back.
            ConfigureTextBox( this._txtVersionUrl, column: 1, row: 3, text: Manager.Core.Config.PasskeyVersionUrl);
            // It spans grid columns 1 to 3, the full width between the 5% margins.
            _txtVersionUrl.SetValue(Grid.ColumnSpanProperty, 3);
            // Prev and next form a cycle: text box, Default, Apply, then back to the text box.
            // North/south link the text box with Apply only, so Default is reached from the text
            // box by next, not by south.
            ConfigurePeers(north: null, button: _txtVersionUrl, south: _btnApply,
                            east: null, west: null, prev: _btnApply, next: _btnDefault);
            ConfigureFocus(this._txtVersionUrl, "Specify the Internet URL for the Passkey version information");

            // Setup the default value button
            _btnDefault.Name = "btnDefault";
            // TEXTUAL_ICON shows the label together with the icon supplied below. The disabled
            // icon is used when the button is not enabled.
            _btnDefault.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton( this._btnDefault, column: 1, row: 5, label: "Default",
                enabledUri: ResourceTool.GetURI(IconIDs.ICON_256_AGT_RELOAD),
                disabledUri: ResourceTool.GetURI(IconIDs.ICON_256_AGT_RELOAD_DISABLED));
            this._btnDefault.HorizontalAlignment = HorizontalAlignment.Center;
            // Setup peers
            ConfigurePeers(north: this._txtVersionUrl, button: this._btnDefault,
                            south:  null, east: this._btnApply, west: null,
                            prev: this._txtVersionUrl, next: this._btnApply);
            // The hint text is wired per widget. ConfigureFocus captures the message in a closure,
            // so each widget keeps its own text.
            ConfigureFocus(this._btnDefault, "Restore the \"default\" URL for checking for updates of Passkey");
            this._btnDefault.OnClick += delegate()
            {
                // This only replaces the text shown. The configuration keeps its old value unless
                // Apply is clicked afterwards.
                _txtVersionUrl.Text = "http://www.dvdfab.cn/update_check_dvdfab_passkey.ini";
            };

            // Setup the "Apply" button
            _btnApply.Name = "btnApply";
            _btnApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(this._btnApply, column: 3, row: 5, label: "Apply",
                enabledUri: ResourceTool.GetURI(IconIDs.ICON_256_APPLY),
                disabledUri: ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            this._btnApply.HorizontalAlignment = HorizontalAlignment.Center;
            // Setup peers
            ConfigurePeers(north: this._txtVersionUrl, button: this._btnApply,
                            south:  null, east: null, west: this._btnDefault,
                            prev: this._btnDefault, next: this._txtVersionUrl);
            ConfigureFocus(this._btnApply, "Apply the URL for checking for updates of Passkey");
            this._btnApply.OnClick += delegate()
            {
                // The text is stored exactly as entered. The dialog then closes reporting success
                // to whoever subscribed to OnClosed.
                Manager.Core.Config.PasskeyVersionUrl = _txtVersionUrl.Text;
                // Closing happens only after the configuration is updated, so listeners see the
                // new value.
                Helper.Close(true);
            };

            #endregion
            // Set focus
            FocusMgr.Set(this._txtVersionUrl);

            // Apply a skin-specific background
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        #endregion
        #region Private Helper Functions

        /// <summary>
        ///     Helper function, used to configure a textbox
        /// </summary>
        /// <param name="textbox">Textbox to configure</param>
        /// <param name="column">Column where the textbox should be placed</param>
        /// <param name="row">Row where the textbox should be placed</param>
        /// <param name="text">Text to display in the textbox</param>
        private void ConfigureTextBox(UIDETextEdit textbox, Int32 column, Int32 row, String text)
        {
            // Check that textbox is valid
            if (textbox == null) { return; }

            // Set everything up
            textbox.Configure(column, row, text);
            // Register the textbox
            textbox.RegisterName(textbox.Name, this);

            // Place the textbox in the grid
            Host.Children.Add(textbox);
            // Add it to the focus manager
            FocusMgr.Add(textbox);
        }

        /// <summary>
        ///     Helper function, used to configure a button
        /// </summary>
        /// <param name="button">Button to configure</param>
        /// <param name="column">Column where the button should be placed</param>
        /// <param name="row">Row where the button should be placed</param>
        /// <param name="label">Label for the button</param>
        /// <param name="enabledUri">Enabled version of the button</param>
        /// <param name="disabledUri">Disabled version of the button</param>
        private void ConfigureButton(UIDEButton button, Int32 column, Int32 row, String label,
            Uri enabledUri, Uri disabledUri)
        {
            // Check that button is valid
            if (button == null) { return; }

            // Set everything up
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            // Register the widget
            button.RegisterName(button.Name, this);

            // Place the button in the grid
            Host.Children.Add(button);
            // Add it to the focus manager
            FocusMgr.Add(button);
        }

        /// <summary>
        ///     Helper function, used to configure the focus
        /// </summary>
        /// <param name="focusable">Widget that will receive the focus</param>
        /// <param name="message">Message to display when widget gains focus</param>
        private void ConfigureFocus(IUIDEFocusable focusable, String message)
        {
            // Check that widget is valid
            if (focusable == null) { return; }

            // Configure focus gain
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                // The description area in grid row 7 shows the hint of whichever widget has focus.
                // Losing focus does not clear it; the next widget's hint replaces it.
                _txtbDescription.Text = message;
            };
            // Configure focus lost
            focusable.FocusHelper.OnFocusLost += delegate(IUIDEFocusable sender)
            {
            };
        }

        /// <summary>
        ///     Configure the peers of a focusable widget
        /// </summary>
        /// <param name="button">Focusable widget to set-up</param>
        /// <param name="north">Peer to north</param>
        /// <param name="south">Peer to south</param>
        /// <param name="east">Peer to east</param>
        /// <param name="west">Peer to west</param>
        /// <param name="prev">Previous peer if current peer cannot be reached</param>
        /// <param name="next">Next peer if current peer cannot be reached</param>
        private void ConfigurePeers(IUIDEFocusable button,
                                    IUIDEFocusable north, IUIDEFocusable south,
                                    IUIDEFocusable east, IUIDEFocusable west,
                                    IUIDEFocusable prev, IUIDEFocusable next)
        {
            // Check that button is valid
            if (button == null) { return; }

            // Configure
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        #endregion
    }
}
