/*
 * A WPF setup dialog for video options. Its constructor lays out a ring of focusable buttons, sets
 * how focus moves between them, and attaches click handlers. Most of these handlers open
 * sub-dialogs through the manager, and two of them change
 * `Manager.Core.Config.VideoSeriesRowCount` in steps of two. `PerformAction` receives input
 * messages from the dialog system. Input that the shared helper does not handle can still change
 * the row count, or add digits to `UnlockCode`, which enables two buttons that start disabled.
 * `Config_PropertyChanged` keeps the underscan label and row count text in step with the
 * configuration. Every focusable button writes its own description into `_txtbDescription` when it
 * gains focus.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.ComponentModel;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;

using Alvotor.Logging;

using Alvotor.AppCtrl.ArcsoftTMT;
using Alvotor.AppCtrl.MediaPlayerClassic;
using Key = System.Windows.Input.Key;
using EltaTo.AMS.PelvaVia;
using Graphics = EltaTo.AMS.ClientTools.Resources.Graphics;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    public partial class UIDSetupVideo : UserControl, IUIDialog
    {
        #region IUIDialog implementation

        /// <summary>
        /// Created in the constructor right after `InitializeComponent` and before the manager null
        /// check, so a helper exists even when construction then throws.
        /// </summary>
        private UIDialogHelper       _helper = null;
        public  UIDialogHelper        Helper
        {
            get => _helper;
        }

        /// <summary>
        /// Sizes the dialog from the space it is given: 80% of the height and 35% of the width. The
        /// border is scaled from the height only. For example, height 1000 and width 1920 give
        /// Height 800, Width 672, CornerRadius 25 and BorderThickness 10.
        /// </summary>
        public  void                 PerformLayout( double  height, double  width )
        {
            // `double.Equals` is used because it treats NaN as equal to NaN, whereas `==` with NaN
            // is always false and would never catch an unmeasured size.
            if ( height.Equals( double.NaN ) )
            {
                return ;
            }
            if ( width.Equals( double.NaN ) )
            {
                return ;
            }
            
            // Sizes of 50 or less are ignored, and the previous layout stays, so a tiny or
            // collapsed host does not shrink the dialog to nothing.
            if ( height <= 50 )
            {
                return ;
            }
            if ( width <= 50 )
            {
                return ;
            }

            this.Height                          = height * 0.80;
            this.Width                           = width * 0.35;

            // These values come from the full `height` passed in, not from the reduced
            // `this.Height`.
            _border.CornerRadius                 = new CornerRadius( height / 40 );
            _border.BorderThickness              = new Thickness(    height / 100 );

            // The focus manager gets the same full dimensions as this method, not the dialog's
            // scaled size.
            _focusMgr.PerformLayout( height, width ); 
        }

        /// <summary>
        /// Input runs through three stages. The shared `UIDialog.PerformAction` handling comes
        /// first, then the row-count fallback on left/right scrolling, then unlock-code tracking.
        /// `UIDialog.ConsumeAction` is called at the end whatever happened.
        /// </summary>
        public  void                 PerformAction( ActionRequestMessage  actionReqMsg )
        {
            // Shared navigation and activation happen here, and may set `Handled`. Every later
            // stage checks `Handled` so it does not act on the same input twice.
            UIDialog.PerformAction( Helper, FocusMgr, actionReqMsg );

            if ( ! actionReqMsg.Handled )
            {
                // Only messages with the Down direction change the row count; messages with any
                // other direction pass through this block untouched.
                if ( actionReqMsg.Direction == PlayerActionDirection.Down )
                {
                    // Scrolling left while the decrease button has focus acts like clicking it. A
                    // count of 6 becomes 4. No range check is made in this dialog.
                    if ( FocusMgr.Focused == _btnVideoSeriesRowCount_Decrease )
                    {
                        if ( actionReqMsg.Action == PlayerAction.Cursor_Scroll_Left )
                        {
                            Manager.Core.Config.VideoSeriesRowCount                                             = Manager.Core.Config.VideoSeriesRowCount - 2;
                            actionReqMsg.Handled                                                                = true;
                        }
                    }
                    
                    // The mirror case: scrolling right on the increase button adds two, so 4
                    // becomes 6.
                    if ( FocusMgr.Focused == _btnVideoSeriesRowCount_Increase )
                    {
                        if ( actionReqMsg.Action == PlayerAction.Cursor_Scroll_Right )
                        {
                            Manager.Core.Config.VideoSeriesRowCount                                             = Manager.Core.Config.VideoSeriesRowCount + 2;
                            actionReqMsg.Handled                                                                = true;
                        }
                    }
                }
            }
           
            // Any handled input clears the digit sequence. Moving focus between digits therefore
            // breaks it, and only consecutive unhandled key presses can build the code.
            if ( actionReqMsg.Handled )
            {
                UnlockCode                                                                                      = "";
            }


            // Unhandled Down messages feed the unlock sequence. A KeyPress of 1 or 9 appends a
            // digit, and any other key or action clears it.
            if ( ! actionReqMsg.Handled )
            {
                if ( actionReqMsg.Direction == PlayerActionDirection.Down )
                {
                    switch ( actionReqMsg.Action )
                    {
                        case PlayerAction.KeyPress:
                        {
                            switch ( actionReqMsg.Key )
                            {
                                // The top-row and numeric-pad keys for 1 add the same digit.
                                // Pressing 9, 1, 1 builds "911" step by step through the
                                // `UnlockCode` setter.
                                case Key.D1:
                                case Key.NumPad1:
                                {
                                    UnlockCode                                                                  = $"{UnlockCode}1";
                                }
                                break ;
                                
                                // The keys for 9 are handled the same way; these two digits are
                                // the only ones that extend the sequence.
                                case Key.D9:
                                case Key.NumPad9:
                                {
                                    UnlockCode                                                                  = $"{UnlockCode}9";
                                }
                                break ;

                                // Any other key resets the sequence. Typing 9, 2, 1, 1 ends as
                                // "11", not "911".
                                default:
                                {
                                    UnlockCode                                                                  = "";
                                }
                                break ;
                            }
                        }
                        break ;

                        // Actions that are not key presses, such as unhandled scrolls, also clear
                        // the sequence.
                        default:
                        {
                            UnlockCode                                                                          = "";
                        }
                        break ;
                    }
                }
            }

            // Runs on every path, so the message is finished here even when nothing above handled
            // it.
            UIDialog.ConsumeAction( actionReqMsg );
        }
        
        #endregion

        /// <summary>
        /// `InitializeComponent` must run first because the constructor then uses the markup
        /// elements `_border`, `Host`, `_gridScreenSaver`, `_txtbDescription` and
        /// `_txtbVideoSeriesRowCount`. A null manager throws `ArgumentNullException`, but only
        /// after the helper has been created.
        /// </summary>
        public  UIDSetupVideo(  UIDialogManager  manager )
        {
            InitializeComponent();

            _helper                                                                                             = new UIDialogHelper( this );

            if ( manager == null )
            {
                throw new ArgumentNullException( nameof( manager ) );
            }
            Manager                                                                                             = manager;
            // Subscribing here lets later configuration changes update the underscan label and row
            // count text while the dialog exists.
            Manager.Core.Config.PropertyChanged                                                                 += Config_PropertyChanged;

            // Each button block follows the same order: Name, Mode, `ConfigureButton` (which needs
            // the Name), peers, focus description, adding to a panel, and the click handler.
            _btnUnderscan.Name                                                                                  = "btnUnderscan";
            _btnUnderscan.Mode                                                                                  = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnUnderscan,                  3,  3,    ""   ,  null      ,  null             ) ;
            // Peer order is north, south, east, west, previous, next. `previous` wraps to
            // `_btnAdvanced`, whose `next` points back here, closing the tab ring.
            ConfigurePeers(     _btnUnderscan,                      null,   _btnVideoSeriesRowCount_Decrease, null,       null,   _btnAdvanced,            _btnVideoSeriesRowCount_Decrease ) ;
            ConfigureFocus(     _btnUnderscan, "Change video playback window..."   ) ;
            Host.Children.Add(                      _btnUnderscan                                           ) ;
            _btnUnderscan.OnClick                                                                               += () =>
                            {
                                // Opens the underscan sub-dialog. The label updates later through
                                // `Config_PropertyChanged` when `VideoUnderscanInset` changes.
                                Manager.Open_Setup_Video_Underscan();
                                return ;
                            }
            ;

            _btnVideoSeriesRowCount_Decrease.Name                                                               = "btnVideoSeriesRowCount_Decrease";
            _btnVideoSeriesRowCount_Decrease.Mode                                                               = UIDEButton.ButtonMode.Image;
            // This image button gets the current row count as its label at construction time, and
            // its enabled and disabled images come from `ResourceTool`.
            ConfigureButton(    _btnVideoSeriesRowCount_Decrease, 0,  0,    Manager.Core.Config.VideoSeriesRowCount.ToString()  ,  ResourceTool.GetURI( Graphics.Icons.IconIDs.ICON_256_ARROWLEFT_BLUE  ),  ResourceTool.GetURI( Graphics.Icons.IconIDs.ICON_256_ARROWLEFT_BLUE_DISABLED  )  ) ;
            // East leads to the increase button so the two arrows sit side by side for left/right
            // movement. North and previous go back to `_btnUnderscan`.
            ConfigurePeers(     _btnVideoSeriesRowCount_Decrease,    _btnUnderscan,   _btnArcsoftSettings, _btnVideoSeriesRowCount_Increase, null,   _btnUnderscan,          _btnVideoSeriesRowCount_Increase ) ;
            ConfigureFocus(     _btnVideoSeriesRowCount_Decrease, "Decrease art row count"   ) ;
            // The two arrow buttons go into `_gridScreenSaver`; every other button goes into
            // `Host`.
            _gridScreenSaver.Children.Add(          _btnVideoSeriesRowCount_Decrease                                           ) ;
            _btnVideoSeriesRowCount_Decrease.OnClick                                                            += () =>
                            {
                                // Clicking gives the same step of two as a left scroll in
                                // `PerformAction`.
                                Manager.Core.Config.VideoSeriesRowCount                                         = Manager.Core.Config.VideoSeriesRowCount - 2;
                                return ;
                            }
            ;

                
            _btnVideoSeriesRowCount_Increase.Name                                                               = "btnVideoSeriesRowCount_Increase";
            _btnVideoSeriesRowCount_Increase.Mode                                                               = UIDEButton.ButtonMode.Image;
            ConfigureButton(    _btnVideoSeriesRowCount_Increase, 2,  0,    ""   ,  ResourceTool.GetURI( Graphics.Icons.IconIDs.ICON_256_ARROWRIGHT_BLUE  ),  ResourceTool.GetURI( Graphics.Icons.IconIDs.ICON_256_ARROWRIGHT_BLUE_DISABLED  )  ) ;
            // West returns to the decrease button, and both down and next continue to
            // `_btnArcsoftSettings`.
            ConfigurePeers(     _btnVideoSeriesRowCount_Increase,   _btnUnderscan,   _btnArcsoftSettings,             null, _btnVideoSeriesRowCount_Decrease,   _btnVideoSeriesRowCount_Decrease, _btnArcsoftSettings ) ;
            ConfigureFocus(     _btnVideoSeriesRowCount_Increase, "Increase art row count"   ) ;
            _gridScreenSaver.Children.Add(          _btnVideoSeriesRowCount_Increase                                           ) ;
            _btnVideoSeriesRowCount_Increase.OnClick                                                            += () =>
                            {
                                Manager.Core.Config.VideoSeriesRowCount                                         = Manager.Core.Config.VideoSeriesRowCount + 2;
                                return ;
                            }
            ;

            _btnArcsoftSettings.Name                                                                            = "btnArcsoftSettings";
            _btnArcsoftSettings.Mode                                                                            = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnArcsoftSettings,              3,  7,    "Change..."   ,  null      ,  null             ) ;
            ConfigurePeers(     _btnArcsoftSettings, _btnVideoSeriesRowCount_Increase,   _btnBDSettings           ,  null,       null,_btnVideoSeriesRowCount_Increase,           _btnBDSettings ) ;
            ConfigureFocus(     _btnArcsoftSettings, "Change Arcsoft specific settings..."   ) ;
            Host.Children.Add(                      _btnArcsoftSettings                                           ) ;
            // Opens the `Open_Setup_Video_Arcsoft` sub-dialog through `Core.DialogManager`. If one
            // is returned, a close handler shows a warning only when it closed unsuccessfully and
            // passed an `Exception` as data. An unsuccessful close with any other data shows
            // nothing.
            _btnArcsoftSettings.OnClick                                                                         += () =>
                        {
                            IUIDialog  UIDialog_Setup_Arcsoft                                                   = Manager.Core.DialogManager.Open_Setup_Video_Arcsoft();
                            if ( UIDialog_Setup_Arcsoft != null )
                            {
                                UIDialog_Setup_Arcsoft.Helper.OnClosed                                          += ( sender, success, data ) =>
                                            {
                                                if ( ! success )
                                                {
                                                    Exception  exc_ApplyFailed                                  = data as Exception;
                                                    if ( exc_ApplyFailed != null )
                                                    {
                                                        Manager.Core.OverlayManager.Show_Warning( "Unable to apply settings", exc_ApplyFailed.Message ); 
                                                    }
                                                }
                                                return ;
                                            }
                                ;
                            }
                            return ;
                        }
            ;
            // The button starts disabled and is enabled only for the detected versions TMT30, TMT50
            // or TMT53 whose settings exist. Any other detection result leaves it disabled.
            _btnArcsoftSettings.FocusHelper.Enabled                                                             = false;
            // Detection runs once, at construction, so the enabled state reflects what was found
            // at that moment.
            ArcsoftTMTVersion    arcsoftTMTVersion                                                              = ArcsoftTMTVersionHelper.AutoDetect();
            ArcsoftTMTSettings   arcsoftTMTSettings                                                             = null;
            if ( ( arcsoftTMTVersion == ArcsoftTMTVersion.TMT30 ) || ( arcsoftTMTVersion == ArcsoftTMTVersion.TMT50 ) || ( arcsoftTMTVersion == ArcsoftTMTVersion.TMT53) )
            {
                // For a matching version, the settings object is built and the button is enabled
                // only if `Exists` reports true.
                arcsoftTMTSettings                                                                              = new ArcsoftTMTSettings( arcsoftTMTVersion );
                _btnArcsoftSettings.FocusHelper.Enabled                                                         = arcsoftTMTSettings.Exists;
            }

            
            // `_btnBDSettings`, `_btnDVDSettings`, `_btnAVCSettings`, `_btnFileSettings`,
            // `_btnMPCSettings` and `_btnAdvanced` form one vertical chain, each one's north and
            // previous pointing up and south and next pointing down, on odd grid rows 9 to 19 of
            // column 3.
            _btnBDSettings.Name                                                                                 = "btnBDSettings";
            _btnBDSettings.Mode                                                                                 = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnBDSettings,                   3,  9,    "Change..."   ,  null      ,  null             ) ;
            ConfigurePeers(     _btnBDSettings,                   _btnArcsoftSettings,   _btnDVDSettings           ,  null,       null,              _btnArcsoftSettings,                _btnDVDSettings ) ;
            ConfigureFocus(     _btnBDSettings, "Change Blu-ray specific settings..."   ) ;
            Host.Children.Add(                      _btnBDSettings                                           ) ;
            _btnBDSettings.OnClick                                                                              += () =>
                        {
                            Manager.Core.DialogManager.Open_Setup_Video_BD();
                            return ;
                        }
            ;
            

            _btnDVDSettings.Name                                                                                = "btnDVDSettings";
            _btnDVDSettings.Mode                                                                                = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnDVDSettings,                  3, 11,    "Change..."   ,  null      ,  null             ) ;
            ConfigurePeers(     _btnDVDSettings,                      _btnBDSettings,   _btnAVCSettings           ,  null,       null,                    _btnBDSettings,               _btnAVCSettings ) ;
            ConfigureFocus(     _btnDVDSettings, "Change DVD specific settings..."   ) ;
            Host.Children.Add(                      _btnDVDSettings                                           ) ;
            _btnDVDSettings.OnClick                                                                             += () =>
                        {
                            Manager.Core.DialogManager.Open_Setup_Video_DVD();
                            return ;
                        }
            ;

            _btnAVCSettings.Name                                                                                = "btnAVCSettings";
            _btnAVCSettings.Mode                                                                                = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnAVCSettings,                  3, 13,    "Change..."   ,  null      ,  null             ) ;
            ConfigurePeers(     _btnAVCSettings,                  _btnDVDSettings,   _btnFileSettings           ,  null,       null,               _btnDVDSettings,               _btnFileSettings ) ;
            ConfigureFocus(     _btnAVCSettings, "Change AVC specific settings..."   ) ;
            Host.Children.Add(                      _btnAVCSettings                                           ) ;
            _btnAVCSettings.OnClick                                                                             += () =>
                        {
                            Manager.Core.DialogManager.Open_Setup_Video_AVC();
                            return ;
                        }
            ;
            // Starts disabled; the `UnlockCode` setter is the only code shown that enables it.
            _btnAVCSettings.FocusHelper.Enabled                                                                 = false;


            _btnFileSettings.Name                                                                               = "btnFileSettings";
            _btnFileSettings.Mode                                                                               = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnFileSettings,                 3, 15,    "Change..."   ,  null      ,  null             ) ;
            ConfigurePeers(     _btnFileSettings,              _btnAVCSettings,   _btnMPCSettings           ,  null,       null,              _btnAVCSettings,                  _btnMPCSettings ) ;
            ConfigureFocus(     _btnFileSettings, "Change File specific settings..."   ) ;
            Host.Children.Add(                      _btnFileSettings                                           ) ;
            _btnFileSettings.OnClick                                                                            += () =>
                        {
                            Manager.Core.DialogManager.Open_Setup_Video_File();
                            return ;
                        }
            ;
            // Also starts disabled and is enabled by the same "911" sequence as `_btnAVCSettings`.
            _btnFileSettings.FocusHelper.Enabled                                                                = false;
            
            _btnMPCSettings.Name                                                                                = "btnMPCSettings";
            _btnMPCSettings.Mode                                                                                = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnMPCSettings,                  3, 17,    "Change..."   ,  null      ,  null             ) ;
            ConfigurePeers(     _btnMPCSettings,                   _btnFileSettings,           _btnAdvanced,  null,       null,               _btnFileSettings,                      _btnAdvanced ) ;
            ConfigureFocus(     _btnMPCSettings, "Change UHD specific settings..."   ) ;
            Host.Children.Add(                      _btnMPCSettings                                           ) ;
            _btnMPCSettings.OnClick                                                                             += () =>
                        {
                            Manager.Core.DialogManager.Open_Setup_Video_MPC();
                            return ;
                        }
            ;
            // Enabled only when `MPCVersionHelper.AutoDetect` returns something other than
            // `MPCVersion.Auto`.
            _btnMPCSettings.FocusHelper.Enabled                                                                 = MPCVersionHelper.AutoDetect() != MPCVersion.Auto;

            _btnAdvanced.Name                                                                                   = "btnAdvanced";
            _btnAdvanced.Mode                                                                                   = UIDEButton.ButtonMode.LabelSouth;
            ConfigureButton(    _btnAdvanced,                  3, 19,    "Change..."   ,  null      ,  null             ) ;
            // South is null so down movement stops at this last button, while `next` wraps to
            // `_btnUnderscan` to close the ring.
            ConfigurePeers(     _btnAdvanced,                          _btnMPCSettings,                       null,  null,       null,              _btnMPCSettings,                    _btnUnderscan ) ;
            ConfigureFocus(     _btnAdvanced, "Change advanced settings..."   ) ;
            Host.Children.Add(                      _btnAdvanced                                           ) ;
            _btnAdvanced.OnClick                                                                                += () =>
                        {
                            Manager.Core.DialogManager.Open_Setup_Video_Advanced();
                            return ;
                        }
            ;

            
            // Focus starts on the underscan button at the top of the ring.
            FocusMgr.Set(   _btnUnderscan );


            // Fills the underscan label and row count text once from the current configuration;
            // after this, only `Config_PropertyChanged` updates them.
            DisplayUnderscan( Manager.Core.Config.VideoUnderscanInset );
            _txtbVideoSeriesRowCount.Text                                                                       = Manager.Core.Config.VideoSeriesRowCount.ToString();

            Manager.Core.SkinManager.ApplyBackground( _border, UISkinStyle.Dialog );
        }
        
        /// <summary>
        /// A null button is skipped. `RegisterName` uses `button.Name`, so Name must be set before
        /// this call, as each constructor block does. Adding the button to `FocusMgr` here is what
        /// makes it reachable by focus navigation.
        /// </summary>
        private         void         ConfigureButton(   UIDEButton  button, int column, int row, string  label,      Uri    enabledUri,  Uri disabledUri)
        {
            if ( button == null )
            {
                return;
            }

            button.Configure(column, row, label, enabledUri, disabledUri , null);

            button.RegisterName(   button.Name, this );
            FocusMgr.Add( button );
        }

        /// <summary>
        /// Same steps as `ConfigureButton` for a checkbox, which is configured without icon URIs.
        /// </summary>
        private         void         ConfigureCheckBox( UIDECheckBox  button, int column, int row, string  label)
        {
            if ( button == null )
            {
                return;
            }

            button.Configure(column, row, label );

            button.RegisterName(   button.Name, this );
            FocusMgr.Add( button );
        }
        
        /// <summary>
        /// Passes the six neighbours to the button's focus helper in the order north, south, east,
        /// west, previous, next. A null neighbour is passed on as null.
        /// </summary>
        private         void         ConfigurePeers(  IUIDEFocusable  button,  IUIDEFocusable north,                IUIDEFocusable south,                IUIDEFocusable east,                 IUIDEFocusable west,                 IUIDEFocusable prev, IUIDEFocusable next)
        {
            if ( button == null )
            {
                return;
            }

            button.FocusHelper.SetPeers(    north, south, east, west, prev, next ) ;
        }
        
        /// <summary>
        /// Each call adds its own handler with its own captured message, so the description always
        /// shows the text for the control that gained focus most recently.
        /// </summary>
        private         void         ConfigureFocus(    IUIDEFocusable focusable, string message )
        {
            if ( focusable == null )
            {
                return ;
            }

            focusable.FocusHelper.OnFocusGained                                                                 += ( IUIDEFocusable sender ) =>
                                                                                {
                                                                                    _txtbDescription.Text       = message;
                                                                                }
            ;
        }
        
        /// <summary>
        /// The guards drop events from senders that are not `Core.Configuration`, null event args,
        /// and empty property names, because an empty name cannot be matched to a field here.
        /// </summary>
        private         void         Config_PropertyChanged(  Object  sender,  PropertyChangedEventArgs  e)
        {
            Core.Configuration  config                                                                          = sender as Core.Configuration;
            if ( config == null )
            {
                return ;
            }
            if ( e == null )
            {
                return ;
            }
            if ( string.IsNullOrEmpty( e.PropertyName ) )
            {
                return ;
            }
           
            // Names are compared ordinally and ignoring case. Only these two properties update the
            // dialog; all others are ignored.
            if ( e.PropertyName.Equals( "VideoUnderscanInset", StringComparison.OrdinalIgnoreCase ) )
            {
                DisplayUnderscan( config.VideoUnderscanInset );
            }

            if ( e.PropertyName.Equals( "VideoSeriesRowCount", StringComparison.OrdinalIgnoreCase ) )
            {
                // Same text as the constructor uses, so the row count display stays in step after
                // clicks, scrolls or outside changes.
                _txtbVideoSeriesRowCount.Text                                                                   = config.VideoSeriesRowCount.ToString();
            }
        }
        
        /// <summary>
        /// Builds the underscan button label from an inset in the order top, left, right, bottom. A
        /// Left 10, Top 5, Right 10, Bottom 5 inset gives "T:5 L:10 R:10 B:5", and an all-zero
        /// inset gives "None".
        /// </summary>
        private         void         DisplayUnderscan( Thickness inset )
        {
            String  symbols                                                                                     = "None";
            try
            {
                // The early `return` on an all-zero inset still runs the `finally` block, which
                // writes the default "None" to the label.
                if ( (inset.Left == 0) && (inset.Top == 0) && (inset.Bottom == 0) && (inset.Right == 0) )
                {
                    return ;
                }

                StringBuilder  buffer                                                                           = new StringBuilder();
                buffer.Append( "T:" );                              buffer.Append( inset.Top );
                buffer.Append( " " );
                buffer.Append( "L:" );                              buffer.Append( inset.Left );
                buffer.Append( " " );
                buffer.Append( "R:" );                              buffer.Append( inset.Right );
                buffer.Append( " " );
                buffer.Append( "B:" );                              buffer.Append( inset.Bottom );
                symbols                                                                                         = buffer.ToString();
            }
            finally
            {
                // Being in `finally`, the label is also set to "None" if building the text throws
                // partway, before the exception propagates.
                _btnUnderscan.Label                                                                             = symbols;
            }
        }
        
        /// <summary>
        /// Sets the description text from `VideoShowAdvancedMenus`, one text for true and one for
        /// false.
        /// </summary>
        private         void         AdvancedMenuDescription()
        {
            if ( Manager.Core.Config.VideoShowAdvancedMenus )
            {
                _txtbDescription.Text                                                                           = "Advanced menus will be displayed";
            }
            else
            {
                _txtbDescription.Text                                                                           = "Advanced menus will not be displayed";
            }
        }

/*		Focus management
		-------------------------------------------------------*/
		private         UIDFocusManager _focusMgr                                                               = new UIDFocusManager();
		/// <summary>
		/// Shared by `PerformLayout`, `PerformAction` and the constructor's `ConfigureButton`
		/// calls, which fill it with every button.
		/// </summary>
		public          UIDFocusManager  FocusMgr
		{
		    get => _focusMgr;
		}


        

