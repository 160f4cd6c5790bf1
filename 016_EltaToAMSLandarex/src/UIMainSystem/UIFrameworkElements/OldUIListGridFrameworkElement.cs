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

namespace EltaTo.AMS.Landarex.UIMainSystem.UIFrameworkElements {
    /// <summary>
    /// Obsolete with the error flag set, so any reference to this type outside its own body fails
    /// to compile.
    /// </summary>
    [Obsolete("Do NOT use!", true)]
    public class OldUIListGridFrameworkElement<T> : FrameworkElement where T : MediaItemWithArt {
        /// <summary>
        /// Defaults to -1, for which PopulateGrid returns before filling any cell. Every change,
        /// whether from code or through the two-way binding to Items set up in the constructor,
        /// repaints the grid through OnSelectedIndexChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register (
            "SelectedIndex", typeof (int), typeof (OldUIListGridFrameworkElement<T>), new PropertyMetadata (-1, OnSelectedIndexChanged));

        public int SelectedIndex {
            get { return ( int )GetValue (SelectedIndexProperty); }
            set { SetValue (SelectedIndexProperty, value); }
        }

        /// <summary>Notification method: When your set a new SelectedIndex
        /// value, repaint the grid</summary>
        /// <param name="obj">Event source</param>
        /// <param name="args">Property change arguments</param>
        public static void OnSelectedIndexChanged (DependencyObject obj,
            DependencyPropertyChangedEventArgs args) {
            // Only repaints for this element type and an int value; the type test also rejects a
            // null source.
            if (( obj == null ) ||
                !( obj is OldUIListGridFrameworkElement<T> ) ||
                !( args.NewValue is int ))
                return;

            (( OldUIListGridFrameworkElement<T> )obj).PopulateGrid ();
        }

        /// <summary>
        /// Last size passed to PerformLayout(height, width); both stay zero until that call, and
        /// PerformLayout() does nothing while either is zero or negative.
        /// </summary>
        private double _actualWidth;
        private double _actualHeight;

        private PlayerCore _core;

        /// <summary>Player Core instance</summary>
        public PlayerCore Core {
            get { return _core; }
            private set { _core = value; }
        }

        private ItemWithArtList<T> _items;

        /// <summary>Items for the list requested by the contructor</summary>
        public ItemWithArtList<T> Items {
            get { return _items; }
            private set { _items = value; }
        }

        int _rowCount = 7;

        /// <summary>Count of rows in the view (plus/minus 1)</summary>
        public int RowCount {
            get { return _rowCount; }
            // The stored value is forced odd and into 5..15: 8 becomes 7, 4 becomes 3 and then 5,
            // 16 becomes 15. An odd count puts the focused row exactly in the middle of the
            // visible rows.
            set {
                if ( _rowCount == value )
                    return;
                _rowCount = value;

                if ( _rowCount % 2 == 0 )
                    _rowCount--;

                if ( _rowCount < 5 )
                    _rowCount = 5;

                if ( _rowCount > 15 )
                    _rowCount = 15;

                PerformLayout ();
            }
        }

        double _artAspectRatio = 0.7;

        /// <summary>Aspect ratio in the cells</summary>
        public double ArtAspectRatio {
            get { return _artAspectRatio; }
            set {
                if ( _artAspectRatio == value )
                    return;
                _artAspectRatio = value;

                PerformLayout ();
            }
        }

        /// <summary>
        /// Top inset is a fraction of cell height, turned into whole pixels in PerformLayout;
        /// values are held to 0..50.
        /// </summary>
        double _cellInsetTop = 0.01;

        /// <summary>Top inset for cells as fraction of cell height</summary>
        public double CellInsetTop {
            get { return _cellInsetTop; }
            set {
                if ( _cellInsetTop == value )
                    return;
                _cellInsetTop = value;

                // Negative top insets become 0, while negative left, right and bottom insets
                // become -1, which PerformLayout reads as "reuse another inset's pixel value".
                if ( _cellInsetTop < 0.0 )
                    _cellInsetTop = 0.0;

                if ( _cellInsetTop > 50.0 )
                    _cellInsetTop = 50.0;

                PerformLayout ();
            }
        }

        /// <summary>
        /// Default -1 makes the left inset reuse the top inset's pixel count; a non-negative value
        /// is a fraction of cell width.
        /// </summary>
        double _cellInsetLeft = -1;

        /// <summary>Left inset for cells as fraction of cell width</summary>
        public double CellInsetLeft {
            get { return _cellInsetLeft; }
            set {
                if ( _cellInsetLeft == value )
                    return;
                _cellInsetLeft = value;

                if ( _cellInsetLeft < 0.0 )
                    _cellInsetLeft = -1.0;

                if ( _cellInsetLeft > 50.0 )
                    _cellInsetLeft = 50.0;

                PerformLayout ();
            }
        }

        /// <summary>
        /// Default -1 makes the right inset reuse the left inset's pixel count.
        /// </summary>
        double _cellInsetRight = -1;

        /// <summary>Right inset for cells as fraction of cell width</summary>
        public double CellInsetRight {
            get { return _cellInsetRight; }
            set {
                if ( _cellInsetRight == value )
                    return;
                _cellInsetRight = value;

                if ( _cellInsetRight < 0.0 )
                    _cellInsetRight = -1.0;

                if ( _cellInsetRight > 50.0 )
                    _cellInsetRight = 50.0;

                PerformLayout ();
            }
        }

        /// <summary>
        /// A negative bottom inset reuses the top inset's pixel count; the default 0.01 is used as
        /// a fraction of cell height.
        /// </summary>
        double _cellInsetBottom = 0.01;

        /// <summary>Bottom inset for cells as fraction of cell height</summary>
        public double CellInsetBottom {
            get { return _cellInsetBottom; }
            set {
                if ( _cellInsetBottom == value )
                    return;
                _cellInsetBottom = value;

                if ( _cellInsetBottom < 0.0 )
                    _cellInsetBottom = -1.0;

                if ( _cellInsetBottom > 50.0 )
                    _cellInsetBottom = 50.0;

                PerformLayout ();
            }
        }

