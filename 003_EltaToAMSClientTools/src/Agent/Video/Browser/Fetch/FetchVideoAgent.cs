using System;
using System.ComponentModel;
using System.Threading;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;

namespace EltaTo.AMS.ClientTools.Agent.Video.Browser.Fetch
{
    /// <summary>
    /// Fetches one program by its guid from the media server's browse endpoint
    /// and reports it through OnComplete.
    /// </summary>
    public class FetchVideoAgent<T> where T : MediaItemWithArt
    {
        public delegate void CompleteDelegate(object sender, T item, bool cancelled, Exception error);

        public event CompleteDelegate OnComplete;

        private readonly AMSServerAddress _serverAddress;

        public FetchVideoAgent(AMSServerAddress serverAddress)
        {
            if (serverAddress == null) throw new ArgumentNullException("serverAddress");
            _serverAddress = serverAddress;
        }

        /// <summary>
        /// Fetches the item; in the background unless synchronous.
        /// </summary>
        public void Start(Guid guid, bool synchronous)
        {
            if (synchronous) Fetch(guid, null);
            else
            {
                // OnComplete is raised on the caller's thread where it has a context (a window's),
                // as a BackgroundWorker's completion is.
                AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
                ThreadPool.QueueUserWorkItem(state => Fetch(guid, operation));
            }
        }

        private void Fetch(Guid guid, AsyncOperation operation)
        {
            T item = null;
            Exception error = null;
            MgrVBrowseContractClient client = new MgrVBrowseContractClient(AMSServerAddress.Binding(), _serverAddress.SvcEP_VBrowse());
            try
            {
                if (typeof(T) == typeof(VProgram)) item = client.GetVProgram(guid) as T;
                else throw new NotSupportedException(typeof(T).Name);
                client.Close();
            }
            catch (Exception ex)
            {
                error = ex;
                client.Abort();
            }

            SendOrPostCallback complete = completed =>
            {
                CompleteDelegate handler = OnComplete;
                if (handler != null) handler(this, item, false, error);
            };
            if (operation == null) complete(null);
            else operation.PostOperationCompleted(complete, null);
        }
    }
}
