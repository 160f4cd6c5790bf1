/*
 * Shows an on-screen numeric keypad whose keys send digit, period and backspace key presses to a
 * text field. The Apply button, or Enter pressed on the field, closes the dialog with success and
 * the typed text. The constructor builds the grid, registers each element with a focus manager,
 * and sets its north, south, east, west, previous and next neighbours so focus can move between
 * elements. Incoming actions go through PerformAction, which defers to the shared UIDialog
 * handling first. An optional countdown closes the dialog without success unless a handled action
 * cancels it.
 */
using Alvotor.Logging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard
{
    public partial class UIDKeyboardNumber : UserControl, IUIDialog, IActionPerformer
    {
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Keyboard/Numeric");
        /// <summary>
        /// Log drops any message whose level is below this filter, so with Info only Info and
        /// higher are written.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;

        #region Constructors

        /// <summary>
        /// autoClose is truncated to whole seconds. Anything under one second, including zero or a
        /// negative span, leaves the timer stopped and the dialog open until it is closed another
        /// way.
        /// </summary>
        public UIDKeyboardNumber(string caption, string input, TimeSpan autoClose)
        {
            // Runs first so that the markup-defined elements used below, such as the caption,
            // border, auto-close label and host panel, exist before they are used.
            this.InitializeComponent();

            // The helper is created before the timer handlers, which call Helper.Close and
            // subscribe to Helper.OnClosing.
            _helper = new UIDialogHelper(this);

            _secondsToAutoClose = (int)autoClose.TotalSeconds;
            _autoCloseTimer.Interval = TimeSpan.FromSeconds(1);
            // Each one-second tick decrements the count and updates the label. With 3 seconds, for
            // example, the label shows 2, then 1; on the third tick the count reaches 0, the timer
            // stops, and the dialog closes with success false and no data.
            _autoCloseTimer.Tick += (sender, args) =>
            {
                _secondsToAutoClose--;
                _lblAutoClose.Text = String.Format("Auto-close in {0} seconds.", _secondsToAutoClose);
                if (_secondsToAutoClose <= 0)
                {
                    _autoCloseTimer.Stop();
                    _lblAutoClose.Text = "Auto-closing...";
                    this.Helper.Close(false, null);
                }
            };
            if (_secondsToAutoClose > 0)
                _autoCloseTimer.Start();

            // Stops the countdown when the helper raises OnClosing, so later ticks do not call
            // Close on a dialog that is already closing.
            this.Helper.OnClosing += (sender, success, data) =>
            {
                _autoCloseTimer.Stop();
            };

            _txtbCaption.Text = caption;
            // Dark grey background shared by the digit, period and backspace buttons; Apply keeps
            // its own look.
            System.Windows.Media.Brush br = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(48, 48, 48));
            int frow;

            // Elements sit on odd grid columns 1 to 9 and odd rows 3 to 9. The input row spans
            // nine columns to cover all five key columns.
            frow = 3;
            _txtInput.Name = "txtInput";
            ConfigureTextEdit(_txtInput, 1, frow, "");
            // Peers are given in the order north, south, east, west, previous, next. From the
            // input field, south, east and next go to 1, while west and previous go to Apply.
            ConfigurePeers(_txtInput, null, _btn1, _btn1, _btnApply, _btnApply, _btn1);
            _txtInput.SetValue(Grid.ColumnSpanProperty, 9);

            frow = 5;
            // The Name is set before configuring because ConfigureButton registers the element
            // under that name, and WPF requires each name to be unique within its name scope.
            _btn1.Name = "btn1";
            _btn1.Border.Background = br;
            ConfigureButton(_btn1, 1, frow, "1", null, null);
            // East and west wrap within a row: east of 5 is 1 and west of 1 is 5. Previous and
            // next run through the keys in order, so next of 5 is 6.
            ConfigurePeers(_btn1, _txtInput, _btn6, _btn2, _btn5, _txtInput, _btn2);
            _btn1.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn1.OnClick += () =>
            {
                // Each key sends the matching key press to the text field as if it were typed, so
                // the field's own PerformAction does the editing.
                _txtInput.PerformAction(new ActionRequestMessage(Key.D1, false, PlayerActionSource.Keyboard));
            };

            _btn2.Name = "btn2";
            _btn2.Border.Background = br;
            ConfigureButton(_btn2, 3, frow, "2", null, null);
            ConfigurePeers(_btn2, _txtInput, _btn7, _btn3, _btn1, _btn1, _btn3);
            _btn2.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn2.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D2, false, PlayerActionSource.Keyboard));
            };

            _btn3.Name = "btn3";
            _btn3.Border.Background = br;
            ConfigureButton(_btn3, 5, frow, "3", null, null);
            ConfigurePeers(_btn3, _txtInput, _btn8, _btn4, _btn2, _btn2, _btn4);
            _btn3.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn3.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D3, false, PlayerActionSource.Keyboard));
            };

            _btn4.Name = "btn4";
            _btn4.Border.Background = br;
            ConfigureButton(_btn4, 7, frow, "4", null, null);
            ConfigurePeers(_btn4, _txtInput, _btn9, _btn5, _btn3, _btn3, _btn5);
            _btn4.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn4.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D4, false, PlayerActionSource.Keyboard));
            };

            _btn5.Name = "btn5";
            _btn5.Border.Background = br;
            ConfigureButton(_btn5, 9, frow, "5", null, null);
            ConfigurePeers(_btn5, _txtInput, _btn0, _btn1, _btn4, _btn4, _btn6);
            _btn5.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn5.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D5, false, PlayerActionSource.Keyboard));
            };

            frow = 7;
            _btn6.Name = "btn6";
            _btn6.Border.Background = br;
            ConfigureButton(_btn6, 1, frow, "6", null, null);
            // South from the second row leads to the bottom row: 6 goes to the period, 7 and 8 go
            // to Backspace, and 9 and 0 go to Apply.
            ConfigurePeers(_btn6, _btn1, _btnDot, _btn7, _btn0, _btn5, _btn7);
            _btn6.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn6.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D6, false, PlayerActionSource.Keyboard));
            };

            _btn7.Name = "btn7";
            _btn7.Border.Background = br;
            ConfigureButton(_btn7, 3, frow, "7", null, null);
            ConfigurePeers(_btn7, _btn2, _btnBksp, _btn8, _btn6, _btn6, _btn8);
            _btn7.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn7.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D7, false, PlayerActionSource.Keyboard));
            };

            _btn8.Name = "btn8";
            _btn8.Border.Background = br;
            ConfigureButton(_btn8, 5, frow, "8", null, null);
            ConfigurePeers(_btn8, _btn3, _btnBksp, _btn9, _btn7, _btn7, _btn9);
            _btn8.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn8.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D8, false, PlayerActionSource.Keyboard));
            };

            _btn9.Name = "btn9";
            _btn9.Border.Background = br;
            ConfigureButton(_btn9, 7, frow, "9", null, null);
            ConfigurePeers(_btn9, _btn4, _btnApply, _btn0, _btn8, _btn8, _btn0);
            _btn9.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn9.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D9, false, PlayerActionSource.Keyboard));
            };

            _btn0.Name = "btn0";
            _btn0.Border.Background = br;
            ConfigureButton(_btn0, 9, frow, "0", null, null);
            ConfigurePeers(_btn0, _btn5, _btnApply, _btn6, _btn9, _btn9, _btnDot);
            _btn0.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn0.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D0, false, PlayerActionSource.Keyboard));
            };

            frow = 9;
            _btnDot.Name = "btnDot";
            _btnDot.Border.Background = br;
            ConfigureButton(_btnDot, 1, frow, ".", null, null);
            // The bottom row has no south neighbour. Its east-west peers wrap, so west of the
            // period is Apply.
            ConfigurePeers(_btnDot, _btn6, null, _btnBksp, _btnApply, _btn0, _btnBksp);
            _btnDot.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnDot.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.OemPeriod, false, PlayerActionSource.Keyboard));
            };

            _btnBksp.Name = "btnBksp";
            _btnBksp.Border.Background = br;
            ConfigureButton(_btnBksp, 3, frow, "Bksp", null, null);
            ConfigurePeers(_btnBksp, _btn7, null, _btnApply, _btnDot, _btnDot, _btnApply);
            _btnBksp.Mode = UIDEButton.ButtonMode.LabelSouth;
            // Backspace spans columns 3 to 5 and Apply spans 7 to 9, so the bottom row holds three
            // elements instead of five.
            _btnBksp.SetValue(Grid.ColumnSpanProperty, 3);
            _btnBksp.OnClick += () =>
            {
                _txtInput.PerformAction(new ActionRequestMessage(Key.Back, false, PlayerActionSource.Keyboard));
            };

            _btnApply.Name = "btnOK";
            ConfigureButton(_btnApply, 7, frow, "", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            // Apply's next peer is the input field, which closes the previous/next cycle through
            // all fourteen elements.
            ConfigurePeers(_btnApply, _btn9, null, _btnDot, _btnBksp, _btnBksp, _txtInput);
            _btnApply.Mode = UIDEButton.ButtonMode.Image;
            _btnApply.VerticalAlignment = VerticalAlignment.Stretch;
            _btnApply.HorizontalAlignment = HorizontalAlignment.Stretch;
            _btnApply.SetValue(Grid.ColumnSpanProperty, 3);
            _btnApply.OnClick += () =>
            {
                // Closes with success and the current text as the data; the auto-close path passes
                // false and null instead.
                this.Helper.Close(true, _txtInput.Text);
            };

            // Set only after every element has been added to the focus manager, so the input field
            // starts with focus.
            this.FocusMgr.Set(_txtInput);
        }

        #endregion

        #region Private member(s)

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private UIDialogHelper _helper;
        private int _secondsToAutoClose;
        private DispatcherTimer _autoCloseTimer = new DispatcherTimer();
        private UIDETextEdit _txtInput = new UIDETextEdit();
        private UIDEButton _btn1 = new UIDEButton();
        private UIDEButton _btn2 = new UIDEButton();
        private UIDEButton _btn3 = new UIDEButton();
        private UIDEButton _btn4 = new UIDEButton();
        private UIDEButton _btn5 = new UIDEButton();
        private UIDEButton _btn6 = new UIDEButton();
        private UIDEButton _btn7 = new UIDEButton();
        private UIDEButton _btn8 = new UIDEButton();
        private UIDEButton _btn9 = new UIDEButton();
        private UIDEButton _btn0 = new UIDEButton();
        private UIDEButton _btnDot = new UIDEButton();
        private UIDEButton _btnBksp = new UIDEButton();
        private UIDEButton _btnApply = new UIDEButton();

        #endregion

        #region Properties

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        #endregion

        #region IUIDialog implementations

        /// <summary>
        /// NaN is tested with Equals because double.NaN.Equals(double.NaN) is true while NaN == NaN
        /// is false. Sizes of 50 or less are also ignored.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(double.NaN))
                return;

            if (width.Equals(double.NaN))
                return;

            if (height <= 50)
                return;

            if (width <= 50)
                return;

            // The dialog takes half the given height and is 1.2 times as wide as it is tall; width
            // only gates the call and is passed on. For example, height 800 gives a 400 by 480
            // dialog, a corner radius of 20 and a border of 8.
            this.Height = height * 0.5;
            this.Width = this.Height * 1.2;
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            // The focus manager gets the full height and width, not the dialog's reduced size.
            _focusMgr.PerformLayout(height, width);
        }

        #endregion

        #region IActionPerformer implementation

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The shared dialog handling runs first. Only if it leaves the message unhandled does
            // this dialog treat Enter as Apply.
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);

            if (actionReqMsg.Handled == false)
            {
                // Only a key-down Enter counts, and only while the text field has focus; Enter on
                // any other element is not acted on here.
                if (actionReqMsg.Action == AMS.Landarex.Control.PlayerAction.Enter &&
                    actionReqMsg.Direction == AMS.Landarex.Control.PlayerActionDirection.Down)
                {
                    if (this.FocusMgr.Focused == _txtInput)
                    {
                        this.Helper.Close(true, _txtInput.Text);
                    }
                }
            }

            // Any handled action stops the countdown and clears its label. Nothing in this class
            // starts the timer again.
            if (actionReqMsg.Handled == true)
            {
                _autoCloseTimer.Stop();
                _lblAutoClose.Text = "";
            }

            // Called for every message, handled or not, as the last step.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region Public properties

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        public UIDETextEdit InputField
        {
            get { return _txtInput; }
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

        #region Private methods

        /// <summary>
        /// Each Configure helper places the element on the grid, registers its name, and adds it to
        /// both the host panel and the focus manager. A null element is skipped without error.
        /// </summary>
        private void ConfigureTextEdit(UIDETextEdit textedit, int column, int row, string text)
        {
            if (textedit == null)
                return;

            textedit.Configure(column, row, text);
            textedit.RegisterName(textedit.Name, this);
            this.Host.Children.Add(textedit);

            this.FocusMgr.Add(textedit);
        }

        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
                return;

            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            this.Host.Children.Add(button);

            this.FocusMgr.Add(button);
        }

        private void ConfigurePeers(IUIDEFocusable element, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (element == null)
                return;

            element.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        #endregion

        #region Protected implementation

        /// <summary>
        /// Defaults to Error, so a call without a level passes any filter up to Error.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Error)
        {
            if (level < _logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level, -1));
        }

        #endregion
    }
}
