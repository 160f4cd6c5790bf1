/*
 * Fills a status bar with the selected video series' title, its position, count and total, the
 * active filter and sort, and a rating-filter icon, all taken from the player core's VSeriesList.
 * The constructor binds eight dependency properties to that list, and each property's change
 * callback calls a Display helper that writes the matching text blocks. The constructor also
 * subscribes to the list's PropertyChanged and redraws every field on any change. The two
 * SizeChanged handlers scale margins, separator thickness and title font to the control's height.
 * InitializeComponent must run first because the constructor uses the named elements it creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.Landarex.UISystem;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.AMS.Landarex.Core;
using EltaTo.AMS.Landarex.Core.Video;

namespace EltaTo.AMS.Landarex.UIMainSystem.Video {
    /// <summary>
    /// Interaction logic for VSeriesStatus.xaml
    /// </summary>
    public partial class VSeriesStatus : UserControl {
        #region Properties

        //Core
        PlayerCore _core;
        /// <summary>
        /// Set once in the constructor from its argument; its VSeriesList becomes Items.
        /// </summary>
        public PlayerCore Core {
            get { return _core; }
            private set { _core = value; }
        }

        //Item
        ItemWithArtList<VSeries> _items;
        /// <summary>
        /// Serves as the source of every binding, and the count and total callbacks also read it
        /// directly.
        /// </summary>
        public ItemWithArtList<VSeries> Items {
            get { return _items; }
            private set { _items = value; }
        }

        #endregion
        #region Construction

        /// <summary>
        /// core and its VSeriesList must be non-null. A null core throws when VSeriesList is read,
        /// and a null list throws when the PropertyChanged handler is attached below.
        /// </summary>
        public VSeriesStatus(PlayerCore core) {
            InitializeComponent();
            Core = core;
            Items = Core.VSeriesList;
            //
            imageMode.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_VIDEO3));
            // Black at 0.8 opacity, so the content behind the bar shows through faintly.
            SolidColorBrush _bgBrushStatus = new SolidColorBrush(Colors.Black);
            _bgBrushStatus.Opacity = 0.8;
            this.Background = _bgBrushStatus;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            
            //Bindings
            System.Windows.Data.Binding bindingCurrentItem = new System.Windows.Data.Binding("SelectedItem");
            // Each binding pushes a list property into a dependency property, and a change of
            // value there runs that property's callback. The bindingCurrentItem variable is reused
            // because SetBinding has already taken the previous Binding object.
            bindingCurrentItem.Source = Items;
            SetBinding(ItemProperty, bindingCurrentItem);
            //
            bindingCurrentItem = new System.Windows.Data.Binding("SelectedIndex");
            bindingCurrentItem.Source = Items;
            SetBinding(ItemIndexProperty, bindingCurrentItem);
            //
            System.Windows.Data.Binding bindingCount = new System.Windows.Data.Binding("Count");
            bindingCount.Source = Items;
            // Count and Total are bound separately, but both callbacks redraw the count and total
            // pair together.
            SetBinding(CountProperty, bindingCount);
            //
            bindingCurrentItem = new System.Windows.Data.Binding("Total");
            bindingCurrentItem.Source = Items;
            SetBinding(TotalProperty, bindingCurrentItem);
            //
            bindingCurrentItem = new System.Windows.Data.Binding("FilterKindDescription");
            bindingCurrentItem.Source = Items;
            SetBinding(FilterKindDescriptionProperty, bindingCurrentItem);
            //
            bindingCurrentItem = new System.Windows.Data.Binding("FilterValueDescription");
            bindingCurrentItem.Source = Items;
            SetBinding(FilterValueDescriptionProperty, bindingCurrentItem);
            //
            bindingCurrentItem = new System.Windows.Data.Binding("SortDescription");
            bindingCurrentItem.Source = Items;
            SetBinding(SortDescriptionProperty, bindingCurrentItem);
            //
            bindingCurrentItem = new System.Windows.Data.Binding("FilterAudienceRating");
            bindingCurrentItem.Source = Items;
            // Drives the rating icon through OnFilterAudienceRatingChanged.
            SetBinding(FilterAudienceRatingProperty, bindingCurrentItem);

            //Colors
            SolidColorBrush _brushWhite = new SolidColorBrush(Colors.White);
            SolidColorBrush _brushDarkGray = new SolidColorBrush(Colors.DarkGray);
            SolidColorBrush _brushLightGray = new SolidColorBrush(Colors.LightGray);
            // White marks the title, dark gray the fixed labels and light gray the values.
            txtbTitle.Foreground = _brushWhite;
            txtbLabelSeries.Foreground = _brushDarkGray;
            txtbIndex.Foreground = _brushLightGray;
            txtbLabelOf.Foreground = _brushDarkGray;
            txtbCount.Foreground = _brushLightGray;
            txtbLabelDivide.Foreground = _brushDarkGray;
            txtbTotal.Foreground = _brushLightGray;
            txtbFilterKind.Foreground = _brushDarkGray;
            txtbFilterValue.Foreground = _brushLightGray;
            txtbLabelSort.Foreground = _brushDarkGray;
            txtbSortDescription.Foreground = _brushLightGray;

            //Visibilities
            txtbTitle.Text = "";
            txtbIndex.Text = "";
            txtbCount.Text = "";
            txtbTotal.Text = "";
            txtbFilterKind.Text = "";
            txtbFilterValue.Text = "";
            txtbSortDescription.Text = "";
            txtbLabelOf.Visibility = Visibility.Hidden;
            txtbLabelDivide.Visibility = Visibility.Hidden;
            txtbLabelSort.Visibility = Visibility.Hidden;
            txtbLabelSeries.Text = "";

            //More Bindings
            Items.PropertyChanged += delegate {
                DisplayItem(Items.SelectedItem);
                DisplayIndex(Items.SelectedIndex);
                DisplayCountAndTotal(Items.Count, Items.Total);
                DisplayFilterKind(Items.FilterKindDescription);
                DisplayFilterValue(Items.FilterValueDescription);
                DisplaySort(Items.SortDescription);
                DisplayAudienceRating(Items.FilterAudienceRating);
            };
        }

        #endregion
        #region Properties with Events

        //Item           
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(VSeries),
            typeof(VSeriesStatus), new PropertyMetadata(null,new PropertyChangedCallback(OnItemChanged)));
        /// <summary>
        /// Defaults to null.
        /// </summary>
        public VSeries Item {
            get { return (VSeries)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        /// <summary>
        /// Forwards only a VSeries value, so a null item does not clear the title by this path; the
        /// PropertyChanged handler does clear it by calling DisplayItem with null.
        /// </summary>
        public static void OnItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is VSeries)) {
                ((VSeriesStatus)obj).DisplayItem((args.NewValue as VSeries));
            }
        }
          
        //Index
        public static readonly DependencyProperty ItemIndexProperty =
            DependencyProperty.Register("ItemIndex", typeof(int),
            typeof(VSeriesStatus), new PropertyMetadata(-1, new PropertyChangedCallback(OnItemIndexChanged)));
        /// <summary>
        /// Defaults to -1, which DisplayIndex shows as "0".
        /// </summary>
        public int ItemIndex {
            get { return (int)GetValue(ItemIndexProperty); }
            set { SetValue(ItemIndexProperty, value); }
        }
        public static void OnItemIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is int)) {
                ((VSeriesStatus)obj).DisplayIndex((int)args.NewValue);
            }
        }

        //Count
        public static readonly DependencyProperty CountProperty =
            DependencyProperty.Register("Count", typeof(int),
            typeof(VSeriesStatus), new PropertyMetadata(-1, new PropertyChangedCallback(OnCountChanged)));
        /// <summary>
        /// Defaults to -1 until the Count binding delivers a value.
        /// </summary>
        public int Count {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }
        /// <summary>
        /// The new count is paired with Items.Total read straight from the list rather than the
        /// Total property, so both numbers come from the list even if the Total binding has not
        /// updated yet.
        /// </summary>
        public static void OnCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is int)) {
                VSeriesStatus obj_v = (VSeriesStatus)obj;
                obj_v.DisplayCountAndTotal((int)args.NewValue, obj_v.Items.Total);
            }
        }

        //Total
        public static readonly DependencyProperty TotalProperty =
            DependencyProperty.Register("Total", typeof(int),
            typeof(VSeriesStatus), new PropertyMetadata(-1, new PropertyChangedCallback(OnTotalChanged)));
        public int Total {
            get { return (int)GetValue(TotalProperty); }
            set { SetValue(TotalProperty, value); }
        }
        /// <summary>
        /// Mirror of OnCountChanged: the new total is paired with Items.Count read from the list.
        /// </summary>
        public static void OnTotalChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is int)) {
                VSeriesStatus obj_v = (VSeriesStatus)obj;
                obj_v.DisplayCountAndTotal(obj_v.Items.Count, (int)args.NewValue);
            }
        }

        //Filter Kind Description  
        public static readonly DependencyProperty FilterKindDescriptionProperty =
            DependencyProperty.Register("FilterKindDescription", typeof(string),
            typeof(VSeriesStatus), new PropertyMetadata("", new PropertyChangedCallback(OnFilterKindDescriptionChanged)));
        public string FilterKindDescription {
            get { return (string)GetValue(FilterKindDescriptionProperty); }
            set { SetValue(FilterKindDescriptionProperty, value); }
        }
        /// <summary>
        /// A null new value fails the string test and is skipped, leaving the previous kind text in
        /// place.
        /// </summary>
        public static void OnFilterKindDescriptionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is string)) {
                ((VSeriesStatus)obj).DisplayFilterKind((string)args.NewValue);
            }
        }

        //Filter Value Description  
        public static readonly DependencyProperty FilterValueDescriptionProperty =
            DependencyProperty.Register("FilterValueDescription", typeof(string),
            typeof(VSeriesStatus), new PropertyMetadata("", new PropertyChangedCallback(OnFilterValueDescriptionChanged)));
        public string FilterValueDescription {
            get { return (string)GetValue(FilterValueDescriptionProperty); }
            set { SetValue(FilterValueDescriptionProperty, value); }
        }
        /// <summary>
        /// Null is skipped as above; the empty string passes and hides the filter blocks.
        /// </summary>
        public static void OnFilterValueDescriptionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is string)) {
                ((VSeriesStatus)obj).DisplayFilterValue((string)args.NewValue);
            }
        }

        //Sort Description
        public static readonly DependencyProperty SortDescriptionProperty =
            DependencyProperty.Register("SortDescription", typeof(string),
            typeof(VSeriesStatus), new PropertyMetadata("", new PropertyChangedCallback(OnSortDescriptionChanged)));
        public string SortDescription {
            get { return (string)GetValue(SortDescriptionProperty); }
            set { SetValue(SortDescriptionProperty, value); }
        }
        /// <summary>
        /// A null new value is skipped; an empty string reaches DisplaySort and hides the sort
        /// label and text.
        /// </summary>
        public static void OnSortDescriptionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is string)) {
                ((VSeriesStatus)obj).DisplaySort((string)args.NewValue);
            }
        }

        //Filter Audience Rating
        public static readonly DependencyProperty FilterAudienceRatingProperty =
            DependencyProperty.Register("FilterAudienceRating", typeof(AudienceRating),
            typeof(VSeriesStatus), new PropertyMetadata(AudienceRating.NotRated, new PropertyChangedCallback(OnFilterAudienceRatingChanged)));
        /// <summary>
        /// Defaults to NotRated, which DisplayAudienceRating treats as no icon.
        /// </summary>
        public AudienceRating FilterAudienceRating {
            get { return (AudienceRating)GetValue(FilterAudienceRatingProperty); }
            set { SetValue(FilterAudienceRatingProperty, value); }
        }
        public static void OnFilterAudienceRatingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            if (obj != null && (obj is VSeriesStatus) && (args.NewValue is AudienceRating)) {
                ((VSeriesStatus)obj).DisplayAudienceRating((AudienceRating)args.NewValue);
            }
        }
        #endregion
        #region Helpers

        //Display Item
        void DisplayItem(VSeries item) {
            // The title is cleared first, so a null item leaves it blank rather than showing the
            // previous series.
            txtbTitle.Text = "";
            if (item == null) {
                return;
            }
            else {
                txtbTitle.Text = item.TitleDisplay;
            }
        }

        //Display Index
        void DisplayIndex(int index) {
            // Shows the zero-based index as one-based: index 0 shows "1", index 4 shows "5", and
            // the default -1 shows "0".
            txtbIndex.Text = String.Format("{0}", index + 1);
        }

        //Display CountAndTotal
        void DisplayCountAndTotal(int count, int total) {
            // The count and the "of" label are always shown. The total and its divider appear only
            // when the total is positive and differs from the count: count 12 with total 40 shows
            // both, while count 40 with total 40, or total 0, hides them.
            txtbCount.Text = String.Format("{0}", count);
            txtbLabelOf.Visibility = Visibility.Visible;
            txtbTotal.Text = String.Format("{0}", total);
            if (total > 0 && total != count) {
                txtbTotal.Visibility = Visibility.Visible;
                txtbLabelDivide.Visibility = Visibility.Visible;
            }
            else {
                txtbTotal.Visibility = Visibility.Hidden;
                txtbLabelDivide.Visibility = Visibility.Hidden;
            }
        }

        //Display FilterKind
        void DisplayFilterKind(string kind) {
            // The text is cleared, then mapped case-insensitively to a phrase. The keys are
            // distinct, so at most one if matches. A kind that is not listed leaves the text
            // empty.
            txtbFilterKind.Text = "";
            if (kind.Equals("ACTOR", StringComparison.OrdinalIgnoreCase)) {
                txtbFilterKind.Text = " staring ";
            }
            if (kind.Equals("DIRECTOR", StringComparison.OrdinalIgnoreCase)) {
                txtbFilterKind.Text = " by ";
            }
            if (kind.Equals("PARTICIPANT", StringComparison.OrdinalIgnoreCase)) {
                txtbFilterKind.Text = " with ";
            }
            if (kind.Equals("GENRE", StringComparison.OrdinalIgnoreCase)) {
                txtbFilterKind.Text = " in genre ";
            }
            if (kind.Equals("CATEGORY", StringComparison.OrdinalIgnoreCase)) {
                txtbFilterKind.Text = " in category ";
            }
            if (kind.Equals("SEARCH", StringComparison.OrdinalIgnoreCase)) {
                txtbFilterKind.Text = " containing ";
            }
            // Visibility follows whether the kind is non-empty, so an unlisted non-empty kind
            // still shows the filter blocks with blank kind text.
            DisplayFilter(!string.IsNullOrEmpty(kind));
        }

        //Display FilterValue
        void DisplayFilterValue(string value) {
            // Shares DisplayFilter with DisplayFilterKind, so the call that runs last decides
            // visibility. In the PropertyChanged handler this one runs second: a non-empty value
            // with an empty kind shows both blocks, and an empty value hides both even when the
            // kind is set.
            txtbFilterValue.Text = value;
            DisplayFilter(!string.IsNullOrEmpty(value));
        }

        //Display Filter
        void DisplayFilter(bool visible) {
            // Kind and value blocks are always shown or hidden together.
            if (visible) {
                txtbFilterKind.Visibility = Visibility.Visible;
                txtbFilterValue.Visibility = Visibility.Visible;
            }
            else {
                txtbFilterKind.Visibility = Visibility.Hidden;
                txtbFilterValue.Visibility = Visibility.Hidden;
            }
        }

        //Display Sort
        void DisplaySort(string kind) {
            // Null and empty both hide the "sort" label together with the description.
            txtbSortDescription.Text = kind;
            if (string.IsNullOrEmpty(txtbSortDescription.Text)) {
                txtbLabelSort.Visibility = Visibility.Hidden;
                txtbSortDescription.Visibility = Visibility.Hidden;
            }
            else {
                txtbLabelSort.Visibility = Visibility.Visible;
                txtbSortDescription.Visibility = Visibility.Visible;
            }
        }

        //Display Filter Audience Rating
        void DisplayAudienceRating(AudienceRating filter) {
            // Each rating that has an icon loads a new image and shows it; NotRated, the
            // default, and any rating not listed hide the icon.
            switch (filter) {
                case AudienceRating.X:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_X));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.Unrated:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_UR));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.NC17:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_NC17));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.TVMA:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_TVMA));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.R:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_R));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.TV14:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_TV14));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.PG13:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_PG13));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.PG:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_PG));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.G:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_G));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.TVY7:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_TVY7));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                case AudienceRating.TVY:
                    imageRatingFilter.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_RATING_TVY));
                    imageRatingFilter.Visibility = Visibility.Visible;
                    break;
                // Source keeps the last icon and is only hidden; the next rating that has an icon
                // replaces it.
                default:
                    imageRatingFilter.Visibility = Visibility.Hidden;
                    break;
            }
        }

        #endregion
        #region UIEvents

        /// <summary>
        /// Only height changes rescale the layout; width changes are ignored. Every size is a
        /// fraction of the new height. For example, height 240 gives separator thickness 30,
        /// imageMode margin 20,6,0,6, title margin 20,12,20,12, vboxStatus margin 0,12,0,12 and
        /// rating icon margin 20,40,20,40.
        /// </summary>
        private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (e.HeightChanged) {
                double dHeight;
                dHeight = e.NewSize.Height;
                Seperator.StrokeThickness = dHeight / 8;
                imageMode.Margin = new System.Windows.Thickness(dHeight / 12, dHeight / 40, 0, dHeight / 40);
                txtbTitle.Margin = new System.Windows.Thickness(dHeight / 12, dHeight / 20, dHeight / 12, dHeight / 20);
                vboxStatus.Margin = new System.Windows.Thickness(0, dHeight / 20, 0, dHeight / 20);
                imageRatingFilter.Margin = new System.Windows.Thickness(dHeight / 12, dHeight / 6, dHeight / 12, dHeight / 6);
            }
        }

        /// <summary>
        /// The font size is recomputed from the title's new height, with 1 as the second argument
        /// to UITools.CalculateFontSize; width changes leave it alone.
        /// </summary>
        private void txtbTitle_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (e.HeightChanged) {
                txtbTitle.FontSize = UITools.CalculateFontSize(e.NewSize.Height, 1);
            }
        }

        #endregion
    }
}
