using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvotor.Logging;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// The PlayList block: a 32-bit length, play item and sub-path counts, then the play items and
    /// sub-paths in that order.
    /// </summary>
    public class PlayList
    {
        // The play items within the playlist
        private List<PlayItem> _playItems = new List<PlayItem>();

        // The play items within the playlist that are non duplicated (see EssentiallyEquals)
        private List<PlayItem> _uniquePlayItems = new List<PlayItem>();

        // Other play items, info, markers
        private List<SubPath> _subPaths = new List<SubPath>();

        // Length of data in bytes
        private UInt32 _length;

        #region Properties

        #region Public

        /// <summary>
        /// The playitems within the playlist
        /// </summary>
        public List<PlayItem> PlayItems
        {
            get
            {
                return _playItems;
            }
        }

        /// <summary>
        /// Return the playitems without duplicates (see EssentiallyEquals)
        /// </summary>
        public List<PlayItem> UniquePlayItems
        {
            get
            {
                return _uniquePlayItems;
            }
        }

        /// <summary>
        /// Return the total time delta of the unique playitems ( Sum(OutTime-InTime) )
        /// </summary>
        public UInt32 UniqueTimeDelta
        {
            get
            {
                // Sum of 45 kHz ticks in a UInt32; for example 45000 * 3600 = 162,000,000 for one
                // hour.
                UInt32 ret = 0;
                foreach(PlayItem item in this.UniquePlayItems)
                {
                    ret += item.TimeDelta;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns a single TimeSpan object that represents total time span for the unique playitems
        /// </summary>
        public TimeSpan UniqueDuration
        {
            get
            {
                // Each item's Duration is already truncated to whole seconds, so this total can be
                // short by up to one second per item.
                TimeSpan ret = TimeSpan.Zero;
                foreach(PlayItem item in this.UniquePlayItems)
                {
                    ret = ret.Add(item.Duration);
                }
                return ret;
            }
        }

        /// <summary>
        /// Return the total time delta of all playitems ( Sum(OutTime-InTime) )
        /// </summary>
        public UInt32 TimeDelta
        {
            get
            {
                UInt32 ret = 0;
                foreach(PlayItem item in this.PlayItems)
                {
                    ret += item.TimeDelta;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns a single TimeSpan object that represents total time span for the all playitems
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // Unlike UniqueDuration, this counts every play item, repeats included.
                TimeSpan ret = TimeSpan.Zero;
                foreach(PlayItem item in this.PlayItems)
                {
                    ret = ret.Add(item.Duration);
                }
                return ret;
            }
        }

        /// <summary>
        /// Other play items, info, markers
        /// </summary>
        public List<SubPath> SubPaths
        {
            get
            {
                return _subPaths;
            }
        }

        /// <summary>
        /// Length of data in bytes
        /// </summary>
        public UInt32 Length
        {
            get
            {
                return _length;
            }
            private set
            {
                _length = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Parse a file using the provided BinaryReader returning a Blu-ray MPLS PlayList type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray MPLS Playlist data block</param>
        /// <returns>A Blu-ray PlayList object whose properties were populated from the BinaryReader</returns>
        public static PlayList Parse(BinaryReader reader)
        {
            // The reader must be positioned at this block's length field.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            PlayList ret = new PlayList();

            // Length of the structure - 32 bits (in Big Endian)
            ret.Length = reader.ReadUInt32_BidEndian();

            // Recorded initial position in stream (after the length)
            long recordedPos = reader.BaseStream.Position;

            // Read in 2 bytes (never had a reason to use them)
            reader.ReadBytes(2);

            // The Number of play items - 16 bits
            int numberOfPlayItems = reader.ReadUInt16_BidEndian();

            // Number of sub-paths - 16 bits
            int numberOfSubPaths = reader.ReadUInt16_BidEndian();

            // Reset the PlayItems list
            ret.PlayItems.Clear();
            // Both lists are rebuilt together so that UniquePlayItems is always a subset of
            // PlayItems in first-seen order.
            ret.UniquePlayItems.Clear();

            // Read in the play items
            for (int i = 0; i < numberOfPlayItems; i++)
            {
                // Each PlayItem reads its own 16-bit length and skips any trailing data, so items
                // are read back to back.
                PlayItem playItem = PlayItem.Parse(reader);

                // Check to see if it is dup
                bool isDup = false;
                // A linear scan, so building the unique list costs O(n²) comparisons for n play
                // items (at most 65535).
                foreach(PlayItem unique in ret.UniquePlayItems)
                {
                    // Items match if they have the same clip, codec, STC, angle flag and in/out
                    // times. The first copy is kept.
                    if(playItem.EssentiallyEquals(unique))
                    {
                        isDup = true;
                    }
                }

                 // If not, add it as unique
                if (!isDup)
                {
                    // Only the first occurrence is kept here; every occurrence still goes into
                    // PlayItems.
                    ret.UniquePlayItems.Add(playItem);
                }

                // Stil add it into the library
                ret.PlayItems.Add(playItem);
            }

            // Reset the SubPaths list
            ret.SubPaths.Clear();

            // Read in the sub paths
            for (int i = 0; i < numberOfSubPaths; i++)
            {
                // Sub-paths come after all play items in the stream, so this loop must run second.
                ret.SubPaths.Add(SubPath.Parse(reader));
            }

            // Bytes consumed since the length field.
            long currentPosition = reader.BaseStream.Position - recordedPos;
            // Overrunning the declared length is only logged; the reader stays where it is.
            if (currentPosition > ret.Length)
            {
                Logger.GetInstance().Log(new LogMessage(new LogMessageSource("Bluray Library", "Parser/PlayList"), "We have read further than the object!", LogLevel.Error));
            }

            // If there is additional data, skip over it
            if (currentPosition < ret.Length)
            {
                // Skips any trailing bytes so the reader ends at the block's declared end.
                reader.ReadBytes((int)(ret.Length - currentPosition));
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

            // duration
            buff.Append(UniqueDuration);

            return buff.ToString().Trim();
        }
        #endregion
    }
}
