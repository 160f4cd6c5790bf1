/*
 * Connects the shared base listener to a WinForms form. It keeps one static instance built from
 * the form's handle and uses a Windows.Forms.Timer that calls TimerTick every 100 ms. No hook is
 * installed here, so the form's own WndProc override must pass messages to WndProc below.
 */
using System;
using System.Windows.Forms;

namespace Alvotor.IRControl.MCERemote
{
	public class MCERemoteListener_WinForms : MCERemoteListener_Base
	{
		private static MCERemoteListener_WinForms _listener;
		
		private Timer _timerRepeat;
		
		/// <summary>
		/// Only the first call needs a form. Reading form.Handle creates the handle if the form has
		/// none yet.
		/// </summary>
		public static MCERemoteListener_WinForms GetInstance(Form form=null)
		{
			if (_listener != null) {
				return _listener;
			}
			
			if (form == null) {
				throw new System.ArgumentNullException("form");
			}
				
			_listener = new MCERemoteListener_WinForms(form.Handle);
			
			return _listener;
		}
		
		public static void Shutdown()
		{
			if (_listener != null) {
				_listener.OnMCEButtonPress -= null;
				_listener.OnMCEButtonRelease -= null;
				_listener.OnRawHIDData -= null;
				_listener.Dispose();
				_listener = null;
			}
		}

		protected override void StartTimer()
		{
			_timerRepeat.Start();
		}
		
		protected override void StopTimer()
		{
			_timerRepeat.Stop();
		}
		
		protected MCERemoteListener_WinForms(IntPtr handle) : base(handle)
		{
			// Timer to track hold delay and repeat detection timeout
			_timerRepeat = new Timer();
			_timerRepeat.Interval = 100;
			_timerRepeat.Tick += (sender, e) => { TimerTick(); };
		}
		
		/// <summary>
		/// The value from ProcessMessage becomes message.Result. Because no hook is installed, this
		/// method sees only the messages the form forwards to it.
		/// </summary>
		public void WndProc(ref System.Windows.Forms.Message message)
		{
			bool handled = true;
			message.Result = ProcessMessage(
				message.HWnd, message.Msg, message.WParam, message.LParam, ref handled);
		}
		
	}
}
