/*
 * Lets the user adjust the video underscan inset, the margin applied to the video panel, by moving
 * its top-left and bottom-right corners one step at a time or resetting it to zero. The
 * constructor builds nine buttons in code. Each is placed on the Host grid, linked to its
 * directional and prev/next focus peers, and wired so that gaining focus updates the description
 * text and a click shifts the config inset. While the dialog is open the main window turns gray
 * and the panel is shown, and the helper's close event restores both. Layout and input requests
 * arrive through PerformLayout and PerformAction.
 */
using Alvotor.Logging;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UISystem;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    #region Underscan
    public partial class UIDSetupVideoUnderscan : UserControl, IUIDialog, IActionPerformer
    {
        #region Nested Types
        // Nothing
        #endregion

        #region Fields & Properties
        private UIDialogHelper _helper;
        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public void PerformLayout(double height, double width)
        {
            // double.Equals treats NaN as equal to NaN, so these checks catch an unmeasured size,
            // which a == comparison would not.
            if (height.Equals(double.NaN)) return;
            if (width.Equals(double.NaN)) return;
            if (height <= 50) return;
            if (width <= 50) return;

            // The dialog is kept square at 60% of the given height; for example, height 800 gives
            // a 480x480 dialog with corner radius 20 and border thickness 8.
            this.Height = height * 0.6;
            this.Width = (Height);

            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new System.Windows.Thickness(height / 100);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The request is handed to the shared dialog handling together with this dialog's
            // helper and focus manager, and only then passed to ConsumeAction.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        private UIDialogManager _manager;
        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        private UIDEButton _btnTopLeft_Up = new UIDEButton();
        private UIDEButton _btnTopLeft_Down = new UIDEButton();
        private UIDEButton _btnTopLeft_Left = new UIDEButton();
        private UIDEButton _btnTopLeft_Right = new UIDEButton();

        private UIDEButton _btnBottomRight_Up = new UIDEButton();
        private UIDEButton _btnBottomRight_Down = new UIDEButton();
        private UIDEButton _btnBottomRight_Left = new UIDEButton();
        private UIDEButton _btnBottomRight_Right = new UIDEButton();

        private UIDEButton _btnReset = new UIDEButton();
        #endregion

        #region Logging
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/LookFeel/Overscan");
        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        /// <summary>
        /// Messages below this level are dropped by Log, so with the default Warning filter,
        /// lower-level calls produce nothing.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Warning;
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        protected void Log(string message, LogLevel level = LogLevel.DEFAULT)
        {
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        #region Methods - Constructors
        public UIDSetupVideoUnderscan(UIDialogManager manager, Panel videoUnderscan)
        {
            InitializeComponent();
            // The helper is created before the argument checks, so it already exists when a null
            // argument throws.
            _helper = new UIDialogHelper(this);

            if (manager == null)
            { throw new ArgumentNullException("manager"); }
            Manager = manager;

            if (videoUnderscan == null)
            { throw new ArgumentNullException("videoUnderscan"); }

            // The stored inset is applied to the panel as its margin as soon as the dialog is
            // built, so the current setting is visible right away.
            videoUnderscan.Margin = Manager.Core.Config.VideoUnderscanInset;

            var mainWindow = Application.Current.MainWindow;
            // With no main window, the panel's visibility and the background are left untouched
            // and no close handler is attached.
            if (mainWindow != null)
            {
                videoUnderscan.Visibility = Visibility.Visible;
                mainWindow.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                // The lambda captures the window and the panel, so closing the dialog always
                // returns them to a black background and a hidden panel.
                Helper.OnClosed += 
                    (IUIDialog sender, bool success, object data) =>
                    {
                        mainWindow.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                        videoUnderscan.Visibility = Visibility.Hidden;
                    };
            }



            #region Top Up
            _btnTopLeft_Up.Name = "btnTopLeft_Up";
            // The top-left arrows form a diamond on the grid: up at column 2 row 5, left and right
            // at columns 1 and 3 of row 6, and down at column 2 row 7.
            ConfigureButton(_btnTopLeft_Up, 2, 5, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE));
            // Peers are passed in the order north, south, east, west, prev, next, with null where
            // a button has no neighbour. The prev/next links form one cycle through all nine
            // buttons, running top-left, then bottom-right, then Reset and back to this button.
            ConfigurePeers(_btnTopLeft_Up, null, _btnTopLeft_Left, _btnTopLeft_Right, _btnTopLeft_Left, _btnReset, _btnTopLeft_Down);
            ConfigureFocus(_btnTopLeft_Up, "Move \"Top Left\" corner up.");
            _btnTopLeft_Up.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetTop(-1);
            #endregion

            #region Top Down
            _btnTopLeft_Down.Name = "btnTopLeft_Down";
            ConfigureButton(_btnTopLeft_Down, 2, 7, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE));
            ConfigurePeers(_btnTopLeft_Down, _btnTopLeft_Left, _btnReset, _btnTopLeft_Right, _btnTopLeft_Left, _btnTopLeft_Up, _btnTopLeft_Left);
            ConfigureFocus(_btnTopLeft_Down, "Move \"Top Left\" corner down.");
            _btnTopLeft_Down.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetTop(1);
            #endregion

            #region Top Left
            _btnTopLeft_Left.Name = "btnTopLeft_Left";
            ConfigureButton(_btnTopLeft_Left, 1, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE));
            ConfigurePeers(_btnTopLeft_Left, _btnTopLeft_Up, _btnTopLeft_Down, _btnTopLeft_Up, null, _btnTopLeft_Down, _btnTopLeft_Right);
            ConfigureFocus(_btnTopLeft_Left, "Move \"Top Left\" corner left.");
            _btnTopLeft_Left.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetLeft(-1);
            #endregion

            #region Top Right
            _btnTopLeft_Right.Name = "btnTopLeft_Right";
            ConfigureButton(_btnTopLeft_Right, 3, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE));
            // East from this button crosses to the bottom-right cluster, and that cluster's left
            // button points west back here, so arrow navigation can move between the two diamonds.
            ConfigurePeers(_btnTopLeft_Right, _btnTopLeft_Up, _btnTopLeft_Down, _btnBottomRight_Left, _btnTopLeft_Up, _btnTopLeft_Left, _btnBottomRight_Up);
            ConfigureFocus(_btnTopLeft_Right, "Move \"Top Left\" corner right.");
            _btnTopLeft_Right.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetLeft(1);
            FocusMgr.Add(_btnTopLeft_Right);
            #endregion

            #region Bottom Up
            _btnBottomRight_Up.Name = "btnBottomRight_Up";
            // The bottom-right diamond sits at columns 5 to 7 and rows 5 to 7, centred on column 6
            // row 6.
            ConfigureButton(_btnBottomRight_Up, 6, 5, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE));
            ConfigurePeers(_btnBottomRight_Up, null, _btnBottomRight_Left, _btnBottomRight_Right, _btnBottomRight_Left, _btnTopLeft_Right, _btnBottomRight_Down);
            ConfigureFocus(_btnBottomRight_Up, "Move \"Bottom Right\" corner up.");
            _btnBottomRight_Up.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetBottom(1);
            #endregion

            #region Bottom Down
            _btnBottomRight_Down.Name = "btnBottomRight_Down";
            ConfigureButton(_btnBottomRight_Down, 6, 7, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE));
            ConfigurePeers(_btnBottomRight_Down, _btnBottomRight_Left, _btnReset, _btnBottomRight_Right, _btnBottomRight_Left, _btnBottomRight_Up, _btnBottomRight_Left);
            ConfigureFocus(_btnBottomRight_Down, "Move \"Bottom Right\" corner down.");
            _btnBottomRight_Down.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetBottom(-1);
            #endregion

            #region Bottom Left
            _btnBottomRight_Left.Name = "btnBottomRight_Left";
            ConfigureButton(_btnBottomRight_Left, 5, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE));
            ConfigurePeers(_btnBottomRight_Left, _btnBottomRight_Up, _btnBottomRight_Down, _btnBottomRight_Up, _btnTopLeft_Right, _btnBottomRight_Down, _btnBottomRight_Right);
            ConfigureFocus(_btnBottomRight_Left, "Move \"Bottom Right\" corner left.");
            _btnBottomRight_Left.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetRight(1);
            #endregion

            #region Bottom Right
            _btnBottomRight_Right.Name = "btnBottomRight_Right";
            ConfigureButton( _btnBottomRight_Right, 7, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE));
            ConfigurePeers(_btnBottomRight_Right, _btnBottomRight_Up, _btnBottomRight_Down, null, _btnBottomRight_Up, _btnBottomRight_Left, _btnReset);
            ConfigureFocus(_btnBottomRight_Right, "Move \"Bottom Right\" corner right.");
            _btnBottomRight_Right.OnClick +=
                () => Manager.Core.Config.ShiftVideoUnderscanInsetRight(-1);
            #endregion

            #region Reset
            _btnReset.Name = "btnReset";
            // Reset gets no icon, and the mode set inside ConfigureButton is overridden below with
            // LabelSouth once the button has been configured.
            ConfigureButton(_btnReset, 2, 9, "Reset to default (no underscan)");
            ConfigurePeers(_btnReset, _btnBottomRight_Down, null, null, null, _btnBottomRight_Right, _btnTopLeft_Up);
            ConfigureFocus(_btnReset, "Reset the underscan setting to \"nothing\"");
            // Spanning five columns from column 2 stretches Reset across columns 2 to 6, beneath
            // both diamonds.
            _btnReset.SetValue(Grid.ColumnSpanProperty, 5);
            _btnReset.Mode = UIDEButton.ButtonMode.LabelSouth;
            _btnReset.OnClick +=
                () => Manager.Core.Config.VideoUnderscanInset = default(Thickness);
            #endregion

            // Initial focus goes to the top-left up arrow, which is also where the prev/next cycle
            // wraps to after Reset.
            FocusMgr.Set(_btnTopLeft_Up);
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        #endregion

        #region Methods - Public
        // Nothing
        #endregion

        #region Methods - Private
        private void ConfigureButton
        (
              UIDEButton button, int column, int row,
              string label, Uri enabledUri = null, Uri disabledUri = null
        )
        {
            // A null button is skipped silently rather than raising an error.
            if (button == null) return;            
            // Every button starts in image-with-label mode here; callers that want another mode
            // must set it after this call.
            button.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            // The button is added to Host, whose children are placed by the column and row given
            // to Configure, and is then registered with the focus manager.
            this.Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        private void ConfigurePeers
        (
            IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west,
            IUIDEFocusable prev, IUIDEFocusable next
        )
        {
            if (button == null) return;
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null) return;
            // The message is captured per button, so each focus change overwrites the description
            // with the newly focused button's text.
            focusable.FocusHelper.OnFocusGained +=
                (IUIDEFocusable sender) =>
                {
                    _txtbDescription.Text = message;
                };
        }
        #endregion

        #region Methods - Event Handlers
        private void Host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The instruction font follows a quarter of the new host height; for example, a
            // 400-unit-high host passes 100 to CalculateFontSize.
            _txtbInstructions.FontSize = UITools.CalculateFontSize((e.NewSize.Height / 4), 5);
        }
        #endregion
    }
    #endregion
}
