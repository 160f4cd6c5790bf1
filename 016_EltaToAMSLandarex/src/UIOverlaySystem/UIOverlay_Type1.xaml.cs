/*
 * Single-line overlay panel: Text and ImageUri fill the text and icon, Helper exposes the
 * close-request and auto-close calls the manager uses, and the border geometry scales with the
 * grid's height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace EltaTo.AMS.Landarex.UIOverlaySystem {
	public partial class UIOverlay_Type1 : UserControl, IUIOverlay {
		private UIOverlayHelper _helper;

		public string Text {
			get { return _text.Text; }
			set { _text.Text = value; }
		}
		/// <summary>
		/// Write-only; null clears the icon, and a URI that fails to load is swallowed, leaving the
		/// previous icon.
		/// </summary>
		public Uri ImageUri {
			set {
				if (value == null) { _icon.Source = null; }
				else {
					try {
						_icon.Source = new BitmapImage(value);
					} catch { }
				}
			}
		}
		public UIOverlayHelper Helper { get { return _helper; } private set { _helper = value; } }

		public UIOverlay_Type1() {
			InitializeComponent();
			Helper = new UIOverlayHelper(this);


			SolidColorBrush brsh = new SolidColorBrush(Colors.White);
			brsh.Opacity = 0.85;
			_border.Background = brsh;
		}

		/// <summary>
		/// Example: height 80 gives margin 8, corner radius about 11.4, border 4 and padding 8.
		/// </summary>
		private void Grid_SizeChanged(object sender, SizeChangedEventArgs e) {
			this.Margin = new Thickness(0, e.NewSize.Height/10, e.NewSize.Height/10, 0);
			_border.CornerRadius = new CornerRadius(e.NewSize.Height / 7);
			_border.BorderThickness = new Thickness(e.NewSize.Height / 20);
			_border.Padding = new Thickness(e.NewSize.Height / 10);
			_text.Padding = new Thickness(e.NewSize.Height / 20, 0, 0, 0);
		}
	}
}
