/*
 * Media type held in storage: audio, image or video; Unknown zero.
 */
namespace EltaTo.Storage
{
    public enum MediaKind
    {
        Unknown = 0,

        Audio = 1,
        Image = 2,
        Video = 3
    }
}
