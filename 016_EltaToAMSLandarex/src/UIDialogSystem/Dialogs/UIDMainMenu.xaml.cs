/*
 * Builds the main-menu dialog: a grid of twelve image buttons that either close the dialog with an
 * action request as its result or open another dialog. The constructor places and labels each
 * button with ConfigureButton, links it to its keyboard neighbours with ConfigurePeers, and hooks
 * its description text and zoom animations with ConfigureFocus. It then enables or disables each
 * button from the license, the current player mode, the configuration, the description strings
 * passed in and the optical drives found, picks the first focus and applies skins. PerformLayout
 * sizes the dialog to its host, and PerformAction hands navigation messages to the shared dialog
 * helpers using this dialog's Helper and FocusMgr.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Alvotor.Logging;
using Alvotor.Win32.OpticalDrive;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.ParentalControl;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.Media.Generic;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs
{
    public partial class UIDMainMenu : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// Created in the constructor right after InitializeComponent; the click handlers close the
        /// dialog through it, passing success and an optional ActionRequestMessage as the result
        /// data.
        /// </summary>
        private UIDialogHelper _helper;
        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Sizes the dialog to 60% of the given area, with border rounding and thickness taken from
        /// the full height: height 1000 and width 1600 give Height 600, Width 960, CornerRadius 25
        /// and BorderThickness 10.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            // Double.Equals treats NaN as equal to NaN (unlike ==), so an unmeasured size returns
            // early and leaves the previous layout in place; sizes of 50 or less are skipped the
            // same way.
            if (height.Equals(double.NaN)) return;
            if (width.Equals(double.NaN)) return;
            if (height <= 50) return;
            if (width <= 50) return;

            Height = height * 0.6;
            Width = width * 0.6;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            // The focus manager gets the unscaled height and width, not the 60% values set above.
            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// Every message goes first to the shared UIDialog.PerformAction with this dialog's helper
        /// and focus manager, then always to ConsumeAction, in that order.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        /// <summary>
        /// Set only once, in the constructor, after the null check; the button handlers and
        /// skinning all reach the core through it.
        /// </summary>
        private UIDialogManager _manager;
        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        /// <summary>
        /// Each button joins this manager in ConfigureButton, in the order the constructor
        /// configures them, and the constructor picks the first focused button.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        /// <summary>
        /// The buttons exist from field initialization; the constructor fills in name, mode, grid
        /// cell, icons, peers, focus behaviour, click action and enabled state for each.
        /// </summary>
        private UIDEButton _btnRating = new UIDEButton();
        private UIDEButton _btnVideo = new UIDEButton();
        private UIDEButton _btnAudio = new UIDEButton();
        private UIDEButton _btnImage = new UIDEButton();
        private UIDEButton _btnPlexMC = new UIDEButton();
        private UIDEButton _btnSetup = new UIDEButton();
        private UIDEButton _btnJump = new UIDEButton();
        private UIDEButton _btnFilter = new UIDEButton();
        private UIDEButton _btnSort = new UIDEButton();
        private UIDEButton _btnDetail = new UIDEButton();
        private UIDEButton _btnDisc = new UIDEButton();
        private UIDEButton _btnPower = new UIDEButton();

        #region Logging
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Main Menu");
        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }
        /// <summary>
        /// Defaults to Error, so Log drops messages ranked below Error unless the filter is
        /// lowered.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Error;
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }
        /// <summary>
        /// Drops any message whose level ranks below the current filter; a call without a level
        /// uses LogLevel.All and goes through the same comparison.
        /// </summary>
        protected void Log(String message, LogLevel level = LogLevel.All)
        {
            if (level < _logFilter)
                return;
            var logger = Logger.GetInstance();
            logger.Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        /// <summary>
        /// The three description strings serve both as the focus text of the Filter, Sort and
        /// Detail buttons and as their switch: a null or empty string disables that button.
        /// </summary>
        public UIDMainMenu(UIDialogManager manager, string descriptionFilter, string descriptionSort, string descriptionDetail)
        {
            this.InitializeComponent();
            _helper = new UIDialogHelper(this);

            #region Validation
            // Checked after InitializeComponent and helper creation; a null manager throws
            // ArgumentNullException before any button is configured.
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            Manager = manager;
            #endregion

            #region Controls
            // Gives the control its own name scope, into which ConfigureButton registers each
            // button's Name, so the twelve names must differ.
            NameScope.SetNameScope(this, new NameScope());
            // The same factor is used to zoom a button in on focus gain and back out on focus
            // loss.
            double zoomFactor = 1.20;

            _btnRating.Name = "btnRating";
            _btnRating.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnRating,
                            1, 3,
                            "Rating",
                            ResourceTool.GetURI(IconIDs.ICON_256_GAMES_KIDS),
                            ResourceTool.GetURI(IconIDs.ICON_256_GAMES_KIDS_DISABLED));
            // Arguments are north, south, east, west, prev, next. Row 3 buttons have no north and
            // row 5 buttons no south; east and next run left to right along row 3, continue from
            // Setup into Jump on row 5, and Power leads back to Rating.
            ConfigurePeers(_btnRating, null, _btnJump, _btnVideo, _btnDisc, _btnPower, _btnVideo);
            ConfigureFocus(_btnRating, zoomFactor, "Temporarily lift parental restrictions...");
            // Asks for the parental password first; the callback then opens the reinstate dialog
            // if restrictions are currently lifted, or the lift dialog otherwise. A null dialog
            // ends the flow. The core state changes, and this menu closes with success and no
            // action message, only when the second dialog closes successfully.
            _btnRating.OnClick += () =>
                                      {
                                          Manager.Open_Parental_Password(() =>
                                                                             {
                                                                                 IUIDialog dialog = null;
                                                                                 if (Manager.Core.IsParentalRestrictionLifted())
                                                                                 {
                                                                                     dialog = Manager.Open_Parental_ReinstateRestriction();

                                                                                     if (dialog == null)
                                                                                         return;
                                                                                     dialog.Helper.OnClosed += delegate(IUIDialog sender, Boolean success, Object data)
                                                                                                                    {
                                                                                                                        if (success)
                                                                                                                        {
                                                                                                                            Manager.Core.ReinstateParentalRestriction();
                                                                                                                            Helper.Close(true, null);
                                                                                                                        }
                                                                                                                    };
                                                                                 }
                                                                                 else
                                                                                 {
                                                                                     dialog = Manager.Open_Parental_LiftRestriction();

                                                                                     if (dialog == null)
                                                                                         return;
                                                                                     dialog.Helper.OnClosed += delegate(IUIDialog sender, Boolean success, Object data)
                                                                                                                    {
                                                                                                                        // The lift dialog must return an int of minutes:
                                                                                                                        // data 30 lifts restrictions for
                                                                                                                        // TimeSpan.FromMinutes(30). Any other data type
                                                                                                                        // leaves restrictions and this menu unchanged.
                                                                                                                        if (success && (data is int))
                                                                                                                        {
                                                                                                                            Manager.Core.LiftParentalRestriction(TimeSpan.FromMinutes((int) data));
                                                                                                                            Helper.Close(true, null);
                                                                                                                        }
                                                                                                                    };
                                                                                 }
                                                                             });
                                      };
            // Unlocking is only offered when a parental rating other than NotRated is configured.
            _btnRating.FocusHelper.Enabled = (Manager.Core.Config.ParentalRating != AudienceRating.NotRated);

            _btnVideo.Name = "btnVideo";
            _btnVideo.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnVideo,
                            3, 3,
                            "TV & Movies",
                            ResourceTool.GetURI(IconIDs.ICON_MODE_VIDEO),
                            ResourceTool.GetURI(IconIDs.ICON_MODE_VIDEO_DISABLED));
            ConfigurePeers(_btnVideo, null, _btnFilter, _btnAudio, _btnRating, _btnRating, _btnAudio);
            ConfigureFocus(_btnVideo, zoomFactor, "Display TV & Movies...");
            // Closing with success hands the mode-change request back as the dialog's result data
            // instead of acting on it here.
            _btnVideo.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Mode_Video, PlayerActionSource.UserInterface));
            // The license decides first; the mode check after it can only switch the button off,
            // so the menu never offers the mode the player is already in.
            _btnVideo.FocusHelper.Enabled = PlayerCore.GetInstance().License.Feature_HasMode_Video;
            if (Manager.Core.MainManager.Mode == PlayerModes.Video)
                _btnVideo.FocusHelper.Enabled = false;

            _btnAudio.Name = "btnAudio";
            _btnAudio.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnAudio,
                            5, 3,
                            "Music",
                            ResourceTool.GetURI(IconIDs.ICON_MODE_AUDIO),
                            ResourceTool.GetURI(IconIDs.ICON_MODE_AUDIO_DISABLED));
            ConfigurePeers(_btnAudio, null, _btnSort, _btnImage, _btnVideo, _btnVideo, _btnImage);
            ConfigureFocus(_btnAudio, zoomFactor, "Display Music...");
            _btnAudio.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Mode_Audio, PlayerActionSource.UserInterface));
            _btnAudio.FocusHelper.Enabled = PlayerCore.GetInstance().License.Feature_HasMode_Audio;
            if (Manager.Core.MainManager.Mode == PlayerModes.Audio)
                _btnAudio.FocusHelper.Enabled = false;

            _btnImage.Name = "btnImage";
            _btnImage.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnImage,
                            7, 3,
                            "Photos",
                            ResourceTool.GetURI(IconIDs.ICON_MODE_IMAGE),
                            ResourceTool.GetURI(IconIDs.ICON_MODE_IMAGE_DISABLED));
            ConfigurePeers(_btnImage, null, _btnDetail, _btnPlexMC, _btnAudio, _btnAudio, _btnPlexMC);
            ConfigureFocus(_btnImage, zoomFactor, "Display Photos...");
            _btnImage.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Mode_Image, PlayerActionSource.UserInterface));
            _btnImage.FocusHelper.Enabled = PlayerCore.GetInstance().License.Feature_HasMode_Image;
            if (Manager.Core.MainManager.Mode == PlayerModes.Image)
                _btnImage.FocusHelper.Enabled = false;

            _btnPlexMC.Name = "btnPlexMC";
            _btnPlexMC.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnPlexMC,
                            9, 3,
                            "PlexMC",
                            ResourceTool.GetURI(IconIDs.ICON_MODE_PLEXMC),
                            ResourceTool.GetURI(IconIDs.ICON_MODE_PLEXMC_DISABLED));
            ConfigurePeers(_btnPlexMC, null, _btnDisc, _btnSetup, _btnImage, _btnImage, _btnSetup);
            ConfigureFocus(_btnPlexMC, zoomFactor, "Switch into PlexMC...");
            _btnPlexMC.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Mode_PlexMC, PlayerActionSource.UserInterface));
            // PlexMC is gated by the license alone, with no current-mode check.
            _btnPlexMC.FocusHelper.Enabled = PlayerCore.GetInstance().License.Feature_HasComponent_PlexMC;

            _btnSetup.Name = "btnSetup";
            _btnSetup.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnSetup,
                            11, 3,
                            "Setup",
                            ResourceTool.GetURI(IconIDs.ICON_MODE_SETUP),
                            ResourceTool.GetURI(IconIDs.ICON_MODE_SETUP_DISABLED));
            ConfigurePeers(_btnSetup, null, _btnPower, _btnJump, _btnPlexMC, _btnPlexMC, _btnJump);
            ConfigureFocus(_btnSetup, zoomFactor, "Enter Setup...");
            _btnSetup.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Mode_Setup, PlayerActionSource.UserInterface));
            // Setup is disabled while ODVideoImport is set, and enabled when it is null.
            _btnSetup.FocusHelper.Enabled = !(Manager.Core.ODVideoImport != null);

            _btnJump.Name = "btnJump";
            _btnJump.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnJump,
                            1, 5,
                            "Jump",
                            ResourceTool.GetURI(IconIDs.ICON_256_SORT),
                            ResourceTool.GetURI(IconIDs.ICON_256_SORT_DISABLED));
            // Jump gets no enabled assignment here, so it keeps the button's default state; it is
            // also the initial focus fallback.
            ConfigurePeers(_btnJump, _btnRating, null, _btnFilter, _btnSetup, _btnSetup, _btnFilter);
            ConfigureFocus(_btnJump, zoomFactor, "Jump to TV & Movies by letter");
            _btnJump.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.LetterJump_Show, PlayerActionSource.UserInterface));

            _btnFilter.Name = "btnFilter";
            _btnFilter.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnFilter,
                            3, 5,
                            "Filter",
                            ResourceTool.GetURI(IconIDs.ICON_256_FILTER),
                            ResourceTool.GetURI(IconIDs.ICON_256_FILTER_DISABLED));
            ConfigurePeers(_btnFilter, _btnVideo, null, _btnSort, _btnJump, _btnJump, _btnSort);
            ConfigureFocus(_btnFilter, zoomFactor, descriptionFilter);
            _btnFilter.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Filter_Show, PlayerActionSource.UserInterface));
            // An empty description both blanks the focus text and disables the button.
            _btnFilter.FocusHelper.Enabled = !String.IsNullOrEmpty(descriptionFilter);

            _btnSort.Name = "btnSort";
            _btnSort.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnSort,
                            5, 5,
                            "Sort",
                            ResourceTool.GetURI(IconIDs.ICON_256_SORT),
                            ResourceTool.GetURI(IconIDs.ICON_256_SORT_DISABLED));
            ConfigurePeers(_btnSort, _btnAudio, null, _btnDetail, _btnFilter, _btnFilter, _btnDetail);
            ConfigureFocus(_btnSort, zoomFactor, descriptionSort);
            _btnSort.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Sort_Show, PlayerActionSource.UserInterface));
            _btnSort.FocusHelper.Enabled = !String.IsNullOrEmpty(descriptionSort);

            _btnDetail.Name = "btnDetail";
            _btnDetail.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnDetail,
                            7, 5,
                            "Detail",
                            ResourceTool.GetURI(IconIDs.ICON_256_DEMO),
                            ResourceTool.GetURI(IconIDs.ICON_256_DEMO_DISABLED));
            ConfigurePeers(_btnDetail, _btnImage, null, _btnDisc, _btnSort, _btnSort, _btnDisc);
            ConfigureFocus(_btnDetail, zoomFactor, descriptionDetail);
            _btnDetail.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Detail_Show, PlayerActionSource.UserInterface));
            _btnDetail.FocusHelper.Enabled = !String.IsNullOrEmpty(descriptionDetail);

            _btnDisc.Name = "btnDisc";
            _btnDisc.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnDisc,
                            9, 5,
                            "Disc",
                            ResourceTool.GetURI(IconIDs.ICON_DISC_GOLD),
                            ResourceTool.GetURI(IconIDs.ICON_DISC_SILVER));
            ConfigurePeers(_btnDisc, _btnPlexMC, null, _btnPower, _btnDetail, _btnDetail, _btnPower);
            ConfigureFocus(_btnDisc, zoomFactor, "Look at the disc in the drive...");
            _btnDisc.OnClick += () => Helper.Close(true, new ActionRequestMessage(PlayerAction.Disc_Show, PlayerActionSource.UserInterface));
            // Enabled only when at least one real optical drive is reported; the gold and silver
            // disc icons serve as enabled and disabled images.
            _btnDisc.FocusHelper.Enabled = OpticalDriveTool.GetRealOpticalDrives().Count > 0;

            _btnPower.Name = "btnPower";
            _btnPower.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnPower,
                            11, 5,
                            "Power",
                            ResourceTool.GetURI(IconIDs.ICON_256_EXIT),
                            ResourceTool.GetURI(IconIDs.ICON_256_EXIT_DISABLED));
            ConfigurePeers(_btnPower, _btnSetup, null, _btnRating, _btnDisc, _btnDisc, _btnRating);
            ConfigureFocus(_btnPower, zoomFactor, "Restart or turn off machine");
            // Unlike the other buttons, Power leaves this menu open and opens the power dialog
            // through the manager.
            _btnPower.OnClick += () => Manager.Open_Power();
            _btnPower.FocusHelper.Enabled = Manager.Core.Config.ShowPowerButton;
            // A disabled Power button is hidden, which keeps its grid cell reserved; no other
            // button's Visibility is changed here.
            if (_btnPower.FocusHelper.Enabled == true)
                _btnPower.Visibility = Visibility.Visible;
            else
                _btnPower.Visibility = Visibility.Hidden;

            // Focus starts on the first enabled of Rating, Video, Audio, Image and PlexMC,
            // otherwise on Jump whatever its state. With no parental rating configured, the player
            // already in video mode and audio licensed, focus lands on Audio.
            if ((_btnRating.FocusHelper.Enabled) == true)
                FocusMgr.Set(_btnRating);
            else if (_btnVideo.FocusHelper.Enabled == true)
                FocusMgr.Set(_btnVideo);
            else if (_btnAudio.FocusHelper.Enabled == true)
                FocusMgr.Set(_btnAudio);
            else if (_btnImage.FocusHelper.Enabled == true)
                FocusMgr.Set(_btnImage);
            else if (_btnPlexMC.FocusHelper.Enabled == true)
                FocusMgr.Set(_btnPlexMC);
            else
                FocusMgr.Set(_btnJump);
            #endregion

            // Skins are applied after all controls exist. Audio, Image and PlexMC get the "Blank"
            // skin key when the license lacks their feature; Video is skinned as Mode_Video
            // without a license check.
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
            Manager.Core.SkinManager.ApplyButton(_btnRating, "UnlockParentalRating", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnVideo, "Mode_Video", UISkinStyle.DialogButton);
            if (PlayerCore.GetInstance().License.Feature_HasMode_Audio == true)
                Manager.Core.SkinManager.ApplyButton(_btnAudio, "Mode_Audio", UISkinStyle.DialogButton);
            else
                Manager.Core.SkinManager.ApplyButton(_btnAudio, "Blank", UISkinStyle.DialogButton);
            if (PlayerCore.GetInstance().License.Feature_HasMode_Image == true)
                Manager.Core.SkinManager.ApplyButton(_btnImage, "Mode_Image", UISkinStyle.DialogButton);
            else
                Manager.Core.SkinManager.ApplyButton(_btnImage, "Blank", UISkinStyle.DialogButton);
            if (PlayerCore.GetInstance().License.Feature_HasComponent_PlexMC == true)
                Manager.Core.SkinManager.ApplyButton(_btnPlexMC, "Mode_Plex", UISkinStyle.DialogButton);
            else
                Manager.Core.SkinManager.ApplyButton(_btnPlexMC, "Blank", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnSetup, "Mode_Setup", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnJump, "Jump_Alpha", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnFilter, "Filter", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnSort, "Sort", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnDetail, "Detail", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnDisc, "Disc", UISkinStyle.DialogButton);
            Manager.Core.SkinManager.ApplyButton(_btnPower, "Power", UISkinStyle.DialogButton);
        }

        /// <summary>
        /// Places a button in the Host grid at the given column and row, sets its label and
        /// enabled/disabled icons, registers its Name in this control's name scope, adds it to Host
        /// and then to the focus manager. A null button is ignored.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
            {
                return;
            }

            #region Controls
            button.SetValue(Grid.ColumnProperty, column);
            button.SetValue(Grid.RowProperty, row);

            button.Label = label;
            button.EnabledUri = enabledUri;
            button.DisabledUri = disabledUri;

            // Uses the Name set just before the call, so callers must assign Name first; WPF
            // throws on registering a name already taken in the scope.
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);

            FocusMgr.Add(button);
            #endregion
        }

        /// <summary>
        /// Stores the six neighbours a button moves focus to; edge directions are passed as null. A
        /// null button is ignored.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button,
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

            #region Controls
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
            #endregion
        }

        /// <summary>
        /// On focus gain, writes the message into the shared description text and starts a zoom-in
        /// storyboard; on focus loss, starts the matching zoom-out. The handlers capture focusable,
        /// zoomFactor and message, so each button keeps its own text; a null message sets the
        /// description Text to null.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, double zoomFactor, string message)
        {
            if (focusable == null)
            {
                return;
            }

            #region Controls
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
                                                   {
                                                       _txtbDescription.Text = message;
                                                       // The helper may return no storyboard, and then
                                                       // nothing is started; a returned one is begun with
                                                       // this dialog as its containing object.
                                                       Storyboard storyboard = UIDEFocusable.ZoomButtonIn(focusable, zoomFactor);
                                                       if (storyboard != null)
                                                           storyboard.Begin(this);
                                                   };
            focusable.FocusHelper.OnFocusLost += delegate(IUIDEFocusable sender)
                                                 {
                                                     Storyboard storyboard = UIDEFocusable.ZoomButtonOut(focusable, zoomFactor);
                                                     if (storyboard != null)
                                                         storyboard.Begin(this);
                                                 };
            #endregion
        }
    } // class
} // namespace
