namespace EltaTo.AMS.ClientTools.LicenseAgentSvc {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.alvotor.com/ams/2012/08", ConfigurationName="LicenseAgentSvc.ILicenseAgentContract")]
    public interface ILicenseAgentContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetHttpPort", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetHttpPortResponse")]
        int GetHttpPort();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetIWSServerAddress", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetIWSServerAddressResponse")]
        string GetIWSServerAddress();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetIWSServerPort", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetIWSServerPortResponse")]
        int GetIWSServerPort();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetIWSServer", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetIWSServerResponse")]
        void SetIWSServer(string address, int port, bool refreshLicense);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetHwSerialNo", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetHwSerialNoResponse")]
        string GetHwSerialNo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetHwSerialNo", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetHwSerialNoResponse")]
        void SetHwSerialNo(string hwSerialNo, bool refreshLicense);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetLicense", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetLicenseResponse")]
        EltaTo.IWS.Licensing.License GetLicense();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/RefreshLicense", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/RefreshLicenseResponse")]
        void RefreshLicense();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GenerateLicense", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GenerateLicenseResponse")]
        void GenerateLicense(string iwsServerAddress, int iwsServerPort, string userName, string password, EltaTo.IWS.Licensing.License license);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetNiceName", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetNiceNameResponse")]
        string GetNiceName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetNiceName", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetNiceNameResponse")]
        void SetNiceName(string niceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetDateTime", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetDateTimeResponse")]
        System.DateTime GetDateTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetDateTime", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetDateTimeResponse")]
        void SetDateTime(System.DateTime dateTime, bool systemWide);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetMacAddresses", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetMacAddressesResponse")]
        string[] GetMacAddresses();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetRebootSettings", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetRebootSettingsResponse")]
        EltaTo.AMS.ClientTools.LicenseAgentSvc.RebootSchedule GetRebootSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetRebootSettings", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/SetRebootSettingsResponse")]
        void SetRebootSettings(EltaTo.AMS.ClientTools.LicenseAgentSvc.RebootSchedule schedule);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/Shutdown", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/ShutdownResponse")]
        void Shutdown(bool systemWide);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/Reboot", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/RebootResponse")]
        void Reboot(bool systemWide);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetPeers", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetPeersResponse")]
        EltaTo.AMS.ClientTools.LicenseAgentSvc.Peer[] GetPeers();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetUpgradeStage", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetUpgradeStageResponse")]
        System.IO.DirectoryInfo GetUpgradeStage();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetUpgradeCurrentVersion", ReplyAction="http://www.alvotor.com/ams/2012/08/ILicenseAgentContract/GetUpgradeCurrentVersionRes" +
            "ponse")]
        string GetUpgradeCurrentVersion();
    }
}
