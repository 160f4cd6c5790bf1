using System;
using System.Collections.Generic;
using System.Threading;
using EltaTo.Media.Video;
using Alvotor.Logging;
using EltaTo.AMS.MediaServer.Video.Database;

namespace EltaTo.AMS.MediaServer.Video.Database
{
	public class VExpirationMonitor : IDisposable
	{
		volatile int _delayInSeconds;
		System.TimeSpan _window;
		DateTime _time;
		TimeSpan _soon;
		VDatabase _database;

		object _locker;

		#region Public Properties

		/// <summary>
		/// Time to wait, in seconds, before starting the monitoring
		/// </summary>
		public int DelayInSeconds
		{
			get { return _delayInSeconds; }
			set { _delayInSeconds = value; }
		}

		/// <summary>
		/// Time windows when expiration occurs
		/// </summary>
		public System.TimeSpan Window
		{
			get { return _window; }
			set 
			{ 
				lock(_locker)
				{
					if(value.Hours<1 || value.Hours>23)
						_window = new TimeSpan(2,0,0);
					else
						_window = value;
				}
			}
		}

		/// <summary>
		/// Time when expiration monitoring starts in the above window.
		/// Only the time component is used!
		/// </summary>
		public DateTime Time
		{
			get { return _time; }
			set 
			{ 
				lock(_locker)
				{
					_time = value;
				}
			}
		}
		
		/// <summary>
		/// Time considered 'close to expiration as per local date' when giving
		/// out warning;
		/// </summary>
		public TimeSpan Soon
		{
			get{ return _soon; }
			set{ 
				lock(_locker){
					if(value.Days<1)
						_soon = new TimeSpan(1,0,0,0);
					else
						_soon = value;
				}
			}
		}

		#endregion

		#region Logging

		LogMessageSource _logSource;
		public LogMessageSource LogSource
		{
			get { return _logSource; }
			set { _logSource = value; }
		}
		public LogLevel _logFilter;
		public LogLevel LogFilter
		{
			get { return _logFilter; }
			set { _logFilter = value; }
		}

		protected void Log(string message, LogLevel level = LogLevel.Info)
		{
			if (level < _logFilter) return;
			Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
		}

		#endregion

		public VExpirationMonitor(VDatabase vdatabase)
		{
			_delayInSeconds = 5;
			_window = new System.TimeSpan(2, 0, 0);
			_time = DateTime.MinValue.Date.Add(_window);
			_soon = new TimeSpan(1, 0, 0, 0);

			_locker = new object();

			_logSource = new LogMessageSource("AMS/Cybevan", "Video Expiration Monitor");
			_logFilter = LogLevel.Warning;

			_database = vdatabase;
		}

		// Thread execution
		#region Thread management
			Thread _thread;
			volatile bool _running=false;

			/// <summary>
			/// Start monitoring.
			/// </summary>
			public void Start()
			{
				// Already running
				InternalStop();
				// Thread
				_thread = new Thread(this.Execute);
				_thread.IsBackground = true;
				_thread.Priority = ThreadPriority.BelowNormal;
				_thread.Start();
			}
			public bool IsRunning { get {return _running; } }

			// Internal stop: Interrupt the thread. Don't sync.
			private void InternalStop()
			{
				if( _thread != null)
				{
					_thread.Interrupt();
					_thread = null;
				}
				_running = false;
			}

			/// <summary>
			/// Request termination
			/// </summary>
			public void Stop()
			{
				InternalStop();
			}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.Stop();
		}

		#endregion


		public void Execute()
		{
			///////////   Delay   ///////////

			try
			{
				// Log start of expiration monitoring
				Log("Monitoring begins in " + DelayInSeconds.ToString() + " seconds.", LogLevel.Info);
				// Delay execution
				lock (this) { Thread.Sleep(DelayInSeconds * 1000); }
			}
			catch (ThreadInterruptedException e)
			{
				// Log cancellation of monitoring
				Log("Monitoring cancelled (" + e.Message + ").", LogLevel.Warning);
				return;
			}

			///////////   Monitor  ///////////
			// Log start of expiration monitoring
			Log("Monitoring every day starting at "+Time.ToShortTimeString()+" within "+Window.ToString()+".", LogLevel.Info);
			
			////// Check for item //////
			_running = true;
			while (true)
			{
				// Copy configuration as quickly as possible
				TimeSpan start, stop, now, soon;
				lock (_locker)
				{
					start = Time.TimeOfDay;
					stop = Time.TimeOfDay.Add(Window);
					now = DateTime.Now.TimeOfDay;
					soon = Soon;
				}

				// Check
				if (start <= now && now < stop)
				{
					///////////   Expiration   ///////////
					Log("Checking for expired video programs...");
					List<VProgram> expired = _database.ListExpiringPrograms(null);
					if (expired != null && expired.Count > 0)
					{
						foreach (VProgram p in expired)
						{
							Log("Deleting " + p.TitleDisplay + "...", LogLevel.Warning);
							_database.DeleteProgram(p.Guid, true);
						}
					}
					else
					{
						Log("No programs have expired.");
					}

					///////////   Soon   ///////////
					Log("Checking for soon to expire video programs...");
					expired = _database.ListExpiringPrograms(soon);
					if (expired != null && expired.Count > 0)
					{
						foreach (VProgram p in expired)
						{
							Log(p.TitleDisplay + " will expire within " + soon, LogLevel.Warning);
						}
					}
					else
					{
						Log("No programs expiring soon.");
					}
				}

				// Wait until the next check or exit
				try
				{
					TimeSpan wait;
					lock (_locker) { wait = _window.Subtract(new TimeSpan(0, 5, 0)); }
					Thread.Sleep(wait);
				}
				catch (ThreadInterruptedException e)
				{
					// Log end of monitoring
					Log("Video expiration monitoring stopped (" + e.Message + ").", LogLevel.Info);
					break;
				}
			}
		}
	}
}
