using System;

namespace Alvotor.Win32.WindowsFilteringPlatform.FilterConditions
{
    /// <summary>
    /// Condition on a local or remote port, sent to WFP as a UINT16 value.
    /// </summary>
    public class FilterConditionPort : FilterCondition
    {
        #region Well-known IP ports

        /// <summary>
        /// Named shortcuts for common port numbers; the constructor that takes one just casts it to
        /// int.
        /// </summary>
        public enum WellKnownIPPort
        {
            Echo = 7,
            Discard = 9,
            Systat = 11,
            Daytime = 13,
            Netstat = 15,
            FTP = 21,
            SSH = 22,
            Telnet = 23,
            SMTP = 25,
            TimeServer = 37,
            NameServer = 42,
            WhoIs = 43,
            DNS = 53,
            MTP = 57,
            DHCP = 68,
        }

        #endregion

        #region Private members

        private int _port = 0;

        #endregion

        #region Public interface

        /// <summary>
        /// Identifies the field to be tested by the fiter condition.
        /// </summary>
        public FilterField Field
        {
            get
            {
                return _field;
            }
            set
            {
                // Additional check for FilterConditionPort type
                _field = value;
                // Only port fields apply here. Any other field is coerced to IPPortRemote; e.g.
                // IPProtocol becomes IPPortRemote.
                if (_field != FilterField.IPPortLocal && _field != FilterField.IPPortRemote)
                    _field = FilterField.IPPortRemote;
            }
        }

        /// <summary>
        /// The value against which the condition must be evalutated.
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                // Clamped to [0, 65535] so the ushort cast in GetFWPM loses nothing; e.g. -1
                // becomes 0 and 70000 becomes 65535.
                if (_port < 0)
                    _port = 0;
                if (_port > UInt16.MaxValue)
                    _port = UInt16.MaxValue;
            }
        }

        #endregion

        #region Constructors

        public FilterConditionPort()
            : base()
        {
            // Defaults to the remote port; Port stays 0.
            Field = FilterField.IPPortRemote;
        }

        /// <summary>
        /// Instantiates a specific port filter
        /// </summary>
        /// <param name="field">Describes the field that is to be tested by the filter.</param>
        /// <param name="match">Additional match criteria for the filter.</param>
        /// <param name="port">Value of the filter.</param>
        public FilterConditionPort(FilterField field, FilterMatch match, int port)
            : base()
        {
            // Set through the properties so the field coercion and port clamp apply.
            Field = field;
            Match = match;
            Port = port;
        }

        /// <summary>
        /// Instantiates a specfic port filter
        /// </summary>
        /// <param name="field">Describes the field that is to be tested by the filter.</param>
        /// <param name="match">Additional match criteria for the filter.</param>
        /// <param name="port">Well-known IP port</param>
        public FilterConditionPort(FilterField field, FilterMatch match, WellKnownIPPort port)
            : base()
        {
            Field = field;
            Match = match;
            Port = (int)port;
        }

        #endregion

        #region Method overrides

        /// <summary>
        /// Retrieves the structure for use with the WFP implementation
        /// </summary>
        /// <returns></returns>
        public override WFPNative.FWPM_FILTER_CONDITION0 GetFWPM()
        {
            // The base supplies the field key and match type; only the value type and value are
            // filled in here.
            WFPNative.FWPM_FILTER_CONDITION0 fwpmFilter = base.GetFWPM();
            fwpmFilter.conditionValue.type = WFPNative.FWP_DATA_TYPE.UINT16;
            fwpmFilter.conditionValue.value.uint16 = (ushort)Port;
            return fwpmFilter;
        }
        #endregion
    }
}
