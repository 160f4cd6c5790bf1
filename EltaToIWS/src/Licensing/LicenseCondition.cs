using System.Runtime.Serialization;

namespace EltaTo.IWS.Licensing
{
    /// <summary>
    /// Condition of a licence as judged by the licence agent (License.DetermineCondition_AtAgent).
    /// Only Valid lets the licensed features be used.
    /// </summary>
    [DataContract(Name = "LicenseCondition", Namespace = "http://www.alvotor.com/ams/2012")]
    public enum LicenseCondition : int
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Valid = 1,
        [EnumMember] Disabled = 2,
        [EnumMember] Expired = 3,
        [EnumMember] WrongHardware = 4,
        [EnumMember] Tampered = 5,
        /// <summary>
        /// A placeholder licence built locally by a client; never a licence from the IWS server.
        /// </summary>
        [EnumMember] DONT_FUCKING_USE_LOCAL_RESOURCE = 6
    }

    public static class LicenseConditionHelper
    {
        public static string ToPrettyString(this LicenseCondition condition)
        {
            switch (condition)
            {
                case LicenseCondition.Valid: return "Valid";
                case LicenseCondition.Disabled: return "Disabled";
                case LicenseCondition.Expired: return "Expired";
                case LicenseCondition.WrongHardware: return "Wrong hardware (MAC address does not match this machine)";
                case LicenseCondition.Tampered: return "Tampered (checksum does not match)";
                case LicenseCondition.DONT_FUCKING_USE_LOCAL_RESOURCE: return "Local placeholder (not a licence)";
                default: return "Unknown";
            }
        }
    }
}
