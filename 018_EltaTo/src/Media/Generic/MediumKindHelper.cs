/*
 * Converts MediumKind values between text, integers and names, falling back to Unknown. Test
 * prints one text parse and one integer parse.
 */
#region Using Directives

using System;

using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    public static class MediumKindHelper
    {
        #region Public Methods

        public static MediumKind Parse(string mediumKind)
        {
            return mediumKind.TryParse(MediumKind.Unknown, true);
        }

        /// <summary>
        /// Only defined numbers are cast; any other integer becomes Unknown.
        /// </summary>
        public static MediumKind Parse(int mediumKind)
        {
            if (Enum.IsDefined(typeof(MediumKind), mediumKind))
            {
                return (MediumKind)mediumKind;
            }

            return MediumKind.Unknown;
        }

        public static int ToInteger(MediumKind mediumKind)
        {
            return (int)mediumKind;
        }

        public static string ToString(MediumKind mediumKind)
        {
            return Enum.GetName(typeof(MediumKind), mediumKind);
        }

        /// <summary>
        /// "cd" goes through the TryParse extension with its case-insensitive flag, and 3 goes
        /// through Parse(int).
        /// </summary>
        public static void Test()
        {
            MediumKind mediumKind1 = MediumKindHelper.Parse("cd");

            Console.WriteLine(MediumKindHelper.ToInteger(mediumKind1));
            Console.WriteLine(MediumKindHelper.ToString(mediumKind1));
            Console.WriteLine("");

            MediumKind mediumKind2 = MediumKindHelper.Parse(3);

            Console.WriteLine(MediumKindHelper.ToInteger(mediumKind2));
            Console.WriteLine(MediumKindHelper.ToString(mediumKind2));
            Console.WriteLine("");
        }

        #endregion
    }
}
