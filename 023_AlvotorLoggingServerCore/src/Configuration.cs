/*
 * Holds the server's listening endpoints (UDP, TCP and HTTP address and port) and its log-file
 * retention settings, and saves or loads them through the generic ConfigurationTool helpers. The
 * address getters fall back to the all-interfaces address whenever the stored value is null or
 * empty, so every reader sees a usable address, including instances that have just been loaded.
 * Subscribers attach to PropertyChanged through a locked add/remove pair. NotifyOnPropertyChanged
 * takes a snapshot of the handler under the same lock before raising the event.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Runtime.Serialization;

using Alvotor.Utilities;
using Alvotor.Utilities.Config;

namespace Alvotor.Logging.Server.Core
{
    public class Configuration : INotifyPropertyChanged
    {
        #region "Fields"

        private string _udpAddress = "0.0.0.0";
        private int _udpPort = Logger.DEFAULT_SERVER_PORT;
        private string _tcpAddress = "0.0.0.0";
        private int _tcpPort = 5910;
        private string _httpAddress = "0.0.0.0";
        private int _httpPort = 5911;
        private bool _logToFile = false;
        private DirectoryInfo _logFolder;
        /// <summary>
        /// Megabytes of disk to allow for log files. The settings page says the oldest files are
        /// deleted first once this is exceeded.
        /// </summary>
        private int _limitInMB = 10;
        /// <summary>
        /// Number of days of logs to keep. The settings page defines zero as no day limit.
        /// </summary>
        private int _limitCount = 0;

        /// <summary>
        /// Created eagerly here, but EventLocker recreates it if it is ever found null.
        /// </summary>
        private object _eventLocker = new object();
        private PropertyChangedEventHandler _onPropertyChanged;

        #endregion


        #region "Public Properties"

        public string UdpAddress
        {
            get
            {
                if (String.IsNullOrEmpty(_udpAddress))
                    return "0.0.0.0";
                else
                
                return _udpAddress;
            }
            set { _udpAddress = value; }
        }

        [DataMember]
        public int UdpPort
        {
            get { return _udpPort; }
            set { _udpPort = value; }
        }

        public string TcpAddress
        {
            get
            {
                if (String.IsNullOrEmpty(_tcpAddress))
                    return "0.0.0.0";
                else
                    return _tcpAddress;
            }
            set { _tcpAddress = value; }
        }

        [DataMember]
        public int TcpPort
        {
            get { return _tcpPort; }
            set { _tcpPort = value; }
        }

        public string HttpAddress
        {
            get
            {
                if (String.IsNullOrEmpty(_httpAddress))
                    return "0.0.0.0";
                else
                
                return _httpAddress;
            }
            set { _httpAddress = value; }
        }

        [DataMember]
        public int HttpPort
        {
            get { return _httpPort; }
            set { _httpPort = value; }
        }

        public bool LogToFile
        {
            get { return _logToFile; }
            set { _logToFile = value; }
        }

        public DirectoryInfo LogFolder
        {
            // Null means no folder is configured. Page_Config then leaves the folder box empty,
            // and Page_Logs reports that no logs are available.
            get { return _logFolder; }
            // A fresh DirectoryInfo: one read back by the serializer reports Exists == false under Mono
            set { _logFolder = (value == null) ? null : new DirectoryInfo(value.FullName); }
        }

        [DataMember]
        public int LimitInMB
        {
            get { return _limitInMB; }
            set { _limitInMB = value; }
        }

        [DataMember]
        public int LimitCount
        {
            get { return _limitCount; }
            set { _limitCount = value; }
        }

        #endregion


        #region "Event Publishing"

        /// <summary>
        /// Simple means to synchronized all outgoing events. This property will
        /// always return the same object.
        /// </summary>
        protected object EventLocker
        {
            get
            {
                //
                // This property is not "thread-safe". It should only be called
                // from within a lock statement.
                //
                if (_eventLocker == null)
                    _eventLocker = new Object();
                return _eventLocker;
            }
        }


        /// <summary>
        /// Allows tracking of changes to properties.
        /// </summary>
        /// <seealso cref="NotifyOnPropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Combining delegates is a read-modify-write, so the lock keeps concurrent
                // subscribes and unsubscribes from overwriting each other.
                lock (EventLocker)
                {
                    _onPropertyChanged += value;
                }
            }

            remove
            {
                lock (EventLocker)
                {
                    // Removing null clears every subscriber at once. A plain delegate remove with
                    // null would change nothing.
                    if (value == null)
                    {
                        _onPropertyChanged = null;
                    }
                    else
                    {
                        _onPropertyChanged -= value;
                    }
                }
            }
        }


        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            // The handler is copied under the lock and invoked outside it, so other threads can
            // subscribe while handlers run. A handler removed after the snapshot may still receive
            // this one call.
            PropertyChangedEventHandler onPropertyChanged = null;
            lock (EventLocker)
            {
                onPropertyChanged = _onPropertyChanged;
            }
            if (onPropertyChanged != null)
                onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
 

        /// <summary>
        /// Save the configuration to a file
        /// </summary>
        public void SaveToFile(FileInfo fileInfo)
        {
            // Delegates to the static overload with this instance.
            Configuration.SaveToFile(fileInfo, this);
        }


        /// <summary>
        /// Save a configuration to a file
        /// </summary>
        public static void SaveToFile(FileInfo fileInfo, Configuration item)
        {
            // The file format and any I/O errors are whatever ConfigurationTool produces.
            ConfigurationTool<Configuration>.SaveToFile(fileInfo, item);
        }

        /// <summary>
        /// Load a configuration from a file
        /// </summary>
        public static Configuration LoadFromFile(FileInfo fileInfo)
        {
            return ConfigurationTool<Configuration>.LoadFromFile(fileInfo);
        }
    }
}
