using System;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Disc
{
    /// <summary>
    /// The DVD and Blu-ray regions of AnyDVD or Passkey: each region button steps to the next
    /// choice, Apply saves them (DiscRegionChoice) and closes with true, Close closes with false.
    /// </summary>
    public partial class UIDSetupDiscRegions : UserControl, IUIDialog
    {
        #region Vars
        private UIDialogHelper _helper;
        private UIDialogManager _manager;
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        private DiscRegionChoice _choice;
        private bool _passkey;
        private LogLevel _logFilter = LogLevel.Warning;
        #endregion

        #region Controls
        UIDEButton _btnDone = new UIDEButton();
        UIDEButton _btnDvd = new UIDEButton();
        UIDEButton _btnBd = new UIDEButton();
        UIDEButton _btnApply = new UIDEButton();
        #endregion

        #region Properties
        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }
        #endregion

        #region Constructor
        public UIDSetupDiscRegions(UIDialogManager manager, bool passkey) : base()
        {
            InitializeComponent();

            this._helper = new UIDialogHelper(this);

            if (manager == null) throw new ArgumentNullException("manager");
            _manager = manager;
            _passkey = passkey;
            _choice = DiscRegionChoice.FromConfiguration(manager.Core.Config, passkey);

            string product = passkey ? "Passkey" : "AnyDVD";
            _txtbTitle.Text = product + " Regions";

            this.AddButton(_btnDone, "btnDone", 0, "Close", ResourceTool.GetURI(IconIDs.ICON_256_CANCEL), ResourceTool.GetURI(IconIDs.ICON_256_CANCEL_DISABLED),
                           "Keep the regions as they are", delegate () { Helper.Close(false); });
            this.AddButton(_btnDvd, "btnDvd", 1, "", null, null,
                           "Choose the next DVD region", delegate () { _choice.NextDvdRegion(); ShowChoice(); });
            this.AddButton(_btnBd, "btnBd", 2, "", null, null,
                           passkey ? "Choose the next Blu-ray region" : "Turn Blu-ray region removal on or off", delegate () { _choice.NextBdRegion(); ShowChoice(); });
            this.AddButton(_btnApply, "btnApply", 3, "Apply", ResourceTool.GetURI(IconIDs.ICON_256_APPLY), ResourceTool.GetURI(IconIDs.ICON_256_APPLY_DISABLED),
                           $"Save the regions for {product}", delegate () { Apply(); });
            _btnDone.FocusHelper.SetPeers(null, null, _btnDvd, null, _btnApply, _btnDvd);
            _btnDvd.FocusHelper.SetPeers(null, null, _btnBd, _btnDone, _btnDone, _btnBd);
            _btnBd.FocusHelper.SetPeers(null, null, _btnApply, _btnDvd, _btnDvd, _btnApply);
            _btnApply.FocusHelper.SetPeers(null, null, null, _btnBd, _btnBd, _btnDone);

            ShowChoice();
            _txtbStatus.Text = "Waiting for user action.";
            this.FocusMgr.Set(_btnDvd);

            manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }
        #endregion

        #region Methods
        public void PerformLayout(double height, double width)
        {
            // Unmeasured or tiny hosts are skipped; the dialog takes 40% x 60% of the host.
            if (double.IsNaN(height) || double.IsNaN(width) || height <= 50 || width <= 50) return;

            this.Height = height * 0.4;
            this.Width = width * 0.6;
            _border.CornerRadius = new CornerRadius(height / 40);
            _border.BorderThickness = new Thickness(height / 100);
            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        void AddButton(UIDEButton button, string name, int column, string label, Uri enabledUri, Uri disabledUri,
                       string message, UIDEButton.ClickDelegate onClick)
        {
            button.Name = name;
            button.Mode = (enabledUri == null) ? UIDEButton.ButtonMode.LabelSouth : UIDEButton.ButtonMode.ImageWithLabelSouth;
            button.Configure(column, 0, label, enabledUri, disabledUri, null);
            button.RegisterName(button.Name, this);
            button.FocusHelper.OnFocusGained += delegate (IUIDEFocusable sender)
            {
                this._txtbDescription.Text = message;
            };
            button.OnClick += onClick;
            this.FocusMgr.Add(button);
            gridButtons.Children.Add(button);
        }

        void ShowChoice()
        {
            _btnDvd.Label = "DVD Region " + _choice.DvdRegion;
            _btnBd.Label = (_passkey ? "BD Region " : "BD Region Removal ") + _choice.BdRegion;
        }

        /// <summary>
        /// Saves the choice; when Passkey's settings cannot be written the dialog stays open with
        /// the error (the configuration already holds the choice).
        /// </summary>
        void Apply()
        {
            try
            {
                _choice.Save(_manager.Core.Config);
            }
            catch (Exception ex)
            {
                _manager.Core.OverlayManager.Show_ManagingPasskey("Regions", "Failed", ex, _manager.Core.Config.UIOverlay_WarningTimeout);
                _txtbStatus.Text = $"Regions not written to Passkey ({ex.Message})";
                _txtbStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                return;
            }
            Helper.Close(true);
        }
        #endregion
    }
}
