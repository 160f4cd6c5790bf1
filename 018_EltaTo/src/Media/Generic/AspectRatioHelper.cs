/*
 * Converts aspect ratios between free text, integers and display strings. Parse maps either a
 * keyword prefix or a ratio such as "2.35:1" onto an AspectRatio value. The ToShortString and
 * ToLongString pairs turn a value back into a ratio or into a named ratio, and the two-argument
 * overloads add a second value in parentheses when the two differ. Parse(int) and ToInteger
 * round-trip the stored number. Test prints three parses through every formatter.
 */
#region Using Directives

using System;
using System.Linq;

using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    public static class AspectRatioHelper
    {
        #region Public Methods

        /// <summary>
        /// Keyword prefixes are checked before ratio substrings, and the first match wins.
        /// "Widescreen (1.78:1)" returns at the WIDESCREEN prefix, while "Flat 1.33:1" only matches
        /// through the "1.33:1" substring and gives Standard.
        /// </summary>
        public static AspectRatio Parse(string aspectRatio)
        {
            // The upper-cased, trimmed text is used by every check below, including the final
            // fallback. Because ToUpper is called directly, the input must not be null.
            aspectRatio = aspectRatio.ToUpper().Trim();

            if (aspectRatio.StartsWith("STANDARD"))
            {
                return AspectRatio.Standard;
            }

            if (aspectRatio.StartsWith("WIDESCREEN"))
            {
                return AspectRatio.Widescreen;
            }

            if (aspectRatio.StartsWith("THIRTYFIVEMM"))
            {
                return AspectRatio.ThirtyFiveMM;
            }

            // THIRTYFIVEMM, THIRTYFIVE and 35MM all lead to ThirtyFiveMM, so text written as a
            // word or as digits parses the same way.
            if (aspectRatio.StartsWith("THIRTYFIVE"))
            {
                return AspectRatio.ThirtyFiveMM;
            }

            if (aspectRatio.StartsWith("35MM"))
            {
                return AspectRatio.ThirtyFiveMM;
            }

            if (aspectRatio.StartsWith("CINEMASCOPE"))
            {
                return AspectRatio.Cinemascope;
            }

            if (aspectRatio.StartsWith("ANAMORPHIC"))
            {
                return AspectRatio.Anamorphic;
            }

            // Ratio matching uses Contains, so the ratio can sit anywhere in the text. For
            // example, "1.85:1" returns ThirtyFiveMM.
            if (aspectRatio.Contains("1.33:1"))
            {
                return AspectRatio.Standard;
            }

            if (aspectRatio.Contains("1.78:1"))
            {
                return AspectRatio.Widescreen;
            }

            if (aspectRatio.Contains("1.85:1"))
            {
                return AspectRatio.ThirtyFiveMM;
            }

            if (aspectRatio.Contains("2.35:1"))
            {
                return AspectRatio.Cinemascope;
            }
            
            if (aspectRatio.Contains("2.40:1"))
            {
                return AspectRatio.Anamorphic;
            }

            // When no keyword or ratio matches, the normalised text goes to the TryParse extension
            // with Unknown as the fallback value and true as its flag.
            return aspectRatio.TryParse(AspectRatio.Unknown, true);
        }

        /// <summary>
        /// Values that have no case here fall to the default branch and read "Unknown", the same as
        /// Unknown itself.
        /// </summary>
        public static string ToShortString(AspectRatio aspectRatio)
        {
            switch (aspectRatio)
            {
                case (AspectRatio.Unknown):
                    return "Unknown";
                case (AspectRatio.Standard):
                    return "1.33:1";
                case (AspectRatio.Widescreen):
                    return "1.78:1";
                case (AspectRatio.ThirtyFiveMM):
                    return "1.85:1";
                case (AspectRatio.Cinemascope):
                    return "2.35:1";
                case (AspectRatio.Anamorphic):
                    return "2.40:1";
                default:
                    return "Unknown";
            }
        }

        public static string ToLongString(AspectRatio aspectRatio)
        {
            switch (aspectRatio)
            {
                case (AspectRatio.Unknown):
                    return "Unknown";
                case (AspectRatio.Standard):
                    return "Standard (1.33:1)";
                case (AspectRatio.Widescreen):
                    return "Widescreen (1.78:1)";
                case (AspectRatio.ThirtyFiveMM):
                    return "35MM (1.85:1)";
                case (AspectRatio.Cinemascope):
                    return "Cinemascope (2.35:1)";
                case (AspectRatio.Anamorphic):
                    return "Anamorphic (2.40:1)";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Only integers that name a defined member are cast; any other number becomes Unknown
        /// rather than an undefined enum value.
        /// </summary>
        public static AspectRatio Parse(int aspectRatio)
        {
            if (Enum.IsDefined(typeof(AspectRatio), aspectRatio))
            {
                return (AspectRatio)aspectRatio;
            }

            return AspectRatio.Unknown;
        }

        public static int ToInteger(AspectRatio aspectRatio)
        {
            return (int)aspectRatio;
        }

        /// <summary>
        /// Enum.GetName returns null for a value that names no member.
        /// </summary>
        public static string ToString(AspectRatio aspectRatio)
        {
            return Enum.GetName(typeof(AspectRatio), aspectRatio);
        }

        /// <summary>
        /// The second value is shown only when it differs from the first. Widescreen video on a
        /// Standard disc gives "1.78:1 (1.33:1)", while equal values give just "1.78:1".
        /// </summary>
        public static string ToShortString(AspectRatio aspectRatioVideo, AspectRatio aspectRatioDisc)
        {
            if (aspectRatioVideo == aspectRatioDisc)
            {
                return ToShortString(aspectRatioVideo);
            }

            return ToShortString(aspectRatioVideo) + " (" + ToShortString(aspectRatioDisc) + ")";
        }

        /// <summary>
        /// Works like the short form but uses the named text, for example "Widescreen (1.78:1)
        /// (Standard (1.33:1))".
        /// </summary>
        public static string ToLongString(AspectRatio aspectRatioVideo, AspectRatio aspectRatioDisc)
        {
            if (aspectRatioVideo == aspectRatioDisc)
            {
                return ToLongString(aspectRatioVideo);
            }

            return ToLongString(aspectRatioVideo) + " (" + ToLongString(aspectRatioDisc) + ")";                    
        }

        /// <summary>
        /// Each case shows the integer, the enum name, the short form and the long form. "1.85:1"
        /// reaches ThirtyFiveMM through the ratio check, and "2" reaches the TryParse fallback.
        /// </summary>
        public static void Test()
        {
            AspectRatio aspectRatio1 = AspectRatio.Unknown;

            Console.WriteLine(aspectRatio1);

            AspectRatio aspectRatio2 = AspectRatioHelper.Parse("Anamorphic");

            Console.WriteLine(AspectRatioHelper.ToInteger(aspectRatio2));
            Console.WriteLine(AspectRatioHelper.ToString(aspectRatio2));
            Console.WriteLine(AspectRatioHelper.ToShortString(aspectRatio2));
            Console.WriteLine(AspectRatioHelper.ToLongString(aspectRatio2));
            Console.WriteLine("");

            AspectRatio aspectRatio3 = AspectRatioHelper.Parse("1.85:1");

            Console.WriteLine(AspectRatioHelper.ToInteger(aspectRatio3));
            Console.WriteLine(AspectRatioHelper.ToString(aspectRatio3));
            Console.WriteLine(AspectRatioHelper.ToShortString(aspectRatio3));
            Console.WriteLine(AspectRatioHelper.ToLongString(aspectRatio3));
            Console.WriteLine("");

            AspectRatio aspectRatio4 = AspectRatioHelper.Parse("2");

            Console.WriteLine(AspectRatioHelper.ToInteger(aspectRatio4));
            Console.WriteLine(AspectRatioHelper.ToString(aspectRatio4));
            Console.WriteLine(AspectRatioHelper.ToShortString(aspectRatio4));
            Console.WriteLine(AspectRatioHelper.ToLongString(aspectRatio4));
            Console.WriteLine("");
        }

        #endregion
    }
}
