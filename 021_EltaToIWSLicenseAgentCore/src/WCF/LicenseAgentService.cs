/*
 * Exposes a WCF service whose operations read and change settings and trigger actions on the one
 * ServerCore instance returned by GetInstance. Every call goes straight to that instance or its
 * Config, so the service keeps no state of its own and all clients see the same values. Setters
 * for the IWS server and hardware serial can also request a license refresh after storing the new
 * values.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.IO;
using EltaTo.IWS.Licensing;

namespace EltaTo.IWS.LicenseAgent.Core.WCF
{
    /// <summary>
    /// With UseSynchronizationContext off, WCF does not marshal calls onto the synchronization
    /// context of the thread that opened the host, so operations run on WCF's own threads.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false)]
    public class LicenseAgentService : Contracts.ILicenseAgentContract
    {
        public int GetHttpPort()
        {
            return ServerCore.GetInstance().Config.HttpPort;
        }

        public string GetIWSServerAddress()
        {
            return ServerCore.GetInstance().Config.IwsServerAddress;
        }

        public int GetIWSServerPort()
        {
            return ServerCore.GetInstance().Config.IwsServerPort;
        }

        public void SetIWSServer(string address, int port, bool refreshLicense)
        {
            ServerCore.GetInstance().Config.IwsServerAddress = address;
            ServerCore.GetInstance().Config.IwsServerPort = port;
            // The refresh is requested only after both address and port are stored, so it follows
            // the complete update.
            if (refreshLicense)
                ServerCore.GetInstance().Config.RequestLicenseRefresh();
        }

        public string GetHwSerialNo()
        {
            return ServerCore.GetInstance().Config.HwSerialNo;
        }

        public void SetHwSerialNo(string hwSerialNo, bool refreshLicense)
        {
            ServerCore.GetInstance().Config.HwSerialNo = hwSerialNo;
            // Same pattern as SetIWSServer: the serial is stored first and the refresh request
            // comes after it.
            if (refreshLicense)
                ServerCore.GetInstance().Config.RequestLicenseRefresh();
        }

        public License GetLicense()
        {
            return ServerCore.GetInstance().License;
        }

        public void RefreshLicense()
        {
            ServerCore.GetInstance().Config.RequestLicenseRefresh();
        }

        /// <summary>
        /// Address and port come from the caller rather than from the stored IWS server settings.
        /// </summary>
        public void GenerateLicense(string iwsServerAddress, int iwsServerPort, string userName, string password, License license)
        {
            ServerCore.GetInstance().GenerateLicense(iwsServerAddress, iwsServerPort, userName, password, license);
        }

        public string GetNiceName()
        {
            return ServerCore.GetInstance().Config.NiceName;
        }

        public void SetNiceName(string niceName)
        {
            ServerCore.GetInstance().Config.NiceName = niceName;
        }

        public DateTime GetDateTime()
        {
            // Reads this machine's local clock directly rather than going through ServerCore.
            return DateTime.Now;
        }

        public void SetDateTime(DateTime dateTime, bool systemWide)
        {
            ServerCore.GetInstance().SetDateTime(dateTime, systemWide);
        }

        public List<String> GetMacAddresses()
        {
            List<String> rets = new List<string>();
            foreach (PhysicalAddress a in License.ListLocalMacAddresses())
            {
                // An address whose string form is empty is left out, so the list can be shorter
                // than the set of adapters found.
                if (!String.IsNullOrEmpty(a.ToString()))
                    rets.Add(a.ToString());
            }
            return rets;
        }

        public RebootSchedule GetRebootSettings()
        {
            return ServerCore.GetInstance().Config.RebootSchedule;
        }

        public void SetRebootSettings(RebootSchedule schedule)
        {
            ServerCore.GetInstance().Config.RebootSchedule = schedule;
        }

        public void Shutdown(bool systemWide)
        {
            ServerCore.GetInstance().Shutdown(systemWide);
        }

        public void Reboot(bool systemWide)
        {
            ServerCore.GetInstance().Reboot(systemWide);
        }

        public List<Peer> GetPeers()
        {
            return ServerCore.GetInstance().PeerManager.Peers;
        }

        public DirectoryInfo GetUpgradeStage()
        {
            return ServerCore.GetInstance().Config.UpgradeStage;
        }

        public String GetUpgradeCurrentVersion()
        {
            return ServerCore.GetInstance().Config.UpgradeCurrentVersion;
        }
    }
}