        /// <summary>All four cell insets as one rectangle</summary>
        public Rect CellInset {
            get {
                // Width and height are the differences between the right/left and bottom/top
                // values, held at zero or more because a Rect cannot have a negative size; with
                // defaults this is Rect(-1, 0.01, 0, 0).
                return new Rect (
                    _cellInsetLeft,
                    _cellInsetTop,
                    Math.Max (0.0, _cellInsetRight - _cellInsetLeft),
                    Math.Max (0.0, _cellInsetBottom - _cellInsetTop));
            }
            // Each edge is compared and clamped on its own with the same rules as the single-edge
            // setters, and the layout is rebuilt once, only if at least one edge changed. Right
            // and Bottom are read as the rectangle's far edges (Left + Width, Top + Height).
            set {
                var relayout = false;
                if ( _cellInsetTop != value.Top ) {
                    _cellInsetTop = value.Top;
                    if ( _cellInsetTop < 0.0 )
                        _cellInsetTop = 0.0;
                    if ( _cellInsetTop > 50.0 )
                        _cellInsetTop = 50.0;
                    relayout = true;
                }

                if ( _cellInsetLeft != value.Left ) {
                    _cellInsetLeft = value.Left;
                    if ( _cellInsetLeft < 0 )
                        _cellInsetLeft = -1;

                    if ( _cellInsetLeft > 50.0 )
                        _cellInsetLeft = 50.0;
                    relayout = true;
                }

                if ( _cellInsetRight != value.Right ) {
                    _cellInsetRight = value.Right;
                    if ( _cellInsetRight < 0 )
                        _cellInsetRight = -1;
                    if ( _cellInsetRight > 50.0 )
                        _cellInsetRight = 50.0;
                    relayout = true;
                }

                if ( _cellInsetBottom != value.Bottom ) {
                    _cellInsetBottom = value.Bottom;
                    if ( _cellInsetBottom < 0.0 )
                        _cellInsetBottom = -1.0;
                    if ( _cellInsetBottom > 50.0 )
                        _cellInsetBottom = 50.0;
                    relayout = true;
                }

                if ( relayout )
                    PerformLayout ();
            }
        }

        /// <summary>
        /// Drawing order of the cells; the focused cell is kept last so it draws over its
        /// neighbours when scaled up.
        /// </summary>
        VisualCollection _visualChildren;

        protected override int VisualChildrenCount {
            get { return _visualChildren.Count; }
        }

        /// <summary>
        /// Indexes outside the collection throw instead of returning null to the WPF visual tree.
        /// </summary>
        protected override Visual GetVisualChild (int index) {
            if (( index >= 0 ) && ( index < _visualChildren.Count ))
                return _visualChildren[ index ];
            throw new ArgumentOutOfRangeException ();
        }

        /// <summary>The list of cells in the VIDEO grid (NOTE: Goes from top
        /// to bottom of display, not circular)</summary>
        Cell[] _grid;

        /// <summary>
        /// Index into _grid of the focused cell, set to RowCount * 3 / 2 in PerformLayout: with 7
        /// rows it is 10, the fourth of the visible cells 7..13. Stays -1 before the first layout.
        /// </summary>
        int _focusedCellRow = -1;

        /// <summary>The cell that is focused</summary>
        Cell _focusedCell;

        double _focusArtScaleX = 1.0;

        /// <summary>Horizontal scale (showing bigger or smaller pictures) for
        /// focused item</summary>
        public double FocusArtScaleX {
            get { return _focusArtScaleX; }
            // Clamped to 0.1..10 and pushed into the focus transform at once; the relayout
            // rebuilds the grow storyboard, which captures this value as its target.
            set {
                _focusArtScaleX = value;
                if ( _focusArtScaleX < 0.1 )
                    _focusArtScaleX = 0.1;
                if ( _focusArtScaleX > 10 )
                    _focusArtScaleX = 10;
                _focusArtXform.ScaleX = _focusArtScaleX;

                PerformLayout ();
            }
        }

        double _focusArtScaleY = 1.0;

        /// <summary>Vertical scale (showing bigger or smaller pictures) for
        /// focused item</summary>
        public double FocusArtScaleY {
            get { return _focusArtScaleY; }
            // Same clamping and relayout as FocusArtScaleX, for the vertical axis.
            set {
                _focusArtScaleY = value;
                if ( _focusArtScaleY < 0.1 )
                    _focusArtScaleY = 0.1;
                if ( _focusArtScaleY > 10 )
                    _focusArtScaleY = 10;
                _focusArtXform.ScaleY = _focusArtScaleY;

                PerformLayout ();
            }
        }

        /// <summary>
        /// _scrollXform is this element's RenderTransform and is moved by the scroll storyboards;
        /// _focusArtXform scales only the focused cell about its centre.
        /// </summary>
        TranslateTransform _scrollXform;
        ScaleTransform _focusArtXform;

        /// <summary>
        /// Note the argument order, height first. The grid is rebuilt only when the size actually
        /// changed.
        /// </summary>
        public void PerformLayout (double actualHeight,
            double actualWidth) {
            if (( _actualHeight != actualHeight ) || ( _actualWidth != actualWidth )) {
                _actualHeight = actualHeight;
                _actualWidth = actualWidth;

                PerformLayout ();
            }
        }

        void PerformLayout () {
            var height = _actualHeight;
            var width = _actualWidth;
            if (( height <= 0 ) || ( width <= 0 ))
                return;

            // All previous cells are dropped and new ones created, so every cell is blank until
            // PopulateGrid runs at the end.
            _visualChildren.Clear ();
            _grid = null;

            // Each row is an equal slice of the height and spans the full width: a 700 × 800 area
            // with 7 rows gives 100 × 800 cells.
            var cellHeight = height / RowCount;
            var cellWidth = width;

            // Insets are truncated to whole pixels: 100 × 0.01 gives 1.
            var cellYInset = ( int )( cellHeight * CellInsetTop );
            var cellLInset = 0.0;
            var cellRInset = 0.0;
            var cellBotomInset = 0.0;
            // With the defaults for a 100 × 800 cell, top, bottom, left and right all come out at
            // 1 pixel, so each cell draws in an 798 × 98 box at x = 1.
            if ( CellInsetBottom < 0 )
                cellBotomInset = cellYInset;
            else
                cellBotomInset = ( int )( cellHeight * CellInsetBottom );

            if ( CellInsetLeft < 0 )
                cellLInset = cellYInset;
            else
                cellLInset = ( int )( cellWidth * CellInsetLeft );

            if ( CellInsetRight < 0 )
                cellRInset = cellLInset;
            else
                cellRInset = ( int )( cellWidth * CellInsetRight );

            var rowOffset = 0.0;
            // The focused row is the middle of all RowCount * 3 cells, not of the visible ones
            // alone.
            _focusedCellRow = RowCount * 3 / 2;

            // Three screens of cells are built so that a one-page translation up or down still
            // shows filled cells during the animation.
            _grid = new Cell[ RowCount * 3 ];
            for ( var i = 0; i < ( RowCount * 3 ); i++ ) {
                // The first cell starts one full screen above the top edge (-cellHeight *
                // RowCount), so rows scrolled in by an Up or PageUp already hold content. With a
                // height of 700 and 7 rows, cell 0 starts at y = -700 and cell 7 at y = 0. The X
                // position adds the left inset and the Y position the top inset.
                _grid[ i ] = new Cell (
                    new Rect (rowOffset + cellLInset, -cellHeight * _rowCount + ( i * cellHeight ) + cellYInset, cellWidth - cellLInset - cellRInset, cellHeight - cellYInset - cellBotomInset), "Cell (" + i.ToString () + ")");
                _visualChildren.Add (_grid[ i ]);
            }

            // Removing and re-adding the focused cell moves it to the end of the visual
            // collection, so it is drawn on top.
            _focusedCell = _grid[ _focusedCellRow ];
            _visualChildren.Remove (_focusedCell);

            // The scale centre is the focused cell's centre in element coordinates, because cells
            // draw at their own bounds rather than being offset.
            _focusArtXform.CenterX = _focusedCell.Bounds.Left + ( _focusedCell.Bounds.Right - _focusedCell.Bounds.Left ) / 2;
            _focusArtXform.CenterY = _focusedCell.Bounds.Top + ( _focusedCell.Bounds.Bottom - _focusedCell.Bounds.Top ) / 2;
            _focusedCell.Transform = _focusArtXform;

            _visualChildren.Add (_focusedCell);

            // Storyboards are rebuilt here because their durations, scale targets and scroll
            // distances come from the current cell height and settings; each builder detaches the
            // old Completed handler first.
            Create_NavAniSB_Step1_Shrinking ();
            Create_NavAniSB_Step2_Scrolling (cellHeight, cellWidth);
            Create_NavAniSB_Step3_Growing ();

            PopulateGrid ();
        }

