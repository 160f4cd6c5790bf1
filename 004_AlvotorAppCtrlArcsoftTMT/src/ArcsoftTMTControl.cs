using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Alvotor.Win32.WindowHandles;
using Alvotor.Win32.WindowMessages;

namespace Alvotor.AppCtrl.ArcsoftTMT
{
	/// <summary>
	/// Runs ArcSoft TotalMedia Theatre on one file and drives it: keys go to its window as
	/// WM_KEYDOWN/WM_KEYUP, commands as the command-line switches of <c>CommandHelper</c> handed to
	/// the player's executable (the running instance takes them), quit as WM_CLOSE.
	/// </summary>
	public class ArcsoftTMTControl : IDisposable
	{
		#region Types

		public delegate void ClosedDelegate(object sender, Exception ex);

		#endregion

		#region Fields

		private readonly object _locker = new object();
		private readonly FileInfo _executable;
		private Process _player;
		private Timer _playTimer;
		private ClosedDelegate _onClosed;

		private const int SW_MAXIMIZE = 3;

		#endregion

		#region Properties

		/// <summary>
		/// True while the player process runs.
		/// </summary>
		public bool Running
		{
			get
			{
				lock (_locker)
				{
					return _player != null;
				}
			}
		}

		/// <summary>
		/// The player's main window, IntPtr.Zero while it has none.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				lock (_locker)
				{
					if (_player == null)
						return IntPtr.Zero;
					_player.Refresh();
					return _player.MainWindowHandle;
				}
			}
		}

		/// <summary>
		/// Raised once when the player has exited (on a thread-pool thread).
		/// </summary>
		public event ClosedDelegate OnClosed
		{
			add { lock (_locker) { _onClosed += value; } }
			remove { lock (_locker) { _onClosed -= value; } }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Starts the player on the file; after initialPlayCommandDelay seconds it is told to play.
		/// Auto takes the installed version.
		/// </summary>
		public ArcsoftTMTControl(ArcsoftTMTVersion version, FileInfo file, int initialPlayCommandDelay)
		{
			if (file == null)
				throw new ArgumentNullException("file");
			if (version == ArcsoftTMTVersion.Auto)
				version = ArcsoftTMTVersionHelper.AutoDetect();

			_executable = Constants.Executable(version);
			if (_executable == null)
				throw new ArgumentException("Unable to find ArcSoft TotalMedia Theatre (" + version + ")");

			lock (_locker)
			{
				_player = new Process();
				_player.StartInfo.FileName = _executable.FullName;
				_player.StartInfo.Arguments = "\"" + file.FullName + "\"";
				_player.StartInfo.UseShellExecute = false;
				_player.EnableRaisingEvents = true;
				_player.Exited += _player_Exited;
				_player.Start();
			}

			_playTimer = new Timer(state => SendCommand(Command.Play, null), null,
				TimeSpan.FromSeconds(Math.Max(0, initialPlayCommandDelay)), TimeSpan.FromMilliseconds(-1));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Presses and releases a key in the player's window.
		/// </summary>
		public void SendKeyPress(Key key)
		{
			IntPtr handle = Handle;
			if (handle == IntPtr.Zero)
				return;
			WindowMessageTool.PostMessage(handle, Constants.WM_KEYDOWN, new IntPtr((int)key), IntPtr.Zero);
			WindowMessageTool.PostMessage(handle, Constants.WM_KEYUP, new IntPtr((int)key), IntPtr.Zero);
		}

		/// <summary>
		/// Hands one command (with its parameter, see <c>CommandHelper</c>) to the running player.
		/// </summary>
		public void SendCommand(Command command, Object parameter)
		{
			if (!Running)
				return;
			string arguments = CommandHelper.ToParameters(command, parameter);
			if (String.IsNullOrEmpty(arguments))
				return;

			using (Process process = new Process())
			{
				process.StartInfo.FileName = _executable.FullName;
				process.StartInfo.Arguments = arguments;
				process.StartInfo.UseShellExecute = false;
				process.Start();
			}
		}

		/// <summary>
		/// Asks the player to close its window.
		/// </summary>
		public void SendQuit()
		{
			IntPtr handle = Handle;
			if (handle == IntPtr.Zero)
				return;
			WindowMessageTool.PostMessage(handle, Constants.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// Maximizes the player's window.
		/// </summary>
		public void Maximize()
		{
			IntPtr handle = Handle;
			if (handle == IntPtr.Zero)
				return;
			WindowHandleTool.ShowWindow(handle, SW_MAXIMIZE);
		}

		private void _player_Exited(object sender, EventArgs e)
		{
			ClosedDelegate todo;
			lock (_locker)
			{
				if (_player == null)
					return;
				_player = null;
				todo = _onClosed;
			}
			if (_playTimer != null)
				_playTimer.Dispose();

			if (todo != null)
				todo(this, null);
		}

		/// <summary>
		/// Closes the player; if it is still running 5 s later, it is killed.
		/// </summary>
		public void Dispose()
		{
			if (_playTimer != null)
				_playTimer.Dispose();

			Process player;
			lock (_locker)
			{
				player = _player;
			}
			if (player == null)
				return;

			SendQuit();
			try
			{
				if (!player.WaitForExit(5000))
					player.Kill();
			}
			catch (InvalidOperationException)
			{
				// exited meanwhile
			}
		}

		#endregion
	}
}
