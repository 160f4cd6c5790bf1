/*
 * A keypress filter for UIDETextEdit that limits a name to 15 characters of digits, letters and
 * spaces. Backspace deletes the last character, and any other key leaves the text unchanged.
 */
using System;
using EltaTo.AMS.Landarex.Control;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF;
namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit
{
    public static class UIDETextEditFilterNiceName
    {
        public static string ProcessKeypress(ActionRequestMessage actionReqMsg, string currentText)
        {
            if (currentText == null) currentText = "";
            if (actionReqMsg == null) return currentText;
            // Handled is set before the validity and action checks, so every non-null message
            // counts as handled even when the text comes back unchanged, which stops
            // UIDETextEdit's own key processing.
            actionReqMsg.Handled = true;
            if (!actionReqMsg.IsValid()) return currentText;
            if (actionReqMsg.Action != PlayerAction.KeyPress) return currentText;
            if (actionReqMsg.Key == System.Windows.Input.Key.Back)
            {
                return currentText.SafeSubstring(0, currentText.Length - 1);
            }
            // At 15 characters nothing more is appended, and longer text is cut back, so a
            // 20-character text returns its first 15.
            if (currentText.Length >= 15)
            {
                return currentText.SafeSubstring(0, 15);
            }
            if (Alvotor.WPF.KeyUtilities.IsKeyNumber(actionReqMsg.Key))
            {
                return currentText + Alvotor.WPF.KeyUtilities.KeyToString(actionReqMsg.Key, false);
            }
            if (Alvotor.WPF.KeyUtilities.IsKeyLetter(actionReqMsg.Key))
            {
                // Letters keep the Shift state, while digits and space are converted unshifted.
                return currentText + Alvotor.WPF.KeyUtilities.KeyToString(actionReqMsg.Key, actionReqMsg.IsKeyShifted);
            }
            if (actionReqMsg.Key == System.Windows.Input.Key.Space)
            {
                return currentText + Alvotor.WPF.KeyUtilities.KeyToString(actionReqMsg.Key, false);
            }
            return currentText;
        }
    }
}
