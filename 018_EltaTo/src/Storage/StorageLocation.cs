using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

using Alvotor.Utilities.Cloning;
using Alvotor.Utilities.Cryptography;
using Alvotor.Utilities.ConfigurationSerializer;
using Alvotor.Utilities.Extensions;

namespace EltaTo.Storage
{
    /// <summary>
    /// A folder where media are read and written: a local drive folder ("D:\Media", or a Unix path)
    /// or a network share ("\\server\share\folder", reached with Username/Password).
    /// </summary>
    [DataContract(Name = "StorageLocation", Namespace = "http://www.alvotor.com/ams/2012")]
    [RobustConfigurationContract(Name = "StorageLocation", Namespace = "http://www.alvotor.com/ams/2012")]
    public class StorageLocation : IDeepCloneable<StorageLocation>
    {
        #region Data members

        [DataMember][RobustConfigurationMember(Name = "Guid")] private Guid _guid = Guid.NewGuid();
        [DataMember][RobustConfigurationMember(Name = "LocationURL")] private string _locationURL = "";
        [DataMember][RobustConfigurationMember(Name = "Address")] private string _address = "";
        [DataMember][RobustConfigurationMember(Name = "Folder")] private string _folder = "";
        [DataMember][RobustConfigurationMember(Name = "Kind")] private LocationKind _kind = LocationKind.Unknown;
        [DataMember][RobustConfigurationMember(Name = "Enabled")] private bool _enabled = true;
        [DataMember][RobustConfigurationMember(Name = "Removable")] private bool _removable = false;
        [DataMember][RobustConfigurationMember(Name = "Description")] private string _description = "";
        [DataMember][RobustConfigurationMember(Name = "Username")] private string _username = "";
        [DataMember][RobustConfigurationMember(Name = "Password")] private string _password = "";
        [DataMember][RobustConfigurationMember(Name = "ReadMedia")] private List<string> _readMedia = new List<string>();
        [DataMember][RobustConfigurationMember(Name = "WriteAudio")] private bool _writeAudio = false;
        [DataMember][RobustConfigurationMember(Name = "WriteImage")] private bool _writeImage = false;
        [DataMember][RobustConfigurationMember(Name = "WriteVideo")] private bool _writeVideo = false;
        [DataMember][RobustConfigurationMember(Name = "WritePriority")] private int _writePriority = 50;
        [DataMember][RobustConfigurationMember(Name = "WriteLimit")] private int _writeLimit = 5;
        [DataMember][RobustConfigurationMember(Name = "WriteLimitation")] private FreeSpaceMode _writeLimitation = FreeSpaceMode.Percent;
        [DataMember] private string _lastKnownError = "";

        #endregion

        #region Constructors

        /// <summary>
        /// For the serializers.
        /// </summary>
        private StorageLocation()
        {
        }

