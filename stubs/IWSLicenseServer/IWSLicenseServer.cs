// Stand-in for the IWS licence server, an outside server the licence agent (021), the media
// server (001) and the player (016) call over WCF (BasicHttp) at http://<address>:<port>/iws/license/...
// It serves the called operations only and ALWAYS refuses: no sign-in, no licence, no demo
// licence, no generated licence, no upgrade.
// Start: mono IWSLicenseServer.exe [port]   (listens on 127.0.0.1, default port 5520)
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

using EltaTo.IWS.ClientTools;
using EltaTo.IWS.ClientTools.IWSLicenseServerSvc;
using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.Upgrading;
using License = EltaTo.IWS.Licensing.License;

namespace Stubs.IWSLicenseServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class RefusingLicenseServer : ISignInContract, IAgentContract, IUpgradeContract
    {
        private readonly List<string> _requests = new List<string>();

        /// <summary>
        /// What was asked (operation and key argument), oldest first.
        /// </summary>
        public List<string> Requests { get { lock (_requests) return new List<string>(_requests); } }

        private void Record(string what)
        {
            lock (_requests) _requests.Add(what);
            Console.WriteLine("IWS licence stand-in: " + what + " -> refused");
        }

        public string GetAuthorizationToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        public bool SignIn(out EmployeeRecord employee, out CustomerRecord customer, string userId, string token, string hash)
        {
            Record("SignIn " + userId);
            employee = null;
            customer = null;
            return false;
        }

        public void ChangePassword(string token, string userId, string password)
        {
            Record("ChangePassword " + userId);
            throw new FaultException("Not signed in.");
        }

        public void SignOut(string token)
        {
        }

        public License Agent_Generate_License(string sessionToken, License license)
        {
            Record("Agent_Generate_License " + (license == null ? "" : license.HwSerialNo));
            throw new FaultException("License refused: no license can be generated for this installation.");
        }

        public License Agent_Fetch_License(string hwSerialNo)
        {
            Record("Agent_Fetch_License " + hwSerialNo);
            throw new FaultException("License refused: no license exists for hardware serial number '" + hwSerialNo + "'.");
        }

        public License Agent_Fetch_Demo_License(string[] macAddresses)
        {
            Record("Agent_Fetch_Demo_License " + String.Join(",", macAddresses ?? new string[0]));
            throw new FaultException("Demo license refused.");
        }

        public ProductUpgradeInstructions Upgrade_Check(DirectoryInfo stage, string swSerialNo)
        {
            Record("Upgrade_Check " + swSerialNo);
            return null;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Opens the stand-in on 127.0.0.1:port; close the returned host to stop it.
        /// </summary>
        public static ServiceHost Start(int port, RefusingLicenseServer server)
        {
            ServiceHost host = new ServiceHost(server, new Uri("http://127.0.0.1:" + port + "/iws/license/"));
            host.AddServiceEndpoint(typeof(ISignInContract), IWSServerAddress.Binding(), "signin/");
            host.AddServiceEndpoint(typeof(IAgentContract), IWSServerAddress.Binding(), "agent/");
            host.AddServiceEndpoint(typeof(IUpgradeContract), IWSServerAddress.Binding(), "upgrade/");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5520;
            ServiceHost host = Start(port, new RefusingLicenseServer());
            Console.WriteLine("IWS licence server stand-in (always refuses) on http://127.0.0.1:" + port + "/iws/license/ - Ctrl+C to stop");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
