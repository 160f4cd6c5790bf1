/*
 * Builds and drives the program list screen. The constructor takes the player core, binds this
 * control's display properties to the core's program list and styles the text. It also places a
 * scrolling list grid inside a frame of shaded rectangles and slanted lines. Size handlers rescale
 * margins, fonts and that frame whenever layout changes, and then lay the grid out again at the
 * new size. PerformAction turns incoming actions into scrolling, filtering, jumping by digit,
 * selecting by identifier, opening the action dialog or starting playback. Cover art that is not
 * yet in memory is shown later through a core event, and only if it still matches the selection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

using Alvotor.Sockets.Utilities;

using Alvotor.WPF;

using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;
using EltaTo.AMS.Landarex.UIMainSystem.UIFrameworkElements;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Control;
using EltaTo.Storage;
using Microsoft.Win32;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using Alvotor.VideoEngine.Engine.Bookmarking;
using EltaTo.AMS.Landarex.Core.Video;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Shapes;

namespace EltaTo.AMS.Landarex.UIMainSystem.Video
{
    /// <summary>
    /// Interaction logic for VProgramList
    /// </summary>
    public partial class VProgramList : UserControl
    {
        #region Automatic Properties

        /// <summary>
        /// Player core given to the constructor. It supplies the program list, the dialog manager,
        /// the video player and the cover art event used in this class.
        /// </summary>
        private PlayerCore _core;
        public PlayerCore Core
        {
            get { return _core; }
            private set { _core = value; }
        }

        /// <summary>
        /// The core's program list. It is the source of all six bindings and of the selection shown
        /// in the detail panel.
        /// </summary>
        private ItemWithArtList<VProgram> _items;
        public ItemWithArtList<VProgram> Items
        {
            get { return _items; }
            private set { _items = value; }
        }

        /// <summary>
        /// Passes straight through to the list grid, so it can only be used once the constructor
        /// has created _list.
        /// </summary>
        public bool ContinuousDisplay
        {
            get { return _list.ContinuousDisplay; }
            set { _list.ContinuousDisplay = value; }
        }

        /// <summary>
        /// Scrolling grid built on the same program list object. PerformAction drives it, and
        /// ListHost_SizeChanged sizes it.
        /// </summary>
        UIListGridFrameworkElement<VProgram> _list;

        /// <summary>
        /// Keeps the handler delegate that is attached to the core's memory cover art event.
        /// </summary>
        CoverArtMemoryCache.CoverArtAvailableDelegate _onCoverArtAvailable;

        /// <summary>
        /// Shade rectangles and frame lines drawn over the list host. Their sizes and points are
        /// set in ListHost_SizeChanged; until then they have no size.
        /// </summary>
        Rectangle _rectShadeTop = new Rectangle();
        Rectangle _rectShadeBot = new Rectangle();
        Polyline _lineTop = new Polyline();
        Polyline _lineBot = new Polyline();

        #endregion

        /// <summary>
        /// Needs a non-null core whose program list is already set, because Items, the bindings and
        /// the grid are all taken from it at once.
        /// </summary>
        public VProgramList(PlayerCore core)
        {
            InitializeComponent();

            this.Core = core;
            // Items must be set before the bindings below, since each binding uses it as its
            // source.
            Items = Core.VProgramList;

            // Each binding feeds one dependency property from Items. Changes raised by the list
            // therefore reach the Display methods through the property callbacks in the other part
            // of this class.
            Binding bind = new Binding("SelectedItem"); bind.Source = Items; SetBinding(VProgramList.ItemProperty, bind);
            bind = new Binding("SelectedIndex"); bind.Source = Items; SetBinding(VProgramList.ItemIndexProperty, bind);
            bind = new Binding("Count"); bind.Source = Items; SetBinding(VProgramList.CountProperty, bind);
            bind = new Binding("Total"); bind.Source = Items; SetBinding(VProgramList.TotalProperty, bind);
            bind = new Binding("FilterKindDescription"); bind.Source = Items; SetBinding(VProgramList.FilterKindDescriptionProperty, bind);
            bind = new Binding("FilterValueDescription"); bind.Source = Items; SetBinding(VProgramList.FilterValueDescriptionProperty, bind);

            // Starts the status line and the detail panel blank. The "of" label, the divider and
            // the filter kind are hidden until the Display methods reveal them.
            txtbIndex.Text = "";
            txtbLabelOf.Visibility = Visibility.Hidden;
            txtbCount.Text = "";
            txtbLabelDivide.Visibility = Visibility.Hidden;
            txtbTotal.Text = "";
            txtbFilterKind.Visibility = Visibility.Hidden;
            txtbFilterValue.Text = "";

            txtbTitle.Text = "";
            txtbSeason.Text = "";
            txtbEpisode.Text = "";
            txtbThreeD.Text = "";
            txtbReleaseDate.Text = "";
            txtbAudienceRating.Text = "";
            txtbRunningTime.Text = "";
            txtbAspectRatio.Text = "";
            txtbGenres.Text = "";
            txtbCategories.Text = "";
            txtbDirectors.Text = "";
            txtbActors.Text = "";
            txtbPlotSummary.Text = "";

            // Values use white, labels dark gray and the plot light gray. Directors and actors use
            // a separate custom colour.
            SolidColorBrush sbFontColor = new SolidColorBrush(Colors.White);
            SolidColorBrush sbLabelFontColor = new SolidColorBrush(Colors.DarkGray);
            SolidColorBrush sbPlotFontColor = new SolidColorBrush(Colors.LightGray);
            SolidColorBrush sbPeopleFontColor = new SolidColorBrush(Color.FromRgb(0xFF, 0xEE, 0xAD));

            txtbLabelProgram.Foreground = sbLabelFontColor;
            txtbIndex.Foreground = sbFontColor;
            txtbLabelOf.Foreground = sbLabelFontColor;
            txtbCount.Foreground = sbFontColor;
            txtbLabelDivide.Foreground = sbLabelFontColor;
            txtbTotal.Foreground = sbFontColor;
            txtbFilterKind.Foreground = sbLabelFontColor;
            txtbFilterValue.Foreground = sbFontColor;

            txtbTitle.Foreground = sbFontColor;
            txtbSeason.Foreground = sbFontColor;
            txtbEpisode.Foreground = sbFontColor;
            txtbThreeD.Foreground = sbFontColor;
            txtbReleaseDate.Foreground = sbFontColor;
            txtbAudienceRating.Foreground = sbFontColor;
            txtbRunningTime.Foreground = sbFontColor;
            txtbAspectRatio.Foreground = sbFontColor;
            txtbGenres.Foreground = sbFontColor;
            txtbCategories.Foreground = sbFontColor;
            txtbDirectors.Foreground = sbPeopleFontColor;
            txtbActors.Foreground = sbPeopleFontColor;
            txtbPlotSummary.Foreground = sbPlotFontColor;

            lblSeason.Foreground = sbLabelFontColor;
            lblSeasonEpisodeDivider.Foreground = sbLabelFontColor;
            lblEpisode.Foreground = sbLabelFontColor;
            lblReleaseDate.Foreground = sbLabelFontColor;
            lblAudienceRating.Foreground = sbLabelFontColor;
            lblRunningTime.Foreground = sbLabelFontColor;
            lblAspectRatio.Foreground = sbLabelFontColor;
            lblGenres.Foreground = sbLabelFontColor;
            lblCategories.Foreground = sbLabelFontColor;
            lblDirectors.Foreground = sbLabelFontColor;
            lblActors.Foreground = sbLabelFontColor;

            // The heading text is looked up by key in the text database rather than written here.
            txtbLabelProgram.Text = TextDatabase.GetString("VIDEO_Label_ProgramDetail");

            // The grid is built on the same program list object as Items and hosted in ListCanvas,
            // which ListHost_SizeChanged positions.
            _list = new UIListGridFrameworkElement<VProgram>(core, core.VProgramList);

            ListCanvas.Children.Add(_list);

            LinearGradientBrush lgb = null;
            lgb = new LinearGradientBrush();
            lgb.StartPoint = new Point(0.5, 0.0);
            lgb.EndPoint = new Point(0.5, 1.0);
            // The top shade goes from darker at its top edge to lighter at its bottom. Rows
            // further above the middle row therefore look darker. The bottom shade below uses the
            // reversed gradient.
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(0xa0, 0x00, 0x00, 0x00), 0.0));
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(0x10, 0x00, 0x00, 0x00), 1.0));
            _rectShadeTop.Fill = lgb;

            ListHost.Children.Add(_rectShadeTop);

            lgb = new LinearGradientBrush();
            lgb.StartPoint = new Point(0.5, 0.0);
            lgb.EndPoint = new Point(0.5, 1.0);
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(0x10, 0x00, 0x00, 0x00), 0.0));
            lgb.GradientStops.Add(new GradientStop(Color.FromArgb(0xa0, 0x00, 0x00, 0x00), 1.0));
            _rectShadeBot.Fill = lgb;

            ListHost.Children.Add(_rectShadeBot);

            _lineTop.Stroke = new SolidColorBrush(Colors.White);
            // Four placeholder points. ListHost_SizeChanged replaces points 1 to 3 of the top line
            // and all four points of the bottom line, so the top line's first point stays at the
            // origin.
            _lineTop.Points.Add(new Point(0, 0));
            _lineTop.Points.Add(new Point(0, 0));
            _lineTop.Points.Add(new Point(0, 0));
            _lineTop.Points.Add(new Point(0, 0));

            ListHost.Children.Add(_lineTop);

            _lineBot.Stroke = new SolidColorBrush(Colors.White);
            _lineBot.Points.Add(new Point(0, 0));
            _lineBot.Points.Add(new Point(0, 0));
            _lineBot.Points.Add(new Point(0, 0));
            _lineBot.Points.Add(new Point(0, 0));

            ListHost.Children.Add(_lineBot);

            // when list sorted -> to display the first one
            Items.PropertyChanged += new PropertyChangedEventHandler((sender, e) =>
            {
                // Any property change on the list redraws the detail panel for the current
                // selection, not only a sort. This also covers changes where the selected object
                // stays the same, which the Item binding would not report.
                DisplayItem(Items.SelectedItem);
            });

            {
                // to draw cover art when it's available from memory
                _onCoverArtAvailable = new CoverArtMemoryCache.CoverArtAvailableDelegate(Core_OnCoverArtAvailable);
                // Attaches the handler kept in _onCoverArtAvailable to the core's event.
                Core.OnMemoryCoverArtAvailable += _onCoverArtAvailable;
            }
        }

        #region Handler

        // if poster in memory become available, deal with it
        private void Core_OnCoverArtAvailable(object sender, string md5, MediaKind kind, int height, int width, BitmapImage img)
        {
            // Only the full-size image, which DisplayItem asks for as 0 by 0, is used. Images at
            // any other size are ignored.
            if (height != 0) return;
            if (width != 0) return;

            // which poster art that list selected uses
            VProgram item = Items.SelectedItem;
            // Art is compared with the item selected now, not with the item that asked for it. Art
            // that arrives after the selection has moved on is dropped. A program with no art hash
            // is skipped.
            if (item == null) return;
            if (String.IsNullOrEmpty(item.ArtMD5)) return;
            if (item.ArtMD5.Equals(md5, StringComparison.OrdinalIgnoreCase))
            {
                // becomes available
                try { imgCoverArt.Source = img; }
                catch { }
            }
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Spacing scales with the border's height. A height of 600 gives side margins of 40,
            // top and bottom margins of 30, a border and line thickness of 3 and inner margins of
            // 6. Width changes alone are ignored.
            if (e.HeightChanged)
            {
                double newHeight = e.NewSize.Height;

                // need to readjust control's dimension and position
                _border.Margin = new Thickness(newHeight / 15, newHeight / 20, newHeight / 15, newHeight / 20);
                _border.BorderThickness = new Thickness(newHeight / 200);
                imageMime.Margin = new Thickness(newHeight / 200, newHeight / 200, 0, newHeight / 200);
                statusLineBottom.StrokeThickness = newHeight / 200;
                vboxStatus.Margin = new Thickness(newHeight / 100, 0, newHeight / 100, 0);
                txtbTitle.Margin = new Thickness(newHeight / 100, 0, newHeight / 100, 0);
                gridDetail.Margin = new Thickness(newHeight / 100, newHeight / 100, newHeight / 100, newHeight / 100);
            }
        }
        private void ListHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged || e.WidthChanged)
            {
                double newHeight = e.NewSize.Height;
                double newWidth = e.NewSize.Width;

                // Lays out the frame from the grid's row count. For 7 rows in a host 700 high and
                // 1200 wide, each row is 100 high. Integer division puts the highlight at top 300
                // on the middle row. The top shade covers rows 0 to 2, with height 300. The bottom
                // shade starts at 400, also with height 300.
                int rowCount = _list.RowCount;
                double rowHeight = newHeight / rowCount;

                _rectHighlight.SetValue(Canvas.TopProperty, (rowCount / 2) * rowHeight);
                _rectHighlight.Height = rowHeight;
                _rectHighlight.Width = newWidth;

                _rectShadeTop.Height = ((rowCount - 1) / 2) * rowHeight;
                _rectShadeTop.Width = newWidth;
                _rectShadeBot.SetValue(Canvas.TopProperty, ((rowCount + 1) / 2) * rowHeight);
                _rectShadeBot.Height = ((rowCount - 1) / 2) * rowHeight;
                _rectShadeBot.Width = newWidth;

                // Narrows the list to the width divided by 1.2 and centres it. For a width of 1200
                // the inset is 100 on each side and the list width is 1000.
                double inset = (newWidth - (newWidth / 1.2)) / 2;
                newWidth = e.NewSize.Width - inset - inset;

                _lineTop.StrokeThickness = newHeight / 200;
                // With those numbers the top line runs (0,0), (100,300), (1100,300), (1200,0),
                // slanting from the host corners to the inner edges of the top shade. The bottom
                // line mirrors it: (0,700), (100,400), (1100,400), (1200,700).
                _lineTop.Points[1] = new Point(inset, _rectShadeTop.Height);
                _lineTop.Points[2] = new Point(newWidth + inset, _rectShadeTop.Height);
                _lineTop.Points[3] = new Point(newWidth + inset + inset, 0);

                _lineBot.StrokeThickness = newHeight / 200;
                _lineBot.Points[0] = new Point(0, newHeight);
                _lineBot.Points[1] = new Point(inset, newHeight - _rectShadeBot.Height);
                _lineBot.Points[2] = new Point(newWidth + inset, newHeight - _rectShadeBot.Height);
                _lineBot.Points[3] = new Point(newWidth + inset + inset, newHeight);

                // The list canvas fills the full height inside the inset, and the grid is then
                // laid out at that same height and narrowed width.
                ListCanvas.SetValue(Canvas.TopProperty, 0.0);
                ListCanvas.SetValue(Canvas.LeftProperty, inset);
                ListCanvas.SetValue(WidthProperty, newWidth);
                ListCanvas.SetValue(HeightProperty, newHeight);
                _list.PerformLayout(newHeight, newWidth);
            }
        }
        /// <summary>
        /// Shared handler for single-line text blocks. The font size follows the new height, with 1
        /// as the second argument; the actor and plot handlers below pass 3 and 12.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.HeightChanged) return;

            // Uses e.Source rather than sender. Any event that does not come from a TextBlock is
            // ignored.
            TextBlock tb = e.Source as TextBlock;
            if (tb == null) return;

            tb.FontSize = UITools.CalculateFontSize(e.NewSize.Height, 1);
        }
        private void txtbActors_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.HeightChanged) return;

            TextBlock tb = e.Source as TextBlock;
            if (tb == null) return;

            tb.FontSize = UITools.CalculateFontSize(e.NewSize.Height, 3);
        }
        private void txtbPlotSummary_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.HeightChanged) return;

            TextBlock tb = e.Source as TextBlock;
            if (tb == null) return;

            tb.FontSize = UITools.CalculateFontSize(e.NewSize.Height, 12);
        }

        #region Framework Action

        /// <summary>
        /// Acts only on key-down actions. Each recognised action sets Handled so the caller can
        /// tell it was consumed. Unrecognised actions and other directions leave Handled as it was.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null) return;
            if (actionReqMsg.Action == PlayerAction.Noop) return;
            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                switch (actionReqMsg.Action)
                {
                    // UP
                    case PlayerAction.Cursor_Scroll_Up:
                        {
                            _list.ScrollUp();

                            actionReqMsg.Handled = true;
                        }
                        break;

                    // DOWN
                    case PlayerAction.Cursor_Scroll_Down:
                        {
                            _list.ScrollDown();

                            actionReqMsg.Handled = true;
                        }
                        break;

                    // PAGEUP
                    case PlayerAction.Cursor_Page_Up:
                        {
                            _list.PageUp();

                            actionReqMsg.Handled = true;
                        }
                        break;

                    // PAGEDOWN
                    case PlayerAction.Cursor_Page_Down:
                        {
                            _list.PageDown();

                            actionReqMsg.Handled = true;
                        }
                        break;

                    // SELECT
                    // Select opens the action dialog for the current item. An empty list marks
                    // the action handled without opening anything.
                    case PlayerAction.Enter:
                        {
                            VProgram item = Core.VProgramList.SelectedItem;
                            if (item != null) Core.DialogManager.Open_Video_Action(item);

                            actionReqMsg.Handled = true;
                        }
                        break;

                    // CLEAR
                    case PlayerAction.Cancel:
                        {
                            // Cancel claims the action only while a filter is active. An
                            // unfiltered Cancel stays unhandled.
                            if (Items.IsFiltered)
                            {
                                Items.ClearFilters();

                                actionReqMsg.Handled = true;
                            }
                        }
                        break;

                    // FILTER
                    case PlayerAction.Menu:
                        {
                            // Marked handled before the main menu opens, with the filter prompt as
                            // its first argument.
                            actionReqMsg.Handled = true;
                            Core.DialogManager.Open_MainMenu("Filter by keywords...", "", "");
                        }
                        break;

                    // FILTER REPLACE
                    case PlayerAction.Filter_Show:
                        {
                            // The current search terms are joined with spaces and trimmed to fill
                            // the keyboard in advance. Terms "red" and "car" show as "red car",
                            // and with no terms the field starts empty.
                            string[] terms = Items.FilterSearchTerms;

                            StringBuilder sb = new StringBuilder();
                            if (terms != null)
                            {
                                foreach (string term in terms)
                                {
                                    sb.Append(term);
                                    sb.Append(" ");
                                }
                            }
                            UIDKeyboardFull dialog = Core.DialogManager.Open_Keyboard_Full("Filter Programs: Show those containing ANY of these words", sb.ToString().Trim(), null) as UIDKeyboardFull;
                            if (dialog != null)
                            {
                                // The filter changes only when the dialog closes successfully with
                                // non-blank text. Cancelling, or confirming blank text, keeps the
                                // current filter.
                                dialog.Helper.OnClosed += new ClosedDelegate((s, success, data) =>
                                {
                                    if (success)
                                    {
                                        if (!String.IsNullOrWhiteSpace(data as string))
                                        {
                                            // Splits on runs of non-word characters, so "red, car"
                                            // becomes the two terms "red" and "car".
                                            terms = System.Text.RegularExpressions.Regex.Split((string)data, @"\W+");
                                            Core.VProgramList.ApplyFilter_Search(terms);
                                        }
                                    }
                                });
                            }
                        }
                        break;

                    // NUMERIC
                    case PlayerAction.KeyPress:
                        {
                            // A digit jumps proportionally through the list: digit n selects index
                            // n times count divided by 10, rounded down. With 50 programs, 3
                            // selects index 15 and 0 selects the first. Keys that are not digits
                            // stay unhandled.
                            if (KeyUtilities.IsKeyNumber(actionReqMsg.Key))
                            {
                                int count = Core.VProgramList.Count();
                                // An empty list leaves the selection as it is, but the digit is
                                // still marked handled.
                                if (count > 0)
                                {
                                    double position = KeyUtilities.KeyToNumber(actionReqMsg.Key) / ((double)10);
                                    Core.VProgramList.SelectedIndex = (int)(position * count);
                                }

                                actionReqMsg.Handled = true;
                            }
                        }
                        break;

                    // BY GUID
                    case PlayerAction.Video_Program:
                        {
                            Guid g = actionReqMsg.Guid;
                            // Each sub-action first selects by identifier. The result of
                            // SelectByGuid decides whether Open or either Play goes any further.
                            switch (actionReqMsg.GuidAction)
                            {
                                case PlayerActionGuidAction.Select:
                                    {
                                        Core.VProgramList.SelectByGuid(g);
                                    }
                                    break;

                                case PlayerActionGuidAction.Open:
                                    {
                                        // highlight the item
                                        if (Core.VProgramList.SelectByGuid(g))
                                        {
                                            // perform action on it
                                            Core.PerformAction(new ActionRequestMessage(PlayerAction.Enter, actionReqMsg.Source));
                                        }
                                    }
                                    break;

                                case PlayerActionGuidAction.Play2:
                                    {
                                        // make sure the item exist
                                        if (Core.VProgramList.SelectByGuid(g))
                                        {
                                            VProgram oo = Core.VProgramList.SelectedItem;
                                            // Returns before Handled is set if nothing ended up
                                            // selected.
                                            if (oo == null) return;

                                            // Starts from the identifier alone, passing null and
                                            // false for the remaining parameters. Play1 below uses
                                            // the start bookmark instead.
                                            StartParameters sp = new StartParameters(Core.SnebsClient.SwSerialNo, g, null, false);
                                            Core.VideoPlayer.Open(sp);
                                        }
                                    }
                                    break;

                                case PlayerActionGuidAction.Play1:
                                    {
                                        // make sure the item exist
                                        if (Core.VProgramList.SelectByGuid(g))
                                        {
                                            VProgram oo = Core.VProgramList.SelectedItem;
                                            if (oo == null) return;

                                            // The start bookmark, if any, decides where playback
                                            // begins (StartParameters.FromBookmark).
                                            StartParameters sp = StartParameters.FromBookmark(Core.SnebsClient.SwSerialNo, oo.Guid,
                                                (oo.Bookmarks != null) ? oo.Bookmarks.Start : null);
                                            // Opens the player with the program's own Guid, taken
                                            // from the selected item rather than from the action.
                                            Core.VideoPlayer.Open(sp);
                                        }
                                    }
                                    break;
                            }

                            // Every identifier sub-action, including an unrecognised one, is
                            // marked handled, unless a play case returned early.
                            actionReqMsg.Handled = true;
                        }
                        // Returns instead of breaking; as this is the last case, the method ends
                        // either way.
                        return;
                }
            }
        }

        #endregion

        #endregion
    }
}
