/*
 * Keeps a list of focusable dialog elements and makes at most one of the listed ones focused at a
 * time. Focus moves in three ways: mouse-enter callbacks registered in Add, directional walks
 * along each element's peer chain in Shift, and key-down action messages in PerformAction.
 * PerformAction offers each message to the focused element first and shifts focus only when that
 * element leaves it unhandled. The element list doubles as the lock object and is shared by
 * registration, focusing and layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements;
using EltaTo.AMS.Landarex.Control;
using System.Windows.Input;
using System.Windows;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs
{
    public class UIDFocusManager : EltaTo.AMS.Landarex.Control.IActionPerformer
    {
        #region List of elements which will/should have focus shifting enabled
        /// <summary>
        /// Elements that take part in focus shifting; the list is also the lock object for Add,
        /// Remove, Set, Shift's first-focus pass and PerformLayout.
        /// </summary>
        private List<IUIDEFocusable> _elements = new List<IUIDEFocusable>();
        public void Add(IUIDEFocusable element)
        {
            if (element == null) return;
            lock (_elements)
            {
                _elements.Add(element);
                // Moving the mouse over an element asks Set to focus it, so mouse and keyboard
                // focus share one path; Set still refuses a disabled element.
                element.FocusHelper.OnMouseEnter += delegate(IUIDEFocusable focusable, object eventSender, MouseEventArgs e)
                {
                    Set(focusable);
                };
            }
        }
        public void Remove(IUIDEFocusable element)
        {
            if (element == null) return;
            lock (_elements)
            {
                _elements.Remove(element);
            }
        }
        #endregion

        #region Shifting
        /// <summary>
        /// The element that last accepted focus through Set, or null when none did.
        /// </summary>
        private IUIDEFocusable _focused;
        public IUIDEFocusable Focused { get { return _focused; } }

        /// <summary>
        /// Sets the focus of the element. Will return false if the element couldn't grab the focus.
        /// </summary>
        public bool Set(IUIDEFocusable element)
        {
            if (element == null) return false;
            if (!element.FocusHelper.Enabled)
            {
                return false;
            }
            lock (_elements)
            {
                // Every other registered element is unfocused first, so among registered elements
                // only the requested one can remain focused.
                foreach (IUIDEFocusable entry in _elements)
                {
                    if (entry != element)
                    {
                        entry.FocusHelper.SetFocused(false);
                    }
                }
            }
            // Cleared before the attempt so that a refused SetFocused(true) leaves Focused null
            // rather than pointing at an element that was just unfocused.
            _focused = null;
            if (element.FocusHelper.SetFocused(true))
            {
                _focused = element;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false if it is not possible to snap focus into a direction.
        /// </summary>
        public bool Shift(FocusDirection direction)
        {
            if (_elements.Count == 0)
            {
                return false;
            }

            #region Nothing focused yet
            if (_focused == null)
            {
                lock (_elements)
                {
                    // Each enabled element is passed to Set in list order, so the last enabled one
                    // is left focused; the false result leaves the action unhandled in
                    // PerformAction.
                    foreach (IUIDEFocusable element in _elements)
                    {
                        if (element.FocusHelper.Enabled)
                        {
                            Set(element);
                        }
                    }
                }
                return false;
            }
            #endregion

            // Walks the peer chain in the given direction from the focused element and skips
            // disabled peers; examined records visited elements so a cyclic chain ends. Example:
            // A→B (disabled)→C picks C, while A→B (disabled)→A ends with no target.
            List<IUIDEFocusable> examined = new List<IUIDEFocusable>();
            examined.Add(_focused);
            IUIDEFocusable target = null;
            IUIDEFocusable peer = _focused;
            peer = peer.FocusHelper.Peer(direction);
            while (peer != null)
            {
                if (examined.Contains(peer))
                {//Loop exit condition 1
                    break;
                }
                if (peer.FocusHelper.Enabled)
                {// Found a peer that is able to grab focus
                    target = peer;
                    break;//Loop exit condition 2
                }
                examined.Add(peer);
                peer = peer.FocusHelper.Peer(direction);//Loop iteration
            }
            // With no target, Set(null) returns false and focus stays where it was.
            return Set(target);
        }
        #endregion

        #region Layout
        public void PerformLayout(double height, double width)
        {
            lock (_elements)
            {
                foreach (IUIDEFocusable element in _elements)
                {
                    // Sizes scale with height: a height of 600 gives a corner radius of 6 and a
                    // border thickness of 2.
                    element.Border.CornerRadius = new CornerRadius(height / 100);
                    element.Border.BorderThickness = new Thickness(height / 300);
                }
            }
        }
        #endregion

        #region IActionPerformer Members

        public void PerformAction(ActionRequestMessage actionReqMsg)
        {
            if (actionReqMsg == null) 
                return;
            if (!actionReqMsg.IsValid()) 
                return;
            // The focused element sees the action first; the manager uses it to move focus only if
            // Handled is still false afterwards.
            if (Focused != null)
            {
                Focused.PerformAction(actionReqMsg);
            }
            if (actionReqMsg.Handled) 
                return;
            if (actionReqMsg.Direction == PlayerActionDirection.Down)
            {
                switch (actionReqMsg.Action)
                {
                    case PlayerAction.Cursor_Scroll_Up:
                        // Handled takes Shift's result, so a move that finds no enabled peer
                        // leaves the action unhandled.
                        actionReqMsg.Handled = Shift(FocusDirection.North);
                        break;
                    case PlayerAction.Cursor_Scroll_Down:
                        actionReqMsg.Handled = Shift(FocusDirection.South);
                        break;
                    case PlayerAction.Cursor_Scroll_Left:
                        actionReqMsg.Handled = Shift(FocusDirection.West);
                        break;
                    case PlayerAction.Cursor_Scroll_Right:
                        actionReqMsg.Handled = Shift(FocusDirection.East);
                        break;
                    case PlayerAction.KeyPress:
                        // Tab moves to Next and Shift+Tab to Prev; any other key leaves Handled as
                        // it was.
                        if (actionReqMsg.Key == Key.Tab)
                        {
                            if (actionReqMsg.IsKeyShifted)
                            {
                                actionReqMsg.Handled = Shift(FocusDirection.Prev);
                                return;
                            }
                            actionReqMsg.Handled = Shift(FocusDirection.Next);
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
