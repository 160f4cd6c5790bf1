/*
 * Moves cover-art JPEG images between a zip archive and a cache folder, where each image is named
 * by its key string (the coverArtMD5 argument) plus a .jpg extension. The single-key ExtractArt
 * copies one zip entry into the cache unless the cache already holds it. The list overload calls
 * it for each distinct key and turns any failure into a false result. CompileArt works the other
 * way: it rebuilds the zip to hold the requested images, taking each from the old zip first and
 * from the cache second, writing into a temporary zip that then replaces the original. addToZip
 * writes one stream as a named entry and disposes that stream.
 */
using EltaTo.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Alvotor.Utilities.Extensions;
using ICSharpCode.SharpZipLib.Core;

namespace EltaTo.AMS.MediaServer.Core
{
    public class CoverArtTool
    {
        /// <summary>
        /// This is the chunk size for each stream copy and changes only speed and memory use, not
        /// the output.
        /// </summary>
        private const int BUFFERSIZE = 4096;

        public static void ExtractArt(FileInfo artZip, String coverArtMD5, DirectoryInfo cacheLocation, Boolean force = false)
        {
            // The cache folder is created before the other arguments are checked, so a call that
            // later fails on a bad key or a missing zip still leaves the folder in place.
            if (cacheLocation == null) throw new ArgumentNullException("cacheLocation");
            if (!cacheLocation.ReallyExists()) cacheLocation.Create();
            if (!cacheLocation.ReallyExists()) throw new IOException("Cover Art cache folder can not be created.");
            
            #region check arguments
            if (coverArtMD5 == null) throw new ArgumentNullException("coverArtMD5");
            // Empty and whitespace-only keys are rejected too. The key is then trimmed, so " abc "
            // maps to abc.jpg in the cache and abc.JPG in the zip.
            if (String.IsNullOrWhiteSpace(coverArtMD5)) throw new ArgumentNullException("coverArtMD5");
            coverArtMD5 = coverArtMD5.Trim();

            if (artZip == null) throw new ArgumentNullException("artZip", "No art source (zip) to retrieve art from. (null)");
            if (!artZip.ReallyExists()) throw new IOException("No art source (zip) to retrieve art from. (does not exist)");
            #endregion

            #region check cache
            var destfile = cacheLocation.GetFileInfo(coverArtMD5 + ".jpg");
            // With force, any cached copy is deleted and the deletion is confirmed with
            // ReallyExists, so a file that cannot be deleted stops the call. Without force, an
            // existing file ends the call before the zip is opened.
            if (force)
            {
                if (destfile.Exists) destfile.Delete();
                if (destfile.ReallyExists()) throw new IOException("Old art " + coverArtMD5 + " can not be deleted.");
            }
            else
            {
                // don't force it and it exists, we are done
                if (destfile.Exists) return;
            }
            #endregion

            using (var zip = new ZipFile(artZip.FullName))
            {
                // The entry is looked up by the key with an upper-case .JPG extension. A missing
                // entry and a directory entry both raise IOException.
                var ze = zip.GetEntry(coverArtMD5 + ".JPG");
                if (ze == null) throw new IOException("Art (" + coverArtMD5 + ") not found in zip.");
                
                if (!ze.IsFile) throw new IOException("Art (" + coverArtMD5 + ") file not found in zip.");

                var buffer = new byte[BUFFERSIZE];
                // This is reached only when the destination file was absent or has just been
                // deleted.
                using (var zipStream = zip.GetInputStream(ze))
                using (var fsOutput = new FileStream(destfile.FullName, FileMode.OpenOrCreate))
                {
                    // Use the Copy method from the class ICSharpCode.SharpZipLib.Core.StreamUtils.
                    StreamUtils.Copy(zipStream, fsOutput, buffer);
                }
            }
        }

        public static bool ExtractArt(FileInfo artZip, List<String> coverArtMD5s, DirectoryInfo coverArtLocation, Boolean force = false)
        {
            if (coverArtLocation == null) throw new ArgumentNullException("cacheLocation");
            if (!coverArtLocation.ReallyExists()) coverArtLocation.Create();
            if (!coverArtLocation.ReallyExists()) throw new IOException("Cover Art cache folder can not be created.");

            // A null or empty list counts as success, but only after the cache folder has been
            // ensured above.
            if (coverArtMD5s == null) return true;
            if (coverArtMD5s.Count <= 0) return true; // we're done

            if (artZip == null) throw new ArgumentNullException("artZip", "No art source (zip) to retrieve art from. (null)");
            if (!artZip.ReallyExists()) throw new IOException("No art source (zip) to retrieve art from. (does not exist)");

            bool result = true;

            // Distinct drops repeated keys, so ["a","a","b"] gives two extractions. Every key is
            // attempted, and the caught exceptions are discarded, so callers learn only that at
            // least one failed.
            foreach (var artMD5 in coverArtMD5s.Distinct())
            {
                
                try { ExtractArt(artZip, artMD5, coverArtLocation, force); }
                catch { result = false; }
            }
            return result;
        }

