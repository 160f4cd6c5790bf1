namespace EltaTo.AMS.ClientTools.LicenseAgentSvc {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RebootSchedule", Namespace="http://www.alvotor.com/ams/2012")]
    [System.SerializableAttribute()]
    public class RebootSchedule : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool DailyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DayOfWeek DayOfWeekField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool DelayIfBusyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool EnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int HourField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MinuteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MinuteDeltaField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Daily {
            get {
                return this.DailyField;
            }
            set {
                if ((this.DailyField.Equals(value) != true)) {
                    this.DailyField = value;
                    this.RaisePropertyChanged("Daily");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DayOfWeek DayOfWeek {
            get {
                return this.DayOfWeekField;
            }
            set {
                if ((this.DayOfWeekField.Equals(value) != true)) {
                    this.DayOfWeekField = value;
                    this.RaisePropertyChanged("DayOfWeek");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DelayIfBusy {
            get {
                return this.DelayIfBusyField;
            }
            set {
                if ((this.DelayIfBusyField.Equals(value) != true)) {
                    this.DelayIfBusyField = value;
                    this.RaisePropertyChanged("DelayIfBusy");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Enabled {
            get {
                return this.EnabledField;
            }
            set {
                if ((this.EnabledField.Equals(value) != true)) {
                    this.EnabledField = value;
                    this.RaisePropertyChanged("Enabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Hour {
            get {
                return this.HourField;
            }
            set {
                if ((this.HourField.Equals(value) != true)) {
                    this.HourField = value;
                    this.RaisePropertyChanged("Hour");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Minute {
            get {
                return this.MinuteField;
            }
            set {
                if ((this.MinuteField.Equals(value) != true)) {
                    this.MinuteField = value;
                    this.RaisePropertyChanged("Minute");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MinuteDelta {
            get {
                return this.MinuteDeltaField;
            }
            set {
                if ((this.MinuteDeltaField.Equals(value) != true)) {
                    this.MinuteDeltaField = value;
                    this.RaisePropertyChanged("MinuteDelta");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Peer", Namespace="http://www.alvotor.com/ams/2012")]
    [System.SerializableAttribute()]
    public class Peer : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HwSerialNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NiceNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string _ipAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] _macAddressesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string _swSerialNoField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HwSerialNo {
            get {
                return this.HwSerialNoField;
            }
            set {
                if ((object.ReferenceEquals(this.HwSerialNoField, value) != true)) {
                    this.HwSerialNoField = value;
                    this.RaisePropertyChanged("HwSerialNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NiceName {
            get {
                return this.NiceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.NiceNameField, value) != true)) {
                    this.NiceNameField = value;
                    this.RaisePropertyChanged("NiceName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string _ipAddress {
            get {
                return this._ipAddressField;
            }
            set {
                if ((object.ReferenceEquals(this._ipAddressField, value) != true)) {
                    this._ipAddressField = value;
                    this.RaisePropertyChanged("_ipAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] _macAddresses {
            get {
                return this._macAddressesField;
            }
            set {
                if ((object.ReferenceEquals(this._macAddressesField, value) != true)) {
                    this._macAddressesField = value;
                    this.RaisePropertyChanged("_macAddresses");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string _swSerialNo {
            get {
                return this._swSerialNoField;
            }
            set {
                if ((object.ReferenceEquals(this._swSerialNoField, value) != true)) {
                    this._swSerialNoField = value;
                    this.RaisePropertyChanged("_swSerialNo");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace EltaTo.AMS.ClientTools.LicenseAgentSvc {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LicenseAgentContractClient : System.ServiceModel.ClientBase<EltaTo.AMS.ClientTools.LicenseAgentSvc.ILicenseAgentContract>, EltaTo.AMS.ClientTools.LicenseAgentSvc.ILicenseAgentContract {
        
        public LicenseAgentContractClient() {
        }
        
        public LicenseAgentContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LicenseAgentContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseAgentContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseAgentContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public int GetHttpPort() {
            return base.Channel.GetHttpPort();
        }
        
        public string GetIWSServerAddress() {
            return base.Channel.GetIWSServerAddress();
        }
        
        public int GetIWSServerPort() {
            return base.Channel.GetIWSServerPort();
        }
        
        public void SetIWSServer(string address, int port, bool refreshLicense) {
            base.Channel.SetIWSServer(address, port, refreshLicense);
        }
        
        public string GetHwSerialNo() {
            return base.Channel.GetHwSerialNo();
        }
        
        public void SetHwSerialNo(string hwSerialNo, bool refreshLicense) {
            base.Channel.SetHwSerialNo(hwSerialNo, refreshLicense);
        }
        
        public EltaTo.IWS.Licensing.License GetLicense() {
            return base.Channel.GetLicense();
        }
        
        public void RefreshLicense() {
            base.Channel.RefreshLicense();
        }
        
        public void GenerateLicense(string iwsServerAddress, int iwsServerPort, string userName, string password, EltaTo.IWS.Licensing.License license) {
            base.Channel.GenerateLicense(iwsServerAddress, iwsServerPort, userName, password, license);
        }
        
        public string GetNiceName() {
            return base.Channel.GetNiceName();
        }
        
        public void SetNiceName(string niceName) {
            base.Channel.SetNiceName(niceName);
        }
        
        public System.DateTime GetDateTime() {
            return base.Channel.GetDateTime();
        }
        
        public void SetDateTime(System.DateTime dateTime, bool systemWide) {
            base.Channel.SetDateTime(dateTime, systemWide);
        }
        
        public string[] GetMacAddresses() {
            return base.Channel.GetMacAddresses();
        }
        
        public EltaTo.AMS.ClientTools.LicenseAgentSvc.RebootSchedule GetRebootSettings() {
            return base.Channel.GetRebootSettings();
        }
        
        public void SetRebootSettings(EltaTo.AMS.ClientTools.LicenseAgentSvc.RebootSchedule schedule) {
            base.Channel.SetRebootSettings(schedule);
        }
        
        public void Shutdown(bool systemWide) {
            base.Channel.Shutdown(systemWide);
        }
        
        public void Reboot(bool systemWide) {
            base.Channel.Reboot(systemWide);
        }
        
        public EltaTo.AMS.ClientTools.LicenseAgentSvc.Peer[] GetPeers() {
            return base.Channel.GetPeers();
        }
        
        public System.IO.DirectoryInfo GetUpgradeStage() {
            return base.Channel.GetUpgradeStage();
        }
        
        public string GetUpgradeCurrentVersion() {
            return base.Channel.GetUpgradeCurrentVersion();
        }
    }
}
