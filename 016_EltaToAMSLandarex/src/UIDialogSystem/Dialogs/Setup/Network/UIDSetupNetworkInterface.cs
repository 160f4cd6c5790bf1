/*
 * Shows and edits the IPv4 settings of one named Ethernet interface, letting the user choose
 * between DHCP and static addressing. Setting InterfaceName first loads fixed defaults and then
 * overwrites them with values read from the matching system interface. The constructor then builds
 * two option buttons, five address fields and an Apply button, links their focus peers and help
 * texts, and fills the fields from those values. Every text edit or option change runs
 * VerifySettings, which updates each field's status icon and enables or disables Apply. Apply
 * copies the fields into a RequestParameters and runs a BackgroundWorker, whose DoWork calls
 * MsftNetworkShell and whose completion handler closes the progress overlay, logs the outcome and
 * then either shows a warning or closes the dialog with success.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Alvotor.Win32;
using Alvotor.Sockets.IP;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Network
{
    public partial class UIDSetupNetworkInterface : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// Every focusable element is added here by the Configure helpers. Directional and tab
        /// navigation between them follows the peers set through ConfigurePeers.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private UIDEOptionButton _optDynamic = new UIDEOptionButton();
        private UIDEOptionButton _optStatic = new UIDEOptionButton();
        private UIDETextEdit _txtIPAddress = new UIDETextEdit();
        private UIDETextEdit _txtSubnetMask = new UIDETextEdit();
        private UIDETextEdit _txtGateway = new UIDETextEdit();
        private UIDETextEdit _txtPrimaryDNS = new UIDETextEdit();
        private UIDETextEdit _txtSecondaryDNS = new UIDETextEdit();
        private UIDEButton _buttonApply = new UIDEButton();

        /// <summary>
        /// Written only through the InterfaceName setter, which also reloads the IP fields below.
        /// </summary>
        private string _interfaceName = "";

        private UIDialogHelper _helper;

        /// <summary>
        /// A snapshot of the interface taken when InterfaceName was set. It is used only to seed
        /// the controls in the constructor and is not updated when the user edits them. Apply reads
        /// the text fields directly instead.
        /// </summary>
        private bool _isDynamic;
        private IPAddress _address;
        private IPAddress _mask;
        private IPAddress _gateway;
        private IPAddress _dns1;
        private IPAddress _dns2;

        private EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager _manager;


        public UIDialogHelper Helper
        {
            get
            {
                return _helper;
            }
        }
        /// <summary>
        /// Sizes the dialog relative to the area it is given. For example, height 800 and width
        /// 1200 give a 560 by 600 dialog with corner radius 20 and border thickness 8.
        /// Double.Equals treats NaN as equal to NaN, unlike ==, so these checks do catch unmeasured
        /// sizes. NaN sizes and sizes of 50 or less leave the layout unchanged.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(Double.NaN))
                return;
            if (width.Equals(Double.NaN))
                return;
            if (height <= 50)
                return;
            if (width <= 50)
                return;
            this.Height = height * 0.7;
            this.Width = width * 0.5;
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);
            _focusMgr.PerformLayout(height, width);
        }
        /// <summary>
        /// The shared UIDialog handler gets the action first. This method adds only one behaviour:
        /// an Enter action with direction Up on a focused text field opens the numeric keyboard for
        /// that field.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
            if (!actionReqMsg.Handled)
            {
                if (actionReqMsg.Action == PlayerAction.Enter)
                {
                    if (actionReqMsg.Direction == PlayerActionDirection.Up)
                    {
                        if (this.FocusMgr.Focused is UIDETextEdit)
                        {
                            UIDETextEdit edit = this.FocusMgr.Focused as UIDETextEdit;
                            if (edit != null)
                            {
                                // The keyboard's input field copies the edit's tab, password and
                                // filter settings, so the IP-address input rules also apply there.
                                // The edited text is written back only if the keyboard closes with
                                // success and returns a string, so cancelling leaves the field
                                // untouched.
                                UIDKeyboardNumber num = (UIDKeyboardNumber)this.Manager.Open_Keyboard_Number("Enter the dotted decimal IP address", edit.Text);
                                num.InputField.WantTabs = edit.WantTabs;
                                num.InputField.PasswordChar = edit.PasswordChar;
                                num.InputField.FilterAction = edit.FilterAction;
                                num.InputField.FilterKeypress = edit.FilterKeypress;
                                num.InputField.Text = edit.Text;
                                num.Helper.OnClosed += delegate(IUIDialog sender, Boolean success, Object data)
                                {
                                    if (success)
                                    {
                                        if (data is String)
                                        {
                                            edit.Text = (String)data;
                                        }
                                    }
                                };
                            }
                        }
                    }
                }
            }
            // Runs on every path, whether or not the shared handler or the keyboard branch above
            // handled the action.
            EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDialog.ConsumeAction(actionReqMsg);
        }

        public EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }
        public UIDFocusManager FocusMgr { get { return _focusMgr; } }

        /// <summary>
        /// Order matters here. InitializeComponent must run before the InterfaceName setter writes
        /// _txtbInterfaceName. InterfaceName must be set before the controls below read IsDynamic
        /// and the address properties. The manager must be stored before SkinManager and the Apply
        /// handler use it.
        /// </summary>
        public UIDSetupNetworkInterface(EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager manager, string interfaceName)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null)
                throw new ArgumentNullException("manager");

            this.Manager = manager;
            this.InterfaceName = interfaceName;

            // Option buttons
            _optDynamic.Name = "optDynamic";
            // Each option button lists the other in GroupMembers, so the two form one group.
            _optDynamic.GroupMembers.Add(_optStatic);
            ConfigureOptionButton(_optDynamic, 1, 5, "Dynamic");
            // The peer arguments are ordered north, south, east, west, previous, next. Up and down
            // from Dynamic both wrap to Apply, and right and next lead to Static.
            ConfigurePeers(_optDynamic, _buttonApply, _buttonApply, _optStatic, null, _buttonApply, _optStatic);
            ConfigureFocus(_optDynamic, "Make this interface dynamic (use DHCP)");
            _optDynamic.SetChecked(this.IsDynamic);
            // Checking Dynamic takes all five address fields out of focus navigation, and
            // unchecking it puts them back. VerifySettings then runs again because the mode
            // changes both the icon variants and whether Apply may be enabled.
            _optDynamic.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
            {
                _txtIPAddress.FocusHelper.Enabled = !isChecked;
                _txtSubnetMask.FocusHelper.Enabled = !isChecked;
                _txtGateway.FocusHelper.Enabled = !isChecked;
                _txtPrimaryDNS.FocusHelper.Enabled = !isChecked;
                _txtSecondaryDNS.FocusHelper.Enabled = !isChecked;
                VerifySettings();
            };

            _optStatic.Name = "optStatic";
            _optStatic.GroupMembers.Add(_optDynamic);
            ConfigureOptionButton(_optStatic, 3, 5, "Static");
            ConfigurePeers(_optStatic, _buttonApply, _txtIPAddress, null, _optDynamic, _optDynamic, _txtIPAddress);
            ConfigureFocus(_optStatic, "Make this interface static (use settings below)");
            _optStatic.SetChecked(!this.IsDynamic);
            // Mirrors the Dynamic handler with the opposite sense, so whichever button changes
            // state, the fields end up enabled only in static mode.
            _optStatic.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
            {
                _txtIPAddress.FocusHelper.Enabled = isChecked;
                _txtSubnetMask.FocusHelper.Enabled = isChecked;
                _txtGateway.FocusHelper.Enabled = isChecked;
                _txtPrimaryDNS.FocusHelper.Enabled = isChecked;
                _txtSecondaryDNS.FocusHelper.Enabled = isChecked;
                VerifySettings();
            };

            if (Address == null)
            {
                Helper.Close(false, null);
            }

            _txtIPAddress.Name = "txtIPAddress";
            // The address fields sit in column 3 on rows 7, 9, 11, 13 and 15, below the option
            // buttons on row 5, with Apply on row 17.
            ConfigureIPAddressTextBox(_txtIPAddress, 3, 7, Address.ToString());
            ConfigurePeers(_txtIPAddress, _optStatic, _txtSubnetMask, null, null, _optStatic, _txtSubnetMask);
            ConfigureFocus(_txtIPAddress, "Set the IP address");

            _txtSubnetMask.Name = "txtSubnetMask";
            ConfigureIPAddressTextBox(_txtSubnetMask, 3, 9, Mask.ToString());
            ConfigurePeers(_txtSubnetMask, _txtIPAddress, _txtGateway, null, null, _txtIPAddress, _txtGateway);
            ConfigureFocus(_txtSubnetMask, "Set the subnet mask");

            _txtGateway.Name = "txtGateway";
            // A null gateway or DNS value becomes an empty field. VerifySettings treats an empty
            // field as absent rather than invalid.
            ConfigureIPAddressTextBox(_txtGateway, 3, 11, (Gateway == null ? "" : Gateway.ToString()));
            ConfigurePeers(_txtGateway, _txtSubnetMask, _txtPrimaryDNS, null, null, _txtSubnetMask, _txtPrimaryDNS);
            ConfigureFocus(_txtGateway, "Set the gateway's IP address");

            _txtPrimaryDNS.Name = "txtPrimaryDNS";
            ConfigureIPAddressTextBox(_txtPrimaryDNS, 3, 13, (DNS1 == null ? "" : DNS1.ToString()));
            ConfigurePeers(_txtPrimaryDNS, _txtGateway, _txtSecondaryDNS, null, null, _txtGateway, _txtSecondaryDNS);
            ConfigureFocus(_txtPrimaryDNS, "Set the DNS server address");

            _txtSecondaryDNS.Name = "txtSecondaryDNS";
            ConfigureIPAddressTextBox(_txtSecondaryDNS, 3, 15, (DNS2 == null ? "" : DNS2.ToString()));
            ConfigurePeers(_txtSecondaryDNS, _txtPrimaryDNS, _buttonApply, null, null, _txtPrimaryDNS, _buttonApply);
            ConfigureFocus(_txtSecondaryDNS, "Set an alternative DNS address");

            _buttonApply.Name = "btnApply";
            _buttonApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            // Apply gets the same icon pair that VerifySettings uses for valid fields, so its
            // disabled look matches the field icons.
            ConfigureButton(_buttonApply, 1, 17, "Apply Now", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            _buttonApply.SetValue(Grid.ColumnSpanProperty, 5);
            _buttonApply.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            // From Apply, down wraps to Static and next wraps to Dynamic, which closes the tab
            // cycle through all eight elements.
            ConfigurePeers(_buttonApply, _txtSecondaryDNS, _optStatic, null, null, _txtSecondaryDNS, _optDynamic);
            ConfigureFocus(_buttonApply, "Apply interface settings");
            // Every field is parsed again from its current text, and the boolean results are
            // ignored here. Apply is only enabled when VerifySettings found the required fields
            // valid, or when Dynamic is checked, in which case the parsed values are passed along
            // but DoWork does not use them.
            _buttonApply.OnClick += delegate()
            {
                bool dyn = _optDynamic.Checked;
                System.Net.IPAddress ip;
                IPAddressTool.IsValid(_txtIPAddress.Text, out ip);
                System.Net.IPAddress sub;
                IPAddressTool.IsValid(_txtSubnetMask.Text, out sub);
                System.Net.IPAddress gateway;
                IPAddressTool.IsValid(_txtGateway.Text, out gateway);
                System.Net.IPAddress pdns;
                IPAddressTool.IsValid(_txtPrimaryDNS.Text, out pdns);
                System.Net.IPAddress sdns;
                IPAddressTool.IsValid(_txtSecondaryDNS.Text, out sdns);

                // The overlay is shown before the worker starts and is closed first thing in
                // interfaceWorker_RunWorkerCompleted. The name sent is the constructor's
                // interfaceName parameter, captured by this closure.
                this.Manager.Core.OverlayManager.Show_NetworkInterfaceConfiguring();
                var bw = new BackgroundWorker();
                bw.DoWork += interfaceWorker_DoWork;
                bw.RunWorkerCompleted += interfaceWorker_RunWorkerCompleted;
                // The parameters reach DoWork as e.Argument, so the background thread reads only
                // this object and never the controls. A BackgroundWorker started from the UI
                // thread raises RunWorkerCompleted back on that thread, which is why the
                // completion handler can touch the overlay and the dialog.
                bw.RunWorkerAsync(new RequestParameters(interfaceName, dyn, ip, sub, gateway, pdns, sdns));
            };

            // This first validation sets the status icons and Apply's state before the dialog is
            // first shown.
            VerifySettings();

            // Set initial focus
            if (IsDynamic)
            {
                // Initial focus goes to the option that is not currently selected, so one press
                // switches the mode.
                this.FocusMgr.Set(_optStatic);
            }
            else
            {
                this.FocusMgr.Set(_optDynamic);
            }

            // Field enablement is set here directly from IsDynamic. Each SetChecked call above
            // runs before its own button's handler is attached, so the handlers are not relied on
            // for the initial state.
            _txtIPAddress.FocusHelper.Enabled = !IsDynamic;
            _txtSubnetMask.FocusHelper.Enabled = !IsDynamic;
            _txtGateway.FocusHelper.Enabled = !IsDynamic;
            _txtPrimaryDNS.FocusHelper.Enabled = !IsDynamic;
            _txtSecondaryDNS.FocusHelper.Enabled = !IsDynamic;
            this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        /// <summary>
        /// Places the button in the Host grid at the given cell, registers its name in this
        /// control's name scope and adds it to the focus manager. A null button is ignored.
        /// </summary>
        private void ConfigureOptionButton(UIDEOptionButton optionButton, int column, int row, String label)
        {
            if (optionButton == null)
                return;
            optionButton.Configure(column, row, label);
            optionButton.RegisterName(optionButton.Name, this);
            this.Host.Children.Add(optionButton);
            this.FocusMgr.Add(optionButton);
        }
        /// <summary>
        /// Same steps as ConfigureOptionButton, plus an enabled and a disabled icon. The final null
        /// is passed straight to UIDEButton.Configure.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, String label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
                return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            this.Host.Children.Add(button);
            this.FocusMgr.Add(button);
        }
        /// <summary>
        /// Besides placing, registering and adding the field to focus, it attaches the IP-address
        /// key and action filters. It also revalidates the whole form on every text change, so
        /// Apply's state follows each keystroke.
        /// </summary>
        private void ConfigureIPAddressTextBox(UIDETextEdit textbox, int column, int row, String text)
        {
            if (textbox == null)
                return;
            textbox.Configure(column, row, text);
            textbox.FilterAction = UIDETextEditFilterIPAddress.ProcessAction;
            textbox.FilterKeypress = UIDETextEditFilterIPAddress.ProcessKeypress;
            textbox.RegisterName(textbox.Name, this);
            textbox.OnTextChanged += delegate(UIDETextEdit sender, String textchanged)
            {
                VerifySettings();
            };
            this.Host.Children.Add(textbox);
            this.FocusMgr.Add(textbox);
        }
        /// <summary>
        /// A thin wrapper around FocusHelper.SetPeers that keeps the same argument order. A null
        /// element is ignored, and null peers mean no neighbour in that direction.
        /// </summary>
        private void ConfigurePeers(EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable button, EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable north, EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable south, EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable east, EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable west, EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable prev, EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable next)
        {
            if (button == null)
                return;
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }
        /// <summary>
        /// When an element gains focus, its message is shown in the description text block. The
        /// focus-lost handler does nothing, so the last message stays until another element gains
        /// focus.
        /// </summary>
        private void ConfigureFocus(EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable focusable, String message)
        {
            if (focusable == null)
                return;
            focusable.FocusHelper.OnFocusGained += delegate(EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable sender)
            {
                _txtbDescription.Text = message;
            };
            focusable.FocusHelper.OnFocusLost += delegate(EltaTo.AMS.Landarex.UIDialogSystem.Elements.IUIDEFocusable sender)
            {
            };
        }

        public Alvotor.Logging.LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
        public Alvotor.Logging.LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }
        /// <summary>
        /// Drops any message whose level is below _logFilter, which starts at Notice. A call
        /// without a level is logged as LogLevel.None.
        /// </summary>
        protected void Log(String message, Alvotor.Logging.LogLevel level = Alvotor.Logging.LogLevel.None)
        {
            if (level < _logFilter)
                return;
            Alvotor.Logging.Logger.GetInstance().Log(new Alvotor.Logging.LogMessage(_logSource, message, level));
        }

        private Alvotor.Logging.LogMessageSource _logSource = new Alvotor.Logging.LogMessageSource("AMS/Landarex", "Setup/Network/Interface");
        public Alvotor.Logging.LogLevel _logFilter = Alvotor.Logging.LogLevel.Notice;

        /// <summary>
        /// Resets every value to fixed defaults, with DHCP off and no second DNS, and then looks
        /// for an interface of type Ethernet whose name equals the value exactly. Equals is
        /// case-sensitive, and an adapter of another type with the same name is skipped. If no
        /// interface matches, the defaults remain. Any exception is swallowed, keeping whatever was
        /// assigned before it was thrown.
        /// </summary>
        public string InterfaceName
        {
            get
            {
                return _interfaceName;
            }
            set
            {
                _interfaceName = value;
                _txtbInterfaceName.Text = _interfaceName;
                _isDynamic = false;
                _address = System.Net.IPAddress.Parse("192.168.1.100");
                _mask = System.Net.IPAddress.Parse("255.255.255.0");
                _gateway = System.Net.IPAddress.Parse("192.168.1.1");
                _dns1 = System.Net.IPAddress.Parse("192.168.1.1");
                _dns2 = null;
                try
                {
                    NetworkInterface nif = NetworkInterface.GetAllNetworkInterfaces().Where(a => a.NetworkInterfaceType == NetworkInterfaceType.Ethernet && a.Name.Equals(_interfaceName)).FirstOrDefault();
                    if (nif == null)
                        return;
                    IPInterfaceProperties properties = nif.GetIPProperties();
                    if (properties == null)
                        Helper.Close(false);
                    _isDynamic = properties.GetIPv4Properties().IsDhcpEnabled;
                    if (properties.GetIPv4Properties() == null)
                        return;

                    // Takes the first IPv4 unicast address together with its IPv4 mask.
                    UnicastIPAddressInformation uai = properties.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                    _address = uai.Address;
                    _mask = uai.IPv4Mask;

                    GatewayIPAddressInformation gai = properties.GatewayAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                    // The null-conditional replaces the default gateway with null when the
                    // interface has no IPv4 gateway. The constructor then shows the gateway field
                    // empty.
                    _gateway = gai?.Address;

                    // Only IPv4 DNS servers are counted. With two or more, the first two fill
                    // _dns1 and _dns2. With exactly one, _dns2 stays null. With none, _dns1 keeps
                    // its default.
                    IPAddress[] addr = properties.DnsAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
                    if (addr.Count() > 0)
                        _dns1 = addr[0];
                    if (addr.Count() > 1)
                        _dns2 = addr[1];
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Like the other address properties below, this is read-only and returns the snapshot
        /// loaded by the InterfaceName setter.
        /// </summary>
        public bool IsDynamic
        {
            get
            {
                return _isDynamic;
            }
        }
        public System.Net.IPAddress Address
        {
            get
            {
                return _address;
            }
        }
        public System.Net.IPAddress Mask
        {
            get
            {
                return _mask;
            }
        }
        public System.Net.IPAddress Gateway
        {
            get
            {
                return _gateway;
            }
        }
        public System.Net.IPAddress DNS1
        {
            get
            {
                return _dns1;
            }
        }
        public System.Net.IPAddress DNS2
        {
            get
            {
                return _dns2;
            }
        }
        /// <summary>
        /// Builds a name and a label for an adapter. The label reads "Dynamic: " or "Static: "
        /// followed by the first IPv4 address, or by "Unknown" if there is none. A null adapter
        /// gives the name "Unknown" and an empty label.
        /// </summary>
        private void GetNetworkInfo(NetworkInterface adapter, out String name, out String label)
        {
            name = "Unknown";
            label = "";
            if (adapter == null)
                return;

            bool dyn = false;
            String ip = "Unknown";

            name = adapter.Name;
            
            IPInterfaceProperties properties = adapter.GetIPProperties();
            dyn = properties.GetIPv4Properties().IsDhcpEnabled;
            UnicastIPAddressInformation uai = properties.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
            if (uai != null)
                ip = uai.Address.ToString();

            label = "Unknown";
            if (dyn)
                label = "Dynamic: " + ip;
            else
                label = "Static: " + ip;
        }
        /// <summary>
        /// The IP address and subnet mask are always checked. Gateway and the two DNS fields are
        /// checked only when non-blank, and a blank one clears its icon without making the form
        /// invalid. For example, in static mode with a valid address and the mask "255.255.255",
        /// valid becomes false, the mask shows the fail icon and Apply is disabled. In dynamic mode
        /// valid is forced to true at the end, so Apply stays enabled whatever the fields contain,
        /// while the icons are still drawn in their disabled variants.
        /// </summary>
        private void VerifySettings()
        {
            bool valid = true;
            bool dyn = _optDynamic.Checked;
            bool hasGateway = (!String.IsNullOrWhiteSpace(_txtGateway.Text));
            bool hasPrimary = (!String.IsNullOrWhiteSpace(_txtPrimaryDNS.Text));
            bool hasSecondary = (!String.IsNullOrWhiteSpace(_txtSecondaryDNS.Text));

            // IP Address
            System.Net.IPAddress address;
            if (!IPAddressTool.IsValid(_txtIPAddress.Text, out address))
                valid = false;
            // The icon is chosen from whether the out value is null, not from IsValid's return
            // value.
            IndicateSetting(address, _imgIPAddress, dyn);

            // Subnet mask
            System.Net.IPAddress mask;
            if (!IPAddressTool.IsValid(_txtSubnetMask.Text, out mask))
                valid = false;
            IndicateSetting(mask, _imgSubnetMask, dyn);

            // Gateway
            System.Net.IPAddress gateway;
            if (hasGateway)
            {
                if (!IPAddressTool.IsValid(_txtGateway.Text, out gateway))
                    valid = false;
                IndicateSetting(gateway, _imgGateway, dyn);
            }
            else
            {
                _imgGateway.Source = null;
            }

            // Primary DNS
            System.Net.IPAddress pdns;
            if (hasPrimary)
            {
                if (!IPAddressTool.IsValid(_txtPrimaryDNS.Text, out pdns))
                    valid = false;
                IndicateSetting(pdns, _imgPrimaryDNS, dyn);
            }
            else
            {
                _imgPrimaryDNS.Source = null;
            }

            // Secondary DNS
            System.Net.IPAddress sdns;
            if (hasSecondary)
            {
                if (!IPAddressTool.IsValid(_txtSecondaryDNS.Text, out sdns))
                    valid = false;
                IndicateSetting(sdns, _imgSecondaryDNS, dyn);
            }
            else
            {
                _imgSecondaryDNS.Source = null;
            }

            // Applied after all icons are updated, so dynamic mode still shows per-field status
            // but never blocks Apply.
            if (dyn)
                valid = true;

            // Apply
            _buttonApply.FocusHelper.Enabled = valid;
        }
        /// <summary>
        /// Picks one of four icons. A null address gives the fail icon and any other address gives
        /// the apply icon, and in dynamic mode each is replaced by its disabled variant.
        /// </summary>
        private void IndicateSetting(System.Net.IPAddress address, Image image, bool dynamic)
        {
            if (address == null)
            {
                if (!dynamic)
                {
                    image.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_AGT_ACTION_FAIL));
                }
                else
                {
                    image.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_AGT_ACTION_FAIL_DISABLED));
                }
            }
            else
            {
                if (!dynamic)
                {
                    image.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_APPLY));
                }
                else
                {
                    image.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
                }
            }
        }

        /// <summary>
        /// Carries the values read from the form at click time into the background worker. All
        /// setters are private, so they are fixed by the constructor.
        /// </summary>
        private class RequestParameters
        {
            private string _interfaceName;
            private bool _dynamic;
            private System.Net.IPAddress _address;
            private System.Net.IPAddress _mask;
            private System.Net.IPAddress _gateway;
            private System.Net.IPAddress _dns1;
            private System.Net.IPAddress _dns2;

            public String InterfaceName
            {
                get
                {
                    return _interfaceName;
                }
                private set
                {
                    _interfaceName = value;
                }
            }
            public Boolean Dynamic
            {
                get
                {
                    return _dynamic;
                }
                private set
                {
                    _dynamic = value;
                }
            }
            public System.Net.IPAddress Address
            {
                get
                {
                    return _address;
                }
                private set
                {
                    _address = value;
                }
            }
            public System.Net.IPAddress Mask
            {
                get
                {
                    return _mask;
                }
                private set
                {
                    _mask = value;
                }
            }
            public System.Net.IPAddress Gateway
            {
                get
                {
                    return _gateway;
                }
                private set
                {
                    _gateway = value;
                }
            }
            public System.Net.IPAddress DNS1
            {
                get
                {
                    return _dns1;
                }
                private set
                {
                    _dns1 = value;
                }
            }
            public System.Net.IPAddress DNS2
            {
                get
                {
                    return _dns2;
                }
                private set
                {
                    _dns2 = value;
                }
            }
            public RequestParameters(String interfaceName, Boolean dynamic, System.Net.IPAddress address, System.Net.IPAddress mask, System.Net.IPAddress gateway, System.Net.IPAddress dns1, System.Net.IPAddress dns2)
            {
                this.InterfaceName = interfaceName;
                this.Dynamic = dynamic;
                this.Address = address;
                this.Mask = mask;
                this.Gateway = gateway;
                this.DNS1 = dns1;
                this.DNS2 = dns2;
            }
        }
        /// <summary>
        /// Error is never null after construction. When no exception is given, it is set to an
        /// Exception with the message "Unknown error", and this happens on success as well. The
        /// completion handler can therefore read Error.Message without a null check.
        /// </summary>
        private class RequestResult
        {
            private RequestParameters _request;
            private Boolean _success;
            private Exception _error;

            public RequestParameters Request
            {
                get
                {
                    return _request;
                }
                private set
                {
                    _request = value;
                }
            }
            public Boolean Success
            {
                get
                {
                    return _success;
                }
                private set
                {
                    _success = value;
                }
            }
            public Exception Error
            {
                get
                {
                    return _error;
                }
                private set
                {
                    _error = value;
                }
            }
            public RequestResult(RequestParameters request, Boolean success, Exception error = null)
            {
                this.Request = request;
                this.Success = success;
                this.Error = error;
                if (this.Error == null)
                    this.Error = new Exception("Unknown error");
            }
        }
        /// <summary>
        /// Runs on the worker thread. Any exception from MsftNetworkShell is caught and returned as
        /// an unsuccessful RequestResult with that exception, instead of leaving DoWork.
        /// </summary>
        private void interfaceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            RequestParameters reqParams = e.Argument as RequestParameters;
            if (reqParams == null)
                throw new ArgumentNullException("Argument");
            try
            {
                if (reqParams.Dynamic)
                {
                    MsftNetworkShell.AssignDHCP(reqParams.InterfaceName);
                    // Only the DHCP path waits, for five seconds after the call and before success
                    // is reported. This keeps the configuring overlay up during that time.
                    Thread.Sleep(5000);
                }
                else
                {
                    MsftNetworkShell.AssignStatic(reqParams.InterfaceName, reqParams.Address, reqParams.Mask, reqParams.Gateway, reqParams.DNS1, reqParams.DNS2);
                }
                e.Result = new RequestResult(reqParams, true);
            }
            catch(Exception ex)
            {
                e.Result = new RequestResult(reqParams, false, ex);
            }
        }
        /// <summary>
        /// The overlay is closed before anything else, so it also disappears when one of the checks
        /// below throws. On failure, a warning is logged and shown and the dialog stays open, so
        /// the user can change the settings and press Apply again.
        /// </summary>
        private void interfaceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Manager.Core.OverlayManager.Close_NetworkInterfaceConfiguring();
            RequestResult result = e.Result as RequestResult;
            if (result == null)
                throw new ArgumentNullException("Result");
            if (result.Request == null)
                throw new ArgumentNullException("Result.Request");
            if (!result.Success)
            {
                this.Log("Failed to set interface \"" + result.Request.InterfaceName + "\" to static (" + result.Error.Message + ")", Alvotor.Logging.LogLevel.Warning);
                this.Manager.Core.OverlayManager.Show_Warning("Failed to set Interface", result.Error.Message);
                return;
            }
            // The null-conditionals let an absent gateway or DNS appear as empty text. This
            // message is logged at the default LogLevel.None, so whether it passes depends on
            // Log's filter.
            this.Log("Interface \"" + result.Request.InterfaceName + "\" set to static (" + result.Request.Address?.ToString() + " / " + result.Request.Mask?.ToString() + " @ " + result.Request.Gateway?.ToString() + " - " + result.Request.DNS1?.ToString() + " | " + result.Request.DNS2?.ToString() + ")");
            // A successful close ends the dialog only after the system call has returned without
            // an exception.
            Helper.Close(true);
        }
    }
}
