using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB {
	/// <summary>
	/// Calls TheMovieDB's web API: GET {BaseUrl}/search/movie?query=..., GET {BaseUrl}/movie/{id}
	/// (both with api_key), and downloads poster images.
	/// </summary>
	public class TmdbAPI {
		private readonly TmdbConnection _connection;

		public TmdbAPI(TmdbConnection connection) {
			if (connection == null)
				throw new ArgumentNullException("connection");
			_connection = connection;
		}

		/// <summary>
		/// Films whose title matches; only Id and Name are filled (GetInfo gives the rest).
		/// </summary>
		public List<TmdbMovie> Search(string title) {
			if (String.IsNullOrEmpty(title))
				throw new ArgumentNullException("title");
			TmdbSearchResult result = Get<TmdbSearchResult>("/search/movie", "query=" + Uri.EscapeDataString(title));
			if (result == null || result.Results == null)
				return new List<TmdbMovie>();
			return result.Results;
		}

		public TmdbMovie GetInfo(int id) {
			return Get<TmdbMovie>("/movie/" + id, null);
		}

		/// <summary>
		/// Downloads an image into a seekable stream positioned at its start.
		/// </summary>
		public Stream GetJpeg(string url) {
			if (String.IsNullOrEmpty(url))
				throw new ArgumentNullException("url");
			using (WebClient client = new WebClient()) {
				return new MemoryStream(client.DownloadData(url));
			}
		}

		private T Get<T>(string path, string query) where T : class {
			string url = _connection.BaseUrl + path + "?api_key=" + Uri.EscapeDataString(_connection.ApiKey) +
				(String.IsNullOrEmpty(query) ? "" : "&" + query);
			using (WebClient client = new WebClient()) {
				byte[] data = client.DownloadData(url);
				DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
				using (MemoryStream stream = new MemoryStream(data)) {
					return serializer.ReadObject(stream) as T;
				}
			}
		}
	}
}