/*		Controls
		-------------------------------------------------------*/

		private         UIDEButton      _btnUnderscan                                                           = new UIDEButton();
		/// <summary>
		/// These fields are created at field initialisation, before the constructor body, so the
		/// constructor can wire peers between buttons that are not yet configured.
		/// </summary>
		private         UIDEButton      _btnVideoSeriesRowCount_Decrease                                        = new UIDEButton();
		private         UIDEButton      _btnVideoSeriesRowCount_Increase                                        = new UIDEButton();
		private         UIDEButton      _btnArcsoftSettings                                                     = new UIDEButton();
		private         UIDEButton      _btnBDSettings                                                          = new UIDEButton();
		private         UIDEButton      _btnDVDSettings                                                         = new UIDEButton();
		private         UIDEButton      _btnAVCSettings                                                         = new UIDEButton();
		private         UIDEButton      _btnFileSettings                                                        = new UIDEButton();
		private         UIDEButton      _btnMPCSettings                                                         = new UIDEButton();
		private         UIDEButton      _btnAdvanced                                                            = new UIDEButton();
        
        /// <summary>
        /// Set once in the constructor through the private `Manager` setter and never null after a
        /// successful construction.
        /// </summary>
        private         EltaTo.AMS.Landarex.UIDialogSystem.UIDialogManager   _manager;

        
        /// <summary>
        /// Starts empty, so the sequence begins with the first digit pressed after the dialog
        /// opens.
        /// </summary>
        private         String          _unlockCode                                                             = "";


        //                                                      EXPERIMENTAL MENUS
        public          String          UnlockCode
        {
            get => _unlockCode;
            
            private set
            {
                _unlockCode                              = value;

                // Only an exact "911" matches. Typing 9, 9, 1, 1 gives "9911" and enables nothing.
                // The setter never disables, so once enabled the two buttons stay enabled for the
                // dialog's life.
                if ( _unlockCode == "911" )
                {
                    _btnAVCSettings.FocusHelper.Enabled     = true;
                    _btnFileSettings.FocusHelper.Enabled    = true;
                }
            }
        }


    
        //                                                                          Interface
        public          UIDialogManager    Manager
        {
            get => _manager;
            private set => _manager = value;
        }
        
        /// <summary>
        /// Names the source attached to every message written by `Log`.
        /// </summary>
        private         LogMessageSource _logSource = new LogMessageSource(  "AMS/Landarex", "Setup/Video"  );
        /// <summary>
        /// Public field behind `LogFilter`, initialised to ERROR.
        /// </summary>
        public          LogLevel         _logFilter = LogLevel.ERROR;
        public          LogMessageSource  LogSource
        {
            get => _logSource;
            set => _logSource = value;
        }
        public          LogLevel          LogFilter
        {
            get => _logFilter;
            set => _logFilter = value;
        }
        
        /// <summary>
        /// Messages whose level compares lower than the current filter are dropped; the others go
        /// to the shared `Logger` instance with this dialog's source.
        /// </summary>
        protected       void              Log(   string message,  LogLevel level = LogLevel.INFO )
        {
            if ( level < _logFilter )
            {
                return ;
            }
            Logger.GetInstance().Log( new LogMessage( _logSource, message, level ) );
        }
    }
}
