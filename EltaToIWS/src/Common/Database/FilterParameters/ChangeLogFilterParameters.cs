using System;
using System.Runtime.Serialization;

namespace EltaTo.IWS.Common.Database.FilterParameters
{
    /// <summary>
    /// Narrows a change-log listing; null members do not filter.
    /// </summary>
    [DataContract(Name = "ChangeLogFilterParameters", Namespace = "http://www.alvotor.com/iws/2012")]
    public class ChangeLogFilterParameters
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public DateTime? From { get; set; }

        [DataMember]
        public DateTime? To { get; set; }
    }
}
