using System;
using System.Collections.Generic;
using System.Threading;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.ClientTools.Agent.MiscData
{
    /// <summary>
    /// Fetches the resume bookmarks that players left on a medium, from the media server's data
    /// endpoint, in the background.
    /// </summary>
    public class PlayerVBookmarkResumeAgent
    {
        public delegate void CompleteDelegate(object sender, List<VBookmarkResume> bookmarks, bool cancelled, Exception error);

        public event CompleteDelegate OnComplete;

        private readonly AMSServerAddress _serverAddress;

        public PlayerVBookmarkResumeAgent(AMSServerAddress serverAddress)
        {
            if (serverAddress == null) throw new ArgumentNullException("serverAddress");
            _serverAddress = serverAddress;
        }

        public void FetchList(Guid mediumGuid)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<VBookmarkResume> bookmarks = null;
                Exception error = null;
                MiscDataContractClient client = new MiscDataContractClient(AMSServerAddress.Binding(), _serverAddress.SvcEP_MiscData());
                try
                {
                    bookmarks = client.Player_VBookmarkResume_List(mediumGuid);
                    client.Close();
                }
                catch (Exception ex)
                {
                    error = ex;
                    client.Abort();
                }
                CompleteDelegate handler = OnComplete;
                if (handler != null) handler(this, bookmarks ?? new List<VBookmarkResume>(), false, error);
            });
        }
    }
}
