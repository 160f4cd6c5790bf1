/*
 * Shows the Plex mode icon on a black background at 80% opacity and rescales its separator and
 * text whenever their heights change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;

namespace EltaTo.AMS.Landarex.UIMainSystem.PlexMC
{
    /// <summary>
    /// Interaction logic for PlexMCStatus.xaml
    /// </summary>
    public partial class PlexMCStatus : UserControl
    {
		public PlexMCStatus()
		{
			this.InitializeComponent();

            image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_PLEXMC));

            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Colors.Black);
            brush.Opacity = 0.8;
            this.Background = brush;

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // One eighth of the height, so a 24-unit panel gives a 3-unit separator;
                // width-only changes leave it unchanged.
                this.Seperator.StrokeThickness = e.NewSize.Height / 8;
            }
        }

        private void textBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The font size is recomputed by UITools.CalculateFontSize from the text block's own
            // new height, and only when the source is a TextBlock and its height changed.
            if (e.Source is TextBlock && e.HeightChanged)
            {
                (e.Source as TextBlock).FontSize = UITools.CalculateFontSize(e.NewSize.Height, 1);
            }
        }
    }
}
