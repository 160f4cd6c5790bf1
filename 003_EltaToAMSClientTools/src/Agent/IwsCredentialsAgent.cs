using System;
using EltaTo.AMS.ClientTools.AkemiServerMgmtSvc;

namespace EltaTo.AMS.ClientTools.Agent
{
    /// <summary>
    /// Asks the media server (which holds the IWS metadata credentials) to refresh a medium's
    /// video metadata.
    /// </summary>
    public class IwsCredentialsAgent
    {
        private readonly AMSServerAddress _serverAddress;

        public IwsCredentialsAgent(AMSServerAddress serverAddress)
        {
            if (serverAddress == null) throw new ArgumentNullException("serverAddress");
            _serverAddress = serverAddress;
        }

        /// <summary>
        /// Re-identifies the medium that holds the program; throws when the server refuses.
        /// </summary>
        public void RefreshMediumViaProgram(Guid programGuid)
        {
            IdentifyContractClient client = new IdentifyContractClient(AMSServerAddress.Binding(), _serverAddress.SvcEP_Identify());
            try
            {
                client.UpdateVideoMetadata_OfMediumViaProgram(programGuid, true);
                client.Close();
            }
            catch
            {
                client.Abort();
                throw;
            }
        }
    }
}
