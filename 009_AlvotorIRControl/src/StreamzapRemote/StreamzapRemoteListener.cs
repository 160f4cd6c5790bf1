using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Alvotor.IRControl.StreamzapRemote
{
	/// <summary>
	/// One listener per process for the Streamzap remote. Like the MCE listener it reads the
	/// receiver through Windows raw input (WM_INPUT) on a window: each report from the receiver
	/// (USB vendor id 0x0E9C, vendor usage page 0xFF00) carries the button code in its second byte
	/// and raises OnStreamzapButtonPress. The remote has no release, so a held button repeats the
	/// press.
	/// </summary>
	public class StreamzapRemoteListener
	{
		public delegate void StreamzapButtonPressDelegate(StreamzapRemoteListener sender, StreamzapRemoteButtons button);

		private const int STREAMZAP_VID = 0x0E9C;
		private const ushort STREAMZAP_USAGE_PAGE = 0xFF00;

		private static StreamzapRemoteListener _listener;
		private static readonly object _locker = new object();

		private IntPtr _windowHandle = IntPtr.Zero;

		public event StreamzapButtonPressDelegate OnStreamzapButtonPress;

		protected StreamzapRemoteListener()
		{
		}

		public static StreamzapRemoteListener GetInstance()
		{
			lock (_locker)
			{
				if (_listener == null)
					_listener = new StreamzapRemoteListener();
				return _listener;
			}
		}

		/// <summary>
		/// Hooks the window's messages and registers it for the receiver's raw input, also while it
		/// is in the background. The window must have been shown (its HwndSource exists).
		/// </summary>
		public void Start(Window window)
		{
			if (window == null)
				throw new ArgumentNullException("window");

			if (_windowHandle == IntPtr.Zero)
			{
				HwndSource source = PresentationSource.FromVisual(window) as HwndSource;
				source.AddHook(WndProc);
				_windowHandle = source.Handle;
			}
			RawInput.Register(_windowHandle, RawInput.RIDEV_PAGEONLY | RawInput.RIDEV_INPUTSINK, STREAMZAP_USAGE_PAGE, 0);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg != RawInput.WM_INPUT)
				return IntPtr.Zero;

			int vid, pid;
			ushort usagePage;
			byte[] report = RawInput.Read(lParam, out vid, out pid, out usagePage);
			if (report == null || vid != STREAMZAP_VID)
				return IntPtr.Zero;

			StreamzapRemoteButtons button;
			if (TryDecode(report, out button))
			{
				handled = true;
				StreamzapButtonPressDelegate press = OnStreamzapButtonPress;
				if (press != null)
					press(this, button);
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Receiver report: [report id, button code, ...]. Codes outside the button list give false.
		/// </summary>
		public static bool TryDecode(byte[] report, out StreamzapRemoteButtons button)
		{
			button = StreamzapRemoteButtons.Power_Toggle;
			if (report == null || report.Length < 2 || !Enum.IsDefined(typeof(StreamzapRemoteButtons), (int)report[1]))
				return false;
			button = (StreamzapRemoteButtons)report[1];
			return true;
		}

		/// <summary>
		/// The keyboard key a button stands for where it is typed as a key; Key.None otherwise.
		/// </summary>
		public static Key ButtonToKeypress(StreamzapRemoteButtons button)
		{
			switch (button)
			{
				case StreamzapRemoteButtons.KeyPad_0: return Key.D0;
				case StreamzapRemoteButtons.KeyPad_1: return Key.D1;
				case StreamzapRemoteButtons.KeyPad_2: return Key.D2;
				case StreamzapRemoteButtons.KeyPad_3: return Key.D3;
				case StreamzapRemoteButtons.KeyPad_4: return Key.D4;
				case StreamzapRemoteButtons.KeyPad_5: return Key.D5;
				case StreamzapRemoteButtons.KeyPad_6: return Key.D6;
				case StreamzapRemoteButtons.KeyPad_7: return Key.D7;
				case StreamzapRemoteButtons.KeyPad_8: return Key.D8;
				case StreamzapRemoteButtons.KeyPad_9: return Key.D9;
				case StreamzapRemoteButtons.Cursor_Up: return Key.Up;
				case StreamzapRemoteButtons.Cursor_Down: return Key.Down;
				case StreamzapRemoteButtons.Cursor_Left: return Key.Left;
				case StreamzapRemoteButtons.Cursor_Right: return Key.Right;
				case StreamzapRemoteButtons.Cursor_Select: return Key.Enter;
				case StreamzapRemoteButtons.Exit: return Key.Escape;
				case StreamzapRemoteButtons.Transport_Play: return Key.Play;
				case StreamzapRemoteButtons.Transport_Pause: return Key.Pause;
				case StreamzapRemoteButtons.Transport_Stop: return Key.MediaStop;
				case StreamzapRemoteButtons.Transport_Next: return Key.MediaNextTrack;
				case StreamzapRemoteButtons.Transport_Previous: return Key.MediaPreviousTrack;
				case StreamzapRemoteButtons.Volume_Up: return Key.VolumeUp;
				case StreamzapRemoteButtons.Volume_Down: return Key.VolumeDown;
				case StreamzapRemoteButtons.Mute_Toggle: return Key.VolumeMute;
				case StreamzapRemoteButtons.Channel_Up: return Key.PageUp;
				case StreamzapRemoteButtons.Channel_Down: return Key.PageDown;
				default: return Key.None;
			}
		}
	}
}
