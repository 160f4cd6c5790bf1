using System;
using System.Diagnostics;
using System.IO;
using Alvotor.Win32.WindowMessages;

namespace Alvotor.AppCtrl.DVDFabPlayer
{
	/// <summary>
	/// Runs the DVDFab player on one file and drives it with key presses in its main window.
	/// </summary>
	public class DVDFabPlayerControl : IDisposable
	{
		public delegate void ClosedDelegate(object sender, Exception ex);

		private const uint WM_KEYDOWN = 0x0100;
		private const uint WM_KEYUP = 0x0101;
		private const uint WM_CLOSE = 0x0010;

		private readonly object _locker = new object();
		private Process _player;
		private ClosedDelegate _onClosed;

		public bool Running { get { lock (_locker) { return _player != null; } } }

		/// <summary>
		/// Raised once when the player has exited (on a thread-pool thread).
		/// </summary>
		public event ClosedDelegate OnClosed
		{
			add { lock (_locker) { _onClosed += value; } }
			remove { lock (_locker) { _onClosed -= value; } }
		}

		public DVDFabPlayerControl(DVDFabPlayerVersion version, FileInfo file)
		{
			if (file == null)
				throw new ArgumentNullException("file");
			FileInfo executable = DVDFabPlayerVersionHelper.Executable(version);
			if (executable == null)
				throw new ArgumentException("Unable to find DVDFab player");

			lock (_locker)
			{
				_player = new Process();
				_player.StartInfo.FileName = executable.FullName;
				_player.StartInfo.Arguments = "\"" + file.FullName + "\"";
				_player.StartInfo.UseShellExecute = false;
				_player.EnableRaisingEvents = true;
				_player.Exited += _player_Exited;
				_player.Start();
			}
		}

		private IntPtr Handle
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
		/// Presses and releases the command's key in the player's window.
		/// </summary>
		public void SendCommand(Command command)
		{
			IntPtr handle = Handle;
			if (handle == IntPtr.Zero)
				return;
			WindowMessageTool.PostMessage(handle, WM_KEYDOWN, new IntPtr((int)command), IntPtr.Zero);
			WindowMessageTool.PostMessage(handle, WM_KEYUP, new IntPtr((int)command), IntPtr.Zero);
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
			if (todo != null)
				todo(this, null);
		}

		/// <summary>
		/// Closes the player's window; if it still runs 5 s later, it is killed.
		/// </summary>
		public void Dispose()
		{
			Process player;
			lock (_locker) { player = _player; }
			if (player == null)
				return;

			IntPtr handle = Handle;
			if (handle != IntPtr.Zero)
				WindowMessageTool.PostMessage(handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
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
	}
}