        public void PopulateGrid () {
            if ( _grid == null )
                return;

            // The visible-art map is reset because each filled cell is noted again below.
            ClearVisibleArt ();

            var selectedIndex = SelectedIndex;
            // An empty list blanks every cell; with a selection the loop below would also blank
            // them, since 0 items is fewer than RowCount.
            if ( Items != null && Items.Count == 0 ) {
                for ( var i = 0; i < ( RowCount * 3 ); i++ )
                    _grid[ i ].SetItem (null, null);
            }

            if ( selectedIndex < 0 )
                return;

            // Starting offset puts the selected item in the focused row: selected 3 with focused
            // row 10 gives offset -7 for cell 0.
            var adjIndex = _focusedCellRow;
            var offset = selectedIndex - adjIndex;
            if ( _items == null )
                return;

            for ( var i = 0; i < ( RowCount * 3 ); ++i, ++offset ) {
                // Lists shorter than RowCount do not wrap: cells whose offset falls outside the
                // list are blanked. With 4 items, item 0 selected and focused row 10, cells 10..13
                // show items 0..3 and the rest are blank.
                if (( _items.Count < RowCount ) &&
                    (( offset < 0 ) || ( offset >= _items.Count ))) {
                    if ( _grid == null )
                        continue;
                    _grid[ i ].SetItem (null, null);
                    continue;
                }

                #region Keep index in range (wrap around)

                // Longer lists wrap: with 20 items an offset of -7 becomes 13, and once the offset
                // runs past item 19 the next cell gets item 0.
                while ( offset < 0 )
                    offset = _items.Count + offset;

                if ( offset >= _items.Count )
                    offset = 0;

                #endregion

                if ( _grid == null )
                    continue;

                // All cells share one size, so the first cell's bounds in whole pixels give the
                // art size to request.
                var i1 = ( int )_grid[ 0 ].Bounds.Height;
                var i2 = ( int )_grid[ 0 ].Bounds.Width;

                var art = _items[ offset % _items.Count ].ArtMD5;
                BitmapImage img = null;
                if ( !string.IsNullOrEmpty (art) ) {
                    // The focused cell asks for art at twice the cell size, since it may be scaled
                    // up. Each request is also noted with its size, so ShowVisibleArt can fill the
                    // cell when the core reports art for that key at least that large.
                    if ( _focusedCellRow == i ) {
                        img = Core.GetVideoCoverArt_FromMemory (_items[ offset % _items.Count ].ArtMD5, i1 * 2, i2 * 2);
                        NoteVisibleArt (art, _grid[ i ], i1 * 2, i2 * 2);
                    } else {
                        img = Core.GetVideoCoverArt_FromMemory (_items[ offset % _items.Count ].ArtMD5, i1, i2);
                        NoteVisibleArt (art, _grid[ i ], i1, i2);
                    }
                }

                // SetItem stores the item and whatever image the call returned, then redraws the
                // cell.
                _grid[ i ].SetItem (_items[ offset % _items.Count ], img);
            }
        }

        /// <summary>
        /// Durations are in seconds; values at or below 0.01 become 0.01, and the relayout rebuilds
        /// the storyboards so the new duration applies.
        /// </summary>
        double _focusAnimationSpeedShrink = 0.1;

        /// <summary>Speed of animation in seconds when you move focus in
        /// list (valid values: 0.01 - 10.0)</summary>
        public double FocusAnimationSpeedShrink {
            get { return _focusAnimationSpeedShrink; }
            set {
                _focusAnimationSpeedShrink = value;
                if ( _focusAnimationSpeedShrink <= 0.01 )
                    _focusAnimationSpeedShrink = 0.01;
                PerformLayout ();
            }
        }

        double _focusAnimationSpeedGrow = 0.1;

        /// <summary>Speed of animation in seconds when you move focus in
        /// list (valid values: 0.01 - 10.0)</summary>
        public double FocusAnimationSpeedGrow {
            get { return _focusAnimationSpeedGrow; }
            set {
                _focusAnimationSpeedGrow = value;
                if ( _focusAnimationSpeedGrow <= 0.01 )
                    _focusAnimationSpeedGrow = 0.01;
                PerformLayout ();
            }
        }

        /// <summary>
        /// Seconds for a one-row scroll. Each factor array maps _navSpeed 0..3 to a SpeedRatio of
        /// 1, 2, 4 or 8, so at speed 2 a row takes 0.7 / 4 = 0.175 s.
        /// </summary>
        double _scrollAnimationSpeed = 0.70;

        double[] _scrollAnimationSpeedFactor = { 1.0, 2.0, 4.0, 8.0 };

        /// <summary>Speed of animation in seconds when you move focus in
        /// list (valid values: 0.01 - 10.0)</summary>
        public double ScrollAnimationSpeed {
            get { return _scrollAnimationSpeed; }
            set {
                _scrollAnimationSpeed = value;
                if ( _scrollAnimationSpeed < 0.01 )
                    _scrollAnimationSpeed = 0.01;
                PerformLayout ();
            }
        }

        /// <summary>
        /// Seconds for a one-page scroll before any speed ratio is applied.
        /// </summary>
        double _pageAnimationSpeed = 2.0;

