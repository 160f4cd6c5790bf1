/*
 * Wraps a Participant with a rank and a ParticipantKind so that credit lists can be sorted by kind
 * and then by rank. It can also raise a PropertyChanged event whose handler list is guarded by a
 * lock. Static ToString overloads join the Display text of participant arrays into comma-separated
 * text, optionally cut short with "..." after a limit. ParticipantKindHelper maps free text and
 * integers onto ParticipantKind, accepting several spellings of executive producer and falling
 * back to Unknown. Participation is a Participant subclass that carries its own kind and compares,
 * hashes and sorts by its "Display (Kind)" text, ignoring letter case for equality.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Alvotor.Utilities;
using Alvotor.Utilities.Extensions;

namespace EltaTo.Media.Generic
{
    [DataContractAttribute(Name = "ParticipantInSomething", Namespace = "http://www.alvotor.com/ams/2012")]
    public class ParticipantInSomething : IComparable<ParticipantInSomething>, INotifyPropertyChanged
    {
        #region Private Members

        private Participant _participant = new Participant("");
        /// <summary>
        /// Never negative: the Rank setter clamps anything below zero to 0.
        /// </summary>
        private int _rank;
        private ParticipantKind _kind;

        /// <summary>
        /// Handler list behind the PropertyChanged event; it is read and written only under
        /// EventLocker.
        /// </summary>
        protected PropertyChangedEventHandler _onPropertyChanged;

        /// <summary>
        /// Lock object for _onPropertyChanged, reached through EventLocker, which recreates it when
        /// it is null.
        /// </summary>
        private object _eventLocker = new Object();

        #endregion

        #region Properties

        [DataMemberAttribute()]
        public int Rank
        {
            get { return _rank; }
            set
            {
                // Negative ranks are stored as 0 rather than rejected, so Rank = -3 leaves Rank at
                // 0.
                if (value < 0)
                {
                    _rank = 0;
                    return;
                }

                _rank = value;
            }
        }

        [DataMemberAttribute()]
        public ParticipantKind Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        [DataMemberAttribute()]
        public Participant Part
        {
            get { return _participant; }
            set { _participant = value; }
        }

        #endregion

        #region Publics

        /// <summary>
        /// Sends rank through the Rank setter, so a negative argument is clamped to 0, and builds a
        /// fresh Participant from name.
        /// </summary>
        public ParticipantInSomething(int rank = 0, ParticipantKind kind = ParticipantKind.Unknown, String name = "")
        {
            Rank            = rank;
            Kind            = kind;
            Part            = new Participant(name);
        }

        public override string ToString()
        {
            // With rank 2 and kind Actor this gives "Participant: 2: <Display> (Actor)", with the
            // kind written as its enum member name.
            return "Participant: " + Rank.ToString() + ": " + _participant.Display + " (" + Kind.ToString() + ")";
        }

        /// <summary>
        /// Joins the Display text of each entry's Part, so three entries give "A, B, C" with no
        /// trailing separator; a null or empty array yields an empty string.
        /// </summary>
        public static String ToString(ParticipantInSomething[] participants)
        {
            if (participants == null)
                return "";

            StringBuilder sb = new StringBuilder();
            int i = 0;

            foreach (ParticipantInSomething p in participants)
            {
                i++;
                sb.Append(p.Part.Display);

                // The running count i is compared with the array length so that the separator goes
                // between items but not after the last one.
                if (i != participants.Count())
                    sb.Append(", ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes at most limit entries, and when entries remain past the limit "..." replaces the
        /// separator. Five entries with limit 2 give "A, B...", two entries with limit 2 give "A,
        /// B", and a limit of 0 or less gives "".
        /// </summary>
        public static String ToString(ParticipantInSomething[] participants, int limit)
        {
            if (participants == null)
                return "";

            StringBuilder sb = new StringBuilder();
            int i = 0;

            for (int j = 0; j < limit && j < participants.Count(); j++)
            {
                ParticipantInSomething p = participants[j];
                i++;
                sb.Append(p.Part.Display);

                if (i != participants.Count())
                {
                    // Reaching the limit with entries still left marks the cut with "..."; the
                    // loop condition then stops the loop.
                    if (i == limit)
                        sb.Append("...");
                    else
                        sb.Append(", ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same join as the ParticipantInSomething overload, but it reads Display straight from
        /// each Participant.
        /// </summary>
        public static String ToString(Participant[] participants)
        {
            if (participants == null)
                return "";

            StringBuilder sb = new StringBuilder();
            int i = 0;

            foreach (Participant p in participants)
            {
                i++;
                sb.Append(p.Display);

                if (i != participants.Count())
                    sb.Append(", ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same truncation rule as the ParticipantInSomething overload: up to limit names, then
        /// "..." if any were left out.
        /// </summary>
        public static String ToString(Participant[] participants, int limit)
        {
            if (participants == null)
                return "";

            StringBuilder sb = new StringBuilder();
            int i = 0;

            for (int j = 0; j < limit && j < participants.Count(); j++)
            {
                Participant p = participants[j];
                i++;
                sb.Append(p.Display);

                if (i != participants.Count())
                {
                    if (i == limit)
                        sb.Append("...");
                    else
                        sb.Append(", ");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Orders first by the underlying value of Kind and then by Rank ascending, so a sorted
        /// list groups participants by kind with the lowest rank first. A null other compares as
        /// equal (0).
        /// </summary>
        public int CompareTo(ParticipantInSomething other)
        {
            if (other == null)
                return 0;

            if (this.Kind > other.Kind)
                return 1;
            else if (this.Kind < other.Kind)
                return -1;

            if (this.Rank > other.Rank)
                return 1;
            else if (this.Rank < other.Rank)
                return -1;

            return 0;
        }
        #endregion

        #region Property Change

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { lock (EventLocker) { _onPropertyChanged += value; } }
            // Removing a null handler clears every subscriber at once; any other value is removed
            // normally.
            remove { lock (EventLocker) { if (value == null) { _onPropertyChanged = null; } else { _onPropertyChanged -= value; } } }
        }

        /// <summary>
        /// Created on demand because the field can be null on an instance built without running
        /// field initializers, such as one produced by DataContractSerializer.
        /// </summary>
        protected object EventLocker
        {
            get
            {
                if (this._eventLocker == null)
                    this._eventLocker = new Object();

                return this._eventLocker;
            }
        }

        /// <summary>
        /// Null or empty property names are ignored. The handler list is copied under the lock and
        /// invoked outside it, so handlers run without holding the lock and a concurrent
        /// unsubscribe cannot null the delegate between the check and the call.
        /// </summary>
        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;

            PropertyChangedEventHandler localDel;

            lock (EventLocker) { localDel = _onPropertyChanged; }

            if (localDel != null)
                localDel(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Public way to raise PropertyChanged. The property setters in this class do not call
        /// NotifyOnPropertyChanged, so notifications come only through this method or a subclass.
        /// </summary>
        public void TriggerPropertyChanged(string propertyName)
        {
            NotifyOnPropertyChanged(propertyName);
        }
        #endregion
    }

    public static class ParticipantKindHelper
    {
        /// <summary>
        /// Upper-cases and trims the text before matching, so " exec. producer " maps to
        /// ExecutiveProducer. A null argument throws at ToUpper.
        /// </summary>
        public static ParticipantKind Parse(string participantKind)
        {
            switch (participantKind.ToUpper().Trim())
            {
                case "ACTOR":
                    return ParticipantKind.Actor;
                case "DIRECTOR":
                    return ParticipantKind.Director;
                case "PRODUCER":
                    return ParticipantKind.Producer;
                // Five spellings, written out or shortened to EXEC, with or without a space or a
                // period, all map to ExecutiveProducer.
                case "EXECUTIVEPRODUCER":
                    return ParticipantKind.ExecutiveProducer;
                case "EXECUTIVE PRODUCER":
                    return ParticipantKind.ExecutiveProducer;
                case "EXECPRODUCER":
                    return ParticipantKind.ExecutiveProducer;
                case "EXEC. PRODUCER":
                    return ParticipantKind.ExecutiveProducer;
                case "EXEC PRODUCER":
                    return ParticipantKind.ExecutiveProducer;
                case "CREATOR":
                    return ParticipantKind.Creator;
                case "WRITER":
                    return ParticipantKind.Writer;
                case "ARTIST":
                    return ParticipantKind.Artist;

                default:
                    // Any other text goes to EnumExtensions.TryParse untrimmed and in its original
                    // case, along with ParticipantKind.Unknown and true.
                    return EnumExtensions.TryParse<ParticipantKind>(participantKind, ParticipantKind.Unknown, true);
            }
        }

        /// <summary>
        /// Integers that match no defined ParticipantKind member return Unknown instead of being
        /// cast to an unnamed value.
        /// </summary>
        public static ParticipantKind Parse(int participantKind)
        {
            if (Enum.IsDefined(typeof(ParticipantKind), participantKind))
                return (ParticipantKind)participantKind;

            return ParticipantKind.Unknown;
        }

        public static int ToInteger(ParticipantKind participantKind)
        {
            return (int)participantKind;
        }

        public static String ToString(ParticipantKind participantKind)
        {
            // Enum.GetName returns null for a value that has no named member.
            return Enum.GetName(typeof(ParticipantKind), participantKind);
        }

        /// <summary>
        /// Only ExecutiveProducer gets a display form that differs from its member name ("Exec.
        /// Producer"). Every other kind, including Unknown, returns its enum name through the
        /// default branch.
        /// </summary>
        public static String ToPrettyString(ParticipantKind participantKind)
        {
            switch (participantKind)
            {
                case ParticipantKind.Actor:
                    return "Actor";
                case ParticipantKind.Director:
                    return "Director";
                case ParticipantKind.Producer:
                    return "Producer";
                case ParticipantKind.ExecutiveProducer:
                    return "Exec. Producer";
                case ParticipantKind.Creator:
                    return "Creator";
                case ParticipantKind.Writer:
                    return "Writer";
                case ParticipantKind.Artist:
                    return "Artist";

                default:
                    return Enum.GetName(typeof(ParticipantKind), participantKind);
            }
        }

        /// <summary>
        /// Console check that parses "actor" and the integer 3, printing the integer value and the
        /// name of each result.
        /// </summary>
        public static void Test()
        {
            ParticipantKind kind = ParticipantKindHelper.Parse("actor");
            Console.WriteLine(ParticipantKindHelper.ToInteger(kind));
            Console.WriteLine(ParticipantKindHelper.ToString(kind));
            Console.WriteLine("");

            ParticipantKind kind2 = ParticipantKindHelper.Parse(3);
            Console.WriteLine(ParticipantKindHelper.ToInteger(kind2));
            Console.WriteLine(ParticipantKindHelper.ToString(kind2));
            Console.WriteLine("");
        }
    }


    [DataContractAttribute(Name = "Participation", Namespace = "http://www.alvotor.com/ams/2012")]
    public class Participation : Participant, IComparable
    {
        #region Private Members

        private ParticipantKind _kind;

        #endregion

        #region Properties

        public ParticipantKind Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        #endregion

        #region Publics

        /// <summary>
        /// Calls the base constructor with an empty name and then assigns Name, so the given name
        /// ends up on the inherited Name property.
        /// </summary>
        public Participation(string name = "", ParticipantKind kind = ParticipantKind.Unknown) : base("")
        {
            Name    =   name;
            Kind    =   kind;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            if (!(obj is Participation)) return false;
            Participation p = (Participation)obj;

            // Equal when the kinds match and the names match after upper-casing, so "abc" and
            // "ABC" with the same kind are equal.
            if (p.Kind == this.Kind && p.Name.ToUpper() == this.Name.ToUpper())
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the upper-cased "Display (Kind)" text, so values that differ only in letter
            // case hash alike.
            return ToString().ToUpper().GetHashCode();
        }

        /// <summary>
        /// A null or non-Participation argument compares as equal (0). Otherwise the "Display
        /// (Kind)" strings are compared with String.CompareTo, which uses the current culture.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null) return 0;
            if (!(obj is Participation)) return 0;
            Participation participation = (Participation)obj;

            return this.ToString().CompareTo(participation.ToString());
        }

        public override string ToString()
        {
            return this.Display + " (" + Kind.ToString() + ")";
        }
        #endregion
    }
}
