using System;
using System.IO;
using System.ServiceModel;

using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.Upgrading;
using License = EltaTo.IWS.Licensing.License;

namespace EltaTo.IWS.ClientTools.IWSLicenseServerSvc
{
    /// <summary>
    /// Sign-in service of an IWS server (endpoint .../signin/). The video metadata server offers
    /// the same contract, so both proxies share the wire name.
    /// </summary>
    [ServiceContract(Name = "ISignInContract", Namespace = "http://www.alvotor.com/iws/2012")]
    public interface ISignInContract
    {
        [OperationContract]
        string GetAuthorizationToken();

        [OperationContract]
        bool SignIn(out EmployeeRecord employee, out CustomerRecord customer, string userId, string token, string hash);

        [OperationContract]
        void ChangePassword(string token, string userId, string password);

        [OperationContract]
        void SignOut(string token);
    }

    /// <summary>
    /// Licence service for agents (endpoint /iws/license/agent/).
    /// </summary>
    [ServiceContract(Name = "IAgentContract", Namespace = "http://www.alvotor.com/iws/2012")]
    public interface IAgentContract
    {
        [OperationContract]
        License Agent_Generate_License(string sessionToken, License license);

        [OperationContract]
        License Agent_Fetch_License(string hwSerialNo);

        [OperationContract]
        License Agent_Fetch_Demo_License(string[] macAddresses);
    }

    /// <summary>
    /// Upgrade service (endpoint /iws/license/upgrade/); null means no upgrade.
    /// </summary>
    [ServiceContract(Name = "IUpgradeContract", Namespace = "http://www.alvotor.com/iws/2012")]
    public interface IUpgradeContract
    {
        [OperationContract]
        ProductUpgradeInstructions Upgrade_Check(DirectoryInfo stage, string swSerialNo);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SignInContractClient : ClientBase<ISignInContract>, ISignInContract
    {
        public SignInContractClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public string GetAuthorizationToken()
        {
            return base.Channel.GetAuthorizationToken();
        }

        public bool SignIn(out EmployeeRecord employee, out CustomerRecord customer, string userId, string token, string hash)
        {
            return base.Channel.SignIn(out employee, out customer, userId, token, hash);
        }

        public void ChangePassword(string token, string userId, string password)
        {
            base.Channel.ChangePassword(token, userId, password);
        }

        public void SignOut(string token)
        {
            base.Channel.SignOut(token);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AgentContractClient : ClientBase<IAgentContract>, IAgentContract
    {
        public AgentContractClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public License Agent_Generate_License(string sessionToken, License license)
        {
            return base.Channel.Agent_Generate_License(sessionToken, license);
        }

        public License Agent_Fetch_License(string hwSerialNo)
        {
            return base.Channel.Agent_Fetch_License(hwSerialNo);
        }

        public License Agent_Fetch_Demo_License(string[] macAddresses)
        {
            return base.Channel.Agent_Fetch_Demo_License(macAddresses);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class UpgradeContractClient : ClientBase<IUpgradeContract>, IUpgradeContract
    {
        public UpgradeContractClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public ProductUpgradeInstructions Upgrade_Check(DirectoryInfo stage, string swSerialNo)
        {
            return base.Channel.Upgrade_Check(stage, swSerialNo);
        }
    }
}
