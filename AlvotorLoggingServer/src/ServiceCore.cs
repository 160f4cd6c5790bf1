using System.ComponentModel;
using System.ServiceProcess;
using Alvotor.Logging.Server.Core;

namespace Alvotor.Logging.Server
{
    public class ServiceCore : ServiceBase
    {
        private IContainer components = null;

        /// <summary>
        /// Only this call passes the data location; OnStart and OnStop use the instance created here.
        /// </summary>
        public ServiceCore()
        {
            this.InitializeComponent();
            // Set and initiate the core instance
            ServerCore.GetInstance(ServerCore.DataLocation);
        }
        protected override void OnStart(string[] args)
        {
            // Begin the Log Server Core
            ServerCore.GetInstance(null).Start();
        }
        protected override void OnStop()
        {
            // Stop the Log Server Core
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

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "AlvotorLogServer";
        }
        #endregion
    }
}
