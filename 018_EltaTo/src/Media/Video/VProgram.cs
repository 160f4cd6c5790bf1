/*
 * Holds the serialized metadata of one video program, and its setters normalize input as it
 * arrives: null strings become empty, most strings are trimmed, negative numbers become zero, and
 * the star rating is held to 0–5. Categories, genres and participants are ranked lists, each
 * changed through Add, Replace and Remove methods that lock the list object and finish with a
 * Rectify call, which sorts the list and renumbers ranks from 1. DeepClone rebuilds these lists
 * and the bookmark set so that a copy can be edited on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Alvotor.Utilities.Cloning;
using EltaTo.Media.Generic;
using EltaTo.Media.Extensions;
using EltaTo.Media.Video.Bookmarks;
using EltaTo.Storage;

namespace EltaTo.Media.Video
{
	/// <summary>
	/// Only members marked DataMember take part in the data contract, so the AsString helpers and
	/// WillExpireIn are derived from stored values rather than stored themselves.
	/// </summary>
	[DataContract(Name = "VProgram", Namespace = "http://www.alvotor.com/ams/2012")]
	public class VProgram : MediaItemWithArt, IDeepCloneable<VProgram>
	{
		[DataMember]
		public bool AllowRefresh
		{
			get { return _allowRefresh; }
			set { this._allowRefresh = value; }
		} private bool _allowRefresh = true;

		[DataMember]
		public bool AllowDelete
		{
			get { return _allowDelete; }
			set { this._allowDelete = value; }
		} private bool _allowDelete = true;

		/// <summary>
		/// Expires of DateTime.MinValue means the program has no expiry, so the answer is always
		/// false.
		/// </summary>
		public bool WillExpireIn(TimeSpan? timeSpan)
		{
			if (Expires == DateTime.MinValue)
				return false;
			// Only the date part of Expires counts. With no span, the program expires at the end
			// of that day, so it reports true only after midnight following it. With a span, it
			// reports true when the start of the expiry day falls before now plus the span. For
			// example, if the program expires two days from today and the span is three days, the
			// expiry day starts before the three days are up, so the result is true.
			DateTime expiresApproxTime =
				timeSpan.HasValue ? Expires.Date : Expires.Date.AddDays(1);
			DateTime willExpireBefore =
				timeSpan.HasValue ? DateTime.Now.Add((TimeSpan)timeSpan) : DateTime.Now;
			if (expiresApproxTime < willExpireBefore)
				return true;
			return false;
		}

		[DataMember]
		public long VDBID
		{
			get { return _vdbID; }
			set
			{
				// Negative ids are stored as 0 instead of throwing.
				if (value < 0)
				{
					this._vdbID = 0;
				}
				else
				{
					this._vdbID = value;
				}
			}
		} private long _vdbID;

		[DataMember]
		public string TitleSort
		{
			get { return _titleSort; }
			set
			{
				if (value == null)
				{
					this._titleSort = "";
				}
				else
				{
					this._titleSort = value.Trim();
				}
			}
		} private string _titleSort = "";

		[DataMember]
		public string TitleDisplay
		{
			// An empty display title falls back to TitleSort, so callers always get a title if
			// either one is set.
			get { return (_titleDisplay == "") ? _titleSort : _titleDisplay; }
			set
			{
				if (value == null)
				{
					this._titleDisplay = "";
				}
				else
				{
					this._titleDisplay = value.Trim();
				}
			}
		} private string _titleDisplay = "";

		[DataMember]
		public string TitleCutName
		{
			get { return _titleCutName; }
			set
			{
				if (value == null)
				{
					this._titleCutName = "";
				}
				else
				{
					this._titleCutName = value.Trim();
				}
			}
		} private string _titleCutName = "";

		[DataMember]
		public AspectRatio DiscAspectRatio
		{
			get { return _discAspectRatio; }
			set { this._discAspectRatio = value; }
		} private AspectRatio _discAspectRatio;

		[DataMember]
		public AspectRatio VideoAspectRatio
		{
			get { return _videoAspectRatio; }
			set { this._videoAspectRatio = value; }
		} private AspectRatio _videoAspectRatio;

		[DataMember]
		public AudienceRating AudienceRating
		{
			get { return _audienceRating; }
			set { this._audienceRating = value; }
		} private AudienceRating _audienceRating;

		[DataMember]
		public AudienceRating AudienceRatingUser
		{
			get { return _audienceRatingUser; }
			set { this._audienceRatingUser = value; }
		} private AudienceRating _audienceRatingUser;

		[DataMember]
		public ReleaseDate ReleaseDate
		{
			get { return _releaseDate; }
			set
			{
				if (value == null)
				{
					// A null release date is replaced by a 0/0/0 ReleaseDate, so the getter never
					// returns null.
					this._releaseDate = new ReleaseDate(0, 0, 0);
				}
				else
				{
					this._releaseDate = value;
				}
			}
		} private ReleaseDate _releaseDate = new ReleaseDate(0, 0, 0);

		[DataMember]
		public int RunningTime
		{
			get { return _runningTime; }
			set
			{
				if (value < 0)
				{
					this._runningTime = 0;
				}
				else
				{
					this._runningTime = value;
				}
			}
		} private int _runningTime;

		[DataMember]
		public double Season
		{
			get { return _season; }
			set
			{
				// Negative seasons are clamped to 0, and 0 is what SeasonAsString shows as
				// "Movie".
				if (value < 0.0)
				{
					this._season = 0.0;
				}
				else
				{
					this._season = value;
				}
			}
		} private double _season;

		public string SeasonAsString
		{
			get
			{
				if (Season == 0.0)
				{
					return "Movie";
				}
				// A season of 1.5 formats as "1.50", using the current culture's decimal
				// separator.
				return String.Format("{0:0.00}", Season);
			}
		}

		[DataMember]
		public double Episode
		{
			get { return _episode; }
			set
			{
				if (value < 0.0)
				{
					this._episode = 0.0;
				}
				else
				{
					this._episode = value;
				}
			}
		} private double _episode;

		public string EpisodeAsString
		{
			// Unlike SeasonAsString, 0 has no special text here and formats as "0.00".
			get { return String.Format("{0:0.00}", Episode); }
		}

		[DataMember]
		public int StarRating
		{
			get { return _starRating; }
			set
			{
				// Out-of-range values are clamped, not rejected: -2 is stored as 0 and 7 is stored
				// as 5.
				if (value < 0)
				{
					this._starRating = 0;
				}
				else
				{
					if (value > 5)
					{
						this._starRating = 5;
					}
					else
					{
						this._starRating = value;
					}
				}
			}
		} private int _starRating;

		public string StarRatingAsString
		{
			get
			{
				// 0 is shown as "None", because the setter turns any value below 1 into 0.
				if (StarRating == 0)
				{
					return "None";
				}
				return String.Format("{0:0}", StarRating);
			}
		}

		[DataMember]
		public DateTime LastPlayedOn
		{
			get { return _lastPlayedOn; }
			set { this._lastPlayedOn = value; }
		} private DateTime _lastPlayedOn = DateTime.MinValue;

		[DataMember]
		public string Studio
		{
			get { return _studio; }
			set
			{
				if (value == null)
				{
					this._studio = "";
				}
				else
				{
					this._studio = value.Trim();
				}
			}
		} private string _studio = "";

		[DataMember]
		public string Plot
		{
			get { return _plot; }
			set { this._plot = value == null ? "" : value.Trim(); }
		} private string _plot = "";

		[DataMember]
		public string PlotSummary
		{
			get { return _plotSummary; }
			set
			{
				if (value == null)
				{
					this._plotSummary = "";
				}
				else
				{
					this._plotSummary = value.Trim();
				}
			}
		} private string _plotSummary = "";

		[DataMember]
		public string PlotSummarySource
		{
			get { return _plotSummarySource; }
			set
			{
				if (value == null)
				{
					this._plotSummarySource = "";
				}
				else
				{
					this._plotSummarySource = value.Trim();
				}
			}
		} private string _plotSummarySource = "";

		[DataMember]
		public string Review
		{
			get { return _review; }
			set { this._review = value == null ? "" : value.Trim(); }
		} private string _review = "";

		[DataMember]
		public bool Bonus
		{
			get { return _bonus; }
			set { this._bonus = value; }
		} private bool _bonus;

		[DataMember]
		public bool ThreeD
		{
			get { return _threeD; }
			set { this._threeD = value; }
		} private bool _threeD;

		[DataMember]
		public ZoomMode ZoomMode
		{
			get { return _zoomMode; }
			set { this._zoomMode = value; }
		} private ZoomMode _zoomMode = ZoomMode.BestFit;

		[DataMember]
		public int ZoomLevel
		{
			get { return _zoomLevel; }
			set { this._zoomLevel = value; }
		} private int _zoomLevel = 100;

		[DataMember]
		public string MimeType
		{
			get { return _mimeType; }
			set
			{
				if (value == null)
				{
					this._mimeType = "";
				}
				else
				{
					this._mimeType = value;
				}
			}
		} private string _mimeType = "";

		[DataMember]
		public bool Is4K
		{
			get { return _is4K; }
			set { this._is4K = value; }
		} private bool _is4K;

		[DataMember]
		public MediaLocation Location
		{
			get { return _location; }
			set { this._location = value; }
		} private MediaLocation _location;

		[DataMember]
		public VBookmarkSet Bookmarks
		{
			get { return _bookmarks; }
			private set
			{
				if (this._bookmarks == null)
				{
					this._bookmarks = new VBookmarkSet();
				}
				this._bookmarks = value;
			}
		} private VBookmarkSet _bookmarks = new VBookmarkSet();

		#region Categories
		[DataMember]
		public List<CategoryInSomething> Categories
		{
			get { return _categories; }
			private set { this._categories = value; }
		}
		private List<CategoryInSomething> _categories = new List<CategoryInSomething>();

		/// <summary>
		/// A null or empty name is ignored, and so is a name already in the list, compared without
		/// regard to case. An index of 0 or less appends the category. A positive index is a
		/// 1-based rank at which to insert it.
		/// </summary>
		public void CategoryAdd(string name, int index = 0)
		{
			if (string.IsNullOrEmpty(name))
				return;
			lock (_categories)
			{
				foreach (CategoryInSomething cis in _categories)
				{
					if (cis.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
						return;
				}
				// Ranks are renumbered to 1..n in list order first, so that shifting by position
				// below also shifts the matching ranks.
				CategoriesRectify();
				if (index <= 0)
				{
					_categories.Add(new CategoryInSomething(_categories.Count + 1, name));
				}
				else
				{
					// For example, with ranks 1, 2, 3 and index 2, the items at positions 1 and 2
					// become ranks 3 and 4, and the new item takes rank 2. The final Rectify then
					// sorts it into second place. An index beyond the end shifts nothing, and
					// renumbering moves the new item to last.
					for (int i = index - 1; i < _categories.Count; i++)
					{
						_categories[i].Rank++;
					}
					_categories.Add(new CategoryInSomething(index, name));
				}
			}
			CategoriesRectify();
		}
		public void CategoryReplace(string oldName, string newName)
		{
			lock (_categories)
			{
				// Each entry that matches, ignoring case, is renamed in place. The list is then
				// rectified, because a magic name may change its rank.
				for (int i = _categories.Count - 1; i >= 0; i--)
				{
					if (_categories[i].Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
					{
						_categories[i].Name = newName;
					}
				}
			}
			CategoriesRectify();
		}
		public void CategoryRemove(string category)
		{
			lock (_categories)
			{
				// The loop walks backwards so that RemoveAt does not shift entries that have not
				// been checked yet. Rectify then closes the gap in ranks.
				for (int i = _categories.Count - 1; i >= 0; i--)
				{
					if (_categories[i].Name.Equals(category, StringComparison.OrdinalIgnoreCase))
					{
						_categories.RemoveAt(i);
					}
				}
			}
			CategoriesRectify();
		}
		public void CategoriesRectify()
		{
			lock (_categories)
			{
				// Names that MagicCategoryHelper recognizes get their rank from the helper before
				// sorting, so any ordering based on Rank places them by that value. The loop after
				// the sort then overwrites every rank with 1..n.
				foreach (CategoryInSomething cis in _categories)
				{
					if (MagicCategoryHelper.IsMagic(cis.Name))
					{
						cis.Rank = MagicCategoryHelper.Rank(MagicCategoryHelper.Parse(cis.Name));
					}
				}
				_categories.Sort();
				int rank = 1;
				foreach (CategoryInSomething cis in _categories)
				{
					cis.Rank = rank++;
				}
			}
		}
		#endregion

		#region Genres
		[DataMember]
		public List<GenreInSomething> Genres
		{
			get { return _genres; }
			private set { this._genres = value; }
		}
		private List<GenreInSomething> _genres = new List<GenreInSomething>();

		/// <summary>
		/// Works like CategoryAdd: empty and duplicate names are ignored, and index is a 1-based
		/// insert rank, with 0 or less meaning append.
		/// </summary>
		public void GenreAdd(string name, int index = 0)
		{
			if (string.IsNullOrEmpty(name))
				return;
			lock (_genres)
			{
				foreach (GenreInSomething gis in _genres)
				{
					if (gis.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
						return;
				}
				GenresRectify();
				if (index <= 0)
				{
					_genres.Add(new GenreInSomething(_genres.Count + 1, name));
				}
				else
				{
					for (int i = index - 1; i < _genres.Count; i++)
					{
						_genres[i].Rank++;
					}
					_genres.Add(new GenreInSomething(index, name));
				}
			}
			GenresRectify();
		}
		public void GenreReplace(string oldName, string newName)
		{
			lock (_genres)
			{
				for (int i = _genres.Count - 1; i >= 0; i--)
				{
					if (_genres[i].Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
					{
						_genres[i].Name = newName;
					}
				}
			}
			GenresRectify();
		}
		public void GenreRemove(string genre)
		{
			lock (_genres)
			{
				for (int i = _genres.Count - 1; i >= 0; i--)
				{
					if (_genres[i].Name.Equals(genre, StringComparison.OrdinalIgnoreCase))
					{
						_genres.RemoveAt(i);
					}
				}
			}
			GenresRectify();
		}
		/// <summary>
		/// Unlike CategoriesRectify, this has no magic-name step: it sorts and then numbers ranks
		/// from 1 in the resulting order.
		/// </summary>
		public void GenresRectify()
		{
			lock (_genres)
			{
				_genres.Sort();
				int rank = 1;
				foreach (GenreInSomething gis in _genres)
				{
					gis.Rank = rank++;
				}
			}
		}
		#endregion

		#region Participants
		[DataMember]
		public List<ParticipantInSomething> Participants
		{
			get { return _participants; }
			private set { this._participants = value; }
		} List<ParticipantInSomething> _participants = new List<ParticipantInSomething>();

		/// <summary>
		/// A duplicate is found by name alone, so adding the same name with a different kind does
		/// nothing.
		/// </summary>
		public void ParticipantAdd(string name, ParticipantKind kind, int index = 0)
		{
			if (string.IsNullOrEmpty(name))
				return;
			lock (_participants)
			{
				foreach (ParticipantInSomething pis in _participants)
				{
					if (pis.Part.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
						return;
				}
				ParticipantsRectify();
				if (index <= 0)
				{
					_participants.Add(new ParticipantInSomething(_participants.Count + 1, kind, name));
				}
				else
				{
					for (int i = index - 1; i < _participants.Count; i++)
					{
						_participants[i].Rank++;
					}
					_participants.Add(new ParticipantInSomething(index, kind, name));
				}
			}
			ParticipantsRectify();
		}
		/// <summary>
		/// Only part.Name is used. A new entry is built from that name and kind, and the given
		/// Participant object is not stored.
		/// </summary>
		public void ParticipantAdd(Participant part, ParticipantKind kind, int index = 0)
		{
			if (part == null)
				return;
			lock (_participants)
			{
				foreach (ParticipantInSomething pis in _participants)
				{
					if (pis.Part.Name.Equals(part.Name, StringComparison.OrdinalIgnoreCase))
						return;
				}
				ParticipantsRectify();
				if (index <= 0)
				{
					_participants.Add(new ParticipantInSomething(_participants.Count + 1, kind, part.Name));
				}
				else
				{
					for (int i = index - 1; i < _participants.Count; i++)
					{
						_participants[i].Rank++;
					}
					_participants.Add(new ParticipantInSomething(index, kind, part.Name));
				}
			}
			ParticipantsRectify();
		}
		public void ParticipantReplace(string oldName, string newName)
		{
			lock (_participants)
			{
				for (int i = _participants.Count - 1; i >= 0; i--)
				{
					// This renames the Part object held by each matching entry.
					if (_participants[i].Part.Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
					{
						_participants[i].Part.Name = newName;
					}
				}
			}
			ParticipantsRectify();
		}
		public void ParticipantRemove(string name)
		{
			lock (_participants)
			{
				for (int i = _participants.Count - 1; i >= 0; i--)
				{
					if (_participants[i].Part.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						_participants.RemoveAt(i);
					}
				}
			}
			ParticipantsRectify();
		}
		public void ParticipantsRectify()
		{
			lock (_participants)
			{
				// The first sort groups the entries. Ranks are then numbered from 1 separately
				// within each kind returned by ToList(pk), and the second sort reorders the list
				// by the new ranks.
				_participants.Sort();
				foreach (ParticipantKind pk in Enum.GetValues(typeof(ParticipantKind)))
				{
					int rank = 1;
					foreach (ParticipantInSomething pis in _participants.ToList(pk))
					{
						pis.Rank = rank++;
					}
				}
				_participants.Sort();
			}
		}
		#endregion

		[DataMember]
		public Guid Series
		{
			get { return _series; }
			set { this._series = value; }
		} private Guid _series = Guid.Empty;

		public VProgram() : base()
		{
		}

		/// <summary>
		/// MemberwiseClone copies field references, so the three ranked lists are rebuilt with new
		/// item objects, and the bookmark set with a new list. Editing them on the copy does not
		/// affect this instance. A null list becomes an empty one on the copy.
		/// </summary>
		public VProgram DeepClone()
		{
			// MemberwiseClone copies value fields and strings as they are. The statements below
			// replace the four reference fields that hold mutable lists.
			VProgram v = (VProgram)this.MemberwiseClone();
			v._categories = new List<CategoryInSomething>();
			if (_categories != null)
			{
				foreach (CategoryInSomething cis in _categories)
				{
					v._categories.Add(new CategoryInSomething(cis.Rank, cis.Name));
				}
				// The copy is rectified, so its ranks are renumbered 1..n even if the source's
				// ranks had gaps.
				v.CategoriesRectify();
			}
			v._genres = new List<GenreInSomething>();
			if (_genres != null)
			{
				foreach (GenreInSomething gis in _genres)
				{
					v._genres.Add(new GenreInSomething(gis.Rank, gis.Name));
				}
				v.GenresRectify();
			}
			v._participants = new List<ParticipantInSomething>();
			if (_participants != null)
			{
				foreach (ParticipantInSomething pis in _participants)
				{
					// Each copied participant is rebuilt from rank, kind and name only, so nothing
					// else on the source's Part is carried over.
					v._participants.Add(new ParticipantInSomething(pis.Rank, pis.Kind, pis.Part.Name));
				}
				v.ParticipantsRectify();
			}
			v._bookmarks = new VBookmarkSet();
			if (_bookmarks != null)
			{
				v._bookmarks.Start = _bookmarks.Start;
				v._bookmarks.List.AddRange(_bookmarks.List);
			}
			return v;
		}

		public override string ToString()
		{
			// Yields the sort title in quotes, followed by the base description in parentheses.
			return "\"" + TitleSort + "\" (" + base.ToString() + ")";
		}
	}
}
