using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Alvotor.Utilities.Cloning;
using EltaTo.Media.Generic;
using EltaTo.Storage;

namespace EltaTo.Media.Video
{
    /// <summary>
    /// One disc (or disc image / file) of the catalogue: its identifiers, where it is stored and
    /// which programs it holds. Created, Expires and Visible are set by _Aggregate from its programs.
    /// </summary>
    [DataContract(Name = "VMedium", Namespace = "http://www.alvotor.com/ams/2012")]
    public class VMedium : MediaItemWithArt, IDeepCloneable<VMedium>
    {
        private bool _allowRefresh = true;
        private bool _allowDelete = true;
        private long _vdbID = 0;
        private string _title = "";
        private string _titleDisplay = "";
        private MediumKind _kind = MediumKind.Unknown;
        private string _regionIDs = "";
        private int _discNumber = 0;
        private string _discSide = "";
        private int _discCount = 0;
        private List<DiscIdentifier> _discIDs = new List<DiscIdentifier>();
        private List<Guid> _programs = new List<Guid>();
        private MediaLocation _location;
        private string _mimeType = "";
        private long _fileSizeInBytes = 0;

        [DataMember]
        private VProgramAggregateInformation _aggregate = new VProgramAggregateInformation();

        #region Properties

        [DataMember]
        public bool AllowRefresh { get { return _allowRefresh; } set { _allowRefresh = value; } }

        [DataMember]
        public bool AllowDelete { get { return _allowDelete; } set { _allowDelete = value; } }

        [DataMember]
        public long VDBID
        {
            get { return _vdbID; }
            // Negative ids are stored as 0.
            set { _vdbID = value < 0 ? 0 : value; }
        }

        [DataMember]
        public string Title
        {
            get { return _title; }
            set { _title = value == null ? "" : value.Trim(); }
        }

        /// <summary>
        /// An empty display title falls back to Title.
        /// </summary>
        [DataMember]
        public string TitleDisplay
        {
            get { return _titleDisplay == "" ? _title : _titleDisplay; }
            set { _titleDisplay = value == null ? "" : value.Trim(); }
        }

        [DataMember]
        public MediumKind Kind { get { return _kind; } set { _kind = value; } }

        [DataMember]
        public string RegionIDs
        {
            get { return _regionIDs; }
            set { _regionIDs = value == null ? "" : value.Trim(); }
        }

        [DataMember]
        public int DiscNumber { get { return _discNumber; } set { _discNumber = value; } }

        [DataMember]
        public string DiscSide
        {
            get { return _discSide; }
            set { _discSide = value == null ? "" : value.Trim(); }
        }

        [DataMember]
        public int DiscCount { get { return _discCount; } set { _discCount = value; } }

        [DataMember]
        public List<DiscIdentifier> DiscIDs
        {
            get { if (_discIDs == null) _discIDs = new List<DiscIdentifier>(); return _discIDs; }
            set { _discIDs = value; }
        }

        /// <summary>
        /// The Guids of the programs on this medium, in order.
        /// </summary>
        [DataMember]
        public List<Guid> Programs
        {
            get { if (_programs == null) _programs = new List<Guid>(); return _programs; }
            set { _programs = value; }
        }

        [DataMember]
        public MediaLocation Location { get { return _location; } set { _location = value; } }

        [DataMember]
        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value ?? ""; }
        }

        [DataMember]
        public long FileSizeInBytes { get { return _fileSizeInBytes; } set { _fileSizeInBytes = value; } }

        public VProgramAggregateInformation Aggregate
        {
            get { if (_aggregate == null) _aggregate = new VProgramAggregateInformation(); return _aggregate; }
        }

        #endregion

        #region Constructor

        public VMedium(string title = "", string titleDisplay = "")
        {
            Title = title;
            TitleDisplay = titleDisplay;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the aggregate over the programs, then copies its created, expires and visible results
        /// onto the medium.
        /// </summary>
        public void _Aggregate(IEnumerable<VProgram> programs)
        {
            DateTime created;
            DateTime edited;
            DateTime expires;
            bool visible;

            Aggregate.Aggregate(programs, out created, out edited, out expires, out visible);
            base.Created = created;
            base.Expires = expires;
            base.Visible = visible;
        }

        /// <summary>
        /// Number of the given identifiers that this medium also carries (same kind and identifier).
        /// </summary>
        public int MatchScore(List<DiscIdentifier> ids)
        {
            int score = 0;
            if (ids == null) return score;
            foreach (DiscIdentifier id in ids)
            {
                if (DiscIDs.Exists(own => own.Matches(id))) score++;
            }
            return score;
        }

        public override string ToString()
        {
            return "\"" + Title + "\" (" + base.ToString() + ")";
        }

        #endregion

        #region IDeepCloneable<T> Members

        public new VMedium DeepClone()
        {
            VMedium clone = (VMedium)MemberwiseClone();
            clone._aggregate = Aggregate.DeepClone();
            clone._discIDs = new List<DiscIdentifier>();
            foreach (DiscIdentifier id in DiscIDs) clone._discIDs.Add(new DiscIdentifier(id.Identifier, id.Kind));
            clone._programs = new List<Guid>(Programs);
            return clone;
        }

        #endregion
    }
}
