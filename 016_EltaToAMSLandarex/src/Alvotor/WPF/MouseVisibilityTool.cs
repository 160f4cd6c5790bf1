using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Alvotor.WPF
{
	/// <summary>
	/// WPF twin of Alvotor.Forms.MouseVisibilityTool: hides the pointer over a window after it has
	/// not moved for Delay, and shows it again on movement.
	/// </summary>
	public class MouseVisibilityTool : IDisposable
	{
		#region -- CONSTRUCTORS --

		public MouseVisibilityTool(Window window, Boolean withClock)
		{
			_window = window;
			if (_window != null) _window.MouseMove += HandleMouseMove;

			if (withClock)
			{
				_clock = new DispatcherTimer();
				_clock.Interval = TimeSpan.FromSeconds(1);
				_clock.Tick += delegate (Object timerSender, EventArgs timerE) { TestMouseMovement(); };
				_clock.Start();
			}
		}

		#endregion

		#region -- PROPERTIES --

		private Window _window;
		private DispatcherTimer _clock;
		private Boolean _mouseHidden = false;
		private TimeSpan _delay = TimeSpan.FromSeconds(5);

		public TimeSpan Delay
		{
			get { return _delay; }
			set { _delay = value; }
		}

		private Boolean _mouseHideable = true;

		public Boolean MouseHideable
		{
			get { return _mouseHideable; }
			set
			{
				_mouseHideable = value;
				if (!MouseHideable) MouseHidden = false;
			}
		}

		public Boolean MouseHidden
		{
			get { return _mouseHidden; }
			set
			{
				if (value)
				{
					if (!MouseHidden && MouseHideable && _window != null)
					{
						_mouseHidden = true;
						_window.Cursor = Cursors.None;
					}
				}
				else
				{
					if (MouseHidden)
					{
						_mouseHidden = false;
						if (_window != null) _window.Cursor = null;
					}
				}
			}
		}
		#endregion

		#region -- METHODS --

		public void Dispose()
		{
			MouseHidden = false;
			if (_clock != null)
			{
				_clock.Stop();
				_clock = null;
			}
			if (_window != null) _window.MouseMove -= HandleMouseMove;
		}

		private void HandleMouseMove(Object sender, MouseEventArgs e)
		{
			RecordMouseMovement(e.GetPosition(_window));
		}

		private DateTime _mouseMoved = DateTime.MinValue;
		private Point _mousePosition = new Point(-1, -1);

		public void RecordMouseMovement(Point location)
		{
			// The first event only records a position.
			if (_mousePosition.X < 0 && _mousePosition.Y < 0)
			{
				_mousePosition = location;
				return;
			}

			// Moves under 5 pixels on both axes count as jitter.
			if (Math.Max(Math.Abs(_mousePosition.X - location.X), Math.Abs(_mousePosition.Y - location.Y)) < 5)
			{
				return;
			}

			_mouseMoved = DateTime.Now;
			_mousePosition = location;
			MouseHidden = false;
		}

		public void TestMouseMovement()
		{
			if (_mouseMoved.Equals(DateTime.MinValue)) return;

			TimeSpan mouseTimer = DateTime.Now.Subtract(_mouseMoved);
			MouseHidden = mouseTimer.TotalSeconds > Delay.TotalSeconds;
		}
		#endregion
	}
}
