/*
 * Starts the process as a Windows service host running one ServiceCore.
 */
using System.ServiceProcess;

namespace EltaTo.AMS.MediaServer
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new ServiceCore() });
        }
    }
}
