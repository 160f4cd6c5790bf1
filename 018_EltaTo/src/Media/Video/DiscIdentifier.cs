using System;
using System.Runtime.Serialization;

namespace EltaTo.Media.Video
{
    /// <summary>
    /// One identifier of a disc (disc hash, product or checksum code) and its kind.
    /// </summary>
    [DataContract(Name = "DiscIdentifier", Namespace = "http://www.alvotor.com/ams/2012")]
    public class DiscIdentifier
    {
        private string _identifier = "";
        private DiscIDKind _kind = DiscIDKind.Unknown;

        [DataMember]
        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value == null ? "" : value.Trim(); }
        }

        [DataMember]
        public DiscIDKind Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        public DiscIdentifier()
        {
        }

        public DiscIdentifier(string identifier, DiscIDKind kind)
        {
            Identifier = identifier;
            Kind = kind;
        }

        /// <summary>
        /// Same kind and same identifier (case is ignored).
        /// </summary>
        public bool Matches(DiscIdentifier other)
        {
            if (other == null) return false;
            return Kind == other.Kind && Identifier.Equals(other.Identifier, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Kind.ToString() + ":" + Identifier;
        }
    }
}
