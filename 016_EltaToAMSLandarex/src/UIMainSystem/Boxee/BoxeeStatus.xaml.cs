/*
 * A user control that shows the Boxee mode icon over a mostly opaque black background and keeps
 * its separator line and text scaled to their current heights as the layout resizes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.UIMainSystem.Boxee
{
    /// <summary>
    /// Interaction logic for BoxeeStatus.xaml
    /// </summary>
    public partial class BoxeeStatus : UserControl
    {
        public BoxeeStatus()
        {
            InitializeComponent();
            image1.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_BOXEE));
            // The brush is 80 percent opaque, so content behind the control stays faintly visible.
            SolidColorBrush m_bgColor = new SolidColorBrush(System.Windows.Media.Colors.Black);
            m_bgColor.Opacity = 0.8;
            base.Background = m_bgColor;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        }

        private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // The stroke is one eighth of the panel height, so a 40-pixel-high panel draws a
                // 5-pixel separator.
                Seperator.StrokeThickness = e.NewSize.Height / 8;
            }
        }

        private void textBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes on a TextBlock source set a new font size, which comes from that
            // new height.
            if ((e.Source is TextBlock) && e.HeightChanged)
            {
                ((TextBlock)e.Source).FontSize = EltaTo.AMS.Landarex.UISystem.UITools.CalculateFontSize(e.NewSize.Height, 1);
            }
        }
    }
}
