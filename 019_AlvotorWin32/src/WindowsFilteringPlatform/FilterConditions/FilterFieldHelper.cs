using System;

namespace Alvotor.Win32.WindowsFilteringPlatform.FilterConditions
{
    public static class FilterFieldHelper
    {
        /// <summary>
        /// Translates a field to its WFP condition key; unmapped fields yield Guid.Empty. In
        /// FilterConditionPort, the port fields pair with UINT16 values.
        /// </summary>
        public static Guid ToGuid(FilterField field)
        {
            switch (field)
            {
                case FilterField.IPProtocol:
                    return WFPNative.FWPM_CONDITION.IP_PROTOCOL;
                case FilterField.IPPortRemote:
                    return WFPNative.FWPM_CONDITION.IP_REMOTE_PORT;
                case FilterField.IPPortLocal:
                    return WFPNative.FWPM_CONDITION.IP_LOCAL_PORT;
                case FilterField.IPAddressRemote:
                    return WFPNative.FWPM_CONDITION.IP_REMOTE_ADDRESS;
                case FilterField.IPAddressLocal:
                    return WFPNative.FWPM_CONDITION.IP_LOCAL_ADDRESS;
                default:
                    return Guid.Empty;
            }
        }
    }
}
