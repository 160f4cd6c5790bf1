/*
 * Shows a dialog that lists chapters 1 to count, preselects the current chapter and closes with
 * the chosen chapter number. The text list is built in code, placed into the XAML host grid and
 * registered with the focus manager. Remote-control actions go to the shared UIDialog routine with
 * this dialog's helper and focus manager, then are marked consumed. PerformLayout sizes the dialog
 * from the viewport and passes the same size on to the focus manager, and moving through the list
 * rewrites the description line.
 */
using System;
using System.Collections.Generic;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs
{
    public partial class UIDVPauseSelectChapter : System.Windows.Controls.UserControl, EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.IUIDialog, EltaTo.AMS.Landarex.Control.IActionPerformer
    {
        #region MEMBERS, VARIABLES

        private EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDialogHelper _helper;
        private UIDialogManager _manager;
        /// <summary>
        /// The focus manager holds the list and is the target of the remote-control navigation.
        /// </summary>
        private EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDFocusManager _focusMgr = new EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDFocusManager();
        /// <summary>
        /// This holds the 1-based chapter numbers shown in the list; the list position is always
        /// the chapter number minus one.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<int> _items = new System.Collections.ObjectModel.ObservableCollection<int>();
        private EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList.UIDETextList<int> _list = new EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList.UIDETextList<int>();
        private Alvotor.Logging.LogMessageSource _logSource = new Alvotor.Logging.LogMessageSource("AMS/LandarexVideoPlayer", "Dialog/Pause/Chapter");

        /// <summary>
        /// This public field backs LogFilter. Messages below this level are dropped by Log.
        /// </summary>
        public Alvotor.Logging.LogLevel _logFilter = Alvotor.Logging.LogLevel.INFORMATION;

        #endregion


        #region METHODS

        /// <summary>
        /// When viewport size changes so should control size and layout
        /// </summary>
        /// <param name="height"></param>
        /// <param name="width"></param>
        public void PerformLayout(double height, double width)
        {
            #region Check inputs, return if not valid

            // Invalid sizes are ignored, so the dialog keeps its previous size.
            if (height.Equals(double.NaN) == true)
            {
                return;
            }

            if (width.Equals(double.NaN) == true)
            {
                return;
            }

            // A viewport of 50 or less in either direction is also ignored.
            if (height <= (2 * 25))
            {
                return;
            }

            if (width <= (2 * 25))
            {
                return;
            }

            #endregion

            #region Resize dialog

            double PIXEL_GAP = 0;

            // The dialog takes 40% of the viewport height and 30% of its width; for example, 1080
            // by 1920 gives 432 by 576.
            this.Height = ((height - PIXEL_GAP) * 0.40);
            this.Width = ((width - PIXEL_GAP) * 0.30);

            #endregion


            #region Style,style the border radius, thickness

            // The border style scales with the viewport height; for example, 1080 gives a radius
            // of 27 and a thickness of 10.8.
            _border.CornerRadius = new System.Windows.CornerRadius(height/40);
            _border.BorderThickness = new System.Windows.Thickness(height/100);

            #endregion


            #region Layout elements

            // The viewport size, not the dialog size, is passed on to the elements.
            this.FocusMgr.PerformLayout(height, width);

            #endregion
        }


        /// <summary>
        /// When a button on the remote has been pressed
        /// </summary>
        /// <param name="actionReqMsg"></param>
        public void PerformAction(Control.ActionRequestMessage actionReqMsg)
        {
            // The shared dialog routine acts on the message first, then it is consumed so the
            // action is not handled again elsewhere.
            EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDialog.ConsumeAction(actionReqMsg);
        }


        /// <summary>
        /// Log a message using own message source, if level passes the log filter
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        protected void Log(String message, Alvotor.Logging.LogLevel level = Alvotor.Logging.LogLevel.DEBUG)
        {
            // Levels below the filter return early; with the default INFORMATION filter, the
            // default DEBUG calls are dropped.
            if (level < _logFilter)
            {
                return;
            }

            Alvotor.Logging.Logger.GetInstance(Alvotor.Logging.Logger.INSTANCE_DEFAULT).Log(new Alvotor.Logging.LogMessage(_logSource, message, level, -1));
        }

        #endregion




        #region PROPERTIES

        /// <summary>
        /// Helper object
        /// </summary>
        public EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDialogHelper Helper
        {
            get
            {
                return _helper;
            }
        }


        /// <summary>
        /// Dialog manager
        /// </summary>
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


        public EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDFocusManager FocusMgr
        {
            get
            {
                return _focusMgr;
            }
        }


        /// <summary>
        /// Own instance of MessageSource
        /// </summary>
        public Alvotor.Logging.LogMessageSource LogSource
        {
            set
            {
                _logSource = value;
            }
            get
            {
                return _logSource;
            }
        }


        /// <summary>
        /// Message only displays if message level >= log filter
        /// </summary>
        public Alvotor.Logging.LogLevel LogFilter
        {
            set
            {
                _logFilter = value;
            }
            get
            {
                return _logFilter;
            }
        }

        #endregion




        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public UIDVPauseSelectChapter(UIDialogManager manager, Int32 current, Int32 count )
            : base()
        {
            InitializeComponent();

            // The helper is created before the manager check, and the click handler uses it to
            // close the dialog.
            _helper = new EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.UIDialogHelper(this);

            #region Check input parameters for correctness

            // A null manager throws before the list is built.
            if( manager == null )
            {
                throw new ArgumentNullException("manager");
            }

            Manager = manager;

            #endregion


            #region Populate internal items, display names for chapters

            // Entries are numbered from 1; for example, a count of 5 gives 1 to 5, and a count of
            // zero or less leaves the list empty.
            for (Int32 i = 0; i < count; i++)
            {
                _items.Add(i + 1);
            }

            #endregion


            #region Instance the list, display it

            _list.Name = "list";
            _list.List = new EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList.UIListTextFrameworkElement<Int32>(_items);
            _list.RowCount = 3;

            // The list goes into column 1, row 3 of the XAML host grid.
            _list.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
            _list.SetValue(System.Windows.Controls.Grid.RowProperty, 3);

            // A click closes the dialog with the 1-based chapter; for example, a selected index of
            // 2 returns chapter 3.
            _list.OnClick += delegate()
            {
                Helper.Close(true, (_list.SelectedIndex + 1));
            };

            _list.OnIndexChanged += delegate(Int32 index)
            {
                DisplayDescription();
            };

            #region Add to host

            Host.Children.Add(_list);
            this.FocusMgr.Add(_list);
            // Only a current chapter within 1..count is preselected; for example, 3 with 5 items
            // selects index 2. Zero or an out-of-range value leaves the list's own default
            // selection.
            if( ( current > 0 ) && ( current <= _items.Count ) )
            {
                _list.SelectedIndex = current-1;
            }

            #endregion

            #endregion


            #region Do layout

            // The description is set after the preselection so it names the current chapter, and
            // focus is set only after the list has been added to the focus manager.
            DisplayDescription();
            this.FocusMgr.Set(_list);

            #endregion
        }

        #endregion


        #region Internal methods

        private void DisplayDescription()
        {
            // The selected index is converted back to the 1-based chapter number shown in the
            // text.
            Int32 index = (_list.SelectedIndex + 1);
            txtbDescription.Text = "Resume playback at chapter " + index;
        }

        #endregion

    }
}
