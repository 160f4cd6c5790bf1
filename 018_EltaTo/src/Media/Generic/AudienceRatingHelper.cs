/*
 * Maps audience ratings between free text, integers and display codes, and decides whether a
 * rating passes a filter. Parse(string) tests substrings in a fixed order, so longer codes are
 * claimed before shorter codes they contain. Parse(int) snaps a number onto a defined rating by
 * ranges. ToPrettyString produces codes such as "PG-13", and canWeWatch compares the enum values
 * themselves. Test prints four parses through these methods.
 */
#region Using Directives

using System;
using System.Linq;

using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    public static class AudienceRatingHelper
    {
        #region Public Methods

        public static AudienceRating Parse(string audienceRating)
        {
            // Matching runs on this upper-cased, trimmed copy. The final fallback still receives
            // the original audienceRating text. A null argument cannot reach either, because
            // ToUpper is called on it first.
            string audience = audienceRating.ToUpper().Trim();

            // The order of these checks is significant, because later tests are loose
            // single-letter substrings. "UNRATED" and "NOT RATED" both contain R, so they must
            // return here before the R check can claim them.
            if (audience.Contains("UNRATED") || audience.Contains("UN-RATED"))
            {
                return AudienceRating.Unrated;
            }

            if (audience.Contains("NOTRATED") || audience.Contains("NOT-RATED") || audience.Contains("NOT RATED"))
            {
                return AudienceRating.NotRated;
            }

            if (audience.Contains("NC-17") || audience.Contains("NC17"))
            {
                return AudienceRating.NC17;
            }

            // PG-13 is tested before PG so that "PG-13" becomes PG13 rather than PG.
            if (audience.Contains("PG-13") || audience.Contains("PG13"))
            {
                return AudienceRating.PG13;
            }

            if (audience.Contains("TV-MA") || audience.Contains("TVMA"))
            {
                return AudienceRating.TVMA;
            }

            if (audience.Contains("TV-14") || audience.Contains("TV14"))
            {
                return AudienceRating.TV14;
            }

            // TV-Y7 precedes TV-Y because "TV-Y7" also contains "TV-Y".
            if (audience.Contains("TV-Y7") || audience.Contains("TVY7"))
            {
                return AudienceRating.TVY7;
            }

            if (audience.Contains("TV-Y") || audience.Contains("TVY"))
            {
                return AudienceRating.TVY;
            }

            // "NR" and "UR" both contain R, so they are checked before the bare R test.
            if (audience.Contains("NR"))
            {
                return AudienceRating.NotRated;
            }

            if (audience.Contains("UR"))
            {
                return AudienceRating.Unrated;
            }

            // Any remaining text containing an R becomes R, not just the exact code. For example,
            // "RESTRICTED" returns R here.
            if (audience.Contains("R"))
            {
                return AudienceRating.R;
            }

            if (audience.Contains("PG"))
            {
                return AudienceRating.PG;
            }

            // G comes last because "PG" contains G. Text such as "GENERAL" also lands here.
            if (audience.Contains("G"))
            {
                return AudienceRating.G;
            }
            
            // Text with none of the substrings, such as "x", is passed unmodified to the TryParse
            // extension with Unrated as the fallback and true as its flag.
            return audienceRating.TryParse(AudienceRating.Unrated, true);
        }

        /// <summary>
        /// Defined values are cast directly. Any other number falls into the first range whose
        /// upper bound it does not exceed, walking NotRated, X, Unrated, NC17, TVMA, R, TV14, PG13,
        /// PG, G, TVY7, TVY. These ranges are only contiguous if the enum values rise in that
        /// order.
        /// </summary>
        public static AudienceRating Parse(int audienceRating)
        {
            if (Enum.IsDefined(typeof(AudienceRating), audienceRating))
            {
                return (AudienceRating)audienceRating;
            }

            // Numbers at or below NotRated's value map to NotRated.
            if (audienceRating <= ToInteger(AudienceRating.NotRated))
            {
                return AudienceRating.NotRated;
            }

            if ((audienceRating > ToInteger(AudienceRating.NotRated)) && (audienceRating <= ToInteger(AudienceRating.X)))
            {
                return AudienceRating.X;
            }

            if ((audienceRating > ToInteger(AudienceRating.X)) && (audienceRating <= ToInteger(AudienceRating.Unrated)))
            {
                return AudienceRating.Unrated;
            }

            if ((audienceRating > ToInteger(AudienceRating.Unrated)) && (audienceRating <= ToInteger(AudienceRating.NC17)))
            {
                return AudienceRating.NC17;
            }

            if ((audienceRating > ToInteger(AudienceRating.NC17)) && (audienceRating <= ToInteger(AudienceRating.TVMA)))
            {
                return AudienceRating.TVMA;
            }

            if ((audienceRating > ToInteger(AudienceRating.TVMA)) && (audienceRating <= ToInteger(AudienceRating.R)))
            {
                return AudienceRating.R;
            }

            if ((audienceRating > ToInteger(AudienceRating.R)) && (audienceRating <= ToInteger(AudienceRating.TV14)))
            {
                return AudienceRating.TV14;
            }

            if ((audienceRating > ToInteger(AudienceRating.TV14)) && (audienceRating <= ToInteger(AudienceRating.PG13)))
            {
                return AudienceRating.PG13;
            }

            if ((audienceRating > ToInteger(AudienceRating.PG13)) && (audienceRating <= ToInteger(AudienceRating.PG)))
            {
                return AudienceRating.PG;
            }

            if ((audienceRating > ToInteger(AudienceRating.PG)) && (audienceRating <= ToInteger(AudienceRating.G)))
            {
                return AudienceRating.G;
            }

            if ((audienceRating > ToInteger(AudienceRating.G)) && (audienceRating <= ToInteger(AudienceRating.TVY7)))
            {
                return AudienceRating.TVY7;
            }

            if ((audienceRating > ToInteger(AudienceRating.TVY7)) && (audienceRating <= ToInteger(AudienceRating.TVY)))
            {
                return AudienceRating.TVY;
            }

            // Numbers above TVY's value also map to NotRated.
            return AudienceRating.NotRated;
        }

        public static int ToInteger(AudienceRating audienceRating)
        {
            return (int)audienceRating;
        }

        public static string ToString(AudienceRating audienceRating)
        {
            return Enum.GetName(typeof(AudienceRating), audienceRating);
        }

        /// <summary>
        /// Values without a case, such as undefined integers cast to the enum, are shown as "?".
        /// </summary>
        public static string ToPrettyString(AudienceRating audienceRating)
        {
            switch (audienceRating)
            {
                case (AudienceRating.NotRated):
                    return "NR";

                case (AudienceRating.X):
                    return "X";

                case (AudienceRating.Unrated):
                    return "UR";

                case (AudienceRating.NC17):
                    return "NC-17";

                case (AudienceRating.TVMA):
                    return "TV-MA";

                case (AudienceRating.R):
                    return "R";

                case (AudienceRating.TV14):
                    return "TV-14";

                case (AudienceRating.PG13):
                    return "PG-13";

                case (AudienceRating.PG):
                    return "PG";

                case (AudienceRating.G):
                    return "G";

                case (AudienceRating.TVY7):
                    return "TV-Y7";

                case (AudienceRating.TVY):
                    return "TV-Y";
                
                default:
                    return "?";
            }
        }

        /// <summary>
        /// The second rating is appended in parentheses only when it differs. Rating PG with user
        /// rating R gives "PG (R)", and two equal ratings give just "PG".
        /// </summary>
        public static string ToPrettyString(AudienceRating audienceRating, AudienceRating audienceRatingUser)
        {
            string ret = ToPrettyString(audienceRating);

            if (audienceRating != audienceRatingUser)
            {
                ret = ret + " (" + ToPrettyString(audienceRatingUser) + ")";
            }

            return ret;
        }

        /// <summary>
        /// A NotRated filter lets everything through, even when includeNR is false. A NotRated
        /// title is decided only by includeNR. Every other case compares the raw enum values.
        /// </summary>
        public static bool canWeWatch(AudienceRating audienceRating, AudienceRating audienceRatingFilter, bool includeNR)
        {
            if (audienceRatingFilter == AudienceRating.NotRated)
            {
                return true;
            }

            if (audienceRating == AudienceRating.NotRated)
            {
                return includeNR;
            }

            // A title passes when its value is at or above the filter's value. If the values rise
            // in the order Parse(int) walks, a PG title passes an R filter but not a G filter.
            return audienceRating >= audienceRatingFilter;
        }

        /// <summary>
        /// Covers a text parse, an integer parse through Parse(int), the "NR" substring path, and
        /// the "x" fallback tested against a NotRated filter.
        /// </summary>
        public static void Test()
        {
            AudienceRating audienceRating = AudienceRatingHelper.Parse("PG");

            Console.WriteLine(AudienceRatingHelper.ToInteger(audienceRating));
            Console.WriteLine(AudienceRatingHelper.ToString(audienceRating));
            Console.WriteLine(AudienceRatingHelper.ToPrettyString(audienceRating, AudienceRating.R));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating, AudienceRating.R, true));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating, AudienceRating.R, false));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating, AudienceRating.G, true));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating, AudienceRating.G, false));
            Console.WriteLine("");

            AudienceRating audienceRating2 = AudienceRatingHelper.Parse(6050);

            Console.WriteLine(AudienceRatingHelper.ToInteger(audienceRating2));
            Console.WriteLine(AudienceRatingHelper.ToString(audienceRating2));
            Console.WriteLine(AudienceRatingHelper.ToPrettyString(audienceRating2, AudienceRating.R));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating2, AudienceRating.R, true));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating2, AudienceRating.R, false));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating2, AudienceRating.G, true));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating2, AudienceRating.G, false));
            Console.WriteLine("");

            AudienceRating audienceRating3 = AudienceRatingHelper.Parse("NR");

            Console.WriteLine(AudienceRatingHelper.ToInteger(audienceRating3));
            Console.WriteLine(AudienceRatingHelper.ToString(audienceRating3));
            Console.WriteLine(AudienceRatingHelper.ToPrettyString(audienceRating3, AudienceRating.R));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating3, AudienceRating.R, true));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating3, AudienceRating.R, false));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating3, AudienceRating.G, true));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating3, AudienceRating.G, false));
            Console.WriteLine("");

            AudienceRating audienceRating4 = AudienceRatingHelper.Parse("x");

            Console.WriteLine(AudienceRatingHelper.ToInteger(audienceRating4));
            Console.WriteLine(AudienceRatingHelper.ToString(audienceRating4));
            Console.WriteLine(AudienceRatingHelper.ToPrettyString(audienceRating4, AudienceRating.R));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating4, AudienceRating.NotRated, true));
            Console.WriteLine(AudienceRatingHelper.canWeWatch(audienceRating4, AudienceRating.NotRated, false));
            Console.WriteLine("");
        }
        #endregion
    }
}
