/*
 * Exposes the management WCF service as one class split across files, each part implementing a
 * contract and forwarding to the ServerCore singleton; UseSynchronizationContext false keeps calls
 * off any captured synchronization context.
 */
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Storage;
using EltaTo.Media.Video;
#region Include Packages


using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using EltaTo.AMS.MediaServer.Core.Session;
using EltaTo.AMS.MediaServer.Video.Identification;
using Alvotor.Logging;

#endregion

namespace EltaTo.AMS.MediaServer.Core.WCF
{
	[ServiceBehavior(UseSynchronizationContext = false)]
	public partial class ManagementService :
		  IManagementContract
		, IMgrSignInContract
		, IMgrVBrowseContract, IMgrVEditContract
		, IMiscDataContract, IMgrStorageContract
		, IIdentifyContract
	{
		/// <summary>
		/// Upper bound on page size; the list methods clamp count to this.
		/// </summary>
		private int maxcount = 100;
		private int delay = 0;
		private int auxdelay = 0;

		public ManagementService()
		{
		}

		public ServerCapabilities GetCapabilities()
		{
			return ServerCore.GetInstance().Capabilities;
		}
	}
}
