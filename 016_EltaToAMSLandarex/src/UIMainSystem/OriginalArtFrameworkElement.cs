/*
 * Shows a grid of cover-art cells for a list of media items, with one enlarged focused cell under
 * a framed drop-shadow image, and animates moving the selection through the list. PerformLayout
 * builds the cell grid from the element's size, row count, aspect ratio and insets, then rebuilds
 * the shrink, scroll and grow storyboards and fills the cells through PopulateGrid. The Scroll and
 * Page methods go through CanNavigateAnimated and NavigateAnimated, a state machine over those
 * storyboards. When a scroll storyboard completes, SelectedIndex advances, and its change callback
 * refills the grid. The storyboards find their transforms by the names registered in OnLoaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using EltaTo.AMS.Landarex.Core;
using EltaTo.Media.Generic;

namespace EltaTo.AMS.Landarex.UIMainSystem {
	/// <summary>
	/// The true flag makes every use of this type a compile-time error rather than a warning.
	/// </summary>
	[Obsolete("This class is obsolete; use class B instead", true)]
	public class OriginalArtFrameworkElement<T> : FrameworkElement where T : MediaItemWithArt {
		/// <summary>
		/// The default of -1 means no selection; PopulateGrid draws nothing while the value is
		/// negative.
		/// </summary>
		public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(OriginalArtFrameworkElement<T>), new PropertyMetadata(-1, OnSelectedIndexChanged));
		public int SelectedIndex {
			get {
				return (int)GetValue(OriginalArtFrameworkElement<T>.SelectedIndexProperty);
			}
			set {
				SetValue(OriginalArtFrameworkElement<T>.SelectedIndexProperty, value);
			}
		}

		/// <summary>
		/// WPF calls this only when the value actually changes, so setting the same index again
		/// does not refill the grid.
		/// </summary>
		public static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
			if (obj != null && obj is OriginalArtFrameworkElement<T> && args.NewValue is Int32) {
				OriginalArtFrameworkElement<T> landarexUIFrameworkElement = (OriginalArtFrameworkElement<T>)obj;
				landarexUIFrameworkElement.PopulateGrid();
			}
		}


		#region Visual System
		private double _actualWidth;
		private double _actualHeight;
		/// <summary>
		/// Cell width as a fraction of cell height: a 200-pixel-high cell is 140 pixels wide at
		/// 0.7.
		/// </summary>
		private double _aspectRatio = 0.7;
		/// <summary>
		/// Number of visible rows; the RowCount setter keeps it odd and within 3 to 9.
		/// </summary>
		private int _rowCount = 3;
		/// <summary>
		/// Insets are fractions of the cell height or width, cut to whole pixels in PerformLayout;
		/// a negative bottom inset also falls back to the top inset.
		/// </summary>
		private double _cellInsetTop = 0.01;
		private double _cellInsetLeft = -1; // negative means last top
		private double _cellInsetRight = -1; // negative means last left
		private double _cellInsetBottom = 0.01;
		/// <summary>
		/// Holds the cells and the focus frame, and backs VisualChildrenCount and GetVisualChild.
		/// </summary>
		private VisualCollection _visualChildren;
		/// <summary>
		/// Indexed [column, row] and sized (columns + 4) by (rows * 3): two hidden columns on each
		/// side and a full screen of hidden rows above and below give the scroll animation cells to
		/// slide into view.
		/// </summary>
		private Cell[,] _grid;
		/// <summary>
		/// A visual with fixed bounds that shows either its "Cell (x, y)" label or one image
		/// stretched to those bounds.
		/// </summary>
		private class Cell : DrawingVisual {
			private Rect _bounds;
			public Rect Bounds {
				get {
					return _bounds;
				}
			}

			/// <summary>
			/// Null empties the visual by opening and closing a render context with nothing drawn.
			/// Otherwise the image is drawn into the cell bounds as a frozen, read-only
			/// ImageDrawing.
			/// </summary>
			public BitmapImage Image {
				set {
					if (value == null) {
						this.RenderOpen().Close();
					}
					if (value != null) {
						Rect rect = _bounds;
						ImageDrawing imageDrawing = new ImageDrawing();
						imageDrawing.ImageSource = value;
						imageDrawing.Rect = rect;
						imageDrawing.Freeze();

						DrawingContext dc = this.RenderOpen();
						dc.DrawDrawing(imageDrawing);
						dc.Close();
					}
				}
			}

			/// <summary>
			/// The label is drawn at the top-left of the bounds and stays until the Image setter
			/// replaces the content.
			/// </summary>
			public Cell(Rect boundingRectangle, string debugMsg) {
				_bounds = boundingRectangle;

				DrawingContext dc = this.RenderOpen();
				dc.DrawText(
					new FormattedText(debugMsg,
						System.Globalization.CultureInfo.GetCultureInfo("en-us"),
						FlowDirection.LeftToRight,
						new Typeface("Verdana"),
						10,
						Brushes.White),
					new Point(_bounds.X, _bounds.Y));
				dc.Close();
			}
		}
		/// <summary>
		/// Note the height-then-width order. The grid is rebuilt only when the size has changed, so
		/// repeated calls with the same size cost nothing.
		/// </summary>
		public void PerformLayout(double actualHeight, double actualWidth) {
			if (_actualHeight != actualHeight || _actualWidth != actualWidth) {
				this._actualHeight = actualHeight;
				this._actualWidth = actualWidth;
				PerformLayout();
			}
		}
		/// <summary>
		/// Rebuilds the whole visual tree and its animations. It returns without change until both
		/// sizes are positive, so property setters called before the first sizing are harmless.
		/// </summary>
		private void PerformLayout() {
			/* Load data */
			double _a, _b;
			_a = _actualHeight;
			_b = _actualWidth;
			if (!(_a > 0 && _b > 0)) {
				return;
			}

			// Every old cell and the focus frame are dropped here and added again below; their
			// storyboards are replaced too.
			this._visualChildren.Clear();
			this._grid = null;

			/* Perform Layout */
			double itemHeight = _a / _rowCount;
			// Example: height 600 with 3 rows gives cells 200 high and 140 wide, and width 1000
			// gives 7 columns (1000 / 140 = 7.14, truncated).
			double itemWidth = itemHeight * _aspectRatio;
			_columnCount = (int)(_b / itemWidth);

			// At the default 0.01, a 200-pixel cell gets a top inset of (int)2.0 = 2 pixels.
			double ct = (int)(itemHeight * _cellInsetTop); // top
			double cl = 0; // left
			double cr = 0; // right

			double cbN = 0; // CellInsetBottom, resolved to > 0
			if (_cellInsetBottom < 0)
				cbN = ct;
			else
				cbN = (int)(itemHeight * _cellInsetBottom);

			if (_cellInsetLeft < 0)
				cl = ct;
			else
				cl = (int)(itemWidth * _cellInsetLeft);

			if (_cellInsetRight < 0)
				cr = cl;
			else
				cr = (int)(itemWidth * _cellInsetRight);

			// Centres the visible columns across the width: (1000 - 7 * 140) / 2 = 10 pixels of
			// margin on each side.
			double cx = (_b - ((double)_columnCount * itemWidth)) / 2.0; // canvas x
			// Grid columns include two hidden ones on the left. With 7 columns, (7 + 4) / 2 = 5 is
			// visible column 3, the middle. With 6 columns, (6 + 3) / 2 = 4 is visible column 2,
			// the left one of the middle pair.
			if (_columnCount % 2 == 0) {
				_focusedCellCol = (_columnCount + 3) / 2;
			} else {
				_focusedCellCol = (_columnCount + 4) / 2;
			}
			// With 3 rows, rows 0 to 2 are above the screen, 3 to 5 are visible and 6 to 8 are
			// below, so 3 * 3 / 2 = 4 is the middle visible row.
			_focusedCellRow = _rowCount * 3 / 2;

			_grid = new Cell[_columnCount + 4, _rowCount * 3];
			for (int y = 0; y < _rowCount * 3; y++) {
				for (int x = 0; x <= _columnCount + 3; x++) {
					// Column 2 lands at the first visible position and row rowCount lands at the
					// top edge, since y starts one screen above. Example: cell (2, 3) begins at x
					// 10 + 2 = 12 and y -600 + 600 + 2 = 2.
					_grid[x, y] = new Cell(new Rect((x - 2) * itemWidth + cx + cl,
						-(itemHeight * _rowCount) + y * itemHeight + ct,
						itemWidth - cl - cr,
						itemHeight - ct - cbN),
						"Cell (" + x + ", " + y + ")");
					_visualChildren.Add(_grid[x, y]);
				}
			}
			// The focused cell is taken out here and added again last, so it draws above the frame
			// and the other cells.
			_focusedCell = _grid[_focusedCellCol, _focusedCellRow];
			_visualChildren.Remove(_focusedCell);

			// Centring the scale on the cell makes the focused art grow in place instead of toward
			// the origin.
			_focusArtXform.CenterX = _focusedCell.Bounds.Left + (_focusedCell.Bounds.Right - _focusedCell.Bounds.Left) / 2.0;
			_focusArtXform.CenterY = _focusedCell.Bounds.Top + (_focusedCell.Bounds.Bottom - _focusedCell.Bounds.Top) / 2.0;
			_focusArtXform.ScaleX = _focusArtScaleX;
			_focusArtXform.ScaleY = _focusArtScaleY;
			_focusFrameXform.ScaleX = _focusFrameScaleX;
			_focusFrameXform.ScaleY = _focusFrameScaleY;
			_focusedCell.Transform = _focusArtXform;

			// Depth is the element height times the depth factor, so the shadow scales with the
			// screen.
			_focusFrameShadow.ShadowDepth = FocusFrameShadowDepth;
			// The frame takes the focused cell's size and is scaled about its own centre by
			// _focusFrameXform.
			_focusFrame.Height = _focusedCell.Bounds.Bottom - _focusedCell.Bounds.Top;
			_focusFrame.Width = _focusedCell.Bounds.Right - _focusedCell.Bounds.Left;
			_focusFrameXform.CenterX = _focusFrame.Width / 2.0;
			_focusFrameXform.CenterY = _focusFrame.Height / 2.0;
			_visualChildren.Add(_focusFrame);
			// The frame is arranged into a slot three cells wide and high, centred on the focused
			// cell. Because its Width and Height are set explicitly, it is centred in that slot
			// over the cell.
			_focusFrame.Arrange(new Rect(_focusedCell.Bounds.Left - _focusedCell.Bounds.Width,
				_focusedCell.Bounds.Top - _focusedCell.Bounds.Height,
				_focusedCell.Bounds.Width * 3,
				_focusedCell.Bounds.Height * 3));
			_visualChildren.Add(_focusedCell);
			// Storyboard durations, scale targets and scroll distances depend on the current
			// settings and cell size, so they are rebuilt on every layout.
			Create_NavAniSB_Step1_Shrinking();
			Create_NavAniSB_Step2_Scrolling(itemHeight, itemWidth);
			Create_NavAniSB_Step3_Growing();
			PopulateGrid();
		}

		/// <summary>
		/// Assigns item indexes to cells relative to the selection, so that the focused cell
		/// receives item SelectedIndex. Nothing happens without a selection or items.
		/// </summary>
		public void PopulateGrid() {
			int sel = SelectedIndex;
			if (sel < 0) {
				return;
			}
			// The focused cell's row-major position counts _columnCount items per row. Subtracting
			// it makes offsetValue equal sel exactly at the focused cell.
			int selectedCellIndex = _focusedCellRow * _columnCount + _focusedCellCol;
			int offsetValue = sel - selectedCellIndex;
			if (_items == null) {
				return;
			}
			// Each row advances offsetValue by columns + 4 in the inner loop and then steps back
			// 4. The net step is _columnCount per row, one visible row of items.
			for (int cellY = 0; cellY < _rowCount * 3; cellY++, offsetValue -= 4) {
				for (int cellX = 0; cellX <= _columnCount + 3; offsetValue++, cellX++) {
					// With fewer items than one screen (columns * rows), cells whose index falls
					// outside the list are blanked; with a full screen or more, indexes wrap
					// instead.
					if (!(_items.Count >= _columnCount * _rowCount || (offsetValue >= 0 && offsetValue < _items.Count))) {
						if (_grid != null) {
							_grid[cellX, cellY].Image = null;
						}
						continue;
					}
					// A negative index wraps from the end: with 20 items, -3 becomes 17.
					while (offsetValue < 0) {
						offsetValue = _items.Count + offsetValue;
					}
					// An index past the end restarts at item 0 rather than wrapping by modulo.
					if (offsetValue >= _items.Count) {
						offsetValue = Convert.ToInt32(0);
					}
					if (_grid != null) {
						// Art is looked up by the item's ArtMD5 at the cell's pixel size.
						_grid[cellX, cellY].Image = PlayerCore.GetInstance().GetVideoCoverArt_FromMemory(_items[offsetValue].ArtMD5,
							(int)_grid[cellX, cellY].Bounds.Height, (int)_grid[cellX, cellY].Bounds.Width);
					}
				}
			}
		}

		/// <summary>
		/// Assigning a list does not redraw; it appears at the next layout or selection change.
		/// </summary>
		public List<T> Items {
			get {
				return _items;
			}
			set {
				this._items = value;
			}
		}
		/// <summary>
		/// Visible column count from the last layout; the focused row and column are indexes into
		/// _grid and stay -1 until the first layout.
		/// </summary>
		private int _columnCount;
		private int _focusedCellCol = -1;
		private int _focusedCellRow = -1;
		private Cell _focusedCell;
		#endregion

		#region Visual System Tweaks
		/// <summary>
		/// Scale factors applied to the focused art and its frame when no navigation is running;
		/// the frame defaults are slightly larger so it surrounds the art.
		/// </summary>
		double _focusArtScaleX = 1.6;
		double _focusArtScaleY = 1.6;
		double _focusFrameScaleX = 1.8;
		double _focusFrameScaleY = 1.75;
		/// <summary>
		/// Multiplied by the element height to give the shadow depth in pixels.
		/// </summary>
		double _focusFrameShadowDepthFactor = 0.010185185185185186;
		/// <summary>
		/// Durations in seconds for the shrink, grow, single-step scroll and page scroll
		/// storyboards.
		/// </summary>
		double _focusAnimationSpeedShrink = 0.1;
		double _focusAnimationSpeedGrow = 0.1;
		double _scrollAnimationSpeed = 0.7;
		/// <summary>
		/// Speed ratios picked by _navSpeed; repeated presses in the same direction step toward the
		/// last entry.
		/// </summary>
		double[] _scrollAnimationSpeedFactor = { 1, 2, 4, 8 };
		double _pageAnimationSpeed = 2;
		double[] _pageAnimationSpeedFactor = { 1, 2, 4, 8 };
		int _navSpeed = 4;
		/// <summary>
		/// Changing the ratio rebuilds the grid, since column count and cell width come from it.
		/// </summary>
		public double AspectRatio {
			get {
				return this._aspectRatio;
			}
			set {
				if (this._aspectRatio != value) {
					this._aspectRatio = value;
					this.PerformLayout();
				} else {
					return;
				}
			}
		}
		/// <summary>
		/// Even values are lowered by one, then clamped to 3 to 9, so the focused row stays the
		/// middle visible row. Examples: 4 becomes 3, 10 becomes 9, 2 becomes 1 and then 3.
		/// </summary>
		public int RowCount {
			get {
				return this._rowCount;
			}
			set {
				// The comparison uses the raw value, so setting 4 while the count is 3 still
				// re-runs layout.
				if (this._rowCount != value) {
					this._rowCount = value;
					if (this._rowCount % 2 == 0) {
						this._rowCount--;
					}
					if (this._rowCount < 3) {
						this._rowCount = 3;
					}
					if (this._rowCount > 9) {
						this._rowCount = 9;
					}
					this.PerformLayout();
				}
			}
		}
		/// <summary>
		/// Clamped to 0 to 50; it cannot be negative because the other insets fall back to it.
		/// </summary>
		public double CellInsetTop {
			get {
				return this._cellInsetTop;
			}
			set {
				if (this._cellInsetTop != value) {
					this._cellInsetTop = value;
					if (this._cellInsetTop < 0) {
						this._cellInsetTop = 0;
					}
					if (this._cellInsetTop > 50) {
						this._cellInsetTop = 50;
					}
					this.PerformLayout();
				}
			}
		}
		/// <summary>
		/// Any negative value is stored as -1, meaning "use the top inset"; the upper clamp is 50.
		/// </summary>
		public double CellInsetLeft {
			get {
				return this._cellInsetLeft;
			}
			set {
				if (this._cellInsetLeft != value) {
					this._cellInsetLeft = value;
					if (this._cellInsetLeft < 0) {
						this._cellInsetLeft = -1;
					}
					if (this._cellInsetLeft > 50) {
						this._cellInsetLeft = 50;
					}
					this.PerformLayout();
				}
			}
		}
		/// <summary>
		/// Any negative value is stored as -1, meaning "use the left inset".
		/// </summary>
		public double CellInsetRight {
			get {
				return this._cellInsetRight;
			}
			set {
				if (this._cellInsetRight != value) {
					this._cellInsetRight = value;
					if (this._cellInsetRight < 0) {
						this._cellInsetRight = -1;
					}
					if (this._cellInsetRight > 50) {
						this._cellInsetRight = 50;
					}
					this.PerformLayout();
				}
			}
		}
		/// <summary>
		/// Any negative value is stored as -1, meaning "use the top inset".
		/// </summary>
		public double CellInsetBottom {
			get {
				return this._cellInsetBottom;
			}
			set {
				if (this._cellInsetBottom != value) {
					this._cellInsetBottom = value;
					if (this._cellInsetBottom < 0) {
						this._cellInsetBottom = -1;
					}
					if (this._cellInsetBottom > 50) {
						this._cellInsetBottom = 50;
					}
					this.PerformLayout();
				}
			}
		}
		/// <summary>
		/// Left and Top carry those insets; Width and Height are right minus left and bottom minus
		/// top, floored at 0. A rect read from here and set back leaves the insets unchanged
		/// whenever right is at least left and bottom at least top.
		/// </summary>
		public Rect CellInset {
			get {
				return new Rect(this._cellInsetLeft, this._cellInsetTop, Math.Max(0, this._cellInsetRight - this._cellInsetLeft), Math.Max(0, this._cellInsetBottom - this._cellInsetTop));
			}
			set {
				// Changes to all four sides are gathered so layout runs at most once.
				bool needsReDraw = false;
				if (this._cellInsetTop != value.Top) {
					this._cellInsetTop = value.Top;
					if (this._cellInsetTop < 0) {
						this._cellInsetTop = 0;
					}
					if (this._cellInsetTop > 50) {
						this._cellInsetTop = 50;
					}
					needsReDraw = true;
				}
				if (this._cellInsetLeft != value.Left) {
					this._cellInsetLeft = value.Left;
					if (this._cellInsetLeft < 0) {
						this._cellInsetLeft = -1;
					}
					if (this._cellInsetLeft > 50) {
						this._cellInsetLeft = 50;
					}
					needsReDraw = true;
				}
				if (this._cellInsetRight != value.Right) {
					this._cellInsetRight = value.Right;
					if (this._cellInsetRight < 0) {
						this._cellInsetRight = -1;
					}
					if (this._cellInsetRight > 50) {
						this._cellInsetRight = 50;
					}
					needsReDraw = true;
				}
				if (this._cellInsetBottom != value.Bottom) {
					this._cellInsetBottom = value.Bottom;
					if (this._cellInsetBottom < 0) {
						this._cellInsetBottom = -1;
					}
					if (this._cellInsetBottom > 50) {
						this._cellInsetBottom = 50;
					}
					needsReDraw = true;
				}
				if (needsReDraw) {
					this.PerformLayout();
				}
			}
		}

		/// <summary>
		/// The focus scale setters clamp to 0.1 to 10 and re-run layout even when the value is
		/// unchanged, because the resting scales and the grow targets are both set there.
		/// </summary>
		public double FocusArtScaleX {
			get {
				return _focusArtScaleX;
			}
			set {

				_focusArtScaleX = value;
				if (_focusArtScaleX < 0.1) {
					_focusArtScaleX = 0.1;
				}
				if (_focusArtScaleX > 10) {
					_focusArtScaleX = 10;
				}
				PerformLayout();
			}
		}

		public double FocusArtScaleY {
			get {
				return _focusArtScaleY;
			}
			set {

				_focusArtScaleY = value;
				if (_focusArtScaleY < 0.1) {
					_focusArtScaleY = 0.1;
				}
				if (_focusArtScaleY > 10) {
					_focusArtScaleY = 10;
				}
				PerformLayout();
			}
		}

		public double FocusFrameScaleX {
			get {
				return _focusFrameScaleX;
			}
			set {

				_focusFrameScaleX = value;
				if (_focusFrameScaleX < 0.1) {
					_focusFrameScaleX = 0.1;
				}
				if (_focusFrameScaleX > 10) {
					_focusFrameScaleX = 10;
				}
				PerformLayout();
			}
		}

		public double FocusFrameScaleY {
			get {
				return _focusFrameScaleY;
			}
			set {

				_focusFrameScaleY = value;
				if (_focusFrameScaleY < 0.1) {
					_focusFrameScaleY = 0.1;
				}
				if (_focusFrameScaleY > 10) {
					_focusFrameScaleY = 10;
				}
				PerformLayout();
			}
		}

		/// <summary>
		/// Clamped to 0 to 0.1 of the element height.
		/// </summary>
		public double FocusFrameShadowDepthFactor {
			get {
				return _focusFrameShadowDepthFactor;
			}
			set {

				_focusFrameShadowDepthFactor = value;
				if (_focusFrameShadowDepthFactor < 0) {
					_focusFrameShadowDepthFactor = 0;
				}
				if (_focusFrameShadowDepthFactor > 0.1) {
					_focusFrameShadowDepthFactor = 0.1;
				}
				PerformLayout();
			}
		}

		/// <summary>
		/// Recomputed from the current height each time it is read, for both the resting shadow and
		/// the grow target.
		/// </summary>
		private double FocusFrameShadowDepth {
			get {
				return this._actualHeight * _focusFrameShadowDepthFactor;
			}
		}

		/// <summary>
		/// Floored at 0.01 seconds; layout rebuilds the storyboard that uses this duration.
		/// </summary>
		public double FocusAnimationSpeedShrink {
			get {
				return _focusAnimationSpeedShrink;
			}
			set {

				_focusAnimationSpeedShrink = value;
				if (_focusAnimationSpeedShrink <= 0.01) {
					_focusAnimationSpeedShrink = 0.01;
				}
				PerformLayout();
			}
		}

		public double FocusAnimationSpeedGrow {
			get {
				return _focusAnimationSpeedGrow;
			}
			set {

				_focusAnimationSpeedGrow = value;
				if (_focusAnimationSpeedGrow <= 0.01) {
					_focusAnimationSpeedGrow = 0.01;
				}
				PerformLayout();
			}
		}

		/// <summary>
		/// Floored at 0.01 seconds; applies to Up, Down, Left and Right.
		/// </summary>
		public double ScrollAnimationSpeed {
			get {
				return _scrollAnimationSpeed;
			}
			set {

				_scrollAnimationSpeed = value;
				if (_scrollAnimationSpeed < 0.01) {
					_scrollAnimationSpeed = 0.01;
				}
				PerformLayout();
			}
		}

		/// <summary>
		/// Floored at 0.01 seconds; applies to PageUp and PageDown.
		/// </summary>
		public double PageAnimationSpeed {
			get {
				return _pageAnimationSpeed;
			}
			set {

				_pageAnimationSpeed = value;
				if (_pageAnimationSpeed < 0.01) {
					_pageAnimationSpeed = 0.01;
				}
				PerformLayout();
			}
		}

		#endregion
		#region Animation
		/// <summary>
		/// The integer values index _navAniSB_Step2_Scrolling, which has one slot for every value,
		/// None included.
		/// </summary>
		private enum NavAction {
			None,
			Up, Down, Left, Right,
			PageUp, PageDown
		};
		/// <summary>
		/// A normal move runs Stopped, Shrinking, Scrolling, Growing and back to Stopped.
		/// </summary>
		private enum NavState {
			Stopped, Shrinking, Scrolling, Growing
		};
		private NavState _navState;
		private NavAction _navAction;
		/// <summary>
		/// A move requested while scrolling, to start when the current scroll step completes.
		/// </summary>
		private NavAction _navNextAction;
		private Storyboard _navAniSB_Step1_Shrinking;
		private Storyboard[] _navAniSB_Step2_Scrolling;
		private Storyboard _navAniSB_Step3_Growing;
		/// <summary>
		/// Shrinks the focused art and frame to scale 1 and the shadow to 0, so the focused cell
		/// matches its neighbours while the grid slides. The old storyboard's handler is detached
		/// first.
		/// </summary>
		private void Create_NavAniSB_Step1_Shrinking() {
			if (_navAniSB_Step1_Shrinking != null) {
				_navAniSB_Step1_Shrinking.Completed -= new EventHandler(this.onComplete_NavAniSB_Step1_Shrinking);
			}
			_navAniSB_Step1_Shrinking = new Storyboard();
			DoubleAnimation anim = new DoubleAnimation();
			anim.To = 1;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);
			Storyboard.SetTargetName(anim, "FocusArtXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleYProperty));
			_navAniSB_Step1_Shrinking.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = 1;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);
			Storyboard.SetTargetName(anim, "FocusArtXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleXProperty));
			_navAniSB_Step1_Shrinking.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = 1;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);
			Storyboard.SetTargetName(anim, "FocusFrameXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleYProperty));
			_navAniSB_Step1_Shrinking.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = 1;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);
			Storyboard.SetTargetName(anim, "FocusFrameXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleXProperty));
			_navAniSB_Step1_Shrinking.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = 0;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedShrink);
			Storyboard.SetTargetName(anim, "FocusFrameShadow");
			Storyboard.SetTargetProperty(anim, new PropertyPath(DropShadowEffect.ShadowDepthProperty));
			_navAniSB_Step1_Shrinking.Children.Add(anim);

			_navAniSB_Step1_Shrinking.Completed += new EventHandler(this.onComplete_NavAniSB_Step1_Shrinking);
		}
		/// <summary>
		/// Each scroll target moves the content opposite to the selection. Down, for example,
		/// translates by -cellHeight so the next row rises into view.
		/// </summary>
		private DoubleAnimation Create_NavAniSB_Step2_Scrolling__DblAnim(NavAction action, double cellHeight, double cellWidth) {
			DoubleAnimation anim = new DoubleAnimation();
			switch (action) {
			case NavAction.Up:
				anim.To = cellHeight;
				break;
			case NavAction.Down:
				anim.To = -cellHeight;
				break;
			case NavAction.Left:
				anim.To = cellWidth;
				break;
			case NavAction.Right:
				anim.To = -cellWidth;
				break;
			case NavAction.PageUp:
				anim.To = cellHeight * _rowCount;
				break;
			case NavAction.PageDown:
				anim.To = -cellHeight * _rowCount;
				break;
			}

			switch (action) {
			case NavAction.Up:
			case NavAction.Down:
			case NavAction.Left:
			case NavAction.Right:
				anim.Duration = TimeSpan.FromSeconds(_scrollAnimationSpeed);
				break;
			case NavAction.PageUp:
			case NavAction.PageDown:
				anim.Duration = TimeSpan.FromSeconds(_pageAnimationSpeed);
				break;
			}
			// Stop makes the translate return to 0 once the clock ends. By then the selection has
			// advanced and the grid is redrawn shifted by one step.
			anim.FillBehavior = FillBehavior.Stop;

			Storyboard.SetTargetName(anim, "ScrollXform");
			switch (action) {
			case NavAction.Up:
				Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.YProperty));
				break;
			case NavAction.Down:
				Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.YProperty));
				break;
			case NavAction.Left:
				Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.XProperty));
				break;
			case NavAction.Right:
				Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.XProperty));
				break;
			case NavAction.PageUp:
				Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.YProperty));
				break;
			case NavAction.PageDown:
				Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.YProperty));
				break;
			}
			return anim;
		}
		/// <summary>
		/// Builds one storyboard per NavAction, stored at that action's integer value.
		/// </summary>
		private void Create_NavAniSB_Step2_Scrolling(double cellHeight, double cellWidth) {
			foreach (NavAction action in Enum.GetValues(typeof(NavAction))) {
				if (_navAniSB_Step2_Scrolling[(int)action] != null) {
					_navAniSB_Step2_Scrolling[(int)action].Completed -= new EventHandler(this.onComplete_NavAniSB_Step2_Scrolling);
				}
				_navAniSB_Step2_Scrolling[(int)action] = new Storyboard();
				_navAniSB_Step2_Scrolling[(int)action].Children.Add(Create_NavAniSB_Step2_Scrolling__DblAnim(action, cellHeight, cellWidth));
				_navAniSB_Step2_Scrolling[(int)action].Completed += new EventHandler(this.onComplete_NavAniSB_Step2_Scrolling);
			}
		}
		/// <summary>
		/// Returns the focused art and frame to the configured scales and the shadow to its depth
		/// at the current height.
		/// </summary>
		private void Create_NavAniSB_Step3_Growing() {
			if (_navAniSB_Step3_Growing != null) {
				_navAniSB_Step3_Growing.Completed -= new EventHandler(this.onComplete_NavAniSB_Step3_Growing);
			}
			_navAniSB_Step3_Growing = new Storyboard();
			DoubleAnimation anim = new DoubleAnimation();
			anim.To = _focusArtScaleY;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);
			Storyboard.SetTargetName(anim, "FocusArtXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleYProperty));
			_navAniSB_Step3_Growing.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = _focusArtScaleX;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);
			Storyboard.SetTargetName(anim, "FocusArtXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleXProperty));
			_navAniSB_Step3_Growing.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = _focusFrameScaleY;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);
			Storyboard.SetTargetName(anim, "FocusFrameXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleYProperty));
			_navAniSB_Step3_Growing.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = _focusFrameScaleX;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);
			Storyboard.SetTargetName(anim, "FocusFrameXform");
			Storyboard.SetTargetProperty(anim, new PropertyPath(ScaleTransform.ScaleXProperty));
			_navAniSB_Step3_Growing.Children.Add(anim);

			anim = new DoubleAnimation();
			anim.To = FocusFrameShadowDepth;
			anim.Duration = TimeSpan.FromSeconds(_focusAnimationSpeedGrow);
			Storyboard.SetTargetName(anim, "FocusFrameShadow");
			Storyboard.SetTargetProperty(anim, new PropertyPath(DropShadowEffect.ShadowDepthProperty));
			_navAniSB_Step3_Growing.Children.Add(anim);

			_navAniSB_Step3_Growing.Completed += new EventHandler(this.onComplete_NavAniSB_Step3_Growing);
		}

		/// <summary>
		/// Without a selection or items, no move is allowed. With fewer items than a screen, moves
		/// past either end are refused. Example: 10 items, 21 cells, sel 2, Delta -7 gives -5, so
		/// false. With a full screen or more, any move is allowed because indexes wrap.
		/// </summary>
		private bool CanNavigateAnimated(int Delta) {
			int sel = SelectedIndex;
			if (sel < 0) {
				return false;
			}
			if (Items == null) {
				return false;
			}
			if (Items.Count < _columnCount * _rowCount) {
				if (sel + Delta < 0) {
					return false;
				}
				if (sel + Delta >= Items.Count) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Drives the state machine. _navSpeed starts at 1 on a fresh move and rises with repeats
		/// of the same action up to the last factor index.
		/// </summary>
		private void NavigateAnimated(NavAction action) {
			int maxSpeedIndex = this._scrollAnimationSpeedFactor.Length - 1;

			switch (_navState) {
			case NavState.Stopped:
				_navState = NavState.Shrinking;
				_navAction = action;
				_navSpeed = 1;
				_navNextAction = NavAction.None;
				_navAniSB_Step1_Shrinking.Begin(this);
				break;
			// While shrinking, a different action replaces the pending one; the scroll starts with
			// it when the shrink completes.
			case NavState.Shrinking:
				if (_navAction == action) {
					_navSpeed++;
					if (_navSpeed > maxSpeedIndex) {
						_navSpeed = maxSpeedIndex;
					}
				} else {
					_navAction = action;
					_navSpeed = 1;
				}
				break;
			// While scrolling, the request is queued, and the same direction also speeds up the
			// storyboard already running.
			case NavState.Scrolling:
				_navNextAction = action;
				if (_navAction == action) {
					_navSpeed++;
					if (_navSpeed > maxSpeedIndex) {
						_navSpeed = maxSpeedIndex;
					}
					switch (_navAction) {
					case NavAction.Up:
					case NavAction.Down:
					case NavAction.Left:
					case NavAction.Right:
						_navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
						break;
					case NavAction.PageUp:
					case NavAction.PageDown:
						_navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _pageAnimationSpeedFactor[_navSpeed]);
						break;
					}
				}
				break;
			// The grow is cut short and the shrink is seeked to match its progress. Example: 25%
			// grown with a 0.1-second shrink seeks to 0.075 seconds. Passing true to Begin makes
			// the storyboard controllable, which Seek requires.
			case NavState.Growing:
				double _timePercent = (double)_navAniSB_Step3_Growing.GetCurrentProgress(this).Value;
				_navAniSB_Step3_Growing.Stop(this);
				_navState = NavState.Shrinking;
				_navAction = action;
				_navSpeed = 1;
				_navNextAction = NavAction.None;
				TimeSpan _toTime = TimeSpan.FromSeconds(_focusAnimationSpeedShrink * (1 - _timePercent));
				_navAniSB_Step1_Shrinking.Begin(this, true);
				_navAniSB_Step1_Shrinking.Seek(this, _toTime, TimeSeekOrigin.BeginTime);
				break;
			}
		}

		/// <summary>
		/// Compose keeps the scroll transform's current animated value as the start point, and the
		/// storyboard is made controllable so SetSpeedRatio can apply.
		/// </summary>
		private void onComplete_NavAniSB_Step1_Shrinking(object sender, EventArgs e) {
			_navState = NavState.Scrolling;
			_navAniSB_Step2_Scrolling[(int)_navAction].Begin(this, HandoffBehavior.Compose, true);
			_navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
		}

		/// <summary>
		/// Advances the selection by the move's item count: one per column step, _columnCount per
		/// row and rows * columns per page. It then grows the focus or runs the queued move.
		/// </summary>
		private void onComplete_NavAniSB_Step2_Scrolling(object sender, EventArgs e) {
			switch (_navAction) {
			case NavAction.Up:
				onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(0 - _columnCount);
				break;
			case NavAction.Down:
				onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(_columnCount);
				break;
			case NavAction.Left:
				onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-1);
				break;
			case NavAction.Right:
				onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(1);
				break;
			case NavAction.PageUp:
				onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(0 - _rowCount * _columnCount);
				break;
			case NavAction.PageDown:
				onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(_rowCount * _columnCount);
				break;
			}

			if (_navNextAction == NavAction.None) {
				_navState = NavState.Growing;
				_navAniSB_Step3_Growing.Begin(this, true);
			} else {
				_navAction = _navNextAction;
				_navNextAction = NavAction.None;
				_navAniSB_Step2_Scrolling[(int)_navAction].Begin(this, HandoffBehavior.Compose, true);
				_navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
			}
		}

		/// <summary>
		/// Wraps the new index into the list. With 20 items: 2 - 7 = -5 becomes 15, and 18 + 7 = 25
		/// becomes 5.
		/// </summary>
		private void onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(int value) {
			int s = this.SelectedIndex + value;
			while (s < 0) {
				s = Items.Count + s;
			}
			if (s >= Items.Count) {
				s = Convert.ToInt32(s % Items.Count);
			}
			this.SelectedIndex = s;
		}
		/// <summary>
		/// Navigation ends here; the finished animations are then removed from their properties.
		/// </summary>
		private void onComplete_NavAniSB_Step3_Growing(object sender, EventArgs e) {
			_navState = NavState.Stopped;
			CleanAnimationClocks();
		}

		/// <summary>
		/// A null animation removes the clock from the property, so the transforms return to their
		/// base values and layout can set them again.
		/// </summary>
		private void CleanAnimationClocks() {
			_scrollXform.BeginAnimation(TranslateTransform.XProperty, null);
			_scrollXform.BeginAnimation(TranslateTransform.YProperty, null);
			_focusArtXform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
			_focusArtXform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
			_focusFrameXform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
			_focusFrameXform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
			_focusFrameShadow.BeginAnimation(DropShadowEffect.ShadowDepthProperty, null);
		}
		#endregion
		public OriginalArtFrameworkElement() {
			// The scroll storyboard array gets one slot per NavAction value.
			_navSpeed = this._scrollAnimationSpeedFactor.Length;
			_navAniSB_Step2_Scrolling = new Storyboard[Enum.GetValues(typeof(NavAction)).Length];

			this._visualChildren = new VisualCollection(this);

			// Storyboard target names are registered in OnLoaded.
			Loaded += new RoutedEventHandler(this.OnLoaded);

			// Init Visual System
			_scrollXform = new TranslateTransform();
			_scrollXform.X = 0;
			_scrollXform.Y = 0;
			// The translate applies to the whole element, so one animated value moves every cell
			// together.
			this.RenderTransform = _scrollXform;

			_focusArtXform = new ScaleTransform();
			_focusArtXform.ScaleX = _focusArtScaleX;
			_focusArtXform.ScaleY = _focusArtScaleY;

			_focusFrameXform = new ScaleTransform();
			_focusFrameXform.ScaleX = _focusFrameScaleX;
			_focusFrameXform.ScaleY = _focusFrameScaleY;

			_focusFrameShadow = new DropShadowEffect();

			_focusFrame = new System.Windows.Controls.Image();
			// A pack URI loads the frame image from the application's resources.
			_focusFrame.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Graphics/Backgrounds/VideoCoverArtSelectionBox.png"));
			_focusFrame.RenderTransform = _focusFrameXform;
			_focusFrame.Effect = _focusFrameShadow;
		}

		TranslateTransform _scrollXform;
		ScaleTransform _focusArtXform;
		ScaleTransform _focusFrameXform;
		DropShadowEffect _focusFrameShadow;
		System.Windows.Controls.Image _focusFrame;
		/// <summary>
		/// These names are the ones the storyboards give to SetTargetName, and Begin(this) resolves
		/// them from this element.
		/// </summary>
		private void OnLoaded(object sender, EventArgs e) {
			RegisterName("ScrollXform", _scrollXform);
			RegisterName("FocusArtXform", _focusArtXform);
			RegisterName("FocusFrameXform", _focusFrameXform);
			RegisterName("FocusFrameShadow", _focusFrameShadow);
		}
		/// <summary>
		/// Together with GetVisualChild, this exposes _visualChildren to WPF for rendering and hit
		/// testing.
		/// </summary>
		protected override int VisualChildrenCount {
			get {
				return _visualChildren.Count;
			}
		}
		protected override Visual GetVisualChild(int index) {
			if (index < 0 || index >= _visualChildren.Count) {
				throw new ArgumentOutOfRangeException();
			}
			return _visualChildren[index];
		}

		private List<T> _items = null;
		/// <summary>
		/// A refused move upward jumps straight to the last item with no animation.
		/// </summary>
		public void ScrollUp() {
			if (!CanNavigateAnimated(0 - _columnCount)) {
				if (Items != null) {
					this.SelectedIndex = Items.Count - 1;
				}
				return;
			}
			this.NavigateAnimated(NavAction.Up);
		}
		/// <summary>
		/// A refused move downward jumps straight to item 0 with no animation.
		/// </summary>
		public void ScrollDown() {
			if (!CanNavigateAnimated(_columnCount)) {
				this.SelectedIndex = 0;
				return;
			}
			this.NavigateAnimated(NavAction.Down);
		}
		/// <summary>
		/// A refused move left jumps straight to the last item.
		/// </summary>
		public void ScrollLeft() {
			if (!CanNavigateAnimated(-1)) {
				if (Items != null) {
					this.SelectedIndex = Items.Count - 1;
				}
				return;
			}
			this.NavigateAnimated(NavAction.Left);
		}
		/// <summary>
		/// A refused move right jumps straight to item 0.
		/// </summary>
		public void ScrollRight() {
			if (!CanNavigateAnimated(1)) {
				this.SelectedIndex = 0;
				return;
			}
			this.NavigateAnimated(NavAction.Right);
		}
		/// <summary>
		/// A refused page move does nothing.
		/// </summary>
		public void PageUp() {
			if (!CanNavigateAnimated(-(_rowCount * _columnCount))) {
				return;
			}
			this.NavigateAnimated(NavAction.PageUp);
		}
		public void PageDown() {
			if (!CanNavigateAnimated(_rowCount * _columnCount)) {
				return;
			}
			this.NavigateAnimated(NavAction.PageDown);
		}
	}
}
