/*
 * Change made to a media item; Unknown is the zero default.
 */
namespace EltaTo.Media.Generic
{
    public enum MediaAction : int
    {
        Unknown = 0,
        Added = 1,
        Edited = 2,
        Removed = 3
    }
}
