/*
 * Builds disc identifiers from the directory tree rather than from file contents. DVD walks every
 * file and folder under the drive root, turns each into a path-and-size line, sorts the lines and
 * joins them, then returns the uppercase MD5 of that text as UTF-8; BD returns exactly the same
 * value. PrivateData builds a similar sorted listing with creation times and attributes, prefixed
 * by volume label and file system format, and returns the raw text without hashing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Alvotor.Win32.OpticalDrive.DiscID
{
    public static class FusionIDv3
    {
        #region Private methods

        /// <summary>
        /// Two lowercase hex digits per byte, in order; a 16-byte digest gives 32 characters.
        /// </summary>
        public static string MD5SumToString(byte[] md5sum)
        {
            if (md5sum == null)
                throw new ArgumentNullException("md5sum");

            var s = new StringBuilder();
            for (int i = 0; i < md5sum.Length; i++)
                s.Append(md5sum[i].ToString("x2"));

            return s.ToString();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of input; a null input throws from GetBytes.
        /// </summary>
        public static string GetMD5Sum(string input)
        {
            var alg = new MD5CryptoServiceProvider();
            var bytes = Encoding.UTF8.GetBytes(input);
            var hash = alg.ComputeHash(bytes);
            return MD5SumToString(hash);
        }

        #endregion


        #region Public DVD/BD methods

        public static string DVD(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                throw new ArgumentNullException("driveLetter");

            var dirInfoDetails = new StringBuilder();

            try
            {
                string path = driveLetter.Substring(0, 1) + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;

                var dirInfo = new DirectoryInfo(path);
                if (dirInfo == null) throw new Exception("Drive cannot be read");

                // Both searches are recursive; an inaccessible folder anywhere throws and is
                // handled by the catch below, which returns null.
                var files = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
                var dirs = dirInfo.GetDirectories("*.*", SearchOption.AllDirectories);

                var recordLines = new List<string>();
                foreach (var fi in files)
                {
                    // Paths are uppercased and the leading "X:" removed, so the ID does not depend
                    // on the drive letter or on case: "d:\VIDEO_TS\VIDEO_TS.IFO" of 12288 bytes
                    // becomes "\VIDEO_TS\VIDEO_TS.IFO", a tab, and "12288".
                    string fiPath = fi.FullName.ToUpper();
                    if (fiPath.Length > 2)
                    {
                        if (fiPath[1] == Path.VolumeSeparatorChar)
                            fiPath = fiPath.Substring(2, fiPath.Length - 2);
                    }
                    recordLines.Add(fiPath + "\t" + fi.Length.ToString());
                }
                foreach (var di in dirs)
                {
                    string diPath = di.FullName.ToUpper();
                    if (diPath.Length > 2)
                    {
                        if (diPath[1] == Path.VolumeSeparatorChar)
                            diPath = diPath.Substring(2, diPath.Length - 2);
                    }
                    // Directories record a size of 0, which keeps their lines in the same
                    // two-column form as files.
                    recordLines.Add(diPath + "\t" + "0");
                }
                // Sorting discards file system enumeration order; the default string comparer is
                // culture-sensitive, so line order, and thus the hash, can depend on the current
                // culture.
                recordLines.Sort();

                foreach (var line in recordLines)
                {
                    dirInfoDetails.Append(line);
                    dirInfoDetails.Append("\r\n");
                }
            }
            catch (Exception _ex)
            {
                // An unreadable drive or folder yields no ID rather than the MD5 of an
                // empty or partial listing.
                Console.WriteLine("FusionIDv3 DVD Error: " + _ex.Message);
                return null;
            }
            // A drive with no entries yields no lines, so null is returned instead of a hash of
            // empty text.
            if (dirInfoDetails.Length == 0)
                return null;
            return GetMD5Sum(dirInfoDetails.ToString()).ToUpper();
        }

        /// <summary>
        /// Identical to DVD, so the same tree gives the same ID under either method.
        /// </summary>
        public static string BD(string driveLetter)
        {
            return DVD(driveLetter);
        }

        /// <summary>
        /// Unlike DVD, an exception is only written to the console and whatever was appended before
        /// it is returned, so the text can be partial or empty. AppendLine uses
        /// Environment.NewLine, not the fixed CRLF that DVD uses.
        /// </summary>
        public static string PrivateData(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                throw new ArgumentNullException("driveLetter");

            var dirInfoDetails = new StringBuilder();

            try
            {
                var driveInfo = new DriveInfo(driveLetter.Substring(0, 1));
                dirInfoDetails.AppendLine(driveInfo.VolumeLabel);
                dirInfoDetails.AppendLine(driveInfo.DriveFormat);

                string path = driveLetter.Substring(0, 1) + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;
                var dirInfo = new DirectoryInfo(path);
                if (dirInfo == null) throw new Exception("Drive cannot be read");

                var files = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
                var dirs = dirInfo.GetDirectories("*.*", SearchOption.AllDirectories);

                var recordLines = new List<string>();
                foreach (var fi in files) recordLines.Add(FormatFSI(fi));
                foreach (var di in dirs) recordLines.Add(FormatFSI(di));
                recordLines.Sort();

                foreach (var line in recordLines)
                    dirInfoDetails.AppendLine(line);
            }
            catch (Exception _ex)
            {
                Console.WriteLine("FusionIDv3 DVD (private data) Error: " + _ex.Message);
            }

            return dirInfoDetails.ToString();
        }

        /// <summary>
        /// Returns path, size, local creation time with UTC in parentheses, and attribute letters,
        /// tab-separated; a null argument gives an empty line. Letters follow a fixed R, H, S, D
        /// order, so a read-only folder gives "RD". The '/' in the date pattern is the culture's
        /// date separator.
        /// </summary>
        static string FormatFSI(FileSystemInfo fsInfo)
        {
            if (fsInfo == null) return "";

            string dateLocal = "";
            dateLocal = fsInfo.CreationTime.ToString("yyyy/MM/dd HH:mm:ss");

            string dateUtc = "";
            dateUtc = fsInfo.CreationTimeUtc.ToString("yyyy/MM/dd HH:mm:ss");

            string attrs = "";
            if ((fsInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) attrs += "R";
            if ((fsInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) attrs += "H";
            if ((fsInfo.Attributes & FileAttributes.System) == FileAttributes.System) attrs += "S";
            if ((fsInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory) attrs += "D";

            string fsiPath = fsInfo.FullName.ToUpper();
            if (fsiPath.Length > 2)
            {
                if (fsiPath[1] == Path.VolumeSeparatorChar)
                    fsiPath = fsiPath.Substring(2, fsiPath.Length - 2);
            }

            long fsiLength = 0;
            if (fsInfo is FileInfo)
                fsiLength = ((FileInfo)fsInfo).Length;

            return fsiPath + "\t" + fsiLength.ToString() + "\t" + dateLocal + " (" + dateUtc + ")" + "\t" + attrs;
        }

        #endregion
    }
}
