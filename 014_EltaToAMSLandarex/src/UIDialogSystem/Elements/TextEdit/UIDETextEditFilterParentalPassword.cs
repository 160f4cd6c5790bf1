/*
 * A keypress filter for UIDETextEdit that accepts at most four digits, with backspace deleting the
 * last one; every other key leaves the text as it is.
 */
using System;
using EltaTo.AMS.Landarex.Control;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF;
namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit
{
    public static class UIDETextEditFilterParentalPassword
    {
        public static string ProcessKeypress(ActionRequestMessage actionReqMsg, string currentText)
        {
            if (currentText == null) currentText = "";
            if (actionReqMsg == null) return currentText;
            // Marking every non-null message handled stops UIDETextEdit's built-in editing, so
            // only the keys accepted here change the text.
            actionReqMsg.Handled = true;
            if (!actionReqMsg.IsValid()) return currentText;
            if (actionReqMsg.Action != PlayerAction.KeyPress) return currentText;
            if (actionReqMsg.Key == System.Windows.Input.Key.Back)
            {
                return currentText.SafeSubstring(0, currentText.Length - 1);
            }
            // Example: after "123" one more digit is appended to make four, and further digits are
            // ignored until backspace removes one.
            if (currentText.Length >= 4)
            {
                return currentText.SafeSubstring(0, 4);
            }
            if (Alvotor.WPF.KeyUtilities.IsKeyNumber(actionReqMsg.Key))
            {
                return currentText + Alvotor.WPF.KeyUtilities.KeyToString(actionReqMsg.Key, false);
            }
            return currentText;
        }
    }
}
