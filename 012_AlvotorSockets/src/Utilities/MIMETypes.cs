/*
 * Maps between MIME types and file extensions using two hand-built dictionaries that the static
 * constructor fills once. The tables are not exact inverses: several extensions share one MIME
 * type, and two MIME types share one extension. Lookups lowercase their input, because all the
 * keys are lowercase and the dictionaries compare case-sensitively. Null input and unknown input
 * return different sentinel strings, and these differ between the two directions.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Sockets.Utilities
{
	public static class MIMETypes
    {
        #region Members

        /// <summary>
        /// MIME type to its one preferred extension.
        /// </summary>
        static IDictionary<string, string> _mimeToExt;
        /// <summary>
        /// Extension, without a dot, to its MIME type.
        /// </summary>
        static IDictionary<string, string> _extToMime;

        #endregion

        #region Constructor/Destructor

        static MIMETypes()
        {
			_mimeToExt = new Dictionary<string, string>();
			_extToMime = new Dictionary<string, string>();

			_mimeToExt.Add("text/xml", "xml");
			_mimeToExt.Add("text/html", "htm");
			_mimeToExt.Add("text/plain", "txt");

			_mimeToExt.Add("image/gif", "gif");
			_mimeToExt.Add("image/jpeg", "jpg");
			_mimeToExt.Add("image/png", "png");
			_mimeToExt.Add("image/bmp", "bmp");
			_mimeToExt.Add("image/x-folder", "ifolder");

			_mimeToExt.Add("audio/wav", "wav");
			_mimeToExt.Add("audio/mp3", "mp3");
			// Both audio/mp3 and audio/mpeg map to mp3, but the reverse table maps mp3 only back
			// to audio/mp3.
			_mimeToExt.Add("audio/mpeg", "mp3");
			_mimeToExt.Add("audio/mpegurl", "m3u");
			_mimeToExt.Add("audio/x-flac", "flac");
			_mimeToExt.Add("audio/x-ms-wma", "wma");
			_mimeToExt.Add("audio/x-aac", "aac");
			_mimeToExt.Add("audio/x-folder", "afolder");

			_mimeToExt.Add("video/x-fusion-videocontainer", "dvd");
			_mimeToExt.Add("video/x-iso", "iso");
			_mimeToExt.Add("video/x-udf", "udf");
			_mimeToExt.Add("video/mp4", "mp4");
			_mimeToExt.Add("video/x-matroska", "mkv");
			_mimeToExt.Add("video/x-ms-asf", "asf");
			_mimeToExt.Add("video/x-msvideo", "avi");
			_mimeToExt.Add("video/quicktime", "mov");
			_mimeToExt.Add("video/quicktimeavc", "hdmov");
			_mimeToExt.Add("video/mpeg", "mpg");
			_mimeToExt.Add("video/divx", "divx");
			_mimeToExt.Add("video/x-ms-wmv", "wmv");
			_mimeToExt.Add("video/x-folder", "vfolder");

			_mimeToExt.Add("application/pdf", "pdf");

			_extToMime.Add("xml", "text/xml");
			_extToMime.Add("htm", "text/html");
			// Aliases such as html, jpeg and mpeg exist only in this direction, so they resolve to
			// a MIME type but are never produced by FileExt.
			_extToMime.Add("html", "text/html");
			_extToMime.Add("txt", "text/plain");

			_extToMime.Add("gif", "image/gif");
			_extToMime.Add("jpg", "image/jpeg");
			_extToMime.Add("jpeg", "image/jpeg");
			_extToMime.Add("png", "image/png");
			_extToMime.Add("bmp", "image/bmp");
			_extToMime.Add("ifolder", "image/x-folder");

			_extToMime.Add("wav", "audio/wav");
			_extToMime.Add("mp3", "audio/mp3");
			_extToMime.Add("m3u", "audio/mpegurl");
			_extToMime.Add("flac", "audio/x-flac");
			_extToMime.Add("wma", "audio/x-ms-wma");
			_extToMime.Add("aac", "audio/x-aac");
			_extToMime.Add("afolder", "audio/x-folder");

			_extToMime.Add("dvd", "video/x-fusion-videocontainer");
			_extToMime.Add("iso", "video/x-iso");
			_extToMime.Add("udf", "video/x-udf");
			_extToMime.Add("mp4", "video/mp4");
			_extToMime.Add("mkv", "video/x-matroska");
			_extToMime.Add("asf", "video/x-ms-asf");
			_extToMime.Add("avi", "video/x-msvideo");
			_extToMime.Add("mov", "video/quicktime");
			_extToMime.Add("hdmov", "video/quicktimeavc");
			_extToMime.Add("mpg", "video/mpeg");
			_extToMime.Add("mpeg", "video/mpeg");
			_extToMime.Add("divx", "video/divx");
			_extToMime.Add("wmv", "video/x-ms-wmv");
			_extToMime.Add("vfolder", "video/x-folder");

			_extToMime.Add("pdf", "application/pdf");
        }

        #endregion

        public static string FileExt(string mimeType)
        {
            var ext = "";

            if (mimeType != null)
            {
                mimeType = mimeType.ToLower();

                _mimeToExt.TryGetValue(mimeType, out ext);
                // TryGetValue sets ext to null on a miss, so an unrecognised type gives "unknown",
                // while a null type gives "missing".
                if (ext == null)
                    ext = "unknown";
            }
            else
                ext = "missing";

            return ext;
        }

        /// <summary>
        /// The sentinels get a dot too, for example ".unknown" or ".missing".
        /// </summary>
        public static string FileExtWithDot(string mimeType)
        {
            return "." + FileExt(mimeType);
        }

        public static string MIMEType(string fileExtension)
        {
            var mimeType = "";

            if (fileExtension != null)
            {
                fileExtension = fileExtension.ToLower();

                // Strip ALL lead dots.
                while (fileExtension.Length > 0 && fileExtension[0] == '.')
                    fileExtension = fileExtension.SafeSubstring(1, "");

                // For example "..MP4" is lowercased and stripped to "mp4", which gives
                // "video/mp4"; an unknown extension gives "" while a null one gives "missing".
                _extToMime.TryGetValue(fileExtension, out mimeType);
                if (mimeType == null || mimeType =="")
                    mimeType = "";
            }
            else
                mimeType = "missing";

            return mimeType;
        }

		public static string getMIMEType(FileInfo file)
		{
			var mimeType = "";

			if (file != null)
			{
				mimeType = file.Name;
				// Keeps the text from the last dot onward, such as ".png" from "a.b.png", and
				// MIMEType then strips the dot; a null file passes "" and so gets "".
				mimeType = mimeType.SafeSubstring(mimeType.LastIndexOf("."));
			}

			return MIMEType(mimeType);
		}

		/// <summary>
		/// A case-insensitive exact match on video/x-iso; null or whitespace gives false.
		/// </summary>
		public static bool IsDVD(string mimeType)
		{
			if (string.IsNullOrWhiteSpace(mimeType))
				return false;

			return mimeType.Equals("video/x-iso", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsBluray(string mimeType)
		{
			if (string.IsNullOrWhiteSpace(mimeType))
				return false;

			return mimeType.Equals("video/x-udf", StringComparison.OrdinalIgnoreCase);
		}
	}
}
