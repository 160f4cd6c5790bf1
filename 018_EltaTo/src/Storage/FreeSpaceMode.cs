/*
 * Whether a free-space value is a percentage or an absolute amount.
 */
namespace EltaTo.Storage
{
    public enum FreeSpaceMode
    {
        Percent = 0,
        Absolute = 1
    }
}
