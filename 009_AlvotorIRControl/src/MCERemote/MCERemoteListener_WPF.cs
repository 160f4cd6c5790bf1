/*
 * Connects the shared base listener to a WPF window. One static instance is created from the
 * window's handle, and a hook on that handle's HwndSource passes each window message to the base
 * ProcessMessage. A DispatcherTimer on the UI thread calls the base TimerTick; the base starts and
 * stops it through StartTimer and StopTimer. Shutdown removes the hook and disposes the instance.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Alvotor.IRControl.MCERemote
{
	public class MCERemoteListener_WPF : MCERemoteListener_Base
	{
		private static MCERemoteListener_WPF _listener;
		
		private static HwndSource _hwndsource;
		private static HwndSourceHook _hook;
		
		private DispatcherTimer _timerRepeat;
		
		/// <summary>
		/// Only the first call needs a window. Later calls ignore the argument and return the
		/// existing instance until Shutdown runs.
		/// </summary>
		public static MCERemoteListener_WPF GetInstance(System.Windows.Window window=null)
		{
			if (_listener != null) {
				return _listener;
			}
			
			if (window == null) {
				throw new System.ArgumentNullException("window");
			}
				
			// EnsureHandle creates the native handle even if the window has not been shown yet, so
			// the listener can be set up early.
			IntPtr handle = new WindowInteropHelper(window).EnsureHandle();
			_listener = new MCERemoteListener_WPF(handle);
			
			// Setup message handling
			_hook = new HwndSourceHook(_listener.WndProc);
			// The window handle is created above if the window has not been shown yet, so the
			// source for that handle is available here.
			_hwndsource = HwndSource.FromHwnd(handle);
			_hwndsource.AddHook(_hook);
			
			return _listener;
		}
		
		/// <summary>
		/// The hook is removed before Dispose so that no further messages reach a disposed
		/// listener. After this, GetInstance needs a window again.
		/// </summary>
		public static void Shutdown()
		{
			if (_listener != null) {
				_hwndsource.RemoveHook(_hook);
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
		
		protected MCERemoteListener_WPF(IntPtr handle) : base(handle)
		{
			// Timer to track hold delay and repeat detection timeout
			_timerRepeat = new DispatcherTimer(DispatcherPriority.Input);
			// While running, the timer calls TimerTick every 100 ms on the dispatcher thread.
			_timerRepeat.Interval = TimeSpan.FromMilliseconds(100);
			_timerRepeat.Tick += (sender, e) => { TimerTick(); };
		}
		
		/// <summary>
		/// Has the HwndSourceHook signature. The handled flag is passed by reference, so
		/// ProcessMessage decides whether WPF treats the message as consumed.
		/// </summary>
		protected IntPtr WndProc(
			IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			return ProcessMessage(hwnd, msg, wParam, lParam, ref handled);
		}
		
	}
}
