using System;
using System.Windows.Input;

namespace Alvotor.IRControl.StreamzapRemote
{
	/// <summary>
	/// One listener per process for the Streamzap remote. This library holds no Streamzap receiver
	/// driver, so OnStreamzapButtonPress is not raised here.
	/// </summary>
	public class StreamzapRemoteListener
	{
		public delegate void StreamzapButtonPressDelegate(StreamzapRemoteListener sender, StreamzapRemoteButtons button);

		private static StreamzapRemoteListener _listener;
		private static readonly object _locker = new object();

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
