/*
 * Lets the operator view and control the Windows service named by SERVICE_NAME from a two-element
 * setup dialog. A checkbox sets whether the service starts with the machine, and a button starts
 * or stops it now. Both handlers change the service through ServiceInstaller or ServiceController,
 * ignore any failure, and then call DisplayStatus. DisplayStatus rereads the service and is what
 * sets the button label and checkbox state. Focus moves only between these two elements, and the
 * description text shows the hint for the focused one.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Alvotor.Utilities.Extensions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Alvotor.Win32;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.License;
using Alvotor.Logging;
using Alvotor.Utilities;
using System.ServiceProcess;
using ServiceInstaller = Alvotor.Win32.ServiceInstaller;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachineVideoServer : UserControl, IUIDialog
    {
        private UIDialogHelper _helper;
        private UIDialogManager _manager;

        /// <summary>
        /// Name of the Windows service that every status read, start, stop and boot-flag change in
        /// this dialog targets.
        /// </summary>
        public const string SERVICE_NAME = "AMS_Media_Server";

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        UIDECheckBox _cbxAutoStart = new UIDECheckBox();
        UIDEButton _btnStartStop = new UIDEButton();

        LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Machine/Video/Server");
        public LogLevel _logFilter = LogLevel.Info;
        
        public UIDSetupMachineVideoServer(UIDialogManager manager)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null) throw new ArgumentNullException("manager");
            Manager = manager;

            // Stays true while the constructor runs, so the checkbox handler ignores state changes
            // made during setup, such as DisplayStatus's SetChecked call below. It is cleared only
            // after the initial status has been shown.
            bool setup = true;
           
            // setup AutoStart button
            _cbxAutoStart.Name = "cbxAutoStart";   // assign a name unique within this class
            ConfigureCheckBox(_cbxAutoStart, 2, 3, "Auto-Start");
            // setup peers
            ConfigurePeers(_cbxAutoStart, null, _btnStartStop, null, null, _btnStartStop, _btnStartStop);
            ConfigureFocus(_cbxAutoStart, "Start the service with the machine");
            _cbxAutoStart.OnStateChange += new UIDECheckBox.StateChangeDelegate(delegate(UIDECheckBox sender, bool isChecked)
            {
                if (setup) return;

                // Reads the current configuration, changes only its boot flag and writes it back,
                // so other settings are kept: checked maps to AutoStart and unchecked to
                // DemandStart. A failure is ignored, and DisplayStatus then shows what the service
                // really has.
                try
                {
                    ServiceConfig config = ServiceInstaller.GetServiceConfiguration(SERVICE_NAME);
                    if (isChecked)
                        config.BootFlag = ServiceBootFlag.AutoStart;
                    else
                        config.BootFlag = ServiceBootFlag.DemandStart;
                    ServiceInstaller.SetServiceConfiguration(SERVICE_NAME, config);
                }
                catch { }

                DisplayStatus();
            });

            // setup StartStop button
            _btnStartStop.Name = "btnStartStop";   // assign a name unique within this class
            _btnStartStop.Mode = UIDEButton.ButtonMode.LabelSouth;        // the label alone, no icon
            // The initial "Stop" label is replaced by DisplayStatus before the dialog is shown.
            ConfigureButton(_btnStartStop, 2, 5, "Stop", null, null);
            // setup peers
            ConfigurePeers(_btnStartStop, _cbxAutoStart, null, null, null, _cbxAutoStart, _cbxAutoStart);
            ConfigureFocus(_btnStartStop, "Start/Stop the server now");
            // This file's ConfigureButton adds the button to the focus manager but not to Host,
            // unlike ConfigureCheckBox, so it is added here.
            Host.Children.Add(_btnStartStop);
            _btnStartStop.OnClick += new UIDEButton.ClickDelegate(delegate()
            {
                ServiceController serviceController = null;
                try
                {
                    serviceController = new ServiceController(SERVICE_NAME);
                    // Any status other than Running, including Stopped or a pending state, leads
                    // to a Start call.
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();
                    }
                    else
                    {
                        serviceController.Start();
                    }
                    // Blocks for a second so the service can change state before DisplayStatus
                    // reads it; if the change takes longer, the label falls back to "Start/Stop".
                    System.Threading.Thread.Sleep(1000);
                }
                catch { }
                DisplayStatus();
            });

            DisplayStatus();

            _focusMgr.Set(_cbxAutoStart);

            setup = false;

            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        public UIDialogHelper Helper { get { return _helper; } }

        /// <summary>
        /// Sizes the dialog as a fraction of the given area. For example, height 800 and width 1200
        /// give Height 440, Width 540, corner radius 20 and border 8. NaN, or any size of 50 or
        /// less, leaves the layout unchanged.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(Double.NaN)) return;
            if (width.Equals(Double.NaN)) return;
            if (height <= 50) return;
            if (width <= 50) return;

            Height = height * 0.55;
            Width = width * 0.45;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // Hands the message to the shared dialog action handling with this dialog's focus
            // manager, then always consumes it.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        public UIDialogManager Manager { get { return _manager; } private set { _manager = value; } }
        public UIDFocusManager FocusMgr{ get { return _focusMgr; } }

        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        protected void Log(string message, LogLevel level = LogLevel.Debug)
        {
            if (level < _logFilter) return;

            Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level));
        }

        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null) return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            // Registers the element under its Name in this control's name scope, so Name must be
            // set before the call.
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        private void ConfigureCheckBox(UIDECheckBox button, int column, int row, string label)
        {
            if (button == null) return;
            button.Configure(column, row, label);
            button.Mode = UIDECheckBox.ButtonMode.ImageWithLabelEast; 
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
            focusable.FocusHelper.OnFocusGained += new UIDEFocusHelper.FocusGainedDelegate(delegate(IUIDEFocusable sender)
            { 
                _txtbDescription.Text = message;
            });
        }

        /// <summary>
        /// Starts from a disabled, unchecked "Start/Stop" state and enables the controls only once
        /// the service status can be read, so a service that cannot be queried leaves that state
        /// visible. Running gives "Stop", Stopped gives "Start", and a pending state keeps
        /// "Start/Stop".
        /// </summary>
        private void DisplayStatus()
        {
            _cbxAutoStart.FocusHelper.Enabled = false;
            _btnStartStop.FocusHelper.Enabled = false;

            _cbxAutoStart.SetChecked(false);
            _btnStartStop.Label = "Start/Stop";

            ServiceController serviceController = null;
            try
            {
                serviceController = new ServiceController(SERVICE_NAME);
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    _btnStartStop.Label = "Stop";
                }
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    _btnStartStop.Label = "Start";
                }
                // The controls are enabled before the boot flag is read, so if reading the
                // configuration fails they stay usable with the checkbox unchecked.
                _cbxAutoStart.FocusHelper.Enabled = true;
                _btnStartStop.FocusHelper.Enabled = true;

                ServiceConfig config = ServiceInstaller.GetServiceConfiguration(SERVICE_NAME);
                _cbxAutoStart.SetChecked(config.BootFlag == ServiceBootFlag.AutoStart);
            }
            catch { }
        }
    }
}
