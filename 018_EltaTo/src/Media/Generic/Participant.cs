/*
 * A serialisable person name stored as one string in the layout "Last;Suffix;First;Middle".
 * SetName and DecodeFromString build that layout. First, Middle, Last and Suffix split it apart
 * again, and Display reassembles the parts in reading order. Equality and hashing ignore case over
 * the whole stored string, while CompareTo uses the string's own ordering. Because Last comes
 * first in the layout, sorting orders participants by surname first.
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

using Alvotor.Utilities.Extensions;

#endregion

namespace EltaTo.Media.Generic
{
    [DataContract(Name = "Participant", Namespace = "http://www.mediavendor.example/ams/2012")]
    public class Participant : IComparable
    {
        #region Data Members

        private string _name = "";

        #endregion


        #region Public Properties

        /// <summary>
        /// A null value becomes "", and other values are trimmed and then cut to at most 150
        /// characters. The cut can shorten or drop the trailing First and Middle fields of a long
        /// packed name.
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

                if (_name.Length > 150)
                {
                    _name = _name.Substring(0, 150);
                }
            }
        }

        
        /// <summary>
        /// Packs the parts as "Last;Suffix;First;Middle". For example, ("Ann", "B", "Cole", "Jr.")
        /// gives "Cole;Jr.;Ann;B". Every argument must be non-null, because each one is trimmed
        /// directly.
        /// </summary>
        public void SetName(string First, string Middle, string Last, string Suffix)
        {
            Name = Last.Trim() + ";" + Suffix.Trim() + ";" + First.Trim() + ";" + Middle.Trim();
        }

        /// <summary>
        /// Each part getter splits on ";" and returns "" when the stored name has too few fields. A
        /// name with no semicolons is read entirely as Last.
        /// </summary>
        public string First
        {
            get
            {
                string[] tokens = Regex.Split(_name, ";");
                if (tokens.Length >= 3)
                {
                    return tokens[2];
                }

                return "";
            }
        }

        public string Middle
        {
            get
            {
                string[] tokens = Regex.Split(_name, ";");
                if (tokens.Length >= 4)
                {
                    return tokens[3];
                }

                return "";
            }
        }

        public string Last
        {
            get
            {
                string[] tokens = Regex.Split(_name, ";");
                if (tokens.Length >= 1)
                {
                    return tokens[0];
                }

                return "";
            }
        }

        public string Suffix
        {
            get
            {
                string[] tokens = Regex.Split(_name, ";");
                if (tokens.Length >= 2)
                {
                    return tokens[1];
                }

                return "";
            }
        }

        /// <summary>
        /// Builds "First Middle Last, Suffix" and leaves out empty parts. "Cole;Jr.;Ann;B" displays
        /// as "Ann B Cole, Jr.", and "Cole;;;" displays as "Cole".
        /// </summary>
        public string Display
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (First != "")
                {
                    sb.Append(First);
                    if (Middle != "")
                    {
                        sb.Append(" " + Middle);
                    }
                    sb.Append(" ");
                }
                sb.Append(Last);
                if (Suffix != "")
                {
                    sb.Append(", " + Suffix);
                }

                return sb.ToString();
            }
        }

        #endregion
        


        #region Public Methods

        public Participant(string name = "")
        {
            Name = name;
        }


        /// <summary>
        /// Two participants are equal when their stored names match after upper-casing, so a name
        /// and the same name in different letter case are equal.
        /// </summary>
        public override bool Equals(object obj)
        {    
            if (obj == null)
	        {
		        return false;
	        }

            if (!(obj is Participant))
	        {
                return false;
	        }

            if (((Participant)obj).Name.ToUpper() == Name.ToUpper())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes the upper-cased name, which keeps the hash consistent with the case-insensitive
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.ToUpper().GetHashCode();
        }

        /// <summary>
        /// Null and non-Participant arguments compare as 0. Otherwise the order is string.CompareTo
        /// on the packed names, which is culture-sensitive and, unlike Equals, does not upper-case
        /// either side.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 0;
            }

            if (!(obj is Participant))
            {
                return 0;
            }

            Participant other = (Participant)obj;
            return Name.CompareTo(other.Name);
        }
        
        public override string ToString()
        {
            return "Participant: " + this.Display;
        }

        /// <summary>
        /// Joins each Display value with ", " and adds no separator after the last one. Elements
        /// must be non-null.
        /// </summary>
        public static string ToString(Participant[] participants)
        {
            if (participants == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (Participant participant in participants)
            {
                i++;
                sb.Append(participant.Display);

                if (i != participants.Count())
                {
                    sb.Append(", ");
                }

            }

            return sb.ToString();
        }


        /// <summary>
        /// Whole-word checks, ignoring a trailing period or comma, so only a word such as "Jr.",
        /// "Sr", "II", "III" or "IV" counts as a suffix.
        /// </summary>
        private bool IsSuffix(string value)
        {
            string word = value.TrimEnd('.', ',');
            return ((string.Equals(word, "jr", StringComparison.OrdinalIgnoreCase)) ||
                    (string.Equals(word, "sr", StringComparison.OrdinalIgnoreCase)) ||
                    (string.Equals(word, "ii", StringComparison.OrdinalIgnoreCase)) ||
                    (string.Equals(word, "iii", StringComparison.OrdinalIgnoreCase)) ||
                    (string.Equals(word, "iv", StringComparison.OrdinalIgnoreCase)));                    
        }

        /// <summary>
        /// Splits the text on spaces and drops empty entries, then chooses a layout from the word
        /// count. Text with no semicolons that is stored directly is later read as Last only.
        /// </summary>
        public void DecodeFromString(string fullName)
        {
            char[] separators = new char[1] { ' ' }; 
            string[] names = fullName.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            // One word is taken as Last, and two words as First then Last.
            switch (names.Length)
            {
                case (1):
                    SetName("", "", names[0], "");
                    break;

                case (2):
                    SetName(names[0], "", names[1], "");
                    break;

                // A suffix in third place makes the words First, Last, Suffix, as with "Ann Cole
                // III". Otherwise they are First, Middle, Last, as with "Ann B Cole".
                case (3):
                    if (IsSuffix(names[2]))
                    {
                        SetName(names[0], "", names[1], names[2]);
                    }
                    else
                    {
                        SetName(names[0], names[1], names[2], "");
                    }
                    break;

                // Four words are packed only when the fourth is a suffix; "Ann B Cole Jr." becomes
                // "Cole;Jr.;Ann;B".
                case (4):
                    if (IsSuffix(names[3]))
                    {
                        SetName(names[0], names[1], names[2], names[3]);
                    }
                    else
                    {
                        // Uncertain about the format... put everything into Name.
                        Name = fullName;
                    }
                    break;

                // This branch covers zero words and five or more. Empty or blank text ends up as
                // "" after the Name setter trims it.
                default:
                    // Uncertain about the format... put everything into Name.
                    Name = fullName;
                    break;
            }
        }

        #endregion
    }
}