        double[] _pageAnimationSpeedFactor = { 1.0, 2.0, 4.0, 8.0 };

        /// <summary>Speed of animation in seconds when you page (up/down) in
        /// list (valid values: 0.01 - 10.0)</summary>
        public double PageAnimationSpeed {
            get { return _pageAnimationSpeed; }
            set {
                _pageAnimationSpeed = value;
                if ( _pageAnimationSpeed < 0.01 )
                    _pageAnimationSpeed = 0.01;
                PerformLayout ();
            }
        }

        /// <summary>
        /// Action values double as indexes into _navAniSB_Step2_Scrolling; None also gets a slot
        /// and a storyboard, since every value is built.
        /// </summary>
        enum NavAction {
            None, Up, Down, PageUp, PageDown
        }

        /// <summary>
        /// A move goes Stopped, Shrinking, Scrolling, Growing and back to Stopped; the completion
        /// handlers advance the state.
        /// </summary>
        enum NavState {
            Stopped, Shrinking, Scrolling, Growing
        }

        /// <summary>
        /// Index into the speed factor arrays; NavigateAnimated sets it to 1 when a move starts and
        /// raises it on repeated same-direction input up to the last index, 3.
        /// </summary>
        int _navSpeed = 4;
        NavState _navState;
        NavAction _navAction;
        /// <summary>
        /// A move requested during scrolling, run straight after the current scroll instead of
        /// growing the art back.
        /// </summary>
        NavAction _navNextAction;

        Storyboard _navAniSB_Step1_Shrinking;
        Storyboard[] _navAniSB_Step2_Scrolling;
        Storyboard _navAniSB_Step3_Growing;

        /// <summary>
        /// Animates both scale axes of the focused art back to 1.0. The target name resolves
        /// through the name registered in OnLoaded, looked up on this element when Begin(this) is
        /// called.
        /// </summary>
        void Create_NavAniSB_Step1_Shrinking () {
            if ( _navAniSB_Step1_Shrinking != null )
                _navAniSB_Step1_Shrinking.Completed -= onComplete_NavAniSB_Step1_Shrinking;

            _navAniSB_Step1_Shrinking = new Storyboard ();

            DoubleAnimation dblAnim;

            dblAnim = new DoubleAnimation ();
            dblAnim.To = 1.0;
            dblAnim.Duration = TimeSpan.FromSeconds (_focusAnimationSpeedShrink);
            Storyboard.SetTargetName (dblAnim, "FocusArtXform");
            Storyboard.SetTargetProperty (dblAnim, new PropertyPath (ScaleTransform.ScaleYProperty));
            _navAniSB_Step1_Shrinking.Children.Add (dblAnim);

            dblAnim = new DoubleAnimation ();
            dblAnim.To = 1.0;
            dblAnim.Duration = TimeSpan.FromSeconds (_focusAnimationSpeedShrink);
            Storyboard.SetTargetName (dblAnim, "FocusArtXform");
            Storyboard.SetTargetProperty (dblAnim, new PropertyPath (ScaleTransform.ScaleXProperty));
            _navAniSB_Step1_Shrinking.Children.Add (dblAnim);

            _navAniSB_Step1_Shrinking.Completed += onComplete_NavAniSB_Step1_Shrinking;
        }

        /// <summary>
        /// Scroll distance is one cell or one page, positive for Up and PageUp: with 100-pixel
        /// cells and 7 rows PageDown moves to -700. FillBehavior.Stop returns the translation to 0
        /// when the clock ends, while the completion handler changes SelectedIndex so PopulateGrid
        /// shifts the contents by the same distance.
        /// </summary>
        DoubleAnimation Create_NavAniSB_Step2_Scrolling__DblAnim (NavAction action,
            double cellHeight,
            double cellWidth) {
            var dblAnim = new DoubleAnimation ();

            switch ( action ) {
            case NavAction.Up:
                dblAnim.To = cellHeight;
                break;
            case NavAction.Down:
                dblAnim.To = -cellHeight;
                break;
            case NavAction.PageUp:
                dblAnim.To = cellHeight * _rowCount;
                break;
            case NavAction.PageDown:
                dblAnim.To = -cellHeight * _rowCount;
                break;
            }

            switch ( action ) {
            case NavAction.Up:
            case NavAction.Down:
                dblAnim.Duration = TimeSpan.FromSeconds (_scrollAnimationSpeed);
                break;
            case NavAction.PageUp:
            case NavAction.PageDown:
                dblAnim.Duration = TimeSpan.FromSeconds (_pageAnimationSpeed);
                break;
            }

            dblAnim.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTargetName (dblAnim, "ScrollXform");
            switch ( action ) {
            case NavAction.Up:
                Storyboard.SetTargetProperty (dblAnim, new PropertyPath (TranslateTransform.YProperty));
                break;
            case NavAction.Down:
                Storyboard.SetTargetProperty (dblAnim, new PropertyPath (TranslateTransform.YProperty));
                break;
            case NavAction.PageUp:
                Storyboard.SetTargetProperty (dblAnim, new PropertyPath (TranslateTransform.YProperty));
                break;
            case NavAction.PageDown:
                Storyboard.SetTargetProperty (dblAnim, new PropertyPath (TranslateTransform.YProperty));
                break;
            }

            return dblAnim;
        }

        /// <summary>
        /// Builds one storyboard per NavAction, stored at the action's numeric value, each with the
        /// shared completion handler.
        /// </summary>
        void Create_NavAniSB_Step2_Scrolling (double cellHeight,
            double cellWidth) {
            foreach ( NavAction action in Enum.GetValues (typeof(NavAction)) ) {
                if ( _navAniSB_Step2_Scrolling[ ( int )action ] != null )
                    _navAniSB_Step2_Scrolling[ ( int )action ].Completed -= onComplete_NavAniSB_Step2_Scrolling;

                _navAniSB_Step2_Scrolling[ ( int )action ] = new Storyboard ();
                _navAniSB_Step2_Scrolling[ ( int )action ].Children.Add (Create_NavAniSB_Step2_Scrolling__DblAnim (action, cellHeight, cellWidth));
                _navAniSB_Step2_Scrolling[ ( int )action ].Completed += onComplete_NavAniSB_Step2_Scrolling;
            }
        }

