/*
 * Picture aspect ratio categories, with Unknown as the zero default.
 */
namespace EltaTo.Media.Generic
{
    public enum AspectRatio : int
    {
        Unknown = 0,
        Standard = 1,
        Widescreen = 2,
        ThirtyFiveMM = 3,
        Cinemascope = 4,
        Anamorphic = 5
    }
}
