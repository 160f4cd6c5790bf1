using System;
using System.Windows.Input;

namespace Alvotor.IRControl.MCERemote
{
	/// <summary>
	/// Reads the MCE remote through Windows raw input (WM_INPUT) for one window: the receiver's
	/// vendor page (0xFFBC/0x88) carries the remote's RC6 command code, the consumer page (0x0C/0x01)
	/// the media keys. A press is reported once; while the remote keeps repeating the code the button
	/// stays held, and when the repeats stop for HOLD_TICKS timer ticks (100 ms each) it is released.
	/// The toolkit subclasses supply the timer and forward the window's messages to ProcessMessage.
	/// </summary>
	public abstract class MCERemoteListener_Base : IDisposable
	{
		#region Types

		public delegate void MCEButtonPressDelegate(MCERemoteListener_Base sender, MCERemoteButtons button, bool local);
		public delegate void MCEButtonReleaseDelegate(MCERemoteListener_Base sender, MCERemoteButtons button, bool local);
		public delegate void RawHIDDataDelegate(MCERemoteListener_Base sender, int vid, int pid, byte[] data);

		#endregion

		#region Fields

		private const int HOLD_TICKS = 2;

		private readonly IntPtr _windowHandle;
		private readonly object _locker = new object();
		private MCERemoteButtons _currentButton = MCERemoteButtons.Unknown;
		private bool _currentLocal;
		private int _idleTicks;

		public event MCEButtonPressDelegate OnMCEButtonPress;
		public event MCEButtonReleaseDelegate OnMCEButtonRelease;
		public event RawHIDDataDelegate OnRawHIDData;

		#endregion

		protected MCERemoteListener_Base(IntPtr windowHandle)
		{
			_windowHandle = windowHandle;
		}

		/// <summary>
		/// The button held down, Unknown while none is.
		/// </summary>
		public MCERemoteButtons CurrentButton
		{
			get { lock (_locker) { return _currentButton; } }
		}

		/// <summary>
		/// Registers the window for the receiver's raw input, also while it is in the background.
		/// </summary>
		public void Start()
		{
			RawInput.Register(_windowHandle, RawInput.RIDEV_INPUTSINK, 0xFFBC, 0x88, 0x0C, 0x01);
		}

		protected abstract void StartTimer();
		protected abstract void StopTimer();

		/// <summary>
		/// Called every 100 ms while a button is held: releases it once the repeats have stopped.
		/// </summary>
		protected void TimerTick()
		{
			MCERemoteButtons released = MCERemoteButtons.Unknown;
			bool local = false;
			lock (_locker)
			{
				if (_currentButton == MCERemoteButtons.Unknown)
				{
					StopTimer();
					return;
				}
				if (++_idleTicks < HOLD_TICKS)
					return;
				released = _currentButton;
				local = _currentLocal;
				_currentButton = MCERemoteButtons.Unknown;
				StopTimer();
			}
			MCEButtonReleaseDelegate release = OnMCEButtonRelease;
			if (release != null)
				release(this, released, local);
		}

		/// <summary>
		/// Handles WM_INPUT from the receiver; every other message passes through untouched.
		/// </summary>
		protected IntPtr ProcessMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg != RawInput.WM_INPUT)
				return IntPtr.Zero;

			int vid, pid;
			ushort usagePage;
			byte[] report = RawInput.Read(lParam, out vid, out pid, out usagePage);
			if (report == null)
				return IntPtr.Zero;

			bool local = MCERemoteDevice.Find(vid, pid) != null;

			RawHIDDataDelegate raw = OnRawHIDData;
			if (raw != null)
				raw(this, vid, pid, report);

