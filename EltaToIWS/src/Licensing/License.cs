using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

using Alvotor.Utilities.ConfigurationSerializer;

namespace EltaTo.IWS.Licensing
{
    /// <summary>
    /// A licence issued by the IWS licence server for one installation. It crosses WCF (agent to
    /// media server and player) and the agent keeps it as License.xml.
    /// </summary>
    [DataContract(Name = "License", Namespace = "http://www.alvotor.com/ams/2012")]
    [RobustConfigurationContract(Name = "License", Namespace = "http://www.alvotor.com/ams/2012")]
    public class License
    {
        #region Feature keys
        public const string FEATURE_COMPONENT_AKEMISERVER = "Component_AkemiServer";
        public const string FEATURE_COMPONENT_LANDAREX = "Component_Landarex";
        public const string FEATURE_COMPONENT_PLEXMC = "Component_PlexMC";
        public const string FEATURE_MODE_AUDIO = "Mode_Audio";
        public const string FEATURE_MODE_VIDEO = "Mode_Video";
        public const string FEATURE_MODE_IMAGE = "Mode_Image";
        public const string FEATURE_STORAGELIMIT_GB = "StorageLimit_GB";
        #endregion

        #region Properties
        [DataMember, RobustConfigurationMember]
        public string ModelId { get { return _modelId; } set { _modelId = value ?? ""; } }

        [DataMember, RobustConfigurationMember]
        public string HwSerialNo { get { return _hwSerialNo; } set { _hwSerialNo = value ?? ""; } }

        [DataMember, RobustConfigurationMember]
        public string SwSerialNo { get { return _swSerialNo; } set { _swSerialNo = value ?? ""; } }

        [DataMember, RobustConfigurationMember]
        public string CustomerId { get { return _customerId; } set { _customerId = value ?? ""; } }

        [DataMember, RobustConfigurationMember]
        public string GeneratedBy { get { return _generatedBy; } set { _generatedBy = value ?? ""; } }

        [DataMember, RobustConfigurationMember]
        public DateTime Created { get { return _created; } set { _created = value; } }

        /// <summary>
        /// Last day of use; DateTime.MinValue when the licence has no fixed end date.
        /// </summary>
        [DataMember, RobustConfigurationMember]
        public DateTime ExpiresDate { get { return _expiresDate; } set { _expiresDate = value; } }

        /// <summary>
        /// Lease length counted from Created; 0 when the licence has no lease.
        /// </summary>
        [DataMember, RobustConfigurationMember]
        public int ExpiresDays { get { return _expiresDays; } set { _expiresDays = value; } }

        [DataMember, RobustConfigurationMember]
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }

        [DataMember, RobustConfigurationMember]
        public LicenseCondition Condition { get { return _condition; } set { _condition = value; } }

        [DataMember, RobustConfigurationMember]
        public List<string> MACAddresses
        {
            get { if (_macAddresses == null) _macAddresses = new List<string>(); return _macAddresses; }
            set { _macAddresses = value; }
        }

        [DataMember, RobustConfigurationMember]
        public Dictionary<string, string> Features
        {
            get { if (_features == null) _features = new Dictionary<string, string>(); return _features; }
            set { _features = value; }
        }

        [DataMember, RobustConfigurationMember]
        public string Md5Sum { get { return _md5Sum; } set { _md5Sum = value ?? ""; } }

        public bool Feature_HasComponent_AkemiServer { get { return GetFeatureBool(FEATURE_COMPONENT_AKEMISERVER); } set { SetFeature(FEATURE_COMPONENT_AKEMISERVER, value); } }
        public bool Feature_HasComponent_Landarex { get { return GetFeatureBool(FEATURE_COMPONENT_LANDAREX); } set { SetFeature(FEATURE_COMPONENT_LANDAREX, value); } }
        public bool Feature_HasComponent_PlexMC { get { return GetFeatureBool(FEATURE_COMPONENT_PLEXMC); } set { SetFeature(FEATURE_COMPONENT_PLEXMC, value); } }
        public bool Feature_HasMode_Audio { get { return GetFeatureBool(FEATURE_MODE_AUDIO); } set { SetFeature(FEATURE_MODE_AUDIO, value); } }
        public bool Feature_HasMode_Video { get { return GetFeatureBool(FEATURE_MODE_VIDEO); } set { SetFeature(FEATURE_MODE_VIDEO, value); } }
        public bool Feature_HasMode_Image { get { return GetFeatureBool(FEATURE_MODE_IMAGE); } set { SetFeature(FEATURE_MODE_IMAGE, value); } }
        public int Feature_StorageLimit_GB
        {
            get
            {
                string s;
                int gb;
                if (Features.TryGetValue(FEATURE_STORAGELIMIT_GB, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out gb)) return gb;
                return 0;
            }
            set { Features[FEATURE_STORAGELIMIT_GB] = value.ToString(CultureInfo.InvariantCulture); }
        }
        #endregion

