using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ServiceModel;

using EltaTo.IWS.Common.Database.Data;
using EltaTo.IWS.Common.Database.FilterParameters;

namespace EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SignInContractClient : System.ServiceModel.ClientBase<EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc.ISignInContract>, EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc.ISignInContract
    {
        public SignInContractClient()
        {
        }
        
        public SignInContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public SignInContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public SignInContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public SignInContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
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
    /// <Summary>
    /// Manage ChangeLog records
    /// </Summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ChangeLogContractClient : System.ServiceModel.ClientBase<EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc.IChangeLogContract>, EltaTo.IWS.ClientTools.IWSVideoMetadataServerSvc.IChangeLogContract
    {
        public ChangeLogContractClient()
        {
        }

        public ChangeLogContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public ChangeLogContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ChangeLogContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ChangeLogContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public ChangeLogRecord ChangeLog_Fetch(string token, long id)
        {
            return base.Channel.ChangeLog_Fetch(token, id);
        }

        public ChangeLogRecord[] ChangeLog_List(out int total, string token, int index, int count, ChangeLogFilterParameters filterParams)
        {
            return base.Channel.ChangeLog_List(out total, token, index, count, filterParams);
        }

        public void ChangeLog_Delete(string token, DateTime startDate, DateTime endDate)
        {
            base.Channel.ChangeLog_Delete(token, startDate, endDate);
        }
    }
}
