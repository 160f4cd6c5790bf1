/*
 * Runs video metadata identification requests against a remote identify service on a background
 * worker, one request at a time, and reports the matched medium bundles and their cover art
 * through the OnComplete event. Each public request method packs its arguments into a
 * RequestParameters tagged with an Operation and starts the worker. The DoWork handler switches on
 * that tag, calls the matching proxy method, and wraps any returned bundles in a Result, which
 * then downloads cover art over HTTP for each art hash the bundles carry. The completion handler
 * unwraps the Result, optionally keeps only valid bundles, and raises OnComplete with the cancel
 * flag and any error. The proxy is shared state: it is rebuilt when a request starts if it is no
 * longer fresh, closed or aborted when the request ends, and aborted by Cancel to break off a call
 * in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using System.ComponentModel;
using System.ServiceModel;

using EltaTo.Media.Video;
using EltaTo.IWS.VideoMetadata.Database.Data.Base;
using EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc;

using EltaTo.Media.Generic;
using Alvotor.Utilities.MediaIDServices.DVD.Microsoft;

namespace EltaTo.IWS.ClientTools.Agent
{
    /// <summary>
    /// Requests are serialized: each public request method throws while the worker is busy, so a
    /// caller must wait for OnComplete before issuing the next one. RemoveInvalid is read only when
    /// a request completes.
    /// </summary>
    public class IdentifyAgent 
    {
        /// <summary>
        /// Handlers receive null lists when the service returned nothing, the request was cancelled
        /// or it failed. The cancelled and error arguments mirror the worker's completion
        /// arguments.
        /// </summary>
        public delegate void CompleteDelegate(object sender, List<VMediumBundle> mediums, Dictionary<string, Stream> coverArts, bool cancelled, Exception error);

        //===============================================================================
        class Result
        {
            /// <summary>
            /// Result holds one successful call's bundles together with the server address used to
            /// build art download URLs. A null address makes FetchArt return null, so no art is
            /// collected.
            /// </summary>
            public IWSServerAddress ServerAddress
            {
                get { return _serverAddress; }
                private set { _serverAddress = value; }
            }
            IWSServerAddress _serverAddress = null;


            public List<VMediumBundle> Mediums
            {
                get { return _mediums; }
                private set { _mediums = value; }
            }
            List<VMediumBundle> _mediums = null;

            /// <summary>
            /// Builds a new list on each read, keeping in their original order only the bundles
            /// whose IsValid returns true. It needs _mediums to be non-null, which holds for every
            /// Result built in DoWork.
            /// </summary>
            public List<VMediumBundle> ValidMediums
            {
                get
                {
                    List<VMediumBundle> valid = new List<VMediumBundle>();
                    foreach (var v in _mediums) if (v.IsValid()) valid.Add(v);
                    return valid;
                }
            }


            public Dictionary<string, Stream> CoverArts { get { return _coverArts; } }
            /// <summary>
            /// Keys are lowercased art hashes. Values are in-memory streams positioned at their
            /// start, handed on to the OnComplete handlers; nothing in this class disposes them.
            /// </summary>
            Dictionary<string, Stream> _coverArts = new Dictionary<string, Stream>();

            public Result(IWSServerAddress serverAddress, List<VMediumBundle> mediums)
            {
                ServerAddress = serverAddress;
                Mediums = mediums;
            }

            /// <summary>
            /// Deduplicates without regard to case: "AB12" and "ab12" share the key "ab12", so only
            /// the first is downloaded, although the download uses the hash as given. A failed
            /// download adds no entry, so a later AddArt of the same hash tries again.
            /// </summary>
            public void AddArt(string md5)
            {
                if (String.IsNullOrEmpty(md5)) return;
                var key_md5 = md5.ToLower();
                if (CoverArts.ContainsKey(key_md5)) return;

                var artStream = FetchArt(md5);
                if (artStream == null) return;

                CoverArts.Add(key_md5, artStream);
            }

            /// <summary>
            /// Downloads synchronously on the calling thread, which is the worker thread during
            /// DoWork. The URL uses the server's IP address and the port one above the service
            /// port; a service port of 8000 gives a request to port 8001. Any exception from the
            /// download, such as an unreachable host or an HTTP error status, is swallowed and
            /// reported as null.
            /// </summary>
            MemoryStream FetchArt(string artMD5)
            {
                if (ServerAddress == null) return null;

                try
                {
                    using (WebClient c = new WebClient())
                    {
                        StringBuilder url = new StringBuilder();
                        url.Append("http://");
                        url.Append(_serverAddress.IPAddress);
                        url.Append(":");
                        url.Append(_serverAddress.Port + 1);
                        url.Append("/iws/metadata/video/art");
                        url.Append("?md5=");
                        url.Append(artMD5);

                        return new MemoryStream(c.DownloadData(url.ToString()));
                    }                    
                }
                catch
                {
                    return null;
                }
            }
        }

        //===============================================================================
        private enum Operation
        {
            /// <summary>
            /// Each tag selects one branch in _worker_DoWork and one proxy method.
            /// Fabricate_L2_Disc_Advanced is the tag set by Fabricate_L1_Disc_Advanced, and its
            /// branch calls the proxy's Fabricate_L1_Disc_Advanced.
            /// </summary>
            Identify_L2_Disc,
            Identify_L1_Disc,
            Fabricate_L1_Disc_Basic,
            Fabricate_L2_Disc_Advanced,
            Fabricate_Disc_Accept,

            /// <summary>
            /// These tags carry a list of titles to match instead of external ID records and are
            /// built with the MatchEveryTitle constructor.
            /// </summary>
            Identify_L2_ISO,
            Identify_L2_File,
            Identify_L1_ISOFile,

            Reidentify_Medium,
        }

        //===============================================================================
        class RequestParameters
        {
            /// <summary>
            /// RequestParameters carries one request's arguments as the worker argument and cannot
            /// be changed after construction. Fields a constructor does not set keep the defaults
            /// given here, so each DoWork branch may only rely on the fields that its operation's
            /// constructor fills.
            /// </summary>
            Operation _operation;
            public Operation Operation
            {
                get { return _operation; }
                private set { _operation = value; }
            }

            string _token = "";
            public string Token
            {
                get { return _token; }
                private set { _token = value; }
            }

            List<IdentifyStrategy> _strategy = null;
            public List<IdentifyStrategy> Strategy
            {
                get { return _strategy; }
                private set { _strategy = value; }
            }

            /// <summary>
            /// Sent as the result limit. A constructor replaces it only when passed a limit of 0 or
            /// more: -1 keeps 10, and 3 gives 3. The public request methods pass no limit, so every
            /// call that sends Limit sends 10.
            /// </summary>
            int _limit = 10;
            public int Limit
            {
                get { return _limit; }
                private set { _limit = value; }
            }

            long _vdbID = 0;
            public long VDBID
            {
                get { return _vdbID; }
                private set { _vdbID = value; }
            }

            /// <summary>
            /// Stays null unless a constructor sets it. Every branch that calls IDs.ToArray() needs
            /// a non-null list; a null one throws inside DoWork and reaches OnComplete as the
            /// error.
            /// </summary>
            List<BaseIDRecord> _ids = null;
            public List<BaseIDRecord> IDs
            {
                get { return _ids; }
                private set { _ids = value; }
            }

            string _volumeLabel = null;
            public string VolumeLabel
            {
                get { return _volumeLabel; }
                private set { _volumeLabel = value; }
            }

            MediumKind _kind = MediumKind.Unknown;
            public MediumKind Kind
            {
                get { return _kind; }
                private set { _kind = value; }
            }
    
            string _regionIds = null;
            public string RegionIds
            {
                get { return _regionIds; }
                private set { _regionIds = value; }
            }

            string _suggestedTitle = null;
            public string SuggestedTitle
            {
                get { return _suggestedTitle; }
                private set { _suggestedTitle = value; }
            }

            string _amazonDataSource = "";
            public string AmazonDataSource
            {
                get { return _amazonDataSource; }
                private set { _amazonDataSource = value; }
            }

            MicrosoftDVDDisc _msDisc = null;
            public MicrosoftDVDDisc MSDisc
            {
                get { return _msDisc; }
                private set { _msDisc = value; }
            }

            List<string> _matchEveryTitle = null;
            public List<string> MatchEveryTitle
            {
                get { return _matchEveryTitle; }
                private set { _matchEveryTitle = value; }
            }

            VMediumBundle _acceptedBundle = null;
            public VMediumBundle AcceptedBundle
            {
                get { return _acceptedBundle; }
                private set { _acceptedBundle = value; }
            }

            private bool _movieGetsItsOwnSeries = true;
            public bool MovieGetsItsOwnSeries
            {
                get { return _movieGetsItsOwnSeries; }
                private set { _movieGetsItsOwnSeries = value; }
            }

            //---------------------------------
            public RequestParameters(Operation operation, string token,
                                        bool movieGetsItsOwnSeries,
                                        List<BaseIDRecord> ids, int limit = -1)
            {
                // Used by Identify_L2_Disc and Identify_L1_Disc, which need only the ID records
                // and the limit.
                this.Operation = operation;
                Token = token;
                MovieGetsItsOwnSeries = movieGetsItsOwnSeries;
                IDs = ids;
                if (limit > -1) Limit = limit;
            }

            public RequestParameters(Operation operation, string token,
                                        bool movieGetsItsOwnSeries,
                                        List<BaseIDRecord> ids,
                                        string volumeLabel, MediumKind kind, 
                                        string regionIds,
                                        string suggestedTitle, 
                                        string amazonDataSource, 
                                        MicrosoftDVDDisc msDisc)
            { 
                // Used by both disc fabrication requests. Limit keeps its default, and the
                // advanced branch sends a literal 10 anyway.
                this.Operation = operation;
                Token = token;
                MovieGetsItsOwnSeries = movieGetsItsOwnSeries;
                IDs = ids;
                VolumeLabel = volumeLabel;
                Kind = kind;
                RegionIds = regionIds;
                SuggestedTitle = suggestedTitle;
                AmazonDataSource = amazonDataSource;
                MSDisc = msDisc;
            }

            public RequestParameters(Operation operation, string token,
                                        bool movieGetsItsOwnSeries,
                                        List<string> matchEveryTitle, 
                                        MediumKind kind, int limit = -1)
            {
                // Used by the ISO and file title requests. IDs stays null, and those branches do
                // not read it.
                this.Operation = operation;
                Token = token;                
                MovieGetsItsOwnSeries = movieGetsItsOwnSeries;
                MatchEveryTitle = matchEveryTitle;
                Kind = kind;
                if (limit > -1) Limit = limit;
            }

            public RequestParameters(Operation operation, string token,
                                        bool movieGetsItsOwnSeries,
                                        long vdbID)
            {
                this.Operation = operation;
                Token = token;
                MovieGetsItsOwnSeries = movieGetsItsOwnSeries;
                VDBID = vdbID;
            }

            public RequestParameters(Operation operation, string token,
                                        bool movieGetsItsOwnSeries, 
                                        VMediumBundle acceptedBundle)
            {
                // Used by Fabricate_Disc_Accepted. Only the token, the series flag and the
                // accepted bundle are meaningful for that operation.
                this.Operation = operation;
                Token = token;
                MovieGetsItsOwnSeries = movieGetsItsOwnSeries;
                AcceptedBundle = acceptedBundle;
            }

            public RequestParameters(Operation operation, string token,
                                        bool movieGetsItsOwnSeries,
                                        List<IdentifyStrategy> strategy, 
                                        long vdbID, // we can provide either vdbID 
                                        List<BaseIDRecord> ids, // or one+ externalids
                                        string volumeLabel, 
                                        MediumKind kind,
                                        string regionIds, 
                                        string suggestedTitle, 
                                        string amazonDataSource, 
                                        MicrosoftDVDDisc msDisc)
            {
                // Used by Reidentify_Medium. DoWork calls ToArray on both Strategy and IDs, so
                // both lists must be non-null (they may be empty), even when the medium is chosen
                // by vdbID.
                this.Operation = operation;
                Token = token;
                MovieGetsItsOwnSeries = movieGetsItsOwnSeries;
                Strategy = strategy;
                VDBID = vdbID;
                IDs = ids;
                VolumeLabel = volumeLabel;
                Kind = kind;
                RegionIds = regionIds;
                SuggestedTitle = suggestedTitle;
                AmazonDataSource = amazonDataSource;
                MSDisc = msDisc;    
            }
        }

        //===============================================================================
        private IWSServerAddress _serverAddress = null;
        /// <summary>
        /// Set once in the constructor. It supplies both the proxy's endpoint and the address every
        /// Result uses for art downloads.
        /// </summary>
        public IWSServerAddress ServerAddress 
        { 
            get { return _serverAddress; }
            protected set 
            {
                _serverAddress = value; 
            }
        }

        private bool _removeInvalid = false;
        /// <summary>
        /// Read in _worker_RunWorkerCompleted, so the value in effect when a request finishes
        /// decides whether invalid bundles are dropped.
        /// </summary>
        public bool RemoveInvalid
        {
            get { return _removeInvalid; }
            set { _removeInvalid = value; }
        }

        private bool _movieGetsItsOwnSeries = true;
        /// <summary>
        /// Copied into each RequestParameters when a request starts, then sent with every proxy
        /// call.
        /// </summary>
        public bool MovieGetsItsOwnSeries
        {
            get { return _movieGetsItsOwnSeries; }
            private set { _movieGetsItsOwnSeries = value; }
        }

        /// <summary>
        /// A single worker per agent is what limits the agent to one request at a time.
        /// </summary>
        protected BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Replaced by DoWork on the worker thread and aborted by Cancel from the caller's thread.
        /// </summary>
        protected IdentifyContractClient _proxy = null;
        
        protected CompleteDelegate _onComplete = null;
        /// <summary>
        /// Subscription changes happen under _eventLocker. Removing null clears every handler at
        /// once: OnComplete -= null empties the list.
        /// </summary>
        public event CompleteDelegate OnComplete
        {
            add { lock (_eventLocker) { _onComplete += value; } }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null)
                        _onComplete = null;
                    else
                        _onComplete -= value;
                }
            }
        }
        protected object _eventLocker = new object();
        
        /// <summary>
        /// Copies the handler list under the lock but invokes it outside the lock, so a handler can
        /// subscribe, unsubscribe or start a new request without blocking on _eventLocker.
        /// Delegates are immutable, so changes made during the call do not affect this
        /// notification.
        /// </summary>
        protected virtual void NotifyOnComplete(List<VMediumBundle> mediums, Dictionary<string, Stream> coverArts, 
                                                bool cancelled, Exception error)
        {
            CompleteDelegate d;
            lock (_eventLocker)
            {
                d = _onComplete;
            }
            if (d != null)
                d(this, mediums, coverArts, cancelled, error);
        }

        //--------------------------
        public IdentifyAgent(IWSServerAddress serverAddress, bool movieGetsItsOwnSeries)
        {
            // The address is required up front because both the proxy endpoint and the art URLs
            // are derived from it.
            if (serverAddress == null) throw new ArgumentNullException("serverAddress");

            ServerAddress = serverAddress;
            MovieGetsItsOwnSeries = movieGetsItsOwnSeries;
            // The proxy is created here, is closed or aborted at the end of each request in
            // DoWork, and is created again there when the next request starts.
            _proxy = new IdentifyContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_VideoMetadata_Identify());

            // DoWork runs on a thread-pool thread. RunWorkerCompleted runs on the synchronization
            // context of the thread that started the worker when one exists, such as a UI thread.
            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);
            // Without this, CancelAsync in Cancel would throw InvalidOperationException.
            _worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// DoWork never polls CancellationPending. Cancellation takes effect because aborting the
        /// proxy makes an in-flight service call throw CommunicationObjectAbortedException, which
        /// DoWork turns into e.Cancel. If no call is in flight, the abort leaves the proxy closed,
        /// and the next DoWork sees a state other than Created and builds a fresh proxy.
        /// </summary>
        public void Cancel()
        {
            _worker.CancelAsync();
            _proxy.Abort();
        }

        //---------------------------
        public void Identify_L2_Disc(string token, List<BaseIDRecord> ids)
        {
            // This throws a plain Exception before RunWorkerAsync can throw its own. IsBusy is
            // cleared before RunWorkerCompleted is raised, so an OnComplete handler may start the
            // next request.
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Identify_L2_Disc, token, 
                                                            MovieGetsItsOwnSeries,
                                                            ids));
        }
        /// <summary>
        /// Same flow as Identify_L2_Disc, routed to the proxy's L1 disc identify call.
        /// </summary>
        public void Identify_L1_Disc(string token, List<BaseIDRecord> ids)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync(new RequestParameters(Operation.Identify_L1_Disc, token, 
                                                            MovieGetsItsOwnSeries,
                                                            ids));
        }

        /// <summary>
        /// Sends the disc description to the server, which returns at most one bundle. That bundle
        /// is reported as a one-element list.
        /// </summary>
        public void Fabricate_L1_Disc_Basic(string token, List<BaseIDRecord> ids, string volumeLabel, MediumKind kind, 
                                                string regionIds, string suggestedTitle, string amazonDataSource,
                                                MicrosoftDVDDisc msDisc)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Fabricate_L1_Disc_Basic, token, 
                                                            MovieGetsItsOwnSeries,
                                                            ids, volumeLabel, kind, regionIds, 
                                                            suggestedTitle, amazonDataSource, msDisc));
        }

        /// <summary>
        /// Tags the request Fabricate_L2_Disc_Advanced. The proxy may return several bundles,
        /// capped by the literal 10 in DoWork.
        /// </summary>
        public void Fabricate_L1_Disc_Advanced(string token, List<BaseIDRecord> ids, string volumeLabel, MediumKind kind, 
                                                string regionIds, string suggestedTitle, string amazonDataSource, 
                                                MicrosoftDVDDisc msDisc)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Fabricate_L2_Disc_Advanced, token, 
                                                            MovieGetsItsOwnSeries,
                                                            ids, volumeLabel, kind, regionIds, suggestedTitle, 
                                                            amazonDataSource, msDisc));
        }

        /// <summary>
        /// Sends back a bundle the caller accepted. The server's single returned bundle is reported
        /// like any other result, including its art.
        /// </summary>
        public void Fabricate_Disc_Accepted(string token, VMediumBundle bundle)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Fabricate_Disc_Accept, token, 
                                                            MovieGetsItsOwnSeries, bundle));
        }

        //-----------------------------
        public void Identify_L2_ISO(string token, List<string> matchTitleEvery, MediumKind kind = MediumKind.Unknown)
        {
            // Kind defaults to Unknown and is forwarded to the ISO identify call.
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Identify_L2_ISO, token, 
                                                            MovieGetsItsOwnSeries,
                                                            matchTitleEvery, kind));
        }

        /// <summary>
        /// Kind is fixed to Unknown here, and the file identify call does not send Kind at all.
        /// </summary>
        public void Identify_L2_File(string token, List<string> matchTitleEvery)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Identify_L2_File, token, 
                                                            MovieGetsItsOwnSeries,
                                                            matchTitleEvery, MediumKind.Unknown));
        }

        /// <summary>
        /// Same shape as Identify_L2_ISO, routed to the L1 ISO/file identify call.
        /// </summary>
        public void Identify_L1_ISOFile(string token, List<string> matchTitleEvery, MediumKind kind = MediumKind.Unknown)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Identify_L1_ISOFile, token, 
                                                            MovieGetsItsOwnSeries,
                                                            matchTitleEvery, kind));
        }

        // REIDENTIFY MEDIUM
        public void Reidentify_Medium(string token, List<IdentifyStrategy> strategy, 
                                        long vdbID, List<BaseIDRecord> ids, // either/or
                                        string volumeLabel, MediumKind kind, 
                                        string regionIds, string suggestedTitle, 
                                        string amazonDataSource, MicrosoftDVDDisc msDisc)
        {
            // The server returns at most one bundle, reported as a one-element list. Strategy and
            // ids must both be non-null lists, as noted on the matching constructor.
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync( new RequestParameters(Operation.Reidentify_Medium, 
                                                            token, 
                                                            MovieGetsItsOwnSeries,
                                                            strategy, vdbID, ids, 
                                                            volumeLabel, kind, 
                                                            regionIds, suggestedTitle, 
                                                            amazonDataSource, msDisc));
            
        }

        //-----------------
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A missing or foreign argument returns with e.Result unset, which the completion
            // handler reports as null lists with no error.
            RequestParameters rp = e.Argument as RequestParameters;
            if (rp == null) return;

            // A proxy that was closed after the previous request, aborted by Cancel or faulted
            // cannot be reused, so any proxy not in the Created state is replaced before the call.
            if (_proxy.State != CommunicationState.Created)
                _proxy = new IdentifyContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_VideoMetadata_Identify());

            // Stays null unless the service returns data, so a null reply reaches OnComplete as
            // null lists rather than an empty list.
            e.Result = null;

            try
            {
                switch (rp.Operation)
                {
                //---
                case Operation.Identify_L2_Disc:
                    {
                        // The service reply is an array. A null reply skips the Result entirely.
                        VMediumBundle[] bundles = _proxy.Identify_L2_Disc(rp.Token, rp.Limit, rp.IDs.ToArray(), rp.MovieGetsItsOwnSeries);
                        if (bundles != null)
                        {
                            // Each bundle is aggregated before it is stored and before its art
                            // hashes are read by RetrieveArt.
                            foreach (var v in bundles) v.GenerateAggregate();
                            e.Result = new Result(ServerAddress, bundles.ToList());

                            // Art download happens here on the worker thread, after the service
                            // call, so OnComplete is raised only once every art fetch has finished
                            // or failed.
                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                case Operation.Identify_L1_Disc:
                    {
                        VMediumBundle[] bundles = _proxy.Identify_L1_Disc(rp.Token, rp.Limit, rp.IDs.ToArray(), rp.MovieGetsItsOwnSeries);
                        if (bundles != null)
                        {
                            foreach (var v in bundles) v.GenerateAggregate();

                            e.Result = new Result(ServerAddress, bundles.ToList());

                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                case Operation.Fabricate_L1_Disc_Basic:
                    {
                        VMediumBundle bundle = _proxy.Fabricate_L1_Disc_Basic(rp.Token, rp.VolumeLabel, rp.Kind, rp.RegionIds,
                                                                                rp.SuggestedTitle, rp.AmazonDataSource, rp.MSDisc,
                                                                                rp.IDs.ToArray(), rp.MovieGetsItsOwnSeries);
                        if (bundle != null)
                        {
                            // The single bundle is wrapped in an array so the same aggregate and
                            // art path as the multi-bundle branches applies.
                            VMediumBundle[] bundles = new VMediumBundle[] { bundle };
                            foreach (var v in bundles) v.GenerateAggregate();

                            e.Result = new Result(ServerAddress, bundles.ToList());

                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                case Operation.Fabricate_L2_Disc_Advanced:
                    {
                        // The limit sent is the literal 10, not rp.Limit. The two are equal
                        // because no public request sets a limit.
                        VMediumBundle[] bundles = _proxy.Fabricate_L1_Disc_Advanced(rp.Token, 10, 
                                                    rp.VolumeLabel, rp.Kind, 
                                                    rp.RegionIds, rp.SuggestedTitle, rp.AmazonDataSource, rp.MSDisc,
                                                    rp.IDs.ToArray(), rp.MovieGetsItsOwnSeries);
                        if (bundles != null)
                        {
                            foreach (var v in bundles) v.GenerateAggregate();

                            e.Result = new Result(ServerAddress, bundles.ToList());

                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                case Operation.Fabricate_Disc_Accept:
                    {
                        // The server's reply to the accepted bundle is what gets reported, not the
                        // bundle the caller passed in.
                        VMediumBundle bundle = _proxy.Fabricate_Disc_Accepted(rp.Token, rp.AcceptedBundle, rp.MovieGetsItsOwnSeries);
                        if (bundle != null)
                        {
                            VMediumBundle[] bundles = new VMediumBundle[] { bundle };
                            foreach (var v in bundles) v.GenerateAggregate();

                            e.Result = new Result(ServerAddress, bundles.ToList());

                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                //---
                case Operation.Identify_L2_ISO:
                    {
                        // MatchEveryTitle must be non-null here and in the two title branches
                        // below.
                        VMediumBundle[] bundles = _proxy.Identify_L2_ISO(rp.Token, rp.Limit, rp.MatchEveryTitle.ToArray(), rp.Kind, rp.MovieGetsItsOwnSeries);
                        if (bundles != null)
                        {
                            foreach (var v in bundles) v.GenerateAggregate();

                            e.Result = new Result(ServerAddress, bundles.ToList());

                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                case Operation.Identify_L2_File:
                    {
                        // The file identify call takes no Kind argument.
                        VMediumBundle[] bundles = _proxy.Identify_L2_File(rp.Token, rp.Limit, rp.MatchEveryTitle.ToArray(), rp.MovieGetsItsOwnSeries);
                        if (bundles != null)
                        {
                            foreach (var v in bundles) v.GenerateAggregate();

                            e.Result = new Result(ServerAddress, bundles.ToList());

                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                case Operation.Identify_L1_ISOFile:
                    {
                        // Like the ISO branch, this call forwards Kind.
                        VMediumBundle[] bundles = _proxy.Identify_L1_ISOFile(rp.Token, rp.Limit, rp.MatchEveryTitle.ToArray(), rp.Kind, rp.MovieGetsItsOwnSeries);
                        if (bundles != null)
                        {
                            foreach (var v in bundles) v.GenerateAggregate();

                            e.Result = new Result(ServerAddress, bundles.ToList());

                            RetrieveArt(bundles, e.Result as Result);
                        }
                    }
                    break;

                case Operation.Reidentify_Medium:
                    {
                        // Both Strategy and IDs are converted with ToArray, so a null list throws
                        // here before the call is made.
                        VMediumBundle bundle = _proxy.Reidentify_Medium(rp.Token, rp.Strategy.ToArray(), rp.VDBID, rp.IDs.ToArray(), 
                                                                        rp.VolumeLabel, rp.Kind, 
                                                                        rp.RegionIds, rp.SuggestedTitle, 
                                                                        rp.AmazonDataSource, rp.MSDisc, 
                                                                        rp.MovieGetsItsOwnSeries);
                        if (bundle != null)
                        {
                            bundle.GenerateAggregate();

                            // A List is built directly here, then converted to an array for
                            // RetrieveArt.
                            List<VMediumBundle> bundles = new List<VMediumBundle>();
                            bundles.Add(bundle);

                            e.Result = new Result(ServerAddress, bundles);

                            RetrieveArt(bundles.ToArray(), e.Result as Result);
                        }
                    }
                    break;
                //---
                }
            }
            catch (Exception exc)
            {
                // by design, it is possible to Abort the service channel;
                //  we'll change this to a user canceled operation
                if (exc is CommunicationObjectAbortedException)
                    e.Cancel = true;
                else
                    throw exc;
            }
            finally
            {
                // Close on a faulted channel throws, so a faulted proxy is aborted instead. Either
                // way its state is no longer Created, so the next DoWork builds a new one.
                // Exceptions rethrown by the catch above still propagate after this block and
                // reach the completion handler as e.Error.
                if (_proxy.State == CommunicationState.Faulted)
                    _proxy.Abort();
                else
                    _proxy.Close();
            }
        }

        /// <summary>
        /// Collects art for each bundle's medium, programs and series, relying on AddArt to skip
        /// hashes already stored. Each bundle's Medium, Programs and Series must be non-null.
        /// Example: a medium hash "A1" plus two programs with "b2" and "B2" yields two downloads
        /// and two keys, "a1" and "b2".
        /// </summary>
        private void RetrieveArt(VMediumBundle[] results, Result result)
        {
            // After identification is complete, fill the cover art dictionary
            if ((results != null) && (results.Count() > 0) && (result != null))
            {
                foreach (var bundle in results)
                {
                    if (!String.IsNullOrEmpty(bundle.Medium.ArtMD5))
                        result.AddArt(bundle.Medium.ArtMD5);

                    foreach (var program in bundle.Programs)
                        if (!String.IsNullOrEmpty(program.ArtMD5))
                            result.AddArt(program.ArtMD5);

                    foreach (var series in bundle.Series)
                        if (!String.IsNullOrEmpty(series.ArtMD5))
                            result.AddArt(series.ArtMD5);
                }
            }
        }

        /// <summary>
        /// Reading e.Result throws when DoWork threw or set Cancel, so the empty catch turns those
        /// cases into a null result while e.Error and e.Cancelled still carry the outcome.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Result result = null;
            try
            {
                result = (Result)e.Result;
            }
            catch { }

            // A null result covers a failure, a cancellation, a null service reply and a bad
            // worker argument; each is reported with null lists.
            if (result == null)
            {
                NotifyOnComplete(null, null, e.Cancelled, e.Error);
            }
            else
            {
                // When filtering, a new list is passed each time, and CoverArts still includes art
                // fetched for bundles that were filtered out.
                if (RemoveInvalid)
                    NotifyOnComplete(result.ValidMediums, result.CoverArts, e.Cancelled, e.Error);
                else
                    NotifyOnComplete(result.Mediums, result.CoverArts, e.Cancelled, e.Error);
            }

        }
    }
}
