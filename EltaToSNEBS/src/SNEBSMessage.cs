using System;
using EltaTo.SNEBS.DNS;

namespace EltaTo.SNEBS
{
    /// <summary>
    /// Raised for every event received from another member.
    /// </summary>
    public delegate void SNEBSMessageDelegate(SNEBSMessage message);

    /// <summary>
    /// An event received over the bus.
    /// </summary>
    public class SNEBSMessage
    {
        private string _uri;
        private SNEBSPeer _from;
        private string _body;
        private string _to;

        public SNEBSMessage(string uri, SNEBSPeer from, string body, string to)
        {
            _uri = uri;
            _from = from;
            _body = body ?? "";
            _to = to ?? "";
        }

        /// <summary>The event (see SNEBSURI).</summary>
        public string URI { get { return _uri; } }
        /// <summary>The sending member.</summary>
        public SNEBSPeer From { get { return _from; } }
        /// <summary>The body text of the event.</summary>
        public string BodyAsString { get { return _body; } }
        /// <summary>The software serial number the event was addressed to; empty for everybody.</summary>
        public string To { get { return _to; } }
    }
}
