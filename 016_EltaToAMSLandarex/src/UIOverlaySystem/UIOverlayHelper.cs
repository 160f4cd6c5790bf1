using System;
using System.Windows.Threading;
namespace EltaTo.AMS.Landarex.UIOverlaySystem
{
    /// <summary>
    /// Closes an overlay after a timeout by raising OnCloseRequested; the overlay does not close
    /// itself. DispatcherTimer ticks on the thread that created the helper.
    /// </summary>
    public class UIOverlayHelper
    {
        private DispatcherTimer _closeTimer = new DispatcherTimer();

        private IUIOverlay _overlay;
        public IUIOverlay Overlay
        {
            get { return _overlay; }
            private set { _overlay = value; }
        }


        public UIOverlayHelper(IUIOverlay overlay)
        {
            if (overlay == null)
                throw new ArgumentNullException("overlay");

            Overlay = overlay;

            // The timer is stopped first so each SetAutoClose call fires at most once instead of
            // repeating every interval.
            _closeTimer.Tick += new EventHandler((sender, e) =>
            {
                _closeTimer.Stop();

                NotifyOnCloseRequested();
            });
        }


        /// <summary>
        /// Calling this again restarts the countdown from zero, so a shown overlay can be kept open
        /// longer. Stop then Start resets the elapsed time.
        /// </summary>
        public void SetAutoClose(TimeSpan timeSpan)
        {
            _closeTimer.Interval = timeSpan;
            _closeTimer.Stop();
            _closeTimer.Start();
        }

        public void CancelAutoClose()
        {
            _closeTimer.Stop();
        }

        #region OnCloseRequested

        private object _eventLocker = new object();
        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                    _eventLocker = new object();

                return _eventLocker;
            }
        }

        protected RequestCloseDelegate _onCloseRequested;

        public event RequestCloseDelegate OnCloseRequested
        {
            add
            {
                lock (EventLocker)
                {
                    this._onCloseRequested += value;
                }
            }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                    {
                        this._onCloseRequested = null;
                        return;
                    }

                    this._onCloseRequested -= value;
                }
            }
        }

        protected virtual void NotifyOnCloseRequested()
        {
            RequestCloseDelegate todo = null;
            lock (EventLocker)
            {
                todo = this._onCloseRequested;
            }

            // The sender passed to subscribers is the overlay, not this helper.
            if (todo != null)
                todo(_overlay);
        }

        #endregion
    }
}
