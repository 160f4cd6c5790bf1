/*
 * Shows the machine's nice name and up to three Ethernet adapters, each with whether it gets its
 * IPv4 address by DHCP ("Dynamic") or not ("Static"). Its buttons open sub-dialogs through the
 * dialog manager to change these. RefreshNetworkInformation builds the sorted adapter list in
 * _adapters, and ConfigureInterface and DisplayInterface map list positions 0 to 2 onto the three
 * label and button rows. After a successful interface sub-dialog, the list is rebuilt and that row
 * is redrawn. Focus cycles from nice name through interfaces 1, 2 and 3 and back. The
 * BackgroundWorker handlers at the end switch a named interface to DHCP and report the outcome
 * through the overlay manager, closing this dialog on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Alvotor.Utilities.Extensions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Alvotor.Win32;
using System.ComponentModel;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.ClientTools.License;
using Alvotor.Logging;
using Alvotor.Utilities;
using System.ServiceProcess;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Network
{
    public partial class UIDSetupNetwork : UserControl, IUIDialog
    {
        private UIDialogHelper _helper;
        private UIDialogManager _manager;
        /// <summary>
        /// Ethernet adapters with loopback-named ones removed, sorted by name; the list is replaced
        /// on every refresh, and positions 0 to 2 are what the three interface rows show.
        /// </summary>
        private List<NetworkInterface> _adapters;

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        UIDEButton _buttonNiceName = new UIDEButton();
        UIDEButton _buttonInterface1 = new UIDEButton();
        UIDEButton _buttonInterface2 = new UIDEButton();
        UIDEButton _buttonInterface3 = new UIDEButton();

        LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Network");
        public LogLevel _logFilter = LogLevel.Info;

        
        public UIDSetupNetwork(UIDialogManager manager)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null) throw new ArgumentNullException("manager");
            Manager = manager;

            // Must run before the ConfigureInterface calls below, which read _adapters.
            RefreshNetworkInformation();

            // setup NiceName button
            _buttonNiceName.Name = "btnNiceName";   // assign a name unique within this class
            _buttonNiceName.Mode = UIDEButton.ButtonMode.LabelSouth;        // the label alone, no icon
            ConfigureButton(_buttonNiceName, 3, 3, Manager.Core.SnebsClient.NiceName, null, null);
            // setup peers
            ConfigurePeers(_buttonNiceName, _buttonInterface3, _buttonInterface1, null, null, _buttonInterface3, _buttonInterface1);
            ConfigureFocus(_buttonNiceName, "Change Nice (Friendly) Name");
            _buttonNiceName.OnClick += new UIDEButton.ClickDelegate(delegate()
            {
                // Opens the rename sub-dialog filled with the current nice name; a null return
                // means no dialog opened and nothing is hooked.
                IUIDialog dialog = Manager.Open_Setup_Network_NiceName(Manager.Core.SnebsClient.NiceName);
                if (dialog == null) return;
                dialog.Helper.OnClosed += new ClosedDelegate(delegate(IUIDialog sender, bool success, object data)
                { 
                    if (success)
                    {
                        // After a successful rename the label shows a placeholder until the
                        // license agent on the local machine reports the stored name, which then
                        // updates both the client's NiceName and the label.
                        _buttonNiceName.Label = "Refreshing...";
                        
                        LicenseAgentAgent agent = new LicenseAgentAgent(NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF, "127.0.0.1");
                        agent.OnNiceNameRetrieved += new LicenseAgentAgent.NiceNameRetrievedDelegate(delegate(object sender2, string niceName)
                        {
                            Manager.Core.SnebsClient.NiceName = niceName;
                            _buttonNiceName.Label = Manager.Core.SnebsClient.NiceName;
                        });
                        agent.GetNiceName();
                    }
                });
            });

            // Rows 4 to 6 show adapters 0 to 2; with fewer adapters the extra rows are blanked and
            // their buttons are not configured.
            ConfigureInterface(0, _adapters, _txtbInterface1, _buttonInterface1, 3, 4);
            // setup peers
            ConfigurePeers(_buttonInterface1, _buttonNiceName, _buttonInterface2, null, null, _buttonNiceName, _buttonInterface2);

            ConfigureInterface(1, _adapters, _txtbInterface2, _buttonInterface2, 3, 5);
            // setup peers
            ConfigurePeers(_buttonInterface2, _buttonInterface1, _buttonInterface3, null, null, _buttonInterface1, _buttonInterface3);
            
            ConfigureInterface(2, _adapters, _txtbInterface3, _buttonInterface3, 3, 6);
            // setup peers
            ConfigurePeers(_buttonInterface3, _buttonInterface2, _buttonNiceName, null, null, _buttonInterface2, _buttonNiceName);

            _focusMgr.Set(_buttonNiceName);

            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        public UIDialogHelper Helper { get { return _helper; } }

        public void PerformLayout(double height, double width)
        {
            if (height.Equals(Double.NaN)) return;
            if (width.Equals(Double.NaN)) return;
            if (height <= 50) return;
            if (width <= 50) return;

            // For example, height 800 and width 1200 give Height 480, Width 840, corner radius 20
            // and border 8. NaN, or any size of 50 or less, skips the layout.
            Height = height * 0.60;
            Width = width * 0.70;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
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

        /// <summary>
        /// Places a text edit on the grid, registers its Name in this control's scope, and adds it
        /// to Host and to the focus manager.
        /// </summary>
        private void ConfigureTextBox(UIDETextEdit textbox, int column, int row, string text)
        {
            if (textbox == null) return;
            textbox.Configure(column, row, text);
            textbox.RegisterName(textbox.Name, this);
            Host.Children.Add(textbox);
            FocusMgr.Add(textbox);
        }

        private void RefreshNetworkInformation()
        {
            // Keeps only adapters reported as Ethernet, so wireless and other adapter types never
            // get a row.
            _adapters
                = NetworkInterface.GetAllNetworkInterfaces()
                .Where((a) => { return a.NetworkInterfaceType == NetworkInterfaceType.Ethernet; })
                .ToList();

            // Walks backward so RemoveAt does not shift entries not yet checked; any adapter whose
            // name contains "Loopback", in any letter case, is removed.
            for (int n = _adapters.Count - 1; n >= 0; n--)
            {
                if (_adapters[n].Name.Contains("Loopback", StringComparison.OrdinalIgnoreCase))
                {
                    _adapters.RemoveAt(n);
                }
            }

            // Sorting by name keeps the row order stable between refreshes, e.g. "Ethernet" lands
            // before "Ethernet 2"; string.CompareTo compares using the current culture.
            _adapters.Sort(delegate(NetworkInterface x, NetworkInterface y)
            {
                return x.Name.CompareTo(y.Name);
            });

            // Logs each remaining adapter's name and mode at Debug level.
            foreach (var a in _adapters)
            {
                string name;
                string status;

                GetNetworkInfo(a, out name, out status);

                Log(name + "  " + status, LogLevel.Debug);
            }
        }

        private void ConfigureInterface(int adapterIndex, List<NetworkInterface> adapters, TextBlock label, UIDEButton button, int column, int row)
        {
            // DisplayInterface fills the label and button text and reports whether the index has
            // an adapter; without one the row stays blank and the button is not configured.
            bool display = DisplayInterface(adapterIndex, adapters, label, button);
            if (!display) return;

            // assign a name unique within this class
            button.Name = "btnInterface" + (adapterIndex).ToString();
            button.Mode = UIDEButton.ButtonMode.LabelSouth;
            button.FocusHelper.Enabled = true;

            // Passes the mode text that DisplayInterface just stored as the button's label.
            ConfigureButton(button, column, row, button.Label, null, null);
            button.FocusHelper.OnFocusGained += new UIDEFocusHelper.FocusGainedDelegate(delegate(IUIDEFocusable sender)
            {
                // The hint follows the current mode. A label starting with "Static" (compared in
                // upper case) offers a switch to DHCP; any other label offers entry of static
                // settings.
                if (button.Label.ToUpper().StartsWith("STATIC"))
                    _txtbDescription.Text = "Change interface to dynamic (DHCP)...";
                else
                    _txtbDescription.Text = "Enter static interface information...";
            });
            button.FocusHelper.OnFocusLost += new UIDEFocusHelper.FocusLostDelegate(delegate(IUIDEFocusable sender)
            {
            });
            button.OnClick += new UIDEButton.ClickDelegate(delegate() 
            {
                // The sub-dialog is given the adapter name shown in this row's TextBlock.
                IUIDialog dialog = Manager.Open_Setup_Network_Interface(label.Text);
                if (dialog == null) return;
                dialog.Helper.OnClosed += new ClosedDelegate(delegate(IUIDialog sender, bool success, object data)
                    {
                        if (success)
                        {
                            // Rereads all adapters into _adapters and redisplays the same
                            // position, so if the sorted order changed, the row shows whichever
                            // adapter now sits at that index.
                            RefreshNetworkInformation();
                            DisplayInterface(adapterIndex, _adapters, label, button);
                        }
                    });
            });
        }

        /// <summary>
        /// Throws on null arguments. An index outside the list clears both texts, disables the
        /// button and returns false, e.g. index 2 with two adapters.
        /// </summary>
        private bool DisplayInterface(int adapterIndex, List<NetworkInterface> adapters, TextBlock label, UIDEButton button)
        {
            if (adapters == null) throw new ArgumentNullException("adapters");
            if (label == null) throw new ArgumentNullException("label");
            if (button == null) throw new ArgumentNullException("button");

            if (adapterIndex < 0 || adapterIndex >= adapters.Count)
            {
                label.Text = "";
                button.Label = "";
                button.FocusHelper.Enabled = false;
                return false;
            }

            NetworkInterface a = adapters[adapterIndex];            

            string name;
            string status;
            GetNetworkInfo(a, out name, out status);
            label.Text = name;
            button.Label = status;
            button.FocusHelper.Enabled = true;

            return true;
        }

        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null) return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null) return;
            focusable.FocusHelper.OnFocusGained += new UIDEFocusHelper.FocusGainedDelegate(delegate(IUIDEFocusable sender)
            { 
                _txtbDescription.Text = message;
            });
            focusable.FocusHelper.OnFocusLost += new UIDEFocusHelper.FocusLostDelegate(delegate(IUIDEFocusable sender) { });
        }

        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null) return;
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Gives "Unknown" and an empty label for a null adapter. Otherwise it gives the adapter's
        /// Name, with "Dynamic" when IPv4 DHCP is enabled and "Static" in every other case,
        /// including when no IPv4 properties come back.
        /// </summary>
        private void GetNetworkInfo(NetworkInterface adapter, out string name, out string label)
        {
            name = "Unknown";
            label = "";

            if (adapter == null) return;

            bool dhcpEnabled = false;
            name = adapter.Name;

            IPInterfaceProperties ip = adapter.GetIPProperties();
            IPv4InterfaceProperties ipv4Props = ip.GetIPv4Properties();
            dhcpEnabled = ipv4Props != null && ipv4Props.IsDhcpEnabled;

            UnicastIPAddressInformation ipv4Addr
                = ip.UnicastAddresses
                .Where(a => { return a.Address.AddressFamily == AddressFamily.InterNetwork; })
                .FirstOrDefault();
            if (ipv4Addr != null)
            {
                string address = ipv4Addr.Address.ToString();
            }

            label = "Unknown";
            if (dhcpEnabled)
                label = "Dynamic";
            else
                label = "Static";
        }

        /// <summary>
        /// Switches the interface named by the worker argument to DHCP. An exception from
        /// AssignDHCP becomes a failed RequestResult that carries it, so the completion handler
        /// receives that error as data.
        /// </summary>
        private void interfaceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string interfaceName = e.Argument as string;
            if (interfaceName == null) throw new ArgumentNullException("Argument");

            try
            {
                MsftNetworkShell.AssignDHCP(interfaceName);
                e.Result = new RequestResult(interfaceName, true);
            }
            catch (Exception ex)
            {
                e.Result = new RequestResult(interfaceName, false, ex);
            }
        }

        /// <summary>
        /// Fixed outcome of one DHCP request, passed from DoWork to RunWorkerCompleted through
        /// e.Result.
        /// </summary>
        private class RequestResult
        {
            private string _interfaceName;
            private bool _success;
            private Exception _error;

            public string InterfaceName { get { return _interfaceName; } private set { _interfaceName = value; } }
            public bool Success { get { return _success; } private set { _success = value; } }
            public Exception Error { get { return _error; } private set { _error = value; } }

            public RequestResult(string interfaceName, bool success, Exception error = null)
            {
                InterfaceName = interfaceName;
                Success = success;
                Error = error;

                // Error is never null after construction, even on success, so the completion
                // handler can read Error.Message without a check.
                if (Error == null) Error = new Exception("Unknown error");
            }
        }

        private void interfaceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The configuring overlay is closed first so it goes away on failure as well as on
            // success.
            Manager.Core.OverlayManager.Close_NetworkInterfaceConfiguring();

            RequestResult result = e.Result as RequestResult;
            if (result == null) throw new ArgumentNullException("Result");
            if (result.InterfaceName == null) throw new ArgumentNullException("Result.InterfaceName");

            // On failure the reason is logged and shown as a warning, and the dialog stays open;
            // only success closes it with a true result.
            if (!result.Success)
            {
                Log("Failed to set interface \"" + result.InterfaceName + "\" to DHCP (" + result.Error.Message + ")", LogLevel.Warning);
                Manager.Core.OverlayManager.Show_Warning("Failed to set Interface", result.Error.Message);
                return;
            }

            Log("Interface \"" + result.InterfaceName + "\" set to DHSP", LogLevel.Debug);

            Helper.Close(true, null);
        }
    }
}
