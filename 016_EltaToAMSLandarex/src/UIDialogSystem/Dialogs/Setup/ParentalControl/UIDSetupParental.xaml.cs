/*
 * A modal setup dialog for editing a parental password and the highest allowed audience rating,
 * which hands both back to whoever opened it. The constructor places a text edit and two buttons
 * on the Host grid, adds each to the focus manager, links them into a focus cycle and seeds them
 * from Manager.Core.Config. The rating button opens a level dialog, and a successful result from
 * it updates Rating, which restyles that button. PerformAction passes input to the shared dialog
 * handler, opens a full keyboard for a focused text edit when Enter is pressed, and then consumes
 * the action. Apply closes the dialog with a Settings object holding the current text and rating.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.Media.Generic;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.ParentalControl
{
    /// <summary>
    /// Interaction logic for UIDSetupParental.xaml
    /// </summary>
    public partial class UIDSetupParental : UserControl, IUIDialog, IActionPerformer
    {
        /// <summary>
        /// Created in the constructor around this control; the opener subscribes to its OnClosed,
        /// and Apply calls Close on it.
        /// </summary>
        private UIDialogHelper _helper;
        private UIDialogManager _manager;
        /// <summary>
        /// Holds every element added by ConfigureTextEdit and ConfigureButton, and decides which of
        /// them receives input.
        /// </summary>
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private UIDETextEdit _txtPassword = new UIDETextEdit();
        private UIDEButton _btnRating = new UIDEButton();
        private UIDEButton _btnApply = new UIDEButton();
        /// <summary>
        /// Backing store for Rating; it is written only through that property, so the button's look
        /// stays in step with the value.
        /// </summary>
        private AudienceRating _rating;

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/ParentalAccess");
        /// <summary>
        /// Public, and also exposed through LogFilter; Log drops any message whose level compares
        /// below it.
        /// </summary>
        public LogLevel _logFilter = LogLevel.NORMAL;

        /// <summary>
        /// Creates a new instance with the modal dialog helper.
        /// </summary>
        public UIDSetupParental(UIDialogManager manager)
        {
            // Initialize XAML
            InitializeComponent();

            // Initialize dialog helper
            _helper = new UIDialogHelper(this);

            // Initialize other elements

            if (manager == null) throw new ArgumentNullException("manager");
            // Must be set before the configuration below, which reads Manager.Core.Config.
            // InitializeComponent and the helper have already run before the null check can throw.
            Manager = manager;

            // txtPassword
            _txtPassword.Name = "txtPassword";
            ConfigureTextEdit(_txtPassword, 3, 3, Manager.Core.Config.ParentalPassword);
            // The three elements form a vertical cycle: password goes down to rating, rating to
            // apply, and apply back to password. Up and previous go the reverse way, and left and
            // right have no peer.
            ConfigurePeers(_txtPassword, _btnApply, _btnRating, null, null, _btnApply, _btnRating);
            ConfigureFocus(_txtPassword, "A password required to edit or remove the rating restriction.");

            // btnRating
            _btnRating.Name = "btnRating";
            // The label is left empty here; the Rating assignment below supplies the label, icon
            // and mode.
            ConfigureButton(_btnRating, 3, 5, "", null, null);
            ConfigurePeers(_btnRating, _txtPassword, _btnApply, null, null, _txtPassword, _btnApply);
            ConfigureFocus(_btnRating, "Only content of this rating (or \"friendlier\") will be available.");
            _btnRating.OnClick += delegate
            {
                // If no level dialog is returned, nothing is subscribed and the click does
                // nothing. The close handler is attached after the dialog has opened.
                IUIDialog dialog = Manager.Open_Setup_Parental_Level();
                if (dialog == null) return;
                dialog.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                {
                    // Ignores closes from any dialog that is not the level dialog.
                    if (!(sender is UIDSetupParentalLevel)) return;
                    if (success && data is AudienceRating)
                    {
                        // Assigned through the property so the button shows the newly chosen
                        // rating.
                        Rating = (AudienceRating)data;
                    }
                };
            };
            // Runs after _btnRating has been configured, so the setter's label and icon are
            // applied to the placed button.
            Rating = Manager.Core.Config.ParentalRating;

            // btnApply
            _btnApply.Name = "btnApply";
            // The display mode is set before Configure, which receives the enabled and disabled
            // apply icons.
            _btnApply.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;
            ConfigureButton(_btnApply, 3, 7, "Apply", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED));
            ConfigurePeers(_btnApply, _btnRating, _txtPassword, null, null, _btnRating, _txtPassword);
            ConfigureFocus(_btnApply, "Apply changes to parental restrictions");
            _btnApply.OnClick += delegate
            {
                // Closes with success and returns the raw password text, which may be empty,
                // together with the rating currently shown.
                Helper.Close(true, new Settings(_txtPassword.Text, Rating));
            };

            // Set initial focus
            _focusMgr.Set(_txtPassword);

            // Apply background texture
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        #region IUIDialog Members
        public UIDialogHelper Helper
        {
            get
            {
                return _helper;
            }
        }

        /// <summary>
        /// Skips sizing for NaN or tiny sizes. Double.Equals treats NaN as equal to NaN, unlike ==.
        /// For example, 1080 by 1920 gives a 432 by 768 dialog, a corner radius of 27 and a border
        /// thickness of 10.8.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (double.NaN.Equals(height)) return;
            if (double.NaN.Equals(width)) return;
            if (height <= 50) return;
            if (width <= 50) return;

            this.Height = height * 0.4;
            this.Width = width * 0.4;
            _border.CornerRadius = new CornerRadius(height / 40.0);
            _border.BorderThickness = new Thickness(height / 100.0);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The shared handler runs first and may mark the message handled, in which case the
            // keyboard branch below is skipped.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);

            // Open a keyboard for each text element, if the select button was pressed
            if (!actionReqMsg.Handled && (actionReqMsg.Action == PlayerAction.Enter) && (actionReqMsg.Direction == PlayerActionDirection.Down))
            {
                // We should only handle the select button on text elements
                if (FocusMgr.Focused is UIDETextEdit)
                {
                    // The as-cast cannot yield null after the is-check, but edit is still
                    // null-checked before use.
                    UIDETextEdit edit = FocusMgr.Focused as UIDETextEdit;
                    if (edit != null)
                    {
                        // When the dialog closes, update the text element
                        UIDKeyboardFull keyboard = (UIDKeyboardFull)Manager.Open_Keyboard_Full("Enter the password", edit.Text);
                        // Copies the edit's masking and filtering settings so the keyboard field
                        // behaves like the field it edits; a password char keeps the text hidden
                        // there too.
                        keyboard.InputField.WantTabs = edit.WantTabs;
                        keyboard.InputField.PasswordChar = edit.PasswordChar;
                        keyboard.InputField.FilterAction = edit.FilterAction;
                        keyboard.InputField.FilterKeypress = edit.FilterKeypress;
                        keyboard.InputField.Text = edit.Text;
                        keyboard.Helper.OnClosed += delegate(IUIDialog sender, bool success, object data)
                        {
                            // Only a successful close that returns a string replaces the text; a
                            // cancel leaves the edit unchanged.
                            if (success && data is string)
                            {
                                edit.Text = (string)data;
                            }
                        };
                    }
                }
            }

            // Consume all input
            UIDialog.ConsumeAction(actionReqMsg);
        }
        #endregion

        #region IActionPerformer Members
        public Alvotor.Logging.LogMessageSource LogSource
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

        public Alvotor.Logging.LogLevel LogFilter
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
        /// The default level is DEBUG; whether a DEBUG message passes depends on how it compares
        /// with the current filter.
        /// </summary>
        protected void Log(string message, Alvotor.Logging.LogLevel level = Alvotor.Logging.LogLevel.DEBUG)
        {
            if (level < _logFilter)
            {
                return;
            }

            // Each message that passes is sent to the shared Logger instance, tagged with this
            // dialog's log source.
            Alvotor.Logging.Logger.GetInstance().Log(new Alvotor.Logging.LogMessage(_logSource, message, level));
        }
        #endregion

        #region Properties - IUIDialog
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

        public UIDFocusManager FocusMgr
        {
            get
            {
                return _focusMgr;
            }
        }
        #endregion

        #region Properties - UIDSetupParental
        /// <summary>
        /// The setter stores the value, then gives the button a label, icon and mode for each
        /// listed rating. NotRated shows the text "No Restriction" with no icon. A value with no
        /// case keeps the button's previous look even though _rating changes.
        /// </summary>
        protected AudienceRating Rating
        {
            get
            {
                return _rating;
            }
            set
            {
                _rating = value;

                switch (_rating)
                {
                    case AudienceRating.NotRated:     _btnRating.Label = "No Restriction"; _btnRating.EnabledUri = null; _btnRating.Mode = UIDEButton.ButtonMode.LabelSouth; break;

                    case AudienceRating.X:          _btnRating.Label = "X"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_X); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.Unrated:    _btnRating.Label = "Unrated"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_UR); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.NC17:       _btnRating.Label = "NC-17"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_NC17); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.TVMA:       _btnRating.Label = "TV-MA"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_TVMA); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.R:          _btnRating.Label = "R"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_R); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.TV14:       _btnRating.Label = "TV-14"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_TV14); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;    
                    case AudienceRating.PG13:       _btnRating.Label = "PG-13"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_PG13); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.PG:         _btnRating.Label = "PG"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_PG); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.G:          _btnRating.Label = "G"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_G); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.TVY7:       _btnRating.Label = "TV-Y7"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_TVY7); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                    case AudienceRating.TVY:        _btnRating.Label = "TV-Y"; _btnRating.EnabledUri = ResourceTool.GetURI(IconIDs.ICON_RATING_TVY); _btnRating.Mode = UIDEButton.ButtonMode.Image; break;
                }
            }
        }
        #endregion

        #region Methods - UIDSetupParental
        /// <summary>
        /// Does nothing for a null edit. Otherwise it configures the grid cell and text, registers
        /// the name in this control's scope, adds the edit to Host and makes it focusable.
        /// </summary>
        private void ConfigureTextEdit(UIDETextEdit textedit, int column, int row, string text)
        {
            if (textedit == null) return;

            textedit.Configure(column, row, text);
            textedit.RegisterName(textedit.Name, this);
            Host.Children.Add(textedit);
            FocusMgr.Add(textedit);
        }

        /// <summary>
        /// The same steps as ConfigureTextEdit, with a label, an enabled and disabled icon, and a
        /// null final argument passed to Configure.
        /// </summary>
        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri, Uri disabledUri)
        {
            if (button == null) return;

            button.Configure(column, row, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            Host.Children.Add(button);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// The arguments follow SetPeers' order: north, south, east, west, previous and next. Null
        /// peers mean no move in that direction.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null) return;

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        /// <summary>
        /// Each time the element gains focus, the description text is replaced with the message
        /// captured here. Nothing clears it when focus is lost.
        /// </summary>
        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null) return;

            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                _txtbDescription.Text = message;
            };
        }
        #endregion

        /// <summary>
        /// Represents the return data for the Parental Control UIDialog.
        /// </summary>
        public class Settings
        {
            #region Properties - Settings
            /// <summary>
            /// The setters are private, so a Settings is fixed once constructed.
            /// </summary>
            public string Password
            {
                get
                {
                    return _password;
                }
                private set
                {
                    _password = value;
                }
            }

            public AudienceRating Rating
            {
                get
                {
                    return _rating;
                }
                private set
                {
                    _rating = value;
                }
            }
            #endregion
            #region Fields - Settings
            /// <summary>
            /// Starts as empty text, but the constructor always overwrites it, and a null password
            /// is stored as null.
            /// </summary>
            private string _password = "";
            private AudienceRating _rating;
            #endregion

            #region Constructors - Settings
            /// <summary>
            /// Creates a new instance to represent the settings with the specified values.
            /// </summary>
            public Settings(string password, AudienceRating rating)
            {
                // Stores both values without checking them; the rating can be any AudienceRating,
                // including NotRated.
                Password = password;
                Rating = rating;
            }
            #endregion
        }
    }
}
