/*
 * Registers the media service with Windows at install time: installer tooling finds this class
 * through its RunInstaller attribute, and the designer-built installers run the service as
 * LocalSystem, start it automatically and make it wait on two other services.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace EltaTo.AMS.MediaServer
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        /// <summary>
        /// Sets the account the service process runs under; with LocalSystem, the username and
        /// password stay null.
        /// </summary>
        private ServiceProcessInstaller AMSServerProcessInstaller;
        private ServiceInstaller AMSServerInstaller;

        public ProjectInstaller()
        {
            this.InitializeComponent();
        }
        private void AMSServerInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AMSServerProcessInstaller = new ServiceProcessInstaller();
            this.AMSServerInstaller = new ServiceInstaller();
            // 
            // AMSServerProcessInstaller
            // 
            this.AMSServerProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.AMSServerProcessInstaller.Password = null;
            this.AMSServerProcessInstaller.Username = null;
            // 
            // AMSServerInstaller
            // 
            this.AMSServerInstaller.Description = "Provides media location and management services";
            this.AMSServerInstaller.DisplayName = "AMS Media Server";
            this.AMSServerInstaller.ServiceName = "AMS_Media_Server";
            this.AMSServerInstaller.ServicesDependedOn = new string[] {
        "LanmanServer",
        "AMS_IWS_License_Agent"};
            this.AMSServerInstaller.StartType = ServiceStartMode.Automatic;
            this.AMSServerInstaller.AfterInstall += new InstallEventHandler(this.AMSServerInstaller_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
        this.AMSServerProcessInstaller,
        this.AMSServerInstaller});

        }

        #endregion
    }
}
