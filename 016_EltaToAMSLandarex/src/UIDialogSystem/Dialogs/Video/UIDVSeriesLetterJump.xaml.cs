/*
 * Lets the user pick "#" or a letter A–Z from a text list and closes with a matching key action,
 * so a series list can jump to that letter. The constructor fills _options, wraps it in the list,
 * wires the item-change and click handlers, preselects an entry from currentLetter, and gives the
 * list focus. The list index is a shared contract: 0 is "#" and 1–26 are A–Z. The preselection
 * chain, PerformAction and the option order all rely on these numbers, and the click handler and
 * DisplayDescription read the selected text back through the same index. Typed letters only move
 * the selection; a click closes the dialog through the helper with true and the action message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel; // ObservableCollection
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

using Alvotor.Logging;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
	/// <summary>
	/// Presents a list box with letter entries for jumping around a series list.
	/// </summary>
	public partial class UIDVSeriesLetterJump : UserControl, IUIDialog
	{
	//=================================================================================
	// METHODS
	//=================================================================================

		#region Methods (4)

		// Public Methods (3) 

		public UIDVSeriesLetterJump(UIDialogManager manager, string currentLetter)
		{
			// Loads the markup, which supplies Host, _border and txtbDescription used below.
			this.InitializeComponent();

			_helper = new UIDialogHelper(this);

			if (manager == null) throw new ArgumentNullException("manager");

			this.Manager = manager;

			//
			// Config list box.
			//
			_options.Add("#");
			// The order of these calls fixes the indices: "#" added just above is 0, A is 1 and so
			// on up to Z at 26. The hard-coded numbers in the preselection chain and in
			// PerformAction depend on this, so inserting or reordering entries means updating them
			// too.
			_options.Add("A"); _options.Add("B"); _options.Add("C"); _options.Add("D");
			_options.Add("E"); _options.Add("F"); _options.Add("G"); _options.Add("H");
			_options.Add("I"); _options.Add("J"); _options.Add("K"); _options.Add("L");
			_options.Add("M"); _options.Add("N"); _options.Add("O"); _options.Add("P");
			_options.Add("Q"); _options.Add("R"); _options.Add("S"); _options.Add("T");
			_options.Add("U"); _options.Add("V"); _options.Add("W"); _options.Add("X");
			_options.Add("Y"); _options.Add("Z");

			// The list shows the 27 entries of _options, with only seven rows visible at a time.
			_list.List = new UIListTextFrameworkElement<string>(_options);
			_list.RowCount = 7;     // Max items to display.
			// Attached grid position within Host: column 1, row 3.
			_list.SetValue(Grid.ColumnProperty, 1);
			_list.SetValue(Grid.RowProperty, 3);

			// Keeps the description line in step with the highlighted entry whenever the list
			// reports an item change.
			_list.OnItemChanged += delegate(string item)
			{
				DisplayDescription();
			};

			_list.OnClick += delegate
			{
				try
				{
					// Reads the selected string rather than the index, so the key mapping follows
					// the text. If the index is out of range, the lookup throws, the catch below
					// swallows the exception, and the dialog stays open.
					string key = _list.List.Items[_list.List.SelectedIndex];
					ActionRequestMessage arm = null;
					switch (key) 
					{
						// "#" maps to the 0 digit key; each letter maps to the Key of the same
						// name. Every message is built with the true flag and a UserInterface
						// source.
						case "#": 
							arm = new ActionRequestMessage(Key.D0, true, PlayerActionSource.UserInterface); 
							break;
						case "A": 
							arm = new ActionRequestMessage(Key.A, true, PlayerActionSource.UserInterface); 
							break;
						case "B": 
							arm = new ActionRequestMessage(Key.B, true, PlayerActionSource.UserInterface); 
							break;
						case "C": 
							arm = new ActionRequestMessage(Key.C, true, PlayerActionSource.UserInterface); 
							break;
						case "D": 
							arm = new ActionRequestMessage(Key.D, true, PlayerActionSource.UserInterface); 
							break;
						case "E": 
							arm = new ActionRequestMessage(Key.E, true, PlayerActionSource.UserInterface); 
							break;
						case "F": 
							arm = new ActionRequestMessage(Key.F, true, PlayerActionSource.UserInterface); 
							break;
						case "G": 
							arm = new ActionRequestMessage(Key.G, true, PlayerActionSource.UserInterface); 
							break;
						case "H": 
							arm = new ActionRequestMessage(Key.H, true, PlayerActionSource.UserInterface); 
							break;
						case "I": 
							arm = new ActionRequestMessage(Key.I, true, PlayerActionSource.UserInterface); 
							break;
						case "J": 
							arm = new ActionRequestMessage(Key.J, true, PlayerActionSource.UserInterface); 
							break;
						case "K": 
							arm = new ActionRequestMessage(Key.K, true, PlayerActionSource.UserInterface); 
							break;
						case "L": 
							arm = new ActionRequestMessage(Key.L, true, PlayerActionSource.UserInterface); 
							break;
						case "M": 
							arm = new ActionRequestMessage(Key.M, true, PlayerActionSource.UserInterface); 
							break;
						case "N": 
							arm = new ActionRequestMessage(Key.N, true, PlayerActionSource.UserInterface); 
							break;
						case "O": 
							arm = new ActionRequestMessage(Key.O, true, PlayerActionSource.UserInterface); 
							break;
						case "P": 
							arm = new ActionRequestMessage(Key.P, true, PlayerActionSource.UserInterface); 
							break;
						case "Q": 
							arm = new ActionRequestMessage(Key.Q, true, PlayerActionSource.UserInterface); 
							break;
						case "R": 
							arm = new ActionRequestMessage(Key.R, true, PlayerActionSource.UserInterface); 
							break;
						case "S": 
							arm = new ActionRequestMessage(Key.S, true, PlayerActionSource.UserInterface); 
							break;
						case "T": 
							arm = new ActionRequestMessage(Key.T, true, PlayerActionSource.UserInterface); 
							break;
						case "U": 
							arm = new ActionRequestMessage(Key.U, true, PlayerActionSource.UserInterface); 
							break;
						case "V": 
							arm = new ActionRequestMessage(Key.V, true, PlayerActionSource.UserInterface); 
							break;
						case "W": 
							arm = new ActionRequestMessage(Key.W, true, PlayerActionSource.UserInterface); 
							break;
						case "X": 
							arm = new ActionRequestMessage(Key.X, true, PlayerActionSource.UserInterface); 
							break;
						case "Y": 
							arm = new ActionRequestMessage(Key.Y, true, PlayerActionSource.UserInterface); 
							break;
						case "Z": 
							arm = new ActionRequestMessage(Key.Z, true, PlayerActionSource.UserInterface); 
							break;
					}

					// arm stays null only for a string not covered by the switch, in which case
					// the click does nothing. Otherwise the helper closes the dialog with true and
					// hands on the built message.
					if (arm != null)
						this.Helper.Close(true, arm);
				}
				catch { /* eat */ }
			};

			// The list is the dialog's only focusable element.
			Host.Children.Add(_list);
			this.FocusMgr.Add(_list); 

			//
			// Configure input to start with the currently selected letter.
			//
			if (!String.IsNullOrEmpty(currentLetter))
			{
				// Only the first character counts, and case is ignored. For example, "matrix"
				// selects 13 (M) and "apple" selects 1 (A). A null or empty currentLetter skips
				// this block, and the list keeps its own default selection.
				_list.SelectedIndex = 26;   // Z
				if (currentLetter.StartsWith("Y", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 25;
				else if (currentLetter.StartsWith("X", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 24;
				else if (currentLetter.StartsWith("W", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 23;
				else if (currentLetter.StartsWith("V", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 22;
				else if (currentLetter.StartsWith("U", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 21;
				else if (currentLetter.StartsWith("T", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 20;
				else if (currentLetter.StartsWith("S", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 19;
				else if (currentLetter.StartsWith("R", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 18;
				else if (currentLetter.StartsWith("Q", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 17;
				else if (currentLetter.StartsWith("P", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 16;
				else if (currentLetter.StartsWith("O", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 15;
				else if (currentLetter.StartsWith("N", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 14;
				else if (currentLetter.StartsWith("M", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 13;
				else if (currentLetter.StartsWith("L", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 12;
				else if (currentLetter.StartsWith("K", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 11;
				else if (currentLetter.StartsWith("J", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 10;
				else if (currentLetter.StartsWith("I", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 9;
				else if (currentLetter.StartsWith("H", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 8;
				else if (currentLetter.StartsWith("G", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 7;
				else if (currentLetter.StartsWith("F", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 6;
				else if (currentLetter.StartsWith("E", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 5;
				else if (currentLetter.StartsWith("D", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 4;
				else if (currentLetter.StartsWith("C", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 3;
				else if (currentLetter.StartsWith("B", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 2;
				else if (currentLetter.StartsWith("A", StringComparison.OrdinalIgnoreCase))
					_list.SelectedIndex = 1;
				else 
					_list.SelectedIndex = 0;
			}

			// Called once directly so the text matches the preselected entry before any change
			// event fires.
			DisplayDescription();

			// Focus starts on the list, so navigation and clicks go to it.
			this.FocusMgr.Set(_list);

			this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
		}

		/// <summary>
		/// Skips layout for NaN sizes and for any dimension of 50 or less.
		/// </summary>
		public void PerformLayout(double height, double width)
		{
			if (height.Equals(double.NaN)) return;
			if (width.Equals(double.NaN)) return;
			if (height <= 50) return;
			if (width <= 50) return;

			// Taller than wide relative to the area. For example, height 800 and width 1000 give a
			// 400×400 dialog, a corner radius of 20 and a border of 8.
			this.Height = height * 0.5;
			this.Width = width * 0.4;
			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);
			_focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			// Shared dialog handling runs before the letter-key check below.
			UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);

			//
			// Check for keyboard input first.
			//
			if (actionReqMsg.Direction == PlayerActionDirection.Down && actionReqMsg.Action == PlayerAction.KeyPress)
			{
				// On a key-down press, letters set index 1–26 directly. Typing Q, for example,
				// selects 17 and only highlights it, because closing still needs a click. Any
				// other key, digits included, selects "#" at index 0.
				switch(actionReqMsg.Key)
				{
					case Key.A: _list.SelectedIndex = 1; break;
					case Key.B: _list.SelectedIndex = 2; break;
					case Key.C: _list.SelectedIndex = 3; break;
					case Key.D: _list.SelectedIndex = 4; break;
					case Key.E: _list.SelectedIndex = 5; break;
					case Key.F: _list.SelectedIndex = 6; break;
					case Key.G: _list.SelectedIndex = 7; break;
					case Key.H: _list.SelectedIndex = 8; break;
					case Key.I: _list.SelectedIndex = 9; break;
					case Key.J: _list.SelectedIndex = 10; break;
					case Key.K: _list.SelectedIndex = 11; break;
					case Key.L: _list.SelectedIndex = 12; break;
					case Key.M: _list.SelectedIndex = 13; break;
					case Key.N: _list.SelectedIndex = 14; break;
					case Key.O: _list.SelectedIndex = 15; break;
					case Key.P: _list.SelectedIndex = 16; break;
					case Key.Q: _list.SelectedIndex = 17; break;
					case Key.R: _list.SelectedIndex = 18; break;
					case Key.S: _list.SelectedIndex = 19; break;
					case Key.T: _list.SelectedIndex = 20; break;
					case Key.U: _list.SelectedIndex = 21; break;
					case Key.V: _list.SelectedIndex = 22; break;
					case Key.W: _list.SelectedIndex = 23; break;
					case Key.X: _list.SelectedIndex = 24; break;
					case Key.Y: _list.SelectedIndex = 25; break;
					case Key.Z: _list.SelectedIndex = 26; break;
					default: _list.SelectedIndex = 0; break;
				}
				// Set for every key-down press, not just for letters, before the message is
				// consumed.
				actionReqMsg.Handled = true;
			}

			UIDialog.ConsumeAction(actionReqMsg);
		}

		// Private Methods (1) 

		private void DisplayDescription()
		{
			try
			{
				// Builds the text from the selected entry. For example, index 3 gives "C" and "Go
				// to the first series starting with C". Any failure, such as an out-of-range
				// index, clears the text instead.
				string key = _list.List.Items[_list.List.SelectedIndex];
				if (key.Equals("#"))
					txtbDescription.Text = "Go to the first series.";
				else
					txtbDescription.Text = "Go to the first series starting with " + key;
			}
			catch { txtbDescription.Text = ""; }
		}

		#endregion Methods

	//=================================================================================
	// PROPERTIES
	//=================================================================================

		#region Properties (3)

		// Public Properties (3) 

		public UIDialogHelper Helper
		{
			get { return _helper; }
		}

		public UIDFocusManager FocusMgr
		{
			get { return _focusMgr; }
		}

		public UIDialogManager Manager
		{
			get { return _manager; }
			private set { _manager = value; }
		}

		#endregion Properties

	//=================================================================================
	// VARIABLES
	//=================================================================================

		#region Variables (7)

		// Private Variables (6) 

		private UIDialogHelper _helper;
		private UIDFocusManager _focusMgr = new UIDFocusManager();
		/// <summary>
		/// Its order defines the index contract described in the constructor.
		/// </summary>
		private ObservableCollection<string> _options = new ObservableCollection<string>();
		private UIDETextList<string> _list = new UIDETextList<string>();
		private UIDialogManager _manager;

		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Video/SeriesLetterJump");

		// Public Variables (1) 

		public LogLevel _logFilter = LogLevel.Info;

		#endregion Variables

	//=================================================================================
	// LOGGING
	//=================================================================================

		#region Logging (3)

		/// <summary>
		/// The log source for log messages generated by this object.
		/// </summary>
		public LogMessageSource LogSource
		{
			get { return _logSource; }
			set { _logSource = value; }
		}

		/// <summary>
		/// The filter for log messages generated by this object.
		/// </summary>
		public LogLevel LogFilter
		{
			get { return _logFilter; }
			set { _logFilter = value; }
		}

		protected void Log(string message, LogLevel level = LogLevel.Debug)
		{
			// Messages whose level is below _logFilter are dropped.
			if (level < _logFilter) return;
			Logger logger = Logger.GetInstance();
			logger.Log(new LogMessage(_logSource, message, level));
		}
		#endregion Logging
	}
}
