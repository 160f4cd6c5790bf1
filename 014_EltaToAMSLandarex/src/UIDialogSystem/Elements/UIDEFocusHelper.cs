/*
 * Keeps the enabled and focused state of one focusable dialog element, the three colors it is
 * drawn with, and the neighbour reached in each of six navigation directions. Changing Enabled,
 * focus or any color raises OnStatusChange, which the owning element uses to redraw. Focus
 * transitions also raise OnFocusLost before the state is stored and OnFocusGained after it.
 * Mouse-enter notifications are relayed from the element through NotifyOnMouseEnter. All four
 * events share one lock, and each is raised outside that lock from a copied delegate.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements
{
    public class UIDEFocusHelper
    {
        private bool _enabled = true;
        private IUIDEFocusable _focusable;
        /// <summary>
        /// The constructor fills all six directions with null, so the direction properties return
        /// null rather than throwing KeyNotFoundException before any peers are set.
        /// </summary>
        private Dictionary<FocusDirection, IUIDEFocusable> _peers = new Dictionary<FocusDirection, IUIDEFocusable>();
        private bool _focused = false;

        private Color _focusColor = Colors.Lime;
        private Color _enabledColor = Colors.White;
        private Color _disabledColor = Colors.Gray;

        /// <summary>
        /// Shared by the add, remove and raise paths of all four events.
        /// </summary>
        private object _eventLocker = new Object();

        public delegate void MouseEnterDelegate(IUIDEFocusable focusable, object eventSender, MouseEventArgs e);
        public delegate void FocusGainedDelegate(IUIDEFocusable focusable);
        public delegate void FocusLostDelegate(IUIDEFocusable focusable);
        public delegate void StatusChangeDelegate(IUIDEFocusable focusable);

        protected MouseEnterDelegate _onMouseEnter = null;
        protected FocusGainedDelegate _onFocusGained = null;
        protected FocusLostDelegate _onFocusLost = null;
        protected StatusChangeDelegate _onStatusChange = null;

        #region Properties and Event Accessors

        public IUIDEFocusable Focusable
        {
            get { return _focusable; }
            private set { _focusable = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // The status change is raised before focus is dropped, so a handler sees Enabled
                // false with Focused still true. SetFocused then raises FocusLost and a second
                // status change. Setting the same value again still notifies.
                _enabled = value;
                NotifyOnStatusChange();

                if (!Enabled && Focused)
                {
                    SetFocused(false);
                }
            }
        }

        public bool Focused
        {
            get { return _focused; }
        }

        /// <summary>
        /// Returns false and changes nothing only when the element is neither focused nor enabled.
        /// Otherwise it raises FocusLost on a focused-to-unfocused change, stores the value, and
        /// raises FocusGained whenever the new value is true, even if it already was. It then
        /// raises a status change and returns true. For example, calling SetFocused(true) twice
        /// while enabled raises FocusGained twice.
        /// </summary>
        public virtual bool SetFocused(bool value)
        {
            if (!_focused && !Enabled)
                return false;

            if (_focused && !value)
            {
                NotifyOnFocusLost();
            }

            _focused = value;

            if (_focused)
            {
                NotifyOnFocusGained();
            }

            NotifyOnStatusChange();

            return true;
        }

        public IUIDEFocusable North
        {
            get { return _peers[FocusDirection.North]; }
            set { _peers[FocusDirection.North] = value; }
        }

        public IUIDEFocusable South
        {
            get { return _peers[FocusDirection.South]; }
            set { _peers[FocusDirection.South] = value; }
        }

        public IUIDEFocusable East
        {
            get { return _peers[FocusDirection.East]; }
            set { _peers[FocusDirection.East] = value; }
        }

        public IUIDEFocusable West
        {
            get { return _peers[FocusDirection.West]; }
            set { _peers[FocusDirection.West] = value; }
        }

        public IUIDEFocusable Prev
        {
            get { return _peers[FocusDirection.Prev]; }
            set { _peers[FocusDirection.Prev] = value; }
        }

        public IUIDEFocusable Next
        {
            get { return _peers[FocusDirection.Next]; }
            set { _peers[FocusDirection.Next] = value; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for any direction that isn't one of the six keys set by the
        /// constructor or by SetPeers.
        /// </summary>
        public IUIDEFocusable Peer(FocusDirection direction)
        {
            return _peers[direction];
        }

        /// <summary>
        /// Overwrites all six neighbours at once; a null argument leaves no peer in that direction.
        /// </summary>
        public void SetPeers(IUIDEFocusable north, IUIDEFocusable south, IUIDEFocusable east, IUIDEFocusable west, IUIDEFocusable prev, IUIDEFocusable next)
        {
            _peers[FocusDirection.North] = north;
            _peers[FocusDirection.South] = south;
            _peers[FocusDirection.East] = east;
            _peers[FocusDirection.West] = west;
            _peers[FocusDirection.Prev] = prev;
            _peers[FocusDirection.Next] = next;
        }

        public Color FocusColor
        {
            get { return _focusColor; }
            set
            {
                _focusColor = value;

                // Raises a status change even when the color is unchanged, so the element redraws.
                NotifyOnStatusChange();
            }
        }

        public Color EnabledColor
        {
            get { return _enabledColor; }
            set
            {
                _enabledColor = value;

                NotifyOnStatusChange();
            }
        }

        public Color DisabledColor
        {
            get { return _disabledColor; }
            set
            {
                _disabledColor = value;

                NotifyOnStatusChange();
            }
        }

        protected object EventLocker
        {
            get
            {
                if (_eventLocker == null)
                    _eventLocker = new Object();

                return _eventLocker;
            }
        }

        #endregion

        public UIDEFocusHelper(IUIDEFocusable focusable)
        {
            // The focusable is passed as the first argument of every event, so it is required.
            if (focusable == null)
                throw new ArgumentNullException("focusable");

            Focusable = focusable;

            _peers[FocusDirection.North] = null;
            _peers[FocusDirection.South] = null;
            _peers[FocusDirection.East] = null;
            _peers[FocusDirection.West] = null;
            _peers[FocusDirection.Prev] = null;
            _peers[FocusDirection.Next] = null;

        }

        #region Events

        #region OnMouseEnter

        /// <summary>
        /// Each event follows the same pattern: add and remove run under EventLocker, and removing
        /// null clears every handler.
        /// </summary>
        public event MouseEnterDelegate OnMouseEnter
        {
            add
            {
                lock (EventLocker)
                { _onMouseEnter += value; }
            }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onMouseEnter = null;
                    else
                        _onMouseEnter -= value;
                }
            }
        }

        /// <summary>
        /// Public so the element can relay its own MouseEnter. Handlers receive the focusable along
        /// with the original sender and event args.
        /// </summary>
        public void NotifyOnMouseEnter(object eventSender, System.Windows.Input.MouseEventArgs e)
        {
            MouseEnterDelegate onMouseEnter;

            lock (EventLocker)
            { onMouseEnter = _onMouseEnter; }

            if (onMouseEnter != null)
                onMouseEnter(Focusable, eventSender, e);
        }

        #endregion

        #region OnFocusGained

        public event FocusGainedDelegate OnFocusGained
        {
            add
            {
                lock (EventLocker)
                { _onFocusGained += value; }
            }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onFocusGained = null;
                    else
                        _onFocusGained -= value;
                }
            }
        }

        /// <summary>
        /// Protected virtual so a subclass can change how the event is raised. The delegate is
        /// copied under the lock and invoked outside it.
        /// </summary>
        protected virtual void NotifyOnFocusGained()
        {
            FocusGainedDelegate onFocusGained;

            lock (EventLocker)
            { onFocusGained = _onFocusGained; }

            if (onFocusGained != null)
                onFocusGained(Focusable);
        }

        #endregion

        #region OnFocusLost

        public event FocusLostDelegate OnFocusLost
        {
            add
            {
                lock (EventLocker)
                { _onFocusLost += value; }
            }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onFocusLost = null;
                    else
                        _onFocusLost -= value;
                }
            }
        }

        protected virtual void NotifyOnFocusLost()
        {
            FocusLostDelegate onFocusLost;

            lock (EventLocker)
            { onFocusLost = _onFocusLost; }

            if (onFocusLost != null)
                onFocusLost(Focusable);
        }

        #endregion

        #region OnStatusChange

        public event StatusChangeDelegate OnStatusChange
        {
            add
            {
                lock (EventLocker)
                { _onStatusChange += value; }
            }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onStatusChange = null;
                    else
                        _onStatusChange -= value;
                }
            }
        }

        /// <summary>
        /// UIDEButton subscribes here to run RefreshAppearance.
        /// </summary>
        protected virtual void NotifyOnStatusChange()
        {
            StatusChangeDelegate onStatusChange;

            lock (EventLocker)
            { onStatusChange = _onStatusChange; }

            if (onStatusChange != null)
                onStatusChange(Focusable);
        }

        #endregion

        #endregion
    }
}
