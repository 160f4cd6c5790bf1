/*
 * A WPF dialog for machine settings. Two timeouts are shown as whole seconds and changed in
 * one-second steps by four arrow buttons, and three checkboxes write boolean flags into
 * Manager.Core.Config. The constructor builds the code-created controls, links their focus
 * neighbours, and hooks Config.PropertyChanged so the two timeout text blocks are redrawn from
 * Config rather than by the buttons themselves. PerformAction lets the shared UIDialog handling
 * run first, then turns left/right scroll actions on a focused arrow button into the same
 * one-second change a click makes. The action is consumed at the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

using Alvotor.Logging;

using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    /// <summary>
    /// View class defining the layout and controls of the uidsetupmachineui.
    /// This UserControl dialog lets the user change machine-specific settings.
    /// </summary>
    public partial class UIDSetupMachineUI : UserControl, IUIDialog, IActionPerformer
    {
        #region -- Implementation of IUIDialog --------------------------------

        /// <summary>
        /// See IUIDialog.Helper.
        /// </summary>
        private UIDialogHelper _helper;
        /// <summary>
        /// Created in the constructor from this control; it is ready as soon as construction ends.
        /// </summary>
        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// See IUIDialog.PerformLayout.
        /// </summary>
        public void
        PerformLayout(Double height, Double width)
        {
            // Double.Equals treats NaN as equal to NaN, unlike ==, so this test does catch a NaN
            // height and leaves the layout unchanged.
            if (height.Equals(Double.NaN))
            { return; }
            if (width.Equals(Double.NaN))
            { return; }

            // Sizes of 50 or less are ignored, so a tiny or collapsed host never shrinks the
            // dialog.
            if (height <= +50.0)
            { return; }
            if (width <= +50.0)
            { return; }

            // The dialog takes a fixed share of the available space: for height 800 and width 1200
            // it becomes 440 high and 480 wide, with corner radius 20 and border thickness 8.
            this.Height = height * 0.55;
            this.Width = width * 0.40;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            // The focus manager gets the full available size passed in, not the scaled dialog
            // size.
            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// See IUIDialog.PerformAction.
        /// </summary>
        public void
        PerformAction(ActionRequestMessage actionReqMsg)
        {
            // Shared dialog handling runs first; the timeout arrow handling below only sees
            // messages it left unhandled.
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);

            //
            // If no one has handled the message, then check for a right-arrow or
            // left-arrow.
            //
            if (!actionReqMsg.Handled)
            {
                // Only the Down direction is acted on; other directions of the same action pass
                // through untouched.
                if (actionReqMsg.Direction == PlayerActionDirection.Down)
                {
                    //
                    // If a button has the focus, then it handles all
                    // actions sans some specific ones.
                    // So let the button handle the arrow actions.
                    //
                    if (_btnNoticeTimeout_Decrease == FocusMgr.Focused)
                    {
                        // Only a left scroll on the decrease button subtracts a second, mirroring
                        // its click handler. No bound is applied here, so any limit is up to
                        // Config.
                        if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
                        {
                            this.Manager.Core.Config.UIOverlay_NoticeTimeout =
                                this.Manager.Core.Config.UIOverlay_NoticeTimeout.Subtract(TimeSpan.FromSeconds(1));
                            actionReqMsg.Handled = true;
                        }
                    }

                    // Only one control holds focus, so at most one of these two checks can match a
                    // given message.
                    if (_btnNoticeTimeout_Increase == FocusMgr.Focused)
                    {
                        if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
                        {
                            this.Manager.Core.Config.UIOverlay_NoticeTimeout =
                                this.Manager.Core.Config.UIOverlay_NoticeTimeout.Add(TimeSpan.FromSeconds(1));
                            actionReqMsg.Handled = true;
                        }
                    }
                }
            }

            //
            // If no one has handled the message, then check for a right-arrow or
            // left-arrow.
            //
            if (!actionReqMsg.Handled)
            {
                // Same pattern as above for the warning timeout; it only runs if the notice block
                // did not mark the message handled.
                if (actionReqMsg.Direction == PlayerActionDirection.Down)
                {
                    //
                    // If a button has the focus, then it handles all
                    // actions sans some specific ones.
                    // So let the button handle the arrow actions.
                    //
                    if (_btnWarningTimeout_Decrease == FocusMgr.Focused)
                    {
                        if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
                        {
                            this.Manager.Core.Config.UIOverlay_WarningTimeout =
                                this.Manager.Core.Config.UIOverlay_WarningTimeout.Subtract(TimeSpan.FromSeconds(1));
                            actionReqMsg.Handled = true;
                        }
                    }

                    if (_btnWarningTimeout_Increase == FocusMgr.Focused)
                    {
                        if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
                        {
                            this.Manager.Core.Config.UIOverlay_WarningTimeout =
                                this.Manager.Core.Config.UIOverlay_WarningTimeout.Add(TimeSpan.FromSeconds(1));
                            actionReqMsg.Handled = true;
                        }
                    }
                }
            }

            // Called whether or not anything above handled the message.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region -- Implementation of the class itself -------------------------

        /// <summary>
        /// See Manager.
        /// </summary>
        UIDialogManager _manager;
        /// <summary>
        /// Set once in the constructor after the null check, so it is non-null for the life of the
        /// dialog.
        /// </summary>
        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        /// <summary>
        /// See FocusMgr.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        /// <summary>
        /// Created at field initialisation, so the constructor can add controls to it before the
        /// manager is even checked.
        /// </summary>
        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        /// <summary>
        /// These buttons are built in code rather than in XAML and are added to their grids in the
        /// constructor.
        /// </summary>
        private UIDEButton _btnNoticeTimeout_Decrease = new UIDEButton();
        private UIDEButton _btnNoticeTimeout_Increase = new UIDEButton();
        private UIDEButton _btnWarningTimeout_Decrease = new UIDEButton();
        private UIDEButton _btnWarningTimeout_Increase = new UIDEButton();

        /// <summary>
        /// The checkboxes are placed in Host by ConfigureCheckBox.
        /// </summary>
        private UIDECheckBox _cbxCoverArt100PercentVisible = new UIDECheckBox();
        private UIDECheckBox _cbxEpisodeListContinuous = new UIDECheckBox();
        private UIDECheckBox _cbxShowFullReleaseDate = new UIDECheckBox();

        /// <summary>
        /// Constructor.
        /// </summary>
        public UIDSetupMachineUI(UIDialogManager manager)
        {
            #region ... Initializing
            // Must run first: the text blocks, grids, Host and _border used below come from the
            // XAML.
            InitializeComponent();

            // Created before the manager null check, so a null manager still throws after this
            // point.
            this._helper = new UIDialogHelper(this);

            if (manager == null)
            { throw new ArgumentNullException("manager");}
            this.Manager = manager;

            // Captured by the checkbox handlers below. It stays true while SetChecked applies the
            // stored values, so those initial states are not written back into Config.
            Boolean setup = true;

            //
            // Config
            //
            this.Manager.Core.Config.PropertyChanged += Config_PropertyChanged;
            // The cast truncates fractional seconds; a timeout of 4.7 s is shown as 4.
            _txtbNoticeTimeout.Text = ((Int32)this.Manager.Core.Config.UIOverlay_NoticeTimeout.TotalSeconds).ToString();
            _txtbWarningTimeout.Text = ((Int32)this.Manager.Core.Config.UIOverlay_WarningTimeout.TotalSeconds).ToString();

            _btnNoticeTimeout_Decrease.Name = "btnNoticeTimeout_Decrease";
            this._btnNoticeTimeout_Decrease.Mode = UIDEButton.ButtonMode.Image;
            // Column 0, row 0 of _gridNoticeTimeout; the increase button goes in column 2 of the
            // same grid.
            this.ConfigureButton(this._btnNoticeTimeout_Decrease,
                0, 0, "",
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE),
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED));
            // Peer order is north, south, east, west, prev, next. The prev/next links form a ring
            // over all seven controls: notice down, notice up, warning down, warning up, cover
            // art, episode list, release date, then back to notice down.
            this.ConfigurePeers(this._btnNoticeTimeout_Decrease,
                                null, _btnWarningTimeout_Decrease, _btnNoticeTimeout_Increase,
                                null, _cbxShowFullReleaseDate, _btnNoticeTimeout_Increase);
            this.ConfigureFocus(this._btnNoticeTimeout_Decrease, "Decrease notice time (in seconds)");
            this._gridNoticeTimeout.Children.Add(this._btnNoticeTimeout_Decrease);
            // Same effect as a left scroll while this button is focused; the text block updates
            // through Config_PropertyChanged, not here.
            this._btnNoticeTimeout_Decrease.OnClick += delegate()
                {
                    this.Manager.Core.Config.UIOverlay_NoticeTimeout =
                        this.Manager.Core.Config.UIOverlay_NoticeTimeout.Subtract(TimeSpan.FromSeconds(1));
                    return;
                };

            // Each of the seven names is distinct, since each one is registered in this control's
            // name scope.
            _btnNoticeTimeout_Increase.Name = "btnNoticeTimeout_Increase";
            this._btnNoticeTimeout_Increase.Mode = UIDEButton.ButtonMode.Image;
            this.ConfigureButton(this._btnNoticeTimeout_Increase,
                2, 0, "", 
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
            // Null north and east mean no neighbour in those directions from this button.
            this.ConfigurePeers(this._btnNoticeTimeout_Increase,
                                null, _btnWarningTimeout_Increase, null,
                                _btnNoticeTimeout_Decrease, _btnNoticeTimeout_Decrease, _btnWarningTimeout_Decrease);
            this.ConfigureFocus(this._btnNoticeTimeout_Increase, "Increase notice time (in seconds)");
            this._gridNoticeTimeout.Children.Add(this._btnNoticeTimeout_Increase);
            this._btnNoticeTimeout_Increase.OnClick += delegate()
                {
                    this.Manager.Core.Config.UIOverlay_NoticeTimeout =
                        this.Manager.Core.Config.UIOverlay_NoticeTimeout.Add(TimeSpan.FromSeconds(1));
                    return;
                };

            // The warning buttons reuse the notice buttons' grid positions, but inside
            // _gridWarningTimeout.
            _btnWarningTimeout_Decrease.Name = "btnWarningTimeout_Decrease";
            this._btnWarningTimeout_Decrease.Mode = UIDEButton.ButtonMode.Image;
            this.ConfigureButton(this._btnWarningTimeout_Decrease,
                0, 0, "",
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE),
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED));
            // North leads back to the notice decrease button, and south drops to the cover art
            // checkbox.
            this.ConfigurePeers(this._btnWarningTimeout_Decrease,
                                _btnNoticeTimeout_Decrease, _cbxCoverArt100PercentVisible, _btnWarningTimeout_Increase,
                                null, _btnNoticeTimeout_Increase, _btnWarningTimeout_Increase);
            this.ConfigureFocus(this._btnWarningTimeout_Decrease, "Decrease warning time (in seconds)");
            this._gridWarningTimeout.Children.Add(this._btnWarningTimeout_Decrease);
            // Changes the warning timeout by one second, like the matching arrow action in
            // PerformAction.
            this._btnWarningTimeout_Decrease.OnClick += delegate()
                {
                    this.Manager.Core.Config.UIOverlay_WarningTimeout =
                        this.Manager.Core.Config.UIOverlay_WarningTimeout.Subtract(TimeSpan.FromSeconds(1));
                    return;
                };

            _btnWarningTimeout_Increase.Name = "btnWarningTimeout_Increase";
            this._btnWarningTimeout_Increase.Mode = UIDEButton.ButtonMode.Image;
            this.ConfigureButton(this._btnWarningTimeout_Increase,
                2, 0, "", 
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
                ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
            // South and next both lead to the cover art checkbox, which is where the ring
            // continues after the buttons.
            this.ConfigurePeers(this._btnWarningTimeout_Increase,
                                _btnNoticeTimeout_Increase, _cbxCoverArt100PercentVisible, null,
                                _btnWarningTimeout_Decrease, _btnWarningTimeout_Decrease, _cbxCoverArt100PercentVisible);
            this.ConfigureFocus(this._btnWarningTimeout_Increase, "Increase warning time (in seconds)");
            this._gridWarningTimeout.Children.Add(this._btnWarningTimeout_Increase);
            this._btnWarningTimeout_Increase.OnClick += delegate()
            {
                this.Manager.Core.Config.UIOverlay_WarningTimeout =
                    this.Manager.Core.Config.UIOverlay_WarningTimeout.Add(TimeSpan.FromSeconds(1));
                return;
            };
            
            // Checkboxes sit in column 3 of Host, at rows 7, 9 and 11.
            _cbxCoverArt100PercentVisible.Name = "cbxCoverArt100PercentVisible";
            this.ConfigureCheckBox(this._cbxCoverArt100PercentVisible,
                3, 7, "100%");
            this.ConfigurePeers(this._cbxCoverArt100PercentVisible,
                                _btnWarningTimeout_Increase, _cbxEpisodeListContinuous, null,
                                null, _btnWarningTimeout_Increase, _cbxEpisodeListContinuous);
            this.ConfigureFocus(this._cbxCoverArt100PercentVisible, "Every cover is shown with 100% visibility");
            // The handler is attached before SetChecked runs, which is why it needs the setup
            // guard.
            this._cbxCoverArt100PercentVisible.OnStateChange += delegate(UIDECheckBox sender, Boolean isChecked)
                {
                    // Skips the write while the constructor is still applying the initial state.
                    if (setup) { return; }
                    this.Manager.Core.Config.UICoverArt_100PercentVisible = isChecked;
                    return;
                };
            // Shows the stored value; thanks to the guard, this does not write it straight back.
            _cbxCoverArt100PercentVisible.SetChecked(Manager.Core.Config.UICoverArt_100PercentVisible);

            _cbxEpisodeListContinuous.Name = "cbxListContinuousDisplay";
            this.ConfigureCheckBox(this._cbxEpisodeListContinuous,
                3, 9, "Yes");
            this.ConfigurePeers(this._cbxEpisodeListContinuous,
                                _cbxCoverArt100PercentVisible, _cbxShowFullReleaseDate, null,
                                null, _cbxCoverArt100PercentVisible, _cbxShowFullReleaseDate);
            this.ConfigureFocus(this._cbxEpisodeListContinuous, "Every cover is shown with 100% visibility");
            // Writes the continuous-display flag once setup has finished.
            this._cbxEpisodeListContinuous.OnStateChange += delegate(UIDECheckBox sender, Boolean isChecked)
                {
                    if (setup) { return; }
                    this.Manager.Core.Config.UIListView_ContinuousDisplay = isChecked;
                    return;
                };
            _cbxEpisodeListContinuous.SetChecked(Manager.Core.Config.UIListView_ContinuousDisplay);

            _cbxShowFullReleaseDate.Name = "cbxShowFullReleaseDate";
            this.ConfigureCheckBox(this._cbxShowFullReleaseDate,
                         3, 11, "Full (y-m-d)");
            // Null south and east make this the bottom-right of the layout; next wraps round to
            // the first button.
            this.ConfigurePeers(this._cbxShowFullReleaseDate,
                                _cbxEpisodeListContinuous, null,  null,
                                null, _cbxEpisodeListContinuous, _btnNoticeTimeout_Decrease);
            this.ConfigureFocus(this._cbxShowFullReleaseDate, "Every cover is shown with 100% visibility");
            // Writes the full-release-date flag once setup has finished.
            this._cbxShowFullReleaseDate.OnStateChange += delegate(UIDECheckBox sender, Boolean isChecked)
                {
                    if (setup) { return; }
                    this.Manager.Core.Config.UIDisplay_ShowFullReleaseDate = isChecked;
                    return;
                };
            _cbxShowFullReleaseDate.SetChecked(Manager.Core.Config.UIDisplay_ShowFullReleaseDate);

            //
            // Setting initial focus.
            //
            this.FocusMgr.Set(_btnNoticeTimeout_Decrease);

            // From here on the handlers see false, because the closures share this variable, so
            // user toggles reach Config.
            setup = false;
            #endregion
            #region ... Applying skin
            // The skin background goes on _border, the same element PerformLayout rounds and
            // thickens.
            manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
            #endregion
            return;
        }

        /// <summary>
        /// Unlike ConfigureCheckBox, this does not add the button to a panel, so each caller adds
        /// it to its own grid.
        /// </summary>
        private void ConfigureButton(UIDEButton button,
                                     Int32 column, Int32 row, String label,
                                     Uri enabledUri, Uri disabledUri)
        {
            if (null == button) { return; }

            // The trailing argument is passed as null for every button built here.
            button.Configure(column, row, label, enabledUri, disabledUri, null);

            // Registers the control under its Name in this dialog's name scope, so a Name repeated
            // across the dialog's controls would clash.
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
            return;
        }

        /// <summary>
        /// Sets up the label-to-the-right mode, adds the checkbox to Host, and puts it in the focus
        /// order.
        /// </summary>
        private void ConfigureCheckBox(UIDECheckBox button,
                                       Int32 column, Int32 row, String label)
        {
            if (null == button) { return; }

            button.Configure(column, row, label);
            button.Mode = UIDECheckBox.ButtonMode.ImageWithLabelEast;

            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
            return;
        }

        /// <summary>
        /// Does nothing for a null control; a null peer means no move in that direction.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button,
                                    IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west,
                                    IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (null == button) { return; }
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each control keeps its own copy of the message, which replaces the description text
        /// whenever that control gains focus.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, String message)
        {
            if (null == focusable) { return; }
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
                {
                    _txtbDescription.Text = message;
                    return;
                };
        }

        /// <summary>
        /// Only Configuration senders are handled. The timeout text blocks are refreshed only here,
        /// so they show what Config actually stores after each change.
        /// </summary>
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var config = sender as Configuration;
            if (null == config)
            { return; }

            if (null == e)
            { return; }
            if (String.IsNullOrEmpty(e.PropertyName))
            { return; }

            // Names are matched ignoring case; any other property name leaves the display
            // unchanged.
            if (e.PropertyName.Equals("UIOverlay_NoticeTimeout", StringComparison.OrdinalIgnoreCase))
            { _txtbNoticeTimeout.Text = ((Int32)config.UIOverlay_NoticeTimeout.TotalSeconds).ToString(); }

            if (e.PropertyName.Equals("UIOverlay_WarningTimeout", StringComparison.OrdinalIgnoreCase))
            { _txtbWarningTimeout.Text = ((Int32)config.UIOverlay_WarningTimeout.TotalSeconds).ToString(); }

            return;
        }
        #endregion

        #region -- Logging Members --------------------------------------------

        /// <summary>
        /// Tags this dialog's log messages with its own source.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Machine/UI");
        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        /// <summary>
        /// Messages below this level are dropped by Log; the default drops Info and keeps Warning
        /// and above.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Warning;
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        protected void
        Log(String message, LogLevel level = LogLevel.Info)
        {
            // Relies on the LogLevel order: with the default Warning filter, the default Info
            // level is below it and is discarded.
            if (level < _logFilter)
            { return; }

            // Messages that pass the filter go to the shared Logger instance, tagged with
            // _logSource.
            Logger ls = Logger.GetInstance();
            ls.Log(new LogMessage(_logSource, message, level));
            return;
        }
        #endregion
    }
}
