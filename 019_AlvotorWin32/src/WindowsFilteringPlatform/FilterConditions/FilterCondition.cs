using System;
using System.Net;

namespace Alvotor.Win32.WindowsFilteringPlatform.FilterConditions
{
    /// <summary>
    /// The packet field a condition tests (FilterFieldHelper maps it to FWPM_CONDITION_*).
    /// </summary>
    public enum FilterField
    {
        IPProtocol,
        IPPortRemote,
        IPPortLocal,
        IPAddressRemote,
        IPAddressLocal
    }

    /// <summary>
    /// How the field is compared with the value; same order as FWP_MATCH_TYPE.
    /// </summary>
    public enum FilterMatch
    {
        Equal = 0,
        Greater = 1,
        Less = 2,
        GreaterOrEqual = 3,
        LessOrEqual = 4,
        Range = 5
    }

    /// <summary>
    /// One condition of a filter.
    /// </summary>
    public abstract class FilterCondition
    {
        protected FilterField _field;
        private FilterMatch _match = FilterMatch.Equal;

        public FilterMatch Match
        {
            get { return _match; }
            set { _match = value; }
        }

        protected FilterCondition()
        {
        }

        /// <summary>
        /// The field key and match type; subclasses fill in the value.
        /// </summary>
        public virtual WFPNative.FWPM_FILTER_CONDITION0 GetFWPM()
        {
            WFPNative.FWPM_FILTER_CONDITION0 condition = new WFPNative.FWPM_FILTER_CONDITION0();
            condition.fieldKey = FilterFieldHelper.ToGuid(_field);
            condition.matchType = (WFPNative.FWP_MATCH_TYPE)_match;
            return condition;
        }
    }

    /// <summary>
    /// Condition on a local or remote IPv4 address and mask. WFPFirewall supplies the
    /// unmanaged address/mask block.
    /// </summary>
    public class FilterConditionIPv4Address : FilterCondition
    {
        private IPAddress _address = IPAddress.Any;
        private IPAddress _mask = IPAddress.Broadcast;

        public FilterField Field
        {
            get { return _field; }
            set
            {
                _field = value;
                if (_field != FilterField.IPAddressLocal && _field != FilterField.IPAddressRemote)
                    _field = FilterField.IPAddressRemote;
            }
        }

        public IPAddress Address { get { return _address; } set { _address = value; } }
        public IPAddress Mask { get { return _mask; } set { _mask = value; } }

        public FilterConditionIPv4Address()
        {
            Field = FilterField.IPAddressRemote;
        }

        public FilterConditionIPv4Address(FilterField field, FilterMatch match, IPAddress address, IPAddress mask)
        {
            Field = field;
            Match = match;
            Address = address;
            Mask = mask;
        }

        /// <summary>
        /// The address as a host-order number, e.g. 192.168.1.2 gives 0xC0A80102.
        /// </summary>
        public static uint IPAddressToUInt(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        public override WFPNative.FWPM_FILTER_CONDITION0 GetFWPM()
        {
            WFPNative.FWPM_FILTER_CONDITION0 condition = base.GetFWPM();
            condition.conditionValue.type = WFPNative.FWP_DATA_TYPE.V4_ADDR_MASK;
            return condition;
        }
    }
}
