using System;
using System.Windows;
using System.Windows.Controls;

using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;

using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.Control;


using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc
{
	/// <summary>
	/// Interaction logic for UIDSetupDiscAnyDVDDownloadUrl.xaml
	/// </summary>
	public partial class UIDSetupDiscAnyDVDDownloadUrl : UserControl, IUIDialog
	{
		private UIDialogHelper _helper = null;
		/// <summary>
		/// A helper class for implementing the IUIDialog interface
		/// </summary>
		public UIDialogHelper Helper { get { return _helper; } }

		/// <summary>
		/// Reposition and resize child elements based on the new dimensions of the parent container
		/// </summary>
		/// <param name="height">The overall height of the dialog</param>
		/// <param name="width">The overall width of the dialog</param>
		public void PerformLayout(double height, double width)
		{
			// NaN fails every comparison, so these checks must come before the size tests, which
			// would otherwise let a NaN through.
			if (height.Equals(Double.NaN))
				return;
			if (width.Equals(Double.NaN))
				return;
			// Sizes of 50 or below are ignored, which leaves the last good layout in place, for
			// example while the host is still being measured.
			if(height <= 50)
				return;
			if(width <= 50)
				return;

			// Configure our dimensions (both vertical and horizontal)
			Height = height * 0.4;
			Width = width * 0.6;

			// Configure our borders
			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);

			// Configure our focus elements
			_focusMgr.PerformLayout(height, width);
		}
		/// <summary>
		/// Perform a specified action initiated either by an external IP client or an internal Control subsystem
		/// </summary>
		/// <param name="actionReqMsg">The requested action, along with its direction and handled state</param>
		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			// First up try our default behaviour for dialogs
			UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

			// Only a select press going down that the default dialog handling left unhandled opens
			// the keyboard, so the release of the same press or any navigation key never opens a
			// second keyboard.
			if ((!actionReqMsg.Handled) && (actionReqMsg.Action == PlayerAction.Enter) && (actionReqMsg.Direction == PlayerActionDirection.Down))
			{
				if (FocusMgr.Focused is UIDETextEdit)
				{
					var edit = FocusMgr.Focused as UIDETextEdit;
					if (edit != null)
					{
						// Create our dialog
						UIDKeyboardFull f = (UIDKeyboardFull)Manager.Open_Keyboard_Full("Enter the download URL for AnyDVD", edit.Text);

						// Import our format
						f.InputField.WantTabs = edit.WantTabs;
						// The keyboard copies the edit box's tab, password and filter settings, so
						// the same URL keypress filter applies while typing on the on-screen
						// keyboard.
						f.InputField.PasswordChar = edit.PasswordChar;
						f.InputField.FilterAction = edit.FilterAction;
						f.InputField.FilterKeypress = edit.FilterKeypress;

						// Display our current value within our keyboard
						f.InputField.Text = edit.Text;

						// Assign a callback for processing when the dialog is closed
						f.Helper.OnClosed += delegate(IUIDialog sender, Boolean success, Object data)
						{
							if ((success) && (data is String))
							{
								edit.Text = (String)data;
							}
						};
					}
				}
			}

			// Call our base consume logic with our final handled state
			UIDialog.ConsumeAction(actionReqMsg);
		}

		private EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager _manager;
		public EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager Manager
		{
			get { return _manager; }
			private set { _manager = value; }
		}
		private UIDFocusManager _focusMgr = new UIDFocusManager();
		public UIDFocusManager FocusMgr { get { return _focusMgr; } }


		// Our dialog elements
		private UIDETextEdit _txtDownloadUrl = new UIDETextEdit();
		private UIDEButton _btnApply = new UIDEButton();
		private UIDEButton _btnDefault = new UIDEButton();

		#region Instance
		public UIDSetupDiscAnyDVDDownloadUrl(EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager manager)
		{
			// Initialize our parent object
			InitializeComponent();

			// Initialize our helper
			_helper = new UIDialogHelper(this);

			// Assign our manager
			if (manager == null)
				throw new ArgumentNullException("manager");
			// Manager can only be set here, so every later use sees the manager given to the
			// constructor.
			Manager = manager;

			//
			// Current value
			//
			_txtDownloadUrl.Name = "btnNiceName";
			_txtDownloadUrl.FilterKeypress = UIDETextEditFilterUrl.ProcessKeypress;
			// The text box starts from the URL held in the configuration, not from the default
			// address.
			ConfigureTextBox(_txtDownloadUrl, 1, 3, Manager.Core.Config.AnyDvdDownloadUrl);
			// The span of 3 stretches the text box across both wide columns and the gap column
			// between them.
			_txtDownloadUrl.SetValue(Grid.ColumnSpanProperty, 3);
			// Peer order is north, south, east, west, previous, next. Down from the text box
			// reaches Apply, and previous and next cycle text box, Default, Apply, back to the
			// text box.
			ConfigurePeers(_txtDownloadUrl, null, _btnApply, null, null, _btnApply, _btnDefault);
			ConfigureFocus(_txtDownloadUrl, "Specify the Internet URL for the AnyDVD setup executable");

			//
			// Default button
			//
			_btnDefault.Name = "btnDefault";
			_btnDefault.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
			ConfigureButton(_btnDefault, 1, 5, "Default", ResourceTool.GetURI(IconIDs.ICON_256_AGT_RELOAD), ResourceTool.GetURI(IconIDs.ICON_256_AGT_RELOAD_DISABLED));
			_btnDefault.HorizontalAlignment = HorizontalAlignment.Center;
			ConfigurePeers(_btnDefault, _txtDownloadUrl, null, _btnApply, null, _txtDownloadUrl, _btnApply);
			ConfigureFocus(_btnDefault, "Restore the \"default\" URL for installation and updates of AnyDVD");
			_btnDefault.OnClick += delegate()
			{
				// Default only changes the text box; the configuration keeps its old value until
				// Apply is pressed.
				_txtDownloadUrl.Text = "http://www.redfox.bz/download/SetupAnyDVD.exe";
			};

			//
			// Apply button
			//
			_btnApply.Name = "btnApply";
			_btnApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
			ConfigureButton(_btnApply, 3, 5, "Apply", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
			_btnApply.HorizontalAlignment = HorizontalAlignment.Center;
			// Apply sits to the east of Default, so west from Apply returns to Default, matching
			// the east peer given to Default.
			ConfigurePeers(_btnApply, _txtDownloadUrl, null, null, _btnDefault, _btnDefault, _txtDownloadUrl);
			ConfigureFocus(_btnApply, "Apply the URL for installation and updates of AnyDVD");
			_btnApply.OnClick += delegate()
			{
				// First update our configuration
				Manager.Core.Config.AnyDvdDownloadUrl = _txtDownloadUrl.Text;

				// Close our dialog
				Helper.Close(true);
			};

			// Assign our subsytem
			FocusMgr.Set(_txtDownloadUrl);

			// Assign our background
			Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
		}

		#region Logging
		/// <summary>
		/// This source names the dialog's entries in the log files.
		/// </summary>
		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Disc/AnyDVD/DownlaodUrl");
		/// <summary>
		/// Get/Set the source info for this element, as it should show in the log files
		/// </summary>
		public LogMessageSource LogSource
		{
			get { return _logSource; }
			set { _logSource = value; }
		}
		/// <summary>
		/// Get/Sets the filter for which messages should be logged
		/// </summary>
		public LogLevel LogFilter
		{
			get { return _logFilter; }
			set { _logFilter = value; }
		}
		public LogLevel _logFilter = LogLevel.Notice;
		/// <summary>
		/// Log messages to the default output destinations
		/// </summary>
		/// <param name="message">The message to log</param>
		/// <param name="level">The severity of the message</param>
		protected void Log(String message, LogLevel level = LogLevel.Debug)
		{
			// First check our log filter
			if (level < _logFilter)
				return;

			// Queue our message - use the default logger, and not the passed one as we want to maintain the log filtering
			Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
		}
		#endregion

		#region Configuration Helpers
		/// <summary>
		/// Configure a TextBox as part of the setup for our dialog
		/// </summary>
		/// <param name="textbox">The textbox to configure</param>
		/// <param name="column">The column for this textbox</param>
		/// <param name="row">The row for this textbox</param>
		/// <param name="text">The text for this textbox</param>
		private void ConfigureTextBox(UIDETextEdit textbox, Int32 column, Int32 row, String text)
		{
			// Bail out if null
			if (textbox == null)
				return;

			// Configure our locations and register the names for the buttons
			textbox.Configure(column, row, text);

			// Register our new name
			textbox.RegisterName(textbox.Name, this);

			// Add our new box to our host grid
			Host.Children.Add(textbox);

			// Track the focus
			FocusMgr.Add(textbox);
		}
		/// <summary>
		/// Configure a button as part of the setup for our dialog
		/// </summary>
		/// <param name="button">The button to configure</param>
		/// <param name="column">The column for this button</param>
		/// <param name="row">The row for this button</param>
		/// <param name="label">The label for the button</param>
		/// <param name="enabledUri">The URI for our enabled image</param>
		/// <param name="disabledUri">The URI for our disabled image</param>
		private void ConfigureButton(UIDEButton button, Int32 column, Int32 row, String label, Uri enabledUri, Uri disabledUri)
		{
			// Bail out if null
			if (button == null)
				return;

			// Configure our locations and register the names for the buttons
			button.Configure(column, row, label, enabledUri, disabledUri, null);

			// Register our new name
			button.RegisterName(button.Name, this);

			// Add our new button to our host grid
			Host.Children.Add(button);

			// Track the focus
			FocusMgr.Add(button);
		}
		/// <summary>
		/// Helper for showing a description whenever the specified element gains the focus
		/// </summary>
		/// <param name="focusable">The element to configure</param>
		/// <param name="message">The description to show</param>
		private void ConfigureFocus(IUIDEFocusable focusable, String message)
		{
			// Bail out if null
			if (focusable == null)
				return;

			// Show our description when the focus is gained
			focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
			{
				// All focusable elements share the one description block, so the newest focus
				// always sets the text; losing focus leaves it unchanged.
				_txtbDescription.Text = message;
			};
			focusable.FocusHelper.OnFocusLost +=  delegate(IUIDEFocusable sender)
			{
			};
		}
		/// <summary>
		/// Helper for configuring the focus peers for the specified button
		/// </summary>
		/// <param name="button">The button to confgure</param>
		/// <param name="north">The button to the north</param>
		/// <param name="south">The button to the sooth</param>
		/// <param name="east">The button to the east</param>
		/// <param name="west">The button to the west</param>
		/// <param name="prev">The previous button</param>
		/// <param name="next">The next button</param>
		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			// Bail out if null
			if (button == null)
				return;

			// Configure our siblings
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}
		#endregion
		#endregion

	}
}
