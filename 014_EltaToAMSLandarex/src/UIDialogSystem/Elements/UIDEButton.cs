/*
 * Implements a clickable dialog element that shows an image, a text label or both inside a border,
 * in one of five layouts chosen by Mode. Its visual state comes from a UIDEFocusHelper created in
 * the constructor. That helper's status-change event and every appearance property setter call
 * RefreshAppearance, which picks the border brush, label color and image URI for the focused,
 * enabled or disabled state. Clicks come either from a mouse-up on the control or from an action
 * message passed to PerformAction. Both are dropped while the helper is disabled; otherwise
 * NotifyOnClick runs the subscribed handlers. The layout exists only after Mode is assigned, since
 * the constructor never calls its setter.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UISystem;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements
{
    public partial class UIDEButton : UserControl, IActionPerformer, IUIDEFocusable
    {
        #region Enums

        /// <summary>
        /// Chooses how _image and _label are arranged in the border. South variants put the label
        /// under the image, or fill the border with it alone. East variants put it to the right of
        /// the image, or left-align it alone.
        /// </summary>
        public enum ButtonMode
        {
            Image,
            LabelSouth,
            LabelEast,
            ImageWithLabelSouth,
            ImageWithLabelEast
        }

        #endregion

        #region Members and Parameters

        /// <summary>
        /// These two instances are reused by every layout. A WPF element can have only one parent,
        /// so the Mode setter detaches them from their previous containers before placing them
        /// again.
        /// </summary>
        private Image _image = new Image();
        private TextBlock _label = new TextBlock();

        /// <summary>
        /// This is only a field default; no layout is built for it until the Mode setter runs.
        /// </summary>
        private ButtonMode _mode = ButtonMode.ImageWithLabelSouth;

        private Uri _focusedUri = null;
        private Uri _enabledUri = null;
        private Uri _disabledUri = null;

        /// <summary>
        /// Guards _onClick: subscribe, unsubscribe and NotifyOnClick all lock on it through
        /// EventLocker.
        /// </summary>
        private object _eventLocker = new Object();

        public delegate void ClickDelegate();

        protected ClickDelegate _onClick = null;

        private UIDEFocusHelper _focusHelper = null;

        #endregion

        #region Properties and Event Accessors

        #region Button Configuration

        public ButtonMode Mode
        {
            get { return _mode; }
            set
            {
                // Assigning the same mode again still tears down and rebuilds the content with new
                // containers.
                _mode = value;

                #region Cleanup old style

                //
                // Clean up the existing border-child control if the child is a viewbox.
                //
                if (_border.Child != null)
                {
                    // The single-label modes put _label directly in a Viewbox. Clearing that
                    // Viewbox's Child frees _label, so it can be added to a new container without
                    // InvalidOperationException.
                    Viewbox viewbox = _border.Child as Viewbox;
                    if (viewbox != null)
                        viewbox.Child = null;
                }

                //
                // Clean up the existing border-child control if the child is a stackpanel.
                //
                if (_border.Child != null)
                {
                    StackPanel panel = _border.Child as StackPanel;
                    if (panel != null)
                    {
                        //
                        // Remove every child from the stackpanel, and remove that item from any viewboxes
                        //
                        UIElement child;
                        // Clearing the panel alone would leave _label inside its Viewbox, so the
                        // Child of each Viewbox is cleared too. _image sits directly in the panel
                        // and is freed by Clear.
                        foreach(Object o in panel.Children)
                        {
                            child = o as UIElement;
                            Viewbox viewbox = child as Viewbox;
                            if (viewbox != null)
                                viewbox.Child = null;
                        }

                        panel.Children.Clear();
                    }
                }

                //
                // Clean up the existing border-child control if the child is a grid.
                //
                if (_border.Child != null)
                {
                    Grid grid = _border.Child as Grid;
                    if (grid != null)
                    {
                        //
                        // Remove every child from the grid, and remove that item from any viewboxes
                        //
                        UIElement child;
                        // Same reasoning as for the StackPanel: in ImageWithLabelSouth the label's
                        // Viewbox sits in row 1 and _image sits directly in the grid.
                        foreach (Object o in grid.Children)
                        {
                            child = o as UIElement;
                            Viewbox viewbox = child as Viewbox;
                            if (viewbox != null)
                                viewbox.Child = null;
                        }

                        grid.Children.Clear();
                    }
                }


                // This covers Image mode, where _image is the border's direct child, and any other
                // kind of child.
                _border.Child = null;

                #endregion

                //
                // Add the start child items
                //
                switch (_mode)
                {
                    // Uniform stretch keeps the image's aspect ratio while filling as much of the
                    // border as fits.
                    case ButtonMode.Image:
                        _image.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        _image.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        _image.Stretch = System.Windows.Media.Stretch.Uniform;
                        _border.Child = _image;
                        break;

                    case ButtonMode.LabelEast:
                        // Left alignment keeps the label's Viewbox at its scaled width against the
                        // left edge instead of centering it across the border.
                        Viewbox labelViewboxStretch = new Viewbox();
                        labelViewboxStretch.VerticalAlignment = VerticalAlignment.Stretch;
                        labelViewboxStretch.HorizontalAlignment = HorizontalAlignment.Left;
                        labelViewboxStretch.Child = _label;
                        _border.Child = labelViewboxStretch;
                        break;

                    case ButtonMode.LabelSouth:
                        Viewbox labelViewboxUniform = new Viewbox();
                        labelViewboxUniform.VerticalAlignment = VerticalAlignment.Stretch;
                        labelViewboxUniform.HorizontalAlignment = HorizontalAlignment.Stretch;
                        labelViewboxUniform.Child = _label;
                        _border.Child = labelViewboxUniform;
                        break;

                    case ButtonMode.ImageWithLabelEast:
                        // A horizontal StackPanel lays the image first and the label's Viewbox to
                        // its right.
                        StackPanel panel = new StackPanel();
                        panel.Orientation = Orientation.Horizontal;
                        _image.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        _image.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        _image.Stretch = System.Windows.Media.Stretch.Uniform;
                        panel.Children.Add(_image);
                        Viewbox labelViewboxStretchWithImage = new Viewbox();
                        labelViewboxStretchWithImage.VerticalAlignment = VerticalAlignment.Stretch;
                        labelViewboxStretchWithImage.HorizontalAlignment = HorizontalAlignment.Left;
                        labelViewboxStretchWithImage.Child = _label;
                        panel.Children.Add(labelViewboxStretchWithImage);
                        _border.Child = panel;
                        break;

                    case ButtonMode.ImageWithLabelSouth:
                        // The two star rows split the height 4:1, so a 100-pixel grid gives the
                        // image 80 pixels and the label 20. The image has no Grid.Row, so it stays
                        // in row 0.
                        Grid grid = new Grid();
                        grid.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = new GridLength(4, GridUnitType.Star)
                        });
                        grid.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        });

                        _image.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        _image.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        _image.Stretch = System.Windows.Media.Stretch.Uniform;
                        grid.Children.Add(_image);

                        Viewbox viewboxLabelUniformWithImage = new Viewbox();
                        viewboxLabelUniformWithImage.VerticalAlignment = VerticalAlignment.Stretch;
                        viewboxLabelUniformWithImage.HorizontalAlignment = HorizontalAlignment.Stretch;
                        viewboxLabelUniformWithImage.SetValue(Grid.RowProperty, 1);
                        viewboxLabelUniformWithImage.Child = _label;
                        grid.Children.Add(viewboxLabelUniformWithImage);

                        _border.Child = grid;
                        break;

                    // Any other value leaves the border empty.
                    default:
                        break;
                }
            }
        }

        public Uri FocusedUri
        {
            get { return _focusedUri; }
            set
            {
                _focusedUri = value;
                // Each image or label change redraws at once, using the current focus state.
                RefreshAppearance();
            }
        }

        public Uri EnabledUri
        {
            get { return _enabledUri; }
            set
            {
                _enabledUri = value;
                RefreshAppearance();
            }
        }

        public Uri DisabledUri
        {
            get { return _disabledUri; }
            set
            {
                _disabledUri = value;
                RefreshAppearance();
            }
        }

        public String Label
        {
            get { return _label.Text; }
            set 
            { 
                _label.Text = value;
                RefreshAppearance();
            }
        }

        /// <summary>
        /// Each assignment triggers RefreshAppearance, so one call redraws four times, ending after
        /// FocusedUri is set.
        /// </summary>
        public void Configure(String label, Uri enabledUri, Uri disabledUri, Uri focusedUri)
        {
            Label = label;
            EnabledUri = enabledUri;
            DisabledUri = disabledUri;
            FocusedUri = focusedUri;
        }

        public void Configure(int column, int row, String label, Uri enabledUri, Uri disabledUri, Uri focusedUri)
        {
            // Grid.Column and Grid.Row position this control only when its parent is a Grid.
            this.SetValue(Grid.ColumnProperty, column);
            this.SetValue(Grid.RowProperty, row);
            
            Configure(label, enabledUri, disabledUri, focusedUri);
        }

        #endregion

        #region OnClick

        public event ClickDelegate OnClick
        {
            add
            {
                // Handlers are combined with +=, so a handler added twice runs twice.
                lock (EventLocker)
                { _onClick += value; }
            }
            remove
            {
                lock (EventLocker)
                {
                    // Removing null clears every handler instead of being ignored.
                    if (value == null)
                        _onClick = null;
                    else
                        _onClick -= value;
                }
            }
        }

        protected object EventLocker
        {
            get
            {
                // The lock object is recreated if the field was nulled, so lock never receives
                // null.
                if (_eventLocker == null)
                    _eventLocker = new Object();

                return _eventLocker;
            }
        }

        protected virtual void NotifyOnClick()
        {
            ClickDelegate onClick;

            // The delegate is copied under the lock and invoked outside it. Handlers therefore
            // never run while the lock is held, and a concurrent remove can't clear the delegate
            // between the null check and the call.
            lock (EventLocker)
            { onClick = _onClick; }

            if (onClick != null)
                onClick();
        }

        #endregion

        /// <summary>
        /// Exposes the border to UIDEFocusable's zoom storyboards, which replace its
        /// RenderTransform.
        /// </summary>
        public Border Border
        {
            get { return _border; }
        }

        public UIDEFocusHelper FocusHelper
        {
            get { return _focusHelper; }
            private set { _focusHelper = value; }
        }

        #endregion


        public UIDEButton()
        {
            InitializeComponent();

            // Scale or rotate transforms applied to the whole control pivot around its center.
            RenderTransformOrigin = new Point(0.5f, 0.5f);

            FocusHelper = new UIDEFocusHelper(this);

            // Every Enabled, focus or color change on the helper redraws the button.
            FocusHelper.OnStatusChange += delegate (IUIDEFocusable sender)
            {
                RefreshAppearance();
            };

            // A fully transparent brush, rather than a null background, keeps the border's empty
            // areas hit-testable. Mouse enter and mouse up then fire over the whole button, not
            // only over the image or text.
            SolidColorBrush backColor = new SolidColorBrush(Colors.Black);
            backColor.Opacity = 0;
            _border.Background = backColor;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Forwards the event to the helper, which raises OnMouseEnter with this button as the
            // focusable; focus itself is not changed here.
            FocusHelper.NotifyOnMouseEnter(sender, e);
        }

        #region UserControl events

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // MouseUp arrives for any mouse button, so any button counts as a click while the
            // helper is enabled.
            if (!FocusHelper.Enabled)
                return;

            NotifyOnClick();
        }

        #endregion

        #region Controls Events

        private void _border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only changes are ignored because padding and font size depend on height alone.
            if (e.HeightChanged)
            {
                double height = e.NewSize.Height;

                // Padding is one twentieth of the height on every side; for example, a height of
                // 200 gives 10 pixels.
                _border.Padding = new Thickness(height / 20f, height / 20f, height / 20f, height / 20f);

                // The font size is recomputed from the height only in ImageWithLabelEast; other
                // modes keep the current FontSize.
                if (Mode == ButtonMode.ImageWithLabelEast)
                {
                    _label.FontSize = UITools.CalculateFontSize(height, 1);
                }
            }
        }

        #endregion

        private void ApplyImageSource(System.Windows.Controls.Image image, Uri uri)
        {
            // A null image or URI returns without touching Source, so the previous picture stays.
            // RefreshAppearance sets Source to null itself when no URI applies.
            if (image == null)
                return;

            if (uri == null)
                return;

            try
            {
                BitmapImage temp = new BitmapImage();
                temp.BeginInit();
                // OnLoad reads the whole image into memory during EndInit, so load errors surface
                // inside this try and the source is not kept open afterwards.
                temp.CacheOption = BitmapCacheOption.OnLoad;
                temp.UriSource = uri;
                temp.EndInit();

                if (temp != null)
                    image.Source = temp;
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, and the image keeps its previous Source.
                Console.WriteLine("Button Image Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks three states in priority order: focused, enabled, disabled. Focused shows an
        /// opaque FocusColor border, the enabled label color and FocusedUri, falling back to
        /// EnabledUri. Enabled shows a transparent border and EnabledUri. Disabled shows a
        /// transparent border, the disabled label color and DisabledUri, falling back to
        /// EnabledUri. When no URI applies, the image is cleared.
        /// </summary>
        protected void RefreshAppearance()
        {
            // Focus is checked before Enabled. While the helper is being disabled it raises a
            // status change with Focused still true, so this branch runs once before the disabled
            // branch.
            if (FocusHelper.Focused)
            {
                SolidColorBrush backColor = new SolidColorBrush(FocusHelper.FocusColor);
                backColor.Opacity = 1f;
                _border.BorderBrush = backColor;
                _label.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);

                if (FocusedUri != null)
                    ApplyImageSource(_image, FocusedUri);
                else if (EnabledUri != null)
                    ApplyImageSource(_image, EnabledUri);
                else
                    _image.Source = null;
            }
            else
            {
                if (FocusHelper.Enabled)
                {
                    SolidColorBrush backColor = new SolidColorBrush(FocusHelper.DisabledColor);
                    // Opacity 0 hides the border line without changing its thickness, so moving
                    // focus doesn't shift the layout.
                    backColor.Opacity = 0f;
                    _border.BorderBrush = backColor;
                    _label.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);

                    if (EnabledUri != null)
                        ApplyImageSource(_image, EnabledUri);
                    else
                        _image.Source = null;
                }
                else
                {
                    SolidColorBrush backColor = new SolidColorBrush(FocusHelper.DisabledColor);
                    backColor.Opacity = 0f;
                    _border.BorderBrush = backColor;
                    _label.Foreground = new SolidColorBrush(FocusHelper.DisabledColor);

                    if (DisabledUri != null)
                        ApplyImageSource(_image, DisabledUri);
                    else if (EnabledUri != null)
                        ApplyImageSource(_image, EnabledUri);
                    else
                        _image.Source = null;
                }
            }
        }

        #region IActionPerformer

        /// <summary>
        /// Acts only while enabled, and only on a non-null, valid request whose direction is Down.
        /// An Enter action or a Return key press marks the request handled and clicks; every other
        /// action leaves Handled unchanged.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (!FocusHelper.Enabled)
                return;

            if (actionReqMsg == null)
                return;

            if (!actionReqMsg.IsValid())
                return;

            if (actionReqMsg.Direction != PlayerActionDirection.Down)
                return;

            switch (actionReqMsg.Action)
            {
                case PlayerAction.Enter:
                    // Handled is set before the click handlers run, so it is already true if a
                    // handler inspects the message.
                    actionReqMsg.Handled = true;
                    NotifyOnClick();
                    break;

                case PlayerAction.KeyPress:
                    if(actionReqMsg.Key == Key.Return)
                    {
                        actionReqMsg.Handled = true;
                        NotifyOnClick();
                    }
                    break;
            }
        }

        #endregion
    }
}
