/*
 * Defines the contract for focusable dialog elements: a focus helper plus a WPF border.
 */
using System.Windows.Controls;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Elements
{
    public interface IUIDEFocusable : IActionPerformer
    {
        UIDEFocusHelper FocusHelper { get; }
        Border Border { get; }
    }

    /// <summary>
    /// Compass moves plus sequential Prev/Next steps.
    /// </summary>
    public enum FocusDirection
    {
        North = 0,
        South = 1,
        East = 2,
        West = 3,
        Prev = 4,
        Next = 5
    }
}
