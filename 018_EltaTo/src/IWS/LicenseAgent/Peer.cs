using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Alvotor.Sockets.UDP.Tools;
using Alvotor.Utilities.ConfigurationSerializer;

using EltaTo.SNEBS;

namespace EltaTo.IWS.LicenseAgent {
	/// <summary>
	/// Describes an AMS installation. Can be used to Power On, Power Off or Reboot an installation that support WOL.
	/// </summary>
	[DataContract(Name="Peer", Namespace="http://www.alvotor.com/ams/2012")]
	[RobustConfigurationContract(Name = "Peer", Namespace="http://www.alvotor.com/ams/2012")]
	public class Peer {

		/// <summary>
		/// The field carries the DataMember attribute so the value is serialized even though the
		/// property has no setter.
		/// </summary>
		[DataMember]
		[RobustConfigurationMember(Name = "SwSerialNo")]
		string _swSerialNo = "";

		/// <summary>
		/// Gets the software serial number (AMS server account serial no) for the installation.
		/// </summary>
		public string SwSerialNo {
			get { return _swSerialNo; }
		}

		[DataMember]
		string _ipAddress = "";
		/// <summary>
		/// Gets and sets the IP address.
		/// </summary>
		[RobustConfigurationMember]
		public string IpAddress {
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}

		/// <summary>
		/// DataMember sits on the property here, not on the field, so serialization goes through
		/// the setter.
		/// </summary>
		string _hwSerialNo = "";
		/// <summary>
		/// Gets the hardware serial number (AMS Key / Yuri) for the installation.
		/// </summary>
		[DataMember]
		[RobustConfigurationMember]
		public string HwSerialNo {
			get { return _hwSerialNo; }
			set { _hwSerialNo = value; }
		}

		string _niceName = "";
		/// <summary>
		/// Gets and sets the nice name.
		/// A nice name should be a short name that would be understandable to e.g. a system administrator.
		/// </summary> 
		[DataMember]
		[RobustConfigurationMember]
		public string NiceName {
			get { return _niceName; }
			set { _niceName = value; }
		}

        /// <summary>
        /// The list is serialized through the field; the property exposes the same instance, so
        /// callers may change it in place.
        /// </summary>
        [DataMember]
        [RobustConfigurationMember(Name = "MacAddresses")]
		List<string> _macAddresses = new List<string>();

        /// <summary>
        /// Gets a list of MAC addresses.
        /// </summary>
		public List<string> MacAddresses {
			get { return _macAddresses; }
		}

		/// <summary>
		/// A parameterless constructor for the serializers; the public constructor chains to it.
		/// </summary>
		private Peer() {
		}

		/// <summary>
		/// Represents a peer described as hardware and/or software serial numbers, IP address, MAC addresses and nice name.
		/// </summary>
		/// <param name="swSerialNo">The software serial number, i.e. AMS server account serial no of the installation.</param>
		/// <param name="ipAddress">The current IP adress of the installation.</param>
		/// <param name="hwSerialNo">The hardware serial number of the installation, i.e. the AMS key / Yuri or cloud serial number.</param>
		/// <param name="niceName">A name that can be understood by a system administrator.</param>
		/// <param name="macAddresses">A list of MAC addresses for the installation.</param>
		public Peer(string swSerialNo, string ipAddress, string hwSerialNo, string niceName, string[] macAddresses) :this(){
			// The software serial number is required because PowerOff and Reboot send it as the
			// event target.
			if(string.IsNullOrEmpty(swSerialNo)){
				throw new ArgumentNullException("swSerialNo");
			}
			
			_swSerialNo = swSerialNo;
			_ipAddress = ipAddress;
			_hwSerialNo = hwSerialNo;
			_niceName = niceName;

			// Each address is copied into the field's own list, so later changes to the caller's
			// array have no effect here.
			_macAddresses.Clear();
			if(macAddresses!=null){
				foreach(string s in macAddresses){
					_macAddresses.Add(s);
				}
			}
		}

		/// <summary>
		/// Uses WOL to start the installation on all network devies.
		/// </summary>
		public void PowerOn() {
			// An empty list passes this check and sends no wake-up packet.
			if(MacAddresses==null){
				throw new Exception("No MAC address for peer");
			}

			// One packet goes to each address, so every network adapter of the installation is
			// tried.
			foreach(string mac in MacAddresses){
				WakeOnLAN.WakeUp(mac);
			}
		}

		/// <summary>
		/// Uses the SNEBS event, SYSTEM_SHUTDOWN_NOW, to stop the installation.
		/// Prerequisite is that the attached equipment has been configured to stop the system using SNEBS.
		/// </summary>
		public void PowerOff(SNEBSClient snebsClient) {
			if(snebsClient==null){
				throw new ArgumentNullException("snebsClient");
			}

			// This only sends the event; whether the machine stops depends on how the receiving
			// equipment is set up.
			snebsClient.SendEventMsg(SNEBSURI.SYSTEM_SHUTDOWN_NOW, "", SwSerialNo);
		}

		/// <summary>
		/// Uses the SNEBS event, SYSTEM_REBOOT_NOW, to reboot the installation.
		/// Prerequisite is that the attached equipment has been configured to reboot the system using SNEBS.
		/// </summary>
		public void Reboot(SNEBSClient snebsClient) {
			if(snebsClient==null){
				throw new ArgumentNullException("snebsClient");
			}

			snebsClient.SendEventMsg(SNEBSURI.SYSTEM_REBOOT_NOW, "", SwSerialNo);
		}
	}
}
