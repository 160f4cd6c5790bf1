using System;

namespace EltaTo.SNEBS.DNS
{
    /// <summary>
    /// The record every SNEBS member announces about itself: serial numbers, address and service.
    /// </summary>
    public class SNEBSPeerCore
    {
        private string _swSerialNo = "";
        private string _hwSerialNo = "";
        private string _ipAddress = "";
        private string _niceName = "";
        private string _svcClass = "";
        private string _svcID = "";
        private string _aboutPath = "";
        private int _svcPort;
        private int _distance;
        private DateTime _runningSince = DateTime.Now;

        /// <summary>Software serial number (AMS account serial no) of the installation.</summary>
        public virtual string SwSerialNo { get { return _swSerialNo; } set { _swSerialNo = value ?? ""; } }
        /// <summary>Hardware serial number of the installation.</summary>
        public virtual string HwSerialNo { get { return _hwSerialNo; } set { _hwSerialNo = value ?? ""; } }
        /// <summary>Dotted IPv4 address of the member.</summary>
        public virtual string IPAddress { get { return _ipAddress; } set { _ipAddress = value ?? ""; } }
        /// <summary>A short name understandable to a system administrator.</summary>
        public virtual string NiceName { get { return _niceName; } set { _niceName = value ?? ""; } }
        /// <summary>Service class (see SNEBSConstants).</summary>
        public virtual string SvcClass { get { return _svcClass; } set { _svcClass = value ?? ""; } }
        /// <summary>Service ID (see SNEBSConstants).</summary>
        public virtual string SvcID { get { return _svcID; } set { _svcID = value ?? ""; } }
        /// <summary>Path appended to "http://" + IPAddress to reach the member's about page.</summary>
        public virtual string AboutPath { get { return _aboutPath; } set { _aboutPath = value ?? ""; } }
        /// <summary>Service port of the member.</summary>
        public virtual int SvcPort { get { return _svcPort; } set { _svcPort = value; } }
        /// <summary>0 when the member runs on this machine, 1 otherwise.</summary>
        public virtual int Distance { get { return _distance; } set { _distance = value; } }
        /// <summary>When the member started.</summary>
        public virtual DateTime RunningSince { get { return _runningSince; } set { _runningSince = value; } }
    }
}
