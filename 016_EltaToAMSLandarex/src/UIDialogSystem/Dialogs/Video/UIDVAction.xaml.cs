using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;

using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
    /// <summary>
    /// What to do with one program: play it from its start bookmark, resume it where it was left
    /// or from a player's resume point, or open the advanced menu. Playing closes the dialog with
    /// true; Cancel or Escape closes it with false.
    /// </summary>
    public partial class UIDVAction : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// Each button is added to this focus manager as it is configured, so the focus order
        /// follows the order of the ConfigureButton calls.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        private UIDialogHelper _helper = null;
        private UIDialogManager _manager = null;

        private UIDEButton _btnPlay = new UIDEButton();
        private UIDEButton _btnResume = new UIDEButton();
        private UIDEButton _btnBookmarks = new UIDEButton();
        private UIDEButton _btnAdvanced = new UIDEButton();

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public void PerformLayout(double height, double width)
        {
            // NaN sizes come before the host has been measured, and sizes of 50 or less are
            // ignored; the previous size is kept in both cases.
            if (height.Equals(Double.NaN)) { return; }
            if (width.Equals(Double.NaN)) { return; }
            if (height <= 50.0) { return; }
            if (width <= 50.0) { return; }

            this.Height = (height * 0.60);
            this.Width = (width * 0.30);

            _border.CornerRadius = new CornerRadius(height / 40.0);
            _border.BorderThickness = new Thickness(height / 100.0);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        public UIDVAction(
            UIDialogManager manager,
            VProgram vprogram)
        {
            this.InitializeComponent();
            _helper = new UIDialogHelper(this);

            #region validation

            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }
            if (vprogram == null)
            {
                throw new ArgumentNullException("vprogram");
            }

            Manager = manager;

            #endregion

            string swSerialNo = Manager.Core.SnebsClient.SwSerialNo;

            // Resume is offered for every program when setup allows resuming media with several
            // programs; otherwise only for the program of a single-program medium.
            VMedium medium = Manager.Core.VMediumList.FirstOrDefault(m => m.Programs.Contains(vprogram.Guid));
            bool resumeAllowed = Manager.Core.Config.VideoAllowMultiProgramResume ||
                                 ((medium != null) && (medium.Programs.Count == 1));

            _btnPlay.Name = "btnPlay";
            ConfigureButton(_btnPlay, 1, 1, "Play", null, null);
            ConfigurePeers(_btnPlay, _btnAdvanced, _btnResume, null, null, _btnAdvanced, _btnResume);
            ConfigureFocus(_btnPlay, "Play \"" + vprogram.TitleDisplay + "\" from the start");
            _btnPlay.OnClick += delegate()
            {
                Manager.Core.VideoPlayer.Open(
                    StartParameters.FromBookmark(swSerialNo, vprogram.Guid,
                        (vprogram.Bookmarks != null) ? vprogram.Bookmarks.Start : null));
                this.Helper.Close(true, null);
            };

            _btnResume.Name = "btnResume";
            ConfigureButton(_btnResume, 1, 3, "Resume", null, null);
            ConfigurePeers(_btnResume, _btnPlay, _btnBookmarks, null, null, _btnPlay, _btnBookmarks);
            ConfigureFocus(_btnResume, "Resume from where it was left");
            _btnResume.OnClick += delegate()
            {
                // No bookmark and no jump to the movie: the player keeps the resume point.
                Manager.Core.VideoPlayer.Open(new StartParameters(swSerialNo, vprogram.Guid, null, false));
                this.Helper.Close(true, null);
            };
            _btnResume.FocusHelper.Enabled = resumeAllowed;

            _btnBookmarks.Name = "btnBookmarks";
            ConfigureButton(_btnBookmarks, 1, 5, "Bookmarks", null, null);
            ConfigurePeers(_btnBookmarks, _btnResume, _btnAdvanced, null, null, _btnResume, _btnAdvanced);
            ConfigureFocus(_btnBookmarks, "Resume from where one of the players left it...");
            _btnBookmarks.OnClick += delegate()
            {
                IUIDialog d = Manager.Open_Video_Resume(vprogram.Guid);

                if (d == null) { return; }

                d.Helper.OnClosed += delegate(
                    IUIDialog sender,
                    bool success,
                    Object data)
                {
                    // The list's "Please wait..." row is no resume point, and IsValid says so.
                    VBookmarkResume chosen = data as VBookmarkResume;
                    if (!success || chosen == null || !chosen.IsValid()) { return; }

                    // A resume point of a kind FromBookmark does not place (a Blu-ray playlist)
                    // plays from where the player left it, as Resume does.
                    Manager.Core.VideoPlayer.Open(StartParameters.FromBookmark(swSerialNo, vprogram.Guid, chosen) ??
                                                  new StartParameters(swSerialNo, vprogram.Guid, null, false));
                    this.Helper.Close(true, null);
                };
            };
            _btnBookmarks.FocusHelper.Enabled = resumeAllowed;

            _btnAdvanced.Name = "btnAdvanced";
            ConfigureButton(_btnAdvanced, 1, 7, "Advanced", null, null);
            ConfigurePeers(_btnAdvanced, _btnBookmarks, _btnPlay, null, null, _btnBookmarks, _btnPlay);
            ConfigureFocus(_btnAdvanced, "Update or delete this program...");
            _btnAdvanced.OnClick += delegate()
            {
                IUIDialog d = Manager.Open_Video_Advanced(vprogram);

                if (d == null) { return; }

                // Once an update is requested or the program deleted, there is nothing left to do
                // here.
                d.Helper.OnClosed += delegate(
                    IUIDialog sender,
                    bool success,
                    Object data)
                {
                    if (success) { this.Helper.Close(true, null); }
                };
            };
            _btnAdvanced.FocusHelper.Enabled = Manager.Core.Config.VideoShowAdvancedMenus;

            FocusMgr.Set(_btnPlay);

            Manager.Core.SkinManager.ApplyBackground(
                        this._border,
                        UISkinStyle.Dialog);
        }

        private void ConfigureButton(
            UIDEButton button,
            int column, int row,
            String label,
            Uri enabledUri, Uri disabledUri)
        {
            if (button == null) { return; }

            button.Configure(
                column,
                row,
                label,
                enabledUri,
                disabledUri,
                null);
            button.Mode = UIDEButton.ButtonMode.LabelSouth;

            // Name has to be set before this call, because RegisterName uses it.
            button.RegisterName(button.Name, this);

            Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        private void ConfigurePeers(
            IUIDEFocusable button,
            IUIDEFocusable north, IUIDEFocusable south,
            IUIDEFocusable east, IUIDEFocusable west,
            IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null) { return; }

            button.FocusHelper.SetPeers(
                north, south,
                east, west,
                prev, next);
        }

        private void ConfigureFocus(
            IUIDEFocusable focusable,
            String message)
        {
            if (focusable == null) { return; }

            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                this.txtbDescription.Text = message;
            };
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

        #region EventLogger implementation

        private LogMessageSource _logSource = new LogMessageSource(
            "AMS/Landarex",
            "Dialog/Video/Action");
        public LogLevel _logFilter = LogLevel.Undefined;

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
    }
}
