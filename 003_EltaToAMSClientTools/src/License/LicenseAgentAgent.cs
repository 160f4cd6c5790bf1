/*
 * Runs one license-agent request at a time on a BackgroundWorker, using a single SOAP proxy built
 * in the constructor. Each public method packs its operation and arguments into a
 * RequestParameters and starts the worker. _worker_DoWork calls the matching proxy operation and
 * then closes or aborts the proxy. _worker_RunWorkerCompleted reads the ResultParameters back,
 * raises OnNiceNameRetrieved for a name query, and then raises OnComplete for every finished run.
 * A call made while the worker is busy returns without doing anything.
 */
namespace EltaTo.AMS.ClientTools.License {
    #region Using Directives
    // .NET
    using System;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.ServiceModel.PeerResolvers;

    using LicenseAgentSvc;
    #endregion

    public class LicenseAgentAgent {
        #region Notifications
		#region EventLocker
		/// <summary>
		/// Recreates the lock if the field was cleared; every add, remove and notify path in this
		/// class locks on the object returned here.
		/// </summary>
		protected object EventLocker {
			get {
				if (_eventLocker == null)
					_eventLocker   = new object ( );

				return _eventLocker;
			}
		}
		#endregion

		#region OnNiceNameRetrieved
        public delegate void NiceNameRetrievedDelegate (object sender, string niceName);

        public event NiceNameRetrievedDelegate OnNiceNameRetrieved {
			add {
				lock (EventLocker)
					_onNiceNameRetrieved   += value;
			}

			// Passing null clears every subscriber rather than leaving the list unchanged.
			remove {
                lock (EventLocker) {
				    if (value == null)
				    	_onNiceNameRetrieved = null;
                    else
				    	_onNiceNameRetrieved -= value;
                }
			}
		}

		protected NiceNameRetrievedDelegate _onNiceNameRetrieved;

		/// <summary>
		/// Copies the delegate under the lock and invokes it outside the lock, so a handler can
		/// subscribe or unsubscribe without deadlocking, and a concurrent removal cannot clear the
		/// field between the null check and the call.
		/// </summary>
		protected virtual void NotifyOnNiceNameRetrieved (string niceName) {
            NiceNameRetrievedDelegate onNiceNameRetrieved;

            lock (EventLocker)
                onNiceNameRetrieved = _onNiceNameRetrieved;

			if (onNiceNameRetrieved != null)
				onNiceNameRetrieved (this, niceName);
		}
		#endregion

		#region OnComplete
        /// <summary>
        /// error only carries an exception that escapes _worker_DoWork, such as one thrown while
        /// closing the proxy, because failures of the call itself are caught there.
        /// </summary>
        public delegate void CompleteDelegate (object sender, bool cancelled, Exception error);

		public event CompleteDelegate OnComplete {
			add {
                lock (EventLocker)
				    _onComplete   += value;
			}

            remove {
                lock (EventLocker) {
				    if (value == null)
				    	_onComplete    = null;
                    else
				    	_onComplete    -= value;
                }
			}
		}

		protected CompleteDelegate _onComplete;

		protected virtual void NotifyOnComplete (bool cancelled, Exception error) {
            CompleteDelegate onComplete;

            lock (EventLocker)
                onComplete  = _onComplete;

			if (onComplete != null)
				onComplete (this, cancelled, error);
		}
		#endregion
        #endregion

        #region Background Work
		protected BackgroundWorker _worker	= new BackgroundWorker ( );

		protected object _eventLocker		= new object ( );

        private enum Operation {
            GetNiceName,
            SetNiceName,
            RefreshLicense,
            SetHwSerialNo
        };

        /// <summary>
        /// Carries the operation into the worker along with only the arguments it needs; the other
        /// properties stay at their defaults.
        /// </summary>
        private class RequestParameters {
            public Operation Operation { get; set; }
            public string NiceName { get; set; }
            public string HwSerialNo { get; set; }
            public bool Refresh { get; set; }

