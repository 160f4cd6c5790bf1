/*
 * Renders a WPF grid of cover art for a list of media items, keeps the selected item in a fixed
 * focus cell, and scrolls with a three-step animation. PerformLayout builds a cell array larger
 * than the screen, with two spare columns on each side and one screen of rows above and below, and
 * PopulateGrid maps items onto it so that the focus cell shows SelectedIndex, which is bound
 * two-way to the item list. Navigation calls drive a state machine: the focus art and frame
 * shrink, the whole element translates by a row, column or page, SelectedIndex then moves and the
 * grid is refilled, and the focus grows back. Art comes from the player core's memory cache, and
 * cells whose art is not ready are noted by checksum so the core's availability event can fill
 * them later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Core.Video;
using EltaTo.Media.Generic;
using EltaTo.Storage;

namespace EltaTo.AMS.Landarex.UIMainSystem.UIFrameworkElements
{
    /// <summary>
    /// The element draws its own children: cells are DrawingVisuals held in _visualChildren rather
    /// than WPF layout children, so a new size reaches it only through the public
    /// PerformLayout(height, width).
    /// </summary>
    public class UIArtGridFrameworkElement<T> : FrameworkElement where T : MediaItemWithArt
    {
        #region Enumerators
        /// <summary>
        /// Phases of one navigation step, in the order Stopped, Shrinking, Scrolling, Growing and
        /// back to Stopped; new input during Growing turns it back into Shrinking.
        /// </summary>
        private enum NavState { Stopped, Shrinking, Scrolling, Growing };
        /// <summary>
        /// The integer value of each action indexes _navAniSB_Step2_Scrolling, so a new action also
        /// needs matching cases in the scroll animation builder and in the scroll completion
        /// handler.
        /// </summary>
        private enum NavAction { None, Up, Down, Left, Right, PageUp, PageDown };
        #endregion

        #region Constants

        /// <summary>
        /// Defaults to -1, meaning no selection; every change refills the grid through
        /// OnSelectedIndexChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
        DependencyProperty.Register("SelectedIndex", typeof(int), typeof(UIArtGridFrameworkElement<T>), new PropertyMetadata(-1, OnSelectedIndexChanged));

        #endregion

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        #region Static Events
        /// <summary>
        /// This static callback is shared by all instances. It ignores anything that is not this
        /// element type carrying an int, then repopulates that instance so the focus cell shows the
        /// new selection.
        /// </summary>
        public static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj == null) return;
            if (!(obj is UIArtGridFrameworkElement<T>)) return;
            if (!(args.NewValue is int)) return;

            ((UIArtGridFrameworkElement<T>)obj).PopulateGrid();
        }

        #endregion

        #region Child Classes

        /// <summary>
        /// One art slot: a DrawingVisual whose content is either the debug label drawn at
        /// construction or a single image fitted to its fixed Bounds.
        /// </summary>
        private class Cell : DrawingVisual
        {
            private Rect _bounds;
            public Rect Bounds { get { return _bounds; } }

            /// <summary>
            /// Write-only. Each set replaces the whole drawing through RenderOpen. Null leaves an
            /// empty drawing, which also erases the construction label.
            /// </summary>
            public BitmapImage Image
            {
                set
                {
                    if (null == value)
                    {
                        RenderOpen().Close();
                    }

                    if (null != value)
                    {
                        BitmapImage bitmap = value;
                        ImageDrawing itd = new ImageDrawing();
                        itd.ImageSource = bitmap;
                        itd.Rect = _bounds;

                        // Frozen before being drawn, so the drawing handed to the render content
                        // cannot change afterwards. The bitmap is drawn into Bounds, so an image
                        // of any size is scaled to the cell.
                        itd.Freeze();
                        DrawingContext dc = RenderOpen();
                        dc.DrawDrawing(itd);
                        dc.Close();
                    }
                }
            }

            /// <summary>
            /// Bounds stay fixed for the life of the cell, and a relayout creates new cells. The
            /// label is drawn at the top-left corner and remains until the first Image set.
            /// </summary>
            public Cell(System.Windows.Rect boundingRectangle, string debugMsg)
            {
                _bounds = boundingRectangle;

                DrawingContext dc = this.RenderOpen();
                dc.DrawText
                (
                    new FormattedText(debugMsg, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 10, Brushes.White), new Point(_bounds.X, _bounds.Y)
                );
                dc.Close();
            }
        }

        /// <summary>
        /// Records which size of art a cell asked the cache for, so ShowVisibleArt can compare
        /// incoming art against that size.
        /// </summary>
        private class VisibleArtCell
        {
            private int _height;
            private int _width;
            private Cell _cell;

            public int Height { get { return _height; } }
            public int Width { get { return _width; } }
            public Cell Cell { get { return _cell; } }

            public VisibleArtCell(Cell cell, int height, int width)
            {
                _cell = cell;
                _height = height;
                _width = width;
            }
        }
        #endregion

        #region Properties
        #region Core Properties
        /// <summary>
        /// Set once by the constructor. It supplies art lookups, stock images and the art
        /// availability event.
        /// </summary>
        private EltaTo.AMS.Landarex.Core.PlayerCore _core;
        public EltaTo.AMS.Landarex.Core.PlayerCore Core
        {
            get { return _core; }
            private set { _core = value; }
        }
        /// <summary>
        /// Also the binding source for SelectedIndex. Its Count changes and collection changes
        /// trigger repopulation.
        /// </summary>
        private ItemWithArtList<T> _items;
        public ItemWithArtList<T> Items
        {
            get { return _items; }
            private set { _items = value; }
        }
        #endregion

        #region Grid Layout Properties

        /// <summary>
        /// Rows visible at once. The grid holds three times as many, so a page scroll has a full
        /// screen of rows above and below.
        /// </summary>
        private int _rowCount = 3;
        public int RowCount
        {
            get { return _rowCount; }
            set
            {
                // The equality test runs on the raw value before it is normalised, so setting 4
                // while 3 is stored still reruns the layout.
                if (_rowCount == value) return;
                _rowCount = value;

                // Normalised to an odd number in 3..9 so there is a single middle row: 4 becomes
                // 3, 8 becomes 7, 2 becomes 1 and then 3, and 10 becomes 9.
                if (_rowCount % 2 == 0)
                    _rowCount--;
                if (_rowCount < 3)
                    _rowCount = 3;
                if (_rowCount > 9)
                    _rowCount = 9;

                PerformLayout();
            }
        }

        /// <summary>
        /// Cell width divided by cell height: with 360-pixel rows, the default 0.70 gives 252-pixel
        /// columns.
        /// </summary>
        private double _artAspectRatio = 0.70;
        public double ArtAspectRatio
        {
            get { return _artAspectRatio; }
            set
            {
                if (_artAspectRatio == value) return;
                _artAspectRatio = value;

                PerformLayout();
            }
        }

        /// <summary>
        /// Used only to pick the stock image for items that have no art checksum.
        /// </summary>
        private MediaKind _mediaKind = MediaKind.Unknown;
        public MediaKind MediaKind
        {
            get { return _mediaKind; }
            set { _mediaKind = value; }
        }

        /// <summary>
        /// Number of whole cells that fit across the width, computed in PerformLayout; the grid
        /// array has four more columns than this.
        /// </summary>
        private int _columnCount = 0;
        public int ColumnCount
        {
            get { return _columnCount; }
            private set { _columnCount = value; }
        }

        /// <summary>
        /// Number of items advanced per grid row. When covers may be partly cut off, one extra item
        /// per row is counted, so 7 columns give a stride of 8. Moves up and down and paging also
        /// step by this stride.
        /// </summary>
        public int UniqueColumnCount
        {
            get
            {
                if (EveryCover100PercentVisible)
                    return ColumnCount;
                else
                    return ColumnCount + 1;
            }
        }

        /// <summary>
        /// Read only by UniqueColumnCount. Its setter neither relays out nor repopulates, so the
        /// new stride takes effect at the next fill.
        /// </summary>
        private Boolean _everyCover100PercentVisible = false;
        public Boolean EveryCover100PercentVisible
        {
            get { return _everyCover100PercentVisible; }
            set { _everyCover100PercentVisible = value; }
        }

        #endregion

        #region Cell Appearance
        /// <summary>
        /// Fraction of cell height cut from the top, clamped to 0..50. PerformLayout also uses the
        /// resulting pixel offset as the default for the other insets and as the horizontal shift
        /// of each cell.
        /// </summary>
        private double _cellInsetTop = 0.01;
        public double CellInsetTop
        {
            get { return _cellInsetTop; }
            set
            {
                if (_cellInsetTop == value) return;

                _cellInsetTop = value;
                if (_cellInsetTop < 0.0)
                    _cellInsetTop = 0.0;
                if (_cellInsetTop > 50.0)
                    _cellInsetTop = 50.0;

                PerformLayout();
            }
        }

        /// <summary>
        /// Fraction of cell width. Any negative value is stored as -1, which PerformLayout reads as
        /// "use the top offset in pixels".
        /// </summary>
        private double _cellInsetLeft = -1.0;
        public double CellInsetLeft
        {
            get { return _cellInsetLeft; }
            set
            {
                if (_cellInsetLeft == value) return;

                _cellInsetLeft = value;
                if (_cellInsetLeft < 0.0)
                    _cellInsetLeft = -1;
                if (_cellInsetLeft > 50.0)
                    _cellInsetLeft = 50.0;

                PerformLayout();
            }
        }

        /// <summary>
        /// -1 means reuse the left offset in pixels; any other value is a fraction of cell width.
        /// </summary>
        private double _cellInsetRight = -1.0;
        public double CellInsetRight
        {
            get { return _cellInsetRight; }
            set
            {
                if (_cellInsetRight == value) return;

                _cellInsetRight = value;
                if (_cellInsetRight < 0.0)
                    _cellInsetRight = -1;
                if (_cellInsetRight > 50.0)
                    _cellInsetRight = 50.0;

                PerformLayout();
            }
        }

        /// <summary>
        /// -1 means reuse the top offset in pixels; any other value is a fraction of cell height.
        /// </summary>
        private double _cellInsetBottom = 0.01;
        public double CellInsetBottom
        {
            get { return _cellInsetBottom; }
            set
            {
                if (_cellInsetBottom == value) return;

                _cellInsetBottom = value;
                if (_cellInsetBottom < 0.0)
                    _cellInsetBottom = -1;
                if (_cellInsetBottom > 50.0)
                    _cellInsetBottom = 50.0;

                PerformLayout();
            }
        }

        /// <summary>
        /// Packs the four insets into a Rect as edges: X is left, Y is top, and width and height
        /// are right minus left and bottom minus top, floored at zero. With the defaults (-1, 0.01,
        /// -1, 0.01) this reads back as X -1, Y 0.01 and size 0 by 0.
        /// </summary>
        public Rect CellInset
        {
            get
            {
                return new Rect(_cellInsetLeft, _cellInsetTop, Math.Max(0.0, _cellInsetRight - _cellInsetLeft), Math.Max(0.0, _cellInsetBottom - _cellInsetTop));
            }
            // Reads value.Right and value.Bottom, which are edge positions (X+Width and Y+Height).
            // It applies the same clamps as the single-inset setters and relays out once if any
            // edge changed.
            set
            {
                bool changed = false;

                if (_cellInsetTop != value.Top)
                {
                    _cellInsetTop = value.Top;
                    if (_cellInsetTop < 0.0) _cellInsetTop = 0.0;
                    if (_cellInsetTop > 50.0) _cellInsetTop = 50.0;
                    changed = true;
                }

                if (_cellInsetLeft != value.Left)
                {
                    _cellInsetLeft = value.Left;
                    if (_cellInsetLeft < 0.0) _cellInsetLeft = -1.0;
                    if (_cellInsetLeft > 50.0) _cellInsetLeft = 50.0;
                    changed = true;
                }

                if (_cellInsetRight != value.Right)
                {
                    _cellInsetRight = value.Right;
                    if (_cellInsetRight < 0.0) _cellInsetRight = -1.0;
                    if (_cellInsetRight > 50.0) _cellInsetRight = 50.0;
                    changed = true;
                }

                if (_cellInsetBottom != value.Bottom)
                {
                    _cellInsetBottom = value.Bottom;
                    if (_cellInsetBottom < 0.0) _cellInsetBottom = -1.0;
                    if (_cellInsetBottom > 50.0) _cellInsetBottom = 50.0;
                    changed = true;
                }

                if (changed) PerformLayout();
            }
        }
        #endregion

        #region Visuals Properties
        /// <summary>
        /// WPF asks these two members for the children to render and hit-test. The order in
        /// _visualChildren is the drawing order, with later entries drawn on top.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _visualChildren.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _visualChildren[index];
        }
        #endregion

        #region Transformation Properties
        /// <summary>
        /// Scale of the focused cell once it has settled: PerformLayout writes it as the
        /// transform's base value and the grow animation ends at it. Clamped to 0.10..10.00, and it
        /// always relays out, even when unchanged.
        /// </summary>
        private double _focusArtScaleX = 1.60;
        public double FocusArtScaleX
        {
            get { return _focusArtScaleX; }
            set
            {
                _focusArtScaleX = value;

                if (_focusArtScaleX < 0.10)
                    _focusArtScaleX = 0.10;

                if (_focusArtScaleX > 10.00)
                    _focusArtScaleX = 10.00;

                PerformLayout();
            }
        }

        private double _focusArtScaleY = 1.60;
        public double FocusArtScaleY
        {
            get { return _focusArtScaleY; }
            set
            {
                _focusArtScaleY = value;

                if (_focusArtScaleY < 0.10)
                    _focusArtScaleY = 0.10;

                if (_focusArtScaleY > 10.00)
                    _focusArtScaleY = 10.00;

                PerformLayout();
            }
        }

        /// <summary>
        /// Scale applied to the selection frame image about its own centre, with the same clamp and
        /// relayout as the art scales.
        /// </summary>
        private double _focusFrameScaleX = 1.80;
        public double FocusFrameScaleX
        {
            get { return _focusFrameScaleX; }
            set
            {
                _focusFrameScaleX = value;

                if (_focusFrameScaleX < 0.10)
                    _focusFrameScaleX = 0.10;

                if (_focusFrameScaleX > 10.00)
                    _focusFrameScaleX = 10.00;

                PerformLayout();
            }
        }

        private double _focusFrameScaleY = 1.75;
        public double FocusFrameScaleY
        {
            get { return _focusFrameScaleY; }
            set
            {
                _focusFrameScaleY = value;

                if (_focusFrameScaleY < 0.10)
                    _focusFrameScaleY = 0.10;

                if (_focusFrameScaleY > 10.00)
                    _focusFrameScaleY = 10.00;

                PerformLayout();
            }
        }

        /// <summary>
        /// Shadow depth as a fraction of the element's height, clamped to 0..0.1. The default
        /// 11/1080 gives 11 pixels at a height of 1080.
        /// </summary>
        private double _focusFrameShadowDepthFactor = (11.0 / 1080.0);
        public double FocusFrameShadowDepthFactor
        {
            get { return _focusFrameShadowDepthFactor; }
            set
            {
                _focusFrameShadowDepthFactor = value;

                if (_focusFrameShadowDepthFactor < 0.0)
                    _focusFrameShadowDepthFactor = 0.0;

                if (_focusFrameShadowDepthFactor > 0.1)
                    _focusFrameShadowDepthFactor = 0.1;

                PerformLayout();
            }
        }

        /// <summary>
        /// Used both as the shadow's resting value in PerformLayout and as the target of the grow
        /// animation; the shrink animation takes it to 0.
        /// </summary>
        private double FocusFrameShadowDepth
        {
            get { return _actualHeight * _focusFrameShadowDepthFactor; }
        }
        #endregion

        #region Animation Speed Properties
        /// <summary>
        /// Seconds for the shrink step; values at or below 0.01 become 0.01. The relayout rebuilds
        /// the storyboards that carry this duration.
        /// </summary>
        private double _focusAnimationSpeedShrink = 0.10;
        public double FocusAnimationSpeedShrink
        {
            get
            {
                return _focusAnimationSpeedShrink;
            }
            set
            {
                _focusAnimationSpeedShrink = value;

                if (_focusAnimationSpeedShrink <= 0.01)
                    _focusAnimationSpeedShrink = 0.01;

                PerformLayout();
            }
        }

        /// <summary>
        /// Seconds for the grow step, with the same floor and storyboard rebuild as the shrink
        /// speed.
        /// </summary>
        private double _focusAnimationSpeedGrow = 0.10;
        public double FocusAnimationSpeedGrow
        {
            get
            {
                return _focusAnimationSpeedGrow;
            }
            set
            {
                _focusAnimationSpeedGrow = value;

                if (_focusAnimationSpeedGrow <= 0.01)
                    _focusAnimationSpeedGrow = 0.01;

                PerformLayout();
            }
        }

        /// <summary>
        /// Seconds that a one-row or one-column scroll takes at speed ratio 1.
        /// </summary>
        private double _scrollAnimationSpeed = 0.70;
        public double ScrollAnimationSpeed
        {
            get { return _scrollAnimationSpeed; }
            set
            {
                _scrollAnimationSpeed = value;

                if (_scrollAnimationSpeed < 0.01)
                    _scrollAnimationSpeed = 0.01;

                PerformLayout();
            }
        }

        /// <summary>
        /// Speed ratios selected by _navSpeed while the same direction is repeated. Navigation
        /// starts at index 1, so a single press runs at 2.0, and the index is capped at the last
        /// entry.
        /// </summary>
        private double[] _scrollAnimationSpeedFactor = new double[] { 1.0, 2.0, 4.0, 8.0 };

        /// <summary>
        /// Seconds that a page scroll takes at speed ratio 1.
        /// </summary>
        private double _pageAnimationSpeed = 2.0;
        public double PageAnimationSpeed
        {
            get { return _pageAnimationSpeed; }
            set
            {
                _pageAnimationSpeed = value;

                if (_pageAnimationSpeed < 0.01)
                    _pageAnimationSpeed = 0.01;

                PerformLayout();
            }
        }

        /// <summary>
        /// Used in place of the scroll factors when a page scroll that is already running is sped
        /// up.
        /// </summary>
        private double[] _pageAnimationSpeedFactor = new double[] { 1.0, 2.0, 4.0, 8.0 };

        /// <summary>
        /// Index into the speed factor arrays. NavigateAnimated resets it to 1 before any
        /// storyboard reads it.
        /// </summary>
        private int _navSpeed = 4;
        #endregion
        #endregion

        #region Fields
        /// <summary>
        /// Last size passed to PerformLayout(height, width); the layout is skipped while either
        /// value is not positive.
        /// </summary>
        private double _actualWidth;
        private double _actualHeight;

        /// <summary>
        /// Backs VisualChildrenCount and GetVisualChild, and is cleared and refilled on each
        /// layout.
        /// </summary>
        private VisualCollection _visualChildren;

        /// <summary>
        /// Indexed as [column, row]. It stays null until the first layout with a positive size, and
        /// PopulateGrid does nothing while it is null.
        /// </summary>
        private Cell[,] _grid;

        /// <summary>
        /// Selection frame image, drawn behind the focused cell and above all other cells.
        /// </summary>
        private System.Windows.Controls.Image _focusFrame;
        private Cell _focusedCell;
        /// <summary>
        /// Position of the focus cell in _grid; both are -1 before the first layout.
        /// </summary>
        private int _focusedCellCol = -1;
        private int _focusedCellRow = -1;

        //Transformation Fields
        private TranslateTransform _scrollXform;
        /// <summary>
        /// Scales only the focused cell about its centre. Scrolling moves the whole element, frame
        /// included, through _scrollXform instead.
        /// </summary>
        private ScaleTransform _focusArtXform;
        private ScaleTransform _focusFrameXform;
        private DropShadowEffect _focusFrameShadow;

        //Animation Fields
        private NavState _navState = NavState.Stopped;
        /// <summary>
        /// _navAction is the step that is running or about to run. _navNextAction is a single
        /// queued step, taken when the current scroll completes, and None means nothing is queued.
        /// </summary>
        private NavAction _navAction;
        private NavAction _navNextAction;
        /// <summary>
        /// All storyboards are rebuilt on each layout, because their target values depend on the
        /// cell size and the scale settings.
        /// </summary>
        private Storyboard _navAniSB_Step1_Shrinking;
        /// <summary>
        /// One scroll storyboard per NavAction, indexed by the action's integer value.
        /// </summary>
        private Storyboard[] _navAniSB_Step2_Scrolling;
        private Storyboard _navAniSB_Step3_Growing;

        //Dictionary Containing a list of currently visible item cell, index is MD5 hash of the cover art they're displaying
        private Dictionary<string, List<VisibleArtCell>> _visibleArt = new Dictionary<string, List<VisibleArtCell>>();

        /// <summary>
        /// Handler attached to the core's art availability event by the constructor.
        /// </summary>
        private CoverArtMemoryCache.CoverArtAvailableDelegate _onCoverArtAvailable;
        #endregion

        #region Constructor
        /// <summary>
        /// Both arguments are required. The event subscriptions and the SelectedIndex binding are
        /// set up before any grid exists, so the repopulation they trigger returns at once until
        /// the first PerformLayout.
        /// </summary>
        public UIArtGridFrameworkElement(EltaTo.AMS.Landarex.Core.PlayerCore core, ItemWithArtList<T> items)
        {
            if (core == null) throw new ArgumentNullException("Player Core");
            Core = core;

            if (items == null) throw new ArgumentNullException("VSeries Items");
            Items = items;
            _onCoverArtAvailable = new CoverArtMemoryCache.CoverArtAvailableDelegate(Core_OnCoverArtAvailable);

            Core.OnMemoryCoverArtAvailable += _onCoverArtAvailable;

            // Only a Count change repopulates here; selection changes reach the grid through the
            // binding instead.
            Items.PropertyChanged += (obj, args) =>
            {
                if (args.PropertyName.Equals("Count", StringComparison.Ordinal))
                    PopulateGrid();
            };

            // After refilling, this requests every item's art at the normal and the doubled cell
            // size. The returned images are not used here.
            Items.CollectionChanged += (sender, e) =>
            {
                PopulateGrid();

                if (_grid == null)
                    return;

                // All cells share one size, so the first cell gives the size to request.
                int height = (int)_grid[0, 0].Bounds.Height;
                int width = (int)_grid[0, 0].Bounds.Width;

                foreach (T item in Items)
                {
                    Core.GetVideoCoverArt_FromMemory(item.ArtMD5, height, width);
                    Core.GetVideoCoverArt_FromMemory(item.ArtMD5, height * 2, width * 2);
                }
            };

            // Two-way, so steps committed by the navigation handlers are written back to the list,
            // and selection changes made in the list move the focus.
            Binding b = new Binding("SelectedIndex");
            b.Source = Items;
            b.Mode = BindingMode.TwoWay;
            SetBinding(SelectedIndexProperty, b);

            _navSpeed = _scrollAnimationSpeedFactor.Length;
            // Sized by the number of NavAction members, None included, so every action's integer
            // value is a valid index.
            _navAniSB_Step2_Scrolling = new Storyboard[Enum.GetValues(typeof(NavAction)).Length];

            _visualChildren = new VisualCollection(this);
            Loaded += new RoutedEventHandler(OnLoaded);

            // The element's own render transform. Scroll storyboards move the whole grid and frame
            // with it, and it rests at 0,0 between steps.
            _scrollXform = new TranslateTransform();
            _scrollXform.X = 0;
            _scrollXform.Y = 0;

            RenderTransform = _scrollXform;

            _focusArtXform = new ScaleTransform();
            _focusArtXform.ScaleX = _focusArtScaleX;
            _focusArtXform.ScaleY = _focusArtScaleY;

            _focusFrameXform = new ScaleTransform();
            _focusFrameXform.ScaleX = _focusFrameScaleX;
            _focusFrameXform.ScaleY = _focusFrameScaleY;

            _focusFrameShadow = new DropShadowEffect();

            // The frame is an Image element placed among the visual children, so PerformLayout
            // sizes and arranges it by hand.
            _focusFrame = new System.Windows.Controls.Image();
            _focusFrame.Source = new BitmapImage(new Uri("pack://application:,,,/Landarex_WPF;Component/Resources/Video-SelectionBox.png"));
            _focusFrame.RenderTransform = _focusFrameXform;
            _focusFrame.Effect = _focusFrameShadow;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Forwards every availability event to the checksum lookup. Sender and kind are not
        /// checked, so art of any kind updates the matching cells.
        /// </summary>
        private void Core_OnCoverArtAvailable(object sender, string md5, MediaKind kind, int height, int width, BitmapImage img)
        {
            ShowVisibleArt(md5, img, height, width);
        }

        /// <summary>
        /// Public entry point for size changes. Passing the same height and width again does
        /// nothing.
        /// </summary>
        public void PerformLayout(double actualHeight, double actualWidth)
        {
            if (_actualHeight == actualHeight && _actualWidth == actualWidth) return;
            _actualHeight = actualHeight;
            _actualWidth = actualWidth;

            PerformLayout();
        }

        /// <summary>
        /// Rebuilds the cells, focus placement, transform base values and storyboards from scratch,
        /// then refills them from SelectedIndex.
        /// </summary>
        private void PerformLayout()
        {
            double renderHeight = _actualHeight;
            double renderWidth = _actualWidth;
            if (renderHeight <= 0 || renderWidth <= 0)
                return;

            // The old cells and the frame are dropped. Cells are recreated rather than moved
            // because their Bounds are fixed.
            _visualChildren.Clear();

            _grid = null;

            // Worked example for 1920 by 1080 with 3 rows: cellHeight is 360, cellWidth is 252,
            // and ColumnCount is 7 (1920 / 252 = 7.6, truncated).
            double cellHeight = renderHeight / RowCount;
            double cellWidth = cellHeight * ArtAspectRatio;

            ColumnCount = (int)(renderWidth / cellWidth);

            // Offsets are truncated to whole pixels, so 360 * 0.01 gives 3.
            double cellOffsetTop = (int)(cellHeight * CellInsetTop);

            double cellOffsetLeft = 0.0;
            double cellOffsetRight = 0.0;
            double cellOffsetBottom = 0.0;

            // Negative insets are inherited: bottom takes the top offset, left takes the top
            // offset, and right takes the left offset. With the defaults, every side is 3 in the
            // example.
            if (CellInsetBottom < 0.0)
                cellOffsetBottom = cellOffsetTop;
            else
                cellOffsetBottom = (int)(cellHeight * CellInsetBottom);

            if (CellInsetLeft < 0.0)
                cellOffsetLeft = cellOffsetTop;
            else
                cellOffsetLeft = (int)(cellWidth * CellInsetLeft);

            if (CellInsetRight < 0.0)
                cellOffsetRight = cellOffsetLeft;
            else
                cellOffsetRight = (int)(cellWidth * CellInsetRight);

            // Left margin that centres the visible columns: (1920 - 7 * 252) / 2 = 78.
            double horizCenter = (renderWidth - ColumnCount * cellWidth) / 2.0;

            //Choose Focused Cell
            //Like, and EVEN amount of columns? Focus between two columns, like, leave a gap to the left of the focused cell
            if (ColumnCount % 2 == 0)
                _focusedCellCol = (ColumnCount + 3) / 2;
            else
            //Odd, focus the center column
                _focusedCellCol = (ColumnCount + 4) / 2;

            // Columns 2 to ColumnCount+1 are on screen. With 7 columns the chosen focus column,
            // (7+4)/2 = 5, is the middle visible one; with 6 columns, (6+3)/2 = 4 is the third of
            // six. With 3 rows the grid has rows 0..8, rows 3..5 are on screen, and 9/2 = 4 is
            // their middle.
            _focusedCellRow = (RowCount * 3) / 2;

            // Four spare columns, two on each side, serve horizontal scrolling, and RowCount spare
            // rows above and below serve paging. The rows above start at negative Y.
            _grid = new Cell[ColumnCount + 4, RowCount * 3];

            for (int r = 0; r < RowCount * 3; r++)
            {
                for (int c = 0; c <= ColumnCount + 3; c++)
                {
                    // Column c sits (c - 2) cell widths past the centring margin and row r sits (r
                    // - RowCount) cell heights from the top. In the example, cell (5, 4) starts at
                    // 3*252+78+3 = 837, 360+3 = 363 and measures 246 by 354.
                    _grid[c, r] = new Cell(
                        new Rect((c - 2) * cellWidth + horizCenter + cellOffsetTop, //BEWARE: The cellOffsetTop is not a typo. In fact, this draws the left edge of the rectangle, and it needs to be the same width as the height.
                                    -(cellHeight * RowCount) + (r * cellHeight) + cellOffsetLeft,
                                    cellWidth - cellOffsetLeft - cellOffsetRight,
                                    cellHeight - cellOffsetTop - cellOffsetBottom
                        ), "Cell (" + c.ToString() + ", " + r.ToString() + ")"
                    );

                    _visualChildren.Add(_grid[c, r]);
                }
            }

            // The focused cell is taken out here and re-added after the frame, so it draws above
            // the frame, and the frame draws above every other cell.
            _focusedCell = _grid[_focusedCellCol, _focusedCellRow];
            _visualChildren.Remove(_focusedCell);

            // Scaling about the cell's centre grows it evenly on all sides.
            _focusArtXform.CenterX = (_focusedCell.Bounds.Left + ((_focusedCell.Bounds.Right - _focusedCell.Bounds.Left) / 2.0));
            _focusArtXform.CenterY = (_focusedCell.Bounds.Top + ((_focusedCell.Bounds.Bottom - _focusedCell.Bounds.Top) / 2.0));
            _focusArtXform.ScaleX = _focusArtScaleX;
            _focusArtXform.ScaleY = _focusArtScaleY;

            _focusedCell.Transform = _focusArtXform;

            // Resting shadow depth; the grow animation ends at the same value.
            _focusFrameShadow.ShadowDepth = FocusFrameShadowDepth;

            // The frame image gets the focused cell's exact size and scales about its own centre.
            _focusFrame.Height = _focusedCell.Bounds.Bottom - _focusedCell.Bounds.Top;
            _focusFrame.Width = _focusedCell.Bounds.Right - _focusedCell.Bounds.Left;
            _focusFrameXform.CenterX = _focusFrame.Width / 2.0;
            _focusFrameXform.CenterY = _focusFrame.Height / 2.0;
            _focusFrameXform.ScaleX = _focusFrameScaleX;
            _focusFrameXform.ScaleY = _focusFrameScaleY;
            _visualChildren.Add(_focusFrame);
            // Arranged into a slot three cells wide and high, centred on the focused cell. The
            // image keeps its explicit cell size and is centred in that slot, which places it over
            // the cell.
            _focusFrame.Arrange(new Rect(
                _focusedCell.Bounds.Left - (_focusedCell.Bounds.Width),
                _focusedCell.Bounds.Top - (_focusedCell.Bounds.Height),
                _focusedCell.Bounds.Width * 3.0,
                _focusedCell.Bounds.Height * 3.0
            ));

            _visualChildren.Add(_focusedCell);

            // Built after the transforms get their new base values, because the grow targets and
            // scroll distances come from the current settings and cell size.
            Create_NavAniSB_Step1_Shrinking();
            Create_NavAniSB_Step2_Scrolling(cellHeight, cellWidth);
            Create_NavAniSB_Step3_Growing();

            PopulateGrid();
        }

        /// <summary>
        /// Maps items onto the cells row by row so the focus cell shows SelectedIndex, and records
        /// which cells are waiting for which art. Cell (c, r) gets item start + r *
        /// UniqueColumnCount + c, where start puts the selection on the focus cell. Rows are wider
        /// than the stride, so the spare columns repeat items from the neighbouring row.
        /// </summary>
        public void PopulateGrid()
        {
            if (null == _grid)
                return;

            // Notes from the previous fill are dropped, so only cells assigned below can be
            // updated by availability events.
            ClearVisibleArt();

            int selectedIndex = SelectedIndex;
            int focusedCellIndex;
            int itemIndex;
            int rowOffset;

            //Special case, there are no items to fill the grid
            if(Items != null && Items.Count == 0)
            {
                // An empty list blanks every cell, which also removes the debug labels.
                for (int r = 0; r < RowCount * 3; r++)
                {
                    for (int c = 0; c <= ColumnCount + 3; c++)
                    {
                        _grid[c, r].Image = null;
                    }
                }
            }

            if (selectedIndex < 0)
            {
                //No Items Selected, just return without changing the grid. No items and no focus selected is a temprorary state.
                return;
            }

            // Example with 7 columns, partial covers (stride 8) and 3 rows: the focus cell (5, 4)
            // is position 4 * 8 + 5 = 37, so a selection of 40 starts the grid at item 3.
            focusedCellIndex = _focusedCellRow * UniqueColumnCount + _focusedCellCol;

            itemIndex = selectedIndex - focusedCellIndex;
            if (null == _items)
                return;

            for (int r = 0; r < RowCount * 3; r++)
            {
                for (int c = 0; c <= ColumnCount + 3; c++, itemIndex++)
                {
                    //Not enough unique items to fill the grid, leave cells outside the list blank
                    if(_items.Count < (UniqueColumnCount*RowCount) && (itemIndex >= _items.Count || itemIndex < 0))
                    {
                        if (_grid != null)
                            _grid[c, r].Image = null;
                        continue;
                    }

                    //Handle wrap-around
                    while (itemIndex < 0)
                        itemIndex = _items.Count + itemIndex;

                    // Larger lists wrap. The running counter itself is rewritten, so the following
                    // cells continue from the wrapped position: stepping past the last item
                    // restarts at 0, and a start of -2 in a list of 50 becomes 48.
                    if (itemIndex >= _items.Count)
                        itemIndex = 0;


                    if (_grid != null)
                    {
                        int height = (int)_grid[0, 0].Bounds.Height;
                        int width = (int)_grid[0, 0].Bounds.Width;

                        string art = _items[(itemIndex % _items.Count)].ArtMD5;

                        BitmapImage image = null;
                        // Items without a checksum get the stock image for MediaKind. They are not
                        // noted, because no availability event can be matched to them.
                        if (string.IsNullOrEmpty(art))
                        {
                            image = Core.CoverArtMemoryCache.GetStockImage(MediaKind, height, width);
                        }
                        else
                        {
                            // The focus cell is drawn scaled up, so it asks for art at twice the
                            // cell size. The note records that size, so smaller art arriving later
                            // does not replace it.
                            if (_focusedCellCol == c && _focusedCellRow == r)
                            {
                                image = Core.GetVideoCoverArt_FromMemory(art, height * 2, width * 2);
                                NoteVisibleArt(art, _grid[c, r], height * 2, width * 2);
                            }
                            else
                            {
                                image = Core.GetVideoCoverArt_FromMemory(art, height, width);
                                NoteVisibleArt(art, _grid[c, r], height, width);
                            }
                        }

                        // If the lookup returns null the cell is cleared, and its note lets a
                        // later availability event fill it.
                        _grid[c, r].Image = image;
                       
                    }
                }

                // Rows hold ColumnCount + 4 cells, but the item index should advance only by the
                // stride, so the surplus is stepped back. With 11 cells and a stride of 8,
                // rowOffset is 3 and the next row starts 8 items after this one.
                rowOffset = ColumnCount + 4 - UniqueColumnCount;

                itemIndex -= rowOffset;
            }
        }

        /// <summary>
        /// Storyboards are begun with this element as the container and find their targets by these
        /// names, so the names must exist before the first navigation.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            RegisterName("ScrollXform", _scrollXform);
            RegisterName("FocusArtXform", _focusArtXform);
            RegisterName("FocusFrameXform", _focusFrameXform);
            RegisterName("FocusFrameShadow", _focusFrameShadow);
        }

        /// <summary>
        /// Builds the shrink step: the focus art and frame scales go to 1.0 and the shadow depth to
        /// 0, each from its current value, over the shrink duration, and the end values are held.
        /// The handler is detached from the previous storyboard first, so a replaced storyboard
        /// cannot advance the state machine.
        /// </summary>
        private void Create_NavAniSB_Step1_Shrinking()
        {
            if (_navAniSB_Step1_Shrinking != null)
                _navAniSB_Step1_Shrinking.Completed -= onComplete_NavAniSB_Step1_Shrinking;

            _navAniSB_Step1_Shrinking = new Storyboard();

            DoubleAnimation a = new DoubleAnimation();
            a.To = 1.0;
            a.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);

            Storyboard.SetTargetName(a, "FocusArtXform");
            Storyboard.SetTargetProperty(a, new PropertyPath(ScaleTransform.ScaleYProperty));

            _navAniSB_Step1_Shrinking.Children.Add(a);

            a = new DoubleAnimation();
            a.To = 1.0;
            a.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);

            Storyboard.SetTargetName(a, "FocusArtXform");
            Storyboard.SetTargetProperty(a, new PropertyPath(ScaleTransform.ScaleXProperty));

            _navAniSB_Step1_Shrinking.Children.Add(a);

            a = new DoubleAnimation();
            a.To = 1.0;
            a.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);

            Storyboard.SetTargetName(a, "FocusFrameXform");
            Storyboard.SetTargetProperty(a, new PropertyPath(ScaleTransform.ScaleYProperty));

            _navAniSB_Step1_Shrinking.Children.Add(a);

            a = new DoubleAnimation();
            a.To = 1.0;
            a.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);

            Storyboard.SetTargetName(a, "FocusFrameXform");
            Storyboard.SetTargetProperty(a, new PropertyPath(ScaleTransform.ScaleXProperty));

            _navAniSB_Step1_Shrinking.Children.Add(a);

            a = new DoubleAnimation();
            a.To = 0.0;
            a.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);

            Storyboard.SetTargetName(a, "FocusFrameShadow");
            Storyboard.SetTargetProperty(a, new PropertyPath(DropShadowEffect.ShadowDepthProperty));

            _navAniSB_Step1_Shrinking.Children.Add(a);

            _navAniSB_Step1_Shrinking.Completed += onComplete_NavAniSB_Step1_Shrinking;
        }

        /// <summary>
        /// Builds the single translate animation for one action. A positive To moves the content
        /// right or down, bringing the column to the left (Left) or the row above (Up) into place,
        /// and a page move covers a full screen height. None matches no case and gets no target
        /// value, duration or property.
        /// </summary>
        private DoubleAnimation Create_NavAniSB_Step2_Scrolling__DblAnim(NavAction action, double cellHeight, double cellWidth)
        {
            DoubleAnimation a = new DoubleAnimation();
            switch (action)
            {
                case NavAction.Up: a.To = cellHeight; break;
                case NavAction.Down: a.To = -cellHeight; break;
                case NavAction.Left: a.To = cellWidth; break;
                case NavAction.Right: a.To = -cellWidth; break;
                case NavAction.PageUp: a.To = cellHeight * RowCount; break;
                case NavAction.PageDown: a.To = -cellHeight * RowCount; break;
            }
            switch (action)
            {
                case NavAction.Up:
                case NavAction.Down:
                case NavAction.Left:
                case NavAction.Right:
                    a.Duration = TimeSpan.FromSeconds(_scrollAnimationSpeed);
                    break;

                case NavAction.PageUp:
                case NavAction.PageDown:
                    a.Duration = TimeSpan.FromSeconds(_pageAnimationSpeed);
                    break;
            }
            // Stop makes the translation fall back to 0 when the animation ends. The completion
            // handler then shifts SelectedIndex, so the refilled grid shows the same picture at
            // the rest position.
            a.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTargetName(a, "ScrollXform");
            switch (action)
            {
                case NavAction.Up:
                case NavAction.Down:
                    Storyboard.SetTargetProperty(a, new PropertyPath(TranslateTransform.YProperty));
                    break;

                case NavAction.Left:
                case NavAction.Right:
                    Storyboard.SetTargetProperty(a, new PropertyPath(TranslateTransform.XProperty));
                    break;

                case NavAction.PageUp:
                case NavAction.PageDown:
                    Storyboard.SetTargetProperty(a, new PropertyPath(TranslateTransform.YProperty));
                    break;
            }
            return a;
        }

        /// <summary>
        /// Rebuilds one storyboard per action, detaching the completion handler from each
        /// storyboard it replaces.
        /// </summary>
        private void Create_NavAniSB_Step2_Scrolling(double cellHeight, double cellWidth)
        {
            foreach (int t in Enum.GetValues(typeof(NavAction)))
            {
                if (_navAniSB_Step2_Scrolling[t] != null)
                    _navAniSB_Step2_Scrolling[t].Completed -= onComplete_NavAniSB_Step2_Scrolling;

                _navAniSB_Step2_Scrolling[t] = new Storyboard();
                _navAniSB_Step2_Scrolling[t].Children.Add(Create_NavAniSB_Step2_Scrolling__DblAnim((NavAction)t, cellHeight, cellWidth));
                _navAniSB_Step2_Scrolling[t].Completed += onComplete_NavAniSB_Step2_Scrolling;
            }
        }

        /// <summary>
        /// Builds the grow step, the mirror of the shrink: the scales return to the configured
        /// focus values and the shadow to FocusFrameShadowDepth over the grow duration. The targets
        /// are copied at build time, which is why the scale setters relay out.
        /// </summary>
        private void Create_NavAniSB_Step3_Growing()
        {
            if (_navAniSB_Step3_Growing != null)
                _navAniSB_Step3_Growing.Completed -= onComplete_NavAniSB_Step3_Growing;

            _navAniSB_Step3_Growing = new Storyboard();
            DoubleAnimation dblAnim;

            dblAnim = new DoubleAnimation();
            dblAnim.To = _focusArtScaleY;
            dblAnim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);

            Storyboard.SetTargetName(dblAnim, "FocusArtXform");
            Storyboard.SetTargetProperty(dblAnim, new PropertyPath(ScaleTransform.ScaleYProperty));

            _navAniSB_Step3_Growing.Children.Add(dblAnim);

            dblAnim = new DoubleAnimation();
            dblAnim.To = _focusArtScaleX;
            dblAnim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);

            Storyboard.SetTargetName(dblAnim, "FocusArtXform");
            Storyboard.SetTargetProperty(dblAnim, new PropertyPath(ScaleTransform.ScaleXProperty));

            _navAniSB_Step3_Growing.Children.Add(dblAnim);

            dblAnim = new DoubleAnimation();
            dblAnim.To = _focusFrameScaleY;
            dblAnim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);

            Storyboard.SetTargetName(dblAnim, "FocusFrameXform");
            Storyboard.SetTargetProperty(dblAnim, new PropertyPath(ScaleTransform.ScaleYProperty));

            _navAniSB_Step3_Growing.Children.Add(dblAnim);

            dblAnim = new DoubleAnimation();
            dblAnim.To = _focusFrameScaleX;
            dblAnim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);

            Storyboard.SetTargetName(dblAnim, "FocusFrameXform");
            Storyboard.SetTargetProperty(dblAnim, new PropertyPath(ScaleTransform.ScaleXProperty));

            _navAniSB_Step3_Growing.Children.Add(dblAnim);

            dblAnim = new DoubleAnimation();
            dblAnim.To = FocusFrameShadowDepth;
            dblAnim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);

            Storyboard.SetTargetName(dblAnim, "FocusFrameShadow");
            Storyboard.SetTargetProperty(dblAnim, new PropertyPath(DropShadowEffect.ShadowDepthProperty));

            _navAniSB_Step3_Growing.Children.Add(dblAnim);

            _navAniSB_Step3_Growing.Completed += onComplete_NavAniSB_Step3_Growing;
        }

        /// <summary>
        /// Chooses between an animated step and the callers' fallback. Lists of at least a
        /// screenful (UniqueColumnCount * RowCount items) always allow the move and wrap later,
        /// while smaller lists refuse any move that leaves 0..Count-1. For example, with 10 items,
        /// stride 8 and 3 rows, Down from index 5 gives 13 and is refused.
        /// </summary>
        private bool CanNavigateAnimated(int Delta)
        {
            int selectedIndex = SelectedIndex;
            if (selectedIndex < 0)
                return false;

            if (null == Items)
                return false;

            if (Items.Count < UniqueColumnCount * RowCount)
            {
                if (selectedIndex + Delta < 0)
                    return false;
                if (selectedIndex + Delta >= Items.Count)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Input state machine. From Stopped it starts the shrink. Repeating the running direction
        /// raises _navSpeed up to the last factor index. A different direction replaces the pending
        /// one while shrinking and is queued to follow the current scroll while scrolling. Input
        /// during the grow reverses it into a shrink.
        /// </summary>
        private void NavigateAnimated(NavAction action)
        {
            int MaxSpeed = _scrollAnimationSpeedFactor.Length - 1;
            switch (_navState)
            {
                case NavState.Stopped:
                    _navState = NavState.Shrinking;
                    _navAction = action;
                    _navSpeed = 1;
                    _navNextAction = NavAction.None;

                    _navAniSB_Step1_Shrinking.Begin(this);
                    break;

                case NavState.Shrinking:
                    //It's the same as current action, and we're not at MaxSpeed, yet.
                    if (_navAction == action)
                    {
                        _navSpeed++;
                        if (_navSpeed > MaxSpeed)
                            _navSpeed = MaxSpeed;
                    }
                    else
                    //Changing action, record this for later.
                    {
                        _navAction = action;
                        _navSpeed = 1;
                    }
                    break;

                case NavState.Scrolling:
                    // Any input while scrolling queues exactly one further step; repeated presses
                    // overwrite it rather than accumulate.
                    _navNextAction = action;

                    //It's the same as current action, and we're not at MaxSpeed, yet.
                    if (_navAction == action)
                    {
                        _navSpeed++;
                        if (_navSpeed > MaxSpeed)
                            _navSpeed = MaxSpeed;

                        switch (_navAction)
                        {
                            case NavAction.Up:
                            case NavAction.Down:
                            case NavAction.Left:
                            case NavAction.Right:
                                // The running scroll was begun controllable, so its speed can
                                // change in flight.
                                _navAniSB_Step2_Scrolling[((int)_navAction)].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
                                break;
                            case NavAction.PageUp:
                            case NavAction.PageDown:
                                _navAniSB_Step2_Scrolling[((int)_navAction)].SetSpeedRatio(this, _pageAnimationSpeedFactor[_navSpeed]);
                                break;
                        }
                    }
                    break;

                case NavState.Growing:
                    {
                        // The grow was begun controllable, which GetCurrentProgress and Stop
                        // require.
                        double Progress = (double)((_navAniSB_Step3_Growing.GetCurrentProgress(this)).Value);
                        _navAniSB_Step3_Growing.Stop(this);
                        _navState = NavState.Shrinking;
                        _navAction = action;
                        _navSpeed = 1;
                        _navNextAction = NavAction.None;

                        // The shrink is sought to mirror the cut-short grow: with grow progress
                        // 0.3 and a 0.10 s shrink, the shrink starts at 0.07 s, 70 % of the way
                        // down.
                        TimeSpan t = TimeSpan.FromSeconds((double)(_focusAnimationSpeedShrink * (1.0 - Progress)));

                        _navAniSB_Step1_Shrinking.Begin(this, true);
                        _navAniSB_Step1_Shrinking.Seek(this, t, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                    }
                    break;
            }
        }

        /// <summary>
        /// The shrink has finished, so the scroll for the latest action starts. Compose adds it
        /// alongside any animation still on the transform, and it is controllable so that repeated
        /// input can speed it up.
        /// </summary>
        private void onComplete_NavAniSB_Step1_Shrinking(object sender, EventArgs e)
        {
            _navState = NavState.Scrolling;

            _navAniSB_Step2_Scrolling[((int)_navAction)].Begin(this, System.Windows.Media.Animation.HandoffBehavior.Compose, true);

            // Starts at the ratio for the speed gathered during the shrink, 2.0 for a single
            // press.
            _navAniSB_Step2_Scrolling[((int)_navAction)].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
        }

        /// <summary>
        /// The scroll has finished. The move is committed to SelectedIndex, which refills the grid,
        /// and then the focus either grows back or the queued scroll starts straight away at the
        /// current speed.
        /// </summary>
        private void onComplete_NavAniSB_Step2_Scrolling(object sender, EventArgs e)
        {
            switch (_navAction)
            {
                case NavAction.Up:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-UniqueColumnCount);
                    break;

                case NavAction.Down:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(UniqueColumnCount);
                    break;

                case NavAction.Left:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-1);
                    break;

                case NavAction.Right:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(+1);
                    break;

                case NavAction.PageUp:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-RowCount * UniqueColumnCount);
                    break;

                case NavAction.PageDown:
                    onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(RowCount * UniqueColumnCount);
                    break;
            }

            if (_navNextAction == NavAction.None)
            {
                _navState = NavState.Growing;
                _navAniSB_Step3_Growing.Begin(this, true);
            }
            else
            {
                _navAction = _navNextAction;
                _navNextAction = NavAction.None;

                _navAniSB_Step2_Scrolling[((int)_navAction)].Begin(this, System.Windows.Media.Animation.HandoffBehavior.Compose, true);

                _navAniSB_Step2_Scrolling[((int)_navAction)].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
            }
        }

        /// <summary>
        /// Adds value and wraps the result into 0..Count-1: with 10 items, 2 - 8 = -6 becomes 4,
        /// and 8 + 8 = 16 becomes 6.
        /// </summary>
        private void onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(int value)
        {
            int newVal = SelectedIndex + value;
            while (newVal < 0)
                newVal = Items.Count + newVal;
            if (newVal >= Items.Count)
                newVal = newVal % Items.Count;
            SelectedIndex = newVal;
        }

        /// <summary>
        /// The grow holds its end values, and PerformLayout set matching base values, so removing
        /// the clocks leaves the picture unchanged.
        /// </summary>
        private void onComplete_NavAniSB_Step3_Growing(object sender, EventArgs e)
        {
            _navState = NavState.Stopped;

            CleanAnimationClocks();
        }

        /// <summary>
        /// Passing null to BeginAnimation removes the animations on each property, so it returns to
        /// its base value: translation 0, the configured scales and the layout's shadow depth.
        /// </summary>
        private void CleanAnimationClocks()
        {
            _scrollXform.BeginAnimation(TranslateTransform.XProperty, null);
            _scrollXform.BeginAnimation(TranslateTransform.YProperty, null);

            _focusArtXform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            _focusArtXform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

            _focusFrameXform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            _focusFrameXform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

            _focusFrameShadow.BeginAnimation(DropShadowEffect.ShadowDepthProperty, null);
        }

        /// <summary>
        /// When the animated move is refused, the selection jumps without animation: Up and Left go
        /// to the last item, Down and Right to the first. The same jump happens when nothing is
        /// selected.
        /// </summary>
        public void ScrollUp()
        {
            if (!CanNavigateAnimated(-Convert.ToInt32(UniqueColumnCount)))
            {
                SelectedIndex = Items.Count - 1;
                return;
            }

            NavigateAnimated(NavAction.Up);
        }

        public void ScrollDown()
        {
            if (!CanNavigateAnimated(UniqueColumnCount))
            {
                SelectedIndex = 0;
                return;
            }

            NavigateAnimated(NavAction.Down);
        }

        public void ScrollLeft()
        {
            if (!CanNavigateAnimated(-1))
            {
                SelectedIndex = Items.Count - 1;
                return;
            }
            NavigateAnimated(NavAction.Left);
        }

        public void ScrollRight()
        {
            if (!CanNavigateAnimated(+1))
            {
                SelectedIndex = 0;
                return;
            }
            NavigateAnimated(NavAction.Right);
        }

        /// <summary>
        /// Unlike the single steps, a refused page move does nothing at all.
        /// </summary>
        public void PageUp()
        {
            if (!CanNavigateAnimated(-(RowCount * UniqueColumnCount)))
                return;

            NavigateAnimated(NavAction.PageUp);
        }

        public void PageDown()
        {
            if (!CanNavigateAnimated(RowCount * UniqueColumnCount))
                return;

            NavigateAnimated(NavAction.PageDown);
        }

        #region Visible Art

        private void ClearVisibleArt()
        {
            _visibleArt.Clear();
        }

        /// <summary>
        /// Records that a cell shows the art with this checksum at the given requested size.
        /// Checksums are trimmed and upper-cased so keys match regardless of case, and one checksum
        /// can map to many cells.
        /// </summary>
        private void NoteVisibleArt(string art, Cell cell, int height, int width)
        {
            if (art == null)
                return;
            string checksum = art.Trim().ToUpper();
            if (string.IsNullOrEmpty(checksum))
                return;

            List<VisibleArtCell> cells = null;
            if (_visibleArt.ContainsKey(checksum))
            {
                cells = _visibleArt[checksum];
            }
            else
            {
                cells = new List<VisibleArtCell>();
                _visibleArt.Add(checksum, cells);
            }

            cells.Add(new VisibleArtCell(cell, height, width));
        }

        /// <summary>
        /// Update path for art delivered as a file. It continues only when the file exists and some
        /// cell is waiting for the checksum, then reads the art from the memory cache at the
        /// offered size for each cell whose requested size fits within it.
        /// </summary>
        private void ShowVisibleArt(string art, FileInfo location, int height, int width)
        {
            if (null == location)
                return;

            if (!location.Exists)
                return;

            if (null == art)
                return;

            string checksum = art.Trim().ToUpper();
            if (string.IsNullOrEmpty(checksum))
                return;

            if (!_visibleArt.ContainsKey(checksum))
                return;


            foreach (VisibleArtCell cell in _visibleArt[checksum])
            {
                // A cell is updated only when the offered art is at least as large as it asked
                // for. Art of 354 by 246 fills a normal cell in the example, but not the focus
                // cell, which asked for 708 by 492.
                if (height >= cell.Height && width >= cell.Width)
                {
                    cell.Cell.Image = Core.GetVideoCoverArt_FromMemory(art, height, width);
                }
            }
        }

        /// <summary>
        /// Path used by the core's availability event: it sets the delivered bitmap directly on
        /// every waiting cell whose requested size it covers. Notes are kept after use, so a later,
        /// larger delivery updates the same cells again.
        /// </summary>
        private void ShowVisibleArt(string art, BitmapImage img, int height, int width)
        {
            if (null == img)
                return;

            if (null == art)
                return;

            string checksum = art.Trim().ToUpper();
            if (string.IsNullOrEmpty(checksum))
                return;

            if (!_visibleArt.ContainsKey(checksum))
                return;


            foreach (VisibleArtCell cell in _visibleArt[checksum])
            {
                if (height >= cell.Height && width >= cell.Width)
                {
                    cell.Cell.Image = img;
                }
            }
        }

        #endregion
        #endregion
    }
}
