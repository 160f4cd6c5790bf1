using System.Runtime.Serialization;

namespace EltaTo.IWS.Upgrading
{
    /// <summary>
    /// What the IWS server tells an installation to upgrade to: the version, the file to download
    /// and the script (Upgrade.bat) that installs it.
    /// </summary>
    [DataContract(Name = "ProductUpgradeInstructions", Namespace = "http://www.alvotor.com/iws/2012")]
    public class ProductUpgradeInstructions
    {
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string DownloadUrl { get; set; }

        [DataMember]
        public string Script { get; set; }
    }
}
