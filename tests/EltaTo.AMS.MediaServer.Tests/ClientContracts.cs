using System;
using System.Collections.Generic;
using System.ServiceModel;
using EltaTo.AMS.MediaServer.Core;
using EltaTo.IWS.ClientTools;
using EltaTo.Storage;

namespace EltaTo.AMS.MediaServer.Tests
{
    // Client views of the server's internal contracts (same names and namespace on the wire).
    [ServiceContract(Name = "IManagementContract", Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface IManagementClient
    {
        [OperationContract] ServerCapabilities GetCapabilities();
    }

    [ServiceContract(Name = "IMgrSignInContract", Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface ISignInClient
    {
        [OperationContract] void SignIn(SessionID clientId, string userName, string password);
        [OperationContract] void SignOut(SessionID clientId);
    }

    [ServiceContract(Name = "IMgrStorageContract", Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface IStorageClient
    {
        [OperationContract] StorageLocationReport GetStorageReport();
        [OperationContract] StorageLocation SelectStorageLocation(MediaKind mediaType, ulong mediaSizeInBytes);
        [OperationContract] List<StorageLocation> SelectStorageLocations(MediaKind mediaType, ulong mediaSizeInBytes);
        [OperationContract] void CleanAllStorage();
    }

    [ServiceContract(Name = "IIdentifyContract", Namespace = "http://www.mediasystem.example/ams/2012/08")]
    public interface IIdentifyClient
    {
        [OperationContract] IWSServerAddress GetVideoIdentificationCredentials();
        [OperationContract] void UpdateVideoMetadata_OfMedium(Guid mediumGuid, bool forceReidentification);
    }

    public static class Wcf
    {
        public static T Client<T>(string endpoint)
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = 10000000;
            return new ChannelFactory<T>(binding, new EndpointAddress(
                "http://127.0.0.1:" + ServerFixture.WcfPort + "/ams/akemi/management/" + endpoint)).CreateChannel();
        }
    }
}
