/*
 * Shows the image-mode icon on a dark background (black at 80% opacity) and rescales its parts as
 * their height changes: the separator line's thickness follows the dock panel's height, and each
 * text block's font size follows that block's own height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;

namespace EltaTo.AMS.Landarex.UIMainSystem.Image
{
    /// <summary>
    /// Interaction logic for IFakeStatus.xaml
    /// </summary>
    public partial class IFakeStatus : UserControl
    {
		public IFakeStatus()
		{
			this.InitializeComponent();

            image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_IMAGE2));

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
                // Thickness is an eighth of the panel height, so a 40-unit-tall panel gives a
                // 5-unit line; width-only changes leave it as it is.
                this.Seperator.StrokeThickness = e.NewSize.Height / 8;
            }
        }

        private void textBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.Source is TextBlock && e.HeightChanged)
            {
                (e.Source as TextBlock).FontSize = UITools.CalculateFontSize(e.NewSize.Height, 1);
            }
        }
    }
}
