/*
 * Keeps a disk cache of cover art as JPEG files, kept in Audio, Image and Video subfolders under
 * one root and named by an MD5 string. Setting the root creates those subfolders, and every lookup
 * goes through GetCoverArtLocation, which re-checks the subfolder and creates it again if needed.
 * Art enters the cache from a stream, a file, a URL or an extraction from a container. Callers
 * then ask for the full image by its hash, or for a resized copy. Resized copies are made on first
 * request and stored under Thumbs/<height>x<width>.
 */
using System;
using System.IO;

namespace EltaTo.AMS.MediaServer.Storage
{
    using Alvotor.Utilities;
    using Alvotor.Utilities.Cryptography;
    using Alvotor.Utilities.Extensions;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using EltaTo.AMS.MediaServer.Core;
    using EltaTo.Storage;

    /// <summary>
    /// Provides a set of methods and service for local image cache.
    /// </summary>
    public class CoverArtCache
    {
        private DirectoryInfo _rootFolder;
        private DirectoryInfo _audioCoverArt;
        private DirectoryInfo _imageCoverArt;
        private DirectoryInfo _videoCoverArt;
        /// <summary>
        /// Assigning a folder creates the root and its Audio, Image and Video subfolders, throwing
        /// ArgumentException if any of them still does not exist afterwards. Assigning null clears
        /// the three subfolder fields.
        /// </summary>
        public DirectoryInfo RootFolder
        {
            get { return _rootFolder; }
            private set
            {
                _rootFolder = value;
                if (_rootFolder == null)
                {
                    _audioCoverArt = null;
                    _imageCoverArt = null;
                    _videoCoverArt = null;
                }
                else
                {
                    if (!_rootFolder.ReallyExists()) { _rootFolder.Create(); }
                    if (!_rootFolder.ReallyExists()) { throw new ArgumentException("Unable to create root art cache folder."); }

                    _audioCoverArt = _rootFolder.GetDirectoryInfo("Audio");
                    if (!_audioCoverArt.ReallyExists()) { _audioCoverArt.Create(); }
                    if (!_audioCoverArt.ReallyExists()) {throw new ArgumentException("Unable to create root/audio art cache folder.");}

                    _imageCoverArt = _rootFolder.GetDirectoryInfo("Image");
                    if (!_imageCoverArt.ReallyExists()) { _imageCoverArt.Create(); }
                    if (!_imageCoverArt.ReallyExists()) { throw new ArgumentException("Unable to create root/image art cache folder."); }

                    _videoCoverArt = _rootFolder.GetDirectoryInfo("Video");
                    if (!_videoCoverArt.ReallyExists()) { _videoCoverArt.Create(); }
                    if (!_videoCoverArt.ReallyExists()) { throw new ArgumentException("Unable to create root/video art cache folder."); }
                }
            }
        }
        public DirectoryInfo AudioCoverArt
        {
            get
            {
                // Refresh makes Exists reflect the disk now and not the state cached when the
                // DirectoryInfo was made, so a folder deleted since then is noticed and recreated
                // by GetCoverArtLocation.
                _audioCoverArt.Refresh();
                return _audioCoverArt;
            }
        }
        public DirectoryInfo ImageCoverArt
        {
            get
            {
                _imageCoverArt.Refresh();
                return _imageCoverArt;
            }
        }
        public DirectoryInfo VideoCoverArt
        {
            get
            {
                _videoCoverArt.Refresh();
                return _videoCoverArt;
            }
        }


        /// <summary>
        /// Goes through the RootFolder setter, so the folder tree is created, or an exception
        /// thrown, during construction.
        /// </summary>
        public CoverArtCache(DirectoryInfo rootFolder)
        {
            RootFolder = rootFolder;
        }


