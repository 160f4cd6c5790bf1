using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Alvotor.AppCtrl.MediaPlayerClassic {
	/// <summary>
	/// Runs MPC on one file and drives it through its web interface on this machine
	/// (http://127.0.0.1:&lt;WebServerPort&gt;/command.html, enabled by MPCSettings.ResetDefaults);
	/// the port comes from the player's settings file, 13579 when it has none.
	/// </summary>
	public class MPCControl : IDisposable {

		public delegate void ClosedDelegate(object sender, Exception ex);

		/// <summary>
		/// The player's port when its settings file names none.
		/// </summary>
		private const int DefaultWebServerPort = 13579;

		private readonly object _locker = new object();
		private readonly int _port;
		private Process _player;
		private Timer _playTimer;
		private ClosedDelegate _onClosed;

		/// <summary>
		/// True while the player process runs.
		/// </summary>
		public bool Running { get { lock (_locker) { return _player != null; } } }

		/// <summary>
		/// Raised once when the player has exited (on a thread-pool thread).
		/// </summary>
		public event ClosedDelegate OnClosed {
			add { lock (_locker) { _onClosed += value; } }
			remove { lock (_locker) { _onClosed -= value; } }
		}

		/// <summary>
		/// Starts the player on the file; after initialPlayCommandDelay seconds it is told to play.
		/// Auto takes the installed version.
		/// </summary>
		public MPCControl(MPCVersion version, FileInfo file, int initialPlayCommandDelay) {
			if (file == null) { throw new ArgumentNullException("file"); }
			if (version == MPCVersion.Auto) { version = MPCVersionHelper.AutoDetect(); }

			FileInfo executable = Constants.Executable(version);
			if (!executable.Exists) { throw new ArgumentException("Unable to find MPC at " + executable.FullName); }

			MPCSettings settings = new MPCSettings(version);
			_port = (settings.Exists && settings.Ini.HasKey("Settings", "WebServerPort")) ? settings.Ini.ReadInt("Settings", "WebServerPort") : DefaultWebServerPort;

			lock (_locker) {
				_player = new Process();
				_player.StartInfo.FileName = executable.FullName;
				_player.StartInfo.Arguments = "\"" + file.FullName + "\"";
				_player.StartInfo.UseShellExecute = false;
				_player.EnableRaisingEvents = true;
				_player.Exited += _player_Exited;
				_player.Start();
			}

			_playTimer = new Timer(state => SendCommand(Command.Transport_Play), null,
				TimeSpan.FromSeconds(Math.Max(0, initialPlayCommandDelay)), TimeSpan.FromMilliseconds(-1));
		} // MPCControl.

		/// <summary>
		/// Sends one command id to the player; false when it could not be delivered.
		/// </summary>
		public bool SendCommand(Command command) {
			return Send("wm_command=" + ((int)command).ToString());
		} // SendCommand.

		/// <summary>
		/// Seeks to "hh:mm:ss" or to a percentage such as "50%".
		/// </summary>
		public bool GotoPosition(string position) {
			if (String.IsNullOrEmpty(position)) { return false; }
			if (position.EndsWith("%")) {
				return Send("wm_command=-1&percent=" + Uri.EscapeDataString(position.TrimEnd('%')));
			}
			return Send("wm_command=-1&position=" + Uri.EscapeDataString(position));
		} // GotoPosition.

		/// <summary>
		/// Tells the player to exit.
		/// </summary>
		public void SendQuit() {
			SendCommand(Command.Exit);
		} // SendQuit.

		private bool Send(string query) {
			if (!Running) { return false; }
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + _port.ToString() + "/command.html?" + query);
				request.Timeout = 5000;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
					return response.StatusCode == HttpStatusCode.OK;
				}
			}
			catch (WebException) {
				return false;
			}
		} // Send.

		private void _player_Exited(object sender, EventArgs e) {
			ClosedDelegate todo;
			lock (_locker) {
				if (_player == null) { return; }
				_player = null;
				todo = _onClosed;
			}
			if (_playTimer != null) { _playTimer.Dispose(); }
			if (todo != null) { todo(this, null); }
		} // _player_Exited.

		/// <summary>
		/// Tells the player to exit; if it still runs 5 s later, it is killed.
		/// </summary>
		public void Dispose() {
			if (_playTimer != null) { _playTimer.Dispose(); }
			Process player;
			lock (_locker) { player = _player; }
			if (player == null) { return; }

			SendQuit();
			try {
				if (!player.WaitForExit(5000)) { player.Kill(); }
			}
			catch (InvalidOperationException) {
				// exited meanwhile
			}
		} // Dispose.

	} // MPCControl.

} //namespace.
