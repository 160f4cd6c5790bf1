namespace Alvotor.Win32.WindowsFilteringPlatform.Filters
{
    /// <summary>
    /// What a filter does with matching traffic (FilterActionHelper maps it to FWP_ACTION_*).
    /// </summary>
    public enum FilterAction
    {
        None = 0,
        Block,
        Permit
    }

    /// <summary>
    /// The WFP layer a filter applies to (FilterLayerHelper maps it to FWPM_LAYER_*).
    /// </summary>
    public enum FilterLayer
    {
        None = 0,
        AuthListenV4,
        AuthConnectV4,
        AuthRecvAcceptV4
    }
}
