using System;
using System.Windows;
using System.Windows.Controls;
namespace EltaTo.AMS.Landarex.UIOverlaySystem
{
    public partial class UIOverlay_Type2 : UserControl, IUIOverlay
    {
        private UIOverlayHelper _helper;

        public string Text
        {
            get { return this._text.Text; }
            set { this._text.Text = value; }
        }

        public string Detail
        {
            get { return this._text2.Text; }
            set { this._text2.Text = value; }
        }

        public System.Uri ImageUri
        {
            set
            {
                // Null clears the icon. An image that fails to load leaves the previous icon in
                // place and raises no error.
                if (value == null)
                {
                    _icon.Source = null;
                    return;
                }

                try
                {
                    _icon.Source = new System.Windows.Media.Imaging.BitmapImage(value);
                }
                catch { }
            }
        }

        public UIOverlayHelper Helper
        {
            get { return _helper; }
            private set { _helper = value; }
        }


        public UIOverlay_Type2()
        {
            InitializeComponent();

            this.Helper = new UIOverlayHelper(this);

            var brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            brush.Opacity = 0.85;
            _border.Background = brush;
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // All values are fractions of the current height. Example: at 200 px the top and right
            // margin are 20, the corner radius is about 28.6, the border 10 and the text padding
            // 10.
            this.Margin = new Thickness(0, e.NewSize.Height / 10d, e.NewSize.Height / 10d, 0);

            _border.CornerRadius = new CornerRadius(e.NewSize.Height / 7d);
            _border.BorderThickness = new Thickness(e.NewSize.Height / 20d);
            _border.Padding = new Thickness(e.NewSize.Height / 10d);

            _text.Padding = new Thickness(e.NewSize.Height / 20d, 0, 0, 0);
            _text2.Padding = new Thickness(e.NewSize.Height / 20d, 0, 0, 0);
        }

        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var tBlock = sender as TextBlock;

            if (tBlock != null)
            {
                // Only height changes matter. Reacting to width would also run on every text
                // change, since the column is sized to its content.
                if (e.HeightChanged)
                {
                    tBlock.FontSize = UISystem.UITools.CalculateFontSize(e.NewSize.Height, 1);
                }
            }
        }
    }
}
