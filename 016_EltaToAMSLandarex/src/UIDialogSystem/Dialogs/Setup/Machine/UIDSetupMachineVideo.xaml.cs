using System;
using System.Windows;
using System.Windows.Controls;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
	/// <summary>
	/// The machine's video settings, opened from the Video button of the machine setup: one button
	/// per existing video dialog (resolution, overscan, EDID, screen saver, media server).
	/// </summary>
	public partial class UIDSetupMachineVideo : UserControl, IUIDialog, IActionPerformer
	{
		private UIDialogHelper _helper;
		private UIDFocusManager _focusMgr = new UIDFocusManager();
		private UIDEButton _btnResolution = new UIDEButton();
		private UIDEButton _btnOverscan = new UIDEButton();
		private UIDEButton _btnEdid = new UIDEButton();
		private UIDEButton _btnScreenSaver = new UIDEButton();
		private UIDEButton _btnVideoServer = new UIDEButton();
		private Alvotor.Logging.LogLevel _logFilter = Alvotor.Logging.LogLevel.Warning;

		public UIDSetupMachineVideo(UIDialogManager manager)
		{
			InitializeComponent();
			_helper = new UIDialogHelper(this);
			if (manager == null) throw new ArgumentNullException("manager");
			Manager = manager;
			NameScope.SetNameScope(this, new NameScope());

			ConfigureButton(_btnResolution, "btnResolution", 1, "Resolution", "Display resolution...", () => Manager.Open_Setup_Machine_VideoResolution());
			ConfigureButton(_btnOverscan, "btnOverscan", 3, "Overscan", "Overscan correction...", () => Manager.Open_Setup_Machine_VideoOverscan());
			ConfigureButton(_btnEdid, "btnEdid", 5, "EDID", "Freeze or unfreeze display EDIDs...", () => Manager.Open_Setup_Machine_VideoEdid());
			ConfigureButton(_btnScreenSaver, "btnScreenSaver", 7, "Screen Saver", "Screen saver and cover art cache...", () => Manager.Open_Setup_Machine_VideoScreenSaver());
			ConfigureButton(_btnVideoServer, "btnVideoServer", 9, "Media Server", "Start or stop the media server service...", () => Manager.Open_Setup_Machine_VideoServer());

			// Up and down walk the column and wrap at both ends.
			_btnResolution.FocusHelper.SetPeers(_btnVideoServer, _btnOverscan, null, null, _btnVideoServer, _btnOverscan);
			_btnOverscan.FocusHelper.SetPeers(_btnResolution, _btnEdid, null, null, _btnResolution, _btnEdid);
			_btnEdid.FocusHelper.SetPeers(_btnOverscan, _btnScreenSaver, null, null, _btnOverscan, _btnScreenSaver);
			_btnScreenSaver.FocusHelper.SetPeers(_btnEdid, _btnVideoServer, null, null, _btnEdid, _btnVideoServer);
			_btnVideoServer.FocusHelper.SetPeers(_btnScreenSaver, _btnResolution, null, null, _btnScreenSaver, _btnResolution);

			_focusMgr.Set(_btnResolution);
			Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
		}

		private void ConfigureButton(UIDEButton button, string name, int row, string label, string message, Func<IUIDialog> open)
		{
			button.Name = name;
			button.Configure(1, row, label, null, null, null);
			button.Mode = UIDEButton.ButtonMode.LabelSouth;
			button.RegisterName(button.Name, this);
			Host.Children.Add(button);
			_focusMgr.Add(button);
			button.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender) { _txtbDescription.Text = message; };
			button.OnClick += () => open();
		}

		public UIDialogManager Manager { get; private set; }

		public UIDialogHelper Helper { get { return _helper; } }

		public UIDFocusManager FocusMgr { get { return _focusMgr; } }

		public Alvotor.Logging.LogLevel LogFilter
		{
			get { return _logFilter; }
			set { _logFilter = value; }
		}

		public void PerformLayout(double height, double width)
		{
			if (height.Equals(double.NaN) || width.Equals(double.NaN)) return;
			if (height <= 50 || width <= 50) return;
			Height = height * 0.65;
			Width = width * 0.30;
			_border.CornerRadius = new CornerRadius(height / 40);
			_border.BorderThickness = new Thickness(height / 100);
			_focusMgr.PerformLayout(height, width);
		}

		public void PerformAction(ActionRequestMessage actionReqMsg)
		{
			UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
			UIDialog.ConsumeAction(actionReqMsg);
		}
	}
}