        /// <summary>
        /// Grows the focused art back to the configured scale; the To values are captured now, so
        /// later scale changes reach it through relayout.
        /// </summary>
        void Create_NavAniSB_Step3_Growing () {
            if ( _navAniSB_Step3_Growing != null )
                _navAniSB_Step3_Growing.Completed -= onComplete_NavAniSB_Step3_Growing;

            _navAniSB_Step3_Growing = new Storyboard ();

            DoubleAnimation dblAnim;

            dblAnim = new DoubleAnimation ();
            dblAnim.To = _focusArtScaleY;
            dblAnim.Duration = TimeSpan.FromSeconds (_focusAnimationSpeedGrow);
            Storyboard.SetTargetName (dblAnim, "FocusArtXform");
            Storyboard.SetTargetProperty (dblAnim, new PropertyPath (ScaleTransform.ScaleYProperty));
            _navAniSB_Step3_Growing.Children.Add (dblAnim);

            dblAnim = new DoubleAnimation ();
            dblAnim.To = _focusArtScaleX;
            dblAnim.Duration = TimeSpan.FromSeconds (_focusAnimationSpeedGrow);
            Storyboard.SetTargetName (dblAnim, "FocusArtXform");
            Storyboard.SetTargetProperty (dblAnim, new PropertyPath (ScaleTransform.ScaleXProperty));
            _navAniSB_Step3_Growing.Children.Add (dblAnim);

            _navAniSB_Step3_Growing.Completed += onComplete_NavAniSB_Step3_Growing;
        }

        /// <summary>
        /// Lists of at least RowCount items always allow a move, because the index wraps. Shorter
        /// lists refuse moves that leave 0..Count-1, matching PopulateGrid's blanking of
        /// out-of-range cells: 4 items, index 3, Delta +1 gives 4 and is refused.
        /// </summary>
        bool CanNavigateAnimated (int Delta) {
            var index = SelectedIndex;
            if ( index < 0 )
                return false;

            if ( Items == null )
                return false;

            if ( Items.Count < _rowCount ) {
                if ( ( index + Delta ) < 0 )
                    return false;

                if ( ( index + Delta ) >= Items.Count )
                    return false;
            }

            return true;
        }

        void NavigateAnimated (NavAction action) {
            // Highest valid index into the speed factor arrays, 3 with four factors.
            var navSpeedLim = _scrollAnimationSpeedFactor.Length - 1;
            switch ( _navState ) {
            // A fresh move starts shrinking at speed 1 with nothing queued.
            case NavState.Stopped:
                _navState = NavState.Shrinking;
                _navAction = action;
                _navSpeed = 1;
                _navNextAction = NavAction.None;
                _navAniSB_Step1_Shrinking.Begin (this);

                return;
            // While shrinking, repeating the direction raises the speed (returning once it is
            // capped at 3); a different direction replaces the action and resets the speed. The
            // scroll started after shrinking uses whatever action is current then.
            case NavState.Shrinking:
                if ( _navAction == action ) {
                    _navSpeed++;
                    if ( _navSpeed > navSpeedLim ) {
                        _navSpeed = navSpeedLim;
                        return;
                    }
                } else {
                    _navAction = action;
                    _navSpeed = 1;
                }
                break;
            // While scrolling, the input is queued to run next. A repeated direction also raises
            // the speed and applies the new ratio to the running storyboard: a second Down during
            // a Down scroll moves speed 1 to 2, ratio 4.
            case NavState.Scrolling:
                _navNextAction = action;
                if ( _navAction == action ) {
                    _navSpeed++;
                    if ( _navSpeed > navSpeedLim ) {
                        _navSpeed = navSpeedLim;
                    }

                    switch ( _navAction ) {
                    case NavAction.Up:
                    case NavAction.Down:
                        _navAniSB_Step2_Scrolling[ ( int )_navAction ].SetSpeedRatio (this, _scrollAnimationSpeedFactor[ _navSpeed ]);
                        break;
                    case NavAction.PageUp:
                    case NavAction.PageDown:
                        _navAniSB_Step2_Scrolling[ ( int )_navAction ].SetSpeedRatio (this, _pageAnimationSpeedFactor[ _navSpeed ]);
                        break;
                    }
                }
                break;
            // A new move during growing stops the grow and starts shrinking from the matching
            // point: a grow 25% done with a 0.1 s shrink seeks to 0.075 s, so the art does not
            // jump.
            case NavState.Growing:
                var progress = ( double )_navAniSB_Step3_Growing.GetCurrentProgress (this).Value;
                _navAniSB_Step3_Growing.Stop (this);

                _navState = NavState.Shrinking;
                _navAction = action;
                _navSpeed = 1;
                _navNextAction = NavAction.None;

                var seek = TimeSpan.FromSeconds (_focusAnimationSpeedShrink * ( 1.0 - progress ));
                _navAniSB_Step1_Shrinking.Begin (this, true);
                _navAniSB_Step1_Shrinking.Seek (this, seek, TimeSeekOrigin.BeginTime);
                break;
            }
        }

        /// <summary>
        /// Begin with isControllable set to true is what allows the later SetSpeedRatio, Seek and
        /// Stop calls on this element; the ratio is set after Begin because it applies to the
        /// running clock.
        /// </summary>
        void onComplete_NavAniSB_Step1_Shrinking (object sender,
            EventArgs e) {
            _navState = NavState.Scrolling;
            _navAniSB_Step2_Scrolling[ ( int )_navAction ].Begin (this, HandoffBehavior.Compose, true);
            _navAniSB_Step2_Scrolling[ ( int )_navAction ].SetSpeedRatio (this, _scrollAnimationSpeedFactor[ _navSpeed ]);
        }

        /// <summary>
        /// The index moves by one row or RowCount, which repaints through OnSelectedIndexChanged.
        /// With nothing queued the art grows back; otherwise the queued scroll starts at once and
        /// keeps the current speed.
        /// </summary>
        void onComplete_NavAniSB_Step2_Scrolling (object sender,
            EventArgs e) {
            switch ( _navAction ) {
            case NavAction.Up:
                onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex (-1);
                break;
            case NavAction.Down:
                onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex (1);
                break;
            case NavAction.PageUp:
                onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex (-_rowCount);
                break;
            case NavAction.PageDown:
                onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex (_rowCount);
                break;
            }

            if ( _navNextAction == NavAction.None ) {
                _navState = NavState.Growing;
                _navAniSB_Step3_Growing.Begin (this, true);
                return;
            }

            _navAction = _navNextAction;
            _navNextAction = NavAction.None;
            _navAniSB_Step2_Scrolling[ ( int )_navAction ].Begin (this, HandoffBehavior.Compose, true);
            _navAniSB_Step2_Scrolling[ ( int )_navAction ].SetSpeedRatio (this, _scrollAnimationSpeedFactor[ _navSpeed ]);
        }

