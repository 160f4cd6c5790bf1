using System;
using System.Windows;
using System.Windows.Controls;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UISystem;

using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.ParentalControl
{
    /// <summary>
    /// Interaction logic for UIDReinstateParentalRestriction.xaml
    /// </summary>
    public partial class UIDReinstateParentalRestriction : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UIDReinstateParentalRestriction(UIDialogManager manager)
        {
            // Must run before anything else, because _border, Host, _txtbExplanation and
            // _txtbDescription are created by the XAML and are null until it runs.
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null)
                throw new ArgumentNullException("manager");
            Manager = manager;

            // Configure our controls 
            _btnReinstate.Name = "btnReinstate";
            // Toggle mode; the click handler below closes the dialog either way.
            _btnReinstate.Mode = UIDEButton.ButtonMode.LabelSouth;
            // Placed at column 1, row 5 of the 5 x 7 Host grid, below the explanation text that
            // spans rows 1 to 3.
            ConfigureButton(_btnReinstate, 1, 5, "Reinstate Restriction");
            // Closes with success and no data. This single button is the only way to report
            // acceptance.
            _btnReinstate.OnClick += delegate() { Helper.Close(true); };

            // Define default focus 
            FocusMgr.Set(_btnReinstate);

            // Configure skin
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);

        }

        public delegate void PerformWhenAccepted();

        #region IUIDialog implementation

        /// <summary>
        /// Provides access to the behaviour of this dialog
        /// </summary>
        public UIDialogHelper Helper { get { return _helper; } }
        private UIDialogHelper _helper;

        /// <summary>
        /// Execute resizing of elements
        /// </summary>
        /// <param name="height"></param>
        /// <param name="width"></param>
        public void PerformLayout(double height, double width)
        {
            // Check whether window is ready and has been fully laid out 
            if (height.Equals(double.NaN)) return;
            // double.Equals returns true for NaN, unlike ==, so these checks catch an unmeasured
            // size. They return before anything is resized.
            if (width.Equals(double.NaN)) return;
            // A size of 50 or less is treated as a window that is not yet laid out, so the
            // previous layout is kept.
            if (height <= 50) return;
            if (width <= 50) return;

            this.Height = height * 0.4;
            this.Width = width * 0.4;
            // At a 1080 x 1920 screen the dialog is 432 x 768, with a corner radius of 27 and a
            // border thickness of 10.8. Everything here is scaled from the screen height, so the
            // border keeps its proportions on any resolution.
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            // The focus manager gets the full screen size, not the dialog's 40 percent.
            _focusMgr.PerformLayout(height, width);
        }

        #endregion

        #region User input processing 

        /// <summary>
        /// Process user input requests
        /// </summary>
        /// <param name="actionReqMsg">request to process</param>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // Shared dialog handling runs first. The text edit branch below only acts on input it
            // left unhandled.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

            // ENTER button on a text edit
            if (!actionReqMsg.Handled
                && actionReqMsg.Action == PlayerAction.Enter
                && actionReqMsg.Direction == PlayerActionDirection.Down
                && FocusMgr.Focused is UIDETextEdit
                )
            {
                UIDETextEdit edit = FocusMgr.Focused as UIDETextEdit;

                if (edit != null)
                {
                    // The on-screen keyboard copies the edit's masking, tab and filter settings,
                    // so typed input follows the same rules as the field itself.
                    UIDKeyboardFull keyboard = (UIDKeyboardFull)Manager.Open_Keyboard_Full("Enter the parental access password", edit.Text);

                    keyboard.InputField.WantTabs = edit.WantTabs;
                    keyboard.InputField.PasswordChar = edit.PasswordChar;
                    keyboard.InputField.FilterAction = edit.FilterAction;
                    keyboard.InputField.FilterKeypress = edit.FilterKeypress;
                    keyboard.InputField.Text = edit.Text;

                    // The text is written back only on a successful close that returns a string. A
                    // cancelled keyboard leaves the field unchanged.
                    keyboard.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                    {
                        if (success && data is string)
                            edit.Text = (string)data;
                    };
                }

            }

            // Runs on every path, so the request counts as consumed even when nothing above
            // handled it.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region Default properties implementation

        /// <summary>
        /// Manager for connecting core functions to dialog
        /// </summary>
        public UIDialogManager Manager { get { return _manager; } private set { _manager = value; } }
        private UIDialogManager _manager;

        /// <summary>
        /// The focus manager for the elements on this dialog.
        /// All elements to be managed should be added to it.
        /// </summary>
        public UIDFocusManager FocusMgr { get { return _focusMgr; } }
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        /// <summary>
        /// The source of log messages logged by this class
        /// </summary>
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "ReinstateParentalRestriction");

        /// <summary>
        /// Sets what is logged by this object (all log messages with a _logLevel equal or greater then this
        /// property will be logged)
        /// </summary>
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
        public LogLevel _logFilter = LogLevel.Debug;
        /// <summary>
        /// Convenience method for logging from within this class
        /// </summary>
        /// <param name="message">message to log</param>
        /// <param name="level">message logging level severity</param>
        protected void Log(string message, LogLevel level = LogLevel.Info)
        {
            // Messages below the filter are dropped. With the default of Debug, only levels below
            // Debug are skipped.
            if (level < _logFilter) return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion // Default properties implementation 

        #region Private helpers

        /// <summary>
        /// The reinstate button on this dialog
        /// </summary>
        private UIDEButton _btnReinstate = new UIDEButton();

        /// <summary>
        /// Configure a button 
        /// </summary>
        /// <param name="button">button to configure</param>
        /// <param name="column">row and column to place button at</param>
        /// <param name="label">label to give button</param>
        /// <param name="enabledUri">uri of enabled 'inactive image' </param>
        /// <param name="disabledUri">uri of disabled 'inactive image' </param>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri = null, Uri disabledUri = null)
        {
            // A null button is ignored rather than added to the grid or the focus manager.
            if (button == null) return;

            button.Configure(column, row, label, enabledUri, disabledUri, null);
            // The button's Name must be set before this call, because that name is what gets
            // registered in this dialog's name scope.
            button.RegisterName(button.Name, this);

            Host.Children.Add(button);
            // Only buttons added here take part in focus navigation and layout through FocusMgr.
            FocusMgr.Add(button);
        }

        /// <summary>
        /// This helper method sets the peers for our elements on the UI
        /// </summary>
        /// <param name="button">button whose peers are to be configured</param>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south,
            IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next
            )
        {
            if (button == null) return;

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Helper method to store information that the TextBlock displays
        /// when a button recieves focus (shows additional information to user what button is).
        /// </summary>
        /// <param name="focusable">element to configure focus gained/lost methods for</param>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null) return;

            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                // The description row keeps the last focused element's message, because focus loss
                // does not clear it.
                _txtbDescription.Text = message;
            };
            focusable.FocusHelper.OnFocusLost += delegate(IUIDEFocusable sender)
            {
            };
        }

        #endregion

        /// <summary>
        /// Handle the size changed event of a TextBlock to perform dynamic adjusting of Text size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes resize the font. The font size is derived from the text block's
            // own height, so it follows the rows it spans.
            if (e.HeightChanged)
                _txtbExplanation.FontSize = UITools.CalculateFontSize(e.NewSize.Height, 3);
        }
    }
}
