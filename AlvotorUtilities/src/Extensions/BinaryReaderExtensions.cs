using System;
using System.IO;
using System.Text;

namespace Alvotor.Utilities.Extensions {
	/// <summary>
	/// Big-endian and fixed-length reads for BinaryReader.
	/// </summary>
	public static class BinaryReaderExtensions {
		/// <summary>
		/// Reads a big-endian 16 bit value.
		/// </summary>
		public static ushort ReadUInt16_BidEndian(this BinaryReader reader) {
			byte[] b = ReadExactly(reader, 2);
			return (ushort)((b[0] << 8) | b[1]);
		}

		/// <summary>
		/// Reads a big-endian 32 bit value.
		/// </summary>
		public static uint ReadUInt32_BidEndian(this BinaryReader reader) {
			byte[] b = ReadExactly(reader, 4);
			return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
		}

		/// <summary>
		/// Reads a big-endian 64 bit value.
		/// </summary>
		public static ulong ReadUInt64_BidEndian(this BinaryReader reader) {
			ulong high = ReadUInt32_BidEndian(reader);
			ulong low = ReadUInt32_BidEndian(reader);
			return (high << 32) | low;
		}

		/// <summary>
		/// Reads a fixed number of bytes as ASCII text.
		/// </summary>
		public static string ReadString(this BinaryReader reader, int length) {
			return Encoding.ASCII.GetString(ReadExactly(reader, length));
		}

		private static byte[] ReadExactly(BinaryReader reader, int count) {
			byte[] b = reader.ReadBytes(count);
			if (b.Length < count)
				throw new EndOfStreamException();
			return b;
		}
	}
}