        /// <summary>
        /// Wraps into 0..Count-1: with 20 items, index 2 paging up by 7 gives -5 and then 15; index
        /// 18 paging down gives 25 and then 5.
        /// </summary>
        void onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex (int value) {
            var index = SelectedIndex + value;
            while ( index < 0 )
                index = Items.Count + index;

            if ( index >= Items.Count )
                index = index % Items.Count;

            SelectedIndex = index;
        }

        /// <summary>
        /// End of the chain: the state returns to Stopped and the animation clocks are removed.
        /// </summary>
        void onComplete_NavAniSB_Step3_Growing (object sender,
            EventArgs e) {
            _navState = NavState.Stopped;
            CleanAnimationClocks ();
        }

        /// <summary>
        /// Passing null to BeginAnimation removes the animations on these properties, so each
        /// transform returns to its base value: translation 0 and the configured focus scales.
        /// </summary>
        void CleanAnimationClocks () {
            _scrollXform.BeginAnimation (TranslateTransform.XProperty, null);
            _scrollXform.BeginAnimation (TranslateTransform.YProperty, null);
            _focusArtXform.BeginAnimation (ScaleTransform.ScaleXProperty, null);
            _focusArtXform.BeginAnimation (ScaleTransform.ScaleYProperty, null);
        }

        /// <summary>
        /// A fixed-bounds visual drawn in element coordinates; every change redraws its whole
        /// content from the stored fields.
        /// </summary>
        class Cell : DrawingVisual {
            Rect _bounds;

            public Rect Bounds {
                get { return _bounds; }
            }

            /// <summary>
            /// Art is drawn in a box this fraction of the cell height wide: a 98-pixel cell gives
            /// 68.6 pixels.
            /// </summary>
            double _artAR = 0.7;

            public double ArtAspectRatio {
                get { return _artAR; }
                set { _artAR = value; }
            }

            BitmapImage _art;

            public BitmapImage Art {
                set {
                    _art = value;
                    RefreshDisplay ();
                }
            }

            string _titleDisplay = "";
            string _titleSort = "";
            string _titleCutName = "";
            double _season;
            double _episode;
            AspectRatio _videoAspectRatio;
            AudienceRating _audienceRating;
            AudienceRating _audienceRatingUser;
            ReleaseDate _releaseDate;
            int _runningTime;
            int _starRating;
            string _director = "";
            string _actors = "";
            string _plotSummary = "";
            VProgram _vprogram;

            /// <summary>
            /// Draws a small label at the cell's top-left corner, which stays until SetItem or the
            /// Art setter redraws the cell.
            /// </summary>
            public Cell (Rect boundingRectangle,
                string debugMsg) {
                _bounds = boundingRectangle;

                var dc = RenderOpen ();
                dc.DrawText (new FormattedText (debugMsg, System.Globalization.CultureInfo.GetCultureInfo ("en-us"), FlowDirection.LeftToRight, new Typeface ("Verdana"), 10, Brushes.White), new Point (_bounds.X, _bounds.Y));
                dc.Close ();
            }

            /// <summary>
            /// Only VProgram items supply text; any other item or null clears every text field
            /// while the image is still kept. The director is the first Director participant, and
            /// actors are joined by ParticipantInSomething.ToString.
            /// </summary>
            public void SetItem (T item,
                BitmapImage image) {
                _art = image;
                _vprogram = item as VProgram;
                if ( _vprogram == null ) {
                    _titleDisplay = "";
                    _titleSort = "";
                    _titleCutName = "";
                    _season = 0.0;
                    _episode = 0.0;
                    _videoAspectRatio = default (AspectRatio);
                    _audienceRating = default (AudienceRating);
                    _audienceRatingUser = default (AudienceRating);
                    _releaseDate = null;
                    _runningTime = 0;
                    _starRating = 0;
                    _director = "";
                    _actors = "";
                    _plotSummary = "";
                } else {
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

                    var directors = _vprogram.Participants.Where (a => a.Kind == ParticipantKind.Director).ToList ();
                    if ( directors.Count > 0 )
                        _director = directors[ 0 ].Part.Display;
                    else
                        _director = "";

                    var actors = _vprogram.Participants.Where (a => a.Kind == ParticipantKind.Actor).ToList ();
                    _actors = ParticipantInSomething.ToString (actors.ToArray ());

                    _plotSummary = _vprogram.PlotSummary;
                }
                RefreshDisplay ();
            }

