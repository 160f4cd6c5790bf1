/*
 * Audience ratings with NotRated at zero; the rest run from X at 100 to TVY at 9000.
 */
namespace EltaTo.Media.Generic
{
    public enum AudienceRating : int
    {
        NotRated = 0,

        X = 100,
        Unrated = 400,
        NC17 = 1000,
        TVMA = 2000,
        R = 3000,
        TV14 = 4000,
        PG13 = 5000,
        PG = 6000,
        G = 7000,
        TVY7 = 8000,
        TVY = 9000,
    }
}
