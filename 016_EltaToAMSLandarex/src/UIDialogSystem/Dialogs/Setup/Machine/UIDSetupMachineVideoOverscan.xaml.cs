/*
 * Shows a dialog for adjusting the machine's video overscan inset with two four-arrow pads, one
 * for the top-left corner and one for the bottom-right, plus a reset button. The constructor
 * places each button in the Host grid, registers it with the shared focus manager, sets its
 * directional peers, and binds a focus message and a click handler that shifts the config's inset
 * by one step. While the dialog is open the main window's background is white, and it turns black
 * again when the helper reports the dialog closed. PerformLayout sizes the dialog as a square from
 * the available height, and PerformAction passes input to the shared UIDialog routines, which move
 * focus among the registered buttons.
 */
namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Machine
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Elements;
    using ClientTools.Resources;
    using ClientTools.Resources.Graphics.Icons;
    using EltaTo.AMS.PelvaVia;
    using UISystem;
    using Machine;
    using Control;
    using Alvotor.Logging;

    /// <summary>
    /// Interaction logic for UIDSetupMachineVideoOverscan.xaml
    /// </summary>
    public partial class UIDSetupMachineVideoOverscan : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// The helper owned by this instance.
        /// </summary>
        private UIDialogHelper _helper;

        /// <summary>
        /// The manager owned by this instance.
        /// </summary>
        private UIDialogManager _manager;

        /// <summary>
        /// ConfigureButton adds every button to this manager, which then handles focus navigation,
        /// the starting focus and layout.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        /// <summary>
        /// The top-left pad changes the top and left insets and sits as a cross centred on column
        /// 2, row 6.
        /// </summary>
        private UIDEButton _btnTopLeft_Up = new UIDEButton();
        private UIDEButton _btnTopLeft_Down = new UIDEButton();
        private UIDEButton _btnTopLeft_Left = new UIDEButton();
        private UIDEButton _btnTopLeft_Right = new UIDEButton();

        /// <summary>
        /// The bottom-right pad changes the bottom and right insets and sits as a cross centred on
        /// column 6, row 6.
        /// </summary>
        private UIDEButton _btnBottomRight_Up = new UIDEButton();
        private UIDEButton _btnBottomRight_Down = new UIDEButton();
        private UIDEButton _btnBottomRight_Left = new UIDEButton();
        private UIDEButton _btnBottomRight_Right = new UIDEButton();

        private UIDEButton _btnReset = new UIDEButton();

        /// <summary>
        /// Source to use when logging.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/LookFeel/Overscan");

        /// <summary>
        /// Controls the verbosity of the logger.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Info;

        /// <summary>
        /// Throws ArgumentNullException for a null manager, after InitializeComponent and helper
        /// creation have already run.
        /// </summary>
        public UIDSetupMachineVideoOverscan(UIDialogManager manager)
        {
            InitializeComponent();
            this._helper = new UIDialogHelper(this);

            if(manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            this.Manager = manager;

            // When MainWindow is null, the background is not changed and no close handler is
            // attached. The lambda captures wMain, so the same window gets its black background
            // back on close.
            Window wMain = Application.Current.MainWindow;
            if(wMain != null)
            {
                wMain.Background = new SolidColorBrush(Colors.White);
                this.Helper.OnClosed += (IUIDialog sender, bool success, Object data) =>
                {
                    wMain.Background = new SolidColorBrush(Colors.Black);
                };
            }
                           
            //
            // TOP LEFT
            //
            
            // UP
            this._btnTopLeft_Up.Name = "btnTopLeft_Up";
            // Arguments are column then row, so this arrow sits one row above the pad's centre at
            // (2, 6).
            this.ConfigureButton(this._btnTopLeft_Up, 2, 5, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE), null);
            // Peers are given as north, south, east, west, previous and next; null is passed where
            // a direction has no neighbour.
            this.ConfigurePeers(this._btnTopLeft_Up, null, this._btnTopLeft_Left, this._btnTopLeft_Right, this._btnTopLeft_Left, this._btnReset, this._btnTopLeft_Down);
            this.ConfigureFocus(this._btnTopLeft_Up, "Move \"Top Left\" corner up.");
            this._btnTopLeft_Up.OnClick += () =>
            {
                // Up and Down call the same method with opposite deltas, -1 here and +1 for Down.
                this.Manager.Core.Config.ShiftOverscanInsetTop(-1);
            };

            // DOWN
            this._btnTopLeft_Down.Name = "btnTopLeft_Down";
            this.ConfigureButton(this._btnTopLeft_Down, 2, 7, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE), null);
            this.ConfigurePeers(this._btnTopLeft_Down, this._btnTopLeft_Left, this._btnReset, this._btnTopLeft_Right, this._btnTopLeft_Left, this._btnTopLeft_Up, this._btnTopLeft_Left);
            this.ConfigureFocus(this._btnTopLeft_Down, "Move \"Top Left\" corner down.");
            this._btnTopLeft_Down.OnClick += () =>
            {
                this.Manager.Core.Config.ShiftOverscanInsetTop(1);
            };

            // LEFT
            this._btnTopLeft_Left.Name = "btnTopLeft_Left";
            this.ConfigureButton(this._btnTopLeft_Left, 1, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), null);
            this.ConfigurePeers(this._btnTopLeft_Left, this._btnTopLeft_Up, this._btnTopLeft_Down, this._btnTopLeft_Up, null, this._btnTopLeft_Down, this._btnTopLeft_Right);
            this.ConfigureFocus(this._btnTopLeft_Left, "Move \"Top Left\" corner left.");
            this._btnTopLeft_Left.OnClick += () =>
            {
                this.Manager.Core.Config.ShiftOverscanInsetLeft(-1);
            };

            // RIGHT
            this._btnTopLeft_Right.Name = "btnTopLeft_Right";
            this.ConfigureButton(this._btnTopLeft_Right, 3, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), null);
            this.ConfigurePeers(this._btnTopLeft_Right, this._btnTopLeft_Up, this._btnTopLeft_Down, this._btnBottomRight_Left, this._btnTopLeft_Up, this._btnTopLeft_Left, this._btnBottomRight_Up);
            this.ConfigureFocus(this._btnTopLeft_Right, "Move \"Top Left\" corner right.");
            this._btnTopLeft_Right.OnClick += () =>
            {
                this.Manager.Core.Config.ShiftOverscanInsetLeft(1);
            };
            this.FocusMgr.Add(this._btnTopLeft_Right);

            //
            // BOTTOM RIGHT
            //

            // UP
            this._btnBottomRight_Up.Name = "btnBottomRight_Up";
            this.ConfigureButton(this._btnBottomRight_Up, 6, 5, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWUP_BLUE), null);
            this.ConfigurePeers(this._btnBottomRight_Up, null, this._btnBottomRight_Left, this._btnBottomRight_Right, this._btnBottomRight_Left, this._btnTopLeft_Right, this._btnBottomRight_Down);
            this.ConfigureFocus(this._btnBottomRight_Up, "Move \"Bottom Right\" corner up.");
            this._btnBottomRight_Up.OnClick += () =>
            {
                // The bottom inset is measured up from the bottom edge, so a larger value raises
                // the corner. That is why Up passes +1 here, while top-left Up passes -1.
                this.Manager.Core.Config.ShiftOverscanInsetBottom(1);
            };

            // DOWN
            this._btnBottomRight_Down.Name = "btnBottomRight_Down";
            this.ConfigureButton(this._btnBottomRight_Down, 6, 7, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWDOWN_BLUE), null);
            this.ConfigurePeers(this._btnBottomRight_Down, this._btnBottomRight_Left, this._btnReset, this._btnBottomRight_Right, this._btnBottomRight_Left, this._btnBottomRight_Up, this._btnBottomRight_Left);
            this.ConfigureFocus(this._btnBottomRight_Down, "Move \"Bottom Right\" corner down.");
            this._btnBottomRight_Down.OnClick += () =>
            {
                this.Manager.Core.Config.ShiftOverscanInsetBottom(-1);
            };

            // LEFT
            this._btnBottomRight_Left.Name = "btnBottomRight_Left";
            this.ConfigureButton(this._btnBottomRight_Left, 5, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWLEFT_BLUE), null);
            this.ConfigurePeers(this._btnBottomRight_Left, this._btnBottomRight_Up, this._btnBottomRight_Down, this._btnBottomRight_Up, this._btnTopLeft_Right, this._btnBottomRight_Down, this._btnBottomRight_Right);
            this.ConfigureFocus(this._btnBottomRight_Left, "Move \"Bottom Right\" corner left.");
            this._btnBottomRight_Left.OnClick += () =>
            {
                // Likewise, a larger right inset pulls the corner leftwards, so Left passes +1 and
                // Right passes -1.
                this.Manager.Core.Config.ShiftOverscanInsetRight(1);
            };

            // RIGHT
            this._btnBottomRight_Right.Name = "btnBottomRight_Right";
            this.ConfigureButton(this._btnBottomRight_Right, 7, 6, "", ResourceTool.GetURI(IconIDs.ICON_256_ARROWRIGHT_BLUE), null);
            this.ConfigurePeers(this._btnBottomRight_Right, this._btnBottomRight_Up, this._btnBottomRight_Down, null, this._btnBottomRight_Up, this._btnBottomRight_Left, this._btnReset);
            this.ConfigureFocus(this._btnBottomRight_Right, "Move \"Bottom Right\" corner right.");
            this._btnBottomRight_Right.OnClick += () =>
            {
                this.Manager.Core.Config.ShiftOverscanInsetRight(-1);
            };

            //
            // RESET
            //
            
            this._btnReset.Name = "btnReset";
            // Reset has a text label and no icon, so both image URIs are null.
            this.ConfigureButton(this._btnReset, 2, 9, "Reset to default (no overscan)", null, null);
            this.ConfigurePeers(this._btnReset, this._btnBottomRight_Down, null, null, null, this._btnBottomRight_Right, this._btnTopLeft_Up);
            this.ConfigureFocus(this._btnReset, "Reset the overscan setting to \"nothing\"");
            // Spans columns 2 to 6, under both pads.
            this._btnReset.SetValue(Grid.ColumnSpanProperty, 5);
            // Must follow ConfigureButton, which sets ImageWithLabelSouth on every button and
            // would overwrite this mode.
            this._btnReset.Mode = UIDEButton.ButtonMode.LabelSouth;
            this._btnReset.OnClick += () =>
            {
                // Replaces the whole inset with an all-zero Thickness rather than shifting one
                // side.
                this.Manager.Core.Config.OverscanInset = new Thickness();
            };

            // Focus starts on the top-left Up arrow, which is also the Reset button's "next" peer.
            this.FocusMgr.Set(this._btnTopLeft_Up);
            this.Manager.Core.SkinManager.ApplyBackground(this._border, UISkinStyle.Dialog);
        }

        /// <summary>
        /// Provides access to the helper owned by this instance.
        /// </summary>
        public UIDialogHelper Helper
        {
            get { return this._helper; }
        }

        /// <summary>
        /// Ignores a null button. It sets the image-with-label mode before Configure, registers the
        /// element's name in this control's name scope, and adds it both to the Host grid and to
        /// the focus manager.
        /// </summary>
        private void ConfigureButton(UIDEButton button, Int32 column, Int32 row, String label, Uri enabledUri, Uri disabledUri)
        {
            if(button == null)
            {
                return;
            }

            button.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            this.Host.Children.Add(button);
            this._focusMgr.Add(button);
        }

        /// <summary>
        /// Only forwards to the button's FocusHelper, so the same argument order applies. A null
        /// button is ignored.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if(button == null)
            {
                return;
            }

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each button captures its own message, and gaining focus writes it into the description
        /// text block. A null focusable gets no handler.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, String message)
        {
            if(focusable == null)
            {
                return;
            }

            focusable.FocusHelper.OnFocusGained += (IUIDEFocusable sender) =>
            {
                this._txtbDescription.Text = message;
            };
        }

        /// <summary>
        /// Returns without changes when either size is NaN or 50 or less, so the previous layout
        /// stays. The width is only checked and then passed on to the focus manager. For example, a
        /// height of 800 gives a 480 by 480 dialog with corner radius 20 and border thickness 8.
        /// </summary>
        public void PerformLayout(Double height, Double width)
        {
            if(Double.IsNaN(height) == true)
            {
                return;
            }

            if(Double.IsNaN(width) == true)
            {
                return;
            }

            if(height <= 50.0)
            {
                return;
            }

            if(width <= 50.0)
            {
                return;
            }

            //
            // PARENT
            //

            this.Height = (height * 0.6);
            this.Width = this.Height;

            this._border.CornerRadius = new CornerRadius(height / 40.0);
            this._border.BorderThickness = new Thickness(height / 100.0);

            this._focusMgr.PerformLayout(height, width);
        }

        private void Host_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on each Host resize and bases the instructions font on a quarter of the new
            // host height; a 400-high host passes 100.
            this._txtbInstructions.FontSize = UITools.CalculateFontSize(e.NewSize.Height / 4.0, 5);
        }

        /// <summary>
        /// Every message goes to the shared handler first and is then passed to ConsumeAction,
        /// whether or not the handler acted on it.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        /// <summary>
        /// Provides access to the manager owned by this instance.
        /// </summary>
        public UIDialogManager Manager
        {
            get
            {
                return this._manager;
            }

            // The setter is private, and only the constructor assigns it, after the null check.
            private set { this._manager = value; }
        }

        public UIDFocusManager FocusMgr
        {
            get { return this._focusMgr; }
        }

        /// <summary>
        /// Provides access to the source tag this instance uses for logging.
        /// </summary>
        public LogMessageSource LogSource
        {
            get
            {
                return this._logSource;
            }

            set
            {
                this._logSource = value;
            }
        }

        /// <summary>
        /// Provides access to the verbosity setting this instance uses for logging.
        /// </summary>
        public LogLevel LogFilter
        {
            get
            {
                return this._logFilter;
            }

            set
            {
                this._logFilter = value;
            }
        }

        /// <summary>
        /// Adds a message to the log.
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="level">The logging level of the message.</param>
        protected void Log(String message, LogLevel level = LogLevel.Invalid)
        {
            // Messages ranked below the current filter are dropped. A call without a level uses
            // LogLevel.Invalid, which is logged only when it does not rank below the filter.
            if(level < this._logFilter)
            {
                return;
            }

            LogMessage logMsg = new LogMessage(this._logSource, message, level);
            // Each accepted message is tagged with this dialog's log source and sent to the shared
            // logger instance.
            Logger.GetInstance().Log(logMsg);
        }        
    }
}
