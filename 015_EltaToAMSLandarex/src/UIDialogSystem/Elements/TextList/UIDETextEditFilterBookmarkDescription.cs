using Alvotor.Utilities.Extensions;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements.TextList
{
	/// <summary>
	/// Class that handles editing the description of a video bookmark that is a filtered text.
	/// </summary>
	public static class UIDETextEditFilterBookmarkDescription
	{
		/// <summary>
		/// Processes the key presses.
		/// </summary>
		/// <returns>The new string.</returns>
		/// <param name="actionReqMsg">Action request message.</param>
		/// <param name="currentText">Current text.</param>
		public static string ProcessKeypress(Control.ActionRequestMessage actionReqMsg, string currentText)
		{
			// A null text is treated as empty, so every return below gives a non-null string.
			if (currentText == null) currentText = "";

			if (actionReqMsg == null) return currentText;

			// let's assume we've been successful
			actionReqMsg.Handled = true;

			// Handled is already set, so an invalid or non-character message is still marked
			// handled and leaves the text unchanged.
			if (!actionReqMsg.IsValid()) return currentText;
			if (actionReqMsg.Action != Control.PlayerAction.KeyPress) return currentText;

			if (actionReqMsg.Key == System.Windows.Input.Key.Back)
			{
				// Backspace comes before the length check so an over-long text can still be
				// shortened; on empty text the fallback gives "".
				return currentText.SafeSubstring(0, currentText.Length - 1, "");
			}
			else if (currentText.Length >= 25)
			{
				// At 25 characters or more, further keys only cut the text to the first 25.
				return currentText.SafeSubstring(0, 25, "");
			}
			else if (Alvotor.WPF.KeyUtilities.IsKeyPrintable(actionReqMsg.Key))
			{
				return currentText + Alvotor.WPF.KeyUtilities.KeyToString(actionReqMsg.Key, actionReqMsg.IsKeyShifted);
			}
			else if (actionReqMsg.Key == System.Windows.Input.Key.Space)
			{
				// Space is never shifted.
				return currentText + Alvotor.WPF.KeyUtilities.KeyToString(actionReqMsg.Key, false);
			}
			else
			{
				return currentText;
			}
		}
	}
}
