/*
 * A setup dialog for 3D playback settings: two check boxes, a pair of depth perception arrows and
 * a TV configuration arrow, all placed in code and linked for directional and previous/next focus
 * moves. Every edit follows one pattern: copy the current Arcsoft3DConfiguration into a new
 * ArcsoftTMT3DSettings, change one value, and assign the copy back to Manager.Core.Config.
 * Config_PropertyChanged then refreshes the two value text blocks when that property is reported
 * as changed. Input arrives either as element clicks or through PerformAction, which lets the
 * shared dialog handling run before the arrow-specific scroll handling.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using Alvotor.AppCtrl.ArcsoftTMT.Settings;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Core;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
	/// <summary>
	/// Interaction logic for UIDSetupVideoArcsoft3D.xaml
	/// </summary>
	public partial class UIDSetupVideoArcsoft3D : UserControl, IUIDialog, IActionPerformer
	{
		#region Fields (private)

		/// <summary>
		/// Built in the constructor from this control; PerformAction passes it to the shared
		/// UIDialog handling.
		/// </summary>
		private UIDialogHelper _helper;
		private UIDialogManager _manager;

		/// <summary>
		/// Holds every element added through ConfigureButton or ConfigureCheckBox, and drives
		/// focus, navigation and layout for them.
		/// </summary>
		private UIDFocusManager _focusMgr = new UIDFocusManager();

		private UIDECheckBox _cbxAlwaysPlay3DBlurayIn3D = new UIDECheckBox();

		private UIDEButton _btnDepthPerception_Decrease = new UIDEButton();
		private UIDEButton _btnDepthPerception_Increase = new UIDEButton();

		private UIDEButton _btnTvConfiguration_Increase = new UIDEButton();

		private UIDECheckBox _cbxSwapLeftRightForEyeStrain = new UIDECheckBox();

		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Bluray/3D");
		public LogLevel _logFilter = LogLevel.Info;

		#endregion

		#region Properties

		public UIDialogHelper Helper
		{
			get { return _helper; }
		}

		public UIDialogManager Manager
		{
			get { return _manager; }
			private set { _manager = value; }
		}

		public UIDFocusManager FocusMgr
		{
			get { return _focusMgr; }
		}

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

		#endregion

		#region Constructors

		/// <summary>
		/// InitializeComponent runs first because later steps use XAML elements such as Host, the
		/// grids and the text blocks; a null manager throws ArgumentNullException before any config
		/// access.
		/// </summary>
		public UIDSetupVideoArcsoft3D(UIDialogManager manager)
		{
			InitializeComponent();
			_helper = new UIDialogHelper(this);

			if (manager == null)
			{
				throw new ArgumentNullException("manager");
			}

			this.Manager = manager;
			Manager.Core.Config.PropertyChanged += Config_PropertyChanged;

			// Captured by both check box handlers: while true they return at once, so the
			// SetChecked calls that show stored values do not write the same values back to the
			// configuration.
			bool setup = true;

			#region Always Play 3D Blu-Rays in 3D

			_cbxAlwaysPlay3DBlurayIn3D.Name = "cbxAlwaysPlay3DBlurayIn3D";
			ConfigureCheckBox(_cbxAlwaysPlay3DBlurayIn3D, 3, 3, "Yes");
			// Peer order is north, south, east, west, prev, next; prev/next form a cycle:
			// always-play, decrease, increase, TV next, swap, then back to always-play.
			ConfigurePeers(_cbxAlwaysPlay3DBlurayIn3D, null, _btnDepthPerception_Decrease, null, null, _cbxSwapLeftRightForEyeStrain, _btnDepthPerception_Decrease);
			ConfigureFocus(_cbxAlwaysPlay3DBlurayIn3D, "Always play 3D Blu-Rays in 3D.");
			Host.Children.Add(_cbxAlwaysPlay3DBlurayIn3D);


			// Assigning a whole new settings object, not changing the current one in place, is
			// what the PropertyChanged handler below listens for under the name
			// Arcsoft3DConfiguration.
			_cbxAlwaysPlay3DBlurayIn3D.OnStateChange += (sender, isChecked) =>
			{
				if (setup)
				{
					return;
				}

				ArcsoftTMT3DSettings _3d = new ArcsoftTMT3DSettings(Manager.Core.Config.Arcsoft3DConfiguration);
				_3d.AlwaysPlay3DBlurayIn3D = isChecked;
				Manager.Core.Config.Arcsoft3DConfiguration = _3d;
			};

			// Runs while setup is still true, so any OnStateChange it raises is ignored.
			_cbxAlwaysPlay3DBlurayIn3D.SetChecked(manager.Core.Config.Arcsoft3DConfiguration.AlwaysPlay3DBlurayIn3D);

			#endregion
			#region Depth Perception

			#region Decease

			_btnDepthPerception_Decrease.Name = "btnDepthPerception_Decrease";
			_btnDepthPerception_Decrease.Mode = UIDEButton.ButtonMode.Image;
			// Column 0 of _gridDepthPerception; the increase arrow goes in column 2.
			ConfigureButton(_btnDepthPerception_Decrease, 0, 0, "",
						ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE),
						ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED));
			ConfigurePeers(_btnDepthPerception_Decrease, _cbxAlwaysPlay3DBlurayIn3D, _btnTvConfiguration_Increase, _btnDepthPerception_Increase, null, _cbxAlwaysPlay3DBlurayIn3D, _btnDepthPerception_Increase);
			ConfigureFocus(_btnDepthPerception_Decrease, "Decrease depth perception");
			_gridDepthPerception.Children.Add(_btnDepthPerception_Decrease);
			// Clicking has the same effect as scrolling left while this button has focus, handled
			// in PerformAction.
			_btnDepthPerception_Decrease.OnClick +=() =>
			{
				DecreaseDepthPerception();
			};

			#endregion

			#region Increase

			_btnDepthPerception_Increase.Name = "btnDepthPerception_Increase";
			_btnDepthPerception_Increase.Mode = UIDEButton.ButtonMode.Image;
			ConfigureButton(_btnDepthPerception_Increase, 2, 0, "",
						ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
						ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
			ConfigurePeers(_btnDepthPerception_Increase, _cbxAlwaysPlay3DBlurayIn3D, _btnTvConfiguration_Increase, null, _btnDepthPerception_Decrease, _btnDepthPerception_Decrease, _btnTvConfiguration_Increase);
			ConfigureFocus(_btnDepthPerception_Increase, "Increase depth perception");
			_gridDepthPerception.Children.Add(_btnDepthPerception_Increase);
			_btnDepthPerception_Increase.OnClick += () =>
			{
				IncreaseDepthPerception();
			};

			#endregion

			#endregion
			#region TV Configuration

			#region Increase

			_btnTvConfiguration_Increase.Name = "btnTvConfiguration_Increase";
			// Only a forward ("Next") control exists, so the TV configuration is changed by
			// stepping forward.
			_btnTvConfiguration_Increase.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
			ConfigureButton(_btnTvConfiguration_Increase, 4, 0, "Next",
						ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
						ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
			ConfigurePeers(_btnTvConfiguration_Increase, _btnDepthPerception_Increase, _cbxSwapLeftRightForEyeStrain, null, null, _btnDepthPerception_Increase, _cbxSwapLeftRightForEyeStrain);
			ConfigureFocus(_btnTvConfiguration_Increase, "Change the TV device in use");
			_gridTvConfiguration.Children.Add(_btnTvConfiguration_Increase);
			_btnTvConfiguration_Increase.OnClick += () =>
			{
				IncreaseTvConfiguration();
			};

			#endregion

			#endregion
			#region Swap Left/Right For Eye Strain

			_cbxSwapLeftRightForEyeStrain.Name = "cbxSwapLeftRightForEyeStrain";
			ConfigureCheckBox(_cbxSwapLeftRightForEyeStrain, 3, 9, "Swap");
			ConfigurePeers(_cbxSwapLeftRightForEyeStrain, _btnTvConfiguration_Increase, null, null, null, _btnTvConfiguration_Increase, _cbxAlwaysPlay3DBlurayIn3D);
			ConfigureFocus(_cbxSwapLeftRightForEyeStrain, "Swap left/right fields to relieve eye strain");
			Host.Children.Add(_cbxSwapLeftRightForEyeStrain);

			_cbxSwapLeftRightForEyeStrain.OnStateChange += (sender, isChecked) =>
			{
				if (setup)
				{
					return;
				}

				ArcsoftTMT3DSettings _3d = new ArcsoftTMT3DSettings(Manager.Core.Config.Arcsoft3DConfiguration);
				_3d.SwapLeftRightForEyeStrain = isChecked;
				Manager.Core.Config.Arcsoft3DConfiguration = _3d;
			};

			_cbxSwapLeftRightForEyeStrain.SetChecked(manager.Core.Config.Arcsoft3DConfiguration.SwapLeftRightForEyeStrain);

			#endregion

			// Initial focus is the first element in the prev/next cycle.
			FocusMgr.Set(_cbxAlwaysPlay3DBlurayIn3D);

			// Filled directly here because Config_PropertyChanged only reacts to later changes.
			_txtbDepthPerception.Text = Manager.Core.Config.Arcsoft3DConfiguration.DepthPerception.ToString();
			_txtbTvConfiguration.Text = ArcsoftTMT3DTVConfigurationHelper.ToPrettyString(Manager.Core.Config.Arcsoft3DConfiguration.TvConfiguration);

			// From here on, check box changes are written to the configuration.
			setup = false;

			Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
		}

		#endregion

		#region Methods (public)

		/// <summary>
		/// Ignores NaN or sizes of 50 or less; double.Equals treats NaN as equal to NaN, unlike ==.
		/// Otherwise the dialog takes half the height and 40% of the width, e.g. 800 by 1200 gives
		/// 400 by 480, corner radius 20 and border 8.
		/// </summary>
		public void PerformLayout(double height, double width)
		{
			if (height.Equals(double.NaN))
			{
				return;
			}

			if (width.Equals(double.NaN))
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

			this.Height = height * 0.5;
			this.Width = width * 0.4;

			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new System.Windows.Thickness(height / 100);

			_focusMgr.PerformLayout(height, width);
		}

		/// <summary>
		/// Shared dialog handling runs first; only actions it left unhandled, and only key-down
		/// ones, reach the focus-specific scroll checks, and ConsumeAction is called in every case.
		/// </summary>
		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			UIDialog.PerformAction(Helper, this.FocusMgr, actionReqMsg);

			if (actionReqMsg.Handled == false && actionReqMsg.Direction == PlayerActionDirection.Down)
			{
				#region Process UI Action

				// Scrolling left only works on the decrease arrow and scrolling right only on the
				// increase and TV arrows; since one element has focus, at most one branch runs.
				if (FocusMgr.Focused == _btnDepthPerception_Decrease && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
				{
					DecreaseDepthPerception();
					actionReqMsg.Handled = true;
				}

				if (FocusMgr.Focused == _btnDepthPerception_Increase && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
				{
					IncreaseDepthPerception();
					actionReqMsg.Handled = true;
				}

				if (FocusMgr.Focused == _btnTvConfiguration_Increase && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
				{
					IncreaseTvConfiguration();
					actionReqMsg.Handled = true;
				}

				#endregion
			}

			UIDialog.ConsumeAction(actionReqMsg);
		}

		#endregion

		#region Methods

		protected void Log(string message, LogLevel level = LogLevel.Debug)
		{
			if (level < _logFilter)
			{
				return;
			}

			Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
		}

		/// <summary>
		/// Calls on a null button do nothing. The button's Name is registered with this control, so
		/// Name must be set before this call, as the constructor does.
		/// </summary>
		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
		{
			if (button == null)
			{
				return;
			}

			button.Configure(column, row, label, enabledUri, disabledUri, null);
			button.RegisterName(button.Name, this);
			this.FocusMgr.Add(button);
		}

		/// <summary>
		/// Same steps as ConfigureButton, but with no icons.
		/// </summary>
		private void ConfigureCheckBox(UIDECheckBox button, int column, int row, string label)
		{
			if (button == null)
			{
				return;
			}

			button.Configure(column, row, label);
			button.RegisterName(button.Name, this);
			this.FocusMgr.Add(button);
		}

		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			if (button == null)
			{
				return;
			}

			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}

		/// <summary>
		/// Each element captures its own message, so the description text always shows the help for
		/// the element that last gained focus.
		/// </summary>
		private void ConfigureFocus(IUIDEFocusable focusable, string message)
		{
			if (focusable == null)
			{
				return;
			}

			focusable.FocusHelper.OnFocusGained += (sender) =>
			{
				_txtbDescription.Text = message;
			};
		}

		/// <summary>
		/// Ignores senders that are not a Configuration and events with no property name; the name
		/// comparison ignores case. Only the two text blocks are refreshed, and they are read from
		/// the sender, not from Manager.
		/// </summary>
		private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Configuration config = sender as Configuration;
			if (config == null)
			{
				return;
			}

			if (e == null || string.IsNullOrEmpty(e.PropertyName))
			{
				return;
			}

			if (e.PropertyName.Equals("Arcsoft3DConfiguration", StringComparison.OrdinalIgnoreCase))
			{
				_txtbDepthPerception.Text = config.Arcsoft3DConfiguration.DepthPerception.ToString();
				_txtbTvConfiguration.Text = ArcsoftTMT3DTVConfigurationHelper.ToPrettyString(config.Arcsoft3DConfiguration.TvConfiguration);
			}
			
		}

		/// <summary>
		/// Steps down by 10 with a floor of 10: 50 becomes 40, and 15 becomes 5, which is clamped
		/// to 10. The new value appears on screen through Config_PropertyChanged.
		/// </summary>
		private void DecreaseDepthPerception()
		{
			int percept = Manager.Core.Config.Arcsoft3DConfiguration.DepthPerception;
			percept -= 10;
			if (percept < 10)
			{
				percept = 10;
			}

			ArcsoftTMT3DSettings _3d = new ArcsoftTMT3DSettings(Manager.Core.Config.Arcsoft3DConfiguration);
			_3d.DepthPerception = percept;
			Manager.Core.Config.Arcsoft3DConfiguration = _3d;
		}

		/// <summary>
		/// Steps up by 10 with a ceiling of 100: 95 becomes 105, which is clamped to 100.
		/// </summary>
		private void IncreaseDepthPerception()
		{
			int percept = Manager.Core.Config.Arcsoft3DConfiguration.DepthPerception;
			percept += 10;
			if (percept > 100)
			{
				percept = 100;
			}

			ArcsoftTMT3DSettings _3d = new ArcsoftTMT3DSettings(Manager.Core.Config.Arcsoft3DConfiguration);
			_3d.DepthPerception = percept;
			Manager.Core.Config.Arcsoft3DConfiguration = _3d;
		}

		private void DecreaseTvConfiguration()
		{
			ArcsoftTMT3DTVConfiguration current = Manager.Core.Config.Arcsoft3DConfiguration.TvConfiguration;
			ArcsoftTMT3DSettings _3d = new ArcsoftTMT3DSettings(Manager.Core.Config.Arcsoft3DConfiguration);
			_3d.TvConfiguration = ArcsoftTMT3DTVConfigurationHelper.Prev(current);
			Manager.Core.Config.Arcsoft3DConfiguration = _3d;
		}

		/// <summary>
		/// The next value comes from ArcsoftTMT3DTVConfigurationHelper.Next; what happens after the
		/// last value is decided there. The display then updates through Config_PropertyChanged.
		/// </summary>
		private void IncreaseTvConfiguration()
		{
			ArcsoftTMT3DTVConfiguration current = Manager.Core.Config.Arcsoft3DConfiguration.TvConfiguration;
			ArcsoftTMT3DSettings _3d = new ArcsoftTMT3DSettings(Manager.Core.Config.Arcsoft3DConfiguration);
			_3d.TvConfiguration = ArcsoftTMT3DTVConfigurationHelper.Next(current);
			Manager.Core.Config.Arcsoft3DConfiguration = _3d;
		}

		#endregion
	}
}
