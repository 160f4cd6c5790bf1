/*
 * Lists the resume bookmarks that players hold for one program's medium and returns the one the
 * user picks. The constructor shows a single placeholder row, then asks the player-resume agent to
 * fetch bookmarks for the medium found from the program Guid. The agent's result reaches
 * agent_OnComplete on the dialog's dispatcher, which refills the list in place and selects the
 * first row. A click closes the dialog with success and the chosen bookmark as data, or without
 * success when no row can be read. SelectBookmark maps the list's selected index onto _options,
 * and the description and the click handler both rely on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.Collections.ObjectModel;

using Alvotor.Logging;

using EltaTo.Media.Video.Bookmarks;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Agent;
using EltaTo.AMS.ClientTools.Agent.MiscData;
using EltaTo.AMS.Landarex;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.AMS.PelvaVia;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Video
{
    public partial class UIDVResume : UserControl, IUIDialog, IActionPerformer
    {
        private UIDFocusManager _focusMgr = new UIDFocusManager();

        private UIDialogHelper _helper = null;
        private UIDialogManager _manager = null;

        /// <summary>
        /// The same collection backs the list element, so agent_OnComplete changes what the list
        /// shows by editing it in place; ObservableCollection raises the change notifications.
        /// </summary>
        private ObservableCollection<VBookmarkResume> _options = new ObservableCollection<VBookmarkResume>();
        private UIDETextList<VBookmarkResume> _list = new UIDETextList<VBookmarkResume>();

        public UIDialogHelper Helper
        {
            get { return _helper; }
        }

        public void PerformLayout(double height, double width)
        {
            if (height.Equals(Double.NaN)) { return; }
            if (width.Equals(Double.NaN)) { return; }
            if (height <= 50.0) { return; }
            if (width <= 50.0) { return; }

            this.Height = (height * 0.50);
            this.Width = (width * 0.30);

            _border.CornerRadius = new CornerRadius(height / 40.0);
            _border.BorderThickness = new Thickness(height / 100.0);

            _focusMgr.PerformLayout(height, width);
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(this.Helper, this.FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        public UIDVResume(
            UIDialogManager manager,
            Guid programGuid)
        {
            this.InitializeComponent();
            _helper = new UIDialogHelper(this);

            /****************************/
            /* ready to get things rolling */
            /****************************/
            #region validation

            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            Manager = manager;

            #endregion

            // The wait text and the placeholder row stay until the agent reports.
            txtbDescription.Text = "Please wait while loading...";
            _options.Add(new VBookmarkResume()
                {
                    PlayerNiceName = "Please wait...",
                    PlayerSwSerialNo = "Loading"
                });
            // An exception from getting the agent, resolving the medium or starting the fetch
            // empties the list, so a click then closes without success.
            try
            {
                var agent = this.Manager.Core.GetAgent_PlayerVBookmarkResume();
                // The agent reports on a pool thread; the list and its text change on the dialog's.
                agent.OnComplete += (sender, bookmarks, cancelled, error) =>
                    Dispatcher.BeginInvoke(new Action(() => agent_OnComplete(sender, bookmarks, cancelled, error)));
                // The fetch is keyed by the medium Guid found from the program Guid, not by the
                // program Guid itself.
                agent.FetchList(this.Manager.Core.FindMediumGuidFromProgramGuid(programGuid));
            }
            catch
            {
                _options.Clear();
            }

            // The list wraps _options, formats rows with the converter, shows seven rows, and sits
            // at column 1, row 3 of the Host grid.
            _list.List = new UIListTextFrameworkElement<VBookmarkResume>(_options);
            _list.ItemConverter = new VBookmarkResumeConverter();
            _list.RowCount = 7;
            _list.SetValue(Grid.ColumnProperty, 1);
            _list.SetValue(Grid.RowProperty, 3);
            // A null from SelectBookmark closes the dialog as unsuccessful; otherwise the bookmark
            // is returned as the close data.
            _list.OnClick += delegate()
            {
                VBookmarkResume selected = SelectBookmark();

                if (selected == null)
                {
                    this.Helper.Close(false, null);
                }
                else
                {
                    this.Helper.Close(true, selected);
                }
            };
            // The index argument is ignored, and the description reads the selection again.
            _list.OnIndexChanged += delegate(int index)
            {
                DisplayDescription();
            };

            // The list is the only focusable element, so it also gets the initial focus.
            this.Host.Children.Add(_list);
            FocusMgr.Add(_list);
            FocusMgr.Set(_list);

            Manager.Core.SkinManager.ApplyBackground(
                        this._border,
                        UISkinStyle.Dialog);
        }

        void agent_OnComplete(
            object sender,
            List<VBookmarkResume> bookmarks,
            bool cancelled,
            Exception error)
        {
            // The placeholder row goes first, so on cancel, error, or an empty result the list is
            // empty and a click closes the dialog without success, as after a failed agent call.
            _options.Clear();

            // Each early return leaves the list empty and the description still on the loading
            // text, because DisplayDescription is not reached.
            if (cancelled == true) { return; }
            if (error != null) { return; }
            if (bookmarks == null) { return; }
            if (bookmarks.Count <= 0) { return; }

            foreach (VBookmarkResume b in bookmarks)
            {
                _options.Add(b);
            }

            // The first bookmark is selected so that the description names a player at once.
            if (_options.Count > 0)
            {
                _list.SelectedIndex = 0;
            }
            DisplayDescription();
        }

        /// <summary>
        /// Reads the list's selected index and indexes _options with it. Any index outside 0 to
        /// Count-1, such as 0 on an empty list, throws, and the empty catch turns that into null.
        /// </summary>
        private VBookmarkResume SelectBookmark()
        {
            VBookmarkResume result = null;
            try
            {
                result = _options[_list.List.SelectedIndex];
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Shows "Resume from" with the bookmark's ToString text, or a prompt when nothing can be
        /// read.
        /// </summary>
        private void DisplayDescription()
        {
            VBookmarkResume current = SelectBookmark();
            if (current != null)
            {
                txtbDescription.Text = "Resume from " + current.ToString();
            }
            else
            {
                txtbDescription.Text = "Please select a player to resume from";
            }
        }

        public UIDialogManager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }
        public UIDFocusManager FocusMgr
        {
            get { return _focusMgr; }
        }

        #region EventLogger implementation

        /// <summary>
        /// Source and filter used by Log.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource(
            "AMS/Landarex",
            "Dialog/Video/SeriesSort");
        public LogLevel _logFilter = LogLevel.Undefined;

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

        protected void Log(string message, LogLevel level = LogLevel.Debug)
        {
            // Messages whose level is below _logFilter are dropped; the rest go to the shared
            // Logger instance.
            if (level < _logFilter) { return; }

            Logger.Instance.Log(
                new LogMessage(
                    _logSource,
                    message,
                    level));
        }

        #endregion
    }
}
