/*
 * A scrollable text list control, built on a Border whose Canvas stacks a highlight bar for the
 * middle row, the list element, and two darkening shade rectangles above and below it. Assigning
 * List rebuilds the canvas in that order. Canvas size changes size the overlays from the list's
 * row count and then hand the size to the list for layout. SelectedIndex is bound two-way to the
 * list only when RowCount is set after List, so List must be assigned first. Scrolling comes from
 * the mouse wheel, clicks on the shades and PerformAction, and UIDEFocusHelper state drives the
 * colours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Alvotor.WPF;

using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
    public class UIDETextList<T> : Border, IActionPerformer, IUIDEFocusable
    {
        #region Constructor
        /// <summary>
        /// Until List is assigned, the canvas holds only the highlight and the two shades, and
        /// handlers that read _list directly (Host_SizeChanged, ItemConverter) have nothing to work
        /// on.
        /// </summary>
        public UIDETextList()
        {
            FocusHelper = new UIDEFocusHelper(this);
            // RefreshAppearance is not called here, so the fills set below stay in place until the
            // first focus status change or List assignment.
            FocusHelper.OnStatusChange += delegate(IUIDEFocusable sender) { RefreshAppearance(); };

            SizeChanged += new System.Windows.SizeChangedEventHandler(Border_SizeChanged);

            MouseEnter += new MouseEventHandler(Border_MouseEnter);
            MouseUp += new MouseButtonEventHandler(Border_MouseUp);
            MouseWheel += new MouseWheelEventHandler(Border_MouseWheel);

            Child = _canvas;

            _canvas.ClipToBounds = true;
            _canvas.SizeChanged += new SizeChangedEventHandler(Host_SizeChanged);

            // Initial highlight fill; RefreshAppearance later replaces it with a colour based on
            // focus state.
            _rectHighlight.Fill = new SolidColorBrush(Color.FromArgb(240, 106, 90, 205));

            _canvas.Children.Add(_rectHighlight);

            // The top shade runs from dark (alpha 0xA0) at its top edge to nearly clear (0x10) at
            // its bottom. The bottom shade below is its mirror, so rows darken toward both edges.
            LinearGradientBrush lghTop = new LinearGradientBrush();
            lghTop.StartPoint = new Point(0.5, 0.0);
            lghTop.EndPoint = new Point(0.5, 1.0);
            lghTop.GradientStops.Add(new GradientStop(Color.FromArgb(0xA0,0,0,0), 0.0));
            lghTop.GradientStops.Add(new GradientStop(Color.FromArgb(0x10, 0, 0, 0), 1.0));
            _rectShadeTop.Fill = lghTop;
            // A click on a shade scrolls by one step, and its handler marks the event handled.
            _rectShadeTop.MouseUp += new MouseButtonEventHandler(ShadeTop_MouseUp);
            _canvas.Children.Add(_rectShadeTop);

            LinearGradientBrush lghBot = new LinearGradientBrush();
            lghBot.StartPoint = new Point(0.5, 0.0);
            lghBot.EndPoint = new Point(0.5, 1.0);
            lghBot.GradientStops.Add(new GradientStop(Color.FromArgb(0x10, 0, 0, 0), 0.0));
            lghBot.GradientStops.Add(new GradientStop(Color.FromArgb(0xA0, 0, 0, 0), 1.0));
            _rectShadeBot.Fill = lghBot;
            _rectShadeBot.MouseUp += new MouseButtonEventHandler(ShadeBot_MouseUp);
            _canvas.Children.Add(_rectShadeBot);

            SolidColorBrush backGround = new SolidColorBrush(Colors.Black);
            backGround.Opacity = .5;
            _canvas.Background = backGround;
        }

        /// <summary>
        /// Defaults to -1, meaning no selection until a value is set or arrives through the binding
        /// to the list.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(UIDETextList<T>), new PropertyMetadata(-1, OnSelectedIndexChanged));

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Raises OnIndexChanged first, then OnItemChanged. Any exception from the lookup, for
        /// example index -1, an out-of-range index or no list yet, is swallowed. In that case the
        /// item event still fires, carrying default(T).
        /// </summary>
        public static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is UIDETextList<T> && args.NewValue is int)
            {
                UIDETextList<T> dteTextList = obj as UIDETextList<T>;

                int index = (int)args.NewValue;

                dteTextList.NotifyOnIndexChanged(index);

                T currentItem = default(T);

                try
                {
                    currentItem = dteTextList._list.Items[index];
                }
                catch
                {
                }

                dteTextList.NotifyOnItemChanged(currentItem);
            }
        }

        private int _rowCount = 5;

        /// <summary>
        /// The getter prefers the list's own count. The setter binds SelectedIndex two-way to the
        /// list, pushes the count, and reads it back so _rowCount matches whatever the list kept.
        /// </summary>
        public int RowCount
        {
            get 
            {
                if (_list != null)
                    return _list.RowCount;

                return _rowCount; 
            }
            set 
            {
                _rowCount = value;

                if (_list != null)
                {
                    // SetBinding replaces any earlier binding on SelectedIndex, so repeated
                    // RowCount sets do not stack bindings.
                    SetBinding(SelectedIndexProperty, new Binding("SelectedIndex") { Source = _list, Mode = BindingMode.TwoWay });

                    _list.RowCount = _rowCount;

                    _rowCount = _list.RowCount;
                }
            }
        }

        private UIListTextFrameworkElement<T> _list;

        /// <summary>
        /// The value must not be null, because it is dereferenced at once. The order of the
        /// re-added children is the z-order: the highlight sits behind the list, and the shades sit
        /// on top, where they receive clicks. This setter does not set up the SelectedIndex
        /// binding.
        /// </summary>
        public UIListTextFrameworkElement<T> List
        {
            get { return _list; }
            set
            {
                _canvas.Children.Clear();

                _list = value;

                _list.RowCount = _rowCount;

                _canvas.Children.Add(_rectHighlight);
                _canvas.Children.Add(_list);
                _canvas.Children.Add(_rectShadeTop);
                _canvas.Children.Add(_rectShadeBot);

                RefreshAppearance();
            }
        }

        /// <summary>
        /// Write-only pass-through to the list, so List must be set before this is used.
        /// </summary>
        public IListItemToStringConverter ItemConverter
        {
            set { _list.ItemConverter = value; }
        }
        #endregion

        #region Fields
        private Canvas _canvas = new Canvas();

        private Rectangle _rectHighlight = new Rectangle();
        private Rectangle _rectShadeTop = new Rectangle();
        private Rectangle _rectShadeBot = new Rectangle();
        #endregion

        #region Events
        private object _eventLocker = new object();

        /// <summary>
        /// Recreates the lock object if it is null, so the event accessors always have something to
        /// lock on.
        /// </summary>
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                    _eventLocker = new object();
                return _eventLocker;
            }
        }

        public delegate void ClickDelegate();
        protected ClickDelegate _onClick;
        public event ClickDelegate OnClick
        {
            add { lock (EventLocker) _onClick += value; }

            remove
            {
                lock (EventLocker)
                {
                    // Removing a null handler clears every subscriber at once; the other two
                    // events follow the same rule.
                    if (value == null)
                        _onClick = null;
                    else
                        _onClick -= value;
                }
            }
        }

        /// <summary>
        /// The delegate is copied under the lock and invoked outside it, so handlers run without
        /// the lock held and can add or remove handlers themselves.
        /// </summary>
        protected virtual void NotifyOnClick()
        {
            ClickDelegate e;
            lock (EventLocker)
                e = _onClick;
            if (e != null)
                e();
        }

        public delegate void IndexChangedDelegate(int index);
        protected IndexChangedDelegate _onIndexChanged;
        public event IndexChangedDelegate OnIndexChanged
        {
            add { lock (EventLocker) _onIndexChanged += value; }

            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onIndexChanged = null;
                    else
                        _onIndexChanged -= value;
                }
            }
        }

        protected virtual void NotifyOnIndexChanged(int index)
        {
            IndexChangedDelegate e;
            lock (EventLocker)
                e = _onIndexChanged;
            if (e != null)
                e(index);
        }

        public delegate void ItemChangedDelegate(T item);
        protected ItemChangedDelegate _onItemChanged;
        public event ItemChangedDelegate OnItemChanged
        {
            add { lock (EventLocker) _onItemChanged += value; }

            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onItemChanged = null;
                    else
                        _onItemChanged -= value;
                }
            }
        }

        protected virtual void NotifyOnItemChanged(T item)
        {
            ItemChangedDelegate e;
            lock (EventLocker)
                e = _onItemChanged;
            if (e != null)
                e(item);
        }
        #endregion

        #region Event handlers
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            FocusHelper.NotifyOnMouseEnter(sender, e);
        }

        /// <summary>
        /// Each wheel event moves exactly one step whatever the size of Delta, and a zero delta
        /// does nothing.
        /// </summary>
        private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (List == null)
                return;

            if (e.Delta > 0)
                List.ScrollUp();
            if (e.Delta < 0)
                List.ScrollDown();
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NotifyOnClick();
        }

        /// <summary>
        /// Marking the event handled keeps it from bubbling to the Border's MouseUp, so a shade
        /// click scrolls without raising OnClick.
        /// </summary>
        private void ShadeTop_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (List != null)
                List.ScrollUp();

            e.Handled = true;
        }

        private void ShadeBot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (List != null)
                List.ScrollDown();

            e.Handled = true;
        }

        /// <summary>
        /// The padding on every side is one twentieth of the height; for example, a height of 200
        /// gives a padding of 10.
        /// </summary>
        private void Border_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                double height = e.NewSize.Height;

                Padding = new Thickness(height / 20, height / 20, height / 20, height / 20);
            }
        }

        /// <summary>
        /// rows/2 and (rows±1)/2 use integer division before multiplying. For example, 5 rows in a
        /// height of 250 give a rowHeight of 50. The highlight is at top 100 with height 50, the
        /// top shade is 0 to 100, and the bottom shade is at 150 with height 100, so only the
        /// middle row stays unshaded. This reads _list, so List must be set before the canvas is
        /// sized.
        /// </summary>
        private void Host_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (e.HeightChanged || e.WidthChanged)
            {
                double height = e.NewSize.Height;
                double width = e.NewSize.Width;

                int rows = _list.RowCount;

                double rowHeight = height / rows;

                _rectHighlight.SetValue(Canvas.TopProperty, rows / 2 * rowHeight);
                _rectHighlight.Height = rowHeight;
                _rectHighlight.Width = width;

                _rectShadeTop.Height = (rows - 1) / 2 * rowHeight;
                _rectShadeTop.Width = width;

                _rectShadeBot.SetValue(Canvas.TopProperty, (rows + 1) / 2 * rowHeight);
                _rectShadeBot.Height = (rows - 1) / 2 * rowHeight;
                _rectShadeBot.Width = width;

                // The list is laid out after the overlays, using the full canvas size.
                _list.PerformLayout(height, width);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Focused: a fully opaque border in the focus colour and a green highlight. Enabled but
        /// not focused: a half-opacity border in the disabled colour and a dark green highlight.
        /// Disabled: a fully transparent border and a grey highlight.
        /// </summary>
        protected void RefreshAppearance()
        {
            if (FocusHelper.Focused)
            {
                SolidColorBrush focused = new SolidColorBrush(FocusHelper.FocusColor);
                focused.Opacity = 1;
                BorderBrush = focused;

                _rectHighlight.Fill = new SolidColorBrush(Colors.Green);
            }
            else
            {
                if (FocusHelper.Enabled)
                {
                    SolidColorBrush border = new SolidColorBrush(FocusHelper.DisabledColor);
                    border.Opacity = 0.5;
                    BorderBrush = border;

                    _rectHighlight.Fill = new SolidColorBrush(Color.FromArgb(0xFF,0x00,0x40,0x00));
                }
                else
                {
                    SolidColorBrush border = new SolidColorBrush(FocusHelper.DisabledColor);
                    border.Opacity = 0;
                    BorderBrush = border;

                    _rectHighlight.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x30, 0x30, 0x30));
                }
            }
        }

        /// <summary>
        /// The control is itself the Border, so it returns itself.
        /// </summary>
        public Border Border
        {
            get { return this; }
        }

        private UIDEFocusHelper _focusHelper;

        public UIDEFocusHelper FocusHelper
        {
            get { return _focusHelper; }
            private set { _focusHelper = value; }
        }
        #endregion

        #region Interface Implementations
        /// <summary>
        /// Only key-down actions are handled, and the method returns early when disabled, on null
        /// or on an invalid message. Left and right scroll are left unhandled so they can be dealt
        /// with elsewhere. Scroll and page actions are marked handled even when no list is set.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (!FocusHelper.Enabled)
                return;

            if (actionReqMsg == null)
                return;

            if (!actionReqMsg.IsValid())
                return;

            if (actionReqMsg.Direction == PlayerActionDirection.Down)
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.Cursor_Scroll_Left:
                    case PlayerAction.Cursor_Scroll_Right:
                        break;

                    case PlayerAction.Cursor_Scroll_Up:
                        if (List != null)
                            List.ScrollUp();
                        actionReqMsg.Handled = true;
                        break;

                    case PlayerAction.Cursor_Scroll_Down:
                        if (List != null)
                            List.ScrollDown();
                        actionReqMsg.Handled = true;
                        break;

                    case PlayerAction.Cursor_Page_Up:
                        if (List != null)
                            List.PageUp();
                        actionReqMsg.Handled = true;
                        break;

                    case PlayerAction.Cursor_Page_Down:
                        if (List != null)
                            List.PageDown();
                        actionReqMsg.Handled = true;
                        break;

                    case PlayerAction.Enter:
                        actionReqMsg.Handled = true;
                        NotifyOnClick();
                        break;

                    case PlayerAction.KeyPress:
                        if (actionReqMsg.Key == Key.Return)
                        {
                            actionReqMsg.Handled = true;
                            NotifyOnClick();
                        }
                        // A digit jumps to the matching tenth of the list, with the result
                        // truncated: digit 5 with 30 items gives 0.5 × 30 = 15. This check is
                        // separate from the Return check above, so both are tested on every key
                        // press.
                        if (KeyUtilities.IsKeyNumber(actionReqMsg.Key))
                        {
                            int itemCount = List.Items.Count;
                            if (itemCount > 0)
                            {
                                double itemIndex = KeyUtilities.KeyToNumber(actionReqMsg.Key) / 10d;
                                // Setting the list's index flows back through the two-way binding,
                                // if there is one, into SelectedIndex, which raises the index and
                                // item events.
                                List.SelectedIndex = (int)(itemIndex * itemCount);
                            }
                            actionReqMsg.Handled = true;
                        }
                        break;
                }
        }
        #endregion
    }
}
