/*
 * Kinds of video bookmark, from File to BdPlayList, with Unknown as zero.
 */
using System.Security.Cryptography;

namespace EltaTo.Media.Video.Bookmarks
{
    public enum VBookmarkType
    {
        Unknown = 0,
        File = 1,
        MsDvd = 2,
        MsDvdPortable = 3,
        DvdGeneric = 4,
        BdPlayList = 5
    }
}
