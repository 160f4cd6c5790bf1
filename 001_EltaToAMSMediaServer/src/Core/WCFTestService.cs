/*
 * Test endpoint that echoes the input string with the WCF session id; PerSession gives each client
 * session its own instance.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace EltaTo.AMS.MediaServer.Core
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, UseSynchronizationContext = false)]
    public class WCFTestService : IWCFTestService
    {
        public string SimpleTest1(string inStr)
        {
            return "This is a WCF test. You asked \"" + inStr + "\". (Session: " + OperationContext.Current.SessionId + ")";
        }
    }
}
