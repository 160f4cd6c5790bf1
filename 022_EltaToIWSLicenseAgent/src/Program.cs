/*
 * Hands a single ServiceCore to the service control manager, which runs it until the service
 * stops.
 */
using System.ServiceProcess;
using EltaTo.IWS.LicenseAgent.Core;

namespace EltaTo.IWS.LicenseAgent
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new ServiceCore() });
        }
    }
}