            /// <summary>
            /// The art sits at the left, and the text area starts one twentieth of the art width
            /// after it. For a 798 × 98 cell at x = 1, art is 68.6 wide, text starts at 73.03 and
            /// is 724.97 wide, and its height splits into bands of 39.2, 19.6 and 39.2.
            /// </summary>
            public void RefreshDisplay () {
                var dc = RenderOpen ();

                try {
                    var p = new Rect (_bounds.X, _bounds.Y, _bounds.Height * _artAR, _bounds.Height);

                    if ( _art != null ) {
                        var img = new ImageDrawing ();
                        img.ImageSource = _art;
                        img.Rect = p;

                        img.Freeze ();
                        dc.DrawDrawing (img);
                    }

                    var bXDelta = _bounds.X + p.Width + ( p.Width / 20.0 );
                    var bWidth = _bounds.Width - bXDelta;

                    var yDelta = _bounds.Height / 5.0;
                    // With no room for text only the art is drawn; the finally block still closes
                    // the context, which keeps what was drawn.
                    if ( bWidth <= 0 )
                        return;

                    var psTop = new Rect (bXDelta, _bounds.Y, bWidth, yDelta * 2);
                    var psMid = new Rect (bXDelta, psTop.Top + psTop.Height, bWidth, yDelta);
                    var psBot = new Rect (bXDelta, psMid.Top + psMid.Height, bWidth, yDelta * 2);

                    // The top band is split again: its first row is four fifths of the band
                    // height, the second one fifth. Column 1 is six tenths of the width and the
                    // following columns one tenth each, in order; nothing is drawn in column 2.
                    yDelta = psTop.Height / 5;
                    var xDelta = psTop.Width / 10;

                    var psRow1Col1 = new Rect (psTop.Left, psTop.Top, xDelta * 6, yDelta * 4);
                    var psRow1Col2 = new Rect (psRow1Col1.Left + psRow1Col1.Width, psRow1Col1.Top, xDelta, psRow1Col1.Height);
                    var psRow1Col3 = new Rect (psRow1Col2.Left + psRow1Col2.Width, psRow1Col1.Top, xDelta, psRow1Col1.Height);
                    var psRow1Col4 = new Rect (psRow1Col3.Left + psRow1Col3.Width, psRow1Col1.Top, xDelta, psRow1Col1.Height);
                    var psRow1Col5 = new Rect (psRow1Col4.Left + psRow1Col4.Width, psRow1Col1.Top, xDelta, psRow1Col1.Height);
                    var psRow1Col6 = new Rect (psRow1Col5.Left + psRow1Col5.Width, psRow1Col1.Top, xDelta, psRow1Col1.Height);

                    var psRow2Col1 = new Rect (psTop.Left, psTop.Top + ( yDelta * 4 ), xDelta * 5, yDelta * 1);

                    var white = Colors.White;
                    var agray = Colors.DarkGray;
                    var pgold = Color.FromRgb (255, 238, 173);

                    FormattedText ft;
                    var strText = _titleDisplay;
                    if ( !string.IsNullOrEmpty (_titleCutName) )
                        strText += " (" + _titleCutName + ")";
                    // Title plus the cut name in parentheses when present, at 80% of the row
                    // height.
                    ft = FormatText (strText, psRow1Col1.Height, psRow1Col1.Width, "Veranda", psRow1Col1.Height * 0.8, white, 1, TextTrimming.CharacterEllipsis);
                    dc.DrawText (ft, new Point (psRow1Col1.Left, psRow1Col1.Top));

                    ft = FormatText (AudienceRatingHelper.ToPrettyString (_audienceRating, _audienceRatingUser), psRow1Col3.Height, psRow1Col3.Width, "Veranda", psRow1Col3.Height * 0.8, white, 1, TextTrimming.CharacterEllipsis);
                    dc.DrawText (ft, new Point (psRow1Col3.Left, psRow1Col3.Top));

                    ft = FormatText (string.Format ("{0} min", _runningTime), psRow1Col4.Height, psRow1Col4.Width, "Veranda", psRow1Col4.Height * 0.8, white, 1, TextTrimming.CharacterEllipsis);
                    dc.DrawText (ft, new Point (psRow1Col4.Left, psRow1Col4.Top));

                    if ( _releaseDate != null ) {
                        ft = FormatText (string.Format ("{0}", _releaseDate.Year), psRow1Col5.Height, psRow1Col5.Width, "Veranda", psRow1Col5.Height * 0.8, white, 1, TextTrimming.CharacterEllipsis);
                        dc.DrawText (ft, new Point (psRow1Col5.Left, psRow1Col5.Top));
                    }

                    ft = FormatText (AspectRatioHelper.ToShortString (_videoAspectRatio), psRow1Col6.Height, psRow1Col6.Width, "Veranda", psRow1Col6.Height * 0.8, white, 1, TextTrimming.CharacterEllipsis);
                    dc.DrawText (ft, new Point (psRow1Col6.Left, psRow1Col6.Top));

                    // Season and episode show up to two decimals (2.5 as "2.5", 3 as "3") and are
                    // left out when zero or less.
                    var strSmall = "";
                    if ( _season > 0 )
                        strSmall = string.Format ("Season {0:0.##} ", _season);
                    if ( _episode > 0 )
                        strSmall = strSmall + string.Format ("Episode {0:0.##}", _episode);

                    ft = FormatText (strSmall, psRow2Col1.Height, psRow2Col1.Width, "Veranda", psRow2Col1.Height * 0.8, white, 1, TextTrimming.CharacterEllipsis);
                    dc.DrawText (ft, new Point (psRow2Col1.Left, psRow2Col1.Top));

                    // Bold covers the director name and the " -" that follows it, so with no
                    // director only the separator is bold.
                    ft = FormatText (_director + " - " + _actors, psMid.Height, psMid.Width, "Veranda", psMid.Height * 0.8, pgold, 1, TextTrimming.CharacterEllipsis);
                    ft.SetFontWeight (FontWeights.Bold, 0, _director.Length + 2);
                    dc.DrawText (ft, new Point (psMid.Left, psMid.Top));

                    // The plot summary may take two lines in the bottom band, at 40% of the band
                    // height.
                    ft = FormatText (_plotSummary, psBot.Height, psBot.Width, "Veranda", psBot.Height * 0.4, agray, 2, TextTrimming.WordEllipsis);
                    dc.DrawText (ft, new Point (psBot.Left, psBot.Top));
                } finally {
                    dc.Close ();
                }
            }

            /// <summary>
            /// The line count is at least 1; a font height below 4 is derived as height / lines ×
            /// 0.8 (10 pixels and one line give 8) and is at least 4. Height and width limits are
            /// only applied when positive.
            /// </summary>
            FormattedText FormatText (string text,
                double height,
                double width,
                string fontName,
                double fontHeight,
                Color fontColor,
                int lineCount,
                TextTrimming trimming) {
                if ( lineCount < 1 )
                    lineCount = 1;
                if ( fontName == null || fontName == "" )
                    fontName = "Veranda";

                if ( fontHeight < 4 )
                    fontHeight = height / lineCount * 0.8;
                if ( fontHeight < 4 )
                    fontHeight = 4;

                var tmpText = new FormattedText (
                    text,
                    System.Globalization.CultureInfo.GetCultureInfo ("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface (fontName),
                    fontHeight,
                    new SolidColorBrush (fontColor));

                tmpText.MaxLineCount = lineCount;
                tmpText.Trimming = TextTrimming.CharacterEllipsis;

                if ( height > 0 )
                    tmpText.MaxTextHeight = height;
                if ( width > 0 )
                    tmpText.MaxTextWidth = width;

                return tmpText;
            }
        }

        /// <summary>
        /// Maps a trimmed, upper-cased art key to every cell showing that art, with the pixel size
        /// requested for it. One key can list several cells, such as an item repeated when a list
        /// wraps. Cleared at each PopulateGrid.
        /// </summary>
        Dictionary<string, List<VisibleArtCell>> _visibleArt = new Dictionary<string, List<VisibleArtCell>> ();

        private class VisibleArtCell {
            private int _height;

            public int Height {
                get { return _height; }
            }

            private int _width;

            public int Width {
                get { return _width; }
            }

            private Cell _cell;

            public Cell Cell {
                get { return _cell; }
            }

            public VisibleArtCell (Cell cell,
                int height,
                int width) {
                _cell = cell;
                _height = height;
                _width = width;
            }
        }

        void ClearVisibleArt () {
            _visibleArt.Clear ();
        }

        /// <summary>
        /// Keys are normalised the same way as in ShowVisibleArt, so keys that differ only in case
        /// or surrounding spaces match. Entries are appended even when the same cell is already
        /// listed.
        /// </summary>
        void NoteVisibleArt (string art,
            Cell cell,
            int height,
            int width) {
            if ( art == null )
                return;
            var art_trimmed = art.Trim ().ToUpper ();
            if ( string.IsNullOrEmpty (art_trimmed) )
                return;

            List<VisibleArtCell> list = null;
            if ( _visibleArt.ContainsKey (art_trimmed) )
                list = _visibleArt[ art_trimmed ];
            else {
                list = new List<VisibleArtCell> ();
                _visibleArt.Add (art_trimmed, list);
            }

            list.Add (new VisibleArtCell (cell, height, width));
        }

