/*
 * A parental-level picker dialog: it shows twelve rating buttons in a four-column, three-row grid,
 * and closing it returns the rating the user chose. The constructor gives each button a grid cell,
 * a label and icon, and its neighbours for keyboard or remote navigation. It also wires focus
 * handlers that update the description text and zoom the button, plus a click handler that closes
 * the dialog with that button's rating. Input actions are passed to the shared UIDialog routines
 * through the focus manager. The layout is sized from the height it is given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.Media.Generic;
using Alvotor.Logging;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.ParentalControl
{
    public partial class UIDSetupParentalLevel : UserControl, IUIDialog, IActionPerformer
    {
        // Internal Data
        private readonly UIDialogHelper _helper;
        /// <summary>
        /// Set only once, in the constructor, through the private Manager setter; the skin lookup
        /// at the end of the constructor depends on it.
        /// </summary>
        private UIDialogManager _manager;

        // Private Member Objects
        private readonly UIDFocusManager _focusMgr = new UIDFocusManager();
        /// <summary>
        /// Grid cells use odd columns 1, 3, 5, 7 and rows 3, 5, 7, so the twelve buttons fill
        /// exactly four columns by three rows; the exact cells are assigned in the constructor.
        /// </summary>
        private readonly UIDEButton _btnRatingRemove = new UIDEButton();
        private readonly UIDEButton _btnRatingTVY = new UIDEButton();
        private readonly UIDEButton _btnRatingTVY7 = new UIDEButton();
        private readonly UIDEButton _btnRatingG = new UIDEButton();
        private readonly UIDEButton _btnRatingPG = new UIDEButton();
        private readonly UIDEButton _btnRatingPG13 = new UIDEButton();
        private readonly UIDEButton _btnRatingTV14 = new UIDEButton();
        private readonly UIDEButton _btnRatingR = new UIDEButton();
        private readonly UIDEButton _btnRatingTVMA = new UIDEButton();
        private readonly UIDEButton _btnRatingNC17 = new UIDEButton();
        private readonly UIDEButton _btnRatingUR = new UIDEButton();
        private readonly UIDEButton _btnRatingX = new UIDEButton();

        // Private Logging Variables
        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/ParentalLevel");
        /// <summary>
        /// Log drops any message whose level, as an integer, is below this value; the LogFilter
        /// property reads and writes the same field.
        /// </summary>
        public  LogLevel         _logFilter = LogLevel.Normal;

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public UIDSetupParentalLevel(UIDialogManager manager)
        {
            // Runs first so the XAML elements used below (Host, _border, _txtbDescription) exist
            // before any button is added or styled.
            InitializeComponent();

            // Initialize Controls
            _helper = new UIDialogHelper(this);

            // Attach Objects
            if (null == manager)
                throw new ArgumentNullException("manager");
            // The null check comes before this assignment, so Manager is never null once the
            // constructor finishes.
            Manager = manager;

            // Prepare Buttons
            _btnRatingRemove.Name = "btnRatingRemove";
            // Each button's Name must be set before ConfigureButton, because ConfigureButton
            // registers the button under that name.
            ConfigureButton(_btnRatingRemove, 1, 3, "Remove", null);
            // Peer order is north, south, east, west, prev, next. North and south wrap within a
            // column: Remove sits at the top of column 1, so its north is TVMA at the bottom. East
            // and west follow reading order and wrap from the last button back to the first, so
            // Remove's west is X.
            ConfigurePeers(_btnRatingRemove, _btnRatingTVMA, _btnRatingPG, _btnRatingTVY, _btnRatingX, _btnRatingX, _btnRatingTVY);
            // While focused, the button is zoomed to 1.2 times its size and the message is shown
            // in the description line.
            ConfigureFocus(_btnRatingRemove, 1.2, "Remove restriction (show everything)");
            // This must come after ConfigureButton, which always sets the image-with-label mode and would
            // overwrite it.
            _btnRatingRemove.Mode = UIDEButton.ButtonMode.LabelSouth;
            // Remove closes with NotRated, so choosing it places no limit on playback.
            _btnRatingRemove.OnClick += () => Helper.Close(true, AudienceRating.NotRated);

            _btnRatingTVY.Name = "btnRatingTVY";
            ConfigureButton(_btnRatingTVY , 3, 3, "TV-Y" , ResourceTool.GetURI(IconIDs.ICON_RATING_TVY));
            // This is the top row, so north wraps to NC-17, the bottom button of the same column.
            ConfigurePeers(_btnRatingTVY, _btnRatingNC17, _btnRatingPG13, _btnRatingTVY7, _btnRatingRemove, _btnRatingRemove, _btnRatingTVY7);
            ConfigureFocus(_btnRatingTVY, 1.2, "Show TV-Y and friendlier content");
            _btnRatingTVY.OnClick += () => Helper.Close(true, AudienceRating.TVY);

            _btnRatingTVY7.Name = "btnRatingTVY7";
            ConfigureButton(_btnRatingTVY7 , 5, 3, "TV-Y7", ResourceTool.GetURI(IconIDs.ICON_RATING_TVY7));
            ConfigurePeers(_btnRatingTVY7, _btnRatingUR, _btnRatingTV14, _btnRatingG, _btnRatingTVY, _btnRatingTVY, _btnRatingG);
            ConfigureFocus(_btnRatingTVY7, 1.2, "Show TV-Y7 and friendlier content");
            _btnRatingTVY7.OnClick += () => Helper.Close(true, AudienceRating.TVY7);

            _btnRatingG.Name = "btnRatingG";
            ConfigureButton(_btnRatingG    , 7, 3, "G"    , ResourceTool.GetURI(IconIDs.ICON_RATING_G));
            // G ends the first row, so east and next move on to PG, the first button of the next
            // row.
            ConfigurePeers(_btnRatingG, _btnRatingX, _btnRatingR, _btnRatingPG, _btnRatingTVY7, _btnRatingTVY7, _btnRatingPG);
            ConfigureFocus(_btnRatingG, 1.2, "Show G and friendlier content");
            _btnRatingG.OnClick += () => Helper.Close(true, AudienceRating.G);

            _btnRatingPG.Name = "btnRatingPG";
            ConfigureButton(_btnRatingPG   , 1, 5, "PG"   , ResourceTool.GetURI(IconIDs.ICON_RATING_PG));
            ConfigurePeers(_btnRatingPG, _btnRatingRemove, _btnRatingTVMA, _btnRatingPG13, _btnRatingG, _btnRatingG, _btnRatingPG13);
            ConfigureFocus(_btnRatingPG, 1.2, "Show PG and friendlier content");
            _btnRatingPG.OnClick += () => Helper.Close(true, AudienceRating.PG);

            _btnRatingPG13.Name = "btnRatingPG13";
            ConfigureButton(_btnRatingPG13 , 3, 5, "PG-13", ResourceTool.GetURI(IconIDs.ICON_RATING_PG13));
            ConfigurePeers(_btnRatingPG13, _btnRatingTVY, _btnRatingNC17, _btnRatingTV14, _btnRatingPG, _btnRatingPG, _btnRatingTV14);
            ConfigureFocus(_btnRatingPG13, 1.2, "Show PG-13 and friendlier content");
            _btnRatingPG13.OnClick += () => Helper.Close(true, AudienceRating.PG13);

            _btnRatingTV14.Name = "btnRatingTV14";
            ConfigureButton(_btnRatingTV14 , 5, 5, "TV-14", ResourceTool.GetURI(IconIDs.ICON_RATING_TV14));
            ConfigurePeers(_btnRatingTV14, _btnRatingTVY7, _btnRatingUR, _btnRatingR, _btnRatingPG13, _btnRatingPG13, _btnRatingR);
            ConfigureFocus(_btnRatingTV14, 1.2, "Show TV-14 and friendlier content");
            _btnRatingTV14.OnClick += () => Helper.Close(true, AudienceRating.TV14);

            _btnRatingR.Name = "btnRatingR";
            ConfigureButton(_btnRatingR     , 7, 5, "R"    , ResourceTool.GetURI(IconIDs.ICON_RATING_R));
            ConfigurePeers(_btnRatingR, _btnRatingG, _btnRatingX, _btnRatingTVMA, _btnRatingTV14, _btnRatingTV14, _btnRatingTVMA);
            ConfigureFocus(_btnRatingR, 1.2, "Show R and friendlier content");
            _btnRatingR.OnClick += () => Helper.Close(true, AudienceRating.R);

            _btnRatingTVMA.Name = "btnRatingTVMA";
            ConfigureButton(_btnRatingTVMA  , 1, 7, "TV-MA", ResourceTool.GetURI(IconIDs.ICON_RATING_TVMA));
            ConfigurePeers(_btnRatingTVMA, _btnRatingPG, _btnRatingRemove, _btnRatingNC17, _btnRatingR, _btnRatingR, _btnRatingNC17);
            ConfigureFocus(_btnRatingTVMA, 1.2, "Show TV-MA and friendlier content");
            _btnRatingTVMA.OnClick += () => Helper.Close(true, AudienceRating.TVMA);

            _btnRatingNC17.Name = "btnRatingNC17";
            ConfigureButton(_btnRatingNC17  , 3, 7, "NC-17", ResourceTool.GetURI(IconIDs.ICON_RATING_NC17));
            ConfigurePeers(_btnRatingNC17, _btnRatingPG13, _btnRatingTVY, _btnRatingUR, _btnRatingTVMA, _btnRatingTVMA, _btnRatingUR);
            ConfigureFocus(_btnRatingNC17, 1.2, "Show NC-17 and friendlier content");
            _btnRatingNC17.OnClick += () => Helper.Close(true, AudienceRating.NC17);

            _btnRatingUR.Name = "btnRatingUR";
            ConfigureButton(_btnRatingUR    , 5, 7, "Unrated", ResourceTool.GetURI(IconIDs.ICON_RATING_UR));
            ConfigurePeers(_btnRatingUR, _btnRatingTV14, _btnRatingTVY7, _btnRatingX, _btnRatingNC17, _btnRatingNC17, _btnRatingX);
            ConfigureFocus(_btnRatingUR, 1.2, "Show Unrated and friendlier content");
            _btnRatingUR.OnClick += () => Helper.Close(true, AudienceRating.Unrated);

            _btnRatingX.Name = "btnRatingX";
            ConfigureButton(_btnRatingX     , 7, 7, "X", ResourceTool.GetURI(IconIDs.ICON_RATING_X));
            // X is the last cell, so east, next and south all lead back to Remove, which closes
            // the navigation loop.
            ConfigurePeers(_btnRatingX, _btnRatingR, _btnRatingG, _btnRatingRemove, _btnRatingUR, _btnRatingUR, _btnRatingRemove);
            ConfigureFocus(_btnRatingX, 1.2, "Show X and friendlier content");
            _btnRatingX.OnClick += () => Helper.Close(true, AudienceRating.X);

            // Set Default Focus
            FocusMgr.Set(_btnRatingRemove);

            // Style Dialog Box
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void ConfigureButton(UIDEButton button, int column, int row, string label, Uri enabledUri)
        {
            // A null button is skipped without error.
            if (null == button)
                return;

            // Define button identity
            button.Configure(column, row, label, enabledUri, null, null);
            // Registers the button in this control's name scope under the Name set just before the
            // call.
            button.RegisterName(button.Name, this);

            // Define button mode
            button.Mode = UIDEButton.ButtonMode.ImageWithLabelSouth;

            // Add child elements
            Host.Children.Add(button);
            // Buttons join the focus manager in constructor order, starting with Remove, which is
            // also given the default focus.
            FocusMgr.Add(button);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            // A null button is skipped; null peers are passed on to SetPeers unchanged.
            if (null == button)
                return;

            // Define peers
            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void ConfigureFocus(IUIDEFocusable focusable, double zoomFactor, string message)
        {
            if (null == focusable)
                return;

            // Wire events
            focusable.FocusHelper.OnFocusGained += delegate(IUIDEFocusable sender)
            {
                // The description keeps the last focused button's message; nothing clears it when
                // focus is lost.
                _txtbDescription.Text = message;
                Storyboard sbZoom = UIDEFocusable.ZoomButtonIn(focusable, zoomFactor);
                // The zoom helper may return no storyboard, in which case no animation runs but
                // the text is still updated.
                if (null != sbZoom)
                    sbZoom.Begin(this);
            };
            focusable.FocusHelper.OnFocusLost += delegate(IUIDEFocusable sender)
            {
                // Zooms out with the same factor used to zoom in, so the button returns to its
                // normal size.
                Storyboard sbZoom = UIDEFocusable.ZoomButtonOut(focusable, zoomFactor);
                if (null != sbZoom)
                    sbZoom.Begin(this);
            };
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        // Layout

        public void PerformLayout(double height, double width)
        {
            // double.Equals treats NaN as equal to NaN, so this check does catch an unmeasured
            // height.
            if (height.Equals(double.NaN))
                return;
            if (width.Equals(double.NaN))
                return;
            // Sizes of 50 or less are ignored, so the dialog keeps its previous size.
            if (50.0 >= height)
                return;
            if (50.0 >= width)
                return;

            // The dialog's size depends only on the height, with width kept at 1.5 times the
            // dialog height. For a height of 720, Height is 360, Width 540, corner radius 18 and
            // border thickness 7.2. The width argument is used only by the focus manager.
            this.Height       = height * 0.50;
            this.Width        = this.Height * 1.50;
            _border.CornerRadius    = new CornerRadius(height / 40.0);
            _border.BorderThickness = new Thickness(height / 100.0);

            // The full available height and width go to the focus manager, not the dialog's
            // reduced size.
            _focusMgr.PerformLayout(height, width);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        // Action Handling

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            // The shared routine acts on this dialog's helper and focus manager, for example by
            // moving focus between the peers set in the constructor.
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            // Runs after every action, handled or not, so the message is always marked consumed
            // once it reaches this dialog.
            UIDialog.ConsumeAction(actionReqMsg);
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        public UIDialogManager Manager
        {
            get { return _manager; }
            // Private so the manager can be set only in the constructor.
            private set { _manager = value; }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////

        // Logging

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

        protected void Log(string message, LogLevel level = LogLevel.Relaxed)
        {
            // The default level is Relaxed, so a plain Log(message) call is written only when the
            // filter's integer value is no higher than Relaxed's.
            if ((int)level < (int)_logFilter)
                return;
            // Each message is tagged with this dialog's log source and sent to the shared logger
            // instance.
            Alvotor.Logging.Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
    }
}
