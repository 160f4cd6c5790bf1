using System.Runtime.Serialization;

namespace EltaTo.IWS.VideoMetadata.Database.Data.Base
{
    /// <summary>
    /// How a medium is identified again; the order of a list is sent to the server.
    /// </summary>
    [DataContract(Name = "IdentifyStrategy", Namespace = "http://www.alvotor.com/iws/2012")]
    public enum IdentifyStrategy : int
    {
        [EnumMember] BestGuess = 0,
        [EnumMember] OptimalPlacement = 1,
        [EnumMember] Random = 2,
        [EnumMember] Title = 3,
        [EnumMember] TheBoss = 4
    }
}
