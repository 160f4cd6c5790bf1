/*
 * Holds one client's session: the SessionID it was created for and the time it was last used, both
 * freely settable.
 */
using System;

namespace EltaTo.AMS.MediaServer.Core.Session
{
	public class CommunicationSession
	{
		private SessionID _id;
		private DateTime _lastActivity = DateTime.MinValue;

		public CommunicationSession(SessionID clientId = null)
		{
			Id = clientId;
		}

		public SessionID Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public DateTime LastActivity
		{
			get { return _lastActivity; }
			set { _lastActivity = value; }
		}
	}
}
