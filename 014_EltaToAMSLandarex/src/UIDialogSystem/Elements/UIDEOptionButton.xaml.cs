/*
 * A radio-style option button: a UserControl with an ellipse indicator and a label on its east
 * side, where checking one button unchecks every button in its GroupMembers list. Mouse clicks,
 * Enter, Return and Space all go to SetChecked(true). SetChecked refuses when disabled, raises
 * OnStateChange and repaints. RefreshAppearance picks the border, label and ellipse colours from
 * the focus helper's focused and enabled state together with Checked, and runs again on every
 * focus status change. Callers fill GroupMembers; the button does not add itself or make the link
 * two-way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements
{
    /// <summary>
    /// Interaction logic for UIDEOptionButton.xaml
    /// </summary>
    public partial class UIDEOptionButton : UserControl, EltaTo.AMS.Landarex.Control.IActionPerformer, IUIDEFocusable
    {
        #region Constructor
        public UIDEOptionButton()
        {
            InitializeComponent();
            RenderTransformOrigin = new Point(0.5, 0.5);

            FocusHelper = new UIDEFocusHelper(this);
            FocusHelper.OnStatusChange += delegate(IUIDEFocusable sender) { RefreshAppearance(); };

            RefreshAppearance();
        }

        /// <summary>
        /// This enum has a single value, and setting Mode repaints the control.
        /// </summary>
        public enum ButtonMode
        {
            ImageWithLabelEast
        }
        #endregion

        #region Properties
        private ButtonMode _mode;

        public ButtonMode Mode
        {
            get { return _mode; }

            set
            {
                _mode = value;

                RefreshAppearance();
            }
        }

        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
        }

        /// <summary>
        /// Returns false only when disabled. It returns true both when the state is already as
        /// requested and after a change. Group members are cleared before this button's state
        /// changes, so their OnStateChange(false) events fire before this one's true.
        /// SetChecked(false) never walks a group, so members do not recurse back.
        /// </summary>
        public bool SetChecked(bool value)
        {
            if (!FocusHelper.Enabled)
                return false;

            // return if the check state is the same as before.
            if (value == Checked)
                return true;

            // A disabled member returns false from its own SetChecked and stays checked, so two
            // buttons in a group can end up checked.
            if (value == true && Checked == false)
                foreach (var member in GroupMembers)
                    member.SetChecked(false);

            _checked = value;

            NotifyOnStateChange();

            RefreshAppearance();

            return true;
        }

        public String Label
        {
            get
            {
                return _txtbLabelEast.Text;
            }

            set
            {
                _txtbLabelEast.Text = value;
            }
        }

        public void Configure(String label)
        {
            Label = label;
        }

        public void Configure(int column, int row, String label)
        {
            SetValue(Grid.ColumnProperty, column);
            SetValue(Grid.RowProperty, row);

            Configure(label);
        }

        /// <summary>
        /// The live list is returned for callers to fill. If a button lists itself, the uncheck
        /// loop is a no-op for it, because it is still unchecked at that point.
        /// </summary>
        private List<UIDEOptionButton> _groupMembers = new List<UIDEOptionButton>();

        public List<UIDEOptionButton> GroupMembers
        {
            get { return _groupMembers; }
        }
        #endregion

        #region Events
        private object _eventLocker = new object();

        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                    _eventLocker = new object();
                return _eventLocker;
            }
        }

        /// <summary>
        /// Handlers receive the button and its new Checked value.
        /// </summary>
        public delegate void StateChangeDelegate(UIDEOptionButton sender, bool isChecked);
        protected StateChangeDelegate _onStateChange;
        public event StateChangeDelegate OnStateChange
        {
            add { lock (EventLocker) _onStateChange += value; }

            remove
            {
                lock (EventLocker)
                {
                    // Removing a null handler clears every subscriber.
                    if (value == null)
                        _onStateChange = null;
                    else
                        _onStateChange -= value;
                }
            }
        }

        /// <summary>
        /// The delegate is copied under the lock and invoked outside it, so handlers can change
        /// subscriptions safely.
        /// </summary>
        protected virtual void NotifyOnStateChange()
        {
            StateChangeDelegate e;
            lock (EventLocker)
                e = _onStateChange;
            if (e != null)
                e(this, Checked);
        }
        #endregion

        #region Event handlers
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            FocusHelper.NotifyOnMouseEnter(sender, e);
        }

        /// <summary>
        /// A click always tries to check. Clicking an already checked button changes nothing, so a
        /// click can never uncheck it.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SetChecked(true);
        }

        /// <summary>
        /// Margin and ellipse stroke are each a tenth of the host height, and the ellipse is a
        /// square at full height. For example, a height of 40 gives a margin of 4, a stroke of 4
        /// and a 40×40 ellipse.
        /// </summary>
        private void _host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                Double hostHeight = e.NewSize.Height;

                _host.Margin = new Thickness(hostHeight / 10, hostHeight / 10, hostHeight / 10, hostHeight / 10);

                _ellipse.StrokeThickness = hostHeight / 10;
                _ellipse.Height = hostHeight;
                _ellipse.Width = _ellipse.Height;
            }
        }

        /// <summary>
        /// The label's left gap is a quarter of its own height; for example, a height of 20 gives
        /// 5.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;

            if (e.HeightChanged && tb != null)
            {
                tb.Margin = new Thickness(e.NewSize.Height / 4, 0, 0, 0);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The checked dot is a radial gradient that is solid up to offset 0.3 (focused) or 0.35
        /// and fades to transparent at the rim. Disabled state switches the label, stroke and dot
        /// to the disabled colour, while the border stays at half opacity in both unfocused states.
        /// </summary>
        protected void RefreshAppearance()
        {
            if (FocusHelper.Focused)
            {
                SolidColorBrush focused = new SolidColorBrush(FocusHelper.FocusColor);
                focused.Opacity = 1;
                _border.BorderBrush = focused;

                _txtbLabelEast.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);

                _ellipse.Stroke = new SolidColorBrush(FocusHelper.EnabledColor);

                if (Checked)
                {
                    RadialGradientBrush dotBrush = new RadialGradientBrush();
                    dotBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                    dotBrush.GradientStops.Add(new GradientStop(FocusHelper.FocusColor, 0.3));
                    _ellipse.Fill = dotBrush;
                }
                else
                    _ellipse.Fill = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                if (FocusHelper.Enabled)
                {
                    SolidColorBrush border = new SolidColorBrush(FocusHelper.DisabledColor);
                    border.Opacity = 0.5;
                    _border.BorderBrush = border;

                    _txtbLabelEast.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);

                    _ellipse.Stroke = new SolidColorBrush(FocusHelper.EnabledColor);

                    if (Checked)
                    {
                        RadialGradientBrush dotBrush = new RadialGradientBrush();
                        dotBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                        dotBrush.GradientStops.Add(new GradientStop(FocusHelper.FocusColor, 0.35));
                        _ellipse.Fill = dotBrush;
                    }
                    else
                        _ellipse.Fill = new SolidColorBrush(Colors.Transparent);
                }
                else
                {
                    SolidColorBrush border = new SolidColorBrush(FocusHelper.DisabledColor);
                    border.Opacity = 0.5;
                    _border.BorderBrush = border;

                    _txtbLabelEast.Foreground = new SolidColorBrush(FocusHelper.DisabledColor);

                    _ellipse.Stroke = new SolidColorBrush(FocusHelper.DisabledColor);

                    if (Checked)
                    {
                        RadialGradientBrush dotBrush = new RadialGradientBrush();
                        dotBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                        dotBrush.GradientStops.Add(new GradientStop(FocusHelper.DisabledColor, 0.35));
                        _ellipse.Fill = dotBrush;
                    }
                    else
                        _ellipse.Fill = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Returns the inner border element, not the control itself.
        /// </summary>
        public Border Border
        {
            get { return _border; }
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
        /// Enter, Return and Space all check the button and mark the message handled; other actions
        /// and key-up messages are left unhandled.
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
                    case PlayerAction.Enter:
                        actionReqMsg.Handled = true;
                        SetChecked(true);
                        break;

                    case PlayerAction.KeyPress:
                        if (actionReqMsg.Key == Key.Return)
                        {
                            actionReqMsg.Handled = true;
                            SetChecked(true);
                        }
                        if (actionReqMsg.Key == Key.Space)
                        {
                            actionReqMsg.Handled = true;
                            SetChecked(true);
                        }
                        break;
                }
        }
        #endregion
    }
}