        // Location
        private DirectoryInfo GetCoverArtLocation(MediaKind mediaKind)
        {
            DirectoryInfo location = null;

            // Any other MediaKind leaves location null and the method returns null, which callers
            // treat as "not cached".
            switch (mediaKind)
            {
                case MediaKind.Audio:
                    location = AudioCoverArt;
                    break;
                case MediaKind.Image:
                    location = ImageCoverArt;
                    break;
                case MediaKind.Video:
                    location = VideoCoverArt;
                    break;

                //NOTE: MediaKind.Unknown is a valid case which causes returning NULL.
            }

            if (location == null) { return null; }
            if (!location.ReallyExists()) { location.Create(); }
            if (!location.ReallyExists()) { throw new IOException("Cover Art Location does not exist."); }

            return location;
        }    
        /// <summary>
        /// Thumbnails sit in a Thumbs folder inside the media kind's folder, for example
        /// Audio/Thumbs.
        /// </summary>
        private DirectoryInfo GetCoverArtThumbnailLocation(MediaKind mediaKind)
        {
            DirectoryInfo location = GetCoverArtLocation(mediaKind);
            location = location.GetDirectoryInfo("Thumbs");

            if (location == null) { return null; }
            if (!location.ReallyExists()) { location.Create(); }
            if (!location.ReallyExists()) { throw new IOException("Cover Art Location Thumbnail does not exist."); }

            return location;
        }


        // GET
        private FileInfo GetCoverArtFileInfo(string md5, MediaKind mediaKind)
        {
            // A null hash counts as "not cached". Surrounding whitespace is trimmed, so " abc "
            // looks for abc.jpg.
            if (md5 == null) { return null; }
            md5 = md5.Trim();

            DirectoryInfo coverArtLocation = GetCoverArtLocation(mediaKind);
            if (coverArtLocation == null) { return null; }

            FileInfo cover = coverArtLocation.GetFileInfo(md5 + ".jpg");
            // Returns null instead of a FileInfo for a missing file, so callers can test the
            // result against null.
            if (cover.Exists) { return cover; }

            return null;
        }
        public FileInfo GetAudioCover(string md5)
        {
            return GetCoverArtFileInfo(md5, MediaKind.Audio);
        }
        public FileInfo GetImageCover(string md5)
        {
            return GetCoverArtFileInfo(md5, MediaKind.Image);
        }
        public FileInfo GetVideoCover(string md5)
        {
            return GetCoverArtFileInfo(md5, MediaKind.Video);
        }
        private FileInfo GetCoverArtFileInfo(string md5, MediaKind mediaKind, int height, int width)
        {
            // Only when both sizes are zero is the full-size original returned. A single zero
            // dimension still goes on to the resize path.
            if ((height == 0) && (width == 0)) { return GetCoverArtFileInfo(md5, mediaKind); }
            if (md5 == null) { return null; }
            md5 = md5.Trim();

            DirectoryInfo thumbnailLocation = GetCoverArtThumbnailLocation(mediaKind);
            if (thumbnailLocation == null) { return null; }

            // The size folder is named height first, for example 120 and 90 give
            // Thumbs/120x90/<md5>.jpg.
            DirectoryInfo sizeLocation = thumbnailLocation.GetDirectoryInfo(height.ToString() + "x" + width.ToString());
            if (sizeLocation == null) { return null; }
            if (!sizeLocation.ReallyExists()) { sizeLocation.Create(); }

            FileInfo cover = sizeLocation.GetFileInfo(md5 + ".jpg");
            // A thumbnail is built lazily, on the first request for that size, and later requests
            // reuse the saved file.
            if (!cover.Exists)
            {
                FileInfo original = GetCoverArtFileInfo(md5, mediaKind);
                // With no original in the cache, no thumbnail can be made, so the result is null.
                if (original == null) { return null; }
                if (original.Exists)
                {
                    // Both images sit in using blocks, so GDI+ handles and the lock on the
                    // original file are released once the JPEG is written.
                    using (var originalImage = System.Drawing.Image.FromFile(original.FullName))
                    using (var image = ImageTool.Resize(originalImage, height, width))
                    {
                        // Writes the resized image to the thumbnail path through
                        // ImageTool.SaveJpeg, passing 100.
                        ImageTool.SaveJpeg(cover.FullName, image, 100);
                    }
                }
            }

            if (cover.ReallyExists()) { return cover; }

            return null;
        }
        public FileInfo GetAudioCover(string md5, int height, int width)
        {
            return GetCoverArtFileInfo(md5, MediaKind.Audio, height, width);
        }
        public FileInfo GetImageCover(string md5, int height, int width)
        {
            return GetCoverArtFileInfo(md5, MediaKind.Image, height, width);
        }
        public FileInfo GetVideoCover(string md5, int height, int width)
        {
            return GetCoverArtFileInfo(md5, MediaKind.Video, height, width);
        }


