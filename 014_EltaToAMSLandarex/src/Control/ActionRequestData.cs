/*
 * Carries a player action request as a serializable value: the action and, for key presses, the
 * key plus its Shift and Ctrl state. The data-contract attributes sit on the private fields, so a
 * data-contract serializer writes and restores them even though the public properties are
 * read-only. ActionRequestMessage has a constructor that copies all four values.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace EltaTo.AMS.Landarex.Control
{
    [DataContract(Name = "ActionRequestData", Namespace = "http://www.alvotor.com/ams/2012")]
    public struct ActionRequestData
    {
        [DataMember]
        private PlayerAction _action;
        [DataMember]
        private Key _key;
        [DataMember]
        private bool _isKeyShifted;
        [DataMember]
        private bool _isKeyCtrlDown;

        #region Properties

        public PlayerAction Action
        {
            get { return _action; }
        }

        public Key Key
        {
            get { return _key; }
        }

        public bool IsKeyShifted
        {
            get { return _isKeyShifted; }
        }

        public bool IsKeyCtrlDown
        {
            get { return _isKeyCtrlDown; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Non-key actions get Key.None and no modifiers.
        /// </summary>
        public ActionRequestData(PlayerAction action)
        {
            _action = action;
            _key = Key.None;
            _isKeyShifted = false;
            _isKeyCtrlDown = false;
        }

        /// <summary>
        /// Every key request gets the KeyPress action, and both modifiers default to released.
        /// </summary>
        public ActionRequestData(Key key, bool isShifted = false, bool isCtrlDown = false)
        {
            _action = PlayerAction.KeyPress;
            _key = key;
            _isKeyShifted = isShifted;
            _isKeyCtrlDown = isCtrlDown;
        }

        #endregion
    }
}
