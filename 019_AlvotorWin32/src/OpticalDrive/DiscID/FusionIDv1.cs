/*
 * Computes disc identifiers as uppercase MD5 hex strings from files read off a drive's root. For a
 * DVD the hash covers VIDEO_TS\VIDEO_TS.IFO, and falls back to VIDEO_TS.BUP when the first file
 * cannot be opened. For a Blu-ray it covers BDMV\index.bdmv followed by BDMV\MovieObject.bdmv,
 * each with its own fallback under BDMV\BACKUP. Path builders turn a drive letter into a FileInfo,
 * readers open it, and the stream overloads rewind and hash. IsDVD and IsBD only test whether the
 * primary file exists, and IsBD4K adds a sector-span check on top of IsBD.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Alvotor.Win32.OpticalDrive.DiscID
{
    /// <summary>
    /// FusionIDv1
    /// </summary>
    public static class FusionIDv1
    {
        #region Private methods - MD5

        /// <summary>
        /// Renders each byte as two lowercase hex digits in array order, so a 16-byte MD5 becomes
        /// 32 characters; byte 0x0A becomes "0a". Callers uppercase the result.
        /// </summary>
        private static string MD5SumToString(byte[] md5sum)
        {
            if (md5sum == null)
                throw new ArgumentNullException("md5sum");

            var s = new StringBuilder();
            for (int i = 0; i < md5sum.Length; i++)
                s.Append(md5sum[i].ToString("x2"));

            return s.ToString();
        }


        /// <summary>
        /// ComputeHash reads from the stream's current position to its end, so callers set Position
        /// to 0 first.
        /// </summary>
        private static string GetMD5Sum(Stream s)
        {
            var alg = new MD5CryptoServiceProvider();
            var hash = alg.ComputeHash(s);
            return MD5SumToString(hash);
        }


        /// <summary>
        /// Copies the whole file into a new MemoryStream in 32 KB chunks and returns it with
        /// Position at the end, not at 0; the caller owns and closes it. A missing file throws
        /// before any read, which lets the callers' catch blocks try the backup path.
        /// </summary>
        private static MemoryStream ReadFile(FileInfo file)
        {
            if (file == null)
                throw new ArgumentNullException("file");
            if (file.Exists == false)
                throw new ArgumentNullException("File not found");

            var buffer = new byte[32768];
            int bytesRead;
            MemoryStream output = new MemoryStream();
            using (var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
            {
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, bytesRead);
                }
            }

            return output;
        }

        #endregion


        #region Private methods - DVD

        /// <summary>
        /// Uses only the first character of driveLetter, so "D", "D:" and "D:\" all give
        /// D:\VIDEO_TS\VIDEO_TS.IFO, or VIDEO_TS.BUP when backup is true; driveLetter needs at
        /// least one character for Substring. Existence is not checked here.
        /// </summary>
        private static FileInfo DVD_File_VideoTS_IFO(string driveLetter, bool backup = false)
        {
            var _path = new StringBuilder();
            _path.Append(driveLetter.Substring(0, 1));
            _path.Append(Path.VolumeSeparatorChar);
            _path.Append(Path.DirectorySeparatorChar);
            _path.Append("VIDEO_TS");
            _path.Append(Path.DirectorySeparatorChar);
            _path.Append("VIDEO_TS.");
            if (backup)
                _path.Append("BUP");
            else
                _path.Append("IFO");

            return new FileInfo(_path.ToString());
        }

        #endregion


        #region Public DVD interfaces


        /// <summary>
        /// True only when the primary IFO exists; the BUP file is not considered.
        /// </summary>
        public static bool IsDVD(string driveLetter)
        {
            var file = DVD_File_VideoTS_IFO(driveLetter);
            if (file == null)
                return false;
            return file.Exists;
        }


        /// <summary>
        /// A null or zero-length stream yields an empty string instead of a hash; otherwise the
        /// stream is rewound so the whole content is hashed wherever the caller left it.
        /// </summary>
        private static string DVD(Stream videoTsIfo)
        {
            if (videoTsIfo == null)
                return "";
            if (videoTsIfo.Length <= 0)
                return "";

            videoTsIfo.Position = 0;
            return GetMD5Sum(videoTsIfo).ToUpper();
        }


        /// <summary>
        /// A missing file throws FileNotFoundException rather than returning empty, which is what
        /// makes DVD(string) fall back to the BUP file.
        /// </summary>
        private static string DVD(FileInfo videoTsIfo)
        {
            if (videoTsIfo == null)
                return "";
            if (videoTsIfo.Exists == false)
                throw new FileNotFoundException("File not found", videoTsIfo.FullName);
            using (var fileStream = new FileStream(videoTsIfo.FullName, FileMode.Open, FileAccess.Read))
            {
                return DVD(fileStream);
            }
        }


        public static string DVD(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                throw new ArgumentNullException("driveLetter");

            // A missing or unreadable IFO throws, so the BUP file is tried; a second failure
            // propagates to the caller.
            try
            {
                // Check "IFO" file first
                return DVD(DVD_File_VideoTS_IFO(driveLetter));
            }
            catch
            {
                // Check "IFO.BUP" if the first option failed
                return DVD(DVD_File_VideoTS_IFO(driveLetter, true));
            }
        }

        #endregion


        #region Private methods - BD

        /// <summary>
        /// Same letter handling as the DVD path: "D" gives D:\BDMV\index.bdmv, or
        /// D:\BDMV\BACKUP\index.bdmv when backup is true.
        /// </summary>
        private static FileInfo BD_File_Index_BDMV(string driveLetter, bool backup = false)
        {
            var _path = new StringBuilder();
            _path.Append(driveLetter.Substring(0, 1));
            _path.Append(Path.VolumeSeparatorChar);
            _path.Append(Path.DirectorySeparatorChar);
            _path.Append("BDMV");
            _path.Append(Path.DirectorySeparatorChar);
            if (backup)
            {
                _path.Append("BACKUP");
                _path.Append(Path.DirectorySeparatorChar);
            }
            _path.Append("index.bdmv");

            return new FileInfo(_path.ToString());
        }

        private static FileInfo BD_File_MovieObject_BDMV(string driveLetter, bool backup = false)
        {
            var _path = new StringBuilder();
            _path.Append(driveLetter.Substring(0, 1));
            _path.Append(Path.VolumeSeparatorChar);
            _path.Append(Path.DirectorySeparatorChar);
            _path.Append("BDMV");
            _path.Append(Path.DirectorySeparatorChar);
            if (backup)
            {
                _path.Append("BACKUP");
                _path.Append(Path.DirectorySeparatorChar);
            }
            _path.Append("MovieObject.bdmv");

            return new FileInfo(_path.ToString());
        }
        #endregion


        #region Public BD interfaces

        public static bool IsBD(string driveLetter)
        {
            var file = BD_File_Index_BDMV(driveLetter);
            if (file == null)
                return false;
            return file.Exists;
        }


        /// <summary>
        /// Requires IsBD first. GetSectorRange fills the first and last sector; the disc counts as
        /// 4K only when lastSector minus firstSector exceeds 26,214,400, so a span of exactly that
        /// value returns false.
        /// </summary>
        public static bool IsBD4K(string driveLetter)
        {
            if (!IsBD(driveLetter))
                return false;

            if (driveLetter.Length > 1)
                driveLetter = driveLetter.Substring(0, 1);
            long firstSector, lastSector;
            OpticalDriveTool.GetSectorRange(driveLetter, out firstSector, out lastSector);

            const long uhd4KSectorRange = 50 * 1024 * 1024 / 2;
            if ((lastSector - firstSector) > uhd4KSectorRange)
                return true;

            return false;
        }

        /// <summary>
        /// Same contract as the DVD stream overload: empty for null or zero length, otherwise
        /// rewind and hash everything.
        /// </summary>
        private static string BD(Stream indexAndMovieObjectBdmv)
        {
            if (indexAndMovieObjectBdmv == null)
                return "";
            if (indexAndMovieObjectBdmv.Length <= 0)
                return "";

            indexAndMovieObjectBdmv.Position = 0;
            return GetMD5Sum(indexAndMovieObjectBdmv).ToUpper();
        }

        /// <summary>
        /// Each file is tried at its primary path and, on any exception, at its BACKUP path,
        /// independently, so index.bdmv may come from one location and MovieObject.bdmv from the
        /// other. A second failure for either file propagates after the finally block closes
        /// whatever was read.
        /// </summary>
        public static string BD(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                throw new ArgumentNullException("driveLetter");

            MemoryStream indexBdmv = null;
            MemoryStream movieObjectBdmv = null;

            try
            {
                try
                {
                    indexBdmv = ReadFile(BD_File_Index_BDMV(driveLetter));
                }
                catch
                {
                    indexBdmv = ReadFile(BD_File_Index_BDMV(driveLetter, true));
                }

                try
                {
                    movieObjectBdmv = ReadFile(BD_File_MovieObject_BDMV(driveLetter));
                }
                catch
                {
                    movieObjectBdmv = ReadFile(BD_File_MovieObject_BDMV(driveLetter, true));
                }

                if (indexBdmv == null)
                    throw new Exception("Failed to read Index.BDMV");
                if (indexBdmv.Length <= 0)
                    throw new Exception("Index.BDMV is empty");
                if (movieObjectBdmv == null)
                    throw new Exception("Failed to read MovieObject.BDMV");
                if (movieObjectBdmv.Length <= 0)
                    throw new Exception("MovieObject.BDMV is empty");

                // Setting Position to the end makes WriteTo append rather than overwrite; WriteTo
                // copies all of movieObjectBdmv whatever its position, so the hashed bytes are
                // index.bdmv followed by MovieObject.bdmv.
                indexBdmv.Position = indexBdmv.Length;
                movieObjectBdmv.WriteTo(indexBdmv);

                return BD(indexBdmv);
            }
            finally
            {
                if (indexBdmv != null)
                    indexBdmv.Close();
                if (movieObjectBdmv != null)
                    movieObjectBdmv.Close();
            }
        }

        #endregion
    }
}
