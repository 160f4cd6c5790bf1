/*
 * A focusable scroll area built on the XAML's _scrollBox that scrolls on key-down scroll actions
 * and on mouse clicks. Through OnCanScroll it reports whether more content lies above or below the
 * view. Its FocusHelper and Border let the focus manager focus, unfocus and size it, and any
 * helper status change redraws the border. Every scroll method does nothing and returns false
 * while the helper is disabled, and that result becomes the action's Handled flag. Subclasses set
 * the content and extend RefreshAppearance.
 */
using System;
using EltaTo.AMS.Landarex.Control;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EltaTo.AMS.Landarex.UISystem;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.Scroller
{
    /// <summary>
    /// Interaction logic for UIDEScrollViewer.xaml
    /// </summary>
    public partial class UIDEScrollViewer : UserControl, IActionPerformer, IUIDEFocusable
    {
        public object ScrollContent
        {
            get
            {
                return _scrollBox.Content;
            }
            set
            {
                _scrollBox.Content = value;
            }
        }

        public void Configure(object content)
        {
            ScrollContent = content;
        }

        public void Configure(int column, int row, object content)
        {
            this.SetValue(Grid.ColumnProperty, column);
            this.SetValue(Grid.RowProperty, row);
            Configure(content);
        }
        /// <summary>
        /// When true, the default, the border brush is cleared in every state and the host margin
        /// is zero, so no focus rectangle is drawn.
        /// </summary>
        private bool _hideSelectionRectangle = true;
        public bool HideSelectionRectangle
        {
            get
            {
                return _hideSelectionRectangle;
            }
            set
            {
                _hideSelectionRectangle = value;
                RefreshAppearance();
            }
        }

        #region CanScroll
        public delegate void CanScrollDelegate(object sender, bool canScroll, bool canScrollUp, bool canScrollDown);

        protected CanScrollDelegate _onCanScroll;
        /// <summary>
        /// Lock shared by the event accessors and the notifier; it is recreated if it is ever null.
        /// </summary>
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
        public event CanScrollDelegate OnCanScroll
        {
            add
            {
                lock (EventLocker)
                {
                    _onCanScroll += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Removing null drops every subscriber at once.
                    if (value == null)
                    {
                        _onCanScroll = null;
                        return;
                    }
                    _onCanScroll -= value;
                }
            }
        }

        protected virtual void NotifyOnCanScroll(bool canScroll, bool canScrollUp, bool canScrollDown)
        {
            CanScrollDelegate handle;
            lock (EventLocker)
            {
                // The delegate is copied under the lock and invoked afterwards, so a concurrent
                // remove cannot null it between the check and the call.
                handle = _onCanScroll;
            }
            if (handle != null)
            {
                handle(this, canScroll, canScrollUp, canScrollDown);
            }
        }
        #endregion
        private UIDEFocusHelper _focusHelper;

        public UIDEScrollViewer()
        {
            InitializeComponent();
            this.RenderTransformOrigin = new Point(.5, .5);
            FocusHelper = new UIDEFocusHelper(this);
            // Any focus or enabled change redraws the border.
            FocusHelper.OnStatusChange += delegate(IUIDEFocusable sender) { RefreshAppearance(); };
            // Applies the initial look; in a subclass this runs the overriding RefreshAppearance.
            RefreshAppearance();

            _scrollBox.ScrollChanged += delegate(object sender, ScrollChangedEventArgs e)
            {
                // Example: extent 500, viewport 200 and offset 300 give canScroll and canScrollUp
                // true and canScrollDown false, since 500 − 200 is not greater than 300.
                bool canScroll = e.ExtentHeight > e.ViewportHeight;
                bool canScrollUp = e.VerticalOffset > 0;
                bool canScrollDown = e.ExtentHeight - e.ViewportHeight > e.VerticalOffset;
                NotifyOnCanScroll(canScroll, canScrollUp, canScrollDown);
            };
        }
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hands the mouse-enter to the focus helper so hover focus can be handled there.
            FocusHelper.NotifyOnMouseEnter(sender, e);
        }
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A left click scrolls one line down and a right click one line up; both do nothing
            // while disabled.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                LineDown();
            }
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            {
                LineUp();
            }
        }

        private void _host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                double value = e.NewSize.Height;
                // With the rectangle shown, a height of 80 gives a margin of 8 on each side; with
                // it hidden, the margin is zero.
                if (HideSelectionRectangle)
                {
                    _host.Margin = new System.Windows.Thickness(0);
                    return;
                }
                _host.Margin = new System.Windows.Thickness(value / 10, value / 10, value / 10, value / 10);
            }
        }

        #region Refresh
        protected virtual void RefreshAppearance()
        {
            #region Focused
            // Focused draws the border in FocusColor at full opacity, and unfocused, enabled or
            // not, uses DisabledColor at half opacity; with HideSelectionRectangle set, each
            // branch clears the brush instead.
            if (FocusHelper.Focused)
            {
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.FocusColor);
                brush.Opacity = 1;
                if (HideSelectionRectangle)
                {
                    _border.BorderBrush = null;
                    return;
                }
                _border.BorderBrush = brush;
                return;
            }
            #endregion
            #region Not Focus
            if (FocusHelper.Enabled)
            {
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.DisabledColor);
                brush.Opacity = .5;
                if (HideSelectionRectangle)
                {
                    _border.BorderBrush = null;
                    return;
                }
                _border.BorderBrush = brush;
                return;
            }
            else
            {
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.DisabledColor);
                brush.Opacity = .5;
                if (HideSelectionRectangle)
                {
                    _border.BorderBrush = null;
                    return;
                }
                _border.BorderBrush = brush;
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
        #region Actions
        public bool ScrollToHome()
        {
            // Each scroll action is refused while the focus helper is disabled; the return value
            // reports whether the call ran, not whether the offset changed.
            if (!FocusHelper.Enabled) return false;
            _scrollBox.ScrollToHome();
            return true;
        }
        public bool ScrollToEnd()
        {
            if (!FocusHelper.Enabled) return false;
            _scrollBox.ScrollToEnd();
            return true;
        }
        public bool PageUp()
        {
            if (!FocusHelper.Enabled) return false;
            _scrollBox.PageUp();
            return true;
        }
        public bool PageDown()
        {
            if (!FocusHelper.Enabled) return false;
            _scrollBox.PageDown();
            return true;
        }
        public bool LineUp()
        {
            if (!FocusHelper.Enabled) return false;
            _scrollBox.LineUp();
            return true;
        }
        public bool LineDown()
        {
            if (!FocusHelper.Enabled) return false;
            _scrollBox.LineDown();
            return true;
        }
        #endregion

        #region IActionPerformer Members

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // Only valid key-down messages are handled; actions missing from the switch leave
            // Handled unchanged so the focus manager can still use them.
            if (!FocusHelper.Enabled) return;
            if (actionReqMsg == null) 
                return;
            if (!actionReqMsg.IsValid())
                return;
            if (actionReqMsg.Direction != PlayerActionDirection.Down)
                return;
            switch (actionReqMsg.Action)
            {
                case PlayerAction.Cursor_Scroll_Up:
                    // Line scrolling handles scroll up and down here, so while this element is
                    // focused and enabled these actions never reach the focus manager's Shift.
                    actionReqMsg.Handled = LineUp();
                    break;
                case PlayerAction.Cursor_Scroll_Down:
                    actionReqMsg.Handled = LineDown();
                    break;
                case PlayerAction.Cursor_Page_Up:
                    actionReqMsg.Handled = PageUp();
                    break;
                case PlayerAction.Cursor_Page_Down:
                    actionReqMsg.Handled = PageDown();
                    break;
                case PlayerAction.Cursor_Home:
                    actionReqMsg.Handled = ScrollToHome();
                    break;
                case PlayerAction.Cursor_End:
                    actionReqMsg.Handled = ScrollToEnd();
                    break;
            }
        }
        #endregion
    }
}
