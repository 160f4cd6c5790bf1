/*
 * Shows a two-button confirmation dialog and reports which button was chosen. The constructor
 * fills the title and instructions, builds OK and Cancel buttons into the Host grid, links them as
 * focus peers, and starts with focus on Cancel. OK closes the helper with success true and Cancel
 * with false. While a button has focus, its description text fills the description block. Input
 * enters through PerformAction, and PerformLayout sizes the dialog as a fraction of the area it is
 * given.
 */
using System.Windows;
using System.Windows.Controls;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Stock {
	public partial class UIDStockConfirmation : UserControl, IUIDialog, IActionPerformer {

		// DIALOG HELPER
		private UIDialogHelper _helper = null;
		public UIDialogHelper Helper 
			{ get { return _helper; } } 
		
		// LAYOUT
		private double _heightPercent = 0.5, _widthPercent = 0.5;
		public void PerformLayout(double height, double width) {
			// double.Equals treats NaN as equal to NaN, so these checks catch NaN where == would
			// not.
			if(height.Equals(double.NaN)) return;
			if(width.Equals(double.NaN)) return;
			// An area of 50 or less in either dimension is ignored, and the previous size stays.
			if(height <= 50) return;
			if(width <= 50) return;
			
			// RESIZE LAYOUT
			this.Height = height * _heightPercent;
			// For an 800 by 1200 area with the default 0.5 fractions, the dialog becomes 400 by
			// 600, with corner radius 20 and border 8, since both are taken from the full height.
			this.Width  = width  * _widthPercent;
			
			// SCALE RESIZABLE ELEMENTS
			_border.CornerRadius = new CornerRadius(height / 40.0);
			_border.BorderThickness = new Thickness(height / 100.0);
			// The focus manager gets the full area, not the dialog's own size.
			_focusMgr.PerformLayout(height, width);
		}
		
		// ACTION HANDLING
		public void PerformAction(ActionRequestMessage actionReqMsg) {
			UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
			// This runs after the shared handler, so any action still unhandled is marked handled
			// but failed, and this dialog swallows all input.
			UIDialog.ConsumeAction(actionReqMsg);
		}
		
		// CREATION
		private UIDFocusManager _focusMgr = new UIDFocusManager();
		public UIDFocusManager FocusMgr { get { return _focusMgr; } }
		
		private UIDEButton _btnOK = new UIDEButton();
		private UIDEButton _btnCancel = new UIDEButton();
		
		public UIDStockConfirmation(string title, string message, string okLabel, string okDescr, string cancelLabel, string cancelDescr, double heightPercent, double widthPercent) {
			InitializeComponent();
			
			// INSTANTIATE DIALOG HELPER
			_helper = new UIDialogHelper(this);
			
			// SET INSTANCE INITIALIZATION VARIABLES
			if(heightPercent>0 && heightPercent<1) _heightPercent = heightPercent;
			// As with the height above, only a fraction strictly between 0 and 1 replaces the 0.5
			// default, so 0 or 1.5 is ignored.
			if(widthPercent>0 && widthPercent<1) _widthPercent = widthPercent;
			_txtbTitle.Text = title;
			
			// BUTTON : OK
			_btnOK.Name = "btnOK";
			// Column 3 versus Cancel's column 1 places OK to the right of Cancel on row 5.
			ConfigureButton(
				_btnOK,
				3, 5,
				okLabel,
				ResourceTool.GetURI(IconIDs.ICON_256_APPLY),
				ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED)
			);
			// Peers are given as north, south, east, west, previous, next. OK has only Cancel to
			// its west and as previous and next, so horizontal or tab navigation toggles between
			// the two.
			ConfigurePeers(
				_btnOK,
				null,
				null,
				null,
				_btnCancel,
				_btnCancel,
				_btnCancel
			);
			ConfigureFocus(_btnOK, okDescr);
			_btnOK.OnClick += delegate { Helper.Close(true); };
			
			// BUTTON : CANCEL
			_btnCancel.Name = "btnCancel";
			ConfigureButton(
				_btnCancel,
				1, 5,
				cancelLabel,
				ResourceTool.GetURI(IconIDs.ICON_256_CANCEL),
				ResourceTool.GetURI(IconIDs.ICON_256_CANCEL_DISABLED)
			);
			// This mirrors OK: Cancel has OK to its east and as previous and next.
			ConfigurePeers(
				_btnCancel,
				null,
				null,
				_btnOK,
				null,
				_btnOK,
				_btnOK
			);
			ConfigureFocus(_btnCancel, cancelDescr);
			_btnCancel.OnClick += delegate { Helper.Close(false); };
			
			// INSTRUCTIONS
			_txtbInstructions.Text = message;
			
			// FOCUS
			FocusMgr.Set(_btnCancel);
		}

		/// <summary>
		/// The button's Name must be set before this call, because it is registered under that name
		/// in this control's name scope. The button is then added to both the Host grid and the
		/// focus manager, and a null button is skipped.
		/// </summary>
		private void ConfigureButton(UIDEButton button, int column, int row, string label, System.Uri enabledUri, System.Uri disabledUri) {
			if(button == null) return;
			button.Mode = UIDEButton.ButtonMode.LabelSouth;
			button.Configure(column, row, label, enabledUri, disabledUri, null);
			button.RegisterName(button.Name, this);
			Host.Children.Add(button);
			FocusMgr.Add(button);
		}
		
		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next) {
			if(button == null) return;
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}
		
		/// <summary>
		/// Each handler captures its own message, and every focus gain overwrites the description
		/// with it.
		/// </summary>
		private void ConfigureFocus(IUIDEFocusable focusable, string message) {
			if(focusable == null) return;
			focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender) {
				_txtbDescription.Text = message;
			};
		}
		
		private void Host_SizeChanged(object sender, SizeChangedEventArgs e) {
			// One twelfth of the host height is the base unit, so a 600-high host passes 50 to the
			// font size calculation.
			double buttonDimension = e.NewSize.Height / 12;
			// TEXT SCALING
			_txtbInstructions.FontSize = UITools.CalculateFontSize(buttonDimension, 1);
		}
		
		// ----------------------------------------------------------------------------------
		// LOGGING
		// ----------------------------------------------------------------------------------
		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Stock/Confirmation");
		public LogMessageSource LogSource {
			get { return _logSource; }
			set { _logSource = value; }
		}
		public LogLevel _logFilter = LogLevel.INFO;
		public LogLevel LogFilter {
			get { return _logFilter; }
			set { _logFilter = value; }
		}
		protected void Log(string message, LogLevel level = LogLevel.DEFAULT) {
			// Messages below the filter level, INFO by default, are dropped before reaching the
			// default logger.
			if(level < _logFilter) return;
			Logger loggerInstance = Logger.GetInstance(Logger.INSTANCE_DEFAULT);
			loggerInstance.Log(new LogMessage(_logSource, message, level));
		}
	}
}
