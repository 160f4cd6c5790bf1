/*
 * Shows a pause-time dialog for choosing which subpicture stream to resume with, or none. A fixed
 * "None" entry at position 0 precedes the streams, which are numbered from 1, so a row's list
 * position equals the stream number it stands for. The starting selection, the value handed to
 * Helper.Close on click, and the description all use that same number, with 0 meaning no
 * subpicture. The namespace-level Entry class at the end supplies the row labels.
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
    public partial class UIDVPauseSelectSubpic : UserControl, IUIDialog, IActionPerformer
    {
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDialogHelper Helper { get { return _helper; } }

        private UIDialogHelper _helper;
        private ObservableCollection<Entry> _items = new ObservableCollection<Entry>();
        private UIDETextList<Entry> _list = new UIDETextList<Entry>();

        #region Layout and Actions

        /// <summary>
        /// Same sizing rules as the audio dialog but only half the width: a 1200-wide area gives a
        /// 600-wide dialog.
        /// </summary>
        public void PerformLayout(double height, double width)
        {
            if (height.Equals(Double.NaN)) return;
            if (width.Equals(Double.NaN)) return;
            if (height <= 50d) return;
            if (width <= 50d) return;

            this.Height = height * 0.4;
            this.Width = width * 0.5;

            _border.CornerRadius = new CornerRadius(height / 40d);
            _border.BorderThickness = new Thickness(height / 100d);

            _focusMgr.PerformLayout(height, width);

        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            UIDialog.PerformAction(Helper, FocusMgr, actionReqMsg);
            UIDialog.ConsumeAction(actionReqMsg);
        }

        #endregion

        public UIDialogManager Manager { get; private set; }
        public UIDFocusManager FocusMgr { get { return _focusMgr; } }

        public UIDVPauseSelectSubpic(UIDialogManager manager, int current, List<StreamAttributes> streams)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null) throw new ArgumentNullException("manager");
            Manager = manager;

            // This placeholder row reserves index 0 for "no subpicture", and its attributes are
            // never shown because Entry prints None for index 0.
            _items.Add(new Entry(0, new StreamAttributes(0, 0, null)));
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
            _list.OnClick += delegate()
            {
                // No offset is needed here: row 0 closes with 0 (none) and row 2 closes with
                // stream 2.
                Helper.Close(true, _list.SelectedIndex);
            };
            _list.OnIndexChanged += delegate(Int32 index)
            {
                DisplayDescription();
            };
            this.Host.Children.Add(_list);
            _focusMgr.Add(_list);

            // current is used as-is, so 0 preselects None and a value beyond the stream count
            // leaves the default selection.
            if ((current >= 0) && (current < _items.Count))
            {
                _list.SelectedIndex = current;
            }

            DisplayDescription();
            _focusMgr.Set(_list);

        }

        private void DisplayDescription()
        {
            txtbDescription.Text = "";
            int index = _list.SelectedIndex;
            // Row 0 gets its own wording instead of "#None". Other rows go through Entry.ToString,
            // and any failure is swallowed, leaving the text blank.
            if (index == 0)
            {
                txtbDescription.Text = "Resume playback without subpicture";
                return;
            }
            try
            {
                Entry item = _items[index];
                if (item != null)
                {
                    txtbDescription.Text = "Resume playback with subpicture #" + item.ToString();
                }
            }
            catch { }
        }




        #region IMessageSource Membres

        private LogMessageSource _logSource = new LogMessageSource("AMS/LandarexVideoPlayer", "Dialog/Pause/Audio");
        public LogMessageSource LogSource { get { return _logSource; } set { _logSource = value; } }

        protected void Log(String message, LogLevel level = LogLevel.Debug)
        {
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        public LogLevel _logFilter = LogLevel.Information;
        public LogLevel LogFilter { get { return _logFilter; } set { _logFilter = value; } }

        #endregion
    }

    /// <summary>
    /// Row label used by the subpicture dialog, while the audio dialog's nested class of the same
    /// name hides it there. Negative indices print Invalid and 0 prints None.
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
        /// Only the language is appended, never the description. Index 3 with language French gives
        /// "3 - French", and with no attributes or language it gives just "3".
        /// </summary>
        public override string ToString()
        {
            if (Index < 0) return "Invalid";
            if (Index == 0) return "None";
            StringBuilder sb = new StringBuilder();
            sb.Append(Index);
            if(Attributes != null)
            {
                if (Attributes.Language != null)
                {
                    sb.Append(" - ");
                    sb.Append(Attributes.Language.DisplayName);
                }
            }
            return sb.ToString();
        }
    }

}
