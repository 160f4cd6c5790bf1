/*
 * Lets the user step four video color settings (brightness, contrast, hue and saturation) up or
 * down by one, clamping each to its range, writing the result straight into the core configuration
 * and showing it in a text block. The constructor builds eight image buttons, places them in the
 * four row grids, registers them with a focus manager together with their neighbours for
 * directional and previous/next navigation, and hooks a focus handler that shows a description
 * line. Input arrives either as a button click or as a player action message through
 * PerformAction, which first runs the shared dialog handling and then maps a left scroll on a
 * focused decrease button, or a right scroll on a focused increase button, to the same adjust
 * methods. The manager given to the constructor must not be null, because configuration and
 * skinning are reached through it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Alvotor.AppCtrl.MediaPlayerClassic;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
   /// <summary>
   /// Interaction logic for UIDSetupVideoMPCVideoColor.xaml
   /// </summary>
   public partial class UIDSetupVideoMPCVideoColor : UserControl, IUIDialog
   {

      #region Interface -----------------------------------------------------

      #region IUIDialog ===========================================

      #region Fields ----------------------------

      /// <summary>
      /// Created in the constructor for this dialog; exposed through Helper and handed to
      /// UIDialog.PerformAction with every action message.
      /// </summary>
      private UIDialogHelper _helper;

      /// <summary>
      /// Set once in the constructor and never null afterwards; every adjust method reads and
      /// writes Manager.Core.Config through it.
      /// </summary>
      private UIDialogManager _manager;

      #endregion

      #region Properties ------------------------

      public UIDialogHelper Helper
      {
         get
         {
            return _helper;
         }
      }

      #endregion

      #region Methods ---------------------------

      /// <summary>
      /// Keeps the current size when either dimension is NaN or 50 or less. Double.Equals treats
      /// NaN as equal to NaN, unlike ==, so these checks do catch NaN. Otherwise the dialog takes
      /// half the height and 35% of the width, and corner radius and border thickness scale with
      /// the height. For example, 800 by 1200 gives Height 400, Width 420, radius 20 and thickness
      /// 8.
      /// </summary>
      public void PerformLayout(double height, double width)
      {
         if (height.Equals(Double.NaN))
         {
            return;
         }
         if (width.Equals(Double.NaN))
         {
            return;
         }
         if (height <= 50)
         {
            return;
         }
         if (width <= 50)
         {
            return;
         }
         this.Height = height * 0.5;
         this.Width = width * 0.35;

         // PROBLEM: otherwise outer corners are drawn
         _border.CornerRadius = new CornerRadius(height / 40);

         // PROBLEM: otherwise border is drawn beyond border thickness size
         _border.BorderThickness = new Thickness(height / 100);

         // The focus manager receives the full available size, not the scaled size of this dialog.
         _focusMgr.PerformLayout(height, width);

      }

      #endregion

      #endregion

      #region IActionPerformer ====================================

      /// <summary>
      /// Shared handling runs first, so anything it marks as handled never reaches the color
      /// buttons. At most one of the checks below can match, because only one element is focused at
      /// a time. A right scroll on a decrease button or a left scroll on an increase button falls
      /// through unhandled.
      /// </summary>
      public void PerformAction(ActionRequestMessage actionReqMsg)
      {
         UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

         // Only an unhandled message with the Down direction changes a setting; every other
         // message goes straight on to ConsumeAction.
         if (!actionReqMsg.Handled && actionReqMsg.Direction == PlayerActionDirection.Down)
         {

            // Focus is compared by reference against the button fields, so these checks rely on
            // the same instances that were registered with the focus manager.
            if (FocusMgr.Focused == _btnBrightness_Decrease)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
               {
                  DecreaseBrightness();
                  actionReqMsg.Handled = true;
               }
            }

            if (FocusMgr.Focused == _btnBrightness_Increase)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
               {
                  IncreaseBrightness();
                  actionReqMsg.Handled = true;
               }
            }

            if (FocusMgr.Focused == _btnContrast_Decrease)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
               {
                  DecreaseContrast();
                  actionReqMsg.Handled = true;
               }
            }

            if (FocusMgr.Focused == _btnContrast_Increase)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
               {
                  IncreaseContrast();
                  actionReqMsg.Handled = true;
               }
            }

            if (FocusMgr.Focused == _btnHue_Decrease)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
               {
                  DecreaseHue();
                  actionReqMsg.Handled = true;
               }
            }

            if (FocusMgr.Focused == _btnHue_Increase)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
               {
                  IncreaseHue();
                  actionReqMsg.Handled = true;
               }
            }

            if (FocusMgr.Focused == _btnSaturation_Decrease)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
               {
                  DecreaseSaturation();
                  actionReqMsg.Handled = true;
               }
            }

            if (FocusMgr.Focused == _btnSaturation_Increase)
            {
               if (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
               {
                  IncreaseSaturation();
                  actionReqMsg.Handled = true;
               }
            }

         }

         // Reached on every path, whether or not a setting was changed.
         UIDialog.ConsumeAction(actionReqMsg);
      }

      #region Properties ------------------------

      /// <summary>
      /// Assigned only in the constructor, after the null check.
      /// </summary>
      public UIDialogManager Manager
      {
         get { return _manager; }
         private set { _manager = value; }
      }

      #endregion

      #endregion

      #endregion

      #region Members -------------------------------------------------------

      #region Fields ----------------------------

      /// <summary>
      /// Receives all eight buttons through ConfigureButton. Its initial focus is the brightness
      /// decrease button.
      /// </summary>
      private UIDFocusManager _focusMgr = new UIDFocusManager();

      /// <summary>
      /// Created as field initialisers, so the instances already exist when the constructor wires
      /// them as each other's peers.
      /// </summary>
      private UIDEButton _btnBrightness_Decrease = new UIDEButton();
      private UIDEButton _btnBrightness_Increase = new UIDEButton();

      private UIDEButton _btnContrast_Decrease = new UIDEButton();
      private UIDEButton _btnContrast_Increase = new UIDEButton();

      private UIDEButton _btnHue_Decrease = new UIDEButton();
      private UIDEButton _btnHue_Increase = new UIDEButton();

      private UIDEButton _btnSaturation_Decrease = new UIDEButton();
      private UIDEButton _btnSaturation_Increase = new UIDEButton();

      private MPCSettings settings;

      /// <summary>
      /// Fixed category strings that tag every message written by Log.
      /// </summary>
      private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Video/MPC/Video");
      /// <summary>
      /// Threshold used by Log; messages below it are dropped. Defaults to FINE and can also be
      /// changed through LogFilter.
      /// </summary>
      public LogLevel _logFilter = LogLevel.FINE;

      #endregion

      #region Properties ------------------------

      public UIDFocusManager FocusMgr
      {
         get { return _focusMgr; }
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

      #endregion

      #region Constructors ----------------------

      /// <summary>
      /// InitializeComponent runs first so that the grids, text blocks and border from the markup
      /// exist before any button is added or any text is set. A null manager throws
      /// ArgumentNullException before anything subscribes to configuration changes.
      /// </summary>
      public UIDSetupVideoMPCVideoColor(UIDialogManager manager)
       : base()
      {
         // Required to initialize variables
         InitializeComponent();

         _helper = new UIDialogHelper(this);

         #region Manager
         // Validate arguments
         if (manager == null)
         {
            throw new ArgumentNullException("manager");
         }
         this.Manager = manager;

         #endregion

         // Register for changes to configuration properties
         this.Manager.Core.Config.PropertyChanged += new PropertyChangedEventHandler(Config_PropertyChanged);

         // The Name has to be set before ConfigureButton, which passes it to RegisterName.
         // Decrease buttons go to column 0 and increase buttons to column 2, both in row 0 of
         // their row grid.
         _btnBrightness_Decrease.Name = "btnBrightness_Decrease";
         _btnBrightness_Decrease.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnBrightness_Decrease, 0, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED)
             );
         // Peer order is north, south, east, west, previous, next. The previous/next links of all
         // eight buttons form one loop: brightness down, brightness up, contrast down, contrast
         // up, hue down, hue up, saturation down, saturation up, then back to brightness down.
         ConfigurePeers(_btnBrightness_Decrease, null, _btnContrast_Decrease, _btnBrightness_Increase, null,
             _btnSaturation_Increase, _btnBrightness_Increase
             );
         // The message, including the allowed range, replaces the description text whenever this
         // button gains focus.
         ConfigureFocus(_btnBrightness_Decrease, "Decrease brightness (-100 - 100)");
         _gridBrightness.Children.Add(_btnBrightness_Decrease);
         // A click runs the same method as a left scroll while this button has focus.
         _btnBrightness_Decrease.OnClick += delegate()
         {
            DecreaseBrightness();
         };

         _btnBrightness_Increase.Name = "btnBrightness_Increase";
         _btnBrightness_Increase.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnBrightness_Increase, 2, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED)
             );
         // East is null because this is the right-hand button of its row; west leads back to the
         // decrease button.
         ConfigurePeers(_btnBrightness_Increase, null, _btnContrast_Increase, null, _btnBrightness_Decrease,
             _btnBrightness_Decrease, _btnContrast_Decrease
             );
         ConfigureFocus(_btnBrightness_Increase, "Increase brightness (-100 - 100)");
         _gridBrightness.Children.Add(_btnBrightness_Increase);
         _btnBrightness_Increase.OnClick += delegate()
         {
            IncreaseBrightness();
         };

         _btnContrast_Decrease.Name = "btnContrast_Decrease";
         _btnContrast_Decrease.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnContrast_Decrease, 0, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED)
             );
         // North and south link each column to the same column in the rows above and below.
         ConfigurePeers(_btnContrast_Decrease, _btnBrightness_Decrease, _btnHue_Decrease, _btnContrast_Increase, null,
             _btnBrightness_Increase, _btnContrast_Increase
             );
         ConfigureFocus(_btnContrast_Decrease, "Decrease contrast (-100 - 100)");
         _gridContrast.Children.Add(_btnContrast_Decrease);
         _btnContrast_Decrease.OnClick += delegate()
         {
            DecreaseContrast();
         };

         _btnContrast_Increase.Name = "btnContrast_Increase";
         _btnContrast_Increase.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnContrast_Increase, 2, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED)
             );
         ConfigurePeers(_btnContrast_Increase, _btnBrightness_Increase, _btnHue_Increase, null, _btnContrast_Decrease,
             _btnContrast_Decrease, _btnHue_Decrease
             );
         ConfigureFocus(_btnContrast_Increase, "Increase contrast (-100 - 100)");
         _gridContrast.Children.Add(_btnContrast_Increase);
         _btnContrast_Increase.OnClick += delegate()
         {
            IncreaseContrast();
         };

         _btnHue_Decrease.Name = "btnHue_Decrease";
         _btnHue_Decrease.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnHue_Decrease, 0, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED)
             );
         ConfigurePeers(_btnHue_Decrease, _btnContrast_Decrease, _btnSaturation_Decrease, _btnHue_Increase, null,
             _btnContrast_Increase, _btnHue_Increase
             );
         ConfigureFocus(_btnHue_Decrease, "Decrease hue (-180 - 180)");
         _gridHue.Children.Add(_btnHue_Decrease);
         _btnHue_Decrease.OnClick += delegate()
         {
            DecreaseHue();
         };

         _btnHue_Increase.Name = "_btnHue_Increase";
         _btnHue_Increase.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnHue_Increase, 2, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED)
             );
         ConfigurePeers(_btnHue_Increase, _btnContrast_Increase, _btnSaturation_Increase, null, _btnHue_Decrease,
             _btnHue_Decrease, _btnSaturation_Decrease
             );
         ConfigureFocus(_btnHue_Increase, "Increase hue (-180 - 180)");
         _gridHue.Children.Add(_btnHue_Increase);
         _btnHue_Increase.OnClick += delegate()
         {
            IncreaseHue();
         };

         _btnSaturation_Decrease.Name = "_btnSaturation_Decrease";
         _btnSaturation_Decrease.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnSaturation_Decrease, 0, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED)
             );
         // South is null because saturation is the bottom row.
         ConfigurePeers(_btnSaturation_Decrease, _btnHue_Decrease, null, _btnSaturation_Increase, null,
             _btnHue_Increase, _btnSaturation_Increase
             );
         ConfigureFocus(_btnSaturation_Decrease, "Decrease saturation (-100 - 100)");
         _gridSaturation.Children.Add(_btnSaturation_Decrease);
         _btnSaturation_Decrease.OnClick += delegate()
         {
            DecreaseSaturation();
         };

         _btnSaturation_Increase.Name = "_btnSaturation_Increase";
         _btnSaturation_Increase.Mode = UIDEButton.ButtonMode.Image;
         ConfigureButton(_btnSaturation_Increase, 2, 0, "",
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE),
             ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED)
             );
         // Next points to the brightness decrease button, which closes the previous/next loop.
         ConfigurePeers(_btnSaturation_Increase, _btnHue_Increase, null, null, _btnSaturation_Decrease,
             _btnSaturation_Decrease, _btnBrightness_Decrease
             );
         ConfigureFocus(_btnSaturation_Increase, "Increase saturation (-100 - 100)");
         _gridSaturation.Children.Add(_btnSaturation_Increase);
         _btnSaturation_Increase.OnClick += delegate()
         {
            IncreaseSaturation();
         };

         // Makes the first button of the top row the starting focus.
         FocusMgr.Set(_btnBrightness_Decrease);

         // Seeds the text blocks from the stored configuration so that they show the current
         // values before any adjustment is made.
         _txtbBrightness.Text = Manager.Core.Config.VideoEngine_MPC_Video_Brightness.ToString();
         _txtbContrast.Text = Manager.Core.Config.VideoEngine_MPC_Video_Contrast.ToString();
         _txtbHue.Text = Manager.Core.Config.VideoEngine_MPC_Video_Hue.ToString();
         _txtbSaturation.Text = Manager.Core.Config.VideoEngine_MPC_Video_Saturation.ToString();

         // Applies the dialog skin background to the outer border.
         Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
      }

      #endregion

      #region Methods ---------------------------

      #region Logging ---------------------------

      /// <summary>
      /// Compares the level with _logFilter and drops anything lower; otherwise passes a LogMessage
      /// tagged with _logSource to the shared Logger instance. The level defaults to INFO.
      /// </summary>
      protected void Log(String message, LogLevel level = LogLevel.INFO)
      {
         if (level < _logFilter)
         {
            return;
         }

         Logger.GetInstance().Log(
             new LogMessage(_logSource, message, level)
             );
      }

      #endregion

      #region Interface -----------------------------------------------------

      #region UIDialog ============================================

      /// <summary>
      /// Ignores a null button. Otherwise it configures the button's grid cell, label and icons,
      /// calls RegisterName with the button's current Name and this dialog, and adds the button to
      /// the focus manager so that it can be navigated and compared in PerformAction.
      /// </summary>
      private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
      {
         if (button == null)
         {
            return;
         }

         button.Configure(column, row, label, enabledUri, disabledUri, null);

         button.RegisterName(button.Name, this);

         FocusMgr.Add(button);

      }

      /// <summary>
      /// Same sequence as ConfigureButton for check boxes: null is ignored, then the check box is
      /// configured, its Name is registered and it is added to the focus manager.
      /// </summary>
      private void ConfigureCheckBox(UIDECheckBox checkBox, int column, int row, string label)
      {
         if (checkBox == null)
         {
            return;
         }

         checkBox.Configure(column, row, label);

         checkBox.RegisterName(checkBox.Name, this);

         FocusMgr.Add(checkBox);

      }

      /// <summary>
      /// Ignores a null target and passes all six peers to its FocusHelper exactly as given, nulls
      /// included.
      /// </summary>
      private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
      {
         if (button == null)
         {
            return;
         }
         button.FocusHelper.SetPeers(north, south, east, west, prev, next);
      }

      /// <summary>
      /// Each call adds another handler that captures its own message; calling it twice for the
      /// same element attaches two handlers. A null focusable is ignored.
      /// </summary>
      private void ConfigureFocus(IUIDEFocusable focusable, string message)
      {
         if (focusable == null)
         {
            return;
         }
         focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
         {
            _txtbDescription.Text = message;
         };
      }

      #endregion

      #region Configuration / Player ==============================

      /// <summary>
      /// Subscribed in the constructor. It casts the sender to Core.Configuration and returns when
      /// the sender is not one.
      /// </summary>
      private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         var configuration = sender as Core.Configuration;
         if (configuration == null)
         {
            return;
         }
      }

      #endregion

      #region Local ---------------------------------------------------------


      /// <summary>
      /// Reads the stored value, subtracts one, clamps at -100 and writes it back. The text block
      /// is then refilled from the configuration property, not from the local value. For example,
      /// -100 becomes -101 and is clamped back to -100, so repeated presses at the limit keep
      /// writing -100.
      /// </summary>
      private void DecreaseBrightness()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Brightness;
         value--;
         if (value < -100)
         {
            value = -100;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Brightness = value;

         _txtbBrightness.Text = Manager.Core.Config.VideoEngine_MPC_Video_Brightness.ToString();
      }

      /// <summary>
      /// Same steps as DecreaseBrightness in the other direction, with a ceiling of 100: 99 becomes
      /// 100, and 100 becomes 101, which is clamped back to 100. Only the upper bound is checked
      /// here.
      /// </summary>
      private void IncreaseBrightness()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Brightness;
         value++;
         if (value > 100)
         {
            value = 100;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Brightness = value;

         _txtbBrightness.Text = Manager.Core.Config.VideoEngine_MPC_Video_Brightness.ToString();
      }

      /// <summary>
      /// Steps contrast down by one with a floor of -100, then shows the stored value; for example,
      /// -99 becomes -100.
      /// </summary>
      private void DecreaseContrast()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Contrast;
         value--;
         if (value < -100)
         {
            value = -100;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Contrast = value;

         _txtbContrast.Text = Manager.Core.Config.VideoEngine_MPC_Video_Contrast.ToString();
      }

      /// <summary>
      /// Steps contrast up by one with a ceiling of 100, then shows the stored value; 100 stays at
      /// 100.
      /// </summary>
      private void IncreaseContrast()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Contrast;
         value++;
         if (value > 100)
         {
            value = 100;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Contrast = value;

         _txtbContrast.Text = Manager.Core.Config.VideoEngine_MPC_Video_Contrast.ToString();
      }

      /// <summary>
      /// Hue uses a wider range than the others: the floor is -180, so -180 becomes -181 and is
      /// clamped back to -180.
      /// </summary>
      private void DecreaseHue()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Hue;
         value--;
         if (value < -180)
         {
            value = -180;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Hue = value;

         _txtbHue.Text = Manager.Core.Config.VideoEngine_MPC_Video_Hue.ToString();
      }

      /// <summary>
      /// Hue ceiling is 180: 179 becomes 180, and 180 stays at 180 after clamping.
      /// </summary>
      private void IncreaseHue()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Hue;
         value++;
         if (value > 180)
         {
            value = 180;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Hue = value;

         _txtbHue.Text = Manager.Core.Config.VideoEngine_MPC_Video_Hue.ToString();
      }

      /// <summary>
      /// Steps saturation down by one with a floor of -100, then shows the value as read back from
      /// the configuration.
      /// </summary>
      private void DecreaseSaturation()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Saturation;
         value--;
         if (value < -100)
         {
            value = -100;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Saturation = value;

         _txtbSaturation.Text = Manager.Core.Config.VideoEngine_MPC_Video_Saturation.ToString();
      }

      /// <summary>
      /// Steps saturation up by one with a ceiling of 100, then shows the value as read back from
      /// the configuration.
      /// </summary>
      private void IncreaseSaturation()
      {
         int value = Manager.Core.Config.VideoEngine_MPC_Video_Saturation;
         value++;
         if (value > 100)
         {
            value = 100;
         }
         Manager.Core.Config.VideoEngine_MPC_Video_Saturation = value;

         _txtbSaturation.Text = Manager.Core.Config.VideoEngine_MPC_Video_Saturation.ToString();
      }

      #endregion

      #endregion

      #endregion

      #endregion

   }
}
