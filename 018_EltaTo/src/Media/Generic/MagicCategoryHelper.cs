/*
 * Converts MagicCategory values to and from text, tests whether a name is one of a fixed set, and
 * assigns each category a numeric rank. Parse and ToString handle "3D" specially, because a C#
 * identifier cannot begin with a digit, so the member is named ThreeD.
 */
#region Using Directives

using System;

using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    public static class MagicCategoryHelper
    {
        #region Public Methods

        public static MagicCategory Parse(string magicCategory)
        {
            // "3D" matches in any letter case; other text goes to the TryParse extension with None
            // as the fallback value.
            if (magicCategory.Equals("3D", StringComparison.OrdinalIgnoreCase))
            {
                return MagicCategory.ThreeD;
            }

            return magicCategory.TryParse(MagicCategory.None, true);
        }

        /// <summary>
        /// Reverses Parse's special case so that ThreeD round-trips as "3D"; other members use
        /// their enum names.
        /// </summary>
        public static string ToString(MagicCategory magicCategory)
        {
            if (magicCategory == MagicCategory.ThreeD)
            {
                return "3D";
            }

            return Enum.GetName(typeof(MagicCategory), magicCategory);
        }


        /// <summary>
        /// Matches whole names against the fixed set 3D, Bluray, Bluray4K and DVD, ignoring case.
        /// Null, empty and whitespace names return false.
        /// </summary>
        public static bool IsMagic(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            if (name.Equals("3D", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (name.Equals("Bluray", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (name.Equals("Bluray4K", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }            
            
            if (name.Equals("DVD", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The ranks give the order ThreeD, Bluray, DVD, Bluray4K, because DVD's 9993 sits between
        /// Bluray's 9992 and Bluray4K's 9994. None, and any value without a case, ranks 0.
        /// </summary>
        public static int Rank(MagicCategory magicCategory)
        {
            switch (magicCategory)
            {
                case (MagicCategory.None):
                    return 0;

                case (MagicCategory.ThreeD):
                    return 9991;

                case (MagicCategory.Bluray):
                    return 9992;

                case (MagicCategory.Bluray4K):
                    return 9994;

                case (MagicCategory.DVD):
                    return 9993;
            }

            return 0;
        }

        #endregion
    }
}
