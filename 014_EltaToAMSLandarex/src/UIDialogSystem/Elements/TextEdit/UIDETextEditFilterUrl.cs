/*
 * Filters keypresses for a URL text field and returns the resulting text. A valid KeyPress message
 * either removes the last character on Backspace, or appends the character for an allowed key:
 * period, shifted Oem1, Oem2, Oem5, shifted OemMinus, shifted D5, digits, letters and space.
 */
using System;
using System.Windows.Input;
using Alvotor.Utilities.Extensions;
using Alvotor.WPF;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextEdit
{
	//
	// STATIC CLASS UIDETextEditFilterUrl Supportive Tools for UITextEdit
	//
	public static class UIDETextEditFilterUrl
	{
		public static string ProcessKeypress(ActionRequestMessage actionReqMsg, string currentText)
		{
			// A null text is treated as empty, so the result is never null.
			if (currentText == null) currentText = "";
			if (actionReqMsg == null) return currentText;
			// The message is marked handled before the validity checks. An invalid or non-keypress
			// message is still consumed, and the text comes back unchanged.
			actionReqMsg.Handled = true;
			if (!actionReqMsg.IsValid()) return currentText;
			if (actionReqMsg.Action != PlayerAction.KeyPress) return currentText;

			// [1]Action: Backspace/Delete
			if (actionReqMsg.Key == Key.Back) return currentText.SafeSubstring(0, currentText.Length - 1);
			// This check comes after Backspace so deletion still works at the limit. At 250 or
			// more characters, every other key returns the text cut to 250 and appends nothing.
			if (currentText.Length >= 250) return currentText.SafeSubstring(0, 250);	// 250-limit for Live URL entry
			if (actionReqMsg.Key == Key.OemPeriod) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, false);
			if (actionReqMsg.Key == Key.Oem1 && actionReqMsg.IsKeyShifted) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, true);
			if (actionReqMsg.Key == Key.Oem2) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, false);
			// Oem5 appends the unshifted character of Oem2, not its own.
			if (actionReqMsg.Key == Key.Oem5) return currentText + KeyUtilities.KeyToString(Key.Oem2, false);
			if (actionReqMsg.Key == Key.OemMinus && actionReqMsg.IsKeyShifted) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, true);
			if (actionReqMsg.Key == Key.D5 && actionReqMsg.IsKeyShifted) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, true);
			if (KeyUtilities.IsKeyNumber(actionReqMsg.Key)) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, false);
			if (KeyUtilities.IsKeyLetter(actionReqMsg.Key)) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, actionReqMsg.IsKeyShifted);
			if (actionReqMsg.Key == Key.Space) return currentText + KeyUtilities.KeyToString(actionReqMsg.Key, false);

			// Any other key, including unshifted Oem1, OemMinus or D5, leaves the text unchanged.
			return currentText;
		}

	}
}