			MCERemoteButtons button = DecodeReport(usagePage, report);
			if (button != MCERemoteButtons.Unknown)
			{
				Press(button, local);
				handled = true;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// The button a report of the receiver's vendor page (0xFFBC) or consumer page (0x0C)
		/// stands for; reports of other pages (another remote's receiver) give Unknown.
		/// </summary>
		public static MCERemoteButtons DecodeReport(ushort usagePage, byte[] report)
		{
			if (usagePage == 0x0C)
				return ConsumerToButton(report);
			if (usagePage == 0xFFBC)
				return VendorToButton(report);
			return MCERemoteButtons.Unknown;
		}

		private void Press(MCERemoteButtons button, bool local)
		{
			MCERemoteButtons previous;
			bool previousLocal;
			lock (_locker)
			{
				_idleTicks = 0;
				if (_currentButton == button)
					return; // a repeat of the held button
				previous = _currentButton;
				previousLocal = _currentLocal;
				_currentButton = button;
				_currentLocal = local;
			}
			if (previous != MCERemoteButtons.Unknown)
			{
				MCEButtonReleaseDelegate release = OnMCEButtonRelease;
				if (release != null)
					release(this, previous, previousLocal);
			}
			MCEButtonPressDelegate press = OnMCEButtonPress;
			if (press != null)
				press(this, button, local);
			StartTimer();
		}

		/// <summary>
		/// Vendor report: [report id, RC6 command code, ...].
		/// </summary>
		private static MCERemoteButtons VendorToButton(byte[] report)
		{
			if (report.Length < 2)
				return MCERemoteButtons.Unknown;
			switch (report[1])
			{
				case 0x00: return MCERemoteButtons.KeyPad_0;
				case 0x01: return MCERemoteButtons.KeyPad_1;
				case 0x02: return MCERemoteButtons.KeyPad_2;
				case 0x03: return MCERemoteButtons.KeyPad_3;
				case 0x04: return MCERemoteButtons.KeyPad_4;
				case 0x05: return MCERemoteButtons.KeyPad_5;
				case 0x06: return MCERemoteButtons.KeyPad_6;
				case 0x07: return MCERemoteButtons.KeyPad_7;
				case 0x08: return MCERemoteButtons.KeyPad_8;
				case 0x09: return MCERemoteButtons.KeyPad_9;
				case 0x0A: return MCERemoteButtons.Clear;
				case 0x0B: return MCERemoteButtons.Cursor_Select;
				case 0x0C: return MCERemoteButtons.Power_Toggle;
				case 0x0D: return MCERemoteButtons.Windows;
				case 0x0E: return MCERemoteButtons.Mute_Toggle;
				case 0x0F: return MCERemoteButtons.Menu;
				case 0x10: return MCERemoteButtons.Volume_Up;
				case 0x11: return MCERemoteButtons.Volume_Down;
				case 0x12: return MCERemoteButtons.Channel_Up;
				case 0x13: return MCERemoteButtons.Channel_Down;
				case 0x14: return MCERemoteButtons.Transport_FastForward;
				case 0x15: return MCERemoteButtons.Transport_Rewind;
				case 0x16: return MCERemoteButtons.Transport_Play;
				case 0x17: return MCERemoteButtons.Transport_Record;
				case 0x18: return MCERemoteButtons.Transport_Pause;
				case 0x19: return MCERemoteButtons.Transport_Stop;
				case 0x1A: return MCERemoteButtons.Transport_Next;
				case 0x1B: return MCERemoteButtons.Transport_Previous;
				case 0x1C: return MCERemoteButtons.KeyPad_Hash;
				case 0x1D: return MCERemoteButtons.KeyPad_Star;
				case 0x1E: return MCERemoteButtons.Cursor_Up;
				case 0x1F: return MCERemoteButtons.Cursor_Down;
				case 0x20: return MCERemoteButtons.Cursor_Left;
				case 0x21: return MCERemoteButtons.Cursor_Right;
				case 0x22: return MCERemoteButtons.Cursor_Select;
				case 0x23: return MCERemoteButtons.Back;
				case 0x25: return MCERemoteButtons.LiveTV;
				case 0x48: return MCERemoteButtons.AdvRecorded;
				case 0x47: return MCERemoteButtons.MyMusic;
				case 0x49: return MCERemoteButtons.MyPictures;
				case 0x4A: return MCERemoteButtons.MyVideos;
				case 0x5B: return MCERemoteButtons.Macro_Red;
				case 0x5C: return MCERemoteButtons.Macro_Green;
				case 0x5D: return MCERemoteButtons.Macro_Yellow;
				case 0x5E: return MCERemoteButtons.Macro_Blue;
				default: return MCERemoteButtons.Unknown;
			}
		}

		/// <summary>
		/// Consumer report: [report id, usage low byte, usage high byte]; usage 0 is the release.
		/// </summary>
		private static MCERemoteButtons ConsumerToButton(byte[] report)
		{
			if (report.Length < 3)
				return MCERemoteButtons.Unknown;
			switch (report[1] | (report[2] << 8))
			{
				case 0x0B0: return MCERemoteButtons.Transport_Play;
				case 0x0B1: return MCERemoteButtons.Transport_Pause;
				case 0x0B2: return MCERemoteButtons.Transport_Record;
				case 0x0B3: return MCERemoteButtons.Transport_FastForward;
				case 0x0B4: return MCERemoteButtons.Transport_Rewind;
				case 0x0B5: return MCERemoteButtons.Transport_Next;
				case 0x0B6: return MCERemoteButtons.Transport_Previous;
				case 0x0B7: return MCERemoteButtons.Transport_Stop;
				case 0x0E2: return MCERemoteButtons.Mute_Toggle;
				case 0x0E9: return MCERemoteButtons.Volume_Up;
				case 0x0EA: return MCERemoteButtons.Volume_Down;
				case 0x09C: return MCERemoteButtons.Channel_Up;
				case 0x09D: return MCERemoteButtons.Channel_Down;
				case 0x209: return MCERemoteButtons.Menu;
				case 0x224: return MCERemoteButtons.Back;
				case 0x095: return MCERemoteButtons.Help;
				case 0x222: return MCERemoteButtons.GoTo;
				case 0x193: return MCERemoteButtons.AdvMedia;
				case 0x19A: return MCERemoteButtons.AdvCallerId;
				default: return MCERemoteButtons.Unknown;
			}
		}

		/// <summary>
		/// The keyboard key a button stands for where it is typed as a key; Key.None otherwise.
		/// </summary>
		public static Key ButtonToKeypress(MCERemoteButtons button)
		{
			switch (button)
			{
				case MCERemoteButtons.KeyPad_0: return Key.D0;
				case MCERemoteButtons.KeyPad_1: return Key.D1;
				case MCERemoteButtons.KeyPad_2: return Key.D2;
				case MCERemoteButtons.KeyPad_3: return Key.D3;
				case MCERemoteButtons.KeyPad_4: return Key.D4;
				case MCERemoteButtons.KeyPad_5: return Key.D5;
				case MCERemoteButtons.KeyPad_6: return Key.D6;
				case MCERemoteButtons.KeyPad_7: return Key.D7;
				case MCERemoteButtons.KeyPad_8: return Key.D8;
				case MCERemoteButtons.KeyPad_9: return Key.D9;
				case MCERemoteButtons.KeyPad_Star: return Key.Multiply;
				case MCERemoteButtons.KeyPad_Hash: return Key.OemQuestion;
				case MCERemoteButtons.Clear: return Key.Escape;
				case MCERemoteButtons.Cursor_Up: return Key.Up;
				case MCERemoteButtons.Cursor_Down: return Key.Down;
				case MCERemoteButtons.Cursor_Left: return Key.Left;
				case MCERemoteButtons.Cursor_Right: return Key.Right;
				case MCERemoteButtons.Cursor_Select: return Key.Enter;
				case MCERemoteButtons.Back: return Key.Back;
				case MCERemoteButtons.Transport_Play: return Key.Play;
				case MCERemoteButtons.Transport_Pause: return Key.Pause;
				case MCERemoteButtons.Transport_Stop: return Key.MediaStop;
				case MCERemoteButtons.Transport_Next: return Key.MediaNextTrack;
				case MCERemoteButtons.Transport_Previous: return Key.MediaPreviousTrack;
				case MCERemoteButtons.Volume_Up: return Key.VolumeUp;
				case MCERemoteButtons.Volume_Down: return Key.VolumeDown;
				case MCERemoteButtons.Mute_Toggle: return Key.VolumeMute;
				case MCERemoteButtons.Channel_Up: return Key.PageUp;
				case MCERemoteButtons.Channel_Down: return Key.PageDown;
				default: return Key.None;
			}
		}

		public virtual void Dispose()
		{
			lock (_locker)
			{
				_currentButton = MCERemoteButtons.Unknown;
			}
			StopTimer();
		}
	}
}
