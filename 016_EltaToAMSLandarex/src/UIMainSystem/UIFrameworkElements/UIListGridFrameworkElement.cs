/*
 * Renders a vertical, scrollable list of media items as a stack of drawn cells. The item at
 * SelectedIndex sits in an enlarged middle cell, and its neighbours fill the rows above and below.
 * PerformLayout builds the cells and three animation storyboards from the size passed in, and
 * PopulateGrid maps items onto cells whenever the selection or the list changes. ScrollUp,
 * ScrollDown, PageUp and PageDown drive a small state machine: the focused cell shrinks, the whole
 * element slides by a row or a page, SelectedIndex moves when the slide completes, and the focused
 * cell grows back. Cover art comes from the player core's memory cache, and cells still waiting
 * for art are recorded so a later availability event can fill them in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Core.Video;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Storage;
using System.Collections.Specialized;

namespace EltaTo.AMS.Landarex.UIMainSystem.UIFrameworkElements
{
    /// <summary>
    /// All visuals are DrawingVisual cells held directly in a VisualCollection. The
    /// MediaItemWithArt constraint supplies the ArtMD5 key that every art lookup below uses.
    /// </summary>
    public class UIListGridFrameworkElement<T> : FrameworkElement where T : MediaItemWithArt
    {

        /// <summary>
        /// The default of -1 means nothing is selected. PopulateGrid stops before placing any item
        /// while the value is negative, so items appear only once an index is set here or through
        /// the binding.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int),
            typeof(UIListGridFrameworkElement<T>),
            new PropertyMetadata(-1, OnSelectedIndexChanged));
        public int SelectedIndex
        {
            get
            {
                return (int)GetValue(SelectedIndexProperty);
            }
            set
            {
                SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Any change, whether it comes from navigation, from the binding to Items or from other
        /// code, repopulates the grid so the new selected item lands in the focused row. The
        /// NewValue check is only a type guard; PopulateGrid reads the value back through
        /// SelectedIndex.
        /// </summary>
        public static void OnSelectedIndexChanged(DependencyObject obj,
           DependencyPropertyChangedEventArgs args)
        {
            if (obj != null &&
                obj is UIListGridFrameworkElement<T> == true &&
                args.NewValue is int)
            {
                ((UIListGridFrameworkElement<T>)obj).PopulateGrid();
            }
        }

        #region Local Variables
        /// <summary>
        /// Size supplied by the host through PerformLayout(height, width); layout is skipped while
        /// either dimension is zero or negative.
        /// </summary>
        private double _actualWidth;
        private double _actualHeight;
        private PlayerCore _core;
        /// <summary>
        /// The RowCount setter keeps this odd and within 5 to 15, so a single middle row exists for
        /// the focused cell.
        /// </summary>
        private int _rowCount = 15;
        private double _artAspectRatio = 0.7;
        private bool _continuousDisplay = true;
        /// <summary>
        /// Insets are fractions of a slot's height (top, bottom) or of its width (left, right). A
        /// negative left, right or bottom is a marker that PerformLayout replaces with another
        /// edge's value.
        /// </summary>
        private double _cellInsetTop = 0.01;
        private double _cellInsetLeft = -1;
        private double _cellInsetRight = -1;
        private double _cellInsetBottom = 0.01;
        /// <summary>
        /// Bound list that supplies the items and, through the binding set up in the constructor,
        /// the selected index.
        /// </summary>
        private ItemWithArtList<T> _items;
        private VisualCollection _visualChildren;
        /// <summary>
        /// Holds RowCount * 3 cells: one visible page, plus a full page of off-screen rows above
        /// and another below, so a page scroll has content to slide in.
        /// </summary>
        private Cell[] _grid;
        /// <summary>
        /// Index into _grid of the cell that shows the selected item; -1 until the first layout.
        /// </summary>
        private int _focusedCellRow = -1;
        private Cell _focusedCell;
        /// <summary>
        /// Translation applied to the whole element; the scrolling storyboards animate its Y value.
        /// </summary>
        private TranslateTransform _scrollXform;
        private ScaleTransform _focusArtXform;
        /// <summary>
        /// Scale the focused cell rests at between navigations; the growing storyboard animates
        /// back to these values.
        /// </summary>
        private double _focusArtScaleX = 1.2;
        private double _focusArtScaleY = 1.2;
        /// <summary>
        /// Current step of the navigation state machine. Its default value is Stopped, the first
        /// enum member.
        /// </summary>
        private NavState _navState;
        private NavAction _navAction;
        /// <summary>
        /// Action pressed while a scroll was running. None means the focused cell grows back after
        /// the current scroll ends instead of another scroll following.
        /// </summary>
        private NavAction _navNextAction;
        /// <summary>
        /// Animation durations in seconds, each with a floor of 0.01 applied by its setter.
        /// </summary>
        private double _focusAnimationSpeedShrink = 0.1;
        private double _focusAnimationSpeedGrow = 0.1;
        private double _scrollAnimationSpeed = 0.1;
        /// <summary>
        /// Speed ratios indexed by _navSpeed. Repeated presses of the same action step through
        /// them, so holding a key reaches up to eight times the base speed.
        /// </summary>
        private double[] _scrollAnimationSpeedFactor = { 1, 2, 4, 8 };
        private double _pageAnimationSpeed = 0.3;
        private double[] _pageAnimationSpeedFactor = { 1, 2, 4, 8 };
        /// <summary>
        /// Index into the speed factor arrays. It is set to 1 whenever a navigation starts, so the
        /// first scroll already runs at factor 2.
        /// </summary>
        private int _navSpeed = 4;
        private Storyboard _navAniSB_Step1_Shrinking;
        /// <summary>
        /// One storyboard per NavAction value, indexed by the enum's integer value. The None slot
        /// holds an animation with no target value.
        /// </summary>
        private Storyboard[] _navAniSB_Step2_Scrolling;
        private Storyboard _navAniSB_Step3_Growing;
        private CoverArtMemoryCache.CoverArtAvailableDelegate _onCoverArtAvailable;
        /// <summary>
        /// Maps a normalized art key (trimmed, upper case) to every cell showing that art, together
        /// with the image size each cell requested. PopulateGrid rebuilds it from scratch each
        /// time.
        /// </summary>
        private Dictionary<string, List<VisibleArtCell>> _visibleArt = new Dictionary<string, List<VisibleArtCell>>();
        #endregion

        /// <summary>
        /// Both arguments are required and are checked before any handler is attached or the
        /// binding is set.
        /// </summary>
        public UIListGridFrameworkElement(PlayerCore core, ItemWithArtList<T> items)
        {
            if (core == null)
            {
                throw new ArgumentNullException("Player Core");
            }
            Core = core;
            if (items == null)
            {
                throw new ArgumentNullException("VProgram Items");
            }
            Items = items;
            // Every image the memory cache reports reaches ShowVisibleArt, which only touches
            // cells recorded by the latest PopulateGrid.
            _onCoverArtAvailable = new CoverArtMemoryCache.CoverArtAvailableDelegate(Core_OnCoverArtAvailable);
            Core.OnMemoryCoverArtAvailable += _onCoverArtAvailable;

            // Refresh the list if the items CHANGE (like Filter/Search)
            Items.PropertyChanged += delegate (object obj, PropertyChangedEventArgs args)
            {
                // Only the Count property triggers a repopulate; other property changes on the
                // list are ignored here.
                if (args.PropertyName.Equals("Count"))
                {
                    // Re-Display the Grid
                    PopulateGrid();
                }
            };

            // Refresh the list when the collection changes
            Items.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
            { 
                // Re-Display the Grid
                PopulateGrid();

                // PopulateGrid does nothing before the first layout, and the art requests below
                // need _grid[0] for the cell size, so both depend on layout having run.
                if (_grid == null)
                {
                    return;
                }

                // Prepare the cover art
                int height = (int)_grid[0].Bounds.Height;
                int width = (int)_grid[0].Bounds.Width;
                // Requests every item's art at the two sizes PopulateGrid uses: cell size, and
                // double size for the focused cell. The returned images are not used here.
                foreach (T item in Items)
                {
                    Core.GetVideoCoverArt_FromMemory(item.ArtMD5, height, width);
                    Core.GetVideoCoverArt_FromMemory(item.ArtMD5, height * 2, width * 2);
                }
            };

            // Binding to the list's own SelectedIndex keeps the two in step. A selection made on
            // the list repopulates this grid, and TwoWay mode sends values set here back to the
            // list.
            Binding binding = new Binding("SelectedIndex");
            binding.Source = Items;
            binding.Mode = BindingMode.TwoWay;
            SetBinding(SelectedIndexProperty, binding);

            _navSpeed = _scrollAnimationSpeedFactor.Length;

            // One scrolling storyboard for each navigation action
            _navAniSB_Step2_Scrolling = new Storyboard[Enum.GetValues(typeof(NavAction)).Length];

            // Creating the VisualCollection with this element as parent makes each added cell a
            // visual child. The two overrides further down expose that collection to WPF.
            _visualChildren = new VisualCollection(this);

            // The transform names are registered on Loaded, and the storyboards look up their
            // targets by those names. Navigation animations therefore depend on the element having
            // been loaded.
            Loaded += new RoutedEventHandler(OnLoaded);

            // Prepare some transforms
            _scrollXform = new TranslateTransform();
            _scrollXform.X = 0;
            _scrollXform.Y = 0;
            // Translating the whole element moves every cell at once; the cells keep fixed bounds.
            this.RenderTransform = _scrollXform;
            // PerformLayout applies this scale to the focused cell only and centres it on that
            // cell.
            _focusArtXform = new ScaleTransform();
            _focusArtXform.ScaleX = _focusArtScaleX;
            _focusArtXform.ScaleY = _focusArtScaleY;
        }

        /// <summary>
        /// The kind argument is ignored; cells are matched only by MD5 key and by size.
        /// </summary>
        void Core_OnCoverArtAvailable(object sender, String md5, MediaKind kind, int height, int width, BitmapImage img)
        {
            ShowVisibleArt(md5, img, height, width);
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // RegisterName adds the transforms to the element's name scope, so the target names
            // "ScrollXform" and "FocusArtXform" resolve when the storyboards are begun with this
            // element.
            RegisterName("ScrollXform", _scrollXform);
            RegisterName("FocusArtXform", _focusArtXform);
        }

        public PlayerCore Core
        {
            get
            {
                return _core;
            }
            private set
            {
                _core = value;
            }
        }

        public ItemWithArtList<T> Items
        {
            get
            {
                return _items;
            }
            private set
            {
                _items = value;
            }
        }

        public int RowCount
        {
            get
            {
                return _rowCount;
            }
            set
            {
                // The equality check compares the raw value. An even value then drops by one, and
                // the result is clamped: 10 becomes 9, 4 becomes 3 and then 5, and 20 becomes 19
                // and then 15. Each accepted change rebuilds the layout.
                if (_rowCount == value)
                {
                    return;
                }
                _rowCount = value;
                if ((_rowCount % 2) == 0)
                {
                    _rowCount--;
                }
                if (_rowCount < 5)
                {
                    _rowCount = 5;
                }
                if (_rowCount > 15)
                {
                    _rowCount = 15;
                }
                PerformLayout();
            }
        }

        public double ArtAspectRatio
        {
            get
            {
                return _artAspectRatio;
            }
            set
            {
                if (_artAspectRatio == value)
                {
                    return;
                }
                // PerformLayout does not read this value; setting it only rebuilds the layout.
                _artAspectRatio = value;
                PerformLayout();
            }
        }

        public bool ContinuousDisplay
        {
            get
            {
                return _continuousDisplay;
            }
            set
            {
                // Setting this does not repopulate; it takes effect at the next PopulateGrid. When
                // it is false the list does not wrap, and rows beyond the first and last item stay
                // blank.
                _continuousDisplay = value;
            }
        }

        /// <summary>
        /// Controls the cell inset propety of top boundage
        /// </summary>
        public double CellInsetTop
        {
            get
            {
                return _cellInsetTop;
            }
            set
            {
                // Clamped to 0..50. Unlike the other edges, a negative top becomes 0, because top
                // is the edge the others fall back to.
                if (_cellInsetTop != value)
                {
                    _cellInsetTop = value;
                    if (_cellInsetTop < 0)
                    {
                        _cellInsetTop = 0;
                    }
                    if (_cellInsetTop > 50)
                    {
                        _cellInsetTop = 50;
                    }
                    PerformLayout();
                }
            }
        }

        /// <summary>
        /// Controls the cell inset propety of left boundage
        /// </summary>
        public double CellInsetLeft
        {
            get
            {
                return _cellInsetLeft;
            }
            set
            {
                if (_cellInsetLeft != value)
                {
                    // Negative values are stored as -1, which PerformLayout reads as "use the top
                    // inset".
                    _cellInsetLeft = value;
                    if (_cellInsetLeft < 0)
                    {
                        _cellInsetLeft = -1;
                    }
                    if (_cellInsetLeft > 50)
                    {
                        _cellInsetLeft = 50;
                    }
                    PerformLayout();
                }
            }
        }

        /// <summary>
        /// Controls the cell inset propety of right boundage
        /// </summary>
        public double CellInsetRight
        {
            get
            {
                return _cellInsetRight;
            }
            set
            {
                if (_cellInsetRight != value)
                {
                    // Negative values are stored as -1, which PerformLayout reads as "use the left
                    // inset".
                    _cellInsetRight = value;
                    if (_cellInsetRight < 0)
                    {
                        _cellInsetRight = -1;
                    }
                    if (_cellInsetRight > 50)
                    {
                        _cellInsetRight = 50;
                    }
                    PerformLayout();
                }
            }
        }

        /// <summary>
        /// Controls the cell inset propety of bottom boundage
        /// </summary>
        public double CellInsetBottom
        {
            get
            {
                return _cellInsetBottom;
            }
            set
            {
                if (_cellInsetBottom != value)
                {
                    // Negative values are stored as -1, which PerformLayout reads as "use the top
                    // inset".
                    _cellInsetBottom = value;
                    if (_cellInsetBottom < 0)
                    {
                        _cellInsetBottom = -1;
                    }
                    if (_cellInsetBottom > 50)
                    {
                        _cellInsetBottom = 50;
                    }
                    PerformLayout();
                }
            }
        }

        /// <summary>
        /// Controls the cell inset propety of left,right,top,bottom boundage
        /// </summary>
        public Rect CellInset
        {
            get
            {
                // Width and height are floored at 0, so -1 markers on right or bottom yield a
                // zero-size rectangle.
                return new Rect(_cellInsetLeft, _cellInsetTop,
                    Math.Max(0.0, _cellInsetRight - _cellInsetLeft), Math.Max(0.0, _cellInsetBottom - _cellInsetTop));
            }
            set
            {
                // Each edge is compared and clamped exactly like its own property, and the layout
                // is rebuilt at most once, however many edges changed.
                bool doPerformLayout = false;

                if (_cellInsetTop != value.Top)
                {
                    _cellInsetTop = value.Top;
                    if (_cellInsetTop < 0)
                    {
                        _cellInsetTop = 0;
                    }
                    if (_cellInsetTop > 50)
                    {
                        _cellInsetTop = 50;
                    }
                    doPerformLayout = true;
                }

                if (_cellInsetLeft != value.Left)
                {
                    _cellInsetLeft = value.Left;
                    if (_cellInsetLeft < 0)
                    {
                        _cellInsetLeft = -1;
                    }
                    if (_cellInsetLeft > 50)
                    {
                        _cellInsetLeft = 50;
                    }
                    doPerformLayout = true;
                }

                if (_cellInsetRight != value.Right)
                {
                    _cellInsetRight = value.Right;
                    if (_cellInsetRight < 0)
                    {
                        _cellInsetRight = -1;
                    }
                    if (_cellInsetRight > 50)
                    {
                        _cellInsetRight = 50;
                    }
                    doPerformLayout = true;
                }

                if (_cellInsetBottom != value.Bottom)
                {
                    _cellInsetBottom = value.Bottom;
                    if (_cellInsetBottom < 0)
                    {
                        _cellInsetBottom = -1;
                    }
                    if (_cellInsetBottom > 50)
                    {
                        _cellInsetBottom = 50;
                    }
                    doPerformLayout = true;
                }

                if (doPerformLayout)
                {
                    PerformLayout();
                }
            }
        }

        /// <summary>
        /// These two overrides are how WPF finds the cells for rendering and hit testing, since
        /// they are not held by a panel.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return _visualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index >= 0 && index < _visualChildren.Count)
            {
                return _visualChildren[index];
            }
            throw new ArgumentOutOfRangeException();
        }

        public double FocusArtScaleX
        {
            get
            {
                return _focusArtScaleX;
            }
            set
            {
                // Clamped to 0.1..10 and applied to the live transform at once. PerformLayout then
                // rebuilds the growing storyboard so it animates back to the new scale.
                _focusArtScaleX = value;
                if (_focusArtScaleX < .1)
                {
                    _focusArtScaleX = .1;
                }
                if (_focusArtScaleX > 10)
                {
                    _focusArtScaleX = 10;
                }
                _focusArtXform.ScaleX = _focusArtScaleX;
                PerformLayout();
            }
        }

        public double FocusArtScaleY
        {
            get
            {
                return _focusArtScaleY;
            }
            set
            {
                // Same clamping as ScaleX, applied to the vertical scale.
                _focusArtScaleY = value;
                if (_focusArtScaleY < .1)
                {
                    _focusArtScaleY = .1;
                }
                if (_focusArtScaleY > 10)
                {
                    _focusArtScaleY = 10;
                }
                _focusArtXform.ScaleY = _focusArtScaleY;
                PerformLayout();
            }
        }

        /// <summary>
        /// Performs the layout of the cells if the actual height or width has changed.
        /// </summary>
        /// <param name="actualHeight"></param>
        /// <param name="actualWidth"></param>
        public void PerformLayout(double actualHeight, double actualWidth)
        {
            // The host must call this with the element's size; the element never reads ActualWidth
            // or ActualHeight itself. Repeating a call with the same size does nothing.
            if (_actualHeight != actualHeight || _actualWidth != actualWidth)
            {
                _actualHeight = actualHeight;
                _actualWidth = actualWidth;
                PerformLayout();
            }
        }

        /// <summary>
        /// Private Method for performming reference layout.
        /// </summary>
        private void PerformLayout()
        {
            double actualHeight = _actualHeight;
            double actualWidth = _actualWidth;

            // With no usable size nothing is rebuilt, and the previous cells and storyboards stay
            // in place.
            if (actualHeight <= 0 || actualWidth <= 0)
            {
                return;
            }

            // All old cells are discarded. PopulateGrid, called at the end, rebuilds the art map
            // for the new cells.
            _visualChildren.Clear();

            _grid = null;

            // For example, a height of 600 with RowCount 15 gives 40-pixel slots spanning the full
            // width.
            double slotHeight = actualHeight / RowCount;
            double slotWidth = actualWidth;

            // Create our transfom variables,  for where to put the columns
            double top = (int)(slotHeight * CellInsetTop);
            double left = 0;
            double right = 0;
            double bottom = 0;
            // Insets are truncated to whole pixels: the default top of 0.01 on a 40-pixel slot is
            // 0.4, which becomes 0. With the default -1 markers, left equals top and right equals
            // left, so the horizontal insets follow the top inset.
            if (CellInsetBottom < 0)
            {
                bottom = top;
            }
            else
            {
                bottom = (int)(slotHeight * CellInsetBottom);
            }

            if (CellInsetLeft < 0)
            {
                left = top;
            }
            else
            {
                left = (int)(slotWidth * CellInsetLeft);
            }

            if (CellInsetRight < 0)
            {
                right = left;
            }
            else
            {
                right = (int)(slotWidth * CellInsetRight);
            }

            double buffer = 0;

            // For RowCount 15 this is 22, the middle of the 45 cells. Cells 15 to 29 are on
            // screen, and cell 22 is the 8th of those 15, the centre.
            _focusedCellRow = RowCount * 3 / 2;
            _grid = new Cell[RowCount * 3]; // keep an extra invisible row at the top and bottom
            
            for (int i = 0; i < RowCount * 3; i++)
            {
                // Cell i's top lies (i - RowCount) slots from the element's top, so cells
                // 0..RowCount-1 sit above the visible area and cells from 2 * RowCount on sit
                // below it. Example: with 40-pixel slots and RowCount 15, cell 22 starts at -600 +
                // 880 = 280.
                _grid[i] = new Cell(new Rect(
                    buffer + left,
                    -(slotHeight * _rowCount) + i * slotHeight + top,
                    slotWidth - left - right,
                    slotHeight - top - bottom),
                    "Cell (" + i + ")");
                _visualChildren.Add(_grid[i]);
            }

            // Removing the focused cell and adding it back moves it to the end of the collection.
            // It is then drawn last, so its enlarged content overlaps its neighbours.
            _focusedCell = _grid[_focusedCellRow];
            _visualChildren.Remove(_focusedCell);
            // Scaling is centred on the cell's centre, so the cell grows and shrinks evenly on all
            // sides.
            _focusArtXform.CenterX = _focusedCell.Bounds.Left + (_focusedCell.Bounds.Right - _focusedCell.Bounds.Left) / 2;
            _focusArtXform.CenterY = _focusedCell.Bounds.Top + (_focusedCell.Bounds.Bottom - _focusedCell.Bounds.Top) / 2;
            _focusedCell.Transform = _focusArtXform;
            _visualChildren.Add(_focusedCell);

            // Storyboards are rebuilt on every layout because their durations, scroll distances
            // and target scales come from the current settings and slot height.
            Create_NavAniSB_Step1_Shrinking();
            Create_NavAniSB_Step2_Scrolling(slotHeight, slotWidth);
            Create_NavAniSB_Step3_Growing();
            PopulateGrid();
        }

        /// <summary>
        /// Method for populating the grid in the UIList with the items around the selected index.
        /// </summary>
        public void PopulateGrid()
        {
            // Return if nothing is set for the grid..
            if (_grid == null)
            {
                return;
            }

            // Clear out the art on the grid...
            ClearVisibleArt();

            // Initialize the variables to 0
            int selectedIndex = SelectedIndex;
            int itemIndex = 0;
            int gridIndex = 0;

            // Empty every cell if there are no items
            if (Items != null && Items.Count == 0)
            {
                // With an empty list every cell is blanked. With a non-negative selection the loop
                // below still runs, and each row takes the out-of-range branch, which blanks it
                // again.
                for (int i = 0; i < RowCount * 3; i++)
                {
                    _grid[i].SetItem(default(T), null);
                }
            }

            // Nothing is selected
            if (selectedIndex < 0)
            {
                return;
            }

            // find the itemindex from the focused cell row and our list position...
            itemIndex = selectedIndex - _focusedCellRow;

            // return null if nothing is set?
            if (_items == null)
            {
                return;
            }

            // Cell gridIndex shows item selectedIndex + (gridIndex - _focusedCellRow). Example:
            // focus row 22, selection 5 and 20 items. The walk starts at -17, which wraps to 3. It
            // reaches 20 at cell 17 and restarts at 0, so cell 22 gets item 5.
            for (; gridIndex < RowCount * 3; itemIndex++, gridIndex++)
            {
                // Without enough items to fill the rows there is no wrap-around
                if (_items.Count < RowCount && (itemIndex < 0 || itemIndex >= _items.Count))
                {
                    if (_grid == null)
                    {
                        continue;
                    }
                    _grid[gridIndex].SetItem(default(T), null);
                    continue;
                }
                // For lists of at least RowCount items, a negative start adds Count as often as
                // needed. Running past the end restarts at 0, which is enough because the index
                // only ever grows by one per cell.
                while (itemIndex < 0)
                {
                    itemIndex = _items.Count + itemIndex;
                }
                if (itemIndex >= _items.Count)
                {
                    itemIndex = 0;
                }

                if (_grid == null)
                {
                    continue;
                }

                // Draw stuff to the grid....
                if (!ContinuousDisplay)
                {
                    // Only cells that map to items 0 through Count-1 without wrapping are shown.
                    // With focus row 22, selection 5 and 20 items, that is cells 17 to 36.
                    if (gridIndex < _focusedCellRow - selectedIndex || gridIndex > _focusedCellRow - selectedIndex + _items.Count - 1)
                    {
                        _grid[gridIndex].SetItem(default(T), null);
                        continue;
                    }
                }
                // All cells share one size, so the first cell's bounds give the size used for art
                // requests.
                int cellHeight = (int)_grid[0].Bounds.Height;
                int cellWidth = (int)_grid[0].Bounds.Width;
                string art = _items[itemIndex % _items.Count].ArtMD5;
                BitmapImage artImage = null;
                if (!String.IsNullOrEmpty(art))
                {
                    // The focused cell asks for art at twice the cell size because it is drawn
                    // scaled up. Either request is recorded with its size, so a later image of at
                    // least that size can replace it.
                    if (_focusedCellRow == gridIndex)
                    {
                        artImage = Core.GetVideoCoverArt_FromMemory(art, cellHeight * 2, cellWidth * 2);
                        NoteVisibleArt(art, _grid[gridIndex], cellHeight * 2, cellWidth * 2);
                    }
                    else
                    {
                        artImage = Core.GetVideoCoverArt_FromMemory(art, cellHeight, cellWidth);
                        NoteVisibleArt(art, _grid[gridIndex], cellHeight, cellWidth);
                    }
                }
                // artImage stays null when the item has no art key; the cell is still updated with
                // the item.
                _grid[gridIndex].SetItem(_items[itemIndex % _items.Count], artImage);
            }
        }

        public double FocusAnimationSpeedShrink
        {
            get
            {
                return _focusAnimationSpeedShrink;
            }
            set
            {
                // A shorter or equal value becomes 0.01 seconds. PerformLayout then rebuilds the
                // storyboards with the new duration, provided a size is known.
                _focusAnimationSpeedShrink = value;
                if (_focusAnimationSpeedShrink <= 0.01)
                {
                    _focusAnimationSpeedShrink = 0.01;
                }
                PerformLayout();
            }
        }

        public double FocusAnimationSpeedGrow
        {
            get
            {
                return _focusAnimationSpeedGrow;
            }
            set
            {
                // Same floor and rebuild as the shrink duration, for the growing step.
                _focusAnimationSpeedGrow = value;
                if (_focusAnimationSpeedGrow <= 0.01)
                {
                    _focusAnimationSpeedGrow = 0.01;
                }
                PerformLayout();
            }
        }

        public double ScrollAnimationSpeed
        {
            get
            {
                return _scrollAnimationSpeed;
            }
            set
            {
                // Duration of a one-row scroll before speed ratios are applied.
                _scrollAnimationSpeed = value;
                if (_scrollAnimationSpeed < .01)
                {
                    _scrollAnimationSpeed = .01;
                }
                PerformLayout();
            }
        }

        public double PageAnimationSpeed
        {
            get
            {
                return _pageAnimationSpeed;
            }
            set
            {
                // Duration of a page scroll before speed ratios are applied.
                _pageAnimationSpeed = value;
                if (_pageAnimationSpeed < .01)
                {
                    _pageAnimationSpeed = .01;
                }
                PerformLayout();
            }
        }

        private void Create_NavAniSB_Step1_Shrinking()
        {
            // The old storyboard's Completed handler is detached before it is replaced, so a
            // storyboard from an earlier layout cannot drive the state machine.
            if (_navAniSB_Step1_Shrinking != null)
            {
                _navAniSB_Step1_Shrinking.Completed -= new EventHandler(onComplete_NavAniSB_Step1_Shrinking);
            }
            _navAniSB_Step1_Shrinking = new Storyboard();
            DoubleAnimation Double_sy = new DoubleAnimation();
            // With only a To value, the animation starts from whatever scale is current and ends
            // at 1.0, the cell's unscaled size.
            Double_sy.To = 1.0;
            Double_sy.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);
            Storyboard.SetTargetName(Double_sy, "FocusArtXform");
            Storyboard.SetTargetProperty(Double_sy, new PropertyPath(ScaleTransform.ScaleYProperty));
            _navAniSB_Step1_Shrinking.Children.Add(Double_sy);
            DoubleAnimation Double_sx = new DoubleAnimation();
            Double_sx.To = 1.0;
            Double_sx.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);
            Storyboard.SetTargetName(Double_sx, "FocusArtXform");
            Storyboard.SetTargetProperty(Double_sx, new PropertyPath(ScaleTransform.ScaleXProperty));
            _navAniSB_Step1_Shrinking.Children.Add(Double_sx);
            _navAniSB_Step1_Shrinking.Completed += new EventHandler(onComplete_NavAniSB_Step1_Shrinking);
        }

        /// <summary>
        /// Up moves the content down one slot, bringing the row above into focus; Down does the
        /// reverse. Page actions move RowCount slots, which the extra off-screen page makes
        /// visible. FillBehavior.Stop drops the offset after completion, while the completed
        /// handler shifts the selection by the same distance, so the repopulated rows take the slid
        /// rows' places.
        /// </summary>
        private DoubleAnimation Create_NavAniSB_Step2_Scrolling__DblAnim(NavAction action, double cellHeight, double cellWidth)
        {
            DoubleAnimation Double = new DoubleAnimation();
            switch (action)
            {
                case NavAction.Up:
                    Double.To = cellHeight;
                    break;
                case NavAction.Down:
                    Double.To = -cellHeight;
                    break;
                case NavAction.PageUp:
                    Double.To = cellHeight * _rowCount;
                    break;
                case NavAction.PageDown:
                    Double.To = -cellHeight * _rowCount;
                    break;
            }
            switch (action)
            {
                case NavAction.Up:
                case NavAction.Down:
                    Double.Duration = TimeSpan.FromSeconds(_scrollAnimationSpeed);
                    break;
                case NavAction.PageUp:
                case NavAction.PageDown:
                    Double.Duration = TimeSpan.FromSeconds(_pageAnimationSpeed);
                    break;
            }
            Double.FillBehavior = FillBehavior.Stop;
            Storyboard.SetTargetName(Double, "ScrollXform");
            switch (action)
            {
                case NavAction.Up:
                case NavAction.Down:
                    Storyboard.SetTargetProperty(Double, new PropertyPath(TranslateTransform.YProperty));
                    break;
                case NavAction.PageUp:
                case NavAction.PageDown:
                    Storyboard.SetTargetProperty(Double, new PropertyPath(TranslateTransform.YProperty));
                    break;
            }
            return Double;
        }

        private void Create_NavAniSB_Step2_Scrolling(double cellHeight, double cellWidth)
        {
            // Enum.GetValues yields each NavAction once, and the int cast indexes the array that
            // was sized from the same enum, so every slot is filled.
            foreach (int i in Enum.GetValues(typeof(NavAction)))
            {
                if (_navAniSB_Step2_Scrolling[i] != null)
                {
                    _navAniSB_Step2_Scrolling[i].Completed -= new EventHandler(onComplete_NavAniSB_Step2_Scrolling);
                }
                _navAniSB_Step2_Scrolling[i] = new Storyboard();
                _navAniSB_Step2_Scrolling[i].Children.Add(Create_NavAniSB_Step2_Scrolling__DblAnim((NavAction)i, cellHeight, cellWidth));
                _navAniSB_Step2_Scrolling[i].Completed += new EventHandler(onComplete_NavAniSB_Step2_Scrolling);
            }
        }

        private void Create_NavAniSB_Step3_Growing()
        {
            if (_navAniSB_Step3_Growing != null)
            {
                _navAniSB_Step3_Growing.Completed -= new EventHandler(onComplete_NavAniSB_Step3_Growing);
            }
            _navAniSB_Step3_Growing = new Storyboard();
            DoubleAnimation Double_sy = new DoubleAnimation();
            // The target scales are read when the storyboard is built, which is why the scale
            // setters rebuild the layout.
            Double_sy.To = _focusArtScaleY;
            Double_sy.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);
            Storyboard.SetTargetName(Double_sy, "FocusArtXform");
            Storyboard.SetTargetProperty(Double_sy, new PropertyPath(ScaleTransform.ScaleYProperty));
            _navAniSB_Step3_Growing.Children.Add(Double_sy);
            DoubleAnimation Double_sx = new DoubleAnimation();
            Double_sx.To = _focusArtScaleX;
            Double_sx.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);
            Storyboard.SetTargetName(Double_sx, "FocusArtXform");
            Storyboard.SetTargetProperty(Double_sx, new PropertyPath(ScaleTransform.ScaleXProperty));
            _navAniSB_Step3_Growing.Children.Add(Double_sx);
            _navAniSB_Step3_Growing.Completed += new EventHandler(onComplete_NavAniSB_Step3_Growing);
        }

        /// <summary>
        /// Wrap-around is allowed once the list holds at least RowCount items. Shorter lists refuse
        /// moves that would leave 0..Count-1; for example, with 4 items, RowCount 5 and selection
        /// 3, Down gives 4, which is refused. No selection always refuses.
        /// </summary>
        private bool CanNavigateAnimated(int Delta)
        {
            int selectedIndex = SelectedIndex;
            if (selectedIndex < 0)
            {
                return false;
            }
            if (Items == null)
            {
                return false;
            }

            if (Items.Count < _rowCount)
            {
                //We don't have enough items to fill all the rows, so don't allow wrap-around.

                if (selectedIndex + Delta < 0)
                {
                    return false;
                }
                if (selectedIndex + Delta >= Items.Count)
                {
                    return false;
                }
            }
            return true;
        }

        private void NavigateAnimated(NavAction action)
        {
            int maxIndex = _scrollAnimationSpeedFactor.Length - 1;
            switch (_navState)
            {
                // A first press starts the shrink. Begin with this element as the container
                // resolves the registered target names.
                case NavState.Stopped: // Init
                    _navState = NavState.Shrinking;
                    _navAction = action;
                    _navSpeed = 1;
                    _navNextAction = NavAction.None;
                    _navAniSB_Step1_Shrinking.Begin(this);
                    break;
                case NavState.Shrinking:
                    // A repeated action climbs one speed step, capped at the last factor. A
                    // different action replaces the pending one and restarts from step 1, before
                    // any scrolling has begun.
                    if (_navAction == action)
                    {
                        if (++_navSpeed > maxIndex)
                        {
                            _navSpeed = maxIndex;
                        }
                    }
                    else
                    {
                        _navAction = action;
                        _navSpeed = 1;
                    }
                    break;
                case NavState.Scrolling:
                    // Any press during a scroll is queued, so another scroll follows instead of
                    // the grow. A press of the same action also speeds up the running scroll
                    // immediately.
                    _navNextAction = action;
                    if (_navAction == action)
                    {
                        if (++_navSpeed > maxIndex)
                        {
                            _navSpeed = maxIndex;
                        }
                        switch (_navAction)
                        {
                            case NavAction.Up:
                            case NavAction.Down:
                                _navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
                                break;
                            case NavAction.PageUp:
                            case NavAction.PageDown:
                                _navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _pageAnimationSpeedFactor[_navSpeed]);
                                break;
                        }
                    }
                    break;
                case NavState.Growing:
                    //We have to grow back before we can shrink.
                    double _progress = (double)_navAniSB_Step3_Growing.GetCurrentProgress(this).Value;
                    _navAniSB_Step3_Growing.Stop(this);
                    _navState = NavState.Shrinking;
                    _navAction = action;
                    _navSpeed = 1;
                    _navNextAction = NavAction.None;
                    TimeSpan _timeProgress = TimeSpan.FromSeconds(_focusAnimationSpeedShrink * (1 - _progress));
                    // Begin with true makes the storyboard controllable, which the following Seek,
                    // and the later Stop, GetCurrentProgress and SetSpeedRatio calls require.
                    _navAniSB_Step1_Shrinking.Begin(this, true);
                    _navAniSB_Step1_Shrinking.Seek(this, _timeProgress, TimeSeekOrigin.BeginTime);
                    break;
            }
        }

        private void onComplete_NavAniSB_Step1_Shrinking(object sender, EventArgs e)
        {
            _navState = NavState.Scrolling;
            // The scroll for the latest chosen action starts controllable so its speed can be
            // changed while it runs. Its speed ratio is applied after Begin and is taken from the
            // scroll factors for every action.
            _navAniSB_Step2_Scrolling[(int)_navAction].Begin(this, HandoffBehavior.Compose, true);
            _navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
        }

        private void onComplete_NavAniSB_Step2_Scrolling(object sender, EventArgs e)
        {
            // Each completed scroll moves the selection by exactly the distance scrolled, which
            // repopulates the grid.
            switch (_navAction)
            {
                case NavAction.Up:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-1);
                    break;
                case NavAction.Down:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(+1);
                    break;
                case NavAction.PageUp:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-RowCount);
                    break;
                case NavAction.PageDown:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(RowCount);
                    break;
            }
            if (_navNextAction == NavAction.None)
            {
                _navState = NavState.Growing;
                _navAniSB_Step3_Growing.Begin(this, true);
            }
            else
            {
                // A queued action continues at the current speed step without growing back in
                // between.
                _navAction = _navNextAction;
                _navNextAction = NavAction.None;
                _navAniSB_Step2_Scrolling[(int)_navAction].Begin(this, HandoffBehavior.Compose, true);
                _navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
            }
        }

        private void onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(int value)
        {
            // Wraps around the list: with 20 items, 3 - 15 = -12 becomes 8, and 18 + 15 = 33
            // becomes 13. Setting SelectedIndex repopulates the grid and updates the list through
            // the binding.
            int newIndex = SelectedIndex + value;

            while (newIndex < 0)
            {
                newIndex = Items.Count + newIndex;
            }
            if (newIndex >= Items.Count)
            {
                newIndex = newIndex % Items.Count;
            }

            SelectedIndex = newIndex;
        }

        private void onComplete_NavAniSB_Step3_Growing(object sender, EventArgs e)
        {
            // The growing step has finished, so the next press starts a fresh cycle from Stopped.
            _navState = NavState.Stopped;
            CleanAnimationClocks();
        }

        private void CleanAnimationClocks()
        {
            // Passing null removes any animation clocks from the transforms, so they show their
            // base values: zero offset and the configured focus scale, the same values the
            // animations end at.
            _scrollXform.BeginAnimation(TranslateTransform.XProperty, null);
            _scrollXform.BeginAnimation(TranslateTransform.YProperty, null);
            _focusArtXform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            _focusArtXform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
        }

        public void ScrollUp()
        {
            // When an animated move is refused (no selection, or at the top of a short list), the
            // selection jumps to the last item without animation.
            if (!CanNavigateAnimated(-1))
            {
                SelectedIndex = Items.Count - 1;
                return;
            }
            NavigateAnimated(NavAction.Up);
        }

        public void ScrollDown()
        {
            // When refused (no selection, or at the bottom of a short list), the selection jumps
            // to the first item without animation.
            if (!CanNavigateAnimated(1))
            {
                SelectedIndex = 0;
                return;
            }
            NavigateAnimated(NavAction.Down);
        }

        public void PageUp()
        {
            // A refused page move does nothing.
            if (!CanNavigateAnimated(-RowCount))
            {
                return;
            }
            NavigateAnimated(NavAction.PageUp);
        }

        public void PageDown()
        {
            if (!CanNavigateAnimated(RowCount))
            {
                return;
            }
            NavigateAnimated(NavAction.PageDown);
        }

        private void ClearVisibleArt()
        {
            // Called at the start of each PopulateGrid, so art arriving later no longer reaches
            // cells from the previous population.
            _visibleArt.Clear();
        }

        private void NoteVisibleArt(string art, Cell cell, int height, int width)
        {
            if (art == null)
            {
                return;
            }
            // Keys are trimmed and upper-cased, so a difference in case or surrounding spaces
            // still matches the key used by ShowVisibleArt.
            string key = art.Trim().ToUpper();
            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            List<VisibleArtCell> cells = null;
            if (_visibleArt.ContainsKey(key))
            {
                cells = _visibleArt[key];
            }
            else
            {
                cells = new List<VisibleArtCell>();
                _visibleArt.Add(key, cells);
            }
            cells.Add(new VisibleArtCell(cell, height, width));
        }

        /// <summary>
        /// Variant for art reported as a file: the file must exist, and the image is then read from
        /// the memory cache at the reported size for each matching cell.
        /// </summary>
        private void ShowVisibleArt(string art, FileInfo location, int height, int width)
        {
            if (location == null)
            {
                return;
            }
            if (!location.Exists)
            {
                return;
            }
            if (art == null)
            {
                return;
            }
            string key = art.Trim().ToUpper();
            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            if (!_visibleArt.ContainsKey(key))
            {
                return;
            }
            foreach (VisibleArtCell visibleCell in _visibleArt[key])
            {
                // A cell takes the image only if it is at least as large as the size the cell
                // asked for.
                if (height >= visibleCell.Height && width >= visibleCell.Width)
                {
                    visibleCell.Cell.Art = Core.GetVideoCoverArt_FromMemory(art, height, width);
                }
            }
        }

        /// <summary>
        /// Only cells whose requested size fits within the delivered image receive it. An 80x60
        /// image reaches cells that asked for 40x30 or 80x60, but not a focused cell that asked for
        /// 160x120.
        /// </summary>
        private void ShowVisibleArt(string art, BitmapImage img, int height, int width)
        {        
            if (img == null)
            {
                return;
            }
            if (art == null)
            {
                return;
            }
            string key = art.Trim().ToUpper();
            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            if (!_visibleArt.ContainsKey(key))
            {
                return;
            }
            foreach (VisibleArtCell visibleCell in _visibleArt[key])
            {
                if (height >= visibleCell.Height && width >= visibleCell.Width)
                {
                    visibleCell.Cell.Art = img;
                }
            }
        }

        /// <summary>
        /// Record of one cell and the art size it requested, built by NoteVisibleArt and only read
        /// afterwards.
        /// </summary>
        private class VisibleArtCell
        {
            private int _height;
            private int _width;
            private Cell _cell;

            public int Height
            {
                get
                {
                    return _height;
                }
            }

            public int Width
            {
                get
                {
                    return _width;
                }
            }

            public Cell Cell
            {
                get
                {
                    return _cell;
                }
            }

            public VisibleArtCell(Cell cell, int height, int width)
            {
                _cell = cell;
                _height = height;
                _width = width;
            }
        }

        /// <summary>
        /// Represents the different navigation states on the screen...(we use each of these)
        /// </summary>
        private enum NavState
        {
            Stopped,
            Shrinking,
            Scrolling,
            Growing
        }

        /// <summary>
        /// Represents the different navigation actions
        /// </summary>
        private enum NavAction
        {
            /// <summary>
            /// Means no queued action. It is also slot 0 of the scrolling storyboard array.
            /// </summary>
            None,
            Up,
            Down,
            PageUp,
            PageDown
        }

        /// <summary>
        /// A single row of the list; draws the title of its item inside the cell.
        /// </summary>
        private class Cell : DrawingVisual
        {
            /// <summary>
            /// Position and size within the element, fixed when PerformLayout creates the cell.
            /// </summary>
            private Rect _bounds;

            private VProgram _vprogram;
            private BitmapImage _art;

            private double _artAR = 0.7;

            private string _titleDisplay = "";
            private string _titleSort = "";
            private string _titleCutName = "";

            private double _season;
            private double _episode;

            private AspectRatio _videoAspectRatio;
            private AudienceRating _audienceRating;
            private AudienceRating _audienceRatingUser;

            private ReleaseDate _releaseDate;

            private int _runningTime;

            private int _starRating;

            private string _director = "";
            private string _actors = "";

            private string _plotSummary = "";

            public Rect Bounds
            {
                get
                {
                    return _bounds;
                }
            }

            public double ArtAspectRatio
            {
                get
                {
                    return _artAR;
                }
                set
                {
                    _artAR = value;
                }
            }

            /// <summary>
            /// Write-only. Setting it redraws the cell at once; ShowVisibleArt uses it when art
            /// arrives.
            /// </summary>
            public BitmapImage Art
            {
                set
                {
                    _art = value;
                    RefreshDisplay();
                }
            }

            /// <summary>
            /// Draws a label at the cell's top-left corner. The first SetItem or Art assignment
            /// replaces it, because each RenderOpen replaces the visual's content.
            /// </summary>
            public Cell(Rect boundingRectangle, String debugMsg)
            {
                _bounds = boundingRectangle;
                DrawingContext dc = RenderOpen();
                dc.DrawText(
                    new FormattedText(debugMsg,
                        System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                        FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 10, Brushes.White),
                    new Point(_bounds.X, _bounds.Y));
                dc.Close();
            }

            /// <summary>
            /// Only VProgram items fill the fields; any other T, and default(T), clear them to
            /// empty strings, zeros and null.
            /// </summary>
            public void SetItem(T item, BitmapImage image)
            {
                _art = image;
                _vprogram = item as VProgram;
                if (_vprogram == null)
                {
                    _titleDisplay = "";
                    _titleSort = "";
                    _titleCutName = "";

                    _season = 0;
                    _episode = 0;

                    _videoAspectRatio = 0;
                    _audienceRating = 0;
                    _audienceRatingUser = 0;

                    _releaseDate = null;

                    _runningTime = 0;

                    _starRating = 0;

                    _director = "";
                    _actors = "";

                    _plotSummary = "";
                }
                else
                {
                    _titleDisplay = _vprogram.TitleDisplay;
                    _titleSort = _vprogram.TitleSort;
                    _titleCutName = _vprogram.TitleCutName;

                    _season = _vprogram.Season;
                    _episode = _vprogram.Episode;

                    _videoAspectRatio = _vprogram.VideoAspectRatio;
                    _audienceRating = _vprogram.AudienceRating;
                    _audienceRatingUser = _vprogram.AudienceRatingUser;

                    _releaseDate = _vprogram.ReleaseDate;

                    _runningTime = _vprogram.RunningTime;

                    _starRating = _vprogram.StarRating;

                    List<ParticipantInSomething> _directors = _vprogram.Participants.Where(a => a.Kind == ParticipantKind.Director).ToList();
                    if (_directors.Count > 0)
                    {
                        // Only the first director is kept.
                        _director = _directors[0].Part.Display;
                    }

                    List<ParticipantInSomething> _actorsLst = _vprogram.Participants.Where(a => a.Kind == ParticipantKind.Actor).ToList();
                    // All actors are combined into one string by ParticipantInSomething.ToString.
                    _actors = ParticipantInSomething.ToString(_actorsLst.ToArray());

                    _plotSummary = _vprogram.PlotSummary;
                }
                RefreshDisplay();
            }

            public void RefreshDisplay()
            {
                // Draws the title of the item across the whole cell

                DrawingContext dc = RenderOpen();
                // The try/finally closes the context even if formatting throws, and closing it is
                // what commits the new drawing.
                try
                {
                    Rect wholeCellArea = new Rect(
                        _bounds.X, _bounds.Y,
                        _bounds.Width, _bounds.Height);

                    // For example, a title "Alien" with cut name "Extended" gives "Alien
                    // (Extended)".
                    string combinedTitle = _titleDisplay;
                    if (!String.IsNullOrEmpty(_titleCutName))
                    {
                        combinedTitle = combinedTitle + " (" + _titleCutName + ")";
                    }
                    // The font is 80% of the cell height on one line and is cut with an ellipsis
                    // at the cell width, so a 40-pixel cell gets 32-pixel text.
                    FormattedText attachedInfo1 = FormatText(
                        combinedTitle, wholeCellArea.Height, wholeCellArea.Width,
                        "Veranda", wholeCellArea.Height * 0.8,
                        Colors.White, 1, TextTrimming.CharacterEllipsis);

                    dc.DrawText(attachedInfo1, new Point(
                        wholeCellArea.Left,
                        wholeCellArea.Top));
                }
                finally
                {
                    dc.Close();
                }
            }

            private FormattedText FormatText(string text,
                double height, double width, string fontName,
                double fontHeight, Color fontColor, int lineCount,
                TextTrimming trimming)
            {
                // Example: a font height of 0 in a 30-pixel, one-line box becomes 24; any result
                // below 4 is raised to 4.
                if (lineCount < 1)
                {
                    lineCount = 1;
                }
                if ((fontName == null) || fontName.Equals(""))
                {
                    fontName = "Veranda";
                }
                if (fontHeight < 4)
                {
                    fontHeight = ((height / lineCount) * 0.8);
                }
                if (fontHeight < 4)
                {
                    fontHeight = 4;
                }
                FormattedText formattedText = new FormattedText(text,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(fontName), fontHeight,
                    new SolidColorBrush(fontColor));
                formattedText.MaxLineCount = lineCount;
                formattedText.Trimming = TextTrimming.CharacterEllipsis;
                // Limits are set only when positive, so a zero or negative size leaves the text
                // unbounded in that direction.
                if (height > 0)
                {
                    formattedText.MaxTextHeight = height;
                }
                if (width > 0)
                {
                    formattedText.MaxTextWidth = width;
                }
                return formattedText;
            }
        }
    }
}
