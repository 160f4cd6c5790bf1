using Alvotor.Win32.WindowsInput.Native;

namespace Alvotor.Win32.WindowsInput
{
	public class WindowsInputDeviceStateAdaptor : IInputDeviceStateAdaptor
	{
		public bool IsKeyDown(VirtualKeyCode keyCode)
		{
			// GetKeyState returns a signed short whose high bit marks the key as down, so a
			// negative value means pressed.
			return NativeMethods.GetKeyState((ushort)keyCode) < 0;
		}

		public bool IsKeyUp(VirtualKeyCode keyCode)
		{
			return !IsKeyDown(keyCode);
		}

		public bool IsHardwareKeyDown(VirtualKeyCode keyCode)
		{
			// The async variant reads the physical key state at call time, not the thread's
			// message-queue state.
			return NativeMethods.GetAsyncKeyState((ushort)keyCode) < 0;
		}

		public bool IsHardwareKeyUp(VirtualKeyCode keyCode)
		{
			return !IsHardwareKeyDown(keyCode);
		}

		public bool IsTogglingKeyInEffect(VirtualKeyCode keyCode)
		{
			// The low bit of GetKeyState carries the toggle state, e.g. Caps Lock switched on.
			return (NativeMethods.GetKeyState((ushort)keyCode) & 1) == 1;
		}
	}
}
