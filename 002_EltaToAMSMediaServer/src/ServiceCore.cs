using System.IO;
using System.ServiceProcess;
using EltaTo.AMS.MediaServer.Core;
using System.Timers;
using System.ComponentModel;

namespace EltaTo.AMS.MediaServer
{
    public class ServiceCore : ServiceBase
    {
        private IContainer components;

        public ServiceCore()
        {
            this.InitializeComponent();
            // Paths are rooted at the executable's folder, because a service's working directory
            // is not its install folder.
            // The executable is this assembly: a service host (e.g. Mono's) may be the process's main module.
            FileInfo fi = new FileInfo(typeof(ServiceCore).Assembly.Location);
            // This first call supplies the paths; later calls pass null and rely on the instance
            // made here.
            ServerCore c = ServerCore.GetInstance(new DirectoryInfo(fi.DirectoryName), DataLocations.Common(DataLocations.AKEMI));
        }

        protected override void OnStart(string[] args)
        {
            System.Timers.Timer timer = new System.Timers.Timer(5000); //5 sec.  This should get us past the waiting period
            timer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
            {
                // The timer repeats by default, so without this Stop the core would be started
                // again every 5 seconds.
                timer.Stop();
                ServerCore c = ServerCore.GetInstance(null, null);
                c.Start();
            });
            timer.Start();
        }

        protected override void OnStop()
        {
            ServerCore.GetInstance(null, null).Stop();
        }

        protected override void OnShutdown()
        {
            ServerCore.GetInstance(null, null).Stop();
            base.OnShutdown();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Akemi Media Server";
        }
    }
}
