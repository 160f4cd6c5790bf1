/*
 * Summarizes a series from its programs. VProgramAggregateInformation.Aggregate resets every
 * summary field and then folds each visible program into totals, minimum or maximum picks, a
 * running star average, distinct seasons, and the categories, genres, actors and directors that
 * the contributing programs share. VSeries owns one aggregate instance and calls it from
 * _Aggregate. It copies the created, expires and visible results into its base item, and it
 * exposes those three through read-only properties that hide the base setters. Both classes
 * support DeepClone: the aggregate rebuilds its four common lists, and the series clones its
 * aggregate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using EltaTo.Media.Generic;
using EltaTo.Media.Video.Bookmarks;
using Alvotor.Utilities.Cloning;
using Alvotor.Utilities.Extensions;



namespace EltaTo.Media.Video
{
    #region VProgramAggregateInformation
    
    [DataContract (Name = "Aggregate", Namespace = "http://www.alvotor.com/ams/2012")]
    public class VProgramAggregateInformation : IDeepCloneable<VProgramAggregateInformation>
    {
        /// <summary>
        /// Starts from a (0, 0, 0) date. Aggregate replaces it with the first program date it sees
        /// whenever the current value does not pass IsValid.
        /// </summary>
        private ReleaseDate _releaseDate = new ReleaseDate (0, 0, 0);
        private int _programCount = 0;
        private int _runningTime = 0;

        private AudienceRating _audienceRating = AudienceRating.NotRated;
        private AudienceRating _audienceRatingUser = AudienceRating.NotRated;
        private AspectRatio _videoAspectRatio = AspectRatio.Unknown;
        private bool _any3D = false;

        /// <summary>
        /// Holds distinct season numbers. They are doubles, so fractional seasons such as 1.5 are
        /// possible.
        /// </summary>
        private List<double> _seasons = new List<double> ();
        private int _episodeCount = 0;

        private int _starRatingPeak = 0;
        private double _starRatingAverage = 0;
        private int _starRatingCount = 0;

        /// <summary>
        /// DateTime.MinValue stands for "never played", both here and on each program.
        /// </summary>
        private DateTime _lastPlayedOn = DateTime.MinValue;

        /// <summary>
        /// Aggregate sets these to null during the loop to mean "not seeded yet". After the loop it
        /// always leaves them as lists, possibly empty.
        /// </summary>
        private List<string> _categoriesCommon = new List<string> ();
        private List<string> _genresCommon = new List<string> ();
        private List<Participant> _actorsCommon = new List<Participant> ();
        private List<Participant> _directorsCommon = new List<Participant> ();


        #region Properties
        [DataMember]
        public int ProgramCount
        {
            get { return _programCount; }
            private set { _programCount = value; }
        }

        [DataMember]
        public int RunningTime
        {
            get { return _runningTime; }
            private set { _runningTime = value; }
        }

        [DataMember]
        public ReleaseDate ReleaseDate
        {
            get { return _releaseDate; }
            private set { _releaseDate = value; }
        }
        [DataMember]
        public AudienceRating AudienceRating
        {
            get { return _audienceRating; }
            private set { _audienceRating = value; }
        }
        [DataMember]
        public AudienceRating AudienceRatingUser
        {
            get { return _audienceRatingUser; }
            private set { _audienceRatingUser = value; }
        }
        [DataMember]
        public AspectRatio VideoAspectRatio
        {
            get { return _videoAspectRatio; }
            private set { _videoAspectRatio = value; }
        }
        [DataMember]
        public bool Any3D
        {
            get { return _any3D; }
            private set { _any3D = value; }
        }

        [DataMember]
        public List<double> Seasons
        {
            get { return _seasons; }
            private set { _seasons = value; }
        }
        /// <summary>
        /// Formats the seasons as a sorted, comma-separated list with up to two decimals. Example:
        /// seasons 2.0, 1.0 and 1.5 give "1, 1.5, 2".
        /// </summary>
        public string SeasonsAsString
        {
            get
            {
                // Sorting changes the stored list itself, so reading this property also reorders
                // Seasons.
                _seasons.Sort ();
                StringBuilder sb = new StringBuilder ();
                int i = 0;
                foreach (double season in _seasons)
                {
                    // The value is cast to float before formatting, so only float precision
                    // reaches the "0.##" pattern.
                    float seas = (float)season;
                    i++;
                    sb.Append (String.Format ("{0:0.##}", seas));
                    if (i != _seasons.Count)
                    {
                        sb.Append (", ");
                    }
                }

                return sb.ToString ();
            }
        }
        [DataMember]
        public int EpisodeCount
        {
            get { return _episodeCount; }
            private set { _episodeCount = value; }
        }

        [DataMember]
        public int StarRatingPeak
        {
            get { return _starRatingPeak; }
            private set { _starRatingPeak = value; }
        }
        [DataMember]
        public double StarRatingAverage
        {
            get { return _starRatingAverage; }
            private set { _starRatingAverage = value; }
        }
        [DataMember]
        public int StarRatingCount
        {
            get { return _starRatingCount; }
            private set { _starRatingCount = value; }
        }

        [DataMember]
        public DateTime LastPlayedOn
        {
            get { return _lastPlayedOn; }
            set { _lastPlayedOn = value; }
        }

        [DataMember]
        public List<string> CategoriesCommon
        {
            get { return _categoriesCommon; }
            private set { _categoriesCommon = value; }
        }
        [DataMember]
        public List<string> GenresCommon
        {
            get { return _genresCommon; }
            private set { _genresCommon = value; }
        }
        [DataMember]
        public List<Participant> ActorsCommon
        {
            get { return _actorsCommon; }
            private set { _actorsCommon = value; }
        }
        [DataMember]
        public List<Participant> DirectorsCommon
        {
            get { return _directorsCommon; }
            private set { _directorsCommon = value; }
        }
        #endregion


        #region Methods

        /// <summary>
        /// The out values describe the visible programs: created is the latest Created, edited is
        /// the earliest Edited, expires is the earliest Expires that is set, and visible is true if
        /// any program is visible. Hidden programs change nothing. Bonus programs add only to
        /// ProgramCount. Every other summary field comes from visible, non-bonus programs.
        /// </summary>
        public void Aggregate (IEnumerable<VProgram> programs, out DateTime created, out DateTime edited, out DateTime expires, out bool visible)
        {
            created = DateTime.MinValue;
            edited = DateTime.MinValue;
            expires = DateTime.MinValue;
            visible = false;

            // With null input the out values keep their MinValue and false defaults, and every
            // summary field keeps its earlier value, because the reset below does not run.
            if (programs == null)
            {
                return;
            }

            RunningTime = 0;
            ReleaseDate = new ReleaseDate (0, 0, 0);
            AudienceRating = AudienceRating.NotRated;
            AudienceRatingUser = AudienceRating.NotRated;
            VideoAspectRatio = AspectRatio.Unknown;
            Seasons = new List<double> ();
            EpisodeCount = 0;
            ProgramCount = 0;

            // StarRatingPeak, LastPlayedOn and Any3D are reset here too, so each call recomputes
            // them from the given programs alone.
            StarRatingPeak = 0;
            LastPlayedOn = DateTime.MinValue;
            Any3D = false;
            StarRatingAverage = 0;
            StarRatingCount = 0;

            // Null marks "no program contributed yet". This lets the first contributing program
            // seed each list and later ones narrow it by intersection.
            CategoriesCommon = null;
            GenresCommon = null;
            ActorsCommon = null;
            DirectorsCommon = null;

            foreach (VProgram program in programs)
            {
                // Each date below is compared against DateTime.MinValue, which acts as "not found
                // yet".
                if (program.Visible)
                {
                    // Keeps the latest creation time. Example: Created values on the 1st and the
                    // 5th give the 5th.
                    if ((created == DateTime.MinValue) || (created.CompareTo (program.Created) < 0))
                    {
                        created = program.Created;
                    }

                    // Keeps the earliest edit time. CompareTo returns more than zero when the
                    // current value is later than the program's value.
                    if ((edited == DateTime.MinValue) || (edited.CompareTo (program.Edited) > 0))
                    {
                        edited = program.Edited;
                    }


                    // Programs without an expiry (MinValue) are skipped, so the earliest real
                    // expiry wins and MinValue remains only when none is set.
                    if (program.Expires != DateTime.MinValue)
                    {
                        if (expires == DateTime.MinValue)
                        {
                            expires = program.Expires;
                        }
                        else
                        {
                            if (expires.CompareTo (program.Expires) > 0)
                            {
                                expires = program.Expires;
                            }
                        }
                    }


                    visible = true;

                    // A bonus program adds one to ProgramCount and nothing else.
                    if (program.Bonus)
                    {
                        ProgramCount++;
                    }
                    else
                    {
                        RunningTime += program.RunningTime;


                        // Keeps the earliest release date, and copies it so that the aggregate
                        // does not share the program's instance.
                        if (program.ReleaseDate != null)
                        {
                            if (ReleaseDate.IsValid ())
                            {
                                if (program.ReleaseDate < ReleaseDate)
                                {
                                    ReleaseDate = new ReleaseDate (program.ReleaseDate);
                                }
                            }
                            else
                            {
                                ReleaseDate = new ReleaseDate (program.ReleaseDate);
                            }
                        }

                        // Keeps the lowest rated audience value in enum order, and ignores
                        // NotRated programs.
                        if (program.AudienceRating != AudienceRating.NotRated)
                        {
                            if (AudienceRating == AudienceRating.NotRated || program.AudienceRating < AudienceRating)
                            {
                                AudienceRating = program.AudienceRating;
                            }
                        }
                        // Unlike the rating above, the user rating keeps the highest value in enum
                        // order.
                        if (program.AudienceRatingUser != AudienceRating.NotRated)
                        {
                            if (AudienceRatingUser == AudienceRating.NotRated || program.AudienceRatingUser > AudienceRatingUser)
                            {
                                AudienceRatingUser = program.AudienceRatingUser;
                            }
                        }

                        // The first program's ratio is taken even when it is Unknown. After that,
                        // the lowest known ratio in enum order wins.
                        if (VideoAspectRatio == AspectRatio.Unknown)
                        {
                            VideoAspectRatio = program.VideoAspectRatio;
                        }
                        else if (program.VideoAspectRatio != AspectRatio.Unknown && program.VideoAspectRatio < VideoAspectRatio)
                        {
                            VideoAspectRatio = program.VideoAspectRatio;
                        }

                        if (program.ThreeD)
                        {
                            Any3D = true;
                        }

                        // Seasons above zero are added once each, using exact double equality, so
                        // 1 and 1.0 count as one season.
                        if (program.Season > 0.0)
                        {
                            if (Seasons.Contains (program.Season) == false)
                            {
                                Seasons.Add (program.Season);
                            }
                        }

                        // Inside this branch Bonus is already false, so EpisodeCount and
                        // ProgramCount both grow by one for each non-bonus program.
                        if (program.Bonus == false)
                        {
                            EpisodeCount++;
                        }

                        ProgramCount++;



                        // Only ratings from 1 to 5 count. Zero, negative and higher values are
                        // skipped.
                        if (program.StarRating > 0)
                        {
                            if (program.StarRating >= 1 && program.StarRating <= 5)
                            {
                                if (StarRatingPeak < program.StarRating)
                                {
                                    StarRatingPeak = program.StarRating;
                                }

                                if (StarRatingAverage == 0 || StarRatingCount == 0)
                                {
                                    StarRatingAverage = program.StarRating;
                                    StarRatingCount = 1;
                                }
                                else
                                {
                                    // Rebuilds the running total from the current average and
                                    // count. Example: average 4 over 1 rating, then a new 2, gives
                                    // a total of 4, a count of 2 and an average of (4 + 2) / 2 =
                                    // 3.
                                    double allRatings = StarRatingAverage * StarRatingCount;
                                    StarRatingCount++;
                                    StarRatingAverage = (allRatings + program.StarRating).SafeDivide (StarRatingCount, 0d);
                                }
                            }
                        }


                        // Keeps the most recent play time among programs that have been played.
                        if ((program.LastPlayedOn.Equals (DateTime.MinValue) == false))
                        {
                            if (LastPlayedOn.Equals (DateTime.MinValue) || (program.LastPlayedOn > LastPlayedOn))
                            {
                                LastPlayedOn = program.LastPlayedOn;
                            }
                        }


                        // A program with no categories leaves the common set unchanged. Example:
                        // {Drama, Crime}, then {Drama}, then none gives {Drama}. Intersect also
                        // removes duplicates.
                        if (program.Categories != null && program.Categories.Count > 0)
                        {
                            if (CategoriesCommon == null)
                            {
                                CategoriesCommon = new List<string> (program.Categories.Select (a => a.Name));
                            }
                            else
                            {
                                IEnumerable<string> currentCategories = new List<string> (program.Categories.Select (a => a.Name));
                                CategoriesCommon = new List<string> (CategoriesCommon.Intersect (currentCategories));
                            }
                        }
                        if (program.Genres != null && program.Genres.Count > 0)
                        {
                            if (GenresCommon == null)
                            {
                                GenresCommon = new List<string> (program.Genres.Select (a => a.Name));
                            }
                            else
                            {
                                IEnumerable<string> currentGenres = new List<string> (program.Genres.Select (a => a.Name));
                                GenresCommon = new List<string> (GenresCommon.Intersect (currentGenres));
                            }
                        }
                        if (program.Participants != null)
                        {
                            // Actors and directors are taken from the participant entries by their
                            // Kind. They are matched with Intersect under Participant's own
                            // equality, so an empty match empties the common list for good.
                            List<Participant> currentActors = new List<Participant> (program.Participants.Where (a => a.Kind == ParticipantKind.Actor).Select (a => a.Part));
                            if (currentActors.Count > 0)
                            {
                                if (ActorsCommon == null)
                                {
                                    ActorsCommon = currentActors;
                                }
                                else
                                {
                                    ActorsCommon = new List<Participant> (ActorsCommon.Intersect (currentActors));
                                }
                            }

                            List<Participant> currentDirectors = new List<Participant> (program.Participants.Where (a => a.Kind == ParticipantKind.Director).Select (a => a.Part));
                            if (currentDirectors.Count > 0)
                            {
                                if (DirectorsCommon == null)
                                {
                                    DirectorsCommon = currentDirectors;
                                }
                                else
                                {
                                    DirectorsCommon = new List<Participant> (DirectorsCommon.Intersect (currentDirectors));
                                }
                            }
                        }
                    }
                }
            }

            // Any list that no program seeded becomes empty, so ToString and DeepClone find
            // non-null lists after a completed call.
            if (CategoriesCommon == null)
            {
                CategoriesCommon = new List<string> ();
            }
            if (GenresCommon == null)
            {
                GenresCommon = new List<string> ();
            }
            if (ActorsCommon == null)
            {
                ActorsCommon = new List<Participant> ();
            }
            if (DirectorsCommon == null)
            {
                DirectorsCommon = new List<Participant> ();
            }
        }
        #endregion


        /// <summary>
        /// Each list is sorted for display and every entry is followed by ", ". Example: two genres
        /// give "Genre:Comedy, Drama,  ".
        /// </summary>
        public override string ToString ()
        {
            StringBuilder sb = new StringBuilder ();
            sb.Append ("Agg: ");
            sb.Append (ReleaseDate);
            sb.Append (", ");
            sb.Append (RunningTime);
            sb.Append (" min, ");
            sb.Append (AudienceRating);
            sb.Append (" (");
            sb.Append (AudienceRatingUser);
            sb.Append (") ");
            sb.Append (VideoAspectRatio);
            sb.Append ("  Ep:");
            sb.Append (EpisodeCount);
            sb.Append (" (");
            sb.Append (ProgramCount);
            sb.Append (") Se:");
            sb.Append (SeasonsAsString);
            sb.Append ("  Star:");
            sb.Append (StarRatingAverage);
            sb.Append ("/");
            sb.Append (StarRatingCount);
            sb.Append (" [");
            sb.Append (StarRatingPeak);
            sb.Append ("]  ");
            sb.Append ("Cat:");
            foreach (string category in CategoriesCommon.OrderBy (a => a))
            {
                sb.Append (category + ", ");
            }
            sb.Append (" ");
            sb.Append ("Genre:");
            foreach (string genre in GenresCommon.OrderBy (a => a))
            {
                sb.Append (genre + ", ");
            }
            sb.Append (" ");
            sb.Append ("Dir:");
            foreach (Participant director in DirectorsCommon.OrderBy (a => a))
            {
                sb.Append (director.Display + ", ");
            }
            sb.Append (" ");
            sb.Append ("Actor:");
            foreach (Participant actor in ActorsCommon.OrderBy (a => a))
            {
                sb.Append (actor.Display + ", ");
            }
            sb.Append (" ");

            return sb.ToString ();
        }


        #region IDeepCloneable<T> Members
        public VProgramAggregateInformation DeepClone ()
        {
            // MemberwiseClone copies the value fields and the references to Seasons and
            // ReleaseDate, so the clone shares those two instances with the original.
            VProgramAggregateInformation clone = (VProgramAggregateInformation)MemberwiseClone ();
            clone._categoriesCommon = new List<string> ();
            if (_categoriesCommon != null)
            {
                foreach (string category in _categoriesCommon)
                {
                    clone._categoriesCommon.Add (category);
                }
            }

            clone._genresCommon = new List<string> ();
            if (_genresCommon != null)
            {
                foreach (string genre in _genresCommon)
                {
                    clone._genresCommon.Add (genre);
                }
            }

            clone._actorsCommon = new List<Participant> ();
            if (_actorsCommon != null)
            {
                foreach (Participant actor in _actorsCommon)
                {
                    // Actors and directors are rebuilt from Name alone, so the copies carry only
                    // what that constructor sets.
                    clone._actorsCommon.Add (new Participant (actor.Name));
                }
            }

            clone._directorsCommon = new List<Participant> ();
            if (_directorsCommon != null)
            {
                foreach (Participant director in _directorsCommon)
                {
                    clone._directorsCommon.Add (new Participant (director.Name));
                }
            }

            return clone;
        }
        #endregion
    }
    #endregion



    #region VSeries
    /// <summary>
    /// A series entry with art, editable titles and descriptions, and a summary of its programs.
    /// Its creation, expiry and visibility come from _Aggregate and are not set directly.
    /// </summary>
    [DataContract (Name = "VSeries", Namespace = "http://www.alvotor.com/ams/2012")]
    public class VSeries : MediaItemWithArt, IDeepCloneable<VSeries>
    {
        private bool _allowRefresh = true;
        private bool _allowDelete = true;
        private long _vdbID = 0;
        private string _title = "";
        private string _titleDisplay = "";
        private string _description = "";
        private string _descriptionSource = "";

        /// <summary>
        /// The aggregate is serialized through its private field, because the public Aggregate
        /// property has no setter.
        /// </summary>
        [DataMember]
        private VProgramAggregateInformation _aggregate = new VProgramAggregateInformation ();
        #region Properties

        /// <summary>
        /// These read-only members hide the base setters from callers who use the VSeries type.
        /// Only _Aggregate writes them, through base.
        /// </summary>
        public new DateTime Created
        {
            get { return base.Created; }
        }
        public new DateTime Expires
        {
            get { return base.Expires; }
        }
        public new Boolean Visible
        {
            get { return base.Visible; }
        }
        [DataMember]
        public Boolean AllowRefresh
        {
            get { return _allowRefresh; }
            set { _allowRefresh = value; }
        }
        [DataMember]
        public Boolean AllowDelete
        {
            get { return _allowDelete; }
            set { _allowDelete = value; }
        }
        [DataMember]
        public long VDBID
        {
            get { return _vdbID; }
            // Negative IDs are stored as 0, so VDBID is never below zero.
            set
            {
                if (value < 0) _vdbID = 0;
                else _vdbID = value;
            }
        }
        [DataMember]
        public string Title
        {
            get { return _title; }
            set
            {
                if (value == null) _title = "";
                else _title = value.Trim ();
            }
        }
        [DataMember]
        public string TitleDisplay
        {
            // An empty display title falls back to Title. Because the setter turns null into "",
            // setting TitleDisplay to null restores the fallback.
            get
            {
                if (_titleDisplay == "")
                {
                    return _title;
                }
                else
                {
                    return _titleDisplay;
                }
            }
            set
            {
                if (value == null) _titleDisplay = "";
                else _titleDisplay = value.Trim ();
            }
        }
        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == null) _description = "";
                else
                {
                    _description = value.Trim ();
                }
            }
        }
        [DataMember]
        public string DescriptionSource
        {
            get { return _descriptionSource; }
            set
            {
                if (value == null) _descriptionSource = "";
                else
                {
                    //description source is generaly single-lined
                    _descriptionSource = value.Trim ();
                }
            }
        }

        public VProgramAggregateInformation Aggregate { get { return _aggregate; } }

        /// <summary>
        /// Recomputes the aggregate from the given programs. The edited result is not stored
        /// anywhere on the series.
        /// </summary>
        public void _Aggregate (IEnumerable<VProgram> programs)
        {
            DateTime created;
            DateTime edited;
            DateTime expires;
            bool visible;

            _aggregate.Aggregate (programs, out created, out edited, out expires, out visible);
            // With null programs these get MinValue, MinValue and false, even though the aggregate
            // fields keep their earlier values.
            base.Created = created;
            base.Expires = expires;
            base.Visible = visible;
        }
        #endregion


        #region Constructor
        /// <summary>
        /// Both arguments go through the trimming setters. The default "" display title means
        /// TitleDisplay returns Title.
        /// </summary>
        public VSeries (string title = "", string titleDisplay = "")
        {
            Title = title;
            TitleDisplay = titleDisplay;
        }
        #endregion

        public override string ToString ()
        {
            return "\"" + Title + "\" (" + base.ToString () + ")";
        }

        #region IDeepCloneable<T> Members
        /// <summary>
        /// The aggregate is cloned deeply, and every other field is copied by MemberwiseClone.
        /// </summary>
        public VSeries DeepClone ()
        {
            VSeries clone = (VSeries)MemberwiseClone ();
            clone._aggregate = _aggregate.DeepClone ();
            return clone;
        }
        #endregion
    }
    #endregion
}
