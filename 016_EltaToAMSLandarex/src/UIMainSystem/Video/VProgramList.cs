/*
 * Declares the bindable display state of the program list control and draws it on screen. Six
 * dependency properties each carry a change callback that passes the new value to a matching
 * Display method, and that method rewrites the status line or the detail panel. The other part of
 * this class binds these properties to the program list. A change there in selection, index,
 * count, total or filter text therefore reaches the visible text blocks through a callback, with
 * no polling. The Display methods only write to named controls and keep no state apart from what
 * those controls show.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvotor.Sockets.Utilities;

using Alvotor.WPF;

using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.UIDialogSystem;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard;

using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Media.Video;
using EltaTo.AMS.Landarex.VideoPlayer;
using EltaTo.AMS.Landarex.Core;
using EltaTo.Storage;
using EltaTo.AMS.Landarex.Control;
using Microsoft.Win32;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.AMS.Landarex.UIDialogSystem.Dialogs;
using Alvotor.VideoEngine.Engine.Bookmarking;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EltaTo.AMS.Landarex.UIMainSystem.Video
{
    public partial class VProgramList : UserControl
    {
        #region UserProperty

        /// <summary>
        /// Holds the selected program, and its callback redraws the whole detail panel. Dependency
        /// properties call back only when the value changes, so setting the same object again does
        /// not refresh the panel.
        /// </summary>
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(VProgram), typeof(VProgramList),
          new PropertyMetadata(null, new PropertyChangedCallback(OnItemChanged)));
        public VProgram Item
        {
            get { return (VProgram)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        /// <summary>
        /// Ignores any target that is not a VProgramList. A null new value is passed on, and
        /// DisplayItem then leaves the panel blank.
        /// </summary>
        public static void OnItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is VProgramList)
            {
                VProgramList _obj = obj as VProgramList;
                _obj.DisplayItem(args.NewValue as VProgram);
            }
        }
        /// <summary>
        /// Zero-based index of the selection, with a default of -1. DisplayStatus_Index adds one,
        /// so -1 would show as 0.
        /// </summary>
        public static readonly DependencyProperty ItemIndexProperty = DependencyProperty.Register("ItemIndex", typeof(int), typeof(VProgramList),
          new PropertyMetadata(-1, new PropertyChangedCallback(OnItemIndexChanged)));
        public int ItemIndex
        {
            get { return (int)GetValue(ItemIndexProperty); }
            set { SetValue(ItemIndexProperty, value); }
        }
        /// <summary>
        /// Unlike the Item callback, this one also needs the new value to be an int before it
        /// redraws the index.
        /// </summary>
        public static void OnItemIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is VProgramList && args.NewValue is int)
            {
                VProgramList _obj = obj as VProgramList;
                _obj.DisplayStatus_Index((int)args.NewValue);
            }
        }
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register("Count", typeof(int), typeof(VProgramList),
          new PropertyMetadata(-1, new PropertyChangedCallback(OnCountChanged)));
        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }
        /// <summary>
        /// Pairs the new count with the Total read from Items, not with this control's Total
        /// property. The other half of the status line therefore uses the list's own latest figure.
        /// </summary>
        public static void OnCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is VProgramList && args.NewValue is int)
            {
                VProgramList _obj = obj as VProgramList;
                _obj.DisplayStatus_CountAndTotal((int)args.NewValue, _obj.Items.Total);
            }
        }
        public static readonly DependencyProperty TotalProperty = DependencyProperty.Register("Total", typeof(int), typeof(VProgramList),
          new PropertyMetadata(-1, new PropertyChangedCallback(OnTotalChanged)));
        public int Total
        {
            get { return (int)GetValue(TotalProperty); }
            set { SetValue(TotalProperty, value); }
        }
        /// <summary>
        /// Mirror of OnCountChanged: the new total is paired with the current Items.Count.
        /// </summary>
        public static void OnTotalChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is VProgramList && args.NewValue is int)
            {
                VProgramList _obj = obj as VProgramList;
                _obj.DisplayStatus_CountAndTotal(_obj.Items.Count, (int)args.NewValue);
            }
        }
        /// <summary>
        /// Filter kind keyword, with an empty string as default. The callback's string check skips
        /// a null value, so DisplayStatus_FilterKind is never called with null.
        /// </summary>
        public static readonly DependencyProperty FilterKindDescriptionProperty = DependencyProperty.Register("FilterKindDescription", typeof(string), typeof(VProgramList),
          new PropertyMetadata("", new PropertyChangedCallback(OnFilterKindDescriptionChanged)));
        public string FilterKindDescription
        {
            get { return (string)GetValue(FilterKindDescriptionProperty); }
            set { SetValue(FilterKindDescriptionProperty, value); }
        }
        public static void OnFilterKindDescriptionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is VProgramList && args.NewValue is string)
            {
                VProgramList _obj = obj as VProgramList;
                _obj.DisplayStatus_FilterKind((string)args.NewValue);
            }
        }
        /// <summary>
        /// Filter value text, with the same empty default and null skipping as the kind. Setting it
        /// also decides whether both filter texts are visible.
        /// </summary>
        public static readonly DependencyProperty FilterValueDescriptionProperty = DependencyProperty.Register("FilterValueDescription", typeof(string), typeof(VProgramList),
          new PropertyMetadata("", new PropertyChangedCallback(OnFilterValueDescriptionChanged)));
        public string FilterValueDescription
        {
            get { return (string)GetValue(FilterValueDescriptionProperty); }
            set { SetValue(FilterValueDescriptionProperty, value); }
        }
        public static void OnFilterValueDescriptionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is VProgramList && args.NewValue is string)
            {
                VProgramList _obj = obj as VProgramList;
                _obj.DisplayStatus_FilterValue((string)args.NewValue);
            }
        }

        #endregion

        #region DisplayProperty

        /// <summary>
        /// Rebuilds the detail panel for one program. Every field is cleared first, so a null item
        /// leaves a blank panel and nothing from the previous selection stays on screen.
        /// </summary>
        private void DisplayItem(VProgram item)
        {
            imageMime.Source = null;
            imgCoverArt.Source = null;
            txtbTitle.Text = "";
            txtbSeason.Text = "";
            txtbEpisode.Text = "";
            txtbThreeD.Text = "";
            txtbReleaseDate.Text = "";
            txtbAudienceRating.Text = "";
            txtbRunningTime.Text = "";
            txtbAspectRatio.Text = "";
            txtbCategories.Text = "";
            txtbGenres.Text = "";
            txtbDirectors.Text = "";
            txtbActors.Text = "";
            txtbPlotSummary.Text = "";
            if (item == null)
            {
                return;
            }
            try
            {
                // The first matching test picks the icon, so the container, DVD, Blu-ray and
                // folder types are checked before the general video/ prefix. A type that matches
                // none of them gets no icon. An exception in the tests or in loading the image is
                // swallowed and also leaves the icon empty.
                if (item.MimeType.Equals("video/x-fusion-videocontainer", StringComparison.OrdinalIgnoreCase))
                    imageMime.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_DISC_SILVER));
                else if (MIMETypes.IsDVD(item.MimeType))
                    imageMime.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_DISC_DVD));
                else if (MIMETypes.IsBluray(item.MimeType))
                    imageMime.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_DISC_BLURAY));
                else if (item.MimeType.Equals("video/x-folder", StringComparison.OrdinalIgnoreCase))
                    imageMime.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_FOLDER_VIOLET));
                else if (item.MimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
                    imageMime.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_VIDEO3));
            }
            catch
            { }

            try
            {
                // Asks the player core for cover art already held in memory at size 0 by 0. If
                // that gives nothing or throws, the image stays empty until
                // Core_OnCoverArtAvailable sets it once matching art arrives for the item that is
                // still selected.
                imgCoverArt.Source = PlayerCore.GetInstance(null, null, null, null, null, null, null, null, null, null).GetVideoCoverArt_FromMemory(item.ArtMD5, 0, 0);
            }
            catch
            { }

            txtbTitle.Text = item.TitleDisplay;
            // A cut name is added in parentheses, so title "Title" with cut "Extended" shows as
            // "Title (Extended)".
            if (!String.IsNullOrEmpty(item.TitleCutName))
            {
                txtbTitle.Text += " (" + item.TitleCutName + ")";
            }

            txtbSeason.Text = item.Season.ToString();
            txtbEpisode.Text = item.Episode.ToString();
            // When the season is 0 or less, the season label, value and divider are hidden. Hidden
            // keeps their layout space, so the row does not shift. The episode number is always
            // shown.
            if (item.Season > 0)
            {
                lblSeason.Visibility = Visibility.Visible;
                txtbSeason.Visibility = Visibility.Visible;
                lblSeasonEpisodeDivider.Visibility = Visibility.Visible;
            }
            else
            {
                lblSeason.Visibility = Visibility.Hidden;
                txtbSeason.Visibility = Visibility.Hidden;
                lblSeasonEpisodeDivider.Visibility = Visibility.Hidden;
            }
            // The 3D text stays empty, as cleared above, for programs that are not 3D.
            if (item.ThreeD)
            {
                txtbThreeD.Text = "3D";
            }
            txtbReleaseDate.Text = item.ReleaseDate.ToString();
            txtbAudienceRating.Text = AudienceRatingHelper.ToPrettyString(item.AudienceRating, item.AudienceRatingUser) + " ";
            // A running time of 95 shows as "95 min" followed by two spaces.
            txtbRunningTime.Text = item.RunningTime.ToString() + " min  ";
            txtbAspectRatio.Text = AspectRatioHelper.ToLongString(item.VideoAspectRatio);
            txtbCategories.Text = CategoryInSomething.ToString(item.Categories.ToArray());
            txtbGenres.Text = GenreInSomething.ToString(item.Genres.ToArray());
            // Directors and actors come from the same participant list, split by their Kind. A
            // participant of any other kind appears in neither.
            List<ParticipantInSomething> directorList = item.Participants.Where(a => a.Kind == ParticipantKind.Director).ToList();
            // Exactly one director gets the singular label; zero or several get the plural one.
            if (directorList.Count == 1) lblDirectors.Text = "Director : ";
            else lblDirectors.Text = "Directors: ";
            txtbDirectors.Text = ParticipantInSomething.ToString(directorList.ToArray());
            List<ParticipantInSomething> actorList = item.Participants.Where(a => a.Kind == ParticipantKind.Actor).ToList();
            txtbActors.Text = ParticipantInSomething.ToString(actorList.ToArray());
            txtbPlotSummary.Text = item.PlotSummary;
        }

        private void DisplayStatus_Index(int index)
        {
            // Turns the zero-based index into a one-based position, so index 4 shows as "5".
            txtbIndex.Text = String.Format("{0}", index + 1);
        }
        private void DisplayStatus_CountAndTotal(int count, int total)
        {
            // show count
            txtbCount.Text = String.Format("{0}", count);
            // show labelOf
            txtbLabelOf.Visibility = Visibility.Visible;
            // show total
            txtbTotal.Text = String.Format("{0}", total);
            // The total is shown only when it is positive and differs from the count. Count 12
            // with total 40 shows both numbers. Count 40 with total 40, or any count with total 0,
            // hides the total and its divider while the count stays visible.
            if (total > 0 && total != count)
            {
                txtbTotal.Visibility = Visibility.Visible;
                txtbLabelDivide.Visibility = Visibility.Visible;
            }
            else
            {
                txtbTotal.Visibility = Visibility.Hidden;
                txtbLabelDivide.Visibility = Visibility.Hidden;
            }
        }

        private void DisplayStatus_FilterKind(string kind)
        {
            txtbFilterKind.Text = "";
            // The four known kinds are matched ignoring case and mapped to joining words. Any
            // other kind, including an empty one, leaves the text empty.
            if (kind.Equals("ACTOR", StringComparison.OrdinalIgnoreCase)) txtbFilterKind.Text = " staring ";
            if (kind.Equals("GENRE", StringComparison.OrdinalIgnoreCase)) txtbFilterKind.Text = " in genre ";
            if (kind.Equals("CATEGORY", StringComparison.OrdinalIgnoreCase)) txtbFilterKind.Text = " in cat ";
            if (kind.Equals("SEARCH", StringComparison.OrdinalIgnoreCase)) txtbFilterKind.Text = " containing ";

            // Both filter texts follow whichever of kind or value changed last, because both
            // methods call DisplayStatus_Filter. A non-empty kind followed by an empty value
            // therefore hides both.
            DisplayStatus_Filter(!String.IsNullOrEmpty(kind));
        }
        private void DisplayStatus_FilterValue(string value)
        {
            txtbFilterValue.Text = value;

            DisplayStatus_Filter(!String.IsNullOrEmpty(value));
        }
        /// <summary>
        /// Shows or hides the kind and the value together. Hidden keeps their space, so the status
        /// line does not reflow.
        /// </summary>
        private void DisplayStatus_Filter(bool visible)
        {
            if (visible)
            {
                txtbFilterKind.Visibility = Visibility.Visible;
                txtbFilterValue.Visibility = Visibility.Visible;
            }
            else
            {
                txtbFilterKind.Visibility = Visibility.Hidden;
                txtbFilterValue.Visibility = Visibility.Hidden;
            }
        }

        #endregion
    }
}
