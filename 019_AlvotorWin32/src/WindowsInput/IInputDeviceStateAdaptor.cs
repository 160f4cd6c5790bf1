using Alvotor.Win32.WindowsInput.Native;

namespace Alvotor.Win32.WindowsInput
{
    /// <summary>
    /// Reads the state of keyboard keys.
    /// </summary>
    public interface IInputDeviceStateAdaptor
    {
        bool IsKeyDown(VirtualKeyCode keyCode);
        bool IsKeyUp(VirtualKeyCode keyCode);
        bool IsHardwareKeyDown(VirtualKeyCode keyCode);
        bool IsHardwareKeyUp(VirtualKeyCode keyCode);
        bool IsTogglingKeyInEffect(VirtualKeyCode keyCode);
    }

    /// <summary>
    /// Sends input events to the system.
    /// </summary>
    public interface IInputMessageDispatcher
    {
        uint DispatchInput(INPUT[] inputs);
    }
}
