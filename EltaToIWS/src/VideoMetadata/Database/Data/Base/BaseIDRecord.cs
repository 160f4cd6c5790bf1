using System.Runtime.Serialization;

using EltaTo.Media.Video;

namespace EltaTo.IWS.VideoMetadata.Database.Data.Base
{
    /// <summary>
    /// One identifier of a disc (disc hash or product code) sent to the identify service.
    /// </summary>
    [DataContract(Name = "BaseIDRecord", Namespace = "http://www.alvotor.com/iws/2012")]
    public class BaseIDRecord
    {
        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public DiscIDKind Kind { get; set; }
    }
}
