using System.Linq;
using System.Runtime.InteropServices;
using Alvotor.Win32.WindowsInput.Native;

namespace Alvotor.Win32.WindowsInput
{
    internal class WindowsInputMessageDispatcher : IInputMessageDispatcher
    {
        public uint DispatchInput(INPUT[] inputs)
        {
            // cbSize must be the marshalled INPUT size; the return value counts the events
            // actually inserted.
            return NativeMethods.SendInput((uint) inputs.Count(), inputs.ToArray(), Marshal.SizeOf(typeof (INPUT)));
        }
    }
}
