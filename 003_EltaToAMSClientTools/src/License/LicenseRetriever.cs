/*
 * Polls the license agent's SOAP endpoint on a BackgroundWorker until it returns a License or the
 * run is cancelled, then stores that License and raises OnComplete. Fetch copies IPAddress, Port
 * and Delay into a RequestParameters, so changing those properties during a run only affects the
 * next Fetch. Each failed or empty attempt sleeps for Delay and reports progress. Progress logs a
 * warning and raises OnStillTrying. Two static helpers build placeholder licenses locally without
 * contacting the agent.
 */
namespace EltaTo.AMS.ClientTools.License {
    #region Using Directives

    // .NET
    using System;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.ServiceModel.PeerResolvers;

    // IWS
    using EltaTo.IWS.Licensing;
    using EltaTo.AMS.ClientTools.LicenseAgentSvc;
    using License = EltaTo.IWS.Licensing.License;

    // Logging
    using Loggez = Alvotor.Logging;
      using Alvotor.Logging;
    #endregion

    public class LicenseRetriever {
        #region Properties
		#region IPAddress
		public string IPAddress {
			get {
				return _ipAddress;
			}

			set {
				_ipAddress = value;
			}
		}

		private string _ipAddress = "127.0.0.1";
		#endregion

		#region Port
		public int Port {
			get {
				return _port;
			}

			set {
				_port = value;
			}
		}

		private int _port = 5110;
		#endregion

		#region Delay
		public TimeSpan Delay {
			get {
				return _delay;
			}

			set {
				_delay = value;
			}
		}

		/// <summary>
		/// The worker casts TotalMilliseconds to int before sleeping, so the default of 10 s
		/// becomes a 10000 ms pause between attempts.
		/// </summary>
		private TimeSpan _delay = TimeSpan.FromSeconds (10);
		#endregion

		#region License
		private License _license;

		/// <summary>
		/// Reads and writes lock _licenseLocker. Only _worker_RunWorkerCompleted assigns this
		/// value, once per finished run, and it is null when no license was obtained.
		/// </summary>
		public License License {
			get {
				lock (_licenseLocker) {
					return _license;
				}
			}

			private set {
				lock (_licenseLocker) {
					_license = value;
				}
			}
		}

		private object _licenseLocker = new object ( );
		#endregion

        #region LogSource
        public Loggez.LogMessageSource LogSource {
            get {
                return _logSource;
            }

            set {
                _logSource = value;
            }
        }

        private Loggez.LogMessageSource _logSource = new Loggez.LogMessageSource("AMS/LisenseTool",
            "License Tool");
        #endregion

        #region LogFilter
        public Loggez.LogLevel LogFilter {
            get {
                return _logFilter;
            }

            set {
                _logFilter   = value;
            }
        }

        public Loggez.LogLevel _logFilter = Loggez.LogLevel.INFO;
        #endregion

        /// <summary>
        /// Messages whose level compares below LogFilter are dropped before the logger singleton is
        /// fetched; with both at their defaults, an INFO message passes.
        /// </summary>
        protected void Log(string message, Loggez.LogLevel level = Loggez.LogLevel.INFO) {
            if (level < _logFilter)
                return;

            var logger  = Loggez.Logger.GetInstance ( );
            var entry   = new Loggez.LogMessage(_logSource, message, level);
            logger.Log(entry);
        }
        #endregion

        #region Notifications
        #region EventLocker
        /// <summary>
        /// Recreates the lock if the field was cleared; subscription and notification for both
        /// events use the object returned here.
        /// </summary>
        protected object EventLocker {
            get {
                if (_eventLocker == null)
                    _eventLocker    = new object ( );

                return _eventLocker;
            }
        }

        protected object _eventLocker = new object ( );
        #endregion

		#region OnStillTrying
		public delegate void StillTryingDelegate (object sender);

		public event StillTryingDelegate OnStillTrying {
			add {
				lock (EventLocker)
					_onStillTrying    += value;
			}

			// Passing null removes every subscriber at once.
			remove {
                lock (EventLocker) {
				    if (value == null)
				    	_onStillTrying  = null;
                    else
				    	_onStillTrying  -= value;
                }
			}
		}

