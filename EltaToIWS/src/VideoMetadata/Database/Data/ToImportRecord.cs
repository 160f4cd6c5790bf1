using System;
using System.Runtime.Serialization;

using EltaTo.Media.Generic;

namespace EltaTo.IWS.VideoMetadata.Database.Data
{
    /// <summary>
    /// A request to the video metadata server to import a title it does not know yet, keyed by
    /// product code.
    /// </summary>
    [DataContract(Name = "ToImportRecord", Namespace = "http://www.alvotor.com/iws/2012")]
    public class ToImportRecord
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public MediumKind Kind { get; set; }

        [DataMember]
        public string ASIN { get; set; }

        [DataMember]
        public string GTIN { get; set; }

        [DataMember]
        public string UPC { get; set; }

        [DataMember]
        public DateTime Requested { get; set; }
    }
}
