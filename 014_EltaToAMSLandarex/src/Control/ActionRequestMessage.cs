/*
 * Describes one requested player action as it passes from its source to whatever performs it: the
 * action, where it came from, when it was created, and an optional key, Guid or arbitrary data.
 * Every constructor stamps Occurred with the local time and clears Handled. A performer then sets
 * Handled, and may set Success or rewrite the action with ChangeAction, so later code can see the
 * outcome.
 */
using System;
using System.Windows.Input;

namespace EltaTo.AMS.Landarex.Control
{
    #region Structures

    public class ActionRequestMessage
    {
        #region Constructors

        public ActionRequestMessage(PlayerAction action, PlayerActionSource source)
        {
            this.Action = action;
            this.Source = source;
            this.Occurred = DateTime.Now;
            this.Handled = false;
        }

        public ActionRequestMessage(Key key, bool isShifted, PlayerActionSource source)
        {
            this.Action = PlayerAction.KeyPress;
            this.Key = key;
            this.IsKeyShifted = isShifted;
            this.Source = source;
            this.Occurred = DateTime.Now;
            this.Handled = false;
        }

        /// <summary>
        /// Copies all four values of the data struct, including Ctrl, which the key constructor
        /// cannot set.
        /// </summary>
        public ActionRequestMessage(ActionRequestData data, PlayerActionSource source)
        {
            this.Action = data.Action;
            this.Key = data.Key;
            this.IsKeyShifted = data.IsKeyShifted;
            this.IsKeyCtrlDown = data.IsKeyCtrlDown;
            this.Source = source;
            this.Occurred = DateTime.Now;
            this.Handled = false;
        }

        public ActionRequestMessage(PlayerAction action, Guid guid, PlayerActionGuidAction guidAction, PlayerActionSource source)
        {
            this.Action = action;
            this.Guid = guid;
            this.GuidAction = guidAction;
            this.Source = source;
            this.Occurred = DateTime.Now;
            this.Handled = false;
        }

        #endregion

        private PlayerAction _action;
        private PlayerActionSource _source;
        /// <summary>
        /// Every constructor overwrites this with DateTime.Now, so MinValue never survives
        /// construction.
        /// </summary>
        private DateTime _occurred = DateTime.MinValue;
        /// <summary>
        /// Defaults to Down, so a message built without setting Direction counts as a press. The
        /// numeric keyboard's Enter handling acts only on Down and depends on this default.
        /// </summary>
        private PlayerActionDirection _direction = PlayerActionDirection.Down;
        private bool _handled;
        /// <summary>
        /// Starts true, and no constructor changes it.
        /// </summary>
        private bool _success = true;
        private Key _key;
        private bool _isKeyShifted;
        private bool _isKeyCtrlDown;
        private Guid _guid = Guid.Empty;
        private PlayerActionGuidAction _guidAction;
        private object _data;

        #region Properties

        public PlayerAction Action
        {
            get { return _action; }
            private set { _action = value; }
        }
        /// <summary>
        /// Lets a handler replace the action even though the Action setter is private; Key, Guid
        /// and the other fields are left as they are.
        /// </summary>
        public void ChangeAction(PlayerAction newAction)
        {
            _action = newAction;
        }

        public PlayerActionSource Source
        {
            get { return _source; }
            private set { _source = value; }
        }

        public DateTime Occurred
        {
            get { return _occurred; }
            private set { _occurred = value; }
        }

        public PlayerActionDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public bool Handled
        {
            get { return _handled; }
            set { _handled = value; }
        }

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }

        public Key Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public bool IsKeyShifted
        {
            get { return _isKeyShifted; }
            set { _isKeyShifted = value; }
        }

        public bool IsKeyCtrlDown
        {
            get { return _isKeyCtrlDown; }
            set { _isKeyCtrlDown = value; }
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public PlayerActionGuidAction GuidAction
        {
            get { return _guidAction; }
            private set { _guidAction = value; }
        }

        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Noop marks a request with no action. PlayerActionHelper.Parse also returns Noop for
        /// unknown names or numbers, so unparsed input gives an invalid message.
        /// </summary>
        public bool IsValid()
        {
            return (this.Action != PlayerAction.Noop);
        }

        /// <summary>
        /// True only for the two remote-control sources; keyboard, UDP, HTTP, user-interface and
        /// HID sources return false.
        /// </summary>
        public bool IsSourceIR()
        {
            if ((this.Source == PlayerActionSource.MCERemote) ||
                (this.Source == PlayerActionSource.StreamzapRemote))
                return true;

            return false;
        }

        #endregion
    }

    #endregion
}
