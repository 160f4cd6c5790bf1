/*
 * Windows service shell that passes its start and stop events to the ServerCore singleton. The
 * constructor first calls GetInstance with the license agent's common data location. OnStart and
 * OnStop later call GetInstance with null and start or stop what it returns, so they rely on that
 * constructor call having come first.
 */
using System.ComponentModel;
using System.ServiceProcess;
using EltaTo.IWS.LicenseAgent.Core;


namespace EltaTo.IWS.LicenseAgent
{
    public class ServiceCore : ServiceBase
    {
        private IContainer components = null;
        public ServiceCore()
        {
            this.InitializeComponent();
            // Set and initiate the core instance
            ServerCore.GetInstance(DataLocations.Common(DataLocations.LICENSE_AGENT));
        }
        protected override void OnStart(string[] args)
        {
            // Begin the License Agent Server Core
            ServerCore.GetInstance(null).Start();
        }
        protected override void OnStop()
        {
            // Stop the License Agent Server Core
            ServerCore.GetInstance(null).Stop();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Same service name that ProjectInstaller registers, so the installed entry and the
        /// running service agree.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "AMS_IWS_License_Agent";
        }
        #endregion

    }
}
