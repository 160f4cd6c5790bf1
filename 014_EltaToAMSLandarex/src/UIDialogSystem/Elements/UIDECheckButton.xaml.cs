/*
 * A WPF user control draws a square check box with a text label to its right. It toggles on a
 * mouse button release, and through PerformAction on a Return or Space key press or an Enter
 * action. Its focus and enabled state live in a UIDEFocusHelper created in the constructor. Each
 * status change of that helper repaints the control through RefreshAppearance, which takes its
 * colours from the helper. SetChecked is the one path that changes the state: it refuses while
 * disabled, ignores unchanged values, and otherwise raises OnStateChange before repainting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;


using Key = System.Windows.Input.Key;
using PlayerAction = EltaTo.AMS.Landarex.Control.PlayerAction;
using PlayerActionDirection = EltaTo.AMS.Landarex.Control.PlayerActionDirection;
using ActionRequestMessage = EltaTo.AMS.Landarex.Control.ActionRequestMessage;
using IActionPerformer = EltaTo.AMS.Landarex.Control.IActionPerformer;


namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements
{
    /// <summary>
    /// Interaction logic for UIDECheckBox.xaml
    /// </summary>
    public partial class UIDECheckBox : UserControl, IActionPerformer, IUIDEFocusable
    {
        /// <summary>
        /// How the UIDEButton is drawn on the screen
        /// </summary>
        public enum ButtonMode
        {
            /// <summary>
            /// Only member of the enum and the default held in _mode.
            /// </summary>
            ImageWithLabelEast
        }

        /// <summary>
        /// Current Mode of the Button
        /// </summary>
        private ButtonMode _mode = ButtonMode.ImageWithLabelEast;
        /// <summary>
        /// Current Mode of the Button
        /// </summary>
        public ButtonMode Mode 
        {
            get { return _mode; }
            set 
            {
                // Setting Mode repaints at once, which reads FocusHelper; the constructor creates
                // the helper before any caller can reach this setter.
                _mode = value;
                RefreshAppearance();
            }
        }

        /// <summary>
        /// Current State of the component, checked or unchecked.
        /// </summary>
        private bool _checked = false;
        /// <summary>
        /// Current State of the component, checked or unchecked.
        /// </summary>
        public bool Checked
        {
            // Read-only, so every change goes through SetChecked and always gets its event and
            // repaint.
            get { return _checked; }
        }
        /// <summary>
        /// Sets the current state of the component, checked or unchecked.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetChecked(bool value)
        {
            // While disabled it returns false and leaves the state, the event and the look
            // untouched; the mouse and action handlers ignore this result.
            if (!FocusHelper.Enabled) { return false; }

            // Setting the value it already has returns true with no event and no repaint, so
            // listeners never get a repeated notification.
            if (value == Checked) { return true; }

            _checked = value;
            // Listeners run before the repaint, so a handler already reads the new Checked while
            // the control still shows the old look.
            NotifyOnStateChange();
            RefreshAppearance();
            return true;
        }

        /// <summary>
        /// Label
        /// </summary>
        public string Label
        {
            // The label text is kept only in the east text block; nothing else stores it.
            get { return _txtbLabelEast.Text; }
            set { _txtbLabelEast.Text = value; }
        }
        /// <summary>
        /// Sets the Text Label of the Button
        /// </summary>
        /// <param name="label"></param>
        public void Configure(string label)
        {
            Label = label;
        }
        /// <summary>
        /// Sets the Text Label of the Button
        /// </summary>
        /// <param name="label"></param>
        public void Configure(Int32 column, Int32 row, string label)
        {
            // These are the Grid attached properties, so they place the control only when its
            // parent is a Grid.
            SetValue(Grid.ColumnProperty, column);
            SetValue(Grid.RowProperty, row);

            Configure(label);
        }

        /* Events  **********************************************************/
        private object _eventLocker = new object();

        protected object EventLocker
        {
            get
            {
                // The field is initialised at construction, so this only rebuilds the lock object
                // if something has set it to null.
                if (_eventLocker == null)
                {
                    _eventLocker = new object();
                }
                return _eventLocker;
            }
        }

        /// <summary>
        /// StateChangeDelegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="isChecked"></param>
        public delegate void StateChangeDelegate(UIDECheckBox sender, bool isChecked);

        /// <summary>
        /// Subscriber list, read and written only under EventLocker.
        /// </summary>
        protected StateChangeDelegate _onStateChange;
        /// <summary>
        /// Triggered when State is Changed
        /// </summary>
        public event StateChangeDelegate OnStateChange
        {
            add
            {
                lock (EventLocker)
                {
                    _onStateChange += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Removing null clears every subscriber at once.
                    if (value == null)
                    {
                        _onStateChange = null;
                        return;
                    }
                    _onStateChange -= value;
                }
            }
        }
        /// <summary>
        /// Executes the delegation of OnStateChange
        /// </summary>
        protected virtual void NotifyOnStateChange()
        {
            StateChangeDelegate action;
            lock (EventLocker)
            {
                // The delegate is copied under the lock and invoked outside it, so the lock is not
                // held while handlers run, and a handler that unsubscribes during the call does
                // not change the list being invoked.
                action = _onStateChange;
            }
            if (action != null)
            {
                action(this, Checked);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public UIDECheckBox()
        {
            this.InitializeComponent();
            // Centres the render origin so any scale or rotate transform pivots on the middle of
            // the control.
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            // The helper must exist before the first RefreshAppearance call below, because every
            // branch there reads it.
            FocusHelper = new UIDEFocusHelper(this);
            FocusHelper.OnStatusChange += 
                delegate (IUIDEFocusable sender) 
                { 
                    RefreshAppearance(); 
                };

            RefreshAppearance();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover is passed to the helper; any status change it raises comes back through
            // OnStatusChange and repaints.
            FocusHelper.NotifyOnMouseEnter(sender, e);
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // MouseUp fires for any button, so each button toggles the box; a disabled control
            // stays unchanged because SetChecked refuses.
            SetChecked(!Checked);
        }

        private void _host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                double newSize = e.NewSize.Height;
                // Everything scales with the host's height: for a height of 40 the margin is 4 on
                // each side, the stroke is 4 and the box is 40 by 40.
                _host.Margin = new Thickness(newSize / 10, newSize / 10, newSize / 10, newSize / 10);

                _rectangle.StrokeThickness = newSize / 10;
                _rectangle.Height = newSize;
                // Width copies height so the box stays square.
                _rectangle.Width = _rectangle.Height;
            }
        }

        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock txt = sender as TextBlock;
            if (e.HeightChanged && (txt != null))
            {
                // Gap before the label is a quarter of its height, so a label 20 high gets a left
                // margin of 5.
                txt.Margin = new Thickness(e.NewSize.Height / 4, 0, 0, 0);
            }
        }

        /// <summary>
        /// Updates the Appearance of the component
        /// </summary>
        protected void RefreshAppearance()
        {
            // Three looks, checked in this order: focused, enabled but unfocused, and disabled;
            // focus wins when the control is also enabled.
            if (FocusHelper.Focused)
            {
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.FocusColor);
                brush.Opacity = 1;
                _border.BorderBrush = brush;

                _txtbLabelEast.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);

                _rectangle.Stroke = new SolidColorBrush(FocusHelper.EnabledColor);

                if (Checked)
                {
                    RadialGradientBrush radialBrush = new RadialGradientBrush();
                    radialBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
                    // The fill is solid focus colour out to 0.3 of the radius, then fades to
                    // transparent at the edge.
                    radialBrush.GradientStops.Add(new GradientStop(FocusHelper.FocusColor, 0.3));
                    _rectangle.Fill = radialBrush;
                }
                else
                {
                    _rectangle.Fill = new SolidColorBrush(Colors.Transparent);
                }

            }
            else if (FocusHelper.Enabled)
            {
                // Unfocused but enabled: the border is the disabled colour at half opacity, while
                // the label and box outline keep the enabled colour.
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.DisabledColor);
                brush.Opacity = 0.5;
                _border.BorderBrush = brush;

                _txtbLabelEast.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);

                _rectangle.Stroke = new SolidColorBrush(FocusHelper.EnabledColor);

                if (Checked)
                {
                    RadialGradientBrush radialBrush = new RadialGradientBrush();
                    radialBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
                    // Same fill as when focused, but the solid core reaches 0.35 of the radius
                    // instead of 0.3.
                    radialBrush.GradientStops.Add(new GradientStop(FocusHelper.FocusColor, 0.35));
                    _rectangle.Fill = radialBrush;
                }
                else
                {
                    _rectangle.Fill = new SolidColorBrush(Colors.Transparent);
                }
                
            }
            else
            {
                // Disabled: the border, label, outline and checked dot all use the disabled
                // colour.
                SolidColorBrush brush = new SolidColorBrush(FocusHelper.DisabledColor);
                brush.Opacity = 0.5;
                _border.BorderBrush = brush;

                _txtbLabelEast.Foreground = new SolidColorBrush(FocusHelper.DisabledColor);

                _rectangle.Stroke = new SolidColorBrush(FocusHelper.DisabledColor);

                if (Checked)
                {
                    RadialGradientBrush radialBrush = new RadialGradientBrush();
                    radialBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
                    radialBrush.GradientStops.Add(new GradientStop(FocusHelper.DisabledColor, 0.35));
                    _rectangle.Fill = radialBrush;
                }
                else
                {
                    _rectangle.Fill = new SolidColorBrush(Colors.Transparent);
                }

            }
        }

        /* Properties */
        public Border Border
        {
            // Outside code can restyle the border, but the next repaint overwrites its
            // BorderBrush.
            get { return _border; }
        }

        private UIDEFocusHelper _focusHelper = null;
        /// <summary>
        /// UIDEFocusHelper
        /// </summary>
        public UIDEFocusHelper FocusHelper
        {
            get 
            { return _focusHelper; }
            // Assigned only in the constructor.
            private set { _focusHelper = value; }
        }

        /*  IActionPerformer  *************************************************/
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // A disabled control leaves every message with Handled unchanged.
            if (!FocusHelper.Enabled) { return; }
            // Sanity
            if (actionReqMsg == null) { return; }
            // Null messages and messages that fail IsValid are dropped the same way.
            if (!actionReqMsg.IsValid()) { return; }

            // Only the Down direction reacts, so a press and its release toggle the box once.
            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.KeyPress:
                        // Return and Space each toggle the box and mark the message handled; any
                        // other key stays unhandled.
                        if (actionReqMsg.Key == System.Windows.Input.Key.Return)
                        {
                            actionReqMsg.Handled = true;
                            SetChecked(!Checked);
                        }
                        if (actionReqMsg.Key == System.Windows.Input.Key.Space)
                        {
                            actionReqMsg.Handled = true;
                            SetChecked(!Checked);
                        }
                        break;
                    // An Enter action toggles the box whatever key it carries.
                    case PlayerAction.Enter:
                        actionReqMsg.Handled = true;
                        SetChecked(!Checked);
                        break;
                }
            }
        }

    }
}
