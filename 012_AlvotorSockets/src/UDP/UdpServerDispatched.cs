/*
 * Delivers received packets by posting the handler chain to a WPF Dispatcher with BeginInvoke, so
 * handlers run asynchronously on the dispatcher's thread instead of the reader thread. When the
 * dispatcher is null, no handler is called.
 */
using System.Windows.Threading;
using Alvotor.Logging;

namespace Alvotor.Sockets.UDP
{
	public class UdpServerDispatched : UdpServer
	{
		#region Member Variables

		private Dispatcher _dispatcher;

		#endregion

		#region Notify Methods

		protected override void NotifyOnPacketReceived(UdpMessage message)
		{
			PacketReceivedDelegate handler;

			lock(_eventLocker)
			{
				handler = _onPacketReceived;
			}

			if (_dispatcher != null && handler != null)
				_dispatcher.BeginInvoke(new PacketReceivedDelegate(handler), DispatcherPriority.Normal, new object[] { message });

		}

		#endregion

		#region Public .: Constructors :.

		public UdpServerDispatched(Dispatcher dispatcher)
			: base()
		{
			_dispatcher = dispatcher;
			LogSource = new LogMessageSource("ElderaSockect", "UdpServerDispatched");
		}

		#endregion
	}
}
