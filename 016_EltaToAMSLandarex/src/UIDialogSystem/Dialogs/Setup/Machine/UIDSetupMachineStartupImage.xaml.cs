/*
 * Runs a setup dialog that sets the machine's logon background and the default user's wallpaper
 * from a file named Startup.JPG. The constructor resolves a user-specific copy and an install copy
 * of that file once. It then builds the None, Restore Original and Import buttons, each with focus
 * neighbours and a description line. Each click handler updates LogonBackground and the wallpaper
 * registry value and then closes the dialog, or shows an overlay notice and stays open if it
 * fails. Layout scales to 60% of the size it is given, and input actions go to the shared UIDialog
 * routines.
 */
#region USING

#region Standard

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

#endregion Standard
#region Obralin

using Alvotor.Logging;
using Alvotor.Utilities.Extensions;
using Alvotor.Win32.Logon;

using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.PelvaVia;

#endregion Obralin

#endregion USING
#pragma warning disable 1591
namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
	{
	public partial class UIDSetupMachineStartupImage : UserControl, IUIDialog
		{
		#region Fields

		private	UIDialogHelper								_helper				= null;
		private	UIDialogManager								_manager			= null;

		private UIDFocusManager								_focusMgr			= new UIDFocusManager();

		/// <summary>
		/// These two parts are joined as "Startup.JPG" for the user copy, for the install copy and
		/// for the drive search in FetchFile.
		/// </summary>
		private	const string								FILENAME			= "Startup";
		private	const string								FILEEXT				= "JPG";

		private UIDEButton									_btnNone			= new UIDEButton();
		private UIDEButton									_btnImport			= new UIDEButton();
		private UIDEButton									_btnReset			= new UIDEButton();

		private Alvotor.Logging.LogMessageSource _logSource				= new Alvotor.Logging.LogMessageSource("AMS/Landarex", "Setup/LookFeel");
		/// <summary>
		/// Log drops any message whose level is below this value.
		/// </summary>
		public	Alvotor.Logging.LogLevel					_logFilter			= LogLevel.DebugLevel;

		#endregion Fields
		#region Constructor

		public UIDSetupMachineStartupImage(UIDialogManager manager)
			{
			InitializeComponent();
			_helper					= new UIDialogHelper(this);

			// Manager must be set before the next lines, because they read Manager.Core at once.
			if (manager == null) throw new ArgumentNullException("manager");

			Manager					= manager;

			// The click delegates capture both FileInfo objects, so their paths stay fixed for the
			// dialog's lifetime. userFile is where Import copies to and what None deletes; sysFile
			// is only read, by Restore Original.
			FileInfo userFile		= Manager.Core.UserSpecificDataLocation.GetFileInfo(string.Format("{0}.{1}", FILENAME, FILEEXT));
			FileInfo sysFile		= Manager.Core.InstallLocation.GetFileInfo(string.Format("{0}.{1}", FILENAME, FILEEXT));

			// Install -------------------------------------------------------------------------------------------------------

			_btnNone.Name			= "btnNone";
			_btnNone.Mode			= UIDEButton.ButtonMode.LabelSouth;
			ConfigureButton(_btnNone, 1, 5, "None", null, null);
			// The peer arguments run north, south, east, west, prev, next. The buttons sit in row
			// 5 at columns 1, 3 and 5, and prev/next wrap around: None's prev is Import, and
			// Import's next is None.
			ConfigurePeers(_btnNone, null, null, _btnReset, null, _btnImport, _btnReset);
			ConfigureFocus(_btnNone, "Remove the startup graphic entirely");
			_btnNone.OnClick		+= new UIDEButton.ClickDelegate(delegate()
				{
				try
					{
					// The install copy is left alone, so Restore Original can still bring it back
					// after None.
					LogonBackground.Disable();

					if (userFile.ReallyExists()) userFile.Delete();
					SetWallpaper(null);

					Helper.Close(true, null);
					}
				catch
					{
					Manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_CANCEL), "Unable to remove image");
					}
				});

			_btnReset.Name			= "btnReset";
			_btnReset.Mode			= UIDEButton.ButtonMode.LabelSouth;
			ConfigureButton(_btnReset, 3, 5, "Restore Original", null, null);
			ConfigurePeers(_btnReset, null, null, _btnImport, _btnNone, _btnNone, _btnImport);
			ConfigureFocus(_btnReset, "Restore the original curtain");
			_btnReset.OnClick		+= new UIDEButton.ClickDelegate(delegate()
				{
				try
					{
					// If there is no install copy, Restore Original falls back to the None state
					// but keeps any user copy on disk.
					if (sysFile.ReallyExists())
						{
						LogonBackground.Enable();
						LogonBackground.SetImage(sysFile);

						SetWallpaper(sysFile);
						}
					else
						{
						LogonBackground.Disable();

						SetWallpaper(null);
						}

					Helper.Close(true, null);
					}
				catch
					{
					Manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_CANCEL), "Unable to apply image");
					}
				});

			_btnImport.Name			= "btnImport";
			_btnImport.Mode			= UIDEButton.ButtonMode.LabelSouth;
			ConfigureButton(_btnImport, 5, 5, "Import", null, null);
			ConfigurePeers(_btnImport, null, null, null, _btnReset, _btnReset, _btnNone);
			ConfigureFocus(_btnImport, "Import curtain from USB drive");
			_btnImport.OnClick		+= new UIDEButton.ClickDelegate(delegate()
				{
				// FetchFile returns the first root-level match, checking removable drives before
				// fixed ones, or null if none is found.
				FileInfo source = FetchFile(string.Format("{0}.{1}", FILENAME, FILEEXT));

				// When no file is found, nothing has been changed and the dialog stays open.
				if (source == null)
					{
					Manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_CANCEL), "Image not found");
					return;
					}

				try
					{
					// Overwrite is allowed, so a second import replaces the user copy. The logon
					// background and wallpaper then point at that copy, not at the file on the
					// drive.
					source.CopyTo(userFile.FullName, true);

					LogonBackground.Enable();
					LogonBackground.SetImage(userFile);

					SetWallpaper(userFile);

					Helper.Close(true, null);
					}
				catch
					{
					Manager.Core.OverlayManager.Show_UserNotice1(ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_CANCEL), "Unable to apply image");
					}
				});

			// Without an install copy, Restore Original cannot take focus.
			_btnReset.FocusHelper.Enabled	= sysFile.ReallyExists();

			FocusMgr.Set(_btnImport);

			// Theme ---------------------------------------------------------------------------------------------------------

			Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
			}

		/// <summary>
		/// The order of these calls sets the order in which buttons are added to Host and to
		/// FocusMgr. RegisterName puts each button's name in this control's name scope.
		/// </summary>
		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
			{
			if (button == null) return;

			button.Configure(column, row, label, enabledUri, disabledUri, null);
			button.RegisterName(button.Name, this);
			
			Host.Children.Add(button);
			FocusMgr.Add(button);
			}

		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
			{
			if (button == null) return;
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
			}

		private void ConfigureFocus(IUIDEFocusable focusable, string message)
			{
			if (focusable == null) return;
			// Each button's handler captures its own message, so _txtbDescription always shows the
			// text for the button that has focus.
			focusable.FocusHelper.OnFocusGained		+= new UIDEFocusHelper.FocusGainedDelegate(delegate(IUIDEFocusable sender) { _txtbDescription.Text = message; });
			}

		public UIDialogHelper Helper
			{
			get { return _helper; }
			}

		public void PerformLayout(double height, double width)
			{
			// Calls with NaN or any side of 50 or less are ignored. For example, height 1000 gives
			// Height 600, corner radius 25 and border thickness 10.
			if (double.IsNaN(height)) return;
			if (double.IsNaN(width)) return;
			if (height <= 50) return;
			if (width <= 50) return;

			Height					= height * 0.6;
			Width					= width * 0.6;

			_border.CornerRadius	= new CornerRadius(height / 40);
			_border.BorderThickness	= new Thickness(height / 100);

			FocusMgr.PerformLayout(height, width);
			}

		public void PerformAction(Control.ActionRequestMessage actionReqMsg)
			{
			UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
			// ConsumeAction runs after every message, whatever PerformAction did with it.
			UIDialog.ConsumeAction(actionReqMsg);
			}

		public UIDialogManager Manager
			{
			get { return _manager; }
			private set	{ _manager = value; }
			}

		public UIDFocusManager FocusMgr
			{
			get { return _focusMgr; }
			}

		private void SetWallpaper(FileInfo file)
			{
			// This path is under HKEY_USERS, the default profile's Desktop settings. CreateSubKey
			// opens the key if it exists and creates it if not.
			const string KEY_DEFAULT	= ".Default\\Control Panel\\Desktop";

			try
				{
				Microsoft.Win32.RegistryKey region = Microsoft.Win32.Registry.Users.CreateSubKey(KEY_DEFAULT);

				if (region != null)
					{
					try
						{
						// The wallpaper value is written only for a file that exists; otherwise it
						// is deleted. Any error, such as the value not existing, is swallowed so
						// the calling handler still closes the dialog.
						if (file != null && file.ReallyExists())
							region.SetStringValue("Wallpaper", file.FullName);
						else
							region.DeleteValue("Wallpaper");
						}
					catch
						{
						}
					
					region.Close();
					}
				}
			catch
				{
				}
			}

		#endregion Constructor
		#region Methods

		private void _txtbInstructions_SizeChanged(object sender, SizeChangedEventArgs e)
			{
			// The font follows the dialog height: a Height of 600 gives a size of about 27.3.
			_txtbInstructions.FontSize	= Height / 22;
			}

		/// <summary>
		/// The search makes two passes over the same drive list and looks only in each drive's root
		/// directory.
		/// </summary>
		private FileInfo FetchFile(string fqFilename)
			{
			DriveInfo[] drives = DriveInfo.GetDrives();

			foreach (DriveInfo drive in drives)
				{
				if (drive.DriveType != DriveType.Removable) continue;

				FileInfo file = drive.RootDirectory.GetFileInfo(fqFilename);

				if (file.ReallyExists()) return file;
				}

			foreach (DriveInfo drive in drives)
				{
				if (drive.DriveType != DriveType.Fixed) continue;

				FileInfo file = drive.RootDirectory.GetFileInfo(fqFilename);

				if (file.ReallyExists()) return file;
				}

			return null;
			}

		#endregion Methods
		#region Logging
		protected void		Log(string message, Alvotor.Logging.LogLevel level = Alvotor.Logging.LogLevel.SpewLevel)
			{
			// A message is logged only when its level is at or above _logFilter.
			if (level < _logFilter) return;

			Alvotor.Logging.Logger logger = Alvotor.Logging.Logger.GetInstance();
			logger.Log(new Alvotor.Logging.LogMessage(_logSource, message, level));
			}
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
	#endregion Logging
		}
	}
#pragma warning restore 1591