        #region Fields
        private string _modelId = "";
        private string _hwSerialNo = "";
        private string _swSerialNo = "";
        private string _customerId = "";
        private string _generatedBy = "";
        private DateTime _created = DateTime.MinValue;
        private DateTime _expiresDate = DateTime.MinValue;
        private int _expiresDays = 0;
        private bool _enabled = false;
        private LicenseCondition _condition = LicenseCondition.Unknown;
        private List<string> _macAddresses = new List<string>();
        private Dictionary<string, string> _features = new Dictionary<string, string>();
        private string _md5Sum = "";
        #endregion

        public License()
        {
        }

        public void AddMACAddress(string macAddress)
        {
            string mac = NormalizeMAC(macAddress);
            if (String.IsNullOrEmpty(mac)) return;
            if (!MACAddresses.Contains(mac)) MACAddresses.Add(mac);
        }

        private bool GetFeatureBool(string key)
        {
            string s;
            bool b;
            return Features.TryGetValue(key, out s) && bool.TryParse(s, out b) && b;
        }
        private void SetFeature(string key, bool value)
        {
            Features[key] = value ? "True" : "False";
        }

        public override string ToString()
        {
            return "License [HW=" + HwSerialNo + ", SW=" + SwSerialNo + ", Model=" + ModelId + ", Enabled=" + Enabled + ", Condition=" + Condition + "]";
        }

        #region Static helpers
        /// <summary>
        /// Judges a licence at the agent: it must be enabled, not expired, bound to a MAC address
        /// of this machine and carry the checksum of its content. A licence once found tampered
        /// stays tampered.
        /// </summary>
        public static LicenseCondition DetermineCondition_AtAgent(License license)
        {
            if (license == null) throw new ArgumentNullException("license");

            if (license.Condition == LicenseCondition.Tampered) return LicenseCondition.Tampered;

            if (!license.Enabled) return LicenseCondition.Disabled;

            DateTime today = DateTime.Now.Date;
            if (license.ExpiresDate > DateTime.MinValue && license.ExpiresDate.Date < today) return LicenseCondition.Expired;
            if (license.ExpiresDays > 0 && license.Created.AddDays(license.ExpiresDays).Date < today) return LicenseCondition.Expired;

            HashSet<string> local = new HashSet<string>(ListLocalMacAddresses().Select(pa => NormalizeMAC(pa.ToString())));
            if (!license.MACAddresses.Any(mac => local.Contains(NormalizeMAC(mac)))) return LicenseCondition.WrongHardware;

            if (String.IsNullOrEmpty(license.Md5Sum) ||
                !String.Equals(license.Md5Sum, GenerateMD5Sum(license), StringComparison.OrdinalIgnoreCase))
                return LicenseCondition.Tampered;

            return LicenseCondition.Valid;
        }

        /// <summary>
        /// MD5 (hex) over every field of the licence except the sum itself.
        /// </summary>
        public static string GenerateMD5Sum(License license)
        {
            if (license == null) throw new ArgumentNullException("license");

            StringBuilder sb = new StringBuilder();
            sb.Append(license.ModelId).Append('|');
            sb.Append(license.HwSerialNo).Append('|');
            sb.Append(license.SwSerialNo).Append('|');
            sb.Append(license.CustomerId).Append('|');
            sb.Append(license.GeneratedBy).Append('|');
            sb.Append(license.Created.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)).Append('|');
            sb.Append(license.ExpiresDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append('|');
            sb.Append(license.ExpiresDays.ToString(CultureInfo.InvariantCulture)).Append('|');
            sb.Append(license.Enabled ? "1" : "0").Append('|');
            sb.Append(((int)license.Condition).ToString(CultureInfo.InvariantCulture)).Append('|');
            foreach (string mac in license.MACAddresses.Select(m => NormalizeMAC(m)).OrderBy(m => m, StringComparer.Ordinal))
                sb.Append(mac).Append(',');
            sb.Append('|');
            foreach (KeyValuePair<string, string> f in license.Features.OrderBy(f => f.Key, StringComparer.Ordinal))
                sb.Append(f.Key).Append('=').Append(f.Value).Append(';');

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        /// <summary>
        /// A new software serial number: the prefix followed by 16 random hex digits.
        /// </summary>
        public static string GenerateSerialNumber(string prefix)
        {
            return (prefix ?? "") + "-" + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
        }

        /// <summary>
        /// MAC addresses of this machine's network adapters (loopback and adapters without an
        /// address left out).
        /// </summary>
        public static List<PhysicalAddress> ListLocalMacAddresses()
        {
            List<PhysicalAddress> rets = new List<PhysicalAddress>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                PhysicalAddress pa = nic.GetPhysicalAddress();
                if (pa == null) continue;
                byte[] bytes = pa.GetAddressBytes();
                if (bytes.Length == 0 || bytes.All(b => b == 0)) continue;
                rets.Add(pa);
            }
            return rets;
        }

        private static string NormalizeMAC(string mac)
        {
            if (mac == null) return "";
            return mac.Replace("-", "").Replace(":", "").Trim().ToUpperInvariant();
        }
        #endregion
    }
}