        // PopulateCache
        public bool EnsureCacheIsPopulated(FileInfo coverArtContainer, List<string> md5s, MediaKind mediaKind)
        {
            // An empty list returns true before the container is checked, so a null container is
            // only rejected when there is work to do.
            if (md5s == null) { throw new ArgumentNullException("md5s"); }
            if (md5s.Count <= 0) { return true; }

            if (coverArtContainer == null) { throw new ArgumentNullException("coverArtContainer"); }
            if (!coverArtContainer.ReallyExists()) { throw new ArgumentException("Conver Art container is invalid."); }


            DirectoryInfo location = GetCoverArtLocation(mediaKind);
            if (location == null) { throw new IOException("Cover Art Location does not exist."); }

            bool allCached = true;
            // Distinct stops a repeated hash from being extracted twice. Hashes whose JPEG already
            // exists are skipped.
            foreach (string md5 in md5s.Distinct())
            {
                if (location.GetFileInfo(md5 + ".jpg").Exists) { continue; }

                // A failed extraction does not stop the loop. It only makes the method return
                // false, so the remaining hashes are still attempted.
                try { CoverArtTool.ExtractArt(coverArtContainer, md5, location, false); }
                catch { allCached = false; }                
            }

            return allCached;
        }


        // IsArtInCache
        public bool IsArtInCache(MediaKind mediaKind, string md5)
        {
            return (this.GetCoverArtFileInfo(md5, mediaKind) != null);
        }
        public bool IsArtInAudioCache(string md5)
        {
            return this.IsArtInCache(MediaKind.Audio, md5);
        }
        public bool IsArtInImageCache(string md5)
        {
            return this.IsArtInCache(MediaKind.Image, md5);
        }
        public bool IsArtInVideoCache(string md5)
        {
            return this.IsArtInCache(MediaKind.Video, md5);
        }


