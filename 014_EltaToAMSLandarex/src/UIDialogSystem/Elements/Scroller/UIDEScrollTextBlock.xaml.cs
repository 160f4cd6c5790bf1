/*
 * Shows wrapping text inside the inherited scroll viewer by installing a TextBlock as its scroll
 * content. The block's text, foreground and font size are exposed as properties. The appearance
 * refresh colours the text by focus state, on top of the border the base class draws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.Scroller
{
    public class UIDEScrollTextBlock : UIDEScrollViewer
    {
        /// <summary>
        /// Created by a field initializer, which C# runs before the base constructor, so the
        /// RefreshAppearance override called from that constructor already finds it.
        /// </summary>
        TextBlock _txtbText = new TextBlock();
        public UIDEScrollTextBlock()
        {
            _txtbText.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _txtbText.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _txtbText.TextWrapping = System.Windows.TextWrapping.Wrap;
            ScrollContent = _txtbText;
        }

        public string Text { get { return _txtbText.Text; } set { _txtbText.Text = value; } }
        public Brush TextForeground { get { return _txtbText.Foreground; } set { _txtbText.Foreground = value; } }
        public double TextFontSize { get { return _txtbText.FontSize; } set { _txtbText.FontSize = value; } }

        public void Configure(string text)
        {
            Text = text;
        }

        public void Configure(int column, int row, string text)
        {
            this.SetValue(Grid.ColumnProperty, column);
            this.SetValue(Grid.RowProperty, row);
            Configure(text);
        }

        protected override void RefreshAppearance()
        {
            base.RefreshAppearance();
            // Both focused and enabled states draw the text in EnabledColor; only a disabled
            // element uses DisabledColor.
            if (FocusHelper.Focused)
            {
                _txtbText.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);
                return;
            }
            if (FocusHelper.Enabled)
            {
                _txtbText.Foreground = new SolidColorBrush(FocusHelper.EnabledColor);
                return;
            }
            _txtbText.Foreground = new SolidColorBrush(FocusHelper.DisabledColor);
        }
    }
}
