/*
 * A ranked, serialisable category name, plus static helpers that join category lists into
 * comma-separated text. The Rank and Name setters normalise values, so a negative rank and a null
 * name never reach the fields. CompareTo orders instances by Rank alone. Each static ToString has
 * an overload that stops after a limit and marks cut-off lists with "...".
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    /// <summary>
    /// The contract name and namespace identify this type on the wire, so changing them affects
    /// compatibility with data already serialised under them.
    /// </summary>
    [DataContract(Name = "CategoryInSomething", Namespace = "http://www.mediavendor.example/ams/2012")]
    public class CategoryInSomething : IComparable<CategoryInSomething>
    {
        #region Data Members

        private string _name = "";
        private int _rank = 0;

        #endregion


        #region Public Properties

        /// <summary>
        /// Negative ranks are clamped to 0. For example, setting -3 stores 0.
        /// </summary>
        [DataMember]
        public int Rank
        {
            get { return _rank; }
            set
            {
                if (value < 0)
                {
                    _rank = 0;
                }
                else
                {
                    _rank = value;
                }
            }
        }

        /// <summary>
        /// Null is stored as an empty string, and other values are trimmed, so Name is never null.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == null)
                {
                    _name = "";
                }
                else
                {
                    _name = value.Trim();
                }
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Assigns through the properties so that the clamping and trimming also apply to
        /// constructor arguments.
        /// </summary>
        public CategoryInSomething(int rank = 0, string name = "")
        {
            Rank = rank;
            Name = name;
        }


        public override string ToString()
        {
            return ("Category: " + Rank.ToString() + ": " + Name);
        }

        /// <summary>
        /// Writes each element's Name followed by ", " except after the last element; an empty
        /// array gives "". Every element must be non-null, because its Name is read directly.
        /// </summary>
        public static string ToString(CategoryInSomething[] categories)
        {
            if (categories == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (CategoryInSomething category in categories)
            {
                i++;
                sb.Append(category.Name);

                if (i != categories.Count())
                {
                    sb.Append(", ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Copies at most limit names. "..." replaces the separator after the name at position
        /// limit when more names follow. With names A, B, C: a limit of 2 gives "A, B...", a limit
        /// of 3 or more gives "A, B, C", and a limit of 0 or less gives "".
        /// </summary>
        public static string ToString(CategoryInSomething[] categories, int limit)
        {
            if (categories == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            for (int j = 0; (j < limit) && (j < categories.Count()); j++)
            {
                CategoryInSomething category = categories[j];
                i++;
                sb.Append(category.Name);

                // The separator is skipped after the array's final element, so a list that fits
                // within the limit ends without "...".
                if (i != categories.Count())
                {
                    if (i == limit)
                    {
                        sb.Append("...");
                    }
                    else
                    {
                        sb.Append(", ");
                    }
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Joins plain strings with ", ". Null elements add nothing but still get a separator.
        /// </summary>
        public static string ToString(string[] categories)
        {
            if (categories == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (string category in categories)
            {
                i++;
                sb.Append(category);

                if (i != categories.Count())
                {
                    sb.Append(", ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same limit and "..." rule as the CategoryInSomething overload, applied to plain strings.
        /// </summary>
        public static string ToString(string[] categories, int limit)
        {
            if (categories == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            for (int j = 0; (j < limit) && (j < categories.Count()); j++)
            {
                string category = categories[j];
                i++;
                sb.Append(category);

                if (i != categories.Count())
                {
                    if (i == limit)
                    {
                        sb.Append("...");
                    }
                    else
                    {
                        sb.Append(", ");
                    }
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Compares by Rank only, so two categories with different names but equal ranks compare as
        /// equal. A null argument also returns 0.
        /// </summary>
        public int CompareTo(CategoryInSomething other)
        {
            if (other == null)
            {
                return 0;
            }

            if (Rank > other.Rank)
            {
                return 1;
            }

            if (Rank < other.Rank)
            {
                return -1;
            }

            return 0;
        }

        #endregion
    }
}
