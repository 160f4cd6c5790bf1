/*
 * Shows the Boxee mode icon and hosts a BoxeeStatus child in the Host panel, offers a closed event
 * guarded by a lock, and answers action requests only by marking them handled. The Start and Stop
 * bodies are empty, so beyond construction the only behaviour is in the event accessors,
 * NotifyOnBoxeeClosed and PerformAction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIMainSystem.Boxee {
    /// <summary>
    /// Interaction logic for BoxeeMain.xaml
    /// </summary>
    public partial class BoxeeMain : UserControl, IActionPerformer {
        #region Members

        /// <summary>
        /// Status child created in the constructor and added to Host once, after
        /// InitializeComponent has created Host.
        /// </summary>
        BoxeeStatus _status;

        #endregion
        #region Properties

        #region Events

        //OnBoxeeClosed
        protected BoxeeClosedDelegate _onBoxeeClosed;
        /// <summary>
        /// Returns the shared lock object, creating one first if the field is null, so the
        /// accessors and NotifyOnBoxeeClosed always lock the same object.
        /// </summary>
        protected Object EventLocker {
            get {
                if (_eventLocker == null) {
                    _eventLocker = new Object();
                }
                return _eventLocker;
            }
        }
        Object _eventLocker = new Object();
        /// <summary>
        /// Handlers are added and removed under the lock; removing a null handler clears every
        /// subscriber at once.
        /// </summary>
        public event BoxeeClosedDelegate OnBoxeeClosed {
            add {
                lock (EventLocker) { _onBoxeeClosed += value; }
            }
            remove {
                lock (EventLocker) {
                    if(value==null)
                        _onBoxeeClosed = null;
                    else
                        _onBoxeeClosed -= value; 
                }
            }
        }
        public delegate void BoxeeClosedDelegate();
        /// <summary>
        /// Copies the delegate under the lock, then calls it outside the lock, so handlers run
        /// without holding it and a subscribe or unsubscribe made during the call does not change
        /// this call's list.
        /// </summary>
        protected virtual void NotifyOnBoxeeClosed() {
            BoxeeClosedDelegate _volatileClosed;
            lock (EventLocker) {
                _volatileClosed = _onBoxeeClosed;
            }
            if (_volatileClosed != null) {
                _volatileClosed();
            }
        }
        #endregion
        #endregion
        #region Construction
        
        public BoxeeMain() {
            InitializeComponent();
            image1.Source = new System.Windows.Media.Imaging.BitmapImage(ResourceTool.GetURI(IconIDs.ICON_MODE_BOXEE));
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            //Status
            _status = new BoxeeStatus();
            Host.Children.Add(_status);
        }

        #endregion
        #region Operations

        #region Across views

        //Start
        public void Start() {
        }

        //Stop
        public void Stop() {
        }

        #endregion
        #region IActionPerformer

        /// <summary>
        /// A null or Noop request returns with Handled untouched; any other action is marked
        /// handled and nothing else is done.
        /// </summary>
        public void PerformAction(ActionRequestMessage actionReqMsg) {
            if (actionReqMsg == null) {
                return;
            }
            if (actionReqMsg.Action == PlayerAction.Noop) {
                return;
            }

            //Out
            actionReqMsg.Handled = true;
        }

        #endregion
        #endregion
    }
}
