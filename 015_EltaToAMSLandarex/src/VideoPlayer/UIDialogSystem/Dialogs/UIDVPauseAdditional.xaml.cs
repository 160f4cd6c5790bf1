/*
 * Builds a pause sub-menu of five grid buttons, each of which, when clicked, closes the dialog
 * with a `UIDVPause.Parameters` result. Details and Save Zoom close at once with their action, and
 * Close closes with success and no data. Audio and Subtitle first open a selection dialog through
 * the manager. They pass the chosen stream index on only after that dialog closes successfully
 * with an int. Peer wiring defines arrow and previous/next focus movement, and focusing a button
 * writes its hint into the description text.
 */
using System;
using Alvotor.Bluray.Elements;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using System.Windows;
using System.Windows.Controls;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs
{
    public partial class UIDVPauseAdditional : UserControl, IUIDialog, IActionPerformer
    {
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private UIDEButton _btnAudio = new UIDEButton();
        private UIDEButton _btnSubpic = new UIDEButton();
        private UIDEButton _btnDetail = new UIDEButton();
        private UIDEButton _btnZoomSave = new UIDEButton();
        private UIDEButton _btnClose = new UIDEButton();

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        private UIDialogHelper _helper;

        private UIDialogManager _manager;

        public UIDVPauseAdditional(UIDialogManager manager, Guid currentProgramGuid, int currentAudio, int currentSubpic, MediaAttributes mediaAttributes)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            Manager = manager;

            // Gives the control its own name scope so that `RegisterName` in `ConfigureButton` has
            // a scope to register into.
            NameScope.SetNameScope(this, new NameScope());

            _btnAudio.Name = "btnAudio";
            ConfigureButton(_btnAudio, 2, 3, "Audio", null, null);
            // Peer order is north, south, east, west, previous, next; here Subtitle lies south,
            // Details east, Close before and Subtitle after.
            ConfigurePeers(_btnAudio, null, _btnSubpic, _btnDetail, null, _btnClose, _btnSubpic);
            ConfigureFocus(_btnAudio, "Change video's current audio track");
            _btnAudio.OnClick += delegate
            {
                // Does nothing if the manager returns no dialog; otherwise this dialog stays open
                // until the selection dialog reports back.
                IUIDialog uid = Manager.Open_SelectAudioStream(currentAudio, mediaAttributes.Audio.AvailableStreams);
                if (uid != null)
                {
                    uid.Helper.OnClosed += (sender, success, data) =>
                    {
                        if (success && data != null)
                        {
                            // My name and the subdialog's return data's class cannot match
                            try
                            {
                                // Data that is not a boxed int makes the cast throw; the exception
                                // is caught, and this dialog then stays open.
                                Helper.Close(true, new UIDVPause.Parameters(UIDVPause.Action.Audio, (int)data));
                            }
                            catch
                            {
                                // If my data isn't what I expected, ignore it
                            }
                        }
                    };
                }
            };
            // Audio is selectable only when there are at least two streams to choose between.
            _btnAudio.FocusHelper.Enabled = mediaAttributes.Audio.AvailableStreams.Count > 1;

            _btnSubpic.Name = "btnSubpic";
            ConfigureButton(_btnSubpic, 2, 5, "Subtitle", null, null);
            ConfigurePeers(_btnSubpic, _btnAudio, null, _btnZoomSave, null, _btnAudio, _btnDetail);
            ConfigureFocus(_btnSubpic, "Change video's current subtitle");
            _btnSubpic.OnClick += delegate
            {
                IUIDialog uid = Manager.Open_SelectSubpicStream(currentSubpic, mediaAttributes.Video.AvailableSubpicStreams);
                if (uid != null)
                {
                    uid.Helper.OnClosed += (sender, success, data) =>
                    {
                        if (success && data != null)
                        {
                            // My name and the subdialog's return data's class cannot match
                            try
                            {
                                Helper.Close(true, new UIDVPause.Parameters(UIDVPause.Action.Subpic, (int)data));
                            }
                            catch
                            {
                                // If my data isn't what I expected, ignore it
                            }
                        }
                    };
                }
            };
            // Subtitle is selectable as soon as one stream exists, unlike audio.
            _btnSubpic.FocusHelper.Enabled = mediaAttributes.Video.AvailableSubpicStreams.Count > 0;

            _btnDetail.Name = "btnDetail";
            ConfigureButton(_btnDetail, 4, 3, "Details", null, null);
            ConfigurePeers(_btnDetail, null, _btnZoomSave, null, _btnAudio, _btnSubpic, _btnZoomSave);
            ConfigureFocus(_btnDetail, "Toggle the detail visibility on and off");
            _btnDetail.OnClick += delegate
            {
                Helper.Close(true, new UIDVPause.Parameters(UIDVPause.Action.ToggleDetail));
            };

            _btnZoomSave.Name = "btnZoomSave";
            ConfigureButton(_btnZoomSave, 4, 5, "Save Zoom", null, null);
            ConfigurePeers(_btnZoomSave, _btnDetail, _btnClose, null, _btnSubpic, _btnDetail, _btnClose);
            ConfigureFocus(_btnZoomSave, "Save current zoom setting for current program");
            _btnZoomSave.OnClick += delegate
            {
                // Passes the program GUID captured at construction, so the result names the
                // program that was current when the menu opened.
                Helper.Close(true, new UIDVPause.Parameters(UIDVPause.Action.ZoomSave, currentProgramGuid));
            };

            _btnClose.Name = "btnClose";
            ConfigureButton(_btnClose, 4, 7, "Close", null, null);
            ConfigurePeers(_btnClose, _btnZoomSave, null, null, _btnSubpic, _btnZoomSave, _btnAudio);
            ConfigureFocus(_btnClose, "Close all menus but remain paused. (Play to resume)");
            _btnClose.OnClick += delegate
            {
                // Closes as a success but with null data, so no `UIDVPause` action is requested.
                Helper.Close(true, null);
            };

            FocusMgr.Set(_btnAudio);
        }

        /// <summary>
        /// The button's `Name` must already be set, because it is registered under that name here;
        /// a null button is skipped.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
            {
                return;
            }
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.Mode = UIDEButton.ButtonMode.LabelSouth;
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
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
        /// Each button gets its own hint through the closure over `message`.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null)
            {
                return;
            }
            focusable.FocusHelper.OnFocusGained += sender => _txtbDescription.Text = message;
        }

        #region IActionPerformer

        /// <summary>
        /// Ignores NaN sizes and sizes of 50 or less. Otherwise it takes 40% of the height and 50%
        /// of the width; a height of 600 gives corner radius 15 and border 6. The focus manager
        /// still receives the full size.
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

            // Typically 40%x50%
            Height = height * 0.4;
            Width = width * 0.5;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// Unlike the playlist dialog, no key is handled here; every action goes through the shared
        /// handler and is then consumed.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion IActionPerformer

        #region IUIDialog

        public UIDialogManager Manager
        {
            get
            {
                return _manager;
            }

            private set
            {
                _manager = value;
            }
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        #endregion IUIDialog

        #region Logging

        /// <summary>
        /// Tags every message from this dialog in the shared logger.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/LandarexVideoPlayer", "Dialog/Pause/Bookmarks");
        public LogMessageSource LogSource
        {
            get
            {
                return _logSource;
            }

            set
            {
                _logSource = value;
            }
        }

        public LogLevel _logFilter = PlayerLogLevels.Default;
        public LogLevel LogFilter
        {
            get
            {
                return _logFilter;
            }

            set
            {
                _logFilter = value;
            }
        }

        /// <summary>
        /// Drops messages whose level is below `_logFilter`; the rest go to the shared `Logger`
        /// instance.
        /// </summary>
        protected void Log(string message, LogLevel level = PlayerLogLevels.DEFAULT_LOG_LEVEL)
        {
            if (level < _logFilter)
            {
                return;
            }

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion Logging
    }
}
