/*
 * Shows a dialog for picking the machine's time zone and applying it. The constructor fills a text
 * list with every system time zone and preselects the one whose standard name matches the local
 * zone. It also wires a daylight-saving check box and an Apply button into a shared focus manager
 * with explicit arrow and tab neighbours. Apply builds a TimeZoneInformation from the chosen zone
 * and passes it to TimeZoneControl.SetTimeZone, adding daylight transition dates only when the box
 * is checked and the zone has an open-ended adjustment rule. Success closes the dialog; any
 * exception shows a warning and leaves it open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Effects;

using System.Collections.ObjectModel;


using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;


using Alvotor.Logging;
using Alvotor.Utilities;
using Alvotor.Utilities.Machine.Clock;



namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    /// <summary>
    /// Interaction logic for UIDSetupMachineTimeZone.xaml
    /// </summary>
    public partial class UIDSetupMachineTimeZone : UserControl, IUIDialog
    {
        #region Constructor
        public UIDSetupMachineTimeZone(UIDialogManager manager)
        {
            InitializeComponent();
            _helper = new UIDialogHelper(this);
            // The null check comes after InitializeComponent and the helper are created, so a null
            // manager still throws ArgumentNullException before anything else uses Manager.
            if (manager == null) throw new ArgumentNullException("manager");
            Manager = manager;



            TimeZoneInfo localZoneInfo = TimeZoneInfo.Local;

            int matchIndex = -1;

            // _options is filled in the same order as this collection, so a list SelectedIndex
            // maps directly back to a TimeZoneInfo in _options when Apply runs.
            ReadOnlyCollection<TimeZoneInfo> list = TimeZoneInfo.GetSystemTimeZones();
            for (int i = 0; i < list.Count(); i++)
            {
                _options.Add(list[i]);
                // The loop never breaks, so if several zones share the local standard name, the
                // last one wins as matchIndex.
                if  (list[i].StandardName.Equals(TimeZoneInfo.Local.StandardName))
                {
                    matchIndex = i;
                    TimeZoneInfo.AdjustmentRule[] yearInformation = list[i].GetAdjustmentRules();
                    foreach (TimeZoneInfo.AdjustmentRule adjustItem in yearInformation)
                    {
                        Console.WriteLine(adjustItem);

                    }
                }
            }
            _list.List = new UIListTextFrameworkElement<TimeZoneInfo>(_options);
            _list.RowCount = 3;
            _list.SetValue(Grid.ColumnProperty, 1);
            _list.SetValue(Grid.RowProperty, 3);
            _list.SetValue(Grid.RowSpanProperty, 3);
            // Peer order is north, south, east, west, prev, next, so the list sends east and next
            // to the check box and prev to the Apply button.
            ConfigurePeers(_list, null, null, _cbxAdjust, null, _btnApply, _cbxAdjust);
            ConfigureFocus(_list, "Select the appropriate time zone");
            // When no zone matches, nothing is preselected, and Apply does nothing until the user
            // picks a row.
            if (matchIndex > -1)
                _list.SelectedIndex = matchIndex;


            Host.Children.Add(_list);
            FocusMgr.Add(_list);


            _cbxAdjust.Name = "cbxAdjust";
            ConfigureCheckBox(_cbxAdjust, 3, 3, "Adjust");
            // Name is assigned first because ConfigureCheckBox registers the element under that
            // name.
            ConfigurePeers(_cbxAdjust, null, _btnApply, null, _list, _list, _btnApply);
            ConfigureFocus(_cbxAdjust, "Automatically adjust for DST");
            // Daylight adjustment starts on, so applying without touching the box includes the
            // transition dates when a current rule exists.
            _cbxAdjust.SetChecked(true);
            Host.Children.Add(_cbxAdjust);


            _btnApply.Name = "btnApply";
            _btnApply.Mode = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(_btnApply, 3, 5, "Apply");
            ConfigurePeers(_btnApply, _cbxAdjust, null, null, _list, _cbxAdjust, _list);
            ConfigureFocus(_btnApply, "Apply time zone settings");
            Host.Children.Add(_btnApply);
            _btnApply.OnClick += delegate()
            {
                try
                {
                    // With no selection the handler returns silently and the dialog stays open.
                    if (_list.SelectedIndex < 0) return;


                    TimeZoneInfo timeZoneInfo = _options[_list.SelectedIndex];

                    TimeZoneInformation tzi;
                    tzi = new TimeZoneInformation();
                    // The bias is in whole minutes. For example, a base offset of +05:30 gives
                    // -330.
                    tzi.bias = -(int)timeZoneInfo.BaseUtcOffset.TotalMinutes;
                    tzi.standardName = timeZoneInfo.StandardName;

                    TimeZoneInfo.AdjustmentRule[] adjustmentRules = timeZoneInfo.GetAdjustmentRules();

                    TimeZoneInfo.AdjustmentRule currentRule = null;
                    // Only a rule ending in year 9999 counts as current, and a later such rule
                    // overwrites an earlier one; zones without DST have no rules, so currentRule
                    // stays null.
                    for (int i = 0; i < adjustmentRules.Count(); i++)
                    {
                        if (adjustmentRules[i].DateEnd.Year == 9999)
                        {
                            currentRule = adjustmentRules[i];
                        }
                    }
                    // If there is no current rule or the box is unchecked, only bias and
                    // standardName are filled and every transition field keeps its default.
                    if ((currentRule != null) && (_cbxAdjust.Checked))
                    { 
                        // Standard time begins when daylight time ends, so standardDate is taken
                        // from DaylightTransitionEnd. Year 0 is written, and the day field
                        // receives the rule's Week (1 to 5) rather than a calendar day.
                        tzi.standardBias        = 0;
                        tzi.standardDate.year   = 0;
                        tzi.standardDate.month  = (Int16)currentRule.DaylightTransitionEnd.Month;
                        tzi.standardDate.day    = (Int16)currentRule.DaylightTransitionEnd.Week;
                        tzi.standardDate.dayOfWeek  = (Int16)((int)currentRule.DaylightTransitionEnd.DayOfWeek);
                        tzi.standardDate.hour   = (Int16)currentRule.DaylightTransitionEnd.TimeOfDay.Hour;
                        tzi.standardDate.minute = (Int16)currentRule.DaylightTransitionEnd.TimeOfDay.Minute;
                        tzi.standardDate.second = (Int16)currentRule.DaylightTransitionEnd.TimeOfDay.Second;

                        // DaylightDelta is the shift applied during daylight time. For example,
                        // one hour gives -60.
                        tzi.daylightBias        = -(int)currentRule.DaylightDelta.TotalMinutes;
                        tzi.daylightDate.year   = 0;
                        tzi.daylightDate.month  = (Int16)currentRule.DaylightTransitionStart.Month;
                        tzi.daylightDate.day    = (Int16)currentRule.DaylightTransitionStart.Week;
                        tzi.daylightDate.dayOfWeek = (Int16)((int)currentRule.DaylightTransitionStart.DayOfWeek);
                        tzi.daylightDate.hour   = (Int16)currentRule.DaylightTransitionStart.TimeOfDay.Hour;
                        tzi.daylightDate.minute = (Int16)currentRule.DaylightTransitionStart.TimeOfDay.Minute;
                        tzi.daylightDate.second = (Int16)currentRule.DaylightTransitionStart.TimeOfDay.Second;
                        tzi.daylightName = timeZoneInfo.DaylightName;
                    }
                    TimeZoneControl.SetTimeZone(tzi);
                    Helper.Close(true);
                }
                catch (Exception)
                {
                    // Every failure, including one from SetTimeZone, ends here, so the dialog does
                    // not close and the user may retry.
                    Manager.Core.OverlayManager.Show_Warning("Unable to set zone");
                }
            };


            // The list gets the initial focus, so the user lands on the zone selection first.
            FocusMgr.Set(_list);
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        #endregion

        #region Public Methods
        public UIDialogHelper Helper { get { return _helper; } }
        public void PerformLayout(double height, double width)
        {
            // Guard clause
            // -------------
            if (height.Equals(double.NaN)) return;
            // NaN values are caught with Equals because double.NaN.Equals(double.NaN) is true,
            // while NaN == NaN is false.
            if (width.Equals(double.NaN)) return;
            // Sizes of 50 or less are ignored, so the dialog keeps its previous layout.
            if (height <= 50) return;
            if (width <= 50) return;


            // Dialog scale
            // ------------
            this.Height = height * 0.4;
            // For a host of 800 by 1000, the dialog becomes 320 by 500, with a corner radius of 20
            // and a border of 8.
            this.Width  = width  * 0.5;

            _border.CornerRadius    = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The shared UIDialog routine handles the request first, and then the message is
            // marked consumed, so it is not acted on again elsewhere.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }
        #endregion




        #region Public Properties
        public UIDialogManager Manager
        {
            get { return _manager; }
            // Manager is set only by the constructor.
            private set { _manager = value; } // Protect against external modification
        }
        public UIDFocusManager FocusMgr { get { return _focusMgr; } }
        #endregion

        #region Private Variables
        private UIDialogHelper _helper;
        private UIDialogManager _manager;

        private UIDFocusManager _focusMgr   = new UIDFocusManager();

        private ObservableCollection<TimeZoneInfo> _options
                                            = new ObservableCollection<TimeZoneInfo>();

        // Element Declarations
        // --------------------
        private UIDETextList<TimeZoneInfo> _list = new UIDETextList<TimeZoneInfo>();
        private UIDECheckBox _cbxAdjust = new UIDECheckBox();
        private UIDEButton _btnApply    = new UIDEButton();

        #endregion


        #region Logging
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex",
                                                                    "Dialog/Video/SeriesSort");
        /// <summary>
        /// The public field and the LogFilter property expose the same threshold.
        /// </summary>
        public LogLevel _logFilter = LogLevel.DEBUG;  // Use to turn on and off individual debugging

        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        protected void Log(String message, LogLevel level = LogLevel.FULL)
        {
            // Messages whose level compares below _logFilter are dropped; calls without a level
            // use FULL.
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        #region Element Helper Functions
        private void ConfigureButton(UIDEButton button, int column, int row, String label, Uri enabledUri = null, Uri disabledUri = null)
        {
            if (button == null) return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            // The element is registered under its current Name, so callers must set Name before
            // calling.
            button.RegisterName(button.Name, this);
            // Adding the element here is what makes it reachable through the focus manager's
            // navigation.
            FocusMgr.Add(button);
        }
        private void ConfigureCheckBox(UIDECheckBox checkBox, int column, int row, String label)
        {
            if (checkBox == null) return;
            checkBox.Configure(column, row, label);
            checkBox.RegisterName(checkBox.Name, this);
            FocusMgr.Add(checkBox);
        }
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null) return;
            // A null neighbour means there is no move in that direction.
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }
        private void ConfigureFocus(IUIDEFocusable focusable, String message)
        {
            if (focusable == null) return;

            // Each call adds another handler, so calling this twice on one element makes the
            // description be set twice on every focus.
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                _txtbDescription.Text = message;
            };
        }
        #endregion
    }
}
