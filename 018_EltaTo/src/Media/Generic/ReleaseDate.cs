/*
 * Holds a possibly partial release date as separate year, month and day numbers, where 0 marks an
 * unknown part. Values come from integers, from another instance, or from text split on slashes,
 * backslashes or hyphens. Each setter ignores out-of-range numbers, and a zero month also clears
 * the day. ToString writes "yyyy-MM-dd" text that stops at the first unknown part, and
 * ToPrettyString falls back from the full date to the month and then to the year. Equality,
 * hashing, CompareTo and the comparison operators all work part by part in year, month, day order.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using Alvotor.Utilities;

namespace EltaTo.Media.Generic
{
    [DataContractAttribute(Name = "ReleaseDate", Namespace = "http://www.alvotor.com/ams/2012")]
    public class ReleaseDate : IComparable<ReleaseDate>
    {
        #region Private Members

        /// <summary>
        /// Kept within 0..2999; 0 means unknown and makes the date invalid.
        /// </summary>
        private int _year;
        /// <summary>
        /// Kept within 0..12; 0 means the month is unknown.
        /// </summary>
        private int _month;
        /// <summary>
        /// Kept within 0..31; it is not checked against the length of the month.
        /// </summary>
        private int _day;

        #endregion

        #region Properties

        [DataMemberAttribute()]
        public int Year
        {
            get { return _year; }
            set
            {
                // Values outside 0..2999 are dropped and the previous year is kept, so Year = 3000
                // leaves it unchanged.
                if (_year != value)
                    if (value >= 0 && value < 3000)
                        _year = value;
            }
        }

        /// <summary>
        /// Text that does not parse as an integer after trimming leaves Year as it was.
        /// </summary>
        private void SetYear(String aYear)
        {
            Int32 year = 0;
            if (Int32.TryParse(aYear.Trim(), out year))
            {
                Year = year;
            }
        }

        [DataMemberAttribute()]
        public int Month
        {
            get { return _month; }
            set
            {
                // Values outside 0..12 are dropped, so new ReleaseDate(2009, 14, 0) keeps month 0.
                if (_month != value)
                    if (value >= 0 && value <= 12)
                        _month = value;

                // Runs whether or not the new value was accepted: whenever the stored month ends
                // up 0, the day is reset, so this setter never leaves a day on a date whose month
                // is 0.
                if (_month == 0)
                    Day = 0;
            }
        }

        private void SetMonth(String aMonth)
        {
            Int32 month = 0;
            if (Int32.TryParse(aMonth.Trim(), out month))
            {
                Month = month;
            }
        }

        [DataMemberAttribute()]
        public int Day
        {
            get { return _day; }
            set
            {
                // Only the range 0..31 is checked, so Day = 31 is accepted even when Month is 2.
                if (_day != value)
                    if (value >= 0 && value <= 31)
                        _day = value;
            }
        }

        /// <summary>
        /// Text that does not parse leaves Day unchanged.
        /// </summary>
        private void SetDay(String aDay)
        {
            Int32 day = 0;
            if (Int32.TryParse(aDay.Trim(), out day))
            {
                Day = day;
            }
        }

        #endregion

        #region Publics

        /// <summary>
        /// Day is set before Month, so a zero or out-of-range month clears it again, and new
        /// ReleaseDate(2009, 0, 5) ends with Day 0. Setting Month first would let such a day
        /// survive.
        /// </summary>
        public ReleaseDate(int aYear = 0, int aMonth = 0, int aDay = 0)
        {
            Day         =   aDay;
            Month       =   aMonth;
            Year        =   aYear;
        }

        /// <summary>
        /// Parses text such as "2010/4/26", "2010\4\16" or "2010-10-1"; a null string leaves every
        /// part at 0.
        /// </summary>
        public ReleaseDate(String aDate)
        {
            Parse(aDate);
        }

        /// <summary>
        /// Copies through the setters in year, month, day order; a null source leaves every part at
        /// 0.
        /// </summary>
        public ReleaseDate(ReleaseDate aReleaseDate)
        {
            if (aReleaseDate != null)
            {
                Year   = aReleaseDate.Year;
                Month  = aReleaseDate.Month;
                Day    = aReleaseDate.Day;
            }
        }

        private void Parse(String aDate)
        {
            if (aDate == null)
                return;

            // Splits on backslash, slash or hyphen, so "2010/4/26" gives "2010", "4" and "26".
            String[] items = Regex.Split(aDate.Trim(), @"[\\/-]");
            Int32 i = items.Length;

            if (i == 0)
                return;

            // Pieces are positional, first the year, then the month, then the day. Pieces after
            // the third are ignored, and a piece that is not a number leaves its part at 0.
            SetYear(items[0]);

            if (i > 1)
                SetMonth(items[1]);

            // Day is set after Month here, so unlike the integer constructor, "2010/0/5" keeps Day
            // 5 with Month 0.
            if (i > 2)
                SetDay(items[2]);
        }

        /// <summary>
        /// Returns "Invalid" when Year is 0. Otherwise it writes the year padded to four digits and
        /// each following known part padded to two, stopping at the first part that is 0. (2010, 4,
        /// 26) gives "2010-04-26", (2009, 12, 0) gives "2009-12", and Year 2010 with Month 0 and
        /// Day 5 gives "2010".
        /// </summary>
        public override String ToString()
        {
            if (!IsValid())
                return "Invalid";

            String releaseString = "";

            if (Year <= 0) return releaseString;

            releaseString += String.Format("{0:d4}", Year);

            if (Month <= 0) return releaseString;

            releaseString += String.Format("-{0:d2}", Month);

            if (Day <= 0) return releaseString;

            releaseString += String.Format("-{0:d2}", Day);

            return releaseString;
        }

        /// <summary>
        /// Tries the full date, then the first of the month, then 1 January of the year, and
        /// returns "Unknown" if even that fails. Each DateTime constructor throws on a zero part or
        /// on a day past the month's end. (2010, 4, 31) fails the first step because April has 30
        /// days, so it is written with ymFormat. Formatting uses the current culture.
        /// </summary>
        public String ToPrettyString(String ymdFormat = "MMM, d yyyy", String ymFormat = "MMMM yyyy", String yFormat = "yyyy")
        {
            try
            {
                DateTime dt = new DateTime(Year, Month, Day);

                return dt.ToString(ymdFormat);
            }
            catch
            {
                try
                {
                    DateTime dt = new DateTime(Year, Month, 1);
                    
                    return dt.ToString(ymFormat);
                }
                catch
                {
                    try
                    {
                        DateTime dt = new DateTime(Year, 1, 1);

                        return dt.ToString(yFormat);
                    }
                    catch
                    {
                        return "Unknown";
                    }
                }
            }
        }

        /// <summary>
        /// Only the year matters: (2010, 0, 0) is valid and (0, 5, 1) is not.
        /// </summary>
        public bool IsValid()
        {
            if (Year <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// True only when all three parts are nonzero; it does not check that the day exists in
        /// that month.
        /// </summary>
        public bool IsComplete()
        {
            if (Year <= 0 || Month <= 0 || Day <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Part-by-part equality that agrees with operator == for non-null values; "2010/10/10"
        /// equals "2010-10-10" because the separator is not kept.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            if (!(obj is ReleaseDate)) return false;
            ReleaseDate rd = (ReleaseDate)obj;

            if (rd.Year != this.Year)
                return false;

            if (rd.Month != this.Month)
                return false;

            if (rd.Day != this.Day)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Equal dates produce the same ToString text and so the same hash; every date with
            // Year 0 hashes as "Invalid".
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through an IComparable&lt;ReleaseDate&gt;
        /// reference, such as the default comparer of a generic sort. It compares the year, then
        /// the month, then the day. An unknown part (0) sorts before any known one, so "2010" comes
        /// before "2010-05". A null other compares as equal.
        /// </summary>
        int IComparable<ReleaseDate>.CompareTo(ReleaseDate other)
        {
            if (other == null)
                return 0;

            if (other.Year == this.Year)
            {
                if (other.Month == this.Month)
                {
                    if (other.Day == this.Day)
                        return 0;
                    else if (this.Day > other.Day)
                        return 1;
                    else if (this.Day < other.Day)
                        return -1;
                }
                else
                {
                    if (this.Month > other.Month)
                        return 1;
                    else if (this.Month < other.Month)
                        return -1;
                }
            }
            else
            {
                if (this.Year > other.Year)
                    return 1;
                else if (this.Year < other.Year)
                    return -1;
            }

            return 0;
        }

        public static bool operator >(ReleaseDate rd1, ReleaseDate rd2)
        {
            // Casting to object makes these null tests compare references instead of calling the
            // overloaded == recursively.
            if ((object)rd1 == null && (object)rd2 == null)
                return false;
            if ((object)rd1 == null && (object)rd2 != null)
                return false;
            // A non-null date is greater than null, and null is never greater than anything.
            if ((object)rd1 != null && (object)rd2 == null)
                return true;

            // Same year, month, day precedence as CompareTo: "2010/10" > "2010-5" is true because
            // the months decide before any day is looked at.
            if (rd1.Year == rd2.Year)
            {
                if (rd1.Month == rd2.Month)
                {
                    if (rd1.Day > rd2.Day)
                        return true;
                }
                else if (rd1.Month > rd2.Month)
                    return true;
            }
            else if (rd1.Year > rd2.Year)
                return true;
            return false;
        }

        /// <summary>
        /// Mirror of &gt;: null is less than any non-null date, and two nulls are neither less nor
        /// greater.
        /// </summary>
        public static bool operator <(ReleaseDate rd1, ReleaseDate rd2)
        {
            if ((object)rd1 == null && (object)rd2 == null)
                return false;
            if ((object)rd1 == null && (object)rd2 != null)
                return true;
            if ((object)rd1 != null && (object)rd2 == null)
                return false;

            if (rd1.Year == rd2.Year)
            {
                if (rd1.Month == rd2.Month)
                {
                    if (rd1.Day < rd2.Day)
                        return true;
                }
                else if (rd1.Month < rd2.Month)
                    return true;
            }
            else if (rd1.Year < rd2.Year)
                return true;
            return false;
        }

        /// <summary>
        /// Two nulls are equal, and null never equals a non-null date; otherwise all three parts
        /// must match.
        /// </summary>
        public static bool operator ==(ReleaseDate rd1, ReleaseDate rd2)
        {
            if ((object)rd1 == null && (object)rd2 == null)
                return true;
            if ((object)rd1 == null && (object)rd2 != null)
                return false;
            if ((object)rd1 != null && (object)rd2 == null)
                return false;

            if (rd1.Year == rd2.Year &&
                rd1.Month == rd2.Month &&
                rd1.Day == rd2.Day)
                    return true;

            return false;
        }

        /// <summary>
        /// Exact negation of == for every combination of null and non-null arguments.
        /// </summary>
        public static bool operator !=(ReleaseDate rd1, ReleaseDate rd2)
        {
            if ((object)rd1 == null && (object)rd2 == null)
                return false;
            if ((object)rd1 == null && (object)rd2 != null)
                return true;
            if ((object)rd1 != null && (object)rd2 == null)
                return true;

            if (rd1.Year != rd2.Year ||
                rd1.Month != rd2.Month ||
                rd1.Day != rd2.Day)
                return true;

            return false;
        }


        /// <summary>
        /// Console check that covers the three separators, invalid and partial dates, and Equals,
        /// ==, &gt; and &lt; on full, year-month and year-only dates. Each case prints its ToString
        /// text and the outcome.
        /// </summary>
        public static void Test()
        {
            ReleaseDate d1 = new ReleaseDate("2010/4/26");
            Console.WriteLine(d1.ToString());
            Console.WriteLine(d1.GetHashCode());
            Console.WriteLine("");

            ReleaseDate d11 = new ReleaseDate("2010\\4\\16");
            Console.WriteLine(d11.ToString());
            Console.WriteLine(d11.GetHashCode());
            Console.WriteLine("");

            ReleaseDate d222 = new ReleaseDate("2010-10-1");
            Console.WriteLine(d222.ToString());
            Console.WriteLine(d222.GetHashCode());
            Console.WriteLine("");

            // Year 0 makes ToString print "Invalid", and IsValid and IsComplete both print False.
            ReleaseDate d33 = new ReleaseDate(0, 0, 0);
            Console.WriteLine(d33.ToString());
            Console.WriteLine(d33.IsValid());
            Console.WriteLine(d33.IsComplete());

            ReleaseDate d222y = new ReleaseDate(2010, 0, 0);
            Console.WriteLine(d222y.ToString());
            Console.WriteLine(d222y.IsValid());
            Console.WriteLine(d222y.IsComplete());
            ReleaseDate d222ym = new ReleaseDate(2009, 12, 0);
            Console.WriteLine(d222ym.ToString());
            Console.WriteLine(d222ym.IsValid());
            Console.WriteLine(d222ym.IsComplete());
            ReleaseDate d222ymd = new ReleaseDate(2008, 12, 16);
            Console.WriteLine(d222ymd.ToString());
            Console.WriteLine(d222ymd.IsValid());
            Console.WriteLine(d222ymd.IsComplete());
            // Month 14 is rejected and the day is cleared, so this prints "2009", then True, then
            // False.
            ReleaseDate d222ymd0 = new ReleaseDate(2009, 14, 0);
            Console.WriteLine(d222ymd0.ToString());
            Console.WriteLine(d222ymd0.IsValid());
            Console.WriteLine(d222ymd0.IsComplete());

            ReleaseDate d34 = new ReleaseDate("2010/10/10");
            Console.WriteLine(d34.ToString());
            ReleaseDate d35 = new ReleaseDate("2010-10-10");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2010/10/15");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10-10");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2010/10/10");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10-15");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2010/10");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");

            d34 = new ReleaseDate("2010/5");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");

            d34 = new ReleaseDate("2010/10");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-5");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");

            
            d34 = new ReleaseDate("2010");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2005");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2010");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2005");
            Console.WriteLine(d35.ToString());
            if (d34.Equals(d35))
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            if (d34 == d35)
                Console.WriteLine("Equals");
            else
                Console.WriteLine("NOT Equals");
            Console.WriteLine("");


            d34 = new ReleaseDate("2010/10/10");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10-10");
            Console.WriteLine(d35.ToString());
            if (d34 > d35)
                Console.WriteLine("Greater Than");
            else if (d34 < d35)
                Console.WriteLine("Less Than");
            else
                Console.WriteLine("Equals");
            Console.WriteLine("");

            d34 = new ReleaseDate("2010/10/10");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10-5");
            Console.WriteLine(d35.ToString());
            if (d34 > d35)
                Console.WriteLine("Greater Than");
            else if (d34 < d35)
                Console.WriteLine("Less Than");
            else
                Console.WriteLine("Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2010/10/5");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10-10");
            Console.WriteLine(d35.ToString());
            if (d34 > d35)
                Console.WriteLine("Greater Than");
            else if (d34 < d35)
                Console.WriteLine("Less Than");
            else
                Console.WriteLine("Equals");
            Console.WriteLine("");
            
            // The months decide here, 10 against 5 with no days, so this prints "Greater Than".
            d34 = new ReleaseDate("2010/10");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-5");
            Console.WriteLine(d35.ToString());
            if (d34 > d35)
                Console.WriteLine("Greater Than");
            else if (d34 < d35)
                Console.WriteLine("Less Than");
            else
                Console.WriteLine("Equals");
            Console.WriteLine("");

            // The same months in reverse order, so this prints "Less Than".
            d34 = new ReleaseDate("2010/5");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010-10");
            Console.WriteLine(d35.ToString());
            if (d34 > d35)
                Console.WriteLine("Greater Than");
            else if (d34 < d35)
                Console.WriteLine("Less Than");
            else
                Console.WriteLine("Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2010");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2015");
            Console.WriteLine(d35.ToString());
            if (d34 > d35)
                Console.WriteLine("Greater Than");
            else if (d34 < d35)
                Console.WriteLine("Less Than");
            else
                Console.WriteLine("Equals");
            Console.WriteLine("");
            
            d34 = new ReleaseDate("2015");
            Console.WriteLine(d34.ToString());
            d35 = new ReleaseDate("2010");
            Console.WriteLine(d35.ToString());
            if (d34 > d35)
                Console.WriteLine("Greater Than");
            else if (d34 < d35)
                Console.WriteLine("Less Than");
            else
                Console.WriteLine("Equals");
            Console.WriteLine("");
        }
        #endregion
    }
}
