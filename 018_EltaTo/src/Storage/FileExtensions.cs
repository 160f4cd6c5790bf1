namespace EltaTo.Storage
{
    /// <summary>
    /// File extensions (lower case, no dot) of the media files kept in a storage location.
    /// A medium is a data file (or a container folder) plus a metadata file and a cover art zip
    /// of the same name beside it.
    /// </summary>
    public static class FileExtensions
    {
        public const string AKEMI_MEDIA_AUDIO_CONTAINER = "amsaudio";
        public const string AKEMI_MEDIA_IMAGE_CONTAINER = "amsimage";
        public const string AKEMI_MEDIA_VIDEO_CONTAINER = "amsvideo";
        public const string AKEMI_MEDIA_COVERART = "amsart";
        public const string AKEMI_MEDIA_METADATA = "xml";

        public static readonly string[] AUDIO = { "mp3", "flac", "wav", "wma", "m4a", "ogg" };
        public static readonly string[] IMAGE = { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff" };
        public static readonly string[] VIDEO = { "iso", "mkv", "mp4", "m4v", "avi", "wmv", "mpg", "mpeg", "ts", "m2ts", "vob" };

        /// <summary>
        /// The kind of media a data file or container extension holds.
        /// </summary>
        public static MediaKind Kind(string extension)
        {
            string ext = (extension ?? "").Trim().TrimStart('.').ToLowerInvariant();
            if (ext == AKEMI_MEDIA_AUDIO_CONTAINER || System.Array.IndexOf(AUDIO, ext) >= 0) return MediaKind.Audio;
            if (ext == AKEMI_MEDIA_IMAGE_CONTAINER || System.Array.IndexOf(IMAGE, ext) >= 0) return MediaKind.Image;
            if (ext == AKEMI_MEDIA_VIDEO_CONTAINER || System.Array.IndexOf(VIDEO, ext) >= 0) return MediaKind.Video;
            return MediaKind.Unknown;
        }

        /// <summary>
        /// Whether the extension names a container folder.
        /// </summary>
        public static bool IsContainer(string extension)
        {
            string ext = (extension ?? "").Trim().TrimStart('.').ToLowerInvariant();
            return ext == AKEMI_MEDIA_AUDIO_CONTAINER || ext == AKEMI_MEDIA_IMAGE_CONTAINER || ext == AKEMI_MEDIA_VIDEO_CONTAINER;
        }
    }
}
