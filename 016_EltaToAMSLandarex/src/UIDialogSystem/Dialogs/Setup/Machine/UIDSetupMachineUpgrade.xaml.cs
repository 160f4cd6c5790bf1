/*
 * Drives a machine upgrade dialog in three gated steps: check for an upgrade, download the
 * installer, then run it elevated. When given a license with a serial number, the constructor lays
 * out one checkbox and three buttons. It then asks the local license agent, in the background, for
 * the license server address and port, the staging folder and the current version. Each step runs
 * on a BackgroundWorker whose completion handler stores results in properties and enables only the
 * next control, so Check, Download and Perform become focusable in that order. The Stage,
 * Instructions and CurrentVersion setters have side effects: they clear the staging folder, write
 * the version and script files into it, and update the version text.
 */
#region -- Using Directives --------------------------------------------------
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;
using EltaTo.AMS;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.LicenseAgentSvc;
using EltaTo.AMS.Landarex;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.IWS;
using EltaTo.IWS.ClientTools;
using EltaTo.IWS.ClientTools.IWSLicenseServerSvc;
using EltaTo.IWS.Licensing;
using EltaTo.IWS.Upgrading;
#endregion
namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    using License = EltaTo.IWS.Licensing.License;

    /// <summary>
    /// Interaction logic for UIDSetupMachineUpgrade.xaml
    /// </summary>
    public partial class UIDSetupMachineUpgrade : UserControl, IUIDialog, IActionPerformer
    {
        #region Construction/Destruction

        /// <summary>
        /// Requires a manager. A missing license or a blank serial number shows a warning and
        /// returns before any control is built or the agent is queried, so the dialog then shows
        /// only the description text. Otherwise each control is placed on the Host grid, linked to
        /// its neighbours for directional focus moves, and left unfocusable until the matching
        /// background step succeeds.
        /// </summary>
        public UIDSetupMachineUpgrade(UIDialogManager manager, License license)
        {
            InitializeComponent();
            _helper = new UIDialogHelper(this);

            if (manager == null)
                throw new ArgumentNullException("manager");
            Manager = manager;

            if (license == null || string.IsNullOrWhiteSpace(license.SwSerialNo))
            {
                Manager.Core.OverlayManager.Show_Warning("License required");
                _txtbDescription.Text = "Upgrade cannot be performed without a license.";
                return;
            }

            _cbxClean.Name = "cbxClean";
            // The checkbox sits at column 1, row 7 and spans three columns, covering the button
            // columns 1, 3 and 5 used below in row 9.
            ConfigureCheckBox(_cbxClean, 1, 7, "Do NOT restore settings (not recommended)");
            _cbxClean.SetValue(Grid.ColumnSpanProperty, 3);
            // Peer order is north, south, east, west, previous, next; from the checkbox, down and
            // next both lead to Check, and previous wraps to Perform.
            ConfigurePeers(_cbxClean, null, _btnCheck, null, null, _btnPerform, _btnCheck);
            ConfigureFocus(_cbxClean, "Do NOT restore settings (not recommended)");
            _cbxClean.SetChecked(false);
            // All controls start unfocusable: GetAgentInformation enables Check, CheckForUpgrade
            // enables Download, and DownloadInstaller enables Perform and this checkbox.
            _cbxClean.FocusHelper.Enabled = false;

            _btnCheck.Name = "btnCheck";
            _btnCheck.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnCheck, 1, 9, "Check", null, null);
            ConfigurePeers(_btnCheck, _cbxClean, _btnDownload, _btnPerform, null, _btnDownload, _btnPerform);
            ConfigureFocus(_btnCheck, "Check to see if an upgrade is available...");
            // The closure captures the license, so every later check sends its serial number.
            _btnCheck.OnClick += () =>
                                 {
                                     CheckForUpgrade(license);
                                 };
            _btnCheck.FocusHelper.Enabled = false;

            _btnDownload.Name = "btnDownload";
            _btnDownload.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnDownload, 3, 9, "Download", null, null);
            ConfigurePeers(_btnDownload, _cbxClean, _btnPerform, _btnPerform, _btnCheck, _btnCheck, _btnPerform);
            ConfigureFocus(_btnDownload, "Download the upgrade now...");
            _btnDownload.OnClick += () => 
            {
                // Download needs instructions from a successful check, because they carry the
                // download address.
                if (Instructions != null)
                {
                    DownloadInstaller(); 
                }
            };
            _btnDownload.FocusHelper.Enabled = false;

            _btnPerform.Name = "btnPerform";
            _btnPerform.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnPerform, 5, 9, "Perform", null, null);
            ConfigurePeers(_btnPerform, _cbxClean, _btnCheck, null, _btnDownload, _btnDownload, _btnCheck);
            ConfigureFocus(_btnPerform, "Perform the upgrade and reboot...");
            _btnPerform.OnClick += () => 
            {
                // Perform needs the script file that the Instructions setter writes into the stage
                // folder.
                if (Script != null && Script.ReallyExists())
                {
                    // The checkbox state decides whether the /clean switch is passed to the
                    // script.
                    PerformUpgrade(_cbxClean.Checked);
                }
            };
            _btnPerform.FocusHelper.Enabled = false;

            // Starts the agent query asynchronously with Busy set true; the constructor returns
            // before the query completes.
            GetAgentInformation();
            
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Drops messages whose level compares below LogFilter; with the default Warning filter,
        /// messages sent at the default Info level are not passed on.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Info)
        {
            if (level < _logFilter)
                return;
            Alvotor.Logging.Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion
        #region Events
        /// <summary>
        /// Carries the four values read from the license agent from the worker thread to its
        /// completion handler through DoWorkEventArgs.Result. The constructor always replaces the
        /// field defaults.
        /// </summary>
        class AgentResult
        {
            private string _address = NetworkConstants.DNSADDRESS_IWS_LICENSE_SERVER;
            private int _port = NetworkConstants.NETPORT_IWS_LICENSE_SERVER_WCF;
            private DirectoryInfo _stage;
            private string _currentVersion;

            public string Address
            {
                get { return _address; }
                private set { _address = value; }
            }

            public int Port
            {
                get { return _port; }
                private set { _port = value; }
            }

            public DirectoryInfo Stage
            {
                get { return _stage; }
                private set { _stage = value; }
            }

            public string CurrentVersion
            {
                get { return _currentVersion; }
                private set { _currentVersion = value; }
            }

            public AgentResult(string address, int port, DirectoryInfo stage, string currentVersion)
            {
                Address = address;
                Port = port;
                Stage = stage;
                CurrentVersion = currentVersion;
            }
        }

        /// <summary>
        /// Font size follows the dialog height; for example, a height of 660 gives a size of 30.
        /// </summary>
        private void _txtbInstructions_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _txtbInstructions.FontSize = Height / 22;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Focus manager for the four controls: the Configure methods add each control to it, and
        /// the completion handlers move focus with Set.
        /// </summary>
        UIDFocusManager _focusMgr = new UIDFocusManager();

        UIDECheckBox _cbxClean = new UIDECheckBox();
        UIDEButton _btnCheck = new UIDEButton();
        UIDEButton _btnDownload = new UIDEButton();
        UIDEButton _btnPerform = new UIDEButton();

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Ignores NaN or very small sizes, then sizes the dialog to 65% of the space given. For
        /// example, 1000 by 800 gives 650 by 520, a corner radius of 25 and a border of 10, all
        /// computed from the given height rather than the new one.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            // double.Equals treats NaN as equal to NaN, unlike the == operator, so this test does
            // catch NaN.
            if (height.Equals(double.NaN))
                return;
            if (width.Equals(double.NaN))
                return;

            if (height <= 50)
                return;
            if (width <= 50)
                return;

            Height = height * 0.65;
            Width = width * 0.65;
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);
            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// While Busy, a Cancel request is flagged as handled before it goes through
        /// UIDialog.PerformAction and ConsumeAction; other actions pass through unflagged.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (Busy && actionReqMsg.Action == PlayerAction.Cancel)
            {
                actionReqMsg.Handled = true;
            }

            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Configures the button, registers its name in this control's name scope, and adds it to
        /// the Host grid and the focus manager. Name must already be set, as the constructor does,
        /// because it is the registered key.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
                return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Same steps as ConfigureButton for the checkbox, which also gets its image with the label
        /// to the east.
        /// </summary>
        private void ConfigureCheckBox(UIDECheckBox button, int column, int row, string label)
        {
            if (button == null)
                return;
            button.Configure(column, row, label);
            button.Mode = UIDECheckBox.ButtonMode.ImageWithLabelEast;
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Passes the neighbours straight to the focus helper; null means there is no neighbour in
        /// that direction.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null)
                return;
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each focusable control shows its own hint in the description text whenever it gains
        /// focus; the closure captures the message per control.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null)
                return;
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
                                                   {
                                                       _txtbDescription.Text = message;
                                                   };
        }

        /// <summary>
        /// Queries the license agent on the loopback address at its agent port for the license
        /// server's address and port, the staging folder and the current upgrade version. It then
        /// applies them on the UI thread.
        /// </summary>
        private void GetAgentInformation()
        {
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
                             {
                                 LicenseAgentContractClient client = null;

                                 try
                                 {
                                     AMSServerAddress address = new AMSServerAddress("127.0.0.1", NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF, "", "");
                                     client = new LicenseAgentContractClient(AMSServerAddress.Binding(), address.SvcEP_License());

                                     // The four calls go over one client in this order; any
                                     // failure skips the result and surfaces as the worker's
                                     // Error.
                                     string ipAddress = client.GetIWSServerAddress();
                                     int port = client.GetIWSServerPort();
                                     DirectoryInfo stage = client.GetUpgradeStage();
                                     string currentVersion = client.GetUpgradeCurrentVersion();
                                     e.Result = new AgentResult(ipAddress, port, stage, currentVersion);
                                 }
                                 catch(Exception err)
                                 {
                                     if (err is CommunicationObjectAbortedException)
                                     {
                                         e.Cancel = true;
                                     }
                                     throw;
                                 }
                                 finally
                                 {
                                     // A faulted channel is aborted, because Close on a faulted
                                     // WCF channel throws; a healthy channel is closed normally.
                                     if (client.State == CommunicationState.Faulted)
                                     {
                                         client.Abort();
                                     }
                                     else
                                     {
                                         client.Close();
                                     }
                                 }
                             };

            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                                         {
                                             Busy = false;

                                             // Reading Result throws when the worker failed or was
                                             // cancelled, so it is read inside a try and stays
                                             // null in those cases; the flags below then decide
                                             // the outcome.
                                             AgentResult result = null;
                                             try
                                             {
                                                 result = e.Result as AgentResult;
                                             }
                                             catch
                                             {}

                                             // The checks run in this order: cancelled, error,
                                             // missing result. The last two keep the dialog open
                                             // with Check still unfocusable.
                                             if (e.Cancelled)
                                             {
                                                 Helper.Close(false, null);
                                                 return;
                                             }

                                             if (e.Error != null)
                                             {
                                                 Manager.Core.OverlayManager.Show_Warning("Upgrade Problem", e.Error.Message);
                                                 return;
                                             }

                                             if (result == null)
                                             {
                                                 Manager.Core.OverlayManager.Show_Warning("Upgrade Problem", "Unable to read Agent result");
                                                 return;
                                             }

                                             // Assigning Stage empties the staging folder through
                                             // its setter, and assigning CurrentVersion updates
                                             // the version text.
                                             Stage = result.Stage;
                                             IwsLicenseServerAddress = result.Address;
                                             IwsLicenseServerPort = result.Port;
                                             CurrentVersion = result.CurrentVersion;

                                             // A missing stage still enables Check, and the
                                             // warning is the only difference from the success
                                             // path. Download stays disabled later because it also
                                             // requires the stage.
                                             if (Stage.ReallyExists() == false)
                                             {
                                                 Manager.Core.OverlayManager.Show_Warning("Upgrade Error", "Stage not available");
                                                 _btnCheck.FocusHelper.Enabled = true;
                                                 FocusMgr.Set(_btnCheck);
                                                 return;
                                             }

                                             _btnCheck.FocusHelper.Enabled = true;
                                             FocusMgr.Set(_btnCheck);
                                         };

            // Busy is set before the worker starts, so a Cancel that arrives during the query is
            // already flagged.
            Busy = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Asks the upgrade service, at the address and port read from the agent, for instructions
        /// for this stage and serial number, and stores them through Instructions.
        /// </summary>
        private void CheckForUpgrade(License license)
        {
            if (license == null)
                return;

            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
                             {
                                 UpgradeContractClient client = null;

                                 try
                                 {
                                     IWSServerAddress address = new IWSServerAddress(IwsLicenseServerAddress, IwsLicenseServerPort);
                                     client = new UpgradeContractClient(IWSServerAddress.Binding(), address.SvcEP_Upgrade());

                                     e.Result = client.Upgrade_Check(Stage, license.SwSerialNo);
                                 }
                                 catch (Exception err)
                                 {
                                     if (err is CommunicationObjectAbortedException)
                                     {
                                         e.Cancel = true;
                                     }
                                     throw;
                                 }
                                 finally
                                 {
                                     if (client.State == CommunicationState.Faulted)
                                     {
                                         client.Abort();
                                     }
                                     else
                                     {
                                         client.Close();
                                     }
                                 }
                             };

            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                Busy = false;

                try
                {
                    // Instructions is assigned before the cancel and error checks. When Result
                    // throws, the assignment is skipped and the previous value stays. A non-null
                    // value triggers the setter's file writes.
                    Instructions = e.Result as ProductUpgradeInstructions;
                }
                catch
                { }
                
                if (e.Cancelled)
                {
                    Helper.Close(false, null);
                    return;
                }

                if (e.Error != null)
                {
                    Manager.Core.OverlayManager.Show_Warning("Upgrade Problem", e.Error.Message);
                    _btnCheck.FocusHelper.Enabled = true;
                    FocusMgr.Set(_btnCheck);
                    return;
                }

                // With no instructions, Check stays unfocusable after this warning, since it was
                // disabled when the check started.
                if (Instructions == null)
                {
                    Manager.Core.OverlayManager.Show_Warning("Upgrade Problem", "No upgrade instructions returned");
                    return;
                }

                // The Perform label names the offered version, for example "Upgrade to " followed
                // by the returned version string.
                _btnPerform.Label = "Upgrade to " + Instructions.Version;
                // Exactly one of Download and Check becomes focusable: Download when the stage
                // folder exists, otherwise Check for another try.
                _btnDownload.FocusHelper.Enabled = Instructions != null && Stage.ReallyExists();
                _btnCheck.FocusHelper.Enabled = _btnDownload.FocusHelper.Enabled == false;

                if (_btnDownload.FocusHelper.Enabled)
                {
                    FocusMgr.Set(_btnDownload);
                }
                else
                {
                    FocusMgr.Set(_btnCheck);
                }
            };

            Busy = true;
            // Check stays disabled while the worker runs, so it cannot start a second check
            // meanwhile.
            _btnCheck.FocusHelper.Enabled = false;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Downloads the installer named in Instructions into the stage folder and shows progress
        /// on the Download label. If the script file exists afterwards, it enables Perform.
        /// </summary>
        private void DownloadInstaller()
        {
            if (Instructions == null)
                return;

            // The file name starts one past the last slash: "/pkg/setup.zip" gives "setup.zip".
            // With no slash, LastIndexOf gives -1 and the start index becomes 0.
            string fname = Instructions.DownloadUrl.SafeSubstring(Instructions.DownloadUrl.LastIndexOf(@"/") + 1, "");
            FileInfo file = Stage.GetFileInfo(fname);
            BackgroundWorker worker = new BackgroundWorker();

            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
                                      {
                                          _btnDownload.Label = "Downloading " + e.ProgressPercentage + "%";
                                      };

            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
                             {
                                 // These locals are shared between the worker thread and the
                                 // WebClient completion callback; the worker polls every 100 ms
                                 // until the callback clears working.
                                 bool working = true;
                                 Exception downloadError = null;

                                 WebClient wc = new WebClient();
                                 wc.DownloadProgressChanged += (sender2, e2) =>
                                 {
                                     // Percent of bytes received, truncated to an integer; for
                                     // example, 512 of 2048 bytes gives 25.
                                     double br = double.Parse(e2.BytesReceived.ToString());
                                     double tb = double.Parse(e2.TotalBytesToReceive.ToString());
                                     double per = ((br) / tb) * 100;
                                     // ReportProgress raises ProgressChanged through the context
                                     // that started the worker, so the label update runs on the UI
                                     // thread.
                                     worker.ReportProgress((int)Math.Truncate(per));
                                 };

                                 wc.DownloadFileCompleted += (sender2, e2) =>
                                 {
                                     downloadError = e2.Error;
                                     working = false;
                                 };

                                 wc.DownloadFileAsync(new Uri(Instructions.DownloadUrl), file.FullName);
                                 while (working)
                                 {
                                     Thread.Sleep(100);
                                 }
                                 // Rethrowing makes the download error the worker's Error, which
                                 // the completion handler shows as a warning.
                                 if (downloadError != null)
                                 {
                                     throw downloadError;
                                 }
                             };

            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                                         {
                                             Busy = false;
                                             _btnDownload.Label = "Download";
                                             if (e.Error != null)
                                             {
                                                 Manager.Core.OverlayManager.Show_Warning("Upgrade Problem", e.Error.Message);
                                             }
                                             // Perform, and with it the clean checkbox, is enabled
                                             // only when the download succeeded and the script
                                             // file exists; otherwise Download is enabled again
                                             // for a retry.
                                             _btnPerform.FocusHelper.Enabled = e.Error == null && Script.ReallyExists();
                                             _btnDownload.FocusHelper.Enabled = _btnPerform.FocusHelper.Enabled == false;
                                             _cbxClean.FocusHelper.Enabled = _btnPerform.FocusHelper.Enabled;

                                             if (_btnPerform.FocusHelper.Enabled)
                                             {
                                                 FocusMgr.Set(_btnPerform);
                                             }
                                             else
                                             {
                                                 FocusMgr.Set(_btnDownload);
                                             }
                                         };

            // Download is disabled and relabelled before the worker starts. Its label then shows
            // the percentage as progress arrives and is reset to Download when done.
            Busy = true;
            _btnDownload.FocusHelper.Enabled = false;
            _btnDownload.Label = "Downloading...";
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts the staged script elevated with /upgrade, plus /clean when settings are not to be
        /// restored, then closes the dialog.
        /// </summary>
        private void PerformUpgrade(bool clean)
        {
            if (Script == null)
                return;
            if (Script.ReallyExists() == false)
                return;

            Busy = true;

            Process proc = new Process();
            proc.StartInfo.FileName = Script.FullName;
            proc.StartInfo.Arguments = "/upgrade";
            if (clean)
            {
                proc.StartInfo.Arguments += " /clean";
            }
            // The runas verb takes effect only with shell execute, which asks for elevation;
            // refusing the prompt makes Start throw.
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.Verb = "runas";
            try
            {
                proc.Start();
            }
            catch 
            { 
                Busy = false;
                Manager.Core.OverlayManager.Show_Warning("Upgrade Problem", "Unable to start upgrade process.");
            }
            // The dialog closes with true whether or not the process started; on failure the
            // warning has already been shown.
            Helper.Close(true, null);
        }
        #endregion

        #region Variables
        LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Machine/Upgrade");
        public LogLevel _logFilter = LogLevel.Warning;

        private UIDialogHelper _helper;
        private UIDialogManager _manager;
        private bool _busy = false;
        /// <summary>
        /// Defaults for the license server, replaced by the agent's values in GetAgentInformation.
        /// </summary>
        private string _iwsLicenseServeraddress = NetworkConstants.DNSADDRESS_IWS_LICENSE_SERVER;
        private int _iwsLicenseServerPort = NetworkConstants.NETPORT_IWS_LICENSE_SERVER_WCF;
        private string _currentVersion = "";
        DirectoryInfo _stage;
        /// <summary>
        /// Set only by the Instructions setter, which points it at the script file in the stage.
        /// </summary>
        FileInfo _script;
        ProductUpgradeInstructions _instructions = null;
        #endregion

        #region Public Properties
        public UIDialogManager Manager
        {
            get { return _manager; }
            private set {  _manager = value; }
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        /// <summary>
        /// True while a background worker runs. Each completion handler clears it first, and
        /// PerformAction reads it to flag Cancel requests.
        /// </summary>
        public bool Busy
        {
            get { return _busy; }
            private set { _busy = value; }
        }

        public string IwsLicenseServerAddress
        {
            get { return _iwsLicenseServeraddress; }
            private set {  _iwsLicenseServeraddress = value; }
        }

        public int IwsLicenseServerPort
        {
            get { return _iwsLicenseServerPort; }
            private set { _iwsLicenseServerPort = value; }
        }

        /// <summary>
        /// Setting the version also updates its text; null or whitespace shows Unknown.
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
            private set
            {
                _currentVersion = value;
                if (string.IsNullOrWhiteSpace(CurrentVersion))
                {
                    _txtbCurrentVersion.Text = "Current Upgrade Version: " + "Unknown";
                }
                else
                {
                    _txtbCurrentVersion.Text = "Current Upgrade Version: " + CurrentVersion;
                }
            }
        }

        /// <summary>
        /// Every non-null assignment empties the staging folder; a failure to clear is ignored, so
        /// the folder may still hold older files.
        /// </summary>
        public DirectoryInfo Stage
        {
            get { return _stage; }
            private set
            {
                _stage = value;
                if (_stage != null)
                {
                    try
                    {
                        UpgradeTools.ClearStage(_stage);
                    }
                    catch
                    {}
                }
            }
        }

        /// <summary>
        /// Null until instructions are stored while the stage exists.
        /// </summary>
        public FileInfo Script
        {
            get { return _script; }
        }

        /// <summary>
        /// Non-null instructions with an existing stage append the version line to the version file
        /// and the script text to the script file, and point Script at it. Both writers open in
        /// append mode, so text adds to whatever the files already hold; the folder is emptied only
        /// when Stage is assigned.
        /// </summary>
        public ProductUpgradeInstructions Instructions
        {
            get { return _instructions; }
            private set
            {
                _instructions = value;

                if (Instructions == null)
                    return;

                if (Stage.ReallyExists() == false)
                    return;

                using (StreamWriter sw = new StreamWriter(Stage.GetFileInfo(UpgradeTools.VERSION_FILENAME).FullName, true))
                {
                    sw.WriteLine(Instructions.Version);    
                }
                _script = Stage.GetFileInfo(UpgradeTools.SCRIPT_FILENAME);
                using (StreamWriter sw = new StreamWriter(Script.FullName, true))
                {
                    sw.Write(Instructions.Script);    
                }
            }
        }

        // logSource & logFilter are only to help to determine where the log came from and filter out unwanted message.
        // The only message is send are the ones sent through Log at this time.
        public LogMessageSource LogSource
        {
            get { return _logSource;  }
            set { _logSource = value;  }
        }

        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        #endregion
    }
}
