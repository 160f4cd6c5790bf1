/*
 * Shows a pause-time dialog listing the current media's audio streams so the user can pick one to
 * resume with. The constructor turns each StreamAttributes into an Entry numbered from 1 and wraps
 * the entries in a text list. That list goes into the XAML Host grid and is registered with the
 * focus manager. Moving the selection rewrites the description text, and clicking closes the
 * dialog through the helper with the chosen 1-based stream number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs
{
    public partial class UIDVPauseSelectAudio : UserControl, IUIDialog, IActionPerformer
    {
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDialogHelper Helper { get { return _helper; } }

        private UIDialogHelper _helper;
        private ObservableCollection<Entry> _items = new ObservableCollection<Entry>();
        private UIDETextList<Entry> _list = new UIDETextList<Entry>();

        #region Layout and Actions

        /// <summary>
        /// Sizes the dialog relative to the available area and ignores NaN or tiny sizes (50 or
        /// less), keeping the previous size. An 800 by 1200 area gives a 320 by 780 dialog with a
        /// corner radius of 20 and a border of 8.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            // Double.Equals treats NaN as equal to NaN, so these checks do catch it, unlike ==.
            if (height.Equals(Double.NaN)) return;
            if (width.Equals(Double.NaN)) return;
            if (height <= 50d) return;
            if (width <= 50d) return;

            this.Height = height * 0.4;
            this.Width = width * 0.65;

            _border.CornerRadius = new CornerRadius(height / 40d);
            _border.BorderThickness = new Thickness(height / 100d);

            _focusMgr.PerformLayout(height, width);

        }

        /// <summary>
        /// Lets the shared UIDialog logic handle the request with this dialog's helper and focus
        /// manager, then passes every request on to ConsumeAction.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        public UIDialogManager Manager { get; private set; }
        public UIDFocusManager FocusMgr { get { return _focusMgr; } }

        public UIDVPauseSelectAudio(UIDialogManager manager, int current, List<StreamAttributes> streams)
        {
            // Creates the XAML parts (Host, _border, txtbDescription) that the rest of the
            // constructor and DisplayDescription rely on.
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null) throw new ArgumentNullException("manager");
            Manager = manager;

            // A null stream list gives an empty dialog rather than an error, and each entry's
            // number is its list position plus one.
            if (streams != null)
            {
                for (int i = 0; i < streams.Count; i++)
                {
                    _items.Add(new Entry((i + 1), streams[i]));
                }
            }

            _list.Name = "list";
            _list.List = new UIListTextFrameworkElement<Entry>(_items);
            _list.RowCount = 3;
            _list.SetValue(Grid.ColumnProperty, 1);
            _list.SetValue(Grid.RowProperty, 3);
            // Stream numbers are 1-based, so the 0-based list position is shifted by one:
            // selecting the first row closes with 1.
            _list.OnClick += delegate()
            {
                Helper.Close(true, (_list.SelectedIndex + 1));
            };
            _list.OnIndexChanged += delegate(Int32 newIndex)
            {
                DisplayDescription();
            };
            this.Host.Children.Add(_list);
            _focusMgr.Add(_list);

            // current is a 1-based stream number, and an out-of-range value such as 0 leaves the
            // list's own default selection.
            int index = current - 1;
            if ((index >= 0) && (index < _items.Count))
            {
                _list.SelectedIndex = index;
            }

            DisplayDescription();
            _focusMgr.Set(_list);

        }

        /// <summary>
        /// Any failure reading the selected entry, such as an empty list or a selection outside it,
        /// is swallowed, which is why the text is cleared first.
        /// </summary>
        private void DisplayDescription()
        {
            txtbDescription.Text = "";
            int index = _list.SelectedIndex;
            try
            {
                Entry item = _items[index];
                if (item != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Resume playback with audio #");
                    sb.Append(item);
                    txtbDescription.Text = sb.ToString();
                }
            }
            catch { }
        }




        #region IMessageSource Membres

        private LogMessageSource _logSource = new LogMessageSource("AMS/LandarexVideoPlayer", "Dialog/Pause/Audio");
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        /// <summary>
        /// Messages whose level is below LogFilter are dropped before reaching the shared logger.
        /// </summary>
        protected void Log(String message, LogLevel level = LogLevel.Debug)
        {
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        public LogLevel _logFilter = LogLevel.Information;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        #endregion

        /// <summary>
        /// Inside this dialog, this nested class hides the namespace-level Entry, so audio rows get
        /// the fuller label with description and language.
        /// </summary>
        class Entry
        {
            public int Index { get; private set; }
            public StreamAttributes Attributes { get; private set; }

            public Entry(int index, StreamAttributes streamAttributes)
            {
                Index = index;
                Attributes = streamAttributes;
            }

            /// <summary>
            /// Appends the description, then the language in brackets. Index 2 with description
            /// Director and language English gives "2 - Director [English]", and without a
            /// description it gives "2 - English". Entries built here start at 1, so Invalid and
            /// None are not produced by this dialog.
            /// </summary>
            public override string ToString()
            {
                if (Index < 0) return "Invalid";
                if (Index == 0) return "None";
                StringBuilder sb = new StringBuilder();
                sb.Append(Index);
                if (Attributes != null)
                {
                    if (!String.IsNullOrEmpty(Attributes.Description))
                    {
                        sb.Append(" - ");
                        sb.Append(Attributes.Description);

                        if (Attributes.Language != null)
                        {
                            sb.Append(" [");
                            sb.Append(Attributes.Language.DisplayName);
                            sb.Append("]");
                        }
                    }
                    else if (Attributes.Language != null)
                    {
                        sb.Append(" - ");
                        sb.Append(Attributes.Language.DisplayName);
                    }
                }
                return sb.ToString();
            }
        }

    }

}
