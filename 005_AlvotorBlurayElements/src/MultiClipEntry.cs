using System;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Bluray.Elements
{
    /// <summary>
    /// An angle-style entry: a 5-byte clip name, a 4-byte codec id and one STC byte, 10 bytes in
    /// all with no length field.
    /// </summary>
    public class MultiClipEntry
    {
        private string _clipInformationFileName = "";
        private string _clipCodecIdentifier = "";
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
        /// Parse a file using the provided BinaryReader returning a Blu-ray MultiClipEntry type object
        /// </summary>
        /// <param name="reader">An open BinaryReader of a Blu-ray MultiClipEntry</param>
        /// <returns>A Blu-ray MultiClipEntry object whose properties were populated from the BinaryReader</returns>
        public static MultiClipEntry Parse(BinaryReader reader)
        {
            // The reader must already sit at the entry; exactly 10 bytes are consumed.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            MultiClipEntry ret = new MultiClipEntry();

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
