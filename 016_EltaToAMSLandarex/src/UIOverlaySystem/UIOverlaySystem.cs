/*
 * Overlay contract exposing a helper, plus a callback type for an overlay's close request.
 */
namespace EltaTo.AMS.Landarex.UIOverlaySystem
{
    using System.Windows;

    public delegate void RequestCloseDelegate(IUIOverlay sender);

    public interface IUIOverlay
    {
        UIOverlayHelper Helper
        {
            get;
        }
    }
}
