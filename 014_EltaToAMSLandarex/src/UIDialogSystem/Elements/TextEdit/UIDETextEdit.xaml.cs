/*
 * A focusable single-line text entry that builds its text from key-down action messages instead of
 * a native text box. Every assignment to Text passes through OnTextPreview, which may rewrite the
 * value. The displayed block is then updated, masked when PasswordChar is set and followed by an
 * underscore cursor while focused, and OnTextChanged is raised. PerformAction runs the optional
 * FilterAction and FilterKeypress delegates before its own editing, and a filter that sets Handled
 * stops the built-in processing. Tab stays unhandled unless WantTabs is set, so the focus manager
 * can move focus.
 */
using System;
using System.Linq;
using System.Text;
using EltaTo.AMS.Landarex.Control;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EltaTo.AMS.Landarex.UISystem;
using Alvotor.Utilities.Extensions;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit
{
    /// <summary>
    /// Interaction logic for UIDETextEdit.xaml
    /// </summary>
    public partial class UIDETextEdit : UserControl, IActionPerformer, IUIDEFocusable
    {
        /// <summary>
        /// Never null, because the Text setter stores an empty string for null.
        /// </summary>
        private string _text = "";
        #region Text Property
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Preview handlers receive the value by reference and may replace it before it is
                // stored.
                NotifyOnTextPreview(ref value);

                if (value == null)
                {
                    _text = "";
                }
                else
                {
                    _text = value;
                }

                // The trailing underscore acts as a cursor while focused; RefreshAppearance
                // applies the same rule when focus changes.
                if (!FocusHelper.Focused)
                {
                    _textblock.Text = DisplayText;
                }
                else
                {
                    _textblock.Text = DisplayText + "_";
                }
                // Handlers get the value after preview, which is null when null was assigned even
                // though Text then reads as an empty string.
                NotifyOnTextChanged(value);
            }
        }

        private string DisplayText
        {
            get
            {
                // The null character means no masking; otherwise every character is replaced, so
                // "abc" with '*' shows as "***".
                if (PasswordChar == '\0')
                {
                    return _text;
                }
                else
                {
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < _text.Length; i++)
                    {
                        builder.Append(PasswordChar);
                    }
                    return builder.ToString();
                }
            }
        }
        #endregion
        /// <summary>
        /// When false, Tab is returned unhandled so the focus manager can shift focus.
        /// </summary>
        private bool _wantTabs = false;
        public bool WantTabs { get { return _wantTabs; } set { _wantTabs = value; } }

        private char _passwordChar = '\0';
        public char PasswordChar { get { return _passwordChar; } set { _passwordChar = value; } }
        public void Configure(string text)
        {
            Text = text;
        }

        public void Configure(int column, int row, string text)
        {
            this.SetValue(Grid.ColumnProperty, column);
            this.SetValue(Grid.RowProperty, row);
            Configure(text);
        }

        #region Text Pre Change Event
        public delegate void TextPreviewDelegate(UIDETextEdit sender, ref string text);

        protected TextPreviewDelegate _onTextPreview;
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                {
                    _eventLocker = new object();
                }
                return _eventLocker;
            }
        }
        private object _eventLocker = new object();
        public event TextPreviewDelegate OnTextPreview
        {
            add
            {
                lock (EventLocker)
                {
                    _onTextPreview += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Removing null clears every subscriber.
                    if (value == null)
                    {
                        _onTextPreview = null;
                        return;
                    }
                    _onTextPreview -= value;
                }
            }
        }

        protected virtual void NotifyOnTextPreview(ref string text)
        {
            TextPreviewDelegate handle;
            lock (EventLocker)
            {
                // Copied under the lock and invoked outside it, so a concurrent remove cannot null
                // the delegate between the check and the call.
                handle = _onTextPreview;
            }
            if (handle != null)
            {
                handle.Invoke(this, ref text);
            }
        }
        #endregion
        #region Text Post Change Event
        public delegate void TextChangedDelegate(UIDETextEdit sender, string text);

        protected TextChangedDelegate _onTextChanged;
        public event TextChangedDelegate OnTextChanged
        {
            add
            {
                lock (EventLocker)
                {
                    _onTextChanged += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                    {
                        _onTextChanged = null;
                        return;
                    }
                    _onTextChanged -= value;
                }
            }
        }

        protected virtual void NotifyOnTextChanged(string text)
        {
            TextChangedDelegate handle;
            lock (EventLocker)
            {
                handle = _onTextChanged;
            }
            if (handle != null)
            {
                handle.Invoke(this, text);
            }
        }
        #endregion

        private UIDEFocusHelper _focusHelper;

        public UIDETextEdit()
        {
            InitializeComponent();
            FocusHelper = new UIDEFocusHelper(this);
            // Focus and enabled changes redraw the border, the text colour and the cursor.
            FocusHelper.OnStatusChange += delegate(IUIDEFocusable sender) { RefreshAppearance(); };
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            FocusHelper.NotifyOnMouseEnter(sender, e);
        }

        private void _host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                double value = e.NewSize.Height;
                // A height of 40 gives a margin of 2 on each side.
                _host.Margin = new System.Windows.Thickness(value / 20, value / 20, value / 20, value / 20);
            }
        }

        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock block = sender as TextBlock;
            if (e.HeightChanged && block != null)
            {
                // Font size follows the block's height and is recomputed each time the height
                // changes.
                block.FontSize = UITools.CalculateFontSize(e.NewSize.Height);
            }
        }

        #region Refresh
        protected void RefreshAppearance()
        {
            #region Focused
            // Focused shows the text with the underscore cursor, a FocusColor border at full
            // opacity and EnabledColor text; unfocused uses a half-opacity DisabledColor border,
            // with text coloured by the Enabled state.
            if (FocusHelper.Focused)
            {
                _textblock.Text = DisplayText + "_";
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.FocusColor);
                brush.Opacity = 1;
                _border.BorderBrush = brush;
                _textblock.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);
                return;
            }
            #endregion
            #region Not Focus
            _textblock.Text = DisplayText;
            if (FocusHelper.Enabled)
            {
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.DisabledColor);
                brush.Opacity = .5;
                _border.BorderBrush = brush;
                _textblock.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);
                return;
            }
            else
            {
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.DisabledColor);
                brush.Opacity = .5;
                _border.BorderBrush = brush;
                _textblock.Foreground = new SolidColorBrush(FocusHelper.DisabledColor);
                return;
            }
            #endregion
        }
        #endregion
        #region IUIDEFocusable Members

        public Border Border
        {
            get { return _border; }
        }

        public UIDEFocusHelper FocusHelper
        {
            get
            {
                return _focusHelper;
            }

            private set
            {
                _focusHelper = value;
            }
        }
        #endregion

        #region Filter
        public delegate string UIDETextEditFilter(ActionRequestMessage actionReqMsg, string currentText);

        /// <summary>
        /// Each filter receives the message and the current text and returns the text to store;
        /// returning currentText keeps it as it was.
        /// </summary>
        private UIDETextEditFilter _filterAction;
        public UIDETextEditFilter FilterAction { get { return _filterAction; } set { _filterAction = value; } }
        private UIDETextEditFilter _filterKeypress;
        public UIDETextEditFilter FilterKeypress { get { return _filterKeypress; } set { _filterKeypress = value; } }
        #endregion
        #region IActionPerformer Members

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (!FocusHelper.Enabled) return;
            if (actionReqMsg == null) 
                return;
            if (!actionReqMsg.IsValid()) 
                return;
            if (actionReqMsg.Direction != PlayerActionDirection.Down) 
                return;
            #region Custom Filter
            // FilterAction sees every valid key-down action; its result is assigned to Text even
            // when unchanged, so both text events fire, and setting Handled skips the built-in
            // editing.
            if (FilterAction != null)
            {
                Text = FilterAction(actionReqMsg, Text);
                if (actionReqMsg.Handled)
                    return;
            }
            #endregion
            #region Process Action
            switch (actionReqMsg.Action)
            {
                // Scroll-left deletes the last character; on empty text the action stays
                // unhandled.
                case PlayerAction.Cursor_Scroll_Left:
                    if (string.IsNullOrEmpty(Text))
                        break;
                    actionReqMsg.Handled = true;
                    Text = Text.SafeSubstring(0, Text.Length - 1);
                    break;
                case PlayerAction.KeyPress:
                    #region Process Key Presses
                    // Returning with Handled false lets UIDFocusManager.PerformAction treat Tab as
                    // a focus move after this element has seen it.
                    if (!WantTabs && actionReqMsg.Key == System.Windows.Input.Key.Tab)
                    {
                        actionReqMsg.Handled = false;
                        return;
                    }
                    // FilterKeypress runs after the Tab check, so it never sees Tab while WantTabs
                    // is false.
                    if (FilterKeypress != null)
                    {
                        Text = FilterKeypress(actionReqMsg, Text);
                        if (actionReqMsg.Handled)
                            return;
                    }
                    // Backspace drops the last character through SafeSubstring.
                    if (actionReqMsg.Key == System.Windows.Input.Key.Back)
                    {
                        actionReqMsg.Handled = true;
                        Text = Text.SafeSubstring(0, Text.Length - 1);
                    }
                    // Printable keys are appended, in lower case without Shift and in upper case
                    // with it.
                    if (Alvotor.WPF.KeyUtilities.IsKeyPrintable(actionReqMsg.Key))
                    {
                        actionReqMsg.Handled = true;
                        string key = Alvotor.WPF.KeyUtilities.KeyToString(actionReqMsg.Key, actionReqMsg.IsKeyShifted);
                        if (!actionReqMsg.IsKeyShifted)
                        {
                            key = key.ToLower();
                        }
                        else
                        {
                            key = key.ToUpper();
                        }
                        Text += key;
                    }
                    #endregion
                    break;
            }
            #endregion
        }
        #endregion

    }
}
