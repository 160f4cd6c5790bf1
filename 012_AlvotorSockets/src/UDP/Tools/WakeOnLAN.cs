/*
 * Builds a Wake-on-LAN magic packet and broadcasts it over UDP. The byte-array overload checks for
 * a 6-byte MAC and fills 102 bytes: six 0xFF bytes followed by sixteen copies of the MAC. It then
 * sends them to the IPv4 broadcast address on port 7. The string and PhysicalAddress overloads
 * only turn their input into bytes and call that overload.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Alvotor.Sockets.Utilities;

namespace Alvotor.Sockets.UDP.Tools
{
    public static class WakeOnLAN
    {
        /// <summary>
        /// Send a WOL packet to the specifed destination MAC address.
        /// </summary>
        /// <param name="macAddress"></param>
        public static void WakeUp(Byte[] macAddress)
        {
            if (macAddress == null) { throw new ArgumentNullException("macAddress"); }
            if (macAddress.Length != 6) { throw new ArgumentException("macAddress must be 6 bytes"); }

            // WOL packet is a binary sequence of all FF (FF FF FF FF FF FF)
            // Followed by sixteen repetitions of the target node's 48-bit MAC address, for a total of 102 bytes.
            var packet = new byte[102];
            for (var n = 0; n < 6; n++) { packet[n] = 0xFF; }
            // n starts at 1, so the first copy lands at offset 6, right after the 0xFF header. n =
            // 16 writes offsets 96 to 101, the last six bytes.
            for (var n = 1; n <= 16; n++) { Buffer.BlockCopy(macAddress, 0, packet, n * 6, 6); }

            // Send to default WOL port
            var client = new UdpClient();
            // The client is never bound explicitly, so the system assigns a local port when the
            // packet is sent.
            client.Send(packet, packet.Length, "255.255.255.255", 7);
        }
        /// <summary>
        /// Send a WOL packet to the specifed destination MAC address (format representation).
        /// </summary>
        /// <param name="macAddress">MAC address format 'XX:XX:XX:XX:XX:XX' or 'XX-XX-XX-XX-XX-XX' or 'XXXXXXXXXXXX')</param>
        public static void WakeUp(String macAddress)
        {
            // A string that does not convert to exactly 6 bytes is rejected by the byte overload's
            // null and length checks.
            var bytes = MACAddressTool.BytesFromString(macAddress);
            WakeUp(bytes);
        }
        /// <summary>
        /// Send a WOL packet to the specifed destination MAC address (PhysicalAddress class)
        /// </summary>
        /// <param name="macAddress"></param>
        public static void WakeUp(PhysicalAddress macAddress)
        {
            // A null PhysicalAddress throws NullReferenceException here, before the byte
            // overload's checks run.
            WakeUp(macAddress.GetAddressBytes());
        }
    }
}
