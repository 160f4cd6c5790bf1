/*
 * Normalises and parses MAC address strings.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace Alvotor.Sockets.Utilities
{
	public static class MACAddressTool
	{
		public static string Clean(string macAddress)
		{
			if (string.IsNullOrEmpty(macAddress))
				return "";

			// Strips every non-word character and lowercases the rest; for example "AA:BB-cc"
			// becomes "aabbcc".
			return Regex.Replace(macAddress, @"[^\w]", "").ToLower();
		}

		public static byte[] BytesFromString(string macAddress)
		{
			if (string.IsNullOrEmpty(macAddress))
				throw new ArgumentNullException("macAddress");

			var s = Regex.Replace(macAddress, @"[^\w]", "").ToLower().Trim();

			// After cleanup exactly 12 characters must remain; "00:1A:2B:3C:4D:5E" becomes
			// "001a2b3c4d5e", which parses as six hex pairs into the bytes 00 1A 2B 3C 4D 5E.
			if (s.Length != 12)
				throw new Exception("macAddress incorrect length");

			int numberChars = s.Length;
			byte[] bytes = new byte[numberChars / 2];
			for (int i = 0; i < numberChars; i += 2)
				bytes[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);

			return bytes;
		}
	}
}
