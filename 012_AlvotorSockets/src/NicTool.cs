/*
 * Queries the machine's network interfaces for MAC addresses, for the interface that owns a given
 * address, for filtered IPv4 unicast addresses, and for whether the interface set has changed
 * since an earlier snapshot. Each method enumerates the interfaces afresh, and the class keeps no
 * state between calls. HasNetworkChanged is meant to be polled: the first call passes null to get
 * a baseline. The dictionary returned through currentNICs is what the caller passes back in as
 * oldNICs on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Alvotor.Utilities.Machine;

namespace Alvotor.Sockets
{
	public class NicTool
	{
		#region .: Static methods :.

		/// <summary>
		/// Adds one entry per interface in enumeration order, with loopback and down interfaces
		/// included and duplicates kept.
		/// </summary>
		public static PhysicalAddress[] GetAllMacAddresses()
		{
			var macAddresses = new List<PhysicalAddress>();
			foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
				macAddresses.Add(nic.GetPhysicalAddress());

			return macAddresses.ToArray();
		}

		/// <summary>
		/// Compares by IPAddress equality against every interface's unicast addresses and returns
		/// the first owner found, or null when no interface holds the address.
		/// </summary>
		public static NetworkInterface FindNetworkInterface(IPAddress ipAddress)
		{
			foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (var ip in nic.GetIPProperties().UnicastAddresses)
				{
					if (ip.Address.Equals(ipAddress))
						return nic;
				}
			}

			return null;
		}

		public static IPAddress[] GetAllUnicastIPAddressesIPv4(bool excludeLoopback, bool exclude169xxx, bool excludeDown)
		{
			var addresses = new List<IPAddress>();
			foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				// The down and loopback filters are applied per interface before any address is
				// looked at, so a skipped interface contributes nothing.
				if (excludeDown && nic.OperationalStatus == OperationalStatus.Down)
					continue;
				if (excludeLoopback && nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					continue;
				foreach (var ip in nic.GetIPProperties().UnicastAddresses)
				{
					if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
						continue;

					var a = ip.Address;
					// When the platform reports MAC, the bytes are reversed first, so the loopback
					// and 169 checks below and the returned value all see the reversed form.
					if (Platform.GetOS() == Platform.OS.MAC)
						a = ReverseIPAddress(ip.Address);

					if (excludeLoopback && IPAddress.IsLoopback(a))
						continue;
					if (exclude169xxx && a.ToString().StartsWith("169."))
						continue;

					addresses.Add(a);
				}
			}
			return addresses.ToArray();
		}

		private static IPAddress ReverseIPAddress(IPAddress address)
		{
			var ab = address.GetAddressBytes();
			var ba = new byte[ab.Length];
			for (var i = 0; i < ab.Length; i++)
				ba[ba.Length - 1 - i] = ab[i];
			return new IPAddress(ba);
		}

		public static bool HasNetworkChanged(IDictionary<string, NetworkInterface> oldNICs, out IDictionary<string, NetworkInterface> currentNICs, out string description)
		{
			// The description stays empty unless a change is reported.
			description = "";

			// Get the current state of the NICs.
			currentNICs = new Dictionary<string, NetworkInterface>();
			foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
				currentNICs.Add(nic.Id, nic);

			// If we were passed null, then we are 
			// just getting the current state of the network.
			// There has been no change.
			if (oldNICs == null)
				return false;
			
			// If the number of NICs differs, the network has changed.
			if (oldNICs.Count() != currentNICs.Count())
			{
				description = "NIC count has changed. (Old = " + oldNICs.Count() + ", New = " + currentNICs.Count() + ")";
				return true;
			}

			// With equal counts, a NIC replaced by one with a different Id is caught here by
			// comparing the Id sets.
			var oldNICKeys = new HashSet<string>(oldNICs.Keys);
			var newNICKeys = new HashSet<string>(currentNICs.Keys);
			if (oldNICKeys.SetEquals(newNICKeys) == false)
			{
				description = "NICs are not the same.";
				return true;
			}

			// NIC Id's are the same, so check the NIC details.
			foreach (var id in oldNICs.Keys)
			{
				NetworkInterface oldNIC = null;
				NetworkInterface newNIC = null;
				// Both lookups succeed here because the key sets were just shown to be equal.
				if (oldNICs.TryGetValue(id, out oldNIC) && currentNICs.TryGetValue(id, out newNIC))
				{

					// If the operational status is different, the NIC has changed.
					if (oldNIC.OperationalStatus != newNIC.OperationalStatus)
					{
						description = "NIC operational status different. (" + oldNIC.GetPhysicalAddress().ToString() + ")";
						return true;
					}

					// Compare the IP properties.
					var oldIPs = new HashSet<string>();
					var newIPs = new HashSet<string>();
					foreach (var ip in oldNIC.GetIPProperties().UnicastAddresses)
					{
						// Don't bother checking loopback.
						if (IPAddress.IsLoopback(ip.Address))
							continue;
						
						// Addresses are compared as sets of upper-cased strings, so order,
						// duplicates and hex letter case do not matter.
						oldIPs.Add(ip.Address.ToString().ToUpper());
					}
					foreach (var ip in newNIC.GetIPProperties().UnicastAddresses)
					{
						// Don't bother checking loopback.
						if (IPAddress.IsLoopback(ip.Address))
							continue;

						newIPs.Add(ip.Address.ToString().ToUpper());
					}
					if (oldIPs.SetEquals(newIPs) == false)
					{
						description = "IPs are not the same. (" + oldNIC.GetPhysicalAddress().ToString() + ")";
						return true;
					}
				}
			}
			// This is reached only when the count, the Ids, the operational status and the
			// non-loopback addresses all match.
			return false;
		}

		#endregion
	}
}
