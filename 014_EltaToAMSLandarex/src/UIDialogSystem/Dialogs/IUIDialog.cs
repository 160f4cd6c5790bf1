using Alvotor.Logging;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs
{
    /// <summary>
    /// Receives the closing dialog, whether it succeeded, and any result data. On success the
    /// numeric keypad passes the typed text.
    /// </summary>
    public delegate void ClosedDelegate(IUIDialog sender, bool success, object data);

    public interface IUIDialog : IActionPerformer
    {
        LogLevel LogFilter { get; set; }

        /// <summary>
        /// A dialog is responsible for laying out its elements to the specified height and width.
        /// </summary>
        void PerformLayout(double height, double width);

        UIDialogHelper Helper { get; }
    }
}
