/*
 * Target choice by most or least free space, or by write priority.
 */
namespace EltaTo.Storage
{
    public enum WriteStrategy
    {
        MostFreePercent = 0,
        MostFreeAbsolute = 1,
        LeastFreePercent = 2,
        LeastFreeAbsolute = 3,
        WritePriority = 4
    }
}
