/*
 * Provides a dialog for entering a friendly name for the player. A text field and an Apply button
 * are built in code, placed in the XAML Host grid and registered with a focus manager that moves
 * between them. Each element gets peer links so that navigation moves from one to the other, and
 * gaining focus writes a hint into the description text. Pressing Enter on the text field opens a
 * full on-screen keyboard, and its result is copied back into the field on success. Apply sends
 * the text to the license agent service on the local machine and closes the dialog as successful.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.ClientTools.License;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Network
{
	/// <summary>
	/// Interaction logic for UIDSetupNetworkNiceName.xaml
	/// </summary>
	public partial class UIDSetupNetworkNiceName : UserControl, IUIDialog, IActionPerformer
	{
		/// <summary>
		/// Created in the constructor; the Helper property hands it to UIDialog.PerformAction, and
		/// the Apply handler uses it to close the dialog.
		/// </summary>
		private UIDialogHelper 		 _helper 		 = null;
		private UIDialogManager 	 _manager 		 = null;

		/// <summary>
		/// Holds the text field and button added by the Configure methods; the constructor's Set
		/// call gives the text field focus first, and PerformAction reads its Focused element.
		/// </summary>
		private UIDFocusManager		 _focusMgr 		 = new UIDFocusManager();
		
		/// <summary>
		/// Both elements are created at field initialization, so the constructor can name
		/// _buttonApply as a peer of the text field before the button itself is configured.
		/// </summary>
		private UIDETextEdit		 _txtNiceName	 = new UIDETextEdit();
		private UIDEButton			 _buttonApply	 = new UIDEButton();

		private LogMessageSource	 _logSource		 = new LogMessageSource("AMS/Landarex", "Setup/Network/NiceName");
		public LogLevel				 _logFilter		 = LogLevel.Notice;


		public UIDSetupNetworkNiceName(UIDialogManager manager, string niceName)
		{
			// InitializeComponent must run first, because _border, Host and _txtbDescription used
			// below come from the XAML.
			this.InitializeComponent();

			this._helper = new UIDialogHelper(this);

			if (manager == null)
				throw new ArgumentNullException("manager");
			
			this.Manager = manager;
			
			#region Create Actions

			this._txtNiceName.Name					= "btnNiceName";
			// PerformAction copies this keypress filter onto the on-screen keyboard, so typing
			// directly and typing on the keyboard go through the same filter.
			this._txtNiceName.FilterKeypress		= UIDETextEditFilterNiceName.ProcessKeypress;
			ConfigureTextBox(this._txtNiceName, 1, 3, niceName);
			// With only two focusable elements, south, previous and next all lead to the Apply
			// button; north, east and west are left null, so those moves have no target.
			ConfigurePeers(this._txtNiceName, null, this._buttonApply, null, null, this._buttonApply, this._buttonApply);
			ConfigureFocus(this._txtNiceName, "Specify a \"friendly\" name for the player");


			this._buttonApply.Name					= "btnApply";
			this._buttonApply.Mode					= UIDEButton.ButtonMode.ImageWithLabelEast;
			ConfigureButton(_buttonApply, 1, 5, "Apply", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), 
														 ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
															 
			this._buttonApply.HorizontalAlignment = HorizontalAlignment.Center;
			
			ConfigurePeers(this._buttonApply, this._txtNiceName, null, null, null, this._txtNiceName, this._txtNiceName);
			ConfigureFocus(this._buttonApply, "Apply \"Nice (Friendly) Name\" to this machine");
			
			this._buttonApply.OnClick += new UIDEButton.ClickDelegate(
				delegate()
				{
					// Connects to the license agent at the loopback address on the port from
					// NetworkConstants; the text is sent as it stands, and the dialog then closes
					// as successful with no result data.
					LicenseAgentAgent service = new LicenseAgentAgent(NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF, "127.0.0.1");
					service.SetNiceName(this._txtNiceName.Text);

					this.Helper.Close(true, null);
				}
				);

			#endregion

			this.FocusMgr.Set(this._txtNiceName);

			this.Manager.Core.SkinManager.ApplyBackground(this._border, UISkinStyle.Dialog);
		}

		/// <summary>
		/// Null elements are ignored. The element's Name is registered with this dialog, adding it
		/// to Host places it at the given grid column and row, and adding it to the focus manager
		/// makes it reachable by navigation.
		/// </summary>
		private void ConfigureTextBox(UIDETextEdit textbox, int column, int row, string text)
		{
			if (textbox == null)
				return;

			textbox.Configure(column, row, text);
			textbox.RegisterName(textbox.Name, this);
			this.Host.Children.Add(textbox);
			this.FocusMgr.Add(textbox);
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

		/// <summary>
		/// Each focus gain replaces the description with this element's message, so the description
		/// shows the hint of whichever element gained focus last.
		/// </summary>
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

		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			if (button == null)
				return;

			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}

		public UIDialogHelper Helper
		{
			get { return this._helper; }
		}

		/// <summary>
		/// NaN sizes and sizes of 50 or less are skipped entirely. For example, height 800 and
		/// width 1000 give a dialog of 320 by 400, a corner radius of 20 and a border thickness of
		/// 8; the focus manager receives the full, unscaled size.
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
			this.Width	= width * 0.4;

			this._border.CornerRadius = new CornerRadius(height / 40);
			this._border.BorderThickness = new Thickness(height / 100);
				
			this._focusMgr.PerformLayout(height, width);
		}

		/// <summary>
		/// The shared UIDialog.PerformAction runs first. Only when it leaves the message unhandled,
		/// the action is Enter with direction Down, and the focused element is a text field does
		/// this dialog open a keyboard. ConsumeAction runs on every path.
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
                                UIDKeyboardFull keyboard = (UIDKeyboardFull)this.Manager.Open_Keyboard_Full("Enter a nice name for this player", edit.Text);
								// The keyboard's input field takes over the tab, password and
								// filter settings of the focused field, so it accepts the same
								// input as the field itself.
								keyboard.InputField.WantTabs		= edit.WantTabs;
								keyboard.InputField.PasswordChar	= edit.PasswordChar;
								keyboard.InputField.FilterAction	= edit.FilterAction;
								keyboard.InputField.FilterKeypress	= edit.FilterKeypress;
								keyboard.InputField.Text			= edit.Text;

								keyboard.Helper.OnClosed += new ClosedDelegate(
									delegate(IUIDialog sender, bool success, object data)
									{
										// Only a successful close carrying a string updates the
										// field; a cancel or non-string data leaves the old text
										// in place.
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
		/// Logger instance, tagged with this dialog's source.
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
