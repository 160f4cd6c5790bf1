namespace EltaTo.IWS.ClientTools.Agent
{
    /// <summary>
    /// Which IWS server an agent talks to.
    /// </summary>
    public enum AgentTarget
    {
        License,
        VideoMetadata
    }
}
