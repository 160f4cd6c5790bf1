/*
 * Whether movies in a series show collapsed or expanded; Unknown is zero.
 */
namespace EltaTo.Media.Video
{
    public enum MoviesInSeriesPresentation
    {
        Unknown = 0,
        Collapse = 1,
        Expand = 2
    }
}
