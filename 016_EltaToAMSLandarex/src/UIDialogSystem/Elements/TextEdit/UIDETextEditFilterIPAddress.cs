using Alvotor.AppCtrl.ArcsoftTMT;
using Alvotor.AppCtrl.MediaPlayerClassic;
using Alvotor.Sockets.IP;
using EltaTo.AMS.Landarex.Control;
using EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.Media.Generic;
using System;
using System.Windows.Input;
using Alvotor.WPF;
using Alvotor.Utilities.Extensions;
using Alvotor.VideoEngine.Engine.Support.MediaAttributes;
using Key = System.Windows.Input.Key;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit
{
    /// <summary>
    /// A text zone filter for <c>IP Address</c>,
    /// following this rule:
    /// <list type="number">
    /// <item>Number between 0 and 9</item>
    /// <item>Dot</item>
    /// <item>Up to 3 numbers between dots</item>
    /// <item>Up to 15 characters</item>
    /// </list>
    /// </summary>
    public static class UIDETextEditFilterIPAddress
    {
        /// <summary>
        /// Checks if the action to apply to that control has some consequences on
        /// the value in the textbox.
        /// </summary>
        /// <param name="actionReqMsg"></param>
        /// <param name="currentText"></param>
        /// <returns>Value to write in the textbox</returns>
        public static string ProcessAction(ActionRequestMessage actionReqMsg, string currentText)
        {
            // A null text is treated as empty so every later length and concatenation step works
            // on a string.
            if (currentText == null) { currentText = ""; }

            if (actionReqMsg == null) { return currentText; }

            if (!actionReqMsg.IsValid()) { return currentText; }

            string newText = null;

            switch (actionReqMsg.Action)
            {
                // Only Right, which adds the dot, is filtered; every other action leaves the text
                // and the Handled flag untouched.
                case PlayerAction.Cursor_Scroll_Right:
                    newText = currentText + ".";
                    if (IPAddressTool.CouldBecomeValid(newText))
                    {
                        actionReqMsg.Handled = true;
                        return newText;
                    }
                    else
                    {
                        // When the dot cannot be added and the current text is not a complete
                        // address, the action is consumed so it goes no further.
                        if (!IPAddressTool.IsValid(currentText))
                        {
                            actionReqMsg.Handled = true;
                            return currentText;
                        }
                    }
                    break;
            }

            return currentText;
        }

        /// <summary>
        /// Checks if we have something to do on a pressed key.
        /// </summary>
        /// <param name="actionReqMsg"></param>
        /// <param name="currentText"></param>
        /// <returns>Returns the current text filtered</returns>
        public static string ProcessKeypress(ActionRequestMessage actionReqMsg, string currentText)
        {
            if (currentText == null) { currentText = ""; }

            // Keypresses are always marked handled before any check, so even ignored keys never
            // reach other controls.
            if (actionReqMsg != null) { actionReqMsg.Handled = true; }

            if (actionReqMsg == null) { return currentText; }

            if (!actionReqMsg.IsValid()) { return currentText; }

            if (actionReqMsg.Action != PlayerAction.KeyPress) { return currentText; }

            if (actionReqMsg.Key == Key.Back)
            {
                // Backspace is checked before the length cap so a full 15-character text can still
                // be shortened; on empty text the fallback is "".
                return currentText.SafeSubstring(0, currentText.Length - 1, "");
            }
            else if (currentText.Length >= 15)
            {
                // At 15 characters or more the text is cut back to 15 and the new key is dropped.
                return currentText.SafeSubstring(0, 15 ,"");
            }

            string newText = null;
            if (actionReqMsg.Key == Key.OemPeriod || actionReqMsg.Key == Key.Decimal)
            {
                newText = currentText + ".";
                if (IPAddressTool.CouldBecomeValid(newText))
                {
                    return newText;
                }

                return currentText;
            }
            else if (KeyUtilities.IsKeyNumber(actionReqMsg.Key))
            {
                int lastDotIndex = currentText.LastIndexOf(".");

                // Three digits with no dot yet: a fourth digit starts the next group, e.g. "192" +
                // 1 gives "192.1".
                if (lastDotIndex == -1 && currentText.Length == 3)
                {
                    newText = currentText + "." + KeyUtilities.KeyToString(actionReqMsg.Key, false);
                    if (IPAddressTool.CouldBecomeValid(newText))
                    {
                        return newText;
                    }

                    return currentText;
                }
                else if (lastDotIndex > -1 && currentText.Length - lastDotIndex - 1 == 3)
                {
                    newText = currentText + "." + KeyUtilities.KeyToString(actionReqMsg.Key, false);
                    if (IPAddressTool.CouldBecomeValid(newText))
                    {
                        return newText;
                    }

                    return currentText;
                }
                else
                {
                    // First try the digit in the current group; if that cannot lead to a valid
                    // address, try it as the start of a new group.
                    newText = currentText + KeyUtilities.KeyToString(actionReqMsg.Key, false);
                    if (IPAddressTool.CouldBecomeValid(newText))
                    {
                        return newText;
                    }

                    newText = currentText + "." + KeyUtilities.KeyToString(actionReqMsg.Key, false);
                    if (IPAddressTool.CouldBecomeValid(newText))
                    {
                        return newText;
                    }

                    return currentText;
                }
            }

            return currentText;
        }
    }
}
