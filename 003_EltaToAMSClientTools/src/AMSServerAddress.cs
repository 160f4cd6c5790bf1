using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace EltaTo.AMS.ClientTools
{
    /// <summary>
    /// Where a media server (or, with its port, the local licence agent) answers: its address and
    /// WCF port, with the endpoints as the server hosts them under
    /// http://address:port/ams/akemi/management/.
    /// </summary>
    [DataContract(Namespace = "http://www.alvotor.com/ams/2012")]
    public class AMSServerAddress
    {
        public const string MANAGEMENT_PATH = "/ams/akemi/management/";

        private string _ipAddress = "";
        private int _port;
        private string _userName = "";
        private string _password = "";

        public AMSServerAddress(string ipAddress, int port, string userName, string password)
        {
            IPAddress = ipAddress;
            Port = port;
            UserName = userName;
            Password = password;
        }

        [DataMember]
        public string IPAddress
        {
            get { return _ipAddress; }
            private set { _ipAddress = value ?? ""; }
        }

        [DataMember]
        public int Port
        {
            get { return _port; }
            private set { _port = value < 0 ? 0 : value; }
        }

        [DataMember]
        public string UserName
        {
            get { return _userName; }
            private set { _userName = value ?? ""; }
        }

        [DataMember]
        public string Password
        {
            get { return _password; }
            private set { _password = value ?? ""; }
        }

        /// <summary>
        /// The binding every management endpoint uses (large messages for the video lists).
        /// </summary>
        public static BasicHttpBinding Binding()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = 64;
            binding.SendTimeout = TimeSpan.FromMinutes(2);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(2);
            return binding;
        }

        private EndpointAddress Endpoint(string path)
        {
            return new EndpointAddress("http://" + IPAddress + ":" + Port + path);
        }

        public EndpointAddress SvcEP_VBrowse() { return Endpoint(MANAGEMENT_PATH + "vbrowser"); }
        public EndpointAddress SvcEP_VEdit() { return Endpoint(MANAGEMENT_PATH + "veditor"); }
        public EndpointAddress SvcEP_MiscData() { return Endpoint(MANAGEMENT_PATH + "data"); }
        public EndpointAddress SvcEP_Identify() { return Endpoint(MANAGEMENT_PATH + "identify"); }

        /// <summary>
        /// The licence agent's licence endpoint (this address then holds the agent's port).
        /// </summary>
        public EndpointAddress SvcEP_License() { return Endpoint("/ams/licenseagent/license/"); }

        public override string ToString()
        {
            return IPAddress + ":" + Port;
        }
    }
}
