/*
 * Lets the user switch the player's automatic volume on or off and step its audio pre-gain,
 * writing both values straight into the shared configuration. The constructor builds one checkbox
 * and two arrow buttons, links their focus neighbours and description texts, and subscribes to the
 * configuration's PropertyChanged event. After construction, the gain text and the buttons'
 * enabled state are refreshed by Config_PropertyChanged, not by the click handlers. Gain moves in
 * steps of 0.1, and each direction clamps at its own bound: -3.0 when decreasing, 10.0 when
 * increasing. Input from the remote or keyboard arrives through PerformAction, which runs the
 * shared dialog handling first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using Alvotor.Logging;

using EltaTo.AMS.Landarex.UIDialogSystem;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    /// <summary>
    /// Interaction logic for UIDSetup_Video_MPC_Audio. A configuration dialog for the audio
    /// engine of MediaPlayer Classic.
    /// </summary>
    public partial class UIDSetupVideoMPCAudio: UserControl, IUIDialog
    {
        #region Public members
        #region IUIDialog
        public UIDialogHelper Helper
        {
            get { return _helper; }
        }
        
        /// <see cref="UIDialog.PerformLayout"/>
        public void PerformLayout(double height, double width)
        {
            // Double.Equals is used because NaN == NaN is false. Layout is skipped until a real
            // size arrives, and sizes of 50 or less are ignored.
            if (height.Equals(Double.NaN)) return;
            if (width.Equals(Double.NaN)) return;
            if (height <= 50) return;
            if (width <= 50) return;
            
            // The dialog takes 35% of the given area in each direction, for example 800 by 1200
            // gives 280 by 420.
            Height = height * 0.35;
            Width = width * 0.35;
            
            // Corner radius and border thickness scale with the full height: a height of 800 gives
            // a radius of 20 and a thickness of 8.
            _border.CornerRadius = new System.Windows.CornerRadius(height / 40d);
            _border.BorderThickness = new System.Windows.Thickness(height / 100d);
            
            // The focus manager receives the full area, not the reduced dialog size.
            _focusMgr.PerformLayout(height, width);
        }

        /// <see cref="UIDialog.PerformAction"/>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The shared handler gets the message first. The gain buttons only react if it left
            // the message unhandled and the key is going down.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            
            // Only two pairings count: scroll left while the decrease button is focused, and
            // scroll right while the increase button is focused. Any other action falls through to
            // ConsumeAction untouched.
            if (!actionReqMsg.Handled && actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                // Handle Gain
                if(
                    (FocusMgr.Focused == _btnAudioGain_Decrease) &&
                    (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left)
                )
                {
                    DecreaseAudioGain();
                    actionReqMsg.Handled = true;
                }

                if(
                    (FocusMgr.Focused == _btnAudioGain_Increase) &&
                    (actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right)
                )
                {
                    IncreaseAudioGain();
                    actionReqMsg.Handled = true;
                }
            }
            
            // This runs whether or not the message was handled above.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        /// <see cref="UIDialog.Manager"/>
        public UIDialogManager Manager
        {
            get
            {
                return _manager;
            }
            
            private set
            {
                _manager = value;
            }
        }
        
        /// <see cref="UIDialog.FocusMgr"/>
        public UIDFocusManager FocusMgr
        {
            get
            {
                return _focusMgr;
            }
        }

        /// <see cref="UIDialog.LogSource"/>
        public LogMessageSource LogSource
        {
            get
            {
                return _logSource;
            }

            set
            {
                _logSource = value;
            }
        }
        
        /// <see cref="UIDialog.Log"/>
        public LogLevel LogFilter
        {
            get
            {
                return _logFilter;
            }
            
            set
            {
                _logFilter = value;
            }
        }

        /// <summary>
        /// Writes a message to the log if its level passes the filter.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Debug)
        {
            // Levels compare by their integer values, so a message is written only when its level
            // is at or above _logFilter.
            if ((int)level < (int)_logFilter) return;
            Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
        }
        #endregion

        /// <summary>
        /// This is the filter that Log checks; the LogFilter property reads and writes this same
        /// field.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;
        
        /// <summary>
        /// Creates a new instance of the <see cref="UIDSetupVideoMPCAudio"/> dialog.
        /// </summary>
        /// <param name="manager">The manager of the dialog</param>
        public UIDSetupVideoMPCAudio(UIDialogManager manager)
        {
            InitializeComponent();            
            _helper = new UIDialogHelper(this);
            // The null check runs after InitializeComponent, so a null manager still throws, but
            // only once the XAML parts exist.
            if(manager == null) throw new ArgumentNullException("manager");
            // Manager must be set before the configuration is read below, because every config
            // access goes through Manager.Core.
            Manager = manager;
            
            // Register to config changes
            Manager.Core.Config.PropertyChanged += Config_PropertyChanged;
            
            // Automatic audio volume. Directly changes the configuration.
            bool setup = true;
            _cbxAudioAutoVolume.Name = "cbxAudioAutoVolume";
            // The element's Name must be set before this call, because ConfigureButton and
            // ConfigureCheckBox register that name in the namescope. A duplicate name in the same
            // scope makes WPF throw.
            ConfigureCheckBox(_cbxAudioAutoVolume, 3, 3, "Automatic");
            // The peer order is north, south, east, west, previous, next. Here, moving south or
            // next goes to the decrease button, and previous goes to the increase button.
            ConfigurePeers(_cbxAudioAutoVolume, null, _btnAudioGain_Decrease, null, null, _btnAudioGain_Increase, _btnAudioGain_Decrease);
            ConfigureFocus(_cbxAudioAutoVolume, "Auto-adjust volume");
            Host.Children.Add(_cbxAudioAutoVolume);
            
            _cbxAudioAutoVolume.OnStateChange += (UIDECheckBox sender, bool isChecked) =>
            {
                // The setup flag stops the SetChecked call below from writing the stored value
                // back into the configuration during construction. It is cleared at the end of the
                // constructor, so later toggles do change the config.
                if(setup) return;
                Manager.Core.Config.VideoEngine_MPC_Audio_AutoVolume = isChecked;
            };
            
            // Audio volume. Directly changes the configuration.
            _cbxAudioAutoVolume.SetChecked(Manager.Core.Config.VideoEngine_MPC_Audio_AutoVolume);
            
            // PreGain slider
            _btnAudioGain_Decrease.Name = "btnAudioGain_Decrease";
            _btnAudioGain_Decrease.Mode = UIDEButton.ButtonMode.Image;
            // The label is empty because in image mode the button shows only the enabled or
            // disabled arrow icon.
            ConfigureButton(_btnAudioGain_Decrease, 0, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED));
            ConfigurePeers(_btnAudioGain_Decrease, _cbxAudioAutoVolume, null, _btnAudioGain_Increase, null, _cbxAudioAutoVolume, _btnAudioGain_Increase);
            ConfigureFocus(_btnAudioGain_Decrease, "Decrease audio gain (-3 - 10)");
            _gridAudioGain.Children.Add(_btnAudioGain_Decrease);
            _btnAudioGain_Decrease.OnClick += () =>
            {
                DecreaseAudioGain();
            };
            
            // Arrow buttons cannot take focus while automatic volume is on. Config_PropertyChanged
            // keeps this in step when the flag changes later.
            _btnAudioGain_Decrease.FocusHelper.Enabled = !Manager.Core.Config.VideoEngine_MPC_Audio_AutoVolume;
            
            _btnAudioGain_Increase.Name = "btnAudioGain_Increase";
            _btnAudioGain_Increase.Mode = UIDEButton.ButtonMode.Image;
            ConfigureButton(_btnAudioGain_Increase, 2, 0, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED));
            ConfigurePeers(_btnAudioGain_Increase, _cbxAudioAutoVolume, null, null, _btnAudioGain_Decrease, _btnAudioGain_Decrease, _cbxAudioAutoVolume);
            ConfigureFocus(_btnAudioGain_Increase, "Increase audio gain (-3 - 10)");
            _gridAudioGain.Children.Add(_btnAudioGain_Increase);
            _btnAudioGain_Increase.OnClick += () =>
            {
                IncreaseAudioGain();
            };
            
            _btnAudioGain_Increase.FocusHelper.Enabled = !Manager.Core.Config.VideoEngine_MPC_Audio_AutoVolume;

            // Script
            FocusMgr.Set(_cbxAudioAutoVolume);
            // The initial gain text is set once here. After this, updates come only from
            // Config_PropertyChanged.
            DisplayAudioGain(Manager.Core.Config.VideoEngine_MPC_Audio_Gain);

            setup = false;

            // The skin background for dialogs is applied to the border after all the controls are
            // built.
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        #endregion
        
        #region Private members
        private UIDialogHelper _helper;
        private UIDialogManager _manager;
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private UIDECheckBox _cbxAudioAutoVolume = new UIDECheckBox();
        private UIDEButton _btnAudioGain_Decrease = new UIDEButton();
        private UIDEButton _btnAudioGain_Increase = new UIDEButton();
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Video/MPC/Audio");

        #region Helpers
        /// <summary>
        /// A null button is ignored. A button that is configured is also added to the focus
        /// manager, which lets PerformAction compare against FocusMgr.Focused.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if(button == null) return;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }
        
        private void ConfigureCheckBox(UIDECheckBox checkBox, int column, int row, string label)
        {
            if(checkBox == null) return;
            checkBox.Configure(column, row, label);
            checkBox.RegisterName(checkBox.Name, this);
            FocusMgr.Add(checkBox);
        }
        
        /// <summary>
        /// The peer arguments follow the same order as SetPeers. A null peer leaves that direction
        /// without a neighbour.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if(button == null) return;
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }
        
        /// <summary>
        /// Each focus gain replaces the shared description text with this element's message. The
        /// handler is never removed.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if(focusable == null) return;
            
            focusable.FocusHelper.OnFocusGained += (IUIDEFocusable sender) =>
            {
                _txtbDescription.Text = message;
            };
        }
        
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from senders that are not a Configuration, and events with no property name,
            // are ignored.
            Configuration config = sender as Configuration;
            if(config == null) return;
            
            if(e == null) return;
            if(string.IsNullOrEmpty(e.PropertyName)) return;

            // The gain text is refreshed when either the gain or the auto flag changes, because
            // DisplayAudioGain shows N/A while auto volume is on.
            if(
                e.PropertyName.Equals("VideoEngine_MPC_Audio_Gain", StringComparison.OrdinalIgnoreCase) ||
                e.PropertyName.Equals("VideoEngine_MPC_Audio_AutoVolume", StringComparison.OrdinalIgnoreCase)
            )
            {
                DisplayAudioGain(config.VideoEngine_MPC_Audio_Gain);
            }
            
            if(
                e.PropertyName.Equals("VideoEngine_MPC_Audio_AutoVolume", StringComparison.OrdinalIgnoreCase)
            )
            {
                // Both buttons follow the inverse of the auto flag, matching what the constructor
                // sets up.
                _btnAudioGain_Increase.FocusHelper.Enabled = !config.VideoEngine_MPC_Audio_AutoVolume;
                _btnAudioGain_Decrease.FocusHelper.Enabled = !config.VideoEngine_MPC_Audio_AutoVolume;
            }
        }
        #endregion
        
        #region Audio Gain
        private void DisplayAudioGain(float gain)
        {
            // The auto flag is read from the configuration, not from the parameter, so only the
            // gain value comes from the caller.
            if(Manager.Core.Config.VideoEngine_MPC_Audio_AutoVolume)
            {
                _txtbAudioGain.Foreground = new SolidColorBrush(Colors.Gray);
                _txtbAudioGain.Text = "N/A";
            }

            else
            {
                _txtbAudioGain.Foreground = new SolidColorBrush(Colors.White);
                double dgain = gain;                
                // One decimal place is shown, for example a gain of 3 becomes "3.0".
                _txtbAudioGain.Text = String.Format("{0:0.0}", dgain);
            }
        }
        
        private void DecreaseAudioGain()
        {
            // Scaling by 10 turns a step of one into 0.1. For example, 1.0 becomes 10, then 9, and
            // is stored as 0.9.
            float current = Manager.Core.Config.VideoEngine_MPC_Audio_Gain * 10;
            current--;
            
            // Only the lower bound is enforced here. At -3.0 the value goes -30, then -31, is
            // clamped back to -30, and is stored again as -3.0.
            if(current < -30)
            {
                current = -30;
            }

            // The new value is written to the configuration, and the text refresh is left to
            // Config_PropertyChanged.
            Manager.Core.Config.VideoEngine_MPC_Audio_Gain = current / 10;
        }
        
        private void IncreaseAudioGain()
        {
            // This mirrors DecreaseAudioGain. For example, 9.9 becomes 99, then 100, and is stored
            // as 10.0.
            float current = Manager.Core.Config.VideoEngine_MPC_Audio_Gain * 10;
            current++;
            
            // Only the upper bound is enforced here. At 10.0 the value goes 100, then 101, is
            // clamped back to 100, and stays 10.0.
            if(current > 100)
            {
                current = 100;
            }

            Manager.Core.Config.VideoEngine_MPC_Audio_Gain = current / 10;
        }
        #endregion
        #endregion
    }
}
