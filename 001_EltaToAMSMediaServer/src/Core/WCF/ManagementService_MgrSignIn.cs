/*
 * Signs management clients in and out. SignIn checks the session id and credentials, reporting
 * each failure as a FaultException the WCF client receives, then creates or refreshes the session.
 * SignOut drops it.
 */
using EltaTo.AMS.MediaServer.Core.WCF.Contracts;
using EltaTo.AMS.MediaServer.Core.WCF;
#region Include Packages

using System.ServiceModel;

using EltaTo.AMS.MediaServer.Core.Session;

#endregion

namespace EltaTo.AMS.MediaServer.Core.WCF
{
	public partial class ManagementService : IMgrSignInContract
	{
		#region Sign In / Out

		public void SignIn(SessionID clientId, string userName, string password)
		{
			if (clientId == null)
			{
				throw new FaultException("Client Identification is required.");
			}

			if (!clientId.IsValid())
			{
				throw new FaultException("Client Identification is invalid.");
			}

			// Only null is rejected here; empty strings go on to Authenticate.
			if (userName == null)
			{
				throw new FaultException("User Name is required.");
			}

			if (password == null)
			{
				throw new FaultException("Password is required.");
			}

			if (!ServerCore.GetInstance().Authenticate(userName, password))
			{
				throw new FaultException("User Name or Password not accepted.");
			}

			// The returned session is discarded; the call is made for its side effect of creating
			// the entry or updating LastActivity.
			ServerCore.GetInstance().SessionManager.Find(clientId);
		}

		public void SignOut(SessionID clientId)
		{
			if (clientId == null)
			{
				return;
			}

			if (!clientId.IsValid())
			{
				return;
			}

			ServerCore.GetInstance().SessionManager.Drop(clientId, "Client departed");
		}

		#endregion
	}
}
