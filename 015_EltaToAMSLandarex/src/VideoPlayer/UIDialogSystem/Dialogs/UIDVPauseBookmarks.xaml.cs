using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDialogSystem.Dialogs
{
    /// <summary>
    /// Lists the two create rows, then the program's start bookmark and bookmarks. A bookmark
    /// closes the dialog with it; a create row makes the start bookmark or adds one at the
    /// engine's current point, with the description typed below the list.
    /// </summary>
    public partial class UIDVPauseBookmarks : UserControl, IUIDialog, IActionPerformer
    {
        private UIDFocusManager _focusMgr = new UIDFocusManager();
        public UIDialogHelper Helper { get { return _helper; } }

        private UIDialogHelper _helper;
        private VProgram _vprogram;
        private ObservableCollection<VBookmark> _items = new ObservableCollection<VBookmark>();
        private UIDETextList<VBookmark> _list = new UIDETextList<VBookmark>();
        private UIDETextEdit _txtDescription = new UIDETextEdit();

        #region Layout and Actions

        public void PerformLayout(double height, double width)
        {
            if (height.Equals(Double.NaN)) return;
            if (width.Equals(Double.NaN)) return;
            if (height <= 50d) return;
            if (width <= 50d) return;

            this.Height = height * 0.5;
            this.Width = width * 0.4;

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
        public LogLevel LogFilter { get; set; }

        public UIDVPauseBookmarks(UIDialogManager manager, VProgram vprogram)
        {
            InitializeComponent();

            _helper = new UIDialogHelper(this);

            if (manager == null) throw new ArgumentNullException("manager");
            if (vprogram == null) throw new ArgumentNullException("vprogram");
            Manager = manager;
            _vprogram = vprogram;
            Fill();

            _list.Name = "list";
            _list.List = new UIListTextFrameworkElement<VBookmark>(_items);
            _list.ItemConverter = new VBookmarkConverter();
            _list.RowCount = 5;
            _list.SetValue(Grid.ColumnProperty, 1);
            _list.SetValue(Grid.RowProperty, 3);
            _list.OnClick += delegate()
            {
                VBookmark row = SelectedRow();
                if (row == null) return;
                if (row.Type != VBookmarkType.Unknown)
                {
                    Helper.Close(true, row);
                    return;
                }
                Manager.Core.CreateBookmark(_vprogram, row, _txtDescription.Text);
                Fill();
                DisplayDescription();
            };
            _list.OnIndexChanged += delegate(Int32 newIndex)
            {
                DisplayDescription();
            };
            this.Host.Children.Add(_list);
            _focusMgr.Add(_list);

            _txtDescription.Name = "txtDescription";
            _txtDescription.FilterKeypress = UIDETextEditFilterBookmarkDescription.ProcessKeypress;
            _txtDescription.Configure(1, 4, "");
            this.Host.Children.Add(_txtDescription);
            _focusMgr.Add(_txtDescription);

            _list.FocusHelper.SetPeers(null, _txtDescription, null, null, _txtDescription, _txtDescription);
            _txtDescription.FocusHelper.SetPeers(_list, null, null, null, _list, _list);

            DisplayDescription();
            _focusMgr.Set(_list);
        }

        /// <summary>
        /// The create rows as VBookmarkConverter names them (position 0 the start bookmark, -1 a
        /// new one), then the program's bookmarks.
        /// </summary>
        private void Fill()
        {
            _items.Clear();
            _items.Add(new VBookmark { Position = 0 });
            _items.Add(new VBookmark { Position = -1 });
            if (_vprogram.Bookmarks.Start != null) _items.Add(_vprogram.Bookmarks.Start);
            foreach (VBookmark bookmark in _vprogram.Bookmarks.List) _items.Add(bookmark);
        }

        private VBookmark SelectedRow()
        {
            int index = _list.SelectedIndex;
            return (index >= 0) && (index < _items.Count) ? _items[index] : null;
        }

        private void DisplayDescription()
        {
            VBookmark row = SelectedRow();
            if (row == null) txtbDescription.Text = "";
            else if (row.Type == VBookmarkType.Unknown) txtbDescription.Text = "Bookmark this point, with the description typed below";
            else txtbDescription.Text = "Resume playback at " + row.Location + (String.IsNullOrEmpty(row.Description) ? "" : ": " + row.Description);
        }
    }
}
