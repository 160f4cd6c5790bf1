/*
 * Variant of UdpServerMulticast that delivers OnPacketReceived through a Dispatcher given at
 * construction. Each handler call is queued on the dispatcher's thread instead of running on the
 * receiving thread.
 */
using System.Windows.Threading;
using System.Net.Sockets;
using System.Threading;
using Alvotor.Logging;

namespace Alvotor.Sockets.UDP
{
    public class UdpServerMulticastDispatched : UdpServerMulticast
    {
        // Dispatcher used to dispatch event (to UI Thread for example)
        private Dispatcher _dispatcher;

        /// <summary>
        /// Raises the OnPacketReceived event.
        /// </summary>
        /// <param name="message"></param>
        protected override void NotifyOnPacketReceived(UdpMessage message)
        {
            PacketReceivedDelegate dlg;
            // The delegate is copied under the inherited lock, so a concurrent unsubscribe cannot
            // null it before dispatch.
            lock (_eventLocker) { dlg = _onPacketReceived; }

            // Use Dispatcher if specified
            if (_dispatcher != null && dlg != null) { _dispatcher.BeginInvoke(dlg, DispatcherPriority.Normal, message); }
        }


        /// <summary>
        /// Constructor allows the developer to specify the UI threadon which to dispatch events to.
        /// </summary>
        /// <param name="dispatcher"></param>
        public UdpServerMulticastDispatched(Dispatcher dispatcher)
        {
            // Store dispatcher
            _dispatcher = dispatcher;

            // Defaults
            LogSource = new LogMessageSource("ElderaSockect", "UdpServerMulticastDispatched");

            // We should always reuse address for multicast
            ReuseAddress = true;
        }
    }
}
