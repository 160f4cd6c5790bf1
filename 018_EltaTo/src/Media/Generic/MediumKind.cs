/*
 * Kind of medium, from File to BD4K; Unknown is zero.
 */
namespace EltaTo.Media.Generic
{
    public enum MediumKind : int
    {
        Unknown = 0,
        File = 1,
        CD = 2,
        VCD = 3,
        DVD = 4,
        BD = 5,
        BD4K = 6
    }
}
