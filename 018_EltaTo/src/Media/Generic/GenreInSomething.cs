/*
 * A ranked, serialisable genre name, plus static helpers that join genre lists into
 * comma-separated text. Rank is clamped at 0 and Name is trimmed, with null stored as empty.
 * CompareTo orders genres by Rank. The array ToString overloads either join every entry or stop at
 * a limit and end with "..." when entries remain.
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
    /// The data contract name and namespace fix how this type is identified when serialised.
    /// </summary>
    [DataContract(Name = "GenreInSomething", Namespace = "http://www.mediavendor.example/ams/2012")]
    public class GenreInSomething : IComparable<GenreInSomething>
    {
        #region Data Members

        private string _name = "";
        private int _rank = 0;

        #endregion


        #region Public Properties

        /// <summary>
        /// Any negative value is stored as 0, so ranks are never below zero.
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
        /// A null value becomes "", and any other value is trimmed before it is stored.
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
        /// Goes through the property setters, so constructor values are clamped and trimmed too.
        /// </summary>
        public GenreInSomething(int rank = 0, string name = "")
        {
            Rank = rank;
            Name = name;
        }


        public override string ToString()
        {
            return ("Genre: " + Rank.ToString() + ": " + Name);
        }

        /// <summary>
        /// Separates names with ", " and adds none after the last one. Each entry must be non-null,
        /// because genre.Name is read directly.
        /// </summary>
        public static string ToString(GenreInSomething[] genres)
        {
            if (genres == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (GenreInSomething genre in genres)
            {
                i++;
                sb.Append(genre.Name); 
                
                if (i != genres.Count())
                {
                    sb.Append(", ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Stops after limit entries. If entries remain, "..." follows the last one written. With
        /// Drama, Comedy and Action, a limit of 1 gives "Drama..." and a limit of 5 gives all three
        /// separated by commas.
        /// </summary>
        public static string ToString(GenreInSomething[] genres, int limit)
        {
            if (genres == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            for (int j = 0; (j < limit) && (j < genres.Count()); j++)
            {
                GenreInSomething genre = genres[j];
                i++;
                sb.Append(genre.Name);

                // No separator is written after the array's last element, even when it is also the
                // one at the limit.
                if (i != genres.Count())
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


        public static string ToString(string[] genres)
        {
            if (genres == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (string genre in genres)
            {
                i++;
                sb.Append(genre);

                if (i != genres.Count())
                {
                    sb.Append(", ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Applies the same limit rule to plain strings.
        /// </summary>
        public static string ToString(string[] genres, int limit)
        {
            if (genres == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            for (int j = 0; (j < limit) && (j < genres.Count()); j++)
            {
                string genre = genres[j];
                i++;
                sb.Append(genre);

                if (i != genres.Count())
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
        /// Ordering uses Rank alone, and a null argument compares as equal.
        /// </summary>
        public int CompareTo(GenreInSomething other)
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