        /// <summary>
        /// A location for a drive folder ("D:\Media"), a network share ("\\server\share\folder") or a
        /// Unix path ("/srv/media").
        /// </summary>
        public StorageLocation(string path)
        {
            if (String.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            string p = path.Trim();

            if (p.StartsWith(@"\\") || p.StartsWith("//"))
            {
                // \\server\share\folder
                string rest = p.Substring(2).Replace('/', '\\');
                int slash = rest.IndexOf('\\');
                _address = slash < 0 ? rest : rest.Substring(0, slash);
                _folder = slash < 0 ? "\\" : rest.Substring(slash).TrimEnd('\\') + "\\";
                _locationURL = @"\\" + _address + _folder;
                _kind = LocationKind.SMB;
            }
            else if (p.Length >= 2 && p[1] == ':' && Char.IsLetter(p[0]))
            {
                // D:\folder
                _address = p.Substring(0, 2).ToUpperInvariant();
                _folder = p.Substring(2).Replace('/', '\\').TrimEnd('\\') + "\\";
                if (!_folder.StartsWith("\\")) _folder = "\\" + _folder;
                _locationURL = _address + _folder;
                _kind = LocationKind.Drive;
            }
            else if (p.StartsWith("/"))
            {
                // /mount/folder
                _address = "/";
                _folder = p.Replace('\\', '/').TrimEnd('/') + "/";
                _locationURL = _folder;
                _kind = LocationKind.Drive;
            }
            else
            {
                throw new ArgumentException("Not a drive, network or absolute path: " + path);
            }
        }

        #endregion

        #region Properties

        public Guid Guid { get { return _guid; } set { _guid = value; } }
        /// <summary>The full path of the location; its key.</summary>
        public string LocationURL { get { return _locationURL; } }
        /// <summary>The drive ("D:", "/") or the server of a share.</summary>
        public string Address { get { return _address; } }
        /// <summary>The folder below the address, starting with a separator.</summary>
        public string Folder { get { return _folder; } }
        public LocationKind Kind { get { return _kind; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public bool Removable { get { return _removable; } set { _removable = value; } }
        public string Description { get { return _description; } set { _description = value ?? ""; } }
        public string LastKnownError { get { return _lastKnownError ?? ""; } set { _lastKnownError = value ?? ""; } }
        public string Username { get { return _username; } set { _username = value ?? ""; } }
        public string Password { get { return _password; } set { _password = value ?? ""; } }
        /// <summary>The data file extensions (lower case, no dot) read from this location.</summary>
        public List<string> ReadMedia { get { if (_readMedia == null) _readMedia = new List<string>(); return _readMedia; } }
        public bool WriteAudio { get { return _writeAudio; } set { _writeAudio = value; } }
        public bool WriteImage { get { return _writeImage; } set { _writeImage = value; } }
        public bool WriteVideo { get { return _writeVideo; } set { _writeVideo = value; } }
        /// <summary>0..99; with WriteStrategy.WritePriority the highest is written first.</summary>
        public int WritePriority { get { return _writePriority; } set { _writePriority = Math.Max(0, Math.Min(99, value)); } }
        /// <summary>1..99: the free space (percent or MB, see WriteLimitation) that writing must leave.</summary>
        public int WriteLimit { get { return _writeLimit; } set { _writeLimit = Math.Max(1, Math.Min(99, value)); } }
        public FreeSpaceMode WriteLimitation { get { return _writeLimitation; } set { _writeLimitation = value; } }

        #endregion

        #region Methods

        public DirectoryInfo Directory()
        {
            return new DirectoryInfo(_locationURL);
        }

        public FileInfo File(string relativeName)
        {
            return Directory().GetFileInfo(relativeName);
        }

        public bool IsValid()
        {
            return _kind != LocationKind.Unknown && !String.IsNullOrEmpty(_locationURL);
        }

        /// <summary>
        /// The name under which the server shares a drive location on the network; taken from the
        /// location's URL, so every object made for the same place gives the same name.
        /// </summary>
        public string ShareName()
        {
            using (MemoryStream url = new MemoryStream(Encoding.UTF8.GetBytes((_locationURL ?? "").ToUpperInvariant())))
            {
                return "AMSMedia_" + HashMD5.Sum(url).Substring(0, 8).ToUpperInvariant();
            }
        }

        public IEnumerable<string> GetReadMedia()
        {
            return ReadMedia.ToList();
        }

        public void SetReadMedia_All()
        {
            ReadMedia.Clear();
            ReadMedia.AddRange(FileExtensions.VIDEO);
            ReadMedia.AddRange(FileExtensions.AUDIO);
            ReadMedia.AddRange(FileExtensions.IMAGE);
        }

        public string ReadMedia_CommaSepList()
        {
            return String.Join(", ", ReadMedia.ToArray());
        }

        public void SetAllWritable(bool writable)
        {
            WriteAudio = writable;
            WriteImage = writable;
            WriteVideo = writable;
        }

        public bool Writes(MediaKind mediaKind)
        {
            switch (mediaKind)
            {
                case MediaKind.Audio: return WriteAudio;
                case MediaKind.Image: return WriteImage;
                case MediaKind.Video: return WriteVideo;
                default: return false;
            }
        }

        public StorageLocation DeepClone()
        {
            StorageLocation clone = (StorageLocation)MemberwiseClone();
            clone._readMedia = new List<string>(ReadMedia);
            return clone;
        }

        /// <summary>
        /// Two locations are the same place when their URLs match (copies, and a location made
        /// again from the same path, compare equal).
        /// </summary>
        public override bool Equals(object obj)
        {
            StorageLocation other = obj as StorageLocation;
            return other != null && String.Equals(_locationURL, other._locationURL, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (_locationURL ?? "").ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return _locationURL;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Whether one location is inside the other (or both are the same folder).
        /// </summary>
        public static bool Overlaps(StorageLocation a, StorageLocation b)
        {
            if (a == null || b == null) return false;
            string pa = Normalize(a.LocationURL);
            string pb = Normalize(b.LocationURL);
            return pa.StartsWith(pb, StringComparison.OrdinalIgnoreCase) || pb.StartsWith(pa, StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            return path.Replace('\\', '/').TrimEnd('/') + "/";
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType = 1; // RESOURCETYPE_DISK
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        /// <summary>
        /// Connects to a network location with its credentials (nothing to do without a user name).
        /// Throws when the connection is refused.
        /// </summary>
        public static void Authenticate(StorageLocation storageLocation, DirectoryInfo directory)
        {
            if (storageLocation == null) throw new ArgumentNullException("storageLocation");
            if (storageLocation.Kind != LocationKind.SMB || String.IsNullOrWhiteSpace(storageLocation.Username)) return;

            NETRESOURCE nr = new NETRESOURCE();
            nr.lpRemoteName = (directory ?? storageLocation.Directory()).FullName.TrimEnd('\\');
            int result = WNetAddConnection2(nr, storageLocation.Password, storageLocation.Username, 0);
            // 1219: already connected with these credentials.
            if (result != 0 && result != 1219)
                throw new IOException("Unable to connect to " + nr.lpRemoteName + " (error " + result + ")");
        }

        /// <summary>
        /// The best location to write a medium of the kind and size to, null if none has room.
        /// </summary>
        public static StorageLocation Select(List<StorageLocation> locations, WriteStrategy writeStrategy, MediaKind mediaKind, ulong mediaSizeInBytes)
        {
            return Prioritize(locations, writeStrategy, mediaKind, mediaSizeInBytes).FirstOrDefault();
        }

        /// <summary>
        /// The enabled locations that write the kind and keep their free space limit after writing
        /// the medium, best first by the strategy.
        /// </summary>
        public static List<StorageLocation> Prioritize(List<StorageLocation> locations, WriteStrategy writeStrategy, MediaKind mediaKind, ulong mediaSizeInBytes)
        {
            List<KeyValuePair<StorageLocation, double[]>> candidates = new List<KeyValuePair<StorageLocation, double[]>>();
            if (locations == null) return new List<StorageLocation>();
            foreach (StorageLocation sl in locations)
            {
                if (sl == null || !sl.Enabled || !sl.IsValid() || !sl.Writes(mediaKind)) continue;
                ulong free, total;
                try
                {
                    free = DiskSpace.BytesAvailable(sl.LocationURL);
                    total = DiskSpace.BytesTotal(sl.LocationURL);
                }
                catch
                {
                    continue;
                }
                if (total == 0 || free < mediaSizeInBytes) continue;
                double left = free - mediaSizeInBytes;
                double limit = sl.WriteLimitation == FreeSpaceMode.Percent ? (double)total * sl.WriteLimit / 100.0 : sl.WriteLimit * 1024.0 * 1024.0;
                if (left < limit) continue;
                candidates.Add(new KeyValuePair<StorageLocation, double[]>(sl, new double[] { free, 100.0 * free / total }));
            }

            IEnumerable<KeyValuePair<StorageLocation, double[]>> ordered;
            switch (writeStrategy)
            {
                case WriteStrategy.MostFreeAbsolute: ordered = candidates.OrderByDescending(c => c.Value[0]); break;
                case WriteStrategy.LeastFreePercent: ordered = candidates.OrderBy(c => c.Value[1]); break;
                case WriteStrategy.LeastFreeAbsolute: ordered = candidates.OrderBy(c => c.Value[0]); break;
                case WriteStrategy.WritePriority: ordered = candidates.OrderByDescending(c => c.Key.WritePriority); break;
                default: ordered = candidates.OrderByDescending(c => c.Value[1]); break;
            }
            return ordered.Select(c => c.Key).ToList();
        }

        #endregion
    }
}
