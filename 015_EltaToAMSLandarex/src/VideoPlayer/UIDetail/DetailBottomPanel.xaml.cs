/*
 * Shows the player's bottom status strip: playback position and duration as text, a horizontal
 * progress bar drawn with a two-stop gradient, the audio, subtitle and closed-caption track
 * status, and a clock. The video engine's change events and a timer call the public handlers, and
 * each handler only rewrites the text blocks and brushes it owns, so they can be called in any
 * order. HandleSizeChanged rescales the margins and corner radius from the panel's new size, so
 * the spacing follows the panel height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EltaTo.AMS.Landarex.VideoPlayer.UIDetail
{
    /// <summary>
    /// Interaction logic for DetailBottomPanel.xaml
    /// </summary>
    public partial class DetailBottomPanel : System.Windows.Controls.UserControl
    {
        #region Constructor

        public DetailBottomPanel()
        {
            // InitializeComponent creates the named text blocks and borders, so it must run before
            // any handler below touches them.
            InitializeComponent();

            #region Init display using 'invalid' values

            // Each handler is called once with zero or null values so that every text block shows
            // its placeholder ("-", "Off", zero times) before the engine raises its first event.
            Video_OnPositionAsTimeSpanChanged(null, TimeSpan.Zero, TimeSpan.Zero);
            Video_OnDurationAsTimeSpanChanged(null, TimeSpan.Zero);

            Video_OnAudioChanged(null, 0, 0, null);
            Video_OnAngleChanged(null, 0, 0);
            Video_OnSubpicChanged(null, 0, 0, null, false);
            // NotSet maps to the text "Off" in Video_OnClosedCapChanged.
            Video_OnClosedCapChanged(null, Alvotor.VideoEngine.Engine.Support.ClosedCaption.NotSet);

            #endregion
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// Layout controls with respect to panel size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Sizes are derived from the new size; for example, a panel of 900 by 80 gives the
            // progress border 300 left and right and 20 top and bottom, a corner radius of 16, and
            // 8 units of spacing for the side boxes.
            Double h = e.NewSize.Height;
            Double w = e.NewSize.Width;

            // The progress border takes the middle third of the width and half the height,
            // centred.
            borderProgress.Margin = new Thickness(w / 3.0, h / 4.0, w / 3.0, h / 4.0);
            borderProgress.CornerRadius = new System.Windows.CornerRadius(h / 5.0);

            // The audio and subtitle boxes are inset from the left, while the closed-caption and
            // time boxes are inset from the right, each by a tenth of the height.
            vboxAudio.Margin = new Thickness(h / 10.0, 0.0, 0.0, 0.0);
            vboxSubpic.Margin = new Thickness(h / 10.0, 0.0, 0.0, 0.0);
            vboxClosedCap.Margin = new Thickness(0.0, 0.0, h / 10.0, 0.0);
            vboxTime.Margin = new Thickness(0.0, 0.0, h / 10.0, 0.0);
        }


        /// <summary>
        /// Position has changedi, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="position"></param>
        /// <param name="duration"></param>
        public void Video_OnPositionAsTimeSpanChanged(System.Object sender, TimeSpan position, TimeSpan duration)
        {
            #region Format position as progress 'x of y'

            txtbPosition.Text = Alvotor.VideoEngine.Engine.Support.MiscUtilities.TimeSpanToPrettyString(position);

            #endregion

            #region Format position as progress bar

            // These defaults apply when the duration is zero or negative, and in the constructor:
            // the bar is dark blue from 1% onward, with only a thin blue edge at the left.
            Double start = 0.0;
            Double stop = 0.01;

            if (duration > TimeSpan.Zero)
            {
                // The fraction played sets the colour boundary; for example, 30 minutes of 60
                // gives 0.5, so start is 0.49 and stop is 0.5, and blue blends into dark blue over
                // that one-percent band.
                Double progress = (position.TotalMilliseconds / duration.TotalMilliseconds);

                start = (progress - 0.01);
                stop = progress;
            }

            // Gradient offsets are clamped to 0..1. For example, a position before the start gives
            // start and stop 0, and a position past the duration gives 1 for both, which turns the
            // whole bar blue.
            if( start < 0.0 )
            {
                start = 0.0;
            }

            if (start > 1.0)
            {
                start = 1.0;
            }

            if (stop < 0.0)
            {
                stop = 0.0;
            }

            if (stop > 1.0)
            {
                stop = 1.0;
            }

            // The start and end points run along the horizontal centre line, so the colour changes
            // from left to right only.
            System.Windows.Media.LinearGradientBrush gradient = new System.Windows.Media.LinearGradientBrush();
            gradient.StartPoint = new System.Windows.Point(0.0, 0.5);
            gradient.EndPoint = new System.Windows.Point(1.0, 0.5);

            // Left of the first stop the brush keeps the first colour, and right of the last stop
            // it keeps the last, so the played part is blue and the rest is dark blue.
            gradient.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.Blue, start));
            gradient.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Colors.DarkBlue, stop));

            borderProgress.Background = gradient;

            #endregion
        }


        /// <summary>
        /// Duration has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="duration"></param>
        public void Video_OnDurationAsTimeSpanChanged(System.Object sender, TimeSpan duration)
        {
            txtbDuration.Text = Alvotor.VideoEngine.Engine.Support.MiscUtilities.TimeSpanToPrettyString(duration);
        }


        /// <summary>
        /// Audio has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <param name="language"></param>
        public void Video_OnAudioChanged(System.Object sender, Int32 index, Int32 count, System.Globalization.CultureInfo language)
        {
            #region Display audio track status using texts

            // With a known language, the language name, parentheses, index, divider and count are
            // all shown. Without one, only the index, divider and count remain visible.
            if (language != null)
            {
                txtbAudioLanguage.Text = language.DisplayName;

                // A zero index or count is shown as "-"; any other value is shown as its number.
                if (index == 0)
                {
                    txtbAudioIndex.Text = "-";
                }
                else
                {
                    txtbAudioIndex.Text = index.ToString();
                }

                if (count == 0)
                {
                    txtbAudioCount.Text = "-";
                }
                else
                {
                    txtbAudioCount.Text = count.ToString();
                }

                txtbAudioLanguage.Visibility = Visibility.Visible;
                txtbAudioParen1.Visibility = Visibility.Visible;
                txtbAudioIndex.Visibility = Visibility.Visible;
                txtbAudioDivider.Visibility = Visibility.Visible;
                txtbAudioCount.Visibility = Visibility.Visible;
                txtbAudioParen2.Visibility = Visibility.Visible;
            }
            else
            {
                // The numbers are formatted the same way as above. Only the visibility of the
                // language name and the parentheses differs.
                if (index == 0)
                {
                    txtbAudioIndex.Text = "-";
                }
                else
                {
                    txtbAudioIndex.Text = index.ToString();
                }

                if (count == 0)
                {
                    txtbAudioCount.Text = "-";
                }
                else
                {
                    txtbAudioCount.Text = count.ToString();
                }

                txtbAudioLanguage.Visibility = Visibility.Collapsed;
                txtbAudioParen1.Visibility = Visibility.Collapsed;
                txtbAudioIndex.Visibility = Visibility.Visible;
                txtbAudioDivider.Visibility = Visibility.Visible;
                txtbAudioCount.Visibility = Visibility.Visible;
                txtbAudioParen2.Visibility = Visibility.Collapsed;
            }

            #endregion
        }


        /// <summary>
        /// Angle has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public void Video_OnAngleChanged(System.Object sender, Int32 index, Int32 count)
        {
        }


        /// <summary>
        /// Subpic has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <param name="language"></param>
        /// <param name="visible"></param>
        public void Video_OnSubpicChanged(System.Object sender, Int32 index, Int32 count, System.Globalization.CultureInfo language, Boolean visible)
        {
            #region Display subpic track status using texts

            // When subtitles are on, this follows the same layout as the audio display. When they
            // are off, only the word "Off" is shown, in the language slot.
            if (visible == true)
            {
                if (language != null)
                {
                    txtbSubpicLanguage.Text = language.DisplayName;

                    if (index == 0)
                    {
                        txtbSubpicIndex.Text = "-";
                    }
                    else
                    {
                        txtbSubpicIndex.Text = index.ToString();
                    }

                    if (count == 0)
                    {
                        txtbSubpicCount.Text = "-";
                    }
                    else
                    {
                        txtbSubpicCount.Text = count.ToString();
                    }

                    txtbSubpicLanguage.Visibility = Visibility.Visible;
                    txtbSubpicParen1.Visibility = Visibility.Visible;
                    txtbSubpicIndex.Visibility = Visibility.Visible;
                    txtbSubpicDivider.Visibility = Visibility.Visible;
                    txtbSubpicCount.Visibility = Visibility.Visible;
                    txtbSubpicParen2.Visibility = Visibility.Visible;
                }
                else
                {
                    if (index == 0)
                    {
                        txtbSubpicIndex.Text = "-";
                    }
                    else
                    {
                        txtbSubpicIndex.Text = index.ToString();
                    }

                    if (count == 0)
                    {
                        txtbSubpicCount.Text = "-";
                    }
                    else
                    {
                        txtbSubpicCount.Text = count.ToString();
                    }

                    txtbSubpicLanguage.Visibility = Visibility.Collapsed;
                    txtbSubpicParen1.Visibility = Visibility.Collapsed;
                    txtbSubpicIndex.Visibility = Visibility.Visible;
                    txtbSubpicDivider.Visibility = Visibility.Visible;
                    txtbSubpicCount.Visibility = Visibility.Visible;
                    txtbSubpicParen2.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // The index and count texts keep their last values but are collapsed, so they
                // reappear unchanged if visibility returns without new numbers.
                txtbSubpicLanguage.Text = "Off";

                txtbSubpicLanguage.Visibility = Visibility.Visible;
                txtbSubpicParen1.Visibility = Visibility.Collapsed;
                txtbSubpicIndex.Visibility = Visibility.Collapsed;
                txtbSubpicDivider.Visibility = Visibility.Collapsed;
                txtbSubpicCount.Visibility = Visibility.Collapsed;
                txtbSubpicParen2.Visibility = Visibility.Collapsed;
            }

            #endregion
        }


        /// <summary>
        /// ClosedCaption has changed, update displayselement with new values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="closedcap"></param>
        public void Video_OnClosedCapChanged(System.Object sender, Alvotor.VideoEngine.Engine.Support.ClosedCaption closedcap)
        {
            #region Display closed captioning status using text

            // The switch has no default, so any other enum value leaves the previous caption text
            // in place.
            switch (closedcap)
            {
                case Alvotor.VideoEngine.Engine.Support.ClosedCaption.NotSet:
                    {
                        txtbClosedCapValue.Text = "Off";
                        break;
                    }
                case Alvotor.VideoEngine.Engine.Support.ClosedCaption.Caption1:
                    {
                        txtbClosedCapValue.Text = "CC1";
                        break;
                    }
                case Alvotor.VideoEngine.Engine.Support.ClosedCaption.Caption2:
                    {
                        txtbClosedCapValue.Text = "CC2";
                        break;
                    }
            }

            #endregion
        }


        /// <summary>
        /// Produce bottom clock display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Clock_Tick(System.Object sender, EventArgs e)
        {
            // The current time is formatted with the current culture as abbreviated month, day,
            // two spaces, then 12-hour time with an AM/PM marker. The constructor does not call
            // this, so the clock text is set only once a tick arrives.
            txtbTime.Text = System.String.Format("{0:MMM d  h:mm tt}", System.DateTime.Now);
        }

        #endregion
    }
}
