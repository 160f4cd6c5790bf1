using System;

namespace Alvotor.AppCtrl.Passkey.Management
{
    /// <summary>
    /// DVD region 1 to 8.
    /// </summary>
    public enum DVDRegionMode
    {
        Region1 = 1,
        Region2 = 2,
        Region3 = 3,
        Region4 = 4,
        Region5 = 5,
        Region6 = 6,
        Region7 = 7,
        Region8 = 8
    }

    public static class DVDRegionModeHelper
    {
        /// <summary>
        /// Numbers outside 1 to 8 throw.
        /// </summary>
        public static DVDRegionMode FromInt(int region)
        {
            if (region < 1 || region > 8) throw new ArgumentOutOfRangeException("region");
            return (DVDRegionMode)region;
        }
    }

    /// <summary>
    /// Blu-ray region A, B or C.
    /// </summary>
    public enum BDRegionMode
    {
        A,
        B,
        C
    }

    public static class BDRegionModeHelper
    {
        /// <summary>
        /// Matches "A", "B" or "C" ignoring case; anything else throws.
        /// </summary>
        public static BDRegionMode FromString(string region)
        {
            return (BDRegionMode)Enum.Parse(typeof(BDRegionMode), (region ?? "").Trim(), true);
        }
    }
}
