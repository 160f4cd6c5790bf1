/*
 * Shows the connection icon and a mode text on a black background at 80% opacity, rescales the
 * separator and the text as their heights change, and lets Status set the text to one of two fixed
 * messages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EltaTo.AMS.Landarex.UISystem;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.ClientTools.Resources;

namespace EltaTo.AMS.Landarex.UIMainSystem.None
{
    /// <summary>
    /// Interaction logic for NoneStatus.xaml
    /// </summary>
    public partial class NoneStatus : UserControl
    {
		public NoneStatus()
		{
			this.InitializeComponent();

            image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_256_AGT_WEB));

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
                this.Seperator.StrokeThickness = e.NewSize.Height / 8;
            }
        }

        private void textBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The type check guards the cast below; for any other source the size event is
            // ignored.
            if (e.Source is TextBlock && e.HeightChanged)
            {
                (e.Source as TextBlock).FontSize = UITools.CalculateFontSize(e.NewSize.Height, 1);
            }
        }

        /// <summary>
        /// txtbMode is the only element changed; the icon keeps the connected image set in the
        /// constructor in both cases.
        /// </summary>
        public void Status(bool connected)
        {
            if (connected)
            {
                this.txtbMode.Text = "Connected to Server";
            }
            else
            {
                this.txtbMode.Text = "No Server Available...";
            }
        }
    }
}
