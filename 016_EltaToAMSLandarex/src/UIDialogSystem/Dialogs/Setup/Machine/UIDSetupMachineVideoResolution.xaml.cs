/*
 * Offers five fixed display resolutions as grouped option buttons plus an Apply button, and
 * applies the chosen mode through DisplaySettings. The constructor reads the available modes and
 * the current mode once. Each option is enabled only if some mode matches its exact size, 32 bits
 * per pixel, a refresh window of plus or minus one hertz and default fixed output. The matching
 * DeviceMode is stored in the option's Tag, and the option starts checked when that mode equals
 * the current one. Apply is enabled only while an option is checked. Clicking it sets the stored
 * mode and closes the dialog according to the result. Arrow and previous/next navigation run
 * through a vertical chain of peers that wraps from Apply back to 720p.
 */
using System;


using System.Windows;
using System.Windows.Controls;

using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.PelvaVia;

using Alvotor.Win32.DisplaySettings;
using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachineVideoResolution : UserControl, IUIDialog, IActionPerformer
    {
       public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Same guards as the other setup dialogs, but the width is only 20%. For example, height
        /// 800 and width 1500 give a 400 by 300 dialog with corner radius 20 and thickness 8. The
        /// focus manager still gets the full size.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(double.NaN)) return;
            if (width.Equals(double.NaN)) return;

            if (height <= 50) return;
            if (width <= 50) return;

            this.Height = height * 0.5;
            this.Width = width * 0.2;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }
       /// <summary>
       /// Routes the request through the shared dialog handler and then always consumes it.
       /// </summary>
       public void PerformAction(ActionRequestMessage actionReqMsg)
       {
           UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
           UIDialog.ConsumeAction(actionReqMsg);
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



       /// <summary>
       /// Messages ranked below _logFilter are dropped; the level defaults to Warning.
       /// </summary>
       protected void Log(string message, LogLevel level = LogLevel.Warning)
       {
          if (level < _logFilter) return;

          Logger logger = Logger.GetInstance();
          logger.Log(new LogMessage(_logSource, message, level));
       }

       private UIDialogHelper _helper;
       private UIDialogManager _manager;

       private UIDFocusManager _focusMgr = new UIDFocusManager();

       /// <summary>
       /// Each option's Tag is set only when a matching mode is found; otherwise it stays unset and
       /// the option stays disabled.
       /// </summary>
       private UIDEOptionButton _opt720p = new UIDEOptionButton();
       private UIDEOptionButton _opt1080i = new UIDEOptionButton();
       private UIDEOptionButton _opt1080p = new UIDEOptionButton();
       private UIDEOptionButton _opt2160i = new UIDEOptionButton();
       private UIDEOptionButton _opt2160p = new UIDEOptionButton();
       private UIDEButton _btnApply = new UIDEButton();

       private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Setup/LookFeel/Resolution");
       public LogLevel _logFilter = LogLevel.Trace;
      
      public UIDSetupMachineVideoResolution(UIDialogManager manager)
      {
         this.InitializeComponent();

         // Create the dialog helper
         _helper = new UIDialogHelper(this);

         // Parameter Validation
         if (manager == null) throw new ArgumentNullException("manager");
         this.Manager = manager;

         // Get the available resolutions
         var displayModes = DisplaySettings.ListDisplayModes();
         // Each candidate mode is compared to this one with Equals to decide which option starts
         // checked.
         var currentMode = DisplaySettings.GetDisplayMode();


         // Create a 720p
         _opt720p.Name = "opt720p";
         // The option goes in column 1, row 3 of the host grid. Its south and next peers are 1080i
         // and its previous peer is Apply, so stepping back from the first option wraps to the
         // last control.
         ConfigureButton(_opt720p, 1, 3, "720p");
         ConfigurePeers(_opt720p, null, _opt1080i, null, null, _btnApply, _opt1080i);
         ConfigureFocus(_opt720p, "1280 X 720 @ 60 Hz");
         // Every option names all four others as group members, so the grouping is the same from
         // whichever option changes.
         _opt720p.GroupMembers.Add(_opt1080i);
         _opt720p.GroupMembers.Add(_opt1080p);
         _opt720p.GroupMembers.Add(_opt2160i);
         _opt720p.GroupMembers.Add(_opt2160p);
         // Every option's handler recomputes Apply's enabled state from all five options, not just
         // the sender.
         _opt720p.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
         {
            _btnApply.FocusHelper.Enabled = _opt720p.Checked || _opt1080i.Checked || _opt1080p.Checked || _opt2160i.Checked || _opt2160p.Checked;
         };

         // With several matching modes, the last one stays in Tag, and any match equal to the
         // current mode checks the option. A 60 Hz mode passes the 59 to 61 window, while a 62 Hz
         // mode is skipped.
         _opt720p.FocusHelper.Enabled = false;
         foreach (DeviceMode displayMode in displayModes)
         {
            if (displayMode.PelsWidth != 1280) continue;
            if (displayMode.PelsHeight != 720) continue;
            if (displayMode.BitsPerPel != 32) continue;
            if (displayMode.DisplayFrequency < 59) continue;
            if (displayMode.DisplayFrequency > 61) continue;
            if (displayMode.DisplayFixedOutput != DisplayFixedOutput.Default) continue;

            _opt720p.Tag = displayMode;
            _opt720p.FocusHelper.Enabled = true;
            if (displayMode.Equals(currentMode)) _opt720p.SetChecked(true);
         }

         // Create a 1080i
         _opt1080i.Name = "opt1080i";
         ConfigureButton(_opt1080i, 1, 5, "1080i");
         ConfigurePeers(_opt1080i, _opt720p, _opt1080p, null, null, _opt720p, _opt1080p);
         ConfigureFocus(_opt1080i, "1920 X 1080 @ 30 Hz");
         _opt1080i.GroupMembers.Add(_opt720p);
         _opt1080i.GroupMembers.Add(_opt1080p);
         _opt1080i.GroupMembers.Add(_opt2160i);
         _opt1080i.GroupMembers.Add(_opt2160p);
         _opt1080i.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
         {
            _btnApply.FocusHelper.Enabled = _opt720p.Checked || _opt1080i.Checked || _opt1080p.Checked || _opt2160i.Checked || _opt2160p.Checked;
         };

         // Same filter at 1920 by 1080 with a 29 to 31 Hz window, so a 30 Hz mode lands here and a
         // 60 Hz mode of the same size goes to 1080p.
         _opt1080i.FocusHelper.Enabled = false;
         foreach (DeviceMode displayMode in displayModes)
         {
            if (displayMode.PelsWidth != 1920) continue;
            if (displayMode.PelsHeight != 1080) continue;
            if (displayMode.BitsPerPel != 32) continue;
            if (displayMode.DisplayFrequency < 29) continue;
            if (displayMode.DisplayFrequency > 31) continue;
            if (displayMode.DisplayFixedOutput != DisplayFixedOutput.Default) continue;

            _opt1080i.Tag = displayMode;
            _opt1080i.FocusHelper.Enabled = true;
            if (displayMode.Equals(currentMode)) _opt1080i.SetChecked(true);
         }

         // Create a 1080p
         _opt1080p.Name = "opt1080p";
         ConfigureButton(_opt1080p, 1, 7, "1080p");
         ConfigurePeers(_opt1080p, _opt1080i, _opt2160i, null, null, _opt1080i, _opt2160i);
         ConfigureFocus(_opt1080p, "1920 X 1080 @ 60 Hz");
         _opt1080p.GroupMembers.Add(_opt720p);
         _opt1080p.GroupMembers.Add(_opt1080i);
         _opt1080p.GroupMembers.Add(_opt2160i);
         _opt1080p.GroupMembers.Add(_opt2160p);
         _opt1080p.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
         {
            _btnApply.FocusHelper.Enabled = _opt720p.Checked || _opt1080i.Checked || _opt1080p.Checked || _opt2160i.Checked || _opt2160p.Checked;
         };

         // The 59 to 61 Hz window keeps this option apart from 1080i, which takes the 30 Hz modes
         // of the same size.
         _opt1080p.FocusHelper.Enabled = false;
         foreach (DeviceMode displayMode in displayModes)
         {
            if (displayMode.PelsWidth != 1920) continue;
            if (displayMode.PelsHeight != 1080) continue;
            if (displayMode.BitsPerPel != 32) continue;
            if (displayMode.DisplayFrequency < 59) continue;
            if (displayMode.DisplayFrequency > 61) continue;
            if (displayMode.DisplayFixedOutput != DisplayFixedOutput.Default) continue;

            _opt1080p.Tag = displayMode;
            _opt1080p.FocusHelper.Enabled = true;
            if (displayMode.Equals(currentMode)) _opt1080p.SetChecked(true);
         }

         // Create a 2160i
         _opt2160i.Name = "opt2160i";
         ConfigureButton(_opt2160i, 1, 9, "2160i");
         ConfigurePeers(_opt2160i, _opt1080p, _opt2160p, null, null, _opt1080p, _opt2160p);
         ConfigureFocus(_opt2160i, "3840 X 2160 @ 30 Hz");
         _opt2160i.GroupMembers.Add(_opt720p);
         _opt2160i.GroupMembers.Add(_opt1080i);
         _opt2160i.GroupMembers.Add(_opt1080p);
         _opt2160i.GroupMembers.Add(_opt2160p);
         _opt2160i.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
         {
            _btnApply.FocusHelper.Enabled = _opt720p.Checked || _opt1080i.Checked || _opt1080p.Checked || _opt2160i.Checked || _opt2160p.Checked;
         };

         // Takes 3840 by 2160 modes between 29 and 31 Hz; 2160p below takes those between 59 and
         // 61 Hz.
         _opt2160i.FocusHelper.Enabled = false;
         foreach (DeviceMode displayMode in displayModes)
         {
            if (displayMode.PelsWidth != 3840) continue;
            if (displayMode.PelsHeight != 2160) continue;
            if (displayMode.BitsPerPel != 32) continue;
            if (displayMode.DisplayFrequency < 29) continue;
            if (displayMode.DisplayFrequency > 31) continue;
            if (displayMode.DisplayFixedOutput != DisplayFixedOutput.Default) continue;

            _opt2160i.Tag = displayMode;
            _opt2160i.FocusHelper.Enabled = true;
            if (displayMode.Equals(currentMode)) _opt2160i.SetChecked(true);
         }

         // Create a 2160p
         _opt2160p.Name = "opt2160p";
         ConfigureButton(_opt2160p, 1, 11, "2160p");
         // Apply is both the south and next peer here, closing the vertical chain.
         ConfigurePeers(_opt2160p, _opt2160i, _btnApply, null, null, _opt2160i, _btnApply);
         ConfigureFocus(_opt2160p, "3840 X 2160 @ 60 Hz");
         _opt2160p.GroupMembers.Add(_opt720p);
         _opt2160p.GroupMembers.Add(_opt1080i);
         _opt2160p.GroupMembers.Add(_opt1080p);
         _opt2160p.GroupMembers.Add(_opt2160i);
         _opt2160p.OnStateChange += delegate(UIDEOptionButton sender, bool isChecked)
         {
            _btnApply.FocusHelper.Enabled = _opt720p.Checked || _opt1080i.Checked || _opt1080p.Checked || _opt2160i.Checked || _opt2160p.Checked;
         };

         _opt2160p.FocusHelper.Enabled = false;
         foreach (DeviceMode displayMode in displayModes)
         {
            if (displayMode.PelsWidth != 3840) continue;
            if (displayMode.PelsHeight != 2160) continue;
            if (displayMode.BitsPerPel != 32) continue;
            if (displayMode.DisplayFrequency < 59) continue;
            if (displayMode.DisplayFrequency > 61) continue;
            if (displayMode.DisplayFixedOutput != DisplayFixedOutput.Default) continue;

            _opt2160p.Tag = displayMode;
            _opt2160p.FocusHelper.Enabled = true;
            if (displayMode.Equals(currentMode)) _opt2160p.SetChecked(true);
         }

         // Create the Apply button
         _btnApply.Name = "btnApply";

         // Apply uses the image overload with separate enabled and disabled icons and sits in row
         // 13 below the options. Its next peer wraps to 720p.
         ConfigureButton(_btnApply, 1, 13, "Apply", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
         ConfigurePeers(_btnApply, _opt2160p, null, null, null, _opt2160p, _opt720p);
         ConfigureFocus(_btnApply, "Apply new resolution");

         _btnApply.OnClick += delegate
         {
            // Attempt to set the resolution (CDS_UPDATEREGISTRY | CDS_GLOBAL | CDS_RESET)
            string text = "";
            // When no option is checked, result keeps this initial value and text stays empty.
            // Each checked option overwrites both, so if more than one were checked, the later
            // block would win.
            DisplaySettingResult result = (DisplaySettingResult)(-1);
            if (_opt720p.Checked)
            {
               result = DisplaySettings.SetDisplayMode((DeviceMode)_opt720p.Tag, 0x40000009);
               text = "720p";
            }
            if (_opt1080i.Checked)
            {
               result = DisplaySettings.SetDisplayMode((DeviceMode)_opt1080i.Tag, 0x40000009);
               text = "1080i";
            }
            if (_opt1080p.Checked)
            {
               result = DisplaySettings.SetDisplayMode((DeviceMode)_opt1080p.Tag, 0x40000009);
               text = "1080p";
            }
            if (_opt2160i.Checked)
            {
               result = DisplaySettings.SetDisplayMode((DeviceMode)_opt2160i.Tag, 0x40000009);
               text = "2160i";
            }
            if (_opt2160p.Checked)
            {
               result = DisplaySettings.SetDisplayMode((DeviceMode)_opt2160p.Tag, 0x40000009);
               text = "2160p";
            }

            // Interpret the Result
            switch (result)
            {
               // Success closes as accepted with the chosen label. RESTART shows a warning and
               // still closes as accepted, but with "Unknown". Any other value shows the helper's
               // error text and closes as cancelled.
               case DisplaySettingResult.Success:
                  this.Helper.Close(true, text);
                  break;
               case DisplaySettingResult.RESTART:
                  Manager.Core.OverlayManager.Show_Warning("Restart Required");
                  this.Helper.Close(true, "Unknown");
                  break;
               default:
                  Manager.Core.OverlayManager.Show_Warning("Resolution NOT set", DisplaySettingResultHelper.ErrorMessage(result));
                  this.Helper.Close(false, null);
                  break;
            }
         };
         // Applies the handlers' rule once, after every option has been configured and possibly
         // checked.
         _btnApply.FocusHelper.Enabled = _opt720p.Checked || _opt1080i.Checked || _opt1080p.Checked || _opt2160i.Checked || _opt2160p.Checked;

         // Set the initial focus, if any
         // we'll start with whatever resolution is currently selected
         if (_opt720p.Checked) FocusMgr.Set(_opt720p);
         if (_opt1080i.Checked) FocusMgr.Set(_opt1080i);
         if (_opt1080p.Checked) FocusMgr.Set(_opt1080p);
         if (_opt2160i.Checked) FocusMgr.Set(_opt2160i);
         if (_opt2160p.Checked) FocusMgr.Set(_opt2160p);
         // If no option is checked, focus goes to Apply, then to the options from 2160p up to
         // 720p. Each of these is tried only while Focused is still null. Among the checked
         // options above, a later Set replaces an earlier one.
         if (FocusMgr.Focused == null) FocusMgr.Set(_btnApply);
         if (FocusMgr.Focused == null) FocusMgr.Set(_opt2160p);
         if (FocusMgr.Focused == null) FocusMgr.Set(_opt2160i);
         if (FocusMgr.Focused == null) FocusMgr.Set(_opt1080p);
         if (FocusMgr.Focused == null) FocusMgr.Set(_opt1080i);
         if (FocusMgr.Focused == null) FocusMgr.Set(_opt720p);

         this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
      }
      /// <summary>
      /// Places the option in the host grid and registers its name in this control's name scope. It
      /// also adds the option to the focus manager; a null button is ignored.
      /// </summary>
      private void ConfigureButton(UIDEOptionButton button, int column, int row, string label)
      {
         if (button == null) return;

         button.Configure(column, row, label);
         button.RegisterName(button.Name, this);
         Host.Children.Add(button);
         FocusMgr.Add(button);
      }
       /// <summary>
       /// Same steps for a plain button, switched to image mode with its enabled and disabled
       /// icons.
       /// </summary>
       private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
       {
          if (button == null) return;

          button.Mode = UIDEButton.ButtonMode.Image;
          button.Configure(column, row, label, enabledUri, disabledUri, null);
          button.RegisterName(button.Name, this);
          Host.Children.Add(button);
          FocusMgr.Add(button);
       }
       /// <summary>
       /// Arguments are passed on in the order north, south, east, west, previous, next.
       /// </summary>
       private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
       {
          if (button == null) return;

          button.FocusHelper.SetPeers(north, south, east, west, prev, next);
       }
       /// <summary>
       /// Each call's delegate keeps its own message, which is written to the description text
       /// whenever that element gains focus.
       /// </summary>
       private void ConfigureFocus(IUIDEFocusable focusable, string message)
       {
          if (focusable == null) return;

          focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
          {
             _txtbDescription.Text = message;
          };
       }

   }
}