        // AddArtToCache
        public string AddArtToCache(MediaKind mediaKind, Stream artStream, string md5sum = null)
        {
            // The folder is checked before the stream, so an unknown MediaKind throws before
            // artStream is looked at.
            DirectoryInfo destinationFolder = this.GetCoverArtLocation(mediaKind);
            if (destinationFolder == null) {throw new ArgumentNullException("artFolder");}
            if (!destinationFolder.ReallyExists()) { destinationFolder.Create(); }
            if (!destinationFolder.ReallyExists()) { throw new IOException("Cover Art cache folder can not be created."); }


            if (artStream == null) { throw new ArgumentNullException("artStream"); }


            // JPEG encoder set up with quality 80, used whenever the art is re-encoded and not
            // copied as is.
            ImageCodecInfo myImageCodecInfo = ImageTool.GetEncoder(ImageFormat.Jpeg);
            EncoderParameter myEncoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            myEncoderParameters.Param[0] = myEncoderParameter;


            // NOTE: This is a bug recomended fix as per: http://support.microsoft.com/kb/814675
            System.Drawing.Image artImage;
            // A non-memory stream is first copied into a MemoryStream. That way the image works
            // from a stream that can be rewound to position 0 for the raw copy below, and the
            // stream stays readable while the Image uses it.
            if (!(artStream is MemoryStream))
            {
                MemoryStream ms = new MemoryStream();
                artStream.CopyTo(ms);
                ms.Position = 0;
                artStream = ms;
            }

            // The two true arguments turn on embedded colour management and image data validation,
            // so unreadable data throws here, before any file is written.
            artImage = System.Drawing.Image.FromStream(artStream, true, true);


            // Without a hash, the art goes to a temporary img<n>.jpg name, for example
            // img4321.jpg. Its own MD5 then becomes the final name.
            if (String.IsNullOrWhiteSpace(md5sum))
            {
                Random random = new Random();
                // Next gives 1000 to 9998. The loop below draws again until a name is found that
                // no file uses.
                int n = random.Next(1000, 9999);
                FileInfo file = destinationFolder.GetFileInfo("img" + n.ToString() + ".jpg");

                while (file.Exists)
                {
                    n = random.Next(1000, 9999);
                    file = destinationFolder.GetFileInfo("img" + n.ToString() + ".jpg");
                }


                try
                {
                    // JPEG input is copied byte for byte, so the hash is taken over the source
                    // bytes. Other formats are re-encoded at quality 80 first.
                    if (artImage.RawFormat.Equals(ImageFormat.Jpeg))
                    {
                        artStream.Position = 0;

                        using (FileStream fs = new FileStream(file.FullName, FileMode.Create, FileAccess.Write))
                        {
                            artStream.CopyTo(fs);
                        }
                    }
                    else { artImage.Save(file.FullName, myImageCodecInfo, myEncoderParameters); }

                    md5sum = HashMD5.Sum(file);

                    FileInfo cacheFile = destinationFolder.GetFileInfo(md5sum + ".jpg");
                    // An existing entry with the same hash is replaced.
                    if (cacheFile.Exists) { cacheFile.Delete(); }

                    File.Move(file.FullName, cacheFile.FullName);
                }

                finally
                {
                    // After a successful move the temporary name no longer exists. This only
                    // removes the temporary file left behind when a step failed.
                    if (file.ReallyExists()) { file.Delete(); }                    
                }
            }
            else
            {
                // With a caller-supplied hash, the image is always re-encoded, even when it is
                // already JPEG, and saved under the trimmed hash. The untrimmed value is returned.
                FileInfo cacheFile = destinationFolder.GetFileInfo(md5sum.Trim() + ".jpg");
                if (cacheFile.Exists) { cacheFile.Delete(); }
                artImage.Save(cacheFile.FullName, myImageCodecInfo, myEncoderParameters);
            }
            artImage.Dispose();


            return md5sum;
        }
        public string AddArtToAudioCache(Stream artStream, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Audio, artStream, md5sum);
        }
        public string AddArtToImageCache(Stream artStream, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Image, artStream, md5sum);
        }
        public string AddArtToVideoCache(Stream artStream, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Video, artStream, md5sum);
        }
        /// <summary>
        /// The file stream is opened inside using, so it is closed after the stream-based overload
        /// has fully read it.
        /// </summary>
        public string AddArtToCache(MediaKind mediaKind, FileInfo artFile, string md5sum = null)
        {
            if (artFile == null) { throw new ArgumentNullException("artFile"); }
            if (!artFile.ReallyExists()) { throw new ArgumentException("artFile not found"); }

            using (FileStream fileStream = new FileStream(artFile.FullName, FileMode.Open, FileAccess.Read))
            {
                return this.AddArtToCache(mediaKind, fileStream, md5sum);
            }
        }
        public string AddArtToAudioCache(FileInfo artFile, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Audio, artFile, md5sum);
        }
        public string AddArtToImageCache(FileInfo artFile, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Image, artFile, md5sum);
        }
        public string AddArtToVideoCache(FileInfo artFile, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Video, artFile, md5sum);
        }
        /// <summary>
        /// Downloads the whole resource into memory with WebClient.DownloadData. Download errors
        /// come out as WebClient's exceptions.
        /// </summary>
        public string AddArtToCache(MediaKind mediaKind, string artUrl, string md5sum = null)
        {
            if (string.IsNullOrEmpty(artUrl)) { throw new ArgumentNullException("artUrl"); }

            using (WebClient webClient = new WebClient())
            {
                using (MemoryStream artStream = new MemoryStream(webClient.DownloadData(artUrl)))
                {
                    return this.AddArtToCache(mediaKind, artStream, md5sum);
                }
            }
        }
        public string AddArtToAudioCache(string artUrl, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Audio, artUrl, md5sum);
        }
        public string AddArtToImageCache(string artUrl, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Image, artUrl, md5sum);
        }
        public string AddArtToVideoCache(string artUrl, string md5sum = null)
        {
            return this.AddArtToCache(MediaKind.Video, artUrl, md5sum);
        }
    }
}
