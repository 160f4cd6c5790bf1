/*
 * Holds the media server's persisted settings: network ports, a password, log filters, drive and
 * storage-location polling timings, a write strategy, the list of storage locations, credentials
 * for the video-metadata server, a playlist size cap and a cover-art cache path. Each setting is a
 * field with a default, exposed through a property marked for both data-contract and robust
 * configuration serialization. Several setters clamp or replace out-of-range values, and most
 * raise a property-changed notification through the base class. LoadFromFile and SaveToFile hand
 * the whole object to the generic configuration tool. AddStorageLocation refuses any location that
 * overlaps one already in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Alvotor.Logging;
using Alvotor.Utilities.ConfigurationSerializer;
using EltaTo.Config;
using EltaTo.IWS.ClientTools;
using EltaTo.Storage;

namespace EltaTo.AMS.MediaServer.Core
{
    [DataContract(Name = "Configuration",
        Namespace = "http://www.alvotor.com/ams/2012")]
    [RobustConfigurationContract(Name = "Configuration",
        Namespace = "http://www.alvotor.com/ams/2012")]
    public class Configuration : ConfigurationBase
    {
        /// <summary>
        /// Assigns WcfPort the same constant the field initializer uses, so a new instance starts
        /// with that port either way.
        /// </summary>
        public Configuration()
        {
            WcfPort = NetworkConstants.NETPORT_AKEMI_SERVER_WCF;
        }

        #region Helpers
        /// <summary>
        /// Lets callers announce that they changed a location object in place, since editing an
        /// item inside the list goes through no setter here.
        /// </summary>
        public void NotifyStorageLocationEdited()
        {
            NotifyOnPropertyChanged("StorageLocations");
        }

        /// <summary>
        /// Raises a change for a name that no property in this class carries, so listeners keyed on
        /// that name learn that the server needs a restart.
        /// </summary>
        public void NotifyServerRestartRequired()
        {
            NotifyOnPropertyChanged("ServerRestartRequired");
        }

        /// <summary>
        /// Works the same way as NotifyServerRestartRequired, but for a storage restart.
        /// </summary>
        public void NotifyStorageRestartRequired()
        {
            NotifyOnPropertyChanged("StorageRestartRequired");
        }

        public void SaveToFile(FileInfo fileInfo)
        {
            SaveToFile(fileInfo, this);
        }

        /// <summary>
        /// The static form can save any Configuration instance, and the instance overload forwards
        /// here with this.
        /// </summary>
        public static void SaveToFile(FileInfo fileInfo, Configuration item)
        {
            ConfigurationTool<Configuration>.SaveToRobustFile(fileInfo, item);
        }

        /// <summary>
        /// Builds a new instance from the file through the robust configuration tool, which decides
        /// what happens when the file is missing or damaged.
        /// </summary>
        public static Configuration LoadFromFile(FileInfo fileInfo)
        {
            return ConfigurationTool<Configuration>.LoadFromRobustFile(fileInfo);
        }
        #endregion Helpers

        #region Settings

        private int _wcfPort = NetworkConstants.NETPORT_AKEMI_SERVER_WCF;

        [RobustConfigurationMember()]
        [DataMember]
        public int WcfPort
        {
            get { return _wcfPort; }
            set
            {
                _wcfPort = value;
            }
        }

        private int _httpPort = NetworkConstants.NETPORT_AKEMI_SERVER_HTTP;

        [RobustConfigurationMember()]
        [DataMember]
        public int HttpPort
        {
            get { return _httpPort; }
            set
            {
                _httpPort = value;
                NotifyOnPropertyChanged("HttpPort");
            }
        }

        private int _tcpPort = NetworkConstants.NETPORT_AKEMI_SERVER_TCP;

        [RobustConfigurationMember()]
        [DataMember]
        public int TcpPort
        {
            get { return _tcpPort; }
            set
            {
                _tcpPort = value;
                NotifyOnPropertyChanged("TcpPort");
            }
        }

        private string _password = "fusion1";

        [RobustConfigurationMember()]
        [DataMember]
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyOnPropertyChanged("Password");
            }
        }

        private LogLevel _storageLogFilter = LogLevel.Warning;

        [RobustConfigurationMember(HelpText = "Valid: Info, Warning, Error or Critical")]
        [DataMember]
        public LogLevel StorageLogFilter
        {
            get { return _storageLogFilter; }
            set
            {
                _storageLogFilter = value;
                NotifyOnPropertyChanged("StorageLogFilter");
            }
        }

        private LogLevel _control4LogFilter = LogLevel.Error;

        [RobustConfigurationMember(HelpText = "Valid: Info, Warning, Error or Critical")]
        [DataMember]
        public LogLevel Control4LogFilter
        {
            get { return _control4LogFilter; }
            set
            {
                _control4LogFilter = value;
                NotifyOnPropertyChanged("Control4LogFilter");
            }
        }

        private int _removableDrive_ScanDelay = 10;

        [RobustConfigurationMember()]
        [DataMember]
        public int RemovableDrive_ScanDelay
        {
            get
            {
                return _removableDrive_ScanDelay;
            }
            set
            {
                // The value is stored first and then clamped into 0..300, so -5 becomes 0 and 900
                // becomes 300. The notification fires after clamping.
                _removableDrive_ScanDelay = value;
                if (_removableDrive_ScanDelay < 0)
                    _removableDrive_ScanDelay = 0;

                if (_removableDrive_ScanDelay > 300)
                    _removableDrive_ScanDelay = 300;

                NotifyOnPropertyChanged("RemovableDrive_ScanDelay");
            }
        }

        private int _removableDrive_ScanInterval = 10;

        [RobustConfigurationMember()]
        [DataMember]
        public int RemovableDrive_ScanInterval
        {
            get
            {
                return _removableDrive_ScanInterval;
            }
            set
            {
                // The floor here is 1, not 0 as for the delay, so 0 becomes 1 and 301 becomes 300.
                _removableDrive_ScanInterval = value;
                if (_removableDrive_ScanInterval < 1)
                    _removableDrive_ScanInterval = 1;

                if (_removableDrive_ScanInterval > 300)
                    _removableDrive_ScanInterval = 300;

                NotifyOnPropertyChanged("RemovableDrive_ScanInterval");
            }
        }

        private int _storageLocation_MonitorDelay = 1;

        [RobustConfigurationMember()]
        [DataMember]
        public int StorageLocation_MonitorDelay
        {
            get
            {
                return _storageLocation_MonitorDelay;
            }
            set
            {
                // Uses the same 0..300 clamp as RemovableDrive_ScanDelay.
                _storageLocation_MonitorDelay = value;
                if (_storageLocation_MonitorDelay < 0)
                    _storageLocation_MonitorDelay = 0;

                if (_storageLocation_MonitorDelay > 300)
                    _storageLocation_MonitorDelay = 300;

                NotifyOnPropertyChanged("StorageLocation_MonitorDelay");
            }
        }

        private int _storageLocation_MonitorInterval = 300;

        [RobustConfigurationMember()]
        [DataMember]
        public int StorageLocation_MonitorInterval
        {
            get
            {
                return _storageLocation_MonitorInterval;
            }
            set
            {
                // The default of 300 is also the largest value allowed, and 0 is accepted.
                _storageLocation_MonitorInterval = value;
                if (_storageLocation_MonitorInterval < 0)
                    _storageLocation_MonitorInterval = 0;

                if (_storageLocation_MonitorInterval > 300)
                    _storageLocation_MonitorInterval = 300;

                NotifyOnPropertyChanged("StorageLocation_MonitorInterval");
            }
        }

        private WriteStrategy _writeStrategy;

        [RobustConfigurationMember()]
        [DataMember]
        public WriteStrategy WriteStrategy
        {
            get { return _writeStrategy; }
            set
            {
                _writeStrategy = value;
                NotifyOnPropertyChanged("WriteStrategy");
            }
        }

        /// <summary>
        /// The robust serializer reads and writes this backing field directly under the name
        /// StorageLocations, while the data-contract serializer goes through the property.
        /// </summary>
        [RobustConfigurationMember(Name = "StorageLocations")]
        private List<StorageLocation> _storageLocations = new List<StorageLocation>();

        [DataMember]
        public List<StorageLocation> StorageLocations
        {
            get
            {
                return _storageLocations;
            }
            set
            {
                _storageLocations = value;
            }
        }

        /// <summary>
        /// Returns the added location, or null when the argument is null or overlaps any existing
        /// entry as judged by StorageLocation.Overlaps. Callers must test for null to know whether
        /// the location was stored.
        /// </summary>
        public StorageLocation AddStorageLocation(StorageLocation storageLocation)
        {
            if (storageLocation == null)
                return null;

            // The list can become null through the setter or through deserialization, so it is
            // recreated before use.
            if (_storageLocations == null)
                _storageLocations = new List<StorageLocation>();

            // Every existing entry is checked before anything is added, so a rejected location
            // leaves both the list and the listeners untouched.
            foreach (var item in _storageLocations)
            {
                if (StorageLocation.Overlaps(item, storageLocation))
                    return null;
            }

            _storageLocations.Add(storageLocation);
            NotifyOnPropertyChanged("StorageLocations");
            return storageLocation;
        }

        public StorageLocation FindStorageLocation(Guid guid)
        {
            // Guid.Empty is treated as no id and never matches, even if an entry carries it.
            // Otherwise the first entry with an equal Guid is returned.
            if (guid == Guid.Empty)
                return null;

            if (_storageLocations == null)
                return null;

            foreach (var item in _storageLocations)
            {
                if (item.Guid == guid)
                    return item;
            }

            return null;
        }

        public StorageLocation RemoveStorageLocation(Guid guid)
        {
            if (guid == Guid.Empty)
                return null;

            if (_storageLocations == null)
                return null;

            // The loop walks backwards so RemoveAt cannot shift indices still to be visited. Only
            // the last matching entry is removed and returned, with one notification.
            for (int i = _storageLocations.Count() - 1; i >= 0; i--)
            {
                var item = _storageLocations[i];
                if (item.Guid == guid)
                {
                    _storageLocations.RemoveAt(i);
                    NotifyOnPropertyChanged("StorageLocations");
                    return item;
                }
            }

            return null;
        }

        private IWSServerAddress _iwsVideoIdentificationCredentials = new IWSServerAddress(
            NetworkConstants.DNSADDRESS_IWS_VIDEOMETADATA_SERVER,
            NetworkConstants.NETPORT_IWS_VIDEOMETADATA_SERVER_WCF,
            "<iws-username>",
            "<iws-password>");

        [RobustConfigurationMember()]
        [DataMember]
        public IWSServerAddress IwsVideoIdentificationCredentials
        {
            get
            {
                // A null field is replaced with a fresh default address on read, so the getter
                // never returns null.
                if (_iwsVideoIdentificationCredentials == null)
                {
                    _iwsVideoIdentificationCredentials = new IWSServerAddress(
                        NetworkConstants.DNSADDRESS_IWS_VIDEOMETADATA_SERVER,
                        NetworkConstants.NETPORT_IWS_VIDEOMETADATA_SERVER_WCF,
                        "<iws-username>",
                        "<iws-password>");
                }
                return _iwsVideoIdentificationCredentials;
            }
            set
            {
                _iwsVideoIdentificationCredentials = value;
                // Assigning null restores the default address instead of storing null.
                if (_iwsVideoIdentificationCredentials == null)
                {
                    _iwsVideoIdentificationCredentials = new IWSServerAddress(
                        NetworkConstants.DNSADDRESS_IWS_VIDEOMETADATA_SERVER,
                        NetworkConstants.NETPORT_IWS_VIDEOMETADATA_SERVER_WCF,
                        "<iws-username>",
                        "<iws-password>");
                }
                NotifyOnPropertyChanged("IwsIdentificationCredentials");
            }
        }

        private int _playlistTrackLimit = 500;

        [RobustConfigurationMember()]
        [DataMember]
        public int PlaylistTrackLimit
        {
            get { return _playlistTrackLimit; }
            set
            {
                _playlistTrackLimit = value;
                // Zero or negative values fall back to the default 500 instead of being clamped,
                // so -3 gives 500. There is no upper bound.
                if (_playlistTrackLimit <= 0)
                    _playlistTrackLimit = 500;

                NotifyOnPropertyChanged("PlaylistTrackLimit");
            }
        }


        /// <summary>
        /// Has no default and stays null until it is set or loaded.
        /// </summary>
        private string _coverArtCacheLocation;

        [RobustConfigurationMember()]
        [DataMember]
        public string CoverArtCacheLocation
        {
            get { return _coverArtCacheLocation; }
            set { _coverArtCacheLocation = value; }
        }


        #endregion
    }
}
