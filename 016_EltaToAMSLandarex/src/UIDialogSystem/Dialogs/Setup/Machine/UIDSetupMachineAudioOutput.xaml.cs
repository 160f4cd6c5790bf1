/*
 * Shows the sound output devices as a three-row text list, with the current default device
 * selected, and makes the clicked device the system default. The constructor fills _options from a
 * short-lived SoundDeviceToolEx and binds the list to it. Moving through the list rewrites the
 * description text. A click opens the tool again to set the default and closes the dialog with
 * that device, or closes it as cancelled when no entry can be resolved. Input reaches the list
 * through PerformAction and the focus manager.
 */
using System;
using System.Collections.Generic;


using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.PelvaVia;

using Alvotor.Win32.Sound.Management;
using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachineAudioOutput : UserControl, IUIDialog, IActionPerformer
    {
       public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Skips layout for NaN sizes or sizes of 50 or less, then takes half the height and 60% of
        /// the width, and scales the border from the height. For example, height 800 and width 1000
        /// give a 400 by 600 dialog with corner radius 20 and thickness 8. The focus manager gets
        /// the full, unscaled size.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(double.NaN)) return;
            if (width.Equals(double.NaN)) return;

            if (height <= 50) return;
            if (width <= 50) return;

            this.Height = height * 0.5;
            this.Width = width * 0.6;

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }
       /// <summary>
       /// Passes the request to the shared dialog handler with this dialog's helper and focus
       /// manager, then always marks it consumed.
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
       /// Messages ranked below _logFilter are dropped before the logger is fetched; the level
       /// defaults to Warning.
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
       /// _options keeps devices in enumeration order and is the collection the list shows, so a
       /// list index picks the entry at that position.
       /// </summary>
       private ObservableCollection<SoundOutputDevice> _options = new ObservableCollection<SoundOutputDevice>();
       private UIDETextList<SoundOutputDevice> _list = new UIDETextList<SoundOutputDevice>();

       private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Dialog/Video/SeriesSort");
       public LogLevel _logFilter = LogLevel.Trace;
      
      public UIDSetupMachineAudioOutput(UIDialogManager manager)
      {
         // Construct the dialog's host
         {
            this.InitializeComponent();
            _helper = new UIDialogHelper(this);

            // Parameter Validation
            if (manager == null) throw new ArgumentNullException("manager");
            this.Manager = manager;

            // Get the list of output devices
            SoundOutputDevice currDevice = null;
            // The tool is opened only to enumerate; the finally block closes it even if Open or
            // the loop throws. If several devices report IsDefault, the last one becomes
            // currDevice.
            SoundDeviceToolEx tool = new SoundDeviceToolEx();
            try
            {
               tool.Open();
               foreach (SoundOutputDevice device in tool.Devices)
               {
                  _options.Add(device);
                  if (device.IsDefault) currDevice = device;
               }
            }
            finally
            {
               tool.Close();
            }

            // Create and configure the list
            _list.List = new UIListTextFrameworkElement<SoundOutputDevice>(_options);
            _list.RowCount = 3;
            _list.SetValue(Grid.ColumnProperty, 1);
            _list.SetValue(Grid.RowProperty, 5);
            // > The event handlers
            _list.OnClick += delegate
            {
               // If SetDefault throws, the finally block still closes the tool but Helper.Close is
               // never reached, so the dialog stays open.
               SoundOutputDevice device = SelectDevice();
               if (device == null)
               {
                  Helper.Close(false, null);
               }
               else
               {
                  tool = new SoundDeviceToolEx();
                  try
                  {
                     tool.Open();
                     tool.SetDefault(device);
                  }
                  finally
                  {
                     tool.Close();
                  }
                  Helper.Close(true, device);
               }
            };
            _list.OnIndexChanged += delegate(int index)
            {
               DisplayDescription();
            };
            // > Set it's current index, if required
            if (currDevice != null) _list.SelectedIndex = currDevice.ID;
         }

         // Add the list to the host
         Host.Children.Add(_list);
         // The list is the only element added to this focus manager, and it is focused at once.
         FocusMgr.Add(_list);
         FocusMgr.Set(_list);

         this.Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
      }
      /// <summary>
      /// Any exception from the lookup, such as an index of -1 or one past the end, is swallowed
      /// and gives null.
      /// </summary>
      private SoundOutputDevice SelectDevice()
      {
         SoundOutputDevice device = null;
         try { device = _options[_list.List.SelectedIndex]; }
         catch { }
         return device;
      }
      /// <summary>
      /// Runs on every index change and shows the device text with its ID, e.g. "Speakers (#2)", or
      /// the prompt when nothing is selected.
      /// </summary>
      private void DisplayDescription()
      {
         SoundOutputDevice device = SelectDevice();
         if (device != null)
         {
            txtbDescription.Text = device.ToString() + " (#" + device.ID.ToString() + ")";
         }
         else
         {
            txtbDescription.Text = "Select the desired connection for audio output";
         }
      }

   }
}
