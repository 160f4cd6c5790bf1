/*
 * Draws a vertically scrolling list of items as a stack of DrawingVisual cells and animates moves
 * between selections. PerformLayout builds three screens' worth of cells (3 × RowCount) from the
 * control size and insets, with a middle cell as the focused row. PopulateGrid then writes the
 * items around SelectedIndex into the cells, wrapping round when the list has at least RowCount
 * items. Scroll and page calls run a storyboard on a shared TranslateTransform; on completion the
 * selected index moves by the step, which repopulates the cells. PerformLayout(height, width) must
 * be called with a positive size before anything is drawn.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
	//
	// CLASS UIListTextFrameworkElement
	//
	public class UIListTextFrameworkElement<T> : FrameworkElement
	{
		//
		// PROPERTY SelectedIndex (Dependency)
		//
		public static readonly DependencyProperty SelectedIndexProperty =
			DependencyProperty.Register("SelectedIndex", typeof(int), typeof(UIListTextFrameworkElement<T>),
				new PropertyMetadata(-1, new PropertyChangedCallback(OnSelectedIndexChanged)));

		/// <summary>
		/// Defaults to -1, meaning no selection; PopulateGrid then draws no items.
		/// </summary>
		public int SelectedIndex
		{
			get { return (int)GetValue(SelectedIndexProperty); }
			set { SetValue(SelectedIndexProperty, value); }
		}

		/// <summary>
		/// Static detector of dependency property change to SelectedIndex
		/// </summary>
		/// <param name="obj">Depenency object</param>
		/// <param name="args">event args</param>
		public static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (obj == null) return;

			if (obj is UIListTextFrameworkElement<T> && args.NewValue is int)
			{
				var that = obj as UIListTextFrameworkElement<T>;
				if (obj == null) return;

				if (args.NewValue is int)
				{
					// Caches the item at the new index so the collection-changed handler can find
					// it again after inserts or removals. An out-of-range index throws here and is
					// ignored, leaving the previously cached item.
					var newSelectedIndex = (int)args.NewValue;
					try
					{
						that._selectedItem = that.Items[newSelectedIndex];
					}
					catch { } // swallow up for now. Selected value is changing before items are actually updated
				}
				// WPF raises this callback only when the value actually changes, so setting the
				// same index does not redraw.
				that.PopulateGrid();
			}
		}


		/// <summary>
		/// Last size passed to PerformLayout(height, width). It stays zero until that call, and
		/// while it is zero PerformLayout() builds no grid.
		/// </summary>
		double _actualWidth;

		double _actualHeight;

		ObservableCollection<T> _items;
		public ObservableCollection<T> Items 
		{
			get { return _items;  }
			private set { _items = value; }
		}

		T _selectedItem;
		/// <summary>
		/// When set, each item is passed through Convert before drawing; otherwise the item itself
		/// is handed to the cell, which draws its ToString.
		/// </summary>
		IListItemToStringConverter _itemConverter;
		public IListItemToStringConverter ItemConverter { set { _itemConverter = value; } }

		/// <summary>
		/// Holds the cell visuals; VisualChildrenCount and GetVisualChild expose them so WPF
		/// renders them.
		/// </summary>
		VisualCollection _visualChildren;

		/// <summary>
		/// Holds 3 × RowCount cells: one screen above the control, the visible screen, and one
		/// screen below, so a scroll of up to a page has cells to reveal.
		/// </summary>
		Cell[] _grid;
		Cell _focusedCell;
		/// <summary>
		/// Index of the cell that shows SelectedIndex, set to 3 × RowCount / 2 in integer math. For
		/// 15 rows that is 22, the middle of the visible band, rows 15 to 29.
		/// </summary>
		int _focusedCellRow = -1;
		TranslateTransform _scrollXform;

		int _rowCount = 15;
		public int RowCount 
		{
			get { return _rowCount; }
			set
			{
				if (_rowCount == value) return;

				// The value is forced odd so a middle row exists, then clamped to 1..45. For
				// example, 16 becomes 15, and 0 becomes -1 and then 1.
				_rowCount = value;
				// make value an odd number
				if (_rowCount % 2 == 0) _rowCount--;

				// make sure it resides within a correct range
				if(_rowCount < 1) _rowCount = 1;
				if (_rowCount > 45) _rowCount = 45;
				PerformLayout();
			}
		}

		/// <summary>
		/// Insets are fractions of the cell height (top and bottom) or the cell width (left and
		/// right), truncated to whole pixels in PerformLayout. For example, 0.01 of a 40-pixel cell
		/// becomes 0.
		/// </summary>
		double _cellInsetTop = 0.01;
		public double CellInsetTop
		{
			get { return _cellInsetTop; }
			set
			{
				if (_cellInsetTop == value) return;

				_cellInsetTop = value;
				if (_cellInsetTop < 0) _cellInsetTop = 0;
				if (_cellInsetTop > 50) _cellInsetTop = 50;

				PerformLayout();
			}
		}

		double _cellInsetLeft = -1; // Less than zero disable this setting
		public double CellInsetLeft
		{
			get { return _cellInsetLeft; }
			set
			{
				if (_cellInsetLeft == value) return;

				_cellInsetLeft = value;
				// A negative value is stored as -1, and PerformLayout then reuses the top inset in
				// pixels; right falls back to left, and bottom to top, the same way.
				if (_cellInsetLeft < 0) _cellInsetLeft = -1;
				if (_cellInsetLeft > 50) _cellInsetLeft = 50;

				PerformLayout();
			}
		}

		double _cellInsetRight = -1; // Less than zero disable this setting
		public double CellInsetRight
		{
			get { return _cellInsetRight; }
			set
			{
				if (_cellInsetRight == value) return;

				_cellInsetRight = value;
				if (_cellInsetRight < 0) _cellInsetRight = -1;
				if (_cellInsetRight > 50) _cellInsetRight = 50;

				PerformLayout();
			}
		}
		
		double _cellInsetBottom = 0.01;
		public double CellInsetBottom
		{
			get { return _cellInsetBottom; }
			set
			{
				if (_cellInsetBottom == value) return;

				_cellInsetBottom = value;
				if (_cellInsetBottom < 0) _cellInsetBottom = -1;
				if (_cellInsetBottom > 50) _cellInsetBottom = 50;

				PerformLayout();
			}
		}

		public Rect CellInset
		{
			get { return new Rect(_cellInsetLeft, _cellInsetTop, Math.Max(0, _cellInsetRight - _cellInsetLeft), Math.Max(0, _cellInsetBottom - _cellInsetTop)); }
			set
			{
				// Each side is clamped as its own property setter does, and layout runs once at
				// the end, only if any side changed.
				bool reLayout = false;
				if (_cellInsetTop != value.Top)
				{
					_cellInsetTop = value.Top;
					if (_cellInsetTop < 0) _cellInsetTop = 0 ;
					if (_cellInsetTop > 50) _cellInsetTop = 50;

					reLayout = true;
				}

				if (_cellInsetLeft != value.Left)
				{
					_cellInsetLeft = value.Left; ;
					if (_cellInsetLeft < 0) _cellInsetLeft = -1;
					if (_cellInsetLeft > 50) _cellInsetLeft = 50;

					reLayout = true;
				}

				if (_cellInsetRight != value.Right)
				{
					_cellInsetRight = value.Right;
					if (_cellInsetRight < 0) _cellInsetRight = -1;
					if (_cellInsetRight > 50) _cellInsetRight = 50;

					reLayout = true;
				}
				if (_cellInsetBottom != value.Bottom)
				{
					_cellInsetBottom = value.Bottom;
					if (_cellInsetBottom < 0) _cellInsetBottom = -1;
					if (_cellInsetBottom > 50) _cellInsetBottom = 50;

					reLayout = true;
				}

				if (reLayout) PerformLayout();
			}
		}

		/// <summary>
		/// Required to support DrawingVisual ouput
		/// </summary>
		protected override int VisualChildrenCount
		{
			get { return _visualChildren.Count; }
		}

		/// <summary>
		/// Required to support DrawingVisual ouput
		/// </summary>
		protected override Visual GetVisualChild(int index)
		{
			if (index < 0 || index >= _visualChildren.Count)
				throw new ArgumentOutOfRangeException();
			return _visualChildren[index];
		}

		// PERFORM LAYOUT
		public void PerformLayout(double actualHeight, double actualWidth)
		{
			// Only a real size change rebuilds the grid, so repeated calls with the same size do
			// nothing.
			if (_actualHeight != actualHeight || _actualWidth != actualWidth)
			{
				_actualHeight = actualHeight;
				_actualWidth = actualWidth;
				PerformLayout();
			}
		}

		/// <summary>
		/// Load the vlaues for creating the dialogue box test display
		/// </summary>
		private void PerformLayout()
		{
			double height = _actualHeight;
			double width = _actualWidth;
			// With no positive size, the method returns before clearing anything.
			if (height <= 0 || width <= 0) return;

			// discard all the cell drawables
			_visualChildren.Clear();
			_grid = null;

			// For example, height 300 with 15 rows gives 20-pixel cells, and CellInsetTop 0.1 then
			// gives a 2-pixel top inset.
			var cellHeight = height / RowCount;
			var cellWidth = width;
			var _childWindowLayoutInsetTop = (int)(cellHeight * CellInsetTop);
			var _childWindowLayoutInsetLeft = 0.0;
			var _childWindowLayoutInsetRight = 0.0;
			var _childWindowLayoutInsetBottom = 0.0;

			// Each side without its own setting takes its pixels from another: bottom from top,
			// left from top, right from left.
			if (CellInsetBottom < 0) _childWindowLayoutInsetBottom = _childWindowLayoutInsetTop;
			else _childWindowLayoutInsetBottom = (int)(cellHeight * CellInsetBottom);
			if (CellInsetLeft < 0) _childWindowLayoutInsetLeft = _childWindowLayoutInsetTop;
			else _childWindowLayoutInsetLeft = (int)(cellWidth * CellInsetLeft);
			if (CellInsetRight < 0) _childWindowLayoutInsetRight = _childWindowLayoutInsetLeft;
			else _childWindowLayoutInsetRight = (int)(cellWidth * CellInsetRight);

			var cellY = 0.0;
			_focusedCellRow = RowCount * 3 / 2; // this (x3) is because I'm using triple buffering
			_grid = new Cell[RowCount * 3];

			for (var row = 0; row < RowCount * 3; row++)
			{
				// Row r is placed at (r − RowCount) × cellHeight plus the top inset. Rows
				// 0..RowCount−1 therefore sit one screen above the control, the next RowCount rows
				// are visible, and the rest lie one screen below.
				_grid[row] = new Cell(new Rect(cellY + _childWindowLayoutInsetLeft, -(cellHeight * _rowCount) + row * cellHeight + _childWindowLayoutInsetTop, cellWidth - _childWindowLayoutInsetLeft - _childWindowLayoutInsetRight, cellHeight - _childWindowLayoutInsetTop - _childWindowLayoutInsetBottom), "Cell (" + row.ToString() + ")");
				_visualChildren.Add(_grid[row]);
			}
			_focusedCell = _grid[_focusedCellRow];

			// The storyboards are rebuilt here because their distances depend on the new cell
			// height.
			Create_NavAniSB_Step2_Scrolling(cellHeight, cellWidth);

			if(Items != null)
			{
				PopulateGrid();
			}
		}

		/// <summary>
		/// Quick refresh of the text grid
		/// </summary>
		public void PopulateGrid()
		{
			if (_grid == null) return; // Don't proceed is the grid has not been create
			int currentIndex = SelectedIndex;
			// An empty list blanks every cell with default(T).
			if(Items != null && Items.Count == 0)
			{
				for (var row = 0; row < RowCount * 3; row++)
				{
					_grid[row].SetItem(default(T));
				}
			}
			if (currentIndex < 0) return;
			int currentIndexStartCell = _focusedCellRow;
			// Row 0 shows the item _focusedCellRow places before the selection. With 15 rows and
			// SelectedIndex 30, row 0 shows item 8 and row 22 shows item 30.
			int itemUptoIndex = currentIndex - currentIndexStartCell;

			if (_items == null) return;
			for (var row = 0; row < RowCount * 3; row++, itemUptoIndex++)
			{
				// If we don't have enough items to populate this dialogue box then empty cell
				if (_items.Count < RowCount)
				{
					// Lists shorter than RowCount do not wrap: cells before the first item or
					// after the last are blanked.
					if (itemUptoIndex < 0 || itemUptoIndex >= _items.Count)
					{
						if (_grid != null) _grid[row].SetItem(default(T));
						continue;
					}
				}

				// Make sure itemUptoIndex is valid
				while (itemUptoIndex < 0) itemUptoIndex = _items.Count + itemUptoIndex;
				if (itemUptoIndex >= _items.Count) itemUptoIndex = 0;
				
				if (_grid != null)
				{
					if (_itemConverter == null)
						_grid[row].SetItem(_items[itemUptoIndex % _items.Count]);
					else
						_grid[row].SetItem(_itemConverter.Convert(_items[itemUptoIndex % _items.Count]));
				}
			}
		}


		#region BEGIN SCROLLING STORYBOARD

		double _scrollAnimationSpeed = 0.1; // base animation speed per cell, used in 'step' mode e.g. UpDown arrows
		double[] _scrollAnimationSpeedFactor = { 1, 2, 4, 8 }; // animation can speed up, for increasing speed for e.g. Up/Down shuffling
		public double ScrollAnimationSpeed
		{
			get { return _scrollAnimationSpeed; }
			set
			{
				// Sets the seconds for a one-row step, floored at 0.01; the layout rebuild
				// recreates the storyboards with the new duration.
				_scrollAnimationSpeed = value;
				if (_scrollAnimationSpeed < 0.01) _scrollAnimationSpeed = 0.01;
				PerformLayout();
			}
		}
		
		double _pageAnimationSpeed = 0.3; // base animation speed (0.3s). Only used in event of multi-row scrolls e.g. Page Up/Page Down
		double[] _pageAnimationSpeedFactor = { 1, 2, 4, 8 }; // animation can speed up, for increasing speed for e.g. Up/Down shuffling
		public double PageAnimationSpeed
		{
			get { return _pageAnimationSpeed; }
			set
			{
				_pageAnimationSpeed = value;
				if (_pageAnimationSpeed < 0.01) _pageAnimationSpeed = 0.01;
				PerformLayout();
			}
		}

		/// <summary>
		/// Builds the animation for one move, driving the Y of the transform registered as
		/// ScrollXform. It moves one cell height for Up or a page of RowCount cells for PageUp,
		/// with negative distances for Down and PageDown. FillBehavior.Stop drops the offset when
		/// the animation ends. None gets no target value or duration.
		/// </summary>
		private DoubleAnimation Create_NavAniSB_Step2_Scrolling__DblAnim(NavAction action, double cellHeight, double cellWidth)
		{
			var aniDbl = new DoubleAnimation();

			switch (action)
			{
				case NavAction.Up: aniDbl.To = cellHeight; break;
				case NavAction.Down: aniDbl.To = -cellHeight; break;
				case NavAction.PageUp: aniDbl.To = cellHeight * _rowCount; break;
				case NavAction.PageDown: aniDbl.To = -cellHeight * _rowCount; break;
			}
			
			// when Up or down use scroll animation speed
			// when page up or page down use page animation speed
			switch (action)
			{
				case NavAction.Up: case NavAction.Down:
					aniDbl.Duration = TimeSpan.FromSeconds(_scrollAnimationSpeed);					
					break;
				case NavAction.PageUp: case NavAction.PageDown:
					aniDbl.Duration = TimeSpan.FromSeconds(_pageAnimationSpeed);
					break;
			}

			aniDbl.FillBehavior = FillBehavior.Stop;
			Storyboard.SetTargetName(aniDbl, "ScrollXform");
			switch (action)
			{
				case NavAction.Up: Storyboard.SetTargetProperty(aniDbl, new PropertyPath(TranslateTransform.YProperty)); break;
				case NavAction.Down: Storyboard.SetTargetProperty(aniDbl, new PropertyPath(TranslateTransform.YProperty)); break;
				case NavAction.PageUp: Storyboard.SetTargetProperty(aniDbl, new PropertyPath(TranslateTransform.YProperty)); break;
				case NavAction.PageDown: Storyboard.SetTargetProperty(aniDbl, new PropertyPath(TranslateTransform.YProperty)); break;
			}
			return aniDbl;
		}

		private Storyboard[] _navAniSB_Step2_Scrolling;
		/// <summary>
		/// Creates one storyboard per NavAction value, indexed by the enum's integer value. The
		/// Completed handler is detached from each storyboard being replaced before the new one is
		/// hooked up.
		/// </summary>
		private void Create_NavAniSB_Step2_Scrolling(double cellHeight, double cellWidth)
		{
			foreach (int action in Enum.GetValues(typeof(NavAction)))
			{
				if (_navAniSB_Step2_Scrolling[action] != null)
					_navAniSB_Step2_Scrolling[action].Completed -= onComplete_NavAniSB_Step2_Scrolling;

				_navAniSB_Step2_Scrolling[action] = new Storyboard();
				_navAniSB_Step2_Scrolling[action].Children.Add(
					Create_NavAniSB_Step2_Scrolling__DblAnim((NavAction)action, cellHeight, cellWidth));
				_navAniSB_Step2_Scrolling[action].Completed += onComplete_NavAniSB_Step2_Scrolling;
			}
		}

		/// <summary>
		/// Refuses a move when nothing is selected or Items is null. For lists shorter than
		/// RowCount, which do not wrap, it also refuses when SelectedIndex + Delta falls outside
		/// the list; longer lists allow any move.
		/// </summary>
		bool CanNavigateAnimated(int Delta)
		{
			int currentIndex = SelectedIndex;
			if (currentIndex < 0) return false;

			if (Items == null) return false;

			if(Items.Count < _rowCount)	// If there are not enough items pre-fill to fill up the screen, cannot select items that don't exist...
			{
				if (currentIndex + Delta < 0) return false;
				if (currentIndex + Delta >= Items.Count) return false;
			}

			return true;
		}

		/// <summary>
		/// Index into the speed factor arrays. It is reset to 1 when a scroll starts and raised by
		/// each repeat of the same move.
		/// </summary>
		int _navSpeed = 4;
		enum NavState
		{
			Stopped,
			Scrolling
		}
		/// <summary>
		/// Stopped until a move starts, then Scrolling while a storyboard runs. A request that
		/// arrives during a scroll is queued in _navNextAction instead of starting.
		/// </summary>
		NavState _navState;

		enum NavAction
		{
			None,
			Up,
			Down,
			PageUp,
			PageDown
		}
		NavAction _navAction;
		/// <summary>
		/// Holds only one queued move; a later request overwrites an earlier one.
		/// </summary>
		NavAction _navNextAction;

		public UIListTextFrameworkElement(ObservableCollection<T> items)
		{
			if (items == null) throw new ArgumentNullException("String Items");

			Items = items;
			// This runs the change callback before _visualChildren exists, but PopulateGrid
			// returns at once because _grid is still null.
			if (Items.Count > 0) SelectedIndex = 0;

			// keep the grid and the selected index in step with the collection
			Items.CollectionChanged += (sender, e) =>
			{
				PopulateGrid();
				// The cached selected item is found again by Equals and re-selected at its new
				// index. If the item is gone, SelectedIndex stays as it was.
				if (_selectedItem != null)
				{
					for (var index = 0; index < Items.Count; index++)
					{
						if (Items[index].Equals(_selectedItem))
						{
							SelectedIndex = index;
							return;
						}
					}
				}
			};

			_navSpeed = _scrollAnimationSpeedFactor.Length;
			// Sized by the five NavAction values, so (int)action indexes it directly.
			_navAniSB_Step2_Scrolling = new Storyboard[Enum.GetValues(typeof(NavAction)).Length];
			_visualChildren = new VisualCollection(this);

			_scrollXform = new TranslateTransform();
			_scrollXform.X = 0;
			_scrollXform.Y = 0;
			RenderTransform = _scrollXform;

			// The storyboards target the transform by name, so it is registered in this element's
			// own name scope where Begin(this, ...) can resolve it.
			NameScope.SetNameScope(this, new NameScope());
			RegisterName("ScrollXform", _scrollXform);
		}

		private void NavigateAnimated(NavAction action)
		{
			// This is the highest speed index, 3, so the speed ratio tops out at 8.
			int _navMaxSpeed = _scrollAnimationSpeedFactor.Length - 1;

			//
			// STATE CHANGES
			//
			switch (_navState)
			{
				case NavState.Stopped:
					_navState = NavState.Scrolling;
					_navAction = action;
					_navSpeed = 1; // reset the navigational speed
					_navNextAction = NavAction.None;

					// Scroll must always be composed on an empty clock
					_navAniSB_Step2_Scrolling[(int)_navAction].Begin(this, HandoffBehavior.Compose, true);
					return;

				case NavState.Scrolling:
					// While scrolling, the request is queued to run when the current storyboard
					// completes. Repeating the same move also speeds up the running one; for
					// example, a second Down moves _navSpeed from 1 to 2 and the ratio to 4.
					_navNextAction = action;
					if (_navAction == action)
					{
						_navSpeed++;
						if (_navSpeed > _navMaxSpeed) _navSpeed = _navMaxSpeed;

						switch (_navAction)
						{
							case NavAction.Up: case NavAction.Down:
								_navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
								break;
							case NavAction.PageUp: case NavAction.PageDown:
								_navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _pageAnimationSpeedFactor[_navSpeed]);
								break;
						}
					}
					return;
			}
		}

		// Raised whenever a scrolling storyboard completes
		private void onComplete_NavAniSB_Step2_Scrolling(object sender, EventArgs e)
		{
			// Commits the finished move by stepping the selection one row or RowCount rows, which
			// repopulates the cells.
			switch (_navAction)
			{
				case NavAction.Up: onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-1); break;
				case NavAction.Down: onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(1); break;
				case NavAction.PageUp: onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(-_rowCount); break;
				case NavAction.PageDown: onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(_rowCount); break;
			}

			//
			// STARTE CHANGES
			//
			if (_navNextAction == NavAction.None)
			{
				_navState = NavState.Stopped;
				
				// clean and clear the Animation Clock, otherwise the y values for the TranslateTransform will stay at last animation
				CleanAnimationClocks();
			}
			else 
			{
				_navAction = _navNextAction;
				_navNextAction = NavAction.None;
				_navAniSB_Step2_Scrolling[(int)_navAction].Begin(this, HandoffBehavior.Compose, true);
				
				// Don't forget speed parmaters!
				_navAniSB_Step2_Scrolling[(int)_navAction].SetSpeedRatio(this, _scrollAnimationSpeedFactor[_navSpeed]);
			}

		}

		/// <summary>
		/// Wraps the new index into 0..Count−1. With 20 items, 2 − 15 gives −13 and then 7, and 18
		/// + 15 gives 33 and then 13.
		/// </summary>
		private void onComplete_NavAniSB_Step2_Scrolling__IncSelectedIndex(int value)
		{
			// Make sure it wraps correctly
			int newValue = SelectedIndex + value;

			while (newValue < 0) newValue = Items.Count + newValue;
			if (newValue >= Items.Count) newValue = newValue % Items.Count;
			SelectedIndex = newValue;
		}

		private void CleanAnimationClocks()
		{
			// Removing the animations returns both offsets of the transform to their base value of
			// 0.
			_scrollXform.BeginAnimation(TranslateTransform.XProperty, null);
			_scrollXform.BeginAnimation(TranslateTransform.YProperty, null);
		}

		#endregion END SCROLLING STORYBOARD

		public void ScrollUp()
		{
			// When the move is refused, such as at the top of a short list or with no selection,
			// the selection jumps to the last item without animation.
			if (!CanNavigateAnimated(-1)) 
			{
				SelectedIndex = Items.Count - 1;
				return;
			}

			NavigateAnimated(NavAction.Up);
		}
		
		public void ScrollDown()
		{
			// When the move is refused, the selection jumps to the first item without animation.
			if (!CanNavigateAnimated(1))
			{
				SelectedIndex = 0;
				return;
			}
			NavigateAnimated(NavAction.Down);
		}

		public void PageUp()
		{
			// Page moves that are refused are dropped, with no jump to either end.
			if (!CanNavigateAnimated(-RowCount)) return;
			NavigateAnimated(NavAction.PageUp);
		}

		public void PageDown()
		{
			if (!CanNavigateAnimated(RowCount)) return;
			NavigateAnimated(NavAction.PageDown);
		}


		//
		// CLASS Cell - An individual 'visual' item for it's parent UIListTextFrameworkElement
		//
		private class Cell : DrawingVisual
		{
			private Rect _bounds;
			public Rect Bounds { get { return _bounds; } }

			/// <summary>
			/// RenderOpen replaces the cell's previous drawing, so a null item leaves the cell
			/// blank, and the Close in finally keeps that empty drawing.
			/// </summary>
			public void SetItem(object item)
			{
				// Open a DrawingContext to render to this DrawingVisual.
				var dc = RenderOpen();

				try
				{
					if (item == null) return;

					Rect boundRect = new Rect(_bounds.X, _bounds.Y, _bounds.Width, _bounds.Height); // create a copy

					string text = item.ToString();

					// Produce a Formatted Text based on supplied adjusted (bounding box approved) parameters
					FormattedText ft = FormatText(text, boundRect.Height, boundRect.Width, "Veranda", boundRect.Height * 0.8, Colors.White, 1, TextTrimming.CharacterEllipsis);

					// Render the FormattedText object that gets created
					dc.DrawText(ft, new Point(boundRect.Left, boundRect.Top));
				}
				finally
				{
					// Persist the drawing content.
					dc.Close();
				}
			}

			/// <summary>
			/// Until SetItem is first called, the cell shows the given label in size 10 text at its
			/// top-left corner.
			/// </summary>
			public Cell(Rect boundingRectangle, string debugMsg)
			{
				_bounds = boundingRectangle;

				// Open a DrawingContext to render to this DrawingVisual.
				DrawingContext dc = RenderOpen();
				// Draw a message
				dc.DrawText(
					new FormattedText(debugMsg,
						System.Globalization.CultureInfo.GetCultureInfo("en-us"),
						FlowDirection.LeftToRight,
						new Typeface("Verdana"),
						10,
						Brushes.White),
					new Point(_bounds.X, _bounds.Y));

				// Persist the drawing content.
				dc.Close();
			}


			private FormattedText FormatText(string text, double height, double width, string fontName, double fontHeight, Color fontColor,
				int lineCount, TextTrimming trimming)
			{
				if (lineCount < 1) lineCount = 1;
				if (fontName == null || fontName == "") fontName = "Veranda";
				// A font smaller than 4 is replaced by 80% of the per-line height and floored at
				// 4. Height and width limit the text only when positive.
				if (fontHeight < 4) fontHeight = ((height / lineCount) * 0.8);
				if (fontHeight < 4) fontHeight = 4;

				FormattedText ft = new FormattedText(text,
						CultureInfo.GetCultureInfo("en-us"),
						FlowDirection.LeftToRight,
						new Typeface(fontName), fontHeight, new SolidColorBrush(fontColor));
				
				ft.MaxLineCount = lineCount;
				ft.Trimming = TextTrimming.CharacterEllipsis;
				if (height > 0) ft.MaxTextHeight = height;
				if (width > 0) ft.MaxTextWidth = width;

				return ft;
			}
		}
	}
}
