using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Alvotor.Logging;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core.OpticalDrive;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using DiscAction = EltaTo.AMS.Landarex.Core.Configuration.DiscAction;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
	/// <summary>
	/// Offers an inserted disc: Play hands its index file to VideoPlayerManager.OpenDisc and closes
	/// with true, so the disc stays in; Eject (or Cancel) closes with false and the caller ejects.
	/// Setup's default disc action takes the focus and runs by itself after the default timeout;
	/// None then closes with true and leaves the disc in. Import has no code to run, so with it the
	/// dialog waits for the user.
	/// </summary>
	public partial class UIDVDisc : UserControl, IUIDialog
	{
		#region Methods

		public UIDVDisc(UIDialogManager manager, OpticalDiscInfo disc)
		{
			InitializeComponent();

			_helper = new UIDialogHelper(this);

			if (manager == null) throw new ArgumentNullException("manager");
			if (disc == null) throw new ArgumentNullException("disc");

			this.Manager = manager;

			FileInfo index = disc.IndexFile;

			//
			// Play button.
			//
			_btnPlay.Name = "btnPlay";
			ConfigureButton(_btnPlay, 1, 3, "Play", null, null);
			ConfigurePeers(_btnPlay, null, null, _btnEject, null, _btnEject, _btnEject);
			ConfigureFocus(_btnPlay, (index == null) ? "No video found on this disc." : "Play the disc now.");
			_btnPlay.OnClick += delegate()
			{
				Play(index);
			};
			_btnPlay.FocusHelper.Enabled = (index != null);

			//
			// Eject button.
			//
			_btnEject.Name = "btnEject";
			ConfigureButton(_btnEject, 3, 3, "Eject", null, null);
			ConfigurePeers(_btnEject, null, null, null, _btnPlay, _btnPlay, _btnPlay);
			ConfigureFocus(_btnEject, "Eject the disc.");
			_btnEject.OnClick += delegate()
			{
				// Close(false): the caller ejects the disc.
				this.Helper.Close(false);
			};

			// Play takes the focus when the disc can be played, Eject otherwise.
			if (!this.FocusMgr.Set(_btnPlay))
			{
				this.FocusMgr.Set(_btnEject);
			}

			DiscAction defaultAction = Manager.Core.Config.DiscDefaultAction;
			if ((defaultAction == DiscAction.None) ||
				((defaultAction == DiscAction.Play) && (index != null)))
			{
				_defaultTimer.Interval = Manager.Core.Config.DiscDefaultTimeout;
				_defaultTimer.Tick += (sender, e) =>
				{
					_defaultTimer.Stop();
					if (defaultAction == DiscAction.Play)
					{
						Play(index);
					}
					else
					{
						this.Helper.Close(true);
					}
				};
				_defaultTimer.Start();
			}

			// No timed action runs once the dialog has closed in any way.
			this.Helper.OnClosing += (IUIDialog sender, bool success, object data) =>
			{
				_defaultTimer.Stop();
			};

			this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
		}

		public void PerformLayout(double height, double width)
		{
			if (height.Equals(double.NaN)) return;
			if (width.Equals(double.NaN)) return;
			if (height <= 50) return;
			if (width <= 50) return;

			this.Height = height * 0.3;
			this.Width = width * 0.4;
			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);
			_focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			// Once the user acts, the default action no longer runs by itself.
			if (actionReqMsg.Direction == PlayerActionDirection.Down) _defaultTimer.Stop();
			UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);

			UIDialog.ConsumeAction(actionReqMsg);
		}

		/// <summary>
		/// Plays the disc from its index file; the player locks the drive and ejects the disc when
		/// it closes.
		/// </summary>
		private void Play(FileInfo index)
		{
			if (index == null) return;

			StartParameters startParameters = new StartParameters(Manager.Core.SnebsClient.SwSerialNo, Guid.Empty, null, false);
			startParameters.File = index;
			Manager.Core.VideoPlayer.OpenDisc(startParameters);

			this.Helper.Close(true);
		}

		private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
		{
			if (button == null) return;
			button.Configure(column, row, label, enabledUri, disabledUri, null);
			button.Mode = UIDEButton.ButtonMode.LabelSouth;
			// Name has to be set before this call, because RegisterName uses it.
			button.RegisterName(button.Name, this);
			this.Host.Children.Add(button);
			this.FocusMgr.Add(button);
		}

		private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
		{
			if (button == null) return;
			button.FocusHelper.SetPeers(north, south, east, west, prev, next);
		}

		private void ConfigureFocus(IUIDEFocusable focusable, string message)
		{
			if (focusable == null) return;
			focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
			{
				txtbDescription.Text = message;
			};
		}

		#endregion Methods

		#region Properties

		public UIDialogHelper Helper
		{
			get { return _helper; }
		}

		public UIDFocusManager FocusMgr
		{
			get { return _focusMgr; }
		}

		public UIDialogManager Manager
		{
			get { return _manager; }
			private set { _manager = value; }
		}

		#endregion Properties

		#region Variables

		private UIDialogHelper _helper;
		private UIDFocusManager _focusMgr = new UIDFocusManager();
		private UIDEButton _btnPlay = new UIDEButton();
		private UIDEButton _btnEject = new UIDEButton();
		private DispatcherTimer _defaultTimer = new DispatcherTimer();
		private UIDialogManager _manager;

		private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Video/Disc");

		public LogLevel _logFilter = LogLevel.Info;

		#endregion Variables

		#region Logging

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

		#endregion Logging
	}
}
