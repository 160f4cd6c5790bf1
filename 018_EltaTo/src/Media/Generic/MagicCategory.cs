/*
 * Category values for a title; None is the zero default.
 */
namespace EltaTo.Media.Generic
{
    public enum MagicCategory
    {
        None = 0,
        ThreeD = 1,
        DVD = 2,
        Bluray = 3,
        Bluray4K = 4
    }
}
