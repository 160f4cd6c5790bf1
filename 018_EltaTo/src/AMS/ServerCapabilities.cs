/*
 * Four boolean flags (Video, Audio, Image, PlexMC) that travel as a data contract named
 * ServerCapabilities in its own namespace. Each is a plain field-backed property marked
 * DataMember, so all four are serialized, and any flag never set stays false.
 */
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace EltaTo.AMS
{
    [DataContract(Name = "ServerCapabilities", Namespace = "http://www.alvotor.com/ams/2012")]
    public class ServerCapabilities
    {
        private bool _video;
        private bool _audio;
        private bool _image;
        private bool _plexMC;

        [DataMember]
        public bool Video
        {
            get { return _video; }
            set { _video = value; }
        }

        [DataMember]
        public bool Audio
        {
            get { return _audio; }
            set { _audio = value; }
        }

        [DataMember]
        public bool Image
        {
            get { return _image; }
            set { _image = value; }
        }

        [DataMember]
        public bool PlexMC
        {
            get { return _plexMC; }
            set { _plexMC = value; }
        }
    }
}
