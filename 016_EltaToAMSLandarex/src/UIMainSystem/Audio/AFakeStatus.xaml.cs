/*
 * Shows an audio-mode icon over a see-through black backdrop that stretches to fill its container.
 * As the layout resizes, a separator line and text blocks are rescaled to follow the current
 * height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.UIMainSystem.Audio
{
    /// <summary>
    /// Interaction logic for AFakeStatus.xaml
    /// </summary>
    public partial class AFakeStatus : UserControl
    {
        public AFakeStatus()
        {
            InitializeComponent();

            image1.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_AUDIO2));
            SolidColorBrush scb = new SolidColorBrush(Colors.Black);
            // The opacity is set on the brush rather than the control, so only the backdrop dims
            // while the icon and text stay fully opaque.
            scb.Opacity = 0.8;
            this.Background = scb;

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Stroke is an eighth of the panel height, so a 40-pixel-tall panel gives a
                // 5-pixel line.
                Seperator.StrokeThickness = e.NewSize.Height / 8;
            }
        }

        private void textBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only changes are ignored; font size is derived from the new height alone.
            if (e.Source is TextBlock && e.HeightChanged)
                ((TextBlock)e.Source).FontSize = UITools.CalculateFontSize(e.NewSize.Height, 1);
        }
    }
}
