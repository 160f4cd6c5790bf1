/*
 * Holds a dialog's close result and fires close notifications. Close stores the success flag and
 * data, then calls NotifyOnClosed. That method invokes the OnClosing subscribers, then the
 * OnClosed subscribers, passing each the dialog, success flag and data. Subscription changes and
 * handler reads are locked, while the handlers run outside the lock.
 */
using System;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs {

	public class UIDialogHelper {
		
		// EVENTS
		private object _eventLocker = new object();
		protected ClosedDelegate _onClosing;
		public event ClosedDelegate OnClosing {
			add    { lock(EventLocker) { _onClosing += value;} }
			// Removing null clears every subscriber at once.
			remove { lock(EventLocker) { if(value != null) _onClosing -= value; else _onClosing = null; } }
		}
		protected ClosedDelegate _onClosed;
		public event ClosedDelegate OnClosed {
			add    { lock(EventLocker) { _onClosed += value;} }
			remove { lock(EventLocker) { if(value != null) _onClosed -= value; else _onClosed = null; } }
		}
		protected virtual void NotifyOnClosed() {
			ClosedDelegate handler;
			// Delegates are immutable, so the copy taken under the lock stays fixed. Handlers can
			// then subscribe or unsubscribe while running without blocking on the lock.
			lock(EventLocker) { handler = _onClosing; }
			if(handler != null) handler(_dialog, Success, Data);
			lock(EventLocker) { handler = _onClosed; }
			if(handler != null) handler(_dialog, Success, Data);
		}
		
		// ACCESSORS
		private IUIDialog _dialog = null;
		public IUIDialog Dialog {
			get { return _dialog; }
			private set { _dialog = value; }
		}
		/// <summary>
		/// The lock object is recreated lazily if the field is null.
		/// </summary>
		protected object EventLocker { get { if(_eventLocker == null) _eventLocker = new object(); return _eventLocker; } }
		
		// DATA
		private bool _success = false;
		public bool Success {
			get { return _success; }
			set { _success = value; }
		}
		private object _data = null;
		public object Data {
			get { return _data; }
			set { _data = value; }
		}
		
		// CREATION
		public UIDialogHelper(IUIDialog dialog) {
			if(dialog == null)
				throw new ArgumentNullException("dialog");
			Dialog = dialog;
		}
		
		// METHODS
		public void Close(bool success=false, object data=null) {
			// Each call overwrites the stored result and fires both events again.
			Success = success;
			Data = data;
			NotifyOnClosed();
		}
	}
}
