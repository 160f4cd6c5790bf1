/*
 * How a picture is fitted to the display; None is zero.
 */
namespace EltaTo.Media.Generic
{
    public enum ZoomMode : int
    {
        None = 0,
        BestFit = 1,
        Zoom = 2,
        Stretch = 3
    }
}
