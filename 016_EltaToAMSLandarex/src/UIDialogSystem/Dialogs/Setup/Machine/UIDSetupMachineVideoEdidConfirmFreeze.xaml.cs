/*
 * Confirmation step shown before EDIDs are frozen. The dialog displays a fixed warning text and a
 * single Apply button that closes it with success. It does not freeze anything itself; the dialog
 * that opened it waits for OnClosed and acts only on the success flag. The warning's font size
 * follows the dialog height, which PerformLayout sets.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;

using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    public partial class UIDSetupMachineVideoEdidConfirmFreeze : UserControl, IUIDialog
    {
    #region Members

        private UIDialogHelper  _helper         = null;
        private UIDialogManager _manager        = null;

    #endregion

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        /// <summary>
        /// Takes 60% of the given height and 70% of the width. For example, 800 by 1200 gives 480
        /// by 840, a corner radius of 20 and a thickness of 8. NaN or any dimension of 50 or less
        /// returns before anything changes.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            // Prevent dialog from being deformed (I shouldn't have to do this but whatever)
            if (height.Equals(double.NaN)) 
                return;

            if (width.Equals(double.NaN)) 
                return;

            if (height <= 50) 
                return;

            if (width <= 50) 
                return;

            this.Height = height * 0.6;
            this.Width  = width  * 0.7;

            this._border.CornerRadius    = new CornerRadius(height/40.0);
            this._border.BorderThickness = new Thickness   (height/100.0);

            this._focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
	        UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        public UIDialogManager Manager
        {
            get { return _manager; }
            private set
            {
                _manager = value;
            }
        }

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public  UIDFocusManager FocusMgr   { get { return _focusMgr; } }

        private UIDEButton _btnApply  = new UIDEButton();
        
    #region Logging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Machine/Video/Edid/ConfirmFreeze");
        public  LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        /// <summary>
        /// Public field that backs LogFilter; messages below this level are dropped by Log.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;
        public LogLevel  LogFilter { get { return _logFilter; } set { _logFilter = value; } }
        
        /// <summary>
        /// Returns early for levels below _logFilter and otherwise hands the message to the Logger
        /// singleton under this dialog's source.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Normal)
        {
            if (level < _logFilter)
                return;
            
            Logger logger = Logger.GetInstance();
            
            logger.Log(new LogMessage(_logSource, message, level));
        }

    #endregion

        public UIDSetupMachineVideoEdidConfirmFreeze(UIDialogManager manager)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            // The exception is thrown only after the XAML and helper are already initialized.
            if (manager == null)
                throw new ArgumentNullException("manager");

            Manager = manager;

            _btnApply.Name = "btnApply";
            _btnApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            // Placed at column 2, row 7, with separate icons for the enabled and disabled states.
            ConfigureButton (_btnApply, 2, 7, "Apply", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            // Apply is the only focusable element, so it has no peer in any direction.
            ConfigurePeers  (_btnApply, null, null, null, null, null, null);
            ConfigureFocus  (_btnApply, "Freeze all display EDIDs");
            Host.Children.Add(_btnApply);
            _btnApply.OnClick += delegate
            {
                // Closing with success is the signal the caller uses to start the freeze.
                Helper.Close(true);
            };

            // Each sentence ends with a space, so they join into one paragraph without extra
            // separators.
            StringBuilder sb = new StringBuilder();
            sb.Append("If the video output is black when the display device(s) are turned on after this device, your display's EDID may not be detected properly. ");
            sb.Append("Freezing the EDIDs (while the display is correctly detected) may aleviate this problem. ");
            sb.Append("Consult the manual before using this feature. ");
            sb.Append("Use at your own risk. ");
            _txtbInstructions.Text = sb.ToString();

            // Apply starts focused, so confirming needs no navigation first.
            FocusMgr.Set(_btnApply);

            manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null)
                return;

            button.Configure(column, row, label, enabledUri, disabledUri, null);
            
            button.RegisterName(button.Name, this);

            FocusMgr.Add(button);
        }

        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null)
                return;

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// A null element is ignored; otherwise the message captured here is shown in the
        /// description area whenever the element gains focus.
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
        /// Scales the font from the dialog's Height rather than the text block's size. For example,
        /// a height of 480 gives a font size of about 26.7.
        /// </summary>
        private void _txtbInstructions_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _txtbInstructions.FontSize = this.Height / 18;
        }
    }
}
