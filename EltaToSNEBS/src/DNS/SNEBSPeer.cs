using System;

namespace EltaTo.SNEBS.DNS
{
    /// <summary>
    /// Raised once for every newly seen member of the bus.
    /// </summary>
    public delegate void JoinDelegate(SNEBSPeer record);

    /// <summary>
    /// A member of the bus as seen by this client.
    /// </summary>
    public class SNEBSPeer : SNEBSPeerCore
    {
        private DateTime _lastActivity = DateTime.Now;

        /// <summary>When the last frame from this member was received.</summary>
        public DateTime LastActivity { get { return _lastActivity; } set { _lastActivity = value; } }

        /// <summary>Instance ID of the sending client (one per running SNEBSClient).</summary>
        internal string Instance { get; set; }

        internal SNEBSPeer Copy()
        {
            return (SNEBSPeer)MemberwiseClone();
        }
    }
}
