/*
 * Presents a setup dialog with three option buttons that pick the channel layout in
 * Manager.Core.Config.VideoEngine_AVCAudioPath.Channels: 2 for analog stereo, -6 for 5.1 and -8
 * for 7.1. The constructor builds each button, places it, links its focus neighbours, shows a
 * description when it gains focus and attaches a handler that writes its value and calls Touch. It
 * then checks and focuses the button for the stored value, with a local setup flag keeping those
 * first changes out of the configuration. PerformLayout sizes the dialog from the available area.
 */
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
	public partial class UIDSetupVideoAVC : UserControl, IUIDialog, IActionPerformer
	{
		#region Members

		// General
		private UIDialogHelper _helper;
	
		// Dialog
		public UIDialogHelper Helper { get { return _helper; } }
		#endregion // Members

		#region Methods (Dialog)

		/// <summary>
		/// Returns without changes when either size is NaN or 50 or less; double.Equals treats NaN
		/// as equal to NaN, so these checks catch it where == would not. Example: height 800 and
		/// width 1200 give a 320 by 360 dialog, corner radius 20 and border thickness 8.
		/// </summary>
		public void PerformLayout(double height, double width)
		{
			if (height.Equals(
				double.NaN))
			{
				return;
			}
			if (width.Equals(
				double.NaN))
			{
				return;
			}
			if (height <= 50)
			{
				return;
			}
			if (width <= 50)
			{
				return;
			}
			this.Height = 
				height * 0.4;
			this.Width = 
				width * 0.3;
			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);

			// The focus manager gets the full available size, not the dialog's reduced size.
			_focusMgr.PerformLayout(
				height, width);
		}

		public void PerformAction(
			ActionRequestMessage actionReqMsg)
		{
			// Input goes to the shared routine with this dialog's helper and focus manager, then
			// the message is passed to ConsumeAction.
			UIDialog.PerformAction(
				Helper, FocusMgr, actionReqMsg);
			UIDialog.ConsumeAction(
				actionReqMsg);
		}

		#endregion // Methods (Dialog)

		#region Properties

		public UIDialogManager Manager
		{
			get { return _manager; }
			private set { _manager = value; }
		}

		#endregion // Properties

		#region Accessors (Elements)

		public UIDFocusManager FocusMgr
		{
			get { return _focusMgr; }
		}

		#endregion // Accessors (Elements)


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
		/// Drops messages whose level ranks below _logFilter, which starts at Warning; the rest go
		/// to the default logger instance tagged with this dialog's source.
		/// </summary>
		protected void Log(string message, LogLevel level = LogLevel.Info)
		{
			if (level < _logFilter)
			{
				return;
			}
			Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(
				new LogMessage(_logSource, message, level, -1));
		}

		#endregion // Logging


		#region Members (Elements)

		private UIDFocusManager
			_focusMgr =
			new UIDFocusManager();

		private UIDialogManager _manager;

		private UIDEOptionButton
			_optChannels_Analog_2_0 =
			new UIDEOptionButton();

		private UIDEOptionButton
			_optChannels_Digital_5_1 =
			new UIDEOptionButton();

		private UIDEOptionButton
			_optChannels_Digital_7_1 =
			new UIDEOptionButton();

		private LogMessageSource
			_logSource =
			new LogMessageSource("AMS/Landarex", "Setup/Video/AVC");

		public LogLevel
			_logFilter =
			LogLevel.Warning;

		#endregion // Members (Elements)


		#region Constructors

		public UIDSetupVideoAVC(
			UIDialogManager manager)
		{
			InitializeComponent();
			
			// Initialize
			
			this._helper =
				new UIDialogHelper(this);
			
			// A null manager throws only after InitializeComponent and the helper have already
			// run.
			if (manager == null)
			{
				throw new ArgumentNullException("manager");
			}
			this.Manager = manager;

			// Captured by all three state handlers; while true they return early, so checking the
			// button for the stored value below neither writes it back nor calls Touch.
			bool setup = true;

			// Render stereo option

			_optChannels_Analog_2_0.Name =
				"optChannels_2_0";

			// Each button lists the other two as group members, so the three form one group.
			_optChannels_Analog_2_0.GroupMembers.Add(
				_optChannels_Digital_5_1);
			_optChannels_Analog_2_0.GroupMembers.Add(
				_optChannels_Digital_7_1);

			// Buttons sit in column 1 at rows 5, 7 and 9. Name must be set before this call
			// because ConfigureButton registers the button under it.
			ConfigureButton(
				_optChannels_Analog_2_0,
				
				1, 5, "Analog (Stereo)");

			// Arguments run north, south, east, west, previous, next. North and south stop at the
			// ends, while previous and next wrap: next from 7.1 returns to stereo and previous
			// from stereo goes to 7.1.
			ConfigurePeers(
				_optChannels_Analog_2_0,
				null,       // N
				_optChannels_Digital_5_1, // S
				null,       // E
				null,       // W
				_optChannels_Digital_7_1, // P
				_optChannels_Digital_5_1); // N

			ConfigureFocus(
				_optChannels_Analog_2_0,
				"Analog (Stereo) mixdown via selected output");

			Host.Children.Add(
				_optChannels_Analog_2_0);

			_optChannels_Analog_2_0.OnStateChange +=
				(sender, isChecked) =>
			{
				if (setup)
				{
					return;
				}
				// Stereo is stored as 2, while the digital options use -6 and -8, which the switch
				// below maps back to buttons.
				Manager.Core.Config
					.VideoEngine_AVCAudioPath.Channels =
						2;
			
				Manager.Core.Config.Touch();
			};

			// Render 5.1 option

			_optChannels_Digital_5_1.Name =
				"optChannels_5_1";

			_optChannels_Digital_5_1.GroupMembers.Add(
				_optChannels_Analog_2_0);
			_optChannels_Digital_5_1.GroupMembers.Add(
				_optChannels_Digital_7_1);

			ConfigureButton(
				_optChannels_Digital_5_1,
			
				1, 7, "Digital (5.1)");

			ConfigurePeers(
				_optChannels_Digital_5_1,
				_optChannels_Analog_2_0, // N
				_optChannels_Digital_7_1, // S
				null,       // E
				null,       // W
				_optChannels_Analog_2_0, // P
				_optChannels_Digital_7_1); // N

			ConfigureFocus(
				_optChannels_Digital_5_1,
				"Digital (5.1 bitstream) via selected output");

			Host.Children.Add(
				_optChannels_Digital_5_1);

			_optChannels_Digital_5_1.OnStateChange +=
				(sender, isChecked) =>
			{
				if (setup)
				{
					return;
				}
				Manager.Core.Config
					.VideoEngine_AVCAudioPath.Channels =
						-6;

				Manager.Core.Config.Touch();
			};

			// Render 7.1 option
			
			_optChannels_Digital_7_1.Name =
				"optChannels_7_1";

			_optChannels_Digital_7_1.GroupMembers.Add(
				_optChannels_Analog_2_0);
			_optChannels_Digital_7_1.GroupMembers.Add(
				_optChannels_Digital_5_1);

			ConfigureButton(
				_optChannels_Digital_7_1,
				1, 9, "Digital HD (7.1)");

			ConfigurePeers(
				_optChannels_Digital_7_1,
				_optChannels_Digital_5_1, // N
				null,       // S
				null,       // E
				null,       // W
				_optChannels_Digital_5_1, // P
				_optChannels_Analog_2_0); // N

			ConfigureFocus(
				_optChannels_Digital_7_1,
				"Digital (7.1 bitstream) via selected output");

			Host.Children.Add(
				_optChannels_Digital_7_1);

			_optChannels_Digital_7_1.OnStateChange +=
				(sender, isChecked) =>
			{
				if (setup)
				{
					return;
				}
				Manager.Core.Config
					.VideoEngine_AVCAudioPath.Channels =
						-8;

				Manager.Core.Config.Touch();
			};
			
			// Set buttons

			switch (Manager.Core.Config
				.VideoEngine_AVCAudioPath.Channels)
			{
				// Digital 7.1 HD
				case -8:
				{
					_optChannels_Digital_7_1.SetChecked(
						true);
				}
				break;

				// Digital 5.1
				case -6:
				{
					_optChannels_Digital_5_1.SetChecked(
						true);
				}
				break;

				// Analog 2.0
				case 2:
				{
					_optChannels_Analog_2_0.SetChecked(
						true);
				}
				break;
			}

			// Focus goes to the checked button; if none is checked, stereo gets focus anyway.
			if (_optChannels_Analog_2_0.Checked)
			{
				FocusMgr.Set(
					_optChannels_Analog_2_0);
			}
			else if (_optChannels_Digital_5_1.Checked)
			{
				FocusMgr.Set(
					_optChannels_Digital_5_1);
			}
			else if (_optChannels_Digital_7_1.Checked)
			{
				FocusMgr.Set(
					_optChannels_Digital_7_1);
			}
			else
			{
				FocusMgr.Set(
					_optChannels_Analog_2_0);
			}

			// Cleared only after the initial check and focus, so from here each state change
			// updates the configuration.
			setup = false;
			
			Manager.Core.SkinManager.ApplyBackground(
				_border,
				UISkinStyle.Dialog);
		}

		#endregion // Constructors


		#region Methods (Elements)

		private void ConfigureButton(
			UIDEOptionButton button,
			int column, int row,
			string label)
		{
			// A null argument is skipped silently here and in the two helpers below.
			if (button == null)
			{
				return;
			}
			button.Configure(
				column, row,
				label);
			button.RegisterName(
				button.Name, this);

			// Buttons join the focus manager in the order configured: stereo, 5.1, then 7.1.
			FocusMgr.Add(button);
		}

		private void ConfigurePeers(
			IUIDEFocusable button,
			IUIDEFocusable north,
			IUIDEFocusable south,
			IUIDEFocusable east,
			IUIDEFocusable west,
			IUIDEFocusable prev,
			IUIDEFocusable next)
		{
			if (button == null)
			{
				return;
			}
			button.FocusHelper.SetPeers(
				north, south, east, west,
				prev, next);
		}

		private void ConfigureFocus(
			IUIDEFocusable focusable,
			string message)
		{
			if (focusable == null)
			{
				return;
			}
			// Each handler captures its own message, so the description shows the text of the
			// button that most recently gained focus.
			focusable.FocusHelper.OnFocusGained +=
				(sender) =>
			{
				_txtbDescription.Text = message;
			};
		}

		#endregion // Methods (Elements)
	}
}
