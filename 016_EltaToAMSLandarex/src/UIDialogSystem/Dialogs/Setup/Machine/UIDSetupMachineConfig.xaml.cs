/*
 * Backs up, restores or deletes the machine's configuration data files through a zip archive at
 * the root of removable drives, from a setup dialog with three buttons. The constructor creates
 * each button, places it in the Host grid, registers it with the focus manager, sets its
 * navigation peers, sets the description and instructions text shown on focus, and attaches its
 * click handler. Each handler asks ConfigurationBackupRestoreTool.Files for a map from file name
 * to the folder holding that file. Backup and Restore stream data through SharpZipLib by way of
 * AddToZip and ExtractFromZip. After a restore or reset, ReassessButtonAvailability enables Backup
 * and Reset only while the core's config file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.Config;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachineConfig : UserControl, IUIDialog, IActionPerformer
    {
        #region Attributes

        /// <summary>
        /// Built in the constructor around this control, exposed through Helper and handed to
        /// UIDialog.PerformAction together with the focus manager.
        /// </summary>
        private UIDialogHelper _helper = null;

        private UIDialogManager _manager = null;

        /// <summary>
        /// Every button is added to it in ConfigureButton, and it receives the full unscaled size
        /// in PerformLayout.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        /// <summary>
        /// The buttons are created when the fields initialise, so ConfigurePeers can already point
        /// at _btnImport and _btnReset before those buttons are configured.
        /// </summary>
        private UIDEButton _btnExport = new UIDEButton();
        private UIDEButton _btnImport = new UIDEButton();
        private UIDEButton _btnReset = new UIDEButton();

        #endregion

        #region Debugging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/LookFeel");
        /// <summary>
        /// Backs LogFilter; Log drops any message whose level orders below this value.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Debug;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the dialog for the given dialog manager.
        /// </summary>
        public UIDSetupMachineConfig(UIDialogManager manager)
        {
            // Initialize the component.
            InitializeComponent();

            // Setup helper object.
            _helper = new UIDialogHelper(this);

            // If there exists no dialog manager, throw.
            if (manager == null)
            {
                // InitializeComponent and the helper have already run by the time this check
                // throws.
                throw new ArgumentNullException("manager");
            }

            // Store local copy of manager.
            Manager = manager;

            // Load up EXPORT button.
            _btnExport.Name = "btnExport";
            _btnExport.Mode = UIDEButton.ButtonMode.LabelSouth;
            // Backup, Restore and Reset sit in columns 1, 3 and 5 of row 5 of the Host grid, with
            // no icons.
            ConfigureButton(_btnExport, 1 , 5, "Backup", null, null);
            // Peer order is north, south, east, west, prev, next, so Backup moves east to Restore,
            // has no west neighbour, and its prev wraps round to Reset.
            ConfigurePeers(_btnExport, null, null, _btnImport, null, _btnReset, _btnImport);
            StringBuilder sb = new StringBuilder();
            sb.Append("Step 1) Insert a USB drive into the player.\n");
            sb.Append("Step 2) Choose \"Backup\".\n");
            sb.Append("Step 3) Remove the drive when prompted.\n");
            sb.Append("Step 4) Use a PC to verify the USB drive contains a valid zip file named \"" + FILENAME + "." + FILEEXT + "\".");
            ConfigureFocus(_btnExport, "Backup configuration to USB drive", sb.ToString());
            _btnExport.OnClick +=(() =>
                                   {
                                       // An empty map stops the backup with a notice before any
                                       // drive is touched.
                                       Dictionary<string, DirectoryInfo> files = ConfigurationBackupRestoreTool.Files(true);
                                       if (files.Count <= 0)
                                       {
                                           manager.Core.OverlayManager.Show_UserNotice2(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "Unable to Backup", "No data files could be found");
                                           return;
                                       }

                                       bool usbFound = false;
                                       DriveInfo[] drives = DriveInfo.GetDrives();
                                       // Each removable drive gets its own copy of the archive,
                                       // and a failure on one drive shows a notice without
                                       // stopping the loop.
                                       foreach (DriveInfo drive in drives)
                                       {
                                           if (drive.DriveType != DriveType.Removable)
                                           {
                                               continue;
                                           }

                                           // Set before the copy is attempted, so the final notice
                                           // depends only on a removable drive being present, not
                                           // on the copy succeeding.
                                           usbFound = true;

                                           // Resolves to the drive root plus "Configuration.zip",
                                           // for example E:\Configuration.zip.
                                           FileInfo backupFile = drive.RootDirectory.GetFileInfo(FILENAME + "." + FILEEXT);
                                           try
                                           {
                                               Backup(files, backupFile);
                                           }
                                           catch (Exception ex)
                                           {
                                               manager.Core.OverlayManager.Show_UserNotice2(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "Unable to copy file(s)", ex.Message);
                                           }
                                       }
                                       if (usbFound)
                                       {
                                           // Shown after all drives have been processed, which can
                                           // follow one or more failure notices from inside the
                                           // loop.
                                           manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_APPLY), "Remove USB Drive");
                                       }
                                       else
                                       {
                                           manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "USB drive not found");
                                       }
                                   });

            // Load up IMPORT button.
            _btnImport.Name = "btnImport";
            _btnImport.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnImport, 3, 5, "Restore", null, null);
            // Restore moves east and next to Reset, and west and prev to Backup.
            ConfigurePeers(_btnImport, null, null, _btnReset, _btnExport, _btnExport, _btnReset);
            sb = new StringBuilder();
            sb.Append("Step 1) Insert a USB drive containing a valid \"" + FILENAME + "." + FILEEXT + "\" file into the player.\n");
            sb.Append("Step 2) Choose \"Restore\".\n");
            sb.Append("Step 3) Remove the drive when prompted.\n");
            sb.Append("Step 4) Reboot the player when prompted.");
            ConfigureFocus(_btnImport, "Restore backup configuration from USB drive", sb.ToString());
            _btnImport.OnClick += (() =>
                                      {
                                          // Unlike Backup and Reset, Restore calls Files with
                                          // false; this map decides which folder each archive
                                          // entry is written to.
                                          Dictionary<string, DirectoryInfo> files = ConfigurationBackupRestoreTool.Files(false);

                                          // Locate the file (from the known list of removable devices).
                                          FileInfo backupFile = null;
                                          DriveInfo[] drives = DriveInfo.GetDrives();
                                          // backupFile is overwritten on every match, so when
                                          // several removable drives hold the archive, the last
                                          // one in GetDrives order is used.
                                          foreach (DriveInfo drive in drives)
                                          {
                                              if (drive.DriveType != DriveType.Removable)
                                              {
                                                  continue;
                                              }

                                              FileInfo fi = drive.RootDirectory.GetFileInfo(FILENAME + "." + FILEEXT);
                                              if (fi.Exists)
                                              {
                                                  backupFile = fi;
                                              }
                                          }

                                          // If we have listed the file we can continue (otherwise notify user).
                                          if (backupFile != null && backupFile.Exists)
                                          {
                                              try
                                              {
                                                  // Only archive entries whose names match a key in
                                                  // the map are written; when it succeeds, the two
                                                  // notices are shown one after the other.
                                                  Restore(files, backupFile);

                                                  manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_APPLY), "Remove USB Drive");
                                                  manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_APPLY), "Reboot the Player");
                                              }
                                              catch (Exception ex)
                                              {
                                                  manager.Core.OverlayManager.Show_UserNotice2(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "Restore Failed", ex.Message);
                                              }
                                          }
                                          else
                                          {
                                              manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "File not found");
                                          }

                                          // A restore can bring the config file back, so Backup
                                          // and Reset are re-evaluated whether the restore
                                          // succeeded or failed.
                                          ReassessButtonAvailability();
                                      });

            // Load up RESET button.
            _btnReset.Name = "btnReset";
            _btnReset.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnReset, 5, 5, "Reset", null, null);
            // Reset has no east neighbour, moves west and prev to Restore, and its next wraps
            // round to Backup.
            ConfigurePeers(_btnReset, null, null, null, _btnImport, _btnImport, _btnExport);
            sb = new StringBuilder();
            sb.Append("Warning: This will erase all user configuration settings!\n\n");
            sb.Append("Step 1) Choose \"Reset\".\n");
            sb.Append("Step 2) Reboot the player when prompted.");
            ConfigureFocus(_btnReset, "Reset to factory default configuration", sb.ToString());
            _btnReset.OnClick += (() =>
                                     {
                                         Dictionary<string, DirectoryInfo> files = ConfigurationBackupRestoreTool.Files(true);
                                         if (files.Count <= 0)
                                         {
                                             // Unlike Backup, an empty map returns here without
                                             // any notice to the user.
                                             return;
                                         }

                                         try
                                         {
                                             Dictionary<string, DirectoryInfo>.KeyCollection filenames = files.Keys;
                                             // The first Delete that throws ends the loop, leaving
                                             // later files in place, and the error is shown.
                                             // FileInfo.Delete does nothing for a file that is
                                             // already missing.
                                             foreach (string filename in filenames)
                                             {
                                                 FileInfo fi = files[filename].GetFileInfo(filename);
                                                 fi.Delete();
                                             }

                                             manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(IconIDs.ICON_256_APPLY), "Reboot the Player");
                                         }
                                         catch (Exception ex)
                                         {
                                             manager.Core.OverlayManager.Show_UserNotice2(ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), "Unable to delete file(s)", ex.Message);
                                         }

                                         // Once the files are deleted the config file is normally
                                         // gone, which disables Backup and Reset.
                                         ReassessButtonAvailability();
                                     });

            // Must run before the initial focus is chosen, because that choice reads Backup's
            // Enabled state.
            ReassessButtonAvailability();

            // Set the initial focus.
            if (_btnExport.FocusHelper.Enabled)
            {
                FocusMgr.Set(_btnExport);
            }
            else
            {
                // ReassessButtonAvailability never disables Restore, so it is the fallback when
                // Backup is unavailable.
                FocusMgr.Set(_btnImport);
            }

            // Apply skin to background.
            manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        private void ReassessButtonAvailability()
        {
            // Backup and Reset share one condition: a non-null config file for which ReallyExists
            // returns true.
            _btnExport.FocusHelper.Enabled = Manager.Core.ConfigFile != null && Manager.Core.ConfigFile.ReallyExists();
            _btnReset.FocusHelper.Enabled = Manager.Core.ConfigFile != null && Manager.Core.ConfigFile.ReallyExists();
        }

        #endregion

        #region UIDialog

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public void PerformLayout(double height, double width)
        {
            // Equals is used because NaN == NaN is false, while NaN.Equals(NaN) is true, so
            // unmeasured sizes are caught here.
            if (height.Equals(double.NaN))
            {
                return;
            }
            if (width.Equals(double.NaN))
            {
                return;
            }
            // Sizes of 50 or less leave the previous Height, Width and border untouched.
            if (height <= 50)
            {
                return;
            }
            if (width <= 50)
            {
                return;
            }

            // The dialog takes 60% of each dimension; at a height of 1080 it becomes 648 tall,
            // with corner radius 27 and border 10.8, because both of those use the full height
            // rather than the scaled one.
            Height = height * 0.60;
            Width = width * 0.60;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            // The focus manager receives the unscaled size, not the 60% dialog size.
            _focusMgr.PerformLayout(height, width);
        }

        #endregion

        #region IActionPerformer

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            // Called after the focus manager's handling, whatever that handling did with the
            // request.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region Properties

        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        /// <summary>
        /// Gets the helper object that allows generic processing of keyboard/button presses
        ///  to be handled and user focus to be changed.
        /// </summary>
        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Gets or sets the source of log message for this manager.
        /// </summary>
        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        /// <summary>
        /// Gets or sets the filtering level applied to log messages.
        /// </summary>
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        #endregion

        #region Log Helpers

        /// <summary>
        /// With the default Debug filter, a call without a level uses Unknown and is logged only if
        /// Unknown does not order below Debug.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Unknown)
        {
            // Check level.
            if (level < _logFilter)
            {
                return;
            }

            // Log message.
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion
        
        #region Utitlies

        /// <summary>
        /// A null button is ignored; otherwise the button is configured, registered under its Name,
        /// added to the Host grid and then added to the focus manager.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
            {
                return;
            }

            button.Configure(column, row, label, enabledUri, disabledUri, null);
            // Uses the Name set just before this call in the constructor, so each button's Name
            // must be unique within the scope.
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

            // A null peer means no neighbour in that direction.
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        private void ConfigureFocus(IUIDEFocusable focusable, string message, string instructions)
        {
            if (focusable == null)
            {
                return;
            }

            // Each button's closure captures its own message and instructions, and every focus
            // gain overwrites both text blocks.
            focusable.FocusHelper.OnFocusGained += ((sender) =>
            {
                _txtbDescription.Text = message;
                _txtbInstructions.Text = instructions;
            });
        }

        private void _txtbInstructions_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The font follows the dialog's Height, not the text block's size; a dialog 648 tall
            // gives a font of about 29.5.
            _txtbInstructions.FontSize = Height / 22;
        }

        #endregion

        #region Un-Zip utilities

        /// <summary>
        /// Backup and Restore both use the archive name "Configuration.zip" at the drive root.
        /// </summary>
        private const string FILENAME = "Configuration";
        private const string FILEEXT = "zip";

        private static void Backup(Dictionary<string, DirectoryInfo> filesToBackup, FileInfo backupFile)
        {
            // FileMode.Create replaces any archive already on the drive.
            FileStream stream = new FileStream(backupFile.FullName, FileMode.Create, FileAccess.Write);
            try
            {
                ZipOutputStream dest = new ZipOutputStream(stream);
                try
                {
                    Dictionary<string, DirectoryInfo>.KeyCollection keys = filesToBackup.Keys;
                    foreach (string filename in keys)
                    {
                        FileInfo fi = filesToBackup[filename].GetFileInfo(filename);
                        // Mapped files that are missing on disk are skipped, so the archive can
                        // hold fewer entries than the map.
                        if (!fi.ReallyExists())
                        {
                            continue;
                        }

                        // AddToZip takes over this stream and disposes it through its using block.
                        FileStream srce = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read);
                        // Only the bare file name is stored as the entry name, and Restore later
                        // compares that name against the map keys.
                        AddToZip(srce, dest, fi.Name);
                    }
                }
                finally
                {
                    // The zip stream is closed before the file stream so the archive is finished
                    // before the file handle is released.
                    dest.Close();
                }
            }
            finally
            {
                stream.Close();
            }
        }

        private static void Restore(Dictionary<string, DirectoryInfo> filesToRestore, FileInfo backupFile)
        {
            FileStream stream = new FileStream(backupFile.FullName, FileMode.Open, FileAccess.Read);
            try
            {
                ZipFile srce = null;
                try
                {
                    // ZipFile reads the archive's directory from the stream, so a stream that is
                    // not a valid archive throws here, and the Restore click handler reports it.
                    srce = new ZipFile(stream);

                    foreach (ZipEntry zipEntry in srce)
                    {
                        // Directory entries are skipped; only file entries can be restored.
                        if (!zipEntry.IsFile)
                        {
                            continue;
                        }

                        string entry = zipEntry.Name;
                        // File that is within the ZIP file.

                        // Does the data file exist? (Case-insensitive)
                        foreach (string value in filesToRestore.Keys)
                        {
                            if (entry.Equals(value, StringComparison.OrdinalIgnoreCase))
                            {
                                entry = value;
                            }
                        }

                        if (filesToRestore.ContainsKey(entry))
                        {
                            // Data file that is on the disk.
                            DirectoryInfo folder = filesToRestore[entry];

                            // When the target folder no longer exists, the entry is skipped; the
                            // folder is not created.
                            if (folder.Exists)
                            {
                                FileInfo fi = folder.GetFileInfo(entry);
                                // The entry is written over the current file on disk, because
                                // ExtractFromZip opens its target with FileMode.Create.
                                ExtractFromZip(srce.GetInputStream(zipEntry), fi);
                            }
                        }
                    }
                }
                finally
                {
                    if (srce != null)
                    {
                        srce.Close();
                    }
                }
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// A null stream, a null destination or an empty name returns without writing an entry;
        /// otherwise exactly one entry is added under the given name.
        /// </summary>
        private static void AddToZip(Stream srce, ZipOutputStream dest, string name)
        {
            if (srce == null)
            {
                return;
            }
            if (dest == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            using (srce)
            {
                ZipEntry backupFileEntry = new ZipEntry(name);
                dest.PutNextEntry(backupFileEntry);

                // StreamUtils.Copy moves the data in 4096-byte chunks until the source ends;
                // CloseEntry then finishes the entry so the next PutNextEntry starts cleanly.
                byte[] buffer = new byte[4096];
                StreamUtils.Copy(srce, dest, buffer);
                dest.CloseEntry();
            }
        }

        private static void ExtractFromZip(Stream srce, FileInfo dest)
        {
            if (srce == null)
            {
                return;
            }
            if (dest == null)
            {
                return;
            }

            // FileMode.Create truncates an existing target, so the extracted bytes fully replace
            // the previous contents.
            using (FileStream fsdest = new FileStream(dest.FullName, FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = new byte[4096];
                StreamUtils.Copy(srce, fsdest, buffer);
            }
        }

        #endregion
    }
}
