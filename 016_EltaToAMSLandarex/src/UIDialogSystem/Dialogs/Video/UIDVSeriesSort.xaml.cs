/*
 * A dialog that lets the user pick one of eight sort orders for a video series and returns the
 * choice through its helper. The constructor fills the option list, preselects the row for the
 * caller's current sort field when it recognises it, and hooks the list's click and index-change
 * events. SelectedSort turns the list index into a SortKind. The click handler and
 * DisplayDescription both use that mapping, one to close with a Result and the other to show a
 * one-line explanation. PerformLayout scales the control to the host area, and PerformAction hands
 * input to the shared dialog routines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using Alvotor.Logging;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
	/// <summary>
	/// Interaction logic for UIDVSeriesSort.xaml
	/// </summary>
	public partial class UIDVSeriesSort : UserControl, IUIDialog
	{
		#region Result
		/// <summary>
		/// Values returned when the dialog closes. The setters are private, so a Result cannot be
		/// changed after it is built; an empty SortField stands for the alphabetical default.
		/// </summary>
		public class Result
		{
			#region Properties
			public string SortField { get { return _sortField; } private set { _sortField = value; } }
			#endregion

			#region Public Access Routines
			public bool SortAscending { get { return _sortAscending; } private set { _sortAscending = value; } }
			public bool RetainSelection { get { return _retainSelection; } private set { _retainSelection = value; } }
			#endregion

			#region Private Data Members
			private string _sortField = "";
			#endregion

			#region Private Data Members
			private bool _sortAscending = true;
			private bool _retainSelection = true;
			#endregion

			#region Public Constructor
			/// <summary>
			/// Default constructor
			/// </summary>
			public Result(string sortField, bool sortAscending, bool retainSelection)
			{
				SortField = sortField;
				SortAscending = sortAscending;
				RetainSelection = retainSelection;
			}
			#endregion
		}
		#endregion

		#region SortKind
		/// <summary>
		/// None is what row 0 ("Alphabetical") and any unknown index map to; the other members
		/// follow rows 1 to 7 in the order of _options.
		/// </summary>
		public enum SortKind
		{
			None,
			Created,
			Edited,
			Expires,
			RunningTime,
			AudienceRating,
			ReleaseDate,
			LastPlayedOn
		}
		#endregion

		#region Helper Property
		private UIDialogHelper _helper = null;
		public UIDialogHelper Helper
		{
			get { return _helper; }
		}
		#endregion

		#region IUIDialog
		/// <summary>
		/// Ignores NaN sizes and sizes of 50 or less, which leaves the previous layout in place.
		/// With height 800 and width 1000 the control becomes 400 by 300, with corner radius 20 and
		/// border thickness 8. The border is derived from the full height passed in, not from the
		/// halved dialog height.
		/// </summary>
		public void PerformLayout(double height, double width)
		{
			// Double.Equals treats NaN as equal to NaN, unlike ==, so this comparison does catch
			// NaN.
			if(height.Equals(Double.NaN))
			{
				return;
			}
			if(width.Equals(Double.NaN))
			{
				return;
			}
			if(height <= 50.0d)
			{
				return;
			}
			if(width <= 50.0d)
			{
				return;
			}

			Height = height * 0.5d;
			Width = width * 0.3d;

			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);

			_focusMgr.PerformLayout(height, width);
		}
		/// <summary>
		/// The shared routine dispatches the message to the helper and focus manager, and only then
		/// is the message passed on to ConsumeAction.
		/// </summary>
		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
			UIDialog.ConsumeAction(actionReqMsg);
		}
		private UIDialogManager _manager = null;
		public UIDialogManager Manager
		{
			get { return _manager; }
			private set { _manager = value; }
		}
		#endregion

		#region Public Access Routines
		public UIDFocusManager FocusMgr { get { return _focusMgr; } }
		public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
		public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
		#endregion

		#region Private Data Members
		private UIDFocusManager _focusMgr = new UIDFocusManager();
		private ObservableCollection<string> _options = new ObservableCollection<string>();

		private UIDETextList<string> _list = new UIDETextList<string>();

		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Video/SeriesSort");
		public LogLevel _logFilter = LogLevel.Warning;
		#endregion

		#region Construction
		/// <summary>
		/// Construct us with what we need.
		/// </summary>
		/// <param name="manager">Our manager</param>
		public UIDVSeriesSort(UIDialogManager manager, string sortField)
		{
			InitializeComponent();

			_helper = new UIDialogHelper(this);

			if(manager == null)
			{
				throw new ArgumentNullException("manager");
			}

			Manager = manager;

			// The position of each label is its index. SelectedSort, the preselection below and
			// DisplayDescription all rely on this order, so inserting a label shifts every
			// mapping.
			_options.Add("Alphabetical");
			_options.Add("Date Imported");
			_options.Add("Updated");
			_options.Add("Expires");
			_options.Add("Length");
			_options.Add("Rating");
			_options.Add("Released");
			_options.Add("Last Played");
			_list.List = new UIListTextFrameworkElement<string>(_options);
			
			_list.RowCount = 7;
			_list.SetValue(Grid.ColumnProperty, 1);
			_list.SetValue(Grid.RowProperty, 3);
			// Each kind closes with its own direction and retain-selection flags; for example,
			// Expires gives ("Expires", ascending, not retained). Row 0, or any unmapped index,
			// closes with an empty field, ascending, retained.
			_list.OnClick += delegate()
				{
					switch(SelectedSort())
					{
					case SortKind.Created:
						Helper.Close(true, new UIDVSeriesSort.Result("Created", false, false));
						break;
					case SortKind.Edited:
						Helper.Close(true, new UIDVSeriesSort.Result("Edited", false, false));
						break;
					case SortKind.Expires:
						Helper.Close(true, new UIDVSeriesSort.Result("Expires", true, false));
						break;
					case SortKind.RunningTime:
						Helper.Close(true, new UIDVSeriesSort.Result("RunningTime", true, true));
						break;
					case SortKind.AudienceRating:
						Helper.Close(true, new UIDVSeriesSort.Result("AudienceRating", false, true));
						break;
					case SortKind.ReleaseDate:
						Helper.Close(true, new UIDVSeriesSort.Result("ReleaseDate", true, true));
						break;
					case SortKind.LastPlayedOn:
						Helper.Close(true, new UIDVSeriesSort.Result("LastPlayedOn", false, false));
						break;

					default:
						Helper.Close(true, new UIDVSeriesSort.Result("", true, true));
						break;
					}
				};
			// Keeps the description text in step with every change of row.
			_list.OnIndexChanged += delegate(int index)
				{
					DisplayDescription();
				};
			Host.Children.Add(_list);
			FocusMgr.Add(_list);

			// Matching ignores case and uses the same strings the click handler puts in Result, so
			// passing back a previous SortField reselects its row. An empty or unrecognised field
			// leaves the list at its initial index.
			if(!string.IsNullOrEmpty(sortField))
			{
				if(sortField.Equals("Created", StringComparison.OrdinalIgnoreCase))
				{
					_list.SelectedIndex = 1;
				}
				if(sortField.Equals("Edited", StringComparison.OrdinalIgnoreCase))
				{
					_list.SelectedIndex = 2;
				}
				if(sortField.Equals("Expires", StringComparison.OrdinalIgnoreCase))
				{
					_list.SelectedIndex = 3;
				}
				if(sortField.Equals("RunningTime", StringComparison.OrdinalIgnoreCase))
				{
					_list.SelectedIndex = 4;
				}
				if(sortField.Equals("AudienceRating", StringComparison.OrdinalIgnoreCase))
				{
					_list.SelectedIndex = 5;
				}
				if(sortField.Equals("ReleaseDate", StringComparison.OrdinalIgnoreCase))
				{
					_list.SelectedIndex = 6;
				}
				if(sortField.Equals("LastPlayedOn", StringComparison.OrdinalIgnoreCase))
				{
					_list.SelectedIndex = 7;
				}
			}
			// This explicit call makes the description match the starting row whether or not
			// setting SelectedIndex above raised OnIndexChanged.
			DisplayDescription();

			FocusMgr.Set(_list);

			Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
		}
		/// <summary>
		/// Reads the index from the inner List element. Index 0, or anything outside 1 to 7, yields
		/// None.
		/// </summary>
		SortKind SelectedSort()
		{
			switch(_list.List.SelectedIndex)
			{
			case 1:
				return SortKind.Created;
			case 2:
				return SortKind.Edited;
			case 3:
				return SortKind.Expires;
			case 4:
				return SortKind.RunningTime;
			case 5:
				return SortKind.AudienceRating;
			case 6:
				return SortKind.ReleaseDate;
			case 7:
				return SortKind.LastPlayedOn;
			}
		
			return SortKind.None;
		}
		/// <summary>
		/// Row 0 and every unmapped index fall into the default text, which matches the
		/// alphabetical choice.
		/// </summary>
		void DisplayDescription()
		{
			switch(SelectedSort())
			{
			case SortKind.Created:
				txtbDescription.Text = "Most recently imported first";
				break;
			case SortKind.Edited:
				txtbDescription.Text = "Most recently edited first";
				break;
			case SortKind.Expires:
				txtbDescription.Text = "The next to expire";
				break;
			case SortKind.RunningTime:
				txtbDescription.Text = "Shortest running time first";
				break;
			case SortKind.AudienceRating:
				txtbDescription.Text = "Friendliest audience rating first";
				break;
			case SortKind.ReleaseDate:
				txtbDescription.Text = "Oldest (release date) first";
				break;
			case SortKind.LastPlayedOn:
				txtbDescription.Text = "Most recently played first";
				break;
			default:
				txtbDescription.Text = "Ascending (by title)";
				break;
			}
		}
		#endregion

		#region Logging
		/// <summary>
		/// Messages whose level is ordered below _logFilter are dropped before a LogMessage is
		/// built. Accepted messages go to the anonymous Logger instance, tagged with this dialog's
		/// source.
		/// </summary>
		protected void Log(string message, LogLevel level = LogLevel.Normal)
		{
			if(level < _logFilter)
			{
				return;
			}

			Logger.GetInstance(Logger.kAnonymousInstance).Log(new LogMessage(_logSource, message, level));
		}
		#endregion
	}
}
