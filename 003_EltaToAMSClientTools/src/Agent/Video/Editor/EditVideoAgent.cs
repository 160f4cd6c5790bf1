using System;
using System.Collections.Generic;
using System.Threading;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.Media.Generic;
using EltaTo.Media.Video;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.ClientTools.Agent.Video.Editor
{
    /// <summary>
    /// Edits or deletes programs on the media server's edit endpoint, in the
    /// background, reporting through OnComplete.
    /// </summary>
    public class EditVideoAgent<T> where T : MediaItemWithArt
    {
        public delegate void CompleteDelegate(object sender, bool cancelled, Exception error);

        public event CompleteDelegate OnComplete;

        private readonly AMSServerAddress _serverAddress;

        public EditVideoAgent(AMSServerAddress serverAddress)
        {
            if (serverAddress == null) throw new ArgumentNullException("serverAddress");
            _serverAddress = serverAddress;
        }

        /// <summary>
        /// Edits programs; setBORS (the "last played on" stamp), zoomMode and bookmarks (the start
        /// bookmark and the list) are the values changed here, null leaves a value as it is.
        /// </summary>
        public void StartEdit(List<Guid> guids, DateTime? setBORS = null, ZoomMode? zoomMode = null, VBookmarkSet bookmarks = null)
        {
            if (typeof(T) != typeof(VProgram)) throw new NotSupportedException(typeof(T).Name);
            Run(client => client.EditVPrograms(guids, null, null, null, null, null, null, null, null, null,
                                               null, null, null, null, null, null, null, null, null,
                                               null, setBORS, null, null, null, null, null, null, zoomMode, null,
                                               bookmarks, null, null, null, null));
        }

        public void StartDelete(Guid guid)
        {
            if (typeof(T) != typeof(VProgram)) throw new NotSupportedException(typeof(T).Name);
            Run(client => client.DeleteVProgram(guid));
        }

        private void Run(Action<MgrVEditContractClient> work)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Exception error = null;
                MgrVEditContractClient client = new MgrVEditContractClient(AMSServerAddress.Binding(), _serverAddress.SvcEP_VEdit());
                try
                {
                    work(client);
                    client.Close();
                }
                catch (Exception ex)
                {
                    error = ex;
                    client.Abort();
                }
                CompleteDelegate handler = OnComplete;
                if (handler != null) handler(this, false, error);
            });
        }
    }
}
