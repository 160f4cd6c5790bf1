/*
 * Shows an idle screensaver as a near-opaque overlay that drifts a picture across a canvas and
 * swaps the picture at the end of each drift. A DispatcherTimer checks every ten seconds whether
 * Delay has passed since the last action message; if so, Start sets Running, which picks an image,
 * plans a move and hooks the per-frame rendering callback. Each frame moves both images through
 * one shared TranslateTransform; when a leg ends, a new random end point, duration and image are
 * chosen. Any action message through PerformAction resets the idle clock and fades the overlay
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;

namespace EltaTo.AMS.Landarex.Core
{
    /// <summary>
    /// Interaction logic for UIScreensaver.xaml
    /// </summary>
    public partial class UIScreenSaver : UserControl, IActionPerformer
    {
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Idle time before the screensaver starts; it is measured from LastCheck.
        /// </summary>
        private TimeSpan _delay = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Idle clock start; only PerformAction moves it forward, so the timer compares against the
        /// last user action.
        /// </summary>
        private DateTime _lastCheck = DateTime.Now;

        public TimeSpan Delay
        {
            get { return _delay; }
            set
            {
                // The lock on _timer is shared with _timer_Tick, so a tick never runs while the
                // timer is being stopped and restarted here.
                lock (_timer)
                {
                    _timer.Stop();
                    this._delay = value;
                    // A zero or negative delay leaves the timer stopped, which turns the
                    // screensaver off until a positive delay is set.
                    if (this._delay.Ticks > 0)
                    {
                        _timer.Start();
                    }
                }
            }
        }

        private bool _suspended = false;
        public bool Suspended { get { return _suspended; } set { _suspended = value; } }

        private bool _running = false;
        public bool Running 
        {
            get { return _running; }
            private set
            {
                // Setting true resets the stopwatch and clears _currentImage so DisplayImage takes
                // its first-display branch and shows _imageA directly. The first leg starts at the
                // previous end point, or at (0,0) on the first run.
                _running = value;
                if (_running)
                {
                    _stopwatch.Restart();
                    _currentImage = null;
                    this.DisplayImage(this.GetImageLocation());
                    this.FabricateStartPoint();
                    this.FabricateEndPoint(); // Create End Point then Swap
                    CompositionTarget.Rendering += _rendering;
                }
                else
                {
                    // Unhooking the same delegate instance added above stops the per-frame
                    // movement; this relies on _rendering being created once in the constructor.
                    CompositionTarget.Rendering -= _rendering;
                }
            }
        }

        protected DateTime LastCheck { get { return _lastCheck; } private set { _lastCheck = value; } }
        private DirectoryInfo _artLocation;
        public DirectoryInfo ArtLocation
        {
            get { return _artLocation; }
            set { _artLocation = value; }
        }

        private int _speed = 30;
        public int Speed
        {
            get { return _speed; }
            set
            {
                // Clamped to 10..100 milliseconds per unit of distance. For example, 5 becomes 10
                // and 250 becomes 100.
                _speed = value;
                if (_speed < 10)
                    _speed = 10;
                if (_speed > 100)
                    _speed = 100;
            }
        }

        private TimeSpan _transitionTimeSpan = TimeSpan.FromMilliseconds(300);
        public TimeSpan TransitionTimeSpan
        {
            get { return _transitionTimeSpan; }
            set { _transitionTimeSpan = value; }
        }
        private bool _useCoverArtCache = false;
        public bool UseCoverArtCache
        {
            get { return _useCoverArtCache; }
            set { _useCoverArtCache = value; }
        }

        private System.EventHandler _rendering;
        private Stopwatch _stopwatch = new Stopwatch();

        /// <summary>
        /// Both images share this transform, so the outgoing and incoming pictures stay in the same
        /// spot during a cross-fade.
        /// </summary>
        private TranslateTransform _translator = new TranslateTransform(); // To be used with both A/B
        private Point _startPoint; // Random Point from previous move
        private Point _endPoint; // Random Point to move to
        private int _duration; // Animation Completion Time = srqt(|a-b|^2 + ^|c-d|^2) * (Speed Adjustment)
        
        private Image _currentImage; // Refernce to Image currently in view
        
        public UIScreenSaver(Panel container)
        {
            this.InitializeComponent();
            // The container is checked only after InitializeComponent has already run.
            if (container == null)
                throw new ArgumentNullException("Container required to host UIScreenSaver");
            container.Children.Add(this);
            // A name scope and self-registration let the Start and Stop storyboards find this
            // control through SetTargetName(this.Name).
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName(this.Name, this);
            // Starts hidden; the dark 95% opaque background below only shows once Start makes the
            // control visible.
            this.Visibility = Visibility.Collapsed;

            SolidColorBrush b = new SolidColorBrush(Colors.Black);
            b.Opacity = 0.95;
            this.Background = b;
            this._imageA.RenderTransform = this._translator;
            this._imageB.RenderTransform = this._translator;
            
            this._rendering = new EventHandler(CompositionTarget_Rendering);
            this._timer.Tick += new EventHandler(_timer_Tick);
            // Ten seconds sets how often idleness is checked, so the screensaver starts up to
            // about ten seconds after Delay has passed.
            this._timer.Interval = TimeSpan.FromSeconds(10); // default is 10 sec
            this._timer.Start();
        }

        private void _canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Images take one third of the canvas height at a 0.7 aspect ratio. For example, a
                // 900 high canvas gives 300 by 210 images.
                this._imageA.Height = e.NewSize.Height / 3;
                this._imageA.Width = this._imageA.Height * 0.7;
                this._imageB.Height = e.NewSize.Height / 3;
                this._imageB.Width = this._imageB.Height * 0.7;
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            lock (_timer) // Ignore when already started running
            {
                // ignore if screensaver is being suspended or active already
                if (this.Suspended || this.Running)
                    return;

                // True once LastCheck + Delay lies in the past. For example, with a last action at
                // 10:00 and a 5 minute delay, the first tick after 10:05 starts the screensaver.
                if (this.LastCheck.Add(this.Delay).CompareTo(DateTime.Now) < 0) // delay has passed
                {
                    this.Start();
                }
            }
        }

        private void Start()
        {
            // Running is set before the fade so movement and the first image are in place when the
            // overlay appears.
            this.Running = true;

            DoubleAnimation fadeIn = new DoubleAnimation() { From = 0.0, To = 1.0, Duration = TimeSpan.FromMilliseconds(250) };
            Storyboard s = new Storyboard();
            s.Children.Add(fadeIn);
            Storyboard.SetTargetName(fadeIn, this.Name);
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(UIScreenSaver.OpacityProperty));

            // start
            this.Visibility = Visibility.Visible;
            // Visibility must be Visible before the fade begins, or the opacity animation would
            // run on a collapsed control.
            s.Begin(this);
        }

        protected void Stop()
        {
            // Movement stops at once, while the overlay stays visible until the fade-out completes
            // and the handler collapses it.
            this.Running = false;

            DoubleAnimation fadeOut = new DoubleAnimation() { From = 1.0, To = 0.0, Duration = TimeSpan.FromMilliseconds(250) };
            Storyboard s = new Storyboard();
            s.Children.Add(fadeOut);
            s.Completed += new EventHandler((object sender, EventArgs e) =>
            {
                this.Visibility = Visibility.Collapsed;
            });
            Storyboard.SetTargetName(fadeOut, this.Name);
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(UIScreenSaver.OpacityProperty));
            s.Begin(this);
        }

        public void Dismiss()
        {
            if (this.Running)
                this.Stop();
        }

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null)
                return;

            // Any non-null message counts as activity and restarts the idle clock, whether or not
            // the screensaver is showing.
            this.LastCheck = DateTime.Now;
            if (this.Running) { this.Stop(); } // what ever the actionReqMsg is, just going to assume app needs focus
        }

        #region Fancy Stuff

        private void FabricateStartPoint()
        {
            // Chaining each start to the previous end keeps the path continuous from leg to leg.
            _startPoint = _endPoint;
        }

        private void FabricateEndPoint()
        {
            _endPoint = this.GetRandomPoint();
            
            // Distance: Q(x2-x1, y2-y1)
            double distance = Math.Sqrt(Math.Pow(Math.Abs(_startPoint.X - _endPoint.X), 2) + Math.Pow(Math.Abs(_startPoint.Y - _endPoint.Y), 2));
            // The duration is the straight-line distance times Speed. For example, from (0,0) to
            // (300,400) the distance is 500; at Speed 30 that gives 15000 ms.
            this._duration = (int)(distance * this.Speed);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // t is the fraction of the current leg already elapsed, measured from the last
            // stopwatch restart.
            double t = ((double)_stopwatch.ElapsedMilliseconds / (double)this._duration); // 2000ms - 1000ms / duration 1000ms = 1 therefore complete
                
            // Linear interpolation: at t = 0.5 on a leg from (0,0) to (300,400), the image sits at
            // (150,200).
            this._translator.X = _startPoint.X + (_endPoint.X - _startPoint.X) * t;
            this._translator.Y = _startPoint.Y + (_endPoint.Y - _startPoint.Y) * t;

            if (t >= 1)
            {
                // Fabricate new random endpoint
                this.FabricateStartPoint();
                this.FabricateEndPoint();
                // Restarting after the new leg is planned makes the next frame begin at t near 0
                // from the point just reached.
                this._stopwatch.Restart();
                // Start() is not called after initial start, so manually trigger change here
                this.DisplayImage(this.GetImageLocation());
            }
        }

        private Point GetRandomPoint()
        {
            Random rnd = new Random();
            // The range is the canvas size minus the image size, taking the larger of the set and
            // actual size, so the image stays fully on the canvas. For example, a 1000 wide canvas
            // with a 210 wide image gives x in 0..789.
            double rangeX = this._canvas.ActualWidth - Math.Max(this._imageA.Width, this._imageA.ActualWidth);
            double rangeY = this._canvas.ActualHeight - Math.Max(this._imageA.Height, this._imageA.ActualHeight);
            // A canvas no larger than the image gives a range of 0, and Next(0) returns 0, so the
            // image stays at the edge.
            int x = rnd.Next(rangeX > 0 ? (int)rangeX : 0);
            int y = rnd.Next(rangeY > 0 ? (int)rangeY : 0);
            return new Point(x, y);
        }

        private BitmapImage GetImageLocation()
        {
            // Without the cover-art cache, every leg uses the same built-in screensaver icon.
            if (!this.UseCoverArtCache)
            {
                return new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_SCREENSAVER_PNG));
            }

            if (this.ArtLocation == null) 
                return null;
            if (!this.ArtLocation.Exists) 
                return null;

            // Gather all coverart!
            List<FileInfo> allImages = this.ArtLocation.GetFiles("*.jpg", SearchOption.AllDirectories).ToList();
            if (allImages.Count == 0) 
                return null;

            // Walking backwards keeps the remaining indexes valid while files whose names contain
            // an underscore are removed.
            for (int i = allImages.Count() - 1; i >= 0; i--)
            {
                if (allImages[i].Name.Contains("_"))
                    allImages.RemoveAt(i);
            }
            if (allImages.Count() == 0) 
                return null;

            Random rnd = new Random();
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the picture no longer depends on
                // the file after loading.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(allImages[rnd.Next(allImages.Count)].FullName);
                image.EndInit();

                return image;
            }
            catch
            {
                // ignore
            }
            // A null result is not shown as an empty image; ApplyImage swaps it for the fallback
            // cover-art icon.
            return null;
        }

        private void DisplayImage(BitmapImage bitmapImage)
        {
            // Alternates between the two images. When A is showing, B gets the new picture and A
            // fades out; when B is showing, A gets the new picture and fades in over it. So only
            // A's opacity is ever animated.
            if (this._currentImage == this._imageA)
            {
                this._imageA.Opacity = 1.0;
                this.ApplyImage(this._imageB, bitmapImage); // only acceptable image
                // HoldEnd keeps the final opacity after the fade instead of reverting to the local
                // value.
                DoubleAnimation fader = new DoubleAnimation(1.0, 0.0, new Duration(this.TransitionTimeSpan), FillBehavior.HoldEnd);
                this._imageA.BeginAnimation(Button.OpacityProperty, fader);
                this._currentImage = this._imageB;
            }
            else if (this._currentImage == this._imageB)
            {
                this._imageA.Opacity = 0.0;
                this.ApplyImage(this._imageA, bitmapImage); // only acceptable image
                DoubleAnimation fader = new DoubleAnimation(0.0, 1.0, new Duration(this.TransitionTimeSpan), FillBehavior.HoldEnd);
                this._imageA.BeginAnimation(Button.OpacityProperty, fader);
                this._currentImage = this._imageA;
            }
            else // undefined
            {
                // First display after Running is set: A is shown immediately with no fade.
                this._currentImage = this._imageA;
                this._imageA.Opacity = 1.0;
                this.ApplyImage(this._imageA, bitmapImage); // only acceptable image
            }
        }

        private void ApplyImage(Image component, BitmapImage image)
        {
            if (component == null)
                return;

            try
            {
                component.Source = image;
            }
            catch
            {
                component.Source = null;
            }

            // A null or rejected source falls back to the video cover-art icon; if that also
            // fails, the image stays empty.
            if (component.Source == null)
            {
                try
                {
                    component.Source = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_COVERART_VIDEO_INGOBLUE));
                }
                catch { }
            }
        }
        #endregion
    }
}
