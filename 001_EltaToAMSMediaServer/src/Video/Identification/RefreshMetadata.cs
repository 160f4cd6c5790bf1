/*
 * Re-identifies one video medium against the video metadata service and stores the result locally.
 * StartMedium packs its arguments into a Parameters object and runs Perform on a background
 * thread, so the caller returns at once and learns of the outcome only through the log. Perform
 * signs in with a token-derived hash and asks the identify service for a bundle of medium,
 * programs and series. It then downloads any art those records name that the cover art cache
 * lacks, and hands the bundle to the video database. Once the try block is entered, errors are
 * logged rather than thrown, and both service clients are closed or aborted when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;

using Alvotor.Logging;

using EltaTo.IWS.ClientTools;
using EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc;

using EltaTo.IWS.Common.Database.Data;

using EltaTo.AMS.MediaServer.Storage;
using CoverArtCache = EltaTo.AMS.MediaServer.Storage.CoverArtCache;
using EltaTo.AMS.MediaServer.Video.Database;

using EltaTo.IWS.VideoMetadata.Database.Data;
using EltaTo.IWS.VideoMetadata.Database.Data.Base;
using EltaTo.Media.Video;
using EltaTo.Media.Generic;

namespace EltaTo.AMS.MediaServer.Video.Identification
{
    public class RefreshMetadata
    {
        #region Parameters
        /// <summary>
        /// Carries every input of one refresh run to the worker thread as a single object, because
        /// Thread.Start passes only one argument. The setters are private, so the values cannot be
        /// reassigned once the constructor has run.
        /// </summary>
        public class Parameters
        {
            private IWSServerAddress _serverAddress;
            private Guid _guid;
            private Int64 _vdbID;
            private List<DiscIdentifier> _ids;
            /// <summary>
            /// The constructor assigns every property, so this default and the ones below are
            /// always replaced; a null passed in stays null.
            /// </summary>
            private string _suggestedTitle = "";
            private MediumKind _kind;
            private string _regionIds = "";
            private string _amazonSource = "US";
            private CoverArtCache _artCache;
            private VDatabase _vdbase;

            public IWSServerAddress ServerAddress
            {
                get
                {
                    return _serverAddress;
                }
                private set
                {
                    _serverAddress = value;
                }
            }
            public Guid Guid
            {
                get
                {
                    return _guid;
                }
                private set
                {
                    _guid = value;
                }
            }
            public Int64 VDBID
            {
                get
                {
                    return _vdbID;
                }
                private set
                {
                    _vdbID = value;
                }
            }
            public List<DiscIdentifier> Ids
            {
                get
                {
                    return _ids;
                }
                private set
                {
                    _ids = value;
                }
            }
            public string SuggestedTitle
            {
                get
                {
                    return _suggestedTitle;
                }
                private set
                {
                    _suggestedTitle = value;
                }
            }
            public MediumKind Kind
            {
                get
                {
                    return _kind;
                }
                private set
                {
                    _kind = value;
                }
            }
            public string RegionIds
            {
                get
                {
                    return _regionIds;
                }
                private set
                {
                    _regionIds = value;
                }
            }
            public string AmazonSource
            {
                get
                {
                    return _amazonSource;
                }
                private set
                {
                    _amazonSource = value;
                }
            }
            public CoverArtCache ArtCache
            {
                get
                {
                    return _artCache;
                }
                private set
                {
                    _artCache = value;
                }
            }
            public VDatabase VDbase
            {
                get
                {
                    return _vdbase;
                }
                private set
                {
                    _vdbase = value;
                }
            }
            public Parameters(
                IWSServerAddress serverAddress,
                Guid guid,
                Int64 vdbID,
                List<DiscIdentifier> ids,
                string suggestedTitle,
                MediumKind kind,
                string regionIds,
                string amazonSource,
                CoverArtCache artCache,
                VDatabase vdbase)
            {
                this.ServerAddress = serverAddress;
                this.Guid = guid;
                this.VDBID = vdbID;
                this.Ids = ids;
                this.SuggestedTitle = suggestedTitle;
                this.Kind = kind;
                this.RegionIds = regionIds;
                this.AmazonSource = amazonSource;
                this.ArtCache = artCache;
                this.VDbase = vdbase;
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Source tag attached to each message written through Log.
        /// </summary>
        private LogMessageSource _logSource = new LogMessageSource("AMS/Akemi", "Refresh/Video");
        public LogMessageSource LogSource
        {
            get
            {
                return _logSource;
            }
            set
            {
                _logSource = value;
            }
        }
        /// <summary>
        /// Log drops messages whose level sorts below this value; the default lets Error and
        /// anything ranked above it through.
        /// </summary>
        public LogLevel _logFilter = LogLevel.Error;
        public LogLevel LogFilter
        {
            get
            {
                return _logFilter;
            }
            set
            {
                _logFilter = value;
            }
        }
        /// <summary>
        /// Writes through the shared Logger instance only when level is not below LogFilter, using
        /// the numeric order of LogLevel.
        /// </summary>
        protected void Log(
            string message,
            LogLevel level = LogLevel.Custom)
        {
            if (level < _logFilter)
            {
                return;
            }
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        /// <summary>
        /// Passed as the last argument of Reidentify_Medium on every request.
        /// </summary>
        private const bool MovieGetsItsOwnSeries = true;

        public RefreshMetadata()
        {
        }

        /// <summary>
        /// Checks the server address, then starts Perform on a new thread and returns without
        /// waiting. The thread is a background thread, so it does not keep the process alive at
        /// shutdown, and it runs at below-normal priority. The Amazon source is fixed to "US" here.
        /// Each call starts its own thread, so two calls for the same medium run side by side.
        /// </summary>
        public void StartMedium(
            IWSServerAddress serverAddress,
            Guid mediumGuid,
            Int64 vdbID,
            List<DiscIdentifier> ids,
            string suggestedTitle,
            MediumKind mediumKind,
            string regionIds,
            CoverArtCache artCache,
            VDatabase vdbase)
        {
            if (serverAddress == null)
            {
                throw new ArgumentNullException("serverAddress");
            }

            Thread thread = new Thread(Perform);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.BelowNormal;
            thread.Start(new Parameters(
                serverAddress: serverAddress,
                guid: mediumGuid,
                vdbID: vdbID,
                ids: ids,
                suggestedTitle: suggestedTitle,
                kind: mediumKind,
                regionIds: regionIds,
                amazonSource: "US",
                artCache: artCache,
                vdbase: vdbase));
        }

        public void Test()
        {
            IWSServerAddress iwsServerAddress = new IWSServerAddress("127.0.0.1", NetworkConstants.NETPORT_IWS_VIDEOMETADATA_SERVER_WCF, "demo-user", "PASSWORD_PLACEHOLDER");
            List<DiscIdentifier> ids = new List<DiscIdentifier>();
        }

        /// <summary>
        /// Thread entry point; it takes an object to fit the ParameterizedThreadStart signature
        /// used by StartMedium. The argument check and client creation sit outside the try block,
        /// so an exception there is not logged by this method.
        /// </summary>
        public void Perform(object startParameters)
        {
            Parameters _parameters = startParameters as Parameters;
            if (_parameters == null)
            {
                throw new ArgumentNullException("startParameters");
            }

            VMediumBundle bundle = null;

            var signInClient = new SignInContractClient(
                    IWSServerAddress.Binding(),
                    _parameters.ServerAddress.SvcEP_VideoMetadata_SignIn());
            var identifyClient = new IdentifyContractClient(
                IWSServerAddress.Binding(),
                _parameters.ServerAddress.SvcEP_VideoMetadata_Identify());

            // If we don't have an existing ID...
            if (_parameters.VDBID <= 0)
            {
                // ... and we don't have IDs either...
                if (_parameters.Ids == null || _parameters.Ids.Count <= 0)
                {
                    // ... then we cannot do anything.
                    Log("Video (" + _parameters.Guid.ToString() + ") cannot be updated without IDs.", LogLevel.Error);
                    return;
                }
            }


            try
            {
                // The service issues a token first. SignIn receives the user name, that token and
                // a hash built from user name, password and token. The same token then authorizes
                // the identify call and SignOut.
                string authToken = signInClient.GetAuthorizationToken();
                string authHash = UserRecord.AuthenticationHash(
                    _parameters.ServerAddress.UserName, _parameters.ServerAddress.Password, authToken);

                EmployeeRecord employeeRecord = null;
                CustomerRecord customerRecord = null;
                // If sign-in fails, bundle stays null, and the check after this block logs and
                // returns.
                if (signInClient.SignIn(
                    out employeeRecord,
                    out customerRecord,
                    _parameters.ServerAddress.UserName, authToken, authHash))
                {
                    List<BaseIDRecord> ids = new List<BaseIDRecord>();
                    // With a positive VDBID, Ids can still be null and pass the check above, so
                    // a null list is treated as empty here.
                    foreach (DiscIdentifier identifier in _parameters.Ids ?? Enumerable.Empty<DiscIdentifier>())
                    {
                        ids.Add(new BaseIDRecord() { Identifier = identifier.Identifier, Kind = identifier.Kind });
                    }

                    // All five strategies are sent as one array in this order.
                    List<IdentifyStrategy> strategies = new List<IdentifyStrategy>();
                    strategies.Add(IdentifyStrategy.BestGuess);
                    strategies.Add(IdentifyStrategy.OptimalPlacement);
                    strategies.Add(IdentifyStrategy.Random);
                    strategies.Add(IdentifyStrategy.Title);
                    strategies.Add(IdentifyStrategy.TheBoss);

                    // Both the existing VDBID and the disc IDs go to the server. When VDBID is
                    // zero or less, the disc IDs are the only lookup key; the check near the top
                    // guarantees there is at least one.
                    bundle =
                        identifyClient.Reidentify_Medium(
                            authToken,
                            strategies.ToArray(),
                            _parameters.VDBID,
                            ids.ToArray<BaseIDRecord>(),
                            _parameters.SuggestedTitle,
                            _parameters.Kind,
                            _parameters.RegionIds,
                            _parameters.SuggestedTitle,
                            _parameters.AmazonSource,
                            null,
                            MovieGetsItsOwnSeries);
                    
                    signInClient.SignOut(authToken);
                }
                
                // A bundle with no programs counts as a failure just like no bundle, so the
                // database is never updated with an empty result.
                if (bundle == null || bundle.Programs == null || 0 >= bundle.Programs.Count)
                {
                    Log("Unable to get a response.", LogLevel.Error);
                    return;
                }

                // Called on the bundle before its art and contents are read below.
                bundle.GenerateAggregate();

                // Save art
                Dictionary<string, string> artMD5s = new Dictionary<string, string>();

                if (bundle != null)
                {
                    // The dictionary is still empty here, so the medium's MD5 can be added without
                    // a ContainsKey check.
                    if (!string.IsNullOrEmpty(bundle.Medium.ArtMD5))
                    {
                        artMD5s.Add(bundle.Medium.ArtMD5, bundle.Medium.ArtMD5);
                    }
                    foreach (VProgram program in bundle.Programs)
                    {
                        string artMD5 = program.ArtMD5;
                        if (!string.IsNullOrEmpty(artMD5))
                        {
                            if (!artMD5s.ContainsKey(artMD5))
                            {
                                artMD5s.Add(artMD5, artMD5);
                            }
                        }
                    }
                    foreach (VSeries series in bundle.Series)
                    {
                        string artMD5 = series.ArtMD5;
                        if (!string.IsNullOrEmpty(artMD5))
                        {
                            if (!artMD5s.ContainsKey(artMD5))
                            {
                                artMD5s.Add(artMD5, artMD5);
                            }
                        }
                    }
                }

                foreach (string artMD5 in artMD5s.Keys)
                {
                    // Only art absent from the video cache is fetched, so repeated refreshes of
                    // the same medium do not download it again.
                    if (!_parameters.ArtCache.IsArtInVideoCache(artMD5))
                    {
                        using (WebClient web = new WebClient())
                        {
                            // A failed download is swallowed. The remaining images and the
                            // database update still proceed, and that image simply stays uncached.
                            try
                            {
                                _parameters.ArtCache.AddArtToVideoCache(ArtUrl(_parameters.ServerAddress, artMD5), artMD5);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                //update DB
                _parameters.VDbase.UpdateMediumFromBundle(_parameters.Guid, bundle, _parameters.ArtCache);

            }
            catch (Exception ex)
            {
                // Any exception from the service calls, the art handling or the database update
                // ends here; only its message is logged, at Fatal level.
                Log("Unexpected error: " + ex.Message, LogLevel.Fatal);
            }
            finally
            {
                // A WCF client in the Faulted state throws if it is closed, so it is aborted
                // instead, while a healthy client is closed normally. Each client is handled
                // separately, so a fault in one does not leave the other open.
                if (signInClient.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    signInClient.Abort();
                }
                else
                {
                    signInClient.Close();
                }
                if (identifyClient.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    identifyClient.Abort();
                }
                else
                {
                    identifyClient.Close();
                }
            }
        }

        private string ArtUrl(IWSServerAddress serverAddress, string md5)
        {
            if (serverAddress == null)
            {
                throw new ArgumentNullException("serverAddress");
            }
            if (string.IsNullOrEmpty(md5))
            {
                throw new ArgumentNullException("md5");
            }


            StringBuilder sb = new StringBuilder();
            sb.Append("http://");
            sb.Append(serverAddress.IPAddress);
            sb.Append(":");
            sb.Append(serverAddress.Port + 1);
            sb.Append("/iws/metadata/video/art");
            sb.Append("?md5=");
            sb.Append(md5);
            return sb.ToString();
        }
    }
}
