using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alvotor.Forms
{
	public class FullscreenTool
	{
		#region -- PROPERTIES --

		private Form _window;
		private Boolean _topmost;
		private Boolean _only;

		public Form Form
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

				// Only applied while full-screen; in normal mode the value is kept and used on the
				// next switch.
				if (Fullscreen)
				{
					Form.TopMost = value;
				}
			}
		}

		public Boolean Only
		{
			get { return _only; }
			private set
			{
				// Setting Only to true covers the screen but leaves the saved rectangle empty, so
				// Fullscreen still reads false.
				_only = value;
				if (_only)
				{
					Form.FormBorderStyle = FormBorderStyle.None;

					if (TopMost == true) Form.TopMost = true;

					Form.Top = 0;
					Form.Left = 0;
						Form.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
						Form.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
				}
			}
		}

		private Rectangle _originalRect = new Rectangle(0, 0, 0, 0);

		public Rectangle OriginalRect
		{
			get { return _originalRect; }
			set { _originalRect = value; }
		}

		#endregion

		#region -- CONSTRUCTORS --

		protected FullscreenTool(Form form, Boolean topMost)
		{
			if (form == null) throw new ArgumentNullException("form");

			Form = form;
			// Fullscreen is false here, so this only stores the flag without touching the form.
			TopMost = topMost;
		}

		public FullscreenTool(Form form, Boolean topMost, Boolean only)
			: this(form, topMost)
		{
			Only = only;
		}

		public FullscreenTool(Form form, Boolean topMost, Boolean only, Size clientSize, Size minimumSize)
			: this(form, topMost)
		{
			// Sizes are applied before Only so a true Only then overrides them with the screen
			// bounds.
			Form.ClientSize = clientSize;
			Form.MinimumSize = minimumSize;
			Only = only;
		}
		#endregion

		#region -- METHODS --

		public Boolean Fullscreen
		{
			get
			{
				// The empty rectangle doubles as the "not full-screen" marker; a saved window at
				// 0,0 with zero size would read as normal mode.
				return (
					_originalRect.Top == 0 &&
					_originalRect.Left == 0 &&
					_originalRect.Width == 0 &&
					_originalRect.Height == 0
						? false
						: true
				);
			}

			set
			{
				//if the window was in normal mode (can resize, move, etc...)
				//but will be in fullscreen
				if (value && !Fullscreen)
				{
					//record the original state to be used next time we go here...
					_originalRect = new Rectangle(Form.Left, Form.Top, Form.Width, Form.Height);

					//remove the border and cover the primary screen
					Form.FormBorderStyle = FormBorderStyle.None;

					if (TopMost == true) Form.TopMost = true;

					Form.Top = 0;
					Form.Left = 0;
					Form.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
					Form.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
				}

				//if the window was in fullscreen and no longer will be...
				if (Fullscreen && !value)
				{
					//a window that is fullscreen only is never restored
					if (Only) return;

					// Restores Sizable whatever the border style was before.
					Form.FormBorderStyle = FormBorderStyle.Sizable;

					//unset the always-on-top...
					Form.TopMost = false;

					//restore the original sizes
					Form.Top = _originalRect.Top;
					Form.Left = _originalRect.Left;
					Form.Width = _originalRect.Width;
					Form.Height = _originalRect.Height;

					//finally, reset the stored state to indicate that we're no longer in fullscreen...
					_originalRect = new Rectangle(0, 0, 0, 0);
				}
			}
		}
		#endregion
	}
}