        public static void CompileArt(FileInfo artZip, List<String> coverArtMD5s, DirectoryInfo coverArtLocation, Boolean force = false)
        {
            if (coverArtLocation == null) throw new ArgumentNullException("coverArtLocation");
            if (!coverArtLocation.ReallyExists()) coverArtLocation.Create();
            if (!coverArtLocation.ReallyExists()) throw new IOException("Cover Art cache folder can not be created.");

            if (coverArtMD5s == null) return;
            if (coverArtMD5s.Count <= 0) return; // we're done

            if (artZip == null) throw new ArgumentNullException("artZip", "No art source (zip) to retrieve art from. (null)");
            // The temporary zip goes beside the target zip, so the later File.Move stays within
            // one folder.
            var zipDirectory = new DirectoryInfo(artZip.DirectoryName);
            var zipFileName = artZip.NameWithoutExtension();
            if (String.IsNullOrEmpty(zipFileName)) throw new IOException("No art source (zip name) to retrieve art from. (null)");
            // A missing zip is allowed, because the cache then becomes the only source. This check
            // fails only if the cache folder is missing as well.
            if (!artZip.ReallyExists())
            {
                // without a zip, the cache is the only source
                if (coverArtLocation == null || !coverArtLocation.Exists) throw new IOException("No art source (zip) and no cache to transfer from.");
            }

            // The first pass removes from a copy of the distinct keys each key that already has a
            // .jpg entry, compared case-insensitively. If none remain and force is off, the zip is
            // left as it is: keys a and b with entries A.JPG and b.jpg end here.
            if (artZip.Exists)
            {
                var OrphanCoverArt = coverArtMD5s.Distinct().ToList();
                using (var zip = new ZipFile(artZip.FullName))
                    foreach (ZipEntry entry in zip)
                    {
                        for (int i = OrphanCoverArt.Count - 1; i >= 0; i--)
                        {
                            if (entry.Name.Equals(OrphanCoverArt[i] + ".jpg", StringComparison.OrdinalIgnoreCase)) OrphanCoverArt.RemoveAt(i);
                        }
                    }

                // OK, if we already have all covers, then we're done.
                if (OrphanCoverArt.Count <= 0 && !force) return;
            }
            
            // The second pass uses a fresh copy. Each key is removed once it has been written, so
            // the keys left at the end were found in neither source.
            var OriginalCoverArt = coverArtMD5s.Distinct().ToList();

            var tempArt = zipDirectory.GetFileInfo(zipFileName + ".~" + FileExtensions.AKEMI_MEDIA_COVERART);
            // A leftover temporary file is cleared first because the CreateNew mode below fails if
            // the file exists.
            if (tempArt.Exists) tempArt.Delete();
            try
            {
                using (var target = new FileStream(tempArt.FullName, FileMode.CreateNew, FileAccess.Write))
                using (var zipOutput = new ZipOutputStream(target))
                {
                    // Entries from the old zip are written first, so a key also present in the
                    // cache keeps its zip copy. Names are rewritten as key plus lower-case .jpg.
                    if (artZip.Exists)
                        using (var zip = new ZipFile(artZip.FullName))
                            foreach (ZipEntry entry in zip)
                            {
                                for (int i = OriginalCoverArt.Count - 1; i >= 0; i--)
                                {
                                    if (entry.Name.Equals(OriginalCoverArt[i] + ".jpg", StringComparison.OrdinalIgnoreCase))
                                    {
                                        addToZip(zip.GetInputStream(entry), zipOutput, OriginalCoverArt[i] + ".jpg");
                                        OriginalCoverArt.RemoveAt(i);
                                    }
                                }
                            }

                    // Keys still unmatched are filled from cache files, and addToZip disposes each
                    // file stream it is given.
                    if (coverArtLocation != null && coverArtLocation.Exists)
                        for (int i = OriginalCoverArt.Count - 1; i >= 0; i--)
                        {
                            var artfile = coverArtLocation.GetFileInfo(OriginalCoverArt[i] + ".jpg");
                            if (artfile.Exists)
                            {
                                addToZip(new FileStream(artfile.FullName, FileMode.Open, FileAccess.Read), zipOutput, OriginalCoverArt[i] + ".jpg");
                                OriginalCoverArt.RemoveAt(i);
                            }
                        }
                }
                
                // This runs after both using blocks have closed, so the zip output is finished
                // before the old zip is deleted and the temporary file is moved into its place.
                if (!tempArt.ReallyExists()) throw new IOException("Failed to create new Art Zip file.");
                
                if (artZip.Exists) artZip.Delete();
                File.Move(tempArt.FullName, artZip.FullName);

                // This is thrown after the new zip is already in place, so the partial zip is kept
                // and the caller is told it is incomplete.
                if (OriginalCoverArt.Count > 0) throw new IOException("Unable to completely populate art file with desired covers.");
            }
            finally
            {
                // here for when exceptions happen
                if (tempArt.ReallyExists()) tempArt.Delete();
            }
        }

        /// <summary>
        /// Returns without writing when the stream, the output or the name is missing. Otherwise it
        /// takes ownership of srce and disposes it even if the copy throws, so callers pass a
        /// freshly opened stream.
        /// </summary>
        private static void addToZip(Stream srce, ZipOutputStream dest, String name)
        {
            if (srce == null) return;
            if (dest == null) return;
            if (string.IsNullOrWhiteSpace(name)) return;
            using (srce)
            {
                var zipfile = new ZipEntry(name);
                dest.PutNextEntry(zipfile);
                StreamUtils.Copy(srce, dest, new byte[BUFFERSIZE]);
                dest.CloseEntry();
            }
        }
    }
}
