/*
 * StartParameters holds the settings for starting the video player and round-trips them through a
 * stream with DataContractSerializer (Write and Read). Callers can build it with the empty
 * constructor, with a serial number, program and start bookmark, or from a medium bundle.
 * FromBookmark turns stored bookmark data into an engine Bookmark. Most state is serialized
 * straight from private fields. DataContractSerializer does not run constructors or field
 * initialisers when reading, so a member missing from the stream stays at its type default, such
 * as a zero threshold or a null serial.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using AMSServerAddress = EltaTo.AMS.ClientTools.AMSServerAddress;
using Bookmark = Alvotor.VideoEngine.Engine.Bookmarking.Bookmark;
using MediaItem = EltaTo.Media.Generic.MediaItem;
using VMediumBundle = EltaTo.Media.Video.VMediumBundle;
using VMediumEnvelope = EltaTo.Media.Video.VMediumEnvelope;
using VProgram = EltaTo.Media.Video.VProgram;
using VBookmarkData = EltaTo.Media.Video.Bookmarks.VBookmarkData;
using VBookmarkType = EltaTo.Media.Video.Bookmarks.VBookmarkType;
using AudioRenderingPath = Alvotor.VideoEngine.Engine.Support.AudioRenderingPath;
using VideoRenderingPath = Alvotor.VideoEngine.Engine.Support.VideoRenderingPath;

namespace EltaTo.AMS.Landarex.VideoPlayer
{
    /// <summary>
    /// The contract name and namespace are part of the serialized form, so changing either stops
    /// Read from accepting streams written earlier.
    /// </summary>
    [DataContract(Name = "VideoPlayerStartParameters", Namespace = "http://www.alvotor.com/ams/2012")]
    public class StartParameters
    {
        /// <summary>
        /// DataMember has no Name here, so each element is named after its field, and renaming the
        /// field changes the stored format.
        /// </summary>
        [DataMember]
        private string _swSerialNo = "";

        [DataMember]
        private FileInfo _file = null;

        [DataMember]
        private AMSServerAddress _serverAddress = null;

        [DataMember]
        private Guid _programGuid = Guid.Empty;

        [DataMember]
        private VMediumEnvelope _vmediumEnvelope = null;

        //start bookmark,not Current
        [DataMember]
        private Bookmark _startBookmark=null;

        //Movie play or not
        [DataMember]
        private bool _tryToPlayMovie = false;


        /// <summary>
        /// This field is not serialized itself; its value travels through the VideoRenderingPath
        /// property, which carries DataMember.
        /// </summary>
        private VideoRenderingPath _videoRenderingPath = null;

        /// <summary>
        /// Serialized through the AudioRenderingPaths property, like the video path.
        /// </summary>
        private List<AudioRenderingPath> _audioRenderingPaths = null;

        [DataMember]
        private TimeSpan _screensaverDelay = TimeSpan.Zero;

        [DataMember]
        private bool _screensaverUseCoverArtCache = false;

        [DataMember]
        private bool _blurayPreferArcsoft = false;

        /// <summary>
        /// Default of 30 seconds; the property setter keeps the value positive, but Read restores
        /// this field directly and bypasses that check.
        /// </summary>
        [DataMember]
        private TimeSpan _blurayPlayListThreshold = TimeSpan.FromSeconds(30);

        [DataMember]
        private bool _showFullReleaseDate = false;

        public FileInfo File
        {
            get { return _file; }
            set { _file = value; }
        }

        public string SwSerialNo
        {
            get { return _swSerialNo; }
            set { _swSerialNo = value; }
        }

        public AMSServerAddress ServerAddress
        {
            get { return _serverAddress; }
            set { _serverAddress = value; }
        }

        public Guid ProgramGuid
        {
            get { return _programGuid; }
            set { _programGuid = value; }
        }

        public VMediumEnvelope VMediumEnvelope
        {
            get { return _vmediumEnvelope; }
            set { _vmediumEnvelope = value; }
        }

        public Bookmark StartBookmark 
        { 
            get { return _startBookmark; } 
            // Private setter, so only a constructor sets the start bookmark, and FromBookmark goes
            // through one.
            private set { _startBookmark=value; }
        }

        public bool TryToPlayMovie
        {
            get { return _tryToPlayMovie; }
            set { _tryToPlayMovie = value; }
        }

        /// <summary>
        /// The getter creates an empty path on first read, so callers and the serializer never get
        /// null here.
        /// </summary>
        [DataMember]
        public VideoRenderingPath VideoRenderingPath
        { 
            get
            {
                if (_videoRenderingPath == null)
                {
                    _videoRenderingPath = new VideoRenderingPath();
                }
                return _videoRenderingPath;
            }
            set { _videoRenderingPath = value; }
        }

        /// <summary>
        /// Likewise created on first read, so it is never null; an empty list is written when no
        /// paths were added.
        /// </summary>
        [DataMember]
        public List<AudioRenderingPath> AudioRenderingPaths
        {
            get
            {
                if (_audioRenderingPaths == null)
                {
                    _audioRenderingPaths = new List<AudioRenderingPath>();
                }
                return _audioRenderingPaths;
            }
            set
            {
                _audioRenderingPaths = value;
            }
        }

        public TimeSpan ScreensaverDelay
        {
            get { return _screensaverDelay; }
            set { _screensaverDelay = value; }
        }

        public bool ScreensaverUseCoverArtCache
        {
            get { return _screensaverUseCoverArtCache; }
            set { _screensaverUseCoverArtCache = value; }
        }

        public bool BlurayPreferArcsoft
        {
            get { return _blurayPreferArcsoft; }
            set { _blurayPreferArcsoft = value; }
        }

        public TimeSpan BlurayPlayListThreshold
        {
            get { return _blurayPlayListThreshold; }
            set
            {
                // Zero or negative falls back to 30 seconds: setting TimeSpan.Zero or minus five
                // seconds both store 30 seconds.
                if (value <= TimeSpan.Zero)
                {
                    _blurayPlayListThreshold = TimeSpan.FromSeconds(30);
                }
                else
                {
                    _blurayPlayListThreshold = value;
                }
            }
        }

        public bool ShowFullReleaseDate
        {
            get { return _showFullReleaseDate; }
            set { _showFullReleaseDate = value; }
        }

        public StartParameters() { }


        /// <summary>
        /// Leaves VMediumEnvelope null; only the bundle constructor fills it.
        /// </summary>
        public StartParameters(String swSerialNo, Guid programGuid, Bookmark startBookmark, bool tryToPlayMovie)
        {
            this.SwSerialNo = swSerialNo;
            this.ProgramGuid = programGuid;
            this.StartBookmark = startBookmark;
            this.TryToPlayMovie = tryToPlayMovie;
        }

        /// <summary>
        /// Start parameters that play a program from a stored bookmark (its start bookmark, or a
        /// resume point chosen from a list). The bookmark type decides how the engine is told the
        /// point: a file position, a stored DVD bookmark, or a DVD title and position, each with
        /// its audio and subpicture tracks. Without a bookmark, playback begins from the start.
        /// A bookmark type not listed here gives null, which VideoPlayerManager.Open ignores.
        /// </summary>
        public static StartParameters FromBookmark(String swSerialNo, Guid programGuid, VBookmarkData bookmark)
        {
            if (bookmark == null)
            {
                return new StartParameters(swSerialNo, programGuid, null, true);
            }

            switch (bookmark.Type)
            {
                case VBookmarkType.File:
                    return new StartParameters(swSerialNo, programGuid, new Bookmark(bookmark.Position, bookmark.Audio, bookmark.Subpic), true);
                case VBookmarkType.MsDvd:
                case VBookmarkType.MsDvdPortable:
                    return new StartParameters(swSerialNo, programGuid, new Bookmark(bookmark.MSDvdBookmark, false), true);
                case VBookmarkType.DvdGeneric:
                    return new StartParameters(swSerialNo, programGuid, new Bookmark(bookmark.Title, bookmark.Position, bookmark.Audio, bookmark.Subpic), true);
            }
            return null;
        }

        public StartParameters(String swSerialNo, VMediumBundle mediumBundle, bool tryToPlayMovie)
        {
            this.SwSerialNo = swSerialNo;
            // An envelope is built only when the bundle, its medium and its program list exist and
            // both lists are non-empty; otherwise VMediumEnvelope stays null.
            if ((mediumBundle != null) && (mediumBundle.Medium != null)
                && (mediumBundle.Programs != null) && (mediumBundle.Programs.Count > 0)
                && (mediumBundle.Medium.Programs.Count > 0)
                )
            {
                VProgram vprogram = null;
                // The search finds the bundle program whose Guid equals the medium's first program
                // id; with no break, the last match wins.
                foreach (VProgram program in mediumBundle.Programs)
                {
                    if (program.Guid.Equals(mediumBundle.Medium.Programs[0]))
                        vprogram = program;
                }
                // With no match, the first bundle program is used and written back into the
                // medium's first slot, which changes the caller's bundle.
                if (vprogram == null)
                {
                    vprogram = mediumBundle.Programs[0];
                    mediumBundle.Medium.Programs[0] = vprogram.Guid;
                }
                this.VMediumEnvelope = new VMediumEnvelope(vprogram.Guid, mediumBundle.Medium);
            }
            // TryToPlayMovie is set whether or not an envelope was built.
            this.TryToPlayMovie = tryToPlayMovie;
        }

        public bool Write(Stream stream)
        {
            try
            {
                // Returns true only once WriteObject finishes; any serializer or stream exception
                // is swallowed and gives false.
                DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(StartParameters));
                dataContractSerializer.WriteObject(stream, this);            
                return true;
            }
            catch 
            { 
            }
            return false;
        }

        public static StartParameters Read(Stream stream)
        {
            if (stream != null)
            {
                try
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(StartParameters));
                    // The cast is inside the try, so bad XML, an unexpected root element or a
                    // wrong type all give null, as a null stream does.
                    object startParametersObj = dataContractSerializer.ReadObject(stream);
                    return (StartParameters)startParametersObj;
                }
                catch
                { 
                }
            }
            return null;
        }
    }
}
