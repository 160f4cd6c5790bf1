using System;
using System.Collections.Generic;
using System.Threading;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;
using EltaTo.Media.Video.Bookmarks;

namespace EltaTo.AMS.ClientTools.Agent.MiscData
{
    /// <summary>
    /// Fetches, saves and removes the resume bookmarks that players left on a medium, on the media
    /// server's data endpoint, in the background.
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
            Run(client => client.Player_VBookmarkResume_List(mediumGuid));
        }

        /// <summary>
        /// Saves a player's resume point of a medium (the server keeps one per medium and player);
        /// OnComplete lists the saved point.
        /// </summary>
        public void Save(VBookmarkResume bookmark)
        {
            Run(client => { client.Player_VBookmarkResume_Save(bookmark); return new List<VBookmarkResume> { bookmark }; });
        }

        public void Remove(string playerSwSerialNo, Guid mediumGuid)
        {
            Run(client => { client.Player_VBookmarkResume_Remove(playerSwSerialNo, mediumGuid); return null; });
        }

        private void Run(Func<MiscDataContractClient, List<VBookmarkResume>> work)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<VBookmarkResume> bookmarks = null;
                Exception error = null;
                MiscDataContractClient client = new MiscDataContractClient(AMSServerAddress.Binding(), _serverAddress.SvcEP_MiscData());
                try
                {
                    bookmarks = work(client);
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
