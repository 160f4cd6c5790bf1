/*
 * Builds a setup menu dialog that lays out ten image buttons in a grid, two rows of five at odd
 * columns 1 to 9 in rows 3 and 5, and opens the matching sub-dialog through the dialog manager
 * when a button is clicked. Each button is added to the shared focus manager and linked to its
 * neighbours for arrow and previous/next navigation. Gaining focus zooms the button and shows its
 * description text, and losing focus zooms it back. The startup-image and upgrade buttons start
 * with focus disabled; a digit sequence typed as otherwise unhandled key presses turns them on. A
 * second namespace holds an audio wizard configuration entry, whose rendering paths are never
 * null, and a converter that turns such entries into list labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.PelvaVia;
using Graphics = EltaTo.AMS.ClientTools.Resources.Graphics;
namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
	public partial class UIDSetupMachine : UserControl, IUIDialog, IActionPerformer
	{
		/// <summary>
		/// Field initializers have already created the focus manager and all ten buttons when this
		/// body runs, so every Configure call below receives a real button.
		/// </summary>
		public UIDSetupMachine(UIDialogManager manager)
		{
			// This comes first because the later steps use Host, _border and _txtbDescription.
			InitializeComponent();
			_helper = new UIDialogHelper(this);
		
			if(manager == null)
			{
				throw new ArgumentNullException("manager");
			}
			Manager = manager;
		
			// A fresh name scope on this control holds the names that ConfigureButton registers
			// for each button, so each button's Name must be set before its ConfigureButton call.
			NameScope.SetNameScope(this, new NameScope());
			// The scale a button zooms to while it has focus; ConfigureFocus uses the same factor
			// to zoom it back out.
			double zoomValueLarge = 1.2;
			
			//============================================================================================//
			// Buttons
			//============================================================================================//
			_btnDateTime.Name = "btnDateTime";
			ConfigureButton(_btnDateTime,
			                1, 3,
			                "Date & Time",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_PLAYER_TIME),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_PLAYER_TIME_DISABLED));
			// Arguments run north, south, east, west, previous, next. For this button at column 1,
			// row 3: nothing above, Wallpaper below, Video to the right, nothing to the left;
			// previous wraps to Upgrade, the last button, and next is Video.
			ConfigurePeers(_btnDateTime, null, _btnWallpaper, _btnVideo, null, _btnUpgrade, _btnVideo);
			ConfigureFocus(_btnDateTime, zoomValueLarge, "Set Date & Time...");
			_btnDateTime.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_DateTime();
				};
			
			_btnVideo.Name = "btnVideo";
			ConfigureButton(_btnVideo,
			                3, 3,
			                "Video",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_VIDEO),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_VIDEO_DISABLED));
			ConfigurePeers(_btnVideo, null, _btnCurtain, _btnAudio, _btnDateTime, _btnDateTime, _btnAudio);
			ConfigureFocus(_btnVideo, zoomValueLarge, "Video settings...");
			_btnVideo.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_Video();
				};
			
			_btnAudio.Name = "btnAudio";
			ConfigureButton(_btnAudio,
			                5, 3,
			                "Audio",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_AUDIO),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_AUDIO_DISABLED));
			ConfigurePeers(_btnAudio, null, _btnStartupImage, _btnUI, _btnVideo, _btnVideo, _btnUI);
			ConfigureFocus(_btnAudio, zoomValueLarge, "Audio settings...");
			_btnAudio.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_Audio();
				};
			
			_btnUI.Name = "btnUI";
			ConfigureButton(_btnUI,
			                7, 3,
			                "UI",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_DEMO),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_DEMO_DISABLED));
			ConfigurePeers(_btnUI, null, _btnPower, _btnConfig, _btnAudio, _btnAudio, _btnConfig);
			ConfigureFocus(_btnUI, zoomValueLarge, "UI settings...");
			_btnUI.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_UI();
				};
			
			_btnConfig.Name = "btnConfig";
			ConfigureButton(_btnConfig,
			                9, 3,
			                "Configuration",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_CONFIGURE),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_CONFIGURE_DISABLED));
			ConfigurePeers(_btnConfig, null, _btnUpgrade, null, _btnUI, _btnUI, _btnWallpaper);
			ConfigureFocus(_btnConfig, zoomValueLarge, "Configuration settings...");
			_btnConfig.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_Config();
				};
			
			_btnWallpaper.Name = "btnWallpaper";
			ConfigureButton(_btnWallpaper,
			                1, 5,
			                "Wallpaper",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_IMAGE),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_IMAGE_DISABLED));
			// Wallpaper starts the lower row, so its previous peer is Config, the end of the upper
			// row, and its next peer is Curtain.
			ConfigurePeers(_btnWallpaper, _btnDateTime, null, _btnCurtain, null, _btnConfig, _btnCurtain);
			ConfigureFocus(_btnWallpaper, zoomValueLarge, "Replace \"wallpaper\" graphic...");
			_btnWallpaper.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_Wallpaper();
				};
			
			_btnCurtain.Name = "btnCurtain";
			ConfigureButton(_btnCurtain,
			                3, 5,
			                "Curtain",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_IMAGE),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_IMAGE_DISABLED));
			ConfigurePeers(_btnCurtain, _btnVideo, null, _btnStartupImage, _btnWallpaper, _btnWallpaper, _btnStartupImage);
			ConfigureFocus(_btnCurtain, zoomValueLarge, "Replace \"curtain\" graphic...");
			_btnCurtain.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_Curtain();
				};
			
			_btnStartupImage.Name = "btnStartupImage";
			ConfigureButton(_btnStartupImage,
			                5, 5,
			                "Curtain",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_IMAGE),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_MODE_IMAGE_DISABLED));
			ConfigurePeers(_btnStartupImage, _btnAudio, null, _btnPower, _btnCurtain, _btnCurtain, _btnPower);
			ConfigureFocus(_btnStartupImage, zoomValueLarge, "Replace \"startup\" graphic...");
			_btnStartupImage.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_StartupImage();
				};
			
			// The startup-image button starts with focus disabled; only the "911" unlock code in
			// UnlockCode turns it on.
			_btnStartupImage.FocusHelper.Enabled = false;
			
			_btnPower.Name = "btnPower";
			ConfigureButton(_btnPower,
			                7, 5,
			                "Power",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_EXIT),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_EXIT_DISABLED));
			ConfigurePeers(_btnPower, _btnUI, null, _btnUpgrade, _btnStartupImage, _btnStartupImage, _btnUpgrade);
			ConfigureFocus(_btnPower, zoomValueLarge, "Power options...");
			_btnPower.OnClick +=
				delegate
				{
					Manager.Open_Setup_Machine_Power();
				};
			
			_btnUpgrade.Name = "btnUpgrade";
			ConfigureButton(_btnUpgrade,
			                9, 5,
			                "Upgrade",
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_CONFIGURE),
			                ResourceTool.GetURI(Graphics.Icons.IconIDs.ICON_256_CONFIGURE_DISABLED));
			// Upgrade is the last button in the cycle, so next wraps back to DateTime; this closes
			// the loop that DateTime's previous link opens.
			ConfigurePeers(_btnUpgrade, _btnConfig, null, null, _btnPower, _btnPower, _btnDateTime);
			ConfigureFocus(_btnUpgrade, zoomValueLarge, "Upgrade this machine...");
			_btnUpgrade.OnClick +=
				delegate
				{
					// The manager's current license is passed in at click time, not when the
					// dialog is built.
					Manager.Open_Setup_Machine_Upgrade(Manager.Core.License);
				};
			
			// The upgrade button starts disabled; entering "411" re-checks the license and may
			// enable it.
			_btnUpgrade.FocusHelper.Enabled = false;
			
			//============================================================================================//
			// Set focus
			//============================================================================================//
			_focusMgr.Set(_btnDateTime);
			
			//============================================================================================//
			// Skin application system
			//============================================================================================//
			Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
			// Each key string selects a skin entry for its button. Power uses "Power" rather than
			// the "Setup_Machine_" form used by the others.
			Manager.Core.SkinManager.ApplyButton(_btnDateTime, "Setup_Machine_DateTime", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnVideo, "Setup_Machine_Video", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnAudio, "Setup_Machine_Audio", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnUI, "Setup_Machine_UI", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnConfig, "Setup_Machine_Config", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnWallpaper, "Setup_Machine_Wallpaper", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnCurtain, "Setup_Machine_Curtain", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnStartupImage, "Setup_Machine_StartupImage", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnPower, "Power", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_btnUpgrade, "Setup_Machine_Upgrade", UISkinStyle.DialogButton);
		}
		
		//================================================================================================//
		// Button configuration
		//================================================================================================//
		#region Configuration
		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
		{
			// A null button is skipped quietly, so nothing is added to Host or to the focus
			// manager for it.
			if(button == null) { return; }
			button.Configure(column, row, label, enabledUri, disabledUri, null);
			// The mode is set after Configure, so this south-label layout holds whatever Configure
			// set before.
			button.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
			button.RegisterName(button.Name, this);
			Host.Children.Add(button);
			// Registering with the focus manager is what lets _focusMgr.Set and the peer links
			// reach this button.
			FocusMgr.Add(button);
		}
		
		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			if(button == null) { return; }
			// Any null peer means there is no neighbour in that direction.
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}
		
		private void ConfigureFocus(IUIDEFocusable focusable, double zoomFactor, string message)
		{
			if(focusable == null) { return; }
			// Both handlers capture focusable, zoomFactor and message from this call, so each
			// button keeps its own description text and scale.
			focusable.FocusHelper.OnFocusGained +=
				delegate(IUIDEFocusable sender)
				{
					_txtbDescription.Text = message;
					Storyboard storyboard = UIDEFocusable.ZoomButtonIn(focusable, zoomFactor);
					// The zoom helper may return null, and then no animation runs; the description
					// text is still updated above.
					if(storyboard != null) { storyboard.Begin(this); }
				};
			focusable.FocusHelper.OnFocusLost +=
				delegate(IUIDEFocusable sender)
				{
					// The description text is left as it is on focus loss; the next button to gain
					// focus replaces it.
					Storyboard storyboard = UIDEFocusable.ZoomButtonOut(focusable, zoomFactor);
					if(storyboard != null) { storyboard.Begin(this); }
				};
		}
		#endregion
		
		//================================================================================================//
		// Private data members
		//================================================================================================//
		#region Data
		private UIDialogHelper _helper;
		#endregion
		
		//================================================================================================//
		// Dialog helper
		//================================================================================================//
		#region Helper
		public UIDialogHelper Helper
		{
			get { return _helper; }
		}
		#endregion
		
		//================================================================================================//
		// Layout
		//================================================================================================//
		#region Layout
		public void PerformLayout(double height, double width)
		{
			// double.Equals treats NaN as equal to NaN, unlike ==, so these two checks do catch
			// unset sizes.
			if(height.Equals(double.NaN)) { return; }
			if(width.Equals(double.NaN)) { return; }
			// Sizes of 50 or less are ignored, which leaves the previous layout in place.
			if(height <= 50) { return; }
			if(width <= 50) { return; }
			// The dialog takes 65% of the given height and 50% of the width; for 1080 by 1920 that
			// gives 702 by 960.
			Height = height * 0.65;
			Width = width * 0.50;
			//
			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);
			//
			_focusMgr.PerformLayout(height, width);
		}
		#endregion
		
		//================================================================================================//
		// Action consumers
		//================================================================================================//
		#region ActionConsumers
		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			// The shared handler runs first and may mark the message handled, for example through
			// focus navigation; only messages it leaves unhandled can add to the unlock code.
			UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
		
			//============================================================================================//
			// Unlock code
			//============================================================================================//
			if(actionReqMsg.Handled == true) { UnlockCode = ""; }
			// Only key-down events of unhandled messages are checked. Key-up events leave the code
			// unchanged, and any other action on the way down clears it.
			if(actionReqMsg.Handled == false)
			{
				if(actionReqMsg.Direction == PlayerActionDirection.Down)
				{
					if(actionReqMsg.Action == PlayerAction.KeyPress)
					{
						// Only 1, 4 and 9 from either the main row or the keypad add digits; any
						// other key clears the code. Typing 9, 1, 1 builds "911". The setter
						// compares the whole string, so a stray digit in front, as in "1911",
						// matches nothing until some other key resets it.
						switch(actionReqMsg.Key)
						{
							case Key.D1: case Key.NumPad1: UnlockCode += "1"; break;
							case Key.D4: case Key.NumPad4: UnlockCode += "4"; break;
							case Key.D9: case Key.NumPad9: UnlockCode += "9"; break;
							default: UnlockCode = ""; break;
						}
					}
					else
					{
						UnlockCode = "";
					}
				}
			}
			
		
			// The message is consumed whether or not it changed the unlock code.
			UIDialog.ConsumeAction(actionReqMsg);
		}
		#endregion
		
		//================================================================================================//
		// Logging
		//================================================================================================//
		#region Logging
		public Alvotor.Logging.LogMessageSource LogSource
		{
			get { return _logSource; }
			set { _logSource = value; }
		}
		public Alvotor.Logging.LogLevel LogFilter
		{
			get { return _logFilter; }
			set { _logFilter = value; }
		}
		protected void Log(string message, Alvotor.Logging.LogLevel level = Alvotor.Logging.LogLevel.UNKNOWN)
		{
			// Messages ranked below the filter level are dropped; with the default WARNING filter,
			// only WARNING and the levels ranked above it get through.
			if(level < _logFilter) { return; }
			Alvotor.Logging.Logger.GetInstance(Alvotor.Logging.Logger.INSTANCE_DEFAULT).Log(new Alvotor.Logging.LogMessage(_logSource, message, level, -1));
		}
		private Alvotor.Logging.LogMessageSource _logSource = new Alvotor.Logging.LogMessageSource("AMS/Landarex", "Setup/Machine");
		/// <summary>
		/// The threshold that Log compares against.
		/// </summary>
		public Alvotor.Logging.LogLevel _logFilter = Alvotor.Logging.LogLevel.WARNING;
		#endregion
		
		//================================================================================================//
		// Manager
		//================================================================================================//
		#region Manager
		public UIDialogManager Manager { get; private set; }
		#endregion
		
		//================================================================================================//
		// Dialog UI elements
		//================================================================================================//
		#region Buttons
		private UIDFocusManager _focusMgr = new UIDFocusManager();
		public UIDFocusManager FocusMgr { get { return _focusMgr; } }
		private UIDEButton _btnDateTime = new UIDEButton();
		private UIDEButton _btnVideo = new UIDEButton();
		private UIDEButton _btnAudio = new UIDEButton();
		private UIDEButton _btnUI = new UIDEButton();
		private UIDEButton _btnConfig = new UIDEButton();
		private UIDEButton _btnWallpaper = new UIDEButton();
		private UIDEButton _btnCurtain = new UIDEButton();
		private UIDEButton _btnStartupImage = new UIDEButton();
		private UIDEButton _btnPower = new UIDEButton();
		private UIDEButton _btnUpgrade = new UIDEButton();
		
		/// <summary>
		/// The digits typed so far. It is changed only through the UnlockCode setter, so the unlock
		/// checks run on each change.
		/// </summary>
		private string _unlockCode = "";
		public string UnlockCode
		{
			get { return _unlockCode; }
			private set
			{
				_unlockCode = value;
				// Once enabled here, the startup-image button is never disabled again in this
				// class.
				if(_unlockCode == "911") { _btnStartupImage.FocusHelper.Enabled = true; }
				if(_unlockCode == "411") {
					// This re-evaluates the license on every "411" entry, so it can also turn the
					// button off when no license with the Landarex component is present.
					_btnUpgrade.FocusHelper.Enabled = (Manager.Core.License != null && Manager.Core.License.Feature_HasComponent_Landarex == true);
				}
			}
		}
		#endregion
	}
}
namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine.AudioWizard
{
	using Alvotor.Utilities.ConfigurationSerializer;
	using Alvotor.AppCtrl.ArcsoftTMT;
	using Alvotor.VideoEngine.Engine.Support;
	using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
	
	/// <summary>
	/// Marks the entry for the configuration serializer; each property tagged below is one
	/// serialized member.
	/// </summary>
	[RobustConfigurationContract(Name="AudioWizardConfigurationEntry", Namespace="http://www.vendor.example/ams/2012")]
	public class AudioWizardConfigurationEntry
	{
		[RobustConfigurationMember]
		public string Name { get { return _name; } set { _name = value; } }
		[RobustConfigurationMember]
		public string Device { get { return _device; } set { _device = value; } }
		[RobustConfigurationMember]
		public ArcsoftTMTAudioMode Arcsoft { get { return _arcsoft; } set { _arcsoft = value; } }
		
		/// <summary>
		/// The getter and setter both swap a null path for a default stereo LPCM path. This keeps
		/// Bd from ever returning null, even when a null value is assigned or read in from a stored
		/// configuration.
		/// </summary>
		[RobustConfigurationMember]
		public AudioRenderingPath Bd { get { if(_bd == null) { _bd = new AudioRenderingPath(AudioDecoderType.LPCM, 2, ""); }return _bd; } set { _bd = value; if(_bd == null) { _bd = new AudioRenderingPath(AudioDecoderType.LPCM, 2, ""); } } }
		/// <summary>
		/// Same null rule as Bd, but the DVD default uses the AC3 decoder.
		/// </summary>
		[RobustConfigurationMember]
		public AudioRenderingPath Dvd { get { if(_dvd == null) { _dvd = new AudioRenderingPath(AudioDecoderType.AC3, 2, ""); }return _dvd; } set { _dvd = value; if(_dvd == null) { _dvd = new AudioRenderingPath(AudioDecoderType.AC3, 2, ""); } } }
		/// <summary>
		/// Same null rule as Bd, with the same LPCM default.
		/// </summary>
		[RobustConfigurationMember]
		public AudioRenderingPath Avc { get { if(_avc == null) { _avc = new AudioRenderingPath(AudioDecoderType.LPCM, 2, ""); }return _avc; } set { _avc = value; if(_avc == null) { _avc = new AudioRenderingPath(AudioDecoderType.LPCM, 2, ""); } } }
		
		[RobustConfigurationMember]
		public string Description { get { return _description; } set { _description = value; } }
		
		private string _name = "";
		private string _device = "";
		/// <summary>
		/// A new entry defaults to pass-through output over HDMI.
		/// </summary>
		private ArcsoftTMTAudioMode _arcsoft = ArcsoftTMTAudioMode.HDMI_Original;
		private AudioRenderingPath _bd = new AudioRenderingPath(AudioDecoderType.LPCM, 2, "");
		private AudioRenderingPath _dvd = new AudioRenderingPath(AudioDecoderType.AC3, 2, "");
		private AudioRenderingPath _avc = new AudioRenderingPath(AudioDecoderType.LPCM, 2, "");
		private string _description = "";
	}
	public class AudioWizardConfigurationEntryConverter : IListItemToStringConverter
	{
		/// <summary>
		/// Used when entries are shown in a text list. Anything that is not an entry, null
		/// included, is shown as "Unknown".
		/// </summary>
		public string Convert(object obj)
		{
			AudioWizardConfigurationEntry configurationEntry = obj as AudioWizardConfigurationEntry;
			if(configurationEntry == null) { return "Unknown"; }
			// An entry with a null Name returns null, not "Unknown".
			return configurationEntry.Name;
		}
	}
}
