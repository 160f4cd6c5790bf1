using System;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// One extra angle of a multi-angle play item. Fixed 10 bytes: 5-byte clip name, 4-byte codec
    /// id, one STC byte. It has no length field of its own.
    /// </summary>
    public class PlayItemAngle
    {
        // The file name of the Clpi file to load for this play item
        private string _clipInformationFileName = "";

        // The codec to be used to decode the referenced video
        private string _clipCodecIdentifier = "";

        // Reference to which STC area in the referenced clip has to be used
        private int _refToSTCID = 0;

        #region Properties

        #region Public

        /// <summary>
        /// The file name of the Clpi file to load for this play item
        /// </summary>
        public string ClipInformationFileName
        {
            get
            {
                return _clipInformationFileName;
            }
            private set
            {
                _clipInformationFileName = value;
            }
        }

        /// <summary>
        /// The codec to be used to decode the referenced video
        /// </summary>
        public string ClipCodecIdentifier
        {
            get
            {
                return _clipCodecIdentifier;
            }
            private set
            {
                _clipCodecIdentifier = value;
            }
        }

        /// <summary>
        /// Reference to which STC area in the referenced clip has to be used
        /// </summary>
        public int RefToSTCID
        {
            get
            {
                return _refToSTCID;
            }
            private set
            {
                _refToSTCID = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Parse a file using the provided BinaryReader returning a Blu-ray PlayItemAngle type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray PlayItemAngle</param>
        /// <returns>A Blu-ray PlayItemAngle object whose properties were populated from the BinaryReader</returns>
        public static PlayItemAngle Parse(BinaryReader reader)
        {
            // The reader must already sit at the angle entry; exactly 10 bytes are consumed, so
            // the angle loop in PlayItem relies on that fixed size.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            PlayItemAngle ret = new PlayItemAngle();

            // Clip information file name - 5 bytes
            ret.ClipInformationFileName = reader.ReadString(5);

            // Clip codec identifier - 4 bytes
            ret.ClipCodecIdentifier = reader.ReadString(4);

            // Reference to which STC area in the referenced clip has to be used (4 bits)
            // 4 bits reserved
            ret.RefToSTCID = reader.ReadByte();

            return ret;
        }
    }
}
