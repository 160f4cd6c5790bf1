using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;

using EltaTo.IWS.ClientTools.IWSLicenseServerSvc;

namespace EltaTo.IWS.ClientTools.Agent.License
{
    using License = EltaTo.IWS.Licensing.License;

    /// <summary>
    /// Fetches the licence of an installation (or a demo licence bound to its MAC addresses) from
    /// the IWS licence server on a background worker and reports it through OnComplete.
    /// </summary>
    public class LicenseAgent
    {
        public delegate void CompleteDelegate(object sender, License license, bool cancelled, Exception error);

        private enum Operation
        {
            Fetch,
            FetchDemo
        }

        private class RequestParameters
        {
            public Operation Operation { get; private set; }
            public string HwSerialNo { get; private set; }
            public List<string> MacAddresses { get; private set; }

            public RequestParameters(Operation operation, string hwSerialNo, List<string> macAddresses)
            {
                Operation = operation;
                HwSerialNo = hwSerialNo;
                MacAddresses = macAddresses;
            }
        }

        private IWSServerAddress _serverAddress;
        protected AgentContractClient _proxy;
        protected BackgroundWorker _worker = new BackgroundWorker();
        protected CompleteDelegate _onComplete;
        protected object _eventLocker = new object();

        public event CompleteDelegate OnComplete
        {
            add
            {
                lock (_eventLocker) { _onComplete += value; }
            }
            remove
            {
                lock (_eventLocker)
                {
                    if (value == null) _onComplete = null;
                    else _onComplete -= value;
                }
            }
        }

        public IWSServerAddress ServerAddress
        {
            get { return _serverAddress; }
            protected set { _serverAddress = value; }
        }

        public LicenseAgent(IWSServerAddress serverAddress)
        {
            if (serverAddress == null) throw new ArgumentNullException("serverAddress");

            ServerAddress = serverAddress;
            _proxy = new AgentContractClient(IWSServerAddress.Binding(), ServerAddress.SvcEP_Agent());

            _worker.DoWork += _worker_DoWork;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _worker.WorkerSupportsCancellation = true;
        }

        protected virtual void NotifyOnComplete(License license, bool cancelled, Exception error)
        {
            CompleteDelegate handler;
            lock (_eventLocker) { handler = _onComplete; }
            if (handler != null) handler(this, license, cancelled, error);
        }

        public void FetchLicense(string hwSerialNo)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync(new RequestParameters(Operation.Fetch, hwSerialNo, null));
        }

        public void FetchDemo(List<string> macAddresses)
        {
            if (_worker.IsBusy) throw new Exception("Already working!");
            _worker.RunWorkerAsync(new RequestParameters(Operation.FetchDemo, null, macAddresses));
        }

        /// <summary>
        /// Fetches the licence for the hardware serial number and waits for it; throws when the
        /// server refuses or cannot be reached.
        /// </summary>
        public static License Fetch(IWSServerAddress serverAddress, string hwSerialNo)
        {
            if (serverAddress == null) throw new ArgumentNullException("serverAddress");
            if (String.IsNullOrEmpty(hwSerialNo)) throw new ArgumentNullException("hwSerialNo");

            AgentContractClient client = new AgentContractClient(IWSServerAddress.Binding(), serverAddress.SvcEP_Agent());
            try
            {
                License license = client.Agent_Fetch_License(hwSerialNo);
                if (license == null) throw new Exception("No license for " + hwSerialNo);
                return license;
            }
            finally
            {
                if (client.State == CommunicationState.Faulted) client.Abort(); else client.Close();
            }
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var p = e.Argument as RequestParameters;
            if (p == null) return;

            e.Result = null;
            try
            {
                License license = null;
                switch (p.Operation)
                {
                    case Operation.Fetch:
                        license = _proxy.Agent_Fetch_License(p.HwSerialNo);
                        if (license == null) throw new Exception("No license for " + p.HwSerialNo);
                        break;

                    case Operation.FetchDemo:
                        license = _proxy.Agent_Fetch_Demo_License(p.MacAddresses == null ? new string[0] : p.MacAddresses.ToArray());
                        if (license == null) throw new Exception("No demo license");
                        break;
                }
                e.Result = license;
            }
            catch (Exception ex)
            {
                if (ex is CommunicationObjectAbortedException) e.Cancel = true;
                else throw;
            }
            finally
            {
                if (_proxy.State == CommunicationState.Faulted) _proxy.Abort(); else _proxy.Close();
            }
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            License license = null;
            try { license = e.Result as License; } catch { }
            NotifyOnComplete(license, e.Cancelled, e.Error);
        }
    }
}
