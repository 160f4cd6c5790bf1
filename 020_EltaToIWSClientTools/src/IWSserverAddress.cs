/*
 * Holds one server's host, port and credentials, tracks the sign-in state against it, and builds
 * the WCF endpoint addresses and binding that clients use to reach its services. The constructors
 * set host, port and credentials, and RecordSignIn copies them in from another address.
 * RecordSignIn and RecordSignOut also set or clear the signed-in user and the token, then raise
 * OnSignInOutChange. Each instance SvcEP_ method passes the current IPAddress and Port to a static
 * builder that appends a fixed service path to an http base URL. Only the host, port, user name
 * and password are marked for serialization and configuration storage; the signed-in user and
 * token are not.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

using Alvotor.Utilities.ConfigurationSerializer;

using EltaTo.IWS.Common.Database.Data;

namespace EltaTo.IWS.ClientTools
{
    /// <summary>
    /// Only the four members carrying DataMember and RobustConfigurationMember are written out.
    /// Their setters are private, which DataContractSerializer can still use when it reads them
    /// back.
    /// </summary>
    [DataContract(Name = "IWSServerAddress", Namespace = "http://www.alvotor.com/ams/2012")]
    [RobustConfigurationContract(Name = "IWSServerAddress", Namespace = "http://www.alvotor.com/ams/2012")]
    public class IWSServerAddress
    {
        #region Events
        /// <summary>
        /// Handlers receive true after RecordSignIn and false after RecordSignOut.
        /// </summary>
        public delegate void SignInOutChangeDelegate(bool signedIn);

        protected SignInOutChangeDelegate _onSignInOutChange;
        /// <summary>
        /// Adding and removing handlers are serialized on EventLocker. Passing null to remove
        /// clears every handler at once.
        /// </summary>
        public event SignInOutChangeDelegate OnSignInOutChange
        {
            add
            {
                lock (this.EventLocker)
                {
                    this._onSignInOutChange += value;
                }
            }
            remove
            {
                lock (this.EventLocker)
                {
                    if (value == null)
                    {
                        this._onSignInOutChange = null;
                    }
                    else
                    {
                        this._onSignInOutChange -= value;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the delegate under the lock and invokes it outside the lock, on whichever thread
        /// called RecordSignIn or RecordSignOut. Handlers get no sender, only the new state.
        /// </summary>
        protected virtual void NotifyOnSignInOutChange(bool signedIn)
        {
            SignInOutChangeDelegate eventToRaise;
            lock (this.EventLocker)
            {
                eventToRaise = this._onSignInOutChange;
            }
            if (eventToRaise != null)
            {
                eventToRaise(signedIn);
            }
        }
        /// <summary>
        /// DataContractSerializer builds objects without running constructors or field
        /// initializers, so this field can be null on a deserialized instance. EventLocker
        /// recreates it on first use.
        /// </summary>
        private object _eventLocker = new object();
        protected object EventLocker
        {
            get
            {
                if (this._eventLocker == null)
                {
                    this._eventLocker = new Object();
                }
                return this._eventLocker;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// A null value is stored as an empty string, so this setter never leaves IPAddress null.
        /// CoverArtCache treats an empty IPAddress as having no server.
        /// </summary>
        [DataMember]
        [RobustConfigurationMember]
        public string IPAddress
        {
            get
            {
                return this._ipAddress;
            }
            private set
            {
                if (value == null)
                {
                    this._ipAddress = "";
                }
                else
                {
                    this._ipAddress = value;
                }
            }
        }
        /// <summary>
        /// Negative values are clamped to 0, and no upper bound is checked. CoverArtCache fetches
        /// art from Port + 1.
        /// </summary>
        [DataMember]
        [RobustConfigurationMember]
        public int Port
        {
            get
            {
                return this._port;
            }
            private set
            {
                if (value < 0)
                {
                    this._port = 0;
                }
                else
                {
                    this._port = value;
                }
            }
        }
        /// <summary>
        /// A null value is stored as an empty string. The value is serialized along with the
        /// address.
        /// </summary>
        [DataMember]
        [RobustConfigurationMember]
        public string UserName
        {
            get
            {
                return this._userName;
            }
            private set
            {
                if (value == null)
                {
                    this._userName = "";
                }
                else
                {
                    this._userName = value;
                }
            }
        }
        /// <summary>
        /// A null value is stored as an empty string. The value is kept as given and serialized
        /// with the other DataMember properties.
        /// </summary>
        [DataMember]
        [RobustConfigurationMember]
        public string Password
        {
            get
            {
                return this._password;
            }
            private set
            {
                if (value == null)
                {
                    this._password = "";
                }
                else
                {
                    this._password = value;
                }
            }
        }

        private int _port;
        /// <summary>
        /// Null when no one is signed in. Set only by RecordSignIn and cleared only by
        /// RecordSignOut.
        /// </summary>
        private UserRecord _authenticatedUser;
        /// <summary>
        /// The signed in user
        /// </summary>
        public UserRecord AuthenticatedUser
        {
            get
            {
                return this._authenticatedUser;
            }
            private set
            {
                this._authenticatedUser = value;
            }
        }
        /// <summary>
        /// AuthenticatedUser cast as EmployeeRecord, or null if client is not an employee
        /// </summary>
        public EmployeeRecord AuthenticatedEmployee
        {
            // The as-cast gives null both when no one is signed in and when the user is another
            // record type, so null alone does not mean signed out.
            get
            {
                return (AuthenticatedUser as EmployeeRecord);
            }
        }
        /// <summary>
        /// AuthenticatedUser cast as CustomerRecord, or null if client is not a customer
        /// </summary>
        public CustomerRecord AuthenticatedCustomer
        {
            get
            {
                // Null both when no one is signed in and when the signed-in user is not a
                // CustomerRecord.
                return (AuthenticatedUser as CustomerRecord);
            }
        }
        /// <summary>
        /// Token used by server to validate messages from client
        /// </summary>
        public string AuthenticationToken
        {
            // Empty string when signed out; RecordSignIn requires a non-empty token before it
            // stores one.
            get
            {
                return this._authenticationToken;
            }
            private set
            {
                this._authenticationToken = value;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Leaves the host, user name and password empty and the port at 0.
        /// </summary>
        public IWSServerAddress()
        {
        }
        /// <summary>
        /// Each overload goes through the property setters, so null strings become empty and a
        /// negative port becomes 0. Members that are not passed keep their empty defaults.
        /// </summary>
        public IWSServerAddress(string ipAddress, int port)
        {
            this.IPAddress = ipAddress;
            this.Port = port;
        }
        public IWSServerAddress(string ipAddress, int port, string userName)
        {
            this.IPAddress = ipAddress;
            this.Port = port;
            this.UserName = userName;
        }
        public IWSServerAddress(string ipAddress, int port, string userName, string password)
        {
            this.IPAddress = ipAddress;
            this.Port = port;
            this.UserName = userName;
            this.Password = password;
        }
        #endregion
        #region SignIn Tracking
        /// <summary>
        /// Initialised to empty so that the getters return an empty string rather than null on
        /// constructed instances.
        /// </summary>
        private string _ipAddress = "";
        private string _userName = "";
        private string _password = "";
        private string _authenticationToken = "";

        /// <summary>
        /// All three arguments are checked before anything changes, so a call that throws leaves
        /// the previous state intact. An empty token is rejected with ArgumentNullException, the
        /// same as a null one. addr may be this same instance, in which case the copy below changes
        /// nothing.
        /// </summary>
        public void RecordSignIn(IWSServerAddress addr, UserRecord authenticatedUser, string authenticationToken)
        {
            if (addr == null)
            {
                throw new ArgumentNullException("addr");
            }
            if (authenticatedUser == null)
            {
                throw new ArgumentNullException("authenticatedUser");
            }
            if (String.IsNullOrEmpty(authenticationToken))
            {
                throw new ArgumentNullException("authenticationToken");
            }

            // The host, port and credentials are replaced by those of addr, so every later SvcEP_
            // call on this object targets the server that was signed into.
            this.IPAddress = addr.IPAddress;
            this.Port = addr.Port;
            this.UserName = addr.UserName;
            this.Password = addr.Password;
            this.AuthenticatedUser = authenticatedUser;
            this.AuthenticationToken = authenticationToken;

            // Raised only after every field is set, so handlers that read the object see the new
            // user and token.
            this.NotifyOnSignInOutChange(true);
        }
        /// <summary>
        /// Keeps the host, port and credentials so the same object can sign in again; only the user
        /// and token are cleared. Raises false even if the object was already signed out.
        /// </summary>
        public void RecordSignOut()
        {
            this.AuthenticatedUser = null;
            this.AuthenticationToken = "";

            this.NotifyOnSignInOutChange(false);
        }
        public bool IsSignedIn()
        {
            // Needs both a user and a non-empty token. RecordSignIn always sets both, and
            // RecordSignOut clears both.
            return (this.AuthenticatedUser != null && !String.IsNullOrEmpty(this.AuthenticationToken));
        }
        #endregion
        #region Helpers - Get client endpoint addresses
        /// <summary>
        /// Get the Client Endpoint address for this server address
        /// </summary>
        public EndpointAddress SvcEP_Management()
        {
            // Each instance helper forwards the current IPAddress and Port to the static builder
            // of the same name. An address changed by RecordSignIn is therefore used by the next
            // endpoint built.
            return SvcEP_Management(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_SignIn()
        {
            return SvcEP_SignIn(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_ChangeLog()
        {
            return SvcEP_ChangeLog(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_Employee()
        {
            return SvcEP_Employee(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_Customer()
        {
            return SvcEP_Customer(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_License()
        {
            return SvcEP_License(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_OMSLicense()
        {
            return SvcEP_OMSLicense(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_OMSLicenseV2()
        {
            return SvcEP_OMSLicenseV2(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_DriverLicense()
        {
            return SvcEP_DriverLicense(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_LicenseRequestHistory()
        {
            return SvcEP_LicenseRequestHistory(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_Notice()
        {
            return SvcEP_Notice(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_Upgrade()
        {
            return SvcEP_Upgrade(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_DownloadableFile()
        {
            return SvcEP_DownloadableFile(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_Agent()
        {
            return SvcEP_Agent(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_SignIn()
        {
            return SvcEP_VideoMetadata_SignIn(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_ChangeLog()
        {
            return SvcEP_VideoMetadata_ChangeLog(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Management()
        {
            return SvcEP_VideoMetadata_Management(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Genre()
        {
            return SvcEP_VideoMetadata_Genre(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Participant()
        {
            return SvcEP_VideoMetadata_Participant(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Series()
        {
            return SvcEP_VideoMetadata_Series(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Program()
        {
            return SvcEP_VideoMetadata_Program(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Cut()
        {
            return SvcEP_VideoMetadata_Cut(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Medium()
        {
            return SvcEP_VideoMetadata_Medium(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_L1Disc()
        {
            return SvcEP_VideoMetadata_L1Disc(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_MediumID()
        {
            return SvcEP_VideoMetadata_MediumID(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_L1DiscID()
        {
            return SvcEP_VideoMetadata_L1DiscID(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_ToImport()
        {
            return SvcEP_VideoMetadata_ToImport(this.IPAddress, this.Port);
        }
        public EndpointAddress SvcEP_VideoMetadata_Identify()
        {
            return SvcEP_VideoMetadata_Identify(this.IPAddress, this.Port);
        }

        public static EndpointAddress SvcEP_Management(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/management/");
        }
        public static EndpointAddress SvcEP_SignIn(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/signin/");
        }
        public static EndpointAddress SvcEP_ChangeLog(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/changelog/");
        }
        public static EndpointAddress SvcEP_Employee(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/employee/");
        }
        public static EndpointAddress SvcEP_Customer(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/customer/");
        }
        public static EndpointAddress SvcEP_License(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/license/");
        }
        public static EndpointAddress SvcEP_OMSLicense(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/omslicense/");
        }
        public static EndpointAddress SvcEP_OMSLicenseV2(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/omslicensev2/");
        }
        public static EndpointAddress SvcEP_DriverLicense(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/driverlicense/");
        }
        public static EndpointAddress SvcEP_LicenseRequestHistory(string ipAddress, int port)
        {
            // Uses the same host and port as the other license services. Only the final path
            // segment changes from one builder to the next.
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/licenserequesthistory/");
        }
        public static EndpointAddress SvcEP_Notice(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/notice/");
        }
        public static EndpointAddress SvcEP_Upgrade(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/upgrade/");
        }
        public static EndpointAddress SvcEP_DownloadableFile(string ipAddress, int port)
        {
            // The path segment here is download, not downloadablefile.
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/download/");
        }
        public static EndpointAddress SvcEP_Agent(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/license/agent/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_SignIn(string ipAddress, int port)
        {
            // The video metadata services share the same host and port but live under
            // /iws/metadata/video/. CoverArtCache's art URL uses the same prefix on Port + 1.
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/signin/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_ChangeLog(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/changelog/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Management(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/management/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Genre(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/genre/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Participant(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/participant/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Series(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/series/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Program(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/program/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Cut(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/cut/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Medium(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/medium/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_L1Disc(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/l1disc/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_MediumID(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/mediumid/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_L1DiscID(string ipAddress, int port)
        {
            // Distinct from the l1disc path: both l1disc and l1discid exist as separate services,
            // as do medium and mediumid.
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/l1discid/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_ToImport(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/toimport/");
        }
        public static EndpointAddress SvcEP_VideoMetadata_Identify(string ipAddress, int port)
        {
            return new EndpointAddress("http://" + ipAddress + ":" + port.ToString() + "/iws/metadata/video/identify/");
        }
        #endregion

        /// <summary>
        /// Returns a new BasicHttpBinding on every call, with text encoding and no security set, so
        /// every SvcEP_ address is used over plain http. Callers pair it with one of those
        /// addresses, as UpgradeTools.Check does.
        /// </summary>
        public static BasicHttpBinding Binding()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Text;
            //-- Allow larger messages: If we have a large number of mediums or l1discs (eg. video database update) then the message returned
            //                          to the client can easily exceed the default of 65,536 limit.
            binding.MaxReceivedMessageSize = 1000000;
            // The reader quotas are raised along with the message size. Otherwise a large array or
            // string inside a message that is under the size limit would still fail at the default
            // quotas.
            binding.ReaderQuotas.MaxArrayLength = 1000000;
            binding.ReaderQuotas.MaxStringContentLength = 1000000;
            return binding;
        }
    }
}