            public RequestParameters (Operation operation) {
                this.Operation      = operation;
            }
        }

        private class ResultParameters {
            public Operation Operation { get; set; }
            public string NiceName { get; set; }

            public ResultParameters (Operation operation) {
                Operation   = operation;
            }
        }
        #endregion

        #region Constructor
        public LicenseAgentAgent (int port, string ipAddress = "127.0.0.1") {
            var url     = "http://" + ipAddress + ":" + port + "/ams/licenseagent/license/";
            var uri     = new EndpointAddress (url);
            var binding = new BasicHttpBinding ( );

            _proxy      = new LicenseAgentContractClient (binding, uri);

            _worker.DoWork                      += _worker_DoWork;
            _worker.RunWorkerCompleted          += _worker_RunWorkerCompleted;
            // CancelAsync in Cancel throws InvalidOperationException unless this is true.
            _worker.WorkerSupportsCancellation  = true;
        }
        #endregion

        protected LicenseAgentContractClient _proxy;

        #region Methods
        /// <summary>
        /// Aborting the proxy makes an in-flight call throw CommunicationObjectAbortedException,
        /// which _worker_DoWork turns into a cancelled run.
        /// </summary>
        public void Cancel ( ) {
            _worker.CancelAsync ( );
            _proxy.Abort ( );
        }

        public void GetNiceName ( ) {
            // No queueing: a request made while another runs is dropped and raises no events.
            if (_worker.IsBusy)
                return;

            _worker.RunWorkerAsync (new RequestParameters (Operation.GetNiceName));
        }

        public void SetNiceName (string niceName) {
            if (_worker.IsBusy)
                return;

            var p       = new RequestParameters (Operation.SetNiceName);
            p.NiceName  = niceName;

            _worker.RunWorkerAsync (p);
        }

        public void RefreshLicense ( ) {
            if (_worker.IsBusy)
                return;

            _worker.RunWorkerAsync (new RequestParameters (Operation.RefreshLicense));
        }

        public void SetHwSerialNo (string hwSerialNo, bool refresh = true) {
            if (_worker.IsBusy)
                return;

            var parameters          = new RequestParameters (Operation.SetHwSerialNo);
            parameters.HwSerialNo   = hwSerialNo;
            parameters.Refresh      = refresh;

            _worker.RunWorkerAsync (parameters);
        }

        /// <summary>
        /// e.Result is assigned before the call, so the completion handler still receives the
        /// operation even when the call fails.
        /// </summary>
        private void _worker_DoWork (object sender, DoWorkEventArgs e) {
            var parameters  = e.Argument as RequestParameters;
            var result      = new ResultParameters (parameters.Operation);
            e.Result        = result;

            try {
                switch (parameters.Operation) {
                    case Operation.GetNiceName:
                        result.NiceName = _proxy.GetNiceName ( );
                        break;

                    case Operation.SetNiceName:
                        _proxy.SetNiceName (parameters.NiceName);
                        break;

                    case Operation.RefreshLicense:
                        _proxy.RefreshLicense ( );
                        break;

                    case Operation.SetHwSerialNo:
                        _proxy.SetHwSerialNo (parameters.HwSerialNo, parameters.Refresh);
                        break;
                }
            } catch(Exception e1) {
                if (e1 is CommunicationObjectAbortedException)
                    e.Cancel    = true;
            } finally {
                // A faulted channel cannot be closed gracefully, so it is aborted instead.
                if (_proxy.State == CommunicationState.Faulted)
                    _proxy.Abort ( );
                else
                    _proxy.Close ( );
            }
        }

        private void _worker_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e) {
            ResultParameters result = null;

            try {
                // Reading Result throws when the run was cancelled or ended with an error; result
                // then stays null and no name is reported.
                result  = e.Result as ResultParameters;
            } catch {
            }

            if (result != null && result.Operation == Operation.GetNiceName)
                NotifyOnNiceNameRetrieved (result.NiceName);

            NotifyOnComplete (e.Cancelled, e.Error);
        }
        #endregion
    }
}
