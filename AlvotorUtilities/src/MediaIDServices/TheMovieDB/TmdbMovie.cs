using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB {
	/// <summary>
	/// A film as TheMovieDB describes it (JSON of search results and of movie details).
	/// </summary>
	[DataContract]
	public class TmdbMovie {
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "title")]
		public string Name { get; set; }

		[DataMember(Name = "overview")]
		public string Overview { get; set; }

		[DataMember(Name = "certification")]
		public string MPAARating { get; set; }

		/// <summary>
		/// Release date as the service gives it (yyyy-MM-dd).
		/// </summary>
		[DataMember(Name = "release_date")]
		public string Released { get; set; }

		/// <summary>
		/// Running time in minutes.
		/// </summary>
		[DataMember(Name = "runtime")]
		public int RunningTime { get; set; }

		[DataMember(Name = "studios")]
		public List<TmdbNamedItem> Studios { get; set; }

		[DataMember(Name = "genres")]
		public List<TmdbNamedItem> Genres { get; set; }

		[DataMember(Name = "directors")]
		public List<TmdbPerson> Directors { get; set; }

		[DataMember(Name = "cast")]
		public List<TmdbPerson> Actors { get; set; }

		[DataMember(Name = "posters")]
		public List<TmdbImage> Posters { get; set; }

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context) {
			if (Studios == null) Studios = new List<TmdbNamedItem>();
			if (Genres == null) Genres = new List<TmdbNamedItem>();
			if (Directors == null) Directors = new List<TmdbPerson>();
			if (Actors == null) Actors = new List<TmdbPerson>();
			if (Posters == null) Posters = new List<TmdbImage>();
		}
	}

	[DataContract]
	public class TmdbPerson {
		[DataMember(Name = "name")]
		public string Name { get; set; }
	}

	/// <summary>
	/// A studio or genre.
	/// </summary>
	[DataContract]
	public class TmdbNamedItem {
		[DataMember(Name = "name")]
		public string Name { get; set; }
	}

	[DataContract]
	public class TmdbImage {
		[DataMember(Name = "url")]
		public string Url { get; set; }

		[DataMember(Name = "width")]
		public int Width { get; set; }

		[DataMember(Name = "height")]
		public int Height { get; set; }

		public long PixelCount {
			get { return (long)Width * Height; }
		}
	}

	[DataContract]
	internal class TmdbSearchResult {
		[DataMember(Name = "results")]
		public List<TmdbMovie> Results { get; set; }
	}
}
