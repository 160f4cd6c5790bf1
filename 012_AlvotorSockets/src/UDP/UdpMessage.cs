/*
 * Defines the UDP datagram value passed between the socket code and its handlers, and an exception
 * for failed multicast joins. A UdpMessage always carries a remote endpoint, and its payload can
 * be read or written either as raw bytes or as ASCII text.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Alvotor.Logging;

namespace Alvotor.Sockets.UDP
{
	public class MulticastJoinException : SocketException
	{
		private IPAddress _group;
		public IPAddress Group
		{
			get { return _group; }
		}

		private IPAddress _address;
		public IPAddress Address
		{
			get { return _address; }
		}

		public MulticastJoinException() : base() {  }

		public MulticastJoinException(int errorCode, IPAddress group = null, IPAddress address = null) : base(errorCode) 
		{
			_group = group;
			_address = address;
		}

		/// <summary>
		/// Builds "Unable to join multicast group (G) on address (A). " and appends the base socket
		/// message; a null group or address leaves its parentheses empty.
		/// </summary>
		public override string Message
		{
			get
			{
				var sb = new StringBuilder();
				sb.Append("Unable to join multicast group (");
				if (Group != null)
					sb.Append(Group.ToString());
				sb.Append(") on address (");
				if (Address != null)
					sb.Append(Address.ToString());
				sb.Append("). ");
				sb.Append(base.Message);
				return sb.ToString();
			}
		}
	}


	public class UdpMessage
	{
		private IPEndPoint _address;
		public IPEndPoint Address
		{
			get { return _address; }
		}

		private byte[] _data;
		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}

		/// <summary>
		/// Text goes through ASCII, so any character outside 0–127 becomes '?' in both directions;
		/// a null payload reads as "".
		/// </summary>
		public string Message
		{
			get
			{
				if (_data != null)
					return Encoding.ASCII.GetString(_data, 0, _data.Length);

				return "";
			}
			set
			{
				_data = Encoding.ASCII.GetBytes(value);
			}
		}

		/// <summary>
		/// This constructor leaves Data null until it is set, either directly or through Message.
		/// </summary>
		public UdpMessage(IPEndPoint address)
		{
			if (address == null)
				throw new ArgumentNullException("address");

			_address = address;
		}

		public UdpMessage(IPEndPoint address, byte[] data)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (data == null)
				throw new ArgumentNullException("data");

			_address = address;
			_data = data;
		}

		public UdpMessage(IPEndPoint address, string message)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			if (message == null)
				throw new ArgumentNullException("message");

			_address = address;
			this.Message = message;
		}

		/// <summary>
		/// Produces "endpoint - text", using placeholders when the address or the data is null.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			if (_address == null)
				sb.Append("<no address>");
			else
				sb.Append(_address.ToString());

			sb.Append(" - ");

			if (_data == null)
				sb.Append("<no data>");
			else
				sb.Append(this.Message);

			return sb.ToString();
		}
	}
}
