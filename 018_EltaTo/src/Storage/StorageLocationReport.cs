using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EltaTo.Storage
{
    /// <summary>
    /// The state of every storage location, and whether the licensed storage is exceeded.
    /// </summary>
    [DataContract(Name = "StorageLocationReport", Namespace = "http://www.alvotor.com/ams/2012")]
    public class StorageLocationReport
    {
        [DataMember] private List<StorageLocationReportEntry> _entries;
        [DataMember] private bool _licensedStorageExceeded;

        public StorageLocationReport(List<StorageLocationReportEntry> entries)
        {
            _entries = entries ?? new List<StorageLocationReportEntry>();
        }

        public List<StorageLocationReportEntry> Entries { get { return _entries; } }
        public bool LicensedStorageExceeded { get { return _licensedStorageExceeded; } set { _licensedStorageExceeded = value; } }
    }

    /// <summary>
    /// One storage location: online or not, and its free space.
    /// </summary>
    [DataContract(Name = "StorageLocationReportEntry", Namespace = "http://www.alvotor.com/ams/2012")]
    public class StorageLocationReportEntry
    {
        [DataMember] private StorageLocation _storageLocation;
        [DataMember] private bool _online;
        [DataMember] private ulong _bytesAvailable;

        public StorageLocationReportEntry(StorageLocation storageLocation)
        {
            if (storageLocation == null) throw new ArgumentNullException("storageLocation");
            _storageLocation = storageLocation.DeepClone();
        }

        public StorageLocation StorageLocation { get { return _storageLocation; } }
        /// <summary>The path whose volume is measured.</summary>
        public string Root { get { return _storageLocation.LocationURL; } }
        public bool Online { get { return _online; } set { _online = value; } }
        public ulong BytesAvailable { get { return _bytesAvailable; } set { _bytesAvailable = value; } }
    }
}
