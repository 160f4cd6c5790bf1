/*
 * Full on-screen keyboard dialog that edits one line of text and returns it when closed. The
 * constructor builds a text edit and 42 keys in a grid, sets each key's focus neighbours for
 * directional and sequential navigation, and wires each key's click to send a synthesized key
 * action to the text edit. Shift and Ctrl are latched toggles that are never on together; both
 * change which key is sent and UpdateButtonText relabels the keys to match. An optional countdown
 * closes the dialog unsuccessfully unless a handled action stops it first. Apply, or Enter on the
 * text edit, closes it successfully with the current text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard {
    public partial class UIDKeyboardFull : UserControl, IUIDialog, IActionPerformer {
        /// <summary>
        /// Created in the constructor with this control; Close and OnClosing on it are the only way
        /// the dialog reports its result.
        /// </summary>
        private UIDialogHelper _helper;
        /// <summary>
        /// Every element added by ConfigureTextEdit and ConfigureButton is registered here, and
        /// PerformAction routes navigation through it.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        /// <summary>
        /// Whole seconds left before auto-close; decremented once per tick and only meaningful
        /// while the timer runs.
        /// </summary>
        private int _secondsToAutoClose = 0;
        /// <summary>
        /// Ticks once a second while a countdown is active; stopped by the countdown reaching zero,
        /// by any handled action, or by the dialog closing.
        /// </summary>
        private DispatcherTimer _autoCloseTimer = new DispatcherTimer();
        /// <summary>
        /// Latched Shift state; it stays on after a letter is typed and is only cleared by Shift
        /// again or by turning Ctrl on.
        /// </summary>
        private bool _shiftDown = false;
        /// <summary>
        /// Latched Ctrl state, kept mutually exclusive with _shiftDown by the two toggle handlers.
        /// </summary>
        private bool _ctrlDown = false;
        /// <summary>
        /// The single text target; every character key sends its key action here instead of to the
        /// focused button.
        /// </summary>
        private UIDETextEdit _txtInput = new UIDETextEdit();
        /// <summary>
        /// Letter keys: each click sends its letter, with the Shift state as the shift flag, or
        /// under Ctrl a punctuation key instead.
        /// </summary>
        private UIDEButton _btnA = new UIDEButton();
        private UIDEButton _btnB = new UIDEButton();
        private UIDEButton _btnC = new UIDEButton();
        private UIDEButton _btnD = new UIDEButton();
        private UIDEButton _btnE = new UIDEButton();
        private UIDEButton _btnF = new UIDEButton();
        private UIDEButton _btnG = new UIDEButton();
        private UIDEButton _btnH = new UIDEButton();
        private UIDEButton _btnI = new UIDEButton();
        private UIDEButton _btnJ = new UIDEButton();
        private UIDEButton _btnK = new UIDEButton();
        private UIDEButton _btnL = new UIDEButton();
        private UIDEButton _btnM = new UIDEButton();
        private UIDEButton _btnN = new UIDEButton();
        private UIDEButton _btnO = new UIDEButton();
        private UIDEButton _btnP = new UIDEButton();
        private UIDEButton _btnQ = new UIDEButton();
        private UIDEButton _btnR = new UIDEButton();
        private UIDEButton _btnS = new UIDEButton();
        private UIDEButton _btnT = new UIDEButton();
        private UIDEButton _btnU = new UIDEButton();
        private UIDEButton _btnV = new UIDEButton();
        private UIDEButton _btnW = new UIDEButton();
        private UIDEButton _btnX = new UIDEButton();
        private UIDEButton _btnY = new UIDEButton();
        private UIDEButton _btnZ = new UIDEButton();
        /// <summary>
        /// Shift and Ctrl change state and labels only; they send nothing to the text edit.
        /// </summary>
        private UIDEButton _btnShft = new UIDEButton();
        private UIDEButton _btnCtrl = new UIDEButton();
        private UIDEButton _btnSpace = new UIDEButton();
        private UIDEButton _btnBack = new UIDEButton();
        /// <summary>
        /// Digit keys: the Ctrl state, not the Shift state, is passed as the shift flag, so Ctrl
        /// gives the symbols on the digits.
        /// </summary>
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
        /// <summary>
        /// Shown as an image rather than a label and closes the dialog successfully with the typed
        /// text.
        /// </summary>
        private UIDEButton _btnApply = new UIDEButton();

        //////////////////////////////////////////////////////////////////////////////
        // Logging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Keyboard/Full");
        /// <summary>
        /// Public field backing LogFilter; both can be set from outside.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;
        public LogMessageSource LogSource {
            get { return _logSource; }
            set { _logSource = value; }
        }
        public LogLevel LogFilter {
            get { return _logFilter; }
            set { _logFilter = value; }
        }
        /// <summary>
        /// Drops any message whose level compares below LogFilter, then hands it to the shared
        /// logger with this dialog's source; callers that pass no level log at Detail.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Detail) {
            if (level < LogFilter) { return; }
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level, -1));
        }

        //////////////////////////////////////////////////////////////////////////////

        //////////////////////////////////////////////////////////////////////////////
        // Initialization

        public UIDKeyboardFull(string caption, string input, TimeSpan autoClose) {
            // Must run first so the XAML parts used below, such as Host, _border, _lblAutoClose
            // and _txtbCaption, exist.
            InitializeComponent();
            // Created before the timer and OnClosing handlers below, since both go through Helper.
            _helper = new UIDialogHelper(this);
            // The cast truncates, so 2.9 seconds becomes 2 and anything under one second becomes
            // 0, which disables auto-close.
            _secondsToAutoClose = (int)autoClose.TotalSeconds;

            _autoCloseTimer.Interval = TimeSpan.FromSeconds(1);
            // Decrements before showing, so a 3 second countdown shows 2, 1 and 0 on successive
            // ticks and closes on the third tick, three seconds after start.
            _autoCloseTimer.Tick += (sender, e) => {
                _secondsToAutoClose--;
                _lblAutoClose.Text = "Auto-close in " + _secondsToAutoClose + " seconds.";

                // Checked with <= so the timer stops even if the count was somehow already at or
                // below zero.
                if (_secondsToAutoClose <= 0) {
                    _autoCloseTimer.Stop();
                    _lblAutoClose.Text = "Auto-closing...";
                    // Closes as unsuccessful with no data, the same result as abandoning the
                    // dialog.
                    Helper.Close(false, null);
                }
            };

            // A zero or negative timeout never starts the timer, so the dialog stays open until
            // closed by the user.
            if (_secondsToAutoClose > 0) { _autoCloseTimer.Start(); }

            // Stops the countdown however the dialog closes, so a pending tick cannot call Close a
            // second time after Apply or Enter.
            Helper.OnClosing += (IUIDialog sender, bool success, object data) => {
                _autoCloseTimer.Stop();
            };

            _txtbCaption.Text = caption;

            //////////////////////////////////////////////////////////////////////////////

            SolidColorBrush inactiveBackgroundBrush = new SolidColorBrush(Color.FromRgb(48, 48, 48));
            // Rows and columns are grid positions in Host; elements use odd indices only, rows 3
            // to 11 and columns 1 to 25.
            int row = 3;

            // TextEdit
            _txtInput.Name = "txtInput";
            // Name was set just above because ConfigureTextEdit registers the element under that
            // name.
            ConfigureTextEdit(_txtInput, column: 1, row: row, text: input);
            // Peer order in ConfigurePeers is north, south, east, west, prev, next; here there is
            // no north, Apply is both west and prev, and the a key is south, east and next.
            ConfigurePeers(_txtInput, null, _btnA, _btnA, _btnApply, _btnApply, _btnA);     // Whatever was down/next of the text edit is now up/prev.
            // Spans from column 1 across all 25 columns so the field sits above the whole key
            // grid.
            _txtInput.SetValue(Grid.ColumnSpanProperty, 25);
            
            // Row 5 holds a to i in columns 1 to 17 and the digits 1 to 3 in columns 21 to 25;
            // nothing in this dialog is placed at column 19.
            row = 5;

            _btnA.Name = "btnA";
            _btnA.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnA, column: 1, row: row, label: "a");
            // West and prev differ: moving west wraps to the 3 at the end of the same row, while
            // prev goes back to the text edit.
            ConfigurePeers(_btnA, _txtInput, _btnJ, _btnB, _btn3, _txtInput, _btnB);
            _btnA.Mode = UIDEButton.ButtonMode.LabelSouth;
            // The Ctrl branch returns early so Ctrl never also sends the letter; for this key it
            // sends OemOpenBrackets without shift, matching the "[" label UpdateButtonText shows.
            _btnA.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemOpenBrackets, false, PlayerActionSource.Keyboard));
                    return;
                }
                // With Shift latched the letter goes with shift set, matching the uppercase
                // labels; Shift stays set afterwards.
                _txtInput.PerformAction(new ActionRequestMessage(Key.A, _shiftDown, PlayerActionSource.Keyboard));
            };

            _btnB.Name = "btnB";
            _btnB.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnB, column: 3, row: row, label: "b");
            ConfigurePeers(_btnB, _txtInput, _btnK, _btnC, _btnA, _btnA, _btnC);
            _btnB.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnB.OnClick += delegate() {
                if (_ctrlDown) { 
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemCloseBrackets, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.B, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnC.Name = "btnC";
            _btnC.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnC, column: 5, row: row, label: "c");
            ConfigurePeers(_btnC, _txtInput, _btnL, _btnD, _btnB, _btnB, _btnD);
            _btnC.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnC.OnClick += delegate() {
                if (_ctrlDown) {
                    // Same key as Ctrl+a but with shift set, giving the "{" label; letter pairs
                    // follow this pattern, such as e and f for "-" and "_".
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemOpenBrackets, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.C, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnD.Name = "btnD";
            _btnD.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnD, column: 7, row: row, label: "d");
            ConfigurePeers(_btnD, _txtInput, _btnM, _btnE, _btnC, _btnC, _btnE);
            _btnD.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnD.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemCloseBrackets, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.D, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnE.Name = "btnE";
            _btnE.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnE, column: 9, row: row, label: "e");
            ConfigurePeers(_btnE, _txtInput, _btnN, _btnF, _btnD, _btnD, _btnF);
            _btnE.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnE.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemMinus, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.E, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnF.Name = "btnF";
            _btnF.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnF, column: 11, row: row, label: "f");
            ConfigurePeers(_btnF, _txtInput, _btnO, _btnG, _btnE, _btnE, _btnG);
            _btnF.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnF.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemMinus, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.F, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnG.Name = "btnG";
            _btnG.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnG, column: 13, row: row, label: "g");
            ConfigurePeers(_btnG, _txtInput, _btnP, _btnH, _btnF, _btnF, _btnH);
            _btnG.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnG.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemPlus, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.G, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnH.Name = "btnH";
            _btnH.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnH, column: 15, row: row, label: "h");
            ConfigurePeers(_btnH, _txtInput, _btnQ, _btnI, _btnG, _btnG, _btnI);
            _btnH.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnH.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemPlus, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.H, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnI.Name = "btnI";
            _btnI.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnI, column: 17, row: row, label: "i");
            // East steps over the empty column 19 straight to the 1 key.
            ConfigurePeers(_btnI, _txtInput, _btnR, _btn1, _btnH, _btnH, _btn1);
            _btnI.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnI.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemSemicolon, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.I, _shiftDown, PlayerActionSource.Keyboard));
            };

            _btn1.Name = "btn1";
            _btn1.Border.Background = inactiveBackgroundBrush;
            // Column 21, right after the unused column 19, where the digit block starts.
            ConfigureButton(_btn1, column: 21, row: row, label: "1");
            ConfigurePeers(_btn1, _txtInput, _btn4, _btn2, _btnI, _btnI, _btn2);
            _btn1.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn1.OnClick += delegate() {
                // Passes _ctrlDown as the shift flag: with Ctrl on, D1 goes with shift and is
                // labelled "!"; with Shift on, Ctrl is off, so the plain digit goes and the label
                // stays "1".
                _txtInput.PerformAction(new ActionRequestMessage(Key.D1, _ctrlDown, PlayerActionSource.Keyboard));
            };
            _btn2.Name = "btn2";
            _btn2.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn2, column: 23, row: row, label: "2");
            ConfigurePeers(_btn2, _txtInput, _btn5, _btn3, _btn1, _btn1, _btn3);
            _btn2.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn2.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D2, _ctrlDown, PlayerActionSource.Keyboard));
            };
            _btn3.Name = "btn3";
            _btn3.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn3, column: 25, row: row, label: "3");
            // East wraps back to a at the start of this row, while next continues to j at the
            // start of the following row, so sequential focus runs row by row.
            ConfigurePeers(_btn3, _txtInput, _btn6, _btnA, _btn2, _btn2, _btnJ);
            _btn3.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn3.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D3, _ctrlDown, PlayerActionSource.Keyboard));
            };
            
            // Row 7 holds j to r in columns 1 to 17 and the digits 4 to 6.
            row = 7;

            _btnJ.Name = "btnJ";
            _btnJ.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnJ, column: 1, row: row, label: "j");
            // West wraps to 6 at the end of this row and prev goes to 3 at the end of the row
            // above.
            ConfigurePeers(_btnJ, _btnA, _btnS, _btnK, _btn6, _btn3, _btnK);
            _btnJ.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnJ.OnClick += delegate() {
                if (_ctrlDown) { 
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemSemicolon, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.J, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnK.Name = "btnK";
            _btnK.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnK, column: 3, row: row, label: "k");
            ConfigurePeers(_btnK, _btnB, _btnT, _btnL, _btnJ, _btnJ, _btnL);
            _btnK.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnK.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemQuotes, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.K, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnL.Name = "btnL";
            _btnL.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnL, column: 5, row: row, label: "l");
            ConfigurePeers(_btnL, _btnC, _btnU, _btnM, _btnK, _btnK, _btnM);
            _btnL.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnL.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemQuotes, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.L, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnM.Name = "btnM";
            _btnM.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnM, column: 7, row: row, label: "m");
            ConfigurePeers(_btnM, _btnD, _btnV, _btnN, _btnL, _btnL, _btnN);
            _btnM.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnM.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemComma, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.M, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnN.Name = "btnN";
            _btnN.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnN, column: 9, row: row, label: "n");
            ConfigurePeers(_btnN, _btnE, _btnW, _btnO, _btnM, _btnM, _btnO);
            _btnN.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnN.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemPeriod, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.N, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnO.Name = "btnO";
            _btnO.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnO, column: 11, row: row, label: "o");
            ConfigurePeers(_btnO, _btnF, _btnX, _btnP, _btnN, _btnN, _btnP);
            _btnO.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnO.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemComma, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.O, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnP.Name = "btnP";
            _btnP.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnP, column: 13, row: row, label: "p");
            ConfigurePeers(_btnP, _btnG, _btnY, _btnQ, _btnO, _btnO, _btnQ);
            _btnP.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnP.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemPeriod, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.P, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnQ.Name = "btnQ";
            _btnQ.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnQ, column: 15, row: row, label: "q");
            ConfigurePeers(_btnQ, _btnH, _btnZ, _btnR, _btnP, _btnP, _btnR);
            _btnQ.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnQ.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemQuestion, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.Q, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnR.Name = "btnR";
            _btnR.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnR, column: 17, row: row, label: "r");
            // South is z, the letter below it in column 15, because nothing sits under column 17
            // in row 9.
            ConfigurePeers(_btnR, _btnI, _btnZ, _btn4, _btnQ, _btnQ, _btn4);
            _btnR.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnR.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemQuestion, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.R, _shiftDown, PlayerActionSource.Keyboard));
            };

            _btn4.Name = "btn4";
            _btn4.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn4, column: 21, row: row, label: "4");
            ConfigurePeers(_btn4, _btn1, _btn7, _btn5, _btnR, _btnR, _btn5);
            _btn4.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn4.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D4, _ctrlDown, PlayerActionSource.Keyboard));
            };
            _btn5.Name = "btn5";
            _btn5.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn5, column: 23, row: row, label: "5");
            ConfigurePeers(_btn5, _btn2, _btn8, _btn6, _btn4, _btn4, _btn6);
            _btn5.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn5.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D5, _ctrlDown, PlayerActionSource.Keyboard));
            };
            _btn6.Name = "btn6";
            _btn6.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn6, column: 25, row: row, label: "6");
            // East wraps to j and next moves on to s, the first key of the following row.
            ConfigurePeers(_btn6, _btn3, _btn9, _btnJ, _btn5, _btn5, _btnS); 
            _btn6.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn6.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D6, _ctrlDown, PlayerActionSource.Keyboard));
            };
            
            // Row 9 holds s to z in columns 1 to 15 and the digits 7 to 9.
            row = 9;

            _btnS.Name = "btnS";
            _btnS.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnS, column: 1, row: row, label: "s");
            // South is Shft, which spans columns 1 to 3 in the bottom row.
            ConfigurePeers(_btnS, _btnJ, _btnShft, _btnT, _btn9, _btn6, _btnT);
            _btnS.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnS.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemPipe, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.S, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnT.Name = "btnT";
            _btnT.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnT, column: 3, row: row, label: "t");
            ConfigurePeers(_btnT, _btnK, _btnShft, _btnU, _btnS, _btnS, _btnU);
            _btnT.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnT.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.OemPipe, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.T, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnU.Name = "btnU";
            _btnU.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnU, column: 5, row: row, label: "u");
            // South is Ctrl, which spans columns 5 to 7 below u and v.
            ConfigurePeers(_btnU, _btnL, _btnCtrl, _btnV, _btnT, _btnT, _btnV);
            _btnU.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnU.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.Oem3, false, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.U, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnV.Name = "btnV";
            _btnV.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnV, column: 7, row: row, label: "v");
            ConfigurePeers(_btnV, _btnM, _btnCtrl, _btnW, _btnU, _btnU, _btnW);
            _btnV.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnV.OnClick += delegate() {
                if (_ctrlDown) {
                    _txtInput.PerformAction(new ActionRequestMessage(Key.Oem3, true, PlayerActionSource.Keyboard));
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.V, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnW.Name = "btnW";
            _btnW.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnW, column: 9, row: row, label: "w");
            ConfigurePeers(_btnW, _btnN, _btnSpace, _btnX, _btnV, _btnV, _btnX);
            _btnW.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnW.OnClick += delegate() {
                // Under Ctrl these four keys send nothing; UpdateButtonText blanks their labels to
                // match.
                if (_ctrlDown) {
                    // NOP
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.W, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnX.Name = "btnX";
            _btnX.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnX, column: 11, row: row, label: "x");
            ConfigurePeers(_btnX, _btnO, _btnSpace, _btnY, _btnW, _btnW, _btnY);
            _btnX.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnX.OnClick += delegate() {
                if (_ctrlDown) {
                    // NOP
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.X, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnY.Name = "btnY";
            _btnY.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnY, column: 13, row: row, label: "y");
            ConfigurePeers(_btnY, _btnP, _btnSpace, _btnZ, _btnX, _btnX, _btnZ);
            _btnY.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnY.OnClick += delegate() {
                if (_ctrlDown) {
                    // NOP
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.Y, _shiftDown, PlayerActionSource.Keyboard));
            };
            _btnZ.Name = "btnZ";
            _btnZ.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnZ, column: 15, row: row, label: "z");
            // South is Bksp, which spans columns 15 to 17 in the bottom row.
            ConfigurePeers(_btnZ, _btnQ, _btnBack, _btn7, _btnY, _btnY, _btn7);
            _btnZ.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnZ.OnClick += delegate() {
                if (_ctrlDown) {
                    // NOP
                    return;
                }
                _txtInput.PerformAction(new ActionRequestMessage(Key.Z, _shiftDown, PlayerActionSource.Keyboard));
            };

            _btn7.Name = "btn7";
            _btn7.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn7, column: 21, row: row, label: "7");
            ConfigurePeers(_btn7, _btn4, _btn0, _btn8, _btnZ, _btnZ, _btn8);
            _btn7.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn7.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D7, _ctrlDown, PlayerActionSource.Keyboard));
            };
            _btn8.Name = "btn8";
            _btn8.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn8, column: 23, row: row, label: "8");
            ConfigurePeers(_btn8, _btn5, _btnDot, _btn9, _btn7, _btn7, _btn9);
            _btn8.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn8.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D8, _ctrlDown, PlayerActionSource.Keyboard));
            };
            _btn9.Name = "btn9";
            _btn9.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn9, column: 25, row: row, label: "9");
            // South goes to Apply, east wraps to s and next continues to Shft, the first key of
            // the bottom row.
            ConfigurePeers(_btn9, _btn6, _btnApply, _btnS, _btn8, _btn8, _btnShft);
            _btn9.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn9.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D9, _ctrlDown, PlayerActionSource.Keyboard));
            };

            // Row 11 is the bottom row; every key in it has no south peer.
            row = 11;

            _btnShft.Name = "btnShft";
            _btnShft.Border.Background = inactiveBackgroundBrush;
            // Shft takes three columns, so the next key starts at column 5.
            ConfigureButton(_btnShft, column: 1, row: row, label: "Shft");
            // West and prev both reach back to the ends of earlier rows: Apply on this row and 9
            // on the row above.
            ConfigurePeers(_btnShft, _btnS, null, _btnCtrl, _btnApply, _btn9, _btnCtrl);
            _btnShft.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnShft.SetValue(Grid.ColumnSpanProperty, 3);
            _btnShft.OnClick += delegate() {
                // Toggles on each click; turning Shift on clears Ctrl, turning it off leaves both
                // off, and the labels are then recomputed for the new state.
                _shiftDown = !_shiftDown;
                if (_shiftDown) { _ctrlDown = false; }
                UpdateButtonText();
            };
            _btnCtrl.Name = "btnCtrl";
            _btnCtrl.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnCtrl, column: 5, row: row, label: "Ctrl");
            ConfigurePeers(_btnCtrl, _btnU, null, _btnSpace, _btnShft, _btnShft, _btnSpace);
            _btnCtrl.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnCtrl.SetValue(Grid.ColumnSpanProperty, 3);
            _btnCtrl.OnClick += delegate() {
                // Mirror of the Shift toggle: turning Ctrl on clears Shift so only one label set
                // applies.
                _ctrlDown = !_ctrlDown;
                if (_ctrlDown) { _shiftDown = false; }
                UpdateButtonText();
            };
           
            _btnSpace.Name = "btnSpace";
            _btnSpace.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnSpace, column: 9, row: row, label: "Space");
            ConfigurePeers(_btnSpace, _btnW, null, _btnBack, _btnCtrl, _btnCtrl, _btnBack);
            _btnSpace.Mode = UIDEButton.ButtonMode.LabelSouth;
            // Spans columns 9 to 13 so it sits under w, x and y.
            _btnSpace.SetValue(Grid.ColumnSpanProperty, 5);
            _btnSpace.OnClick += delegate() {
                // Space and Bksp always send with shift off and ignore both modifier states.
                _txtInput.PerformAction(new ActionRequestMessage(Key.Space, false, PlayerActionSource.Keyboard));
            };
            
            _btnBack.Name = "btnBack";
            _btnBack.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnBack, column: 15, row: row, label: "Bksp");
            ConfigurePeers(_btnBack, _btnZ, null, _btn0, _btnSpace, _btnSpace, _btn0);
            _btnBack.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnBack.SetValue(Grid.ColumnSpanProperty, 3);
            _btnBack.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.Back, false, PlayerActionSource.Keyboard));
            };

            _btn0.Name = "btn0";
            _btn0.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btn0, column: 21, row: row, label: "0");
            ConfigurePeers(_btn0, _btn7, null, _btnDot, _btnBack, _btnBack, _btnDot);
            _btn0.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btn0.OnClick += delegate() {
                _txtInput.PerformAction(new ActionRequestMessage(Key.D0, _ctrlDown, PlayerActionSource.Keyboard));
            };
            
            _btnDot.Name = "btnDot";
            _btnDot.Border.Background = inactiveBackgroundBrush;
            ConfigureButton(_btnDot, column: 23, row: row, label: ".");
            ConfigurePeers(_btnDot, _btn8, null, _btnApply, _btn0, _btn0, _btnApply);
            _btnDot.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnDot.OnClick += delegate() {
                // Sends the same key as Ctrl+n, always without shift and regardless of the
                // modifiers.
                _txtInput.PerformAction(new ActionRequestMessage(Key.OemPeriod, false, PlayerActionSource.Keyboard));
            };
            
            _btnApply.Name = "btnApply";
            // No text label; the enabled and disabled icons come from resource URIs.
            ConfigureButton(_btnApply, column: 25, row: row, label: "", enabledUri: ResourceTool.GetURI(IconIDs.ICON_256_APPLY), disabledUri: ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            // Next is the text edit, closing the sequential focus cycle that began with the text
            // edit's prev pointing here.
            ConfigurePeers(_btnApply, _btn9, null, _btnShft, _btnDot, _btnDot, _txtInput);
            _btnApply.Mode = UIDEButton.ButtonMode.Image;
            _btnApply.OnClick += delegate () {
                // Closes as successful with the current text, the same result as Enter on the text
                // edit.
                Helper.Close(true, _txtInput.Text);
            };
            //////////////////////////////////////////////////////////////////////////////
            
            FocusMgr.Set(_txtInput);
        }
        //////////////////////////////////////////////////////////////////////////////
        private void ConfigureTextEdit(UIDETextEdit textedit, int column, int row, string text) {
            // Null input is ignored; otherwise the element is positioned, named in this control's
            // scope, added to Host and made focusable, in that order.
            if (textedit == null) { return; }
            textedit.Configure(column, row, text);
            // Uses the element's Name, so Name must be set before this is called.
            textedit.RegisterName(textedit.Name, this);
            Host.Children.Add(textedit);
            FocusMgr.Add(textedit);
        }
        /// <summary>
        /// Same steps as ConfigureTextEdit; label is ignored when the caller sets Image mode, as
        /// Apply does with an empty label and two icon URIs.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row,
            string label, Uri enabledUri = null, Uri disabledUri = null) {
            if (button == null) { return; }
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
        }
        /// <summary>
        /// Records the six neighbours an element moves to; any peer may be null, which the bottom
        /// row uses for south.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable element,
            IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east,
            IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next) {
            if (element == null) { return; }
            element.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }
        /// <summary>
        /// Rewrites the background of Shft and Ctrl and the label of every letter and digit key for
        /// the current modifier state; Shift is tested first, though the toggles never leave both
        /// on.
        /// </summary>
        private void UpdateButtonText() {
            // Fresh brushes on each call; inactive is the same grey the constructor gives the keys
            // and active is a reddish shade.
            SolidColorBrush inactiveBackgroundBrush = new SolidColorBrush(Color.FromRgb(48, 48, 48));
            SolidColorBrush activeBackgroundBrush = new SolidColorBrush(Color.FromRgb(128, 48, 48));
            if (_shiftDown) {
                _btnShft.Border.Background = activeBackgroundBrush;
                _btnCtrl.Border.Background = inactiveBackgroundBrush;
                _btnA.Label = "A";
                _btnB.Label = "B";
                _btnC.Label = "C";
                _btnD.Label = "D";
                _btnE.Label = "E";
                _btnF.Label = "F";
                _btnG.Label = "G";
                _btnH.Label = "H";
                _btnI.Label = "I";
                _btnJ.Label = "J";
                _btnK.Label = "K";
                _btnL.Label = "L";
                _btnM.Label = "M";
                _btnN.Label = "N";
                _btnO.Label = "O";
                _btnP.Label = "P";
                _btnQ.Label = "Q";
                _btnR.Label = "R";
                _btnS.Label = "S";
                _btnT.Label = "T";
                _btnU.Label = "U";
                _btnV.Label = "V";
                _btnW.Label = "W";
                _btnX.Label = "X";
                _btnY.Label = "Y";
                _btnZ.Label = "Z";
                _btn1.Label = "1";
                _btn2.Label = "2";
                _btn3.Label = "3";
                _btn4.Label = "4";
                _btn5.Label = "5";
                _btn6.Label = "6";
                _btn7.Label = "7";
                _btn8.Label = "8";
                _btn9.Label = "9";
                _btn0.Label = "0";
            } else if (_ctrlDown) {
                _btnShft.Border.Background = inactiveBackgroundBrush;
                _btnCtrl.Border.Background = activeBackgroundBrush;
                _btnA.Label = "[";
                _btnB.Label = "]";
                _btnC.Label = "{";
                _btnD.Label = "}";
                _btnE.Label = "-";
                _btnF.Label = "_";
                _btnG.Label = "=";
                _btnH.Label = "+";
                _btnI.Label = ";";
                _btnJ.Label = ":";
                _btnK.Label = "'";
                _btnL.Label = "\"";
                _btnM.Label = ",";
                _btnN.Label = ".";
                _btnO.Label = "<";
                _btnP.Label = ">";
                _btnQ.Label = "/";
                _btnR.Label = "?";
                _btnS.Label = "\\";
                _btnT.Label = "|";
                _btnU.Label = "`";
                _btnV.Label = "~";
                _btnW.Label = "";  // Show nothing on these buttons otherwise they function weird in control mode.
                _btnX.Label = "";  // Show nothing on these buttons otherwise they function weird in control mode.
                _btnY.Label = "";  // Show nothing on these buttons otherwise they function weird in control mode.
                _btnZ.Label = "";  // Show nothing on these buttons otherwise they function weird in control mode.
                _btn1.Label = "!";
                _btn2.Label = "@";
                _btn3.Label = "#";
                _btn4.Label = "$";
                _btn5.Label = "%";
                _btn6.Label = "^";
                _btn7.Label = "&";
                _btn8.Label = "*";
                _btn9.Label = "(";
                _btn0.Label = ")";
            } else {
                _btnShft.Border.Background = inactiveBackgroundBrush;
                _btnCtrl.Border.Background = inactiveBackgroundBrush;
                _btnA.Label = "a";
                _btnB.Label = "b";
                _btnC.Label = "c";
                _btnD.Label = "d";
                _btnE.Label = "e";
                _btnF.Label = "f";
                _btnG.Label = "g";
                _btnH.Label = "h";
                _btnI.Label = "i";
                _btnJ.Label = "j";
                _btnK.Label = "k";
                _btnL.Label = "l";
                _btnM.Label = "m";
                _btnN.Label = "n";
                _btnO.Label = "o";
                _btnP.Label = "p";
                _btnQ.Label = "q";
                _btnR.Label = "r";
                _btnS.Label = "s";
                _btnT.Label = "t";
                _btnU.Label = "u";
                _btnV.Label = "v";
                _btnW.Label = "w";
                _btnX.Label = "x";
                _btnY.Label = "y";
                _btnZ.Label = "z";
                _btn1.Label = "1";
                _btn2.Label = "2";
                _btn3.Label = "3";
                _btn4.Label = "4";
                _btn5.Label = "5";
                _btn6.Label = "6";
                _btn7.Label = "7";
                _btn8.Label = "8";
                _btn9.Label = "9";
                _btn0.Label = "0";
            }
        }

        //////////////////////////////////////////////////////////////////////////////

        public UIDialogHelper Helper {
            // Exposes the helper so callers can close the dialog or subscribe to its closing
            // event.
            get { return _helper; }
        }
        /// <summary>
        /// Sizes the dialog from the height only: height 800 gives Height 400, Width 700, corner
        /// radius 20 and border thickness 8; width is only checked and passed to the focus manager.
        /// </summary>
        public void PerformLayout(double height, double width) {
            // Double.Equals treats NaN as equal to NaN, unlike ==, so these checks do catch an
            // unmeasured size.
            if (height.Equals(Double.NaN)) { return; }
            if (width.Equals(Double.NaN)) { return; }
            // Sizes of 50 or less are ignored, leaving the previous layout in place.
            if (height <= 50) { return; }
            if (width  <= 50) { return; }

            Height = height / 2;
            Width = Height * 1.75;
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);
            _focusMgr.PerformLayout(height, width);
        }
        /// <summary>
        /// The shared dialog handling runs first; only if it leaves the action unhandled does Enter
        /// on the text edit get a chance to close the dialog.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg) {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

            if (!actionReqMsg.Handled) {
                // Reacts only on the down direction of Enter and only while the text edit has
                // focus; Enter on a button is left to the shared handling.
                if (actionReqMsg.Action == PlayerAction.Enter) {       // On enter, update function (close UI).
                    if (actionReqMsg.Direction == PlayerActionDirection.Down) {
                        if (FocusMgr.Focused == _txtInput) {
                            Helper.Close(true, _txtInput.Text);
                        }
                    }
                }
            }

            // Any handled input, including navigation, cancels the auto-close countdown for good
            // and clears its message.
            if (actionReqMsg.Handled) {
                _autoCloseTimer.Stop();
                _lblAutoClose.Text = "";
            }

            // Runs for every action, handled or not.
            UIDialog.ConsumeAction(actionReqMsg);
        }
        public UIDFocusManager FocusMgr {
            get { return _focusMgr; }
        }
        /// <summary>
        /// Gives callers direct access to the text edit and its current text.
        /// </summary>
        public UIDETextEdit InputField {
            get { return _txtInput; }
        }

        //////////////////////////////////////////////////////////////////////////////
    }
}
