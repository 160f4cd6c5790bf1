/*
 * Reads the DVD region byte stored at offset 0x23 of VIDEO_TS\VIDEO_TS.IFO and turns it into masks
 * and readable region lists. The string overloads build the IFO path from a drive letter and fall
 * back to VIDEO_TS.BUP on any exception. The FileInfo overloads open the file and pass the stream
 * to the stream overloads, which do the actual read. The prohibited mask is the raw byte, the
 * permitted mask is its bitwise complement, and DVD_DescribeRegions renders either one as a comma
 * list.
 */
using System;
using System.IO;
using System.Text;

namespace Alvotor.Win32.OpticalDrive
{
    public static class RegionTool
    {
        #region Private methods

        /// <summary>
        /// Only the first character of driveLetter is used: "E:" gives E:\VIDEO_TS\VIDEO_TS.IFO, or
        /// VIDEO_TS.BUP when backup is true.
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
        /// The length check guarantees a byte exists at 0x23, so ReadByte returns 0 to 255 and
        /// never -1. Length and Position need a seekable stream, and the caller's stream is left
        /// just after that byte.
        /// </summary>
        public static int DVD_ProhibitedRegionMask(Stream videoTsIfo)
        {
            if (videoTsIfo == null)
                throw new ArgumentNullException("videoTsIfo");
            if (videoTsIfo.Length <= (0x23))
                throw new ArgumentException("Stream too small (0x23)");

            videoTsIfo.Position = 0x23;
            return videoTsIfo.ReadByte();
        }


        /// <summary>
        /// Throws for a null or missing file, so a missing IFO is caught by the caller's
        /// fallback to the backup file.
        /// </summary>
        private static int DVD_ProhibitedRegionMask(FileInfo videoTsIfo)
        {
            if (videoTsIfo == null) throw new ArgumentNullException("videoTsIfo");
            if (videoTsIfo.Exists == false) throw new FileNotFoundException("File not found", videoTsIfo.FullName);

            using (var fileStream = new FileStream(videoTsIfo.FullName, FileMode.Open, FileAccess.Read))
            {
                return DVD_ProhibitedRegionMask(fileStream);
            }
        }


        /// <summary>
        /// If the backup read also fails, its exception reaches the caller.
        /// </summary>
        public static int DVD_ProhibitedRegionMask(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                throw new ArgumentNullException("driveLetter");

            try
            {
                // Check "IFO" file first
                return DVD_ProhibitedRegionMask(DVD_File_VideoTS_IFO(driveLetter));
            }
            catch
            {
                // Check "IFO.BUP" if the first option failed
                return DVD_ProhibitedRegionMask(DVD_File_VideoTS_IFO(driveLetter, true));
            }
        }


        public static int DVD_PermittedRegionMask(Stream videoTsIfo)
        {
            if (videoTsIfo == null)
                throw new ArgumentNullException("videoTsIfo");
            if (videoTsIfo.Length <= (0x23))
                throw new ArgumentException("Stream too small (0x23)");

            videoTsIfo.Position = 0x23;
            // Complementing the int also sets every bit above bit 7: a byte of 0xFE gives -255
            // (0xFFFFFF01), whose low byte 0x01 means region 1. DVD_DescribeRegions reads only
            // bits 0 to 7, so the extra bits do not show.
            return ~videoTsIfo.ReadByte();
        }


        /// <summary>
        /// Throws for a null or missing file, so the string overload falls back to the backup
        /// file, and a second failure propagates to its caller.
        /// </summary>
        private static int DVD_PermittedRegionMask(FileInfo videoTsIfo)
        {
            if (videoTsIfo == null) throw new ArgumentNullException("videoTsIfo");
            if (videoTsIfo.Exists == false) throw new FileNotFoundException("File not found", videoTsIfo.FullName);

            using (var fileStream = new FileStream(videoTsIfo.FullName, FileMode.Open, FileAccess.Read))
            {
                return DVD_PermittedRegionMask(fileStream);
            }
        }


        public static int DVD_PermittedRegionMask(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter))
                throw new ArgumentNullException("driveLetter");

            try
            {
                // Check "IFO" file first
                return DVD_PermittedRegionMask(DVD_File_VideoTS_IFO(driveLetter));
            }
            catch
            {
                // Check "IFO.BUP" if the first option failed
                return DVD_PermittedRegionMask(DVD_File_VideoTS_IFO(driveLetter, true));
            }
        }


        /// <summary>
        /// Bit n maps to region n+1, listed in ascending order and comma-separated; bits above 7
        /// are ignored. For example, 0x05 gives "1,3", 0xC0 gives "7,8", and a mask with none of
        /// the low eight bits set gives "0".
        /// </summary>
        public static string DVD_DescribeRegions(int regionMask)
        {
            var _regions = new StringBuilder();
            if ((regionMask & (1 << 0)) == (1 << 0))
            {
                // The comma is added only after the first region, so there is no leading
                // separator.
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("1");
            }
            if ((regionMask & (1 << 1)) == (1 << 1))
            {
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("2");
            }
            if ((regionMask & (1 << 2)) == (1 << 2))
            {
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("3");
            }
            if ((regionMask & (1 << 3)) == (1 << 3))
            {
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("4");
            }
            if ((regionMask & (1 << 4)) == (1 << 4))
            {
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("5");
            }
            if ((regionMask & (1 << 5)) == (1 << 5))
            {
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("6");
            }
            if ((regionMask & (1 << 6)) == (1 << 6))
            {
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("7");
            }
            if ((regionMask & (1 << 7)) == (1 << 7))
            {
                if (_regions.Length > 0) _regions.Append(",");
                _regions.Append("8");
            }
            if (_regions.Length == 0)
                _regions.Append("0");
            return _regions.ToString();
        }


        #endregion
    }
}
