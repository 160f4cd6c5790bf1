/*
 * Shows a semi-transparent black status strip with the current date and time, refreshed once a
 * second by a dispatcher timer, and scales its separator, paddings and text fonts to the height
 * the layout gives it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.UISystem;

namespace EltaTo.AMS.Landarex.UIMainSystem
{
    public partial class GlobalStatusBar : UserControl
    {
        /// <summary>
        /// Ticks on the dispatcher of the thread that creates the control, so the tick handler can
        /// set the text blocks directly.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();

        public GlobalStatusBar()
        {
            InitializeComponent();

            this.Background = new SolidColorBrush(Colors.Black) {
                Opacity = 0.8
            };

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;

            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Start();
        }

        /// <summary>
        /// The first update comes about a second after construction; at 14:05 on 3 March the bar
        /// shows "Mar 3", "2:05" and "pm".
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            this.txtbDate.Text = now.ToString("MMM d");
            this.txtbTime.Text = now.ToString("h:mm");
            this.txtbAmPm.Text = now.ToString("tt").ToLower();
        }

        private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged) {
                // Everything scales with the height: a 40 px bar gives a stroke of 5 and a padding
                // unit of 2, so the date gets 8 left and 20 right.
                this.Seperator.StrokeThickness = e.NewSize.Height / 8.0;
                
                double padding = e.NewSize.Height / 20.0;
                this.txtbAmPm.Padding    = new Thickness(2 * padding, 0, 4 * padding, 0);
                this.txtbTime.Padding    = new Thickness(0, 0, 4 * padding, 0);
                this.txtbDate.Padding    = new Thickness(4 * padding, 0, 10 * padding, 0);
            }
        }

        private void textBlock_SizeChanged(object sender, SizeChangedEventArgs e) {
            if ((e.Source is TextBlock) && e.HeightChanged) {
                ((TextBlock)e.Source).FontSize = UITools.CalculateFontSize(e.NewSize.Height, 1);
            }
        }
    }
}