		protected StillTryingDelegate _onStillTrying;

		/// <summary>
		/// The handler list is copied under the lock and invoked outside it, the same pattern
		/// NotifyOnComplete follows.
		/// </summary>
		protected virtual void NotifyOnStillTrying ( ) {
            StillTryingDelegate onStillTrying;

            lock (EventLocker)
                onStillTrying   = _onStillTrying;

			if (onStillTrying != null)
				onStillTrying (this);
		}
		#endregion

		#region OnComplete
		public delegate void CompleteDelegate (object sender, License license, bool cancelled, Exception error);

		public event CompleteDelegate OnComplete {
			add {
                lock (EventLocker)
				    _onComplete  += value;
			}

            remove {
                lock (EventLocker) {
				    if (value == null)
				    	_onComplete = null;
                    else
				    	_onComplete -= value;
                }
			}
		}

		protected CompleteDelegate _onComplete;

		protected virtual void NotifyOnComplete (License license, bool cancelled, Exception error) {
            CompleteDelegate onComplete;

            lock (EventLocker)
                onComplete  = _onComplete;

			if (onComplete != null)
				onComplete (this, license, cancelled, error);
		}
		#endregion
        #endregion

        #region Background Work
        protected BackgroundWorker _worker	= new BackgroundWorker ( );
        #endregion

