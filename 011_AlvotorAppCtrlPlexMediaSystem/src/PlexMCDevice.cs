/*
 * Launches the Plex Media Center executable found under Program Files (x86) and forwards
 * remote-control commands to it as HTTP GET requests. SendCommand queues a Transmission and
 * signals _event, and the background thread running Perform wakes, dequeues one command, builds
 * the player URL and sends it. When the process exits, _plex_Exited clears _plex, interrupts the
 * sender thread and raises OnPlexMCClosed. GetInstance uses that event to drop the singleton, so a
 * later call starts Plex again.
 */
using System;
using System.Collections.Generic;
using Alvotor.Logging;
using System.IO;
using Alvotor.Utilities.Extensions;
using System.Net;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace Alvotor.AppCtrl.PlexMediaSystem
{
	public class PlexMCDevice : IDisposable
	{
		#region Destructeur

		/// <summary>
		/// Kills the process at once, then starts a background thread that retries Kill after five
		/// seconds under _locker; if the Exited handler has already run, _plex is null and the
		/// retry does nothing.
		/// </summary>
		public void Dispose()
		{
			if (null != _plex)
			{
				_plex.Kill();
			}

			// Si Plex ne se ferme pas, on attends 5 sec avant de forcer la fermeture
			Thread end = new Thread(() => 
			{
				try
				{
					Thread.Sleep(5 * 1000);

					lock (_locker)
					{
						if (null != _plex)
						{
							_plex.Kill();
						}
					}
				}
				catch {}
			});
			end.IsBackground = true;
			end.Start();
		}

		#endregion

		#region Singleton

		// Instance unique de PlexMCDevice
		private static PlexMCDevice _singleton = null;

		/// <summary>
		/// The first call constructs the device, which starts Plex and throws ArgumentException
		/// when Plex.exe is absent.
		/// </summary>
		public static PlexMCDevice GetInstance()
		{
			if (_singleton == null)
			{
				_singleton = new PlexMCDevice();
				_singleton.OnPlexMCClosed += () =>
				{
					_singleton = null;
				};
			}

			return _singleton;
		}

		/// <summary>
		/// Reports only whether a singleton exists; it does not query the process.
		/// </summary>
		public static bool IsRunning()
		{
			return (null != _singleton);
		}

		/// <summary>
		/// Forgets the instance immediately rather than waiting for the Exited event.
		/// </summary>
		public static void Terminate()
		{
			if (null == _singleton)
				return;

			_singleton.Dispose();
			_singleton = null;
		}

		/// <summary>
		/// Looks for Plex.exe under Program Files (x86)\Plex\Plex Media Center, returning null at
		/// the first missing folder or file.
		/// </summary>
		public static FileInfo PlexExecutable()
		{
			DirectoryInfo programFiles = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
			if (! programFiles.Exists)
				return null;

			DirectoryInfo plex = programFiles.GetDirectoryInfo("Plex");
			if (! plex.Exists)
				return null;

			DirectoryInfo plexMediaCenter = plex.GetDirectoryInfo("Plex Media Center");
			if (! plexMediaCenter.Exists)
				return null;

			FileInfo plexExe = plexMediaCenter.GetFileInfo("Plex.exe");
			if (! plexExe.Exists)
				return null;

			return plexExe;
		}

		#endregion

		#region Propriétés

		/// <summary>
		/// A null assignment falls back to loopback, so queued transmissions carry a server
		/// address.
		/// </summary>
		public IPAddress ServerAddress
		{
			get { return _serverAddress; }
			set
			{
				_serverAddress = value;
				if (null == _serverAddress)
				{
					_serverAddress = IPAddress.Loopback;
				}
			}
		}

		/// <summary>
		/// Null or empty falls back to the machine name, which becomes the player segment of the
		/// URL.
		/// </summary>
		public string ClientName
		{
			get { return _clientName; }
			set
			{
				_clientName = value;
				if (String.IsNullOrEmpty(_clientName))
				{
					_clientName = Environment.MachineName;
				}
			}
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

		#endregion

		#region Log

		/// <summary>
		/// A message is written only when its level is not below _logFilter, which defaults to
		/// Warning.
		/// </summary>
		protected void Log(string message, LogLevel level = LogLevel.Information)
		{
			if (level < _logFilter)
				return;

			Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
		}

		#endregion

		#region Evènements

		// On utilise un objet dédié pour synchroniser
		// les evènements sinon on risque des blocages !
		protected Object EventLocker
		{
			get
			{
				if (null == _eventLocker)
				{
					_eventLocker = new object();
				}

				return _eventLocker;
			}
		}

		// Delegate, évènement et notification pour prévenir d'une fermeture
		public delegate void PlexMCClosedDelegate();
		protected PlexMCClosedDelegate _onPlexMCClosed;
		public event PlexMCClosedDelegate OnPlexMCClosed
		{
			add
			{
				lock (EventLocker)
				{
					_onPlexMCClosed += value;
				}
			}

			// Removing null clears every handler at once.
			remove
			{
				lock (EventLocker)
				{
					if (null == value)
					{
						_onPlexMCClosed = null;
					}
					else
					{
						_onPlexMCClosed -= value;
					}
				}
			}
		}

		/// <summary>
		/// Copies the delegate under the lock and invokes it outside, so handlers may subscribe or
		/// unsubscribe without waiting on EventLocker.
		/// </summary>
		protected virtual void NotifyOnPlexMCClosed()
		{
			PlexMCClosedDelegate evt;

			lock (EventLocker)
			{
				evt = _onPlexMCClosed;
			}

			if (evt != null)
			{
				evt();
			}
		}

		#endregion

		#region Variables

		// Gestion de l'envoi des commandes à Plex
		private object _locker = new Object();
		/// <summary>
		/// Each Set releases one WaitOne, and several Sets before a wait count as one, which is why
		/// Perform signals again while commands remain.
		/// </summary>
		private AutoResetEvent _event = new AutoResetEvent(false);
		/// <summary>
		/// Shared by SendCommand callers and the sender thread and only touched under
		/// lock(_commands); 10 is the initial capacity, and SendCommand enforces the limit.
		/// </summary>
		private Queue<Transmission> _commands = new Queue<Transmission>(10);

		// Gestion de Plex
		private Process _plex = null;
		private Thread _sender = null;

		// Adresse serveur de Plex
		private IPAddress _serverAddress = IPAddress.Loopback;
		private string _clientName = Environment.MachineName;

		// Informations de log
		private LogMessageSource _logSource = new LogMessageSource("AppControl", "Plex");
		public LogLevel _logFilter = LogLevel.Warning;

		// Pour la synchronisation des evènements
		private object _eventLocker = new object();

		#endregion

		#region Constructeur

		/// <summary>
		/// Starts the process and the sender thread inside _locker, so an early Exited handler
		/// waits until _sender exists before interrupting it.
		/// </summary>
		public PlexMCDevice()
		{
			// Identification
			FileInfo plexExecutable = PlexExecutable();
			if (null == plexExecutable)
			{
				Log("Unable to find Plex at all...", LogLevel.Error);
				throw new ArgumentException("Unable to find Plex");
			}

			// Vérification
			if (! plexExecutable.Exists)
			{
				Log("Unable to find Plex at \"" + plexExecutable.FullName + "\"", LogLevel.Error);
				throw new ArgumentException("Unable to find Plex");
			}

			lock (_locker)
			{
				// Demarrage de Plex
				_plex = new Process();
				_plex.StartInfo.FileName = plexExecutable.FullName;
				_plex.EnableRaisingEvents = true;
				_plex.Exited += _plex_Exited;
				_plex.Start();
				Log("Plex launched...");

				// Ouverture d'un "canal d'envoi" pour les commandes à Plex
				_sender = new Thread(Perform);
				_sender.IsBackground = true;
				_sender.Start();
			}
		}

		/// <summary>
		/// Interrupting _sender makes its WaitOne throw ThreadInterruptedException, ending Perform;
		/// the closed event is raised after _locker is released.
		/// </summary>
		void _plex_Exited(object sender, EventArgs e)
		{
			lock (_locker)
			{
				_plex = null;

				_sender.Interrupt();

				Log("Plex terminated.");
			}

			NotifyOnPlexMCClosed();
		}

		#endregion

		#region Envoi de commandes

		/// <summary>
		/// Locks _locker then _commands. Returns false once Plex has exited or when more than 10
		/// entries are pending, so up to 11 can wait; true means queued, not delivered.
		/// </summary>
		public bool SendCommand(string command)
		{
			lock (_locker)
			{
				if (null == _plex)
					return false;

				lock (_commands)
				{
					if (_commands.Count > 10)
						return false;

					try
					{
						_commands.Enqueue(new Transmission(ServerAddress, ClientName, command));
						_event.Set();
						return true;
					}
					catch {}
				}
			}

			return false;
		}

		public bool SendAction(PlexAction action)
		{
			return SendCommand(PlexActionHelper.ToString(action));
		}

		#endregion

		#region "Canal" d'envoi vers Plex

		/// <summary>
		/// Captures the server address and client name at queue time, so later property changes do
		/// not alter commands already queued.
		/// </summary>
		private class Transmission
		{
			#region Propriétés

			private IPAddress _serverAddress;
			public IPAddress ServerAddress
			{
				get { return _serverAddress; }
				private set { _serverAddress = value; }
			}

			private string _clientName;
			public string ClientName
			{
				get { return _clientName; }
				private set { _clientName = value; }
			}

			private string _command;
			public string Command
			{
				get { return _command; }
				private set { _command = value; }
			}

			#endregion

			#region Constructeur

			public Transmission(IPAddress serverAddress, string clientName, string command)
			{
				ServerAddress = serverAddress;
				ClientName = clientName;
				Command = command;
			}

			#endregion
		}

		private void Perform()
		{
			while (true)
			{
				try
				{
					_event.WaitOne();

					Transmission next = null;
					lock (_commands)
					{
						while (_commands.Count > 0 && null == next)
						{
							next = _commands.Dequeue();
						}
						// Wake again at once while commands wait, so every queued command is sent.
						if (_commands.Count > 0)
							_event.Set();
					}

					// Drops incomplete transmissions without logging, including empty paths from
					// unmapped actions.
					if ((null == next) || (null == next.ServerAddress) || String.IsNullOrEmpty(next.ClientName) || String.IsNullOrEmpty(next.Command))
						continue;

					// Commande "raw"
					// http://192.168.0.2:32400/system/players/<super pc>/navigation/moveUp

					// Plex envoie les commandes en simple requêtes http
					StringBuilder request = new StringBuilder();
		            request.Append("http://");
		            request.Append(next.ServerAddress.ToString());
		            request.Append(":");
		            request.Append("32400");
		            request.Append("/system/players/");
					request.Append(next.ClientName);
					request.Append("/");
					request.Append(next.Command);

					try
                    {
						// The response body is ignored. A failed request, including an error HTTP
						// status thrown as WebException, is logged as a warning and the loop
						// continues.
						using (var response = (HttpWebResponse)((HttpWebRequest)HttpWebRequest.Create(request.ToString())).GetResponse())
						{
						}
					}
					catch (Exception e)
					{
						Log("Failed to send command (" + next.Command + ") to Plex. (" + e.Message + ")", LogLevel.Warning);
					}
				}
				catch (ThreadInterruptedException ti)
				{
					// Only an interrupt ends the loop.
					Log("Sender thread exited (" + ti.Message + ").");
					break;
				}
			}
		}

		#endregion
	}
}
