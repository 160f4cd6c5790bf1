/*
 * A two-button dialog that confirms whether to cancel a disc import. Continue closes it through
 * the helper with false, and Cancel closes it with true. The constructor builds both buttons with
 * ConfigureButton, ConfigurePeers and ConfigureFocus. Together these place each button on Host,
 * register it with the focus manager, link the two buttons to each other for navigation, and show
 * a description line when either one gains focus. PerformLayout sizes the dialog from the area it
 * is given, and PerformAction passes input to UIDialog together with this dialog's helper and
 * focus manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
	/// <summary>
	/// Confirms whether to cancel the current disc import.
	/// </summary>
	public partial class UIDVDiscCancel : UserControl, IUIDialog
	{	
	//=================================================================================
	// METHODS
	//=================================================================================

		#region Methods (6)
	
		// Constructors (1) 

		public UIDVDiscCancel(UIDialogManager manager)
		{
			// Loads the markup, which supplies Host, _border and txtbDescription used below.
			InitializeComponent();

			_helper = new UIDialogHelper(this);

			if (manager == null) throw new ArgumentNullException("manager");

			this.Manager = manager;

			//
			// Continue import button.
			//
			_btnContinueImport.Name = "btnContinueImport";
			// The name is set just above because ConfigureButton registers the button under
			// button.Name. Continue sits in column 1 and Cancel in column 3, both on row 3.
			ConfigureButton(_btnContinueImport, 1, 3, "Continue", null, null);
			// Peer order is north, south, east, west, prev, next. Cancel is east of Continue, and
			// both prev and next lead to it, so with two buttons either direction toggles between
			// them.
			ConfigurePeers(_btnContinueImport, null, null, _btnCancelImport, null, _btnCancelImport, _btnCancelImport);
			ConfigureFocus(_btnContinueImport, "Allow disc import to continue.");
			_btnContinueImport.OnClick += delegate()
			{
				// False is the "keep importing" result and true, below, is the "cancel" result.
				this.Helper.Close(false);
			};

			//
			// Cancel import button.
			//
			_btnCancelImport.Name = "btnCancelImport";
			ConfigureButton(_btnCancelImport, 3, 3, "Cancel", null, null);
			ConfigurePeers(_btnCancelImport, null, null, null, _btnContinueImport, _btnContinueImport, _btnContinueImport);
			ConfigureFocus(_btnCancelImport, "Cancel disc import now.");
			_btnCancelImport.OnClick += delegate()
			{
				this.Helper.Close(true);
			};


			// Initial focus goes to Continue, after both buttons are registered and their focus
			// handlers attached.
			this.FocusMgr.Set(_btnContinueImport);

			this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
		}

		// Public Methods (2) 

		public void PerformLayout(double height, double width)
		{
			// Skips layout for NaN sizes and for any dimension of 50 or less, leaving the previous
			// size in place.
			if (height.Equals(double.NaN)) return;
			if (width.Equals(double.NaN)) return;
			if (height <= 50) return;
			if (width <= 50) return;

			// Sizes come from the available area. For example, height 800 and width 1000 give a
			// 240×400 dialog, a corner radius of 20 and a border of 8.
			this.Height = height * 0.3;
			this.Width = width * 0.4;
			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);
			_focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			// Shared dialog handling runs first; the message is then consumed.
			UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);

			UIDialog.ConsumeAction(actionReqMsg);
		}

		// Private Methods (3) 

		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
		{
			if (button == null) return;
			button.Configure(column, row, label, enabledUri, disabledUri, null);
			button.Mode = UIDEButton.ButtonMode.LabelSouth;
			// Registers the name in this control's name scope, so each button needs a distinct
			// Name.
			button.RegisterName(button.Name, this);
			this.Host.Children.Add(button);
			// The focus manager only navigates among elements added here.
			this.FocusMgr.Add(button);
		}

		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			if (button == null) return;
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}

		private void ConfigureFocus(IUIDEFocusable focusable, string message)
		{
			if (focusable == null) return;
			// Writes this button's description into txtbDescription each time it gains focus.
			focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
			{
				txtbDescription.Text = message;
			};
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
		private UIDEButton _btnCancelImport = new UIDEButton();
		private UIDEButton _btnContinueImport = new UIDEButton();
		private UIDialogManager _manager;

		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Video/Import/Cancel");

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
