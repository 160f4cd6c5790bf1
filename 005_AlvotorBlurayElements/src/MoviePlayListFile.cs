using System;
using System.IO;
using System.Text;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// BDAV MPLS file is a basic list of clips used as an aide in playback. Though most of what it has
    /// can be gleaned from the .m2ts files on disc, using it will significantly increase parsing speed as it allows applications to sort
    /// clips into playlists which the MPLS files point to.
    /// Note that multiple clips can be in the same MPLS file (a playlist), and a single clip can appear in multiple MPLS files
    /// </summary>
    public class MoviePlayListFile
    {
        // Used to indicate the expected version of the MPLS
        private string _version = "";

        // Just some stuff about the playlist...
        private AppInfoPlayList _appInfoPlayList;

        // The big deal of this file
        private PlayList _playList;

        // Locations within the play list where a user can jump to (eg next chapter or title feature)
        private PlayListMark _playListMark;

        #region Properties

        #region Public

        /// <summary>
        /// Version
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            private set
            {
                _version = value;
            }
        }

        /// <summary>
        /// Some stuff about the playlist ...
        /// </summary>
        public AppInfoPlayList AppInfoPlayList
        {
            get
            {
                return _appInfoPlayList;
            }
            private set
            {
                _appInfoPlayList = value;
            }
        }

        /// <summary>
        /// A collection of play items and subpaths, that specify what PES/TS (MPEG-2 Packetised Elementary Stream/Transport Stream)
        /// bitstreams are to be played and how they are to be combined together
        /// </summary>
        public PlayList PlayList
        {
            get
            {
                return _playList;
            }
            private set
            {
                _playList = value;
            }
        }

        /// <summary>
        /// Locations within the play list where a user can jump to (eg next chapter or title feature)
        /// </summary>
        public PlayListMark PlayListMark
        {
            get
            {
                return _playListMark;
            }
            private set
            {
                _playListMark = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Parse a file using the provided BinaryReader returning a Blu-ray MPLS type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray MPLS</param>
        /// <returns>A Blu-ray MPLS object whose properties were populated from the BinaryReader</returns>
        public static MoviePlayListFile Parse(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Parsing order: header fields, then AppInfoPlayList read in place straight after the
            // header, then the PlayList and PlayListMark blocks reached by seeking to the offsets
            // the header gives.
            MoviePlayListFile ret = new MoviePlayListFile();

            // File type indicator - 32 bits (ASCII "MPLS")
            string typeIndicator = new string(reader.ReadChars(4));
            // A wrong type indicator is only logged; parsing carries on with the same bytes
            // regardless.
            if (!typeIndicator.Equals("MPLS"))
            {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/MoviePlayListFile"), "Type Indicator was NOT \"MPLS\" (it was " + typeIndicator + ")", LogLevel.Warning));
            }

            // MPLS version - 32 bits
            // First version was 0100
            // Additional version is 0200. It should be structurally backwards compatible with 0100
            ret.Version = new string(reader.ReadChars(4));
            // An unknown version is logged but not rejected, so later blocks are still parsed with
            // the same layout.
            if (!ret.Version.Equals("0100") && !ret.Version.Equals("0200"))
            {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/MoviePlayListFile"), "Version is unknown (it was " + ret.Version + ")", LogLevel.Warning));
            }

            // Data block start addresses - 32 bits (PlayList), 32 bits (PlayListMark), 32 bits (an extension location?) (ie 96 bits, and 160 bits reserved)
            // In bytes from beginning of the file - In Big Endian
            UInt32 MPLS_PlayListAddress = reader.ReadUInt32_BidEndian();
            // Both offsets count from the start of the file, so they are used with
            // SeekOrigin.Begin below.
            UInt32 MPLS_PlayListMarkAddress = reader.ReadUInt32_BidEndian();
            // Read only to move the reader forward; the value is never used.
            UInt32 MPLS_Reserved1 = reader.ReadUInt32_BidEndian();
            // Consumes 20 bytes, so the header is 40 bytes in all (4 + 4 + 12 + 20) and the reader
            // sits at the AppInfoPlayList.
            byte[] MPLS_Reserved2 = reader.ReadBytes(5 * sizeof(UInt32));

            // Read the AppInfoPlayList Header which always follows the Header
            ret.AppInfoPlayList = AppInfoPlayList.Parse(reader);

            // Go to the position defined in the Header
            if (MPLS_PlayListAddress > 0)
            {
                // A zero offset is taken to mean the block is absent; PlayList then stays null,
                // which ToString checks for.
                reader.BaseStream.Seek(MPLS_PlayListAddress, SeekOrigin.Begin);
                // Read in the PlayList element
                ret.PlayList = PlayList.Parse(reader);
            }

            // Go to the position defined in the Header
            if (MPLS_PlayListMarkAddress > 0)
            {
                // Seeking here leaves the reader wherever PlayListMark parsing ends, not at the
                // end of the file.
                reader.BaseStream.Seek(MPLS_PlayListMarkAddress, SeekOrigin.Begin);
                // Read in the PlayListMark element
                ret.PlayListMark = PlayListMark.Parse(reader);
            }

            return ret;
        }

        #region Overridden methods
        /// <summary>
        /// Return a human readable string representation of this file
        /// </summary>
        /// <returns>A human readable representation of the file</returns>
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();

            // The version
            buff.Append("MPLS (v");
            buff.Append(this.Version);
            buff.Append(") ");

            // Duration uses the unique play items, so a clip repeated in the playlist is counted
            // once.
            if (this.PlayList != null)
            {
                buff.Append("[");
                buff.Append(this.PlayList.UniqueDuration);
                buff.Append("] ");
            }

            // The AppInfo data
            if (this.AppInfoPlayList == null)
            {
                // Shown in place of the AppInfo text when that block could not be read.
                buff.Append("?");
            }
            else
            {
                buff.Append(this.AppInfoPlayList.ToString());
            }

            return buff.ToString();
        }
        #endregion
    }
}
