/*
 * Lets the user pick a date and time by stepping the year, month, day, hour, minute and second up
 * or down, then writes that value to this machine's clock or, with Apply to All, also sends it out
 * through an SNEBSClient. The value lives in NewDateTime, whose setter rejects anything before its
 * floor and mirrors the six fields into the text boxes. Button clicks and scroll actions from
 * PerformAction change NewDateTime, and the apply handlers read the value back from those text
 * boxes through GetDateTime. The constructor builds every button in a fixed pattern: name it,
 * ConfigureButton to place it and register it with the focus manager, ConfigurePeers for arrow and
 * prev/next navigation, ConfigureFocus for its description, then add it to a panel and attach a
 * click handler.
 */
using EltaTo.SNEBS;
using EltaTo.SNEBS.DNS;
using Alvotor.Logging;
using Alvotor.Utilities.Machine.Clock;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
  public partial class UIDSetupMachineDateTime : UserControl, IUIDialog, IActionPerformer
  {
    #region Properties
    /// <summary>
    /// Built in the constructor around this control and used to close the dialog after a successful
    /// apply.
    /// </summary>
    private UIDialogHelper _helper;
    public  UIDialogHelper Helper { get { return this._helper; } }
    /// <summary>
    /// Sizes the dialog as a fraction of the area it is given and scales the border with it. NaN or
    /// sizes of 50 or less leave the layout untouched. For example, height 800 and width 1000 give
    /// a 400 by 400 dialog, corner radius 20 and border thickness 8.
    /// </summary>
    public void PerformLayout(double height, double width)
    {
      // double.Equals treats NaN as equal to NaN, so this test catches an unset height where ==
      // would not.
      if (height.Equals(double.NaN)) { return; }
      if (width.Equals (double.NaN)) { return; }
      if (height <= 50)              { return; }
      if (width  <= 50)              { return; }
      this.Height   = height *    0.5;
      this.Width    = width  *    0.4;
      this._border.CornerRadius    = new CornerRadius(height / 40);
      this._border.BorderThickness = new Thickness   (height / 100);
      // The focus manager gets the full outer size, not the reduced dialog size.
      _focusMgr.PerformLayout(height, width);
    }
    /// <summary>
    /// Gives the shared dialog handling the first chance at the action, then turns scroll actions
    /// on a focused arrow button into a one-unit step. Whatever happens, the action is passed to
    /// ConsumeAction at the end.
    /// </summary>
    public void PerformAction(ActionRequestMessage actionReqMsg)
    {
      UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
      // Stepping happens only if the shared handler left the action unhandled and only for the
      // Down direction.
      if (!(actionReqMsg.Handled) && (actionReqMsg.Direction == PlayerActionDirection.Down))
      {
        // Only one of these tests can match, because a single button holds focus. Scroll up counts
        // only on an Increase button and scroll down only on a Decrease button. The other
        // pairings, and scrolling on any other button, leave the action unhandled.
        if (this.FocusMgr.Focused == this._btnYear_Increase   && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Up   ) { this.NewDateTime = this.NewDateTime.AddYears   (1);  actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnYear_Decrease   && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Down ) { this.NewDateTime = this.NewDateTime.AddYears   (-1); actionReqMsg.Handled = true; }
        // AddMonths keeps the day where it can and otherwise clamps it to the last day of the
        // target month, so day 31 stepped into a 30-day month becomes day 30.
        if (this.FocusMgr.Focused == this._btnMonth_Increase  && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Up   ) { this.NewDateTime = this.NewDateTime.AddMonths  (1);  actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnMonth_Decrease  && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Down ) { this.NewDateTime = this.NewDateTime.AddMonths  (-1); actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnDay_Increase    && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Up   ) { this.NewDateTime = this.NewDateTime.AddDays    (1);  actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnDay_Decrease    && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Down ) { this.NewDateTime = this.NewDateTime.AddDays    (-1); actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnHour_Increase   && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Up   ) { this.NewDateTime = this.NewDateTime.AddHours   (1);  actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnHour_Decrease   && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Down ) { this.NewDateTime = this.NewDateTime.AddHours   (-1); actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnMinute_Increase && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Up   ) { this.NewDateTime = this.NewDateTime.AddMinutes (1);  actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnMinute_Decrease && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Down ) { this.NewDateTime = this.NewDateTime.AddMinutes (-1); actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnSecond_Increase && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Up   ) { this.NewDateTime = this.NewDateTime.AddSeconds (1);  actionReqMsg.Handled = true; }
        if (this.FocusMgr.Focused == this._btnSecond_Decrease && actionReqMsg.Action == PlayerAction.Cursor_Scroll_Down ) { this.NewDateTime = this.NewDateTime.AddSeconds (-1); actionReqMsg.Handled = true; }
      }
      // Runs on every path, whether or not a step was taken.
      UIDialog.ConsumeAction(actionReqMsg);
    }
    #endregion
    #region Private
    #region Fields
    /// <summary>
    /// Set once in the constructor through the private Manager setter; the apply and time zone
    /// handlers go through it to reach the overlay and other dialogs.
    /// </summary>
    private UIDialogManager             _manager;
    /// <summary>
    /// Created with the control so ConfigureButton can add buttons to it during construction;
    /// PerformLayout and PerformAction use the same instance.
    /// </summary>
    private UIDFocusManager             _focusMgr          = new UIDFocusManager();
    /// <summary>
    /// Captured once, when the control is created; it does not advance with the clock while the
    /// dialog is open. The field initializer skips the NewDateTime setter, so this starting value
    /// is not checked against the setter's floor.
    /// </summary>
    private DateTime                    _newDateTime       = DateTime.Now;
    /// <summary>
    /// Every button is created here, before the constructor runs, so ConfigurePeers can link a
    /// button to neighbours that have not been configured yet.
    /// </summary>
    private UIDEButton                  _btnYear_Decrease  = new UIDEButton();
    private UIDEButton                  _btnYear_Increase  = new UIDEButton();
    private UIDEButton                  _btnMonth_Decrease = new UIDEButton();
    private UIDEButton                  _btnMonth_Increase = new UIDEButton();
    private UIDEButton                  _btnDay_Decrease   = new UIDEButton();
    private UIDEButton                  _btnDay_Increase   = new UIDEButton();
    private UIDEButton                  _btnHour_Decrease  = new UIDEButton();
    private UIDEButton                  _btnHour_Increase  = new UIDEButton();
    private UIDEButton                  _btnMinute_Decrease = new UIDEButton();
    private UIDEButton                  _btnMinute_Increase = new UIDEButton();
    private UIDEButton                  _btnSecond_Decrease = new UIDEButton();
    private UIDEButton                  _btnSecond_Increase = new UIDEButton();
    private UIDEButton                  _btnApply          = new UIDEButton();
    private UIDEButton                  _btnApplyAll       = new UIDEButton();
    private UIDEButton                  _btnTimeZone       = new UIDEButton();
    #endregion
    #region Construct
    /// <summary>
    /// Needs a non-null manager and throws ArgumentNullException without one. InitializeComponent
    /// must run first, because the text boxes, Host, _gridButtons and _border it creates are used
    /// in the rest of this constructor.
    /// </summary>
    public UIDSetupMachineDateTime(UIDialogManager manager)
    {
      InitializeComponent();
      // Created before the null check, so the helper exists even if the constructor throws.
      this._helper = new UIDialogHelper(this);
      if (manager == null) { throw new ArgumentNullException("manager");  }
      this.Manager                    = manager;
      // Filled in directly because the field initializer did not go through the NewDateTime
      // setter, which normally keeps these boxes in step.
      this._txtbYear.Text             = this.NewDateTime.Year        .ToString();
      this._txtbMonth.Text            = this.NewDateTime.Month       .ToString();
      this._txtbDay.Text              = this.NewDateTime.Day         .ToString();
      this._txtbHour.Text             = this.NewDateTime.Hour        .ToString();
      this._txtbMinute.Text           = this.NewDateTime.Minute      .ToString();
      this._txtbSecond.Text           = this.NewDateTime.Second      .ToString();
      //
      // create the button
      this._btnYear_Increase.Name     = "btnYear_Increase";
      this._btnYear_Increase.Mode     = UIDEButton.ButtonMode.Image;
      // Fields are laid out left to right in columns 1, 3, 5, 7, 9 and 11. Each Increase button
      // sits in row 5 and each Decrease button in row 7, above and below that field's text box.
      this.ConfigureButton(this._btnYear_Increase,  1, 5,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE),    ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED) );
      // The peer order is north, south, east, west, prev, next. Here south is the year's Decrease
      // button and east is the month's Increase button. Prev wraps to Apply to All, whose next
      // points back here, so prev/next forms a loop.
      this.ConfigurePeers (this._btnYear_Increase,                      null,                  this._btnYear_Decrease,  this._btnMonth_Increase,                null,                  this._btnApplyAll,       this._btnYear_Decrease);
      this.ConfigureFocus (this._btnYear_Increase,                      "Increase year");
      // Name must be set before ConfigureButton, because ConfigureButton registers the button
      // under button.Name.
      this.Host.Children.Add(this._btnYear_Increase);
      // Clicking goes through the same NewDateTime setter as scrolling, so the floor check and the
      // text box refresh apply to both.
      this._btnYear_Increase.OnClick           += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddYears(1);
                                                   };
      this._btnYear_Decrease.Name     = "btnYear_Decrease";
      this._btnYear_Decrease.Mode     = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnYear_Decrease,  1, 7,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE ), ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED ));
      // Each Decrease button has its Increase partner to the north and the next field's Decrease
      // button to the east; its next step moves on to the next field's Increase button.
      this.ConfigurePeers (this._btnYear_Decrease,                      this._btnYear_Increase,  null,                  this._btnMonth_Decrease,         null,                  this._btnYear_Increase,  this._btnMonth_Increase);
      this.ConfigureFocus (this._btnYear_Decrease,                      "Decrease year");
      this.Host.Children.Add(this._btnYear_Decrease);
      this._btnYear_Decrease.OnClick           += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddYears(-1);
                                                   };
      this._btnMonth_Increase.Name    = "btnMonth_Increase";
      this._btnMonth_Increase.Mode    = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnMonth_Increase, 3, 5,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE),    ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED) );
      this.ConfigurePeers (this._btnMonth_Increase,                     null,                  this._btnMonth_Decrease, this._btnDay_Increase  ,                this._btnYear_Increase,  this._btnYear_Decrease,  this._btnMonth_Decrease);
      this.ConfigureFocus (this._btnMonth_Increase,                     "Increase month");
      this.Host.Children.Add(this._btnMonth_Increase);
      this._btnMonth_Increase.OnClick          += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddMonths(1);
                                                   };
      this._btnMonth_Decrease.Name    = "btnMonth_Decrease";
      this._btnMonth_Decrease.Mode    = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnMonth_Decrease, 3, 7,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE ), ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED));
      this.ConfigurePeers (this._btnMonth_Decrease,                     this._btnMonth_Increase, null,                  this._btnDay_Decrease  ,         this._btnYear_Decrease,  this._btnMonth_Increase, this._btnDay_Increase);
      this.ConfigureFocus (this._btnMonth_Decrease,                     "Decrease month");
      this.Host.Children.Add(this._btnMonth_Decrease);
      this._btnMonth_Decrease.OnClick          += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddMonths(-1);
                                                   };
      this._btnDay_Increase.Name      = "btnDay_Increase";
      this._btnDay_Increase.Mode      = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnDay_Increase,   5, 5,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE),    ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED));
      // Each west peer is the matching button of the field to the left, so left and right arrows
      // move along a row of Increase or Decrease buttons.
      this.ConfigurePeers (this._btnDay_Increase,                       null,                  this._btnDay_Decrease,   this._btnHour_Increase,                 this._btnMonth_Increase, this._btnMonth_Decrease, this._btnDay_Decrease);
      this.ConfigureFocus (this._btnDay_Increase,                       "Increase day");
      this.Host.Children.Add(this._btnDay_Increase);
      this._btnDay_Increase.OnClick            += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddDays(1);
                                                   };
      this._btnDay_Decrease.Name      = "btnDay_Decrease";
      this._btnDay_Decrease.Mode      = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnDay_Decrease,   5, 7,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE ), ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED) );
      this.ConfigurePeers (this._btnDay_Decrease,                       this._btnDay_Increase,   null,                  this._btnHour_Decrease  ,        this._btnMonth_Decrease, this._btnDay_Increase,   this._btnHour_Increase);
      this.ConfigureFocus (this._btnDay_Decrease,                       "Decrease day");
      this.Host.Children.Add(this._btnDay_Decrease);
      this._btnDay_Decrease.OnClick            += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddDays(-1);
                                                   };
      this._btnHour_Increase.Name     = "btnHour_Increase";
      this._btnHour_Increase.Mode     = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnHour_Increase,  7, 5,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE),    ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED));
      this.ConfigurePeers (this._btnHour_Increase,                      null,                  this._btnHour_Decrease,  this._btnMinute_Increase,               this._btnDay_Increase,   this._btnDay_Decrease,   this._btnHour_Decrease);
      // The label shows that hours step on the 24-hour value; AddHours(1) at hour 23 rolls to hour
      // 0 of the next day.
      this.ConfigureFocus (this._btnHour_Increase,                      "Increase hour (24 hr)");
      this.Host.Children.Add(this._btnHour_Increase);
      this._btnHour_Increase.OnClick           += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddHours(1);
                                                   };
      this._btnHour_Decrease.Name     = "btnHour_Decrease";
      this._btnHour_Decrease.Mode     = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnHour_Decrease,  7, 7,  "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE ), ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED ) );
      this.ConfigurePeers (this._btnHour_Decrease,                      this._btnHour_Increase,  null,                  this._btnMinute_Decrease,        this._btnDay_Decrease,   this._btnHour_Increase,  this._btnMinute_Increase);
      this.ConfigureFocus (this._btnHour_Decrease,                      "Decrease hour (24 hr)");
      this.Host.Children.Add(this._btnHour_Decrease);
      this._btnHour_Decrease.OnClick           += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddHours(-1);
                                                   };

      this._btnMinute_Increase.Name   = "btnMinute_Increase";
      this._btnMinute_Increase.Mode   = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnMinute_Increase, 9, 5, "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED) );
      this.ConfigurePeers (this._btnMinute_Increase,                    null,                  this._btnMinute_Decrease,this._btnSecond_Increase,               this._btnHour_Increase,  this._btnHour_Decrease,  this._btnMinute_Decrease);
      this.ConfigureFocus (this._btnMinute_Increase,                    "Increase minutes");
      this.Host.Children.Add(this._btnMinute_Increase);
      this._btnMinute_Increase.OnClick         += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddMinutes(1);
                                                   };
      this._btnMinute_Decrease.Name   = "btnMinute_Decrease";
      this._btnMinute_Decrease.Mode   = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnMinute_Decrease, 9, 7, "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED) );
      this.ConfigurePeers (this._btnMinute_Decrease,                    this._btnMinute_Increase,null,                  this._btnSecond_Decrease,        this._btnHour_Decrease,  this._btnMinute_Increase,this._btnSecond_Increase);
      this.ConfigureFocus (this._btnMinute_Decrease,                    "Decrease minutes");
      this.Host.Children.Add(this._btnMinute_Decrease);
      this._btnMinute_Decrease.OnClick         += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddMinutes(-1);
                                                   };
      this._btnSecond_Increase.Name   = "btnSecond_Increase";
      this._btnSecond_Increase.Mode   = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnSecond_Increase,11, 5, "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE_DISABLED) );
      // The Increase and Decrease buttons for seconds are at the east edge; moving east from here
      // reaches Apply, and moving east from the Decrease button below reaches Apply to All.
      this.ConfigurePeers (this._btnSecond_Increase,                    null,                  this._btnSecond_Decrease,this._btnApply,                         this._btnMinute_Increase,this._btnMinute_Decrease,this._btnSecond_Decrease);
      this.ConfigureFocus (this._btnSecond_Increase,                    "Increase seconds");
      this.Host.Children.Add(this._btnSecond_Increase);
      this._btnSecond_Increase.OnClick         += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddSeconds(1);
                                                   };
      this._btnSecond_Decrease.Name   = "btnSecond_Decrease";
      this._btnSecond_Decrease.Mode   = UIDEButton.ButtonMode.Image;
      this.ConfigureButton(this._btnSecond_Decrease,11, 7, "",          ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE),ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE_DISABLED));
      // The next step from here is the time zone button, which the constructor later hides and
      // removes from focus.
      this.ConfigurePeers (this._btnSecond_Decrease,                    this._btnSecond_Increase, null,                 this._btnApplyAll,               this._btnMinute_Decrease,this._btnSecond_Increase,this._btnTimeZone);
      this.ConfigureFocus (this._btnSecond_Decrease,                    "Decrease seconds");
      this.Host.Children.Add(this._btnSecond_Decrease);
      this._btnSecond_Decrease.OnClick         += delegate()
                                                   {
                                                     this.NewDateTime = this.NewDateTime.AddSeconds(-1);
                                                   };
      // apply
      this._btnApply.Name             = "btnApply";
      this._btnApply.Mode             = UIDEButton.ButtonMode.LabelSouth;
      // Apply and Apply to All go into _gridButtons, not Host; their column and row index that
      // grid, at (0,0) and (0,2).
      this.ConfigureButton(this._btnApply,           0, 0, "Apply",     null,                                null);
      this.ConfigurePeers (this._btnApply,           this._btnTimeZone, this._btnApplyAll,         null,                                this._btnSecond_Increase,  this._btnTimeZone,     this._btnApplyAll);
      this.ConfigureFocus (this._btnApply,           "Apply date & time to this machine");
      this._gridButtons.Children.Add(this._btnApply);
      // Reads the value back from the text boxes instead of NewDateTime; the setter keeps them in
      // step, so they normally agree.
      this._btnApply.OnClick                   += delegate()
                                                   {
                                                     try
                                                     {
                                                       // The dialog closes only if setting the clock
                                                       // succeeds. A parse or range failure in GetDateTime,
                                                       // or a failure in SetLocalDateTime, jumps to the
                                                       // catch below, shows a warning and leaves the dialog
                                                       // open.
                                                       SimpleClock.SetLocalDateTime(this.GetDateTime());
                                                       this.Helper.Close(true, null);
                                                     }
                                                     catch { this.Manager.Core.OverlayManager.Show_Warning("Unable to set time"); }
                                                   };
      // apply all
      this._btnApplyAll.Name          = "btnApplyAll";
      this._btnApplyAll.Mode          = UIDEButton.ButtonMode.LabelSouth;
      this.ConfigureButton(this._btnApplyAll,        0, 2, "Apply to All",null,                                null);
      this.ConfigurePeers (this._btnApplyAll,        this._btnApply,    null,                      null,                                this._btnSecond_Decrease,  this._btnApply,        this._btnYear_Increase);
      this.ConfigureFocus (this._btnApplyAll,        "Apply date & time to all machines");
      this._gridButtons.Children.Add(this._btnApplyAll);
      // Sets this machine's clock first, then sends the same value as an event through a client.
      // Nested try blocks separate a failure to set the local time, which keeps the dialog open,
      // from a failure to send it, which still closes the dialog.
      this._btnApplyAll.OnClick                += delegate()
                                                   {
                                                     try
                                                     {
                                                       // Kept in a local so the join handler sends exactly
                                                       // the value that was applied here, not a value read
                                                       // later.
                                                       DateTime dt = this.GetDateTime();
                                                       SimpleClock.SetLocalDateTime(dt);
                                                       SNEBSClient veClient = null;
                                                       try
                                                       {
                                                         // The last argument is passed as 0; its meaning
                                                         // depends on SNEBSClient.
                                                         veClient = new SNEBSClient(SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, 0);
                                                         // Attached before Start so the handler is in place
                                                         // for any join raised once the client starts. It
                                                         // captures veClient and dt from this click.
                                                         veClient.OnJoin  += delegate(SNEBSPeer record)
                                                                               {
                                                                                 // The time is sent as text in
                                                                                 // SNEBSURI.SYSTEM_TIME_FORMAT, the format that goes
                                                                                 // with the SYSTEM_TIME_SET event. The third argument
                                                                                 // is an empty string.
                                                                                 veClient.SendEventMsg(SNEBSURI.SYSTEM_TIME_SET,
                                                                                                       dt.ToString(SNEBSURI.SYSTEM_TIME_FORMAT),
                                                                                                       "");
                                                                                 // Called right after the event is sent, from inside
                                                                                 // the join handler.
                                                                                 veClient.Stop();
                                                                               };
                                                         veClient.Start();
                                                       }
                                                       catch { this.Manager.Core.OverlayManager.Show_Warning("Unable to set system time"); }
                                                       // Outside the inner try, so it runs whether or not
                                                       // sending succeeded.
                                                       this.Helper.Close(true, null);
                                                     }
                                                     catch { this.Manager.Core.OverlayManager.Show_Warning("Unable to set time"); }
                                                   };
      // time zone
      this._btnTimeZone.Name = "btnTimeZone";
      this._btnTimeZone.Mode = UIDEButton.ButtonMode.LabelSouth;
      // Placed on Host at column 13, row 3, to the right of the seconds column.
      this.ConfigureButton(this._btnTimeZone,        13,3, "Zone",      null,                                null);
      this.ConfigurePeers (this._btnTimeZone,        null,              this._btnApply,            null,                                null                     ,  this._btnSecond_Decrease, this._btnApply   );
      this.ConfigureFocus (this._btnTimeZone,        "Configure time zone");
      this.Host.Children.Add(this._btnTimeZone);
      // Opens a separate time zone dialog through the manager; this dialog stays as it is.
      this._btnTimeZone.OnClick                += delegate()
                                                   {
                                                     this.Manager.Open_Setup_Machine_TimeZone();
                                                   };
      // The button is configured and wired but disabled for focus and hidden, so it is neither
      // shown nor reached by focus moves that skip disabled elements.
      this._btnTimeZone.FocusHelper.Enabled    = false;
      this._btnTimeZone.Visibility             = Visibility.Hidden;
      // done
      this.FocusMgr.Set(this._btnYear_Increase);
      // Runs last, once _border exists from InitializeComponent and all buttons are in place.
      this.Manager.Core.SkinManager.ApplyBackground(this._border, UISkinStyle.Dialog);
    }
    /// <summary>
    /// Places a button in its panel, registers its name in this control's name scope and adds it to
    /// the focus manager. A null button is ignored. The sixth Configure argument is always null
    /// here.
    /// </summary>
    private void ConfigureButton(UIDEButton button,
                                 int                   column, 
                                 int                   row,
                                 string                label,
                                 Uri                   enabledUri,
                                 Uri                   disabledUri)
    {
      if (button == null) { return; }
      button.Configure(column,
                       row, 
                       label, 
                       enabledUri, 
                       disabledUri, 
                       null);
      // Uses the Name already set on the button, so each button must be named before this call.
      button.RegisterName(button.Name, this);
      // Only buttons added here take part in focus navigation and in the Focused checks made by
      // PerformAction.
      this.FocusMgr.Add(button);
    }
    /// <summary>
    /// Passes the six neighbours to the button's focus helper in the order north, south, east,
    /// west, prev, next. A null neighbour is passed through as is, and a null button makes this a
    /// no-op.
    /// </summary>
    private void ConfigurePeers(IUIDEFocusable        button,
                                IUIDEFocusable        north,
                                IUIDEFocusable        south,
                                IUIDEFocusable        east,
                                IUIDEFocusable        west,
                                IUIDEFocusable        prev,
                                IUIDEFocusable        next)
    {
      if (button == null  ) { return;  }
      button.FocusHelper.SetPeers(north, south, east, west, prev, next);
    }
    /// <summary>
    /// Shows the given message in the description text whenever the element gains focus. Each call
    /// adds its own handler holding its own message.
    /// </summary>
    private void ConfigureFocus(IUIDEFocusable        focusable,
                                string                message)
    {
      if (focusable == null) { return; }
      focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender) 
                                               {
                                                 this._txtbDescription.Text = message;
                                               };
    }
    /// <summary>
    /// Builds the value to apply from the six text boxes rather than from NewDateTime. int.Parse
    /// throws on text that is not a whole number, and the DateTime constructor throws
    /// ArgumentOutOfRangeException for an impossible value such as day 31 in a 30-day month. Both
    /// apply handlers catch this and show a warning.
    /// </summary>
    private DateTime GetDateTime()
    {
      int y = int.Parse(this._txtbYear.Text);
      // Upper-case M is the month and lower-case m is the minute.
      int M = int.Parse(this._txtbMonth.Text);
      int d = int.Parse(this._txtbDay.Text);
      int h = int.Parse(this._txtbHour.Text);
      int m = int.Parse(this._txtbMinute.Text);
      int s = int.Parse(this._txtbSecond.Text);
      return new DateTime(y,M,d,h,m,s);
    }
    #endregion
    #endregion
    #region Protected
    #region Interface - IUIDialog
    /// <summary>
    /// The setter is private and is called only from the constructor, after the null check.
    /// </summary>
    public UIDialogManager Manager
    { get { return this._manager; }
      private set { this._manager = value; }
    }
    /// <summary>
    /// Always the same instance created with the control.
    /// </summary>
    public UIDFocusManager FocusMgr { get { return this._focusMgr; } }
    #endregion
    #region NewDateTime
    /// <summary>
    /// Read by anyone, but changed only inside this class by the step buttons and scroll actions.
    /// Each accepted change rewrites all six text boxes, and those boxes are what GetDateTime later
    /// parses.
    /// </summary>
    public DateTime NewDateTime
    {
      get { return this._newDateTime; }
      private set 
      { 
        // A value before the floor is dropped without notice: the field and text boxes keep their
        // old contents. For example, a year step that would cross the floor does nothing.
        if (value < new DateTime(2011,01,01)) { return; } // anything earlier is probably a mistake
        this._newDateTime = value;
        // All six boxes are refreshed, not just the changed field, because one step can carry into
        // others; AddSeconds(1) at 23:59:59 changes the day, hour, minute and second.
        this._txtbYear.Text             = this.NewDateTime.Year        .ToString();
        this._txtbMonth.Text            = this.NewDateTime.Month       .ToString();
        this._txtbDay.Text              = this.NewDateTime.Day         .ToString();
        this._txtbHour.Text             = this.NewDateTime.Hour        .ToString();
        this._txtbMinute.Text           = this.NewDateTime.Minute      .ToString();
        this._txtbSecond.Text           = this.NewDateTime.Second      .ToString();
      }
    }
    #endregion
    #endregion
    #region Logging
    /// <summary>
    /// Plain get and set over _logSource; the source is created with fixed names when the control
    /// is built.
    /// </summary>
    public LogMessageSource  LogSource    {   get { return this._logSource;    }
                                             set { this._logSource = value;    }                              }
    public LogLevel          LogFilter    {   get { return this._logFilter;    }
                                             set { this._logFilter = value;    }                              }
    private LogMessageSource _logSource   = new LogMessageSource("AMS/Landarex", "Setup/LookFeel");
    /// <summary>
    /// Messages sent to Log with a level below this filter are dropped before reaching the logger.
    /// </summary>
    public  LogLevel         _logFilter   = LogLevel.Normal;
    /// <summary>
    /// The level defaults to Verbose when not given. Messages that pass the filter go to the logger
    /// instance returned for Logger.LOGGER_ID_NOT_DEFINED, tagged with _logSource.
    /// </summary>
    protected void Log(string message, LogLevel level = LogLevel.Verbose)
    {
      if(level < this._logFilter) { return; }
      Logger.GetInstance(Logger.LOGGER_ID_NOT_DEFINED).Log(new LogMessage(this._logSource, message, level));
    }
    #endregion
  }
}