        /// <summary>
        /// Needs an existing file; each noted cell whose requested size fits within the offered one
        /// gets art fetched again from the core at the offered size.
        /// </summary>
        void ShowVisibleArt (string art,
            FileInfo location,
            int height,
            int width) {
            if ( location == null )
                return;
            if ( !location.Exists )
                return;
            if ( art == null )
                return;
            var art_trimmed = art.Trim ().ToUpper ();
            if ( string.IsNullOrEmpty (art_trimmed) )
                return;

            if ( !_visibleArt.ContainsKey (art_trimmed) )
                return;

            foreach ( var visCell in _visibleArt[ art_trimmed ] ) {
                // A cell that asked for larger art than arrived is skipped: a focused cell noted
                // at 196 × 1596 ignores a 98 × 798 image that a normal cell accepts.
                if ( ( height < visCell.Height ) || ( width < visCell.Width ) )
                    continue;

                visCell.Cell.Art = Core.GetVideoCoverArt_FromMemory (art, height, width);
            }
        }

        /// <summary>
        /// Same matching as the file version, but assigns the supplied image directly; the Art
        /// setter redraws each matched cell.
        /// </summary>
        void ShowVisibleArt (string art,
            BitmapImage img,
            int height,
            int width) {
            if ( img == null )
                return;
            if ( art == null )
                return;
            var art_trimmed = art.Trim ().ToUpper ();
            if ( string.IsNullOrEmpty (art_trimmed) )
                return;

            if ( !_visibleArt.ContainsKey (art_trimmed) )
                return;

            foreach ( var visCell in _visibleArt[ art_trimmed ] ) {
                if ( ( height < visCell.Height ) || ( width < visCell.Width ) )
                    continue;

                visCell.Cell.Art = img;
            }
        }

        /// <summary>
        /// The delegate instance subscribed to the core's memory cover-art event.
        /// </summary>
        CoverArtMemoryCache.CoverArtAvailableDelegate _onCoverArtAvailable;

        /// <summary>
        /// Both arguments are required and checked before any event or binding is attached.
        /// </summary>
        public OldUIListGridFrameworkElement (PlayerCore core,
            ItemWithArtList<T> items) {
            if ( core == null )
                throw new ArgumentNullException ("Player Core");

            Core = core;

            if ( items == null )
                throw new ArgumentNullException ("VProgram Items");

            Items = items;

            _onCoverArtAvailable = Core_OnCoverArtAvailable;
            Core.OnMemoryCoverArtAvailable += _onCoverArtAvailable;
            Items.PropertyChanged += delegate(object obj,
                PropertyChangedEventArgs args) {
                // Only Count changes repaint here; other property changes on the list are ignored
                // by this handler.
                if ( !args.PropertyName.Equals ("Count") )
                    return;

                PopulateGrid ();
            };

            // After repainting, asks the core for every item's art at the normal and doubled cell
            // size, the same two sizes PopulateGrid uses.
            Items.CollectionChanged += delegate(object sender,
                System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
                PopulateGrid ();
                if ( _grid == null )
                    return;

                var height = ( int )_grid[ 0 ].Bounds.Height;
                var width = ( int )_grid[ 0 ].Bounds.Width;

                foreach ( var item in Items ) {
                    Core.GetVideoCoverArt_FromMemory (item.ArtMD5, height, width);
                    Core.GetVideoCoverArt_FromMemory (item.ArtMD5, height * 2, width * 2);
                }
            };

            // Two-way, so moves made here are written back to the list's SelectedIndex and changes
            // there repaint this grid.
            var bindSIDX = new Binding ("SelectedIndex");
            bindSIDX.Source = Items;
            bindSIDX.Mode = BindingMode.TwoWay;
            SetBinding (SelectedIndexProperty, bindSIDX);

            // This starting value is never used as an index: every branch of NavigateAnimated that
            // starts a move sets the speed to 1 first.
            _navSpeed = _scrollAnimationSpeedFactor.Length;
            // One slot per NavAction value, indexed by the action's numeric value.
            _navAniSB_Step2_Scrolling = new Storyboard[ Enum.GetValues (typeof(NavAction)).Length ];

            // Create a collection of child visual objects.
            _visualChildren = new VisualCollection (this);

            Loaded += OnLoaded;

            // Set Initial Scroll Transform
            _scrollXform = new TranslateTransform ();
            _scrollXform.X = 0;
            _scrollXform.Y = 0;
            // The whole element moves with this transform, so the cells placed above the top edge
            // scroll into view on Up and PageUp.
            RenderTransform = _scrollXform;

            // Starting scales for the focused cell; PerformLayout attaches this transform to that
            // cell.
            _focusArtXform = new ScaleTransform ();
            _focusArtXform.ScaleX = _focusArtScaleX;
            _focusArtXform.ScaleY = _focusArtScaleY;
        }

        /// <summary>
        /// Forwards art of any media kind to the cells waiting for that key.
        /// </summary>
        void Core_OnCoverArtAvailable (object sender,
            string md5,
            MediaKind kind,
            int height,
            int width,
            BitmapImage img) {
            ShowVisibleArt (md5, img, height, width);
        }

        /// <summary>
        /// Storyboard targets named in the Create_NavAniSB methods resolve through these two names.
        /// </summary>
        void OnLoaded (object sender,
            EventArgs e) {
            RegisterName ("ScrollXform", _scrollXform);
            RegisterName ("FocusArtXform", _focusArtXform);
        }

        /// <summary>
        /// When the animated move is refused (no selection, or a short list already at its top),
        /// the selection jumps to the last item without animation: 4 items at index 0 go to 3.
        /// </summary>
        public void ScrollUp () {
            if ( !CanNavigateAnimated (-1) ) {
                SelectedIndex = Items.Count - 1;
                return;
            }

            NavigateAnimated (NavAction.Up);
        }

        /// <summary>
        /// When refused, the selection jumps to the first item without animation.
        /// </summary>
        public void ScrollDown () {
            if ( !CanNavigateAnimated (+1) ) {
                SelectedIndex = 0;
                return;
            }

            NavigateAnimated (NavAction.Down);
        }

        /// <summary>
        /// A refused page move leaves the selection unchanged.
        /// </summary>
        public void PageUp () {
            if ( !CanNavigateAnimated (-RowCount) )
                return;

            NavigateAnimated (NavAction.PageUp);
        }

        public void PageDown () {
            if ( !CanNavigateAnimated (+RowCount) )
                return;

            NavigateAnimated (NavAction.PageDown);
        }
    }
}
