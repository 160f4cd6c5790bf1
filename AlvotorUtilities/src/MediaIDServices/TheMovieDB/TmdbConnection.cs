using System;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB {
	/// <summary>
	/// Where TheMovieDB's web API is and the key to use it. Runs and tests set BaseUrl to a local
	/// address.
	/// </summary>
	public class TmdbConnection {
		public const string DEFAULT_BASEURL = "http://api.themoviedb.org/3";

		private string _baseUrl = DEFAULT_BASEURL;
		private string _apiKey = "";

		public string BaseUrl {
			get { return _baseUrl; }
			set { _baseUrl = String.IsNullOrEmpty(value) ? DEFAULT_BASEURL : value.TrimEnd('/'); }
		}

		public string ApiKey {
			get { return _apiKey; }
			set { _apiKey = value ?? ""; }
		}

		public TmdbConnection() {
		}

		public TmdbConnection(string baseUrl, string apiKey) {
			BaseUrl = baseUrl;
			ApiKey = apiKey;
		}
	}
}
