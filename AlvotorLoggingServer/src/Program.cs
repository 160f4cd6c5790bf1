using System.ServiceProcess;

namespace Alvotor.Logging.Server
{
    static class Program
    {
        static void Main()
        {
            // Blocks until the service stops. The core is set up while ServiceCore is constructed.
            ServiceBase.Run(new ServiceBase[] { new ServiceCore() });
        }
    }
}
