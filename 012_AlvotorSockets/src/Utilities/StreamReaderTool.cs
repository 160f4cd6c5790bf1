/*
 * Reads a seekable stream one byte at a time up to a terminator, returning either a string or a
 * copy of the bytes written into another stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Sockets.Utilities
{
	public static class StreamReaderTool
	{
		/// <summary>
		/// Each byte is cast straight to a char; the terminator is removed from the result, but
		/// text cut off by end of stream is returned as read.
		/// </summary>
		public static string ReadLine(Stream stream, string terminator = "\r\n")
		{
			var line = new StringBuilder();

			int value;
			do
			{
				value = stream.ReadByte();
				if (value == -1)
					return line.ToString();
				line.Append((char)value);
			} while (!line.ToString().EndsWith(terminator));

			// Don't return the terminator.
			var s = line.ToString();
			return s.SafeSubstring(0, s.Length - terminator.Length);
		}

		/// <summary>
		/// Keeps the last terminator-length bytes in a window and writes each byte out only once it
		/// falls out of that window.
		/// </summary>
		public static bool ReadLine(Stream stream, Stream dest, string terminator = "\r\n")
		{
			var readString = "";
			var queue = new Queue<byte>(terminator.Length);

			while (true)
			{
				if (readString.Length == terminator.Length)
				{
					if (readString.Equals(terminator))
					{
						// The terminator is consumed from the source but never written, and dest
						// is truncated at its current position.
						dest.SetLength(dest.Position);
						return true;
					}

					readString = readString.Substring(1);
					dest.WriteByte(queue.Dequeue());
				}

				var readValue = stream.ReadByte();
				// At end of stream the bytes still held in the window are not written to dest.
				if (readValue == -1)
					return false;

				readString += ((char)readValue).ToString();
				queue.Enqueue((byte)readValue);
			}
		}
	}
}