        #region Constructors
        public LicenseRetriever (int port, string ipAddress = "127.0.0.1") {
            IPAddress           = ipAddress;
            // The port argument replaces the field default of 5110.
            Port                = port;

            _worker.DoWork          += _worker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.RunWorkerCompleted  += _worker_RunWorkerCompleted;
            // ReportProgress in _worker_DoWork throws InvalidOperationException unless this is
            // true.
            _worker.WorkerReportsProgress   = true;
            _worker.WorkerSupportsCancellation  = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// This only sets CancellationPending and does not abort the connection, so an in-flight
        /// GetLicense call and the Delay sleep after it finish before the loop sees the flag.
        /// </summary>
        public void Cancel ( ) {
            _worker.CancelAsync ( );
        }

        public void Fetch ( ) {
            // A Fetch made while a run is active is ignored, and the active run's OnComplete is
            // the only one raised.
            if (_worker.IsBusy)
                return;

            _worker.RunWorkerAsync (new RequestParameters (IPAddress, Port, Delay));
        }

        /// <summary>
        /// Loops until a non-null license arrives or cancellation is pending; the flag is only
        /// checked after a full attempt, including any sleep.
        /// </summary>
        private void _worker_DoWork (object sender, DoWorkEventArgs e) {
            var parameters  = e.Argument as RequestParameters;
            e.Result        = null;

            License license = null;
            var worker      = sender as BackgroundWorker;

            do {
                var url     = "http://" + parameters.IPAddress + ":" + parameters.Port + "/ams/licenseagent/license/";
                var uri     = new EndpointAddress (url);
                var binding = new BasicHttpBinding ( );
                // A fresh client is built on each pass because the previous one was closed or
                // aborted in the finally block and cannot be reopened.
                var svc     = new LicenseAgentContractClient (binding, uri);

                try {
                    license = svc.GetLicense ( );
                    // The agent answers null while it holds no licence: wait as after a failure.
                    if (license == null) {
                        System.Threading.Thread.Sleep ((int)parameters.Delay.TotalMilliseconds);
                        worker.ReportProgress (0);
                    }
                } catch(Exception e1) {
                    // Setting e.Cancel does not leave the loop; only a license or a pending
                    // cancellation ends it.
                    if (e1 is CommunicationObjectAbortedException)
                        e.Cancel    = true;

                    // Example: with Delay at 10 s, a refused connection blocks this thread for
                    // 10000 ms and then raises one still-trying notification.
                    System.Threading.Thread.Sleep ((int)parameters.Delay.TotalMilliseconds);
                    worker.ReportProgress (0);
                } finally {
                    // A faulted channel cannot be closed gracefully, so it is aborted.
                    if (svc.State == CommunicationState.Faulted)
                        svc.Abort ( );
                    else
                        svc.Close ( );
                }
            } while (license == null && !worker.CancellationPending);

            // Cancellation takes precedence over a license fetched on the same pass: the run
            // reports as cancelled, and its Result can no longer be read in the completion
            // handler.
            if (worker.CancellationPending)
                e.Cancel    = true;

            e.Result    = license;
        }

        /// <summary>
        /// Raised once per failed or empty attempt, on the context that called RunWorkerAsync when
        /// one exists.
        /// </summary>
        private void _worker_ProgressChanged (object sender, ProgressChangedEventArgs e) {
            Log ("Still trying to fetch license...", Loggez.LogLevel.WARN);
            NotifyOnStillTrying ( );
        }

        /// <summary>
        /// Logs a cancellation and an error independently, so a run can produce both messages.
        /// </summary>
        private void _worker_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e) {
            if (e.Cancelled)
                Log ("License retrieval cancelled.", Loggez.LogLevel.WARN); 

            if (e.Error != null)
                Log ("License retrieval failed (" + e.Error.Message + ")", Loggez.LogLevel.ERROR);

            try {
                // Reading e.Result throws after cancellation or an error, and a null result makes
                // the ToString call throw. In either case the catch leaves License null and
                // nothing is logged as retrieved.
                License     = e.Result as License;
                Log ("License retrieved: " + _license.ToString ( ), Loggez.LogLevel.INFO);
            } catch {
                License     = null;
            }

            // Both branches pass the stored value, so subscribers receive null whenever no license
            // was stored.
            if (License != null)
                NotifyOnComplete (License, e.Cancelled, e.Error);
            else
                NotifyOnComplete (null, e.Cancelled, e.Error);
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Snapshot of the connection settings at the moment Fetch was called, read only by the
        /// worker thread.
        /// </summary>
        private class RequestParameters {
            #region Properties
            public string IPAddress { get; set; }
            public int Port { get; set; }
            public TimeSpan Delay { get; set; }
            #endregion

            #region Constructor
            public RequestParameters (string ipAddress, int port, TimeSpan delay) {
                IPAddress   = ipAddress;
                Port        = port;
                Delay       = delay;
            }
            #endregion
        }
        #endregion

        #region Static Methods
        #region Fake License
        /// <summary>
        /// Builds a server-side placeholder license locally with Enabled false: the AkemiServer
        /// component only, the audio, video and image modes, a 50 GB storage limit, and the
        /// local-resource condition.
        /// </summary>
        public static License GetFakeLicense_ForServer (string swSerialNo, string hwSerialNo) {
            License l		= new License ( ) {
                HwSerialNo	= hwSerialNo,
                SwSerialNo	= swSerialNo,
                Enabled		= false, // Make license invalid to server...

                Feature_HasComponent_AkemiServer    = true,
                Feature_HasComponent_Landarex          = false,
                Feature_HasComponent_PlexMC         = false,
                Feature_HasMode_Audio               = true,
                Feature_HasMode_Video               = true,
                Feature_HasMode_Image               = true,
                Feature_StorageLimit_GB             = 50,

                // Intentionnaly handicap the license...
                Condition   = LicenseCondition.DONT_FUCKING_USE_LOCAL_RESOURCE // Local license
            };

            return l;
        }

        /// <summary>
        /// Placeholder license built locally with Enabled false: only the Landarex component, no modes
        /// and no storage.
        /// </summary>
        public static License GetFakeLicense_ForPlayer (string swSerialNo, string hwSerialNo) {
            License l		= new License ( ) {
                HwSerialNo	= hwSerialNo,
                SwSerialNo	= swSerialNo,
                Enabled		= false, // Make license invalid to server

                Feature_HasComponent_AkemiServer    = false,
                Feature_HasComponent_Landarex          = true,
                Feature_HasComponent_PlexMC         = false,
                Feature_HasMode_Audio               = false,
                Feature_HasMode_Video               = false,
                Feature_HasMode_Image               = false,
                Feature_StorageLimit_GB             = 0,

                // Intentionnaly handicap the license...
                Condition   = LicenseCondition.DONT_FUCKING_USE_LOCAL_RESOURCE // Local license
            };

            return l;
        }
        #endregion
        #endregion
    }
}
