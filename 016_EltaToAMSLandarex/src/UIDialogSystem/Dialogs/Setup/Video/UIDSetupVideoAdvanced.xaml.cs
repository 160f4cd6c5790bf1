/*
 * Builds a setup dialog with two check boxes that toggle the video advanced-menus and
 * multi-program-resume settings on the shared configuration. It also shows a description of the
 * focused box's current setting. The constructor adds each box to the focus manager and the grid
 * host, links the two as focus peers, and wires their state and focus events. It then checks each
 * box from the configuration while a local flag holds the state handler back. PerformLayout sizes
 * the dialog and border from the host size and forwards the size to the focus manager, and
 * PerformAction passes each request to the shared dialog handler and then consumes it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Alvotor.Logging;

using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.PelvaVia;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Setup.Video
{
    /// <summary>
    /// Interaction logic for UIDSetupVideoAdvanced.xaml
    /// </summary>
    public partial class UIDSetupVideoAdvanced : UserControl, IUIDialog
    {
        #region IUIDialog Members

        private UIDialogHelper _helper;
        public UIDialogHelper Helper { get { return _helper; } }

        /// <summary>
        /// Returns without changes when either size is NaN or is 50 or less, so the last valid size
        /// is kept; Double.Equals is used because it matches NaN, which == never does. Otherwise
        /// the dialog takes 30% of the height and 40% of the width, and the border scales with
        /// height: for 800 by 1000 the dialog becomes 240 by 400, with corner radius 20 and
        /// thickness 8.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            //
            // Verify dimensions
            //
            if (height.Equals(Double.NaN))
                return;

            if (width.Equals(Double.NaN))
                return;

            if (height <= 50)
                return;

            if (width <= 50)
                return;

            //
            // Resize, as needed
            //
            this.Height = height * 0.30;
            this.Width = width * 0.4;
            
            _border.CornerRadius = new CornerRadius(height / 40.0);
            _border.BorderThickness = new Thickness(height / 100.0);

            //
            // Pass layout to focus manager
            //            
            _focusMgr.PerformLayout(height, width);
        }

        /// <summary>
        /// The request goes to the shared dialog handler with this dialog's helper and focus
        /// manager, and is then marked consumed in every case.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        #region IActionPerformer Members

        public UIDialogManager Manager
        {
            get;
            private set;
        }

        #endregion

        #region Properties

        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDFocusManager FocusMgr { get { return _focusMgr; } }

        private UIDECheckBox _cbxAdvancedMenus = new UIDECheckBox();
        private UIDECheckBox _cbxMultiProgramResume = new UIDECheckBox();

        #endregion

        #region Constructor

        public UIDSetupVideoAdvanced(UIDialogManager manager)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null)
                throw new ArgumentNullException("manager");

            this.Manager = manager;

            Manager.Core.Config.PropertyChanged += new PropertyChangedEventHandler(Config_PropertyChanged);

            //===============================//
            // init
            //
            //  Advanced Menus
            //===============================//
            bool updatingAdvancedMenus = false;

            _cbxAdvancedMenus.Name = "btnAdvancedMenus";
            _cbxAdvancedMenus.Mode = UIDECheckBox.ButtonMode.ImageWithLabelEast;
            ConfigureCheckBox(_cbxAdvancedMenus, 3, 3, "Display");
            // Down, previous and next from this box all lead to the multi-program-resume box, and
            // that box points up, previous and next back here, so focus moves only between the
            // two.
            ConfigurePeers(_cbxAdvancedMenus, null, _cbxMultiProgramResume, null, null, _cbxMultiProgramResume, _cbxMultiProgramResume);
            Host.Children.Add(_cbxAdvancedMenus);

            // The handler flips the stored setting instead of copying isChecked, so each state
            // change counts as one toggle. The updating flag makes a change raised during the
            // initial SetChecked return before flipping, which would otherwise invert the loaded
            // setting.
            _cbxAdvancedMenus.OnStateChange += (sender, isChecked) =>
            {
                if (updatingAdvancedMenus)
                    return;

                Manager.Core.Config.VideoShowAdvancedMenus = !Manager.Core.Config.VideoShowAdvancedMenus;
                AdvancedMenuDescription();
            };

            // On focus the description is rebuilt from the stored value, so it always names the
            // current setting rather than a fixed text.
            _cbxAdvancedMenus.FocusHelper.OnFocusGained += (focusable) =>
            {
                AdvancedMenuDescription();
            };

            // The flag brackets SetChecked so the box shows the stored value without the handler
            // above writing it back.
            updatingAdvancedMenus = true;
            _cbxAdvancedMenus.SetChecked(Manager.Core.Config.VideoShowAdvancedMenus);
            updatingAdvancedMenus = false;

            //===============================//
            // init
            //
            //  Multi-Program Resume
            //===============================//
            bool updatingMultiProgramResume = false;

            _cbxMultiProgramResume.Name = "btnAdvancedMenus";
            _cbxMultiProgramResume.Mode = UIDECheckBox.ButtonMode.ImageWithLabelEast;
            ConfigureCheckBox(_cbxMultiProgramResume, 3, 5, "Allow");
            ConfigurePeers(_cbxMultiProgramResume, _cbxAdvancedMenus, null, null, null, _cbxAdvancedMenus, _cbxAdvancedMenus);
            Host.Children.Add(_cbxMultiProgramResume);

            _cbxMultiProgramResume.OnStateChange += (sender, isChecked) =>
            {
                if (updatingMultiProgramResume)
                    return;

                Manager.Core.Config.VideoAllowMultiProgramResume = !Manager.Core.Config.VideoAllowMultiProgramResume;
                MultiProgramResumeDescription();
            };

            _cbxMultiProgramResume.FocusHelper.OnFocusGained += (focusable) =>
            {
                MultiProgramResumeDescription();
            };

            updatingMultiProgramResume = true;
            _cbxMultiProgramResume.SetChecked(Manager.Core.Config.VideoAllowMultiProgramResume);
            updatingMultiProgramResume = false;


            // Initial focus goes to the advanced-menus box, and the skin background is applied
            // once all controls are in place.
            FocusMgr.Set(_cbxAdvancedMenus);
            Manager.Core.SkinManager.ApplyBackground(_border, UISkinStyle.Dialog);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Places the box at the given grid column and row with its label, registers its name with
        /// this dialog, and adds it to the focus manager so it takes part in navigation; a null box
        /// is ignored.
        /// </summary>
        private void ConfigureCheckBox(UIDECheckBox button, int column, int row, string label)
        {
            if (button == null)
                return;

            button.Configure(column, row, label);
            button.RegisterName(button.Name, this);
            FocusMgr.Add(button);
        }

        /// <summary>
        /// Neighbours are passed in the order north, south, east, west, previous, next; a null
        /// button is ignored.
        /// </summary>
        private void ConfigurePeers(IUIDEFocusable button, IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            if (button == null)
                return;

            button.FocusHelper.SetPeers(north, south, east, west, prev, next);
        }

        private void ConfigureFocus(IUIDEFocusable focusable, string message)
        {
            if (focusable == null)
                return;

            focusable.FocusHelper.OnFocusGained += (sender) =>
            {
                _txtbDescription.Text = message;
            };
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var cfg = sender as Core.Configuration;

            if (cfg == null)
                return;
        }

        /// <summary>
        /// Called after a toggle and on focus gain; the text follows the configuration value, not
        /// the box state.
        /// </summary>
        private void AdvancedMenuDescription()
        {
            if (Manager.Core.Config.VideoShowAdvancedMenus)
                _txtbDescription.Text = "Advanced menus will be displayed";
            else
                _txtbDescription.Text = "Advanced menus will not be displayed";
        }

        private void MultiProgramResumeDescription()
        {
            if (Manager.Core.Config.VideoAllowMultiProgramResume)
                _txtbDescription.Text = "Allow resume of discs with multiple programs";
            else
                _txtbDescription.Text = "Do not allow resume of discs with multiple programs";
        }

        #endregion

        #region Logging

        private LogMessageSource _logSource = new LogMessageSource("AMS/Landarex", "Setup/Video/Advanced");
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        public LogLevel _logFilter = LogLevel.Warning;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        /// <summary>
        /// Levels are compared by enum order; messages ranking below _logFilter are dropped before
        /// reaching the logger singleton.
        /// </summary>
        protected void Log(string message, LogLevel level = LogLevel.Normal)
        {
            //
            // filter
            //
            if (level < _logFilter)
                return;

            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #endregion
    }
}
