/*
 * A WPF control that shows the details of the series currently selected in a shared list. The
 * constructor binds the Item dependency property to the list's SelectedItem and also listens to
 * the list's PropertyChanged event, so DisplayItem runs both through OnItemChanged and directly
 * from that event. DisplayItem always blanks every text block first and then fills them from the
 * series and its Aggregate data. The size-changed handlers rescale the line thickness, margins and
 * font sizes from the current height.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EltaTo.AMS.Landarex.Core.Video;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;


namespace EltaTo.AMS.Landarex.UIMainSystem.Video
{
    public partial class VSeriesDetail : UserControl
    {

        /// <summary>
        /// Registered with a null default and OnItemChanged as its change callback, so a binding
        /// update to SelectedItem reaches DisplayItem without other wiring.
        /// </summary>
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
        "Item", typeof(VSeries), typeof(VSeriesDetail),
        new PropertyMetadata(null, OnItemChanged));
        public VSeries Item
        {
            get { return (VSeries)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// NewValue is cast with "as", so a null or non-VSeries value reaches DisplayItem as null
        /// and leaves the display blank.
        /// </summary>
        public static void OnItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj != null && obj is VSeriesDetail)
            {
                ((VSeriesDetail)obj).DisplayItem(args.NewValue as VSeries);
            }
        }

        /// <summary>
        /// Clearing first means a null item leaves every field empty rather than showing the
        /// previous series; txtbStarRating is cleared here but never filled.
        /// </summary>
        void DisplayItem(VSeries item)
        {
            // Reset all display items
            txtbTitle.Text = "";
            txtbSeasonEpisode.Text = "";
            txtbStarRating.Text = "";
            txtbReleaseDate.Text = "";
            txtbAudienceRating.Text = "";
            txtbRunningTime.Text = "";
            txtbAspectRatio.Text = "";
            txtbCategories.Text = "";
            txtbGenres.Text = "";
            txtbDirectors.Text = "";
            txtbActors.Text = "";
            txtbDescription.Text = "";

            // Check if the item is null
            if (item == null)
            {
                // Return with empty data
                return;
            }

            // Title
            txtbTitle.Text = item.TitleDisplay;

            // Episode & Season
            StringBuilder episode_string = new StringBuilder();
            // Only a count above one gets the plural, so 0 reads "0 episode"; with one season the
            // text becomes e.g. "3 episodes from season " followed by SeasonsAsString, and with no
            // seasons the season part is omitted.
            episode_string.Append(item.Aggregate.EpisodeCount);
            if (item.Aggregate.EpisodeCount > 1)
            {
                episode_string.Append(" episodes");
            }
            else
            {
                episode_string.Append(" episode");
            }
            if (item.Aggregate.Seasons.Count > 0)
            {
                if (item.Aggregate.Seasons.Count > 1)
                {
                    episode_string.Append(" from seasons ");
                }
                else
                {
                    episode_string.Append(" from season ");
                }
                episode_string.Append(item.Aggregate.SeasonsAsString);
            }
            txtbSeasonEpisode.Text = episode_string.ToString();

            // Release date
            if (Core.PlayerCore.GetInstance().Config.UIDisplay_ShowFullReleaseDate)
            {
                txtbReleaseDate.Text = item.Aggregate.ReleaseDate.ToPrettyString(
                    "MMM, d yyyy", "MMMM yyyy", "yyyy");
            }
            else
            {
                txtbReleaseDate.Text = item.Aggregate.ReleaseDate.Year.ToString();
            }

            // Audience rating
            txtbAudienceRating.Text = AudienceRatingHelper.ToPrettyString(item.Aggregate.AudienceRating, item.Aggregate.AudienceRatingUser);

            // Running time
            txtbRunningTime.Text = item.Aggregate.RunningTime.ToString() + " min";

            // Aspect ratio
            txtbAspectRatio.Text = AspectRatioHelper.ToLongString(item.Aggregate.VideoAspectRatio);

            // Categories
            txtbCategories.Text = CategoryInSomething.ToString(item.Aggregate.CategoriesCommon.ToArray());

            // Genres
            txtbGenres.Text = GenreInSomething.ToString(item.Aggregate.GenresCommon.ToArray());
            
            // Directors
            if (item.Aggregate.DirectorsCommon.Count == 1)
            {
                // The singular label is used only for exactly one director; zero directors still
                // get "Directors: ".
                txtbDirectors.Text = "Director : " + ParticipantInSomething.ToString(item.Aggregate.DirectorsCommon.ToArray());
            }
            else
            {
                txtbDirectors.Text = "Directors: " + ParticipantInSomething.ToString(item.Aggregate.DirectorsCommon.ToArray());
            }

            // Actors
            txtbActors.Text = "Cast : " + ParticipantInSomething.ToString(item.Aggregate.ActorsCommon.ToArray());

            // Description
            txtbDescription.Text = item.Description;

        }

        public VSeriesDetail(ItemWithArtList<VSeries> items)
        {
            InitializeComponent();

            // The list itself is the binding source, so changing its SelectedItem updates Item and
            // triggers OnItemChanged.
            Binding b = new Binding("SelectedItem");
            b.Source = items;
            this.SetBinding(VSeriesDetail.ItemProperty, b);

            // Reset all display items
            txtbTitle.Text = "";
            txtbSeasonEpisode.Text = "";
            txtbStarRating.Text = "";
            txtbReleaseDate.Text = "";
            txtbAudienceRating.Text = "";
            txtbRunningTime.Text = "";
            txtbAspectRatio.Text = "";
            txtbGenres.Text = "";
            txtbCategories.Text = "";
            txtbDirectors.Text = "";
            txtbActors.Text = "";
            txtbDescription.Text = "";

            // Initialize colors
            SolidColorBrush colorPrimary = new SolidColorBrush(Colors.White);
            SolidColorBrush colorSecondary = new SolidColorBrush(Colors.LightGray);
            SolidColorBrush colorDescription = new SolidColorBrush(Colors.DarkGray);
            // Directors and actors share this brush, while the lbl labels use the secondary grey.
            SolidColorBrush colorParticipant = new SolidColorBrush(Color.FromRgb(0xFF, 0xEE, 0xAD));
            txtbTitle.Foreground = colorPrimary;
            txtbSeasonEpisode.Foreground = colorPrimary;
            txtbStarRating.Foreground = colorPrimary;
            txtbReleaseDate.Foreground = colorPrimary;
            txtbAudienceRating.Foreground = colorPrimary;
            txtbRunningTime.Foreground = colorPrimary;
            txtbAspectRatio.Foreground = colorPrimary;
            txtbGenres.Foreground = colorPrimary;
            txtbCategories.Foreground = colorPrimary;
            txtbDirectors.Foreground = colorParticipant;
            txtbActors.Foreground = colorParticipant;
            txtbDescription.Foreground = colorDescription;

            lblReleaseDate.Foreground = colorSecondary;
            lblAudienceRating.Foreground = colorSecondary;
            lblRunningTime.Foreground = colorSecondary;
            lblAspectRatio.Foreground = colorSecondary;
            lblGenres.Foreground = colorSecondary;
            lblCategories.Foreground = colorSecondary;

            // The handler ignores which property changed and reloads SelectedItem on every change,
            // so one selection change can redraw the display twice (once here, once through the
            // binding); the handler is never detached and keeps this control referenced by the
            // list.
            items.PropertyChanged += (sender, e) => DisplayItem(items.SelectedItem);

        }

        /// <summary>
        /// Every size derives from the panel height: at 400 the line stroke is 2 and the margin is
        /// 10 on the left and 4 on the other sides.
        /// </summary>
        void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                double h = e.NewSize.Height;
                lineLeft.StrokeThickness = h / 200;

                gridMain.Margin = new Thickness(h / 40, h / 100, h / 100, h / 100);
            }
        }

        void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // The block is taken from e.Source rather than sender and is checked for null, so
                // the same handler can serve several text blocks and ignores events from other
                // sources.
                TextBlock block = e.Source as TextBlock;
                if (block != null)
                {
                    // The second argument to CalculateFontSize is 1 here, 2 for the actors block
                    // and 14 for the description block; these handlers differ only in that value.
                    block.FontSize = UISystem.UITools.CalculateFontSize(e.NewSize.Height, 1);
                }
            }
        }

        void txtbActors_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                TextBlock block = e.Source as TextBlock;
                if (block != null)
                {
                    // Same scaling as TextBlock_SizeChanged but passes 2 for the actors block.
                    block.FontSize = UISystem.UITools.CalculateFontSize(e.NewSize.Height, 2);
                }
            }
        }

        void txtbDescription_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                TextBlock block = e.Source as TextBlock;
                if (block != null)
                {
                    // Same scaling as TextBlock_SizeChanged but passes 14 for the description
                    // block.
                    block.FontSize = UISystem.UITools.CalculateFontSize(e.NewSize.Height, 14);
                }
            }
        }

    }
}
