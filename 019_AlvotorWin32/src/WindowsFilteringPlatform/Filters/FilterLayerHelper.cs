using System;

namespace Alvotor.Win32.WindowsFilteringPlatform.Filters
{
    public static class FilterLayerHelper
    {
        /// <summary>
        /// Only the three IPv4 ALE layers are mapped. Any other value yields Guid.Empty, which
        /// Engage passes on unchanged as the layer key.
        /// </summary>
        public static Guid ToGuid(FilterLayer layer)
        {
            switch (layer)
            {
                case FilterLayer.AuthListenV4:
                    return WFPNative.FWPM_LAYER.ALE_AUTH_LISTEN_V4;
                case FilterLayer.AuthConnectV4:
                    return WFPNative.FWPM_LAYER.ALE_AUTH_CONNECT_V4;
                case FilterLayer.AuthRecvAcceptV4:
                    return WFPNative.FWPM_LAYER.ALE_AUTH_RECV_ACCEPT_V4;
                default:
                    return Guid.Empty;
            }
        }
    }
}
