/*
 * Hides the mouse pointer after it has stayed still longer than Delay, and shows it again once it
 * moves. Mouse-move events from controls registered with AddControl, or direct calls to
 * RecordMouseMovement, record the time of the last real movement. TestMouseMovement, run each
 * second by the optional timer or called by the caller, compares that time with Delay. The hidden
 * flag keeps Cursor.Hide and Cursor.Show paired.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alvotor.Forms
{
	public class MouseVisibilityTool : IDisposable
	{
		#region -- CONSTRUCTORS --

		public MouseVisibilityTool()
		{
			// A single delegate instance is kept so that RemoveControl detaches the same handler
			// that AddControl attached.
			_mouseEventHandler = new MouseEventHandler(HandleMouseMove);
		}

		public MouseVisibilityTool(Boolean withClock)
			: this()
		{
			if (withClock)
			{
				_clock = new Timer();
				_clock.Interval = 1000;
				_clock.Tick +=
					delegate(Object timerSender, EventArgs timerE)
					{
						TestMouseMovement();
					};
				_clock.Start();
			}
		}


		#endregion

		#region -- PROPERTIES --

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
					// Hiding is refused while MouseHideable is false, and a repeated request does
					// not hide the pointer a second time.
					if (!MouseHidden && MouseHideable)
					{
						_mouseHidden = true;
						Cursor.Hide();
					}
				}
				else
				{
					if (MouseHidden)
					{
						_mouseHidden = false;
						Cursor.Show();
					}
				}
			}
		}
		#endregion

		#region -- METHODS --

		public void Dispose()
		{
			// The clock is released and a hidden pointer is shown again; handlers added with
			// AddControl stay attached until RemoveControl.
			MouseHidden = false;

			if (_clock != null)
			{
				_clock.Stop();
				_clock.Dispose();

				_clock = null;
			}
		}

		private Timer _clock;

		public void AddControl(Control control)
		{
			if (control == null) return;

			control.MouseMove += _mouseEventHandler;
		}

		public void RemoveControl(Control control)
		{
			if (control == null) return;

			control.MouseMove -= _mouseEventHandler;
		}

		private MouseEventHandler _mouseEventHandler;

		private void HandleMouseMove(Object sender, MouseEventArgs e)
		{
			RecordMouseMovement(e.Location);
		}

		private DateTime _mouseMoved = DateTime.MinValue;

		private Point _mousePosition = new Point(-1, -1);

		public void RecordMouseMovement(Point location)
		{
			// The first position only seeds the reference point, since (-1,-1) means none is
			// recorded yet, so no movement time is set.
			if (_mousePosition.X < 0 && _mousePosition.Y < 0)
			{
				_mousePosition = location;

				return;
			}

			// A move under 5 pixels on both axes, such as from (100,100) to (103,98), counts as
			// jitter and changes nothing.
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
			// Until a real movement has been recorded, the pointer is never hidden here.
			if (_mouseMoved.Equals(DateTime.MinValue))
			{
				return;
			}

			TimeSpan mouseTimer = DateTime.Now.Subtract(_mouseMoved);

			// With the default 5-second Delay, a pointer idle for 6 seconds is hidden.
			if (mouseTimer.TotalSeconds > Delay.TotalSeconds)
			{
				MouseHidden = true;
			}
			else
			{
				MouseHidden = false;
			}
		}

		/// <summary>
		/// Resets the reference point without recording a movement time or showing the pointer.
		/// </summary>
		public void UpdateMousePosition(Point mousePosition)
		{
			_mousePosition = mousePosition;
		}
		#endregion
	}
}
