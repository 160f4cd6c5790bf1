/*
 * Provides a dialog for entering the IP address of a Plex media server. An IP text field and an
 * Apply button are built in code, placed in the XAML Host grid and linked for focus navigation.
 * Each change to the text runs VerifySettings, which updates an indicator icon and enables the
 * Apply button only when IPAddressTool accepts the text. Apply validates the text again, stores
 * the parsed address in the core config and closes the dialog; an invalid address instead shows a
 * warning overlay and keeps the dialog open. Enter on the text field opens a numeric on-screen
 * keyboard that uses the field's IP filters.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Alvotor.Logging;
using Alvotor.Sockets.IP;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.PlexMC
{
	/// <summary>
	/// Interaction logic for UIDSetupPlexMC.xaml
	/// </summary>
	public partial class UIDSetupPlexMC : UserControl, IUIDialog, IActionPerformer
	{
		/// <summary>
		/// Created in the constructor; the Helper property hands it to UIDialog.PerformAction, and
		/// the Apply handler uses it to close the dialog after a valid address is saved.
		/// </summary>
		private UIDialogHelper 		 _helper 		 = null;
		private UIDialogManager 	 _manager 		 = null;

		private UIDFocusManager		 _focusMgr 		 = new UIDFocusManager();
		
		/// <summary>
		/// Both elements exist from field initialization, so the text field can list _buttonApply
		/// as a peer, and VerifySettings can touch it, before the button is configured.
		/// </summary>
		private UIDETextEdit		 _txtIPAddress	 = new UIDETextEdit();
		private UIDEButton			 _buttonApply	 = new UIDEButton();

		private LogMessageSource	 _logSource		 = new LogMessageSource("AMS/Landarex", "Setup/PlexMC");
		public LogLevel				 _logFilter		 = LogLevel.Notice;


		public UIDSetupPlexMC(UIDialogManager manager)
		{
			// InitializeComponent must run first, because _border, Host, _imgIPAddress and
			// _txtbDescription used below come from the XAML.
			this.InitializeComponent();

			this._helper = new UIDialogHelper(this);

			if (manager == null)
				throw new ArgumentNullException("manager");
			
			this.Manager = manager;
			
			#region Create Actions

			this._txtIPAddress.Name 				= "txtIPAddress";
			ConfigureIPAddressTextBox(this._txtIPAddress, 3, 3, "");
			ConfigurePeers(this._txtIPAddress, null, this._buttonApply, null, null, this._buttonApply, this._buttonApply);
			ConfigureFocus(this._txtIPAddress, "Set the IP address");

			// A missing configured address becomes empty text rather than a ToString call on null.
			if (this.Manager.Core.Config.PlexMediaServerAddress == null)
				this._txtIPAddress.Text = "";
			else
				this._txtIPAddress.Text = this.Manager.Core.Config.PlexMediaServerAddress.ToString();


			this._buttonApply.Name					= "btnApply";
			this._buttonApply.Mode					= UIDEButton.ButtonMode.ImageWithLabelEast;
			ConfigureButton(_buttonApply, 1, 5, "Apply Now", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), 
															 ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
			// The button starts at column 1 and spans five columns, so HorizontalAlignment.Center
			// centres it across that wider area.
			this._buttonApply.SetValue(Grid.ColumnSpanProperty, 5);
			this._buttonApply.HorizontalAlignment = HorizontalAlignment.Center;
			
			ConfigurePeers(this._buttonApply, this._txtIPAddress, null, null, null, this._txtIPAddress, this._txtIPAddress);
			ConfigureFocus(this._buttonApply, "Apply settings");
			
			this._buttonApply.OnClick += new UIDEButton.ClickDelegate(
				delegate()
				{
					IPAddress addr = null;
					// The text is validated again here rather than relying on the button's enabled
					// state; only the address produced by IsValid is written to the config.
					if (IPAddressTool.IsValid(this._txtIPAddress.Text, out addr) == true)
					{
						this.Manager.Core.Config.PlexMediaServerAddress = addr;
						this.Helper.Close(true, null);
					}
					else
						{
						// On failure the dialog stays open, so the user can correct the address.
						this.Manager.Core.OverlayManager.Show_Warning("IP Address not valid");
					}
				}
				);

			#endregion

			// Sets the indicator and Apply state for the initial text, whether or not setting Text
			// above already raised OnTextChanged.
			VerifySettings();
			this.FocusMgr.Set(this._txtIPAddress);

			this.Manager.Core.SkinManager.ApplyBackground(this._border, UISkinStyle.Dialog);
		}

		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
		{
			if (button == null)
				return;

			button.Configure(column, row, label, enabledUri, disabledUri, null);
			button.RegisterName(button.Name, this);
			this.Host.Children.Add(button);
			this.FocusMgr.Add(button);
		}

		private void ConfigureIPAddressTextBox(UIDETextEdit textbox, int column, int row, string text)
		{
			if (textbox == null)
				return;

			textbox.Configure(column, row, text);
			// The IP filters are set here, and PerformAction later copies them onto the numeric
			// keyboard, so both entry paths restrict input in the same way.
			textbox.FilterAction = UIDETextEditFilterIPAddress.ProcessAction;
			textbox.FilterKeypress = UIDETextEditFilterIPAddress.ProcessKeypress;
			textbox.RegisterName(textbox.Name, this);
			// Each text change re-runs VerifySettings, so the indicator icon and the Apply
			// button's enabled state follow the current text.
			textbox.OnTextChanged += new UIDETextEdit.TextChangedDelegate(
				delegate(UIDETextEdit sender, string textchanged)
				{
					VerifySettings();
				}
				);
			this.Host.Children.Add(textbox);
			this.FocusMgr.Add(textbox);
			
		}

		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			if (button == null)
				return;

			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}

		private void ConfigureFocus(IUIDEFocusable focusable, string message)
		{
			if (focusable == null)
				return;

			focusable.FocusHelper.OnFocusGained += new UIDEFocusHelper.FocusGainedDelegate(
				delegate(IUIDEFocusable sender)
				{
					this._txtbDescription.Text = message;
				}
				);
			focusable.FocusHelper.OnFocusLost += new UIDEFocusHelper.FocusLostDelegate(
				delegate(IUIDEFocusable sender)
				{
				}
				);
		}

		/// <summary>
		/// imagePlayer is the validity result from IsValid and controls only the Apply button; the
		/// indicator icon is chosen separately from whether addr came back null.
		/// </summary>
		private void VerifySettings()
		{
			bool imagePlayer	= true;

			IPAddress addr = null;
			if (IPAddressTool.IsValid(this._txtIPAddress.Text, out addr) == false)
				imagePlayer = false;

			IndicateSetting(addr, this._imgIPAddress);
			
			this._buttonApply.FocusHelper.Enabled	= imagePlayer;
		}

		/// <summary>
		/// A null address shows the failure icon and any other address shows the apply icon; the
		/// choice depends only on null, not on the validity result.
		/// </summary>
		private void IndicateSetting(IPAddress address, Image image)
		{
			if (address == null)
				image.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_AGT_ACTION_FAIL));
			else
				image.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_APPLY));
		}


		public UIDialogHelper Helper
		{
			get { return this._helper; }
		}

		/// <summary>
		/// NaN sizes and sizes of 50 or less are skipped. For example, height 800 and width 1000
		/// give a dialog of 320 by 500, which is wider than the nice-name dialog, a corner radius
		/// of 20 and a border thickness of 8.
		/// </summary>
		public void PerformLayout(double height, double width)
		{
			if (height.Equals(Double.NaN))
				return;
			if (width.Equals(Double.NaN))
				return;

			if (height <= 50)
				return;
			if (width <= 50)
				return;

			this.Height = height * 0.4;
			this.Width	= width * 0.5;

			this._border.CornerRadius = new CornerRadius(height / 40);
			this._border.BorderThickness = new Thickness(height / 100);
				
			this._focusMgr.PerformLayout(height, width);
		}

		/// <summary>
		/// The shared UIDialog.PerformAction runs first; an unhandled Enter press with direction
		/// Down on the IP text field opens the numeric keyboard, and ConsumeAction runs on every
		/// path.
		/// </summary>
		public void PerformAction(Control.ActionRequestMessage actionReqMsg)
		{
			UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
			
			if (actionReqMsg.Handled == false)
			{
				if (actionReqMsg.Action == PlayerAction.Enter)
				{
					if (actionReqMsg.Direction == PlayerActionDirection.Down)
					{
						if (this.FocusMgr.Focused is UIDETextEdit)
						{
							UIDETextEdit edit = (this.FocusMgr.Focused as UIDETextEdit);
							if (edit != null)
							{
                                UIDKeyboardNumber keyboard = (UIDKeyboardNumber) this.Manager.Open_Keyboard_Number("Enter the dotted decimal IP address", edit.Text);
								// The keyboard takes over the field's tab, password and IP filter
								// settings, so it accepts the same characters as the field.
								keyboard.InputField.WantTabs		= edit.WantTabs;
								keyboard.InputField.PasswordChar	= edit.PasswordChar;
								keyboard.InputField.FilterAction	= edit.FilterAction;
								keyboard.InputField.FilterKeypress	= edit.FilterKeypress;
								keyboard.InputField.Text			= edit.Text;

								keyboard.Helper.OnClosed += new ClosedDelegate(
									delegate(IUIDialog sender, bool success, object data)
									{
										// Only a successful close carrying a string replaces the
										// field's text; any other close leaves the current address
										// unchanged.
										if (success == true)
											if (data is string)
												edit.Text = (data as string);
									}
									);
							}
						}
					}
				}
			}
			UIDialog.ConsumeAction(actionReqMsg);
		}

		#region IActorPerformer
		#region Implementation

		public UIDialogManager Manager
		{
			get { return this._manager; }
			private set { this._manager = value; }
		}

		public UIDFocusManager FocusMgr
		{
			get { return this._focusMgr; }
		}
		#endregion
		#endregion

		#region Logging
			
		public LogMessageSource LogSource
		{
			get { return _logSource; }
			set { _logSource = value; }
		}
			
		public LogLevel LogFilter
		{
			get { return _logFilter; }
			set { _logFilter = value; }
		}
			
		/// <summary>
		/// Messages whose level compares below _logFilter are dropped; the rest go to the shared
		/// Logger under the Setup/PlexMC source.
		/// </summary>
		protected void Log	(string message, LogLevel level = LogLevel.Informational)
		{
			if (level < this._logFilter) 
				return;
			Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
		}

		#endregion
	}
}
