/*
 * Shows the machine's current licence as read-only text and offers two buttons: one requests a
 * licence refresh, the other opens the serial-number dialog. The constructor fills every field
 * once from Manager.Core.License, builds both buttons into the Host grid and the focus manager,
 * and links them as focus peers. It sets the initial focus and applies the dialog skin last.
 * Either button's action ends by closing this dialog with success, so the values shown are never
 * refreshed while it is open. Layout and input requests come in through PerformLayout and
 * PerformAction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alvotor.Logging;
using EltaTo.AMS;
using EltaTo.AMS.ClientTools.License;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.License
{
    public partial class UIDSetupLicense : UserControl, IUIDialog, IActionPerformer
    {
        #region "IUIDialog"

            // Dialog API

            private UIDialogHelper _helper = null;

            public UIDialogHelper Helper { get { return _helper; } }

            /// <summary>
            /// Sizes the dialog relative to the space it is given. For example, height 1000 and
            /// width 1600 give a 700 x 640 dialog, a corner radius of 25 and a border of 10. The
            /// focus manager then lays out the buttons from the same full height and width.
            /// </summary>
            public void PerformLayout(double height, double width)
            {
                // Double.Equals is used because it reports NaN as equal to NaN, where == would
                // never match. A NaN size leaves the previous layout in place.
                if (height.Equals(Double.NaN)) return;
                if (width.Equals(Double.NaN)) return;

                // Sizes of 50 or less are ignored as well, which keeps the divided corner radius
                // and border thickness from collapsing to nearly nothing.
                if (height <= 50) return;
                if (width <= 50) return;

                this.Height = height * 0.7;
                this.Width = width * 0.4;

                _border.CornerRadius = new CornerRadius(height / 40);
                _border.BorderThickness = new Thickness(height / 100);

                _focusMgr.PerformLayout(height, width);
            }

            public void PerformAction(ActionRequestMessage actionReqMsg)
            {
                // Input is routed through the shared dialog logic with this dialog's helper and
                // focus manager. The message is then marked consumed, so it does not travel
                // further once this dialog has seen it.
                UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
                UIDialog.ConsumeAction(actionReqMsg);
            }

        #endregion

        ////////////////////////////////////////////////////////////////////////

        #region "Members"

            // Our dialog manager
            private UIDialogManager _manager = null;

            public UIDialogManager Manager {
                get { return _manager; }
                private set { _manager = value; }
            }

             // Our button focus management
            private UIDFocusManager _focusMgr = new UIDFocusManager();

            public UIDFocusManager FocusMgr { get {
                return _focusMgr; } }

            private UIDEButton _buttonRefreshFromInet = new UIDEButton();
            private UIDEButton _buttonChangeSwSerialNo = new UIDEButton();

        #endregion

        // LOGGING

        #region "LOGGING"

            private LogMessageSource _logSource = new LogMessageSource(
                @"AMS/Landarex",
                @"Setup/License");

            public LogMessageSource LogSource
            {
                get { return _logSource; }
                set { _logSource = value; }
            }

            /// <summary>
            /// Threshold used by Log: any message whose level ranks below this value is discarded
            /// before it reaches the logger.
            /// </summary>
            public Alvotor.Logging.LogLevel _logFilter =
                Alvotor.Logging.LogLevel.Information;

            public LogLevel LogFilter
            {
                get { return _logFilter; }
                set { _logFilter = value; }
            }

            /// <summary>
            /// Callers that omit the level log at Debug, so whether those calls are written depends
            /// on LogFilter.
            /// </summary>
            protected void Log(string message, LogLevel level = LogLevel.Debug)
            {
                if (level < _logFilter)
                    return;

                Logger.GetInstance(0).Log(new LogMessage(
                        _logSource,
                        message,
                        level
                        ));
            }

        #endregion

        public UIDSetupLicense(UIDialogManager manager)
        {
            // Required to initialize variables
            this.InitializeComponent();

            // The helper is created before the manager is checked, so it exists even when the
            // constructor throws.
            _helper = new UIDialogHelper(this);

            if (manager == null)
                throw new ArgumentNullException("manager");
            Manager = manager;

            // Populate
            _txtbModel.Text = Manager.Core.License.ModelId;
            _txtbSwSerialNo.Text = Manager.Core.License.SwSerialNo;
            _txtbHwSerialNo.Text = Manager.Core.License.HwSerialNo;

            _txtbCondition.Text = Manager.Core.License.Condition.ToString();

            // A licence counts as expiring when it has a positive day count or a real expiry date.
            // DateTime.MinValue stands for "no date" here.
            if (Manager.Core.License.ExpiresDays > 0 ||
                Manager.Core.License.ExpiresDate > DateTime.MinValue
                )
            {
                _txtbExpires.Foreground = new SolidColorBrush(Colors.Red);
                if (Manager.Core.License.ExpiresDays > 0)
                    _txtbExpires.Text = Manager.Core.License.ExpiresDays.ToString() + " days";
                // If both are set, the date wins because it is assigned second. For example, 30
                // days plus a date shows only the long date string, still in red.
                if (Manager.Core.License.ExpiresDate > DateTime.MinValue)
                    _txtbExpires.Text = Manager.Core.License.ExpiresDate.ToLongDateString();
            }
            else
            {
                _txtbExpires.Text = @"Never";
                _txtbExpires.Foreground = new SolidColorBrush(Colors.Gray);
            }

            DisplayBoolean(Manager.Core.License.Feature_HasComponent_AkemiServer, _txtbComponentAkemi);
            DisplayBoolean(Manager.Core.License.Feature_HasComponent_Landarex, _txtbComponentLandarex);
            DisplayBoolean(Manager.Core.License.Feature_HasComponent_PlexMC, _txtbComponentPlexMC);

            DisplayBoolean(Manager.Core.License.Feature_HasMode_Audio, _txtbFeatureAudio);
            DisplayBoolean(Manager.Core.License.Feature_HasMode_Image, _txtbFeatureImage);
            DisplayBoolean(Manager.Core.License.Feature_HasMode_Video, _txtbFeatureVideo);

            // Shown as the raw number of gigabytes, with no unit text added.
            _txtbFeatureLimitGB.Text = Manager.Core.License.Feature_StorageLimit_GB.ToString();

            _buttonRefreshFromInet.Name = "btnRefreshFromInet";
            // The refresh button goes in column 3 and the change button in column 1, both in row
            // 11. They have no images, which suits the label-only mode set in ConfigureButton.
            ConfigureButton(_buttonRefreshFromInet,
                3,
                11,
                "Refresh",
                null,
                null
                );
            ConfigureFocus(_buttonRefreshFromInet, "Request an updated license from the Internet");
            // The order of the peers is north, south, east, west, previous, next. The change
            // button is this button's west, previous and next peer, so any horizontal or
            // sequential move from Refresh lands on Change. The mirror setup below sends moves
            // back, and focus cycles between the two buttons.
            ConfigurePeers(_buttonRefreshFromInet,
                null,
                null,
                null,
                _buttonChangeSwSerialNo,
                _buttonChangeSwSerialNo,
                _buttonChangeSwSerialNo
                );
            _buttonRefreshFromInet.OnClick += () =>
                {
                    // Contacts the licence agent on the loopback address at its configured port,
                    // so the request goes to a service on this machine. No response is awaited
                    // before the notice is shown.
                    var client = new LicenseAgentAgent(
                        NetworkConstants.NETPORT_IWS_LICENSE_AGENT_WCF,
                        @"127.0.0.1"
                        );
                    client.RefreshLicense();
                    Manager.Core.OverlayManager.Show_UserNotice2(
                        null,
                        @"License refresh requested",
                        @"This may take some time, please be patient."
                        );
                    // Closing with success right after the request means the user sees the notice
                    // instead of this dialog. The shown licence values would otherwise be stale
                    // once the refresh completes.
                    Helper.Close(true, null);
                };

            _buttonChangeSwSerialNo.Name = "btnChangeSwSerialNo";
            ConfigureButton(_buttonChangeSwSerialNo,
                1,
                11,
                "Change HWSN",
                null,
                null
                );
            ConfigureFocus(_buttonChangeSwSerialNo, "Change the machine's hardware serial number");
            ConfigurePeers(_buttonChangeSwSerialNo,
                null,
                null,
                _buttonRefreshFromInet,
                null,
                _buttonRefreshFromInet,
                _buttonRefreshFromInet
                );
            _buttonChangeSwSerialNo.OnClick += () =>
                {
                    // Opening the sub-dialog may return null. In that case no handler is attached,
                    // and this dialog stays open unchanged.
                    var spoke = Manager.Open_Setup_License_HWSN();

                    if (spoke == null) return;

                    // This dialog closes only when the sub-dialog reports success. A cancelled
                    // sub-dialog returns the user here.
                    spoke.Helper.OnClosed += (sender, success, data) =>
                    {
                        if (success)
                            Helper.Close(true, null);
                    };
                };


            // Initial focus goes to Refresh. Both buttons must already be registered with FocusMgr
            // through ConfigureButton.
            FocusMgr.Set(_buttonRefreshFromInet);

            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        #region "Internals"

            private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
            {
                if (button == null) return;

                // Both licence buttons use the label-only mode, set here instead of at each call site.
                button.Mode = UIDEButton.ButtonMode.LabelSouth;

                // The button must have its Name set before this call, because RegisterName uses it
                // to register the button in this control's name scope. Adding it to both Host and
                // FocusMgr makes it visible and reachable by focus navigation.
                button.Configure(column, row, label, enabledUri, disabledUri, null);
                button.RegisterName(button.Name, this);
                Host.Children.Add(button);
                FocusMgr.Add(button);
            }

            private void ConfigureFocus(IUIDEFocusable focusable, string message)
            {
                if (focusable == null) return;

                // Each focused button writes its own message into the shared description text
                // block, so the text always follows the most recently focused button.
                focusable.FocusHelper.OnFocusGained += (IUIDEFocusable sender) =>
                {
                    _txtbDescription.Text = message;
                };
                focusable.FocusHelper.OnFocusLost += (IUIDEFocusable sender) =>
                {
                };
            }

            private void ConfigurePeers(IUIDEFocusable button,
                IUIDEFocusable north, IUIDEFocusable south,
                IUIDEFocusable east, IUIDEFocusable west,
                IUIDEFocusable prev, IUIDEFocusable next
                )
            {
                if (button == null) return;

                // Null peers are passed on as they are, leaving that direction without a target.
                button.FocusHelper.SetPeers(
                    north, south,
                    east, west,
                    prev, next
                    );
            }

            /// <summary>
            /// Writes "Yes" in lime or "No" in red into the given text block. A null block is
            /// skipped silently.
            /// </summary>
            private void DisplayBoolean(bool value, TextBlock textBlock)
            {
                if (textBlock == null)
                    return;

                if (value)
                {
                    textBlock.Text = @"Yes";
                    textBlock.Foreground = new SolidColorBrush(Colors.Lime);
                }
                else
                {
                    textBlock.Text = @"No";
                    textBlock.Foreground = new SolidColorBrush(Colors.Red);
                }
            }

            private class RequestResult
            {
                private string _interfaceName;
                public string InterfaceName
                {
                    get { return _interfaceName; }
                    private set { _interfaceName = value; }
                }

                private bool _success;
                public bool Success
                {
                    get { return _success; }
                    private set { _success = value; }
                }

                private Exception _error;
                public Exception Error
                {
                    get { return _error; }
                    private set { _error = value; }
                }

                public RequestResult(string interfaceName, bool success,
                    Exception error = null)
                {
                    InterfaceName = interfaceName;
                    Success = success;
                    Error = error;
                    // Error is never left null: a missing exception is replaced with a generic
                    // one, even when success is true.
                    if (Error == null)
                        Error = new Exception(@"Unknown error");
                }
            }

        #endregion
    }
}
