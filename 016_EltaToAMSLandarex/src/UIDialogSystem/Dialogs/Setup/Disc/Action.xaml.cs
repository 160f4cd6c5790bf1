/*
 * Setup dialog for the default action taken on a disc: three option buttons, None, Play and
 * Import, laid out on the XAML grid, each writing its choice to
 * Manager.Core.Config.DiscDefaultAction when checked. The constructor builds the buttons, links
 * their keyboard navigation and focus descriptions, then checks and focuses the button matching
 * the stored setting. Input requests go through PerformAction to the shared UIDialog handler, and
 * PerformLayout sizes the dialog from the space its host provides.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Alvotor.Logging;

using static EltaTo.AMS.Landarex.Core.Configuration;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;


using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc
{
	/// <summary>
	/// Name:		Action
	/// Status:		Active
	/// URI:		AMS/Landarex/UIDialogSystem/Dialogs
	/// </summary>
	public partial class UIDSetupDiscAction : UserControl, IUIDialog, IActionPerformer
	{
		#region Class Variables (Fields)
		private UIDialogHelper			_helper;
		private UIDialogManager			_manager;

		private UIDFocusManager			_focusMgr		= new UIDFocusManager();

		//Elements
		private UIDEOptionButton		_optPlay		= new UIDEOptionButton();
		/// <summary>
		/// The three buttons list one another as group members, so each group holds the other two.
		/// </summary>
		private UIDEOptionButton		_optNone		= new UIDEOptionButton();
		private UIDEOptionButton		_optImport		= new UIDEOptionButton();

		//Logging
		private LogMessageSource		_logSource		= new LogMessageSource("AMS/Landarex",
																				"Dialog/Setup/Disc/Action");
		/// <summary>
		/// Messages below this level are dropped by Log.
		/// </summary>
		public LogLevel					_logFilter		= LogLevel.Debug;
		#endregion Class Variables (Fields)

		#region Constructor(s) & Finalizer
		public UIDSetupDiscAction(UIDialogManager manager)
			: base()
		{
			//Init WPF components (via XAML)
			InitializeComponent();

			_helper = new UIDialogHelper(this);

			//Validate parameters (none optional, subclasses must handle defaults)
			if (manager == null) { throw new ArgumentNullException("manager"); }

			#region Initial State
			this.Manager		= manager;
			#endregion Initial State

			// Captured by the three state-change handlers below; while it is true they ignore
			// state changes, so building the buttons never writes the configuration.
			bool setup = true;

			#region Configure Elements

			//
			//NOTE:	see GRID in XAML for layout
			//

			//_optNone add
			_optNone.Name = "optNone";
			// Names must be set before ConfigureButton, which registers each button under its
			// Name.
			ConfigureButton(_optNone, 1, 3, "None");
			// Peers are north, south, east, west, previous, next: up and down stop at the first
			// and last rows, while previous and next wrap, so next from Import returns to None.
			ConfigurePeers(_optNone, null, _optPlay, null, null, _optImport, _optPlay);
			ConfigureFocus(_optNone, "Take no action");
			_optNone.GroupMembers.Add(_optPlay);
			_optNone.GroupMembers.Add(_optImport);
			_optNone.OnStateChange += (UIDEOptionButton sender, bool isChecked) =>
			{
				if (setup) { return; }
				if (isChecked) { this.Manager.Core.Config.DiscDefaultAction = DiscAction.None; }
			};

			//_optPlay add
			_optPlay.Name = "optPlay";
			ConfigureButton(_optPlay, 1, 5, "Play");
			ConfigurePeers(_optPlay, _optNone, _optImport, null, null, _optNone, _optImport);
			ConfigureFocus(_optPlay, "Play the disc");
			_optPlay.GroupMembers.Add(_optNone);
			_optPlay.GroupMembers.Add(_optImport);
			_optPlay.OnStateChange += (UIDEOptionButton sender, bool isChecked) =>
			{
				if (setup) { return; }
				if (isChecked) { this.Manager.Core.Config.DiscDefaultAction = DiscAction.Play; }
			};

			//_optImport add
			_optImport.Name = "optImport";
			ConfigureButton(_optImport, 1, 7, "Import");
			ConfigurePeers(_optImport, _optPlay, null, null, null, _optPlay, _optNone);
			ConfigureFocus(_optImport, "Import the disc");
			_optImport.GroupMembers.Add(_optNone);
			_optImport.GroupMembers.Add(_optPlay);
			_optImport.OnStateChange += (UIDEOptionButton sender, bool isChecked) =>
			{
				if (setup) { return; }
				if (isChecked) { this.Manager.Core.Config.DiscDefaultAction = DiscAction.Import; }
			};

			// Cleared before the stored setting is applied below, so state changes raised from
			// here on reach the handlers.
			setup = false;
			#endregion Configure Elements

			#region Post-Configuration Init

			#region State
			// A DiscDefaultAction outside these three values leaves every button unchecked, and
			// then none of the focus calls below runs.
			switch (this.Manager.Core.Config.DiscDefaultAction)
			{
				case DiscAction.None: _optNone.SetChecked(true); break;
				case DiscAction.Play: _optPlay.SetChecked(true); break;
				case DiscAction.Import: _optImport.SetChecked(true); break;
			}

			if (_optNone.Checked) { _focusMgr.Set(_optNone); }
			if (_optPlay.Checked)	{ _focusMgr.Set(_optPlay); }
			if (_optImport.Checked) { _focusMgr.Set(_optImport); }
			#endregion State

			#region Elements
			// _border and Host come from the XAML part of this class.
			this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
			#endregion Elements
			#endregion Post-Configuration Init
		}
		#endregion Constructor(s) & Finalizer

		#region Accessor Methods
		public UIDialogHelper Helper { get { return _helper; } }
		public UIDialogManager Manager { get { return _manager; } private set { _manager = value; } }
		public UIDFocusManager FocusMgr { get { return _focusMgr; } }
		public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
		public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
		#endregion Accessor Methods

		#region Mutator Methods

		#region Public		
		public void PerformLayout(double height, double width)
		{
			// Double.Equals treats NaN as equal to NaN, so these checks reject an unmeasured size.
			if (height.Equals(Double.NaN)) { return; }
			if (width.Equals(Double.NaN)) { return; }

			if (height <= 50) { return; }
			if (width <= 50) { return; }

			// Example: a 1000 by 1920 host gives a dialog 400 high and 384 wide, a corner radius
			// of 25 and a border 10 thick.
			this.Height = height * 0.4;
			this.Width = width * 0.2;

			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);

			// The focus manager gets the full host size, not the dialog's scaled size.
			_focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			// The request is consumed after the shared handler runs, whether or not it changed
			// anything.
			UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
			UIDialog.ConsumeAction(actionReqMsg);
		}
		#endregion Public

		#region Protected
		protected void Log(string message, LogLevel level = LogLevel.Trace)
		{
			if (level < _logFilter) { return; }
			Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
		}
		#endregion Protected

		#region Private
		/// <summary>
		/// Deploy's a button and adds it to the layout so it can
		/// be clicked by a user.
		/// </summary>
		/// <param name="button"></param>
		/// <param name="column"></param>
		/// <param name="row"></param>
		/// <param name="label"></param>
		private void ConfigureButton(UIDEOptionButton button, int column, int row, string label)
		{
			if (button == null) { return; }

			button.Configure(column, row, label);
			// Relies on button.Name already being set by the caller.
			button.RegisterName(button.Name, this);
			Host.Children.Add(button);
			// Buttons join the focus manager in the order they are configured.
			_focusMgr.Add(button);
		}

		private void ConfigurePeers(IUIDEFocusable button,
									IUIDEFocusable north, IUIDEFocusable south,
									IUIDEFocusable east, IUIDEFocusable west,
									IUIDEFocusable prev, IUIDEFocusable next)
		{
			if (button == null) { return; }
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}

		/// <summary>
		/// Configures what to display when an element on the dialog has focus
		/// </summary>
		/// <param name="focusable"></param>
		/// <param name="message"></param>
		private void ConfigureFocus(IUIDEFocusable focusable, string message)
		{
			if (focusable == null) { return; }

			// The message is captured per element, so each button shows its own description in
			// _txtbDescription when it gains focus.
			focusable.FocusHelper.OnFocusGained += (IUIDEFocusable sender) =>
			{
				_txtbDescription.Text = message;
			};
		}
		#endregion Private
		#endregion Mutator Methods
	}
}
