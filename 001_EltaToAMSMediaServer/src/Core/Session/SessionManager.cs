/*
 * Keeps an in-memory table of client sessions keyed by the SessionID's string form, creating them
 * on demand and removing them on request. Find and Drop both reject null or invalid ids before
 * touching the table. Every access to the dictionary is made under a lock on it, so concurrent
 * service calls can share one manager. Each successful lookup refreshes the session's
 * LastActivity, and outcomes are reported through Log, which discards messages below LogFilter.
 */
using System;
using System.Collections.Generic;

using Alvotor.Logging;

namespace EltaTo.AMS.MediaServer.Core.Session
{
	public class SessionManager
	{
		private Dictionary<string, CommunicationSession> _sessions = new Dictionary<string, CommunicationSession>();
		private LogMessageSource _logSource = new LogMessageSource("AMS Server", "Session Manager");
		public LogLevel _logFilter = LogLevel.Warning;

		public SessionManager()
		{
		}

		public LogMessageSource LogSource
		{
			get { return _logSource; }
			set { _logSource = value; }
		}

		public LogLevel LogFilter
		{
			get { return _logFilter; }
			set { _logFilter = value; }
		}

		protected void Log(string message, LogLevel level = LogLevel.Debug)
		{
			if (level < _logFilter)
				return;

			Logger.GetInstance(Logger.INSTANCE_DEFAULT).Log(new LogMessage(_logSource, message, level, -1));
		}

		public CommunicationSession Find(SessionID clientId, bool allowCreate = true)
		{
			if (clientId == null)
				return null;

			if (!clientId.IsValid())
				return null;

			var key = clientId.ToString();
			CommunicationSession session = null;
			var created = false;

			lock (_sessions)
			{
				// With allowCreate false and no entry, nothing is added, TryGetValue fails, a
				// warning is logged and null is returned.
				if (!_sessions.ContainsKey(key) && allowCreate)
				{
					_sessions.Add(key, new CommunicationSession(clientId));
					created = true;
				}

				if (_sessions.TryGetValue(key, out session))
				{
					session.LastActivity = DateTime.Now;

					if (created)
						Log("Created new session \"" + session.Id + "\"", LogLevel.Debug);
					else
						Log("Using establisted session \"" + session.Id + "\"", LogLevel.Debug);
				}
				else
				{
					Log("Unable to find or create session.", LogLevel.Warning);
				}
			}

			return session;
		}

		public void Drop(SessionID clientId, string reason = "")
		{
			if (clientId == null)
				return;

			if (!clientId.IsValid())
				return;

			lock (_sessions)
			{
				// Removing an absent key does nothing, yet the drop is still logged below.
				_sessions.Remove(clientId.ToString());
			}

			if (string.IsNullOrEmpty(reason))
			{
				Log("Dropped session \"" + clientId + "\"", LogLevel.Debug);
				return;
			}

			Log("Dropped session \"" + clientId + "\" (" + reason + ")", LogLevel.Debug);
		}
	}
}
