/*
 * Installer found by installation tools through RunInstaller, which registers the license agent as
 * a Windows service running under LocalSystem, started automatically, and dependent on
 * LanmanServer.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;



namespace EltaTo.IWS.LicenseAgent
{
    // Run this as installer
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller IWSLicenseAgentServiceProcessInstaller;
        private ServiceInstaller IWSLicenseAgentServiceInstaller;

        public ProjectInstaller()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// ServiceName here must stay equal to the name ServiceCore assigns to itself in its own
        /// InitializeComponent.
        /// </summary>
        private void InitializeComponent()
        {

            //
            // ServiceProcessInstaller
            //
            IWSLicenseAgentServiceProcessInstaller = new ServiceProcessInstaller();
            IWSLicenseAgentServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            IWSLicenseAgentServiceProcessInstaller.Password = null;
            IWSLicenseAgentServiceProcessInstaller.Username = null;
            // 
            // IWSLicenseAgentServiceInstaller
            // 
            this.IWSLicenseAgentServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.IWSLicenseAgentServiceInstaller.Description = "Provides licensing as well as other services";
            this.IWSLicenseAgentServiceInstaller.DisplayName = "AMS IWS License Agent";
            this.IWSLicenseAgentServiceInstaller.ServiceName = "AMS_IWS_License_Agent";
            this.IWSLicenseAgentServiceInstaller.ServicesDependedOn = new string[] {
		"LanmanServer"};
            this.IWSLicenseAgentServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
		this.IWSLicenseAgentServiceProcessInstaller,
		this.IWSLicenseAgentServiceInstaller});
        }
    }
}
