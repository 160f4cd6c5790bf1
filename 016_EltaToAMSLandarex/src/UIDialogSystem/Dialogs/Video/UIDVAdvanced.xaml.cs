/*
 * Presents two actions for one video program: asking for its metadata to be refreshed from the
 * internet, and deleting it. The constructor builds both buttons the same way. ConfigureButton
 * places a button in the Host grid and registers it with the focus manager, ConfigurePeers links
 * the two buttons for focus navigation, and ConfigureFocus shows a hint when a button gains focus.
 * A click checks the program's permission flag and opens a stock confirmation dialog; the agent is
 * called only when that confirmation closes with success. The manager must be non-null, while a
 * null program disables both buttons.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;

using EltaTo.Media.Video;
using EltaTo.Media.Generic;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.Landarex;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
    public partial class UIDVAdvanced : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// Holds both buttons once ConfigureButton adds them; PerformLayout and PerformAction both
        /// pass work on to it.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        private UIDialogHelper _helper = null;
        private UIDialogManager _manager = null;

        private UIDEButton _btnUpdate = new UIDEButton();
        private UIDEButton _btnDelete = new UIDEButton();

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Sizes the dialog to half the given height and 30% of the given width, and scales the
        /// border from the height. Example: 800 by 1200 gives a 400 by 360 dialog with corner
        /// radius 20 and thickness 8.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            // NaN, or any size of 50 or less, leaves the layout and the focus manager untouched.
            // Equals is used because NaN == NaN is false, while Double.NaN.Equals(Double.NaN) is
            // true.
            if (height.Equals(Double.NaN)) { return; }
            if (width.Equals(Double.NaN)) { return; }
            if (height <= 50.0) { return; }
            if (width <= 50.0) { return; }

            this.Height = (height * 0.50);
            this.Width = (width * 0.30);

            _border.CornerRadius = new CornerRadius(height / 40.0);
            _border.BorderThickness = new Thickness(height / 100.0);

            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// Every request is handed to the shared routine with this dialog's helper and focus
        /// manager, then passed to ConsumeAction, in that order.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        public UIDVAdvanced(
            UIDialogManager manager,
            VProgram vprogram)
        {
            // InitializeComponent must run first, because _border, Host and txtbDescription come
            // from the XAML and are used below.
            this.InitializeComponent();
            _helper = new UIDialogHelper(this);

            /****************************/
            /* ready to get things rolling */
            /****************************/
            #region validation

            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            // Set before the buttons are configured, because the click handlers and the skin call
            // at the end read Manager.Core.
            Manager = manager;

            #endregion

            /****************************/
            /* button configuration */
            /****************************/

            _btnUpdate.Name = "btnUpdate";
            // Column 1, row 3 of the Host grid, with no enabled or disabled icon.
            ConfigureButton(_btnUpdate,
                1,
                3,
                "Update Metadata",
                null,
                null);
            // Arguments are north, south, east, west, previous, next; Delete is south and is both
            // previous and next, so cycling moves between the two buttons.
            ConfigurePeers(_btnUpdate,
                null,
                _btnDelete,
                null,
                null,
                _btnDelete,
                _btnDelete);
            ConfigureFocus(_btnUpdate, "Update metadata from internet...");
            _btnUpdate.OnClick += delegate()
            {
                // The handler keeps a reference to vprogram, and with no program a click does
                // nothing.
                if (vprogram == null) { return; }

                // A refused refresh shows a warning and opens no confirmation.
                if (vprogram.AllowRefresh == false)
                {
                    Manager.Core.OverlayManager.Show_Warning(
                        "Update not allowed",
                        "This can be changed in the manager");
                    return;
                }

                IUIDialog d = Manager.Open_Stock_Confirmation(
                        "Warning",
                        "You are about update the video \""
                        + vprogram.TitleDisplay
                        + "\" from the Internet.\r"
                        + "This cannot be undone.",
                        "Proceed & Update",
                        "Update the video \""
                        + vprogram.TitleDisplay
                        + "\"",
                        "Cancel",
                        "Do NOT update video",
                        0.4,
                        0.4);

                // When the manager returns no dialog, the click ends here.
                if (d == null) { return; }

                // Only a successful close of the confirmation starts the refresh; a cancel leaves
                // this dialog open.
                d.Helper.OnClosed += delegate(
                    IUIDialog sender,
                    bool success,
                    Object data)
                {
                    if(success) {

                        try {

                            // The refresh is requested by program Guid through the credentials
                            // agent; any exception is shown as a warning with its message.
                            Manager.Core.GetAgent_IwsCredentials()
                                .RefreshMediumViaProgram(vprogram.Guid);
                            Manager.Core.OverlayManager.Show_UserNotice1(
                                ResourceTool.GetURI(
                                    EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_APPLY),
                                "Update requested");
                        } catch (Exception err) {
                            Manager.Core.OverlayManager.Show_Warning(
                                "Update unavailable",
                                err.Message);
                        }

                        // Reached after either outcome, so this dialog closes with success even
                        // when a warning was shown.
                        this.Helper.Close(true, null);
                    }
                };
            };
            // Both buttons derive Enabled from the same null test on vprogram.
            _btnUpdate.FocusHelper.Enabled =
                (vprogram != null);

            _btnDelete.Name = "btnDelete";
            ConfigureButton(_btnDelete,
                1,
                5,
                "Delete Program",
                null,
                null);
            // Mirrors the Update button: Update is north and is both previous and next.
            ConfigurePeers(_btnDelete,
                _btnUpdate,
                null,
                null,
                null,
                _btnUpdate,
                _btnUpdate);
            ConfigureFocus(_btnDelete, "Delete current video program...");
            _btnDelete.OnClick += delegate()
            {
                // With no program, a click does nothing.
                if (vprogram == null) { return; }

                // A refused delete shows a warning and opens no confirmation.
                if (vprogram.AllowDelete == false)
                {
                    Manager.Core.OverlayManager.Show_Warning(
                        "Delete not allowed",
                        "This can be changed in the manager");
                    return;
                }

                IUIDialog d = Manager.Open_Stock_Confirmation(
                        "Warning",
                        "You are about delete the video \""
                        + vprogram.TitleDisplay
                        + "\"\nThis cannot be undone.",
                        "Proceed & Delete",
                        "Delete the video \""
                        + vprogram.TitleDisplay
                        + "\"",
                        "Cancel",
                        "Do NOT delete video",
                        0.4,
                        0.4);

                if (d == null) { return; }

                d.Helper.OnClosed += delegate(
                    IUIDialog sender,
                    bool success,
                    Object data)
                {
                    if(success) {

                        try {

                            // Deletion is started by program Guid through the edit agent typed to
                            // VProgram. Success closes this dialog as successful; an exception
                            // closes it as unsuccessful after a warning.
                            Manager.Core
                                .GetAgent_EditVideo<VProgram>()
                                .StartDelete(vprogram.Guid);

                            this.Helper.Close(true, null);

                        } catch (Exception err) {

                            Manager.Core.OverlayManager.Show_Warning(
                                "Delete unavailable",
                                err.Message);

                            this.Helper.Close(false, null);
                        }

                    }
                };
            };
            _btnDelete.FocusHelper.Enabled =
                (vprogram != null);

            // Initial focus goes to Update when it is enabled. Both flags come from the same test,
            // so the else branch runs only when both buttons are disabled.
            if (_btnUpdate.FocusHelper.Enabled == true)
            {
                FocusMgr.Set(_btnUpdate);
            }
            else
            {
                FocusMgr.Set(_btnDelete);
            }

            // The dialog skin background is applied to the border last.
            Manager.Core.SkinManager.ApplyBackground(
                        this._border,
                        UISkinStyle.Dialog);
        }

        /// <summary>
        /// Sets the position, label and icons, puts the label below the button, registers its name
        /// in this control's name scope, and adds it to both the grid and the focus manager. A null
        /// button is skipped.
        /// </summary>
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

            // Uses button.Name, so Name must be assigned before this call, as both callers do.
            button.RegisterName(button.Name, this);

            Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// A null button is ignored, while null peers are passed on to SetPeers as given.
        /// </summary>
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

            // Each focus gain writes this button's message into the description block.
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

        /// <summary>
        /// Source and filter used by Log.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource(
            "AMS/Landarex",
            "Dialog/Video/SeriesSort");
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

        protected void Log(string message, LogLevel level = LogLevel.Debug)
        {
            // Messages whose level is below _logFilter are dropped; the rest go to the shared
            // Logger instance.
            if (level < _logFilter) { return; }

            Logger.Instance.Log(
                new LogMessage(
                    _logSource,
                    message,
                    level));
        }

        #endregion
    }
}
