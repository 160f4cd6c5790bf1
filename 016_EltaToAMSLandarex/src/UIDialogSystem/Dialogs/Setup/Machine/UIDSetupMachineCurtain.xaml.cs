/*
 * Provides the setup dialog that lets the user replace the curtain image with one brought on a
 * drive, or remove the replacement again. The constructor builds two buttons, Import and Restore
 * Original, registers them with the focus manager and links them as each other's navigation peers.
 * Both click handlers share one FileInfo for the user-specific copy of the image. Import searches
 * drive roots for the file, copies it over that path and refreshes the curtain. Restore deletes
 * that copy and refreshes again. Restore is enabled only while the copy exists, so its state is
 * recomputed after every file operation.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

#pragma warning disable 1591

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    /// <summary>
    /// Manage Curtain settings for Landarex Core
    /// </summary>
    /// 
    public partial class UIDSetupMachineCurtain : UserControl, IUIDialog, IActionPerformer
    {
        // -------------------------------------------------------------------------------------
        // Non-resource members
        // -------------------------------------------------------------------------------------

        private readonly UIDFocusManager _focusMgr = new UIDFocusManager();
        /// <summary>
        /// Import sits in grid column 3 and Reset in column 1, both in row 5 (set in the
        /// constructor).
        /// </summary>
        private readonly UIDEButton _btnImport = new UIDEButton();
        private readonly UIDEButton _btnReset = new UIDEButton();

        private UIDialogHelper _helper;
        private UIDialogManager _manager;

        /// <summary>
        /// Name and extension are joined as "Curtain.jpg". That single name is used both as the
        /// user copy's name and as the name searched for on drives.
        /// </summary>
        private const string FILENAME = "Curtain";
        private const string FILEEXT = "jpg";

        // -------------------------------------------------------------------------------------
        // Interface implementations
        // -------------------------------------------------------------------------------------

        #region IUIDialog

        /// <summary>
        /// The UIDialogHelper to use.
        /// </summary>
        public UIDialogHelper Helper
        {
            get
            {
                return _helper;
            }
        }

        /// <summary>
        /// Perform layout
        /// </summary>
        /// <param name="height">Layout height</param>
        /// <param name="width">Layout width</param>
        public void PerformLayout(double height, double width)
        {
            // Double.Equals treats NaN as equal to NaN, unlike ==, so these checks do catch an
            // unmeasured size and leave the layout unchanged.
            if (height.Equals(Double.NaN)) { return; }
            if (width.Equals(Double.NaN)) { return; }

            // Sizes of 50 or less are ignored, so a transient tiny measure does not shrink the
            // dialog or its border.
            if (height <= 50) { return; }
            if (width <= 50) { return; }

            // For a 800 x 1280 area, the dialog becomes 480 high and 576 wide, with corner radius
            // 20 and border thickness 8.
            Height = height * 0.6;
            Width = width * 0.45;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            // The focus manager gets the full area size, not the scaled dialog size.
            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// Perform the provided action
        /// </summary>
        /// <param name="actionReqMsg"></param>
        /// <returns></returns>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The shared dialog handler acts on the message first. The message is then consumed in
            // every case, whatever the handler did.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region IControlAndLoggable
        /// <summary>
        /// Manager running this pane
        /// </summary>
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

        /// <summary>
        /// Focus Manager
        /// </summary>
        public UIDFocusManager FocusMgr
        {
            get
            {
                return _focusMgr;
            }
        }

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/LookFeel");
        public LogLevel _logFilter = LogLevel.Alert;

        /// <summary>
        /// Log Source
        /// </summary>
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

        /// <summary>
        /// Log Filter
        /// </summary>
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
        /// Helper method for logging messages.
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="level">Level; if unspecified, uses default logger level</param>
        protected void Log(string message, LogLevel level = LogLevel.Undefined)
        {
            // Compares the numeric enum values. Messages below the filter, which starts at Alert,
            // are dropped before reaching the shared logger.
            if ((int)level < (int)_logFilter) { return; }
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        // -------------------------------------------------------------------------------------
        // Constructor
        // -------------------------------------------------------------------------------------

        /// <summary>
        /// Create UIDSetup_MachineCurtain with the specified manager
        /// </summary>
        /// <param name="manager">Manager</param>
        public UIDSetupMachineCurtain(UIDialogManager manager)
        {
            InitializeComponent();

            // The helper is created before the null check, so a null manager throws only after the
            // XAML has been initialized.
            _helper = new UIDialogHelper(this);

            if(manager == null) 
            { 
                throw new ArgumentNullException("manager"); 
            }

            Manager = manager;

            // Resolved once and captured by both click handlers. Import writes this path and Reset
            // deletes it.
            FileInfo userFile = manager.Core.UserSpecificDataLocation.GetFileInfo(FILENAME + "." + FILEEXT);

            // btnImport
            _btnImport.Name = "btnImport";
            _btnImport.Mode = UIDEButton.ButtonMode.LabelSouth;

            ConfigureButton(_btnImport, 3, 5, "Import", null, null);
            // Import's west, previous and next peers are all Reset, so any sideways or sequential
            // move jumps between the two buttons.
            ConfigurePeers(_btnImport,
                                null, null, null, 
                                _btnReset, 
                                _btnReset, _btnReset);
            ConfigureFocus(_btnImport, "Import curtain from USB drive");

            _btnImport.OnClick += () =>
            {
                // FetchFile looks only for a file named exactly "Curtain.jpg" (the name the video player reads) in drive roots.
                FileInfo found = FetchFile(FILENAME + "." + FILEEXT);
                if(found == null)
                {
                    manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "Image not found");
                    return;
                }

                try
                {
                    // Overwrites any earlier import. The curtain is refreshed only after the copy
                    // has succeeded.
                    found.CopyTo(userFile.FullName, true);
                    manager.Core.VideoPlayer.RefreshCurtain();
                    _btnReset.FocusHelper.Enabled = userFile.ReallyExists();
                }
                catch
                {
                    // Any copy or refresh failure ends here with a notice. The Reset state is then
                    // left as it was before the click.
                    manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "Unable to apply image");
                }
            };

            // btnReset
            _btnReset.Name = "btnReset";
            _btnReset.Mode = UIDEButton.ButtonMode.LabelSouth;

            ConfigureButton(_btnReset, 1, 5, "Restore Original", null, null);
            // Mirrors Import's peers, with Reset's east, previous and next pointing back to
            // Import.
            ConfigurePeers(_btnReset,
                                null, null, _btnImport,
                                null,
                                _btnImport, _btnImport);
            ConfigureFocus(_btnReset, "Restore the original curtain");

            _btnReset.OnClick += () =>
            {
                // A click does nothing when no user copy exists, so a stale Reset click cannot
                // raise an error.
                if (userFile.Exists)
                {
                    try
                    {
                        userFile.Delete();
                        manager.Core.VideoPlayer.RefreshCurtain();

                        _btnReset.FocusHelper.Enabled = userFile.ReallyExists();

                        // Once the copy is gone, Reset is disabled. Focus is moved to Import so it
                        // does not stay on a disabled button.
                        if(!_btnReset.FocusHelper.Enabled)
                        {
                            FocusMgr.Set(_btnImport);
                        }
                    }
                    catch
                    {
                        manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "Unable to apply image");
                    }
                }
            };

            // Initial state: Restore Original is available only when a user copy already exists
            // from an earlier import.
            _btnReset.FocusHelper.Enabled = userFile.ReallyExists();

            FocusMgr.Set(_btnImport);

            // ApplyBackgroundChroma
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        // -------------------------------------------------------------------------------------
        // Setup Helper Methods
        // -------------------------------------------------------------------------------------
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if(button == null) { return; }

            // The trailing null is passed through to the button's own Configure.
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            // Registers the button's name in this control's name scope, then places it in the Host
            // panel and adds it to focus navigation.
            button.RegisterName(button.Name, this);
            // ReSharper disable once PossibleNullReferenceException
            Host.Children.Add(button);

            FocusMgr.Add(button);
        }

        private void ConfigurePeers(IUIDEFocusable button, 
                                    IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, 
                                    IUIDEFocusable prev, IUIDEFocusable next)
        {
            if(button == null) { return; }

            // Peer order is north, south, east, west, previous, next.
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if(focusable == null) { return; }

            // Each focus change swaps in the focused button's text, so the description always
            // matches the current button.
            focusable.FocusHelper.OnFocusGained += delegate
            {
                _txtbDescription.Text = message;
            };
        }

        private void _txtbInstructions_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the dialog's own Height, set in PerformLayout. For Height 480 the font size is
            // about 21.8.
            _txtbInstructions.FontSize = Height / 22;
        }

        private FileInfo FetchFile(string fqFilename)
        {
            // Searches removable drives first, then fixed drives, each in GetDrives order. The
            // first root holding the file wins. Only drive roots are examined, and other drive
            // types are never searched. Returns null when nothing matches.
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach(DriveInfo drive in drives)
            {
                if(drive.DriveType != DriveType.Removable) { continue; }

                FileInfo file = drive.RootDirectory.GetFileInfo(fqFilename);
                if (file.ReallyExists()) { return file; }
            }

            foreach(DriveInfo drive in drives)
            {
                if(drive.DriveType != DriveType.Fixed) { continue; }

                FileInfo file = drive.RootDirectory.GetFileInfo(fqFilename);
                if (file.ReallyExists()) { return file; }
            }

            return null;
        }
    }
}
