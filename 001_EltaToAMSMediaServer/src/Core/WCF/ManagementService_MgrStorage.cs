/*
 * Passes storage requests to ServerCore's Storage, adding settings from Config where the call
 * needs them. The configured WriteStrategy is supplied when choosing where media of a given kind
 * and size should go, and the configured StorageLocations when cleaning.
 */
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Core.WCF;
#region Include Packages

using System.Collections.Generic;
using Alvotor.Logging;
using EltaTo.Storage;

#endregion

namespace EltaTo.AMS.MediaServer.Core.WCF
{
	public partial class ManagementService : IMgrStorageContract
	{
		#region Storage

		public StorageLocationReport GetStorageReport()
		{
			return ServerCore.GetInstance().Storage.GetStorageReport();
		}

		public StorageLocation SelectStorageLocation(MediaKind mediaType, ulong mediaSizeInBytes)
		{
			return ServerCore.GetInstance().Storage.SelectLocation(
				  ServerCore.GetInstance().Config.WriteStrategy
				, mediaType
				, mediaSizeInBytes
				);
		}

		/// <summary>
		/// Same inputs as SelectStorageLocation, but returns the list from SelectLocations instead
		/// of a single location.
		/// </summary>
		public List<StorageLocation> SelectStorageLocations(MediaKind mediaType, ulong mediaSizeInBytes)
		{
			return ServerCore.GetInstance().Storage.SelectLocations(
				  ServerCore.GetInstance().Config.WriteStrategy
				, mediaType
				, mediaSizeInBytes
				);
		}

		public void CleanAllStorage()
		{
			ServerCore.GetInstance().Storage.Clean(ServerCore.GetInstance().Config.StorageLocations);
		}

		#endregion
	}
}
