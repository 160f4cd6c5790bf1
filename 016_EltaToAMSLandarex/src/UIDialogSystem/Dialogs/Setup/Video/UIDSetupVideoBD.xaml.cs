/*
 * Builds the Blu-ray setup dialog in code and ties each control to settings on
 * Manager.Core.Config. The constructor creates every checkbox, option button and arrow button,
 * places it in a grid, links its navigation neighbours and focus description, and attaches a
 * handler that writes its setting. A local setup flag keeps those handlers silent while stored
 * values are loaded. PerformAction sends remote and keyboard input through the shared dialog
 * handling first, then handles arrow steps on the threshold buttons, then collects digit presses
 * into an unlock code that enables the checkboxes that start disabled. Threshold changes are
 * written to the configuration, and its PropertyChanged event refreshes the threshold labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.UIOverlaySystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    /// <summary>
    ///     Bluray Configuration Dialog
    /// </summary>
    public partial class UIDSetupVideoBD : UserControl, IUIDialog, IActionPerformer
    {
        #region Member Variables
        /// <summary>
        /// Created in the constructor around this control and handed to UIDialog.PerformAction with
        /// the focus manager on every action.
        /// </summary>
        private UIDialogHelper _helper;
        private UIDialogManager _manager;

        // Focus Management Field
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        // Button fields
        UIDECheckBox _cbxBlurayCapable          = new UIDECheckBox    ( );
        UIDECheckBox _cbx4KCapable              = new UIDECheckBox    ( );
        /// <summary>
        /// The three channel options list each other as group members and map to Channels values 2,
        /// -6 and -8 in the config.
        /// </summary>
        UIDEOptionButton _optChannels_Analog_2_0  = new UIDEOptionButton( );
        UIDEOptionButton _optChannels_Digital_5_1 = new UIDEOptionButton( );
        UIDEOptionButton _optChannels_Digital_7_1 = new UIDEOptionButton( );
        /// <summary>
        /// Unlike the other controls, both threshold arrows are added to _gridPlaylistThreshold,
        /// not Host, so their column and row refer to that inner grid.
        /// </summary>
        UIDEButton _btnPlaylistThreshold_Decrease = new UIDEButton      ( );
        UIDEButton _btnPlaylistThreshold_Increase = new UIDEButton      ( );
        UIDECheckBox _cbx3DCapable              = new UIDECheckBox    ( );

        /// <summary>
        /// Digits typed so far; PerformAction appends "1" or "9" and resets it on any other input.
        /// </summary>
        private string _unlockCode = "";

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Video/BD");
        /// <summary>
        /// Log drops any message whose level orders below this filter.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Warning;

        #endregion Member Variables

        #region Properties

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        /// <summary>
        /// Setting the fixed code enables the Blu-ray and 3D checkboxes, and enables 4K only when
        /// Blu-ray is already set in the config. Other values never disable them again.
        /// </summary>
        public string UnlockCode
        {
            get { return _unlockCode; }
            private set
            {
                _unlockCode = value;
                // Example: key presses 9, 1, 1 set this to "9", then "91", then "911", and the
                // third assignment enables the checkboxes.
                if (_unlockCode == "911")
                {
                    _cbxBlurayCapable.FocusHelper.Enabled = true;
                    _cbx4KCapable.FocusHelper.Enabled = Manager.Core.Config.VideoEngine_BlurayCapable;
                    _cbx3DCapable.FocusHelper.Enabled = true;
                }
            }
        }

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

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for a null manager, but only after InitializeComponent and
        /// the helper have run.
        /// </summary>
        public UIDSetupVideoBD(UIDialogManager manager)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null) throw new ArgumentNullException("manager");
            this.Manager = manager;

            // Captured by every state-change handler below. While it is true, the handlers return
            // at once, so loading stored values never writes back to the config.
            bool setup = true;
            // Subscribed so that a threshold change from any source, not only the arrow buttons
            // here, updates the threshold labels.
            this.Manager.Core.Config.PropertyChanged += Config_PropertyChanged;

            #region BlurayCapable

            // Implement hardware blurary checkbox
            {
                _cbxBlurayCapable.Name = "cbxBlurayCapable";

                _cbxBlurayCapable.SetValue(Grid.ColumnSpanProperty, 3);

                // Column 1, row 3 of Host, spanning the three columns set just above.
                ConfigureButton(_cbxBlurayCapable, 1, 3, "Bluray Capable");

                // Argument order is north, south, east, west, prev, next. Prev and next link all
                // eight controls in a loop: Blu-ray, 4K, 2.0, 5.1, 7.1, decrease, increase, 3D,
                // then back to Blu-ray.
                ConfigurePeers(_cbxBlurayCapable, null, _cbx4KCapable, null, null,
                               _cbx3DCapable, _cbx4KCapable);

                ConfigureFocus(_cbxBlurayCapable, "Bluray engine is available");

                Host.Children.Add(_cbxBlurayCapable);

                _cbxBlurayCapable.OnStateChange += delegate(UIDECheckBox sender, bool isChecked)
                {
                    if (setup)
                        return;

                    // Turning Blu-ray off while 4K is stored as on unchecks the 4K box, and 4K
                    // stays selectable only while Blu-ray is on.
                    Manager.Core.Config.VideoEngine_BlurayCapable = isChecked;

                    // If bluray capable is unchecked then 4K capable will appear to be unchecked
                    if (!Manager.Core.Config.VideoEngine_BlurayCapable && Manager.Core.Config.VideoEngine_Bluray4KCapable)
                        _cbx4KCapable.SetChecked(false);

                    // But 4K should not become a valid option until 1080p is checked
                    _cbx4KCapable.FocusHelper.Enabled = Manager.Core.Config.VideoEngine_BlurayCapable;
                };

                // Shows the stored value while setup is still true, so the handler above does not
                // write it back.
                _cbxBlurayCapable.SetChecked(Manager.Core.Config.VideoEngine_BlurayCapable);

                // _cbxBlurayCapable should not tempt the user, unless the unlock code is entered.
                _cbxBlurayCapable.FocusHelper.Enabled = false;
            }

            #endregion BlurayCapable

            #region 4KCapable

            // Implement hardware 4K checkbox
            {
                _cbx4KCapable.Name = "cbx4KCapable";

                _cbx4KCapable.SetValue(Grid.ColumnSpanProperty, 3);

                ConfigureButton(_cbx4KCapable, 1, 5, "4K Capable");

                ConfigurePeers(_cbx4KCapable, _cbxBlurayCapable, _optChannels_Analog_2_0, null, null,
                               _cbxBlurayCapable, _optChannels_Analog_2_0);

                ConfigureFocus(_cbx4KCapable, "4K engine is available");

                Host.Children.Add(_cbx4KCapable);

                // Keeps the two flags consistent the other way round: turning 4K on also checks
                // the Blu-ray box when Blu-ray is off.
                _cbx4KCapable.OnStateChange += delegate(UIDECheckBox sender, bool isChecked)
                {
                    if (setup)
                        return;

                    Manager.Core.Config.VideoEngine_Bluray4KCapable = isChecked;

                    // By definition 4KCaps implies 1080Caps.
                    if (Manager.Core.Config.VideoEngine_Bluray4KCapable && !Manager.Core.Config.VideoEngine_BlurayCapable)
                        _cbxBlurayCapable.SetChecked(true);

                    // Warn the user if they decide to enable 4K CPU processing without sufficient MPC
                    if (
                       Manager.Core.Config.VideoEngine_Bluray4KCapable
                       &&
                       Alvotor.AppCtrl.MediaPlayerClassic.MPCVersionHelper.AutoDetect()
                       ==
                       Alvotor.AppCtrl.MediaPlayerClassic.MPCVersion.Auto
                       )
                    {
                        // The five-second warning is shown only when 4K has just been turned on
                        // and player version detection returns Auto. Without an overlay manager
                        // the warning is skipped.
                        UIOverlayManager mgr = Manager.Core.OverlayManager;
                        if (mgr != null)
                            mgr.Show_Warning("Engine missing", "MPC not at default location", TimeSpan.FromSeconds(5));
                    }
                };

                // Loaded while setup is still true, and then disabled like the Blu-ray box until
                // the unlock code is entered.
                _cbx4KCapable.SetChecked(Manager.Core.Config.VideoEngine_Bluray4KCapable);

                // _cbx4KCapable should not tempt the user, unless the unlock code is entered.
                _cbx4KCapable.FocusHelper.Enabled = false;
            }

            #endregion 4KCapable

            #region Configure Channels/Analog(2.0)

            // Implement hardware channels/analog button
            {
                _optChannels_Analog_2_0.Name = "optChannels_2_0";

                // Each option lists its two siblings, so the three form one group.
                _optChannels_Analog_2_0.GroupMembers.Add(_optChannels_Digital_5_1);
                _optChannels_Analog_2_0.GroupMembers.Add(_optChannels_Digital_7_1);

                ConfigureButton(_optChannels_Analog_2_0, 1, 9, "Analog (2.0)");
                _optChannels_Analog_2_0.SetValue(Grid.ColumnSpanProperty, 3);
                ConfigurePeers(_optChannels_Analog_2_0, _cbx4KCapable, _optChannels_Digital_5_1, null, null,
                               _cbx4KCapable, _optChannels_Digital_5_1);

                ConfigureFocus(_optChannels_Analog_2_0, "Analog (Stereo) mixdown via selected output");

                Host.Children.Add(_optChannels_Analog_2_0);

                // This handler writes 2 whatever the isChecked value is. Config.Touch follows the
                // write because Channels lives on the nested audio-path object, not on a Config
                // property.
                _optChannels_Analog_2_0.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
                {
                    if (setup)
                        return;

                    Manager.Core.Config.VideoEngine_BDAudioPath.Channels = 2;
                    Manager.Core.Config.Touch();
                };
            }

            #endregion Configure Channels/Analog(2.0)

            #region Configure Channels/Digital(5.1)

            // Implement hardware channels/digital 5.1 
            {
                _optChannels_Digital_5_1.Name = "optChannels_5_1";

                _optChannels_Digital_5_1.GroupMembers.Add(_optChannels_Analog_2_0);
                _optChannels_Digital_5_1.GroupMembers.Add(_optChannels_Digital_7_1);

                ConfigureButton(_optChannels_Digital_5_1, 1, 11, "Digital (5.1)");
                _optChannels_Digital_5_1.SetValue(Grid.ColumnSpanProperty, 3);
                ConfigurePeers(_optChannels_Digital_5_1, _optChannels_Analog_2_0, _optChannels_Digital_7_1, null, null,
                               _optChannels_Analog_2_0, _optChannels_Digital_7_1);

                ConfigureFocus(_optChannels_Digital_5_1, "Digital (5.1 bitstream) via selected output");

                Host.Children.Add(_optChannels_Digital_5_1);

                _optChannels_Digital_5_1.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
                {
                    if (setup)
                        return;

                    // The value -6 is what the switch at the end of the constructor matches to
                    // check this option again when the dialog reopens.
                    Manager.Core.Config.VideoEngine_BDAudioPath.Channels = -6;
                    Manager.Core.Config.Touch();
                };
            }

            #endregion Configure Channels/Digital(5.1)

            #region Configure Channels/Digital(7.1)

            // Implement hardware channels/digital 7.1 
            {
                _optChannels_Digital_7_1.Name = "optChannels_7_1";

                _optChannels_Digital_7_1.GroupMembers.Add(_optChannels_Analog_2_0);
                _optChannels_Digital_7_1.GroupMembers.Add(_optChannels_Digital_5_1);

                ConfigureButton(_optChannels_Digital_7_1, 1, 13, "Digital HD (7.1)");
                _optChannels_Digital_7_1.SetValue(Grid.ColumnSpanProperty, 3);
                ConfigurePeers(_optChannels_Digital_7_1, _optChannels_Digital_5_1, _btnPlaylistThreshold_Decrease, null, null,
                               _optChannels_Digital_5_1, _btnPlaylistThreshold_Decrease);

                ConfigureFocus(_optChannels_Digital_7_1, "Digital (7.1 bitstream) via selected output");

                Host.Children.Add(_optChannels_Digital_7_1);

                _optChannels_Digital_7_1.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
                {
                    if (setup)
                        return;

                    // The value -8 is matched by the switch at the end of the constructor.
                    Manager.Core.Config.VideoEngine_BDAudioPath.Channels = -8;
                    Manager.Core.Config.Touch();
                };
            }

            #endregion Configure Channels/Digital(7.1)

            #region BlurayPlaylistThreshold

            // Implement Hardware Playlist Threshold Decrease Button
            {
                _btnPlaylistThreshold_Decrease.Name = "btnPlaylistThreshold_Decrease";
                _btnPlaylistThreshold_Decrease.Mode = UIDEButton.ButtonMode.Image; // the arrow icon alone (no label).

                // Column 0, row 0 of the threshold grid, with no label and separate icons for the
                // enabled and disabled states.
                ConfigureButton( _btnPlaylistThreshold_Decrease,
                                 0, 0, "", EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_ARROWLEFT_BLUE),
                                 EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED) );

                // East leads to the increase arrow, so left and right move between the two arrows,
                // while both share north (7.1) and south (3D).
                ConfigurePeers(_btnPlaylistThreshold_Decrease, _optChannels_Digital_7_1, _cbx3DCapable, _btnPlaylistThreshold_Increase, null,
                               _optChannels_Digital_7_1, _btnPlaylistThreshold_Increase);

                ConfigureFocus(_btnPlaylistThreshold_Decrease, "Decrease title duration threshold (sec/min)");

                _gridPlaylistThreshold.Children.Add(_btnPlaylistThreshold_Decrease);

                // A click steps the threshold down one notch; PerformAction does the same for a
                // left scroll while this button has focus.
                _btnPlaylistThreshold_Decrease.OnClick += delegate()
                {
                    DecreasePlaylistThreshold();
                };
            }

            // Implement Hardware Playlist Threshold Increase Button
            {
                _btnPlaylistThreshold_Increase.Name = "btnPlaylistThreshold_Increase";
                _btnPlaylistThreshold_Increase.Mode = UIDEButton.ButtonMode.Image; // the arrow icon alone (no label).

                ConfigureButton( _btnPlaylistThreshold_Increase,
                                 2, 0, "", EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_ARROWRIGHT_BLUE),
                                 EltaTo.AMS.ClientTools.Resources.ResourceTool.GetURI(EltaTo.AMS.ClientTools.Resources.Graphics.Icons.IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED) );

                // West returns to the decrease arrow, and prev and next keep the loop order
                // decrease, increase, 3D.
                ConfigurePeers(_btnPlaylistThreshold_Increase, _optChannels_Digital_7_1, _cbx3DCapable, null, _btnPlaylistThreshold_Decrease,
                               _btnPlaylistThreshold_Decrease, _cbx3DCapable);

                ConfigureFocus(_btnPlaylistThreshold_Increase, "Increase title duration threshold (sec/min)");

                _gridPlaylistThreshold.Children.Add(_btnPlaylistThreshold_Increase);

                _btnPlaylistThreshold_Increase.OnClick += delegate()
                {
                    IncreasePlaylistThreshold();
                };
            }

            #endregion BlurayPlaylistThreshold

            #region 3DCapable

            // Implement hardware 3D checkbox
            {
                _cbx3DCapable.Name = "cbx3DCapable";

                _cbx3DCapable.SetValue(Grid.ColumnSpanProperty, 3);

                ConfigureButton(_cbx3DCapable, 1, 18, "3D Capable");

                // Next wraps to the Blu-ray checkbox, closing the prev/next loop. South is null,
                // so nothing lies below this last row.
                ConfigurePeers(_cbx3DCapable, _btnPlaylistThreshold_Increase, null, null, null,
                               _btnPlaylistThreshold_Increase, _cbxBlurayCapable);

                ConfigureFocus(_cbx3DCapable, "Hardware is capable of 3D");

                Host.Children.Add(_cbx3DCapable);

                _cbx3DCapable.OnStateChange += delegate(UIDECheckBox sender, bool isChecked)
                {
                    if (setup)
                        return;

                    // Writes the hardware 3D flag, but only after the unlock code has enabled this
                    // box.
                    Manager.Core.Config.Hardware_3DCapable = isChecked;
                };

                _cbx3DCapable.SetChecked(Manager.Core.Config.Hardware_3DCapable);

                // _cbx3DCapable should not tempt the user, because as of today 3D-Bluray is NEW WORK.
                _cbx3DCapable.FocusHelper.Enabled = false;
            }

            #endregion 3DCapable

            #region Configure Channels/Digital(7.1)

            // Add *last* so that other channel buttons aren't thought to be checked
            switch (Manager.Core.Config.VideoEngine_BDAudioPath.Channels)
            {
                // Runs after all three options are built, as the comment above requires. A
                // Channels value other than -8, -6 or 2 leaves all three unchecked.
                case -8: // 7.1
                    _optChannels_Digital_7_1.SetChecked(true); break;
                case -6: // 5.1
                    _optChannels_Digital_5_1.SetChecked(true); break;
                case 2:  // 2.0
                    _optChannels_Analog_2_0.SetChecked(true); break;
                default: break;
            }

            #endregion Configure Channels/Digital(7.1)

            #region PlaylistThreshold

            // Add *last* so that other Playlist Threshold buttons aren't corrupted
            DisplayPlaylistThreshold(Manager.Core.Config.VideoEngine_BlurayPlayListThreshold);

            #endregion PlaylistThreshold

            #region Default Focus

            // Initial focus goes to whichever channel option is checked. If none matched the
            // switch, it goes to the decrease arrow. The three checkboxes are never chosen because
            // they start disabled.
            if (_optChannels_Analog_2_0.Checked)
                FocusMgr.Set(_optChannels_Analog_2_0);
            else if (_optChannels_Digital_5_1.Checked)
                FocusMgr.Set(_optChannels_Digital_5_1);
            else if (_optChannels_Digital_7_1.Checked)
                FocusMgr.Set(_optChannels_Digital_7_1);
            else
                FocusMgr.Set(_btnPlaylistThreshold_Decrease);

            #endregion Default Focus

            // From here on, every state-change handler writes to the configuration.
            setup = false;
            
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        #endregion Constructors

        #region Public functions

        /// <summary>
        /// Ignores a NaN size, or any side of 50 or less. Example: height 800 and width 1920 give a
        /// dialog 600 high and 576 wide, a corner radius of 20 and a border of 8.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(double.NaN)) return;
            if (width.Equals(double.NaN)) return;
            if (height <= 50d) return;
            if (width <= 50d) return;

            this.Height = height * 0.75;
            this.Width = width * 0.3;

            _border.CornerRadius = new CornerRadius(height / 40d);
            _border.BorderThickness = new Thickness(height / 100d);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // Shared dialog handling runs first. Only actions it leaves unhandled reach the
            // threshold and unlock-code steps below.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

            // Only key-down actions count. Scrolling left on the decrease arrow or right on the
            // increase arrow changes the threshold without a click.
            if (!actionReqMsg.Handled && actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                if (FocusMgr.Focused == _btnPlaylistThreshold_Decrease && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
                {
                    DecreasePlaylistThreshold();
                    actionReqMsg.Handled = true;
                }

                if (FocusMgr.Focused == _btnPlaylistThreshold_Increase && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
                {
                    IncreasePlaylistThreshold();
                    actionReqMsg.Handled = true;
                }
            }

            // Any handled action, including a threshold step just above, clears the partial unlock
            // code.
            if (actionReqMsg.Handled)
                UnlockCode = "";

            // On an unhandled key-down, 1 or 9 on the main row or keypad adds a digit and any
            // other key clears the code. Other unhandled down actions clear it too, while up
            // actions leave it unchanged. Example: 9, 2 clears the code at the 2.
            if (!actionReqMsg.Handled && actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                if (actionReqMsg.Action == PlayerAction.KeyPress)
                {
                    switch (actionReqMsg.Key)
                    {
                        case Key.D1:
                        case Key.NumPad1:
                            UnlockCode += "1"; break;
                        case Key.D9:
                        case Key.NumPad9:
                            UnlockCode += "9"; break;
                        default:
                            UnlockCode = ""; break;
                    }
                }
                else
                    UnlockCode = "";
            }

            // Called for every action, whether or not anything above handled it.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion Public functions

        #region Private/Protected functions

        /// <summary>
        /// Example: with the default filter of Warning, a call that uses the default Info level is
        /// dropped if Info orders below Warning.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Info)
        {
            if (level < _logFilter)
                return;

            Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
        }

        /// <summary>
        /// Each ConfigureButton overload ignores null, places the control at its column and row,
        /// registers its Name in this control's name scope, and adds it to the focus manager. Name
        /// must therefore be set before the call.
        /// </summary>
        private void ConfigureButton(UIDEOptionButton button, int column, int row, String label)
        {
            if (button == null) return;
            button.Configure(column, row, label);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Image-button overload: the same steps, with the enabled and disabled icon URIs passed on
        /// and null for the last Configure argument.
        /// </summary>
        private void ConfigureButton(UIDEButton button,int column, int row, String label,Uri enabledUri,Uri disabledUri)
        {
            if (button == null) return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        private void ConfigureButton(UIDECheckBox button, int column, int row, String label)
        {
            if (button == null) return;
            button.Configure(column, row, label);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Passes straight through to the control's focus helper. A null neighbour means there is
        /// nothing to move to in that direction.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button,
            IUIDEFocusable north, IUIDEFocusable south,
            IUIDEFocusable east, IUIDEFocusable west,
            IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null) return;
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each focus gain replaces the shared description text with this control's message.
        /// Nothing clears the text when focus leaves.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, String message)
        {
            if (focusable == null) return;

            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                _txtbDescription.Text = message;
            };
        }

        /// <summary>
        /// Ignores senders that are not a Configuration and events with a null or empty property
        /// name. The name is matched without regard to case, and only the threshold property
        /// triggers a redraw.
        /// </summary>
        void Config_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Configuration config = sender as Configuration;
            if (config == null)
                return;

            if (e == null || String.IsNullOrEmpty(e.PropertyName))
                return;

            if (e.PropertyName.Equals("VideoEngine_BlurayPlayListThreshold", StringComparison.OrdinalIgnoreCase))
                DisplayPlaylistThreshold(config.VideoEngine_BlurayPlayListThreshold);
        }

        /// <summary>
        /// Three bands: zero shows "None" in red; under one minute shows whole seconds in yellow;
        /// one minute or more shows minutes in white. Example: 30 s shows "30" seconds, while 90 s
        /// shows TotalMinutes as "1.5" with "1.5 minutes" in the explanation.
        /// </summary>
        private void DisplayPlaylistThreshold(TimeSpan threshold)
        {
            if (threshold.Equals(TimeSpan.Zero))
            {
                _lblPlaylistThresholdExplanation.Text = "No titles will be discarded.";
                _txtbPlaylistThreshold.Foreground = new SolidColorBrush(Colors.Red);
                _txtbPlaylistThreshold.Text = "None";
            }
            else if (threshold < TimeSpan.FromMinutes(1))
            {
                _lblPlaylistThresholdExplanation.Text = "Titles shorter than " + threshold.TotalSeconds.ToString() + " seconds will be discarded.";
                _txtbPlaylistThreshold.Foreground = new SolidColorBrush(Colors.Yellow);
                _txtbPlaylistThreshold.Text = threshold.TotalSeconds.ToString();
            }
            else
            {
                if (threshold.Equals(TimeSpan.FromMinutes(1)))
                    _lblPlaylistThresholdExplanation.Text = "Titles shorter than 1 minute will be discarded.";
                else
                    _lblPlaylistThresholdExplanation.Text = "Titles shorter than " + threshold.TotalMinutes.ToString() + " minutes will be discarded.";

                _txtbPlaylistThreshold.Foreground = new SolidColorBrush(Colors.White);
                _txtbPlaylistThreshold.Text = threshold.TotalMinutes.ToString();
            }
        }

        /// <summary>
        /// Steps down by a minute above one minute and by ten seconds at or below it, never going
        /// under ten seconds. Examples: 1:30 becomes 0:30, 1:00 becomes 0:50, 0:10 becomes 0:00 and
        /// is raised back to 0:10.
        /// </summary>
        private void DecreasePlaylistThreshold()
        {
            var threshold = Manager.Core.Config.VideoEngine_BlurayPlayListThreshold;

            if (threshold > TimeSpan.FromMinutes(1))
                threshold = threshold.Subtract(TimeSpan.FromMinutes(1));
            else
                threshold = threshold.Subtract(TimeSpan.FromSeconds(10));

            // Keep threshold positive.
            if (threshold < TimeSpan.FromSeconds(10))
                threshold = TimeSpan.FromSeconds(10);

            // Only the config is written here; the labels change through Config_PropertyChanged
            // when this property change is reported.
            Manager.Core.Config.VideoEngine_BlurayPlayListThreshold = threshold;
        }

        /// <summary>
        /// Steps up by ten seconds below one minute and by a minute from one minute on, capped at
        /// ten minutes. Examples: 0:50 becomes 1:00, 1:00 becomes 2:00, 1:30 becomes 2:30, and 9:30
        /// becomes 10:30, which is cut back to 10:00.
        /// </summary>
        private void IncreasePlaylistThreshold()
        {
            var threshold = Manager.Core.Config.VideoEngine_BlurayPlayListThreshold;

            if (threshold < TimeSpan.FromMinutes(1))
                threshold = threshold.Add(TimeSpan.FromSeconds(10));
            else
                threshold = threshold.Add(TimeSpan.FromMinutes(1));

            // Keep threshold reasonable.
            if (threshold > TimeSpan.FromMinutes(10))
                threshold = TimeSpan.FromMinutes(10);

            // As with the decrease step, only the config is written, and the labels change through
            // Config_PropertyChanged.
            Manager.Core.Config.VideoEngine_BlurayPlayListThreshold = threshold;
        }
        #endregion Private/Protected functions
    }
}
