using System;
using System.Windows;

namespace Alvotor.WPF
{
	/// <summary>
	/// WPF twin of Alvotor.Forms.FullscreenTool: switches a window between normal and covering the
	/// primary screen, and reports each switch.
	/// </summary>
	public class FullscreenTool
	{
		public delegate void StateChangeDelegate(bool fullscreen);

		public event StateChangeDelegate OnStateChange;

		#region -- PROPERTIES --

		private Window _window;
		private Boolean _topmost;
		private Boolean _only;

		public Window Window
		{
			get { return _window; }
			private set { _window = value; }
		}

		public Boolean TopMost
		{
			get { return _topmost; }
			set
			{
				_topmost = value;

				// Only applied while full-screen; in normal mode the value is kept for the next switch.
				if (Fullscreen)
				{
					Window.Topmost = value;
				}
			}
		}

		public Boolean Only
		{
			get { return _only; }
			private set
			{
				_only = value;
				if (_only)
				{
					Fullscreen = true;
				}
			}
		}

		private Rect _originalRect = Rect.Empty;

		#endregion

		#region -- CONSTRUCTORS --

		protected FullscreenTool(Window window, Boolean topMost)
		{
			if (window == null) throw new ArgumentNullException("window");

			Window = window;
			TopMost = topMost;
		}

		public FullscreenTool(Window window, Boolean topMost, Boolean only, Size clientSize, Size minimumSize)
			: this(window, topMost)
		{
			// Sizes are applied before Only so a true Only then overrides them with the screen bounds.
			Window.Width = clientSize.Width;
			Window.Height = clientSize.Height;
			Window.MinWidth = minimumSize.Width;
			Window.MinHeight = minimumSize.Height;
			Only = only;
		}
		#endregion

		#region -- METHODS --

		public Boolean Fullscreen
		{
			get { return !_originalRect.IsEmpty; }

			set
			{
				if (value && !Fullscreen)
				{
					// Record the normal placement to restore it later.
					_originalRect = new Rect(Window.Left, Window.Top, Window.Width, Window.Height);

					Window.WindowStyle = WindowStyle.None;
					Window.ResizeMode = ResizeMode.NoResize;
					if (TopMost == true) Window.Topmost = true;

					Window.Top = 0;
					Window.Left = 0;
					Window.Width = SystemParameters.PrimaryScreenWidth;
					Window.Height = SystemParameters.PrimaryScreenHeight;

					NotifyStateChange(true);
				}

				if (Fullscreen && !value)
				{
					// A window that is fullscreen only is never restored.
					if (Only) return;

					Window.WindowStyle = WindowStyle.SingleBorderWindow;
					Window.ResizeMode = ResizeMode.CanResize;
					Window.Topmost = false;

					Window.Top = _originalRect.Top;
					Window.Left = _originalRect.Left;
					Window.Width = _originalRect.Width;
					Window.Height = _originalRect.Height;

					_originalRect = Rect.Empty;

					NotifyStateChange(false);
				}
			}
		}

		private void NotifyStateChange(bool fullscreen)
		{
			StateChangeDelegate handler = OnStateChange;
			if (handler != null) handler(fullscreen);
		}
		#endregion
	}
}
