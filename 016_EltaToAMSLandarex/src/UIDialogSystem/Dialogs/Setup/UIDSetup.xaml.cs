/*
 * Builds a setup menu dialog from ten image buttons placed on a two-row grid, where each click
 * opens a setup sub-dialog through the dialog manager or shows a warning. The constructor handles
 * each button the same way: it places it and registers it for focus, sets its directional focus
 * peers, and adds focus handlers that update the description text and zoom the button. License
 * features decide which buttons are focus-enabled and which skin some buttons get. The Rating
 * button asks for the parental password first and then writes the returned settings into core
 * config. Layout sizes the dialog relative to the host, and input actions go to shared dialog
 * handling together with the focus manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.ParentalControl;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.ParentalControl;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup
{
	public partial class UIDSetup : UserControl, IUIDialog
	{
		private UIDialogHelper _helper;
		/// <summary>
		/// Buttons are added to this manager in the order ConfigureButton is called, and the
		/// constructor gives Info the starting focus.
		/// </summary>
		private UIDFocusManager _focusMgr = new UIDFocusManager();

		/// <summary>
		/// The constructor puts Info, License, Network, Machine and Disc in row 3 at columns 1, 3,
		/// 5, 7 and 9, and Rating, Video, Audio, Image and Plex in row 5 at the same columns, so
		/// these field groups do not match the rows.
		/// </summary>
		private UIDEButton _buttonInfo    = new UIDEButton();
		private UIDEButton _buttonLicense = new UIDEButton();
		private UIDEButton _buttonNetwork = new UIDEButton();
		private UIDEButton _buttonMachine = new UIDEButton();
		private UIDEButton _buttonPlexMC  = new UIDEButton();

		private UIDEButton _buttonRating  = new UIDEButton();
		private UIDEButton _buttonDisc    = new UIDEButton();
		private UIDEButton _buttonVideo   = new UIDEButton();
		private UIDEButton _buttonAudio   = new UIDEButton();
		private UIDEButton _buttonImage   = new UIDEButton();

		public UIDialogHelper Helper { get { return _helper; } }

		private UIDialogManager _manager;

		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup");

		/// <summary>
		/// Backing field for LogFilter; Log drops any message whose level is below it.
		/// </summary>
		public LogLevel _logFilter = LogLevel.INFO;

		public UIDSetup(UIDialogManager manager)
		{
			InitializeComponent();

			// The helper is created before the manager null check, so a null manager still throws
			// after InitializeComponent and helper creation.
			_helper = new UIDialogHelper(this);

			if (manager == null) throw new ArgumentNullException("manager");

			this.Manager = manager;

			// Gives this control its own name scope, because ConfigureButton registers every
			// button's name against this control.
			NameScope.SetNameScope(this, new NameScope());

			// The same factor goes to every ConfigureFocus call, so all buttons zoom in and out by
			// the same amount.
			double zoomFactor = 1.2d;

			// The name must be set before ConfigureButton, which registers button.Name.
			_buttonInfo.Name = "btnInfo";
			ConfigureButton(_buttonInfo,    1 , 3 , "System Info", ResourceTool.GetURI(IconIDs.ICON_256_DEMO), ResourceTool.GetURI(IconIDs.ICON_256_DEMO_DISABLED));
			// Peers are north, south, east, west, prev, next. The east/next links form one loop
			// through all ten buttons, row by row: Info, License, Network, Machine, Disc, Rating,
			// Video, Audio, Image, Plex, and back to Info. This is why Info's west and prev point
			// to Plex.
			ConfigurePeers(_buttonInfo,    null          , _buttonRating  , _buttonLicense , _buttonPlexMC   , _buttonPlexMC  , _buttonLicense);
			ConfigureFocus(_buttonInfo, zoomFactor, "System Information...");
			_buttonInfo.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Open_Setup_Information(); });

			_buttonLicense.Name = "btnLicense";
			ConfigureButton(_buttonLicense, 3 , 3 , "License" , ResourceTool.GetURI(IconIDs.ICON_256_KATOMIC), ResourceTool.GetURI(IconIDs.ICON_256_KATOMIC_DISABLED));
			ConfigurePeers(_buttonLicense, null          , _buttonVideo   , _buttonNetwork , _buttonInfo     , _buttonInfo    , _buttonNetwork);
			ConfigureFocus(_buttonLicense, zoomFactor, "License...");
			_buttonLicense.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Open_Setup_License(); });

			_buttonNetwork.Name = "btnNetwork";
			ConfigureButton(_buttonNetwork, 5 , 3 , "Network", ResourceTool.GetURI(IconIDs.ICON_256_AGT_WEB), ResourceTool.GetURI(IconIDs.ICON_256_AGT_WEB_DISABLED));
			ConfigurePeers(_buttonNetwork, null          , _buttonAudio   , _buttonMachine , _buttonLicense , _buttonLicense , _buttonMachine);
			ConfigureFocus(_buttonNetwork, zoomFactor, "Networking...");
			_buttonNetwork.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Open_Setup_Network(); });

			_buttonMachine.Name = "btnMachine";
			ConfigureButton(_buttonMachine, 7 , 3 , "Machine", ResourceTool.GetURI(IconIDs.ICON_256_SERVICE_MANAGER), ResourceTool.GetURI(IconIDs.ICON_256_SERVICE_MANAGER_DISABLED));
			ConfigurePeers(_buttonMachine, null          , _buttonImage   , _buttonDisc    , _buttonNetwork , _buttonNetwork , _buttonDisc);
			ConfigureFocus(_buttonMachine, zoomFactor, "Machine settings...");
			_buttonMachine.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Open_Setup_Machine(); });

			_buttonDisc.Name = "btnDisc";
			// Disc uses the same icon for both its enabled and disabled images.
			ConfigureButton(_buttonDisc, 9 , 3 , "Disc", ResourceTool.GetURI(IconIDs.ICON_DISC_GOLD), ResourceTool.GetURI(IconIDs.ICON_DISC_GOLD));
			ConfigurePeers(_buttonDisc, null          , _buttonPlexMC  , _buttonRating  , _buttonMachine  , _buttonMachine  , _buttonRating);
			ConfigureFocus(_buttonDisc, zoomFactor, "Disc settings...");
			_buttonDisc.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Open_Setup_Disc(); });

			_buttonRating.Name = "btnRating";
			ConfigureButton(_buttonRating, 1 , 5 , "Rating" , ResourceTool.GetURI(IconIDs.ICON_256_GAMES_KIDS), ResourceTool.GetURI(IconIDs.ICON_256_GAMES_KIDS_DISABLED));
			// Bottom-row buttons have no south peer, and their north peer is the button above them
			// in row 3.
			ConfigurePeers(_buttonRating , _buttonInfo    , null           , _buttonVideo   , _buttonDisc     , _buttonDisc     , _buttonVideo);
			ConfigureFocus(_buttonRating, zoomFactor, "Parental restrictions...");

			// The callback handed to Open_Parental_Password opens the parental setup dialog, and a
			// null dialog ends the flow there. The close handler only writes the new password and
			// rating into core config when the sender is a UIDSetupParental, the close reported
			// success, and the data is a Settings instance.
			_buttonRating.OnClick += new UIDEButton.ClickDelegate(() => {
                Manager.Open_Parental_Password(() =>
                {
	                IUIDialog dialogSetupParental = Manager.Open_Setup_Parental();
                    if (dialogSetupParental == null) return;
                    dialogSetupParental.Helper.OnClosed += (sender, success, data) =>
                    {
                        if (!(sender is UIDSetupParental)) return;
                        if (!success) return;
                        UIDSetupParental.Settings s = data as UIDSetupParental.Settings;
                        if (s == null) return;
                        Manager.Core.Config.ParentalPassword = s.Password;
                        Manager.Core.Config.ParentalRating = s.Rating;
                    };
                });
			});

			_buttonVideo.Name = "btnVideo";
			ConfigureButton(_buttonVideo, 3 , 5 , "TV & Movies", ResourceTool.GetURI(IconIDs.ICON_MODE_VIDEO), ResourceTool.GetURI(IconIDs.ICON_MODE_VIDEO_DISABLED));
			ConfigurePeers(_buttonVideo , _buttonLicense  , null           , _buttonAudio   , _buttonRating  , _buttonRating  , _buttonAudio);
			ConfigureFocus(_buttonVideo, zoomFactor , "TV & Movies settings...");
			_buttonVideo.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Open_Setup_Video(); });
			// Video can receive focus only when the license includes the video mode.
			_buttonVideo.FocusHelper.Enabled = PlayerCore.GetInstance(null).License.Feature_HasMode_Video;

			_buttonAudio.Name = "btnAudio";
			ConfigureButton(_buttonAudio, 5 , 5 , "Music" , ResourceTool.GetURI(IconIDs.ICON_MODE_AUDIO), ResourceTool.GetURI(IconIDs.ICON_MODE_AUDIO_DISABLED));
			ConfigurePeers(_buttonAudio , _buttonNetwork  , null           , _buttonImage   , _buttonVideo   , _buttonVideo   , _buttonImage);
			ConfigureFocus(_buttonAudio, zoomFactor , "Music settings...");
			// No Audio setup dialog is opened here; a click only shows a warning overlay.
			_buttonAudio.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Core.OverlayManager.Show_Warning("TBD: Setup Audio (Music)"); });
			_buttonAudio.FocusHelper.Enabled = PlayerCore.GetInstance(null).License.Feature_HasMode_Audio;
			// This second assignment replaces the license-based value, so Audio always ends up
			// focus-disabled.
			_buttonAudio.FocusHelper.Enabled = false;

			_buttonImage.Name = "btnImage";
			ConfigureButton(_buttonImage, 7 , 5 , "Photos" , ResourceTool.GetURI(IconIDs.ICON_MODE_IMAGE), ResourceTool.GetURI(IconIDs.ICON_MODE_IMAGE_DISABLED));
			ConfigurePeers(_buttonImage , _buttonMachine  , null           , _buttonPlexMC  , _buttonAudio   , _buttonAudio   , _buttonPlexMC);
			ConfigureFocus(_buttonImage, zoomFactor , "Photo settings...");
			_buttonImage.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Core.OverlayManager.Show_Warning("TBD: Setup Image (Photo)"); });
			_buttonImage.FocusHelper.Enabled = PlayerCore.GetInstance(null).License.Feature_HasMode_Image;
			// As with Audio, the Image button ends up focus-disabled whatever its license feature
			// says.
			_buttonImage.FocusHelper.Enabled = false;

			_buttonPlexMC.Name = "btnPlexMC";
			ConfigureButton(_buttonPlexMC, 9 , 5 , "Plex" , ResourceTool.GetURI(IconIDs.ICON_MODE_PLEXMCM), ResourceTool.GetURI(IconIDs.ICON_MODE_PLEXMCM_DISABLED));
			ConfigurePeers(_buttonPlexMC , _buttonDisc    , null           , _buttonInfo    , _buttonImage   , _buttonImage  , _buttonInfo);
			ConfigureFocus(_buttonPlexMC, zoomFactor , "Plex settings...");
			_buttonPlexMC.OnClick += new UIDEButton.ClickDelegate(() => { Manager.Open_Setup_PlexMC(); });
			_buttonPlexMC.FocusHelper.Enabled = PlayerCore.GetInstance(null).License.Feature_HasComponent_PlexMC;

			// Initial focus is set only after all ten buttons have been added to the focus
			// manager.
			FocusMgr.Set(_buttonInfo);

			Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);

			Manager.Core.SkinManager.ApplyButton(_buttonInfo, "Setup_Info", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_buttonLicense, "Setup_License", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_buttonNetwork, "Setup_Network", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_buttonMachine, "Setup_Machine", UISkinStyle.DialogButton);
			// The Plex skin follows the same license feature that enabled its focus, and without
			// that feature it gets the "Blank" skin.
			if (PlayerCore.GetInstance(null).License.Feature_HasComponent_PlexMC)
			{
				Manager.Core.SkinManager.ApplyButton(_buttonPlexMC, "Setup_Plex", UISkinStyle.DialogButton);
			}
			else
			{
				Manager.Core.SkinManager.ApplyButton(_buttonPlexMC, "Blank", UISkinStyle.DialogButton);
			}
			Manager.Core.SkinManager.ApplyButton(_buttonRating, "Setup_ParentalRating", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_buttonDisc, "Setup_Disc", UISkinStyle.DialogButton);
			Manager.Core.SkinManager.ApplyButton(_buttonVideo, "Setup_Video", UISkinStyle.DialogButton);
			// The Audio and Image skins follow their license features, even though both buttons
			// were made focus-disabled above.
			if (PlayerCore.GetInstance(null).License.Feature_HasMode_Audio)
			{
				Manager.Core.SkinManager.ApplyButton(_buttonAudio, "Setup_Audio", UISkinStyle.DialogButton);
			}
			else
			{
				Manager.Core.SkinManager.ApplyButton(_buttonAudio, "Blank", UISkinStyle.DialogButton);
			}
			if (PlayerCore.GetInstance(null).License.Feature_HasMode_Image)
			{
				Manager.Core.SkinManager.ApplyButton(_buttonImage, "Setup_Image", UISkinStyle.DialogButton);
			}
			else
			{
				Manager.Core.SkinManager.ApplyButton(_buttonImage, "Blank", UISkinStyle.DialogButton);
			}
		}
		/// <summary>
		/// A null button is ignored. Otherwise the button is configured, named, added to Host and
		/// registered with the focus manager in that order, so the call order in the constructor
		/// sets the focus manager's order.
		/// </summary>
		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
		{
			if (button == null) return;

			button.Configure(column, row, label, enabledUri, disabledUri, null);
			button.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
			button.RegisterName(button.Name, this);
			Host.Children.Add(button);
			FocusMgr.Add(button);
		}
		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			if (button == null) return;

			// Argument order matters here: north, south, east, west, prev, next.
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}
		/// <summary>
		/// The handlers capture the button, the factor and the message. Gaining focus shows the
		/// message and starts a zoom-in storyboard on this control. Losing focus only zooms out, so
		/// the text stays until another button gains focus. A null storyboard is skipped.
		/// </summary>
		private void ConfigureFocus(IUIDEFocusable focusable, double zoomFactor, string message)
		{
			if (focusable == null) return;

			focusable.FocusHelper.OnFocusGained += sender =>
			{
				_txtbDescription.Text = message;

				Storyboard sbZoomIn = UIDEFocusable.ZoomButtonIn(focusable, zoomFactor);
				if (sbZoomIn != null)
				{
					sbZoomIn.Begin(this);
				}
			};
			focusable.FocusHelper.OnFocusLost += sender =>
			{
				Storyboard sbZoomOut = UIDEFocusable.ZoomButtonOut(focusable, zoomFactor);
				if (sbZoomOut != null)
				{
					sbZoomOut.Begin(this);
				}
			};
		}
		public void PerformLayout(double height, double width)
		{
			// Negative height or width are possible in cases of *minimized* window, during control resizing, etc.
			if (height.Equals(double.NaN)) return;
			// Double.Equals treats NaN as equal to NaN, which == does not, so these checks do
			// catch NaN sizes.
			if (width.Equals(double.NaN)) return;
			// The 50 threshold also rejects zero and negative sizes.
			if (height <= 50) return;
			if (width <= 50) return;

			// Example: with height 1000 and width 1600, the dialog becomes 650 by 880, with corner
			// radius 25 and border thickness 10. Both border values come from the full height
			// passed in, not from the dialog's own height.
			this.Height = height * 0.65;
			this.Width = width * 0.55;

			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);

			// The focus manager gets the full host size, not the dialog's scaled size.
			_focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			// Navigation and activation go through the shared UIDialog handling with this dialog's
			// helper and focus manager. ConsumeAction then runs unconditionally.
			UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
			UIDialog.ConsumeAction(actionReqMsg);
			return;
		}

		public UIDialogManager Manager
		{
			get { return _manager; }
			// The setter is private and is only used by the constructor.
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
		protected void Log(string message, LogLevel level = LogLevel.UNDEFINED)
		{
			// Filtering compares LogLevel values by order, and a message that passes goes to the
			// Logger singleton with this dialog's log source.
			if (level < _logFilter) return;
			Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
		}
	}
}
