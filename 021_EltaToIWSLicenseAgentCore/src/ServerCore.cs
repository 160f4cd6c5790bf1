/*
 * Runs a single background agent that keeps a license for this machine, reports it to the local
 * network and gives peers and a browser control over the machine's time, power and settings. The
 * constructor reads the settings and the data folder, subscribes to network messages and HTTP
 * requests, and records the outcome of any earlier upgrade. Start then loads the saved license
 * from disk, or asks the server for one, and starts the network client, the WCF host on its own
 * thread, the HTTP server and two timers: a daily license refresh and a five-minute reboot check.
 * Every change to the configuration is saved at once and can restart those timers or trigger a new
 * license fetch. The license, the player status and the configuration are shared between timer,
 * network and HTTP threads, each behind its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ComponentModel;

using Alvotor.Logging;
using Alvotor.Sockets.TCP;
using Alvotor.Sockets.TCP.HTTP;
using Alvotor.Sockets.TCP.HTTP.Server;
using Alvotor.Utilities;
using Alvotor.Utilities.Extensions;
using Alvotor.Utilities.Machine.Clock;
using Alvotor.Win32;
using EltaTo.Config;
using EltaTo.IWS.Licensing;
using License = EltaTo.IWS.Licensing.License;

namespace EltaTo.IWS.LicenseAgent.Core
{
    /// <summary>
    /// A process-wide singleton reached through GetInstance. WCF calls are not marshalled onto the
    /// synchronization context of the thread that opened the host; they run on WCF's own threads,
    /// alongside the timer, network and HTTP threads used here.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false)]
    public class ServerCore
    {
        #region private constructor
        /// <summary>
        /// Created on the first GetInstance call and returned unchanged by every later call.
        /// </summary>
        private static ServerCore _singleton;

        /// <summary>
        /// The order matters: the data folder has to be set before LoadConfiguration, because the
        /// config path is built from it, and the config has to be loaded before the upgrade check
        /// reads UpgradeStage.
        /// </summary>
        private ServerCore(DirectoryInfo commonDataLocation)
        {
            CommonDataLocation = commonDataLocation;
            // Runs before any handler is attached, so the log filters are already taken from the
            // saved configuration when the handlers start logging.
            LoadConfiguration(ConfigLocation);
            // Sets up the peer store with the data folder before anything reads the PeerManager
            // property, which calls GetInstance with no arguments.
            PeerManager.GetInstance(CommonDataLocation);

            // Both network handlers stay attached for the whole life of the singleton; Start
            // attaches one more handler for player status.
            SnebsClient.OnMessage += new SNEBS.SNEBSMessageDelegate(SnebsClient_OnMessage);
            SnebsClient.OnJoin += new SNEBS.DNS.JoinDelegate(SnebsClient_OnJoin);
            // Only one handler serves every page and API path; it is attached here once, so
            // repeated Start and Stop cycles do not add more handlers.
            HttpServer.OnRequestAvailable += new HttpServer.RequestAvailableDelegate(HttpServer_OnRequestAvailable);
            // Start after Stop binds the port again while closed connections still hold it.
            HttpServer.ReuseAddress = true;

            // Asks for the result of an upgrade that ran from the staging folder; a null result
            // means no upgrade has been recorded there, and nothing is logged.
            Upgrading.UpgradeResult upgradeResult = ClientTools.UpgradeTools.GetResult(Config.UpgradeStage);
            if (upgradeResult != null)
            {
                if (upgradeResult.Success)
                {
                    // The version that was installed successfully is stored in the configuration,
                    // which sets off the PropertyChanged save path once LoadConfiguration has
                    // attached its handler.
                    Config.UpgradeCurrentVersion = upgradeResult.Version;
                    Log("Successful upgrade detected. Upgrade to " + upgradeResult.Version + " on " + upgradeResult.When.ToString("yyyy/MM/dd hh:mm:ss"), LogLevel.Warning);
                    try
                    {
                        // The stage folder is emptied file by file before it is deleted, so Delete
                        // on the now-empty folder does not fail because files are still inside.
                        foreach (FileInfo file in Config.UpgradeStage.GetFiles())
                            file.Delete();
                        Config.UpgradeStage.Delete();
                    }
                    catch
                    {
                        // Clean-up failures are only logged, so leftover stage files never stop
                        // the agent from being built.
                        Log("Unable to remove used upgrade files (cannot clear the stage)", LogLevel.Warning);
                    }
                }
                else
                {
                    Log("Failed upgrade detected. Upgrade to " + upgradeResult.Version + " on " + upgradeResult.When.ToString("yyyy/MM/dd hh:mm:ss") + " with error: " + upgradeResult.ErrorMsg, LogLevel.Error);
                }
            }
        }
        #endregion

        #region public constructor
        /// <summary>
        /// On the first call the argument must not be null, because the CommonDataLocation setter
        /// throws ArgumentNullException; in that case no instance is stored and the next call tries
        /// again. Later calls ignore the argument and return the first instance.
        /// </summary>
        public static ServerCore GetInstance(DirectoryInfo commonDataLocation = null)
        {
            if (_singleton == null)
            {
                _singleton = new ServerCore(commonDataLocation);
            }
            return _singleton;
        }
        #endregion


        #region members
        /// <summary>
        /// The network client is created with the licensing service class and license-agent service
        /// ID, so peers can identify this agent by those two values.
        /// </summary>
        private SNEBS.SNEBSClient _snebsClient = new SNEBS.SNEBSClient(SNEBS.SNEBSConstants.SNEBS_SERVICE_CLASS_LICENSING, SNEBS.SNEBSConstants.SNEBS_SERVICE_ID_LICENSEAGENT, 0);
        /// <summary>
        /// Non-null from the moment the background thread creates it until Stop runs or Open fails;
        /// IsRunning relies on this.
        /// </summary>
        private ServiceHost _host;
        private DirectoryInfo _commonDataLocation;
        /// <summary>
        /// Rebuilt each time a license is set and fed from network messages; the reboot monitor
        /// reads it to decide whether the player is busy.
        /// </summary>
        private Landarex.PlayerStatus _playerStatus;
        /// <summary>
        /// Guards _playerStatus between the License setter, the network message handler and the
        /// reboot timer thread.
        /// </summary>
        private object _playerStatusLocker = new object();
        #endregion

        #region properties
        public SNEBS.SNEBSClient SnebsClient { get { return _snebsClient; } }
        public DirectoryInfo CommonDataLocation
        {
            get { return _commonDataLocation; }
            // The field is assigned before the null check, so a null value is stored and then
            // rejected with an exception that aborts construction.
            private set
            {
                _commonDataLocation = value;

                if (CommonDataLocation == null) throw new ArgumentNullException("CommonDataLocation");
                // A folder that does not exist yet is created, and Refresh updates the cached
                // DirectoryInfo so later checks see it as existing.
                if (!CommonDataLocation.ReallyExists())
                {
                    Directory.CreateDirectory(CommonDataLocation.FullName);
                    CommonDataLocation.Refresh();
                }
            }
        }
        /// <summary>
        /// Calls GetInstance with no arguments each time and so depends on the constructor having
        /// set up the peer store with the data folder first.
        /// </summary>
        public PeerManager PeerManager { get { return PeerManager.GetInstance(); } }
        #endregion
        

        #region logging
        /// <summary>
        /// Tags every message from this class with the same source pair, so the log can be filtered
        /// by it.
        /// </summary>
        LogMessageSource _logSource = new LogMessageSource(
            "IWS/License/Agent", "Core");

        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }
        
        public LogLevel _logFilter = LogLevel.Warning;
        /// <summary>
        /// The setter also passes the level on to the HTTP server, so one setting controls both;
        /// LoadConfiguration and the LogFilter change handler set it through here.
        /// </summary>
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set 
            {
                _logFilter = value;
                HttpServer.LogFilter = LogFilter;
            }
        }
        /// <summary>
        /// Messages below the current filter are dropped before a LogMessage is built; with no
        /// level given, a message is logged at User level.
        /// </summary>
        protected void Log(string message,LogLevel level=LogLevel.User)
        {
            if(level<_logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource,message,level));
        }
        #endregion

        #region configuration
        /// <summary>
        /// Starts as a default configuration so Config is usable before LoadConfiguration runs or
        /// when it returns early.
        /// </summary>
        private Configuration _config = new Configuration();
        public Configuration Config
        {
            // Rebuilds a default configuration if the field is ever null, so callers never get
            // null back.
            get
            {
                if(_config == null) _config = new Configuration();
                return _config;
            }
        }
        /// <summary>
        /// Null only while no data folder is set; LoadConfiguration then does nothing.
        /// </summary>
        private FileInfo ConfigLocation
        {
            get
            {
                if (CommonDataLocation == null) return null;
                return CommonDataLocation.GetFileInfo("IWSLicenseAgentConfig.xml");
            }
        }
        /// <summary>
        /// A file that is missing or unreadable is replaced with defaults, and those defaults are
        /// written back, so the next start finds a readable file. Log filters are then taken from
        /// whichever configuration won, and the change handler is attached to that instance.
        /// </summary>
        private void LoadConfiguration(FileInfo location)
        {
            if (location == null) return;

            try
            {
                // On success the loaded object replaces _config completely; the handler below is
                // attached to this new instance, not to the one used before.
                _config = Configuration.LoadFromFile(location);
            }
            catch (Exception e)
            {
                _config = new Configuration();
                Log("Unable to load configuration ("+e.Message+")", LogLevel.Warning);
                try
                {
                    // The save has its own catch, so a read-only folder costs one error line but
                    // still leaves the agent running on defaults.
                    Configuration.SaveToFile(ConfigLocation, Config);
                }
                catch (Exception x)
                {
                    Log("Unable to save configuration (" + x.Message + ")", LogLevel.Error);
                }
            }

            // Setting LogFilter through the property also updates the HTTP server filter.
            LogFilter = Config.LogFilter;
            SnebsClient.LogFilter = Config.SnebsLogFilter;

            // Each call attaches the handler to whichever Configuration is current at that point;
            // both the constructor and Start call this method.
            Config.PropertyChanged+=new PropertyChangedEventHandler(Config_PropertyChanged);
        }

        /// <summary>
        /// Runs for every property change. It saves the whole configuration to disk and then reacts
        /// to specific names: the display name and log level are copied to the live components, a
        /// new reboot schedule restarts the reboot monitor, a change to the license server address,
        /// port or hardware serial restarts the license fetcher, and RefreshLicense fetches a
        /// license at once.
        /// </summary>
        void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // NiceName is what the network client announces to peers, so a rename is seen without
            // a restart.
            if(e.PropertyName.Equals("NiceName"))
                SnebsClient.NiceName = Config.NiceName;
            if (e.PropertyName.Equals("LogFilter"))
                LogFilter = Config.LogFilter;

            if (CommonDataLocation != null)
            {
                try
                {
                    // Locks the configuration object so two changes made at the same time on
                    // different threads do not write the file at the same moment.
                    lock (Config)
                    {
                        // Every property change writes the full file, so assigning three
                        // properties in a row writes it three times.
                        Configuration.SaveToFile(CommonDataLocation.GetFileInfo("IWSLicenseAgentConfig.xml"), Config);
                    }
                }
                catch (Exception x)
                {
                    Log("Unable to save configuration (" + x.Message + ")", LogLevel.Error);
                }
            }

            if(e.PropertyName.Equals("RebootSchedule"))
            {
                // Stop then Start builds new RebootParameters from the new schedule, with a fresh
                // random offset and a five-minute first check.
                RebootMonitor_Stop();
                RebootMonitor_Start();
            }

            if(e.PropertyName.Equals("IwsServerAddress") || e.PropertyName.Equals("IwsServerPort") || e.PropertyName.Equals("HwSerialNo"))
            {
                // The restart is not the first one, so the new timer runs a fetch at once with the
                // new address, port or serial, then again every 24 hours.
                LicenseFetcher_Stop();
                LicenseFetcher_Start();
            }

            if (e.PropertyName.Equals("RefreshLicense"))
            {
                // With no hardware serial the server cannot look this machine up, so a demo
                // license is requested from the local MAC addresses; the return skips the normal
                // fetch below.
                if (String.IsNullOrEmpty(Config.HwSerialNo))
                {
                    GenerateDemoLicense();
                    return;
                }
                
                try
                {
                    // Only argument checks can throw here; failures during the request itself come
                    // back through the agent's completion callback and are logged there.
                    FetchLicense(Config.IwsServerAddress, Config.IwsServerPort, Config.HwSerialNo);
                }
                catch (Exception x)
                {
                    Log("Fetch license failed (" + x.Message + ")", LogLevel.Error);
                }
            }
        }
        #endregion

        #region license
        /// <summary>
        /// The same lock object guards both the in-memory license and writes of the license file.
        /// </summary>
        private object _licenseLocker = new object();
        /// <summary>
        /// Exposed so other code can hold the same lock while it reads several license fields that
        /// must stay in step.
        /// </summary>
        public object LicenseLocker { get { return _licenseLocker; } }
        private License _license;
        public License License
        {
            // The lock returns a reference that is consistent with the setter; the License object
            // itself is shared, not copied.
            get
            {
                lock (LicenseLocker)
                {
                    return _license;
                }
            }
            // Replaces the license, pushes its serial numbers to the network client, resets the
            // player status to those serials, and five seconds later announces the license on the
            // network. A first license (previous value null) is announced as available; replacing
            // an existing one is announced as updated.
            set
            {
                bool updated = false;
                lock (LicenseLocker)
                {
                    // Decided inside the lock from the previous value, so two setters that overlap
                    // still each see the correct earlier value.
                    updated = _license != null;
                    _license = value;
                }

                SnebsClient.SwSerialNo = License != null ? License.SwSerialNo : "";
                // With no license the hardware serial falls back to the one in the configuration,
                // so peers can still identify the machine.
                SnebsClient.HwSerialNo = License != null ? License.HwSerialNo : Config.HwSerialNo;

                lock (_playerStatusLocker)
                {
                    // The status is built from the serials just set on the client, so the player
                    // status and the announced identity always agree.
                    _playerStatus = new Landarex.PlayerStatus(SnebsClient.SwSerialNo, SnebsClient.HwSerialNo);
                }

                //let the settings update before sending out license events
                //so we add a very small delay
                System.Timers.Timer timer = new System.Timers.Timer(5000);
                // The handler stops its own timer on the first tick, so the event is sent once
                // even though a System.Timers.Timer repeats by default.
                timer.Elapsed += new ElapsedEventHandler((sender, e) =>
                {
                    timer.Stop();
                    //send license status to the network
                    if (updated)
                        SnebsClient.SendEventMsg(SNEBS.SNEBSURI.LICENSEAGENT_LICENSE_UPDATED);
                    else
                        SnebsClient.SendEventMsg(SNEBS.SNEBSURI.LICENSEAGENT_LICENSE_AVAILABLE);
                });
                timer.Start();
            }
        }
        /// <summary>
        /// Kept in the same data folder as the configuration file; Start loads it, AcceptLicense
        /// saves it, and the download page serves it.
        /// </summary>
        private FileInfo LicenseLocation
        {
            get
            {
                if (CommonDataLocation == null) return null;
                return CommonDataLocation.GetFileInfo("License.xml");
            }
        }
        /// <summary>
        /// Tells AcceptLicense where a license came from: licenses from the server are always saved
        /// to disk and update Refreshed; licenses loaded from disk are saved only if their
        /// condition changes.
        /// </summary>
        enum AquisitionOperation
        {
            RetrieveFromIWS = 0,
            LoadFromDisc    = 1
        }

        /// <summary>
        /// Throws for a null license. It then recomputes the license condition from the agent's
        /// point of view; if the condition changed, it sets it and regenerates the checksum. The
        /// license file is written when the license came from the server or the condition changed.
        /// A failed write throws, and the in-memory license is then left unchanged. Example: a
        /// license loaded from disk whose condition is unchanged is not saved, Refreshed is left
        /// alone, and only the License setter runs.
        /// </summary>
        void AcceptLicense(License license, AquisitionOperation operation)
        {
            string operationName = "";
            
            // Only used to build the log and exception text; an unknown value would leave the name
            // empty.
            switch (operation)
            {
                case AquisitionOperation.RetrieveFromIWS: operationName = "retrieval"; break;
                case AquisitionOperation.LoadFromDisc: operationName = "load"; break;
            }

            if (license == null)
            {
                Log("License " + operationName + " failed (license missing)", LogLevel.Error);
                throw new Exception("License "+operationName+" failed (license missing)");
            }

            bool save = (operation == AquisitionOperation.RetrieveFromIWS);

            LicenseCondition newCondition = License.DetermineCondition_AtAgent(license);
            if (license.Condition != newCondition)
            {
                license.Condition = newCondition;
                // The checksum is rebuilt after the condition is changed, so the saved license
                // carries a sum computed from the license as it now stands.
                license.Md5Sum = License.GenerateMD5Sum(license);
                save = true;
            }

            if (save)
            {
                try
                {
                    lock (LicenseLocker)
                    {
                        // Written while holding the license lock, so the file is never written
                        // while another thread is replacing the license under the same lock.
                        ConfigurationTool<License>.SaveToRobustFile(LicenseLocation, license);
                    }
                }
                catch (Exception e)
                {
                    // Logged as Fatal because a license that cannot be saved is not accepted; the
                    // exception goes on to the caller with the original as inner exception.
                    Log("License " + operationName + " failed (unable to save license: " + e.Message + ")", LogLevel.Fatal);
                    throw new Exception("License " + operationName + " failed (unable to save license: "+e.Message+")", e);

                }
            }

            if (operation == AquisitionOperation.RetrieveFromIWS)
                Config.Refreshed = DateTime.Now;

            // Set last, after any save has succeeded, so an accepted license is always one that is
            // also on disk when saving was required.
            License = license;
        }
        /// <summary>
        /// Checks the arguments, then starts a license request through the client agent. The result
        /// arrives later through OnComplete: a cancellation or an error is logged, and a received
        /// license goes through AcceptLicense, whose failures are caught and logged inside the
        /// callback instead of reaching the caller.
        /// </summary>
        private void FetchLicense(string iwsServerAddress, int iwsServerPort, string hwSerialNo)
        {
            if (string.IsNullOrEmpty(iwsServerAddress)) throw new ArgumentNullException("iwsServerAddress");
            // A port of zero or below is rejected with the same exception type as the other
            // missing values.
            if (iwsServerPort <= 0) throw new ArgumentNullException("iwsServerPort");
            if (string.IsNullOrEmpty(hwSerialNo)) throw new ArgumentNullException("hwSerialNo");

            ClientTools.Agent.License.LicenseAgent licenseAgent = 
                new ClientTools.Agent.License.LicenseAgent(new ClientTools.IWSServerAddress(Config.IwsServerAddress, Config.IwsServerPort));

            // Attached before FetchLicense is called, so a request that finishes quickly still
            // reaches the handler.
            licenseAgent.OnComplete += new ClientTools.Agent.License.LicenseAgent.CompleteDelegate((sender, license, cancelled, error) =>
                    {
                        if (cancelled)
                        {
                            Log("License retrieval cancelled.", LogLevel.Warning);
                            return;
                        }
                        if (error != null)
                        {
                            Log("License retrieval failed ("+error.Message+")",LogLevel.Error);
                            return;
                        }

                        try
                        {
                            AcceptLicense(license, AquisitionOperation.RetrieveFromIWS);
                        }
                        catch (Exception e)
                        {
                            Log("License acceptance failed (" + e.Message + ")", LogLevel.Error);
                            return;
                        }
                    });
            licenseAgent.FetchLicense(Config.HwSerialNo);
        }
        /// <summary>
        /// Creates a license on the server for an administrator. It stores the server and hardware
        /// serial in the configuration, fills in the license with the user, a new software serial
        /// and this machine's current MAC addresses, then signs in, asks the server to generate the
        /// license, accepts the result and signs out. Any failure goes to the caller; the WCF
        /// clients are always closed or aborted.
        /// </summary>
        public void GenerateLicense(string iwsServerAddress, int iwsServerPort, string userName, string password, License license)
        {
            if (string.IsNullOrEmpty(iwsServerAddress)) throw new ArgumentNullException("iwsServerAddress");
            if (iwsServerPort <= 0) throw new ArgumentNullException("iwsServerPort");
            if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException("password");
            if (license == null) throw new ArgumentNullException("license");
            if (string.IsNullOrEmpty(license.HwSerialNo)) throw new ArgumentNullException("license.HwSerialNo");

            // Config_PropertyChanged reacts to each of these three names by saving the
            // configuration and restarting the license fetcher.
            Config.IwsServerAddress = iwsServerAddress;
            Config.IwsServerPort = iwsServerPort;
            Config.HwSerialNo = license.HwSerialNo;

            license.GeneratedBy = userName;
            // A new software serial is made here on every call, so generating again gives the
            // machine a different software serial.
            license.SwSerialNo = License.GenerateSerialNumber("AX01");

            // The MAC list the caller sent is thrown away and replaced by this machine's own
            // adapters, so the license is tied to the machine that runs this method.
            license.MACAddresses.Clear();
            foreach (PhysicalAddress pa in License.ListLocalMacAddresses())
                license.AddMACAddress(pa.ToString());

            // Both clients use the same address and binding; signInSvc handles the session and
            // agentSvc generates the license under that session token.
            ClientTools.IWSServerAddress server = new ClientTools.IWSServerAddress(Config.IwsServerAddress, Config.IwsServerPort, userName, password);
            ClientTools.IWSLicenseServerSvc.SignInContractClient signInSvc =
                    new ClientTools.IWSLicenseServerSvc.SignInContractClient(ClientTools.IWSServerAddress.Binding(), server.SvcEP_SignIn());
            ClientTools.IWSLicenseServerSvc.AgentContractClient agentSvc =
                    new ClientTools.IWSLicenseServerSvc.AgentContractClient(ClientTools.IWSServerAddress.Binding(), server.SvcEP_Agent());

            try
            {
                string sessionToken = signInSvc.GetAuthorizationToken();
                // The server gets a hash of the user name, password and session token, not the
                // password itself; the token comes from the server, so the hash is valid only for
                // this session.
                string authenticationHash = Common.Database.Data.UserRecord.AuthenticationHash(userName, password, sessionToken);
                Common.Database.Data.EmployeeRecord employee;
                Common.Database.Data.CustomerRecord customer;
                signInSvc.SignIn(out employee, out customer, userName, sessionToken, authenticationHash);
                // The license stored is the one the server returns, not the local object sent in
                // the request.
                License license_return = agentSvc.Agent_Generate_License(sessionToken, license);
                // If accepting fails, the exception skips SignOut and goes to the caller, after
                // the finally block has closed both clients.
                AcceptLicense(license_return, AquisitionOperation.RetrieveFromIWS);
                signInSvc.SignOut(sessionToken);
            }
            finally
            {
                // Close on a faulted WCF channel throws, so a faulted client is aborted instead;
                // this keeps the finally block from hiding the original exception.
                if (signInSvc.State == System.ServiceModel.CommunicationState.Faulted) signInSvc.Abort(); else signInSvc.Close();
                if (agentSvc.State == System.ServiceModel.CommunicationState.Faulted) agentSvc.Abort(); else agentSvc.Close();
            }
        }
        /// <summary>
        /// Asks the server for a demo license tied to this machine's MAC addresses; it is used when
        /// no hardware serial is set. The request runs like FetchLicense: errors and cancellations
        /// are only logged, and a demo license received is saved and marked as refreshed just like
        /// a normal fetched one.
        /// </summary>
        public void GenerateDemoLicense()
        {
            List<string> macAddresses = new List<string>();
            foreach (PhysicalAddress pa in License.ListLocalMacAddresses())
                macAddresses.Add(pa.ToString());

            ClientTools.Agent.License.LicenseAgent licenseAgent =
                new ClientTools.Agent.License.LicenseAgent(new ClientTools.IWSServerAddress(Config.IwsServerAddress, Config.IwsServerPort));

            licenseAgent.OnComplete += new ClientTools.Agent.License.LicenseAgent.CompleteDelegate((sender, license, cancelled, error) =>
                    {
                        if (cancelled)
                        {
                            Log("Demo license retrieval cancelled.", LogLevel.Warning);
                            return;
                        }
                        if (error != null)
                        {
                            Log("Demo license retrieval failed (" + error.Message + ")", LogLevel.Error);
                            return;
                        }

                        try
                        {
                            AcceptLicense(license, AquisitionOperation.RetrieveFromIWS);
                        }
                        catch (Exception e)
                        {
                            Log("Demo license acceptance failed (" + e.Message + ")", LogLevel.Error);
                            return;
                        }
                    });
            licenseAgent.FetchDemo(macAddresses);
        }
        #endregion

        #region SNEBS
        /// <summary>
        /// A peer that joins is recorded at once with no MAC list, and a MAC address request is
        /// sent to that peer's software serial; its reply, handled in SnebsClient_OnMessage, adds
        /// the addresses to the same peer entry.
        /// </summary>
        private void SnebsClient_OnJoin(SNEBS.DNS.SNEBSPeer record)
        {
            PeerManager.AddUpdate(record.SwSerialNo, record.IPAddress, record.HwSerialNo, record.NiceName, null);
            SnebsClient.SendEventMsg(SNEBS.SNEBSURI.LICENSEAGENT_MACADDRESS_REQUEST, "", record.SwSerialNo);
        }
        /// <summary>
        /// Dispatches by URI with case-insensitive matching; unknown URIs are ignored. It answers
        /// MAC requests, stores MAC replies, sets the clock, and shuts down or reboots this machine
        /// on request from the network. Every system action catches its own exception, so a bad
        /// message never stops the client.
        /// </summary>
        private void SnebsClient_OnMessage(SNEBS.SNEBSMessage message)
        {
            if (message == null) return;
            if (String.IsNullOrEmpty(message.URI)) return;

            if (message.URI.Equals(SNEBS.SNEBSURI.LICENSEAGENT_MACADDRESS_REQUEST, StringComparison.OrdinalIgnoreCase))
            {
                // Builds a comma-separated list and skips empty addresses; for adapters A, an
                // empty one and B the reply body is A,B. A machine with no usable address sends no
                // reply at all.
                string macAddresses = "";
                foreach (PhysicalAddress pa in License.ListLocalMacAddresses())
                {
                    string mac = pa.ToString();
                    if (String.IsNullOrEmpty(mac)) continue;
                    if (String.IsNullOrEmpty(macAddresses))
                        macAddresses = mac;
                    else
                        macAddresses = macAddresses + "," + mac;
                }
                if (!String.IsNullOrEmpty(macAddresses))
                    SnebsClient.SendEventMsg(SNEBS.SNEBSURI.LICENSEAGENT_MACADDRESS_RESPONSE, macAddresses, "");
            }
            else if (message.URI.Equals(SNEBS.SNEBSURI.LICENSEAGENT_MACADDRESS_RESPONSE, StringComparison.OrdinalIgnoreCase))
            {
                // The reply body is split back on commas, so the peer's MAC list is exactly the
                // list the sender joined.
                PeerManager.AddUpdate(message.From.SwSerialNo, message.From.IPAddress, message.From.HwSerialNo, message.From.NiceName, message.BodyAsString.Split(','));
            }
            else if (message.URI.Equals(SNEBS.SNEBSURI.SYSTEM_TIME_SET, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    DateTime dateTime;
                    // The body must match the shared time format exactly; a body that does not
                    // match is ignored without logging, and only a failure to set the clock is
                    // logged.
                    if (DateTime.TryParseExact(message.BodyAsString, SNEBS.SNEBSURI.SYSTEM_TIME_FORMAT, null, DateTimeStyles.None, out dateTime))
                        SimpleClock.SetLocalDateTime(dateTime);
                }
                catch (Exception e)
                {
                    Log("Unable to set Date/Time (" + e.Message + ")", LogLevel.Error);
                }
            }
            else if (message.URI.Equals(SNEBS.SNEBSURI.SYSTEM_SHUTDOWN_NOW, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Rebootski.Shutdown(Rebootski.ShutdownReason.None);
                }
                catch (Exception e)
                {
                    Log("Unable to shutdown system (" + e.Message + ")", LogLevel.Error);
                }
            }
            else if (message.URI.Equals(SNEBS.SNEBSURI.SYSTEM_REBOOT_NOW, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Rebootski.Reboot(Rebootski.ShutdownReason.None);
                }
                catch (Exception e)
                {
                    Log("Unable to reboot system (" + e.Message + ")", LogLevel.Error);
                }
            }
        }
        #endregion

        #region server life
        /// <summary>
        /// Replaces any running fetcher with a System.Threading.Timer that repeats every 24 hours.
        /// On the first start the first fetch is delayed by a random 10 to 59 minutes (the upper
        /// bound of Next is excluded), so machines started together do not all contact the server
        /// at once; on a restart after a settings change it runs at once.
        /// </summary>
        private void LicenseFetcher_Start(bool firstTime=false)
        {
            LicenseFetcher_Stop();
            Random random = new Random();
            TimeSpan due = TimeSpan.Zero;
            if(firstTime == true)
                due = TimeSpan.FromMinutes(random.Next(10,60));
            TimeSpan period = TimeSpan.FromHours(24);
            // The timer keeps a reference to the Configuration instance that is current at this
            // point and reads address, port and serial from it on every tick.
            _licenseFetcher = new System.Threading.Timer(Timer_FetchLicense, Config, due, period);
        }
        /// <summary>
        /// Disposing the timer stops further ticks; a callback that is already running finishes on
        /// its own thread.
        /// </summary>
        private void LicenseFetcher_Stop()
        {
            if (_licenseFetcher != null)
            {
                _licenseFetcher.Dispose();
                _licenseFetcher = null;
            }
        }
        private System.Threading.Timer _licenseFetcher;
        /// <summary>
        /// Runs on a thread-pool thread. It checks that the server address, port and hardware
        /// serial are all present, fetches the license in one blocking call, and passes it to
        /// AcceptLicense. Every failure, including a missing setting, is only logged, so the timer
        /// goes on running for the next day.
        /// </summary>
        private void Timer_FetchLicense(object configuration)
        {
            Configuration config = configuration as Configuration;
            try
            {
                if(config == null) throw new ArgumentNullException("configuration");
                ClientTools.IWSServerAddress server = new ClientTools.IWSServerAddress(config.IwsServerAddress, config.IwsServerPort);
                if (server == null) throw new Exception("Can't run without IWS Server location");
                if (String.IsNullOrEmpty(server.IPAddress)) throw new Exception("Can't run without IWS Server Address");
                if (server.Port <= 0) throw new Exception("Can't run without IWS Server Port");
                string serialNumber = config.HwSerialNo;
                if (String.IsNullOrEmpty(serialNumber)) throw new Exception("Can't run without Hardware Serial No");
                License license =  ClientTools.Agent.License.LicenseAgent.Fetch(server, serialNumber);
                AcceptLicense(license, AquisitionOperation.RetrieveFromIWS);

            }
            catch (Exception e)
            {
                Log("License Fetcher failed with error (" + e.Message + ")", LogLevel.Error);
            }
        }
        /// <summary>
        /// A snapshot of the reboot schedule taken when the monitor starts. The random offset is
        /// chosen once here, so the reboot time stays fixed until the monitor is restarted.
        /// </summary>
        private class RebootParameters
        {
            private bool _enabled;
            public bool Enabled { get { return _enabled; } }
            private bool _daily;
            public bool Daily { get { return _daily; } }
            private DayOfWeek _dayOfWeek;
            public DayOfWeek DayOfWeek { get { return _dayOfWeek; } }
            private TimeSpan _rebootAt;
            public TimeSpan RebootAt { get { return _rebootAt; } }
            private TimeSpan _interval;
            public TimeSpan Interval { get { return _interval; } }
            private bool _delayIfBusy;
            public bool DelayIfBusy { get { return _delayIfBusy; } }
            public RebootParameters(RebootSchedule schedule, TimeSpan interval)
            {
                if(schedule == null) throw new ArgumentNullException("schedule");
                
                _enabled = schedule.Enabled;
                _daily = schedule.Daily;
                _dayOfWeek = schedule.DayOfWeek;
                
                Random random = new Random();
                // The reboot time is Hour plus Minute plus a random offset from -MinuteDelta to
                // MinuteDelta-1. Example: Hour 3, Minute 30, MinuteDelta 10 gives a time from
                // 03:20 to 03:39; with MinuteDelta 0 the offset is always 0.
                _rebootAt = TimeSpan.FromHours(schedule.Hour).Add(TimeSpan.FromMinutes(schedule.Minute)).Add(TimeSpan.FromMinutes(random.Next(-schedule.MinuteDelta, schedule.MinuteDelta)));
                
                _interval = interval;
                _delayIfBusy = schedule.DelayIfBusy;
            }
        }
        /// <summary>
        /// Checks the schedule every five minutes. The first check is five minutes after a schedule
        /// change, or 60 minutes on first start, so a machine that has just booted does not reboot
        /// straight away.
        /// </summary>
        private void RebootMonitor_Start(bool firstTime = false)
        {
            RebootMonitor_Stop();
            RebootParameters reboot = new RebootParameters(Config.RebootSchedule, TimeSpan.FromMinutes(5));

            TimeSpan due = TimeSpan.FromMinutes(5);
            if (firstTime == true) due = TimeSpan.FromMinutes(60);
            // The period passed to RebootParameters (five minutes) is also the width of the window
            // checked in Timer_MonitorReboot.
            TimeSpan period = reboot.Interval;
            _rebootMonitor = new System.Threading.Timer(Timer_MonitorReboot, reboot, due, period);
        }
        private void RebootMonitor_Stop()
        {
            if (_rebootMonitor != null)
            {
                _rebootMonitor.Dispose();
                _rebootMonitor = null;
            }
        }
        private System.Threading.Timer _rebootMonitor;
        /// <summary>
        /// On each tick it reboots when the schedule is on, today matches (or the schedule is
        /// daily), and the chosen time of day falls between now and five minutes from now. The
        /// window is as wide as the timer period, so ticks five minutes apart cover windows that
        /// follow each other and a given time is normally caught by one tick. A busy player can
        /// cancel that reboot.
        /// </summary>
        private void Timer_MonitorReboot(object rebootParameters)
        {
            RebootParameters schedule = rebootParameters as RebootParameters;
            try
            {
                if (schedule == null) throw new ArgumentNullException("rebootParameters");

                if (!schedule.Enabled) return;

                //if it is not daily - check the day of week
                if(!schedule.Daily)
                {
                    if (DateTime.Now.DayOfWeek != schedule.DayOfWeek)
                        return;
                }

                DateTime timeBefore = DateTime.Now;
                DateTime timeAfter = DateTime.Now.AddMinutes(5);
                // Example: with RebootAt 03:27 and a tick at 03:24:10 the window is 03:24:10 to
                // 03:29:10, so 03:27 matches; the next tick's window starts at 03:29:10 and does
                // not match again.
                if (schedule.RebootAt >= timeBefore.TimeOfDay && schedule.RebootAt < timeAfter.TimeOfDay)
                {
                    bool delay = false;

                    if (schedule.DelayIfBusy)
                    {
                        lock (_playerStatusLocker)
                        {
                            // The player counts as busy while playing, paused or ripping, but only
                            // if its status was updated within the last hour; older status does
                            // not block the reboot.
                            delay = (_playerStatus.TransportState.Equals("Play",StringComparison.OrdinalIgnoreCase) ||
                                _playerStatus.TransportState.Equals("Pause",StringComparison.OrdinalIgnoreCase) ||
                                _playerStatus.Ripping) &&
                                !_playerStatus.IsStale(TimeSpan.FromHours(1));
                        }
                    }

                    if (delay)
                    {
                        Log("Aborting reboot... player busy.", LogLevel.Warning);
                        // A reboot that is cancelled is not retried later that day, because the
                        // next tick's window no longer contains the reboot time.
                        return;
                    }
                    Console.WriteLine("Reboot");
                    // Reboots only this machine, after the two-second wait in Reboot.
                    Reboot(false);
                }
            }
            catch (Exception e)
            {
                Log("Reboot Monitor failed with error (" + e.Message + ")", LogLevel.Error);
            }
        }
        /// <summary>
        /// Stops a running instance first, then reloads the configuration and the license. If the
        /// saved license cannot be loaded, it asks for a demo license or a normal fetch instead. It
        /// then starts the network client, opens the WCF host on a background thread, starts HTTP
        /// listening, and starts the daily fetcher and the reboot monitor, both with their
        /// first-start delays.
        /// </summary>
        public void Start()
        {
            if (_host != null) Stop();

            // Reloading replaces the Configuration object, so everything below reads the freshly
            // loaded settings.
            LoadConfiguration(ConfigLocation);
            try
            {
                License license;
                // A missing or unreadable license file throws here and leads to the fallback
                // below; a license loaded from disk is saved again only if its condition has
                // changed.
                license = ConfigurationTool<License>.LoadFromRobustFile(LicenseLocation);
                AcceptLicense(license, AquisitionOperation.LoadFromDisc);
            }
            catch (Exception e)
            {
                Log("Load license failed (" + e.Message + ")", LogLevel.Error);
                // Without a hardware serial only a demo license can be requested; with one, a
                // normal fetch is started.
                if (String.IsNullOrEmpty(Config.HwSerialNo)) GenerateDemoLicense(); else
                {
                    try
                    {
                        FetchLicense(Config.IwsServerAddress, Config.IwsServerPort, Config.HwSerialNo);
                    }
                    catch (Exception x)
                    {
                        Log("Fetch license failed (" + x.Message + ")", LogLevel.Error);
                    }
                }
            }
            
            //set the SNEBS information for the about page
            SnebsClient.SvcPort = Config.WcfPort;
            SnebsClient.NiceName = Config.NiceName;
            // The about path is given as a port and path only, so peers add this machine's own
            // address to it.
            SnebsClient.AboutPath = ":" + Config.HttpPort + "/ams/licenseagent";

            // Each call to Start attaches this handler once more; it feeds every network message
            // into the current player status under its lock, and does nothing while no license has
            // created a status yet.
            SnebsClient.OnMessage += new SNEBS.SNEBSMessageDelegate((message) =>
                {
                    lock (_playerStatusLocker)
                    {
                        if(_playerStatus != null) Landarex.PlayerStatus.ProcessEX(_playerStatus, message);
                    }
                });

            SnebsClient.Start();

            //open the WCF host in the background so that start-up
            //is not held up by it
            Thread wcfPreloadThread = new Thread(StartServiceInThread);
            wcfPreloadThread.IsBackground = true;
            wcfPreloadThread.Start();

            HttpServer.Address = "0.0.0.0";
            HttpServer.Port = Config.HttpPort;
            HttpServer.Listen();

            LicenseFetcher_Start(true);

            RebootMonitor_Start(true);
        }
        /// <summary>
        /// Creates the WCF host at localhost on the configured WCF port under /ams/licenseagent/,
        /// logs its state changes, adds one basic HTTP endpoint at the relative address license/
        /// and opens it. If Open fails the host reference is cleared, so IsRunning reports false;
        /// the failure is logged as Fatal and not thrown, since no caller could catch it on this
        /// thread.
        /// </summary>
        private void StartServiceInThread()
        {
            //configure the WCF listener
            _host = new ServiceHost(typeof(WCF.LicenseAgentService), new Uri("http://localhost:" + Config.WcfPort + "/ams/licenseagent/"));
            _host.Opening += new EventHandler((o, e) =>
            {
                Log("Opening Service Host...");
            });
            _host.Opened += new EventHandler((o, e) =>
            {
                Log("Service Host Opened.");
            });
            _host.Closing += new EventHandler((o, e) =>
            {
                Log("Closing Service Host...");
            });
            _host.Closed += new EventHandler((o, e) =>
            {
                Log("Service Host Closed.");
            });
            _host.Faulted += new EventHandler((o, e) =>
            {
                Log("Service Host Faulted! " + e.ToString());
            });

            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Text;
            // Caps incoming messages, array lengths and string contents at 100000 bytes or
            // characters each; larger license requests are rejected by WCF.
            binding.MaxReceivedMessageSize = 100000; //100k
            binding.ReaderQuotas.MaxArrayLength = 100000;
            binding.ReaderQuotas.MaxStringContentLength = 100000;
            _host.AddServiceEndpoint(typeof(WCF.Contracts.ILicenseAgentContract), binding, "license/");
            
            //start the WCF listener
            try
            {
                _host.Open();
            }
            catch (Exception e)
            {
                _host = null;
                Log("Failed to start WCF host (" + e.Message + ")", LogLevel.Fatal);
            }
        }
        /// <summary>
        /// True only while HTTP is listening and the WCF host reference is set; a WCF host that
        /// failed to open makes the agent report itself as not running.
        /// </summary>
        public bool IsRunning()
        {
            return HttpServer.Active && _host != null;
        }
        /// <summary>
        /// Stops the timers first, so no fetch or reboot check starts while the services are
        /// shutting down. It then aborts a faulted host or closes a working one, clears the
        /// reference and stops HTTP and the network client. Calling it again is harmless for the
        /// timers and the host, since both are checked for null.
        /// </summary>
        public void Stop()
        {
            RebootMonitor_Stop();
            LicenseFetcher_Stop();

            if (_host != null)
            {
                // Close on a faulted host throws, so a faulted host is aborted instead.
                if (_host.State == CommunicationState.Faulted) _host.Abort();
                else _host.Close();
                _host = null;
            }

            HttpServer.Stop();
            SnebsClient.Stop();
        }
        #endregion

        #region HTTP Server
        /// <summary>
        /// One server object for the whole life of the singleton; Start and Stop only change
        /// whether it is listening.
        /// </summary>
        private HttpServer _httpServer = new HttpServer();
        public HttpServer HttpServer { get { return _httpServer; } }
        /// <summary>
        /// Each request is matched by comparing the whole URI, ignoring case, against the known
        /// pages and API paths; anything else gets the default page. Form actions catch their own
        /// errors into a message shown on the page they return. API paths return plain text, either
        /// a value, OK or a line beginning with Error:. Except for a successful license download,
        /// every branch only adds to the body, and the body is sent at the end.
        /// </summary>
        private void HttpServer_OnRequestAvailable(HttpServer sender, HttpServerRequest request, HttpServerResponse response, ref Object userData)
        {
            response.ContentType = "text/html";
            StringBuilder body = new StringBuilder();
            if (request.Uri.Equals("/ams/licenseagent/about", StringComparison.OrdinalIgnoreCase))
            {
                body.Append(Http.HttpTool.Page_About());
            }
            else if (request.Uri.Equals("/ams/licenseagent/license", StringComparison.OrdinalIgnoreCase))
            {
                // A refresh needs a POST with btnRefresh; the refresh page receives 30, and any
                // other request shows the current license.
                if ((request.Method == HttpMethod.POST) && request.Arguments.ContainsKey("btnRefresh"))
                {
                    Config.RequestLicenseRefresh();
                    body.Append(Http.HttpTool.Page_License_Refresh(30));
                }
                else
                {
                    body.Append(Http.HttpTool.Page_License(Config,License));
                }
            }
            else if (request.Uri.Equals("/ams/licenseagent/license/download", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    response.ContentType = "application/octet-stream";
                    // On success the file itself is the response, so the return skips the shared
                    // body code at the end of the method.
                    response.ReadBodyFromFile(LicenseLocation);
                    return;
                }
                catch
                {
                    // If reading the file fails, for example because no license has been saved
                    // yet, the content type is reset and the license page is shown instead.
                    response.ContentType = "text/html";
                    body.Append(Http.HttpTool.Page_License(Config, License));
                }
            }
            else if (request.Uri.Equals("/ams/licenseagent/snebs", StringComparison.OrdinalIgnoreCase))
            {
                //display snebs console
                body.Append(Http.HttpTool.Page_SNEBS(SnebsClient));
            }
            else if (request.Uri.Equals("/ams/licenseagent/config/basic", StringComparison.OrdinalIgnoreCase))
            {
                string error = "";
                if ((request.Method == HttpMethod.POST) && request.Arguments.ContainsKey("btnApply"))
                {
                    try
                    {
                        // A form without txtNiceName makes the indexer throw, and that message is
                        // shown as the page error; an empty log level leaves the filter unchanged.
                        Config.NiceName = request.Arguments["txtNiceName"];
                        //debug log filter (loglevel)
                        string s_logFilter = request.Arguments["lstLogFilter"];
                        if (!String.IsNullOrEmpty(s_logFilter))
                        {
                            Config.LogFilter = Alvotor.Logging.LogLevelHelper.Parse(s_logFilter, LogLevel.Fatal);
                        }
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }

                }
                //display basic configuration
                body.Append(Http.HttpTool.Page_Config_Basic(Config, error));
            }
            else if (request.Uri.Equals("/ams/licenseagent/config/datetime", StringComparison.OrdinalIgnoreCase))
            {
                string error = "";
                if ((request.Method == HttpMethod.POST))
                {
                    // Fields missing from the form stay 0; a month or day of 0 makes the DateTime
                    // constructor throw, and that message is shown on the page.
                    int year = 0;
                    int month = 0;
                    int day = 0;
                    int hour = 0;
                    int minute = 0;
                    int second = 0;
                    try
                    {
                        if (request.Arguments.ContainsKey("lstYear")) year = int.Parse(request.Arguments["lstYear"]);
                        if (request.Arguments.ContainsKey("lstMonth")) month = int.Parse(request.Arguments["lstMonth"]);
                        if (request.Arguments.ContainsKey("lstDay")) day = int.Parse(request.Arguments["lstDay"]);
                        if (request.Arguments.ContainsKey("lstHour")) hour = int.Parse(request.Arguments["lstHour"]);
                        if (request.Arguments.ContainsKey("lstMinute")) minute = int.Parse(request.Arguments["lstMinute"]);
                        if (request.Arguments.ContainsKey("lstSecond")) second = int.Parse(request.Arguments["lstSecond"]);
                        DateTime dateTime = new DateTime(year, month, day, hour, minute, second);

                        // Both buttons are checked separately, so a form that posts both sets the
                        // clock twice, the second time also sending it to the network.
                        if(request.Arguments.ContainsKey("btnApply"))
                            SetDateTime(dateTime, false);

                        if (request.Arguments.ContainsKey("btnApplyAll"))
                            SetDateTime(dateTime, true);
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                }
                //display date/time configuration
                body.Append(Http.HttpTool.Page_Config_DateTime(error));
            }
            else if (request.Uri.Equals("/ams/licenseagent/config/serial", StringComparison.OrdinalIgnoreCase))
            {
                string error = "";
                if ((request.Method == HttpMethod.POST) && request.Arguments.ContainsKey("btnApply"))
                {
                    try
                    {
                        // Changing the serial restarts the fetcher through the change handler, and
                        // the refresh request then asks for a new license at once.
                        Config.HwSerialNo = request.Arguments["txtHwSerialNo"];
                        Config.RequestLicenseRefresh();
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }

                }
                //display serial number configuration
                body.Append(Http.HttpTool.Page_Config_Serial(Config, error));
            }
            else if (request.Uri.Equals("/ams/licenseagent/config/iws", StringComparison.OrdinalIgnoreCase))
            {
                string error = "";
                if ((request.Method == HttpMethod.POST))
                {
                    if (request.Arguments.ContainsKey("btnApply"))
                    {
                        try
                        {
                            Config.IwsServerAddress = request.Arguments["txtIWSServerAddress"];
                            Config.IwsServerPort = int.Parse(request.Arguments["txtIWSServerPort"]);
                            Config.RequestLicenseRefresh();
                        }
                        catch (Exception e)
                        {
                            error = e.Message;
                        }
                    }
                    if (request.Arguments.ContainsKey("btnRestoreDefaults"))
                    {
                        try
                        {
                            // Resets the server address and port to the built-in constants and
                            // asks for a new license from that server.
                            Config.IwsServerAddress = NetworkConstants.DNSADDRESS_IWS_LICENSE_SERVER;
                            Config.IwsServerPort = NetworkConstants.NETPORT_IWS_LICENSE_SERVER_WCF;
                            Config.RequestLicenseRefresh();
                        }
                        catch (Exception e)
                        {
                            error = e.Message;
                        }
                    }
                }
                //display IWS server configuration
                body.Append(Http.HttpTool.Page_Config_IWS(Config, error));
            }
            else if (request.Uri.Equals("/ams/licenseagent/config/ports", StringComparison.OrdinalIgnoreCase))
            {
                string error = "";
                if ((request.Method == HttpMethod.POST) && request.Arguments.ContainsKey("btnApply"))
                {
                    try
                    {
                        // The new ports are only stored; the WCF host and HTTP server keep their
                        // current ports until the next Start. If WcfPort parses but HttpPort does
                        // not, only WcfPort is changed.
                        Config.WcfPort = int.Parse(request.Arguments["txtWcfPort"]);
                        Config.HttpPort = int.Parse(request.Arguments["txtHttpPort"]);
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }

                }
                //display port configuration
                body.Append(Http.HttpTool.Page_Config_Ports(Config, error));
            }
            else if (request.Uri.Equals("/ams/licenseagent/power", StringComparison.OrdinalIgnoreCase))
            {
                string error = "";
                if ((request.Method == HttpMethod.POST))
                {
                    if (request.Arguments.ContainsKey("btnApply"))
                    {
                        try
                        {
                            // Builds a whole new schedule from the form; an unchecked checkbox is
                            // not sent with the form, so a missing cbxReboot or cbxDelayIfBusy
                            // means false. Assigning it to the configuration restarts the reboot
                            // monitor through the change handler.
                            RebootSchedule reboot = new RebootSchedule();
                            reboot.Enabled = request.Arguments.ContainsKey("cbxReboot");
                            if(request.Arguments.ContainsKey("lstDayOfWeek"))
                            {
                                string dow = request.Arguments["lstDayOfWeek"];
                                // EveryDay sets Daily; a day name sets DayOfWeek. A value that is
                                // neither leaves both fields as the new RebootSchedule sets them.
                                reboot.Daily = dow.Equals("EveryDay",StringComparison.OrdinalIgnoreCase);
                                if(dow.Equals("Sunday",StringComparison.OrdinalIgnoreCase)) reboot.DayOfWeek = DayOfWeek.Sunday;
                                if(dow.Equals("Monday",StringComparison.OrdinalIgnoreCase)) reboot.DayOfWeek = DayOfWeek.Monday;
                                if(dow.Equals("Tuesday",StringComparison.OrdinalIgnoreCase)) reboot.DayOfWeek = DayOfWeek.Tuesday;
                                if(dow.Equals("Wednesday",StringComparison.OrdinalIgnoreCase)) reboot.DayOfWeek = DayOfWeek.Wednesday;
                                if(dow.Equals("Thursday",StringComparison.OrdinalIgnoreCase)) reboot.DayOfWeek = DayOfWeek.Thursday;
                                if(dow.Equals("Friday",StringComparison.OrdinalIgnoreCase)) reboot.DayOfWeek = DayOfWeek.Friday;
                                if(dow.Equals("Saturday",StringComparison.OrdinalIgnoreCase)) reboot.DayOfWeek = DayOfWeek.Saturday;
                            }
                            if (request.Arguments.ContainsKey("lstHour"))
                                reboot.Hour = int.Parse(request.Arguments["lstHour"]);
                            if (request.Arguments.ContainsKey("lstMinute"))
                                reboot.Minute = int.Parse(request.Arguments["lstMinute"]);
                            if (request.Arguments.ContainsKey("lstDelta"))
                                reboot.MinuteDelta = int.Parse(request.Arguments["lstDelta"]);
                            reboot.DelayIfBusy = request.Arguments.ContainsKey("cbxDelayIfBusy");

                            Config.RebootSchedule = reboot;
                        }
                        catch (Exception e)
                        {
                            error = e.Message;
                        }
                    }
                    // Only the first of these buttons found in the form is acted on. The reboot
                    // and shutdown calls wait two seconds on this request thread before the system
                    // call.
                    if (request.Arguments.ContainsKey("btnReboot"))
                    {
                        try
                        {
                            Reboot(false);
                        }
                        catch (Exception e)
                        {
                            error = "Failed to reboot (" + e.Message+")";
                        }
                    }
                    else if (request.Arguments.ContainsKey("btnRebootAll"))
                    {
                        try
                        {
                            Reboot(true);
                        }
                        catch (Exception e)
                        {
                            error = "Failed to reboot system (" + e.Message + ")";
                        }
                    }
                    else if (request.Arguments.ContainsKey("btnShutdown"))
                    {
                        try
                        {
                            Shutdown(false);
                        }
                        catch (Exception e)
                        {
                            error = "Failed to shutdown (" + e.Message + ")";
                        }
                    }
                    else if (request.Arguments.ContainsKey("btnShutdownAll"))
                    {
                        try
                        {
                            Shutdown(true);
                        }
                        catch (Exception e)
                        {
                            error = "Failed to shutdown system (" + e.Message + ")";
                        }
                    }
                    else if (request.Arguments.ContainsKey("btnClearPeers"))
                    {
                        PeerManager.Clear();
                    }
                        // Peer buttons are checked on every POST, whichever action button came
                        // with them. Their names carry the peer key after the prefix, and a null
                        // result from Find makes Peer_* throw; the first failure stops the rest
                        // and is shown as the error.
                        try
                    {
                        List<string> powerOn = request.GetArgumentsStartingWith("btnPowerOn_");
                        if (powerOn != null && powerOn.Count > 0)
                        {
                            foreach(string peerHW in powerOn)
                            {
                                // btnPowerOn_ has 11 characters, so the substring from 11 is the
                                // key; for example btnPowerOn_X1 gives X1. The power-off and
                                // reboot loops below skip 12 and 10 characters for their own
                                // prefixes.
                                Peer_PowerOn(PeerManager.Find(peerHW.SafeSubstring(11, "")));
                            }
                        }

                        powerOn = request.GetArgumentsStartingWith("btnPowerOff_");
                        if (powerOn != null && powerOn.Count > 0)
                        {
                            foreach (string peerHW in powerOn)
                            {
                                Peer_PowerOff(PeerManager.Find(peerHW.SafeSubstring(12, "")));
                            }
                        }

                        powerOn = request.GetArgumentsStartingWith("btnReboot_");
                        if (powerOn != null && powerOn.Count > 0)
                        {
                            foreach (string peerHW in powerOn)
                            {
                                Peer_Reboot(PeerManager.Find(peerHW.SafeSubstring(10, "")));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                }
                //display power configuration
                body.Append(Http.HttpTool.Page_Power(Config,PeerManager,error));
            }
            //API section
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH + "/version", StringComparison.OrdinalIgnoreCase) ||
                request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/version", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Answers on both the base path and the API path.
                    AssemblyTool assembly = new AssemblyTool();
                    body.Append(assembly.Version);
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/help", StringComparison.OrdinalIgnoreCase))
            {
                body.Append(Http.HttpTool.Page_API_Help());
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/license", StringComparison.OrdinalIgnoreCase))
            {
                //when the license is requested - license condition of Good should be returned.
                //by any other condition the requesting application will potentially lockdown.
                try
                {
                    // A missing license is reported through the same Error: text as a license in a
                    // bad state.
                    if(License == null) throw new Exception("License does not exist.");
                                
                     // Only the Valid condition returns OK; every other condition returns Error:
                     // followed by the condition as readable text.
                     if(License.Condition == LicenseCondition.Valid)
                         body.Append("OK");
                     else 
                        body.Append("Error: " + License.Condition.ToPrettyString());
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/serial", StringComparison.OrdinalIgnoreCase))
            {
                if (String.IsNullOrEmpty(Config.HwSerialNo))
                {
                    body.Append("Error: Hardware serial number not defined.");
                }
                else
                {
                    body.Append(Config.HwSerialNo);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/nicename", StringComparison.OrdinalIgnoreCase))
            {
                if (String.IsNullOrEmpty(Config.NiceName))
                {
                    body.Append("Error: Nice (Friendly) Name not defined.");
                }
                else
                {
                    body.Append(Config.NiceName);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/macaddresses", StringComparison.OrdinalIgnoreCase))
            {
                // Every address is followed by a comma, including the last, and a machine with no
                // adapters returns an empty body.
                foreach (PhysicalAddress pa in License.ListLocalMacAddresses())
                {
                    body.Append(pa.ToString());
                    body.Append(",");
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/datetime", StringComparison.OrdinalIgnoreCase))
            {
                string format = SNEBS.SNEBSURI.SYSTEM_TIME_FORMAT;
                // The caller may choose the output format; a format string that .NET cannot use
                // throws, and the error is returned as text.
                if (request.Arguments.ContainsKey("format")) format = request.Arguments["format"];
                try
                {
                    body.Append(DateTime.Now.ToString(format));
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if ((request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/datetime/set", StringComparison.OrdinalIgnoreCase)) ||
                   (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/datetime/set/all", StringComparison.OrdinalIgnoreCase)))
            {
                string format = SNEBS.SNEBSURI.SYSTEM_TIME_FORMAT;
                if (request.Arguments.ContainsKey("format")) format = request.Arguments["format"];
                try
                {
                    if (!request.Arguments.ContainsKey("value")) throw new ArgumentException("Date/Time must be specified as \"value\" parameter. Format = " + SNEBS.SNEBSURI.SYSTEM_TIME_FORMAT);
                    // The value is parsed with the chosen format and the invariant culture; the
                    // /all variant also sends the new time to every peer.
                    DateTime dateTime = DateTime.ParseExact(request.Arguments["value"], format, CultureInfo.InvariantCulture);
                    SetDateTime(dateTime , request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/datetime/set/all", StringComparison.OrdinalIgnoreCase));
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/reboot", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // The OK is added only after Reboot returns, which includes the two-second
                    // wait.
                    Reboot(false);
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/reboot/all", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Reboot(true);
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/shutdown", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Shutdown(false);
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/shutdown/all", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Shutdown(true);
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.StartsWith(Http.HttpTool.BASEPATH_API + "/peer/list",StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if(request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/peer/list/player",StringComparison.OrdinalIgnoreCase))
                    {
                        // Lists network peers that carry the video renderer service ID, one
                        // serialNo=name line each, ending with CRLF; peers with no software serial
                        // are skipped.
                        foreach(SNEBS.DNS.SNEBSPeer candidate in SnebsClient.FindPeers(SNEBS.SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER))
                        {
                            if(candidate == null) continue;
                            if(String.IsNullOrEmpty(candidate.SwSerialNo)) continue;
                            body.Append(candidate.SwSerialNo);
                            body.Append("=");
                            body.Append(candidate.NiceName);
                            body.Append("\r\n");
                        }
                    }
                    else
                    {
                        PeerManager manager = PeerManager;
                        // An empty peer store throws at once; if every peer was skipped, the
                        // body-length check below reports the same result.
                        if(manager.Peers.Count == 0) throw new Exception("No peers found");
                        foreach(Peer candidate in manager.Peers)
                        {
                            if(candidate == null) continue;
                            if(String.IsNullOrEmpty(candidate.SwSerialNo)) continue;
                            body.Append(candidate.SwSerialNo);
                            body.Append("=");
                            body.Append(candidate.NiceName);
                            body.Append("\r\n");
                        }
                    }
                    // body holds only this branch's output here, so a zero length means no line
                    // was written.
                    if (body.Length == 0) body.Append("Error: No peers found.");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/peer/poweron", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if(!request.Arguments.ContainsKey("peer")) throw new Exception("Parameter \"peer\" must be specified (HW serial #)");
                    // Peers are looked up by hardware serial here, while the power page looks them
                    // up with Find and the key taken from the button name.
                    Peer_PowerOn(PeerManager.FindByHwSN(request.Arguments["peer"]));
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/peer/poweroff", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if(!request.Arguments.ContainsKey("peer")) throw new Exception("Parameter \"peer\" must be specified (HW serial #)");
                    Peer_PowerOff(PeerManager.FindByHwSN(request.Arguments["peer"]));
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else if (request.Uri.Equals(Http.HttpTool.BASEPATH_API + "/peer/reboot", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if(!request.Arguments.ContainsKey("peer")) throw new Exception("Parameter \"peer\" must be specified (HW serial #)");
                    Peer_Reboot(PeerManager.FindByHwSN(request.Arguments["peer"]));
                    body.Append("OK");
                }
                catch (Exception e)
                {
                    body.Append("Error: " + e.Message);
                }
            }
            else
            {
                //display default
                body.Append(Http.HttpTool.Page_Default());
            }

            // The response takes ownership of the body stream made from the string, so it is
            // released with the response.
            response.OwnsStream = true;
            response.ReadBodyFromString(body.ToString());
        }

        /// <summary>
        /// Sets this machine's clock first. With systemWide, the clock is then read back and sent
        /// in the shared time format, so peers receive the time as it now stands on this machine.
        /// </summary>
        public void SetDateTime(DateTime dateTime, bool systemWide)
        {
            SimpleClock.SetLocalDateTime(dateTime);
            if (systemWide)
            {
                SnebsClient.SendEventMsg(SNEBS.SNEBSURI.SYSTEM_TIME_SET, DateTime.Now.ToString(SNEBS.SNEBSURI.SYSTEM_TIME_FORMAT));
            }
        }
        /// <summary>
        /// Sends the network-wide shutdown first when asked, then waits two seconds so the message
        /// has time to leave before this machine goes down. The wait also applies to a local-only
        /// shutdown and blocks the calling thread.
        /// </summary>
        public void Shutdown(bool systemWide)
        {
            if (systemWide)
            {
                SnebsClient.SendEventMsg(SNEBS.SNEBSURI.SYSTEM_SHUTDOWN_NOW);
            }
            Thread.Sleep(2000);
            Rebootski.Shutdown(Rebootski.ShutdownReason.None);
        }
        /// <summary>
        /// Works like Shutdown: optional network-wide message, a two-second wait on the calling
        /// thread, then a reboot of this machine.
        /// </summary>
        public void Reboot(bool systemWide)
        {
            if (systemWide)
            {
                SnebsClient.SendEventMsg(SNEBS.SNEBSURI.SYSTEM_REBOOT_NOW);
            }
            Thread.Sleep(2000);
            Rebootski.Reboot(Rebootski.ShutdownReason.None);
        }
        /// <summary>
        /// Lookups return null for unknown peers, so the null check turns a missing peer into an
        /// ArgumentNullException that the HTTP branches show as an error.
        /// </summary>
        public void Peer_PowerOn(Peer peer)
        {
            if(peer == null) throw new ArgumentNullException("peer");
            peer.PowerOn();
        }
        public void Peer_PowerOff(Peer peer)
        {
            if (peer == null) throw new ArgumentNullException("peer");
            // Unlike PowerOn, power-off and reboot are given the network client, which they use to
            // reach the peer.
            peer.PowerOff(SnebsClient);
        }
        public void Peer_Reboot(Peer peer)
        {
            if (peer == null) throw new ArgumentNullException("peer");
            peer.Reboot(SnebsClient);
        }
        #endregion
    }
}
